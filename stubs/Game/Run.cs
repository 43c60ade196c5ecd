// Stand-in for the game's run and level classes: RunManager (the run's levels and level changes),
// LevelGenerator (whether the level is built), Level and LevelPoint (level assets and navigation
// points) and StatsManager (the item catalogue and the run's stats).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType
    {
        Normal,
        RunLevel,
        MainMenu,
        Shop,
        Recording
    }

    public static RunManager instance;

    private static System.Random _random = new System.Random(0);

    /// <summary>
    /// The run levels, in the order a normal level change walks them.
    /// </summary>
    public List<Level> levels = new List<Level>();

    public Level levelCurrent;
    public Level levelMainMenu;
    public Level levelLobbyMenu;
    public Level levelLobby;
    public Level levelShop;
    public Level levelTutorial;
    public Level levelRecording;
    public List<Level> levelArena = new List<Level>();

    /// <summary>
    /// When set, a normal level change goes to this level.
    /// </summary>
    public Level debugLevel;

    public bool gameOver;

    /// <summary>
    /// Recorded by SemiFunc.OnSceneSwitch: how many switches.
    /// </summary>
    public int sceneSwitchCount;

    /// <summary>
    /// The run level most recently entered, so a normal change from the shop or lobby goes on to
    /// the run level after it.
    /// </summary>
    private Level _lastRunLevel;

    private void Awake()
    {
        instance = this;
    }

    private static void ResetStatics()
    {
        _random = new System.Random(0);
    }

    /// <summary>
    /// Picks the target by type, makes it the current level and loads its scene. Normal goes to
    /// the debug level when set, else after a completed level to the next run level (wrapping),
    /// else after a failed level to the first arena level, else reloads the current level.
    /// RunLevel picks a random run level other than the current one.
    /// </summary>
    public void ChangeLevel(bool completedLevel, bool levelFailed, ChangeLevelType changeLevelType)
    {
        Level target;
        switch (changeLevelType)
        {
            case ChangeLevelType.RunLevel:
                target = RandomRunLevel();
                break;
            case ChangeLevelType.MainMenu:
                target = levelMainMenu;
                break;
            case ChangeLevelType.Shop:
                target = levelShop;
                break;
            case ChangeLevelType.Recording:
                target = levelRecording;
                break;
            default:
                if (debugLevel)
                {
                    target = debugLevel;
                }
                else if (completedLevel)
                {
                    target = NextRunLevel();
                }
                else if (levelFailed)
                {
                    target = levelArena?.FirstOrDefault(level => level);
                }
                else
                {
                    target = levelCurrent;
                }
                break;
        }
        if (!target)
        {
            Debug.LogWarning("RunManager: no level for change type " + changeLevelType + ".");
            return;
        }
        levelCurrent = target;
        if (levels != null && levels.Contains(target))
        {
            _lastRunLevel = target;
        }
        SceneManager.LoadScene(target.name);
    }

    /// <summary>
    /// Loads the current level's scene again.
    /// </summary>
    public void RestartScene()
    {
        SceneManager.LoadScene(levelCurrent ? levelCurrent.name : SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Open and close a bracket around an enemy spawn; the stand-in keeps nothing for it.
    /// </summary>
    public void EnemiesSpawnedRemoveStart()
    {
    }

    public void EnemiesSpawnedRemoveEnd()
    {
    }

    private Level NextRunLevel()
    {
        List<Level> runLevels = (levels ?? new List<Level>()).Where(level => level).ToList();
        if (runLevels.Count == 0)
        {
            return null;
        }
        int index = runLevels.IndexOf(levelCurrent);
        if (index < 0)
        {
            index = runLevels.IndexOf(_lastRunLevel);
        }
        return runLevels[(index + 1) % runLevels.Count];
    }

    private Level RandomRunLevel()
    {
        List<Level> runLevels = (levels ?? new List<Level>()).Where(level => level).ToList();
        List<Level> others = runLevels.Where(level => level != levelCurrent).ToList();
        List<Level> pool = others.Count > 0 ? others : runLevels;
        return pool.Count > 0 ? pool[_random.Next(pool.Count)] : null;
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    /// <summary>
    /// True once the level is built; the host sets it.
    /// </summary>
    public bool Generated;

    private void Awake()
    {
        Instance = this;
    }
}

/// <summary>
/// A level asset; its object name is also its scene name.
/// </summary>
public class Level : ScriptableObject
{
    public string NarrativeName;
    public List<LevelValuables> ValuablePresets = new List<LevelValuables>();
}

/// <summary>
/// A navigation point of the level, linked to its neighbours.
/// </summary>
public class LevelPoint : MonoBehaviour
{
    public List<LevelPoint> ConnectedPoints = new List<LevelPoint>();
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;

    /// <summary>
    /// Every item the game knows, by item name.
    /// </summary>
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();

    /// <summary>
    /// The run's stats by name; "currency" holds the run's cash.
    /// </summary>
    public Dictionary<string, int> runStats = new Dictionary<string, int>();

    private void Awake()
    {
        instance = this;
    }
}
