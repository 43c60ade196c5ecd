// Stand-in for the game's item and valuable classes: Item (a shop item asset), LevelValuables (a
// level's valuable prefabs by size), AssetManager (the enemy orb prefabs), ValuableDirector (the
// cosmetic box setups), ValuableObject (a valuable and its dollar value), PhysGrabObject (a
// grabbable physics object) and TruckSafetySpawnPoint (the safe spot by the truck).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item the shop sells and the game can spawn.
/// </summary>
public class Item : ScriptableObject
{
    /// <summary>
    /// The kind of item, shown in the catalogue.
    /// </summary>
    public enum ItemType
    {
        Tool
    }

    public string itemName;
    public string description;
    public ItemType itemType;

    /// <summary>
    /// A disabled item is not offered or spawned.
    /// </summary>
    public bool disabled;

    public PrefabRef prefab;

    /// <summary>
    /// Turned onto the spawn point's rotation when the item is spawned.
    /// </summary>
    public Quaternion spawnRotationOffset = Quaternion.identity;
}

/// <summary>
/// A level's valuable prefabs, by size class.
/// </summary>
public class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny = new List<PrefabRef>();
    public List<PrefabRef> small = new List<PrefabRef>();
    public List<PrefabRef> medium = new List<PrefabRef>();
    public List<PrefabRef> big = new List<PrefabRef>();
    public List<PrefabRef> wide = new List<PrefabRef>();
    public List<PrefabRef> tall = new List<PrefabRef>();
    public List<PrefabRef> veryTall = new List<PrefabRef>();
}

public class AssetManager : MonoBehaviour
{
    public static AssetManager instance;

    /// <summary>
    /// The orbs an enemy drops when killed, by size.
    /// </summary>
    public GameObject enemyValuableSmall;
    public GameObject enemyValuableMedium;
    public GameObject enemyValuableBig;

    private void Awake()
    {
        instance = this;
    }
}

public class ValuableDirector : MonoBehaviour
{
    /// <summary>
    /// A cosmetic box prefab and the rarity of what it holds.
    /// </summary>
    public class CosmeticWorldObjectSetup
    {
        public PrefabRef prefab;
        public SemiFunc.Rarity rarity;
    }

    public static ValuableDirector instance;

    public List<CosmeticWorldObjectSetup> cosmeticWorldObjectSetups = new List<CosmeticWorldObjectSetup>();

    private void Awake()
    {
        instance = this;
    }
}

public class ValuableObject : MonoBehaviour
{
    private static System.Random _random = new System.Random(0);

    /// <summary>
    /// The object's grab component; when unset, the one on the same object is taken in Start.
    /// </summary>
    public PhysGrabObject physGrabObject;

    /// <summary>
    /// The value range a new valuable is given its value from, when no original value is set.
    /// </summary>
    public float valueMin = 100f;
    public float valueMax = 200f;

    public float dollarValueOriginal;

    /// <summary>
    /// True once DollarValueSetLogic has set the value.
    /// </summary>
    public bool dollarValueSet;

    private static void ResetStatics()
    {
        _random = new System.Random(0);
    }

    private void Start()
    {
        if (!physGrabObject)
        {
            physGrabObject = GetComponent<PhysGrabObject>();
        }
    }

    /// <summary>
    /// Sets the valuable's value once: the original value is rolled in whole dollars from the
    /// value range when unset. Later calls change nothing.
    /// </summary>
    public void DollarValueSetLogic()
    {
        if (dollarValueSet)
        {
            return;
        }
        if (dollarValueOriginal <= 0f)
        {
            float roll = valueMin + (Mathf.Max(valueMin, valueMax) - valueMin) * (float)_random.NextDouble();
            dollarValueOriginal = (float)System.Math.Round(roll);
        }
        dollarValueSet = true;
    }
}

public class PhysGrabObject : MonoBehaviour
{
    /// <summary>
    /// Moves the object to the position and rotation at once.
    /// </summary>
    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

/// <summary>
/// The truck's safe spot, where recalled valuables are put.
/// </summary>
public class TruckSafetySpawnPoint : MonoBehaviour
{
    public static TruckSafetySpawnPoint instance;

    private void Awake()
    {
        instance = this;
    }
}
