/*
 * Defines the data carriers for scene-object listings and a mode snapshot, along with the IMGUI
 * style set for the spawner window. SectorStyles builds every texture and GUIStyle once, in its
 * constructor, and copies each style from GUI.skin. Unity only allows GUI.skin to be used during
 * OnGUI, so the constructor must run there. Solid colours are 1x1 textures that the styles
 * stretch. The three cursor textures are 32x32 procedural gradients. Because all textures use
 * HideAndDontSave, Unity does not unload them on scene changes, and they live until they are
 * destroyed explicitly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.SpawnBrowser
{
    /// <summary>
    /// Immutable snapshot of one scene object taken at construction. Position is a copied Vector3
    /// and Active is a copied bool, so an entry goes stale if the object later moves or is toggled.
    /// </summary>
    internal sealed class SectorSceneObjectInfo
    {
        public SectorSceneObjectInfo(
            int instanceId,
            string name,
            string path,
            string category,
            Vector3 position,
            bool active,
            int rendererCount,
            bool hasCollider,
            bool hasPhotonView,
            bool canDelete,
            bool canCopy)
        {
            InstanceId = instanceId;
            Name = name;
            Path = path;
            Category = category;
            Position = position;
            Active = active;
            RendererCount = rendererCount;
            HasCollider = hasCollider;
            HasPhotonView = hasPhotonView;
            CanDelete = canDelete;
            CanCopy = canCopy;
        }

        public int InstanceId { get; }
        public string Name { get; }
        public string Path { get; }
        public string Category { get; }
        public Vector3 Position { get; }
        public bool Active { get; }
        public int RendererCount { get; }
        public bool HasCollider { get; }
        public bool HasPhotonView { get; }
        public bool CanDelete { get; }
        public bool CanCopy { get; }
    }

    /// <summary>
    /// TotalMatches is stored apart from Entries.Count, which lets a caller report more matches
    /// than the list holds. The constructor does not relate the two values.
    /// </summary>
    internal sealed class SectorSceneQueryResult
    {
        public SectorSceneQueryResult(IReadOnlyList<SectorSceneObjectInfo> entries, int totalMatches)
        {
            Entries = entries;
            TotalMatches = totalMatches;
        }

        public IReadOnlyList<SectorSceneObjectInfo> Entries { get; }
        public int TotalMatches { get; }
    }

    /// <summary>
    /// Readonly struct, so each assignment or argument pass copies all six values, and no holder
    /// can change another holder's copy.
    /// </summary>
    internal readonly struct SectorSceneSnapshot
    {
        public SectorSceneSnapshot(bool freecamActive, bool copyForgeActive, int trackedObjects, int levelPoints, int meshObjects, string modeLabel)
        {
            FreecamActive = freecamActive;
            CopyForgeActive = copyForgeActive;
            TrackedObjects = trackedObjects;
            LevelPoints = levelPoints;
            MeshObjects = meshObjects;
            ModeLabel = modeLabel;
        }

        public bool FreecamActive { get; }
        public bool CopyForgeActive { get; }
        public int TrackedObjects { get; }
        public int LevelPoints { get; }
        public int MeshObjects { get; }
        public string ModeLabel { get; }
    }

    internal sealed class SectorStyles
    {
        public SectorStyles()
        {
            // Every solid colour becomes its own 1x1 texture. A style stretches that texture over
            // its whole rect, so the alpha here sets the translucency of the whole panel.
            Texture2D windowBackground = MakeTexture(new Color(0.08f, 0.08f, 0.09f, 0.98f));
            Texture2D headerBackground = MakeTexture(new Color(0.12f, 0.11f, 0.10f, 1f));
            Texture2D cardBackground = MakeTexture(new Color(0.12f, 0.12f, 0.13f, 0.95f));
            Texture2D panelAltBackground = MakeTexture(new Color(0.16f, 0.15f, 0.14f, 0.95f));
            Texture2D sidebarBackground = MakeTexture(new Color(0.10f, 0.09f, 0.09f, 0.95f));
            Texture2D accent = MakeTexture(new Color(0.78f, 0.54f, 0.19f, 1f));
            Texture2D accentHover = MakeTexture(new Color(0.88f, 0.62f, 0.22f, 1f));
            Texture2D buttonNormal = MakeTexture(new Color(0.24f, 0.23f, 0.22f, 1f));
            Texture2D buttonHover = MakeTexture(new Color(0.31f, 0.29f, 0.28f, 1f));
            Texture2D emberButton = MakeTexture(new Color(0.43f, 0.18f, 0.14f, 1f));
            Texture2D emberHover = MakeTexture(new Color(0.60f, 0.16f, 0.14f, 1f));
            Texture2D parchment = MakeTexture(new Color(0.84f, 0.69f, 0.28f, 0.95f));
            Texture2D glass = MakeTexture(new Color(0.18f, 0.17f, 0.16f, 0.95f));
            Texture2D green = MakeTexture(new Color(0.20f, 0.38f, 0.24f, 1f));
            Texture2D muted = MakeTexture(new Color(0.28f, 0.28f, 0.29f, 1f));
            // Two radial glows and one ring, all at 32 pixels. The glow is fully opaque out to
            // 0.65 of the half-width and fades to nothing at 1.0. The core is solid to 0.08 and
            // fades out by 0.28. The ring covers only 0.20 to 0.52.
            Texture2D cursorGlow = MakeRadialTexture(32, new Color(1f, 0.16f, 0.12f, 0.65f), 0.65f, 1f);
            Texture2D cursorRing = MakeRingTexture(32, new Color(1f, 0.35f, 0.30f, 0.95f), 0.20f, 0.52f);
            Texture2D cursorCore = MakeRadialTexture(32, new Color(1f, 0.92f, 0.92f, 1f), 0.08f, 0.28f);

            // The copy keeps every state of the skin's window style except normal. Hover, focused
            // and the on-states still show the skin's own backgrounds.
            Window = new GUIStyle(GUI.skin.window)
            {
                normal = { background = windowBackground },
                padding = new RectOffset(18, 18, 18, 18),
                border = new RectOffset(12, 12, 12, 12)
            };

            // Zero margin lets the header sit flush against its neighbours instead of inheriting
            // the box style's default spacing.
            Header = new GUIStyle(GUI.skin.box)
            {
                normal = { background = headerBackground },
                border = new RectOffset(8, 8, 8, 8),
                padding = new RectOffset(16, 16, 14, 14),
                margin = new RectOffset(0, 0, 0, 0)
            };

            // These four styles are identical apart from their background texture.
            Panel = CreatePanel(cardBackground);
            PanelAlt = CreatePanel(panelAltBackground);
            Sidebar = CreatePanel(sidebarBackground);
            StatCard = CreatePanel(glass);

            Title = new GUIStyle(GUI.skin.label)
            {
                fontSize = 30,
                fontStyle = FontStyle.Bold,
                normal = { textColor = new Color(0.96f, 0.86f, 0.56f, 1f) }
            };

            Subtitle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                normal = { textColor = new Color(0.87f, 0.85f, 0.82f, 1f) }
            };

            MicroLabel = new GUIStyle(GUI.skin.label)
            {
                fontSize = 11,
                normal = { textColor = new Color(0.67f, 0.66f, 0.64f, 1f) }
            };

            SectionTitle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 17,
                fontStyle = FontStyle.Bold,
                normal = { textColor = Color.white }
            };

            SectionBody = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                wordWrap = true,
                normal = { textColor = new Color(0.80f, 0.79f, 0.76f, 1f) }
            };

            FieldLabel = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                fontStyle = FontStyle.Bold,
                normal = { textColor = new Color(0.93f, 0.90f, 0.84f, 1f) }
            };

            ItemTitle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 15,
                fontStyle = FontStyle.Bold,
                normal = { textColor = Color.white }
            };

            ItemSubtitle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                normal = { textColor = new Color(0.74f, 0.72f, 0.70f, 1f) }
            };

            StatLabel = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                fontStyle = FontStyle.Bold,
                normal = { textColor = new Color(0.82f, 0.79f, 0.74f, 1f) }
            };

            StatValue = new GUIStyle(GUI.skin.label)
            {
                fontSize = 26,
                fontStyle = FontStyle.Bold,
                normal = { textColor = new Color(0.99f, 0.92f, 0.69f, 1f) }
            };

            StatDetail = new GUIStyle(GUI.skin.label)
            {
                fontSize = 11,
                wordWrap = true,
                normal = { textColor = new Color(0.68f, 0.67f, 0.65f, 1f) }
            };

            ActivityLine = new GUIStyle(GUI.skin.label)
            {
                fontSize = 11,
                wordWrap = true,
                normal = { textColor = new Color(0.86f, 0.84f, 0.8f, 1f) }
            };

            // Focused and active share the lighter panel texture, so a field being edited stands
            // out from an idle one even without the cursor over it.
            TextField = new GUIStyle(GUI.skin.textField)
            {
                fontSize = 13,
                normal = { background = buttonNormal, textColor = Color.white },
                hover = { background = buttonHover, textColor = Color.white },
                focused = { background = panelAltBackground, textColor = Color.white },
                active = { background = panelAltBackground, textColor = Color.white },
                padding = new RectOffset(10, 10, 8, 8)
            };

            // Copied from TextField, so it keeps all four coloured states and the padding. Only
            // the alignment is changed, to centre short values.
            ShortTextField = new GUIStyle(TextField)
            {
                alignment = TextAnchor.MiddleCenter
            };

            AccentButton = CreateButton(accent, accentHover, Color.black);
            SubtleButton = CreateButton(buttonNormal, buttonHover, Color.white);
            // The colour order is reversed here: normal uses the brighter ember red and hover uses
            // the darker one.
            DangerButton = CreateButton(emberHover, emberButton, Color.white);

            // Built from SubtleButton, so it inherits that style's textures, bold font and
            // six-pixel border. Left alignment, wrapping and larger padding suit multi-word tab
            // labels.
            SidebarTab = new GUIStyle(SubtleButton)
            {
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(12, 12, 12, 12),
                wordWrap = true,
                fontSize = 12
            };

            // Only normal and hover are overridden. The pressed (active) state still shows the
            // button hover texture inherited from SubtleButton.
            SidebarTabActive = new GUIStyle(SidebarTab)
            {
                normal = { background = emberButton, textColor = Color.white },
                hover = { background = emberButton, textColor = Color.white }
            };

            SidebarNote = new GUIStyle(GUI.skin.label)
            {
                fontSize = 11,
                wordWrap = true,
                normal = { textColor = new Color(0.72f, 0.70f, 0.67f, 1f) }
            };

            FlashBox = new GUIStyle(GUI.skin.box)
            {
                normal = { background = parchment, textColor = Color.black },
                alignment = TextAnchor.MiddleLeft,
                fontSize = 12,
                fontStyle = FontStyle.Bold,
                padding = new RectOffset(14, 14, 10, 10)
            };

            // The three pills differ only in background. Text is always white and centred.
            PillActive = CreatePill(green);
            PillMuted = CreatePill(muted);
            PillAccent = CreatePill(accent);

            // Exposed as bare textures rather than styles, so a caller draws them directly with
            // its own rects.
            CursorGlow = cursorGlow;
            CursorHalo = cursorRing;
            CursorCore = cursorCore;
        }

        public GUIStyle Window { get; }
        public GUIStyle Header { get; }
        public GUIStyle Panel { get; }
        public GUIStyle PanelAlt { get; }
        public GUIStyle Sidebar { get; }
        public GUIStyle StatCard { get; }
        public GUIStyle Title { get; }
        public GUIStyle Subtitle { get; }
        public GUIStyle MicroLabel { get; }
        public GUIStyle SectionTitle { get; }
        public GUIStyle SectionBody { get; }
        public GUIStyle FieldLabel { get; }
        public GUIStyle ItemTitle { get; }
        public GUIStyle ItemSubtitle { get; }
        public GUIStyle StatLabel { get; }
        public GUIStyle StatValue { get; }
        public GUIStyle StatDetail { get; }
        public GUIStyle ActivityLine { get; }
        public GUIStyle TextField { get; }
        public GUIStyle ShortTextField { get; }
        public GUIStyle AccentButton { get; }
        public GUIStyle SubtleButton { get; }
        public GUIStyle DangerButton { get; }
        public GUIStyle SidebarTab { get; }
        public GUIStyle SidebarTabActive { get; }
        public GUIStyle SidebarNote { get; }
        public GUIStyle FlashBox { get; }
        public GUIStyle PillActive { get; }
        public GUIStyle PillMuted { get; }
        public GUIStyle PillAccent { get; }
        public Texture2D CursorGlow { get; }
        public Texture2D CursorHalo { get; }
        public Texture2D CursorCore { get; }

        /// <summary>
        /// Shared box base for the panel-like styles. The eight-pixel border keeps the stretched
        /// edges of the background unscaled, and the zero margin leaves spacing to the caller.
        /// </summary>
        private static GUIStyle CreatePanel(Texture2D background)
        {
            return new GUIStyle(GUI.skin.box)
            {
                normal = { background = background },
                border = new RectOffset(8, 8, 8, 8),
                padding = new RectOffset(14, 14, 14, 14),
                margin = new RectOffset(0, 0, 0, 0)
            };
        }

        /// <summary>
        /// The active state reuses the hover texture, so pressing a button looks the same as
        /// hovering over it. Only the normal and hover textures differ between the three buttons.
        /// </summary>
        private static GUIStyle CreateButton(Texture2D normal, Texture2D hover, Color textColor)
        {
            return new GUIStyle(GUI.skin.button)
            {
                normal = { background = normal, textColor = textColor },
                hover = { background = hover, textColor = textColor },
                active = { background = hover, textColor = textColor },
                fontSize = 12,
                fontStyle = FontStyle.Bold,
                border = new RectOffset(6, 6, 6, 6),
                padding = new RectOffset(10, 10, 8, 8)
            };
        }

        /// <summary>
        /// Box-based badge with a small fixed font. Its border matches the buttons' so the two line
        /// up when drawn side by side.
        /// </summary>
        private static GUIStyle CreatePill(Texture2D background)
        {
            return new GUIStyle(GUI.skin.box)
            {
                normal = { background = background, textColor = Color.white },
                alignment = TextAnchor.MiddleCenter,
                fontSize = 11,
                fontStyle = FontStyle.Bold,
                padding = new RectOffset(10, 10, 6, 6),
                border = new RectOffset(6, 6, 6, 6)
            };
        }

        /// <summary>
        /// Creates a 1x1 texture with no mipmaps. Apply is required because SetPixel changes only
        /// the CPU copy, and without it the texture would not show the colour.
        /// </summary>
        private static Texture2D MakeTexture(Color color)
        {
            Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            texture.SetPixel(0, 0, color);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Alpha is color.a inside innerRadius, zero at or beyond outerRadius, and falls linearly
        /// in between. The RGB values stay constant, so only the transparency changes across the
        /// disc.
        /// </summary>
        private static Texture2D MakeRadialTexture(int size, Color color, float innerRadius, float outerRadius)
        {
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave
            };

            // Distances are measured from the texture centre: 15.5 for size 32, which lies between
            // the two middle pixels so the pattern is symmetric. Size must be at least 2, because
            // center is zero for size 1.
            float center = (size - 1) * 0.5f;
            // Mathf.Max keeps the division finite when the two radii are equal. In that case the
            // fade band has no width and the edge becomes a hard step.
            float denom = 1f / Mathf.Max(0.0001f, outerRadius - innerRadius);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Dividing by center maps each axis to the range -1 to 1. Corners therefore
                    // reach about 1.41, so an outer radius of 1 leaves the corners fully
                    // transparent.
                    float dx = (x - center) / center;
                    float dy = (y - center) / center;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    float alpha;
                    if (r <= innerRadius)
                    {
                        alpha = color.a;
                    }
                    else if (r >= outerRadius)
                    {
                        alpha = 0f;
                    }
                    else
                    {
                        // Example for the glow: with inner 0.65, outer 1 and r 0.825, t is 1 -
                        // 0.175/0.35 = 0.5, so alpha is 0.65 * 0.5 = 0.325.
                        float t = 1f - (r - innerRadius) * denom;
                        alpha = color.a * t;
                    }

                    texture.SetPixel(x, y, new Color(color.r, color.g, color.b, alpha));
                }
            }

            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Pixels between the two radii form a band whose alpha peaks at its middle radius and
        /// falls linearly to zero at both edges. Pixels outside the band are fully clear.
        /// </summary>
        private static Texture2D MakeRingTexture(int size, Color color, float innerRadius, float outerRadius)
        {
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave
            };

            float center = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x - center) / center;
                    float dy = (y - center) / center;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    // The comparisons are strict, so pixels lying exactly on an edge still go
                    // through the formula below. That formula gives them an alpha of zero anyway.
                    if (r < innerRadius || r > outerRadius)
                    {
                        texture.SetPixel(x, y, Color.clear);
                        continue;
                    }

                    // Example for the halo: the midpoint is (0.20 + 0.52) / 2 = 0.36 and the
                    // half-width is 0.16. A pixel at r 0.44 gets alpha 1 - 0.08/0.16 = 0.5, then
                    // 0.95 * 0.5 = 0.475.
                    float t = (innerRadius + outerRadius) * 0.5f;
                    // The Max guard prevents division by zero when both radii are equal. In that
                    // case the band is a single radius where alpha is 1.
                    float alpha = 1f - Mathf.Abs(r - t) / Mathf.Max(0.0001f, outerRadius - t);
                    texture.SetPixel(x, y, new Color(color.r, color.g, color.b, color.a * alpha));
                }
            }

            texture.Apply();
            return texture;
        }
    }
}
