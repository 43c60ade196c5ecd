/*
 * Adds a hotkey-toggled overlay window and keeps the mouse cursor, game controls and Photon
 * callbacks in step with whether it is open. Awake builds one shared SectorOverlayState and hands
 * it to the catalog, actions, scene controller and UI, which all read and change it. Each Update
 * first runs any queued UI action, then handles the toggle and Escape keys, ticks actions and the
 * scene, attaches or detaches Photon callbacks depending on room membership, and finally applies
 * or restores the cursor. A scene change or disable hands the cursor back, resets helpers and
 * hides the window.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.SpawnBrowser
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    internal sealed class SectorPlugin : BaseUnityPlugin, IOnEventCallback
    {
        internal const string PluginGuid = "Alranix.SpawnBrowser";
        internal const string PluginName = "SelviRex";
        internal const string PluginVersion = "4.6.1";

        /// <summary>
        /// The UI receives this entry, so rebinding the key there changes what Update polls.
        /// </summary>
        private ConfigEntry<KeyCode> _toggleKey;
        private SectorOverlayState _state;
        private SectorCatalog _catalog;
        private SectorActions _actions;
        private SectorSceneController _scene;
        private SectorUi _ui;
        /// <summary>
        /// True while the cursor state from before opening is saved in the two fields below; those
        /// fields are only meaningful while this is true.
        /// </summary>
        private bool _cursorCaptured;
        private bool _photonCallbacksAttached;
        private bool _previousCursorVisible;
        private CursorLockMode _previousCursorLockState;
        private Texture2D _sectorCursorTexture;

        /// <summary>
        /// Passed to the game's input manager on every frame the window is open, so these controls
        /// stay blocked while it is open.
        /// </summary>
        private static readonly List<InputKey> BrowserInputs = new List<InputKey>
        {
            InputKey.Left,
            InputKey.Right,
            InputKey.Flashlight,
            InputKey.Map,
            InputKey.Up,
            InputKey.Down,
            InputKey.Sprint,
            InputKey.Crouch,
            InputKey.Grab,
            InputKey.Tumble,
            InputKey.Jump,
            InputKey.Esc,
            InputKey.Chat,
            InputKey.Tab
        };

        /// <summary>
        /// Shared state is created first because every other helper takes it in its constructor.
        /// </summary>
        private void Awake()
        {
            _toggleKey = Config.Bind("Input", "ToggleKey", KeyCode.Insert, "Toggle the SelviRex window.");

            _state = new SectorOverlayState();
            _catalog = new SectorCatalog(Logger);
            _actions = new SectorActions(Logger, _state, _catalog);
            _scene = new SectorSceneController(Logger, _state);
            _ui = new SectorUi(Logger, _state, _catalog, _actions, _scene, _toggleKey);

            SceneManager.activeSceneChanged += SceneChanged;

            Logger.LogInfo($"SelviRex {PluginVersion} loaded. Press {_toggleKey.Value} to open the Alranix control suite.");
        }

        private void Update()
        {
            // Guards against Update running before Awake has finished building the helpers.
            if (_state == null || _actions == null || _scene == null || _toggleKey == null)
            {
                return;
            }

            _ui?.ApplyAction();

            // While the UI is capturing a new toggle key, neither the hotkey nor Escape acts, so
            // the key pressed for the binding does not also toggle or close the window.
            bool capturingToggleKey = _ui?.IsCapturingToggleKey == true;

            if (!capturingToggleKey && Input.GetKeyDown(_toggleKey.Value))
            {
                bool isOpening = !_state.Visible;
                _state.Visible = !_state.Visible;
                if (isOpening)
                {
                    // Only on opening, so each time the window appears the scene helper starts
                    // from a fresh cache.
                    _scene.MarkSceneCacheDirty();
                }
                _state.PushToast(_state.Visible ? "SelviRex opened." : "SelviRex hidden.");
            }

            // Escape only hides the window; unlike the hotkey it posts no toast.
            if (_state.Visible && !capturingToggleKey && Input.GetKeyDown(KeyCode.Escape))
            {
                _state.Visible = false;
            }

            _actions.Tick();
            _scene.Tick(_state.Visible);

            // Polled every frame, so callbacks are added when entering a room and removed on
            // leaving without extra hooks.
            UpdatePhotonCallbackState();

            if (_state.Visible)
            {
                ApplySectorCursor();
            }
            else
            {
                RestoreCursorState();
            }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update, so a lock applied elsewhere earlier in the frame
            // is undone while the window is open and focused.
            if (!_cursorCaptured || _state?.Visible != true || !Application.isFocused)
            {
                return;
            }

            if (Cursor.lockState != CursorLockMode.None)
            {
                Cursor.lockState = CursorLockMode.None;
            }
            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }
        }

        private void OnGUI()
        {
            _ui?.Draw();
            _scene?.DrawOverlay();
        }

        /// <summary>
        /// The cursor is restored before Visible is cleared, so the next Update's
        /// RestoreCursorState finds nothing captured and returns.
        /// </summary>
        private void SceneChanged(Scene previous, Scene next)
        {
            RestoreCursorState();
            _scene?.Reset();
            _catalog?.Invalidate();
            _ui?.CancelAction();
            if (_state == null)
            {
                return;
            }

            _state.ToggleKeyCaptureActive = false;
            _state.ToggleKeyPresetPickerOpen = false;
            
            RunManager run = RunManager.instance;
            // Local power state is reset only when the new level is the main menu, not on every
            // level load.
            if (run && run.levelCurrent != null && run.levelCurrent == run.levelMainMenu)
            {
                _actions?.ResetLocalPowerState();
            }
            _state.Visible = false;
        }

        private void OnDisable()
        {
            _ui?.CancelAction();
            _actions?.ResetLocalPowerState();
            DetachPhotonCallbacks();
            RestoreCursorState();
            _scene?.Reset();
        }

        /// <summary>
        /// Ignored outside a room and before the state exists; otherwise every Photon event is
        /// passed to SectorNetwork with the shared state.
        /// </summary>
        public void OnEvent(EventData photonEvent)
        {
            if (_state == null || !PhotonNetwork.InRoom)
            {
                return;
            }

            SectorNetwork.HandleEvent(photonEvent, _state);
        }

        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= SceneChanged;
            // The texture uses HideAndDontSave, so Unity does not unload it on its own and it has
            // to be destroyed here.
            if (_sectorCursorTexture)
            {
                Destroy(_sectorCursorTexture);
            }
        }

        private void UpdatePhotonCallbackState()
        {
            if (_state != null && PhotonNetwork.InRoom)
            {
                AttachPhotonCallbacks();
            }
            else
            {
                DetachPhotonCallbacks();
            }
        }

        /// <summary>
        /// The flag makes repeated calls from Update register the plugin only once.
        /// </summary>
        private void AttachPhotonCallbacks()
        {
            if (_photonCallbacksAttached)
            {
                return;
            }

            PhotonNetwork.AddCallbackTarget(this);
            _photonCallbacksAttached = true;
        }

        private void DetachPhotonCallbacks()
        {
            if (!_photonCallbacksAttached)
            {
                return;
            }

            PhotonNetwork.RemoveCallbackTarget(this);
            _photonCallbacksAttached = false;
        }

        private void ApplySectorCursor()
        {
            // The previous cursor is saved only on the first frame after opening, so later frames
            // cannot overwrite it with the overlay's own cursor state.
            if (!_cursorCaptured)
            {
                _previousCursorVisible = Cursor.visible;
                _previousCursorLockState = Cursor.lockState;
                _cursorCaptured = true;
                EnsureSectorCursorTexture();
                // The hotspot of (16,16) puts the click point at the centre of the 32×32 ring
                // texture.
                Cursor.SetCursor(_sectorCursorTexture, new Vector2(16f, 16f), CursorMode.Auto);
            }

            if (InputManager.instance)
            {
                InputManager.instance.DisableControlsSpecific(0.1f, BrowserInputs);
            }
            if (MenuCursor.instance)
            {
                MenuCursor.instance.OverrideHide(0.1f);
            }

            // Controls stay blocked even when the game window loses focus, but the cursor is only
            // unlocked and shown while it has focus.
            if (!Application.isFocused)
            {
                return;
            }

            if (CursorManager.instance)
            {
                CursorManager.instance.Unlock(0.25f);
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
            }
            Cursor.visible = true;
        }

        private void RestoreCursorState()
        {
            if (!_cursorCaptured)
            {
                return;
            }

            _cursorCaptured = false;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            // Unlock is called before the saved lock state is assigned, so the saved value is the
            // last one written.
            if (_previousCursorLockState == CursorLockMode.Locked && CursorManager.instance)
            {
                CursorManager.instance.Unlock(0f);
            }
            Cursor.lockState = _previousCursorLockState;
            Cursor.visible = _previousCursorVisible;

            if (MenuCursor.instance)
            {
                MenuCursor.instance.OverrideHideReset();
                // Show is called only when the cursor had been unlocked but hidden before opening.
                if (_previousCursorLockState == CursorLockMode.None && !_previousCursorVisible)
                {
                    MenuCursor.instance.Show();
                }
            }
        }

        /// <summary>
        /// Builds a 32×32 set of rings centred on (15.5,15.5): distance ≤2.25 gives a near-white
        /// core, ≤5.2 an opaque red ring, ≤7.4 a 40% alpha red glow, and anything farther is clear.
        /// For example, pixel (15,15) is about 0.71 away and is part of the core, while (20,15) is
        /// about 4.53 away and falls in the red ring.
        /// </summary>
        private void EnsureSectorCursorTexture()
        {
            if (_sectorCursorTexture != null)
            {
                return;
            }

            const int size = 32;
            _sectorCursorTexture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                hideFlags = HideFlags.HideAndDontSave
            };
            for (int y = 0; y < _sectorCursorTexture.height; y++)
            {
                for (int x = 0; x < _sectorCursorTexture.width; x++)
                {
                    float dx = x - 15.5f;
                    float dy = y - 15.5f;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    Color pixel = Color.clear;
                    if (distance <= 2.25f)
                    {
                        pixel = new Color(1f, 0.94f, 0.94f, 1f);
                    }
                    else if (distance <= 5.2f)
                    {
                        pixel = new Color(0.98f, 0.22f, 0.16f, 1f);
                    }
                    else if (distance <= 7.4f)
                    {
                        pixel = new Color(1f, 0.2f, 0.16f, 0.4f);
                    }
                    _sectorCursorTexture.SetPixel(x, y, pixel);
                }
            }
            // Apply uploads the SetPixel changes; without it the cursor would show the texture's
            // initial contents.
            _sectorCursorTexture.Apply();
        }
    }
}
