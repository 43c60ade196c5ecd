// Stand-in for the game's input and interface classes: InputManager and InputKey (the game's
// named controls, which can be switched off for a time), MenuCursor (the game's own menu cursor),
// CursorManager (which keeps the system cursor locked unless asked to unlock it) and CurrencyUI
// (the cash shown to the player).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's named controls.
/// </summary>
public enum InputKey
{
    Left,
    Right,
    Flashlight,
    Map,
    Up,
    Down,
    Sprint,
    Crouch,
    Grab,
    Tumble,
    Jump,
    Esc,
    Chat,
    Tab
}

public class InputManager : MonoBehaviour
{
    public static InputManager instance;

    /// <summary>
    /// For each switched-off control, the time it comes back on.
    /// </summary>
    private readonly Dictionary<InputKey, float> _disabledUntil = new Dictionary<InputKey, float>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Switches the controls off for the time from now; a longer earlier switch-off is kept.
    /// </summary>
    public void DisableControlsSpecific(float time, List<InputKey> inputs)
    {
        if (inputs == null)
        {
            return;
        }
        float until = Time.time + time;
        foreach (InputKey input in inputs)
        {
            if (!_disabledUntil.TryGetValue(input, out float current) || current < until)
            {
                _disabledUntil[input] = until;
            }
        }
    }

    /// <summary>
    /// True while the control is switched off.
    /// </summary>
    public bool IsDisabled(InputKey input) => _disabledUntil.TryGetValue(input, out float until) && Time.time < until;
}

public class MenuCursor : MonoBehaviour
{
    public static MenuCursor instance;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Hides the cursor for the time from now, ends such a hide at once, or shows the cursor. The
    /// stand-in draws no menu cursor, so these change nothing.
    /// </summary>
    public void OverrideHide(float time)
    {
    }

    public void OverrideHideReset()
    {
    }

    public void Show()
    {
    }
}

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;

    /// <summary>
    /// The system cursor is kept unlocked until this time.
    /// </summary>
    public float unlockUntil;

    public bool Unlocked => Time.time < unlockUntil;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Unlocks and shows the system cursor now and keeps it so for the time from now.
    /// </summary>
    public void Unlock(float time)
    {
        unlockUntil = Time.time + time;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// While an unlock lasts the cursor stays unlocked; otherwise it is locked and hidden again,
    /// as in play.
    /// </summary>
    private void Update()
    {
        if (Unlocked)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }
}

public class CurrencyUI : MonoBehaviour
{
    public static CurrencyUI instance;

    /// <summary>
    /// The cash shown, as read by the last FetchCurrency.
    /// </summary>
    public int shownCurrency;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Reads the run's cash into the shown value.
    /// </summary>
    public void FetchCurrency()
    {
        shownCurrency = SemiFunc.StatGetRunCurrency();
    }
}
