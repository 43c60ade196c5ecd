/*
 * Runs the Scene Rail: a cache of the active scene's objects the overlay can act on, the freecam,
 * the level-point and mesh visualizers, the object browser's focus and delete, and the copy forge
 * that places local visual copies. The cache is rebuilt on the first visible Tick after
 * MarkSceneCacheDirty, or at once by RefreshSceneCacheNow. Freecam detaches the main camera so it
 * flies while the player stays in place, and puts it back on exit. A copy follows the camera until
 * a click away from the window places it. Each outcome is reported as a toast on the shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.SpawnBrowser
{
    /// <summary>
    /// Holds the scene cache, the detached camera and the unplaced copy; everything else is looked
    /// up in the scene when needed.
    /// </summary>
    internal sealed class SectorSceneController
    {
        /// <summary>
        /// Largest page QueryObjects returns; TotalMatches still counts every match.
        /// </summary>
        private const int MaxQueryResults = 40;
        private const float FreecamSpeed = 8f;
        private const float FreecamFastMultiplier = 3f;
        private const float FreecamLookSpeed = 20f;
        /// <summary>
        /// How far in front of the camera an unplaced copy is held.
        /// </summary>
        private const float CopyDistance = 4f;

        /// <summary>
        /// Blocked every frame while freecam is on, so the player does not move with the camera.
        /// </summary>
        private static readonly List<InputKey> FreecamBlockedInputs = new List<InputKey>
        {
            InputKey.Left,
            InputKey.Right,
            InputKey.Up,
            InputKey.Down,
            InputKey.Sprint,
            InputKey.Crouch,
            InputKey.Jump,
            InputKey.Tumble,
            InputKey.Grab
        };

        private readonly ManualLogSource _logger;
        private readonly SectorOverlayState _state;
        private readonly List<SectorSceneObjectInfo> _cache = new List<SectorSceneObjectInfo>();
        private readonly Dictionary<int, GameObject> _cachedObjects = new Dictionary<int, GameObject>();
        private bool _cacheDirty = true;

        private bool _freecamActive;
        private Camera _freecamCamera;
        private Transform _cameraParent;
        private Vector3 _cameraLocalPosition;
        private Quaternion _cameraLocalRotation;
        private float _freecamYaw;
        private float _freecamPitch;

        /// <summary>
        /// The copy that follows the camera until it is placed; null when copy forge is off.
        /// </summary>
        private GameObject _copyPreview;
        private Material _lineMaterial;

        public SectorSceneController(ManualLogSource logger, SectorOverlayState state)
        {
            _logger = logger;
            _state = state;
        }

        public void MarkSceneCacheDirty()
        {
            _cacheDirty = true;
        }

        public void RefreshSceneCacheNow()
        {
            RebuildCache();
            _state.PushToast($"Scene scan found {_cache.Count} object(s).");
        }

        /// <summary>
        /// Meant to run once per frame. Freecam flies only while the window is hidden, so typing in
        /// the window does not move the camera.
        /// </summary>
        public void Tick(bool overlayVisible)
        {
            try
            {
                if (_cacheDirty && overlayVisible)
                {
                    RebuildCache();
                }

                if (_freecamActive)
                {
                    TickFreecam(overlayVisible);
                }

                if (_copyPreview != null)
                {
                    TickCopyForge();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
            }
        }

        /// <summary>
        /// Leaves freecam, drops an unplaced copy and clears the cache, without a toast.
        /// </summary>
        public void Reset()
        {
            ExitFreecam();
            if (_copyPreview != null)
            {
                UnityEngine.Object.Destroy(_copyPreview);
            }
            _copyPreview = null;
            _cache.Clear();
            _cachedObjects.Clear();
            _cacheDirty = true;
        }

        public SectorSceneSnapshot GetSnapshot()
        {
            bool copyForgeActive = _copyPreview != null;
            string modeLabel = copyForgeActive ? "COPY FORGE ACTIVE" : _freecamActive ? "FREECAM ACTIVE" : "PLAYER VIEW";
            return new SectorSceneSnapshot(
                _freecamActive,
                copyForgeActive,
                _cache.Count,
                UnityEngine.Object.FindObjectsByType<LevelPoint>(FindObjectsSortMode.None).Length,
                _cache.Count(entry => entry.RendererCount > 0),
                modeLabel);
        }

        /// <summary>
        /// Matches the search against name, path and category ignoring case; a blank search
        /// matches everything. Entries keep scan order and are cut to MaxQueryResults.
        /// </summary>
        public SectorSceneQueryResult QueryObjects(string search)
        {
            string text = (search ?? string.Empty).Trim();
            List<SectorSceneObjectInfo> matches = string.IsNullOrEmpty(text)
                ? _cache
                : _cache.Where(entry => entry.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                        entry.Path.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                        entry.Category.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return new SectorSceneQueryResult(matches.Take(MaxQueryResults).ToList(), matches.Count);
        }

        public SectorSceneObjectInfo GetSelectedObject()
        {
            return _cache.FirstOrDefault(entry => entry.InstanceId == _state.SelectedSceneObjectId);
        }

        public void ToggleFreecam()
        {
            if (_freecamActive)
            {
                ExitFreecam();
                _state.PushToast("Freecam disabled. Camera returned to the player.");
                return;
            }

            Camera camera = Camera.main;
            if (camera == null)
            {
                _state.PushToast("No active camera for freecam.");
                return;
            }

            // The camera's place under its parent is saved so exiting puts it back exactly.
            _freecamActive = true;
            _freecamCamera = camera;
            _cameraParent = camera.transform.parent;
            _cameraLocalPosition = camera.transform.localPosition;
            _cameraLocalRotation = camera.transform.localRotation;
            camera.transform.SetParent(null, true);
            ReadFreecamAngles();
            _state.PushToast("Freecam enabled. Hide the window to fly: WASD, Q/E, Shift, mouse.");
        }

        public void FocusObject(int instanceId)
        {
            if (!TryGetCachedObject(instanceId, out GameObject target, out SectorSceneObjectInfo info))
            {
                return;
            }

            _state.SelectedSceneObjectId = instanceId;
            Camera camera = Camera.main;
            if (camera == null)
            {
                _state.PushToast("Selected " + info.Name + ". No camera to point at it.");
                return;
            }

            camera.transform.LookAt(target.transform.position);
            if (_freecamActive && camera == _freecamCamera)
            {
                ReadFreecamAngles();
            }
            _state.PushToast("Focused " + info.Name + ".");
        }

        /// <summary>
        /// Builds a copy of the object's meshes and materials only, with no colliders, scripts or
        /// network view, marks it with the source's name, and holds it in front of the camera.
        /// </summary>
        public void BeginCopyForge(int instanceId)
        {
            if (!TryGetCachedObject(instanceId, out GameObject source, out SectorSceneObjectInfo info))
            {
                return;
            }

            if (!info.CanCopy)
            {
                _state.PushToast(info.Name + " has no meshes to copy.");
                return;
            }

            if (_copyPreview != null)
            {
                UnityEngine.Object.Destroy(_copyPreview);
            }

            GameObject copy = new GameObject("Copy of " + source.name);
            copy.AddComponent<SectorPlacedCopyMarker>().SourceName = source.name;
            SectorCopyAssets assets = copy.AddComponent<SectorCopyAssets>();
            Quaternion inverseRotation = Quaternion.Inverse(source.transform.rotation);
            foreach (MeshRenderer renderer in source.GetComponentsInChildren<MeshRenderer>(true))
            {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    continue;
                }

                GameObject part = new GameObject(renderer.gameObject.name);
                part.transform.SetParent(copy.transform, false);
                part.transform.localPosition = inverseRotation * (renderer.transform.position - source.transform.position);
                part.transform.localRotation = inverseRotation * renderer.transform.rotation;
                part.transform.localScale = renderer.transform.lossyScale;

                // The mesh and material are cloned so the copy owns them; SectorCopyAssets
                // destroys the clones with the copy.
                Mesh mesh = UnityEngine.Object.Instantiate(filter.sharedMesh);
                assets.Track(mesh);
                part.AddComponent<MeshFilter>().sharedMesh = mesh;
                MeshRenderer partRenderer = part.AddComponent<MeshRenderer>();
                if (renderer.sharedMaterial != null)
                {
                    Material material = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
                    assets.Track(material);
                    partRenderer.sharedMaterial = material;
                }
            }

            _copyPreview = copy;
            HoldCopyInFront();
            _state.PushToast("Copy forge armed for " + info.Name + ". Click away from the window to place it.");
        }

        /// <summary>
        /// Only local objects and placed copies can go; players and networked objects never do.
        /// </summary>
        public void DeleteObject(int instanceId)
        {
            if (!TryGetCachedObject(instanceId, out GameObject target, out SectorSceneObjectInfo info))
            {
                return;
            }

            if (!info.CanDelete)
            {
                _state.PushToast(info.Name + " is protected and cannot be deleted.");
                return;
            }

            UnityEngine.Object.Destroy(target);
            _cache.Remove(info);
            _cachedObjects.Remove(instanceId);
            if (_state.SelectedSceneObjectId == instanceId)
            {
                _state.SelectedSceneObjectId = 0;
            }
            _state.PushToast("Deleted " + info.Name + ".");
        }

        /// <summary>
        /// Runs in OnGUI whether the window is open or not, and draws only in the repaint pass.
        /// Level points are labelled and linked, mesh objects get a marker line and their name,
        /// and mesh bounds are boxed, all projected through the active camera.
        /// </summary>
        public void DrawOverlay()
        {
            if (!_state.ShowLevelPoints && !_state.ShowMeshLabels && !_state.ShowMeshBounds)
            {
                return;
            }

            Camera camera = Camera.main;
            if (camera == null || Event.current == null || Event.current.type != EventType.Repaint)
            {
                return;
            }

            List<(Vector3 From, Vector3 To)> lines = new List<(Vector3 From, Vector3 To)>();
            if (_state.ShowLevelPoints)
            {
                DrawLevelPoints(camera, lines);
            }

            if (_state.ShowMeshLabels || _state.ShowMeshBounds)
            {
                foreach (SectorSceneObjectInfo entry in _cache.Where(entry => entry.RendererCount > 0))
                {
                    if (_cachedObjects.TryGetValue(entry.InstanceId, out GameObject target) && target != null)
                    {
                        DrawMeshObject(camera, entry, target, lines);
                    }
                }
            }

            DrawLines(lines);
        }

        private void DrawLevelPoints(Camera camera, List<(Vector3 From, Vector3 To)> lines)
        {
            HashSet<(int, int)> drawnLinks = new HashSet<(int, int)>();
            foreach (LevelPoint point in UnityEngine.Object.FindObjectsByType<LevelPoint>(FindObjectsSortMode.None))
            {
                Vector3 screen = camera.WorldToScreenPoint(point.transform.position);
                if (screen.z > 0f)
                {
                    GUI.Label(new Rect(screen.x - 40f, Screen.height - screen.y - 22f, 80f, 20f), point.name);
                }

                if (point.ConnectedPoints == null)
                {
                    continue;
                }

                foreach (LevelPoint other in point.ConnectedPoints)
                {
                    if (other == null)
                    {
                        continue;
                    }

                    // A link listed on both points is drawn once.
                    int a = point.GetInstanceID();
                    int b = other.GetInstanceID();
                    if (drawnLinks.Add((Math.Min(a, b), Math.Max(a, b))))
                    {
                        Vector3 otherScreen = camera.WorldToScreenPoint(other.transform.position);
                        if (screen.z > 0f && otherScreen.z > 0f)
                        {
                            lines.Add((screen, otherScreen));
                        }
                    }
                }
            }
        }

        private void DrawMeshObject(Camera camera, SectorSceneObjectInfo entry, GameObject target, List<(Vector3 From, Vector3 To)> lines)
        {
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0)
            {
                return;
            }

            Bounds bounds = renderers[0].bounds;
            foreach (Renderer renderer in renderers.Skip(1))
            {
                bounds.Encapsulate(renderer.bounds);
            }

            if (_state.ShowMeshLabels)
            {
                // The marker rises from the centre of the bounds to half a metre above their top,
                // where the name is written.
                Vector3 bottom = camera.WorldToScreenPoint(bounds.center);
                Vector3 top = camera.WorldToScreenPoint(bounds.center + Vector3.up * (bounds.extents.y + 0.5f));
                if (bottom.z > 0f && top.z > 0f)
                {
                    lines.Add((bottom, top));
                    GUI.Label(new Rect(top.x - 80f, Screen.height - top.y - 20f, 160f, 20f), entry.Name);
                }
            }

            if (_state.ShowMeshBounds)
            {
                float minX = float.MaxValue;
                float minY = float.MaxValue;
                float maxX = float.MinValue;
                float maxY = float.MinValue;
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 point = new Vector3(
                        (corner & 1) == 0 ? bounds.min.x : bounds.max.x,
                        (corner & 2) == 0 ? bounds.min.y : bounds.max.y,
                        (corner & 4) == 0 ? bounds.min.z : bounds.max.z);
                    Vector3 screen = camera.WorldToScreenPoint(point);
                    if (screen.z <= 0f)
                    {
                        // A box partly behind the camera cannot be framed on screen.
                        return;
                    }
                    minX = Mathf.Min(minX, screen.x);
                    maxX = Mathf.Max(maxX, screen.x);
                    minY = Mathf.Min(minY, screen.y);
                    maxY = Mathf.Max(maxY, screen.y);
                }
                GUI.Box(new Rect(minX, Screen.height - maxY, maxX - minX, maxY - minY), string.Empty);
            }
        }

        /// <summary>
        /// Screen points have a bottom-left origin, which is what the pixel matrix expects.
        /// </summary>
        private void DrawLines(List<(Vector3 From, Vector3 To)> lines)
        {
            if (lines.Count == 0)
            {
                return;
            }

            if (_lineMaterial == null)
            {
                _lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored")) { hideFlags = HideFlags.HideAndDontSave };
            }

            GL.PushMatrix();
            _lineMaterial.SetPass(0);
            GL.LoadPixelMatrix();
            GL.Begin(GL.LINES);
            GL.Color(new Color(0.98f, 0.62f, 0.22f, 0.9f));
            foreach ((Vector3 from, Vector3 to) in lines)
            {
                GL.Vertex3(from.x, from.y, 0f);
                GL.Vertex3(to.x, to.y, 0f);
            }
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Looks the id up in the cache; a missing or destroyed object posts a toast, is dropped
        /// from the cache, and returns false.
        /// </summary>
        private bool TryGetCachedObject(int instanceId, out GameObject target, out SectorSceneObjectInfo info)
        {
            info = _cache.FirstOrDefault(entry => entry.InstanceId == instanceId);
            if (info != null && _cachedObjects.TryGetValue(instanceId, out target) && target != null)
            {
                return true;
            }

            if (info != null)
            {
                _cache.Remove(info);
            }
            _cachedObjects.Remove(instanceId);
            target = null;
            _state.PushToast("That object is no longer in the scene. Refresh the browser.");
            return false;
        }

        /// <summary>
        /// Walks the active scene from its roots. The camera and the plug-in's own object are
        /// skipped with everything under them, and so is an unplaced copy. The topmost object that
        /// qualifies is listed and its children are not, so an enemy and its meshes are one entry.
        /// </summary>
        private void RebuildCache()
        {
            _cacheDirty = false;
            _cache.Clear();
            _cachedObjects.Clear();
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                Visit(root, string.Empty);
            }
        }

        private void Visit(GameObject gameObject, string parentPath)
        {
            if (gameObject == null || gameObject == _copyPreview || gameObject.GetComponent<Camera>() != null || gameObject.GetComponent<BaseUnityPlugin>() != null)
            {
                return;
            }

            string path = string.IsNullOrEmpty(parentPath) ? gameObject.name : parentPath + "/" + gameObject.name;
            string category = GetCategory(gameObject);
            if (category != null)
            {
                SectorSceneObjectInfo info = Describe(gameObject, path, category);
                _cache.Add(info);
                _cachedObjects[info.InstanceId] = gameObject;
                return;
            }

            for (int index = 0; index < gameObject.transform.childCount; index++)
            {
                Visit(gameObject.transform.GetChild(index).gameObject, path);
            }
        }

        /// <summary>
        /// The first kind that fits names the category; null means the object is not tracked.
        /// </summary>
        private static string GetCategory(GameObject gameObject)
        {
            if (gameObject.GetComponent<PlayerAvatar>() != null)
                return "Player";
            if (gameObject.GetComponent<EnemyParent>() != null || gameObject.GetComponent<Enemy>() != null)
                return "Enemy";
            if (gameObject.GetComponent<ValuableObject>() != null)
                return "Valuable";
            if (gameObject.GetComponent<ExtractionPoint>() != null)
                return "Extraction";
            if (gameObject.GetComponent<SectorPlacedCopyMarker>() != null)
                return "Placed Copy";
            if (gameObject.GetComponent<PhotonView>() != null)
                return "Network";
            if (gameObject.GetComponent<Renderer>() != null)
                return "Mesh";
            if (gameObject.GetComponent<Collider>() != null)
                return "Collider";
            return null;
        }

        /// <summary>
        /// A Photon view on the object, above it or below it makes it networked, so it cannot be
        /// deleted; players never can. Anything with a mesh renderer can be copied.
        /// </summary>
        private static SectorSceneObjectInfo Describe(GameObject gameObject, string path, string category)
        {
            int rendererCount = gameObject.GetComponentsInChildren<Renderer>(true).Length;
            bool hasCollider = gameObject.GetComponentsInChildren<Collider>(true).Length > 0;
            bool hasPhotonView = gameObject.transform.GetComponentInParent<PhotonView>() != null || gameObject.GetComponentsInChildren<PhotonView>(true).Length > 0;
            bool canDelete = category != "Player" && !hasPhotonView;
            bool canCopy = gameObject.GetComponentsInChildren<MeshRenderer>(true).Length > 0;
            return new SectorSceneObjectInfo(
                gameObject.GetInstanceID(),
                gameObject.name,
                path,
                category,
                gameObject.transform.position,
                gameObject.activeInHierarchy,
                rendererCount,
                hasCollider,
                hasPhotonView,
                canDelete,
                canCopy);
        }

        /// <summary>
        /// Blocks the player's controls every frame, and flies the camera with WASD, Q/E and the
        /// mouse only while the window is hidden. A camera destroyed under freecam ends it.
        /// </summary>
        private void TickFreecam(bool overlayVisible)
        {
            if (_freecamCamera == null)
            {
                ExitFreecam();
                _state.PushToast("Freecam camera was lost. Freecam disabled.");
                return;
            }

            if (InputManager.instance)
            {
                InputManager.instance.DisableControlsSpecific(0.1f, FreecamBlockedInputs);
            }

            if (overlayVisible)
            {
                return;
            }

            _freecamYaw += Input.GetAxis("Mouse X") * FreecamLookSpeed;
            _freecamPitch = Mathf.Clamp(_freecamPitch - Input.GetAxis("Mouse Y") * FreecamLookSpeed, -89f, 89f);
            Transform cameraTransform = _freecamCamera.transform;
            cameraTransform.rotation = Quaternion.Euler(_freecamPitch, _freecamYaw, 0f);

            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += cameraTransform.forward;
            if (Input.GetKey(KeyCode.S)) move -= cameraTransform.forward;
            if (Input.GetKey(KeyCode.D)) move += cameraTransform.right;
            if (Input.GetKey(KeyCode.A)) move -= cameraTransform.right;
            if (Input.GetKey(KeyCode.E)) move += Vector3.up;
            if (Input.GetKey(KeyCode.Q)) move -= Vector3.up;
            float speed = FreecamSpeed * (Input.GetKey(KeyCode.LeftShift) ? FreecamFastMultiplier : 1f);
            cameraTransform.position += move.normalized * speed * Time.unscaledDeltaTime;
        }

        /// <summary>
        /// Puts the camera back under its old parent at its old local place. Safe to call when
        /// freecam is off.
        /// </summary>
        private void ExitFreecam()
        {
            if (_freecamCamera != null)
            {
                Transform cameraTransform = _freecamCamera.transform;
                cameraTransform.SetParent(_cameraParent, false);
                cameraTransform.localPosition = _cameraLocalPosition;
                cameraTransform.localRotation = _cameraLocalRotation;
            }

            _freecamActive = false;
            _freecamCamera = null;
            _cameraParent = null;
        }

        /// <summary>
        /// Takes yaw and pitch from the camera's current aim, so flying carries on from there.
        /// </summary>
        private void ReadFreecamAngles()
        {
            Vector3 euler = _freecamCamera.transform.eulerAngles;
            _freecamYaw = euler.y;
            _freecamPitch = euler.x > 180f ? euler.x - 360f : euler.x;
        }

        private void HoldCopyInFront()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                _copyPreview.transform.position = camera.transform.position + camera.transform.forward * CopyDistance;
                _copyPreview.transform.rotation = Quaternion.Euler(0f, camera.transform.eulerAngles.y, 0f);
            }
        }

        /// <summary>
        /// Holds the copy in front of the camera, turned only around the vertical axis, until a
        /// left click that is not on the open window places it where it is.
        /// </summary>
        private void TickCopyForge()
        {
            HoldCopyInFront();
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            Vector2 guiMouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            if (_state.Visible && _state.WindowRect.Contains(guiMouse))
            {
                return;
            }

            SectorPlacedCopyMarker marker = _copyPreview.GetComponent<SectorPlacedCopyMarker>();
            _copyPreview = null;
            _cacheDirty = true;
            _state.PushToast("Placed a copy of " + (marker != null ? marker.SourceName : "the object") + ".");
        }
    }
}
