// Stand-in for the game's enemy classes: EnemyDirector (the enemy catalogue by difficulty, the
// spawned enemies and the debug switches), EnemyParent (an enemy's root, which spawns and despawns
// its body on timers), Enemy (the body), EnemySetup (an enemy profile asset) and PrefabRef (a
// prefab named by its resource path).
using System.Collections.Generic;
using UnityEngine;

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;

    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty2 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty3 = new List<EnemySetup>();

    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();

    /// <summary>
    /// Steam IDs of the players enemies do not see.
    /// </summary>
    public List<string> debugNoVision = new List<string>();

    /// <summary>
    /// When true, enemies skip the idle pause between spawns.
    /// </summary>
    public bool debugNoSpawnIdlePause;

    /// <summary>
    /// When true, enemies spawn close to the players.
    /// </summary>
    public bool debugSpawnClose;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Registers an enemy that has taken its first spawn point among the spawned enemies, once.
    /// </summary>
    public void FirstSpawnPointAdd(EnemyParent enemyParent)
    {
        if (enemyParent && !enemiesSpawned.Contains(enemyParent))
        {
            enemiesSpawned.Add(enemyParent);
        }
    }
}

public class EnemyParent : MonoBehaviour
{
    /// <summary>
    /// The enemy's body; when unset, the first Enemy below this object.
    /// </summary>
    public Enemy enemy;

    /// <summary>
    /// True while the body is in the level.
    /// </summary>
    public bool Spawned;

    /// <summary>
    /// True once the enemy is set up; only a set-up enemy spawns.
    /// </summary>
    public bool SetupDone;

    public bool firstSpawnPointUsed;

    /// <summary>
    /// Time the body must stay spawned before a despawn can take it, and time a despawned body
    /// stays away.
    /// </summary>
    public float SpawnedTimer;
    public float DespawnedTimer;

    private Enemy Body => enemy ? enemy : GetComponentInChildren<Enemy>(true);

    public void SpawnedTimerSet(float time)
    {
        SpawnedTimer = time;
    }

    /// <summary>
    /// Sets how long the body stays away, and despawns it now if its spawned time is out. A
    /// host-only call does nothing on a client.
    /// </summary>
    public void DespawnedTimerSet(float time, bool hostOnly)
    {
        if (hostOnly && !SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }
        DespawnedTimer = time;
        if (Spawned && SpawnedTimer <= 0f)
        {
            Spawned = false;
            SetBodyActive(false);
        }
    }

    /// <summary>
    /// A spawned body uses up its spawned time; a despawned, set-up one comes back when its
    /// despawned time runs out.
    /// </summary>
    private void Update()
    {
        if (Spawned)
        {
            SpawnedTimer = Mathf.Max(0f, SpawnedTimer - Time.deltaTime);
            return;
        }
        if (!SetupDone)
        {
            return;
        }
        DespawnedTimer -= Time.deltaTime;
        if (DespawnedTimer <= 0f)
        {
            DespawnedTimer = 0f;
            Spawned = true;
            SetBodyActive(true);
        }
    }

    private void SetBodyActive(bool active)
    {
        Enemy body = Body;
        if (body && body.gameObject != gameObject)
        {
            body.gameObject.SetActive(active);
        }
    }
}

public class Enemy : MonoBehaviour
{
    /// <summary>
    /// The point the enemy was sent to investigate, if any.
    /// </summary>
    public Vector3? investigateTarget;

    /// <summary>
    /// Moves the enemy to the position at once.
    /// </summary>
    public void EnemyTeleported(Vector3 teleportPosition)
    {
        transform.position = teleportPosition;
    }

    /// <summary>
    /// Gives the enemy a point to investigate; called by SemiFunc.EnemyInvestigate.
    /// </summary>
    public void Investigate(Vector3 position)
    {
        investigateTarget = position;
    }
}

/// <summary>
/// An enemy profile: the prefabs spawned together as one pack.
/// </summary>
public class EnemySetup : ScriptableObject
{
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
}

/// <summary>
/// A prefab named by its resource path; Prefab loads it through Resources.
/// </summary>
public class PrefabRef
{
    public string prefabName;
    public string resourcePath;

    public string PrefabName => prefabName;
    public string ResourcePath => resourcePath;
    public GameObject Prefab => string.IsNullOrEmpty(resourcePath) ? null : Resources.Load<GameObject>(resourcePath);

    /// <summary>
    /// True when both the name and the path are set (not blank).
    /// </summary>
    public bool IsValid() => !string.IsNullOrWhiteSpace(prefabName) && !string.IsNullOrWhiteSpace(resourcePath);
}
