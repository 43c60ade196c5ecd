/*
 * Draws the overlay window with Unity IMGUI. The window has a header with run and authority pills
 * and toggle-key rebinding, a sidebar of five tabs, and one tab body that reads from the overlay
 * state, catalog, action and scene-controller objects passed to the constructor. No button does
 * its work while the GUI is being laid out. Each click stores a delegate in a single pending slot,
 * and ApplyAction later runs and clears it, logging any exception and showing a toast. Draw runs
 * inside the GUI pass: it clamps the window to the screen, draws it and the flash message, then
 * restores the global GUI colours and enabled flag it overrode. Window position, scroll offsets,
 * field text and toggles all live in the shared state object, so they carry over from one frame to
 * the next.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace Alranix.SpawnBrowser
{
    /// <summary>
    /// Keeps only its lazily built styles and the single pending action. Everything the user edits
    /// is written back into _state on each pass.
    /// </summary>
    internal sealed class SectorUi
    {
        /// <summary>
        /// Fixed sidebar width. Tab heights are computed in DrawTabs and capped by
        /// SidebarTabHeight.
        /// </summary>
        private const float SidebarWidth = 214f;
        private const float SidebarTabHeight = 96f;
        /// <summary>
        /// Four rows of six keys, 24 presets in all, drawn as buttons by DrawToggleKeyPresetPicker.
        /// Each row is one horizontal group of six 96 px buttons.
        /// </summary>
        private static readonly KeyCode[][] ToggleKeyPresetRows = new KeyCode[][]
        {
            new KeyCode[] { KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6 },
            new KeyCode[] { KeyCode.F7, KeyCode.F8, KeyCode.F9, KeyCode.F10, KeyCode.F11, KeyCode.F12 },
            new KeyCode[] { KeyCode.BackQuote, KeyCode.Tab, KeyCode.Insert, KeyCode.Home, KeyCode.PageUp, KeyCode.Delete },
            new KeyCode[] { KeyCode.End, KeyCode.PageDown, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4 }
        };
        private readonly ManualLogSource _logger;
        private readonly SectorOverlayState _state;
        private readonly SectorCatalog _catalog;
        private readonly SectorActions _actions;
        private readonly SectorSceneController _scene;
        private readonly ConfigEntry<KeyCode> _toggleKeyEntry;
        /// <summary>
        /// Null until the first visible Draw, when EnsureStyles creates it. It is then reused for
        /// the life of this object.
        /// </summary>
        private SectorStyles _styles;
        /// <summary>
        /// Holds at most one deferred click. If several buttons fire before ApplyAction runs, the
        /// last assignment wins and the earlier ones are dropped. Holding the work here means state
        /// changes such as switching tab or closing the window happen between GUI passes, so the
        /// controls drawn within one pass stay the same throughout it.
        /// </summary>
        private Action _pendingAction;

        /// <summary>
        /// Drops any stored click without running it.
        /// </summary>
        internal void CancelAction()
        {
            _pendingAction = null;
        }

        /// <summary>
        /// Reads the slot and clears it before invoking. An action that throws is therefore not
        /// retried on the next call, and an action that stores a new delegate keeps it for the
        /// following call. Exceptions are logged in full and only a short toast is shown; nothing
        /// is rethrown.
        /// </summary>
        internal void ApplyAction()
        {
            var action = _pendingAction;
            _pendingAction = null;

            try
            {
                // An empty slot is the normal case on frames with no click.
                if (action != null)
                {
                    action();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                _state.PushToast("Action failed. See the BepInEx log.");
            }
        }

        /// <summary>
        /// Mirrors the capture flag in the shared state. The header's Rebind button, the close
        /// button, the preset list, Escape and SetToggleKey all switch that flag.
        /// </summary>
        internal bool IsCapturingToggleKey => _state.ToggleKeyCaptureActive;

        /// <summary>
        /// Stores each collaborator as given and checks none for null. Styles are not created here
        /// but on the first visible Draw.
        /// </summary>
        public SectorUi(ManualLogSource logger, SectorOverlayState state, SectorCatalog catalog, SectorActions actions, SectorSceneController scene, ConfigEntry<KeyCode> toggleKeyEntry)
        {
            _logger = logger;
            _state = state;
            _catalog = catalog;
            _actions = actions;
            _scene = scene;
            _toggleKeyEntry = toggleKeyEntry;
        }

        public void Draw()
        {
            // A hidden overlay draws nothing and leaves GUI state untouched.
            if (!_state.Visible)
            {
                return;
            }

            EnsureStyles();
            // Clamps before drawing, so a stored rect that no longer fits the current screen is
            // pulled back into view before GUI.Window uses it.
            ClampWindowToScreen();

            var previousColor = GUI.color;
            var previousBackground = GUI.backgroundColor;
            var previousContent = GUI.contentColor;
            // The overlay forces white colours and enabled controls. The previous values are
            // captured here so other GUI code drawn in the same pass gets its own settings back
            // afterwards.
            var previousEnabled = GUI.enabled;

            try
            {
                GUI.color = Color.white;
                GUI.backgroundColor = Color.white;
                GUI.contentColor = Color.white;
                GUI.enabled = true;

                // GUI.Window returns the rect after any drag in this event, so the result is
                // written straight back to shared state. GUIContent.none leaves the built-in title
                // empty because DrawHeader draws its own.
                _state.WindowRect = GUI.Window(418421, _state.WindowRect, DrawWindow, GUIContent.none, _styles.Window);
                // Clamps again so a drag that pushed the window past an edge is undone in the same
                // event.
                ClampWindowToScreen();
                // Drawn outside the window, so the message stays at the bottom-left of the screen
                // wherever the window has been dragged.
                DrawFlashMessage();
                DrawSectorCursor();
            }
            catch (Exception ex)
            {
                // Drawing errors are only logged. The finally block still restores the four GUI
                // settings.
                _logger.LogError(ex);
            }
            finally
            {
                GUI.color = previousColor;
                GUI.backgroundColor = previousBackground;
                GUI.contentColor = previousContent;
                GUI.enabled = previousEnabled;
            }
        }

        /// <summary>
        /// Window callback passed to GUI.Window. It lays out the header, then a horizontal body of
        /// the sidebar beside the active tab's panel.
        /// </summary>
        private void DrawWindow(int id)
        {
            // Runs before any control is drawn, so a captured key press is consumed with Event.Use
            // and does not also reach the text fields or buttons below.
            HandleToggleKeyCapture(Event.current);
            GUILayout.BeginVertical();

            DrawHeader();
            GUILayout.Space(12f);

            // Computed once and shared by the sidebar and the tab panel, so both columns get the
            // same height.
            var bodyHeight = GetBodyHeight();
            GUILayout.BeginHorizontal(GUILayout.Height(bodyHeight));
            DrawTabs(bodyHeight);
            GUILayout.Space(12f);

            GUILayout.BeginVertical(_styles.Panel, GUILayout.Height(bodyHeight));
            // An ActiveTab value outside these five cases leaves the panel empty.
            switch (_state.ActiveTab)
            {
                case SectorTab.Ops:
                    DrawOpsTab();
                    break;
                case SectorTab.Spawn:
                    DrawSpawnTab();
                    break;
                case SectorTab.Players:
                    DrawPlayersTab();
                    break;
                case SectorTab.World:
                    DrawWorldTab();
                    break;
                case SectorTab.Scene:
                    DrawSceneTab();
                    break;
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            // Called after all other controls so buttons in the top 52 px, such as the close
            // button, still receive their clicks. Only that strip, across the full width, drags
            // the window.
            GUI.DragWindow(new Rect(0f, 0f, _state.WindowRect.width, 52f));
        }

        private void DrawHeader()
        {
            var styles = _styles;
            GUILayout.BeginVertical(styles.Header);
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();
            GUILayout.Label("SPAWN BROWSER", styles.Title);
            GUILayout.Label("Alranix " + SectorPlugin.PluginVersion + "  /  R.E.P.O.", styles.Subtitle);
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            // Taken fresh on every pass; both pills below read from this snapshot.
            var snapshot = _actions.GetSnapshot();
            GUILayout.BeginVertical(GUILayout.Width(240f));
            // Shows the level name only while in a run. Otherwise a muted pill says there is no
            // run.
            DrawHeaderPill(snapshot.InRun ? "LIVE RUN: " + snapshot.LevelName : "NO ACTIVE RUN", snapshot.InRun ? styles.PillActive : styles.PillMuted);
            GUILayout.Space(6f);
            // The accent pill marks host or singleplayer authority; anyone else sees the muted
            // client pill.
            DrawHeaderPill(snapshot.IsHost ? "HOST / SINGLEPLAYER AUTHORITY" : "CLIENT MODE", snapshot.IsHost ? styles.PillAccent : styles.PillMuted);
            GUILayout.EndVertical();
            GUILayout.Space(10f);
            if (GUILayout.Button("X", styles.DangerButton, GUILayout.Width(36f), GUILayout.Height(32f)))
            {
                // Closing also ends key capture, so a later key press is not taken as a rebind
                // while the window is hidden.
                _pendingAction = delegate { _state.Visible = false; _state.ToggleKeyCaptureActive = false; };
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // Shows "Unbound" when the config value is KeyCode.None.
            GUILayout.Label("Toggle: " + FormatKeyCode(_toggleKeyEntry.Value), styles.MicroLabel);
            GUILayout.Space(8f);
            if (GUILayout.Button(_state.ToggleKeyCaptureActive ? "Press A Key..." : "Rebind", _state.ToggleKeyCaptureActive ? styles.AccentButton : styles.SubtleButton, GUILayout.Width(132f), GUILayout.Height(26f)))
            {
                // Flips capture on or off and always closes the preset list, so this button never
                // leaves both open at once. The toast text is chosen after the flip.
                _pendingAction = delegate
                {
                    _state.ToggleKeyCaptureActive = !_state.ToggleKeyCaptureActive;
                    _state.ToggleKeyPresetPickerOpen = false;
                    _state.PushToast(_state.ToggleKeyCaptureActive ? "Press a key to rebind SelviRex. Press Escape to cancel." : "Toggle key capture cancelled.");
                };
            }

            GUILayout.Space(8f);
            if (GUILayout.Button(_state.ToggleKeyPresetPickerOpen ? "Hide Key List" : "Key List", styles.SubtleButton, GUILayout.Width(116f), GUILayout.Height(26f)))
            {
                // Opening the list cancels capture. Closing it leaves capture alone.
                _pendingAction = delegate
                {
                    _state.ToggleKeyPresetPickerOpen = !_state.ToggleKeyPresetPickerOpen;
                    if (_state.ToggleKeyPresetPickerOpen)
                    {
                        _state.ToggleKeyCaptureActive = false;
                    }
                };
            }
            GUILayout.Space(12f);
            GUILayout.Label("Belririx", styles.MicroLabel);
            GUILayout.EndHorizontal();

            // This extra line is what GetBodyHeight reserves 24 px for.
            if (_state.ToggleKeyCaptureActive)
            {
                GUILayout.Space(8f);
                GUILayout.Label("Waiting for keyboard input. Press Escape to cancel.", styles.MicroLabel);
            }

            // The picker's height is what GetBodyHeight reserves 154 px for.
            if (_state.ToggleKeyPresetPickerOpen)
            {
                DrawToggleKeyPresetPicker();
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Draws the preset rows. A click stores SetToggleKey for that key, which also closes this
        /// list once applied.
        /// </summary>
        private void DrawToggleKeyPresetPicker()
        {
            var styles = _styles;
            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Toggle Key Presets", styles.SectionTitle);
            GUILayout.Label("Pick a quick preset or use Rebind and press the exact key you want.", styles.SectionBody);
            GUILayout.Space(8f);

            for (var rowIndex = 0; rowIndex < ToggleKeyPresetRows.Length; rowIndex++)
            {
                GUILayout.BeginHorizontal();
                var row = ToggleKeyPresetRows[rowIndex];
                for (var columnIndex = 0; columnIndex < row.Length; columnIndex++)
                {
                    var key = row[columnIndex];
                    // The key equal to the current config value gets the accent style; all other
                    // keys get the subtle style.
                    var isSelected = _toggleKeyEntry.Value == key;
                    if (GUILayout.Button(key.ToString(), isSelected ? styles.AccentButton : styles.SubtleButton, GUILayout.Width(96f), GUILayout.Height(28f)))
                    {
                        // `key` is declared inside the loop body, so each button's delegate
                        // captures its own key rather than the last key in the row.
                        _pendingAction = delegate { SetToggleKey(key); };
                    }
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(6f);
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Body height is the window height minus 184 px for the header and spacing, minus another
        /// 24 px while capture is active and 154 px while the preset list is open, and never less
        /// than 280. Example: a 700 px window with the list open gives 700 − 338 = 362. A 500 px
        /// window with the list open would give 162, which is raised to 280.
        /// </summary>
        private float GetBodyHeight()
        {
            var reservedHeight = 184f;
            if (_state.ToggleKeyCaptureActive)
            {
                reservedHeight += 24f;
            }

            if (_state.ToggleKeyPresetPickerOpen)
            {
                reservedHeight += 154f;
            }

            return Mathf.Max(280f, _state.WindowRect.height - reservedHeight);
        }

        /// <summary>
        /// Acts only while capture is on, and only on KeyDown events that carry a real key code.
        /// Events whose keyCode is KeyCode.None, such as character input events, pass through
        /// untouched.
        /// </summary>
        private void HandleToggleKeyCapture(Event currentEvent)
        {
            if (!_state.ToggleKeyCaptureActive || currentEvent == null || currentEvent.type != EventType.KeyDown || currentEvent.keyCode == KeyCode.None)
            {
                return;
            }

            var keyCode = currentEvent.keyCode;
            // Consumed before the Escape and modifier checks, so even ignored keys do not reach
            // other controls while capture is on.
            currentEvent.Use();

            if (keyCode == KeyCode.Escape)
            {
                _state.ToggleKeyCaptureActive = false;
                _state.PushToast("Toggle key capture cancelled.");
                return;
            }

            // Shift, Control, Alt or Command pressed alone is ignored and capture stays on,
            // waiting for another key.
            if (IsModifierKey(keyCode))
            {
                return;
            }

            // The rebind itself is deferred like a click. Capture stays on until ApplyAction runs
            // SetToggleKey.
            _pendingAction = delegate { SetToggleKey(keyCode); };
        }

        /// <summary>
        /// Shared by the capture path and the preset buttons. Writes the config entry and saves its
        /// file at once, then closes both capture and the preset list and reports the new key.
        /// </summary>
        private void SetToggleKey(KeyCode keyCode)
        {
            _toggleKeyEntry.Value = keyCode;
            _toggleKeyEntry.ConfigFile.Save();
            _state.ToggleKeyCaptureActive = false;
            _state.ToggleKeyPresetPickerOpen = false;
            _state.PushToast("SelviRex toggle key set to " + FormatKeyCode(keyCode) + ".");
        }

        /// <summary>
        /// Only these eight keys count as modifiers. Any other key, including CapsLock or Escape's
        /// neighbours, can become the toggle key.
        /// </summary>
        private static bool IsModifierKey(KeyCode keyCode)
        {
            switch (keyCode)
            {
                case KeyCode.LeftShift:
                case KeyCode.RightShift:
                case KeyCode.LeftControl:
                case KeyCode.RightControl:
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt:
                case KeyCode.LeftCommand:
                case KeyCode.RightCommand:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// KeyCode.None reads "Unbound". Every other key uses its enum name, e.g. KeyCode.F5 gives
        /// "F5".
        /// </summary>
        private static string FormatKeyCode(KeyCode keyCode)
        {
            return keyCode == KeyCode.None ? "Unbound" : keyCode.ToString();
        }

        /// <summary>
        /// The five tabs share the body height minus 78 px left for the note, and each tab is
        /// clamped to 62–96 px. Examples: a body of 362 gives 284 / 5 = 56.8, raised to 62; a body
        /// of 480 gives 80.4; a body of 600 gives 104.4, capped at 96.
        /// </summary>
        private void DrawTabs(float bodyHeight)
        {
            var styles = _styles;
            var tabHeight = Mathf.Clamp((bodyHeight - 78f) / 5f, 62f, SidebarTabHeight);

            GUILayout.BeginVertical(styles.Sidebar, GUILayout.Width(SidebarWidth), GUILayout.Height(bodyHeight));

            DrawTabButton(SectorTab.Ops, "Ops Deck", "Status, powers, quick actions, command deck", tabHeight);
            DrawTabButton(SectorTab.Spawn, "Spawn Forge", "Enemies, items, valuables, searchable catalog", tabHeight);
            DrawTabButton(SectorTab.Players, "Crew Board", "Health, revives, refills, local power tuning", tabHeight);
            DrawTabButton(SectorTab.World, "World Rail", "Threat control, valuables, enemy flow tools", tabHeight);
            DrawTabButton(SectorTab.Scene, "Scene Rail", "Freecam, level points, mesh overlays, object browser", tabHeight);

            GUILayout.FlexibleSpace();
            // Drawn below a flexible space, so it sits at the bottom of the sidebar.
            GUILayout.Label("The host controls spawns and shared world actions. Freecam and visual copies are local.", styles.SidebarNote);
            GUILayout.EndVertical();
        }

        private void DrawOpsTab()
        {
            // Lets the catalog rebuild itself if needed before its counts are shown in the Catalog
            // card.
            _catalog.RefreshIfNeeded();
            var styles = _styles;
            var snapshot = _actions.GetSnapshot();
            _state.OpsScroll = GUILayout.BeginScrollView(_state.OpsScroll, GUIStyle.none, GUI.skin.verticalScrollbar);

            GUILayout.BeginHorizontal();
            DrawStatCard("Players", snapshot.Players.ToString(), string.Format("{0} active / {1} down", snapshot.AlivePlayers, snapshot.DeadPlayers));
            DrawStatCard("Enemies", snapshot.Enemies.ToString(), snapshot.NoAggroEnabled ? "vision disabled" : "vision live");
            DrawStatCard("Valuables", snapshot.Valuables.ToString(), "physical haulables in scene");
            // The value is the sum of the four catalog counts, and the detail spells each one out.
            // For example, 10, 20, 30 and 2 show 62 with "10E / 20I / 30V / 2B".
            DrawStatCard("Catalog", (_catalog.EnemyCount + _catalog.ItemCount + _catalog.ValuableCount + _catalog.CosmeticBoxCount).ToString(), string.Format("{0}E / {1}I / {2}V / {3}B", _catalog.EnemyCount, _catalog.ItemCount, _catalog.ValuableCount, _catalog.CosmeticBoxCount));
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Player Powers", styles.SectionTitle);
            GUILayout.Label("These settings affect your player.", styles.SectionBody);
            GUILayout.Space(8f);

            GUILayout.BeginHorizontal();
            // Each toggle delegate reads the current flag when it runs, not when the button is
            // drawn, so it inverts whatever the value is at apply time.
            DrawToggleButton("God Mode", _state.GodMode, delegate { _actions.SetGodMode(!_state.GodMode); });
            DrawToggleButton("Infinite Energy", _state.InfiniteEnergy, delegate { _actions.SetInfiniteEnergy(!_state.InfiniteEnergy); });
            DrawToggleButton("Infinite Strength", _state.InfiniteStrength, delegate { _actions.SetInfiniteStrength(!_state.InfiniteStrength); });
            // Sticky boost only flips the local state flag and reports the current multiplier with
            // one decimal. Nothing in _actions is called.
            DrawToggleButton("Sticky Boost", _state.StickyBoost, delegate { _state.StickyBoost = !_state.StickyBoost; _state.PushToast(_state.StickyBoost ? string.Format("Sticky boost enabled at {0:0.0}x.", _state.SpeedMultiplier) : "Sticky boost disabled."); });
            DrawToggleButton("No Aggro", _state.NoAggro, delegate { _actions.SetNoAggro(!_state.NoAggro); });
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.Label(string.Format("Speed Multiplier: {0:0.0}x", _state.SpeedMultiplier), styles.FieldLabel, GUILayout.Width(190f));
            // The slider keeps the multiplier between 1x and 4x. The label beside it shows the
            // value with one decimal, e.g. 2.5x.
            _state.SpeedMultiplier = GUILayout.HorizontalSlider(_state.SpeedMultiplier, 1f, 4f, GUILayout.Width(240f));
            GUILayout.Space(12f);
            GUILayout.Label(string.Format("Health {0}/{1}", snapshot.LocalHealth, snapshot.LocalMaxHealth), styles.FieldLabel, GUILayout.Width(150f));
            // Energy values are rounded to whole numbers for display.
            GUILayout.Label(string.Format("Energy {0:0}/{1:0}", snapshot.LocalEnergy, snapshot.LocalEnergyMax), styles.FieldLabel, GUILayout.Width(150f));
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Quick Actions", styles.SectionTitle);
            GUILayout.Label("Refill yourself or help the crew.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // These buttons pass method groups on _actions, so the stored delegate is the method
            // itself and runs with no arguments on apply.
            DrawActionButton("Refill Me", _actions.RefillLocalPlayer);
            DrawActionButton("Heal Everyone", _actions.HealAllPlayers);
            DrawActionButton("Revive Everyone", _actions.ReviveAllPlayers);
            GUILayout.EndHorizontal();
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            // Despawn uses the danger style. Recall and Redirect use the accent style.
            DrawActionButton("Despawn Enemies", _actions.DespawnEnemies, true);
            DrawActionButton("Recall Valuables", _actions.RecallValuablesToTruck);
            DrawActionButton("Redirect Enemies Here", _actions.ForceEnemyInvestigateHere);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt, GUILayout.Width(320f));
            GUILayout.Label("Run Notes", styles.SectionTitle);
            // Chooses among three messages: not in a run, host in a run, or client in a run.
            GUILayout.Label(!snapshot.InRun ? "Start a run to spawn objects." : snapshot.IsHost ? "You control spawns and level changes." : "Only the host can change the level.", styles.SectionBody);
            GUILayout.Space(10f);
            DrawHeaderPill(snapshot.InRun ? snapshot.LevelName : "Menu / loading state", snapshot.InRun ? styles.PillActive : styles.PillMuted);
            GUILayout.Space(8f);
            // World controls show as on only when the player is both in a run and the host.
            DrawHeaderPill(snapshot.InRun && snapshot.IsHost ? "WORLD CONTROLS ON" : "WORLD CONTROLS OFF", snapshot.InRun && snapshot.IsHost ? styles.PillAccent : styles.PillMuted);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Command Deck", styles.SectionTitle);
            GUILayout.Label("Examples: `spawn enemy clown 3`, `heal all`, `despawn enemies`, `noaggro on`, `strength on`, `boost 2.5`, `truck valuables`, `level next`, `level random`, `level shop`", styles.SectionBody);
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            // Names the next control, the text field, so it can be focused by that name with
            // GUI.FocusControl.
            GUI.SetNextControlName("SelviRexCommandField");
            _state.CommandText = GUILayout.TextField(_state.CommandText, styles.TextField, GUILayout.Height(34f));
            if (GUILayout.Button("Run", styles.AccentButton, GUILayout.Width(110f), GUILayout.Height(34f)))
            {
                // Reads CommandText when the action runs, so it sends whatever the field holds at
                // apply time. The field is not cleared here.
                _pendingAction = delegate { _actions.ExecuteCommand(_state.CommandText); };
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Activity", styles.SectionTitle);
            // Draws only the first eight activity entries, in their stored order.
            foreach (var entry in _state.Activity.Take(8))
            {
                GUILayout.Label(entry, styles.ActivityLine);
            }
            GUILayout.EndVertical();

            GUILayout.EndScrollView();
        }

        private void DrawSpawnTab()
        {
            var styles = _styles;
            // The list is fetched before the search field below is drawn. On a pass where the
            // search text changes, the list and its count still reflect the old text; the new
            // filter shows on the next pass.
            var entries = _catalog.GetEntries(_state.ActiveSpawnKind, _state.SpawnSearch);

            GUILayout.BeginVertical();
            GUILayout.BeginVertical(_styles.PanelAlt);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Spawn Category", styles.SectionTitle);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Refresh", styles.SubtleButton, GUILayout.Width(96f), GUILayout.Height(26f)))
            {
                _pendingAction = delegate
                {
                    // Invalidates the catalog and returns the list to the top, since the refreshed
                    // list may have a different length.
                    _catalog.Invalidate();
                    _state.SpawnScroll = Vector2.zero;
                    _state.PushToast("Spawn list refreshed.");
                };
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            DrawSpawnKindButton(SectorSpawnKind.Enemy, "Enemies");
            DrawSpawnKindButton(SectorSpawnKind.Item, "Items");
            DrawSpawnKindButton(SectorSpawnKind.Valuable, "Valuables");
            DrawSpawnKindButton(SectorSpawnKind.CosmeticBox, "Cosmetic Boxes");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Count", styles.FieldLabel, GUILayout.Width(48f));
            // Count is edited as text. The Deploy buttons show and use _state.SpawnAmount instead.
            _state.SpawnAmountText = GUILayout.TextField(_state.SpawnAmountText, styles.ShortTextField, GUILayout.Width(54f), GUILayout.Height(28f));
            GUILayout.Space(10f);
            GUILayout.Label("Search", styles.FieldLabel, GUILayout.Width(54f));
            var previousSearch = _state.SpawnSearch;
            _state.SpawnSearch = GUILayout.TextField(_state.SpawnSearch, styles.TextField, GUILayout.MinWidth(120f), GUILayout.ExpandWidth(true), GUILayout.Height(28f));
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(8f);

            // A changed search returns the list to the top, so a shorter result list is not shown
            // scrolled past its end.
            if (previousSearch != _state.SpawnSearch)
            {
                _state.SpawnScroll = Vector2.zero;
            }

            // Uses the lower-case kind label, e.g. "Showing 12 enemy profiles."
            GUILayout.Label(string.Format("Showing {0} {1} profiles.", entries.Count, GetSpawnKindLabel(_state.ActiveSpawnKind)), styles.SectionBody);
            GUILayout.Space(8f);
            _state.SpawnScroll = GUILayout.BeginScrollView(_state.SpawnScroll, GUIStyle.none, GUI.skin.verticalScrollbar);

            foreach (var entry in entries)
            {
                GUILayout.BeginHorizontal(styles.PanelAlt);
                GUILayout.BeginVertical();
                GUILayout.Label(entry.DisplayName, styles.ItemTitle);
                GUILayout.Label(entry.Subtitle, styles.ItemSubtitle);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(string.Format("Deploy x{0}", _state.SpawnAmount), styles.AccentButton, GUILayout.Width(150f), GUILayout.Height(34f)))
                {
                    // Each delegate captures its own row's entry and reads SpawnAmount only when
                    // it runs.
                    _pendingAction = delegate { _actions.Spawn(entry, _state.SpawnAmount); };
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(8f);
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        private void DrawPlayersTab()
        {
            var styles = _styles;
            // Drops null players, then sorts the local player first (true orders above false in a
            // descending sort) and the rest by name. The list is rebuilt on every pass.
            var players = SectorGame.GetPlayers().Where(player => player != null).OrderByDescending(player => SectorAccess.IsPlayerLocal(player)).ThenBy(player => SectorAccess.GetPlayerName(player)).ToList();

            GUILayout.BeginVertical();
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Local Tuning", styles.SectionTitle);
            GUILayout.Label("This tab blends crew management with your local movement tuning.", styles.SectionBody);
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            DrawActionButton("Refill Me", _actions.RefillLocalPlayer);
            DrawActionButton("Heal Everyone", _actions.HealAllPlayers);
            DrawActionButton("Revive Everyone", _actions.ReviveAllPlayers);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            _state.PlayersScroll = GUILayout.BeginScrollView(_state.PlayersScroll, GUIStyle.none, GUI.skin.verticalScrollbar);

            foreach (var player in players)
            {
                var playerName = SectorAccess.GetPlayerName(player);
                var isLocal = SectorAccess.IsPlayerLocal(player);
                var isDead = SectorAccess.IsPlayerDead(player);
                var isDisabled = SectorAccess.IsPlayerDisabled(player);
                var health = SectorAccess.GetPlayerHealth(player);

                GUILayout.BeginHorizontal(styles.PanelAlt);
                GUILayout.BeginVertical(GUILayout.Width(340f));
                GUILayout.Label(playerName + (isLocal ? " [LOCAL]" : string.Empty), styles.ItemTitle);
                // Downed takes precedence over Disabled; a player who is neither is shown as
                // Active.
                var status = isDead ? "Downed" : isDisabled ? "Disabled" : "Active";
                // A player without a health object shows "Health unavailable" instead of numbers.
                var healthLabel = health != null ? string.Format("{0}/{1} HP", SectorAccess.GetHealth(health), SectorAccess.GetMaxHealth(health)) : "Health unavailable";
                GUILayout.Label(status + " | " + healthLabel, styles.ItemSubtitle);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                DrawInlineAction("Heal", delegate { _actions.HealPlayer(player); });
                if (isLocal)
                {
                    // Refill appears only on the local player's row.
                    DrawInlineAction("Refill", _actions.RefillLocalPlayer);
                }
                // Revive is always clickable. It uses the danger style when the player is dead and
                // the subtle style otherwise.
                DrawInlineAction("Revive", delegate { _actions.RevivePlayer(player); }, isDead);
                GUILayout.EndHorizontal();
                GUILayout.Space(8f);
            }

            // Drawn inside the scroll view when no players remain after filtering.
            if (players.Count == 0)
            {
                GUILayout.Label("No live player avatars are available yet.", styles.SectionBody);
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        private void DrawWorldTab()
        {
            var styles = _styles;
            // Fresh snapshot for this tab's authority text and pill.
            var snapshot = _actions.GetSnapshot();
            _state.WorldScroll = GUILayout.BeginScrollView(_state.WorldScroll, GUIStyle.none, GUI.skin.verticalScrollbar);

            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Authority Rail", styles.SectionTitle);
            GUILayout.Label(snapshot.IsHost ? "You can change the current run." : "Only the host can change the run.", styles.SectionBody);
            GUILayout.Space(10f);
            DrawHeaderPill(snapshot.IsHost ? "HOST / SINGLEPLAYER" : "CLIENT", snapshot.IsHost ? styles.PillAccent : styles.PillMuted);
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Enemy Flow", styles.SectionTitle);
            GUILayout.Label("Control the run's threat rhythm without leaving the game.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // Same inversion as the Ops tab toggle: reads NoAggro at apply time and passes the
            // opposite value.
            DrawActionButton("Toggle No Aggro", delegate { _actions.SetNoAggro(!_state.NoAggro); });
            DrawActionButton("Despawn Enemies", _actions.DespawnEnemies, true);
            DrawActionButton("Destroy Enemies", _actions.DestroyEnemies, true);
            GUILayout.EndHorizontal();
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            DrawActionButton("Redirect Enemies Here", _actions.ForceEnemyInvestigateHere);
            DrawActionButton("Toggle Spawn Idle Timer", _actions.ToggleSpawnIdlePause);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Loot Control", styles.SectionTitle);
            GUILayout.Label("Move valuables to the truck.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            DrawActionButton("Recall Valuables To Truck", _actions.RecallValuablesToTruck);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Tax Tokens", styles.SectionTitle);
            GUILayout.Label("Adds tokens to every mod user’s saved balance, including yours.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Amount", styles.FieldLabel, GUILayout.Width(110f));
            _state.TaxTokenAmountText = GUILayout.TextField(_state.TaxTokenAmountText, styles.TextField, GUILayout.Width(100f), GUILayout.Height(28f));
            GUILayout.Space(8f);
            // The pill shows TaxTokenAmount, while the token buttons below pass the raw field text
            // to AddLobbyTaxToken.
            DrawHeaderPill(string.Format("SEND x{0}", _state.TaxTokenAmount), styles.PillAccent);
            GUILayout.EndHorizontal();
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // Green, blue, purple and gold map to the Common, Rare, UltraRare and Legendary rarities,
            // in that order.
            DrawActionButton("Green Token", delegate { _actions.AddLobbyTaxToken(SemiFunc.Rarity.Common, _state.TaxTokenAmountText); });
            DrawActionButton("Blue Token", delegate { _actions.AddLobbyTaxToken(SemiFunc.Rarity.Rare, _state.TaxTokenAmountText); });
            DrawActionButton("Purple Token", delegate { _actions.AddLobbyTaxToken(SemiFunc.Rarity.UltraRare, _state.TaxTokenAmountText); });
            DrawActionButton("Gold Token", delegate { _actions.AddLobbyTaxToken(SemiFunc.Rarity.Legendary, _state.TaxTokenAmountText); });
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Extraction Point", styles.SectionTitle);
            GUILayout.Label("Host-only controls for the active extraction loop.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            DrawActionButton("Discover Extraction", _actions.DiscoverExtractionPoint);
            DrawActionButton("Complete Extraction", _actions.CompleteExtractionPoint);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Cash Rail", styles.SectionTitle);
            GUILayout.Label("Add run cash in singleplayer or while you're the host. Lobby, run, and shop states are all fair game.", styles.SectionBody);
            GUILayout.Space(10f);
            // Reads the current run currency on every pass and formats it for display.
            DrawHeaderPill("CURRENT CASH: " + SemiFunc.DollarGetString(SemiFunc.StatGetRunCurrency()), styles.PillAccent);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // The preset buttons call the integer overload of AddMoney. Add Cash below passes the
            // field text instead.
            DrawActionButton("+1,000", delegate { _actions.AddMoney(1000); });
            DrawActionButton("+10,000", delegate { _actions.AddMoney(10000); });
            DrawActionButton("+100,000", delegate { _actions.AddMoney(100000); });
            GUILayout.EndHorizontal();
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Custom Amount", styles.FieldLabel, GUILayout.Width(110f));
            _state.MoneyAddText = GUILayout.TextField(_state.MoneyAddText, styles.TextField, GUILayout.Width(180f), GUILayout.Height(28f));
            GUILayout.Space(8f);
            if (GUILayout.Button("Add Cash", styles.AccentButton, GUILayout.Width(110f), GUILayout.Height(28f)))
            {
                // Reads MoneyAddText at apply time, so edits made before the action runs are
                // included.
                _pendingAction = delegate { _actions.AddMoney(_state.MoneyAddText); };
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Level Switch", styles.SectionTitle);
            GUILayout.Label("Jump the run forward, reroll the next map, refresh the active scene, or skip directly to a named level.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // Fixed targets are passed as keyword strings to SwitchLevel, the same words the
            // quick-target hint lists.
            DrawActionButton("Next Level", delegate { _actions.SwitchLevel("next"); });
            DrawActionButton("Random Level", delegate { _actions.SwitchLevel("random"); });
            DrawActionButton("Refresh Scene", delegate { _actions.SwitchLevel("refresh"); });
            GUILayout.EndHorizontal();
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            DrawActionButton("To Shop", delegate { _actions.SwitchLevel("shop"); });
            DrawActionButton("To Lobby", delegate { _actions.SwitchLevel("lobby"); });
            // The label changes while ArenaPending is set, but both states send the same "arena"
            // keyword.
            DrawActionButton(_actions.ArenaPending ? "Confirm End Run" : "To Arena", delegate { _actions.SwitchLevel("arena"); });
            GUILayout.EndHorizontal();
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Specific Level", styles.FieldLabel, GUILayout.Width(110f));
            _state.LevelSwitchText = GUILayout.TextField(_state.LevelSwitchText, styles.TextField, GUILayout.Width(320f), GUILayout.Height(28f));
            GUILayout.Space(8f);
            if (GUILayout.Button("Skip Level", styles.AccentButton, GUILayout.Width(110f), GUILayout.Height(28f)))
            {
                // Sends the field text as the target, read when the action runs.
                _pendingAction = delegate { _actions.SwitchLevel(_state.LevelSwitchText); };
            }
            GUILayout.EndHorizontal();
            // Suggestions are requested on every pass for the current field text and shown only
            // when the list is not empty, joined with " | ".
            var suggestions = _actions.GetLevelSuggestions(_state.LevelSwitchText);
            if (suggestions.Count > 0)
            {
                GUILayout.Space(8f);
                GUILayout.Label("Run levels: " + string.Join("  |  ", suggestions), styles.SectionBody);
            }
            GUILayout.Space(4f);
            GUILayout.Label("Quick targets: next, random, refresh, shop, lobby, arena, recording, or a run level name.", styles.MicroLabel);
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Notes", styles.SectionTitle);
            GUILayout.Label("Arena ends the run and can delete its save. Use a spare run for testing.", styles.SectionBody);
            GUILayout.EndVertical();

            GUILayout.EndScrollView();
        }

        private void DrawSceneTab()
        {
            var styles = _styles;
            var snapshot = _scene.GetSnapshot();
            // The snapshot, query and selection are all taken before any control is drawn, so this
            // pass uses one consistent set of results even if the search text changes below.
            var queryResult = _scene.QueryObjects(_state.ObjectSearch);
            var selectedObject = _scene.GetSelectedObject();
            _state.SceneScroll = GUILayout.BeginScrollView(_state.SceneScroll, GUIStyle.none, GUI.skin.verticalScrollbar);

            GUILayout.BeginHorizontal();
            DrawStatCard("Tracked Objects", snapshot.TrackedObjects.ToString(), "filtered scene objects SelviRex can act on");
            DrawStatCard("Level Points", snapshot.LevelPoints.ToString(), _state.ShowLevelPoints ? "overlay live" : "overlay hidden");
            DrawStatCard("Mesh Objects", snapshot.MeshObjects.ToString(), _state.ShowMeshBounds ? "bounds live" : "bounds hidden");
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Scene Modes", styles.SectionTitle);
            GUILayout.Label("Your player stays in place while you move the camera.", styles.SectionBody);
            GUILayout.Space(10f);
            // Pill style precedence: copy forge active first, then freecam, otherwise muted.
            DrawHeaderPill(snapshot.ModeLabel, snapshot.CopyForgeActive ? styles.PillAccent : snapshot.FreecamActive ? styles.PillActive : styles.PillMuted);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            // The label follows the snapshot, but the stored delegate is always ToggleFreecam.
            DrawActionButton(snapshot.FreecamActive ? "Exit Freecam" : "Enter Freecam", _scene.ToggleFreecam);
            if (snapshot.CopyForgeActive)
            {
                // Shown only while copy forge is active. It resets the scene controller and uses
                // the danger style.
                DrawActionButton("Abort Copy Forge", delegate
                {
                    _scene.Reset();
                    _state.PushToast("Copy cancelled.");
                }, true);
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            GUILayout.BeginVertical(styles.PanelAlt);
            GUILayout.Label("Visualizers", styles.SectionTitle);
            GUILayout.Label("Show level points, mesh lines or bounding boxes.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            DrawToggleButton("Level Points", _state.ShowLevelPoints, delegate { _state.ShowLevelPoints = !_state.ShowLevelPoints; _state.PushToast(_state.ShowLevelPoints ? "Level point graph enabled." : "Level point graph disabled."); });
            DrawToggleButton("Mesh Lines", _state.ShowMeshLabels, delegate { _state.ShowMeshLabels = !_state.ShowMeshLabels; _state.PushToast(_state.ShowMeshLabels ? "Mesh line markers enabled." : "Mesh line markers disabled."); });
            DrawToggleButton("Mesh Bounds", _state.ShowMeshBounds, delegate { _state.ShowMeshBounds = !_state.ShowMeshBounds; _state.PushToast(_state.ShowMeshBounds ? "Mesh bounds enabled." : "Mesh bounds disabled."); });
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(10f);
            // The selected-object panel and the space after it are skipped when nothing is
            // selected.
            if (selectedObject != null)
            {
                GUILayout.BeginVertical(styles.PanelAlt);
                GUILayout.Label("Selected Object", styles.SectionTitle);
                GUILayout.Label(selectedObject.Name, styles.ItemTitle);
                GUILayout.Label(selectedObject.Category + " | " + (selectedObject.Active ? "Active" : "Inactive") + " | Meshes " + selectedObject.RendererCount + " | Colliders " + (selectedObject.HasCollider ? "Yes" : "No") + " | Photon " + (selectedObject.HasPhotonView ? "Yes" : "No"), styles.ItemSubtitle);
                GUILayout.Label(selectedObject.Path, styles.MicroLabel);
                GUILayout.EndVertical();
                GUILayout.Space(10f);
            }

            GUILayout.BeginVertical(styles.PanelAlt);
            DrawHeaderPill("OBJECT BROWSER", styles.PillAccent);
            GUILayout.Space(8f);
            GUILayout.Label("Scans when opened or refreshed. Search, focus, copy, or delete tracked objects from here.", styles.SectionBody);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Object Browser", styles.SectionTitle, GUILayout.Width(170f));
            GUILayout.FlexibleSpace();
            GUILayout.Label("Search", styles.FieldLabel);
            _state.ObjectSearch = GUILayout.TextField(_state.ObjectSearch, styles.TextField, GUILayout.Width(300f), GUILayout.Height(28f));
            if (GUILayout.Button("Refresh", styles.SubtleButton, GUILayout.Width(92f), GUILayout.Height(28f)))
            {
                // Rescans on apply. The results appear on the next pass because this pass already
                // queried.
                _pendingAction = delegate { _scene.RefreshSceneCacheNow(); };
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(6f);
            // The drawn entries may be fewer than TotalMatches, so both counts are shown.
            GUILayout.Label(string.Format("Showing {0} of {1} scene object matches.", queryResult.Entries.Count, queryResult.TotalMatches), styles.SectionBody);
            GUILayout.Space(10f);

            foreach (var entry in queryResult.Entries)
            {
                // The row whose instance id matches the stored selection is highlighted with the
                // stat-card style.
                GUILayout.BeginHorizontal(entry.InstanceId == _state.SelectedSceneObjectId ? styles.StatCard : styles.PanelAlt);
                GUILayout.BeginVertical(GUILayout.Width(520f));
                GUILayout.Label(entry.Name, styles.ItemTitle);
                GUILayout.Label(entry.Category + " | " + (entry.Active ? "Active" : "Inactive") + " | Meshes " + entry.RendererCount + " | Colliders " + (entry.HasCollider ? "Yes" : "No") + " | Photon " + (entry.HasPhotonView ? "Yes" : "No"), styles.ItemSubtitle);
                GUILayout.Label(entry.Path, styles.MicroLabel);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Focus", styles.SubtleButton, GUILayout.Width(84f), GUILayout.Height(30f)))
                {
                    _pendingAction = delegate { _scene.FocusObject(entry.InstanceId); };
                }
                // GUI.enabled is switched per button and then restored. Focus keeps whatever state
                // was in effect, Copy follows CanCopy and Delete follows CanDelete, and the next
                // row starts from the original value.
                var previousEnabled = GUI.enabled;
                GUI.enabled = entry.CanCopy;
                if (GUILayout.Button("Copy", styles.AccentButton, GUILayout.Width(84f), GUILayout.Height(30f)))
                {
                    _pendingAction = delegate { _scene.BeginCopyForge(entry.InstanceId); };
                }
                GUI.enabled = entry.CanDelete;
                if (GUILayout.Button("Delete", styles.DangerButton, GUILayout.Width(84f), GUILayout.Height(30f)))
                {
                    _pendingAction = delegate { _scene.DeleteObject(entry.InstanceId); };
                }
                GUI.enabled = previousEnabled;
                GUILayout.EndHorizontal();
                GUILayout.Space(8f);
            }

            // The empty message depends on TotalMatches, not on how many entries were drawn.
            if (queryResult.TotalMatches == 0)
            {
                GUILayout.Label("No scene objects matched the current filter.", styles.SectionBody);
            }

            GUILayout.EndVertical();
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Label with a fixed 28 px height; its colours come entirely from the given style.
        /// </summary>
        private void DrawHeaderPill(string text, GUIStyle style)
        {
            GUILayout.Label(text, style, GUILayout.Height(28f));
        }

        /// <summary>
        /// Two-line button with the title above the subtitle. The active tab gets the active style,
        /// and switching tabs is deferred like every other click.
        /// </summary>
        private void DrawTabButton(SectorTab tab, string title, string subtitle, float height)
        {
            var style = _state.ActiveTab == tab ? _styles.SidebarTabActive : _styles.SidebarTab;
            if (GUILayout.Button(title + "\n" + subtitle, style, GUILayout.Height(height)))
            {
                _pendingAction = delegate { _state.ActiveTab = tab; };
            }
        }

        /// <summary>
        /// Cosmetic Boxes gets 132 px for its longer label; other kinds get 96 px. Selecting a kind
        /// also scrolls the list back to the top.
        /// </summary>
        private void DrawSpawnKindButton(SectorSpawnKind kind, string label)
        {
            var style = _state.ActiveSpawnKind == kind ? _styles.AccentButton : _styles.SubtleButton;
            var width = kind == SectorSpawnKind.CosmeticBox ? 132f : 96f;

            if (GUILayout.Button(label, style, GUILayout.Width(width), GUILayout.Height(28f)))
            {
                _pendingAction = delegate
                {
                    _state.ActiveSpawnKind = kind;
                    _state.SpawnScroll = Vector2.zero;
                };
            }
        }

        /// <summary>
        /// Lower-case names used in the spawn list count. Any other value reads "spawn".
        /// </summary>
        private static string GetSpawnKindLabel(SectorSpawnKind kind)
        {
            switch (kind)
            {
                case SectorSpawnKind.Enemy:
                    return "enemy";
                case SectorSpawnKind.Item:
                    return "item";
                case SectorSpawnKind.Valuable:
                    return "valuable";
                case SectorSpawnKind.CosmeticBox:
                    return "cosmetic box";
                default:
                    return "spawn";
            }
        }

        /// <summary>
        /// Fixed 212 × 110 card showing a label, a large value and a detail line.
        /// </summary>
        private void DrawStatCard(string label, string value, string detail)
        {
            var styles = _styles;
            GUILayout.BeginVertical(styles.StatCard, GUILayout.Width(212f), GUILayout.Height(110f));
            GUILayout.Label(label, styles.StatLabel);
            GUILayout.Label(value, styles.StatValue);
            GUILayout.Label(detail, styles.StatDetail);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// `enabled` only picks the style. The button itself is never disabled.
        /// </summary>
        private void DrawToggleButton(string label, bool enabled, Action action)
        {
            var style = enabled ? _styles.AccentButton : _styles.SubtleButton;
            if (GUILayout.Button(label, style, GUILayout.Width(160f), GUILayout.Height(34f)))
            {
                _pendingAction = action;
            }
        }

        /// <summary>
        /// Fixed 170 × 34 button. `danger` switches it to the DangerButton style.
        /// </summary>
        private void DrawActionButton(string label, Action action, bool danger = false)
        {
            var style = danger ? _styles.DangerButton : _styles.AccentButton;
            if (GUILayout.Button(label, style, GUILayout.Width(170f), GUILayout.Height(34f)))
            {
                _pendingAction = action;
            }
        }

        /// <summary>
        /// Smaller 90 × 30 button for per-row actions, with the subtle style unless `danger` is
        /// set.
        /// </summary>
        private void DrawInlineAction(string label, Action action, bool danger = false)
        {
            var style = danger ? _styles.DangerButton : _styles.SubtleButton;
            if (GUILayout.Button(label, style, GUILayout.Width(90f), GUILayout.Height(30f)))
            {
                _pendingAction = action;
            }
        }

        /// <summary>
        /// Hidden when the message is empty or whitespace, or once FlashUntil has passed.
        /// Time.unscaledTime keeps the expiry working even when the game's time scale is 0.
        /// </summary>
        private void DrawFlashMessage()
        {
            if (string.IsNullOrWhiteSpace(_state.FlashMessage) || Time.unscaledTime > _state.FlashUntil)
            {
                return;
            }

            // Width is capped at 560 and otherwise leaves 16 px on each side; e.g. an 800 px wide
            // screen gives 560 and a 400 px screen gives 368. The 40 px box sits 64 px above the
            // bottom, leaving a 24 px gap below it.
            var width = Mathf.Min(560f, Screen.width - 32f);
            GUI.Box(new Rect(16f, Screen.height - 64f, width, 40f), _state.FlashMessage, _styles.FlashBox);
        }

        /// <summary>
        /// Draws three concentric textures at the mouse. Input.mousePosition has its origin at the
        /// bottom-left, so y is flipped into GUI coordinates, which start at the top-left. Over the
        /// window the sizes grow from 18/9/4 to 24/12/6 px.
        /// </summary>
        private void DrawSectorCursor()
        {
            var styles = _styles;
            var mousePosition = Input.mousePosition;
            var cursorPosition = new Vector2(mousePosition.x, Screen.height - mousePosition.y);
            var isHoveringWindow = _state.WindowRect.Contains(cursorPosition);
            var diameter = isHoveringWindow ? 24f : 18f;
            var haloDiameter = isHoveringWindow ? 12f : 9f;
            var coreDiameter = isHoveringWindow ? 6f : 4f;

            // Each rect is offset by half its size so all three textures share the cursor point as
            // their centre, drawn with alpha blending from the largest to the smallest.
            GUI.DrawTexture(new Rect(cursorPosition.x - diameter * 0.5f, cursorPosition.y - diameter * 0.5f, diameter, diameter), styles.CursorGlow, ScaleMode.StretchToFill, true);
            GUI.DrawTexture(new Rect(cursorPosition.x - haloDiameter * 0.5f, cursorPosition.y - haloDiameter * 0.5f, haloDiameter, haloDiameter), styles.CursorHalo, ScaleMode.StretchToFill, true);
            GUI.DrawTexture(new Rect(cursorPosition.x - coreDiameter * 0.5f, cursorPosition.y - coreDiameter * 0.5f, coreDiameter, coreDiameter), styles.CursorCore, ScaleMode.StretchToFill, true);
        }

        /// <summary>
        /// Caps the size to the screen minus 24 px but never below 720 × 420, then keeps a 12 px
        /// margin. Example: on 1920 × 1080 a 2000 px wide rect at x 300 becomes 1896 wide, and x is
        /// clamped into [12, 12], giving 12. On a screen narrower than 744 px the 720 minimum wins,
        /// and Mathf.Max pins x at 12.
        /// </summary>
        private void ClampWindowToScreen()
        {
            var maxWidth = Mathf.Max(720f, Screen.width - 24f);
            var maxHeight = Mathf.Max(420f, Screen.height - 24f);
            var rect = _state.WindowRect;
            rect.width = Mathf.Min(rect.width, maxWidth);
            rect.height = Mathf.Min(rect.height, maxHeight);
            rect.x = Mathf.Clamp(rect.x, 12f, Mathf.Max(12f, Screen.width - rect.width - 12f));
            rect.y = Mathf.Clamp(rect.y, 12f, Mathf.Max(12f, Screen.height - rect.height - 12f));
            _state.WindowRect = rect;
        }

        /// <summary>
        /// Creates the styles once; every later call returns immediately.
        /// </summary>
        private void EnsureStyles()
        {
            if (_styles != null)
            {
                return;
            }

            _styles = new SectorStyles();
        }
    }
}
