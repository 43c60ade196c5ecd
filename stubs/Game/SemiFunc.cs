// Stand-in for the game's SemiFunc: its static helper functions (run and level queries, room
// queries, player and level point lists, run currency, dollar formatting, enemy investigation and
// the scene-switch hook) and its Rarity enum. Each helper reads or changes the live stand-in state.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    /// <summary>
    /// Cosmetic token rarity; stored as its int value in MetaManager.cosmeticTokens.
    /// </summary>
    public enum Rarity
    {
        Common = 0,
        Rare = 1,
        UltraRare = 2,
        Legendary = 3
    }

    /// <summary>
    /// The key of the run's cash in StatsManager.runStats.
    /// </summary>
    public const string RunCurrencyStat = "currency";

    public static bool IsMainMenu() => IsCurrentLevel(run => run.levelMainMenu);

    public static bool RunIsLobbyMenu() => IsCurrentLevel(run => run.levelLobbyMenu);

    public static bool RunIsTutorial() => IsCurrentLevel(run => run.levelTutorial);

    /// <summary>
    /// True when the current level is one of the run manager's arena levels.
    /// </summary>
    public static bool RunIsArena()
    {
        RunManager run = RunManager.instance;
        return run && run.levelCurrent && run.levelArena != null && run.levelArena.Contains(run.levelCurrent);
    }

    private static bool IsCurrentLevel(System.Func<RunManager, Level> pick)
    {
        RunManager run = RunManager.instance;
        return run && run.levelCurrent && run.levelCurrent == pick(run);
    }

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;

    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    /// <summary>
    /// Every avatar in the game, dead ones (whose objects are inactive) included.
    /// </summary>
    public static List<PlayerAvatar> PlayerGetList() => PlayerAvatar.All.Where(player => player).ToList();

    /// <summary>
    /// The level points whose objects are active.
    /// </summary>
    public static List<LevelPoint> LevelPointsGetAll() => Object.FindObjectsByType<LevelPoint>(FindObjectsSortMode.None).ToList();

    /// <summary>
    /// The run's cash; 0 when there is no stats manager or no entry yet.
    /// </summary>
    public static int StatGetRunCurrency()
    {
        StatsManager stats = StatsManager.instance;
        return stats && stats.runStats != null && stats.runStats.TryGetValue(RunCurrencyStat, out int value) ? value : 0;
    }

    /// <summary>
    /// Stores the run's cash; does nothing without a stats manager.
    /// </summary>
    public static void StatSetRunCurrency(int value)
    {
        StatsManager stats = StatsManager.instance;
        if (!stats)
        {
            return;
        }
        if (stats.runStats == null)
        {
            stats.runStats = new Dictionary<string, int>();
        }
        stats.runStats[RunCurrencyStat] = value;
    }

    /// <summary>
    /// "$" and the amount with thousands separators: 1000 gives "$1,000".
    /// </summary>
    public static string DollarGetString(int value) => "$" + value.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Every spawned enemy whose body is within range of the position takes the position as its
    /// investigate target.
    /// </summary>
    public static void EnemyInvestigate(Vector3 position, float range, bool pathfindOnly)
    {
        EnemyDirector director = EnemyDirector.instance;
        if (!director || director.enemiesSpawned == null)
        {
            return;
        }
        foreach (EnemyParent parent in director.enemiesSpawned)
        {
            if (!parent || !parent.Spawned)
            {
                continue;
            }
            Enemy enemy = parent.GetComponentInChildren<Enemy>();
            if (enemy && Vector3.Distance(enemy.transform.position, position) <= range)
            {
                enemy.Investigate(position);
            }
        }
    }

    /// <summary>
    /// The game's bookkeeping when a scene is switched. The stand-in keeps no per-scene state to
    /// clean up, so it only records the switch on the run manager.
    /// </summary>
    public static void OnSceneSwitch(bool gameOver, bool leaveGame)
    {
        RunManager run = RunManager.instance;
        if (!run)
        {
            return;
        }
        run.sceneSwitchCount++;
    }
}
