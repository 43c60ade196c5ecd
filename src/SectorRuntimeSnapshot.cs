/*
 * Holds a read-only snapshot of the current run for display: level, host flag, player, enemy and
 * valuable counts, local health and energy, and the no-aggro flag.
 */
namespace Alranix.SpawnBrowser
{
    /// <summary>
    /// Every value is set once in the constructor and never changes afterwards. Nothing ties the
    /// counts together, so for example AlivePlayers plus DeadPlayers is not checked against
    /// Players.
    /// </summary>
    internal readonly struct SectorRuntimeSnapshot
    {
        public bool InRun { get; }
        public bool IsHost { get; }
        public string LevelName { get; }
        public int Players { get; }
        public int AlivePlayers { get; }
        public int DeadPlayers { get; }
        public int Enemies { get; }
        public int Valuables { get; }
        public int LocalHealth { get; }
        public int LocalMaxHealth { get; }
        public float LocalEnergy { get; }
        public float LocalEnergyMax { get; }
        public bool NoAggroEnabled { get; }

        /// <summary>
        /// Copies each argument unchanged, with no range or null checks, so LevelName can be null
        /// and health or energy can exceed their maximums if the caller passes such values.
        /// </summary>
        public SectorRuntimeSnapshot(
            bool inRun,
            bool isHost,
            string levelName,
            int players,
            int alivePlayers,
            int deadPlayers,
            int enemies,
            int valuables,
            int localHealth,
            int localMaxHealth,
            float localEnergy,
            float localEnergyMax,
            bool noAggroEnabled)
        {
            InRun = inRun;
            IsHost = isHost;
            LevelName = levelName;
            Players = players;
            AlivePlayers = alivePlayers;
            DeadPlayers = deadPlayers;
            Enemies = enemies;
            Valuables = valuables;
            LocalHealth = localHealth;
            LocalMaxHealth = localMaxHealth;
            LocalEnergy = localEnergy;
            LocalEnergyMax = localEnergyMax;
            NoAggroEnabled = noAggroEnabled;
        }
    }
}
