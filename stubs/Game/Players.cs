// Stand-in for the game's player classes: PlayerAvatar (one per player; the local one is
// PlayerAvatar.instance), PlayerHealth, PlayerDeathHead (the head left behind on death, through
// which a player is revived), PlayerController (the local player's energy and speed) and
// PhysGrabber (the local player's grab strength).
using System.Collections.Generic;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>
    /// The local player's avatar: set in Start when isLocal is true; the host may also assign it.
    /// </summary>
    public static PlayerAvatar instance;

    /// <summary>
    /// Every avatar created and not destroyed, in creation order; dead avatars stay listed.
    /// </summary>
    internal static readonly List<PlayerAvatar> All = new List<PlayerAvatar>();

    public PlayerHealth playerHealth;
    public PlayerDeathHead playerDeathHead;
    public PhysGrabber physGrabber;
    public string playerName;
    public string steamID;
    public bool isLocal;
    public bool isDisabled;
    public bool deadSet;

    private void Awake()
    {
        All.Add(this);
    }

    private void Start()
    {
        if (isLocal)
        {
            instance = this;
        }
    }

    private void OnDestroy()
    {
        All.Remove(this);
    }

    private static void ResetStatics()
    {
        All.Clear();
    }

    /// <summary>
    /// The player dies: marked dead and disabled, health zero, and the avatar's object is turned
    /// off until a revive.
    /// </summary>
    public void PlayerDeath()
    {
        if (deadSet)
        {
            return;
        }
        deadSet = true;
        isDisabled = true;
        if (playerHealth)
        {
            playerHealth.health = 0;
        }
        gameObject.SetActive(false);
    }
}

public class PlayerHealth : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public int health = 100;
    public int maxHealth = 100;

    /// <summary>
    /// While true, Hurt does nothing.
    /// </summary>
    public bool godMode;

    /// <summary>
    /// Raises health by the amount, up to the maximum; nothing while the player is dead. The
    /// effect flag asks for the heal effect, which the stand-in does not show.
    /// </summary>
    public void Heal(int healAmount, bool effect)
    {
        if (healAmount <= 0 || (playerAvatar && playerAvatar.deadSet))
        {
            return;
        }
        health = Mathf.Min(maxHealth, health + healAmount);
    }

    /// <summary>
    /// Heals a player other than the local one; in the stand-in the same as Heal.
    /// </summary>
    public void HealOther(int healAmount, bool effect)
    {
        Heal(healAmount, effect);
    }

    /// <summary>
    /// Lowers health by the damage unless god mode is on or the player is dead; at zero the
    /// player dies.
    /// </summary>
    public void Hurt(int damage)
    {
        if (damage <= 0 || godMode || (playerAvatar && playerAvatar.deadSet))
        {
            return;
        }
        health = Mathf.Max(0, health - damage);
        if (health == 0 && playerAvatar)
        {
            playerAvatar.PlayerDeath();
        }
    }
}

public class PlayerDeathHead : MonoBehaviour
{
    public PlayerAvatar playerAvatar;

    /// <summary>
    /// True while the head lies in an extraction point, where it can be revived.
    /// </summary>
    public bool inExtractionPoint;

    /// <summary>
    /// Brings the dead player back with 1 health, but only while the head is in an extraction
    /// point; the head then leaves the point.
    /// </summary>
    public void Revive()
    {
        if (!inExtractionPoint || !playerAvatar || !playerAvatar.deadSet)
        {
            return;
        }
        playerAvatar.deadSet = false;
        playerAvatar.isDisabled = false;
        if (playerAvatar.playerHealth)
        {
            playerAvatar.playerHealth.health = 1;
        }
        playerAvatar.gameObject.SetActive(true);
        inExtractionPoint = false;
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public PlayerAvatar playerAvatarScript;
    public string playerSteamID;

    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;

    /// <summary>
    /// While true, energy is kept full each frame.
    /// </summary>
    public bool DebugEnergy;

    /// <summary>
    /// The speed override set by OverrideSpeed and the time it has left.
    /// </summary>
    public float overrideSpeedMultiplier = 1f;
    public float overrideSpeedTimer;

    /// <summary>
    /// The speed multiplier in force: the override while its time lasts, else 1.
    /// </summary>
    public float SpeedMultiplier => overrideSpeedTimer > 0f ? overrideSpeedMultiplier : 1f;

    private void Awake()
    {
        instance = this;
    }

    public void OverrideSpeed(float speedMultiplier, float time)
    {
        overrideSpeedMultiplier = speedMultiplier;
        overrideSpeedTimer = time;
    }

    private void Update()
    {
        if (overrideSpeedTimer > 0f)
        {
            overrideSpeedTimer = Mathf.Max(0f, overrideSpeedTimer - Time.deltaTime);
        }
        if (DebugEnergy)
        {
            EnergyCurrent = EnergyStart;
        }
    }
}

public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;

    public float grabStrength = 1f;

    private void Awake()
    {
        instance = this;
    }
}
