/*
 * Carries out the overlay's host actions: spawning enemies, items and valuables, healing and
 * reviving players, despawning or destroying enemies, recalling valuables, driving extraction
 * points, switching levels and adding cash or tax tokens. Each outcome is reported as a toast on
 * the shared overlay state. Typed text enters through ExecuteCommand, which splits it into tokens
 * and routes each verb to the same public methods the overlay buttons call, so guards and messages
 * match on both paths. Personal powers are only flags on the shared state until Tick, called every
 * frame, applies them to the local player. Tick records each target's previous flag and grab
 * strength so that ResetLocalPowerState or a change of target can restore them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Logging;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.SpawnBrowser
{
    /// <summary>
    /// Holds no game objects of its own beyond the power targets it currently overrides; everything
    /// else is looked up fresh from the game's singletons on each call, so a method works in
    /// whatever scene is active when it runs.
    /// </summary>
    internal sealed class SectorActions
    {
        /// <summary>
        /// Grab strength written to the local grabber every frame while infinite strength is on;
        /// the same value is also passed to the enemy investigate call in
        /// ForceEnemyInvestigateHere.
        /// </summary>
        private const float InfiniteStrengthGrabValue = 100f;

        private readonly ManualLogSource _logger;
        private readonly SectorOverlayState _state;
        private readonly SectorCatalog _catalog;

        /// <summary>
        /// True only while a first arena request is still open: fewer than six unscaled seconds
        /// have passed and the active scene is the one where it was made. Unscaled time keeps the
        /// window running during a pause, and the scene check drops the request once a level change
        /// happens.
        /// </summary>
        public bool ArenaPending => _arenaConfirmationUntil > Time.unscaledTime &&
                                    (SceneHandle)_arenaScene == SceneManager.GetActiveScene().handle;

        /// <summary>
        /// Player health whose god-mode flag is currently forced on; null when god mode is off, so
        /// RestorePowerFlags knows there is nothing to put back.
        /// </summary>
        private PlayerHealth _godTarget;
        /// <summary>
        /// Controller whose debug-energy flag is currently forced on; null when infinite energy is
        /// off.
        /// </summary>
        private PlayerController _energyTarget;
        /// <summary>
        /// God-mode flag read from _godTarget just before it was first forced on, written back when
        /// the target changes or powers are reset.
        /// </summary>
        private bool _previousGodMode;
        /// <summary>
        /// Debug-energy flag read from _energyTarget before it was forced on, restored under the
        /// same rules as _previousGodMode.
        /// </summary>
        private bool _previousEnergy;
        /// <summary>
        /// Grabber whose grabStrength is being overwritten; paired with _strengthGrabberOriginal so
        /// only the grabber that was changed gets its value back.
        /// </summary>
        private PhysGrabber _strengthGrabber;
        /// <summary>
        /// Grab strength captured from _strengthGrabber before overriding; reset to 1.0 whenever no
        /// grabber is held.
        /// </summary>
        private float _strengthGrabberOriginal = 1.0f;
        /// <summary>
        /// Unscaled time at which the arena confirmation window closes; set to zero after a
        /// confirmed switch so a third request starts a new window.
        /// </summary>
        private float _arenaConfirmationUntil;
        /// <summary>
        /// Handle of the scene in which the arena request was made, stored as an int and cast back
        /// for comparison in ArenaPending.
        /// </summary>
        private int _arenaScene;

        public SectorActions(ManualLogSource logger, SectorOverlayState state, SectorCatalog catalog)
        {
            _logger = logger;
            _state = state;
            _catalog = catalog;
        }

        /// <summary>
        /// Meant to run once per frame. Wrapping the power update in a catch means a missing
        /// singleton during scene loads is logged rather than thrown into the caller's update loop.
        /// </summary>
        public void Tick()
        {
            try
            {
                ApplyLocalPowerState();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
            }
        }

        /// <summary>
        /// Restores cached flags first, while the targets are still known, and only then clears the
        /// state flags; clearing first would make the next Tick drop the targets without writing
        /// back their original values. No-aggro is switched off through SetNoAggro only when it is
        /// on, so the RPC and toast are not sent needlessly.
        /// </summary>
        public void ResetLocalPowerState()
        {
            RestorePowerFlags();
            if (_state.NoAggro) SetNoAggro(false);
            _state.GodMode = false;
            _state.InfiniteEnergy = false;
            RestoreInfiniteStrength();
            _state.InfiniteStrength = false;
            _state.StickyBoost = false;
        }

        /// <summary>
        /// Gathers a read-only picture of the run for the overlay. Alive players are those neither
        /// dead nor disabled, so a disabled player counts toward the total but toward neither the
        /// alive nor the dead figure. Null entries in the enemy list are skipped, and the valuable
        /// count is a scene-wide search.
        /// </summary>
        public SectorRuntimeSnapshot GetSnapshot()
        {
            var players = SectorGame.GetPlayers().ToList();
            var localPlayer = SectorGame.GetLocalPlayer();
            var localPlayerHealth = SectorAccess.GetPlayerHealth(localPlayer);
            var localController = PlayerController.instance;
            var spawnedEnemies = SectorAccess.GetSpawnedEnemies(EnemyDirector.instance);
            bool inRun = SectorGame.IsInPlayableRun();
            bool isHostOrSingle = SemiFunc.IsMasterClientOrSingleplayer();

            // Prefers the level's narrative name and falls back to its object name, then to a
            // fixed placeholder when no run or level exists.
            var levelName = RunManager.instance?.levelCurrent?.NarrativeName;
            if (string.IsNullOrEmpty(levelName))
                levelName = RunManager.instance?.levelCurrent?.name ?? "No active level";

            return new SectorRuntimeSnapshot(
                inRun,
                isHostOrSingle,
                levelName,
                players.Count,
                players.Count(player => player != null && !SectorAccess.IsPlayerDead(player) && !SectorAccess.IsPlayerDisabled(player)),
                players.Count(player => player != null && SectorAccess.IsPlayerDead(player)),
                spawnedEnemies.Count(enemy => enemy != null),
                UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None).Length,
                SectorAccess.GetHealth(localPlayerHealth),
                SectorAccess.GetMaxHealth(localPlayerHealth),
                SectorAccess.GetEnergyCurrent(localController),
                SectorAccess.GetEnergyStart(localController),
                SectorAccess.GetEnemyNoVision(EnemyDirector.instance));
        }

        /// <summary>
        /// Parses one line of typed input. The first token, lower-cased, picks the verb; the
        /// remaining tokens are handed to the matching handler. Input that is null, blank or only
        /// spaces yields the empty-deck toast rather than an unknown-command toast.
        /// </summary>
        public void ExecuteCommand(string input)
        {
            var raw = (input ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(raw))
            {
                _state.PushToast("Command deck is empty.");
                return;
            }

            // Splitting on single spaces with empty entries removed means "spawn  enemy" with
            // doubled spaces still yields three tokens.
            var tokens = raw.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                _state.PushToast("Command deck is empty.");
                return;
            }

            var verb = tokens[0].ToLowerInvariant();
            switch (verb)
            {
                case "help":
                    _state.PushToast("Commands: spawn, heal, revive, despawn, destroy, noaggro, energy, god, strength, boost, truck, level.");
                    break;
                case "spawn":
                    ExecuteSpawnCommand(tokens);
                    break;
                case "heal":
                    ExecuteHealCommand(tokens);
                    break;
                case "revive":
                    ExecuteReviveCommand(tokens);
                    break;
                // The when guard makes "despawn" without "enemies" fall through to the default
                // branch and report an unknown command instead of acting.
                case "despawn" when tokens.Length >= 2 && tokens[1].Equals("enemies", StringComparison.OrdinalIgnoreCase):
                    DespawnEnemies();
                    break;
                case "destroy" when tokens.Length >= 2 && tokens[1].Equals("enemies", StringComparison.OrdinalIgnoreCase):
                    DestroyEnemies();
                    break;
                case "noaggro":
                    // A bare "noaggro" always turns the power on; with an argument, ParseToggle
                    // decides, and an unrecognised argument flips the current value. The same rule
                    // holds for energy, god and strength below.
                    SetNoAggro(tokens.Length < 2 || ParseToggle(tokens[1], _state.NoAggro));
                    break;
                case "energy":
                    SetInfiniteEnergy(tokens.Length < 2 || ParseToggle(tokens[1], _state.InfiniteEnergy));
                    break;
                case "god":
                    SetGodMode(tokens.Length < 2 || ParseToggle(tokens[1], _state.GodMode));
                    break;
                case "strength":
                    SetInfiniteStrength(tokens.Length < 2 || ParseToggle(tokens[1], _state.InfiniteStrength));
                    break;
                case "boost":
                    ExecuteBoostCommand(tokens);
                    break;
                case "truck" when tokens.Length >= 2 && tokens[1].Equals("valuables", StringComparison.OrdinalIgnoreCase):
                    RecallValuablesToTruck();
                    break;
                case "level":
                    ExecuteLevelCommand(tokens);
                    break;
                default:
                    _state.PushToast("Unknown command: " + raw);
                    break;
            }
        }

        /// <summary>
        /// Entry point for every spawn, typed or from the browser. The count is clamped to 1–25
        /// before the host check, so 0 or a negative value spawns one and 100 spawns 25. Any
        /// exception from a spawner is logged and reported as a single failure toast, and any
        /// objects already created before the throw stay in the scene.
        /// </summary>
        public void Spawn(SectorSpawnEntry entry, int count)
        {
            count = Mathf.Clamp(count, 1, 25);

            if (!EnsureHostTools("spawning"))
                return;

            try
            {
                switch (entry.Kind)
                {
                    case SectorSpawnKind.Enemy:
                        SpawnEnemyEntry(entry, count);
                        break;
                    case SectorSpawnKind.Item:
                        SpawnItemEntry(entry, count);
                        break;
                    case SectorSpawnKind.Valuable:
                        SpawnValuableEntry(entry, count);
                        break;
                    // Cosmetic boxes share the valuable spawner, which reads the kind again to
                    // word its messages.
                    case SectorSpawnKind.CosmeticBox:
                        SpawnValuableEntry(entry, count);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                _state.PushToast("Could not spawn " + entry.DisplayName + ". See BepInEx log.");
            }
        }

        /// <summary>
        /// Refills the local player only and does not call EnsureHostTools, so it also works
        /// outside a run or as a client. Health is raised by the missing amount: at 40 of 100 it
        /// heals 60, and at full health it makes no call.
        /// </summary>
        public void RefillLocalPlayer()
        {
            var local = PlayerAvatar.instance;
            var health = SectorAccess.GetPlayerHealth(local);
            if (health != null)
            {
                int missing = Mathf.Max(0, SectorAccess.GetMaxHealth(health) - SectorAccess.GetHealth(health));
                if (missing > 0)
                    health.Heal(missing, true);
            }

            // Energy is set straight to the controller's starting value rather than healed by a
            // difference.
            if (PlayerController.instance != null)
                SectorAccess.SetEnergyCurrent(PlayerController.instance, SectorAccess.GetEnergyStart(PlayerController.instance));

            _state.PushToast("Local player refilled.");
        }

        /// <summary>
        /// Only healing someone other than the local player requires host tools. Unlike
        /// RefillLocalPlayer it calls HealOther and leaves energy untouched.
        /// </summary>
        public void HealPlayer(PlayerAvatar player)
        {
            if (player != SectorGame.GetLocalPlayer() && !EnsureHostTools("healing others"))
                return;

            var health = SectorAccess.GetPlayerHealth(player);

            if (health == null)
            {
                _state.PushToast("Player health is unavailable.");
                return;
            }

            if (SectorAccess.IsPlayerDead(player))
            {
                _state.PushToast(SectorAccess.GetPlayerName(player) + " is down. Revive them first.");
                return;
            }

            // Missing health is floored at zero, so a player above max is treated as full rather
            // than given a negative heal.
            int missing = Mathf.Max(0, SectorAccess.GetMaxHealth(health) - SectorAccess.GetHealth(health));
            if (missing <= 0)
            {
                _state.PushToast(SectorAccess.GetPlayerName(player) + " is already full.");
                return;
            }

            health.HealOther(missing, true);
            _state.PushToast("Healed " + SectorAccess.GetPlayerName(player) + ".");
        }

        public void AddLobbyTaxToken(SemiFunc.Rarity rarity)
        {
            AddLobbyTaxToken(rarity, 1);
        }

        /// <summary>
        /// Parses the text box value; anything that is not a whole integer after trimming,
        /// including a decimal like "2.5", stops with a toast before any guard runs.
        /// </summary>
        public void AddLobbyTaxToken(SemiFunc.Rarity rarity, string amountText)
        {
            if (!int.TryParse((amountText ?? string.Empty).Trim(), out var amount))
            {
                _state.PushToast("Enter a whole number for tax tokens.");
                return;
            }

            AddLobbyTaxToken(rarity, amount);
        }

        /// <summary>
        /// After the currency guards, the amount is clamped to 1–999, so 0 or a negative entry
        /// grants one token and 5000 grants 999. Singleplayer writes the bank directly; multiplayer
        /// broadcasts to the whole room, the host included, and the toast reports sending, not
        /// receipt.
        /// </summary>
        public void AddLobbyTaxToken(SemiFunc.Rarity rarity, int amount)
        {
            if (!EnsureCurrencyTools())
                return;

            int clampedAmount = Mathf.Clamp(amount, 1, 999);

            if (!SemiFunc.IsMultiplayer())
            {
                if (SectorAccess.AddTaxTokens(rarity, clampedAmount))
                {
                    _state.PushToast($"Added {clampedAmount} {GetRarityName(rarity)} tax token(s).");
                }
                else
                {
                    _state.PushToast("Tax token bank is unavailable right now.");
                }

                return;
            }

            if (SectorNetwork.BroadcastLobbyTaxToken(rarity, clampedAmount))
            {
                _state.PushToast($"Sent {clampedAmount} {GetRarityName(rarity)} tax token(s) to Spawn Browser clients.");
            }
            else
            {
                _state.PushToast("Tax token broadcast failed.");
            }
        }

        /// <summary>
        /// Heals every player with missing health and counts only those actually healed; players
        /// with no health component, dead or already full are skipped silently.
        /// </summary>
        public void HealAllPlayers()
        {
            if (!EnsureHostTools("healing everyone"))
                return;

            int healed = 0;
            foreach (var player in SectorGame.GetPlayers())
            {
                var health = SectorAccess.GetPlayerHealth(player);

                if (health == null || SectorAccess.IsPlayerDead(player))
                    continue;

                int missing = Mathf.Max(0, SectorAccess.GetMaxHealth(health) - SectorAccess.GetHealth(health));
                if (missing <= 0)
                    continue;

                health.HealOther(missing, true);
                healed++;
            }

            _state.PushToast(healed > 0 ? $"Healed {healed} player(s)." : "Nobody needed healing.");
        }

        /// <summary>
        /// The revivable check runs before the host check, so a client picking a living player sees
        /// the state message rather than the host-only one. The extraction-point flag on the death
        /// head is set before Revive is called, and ReviveAllPlayers keeps the same order.
        /// </summary>
        public void RevivePlayer(PlayerAvatar player)
        {
            var deathHead = SectorAccess.GetPlayerDeathHead(player);

            if (player == null || !SectorAccess.IsPlayerDead(player) || deathHead == null)
            {
                _state.PushToast("That player is not in a revivable state.");
                return;
            }

            if (!EnsureHostTools("reviving"))
                return;

            SectorAccess.SetInExtractionPoint(deathHead, true);

            deathHead.Revive();
            _state.PushToast("Revive requested for " + SectorAccess.GetPlayerName(player) + ".");
        }

        /// <summary>
        /// Same per-player rules as RevivePlayer, applied to every player; the toast counts
        /// requests made, not confirmed revives.
        /// </summary>
        public void ReviveAllPlayers()
        {
            if (!EnsureHostTools("reviving"))
                return;

            int revived = 0;
            foreach (var player in SectorGame.GetPlayers())
            {
                var deathHead = SectorAccess.GetPlayerDeathHead(player);

                if (player == null || !SectorAccess.IsPlayerDead(player) || deathHead == null)
                    continue;

                SectorAccess.SetInExtractionPoint(deathHead, true);

                deathHead.Revive();
                revived++;
            }

            _state.PushToast(revived > 0 ? $"Revive requested for {revived} player(s)." : "No dead players found.");
        }

        /// <summary>
        /// Iterates a copy of the director's list and skips entries that are null or not currently
        /// spawned. Each enemy gets its spawned timer zeroed and a 10-second despawn timer, so the
        /// count reported is of queued despawns, not removals already done.
        /// </summary>
        public void DespawnEnemies()
        {
            if (!EnsureHostTools("enemy despawn"))
                return;

            int despawned = 0;
            if (EnemyDirector.instance != null)
            {
                foreach (var enemy in SectorAccess.GetSpawnedEnemies(EnemyDirector.instance).ToList())
                {
                    if (enemy == null || !SectorAccess.IsEnemySpawned(enemy))
                        continue;

                    enemy.SpawnedTimerSet(0f);
                    enemy.DespawnedTimerSet(10f, false);
                    despawned++;
                }
            }

            _state.PushToast(despawned > 0 ? $"Queued {despawned} enemy despawn(s)." : "No spawned enemies to despawn.");
        }

        /// <summary>
        /// Removes each enemy from the director's live list and then destroys its object, networked
        /// in multiplayer and local otherwise. The loop walks a ToList copy because the live list
        /// is being changed inside it. Unlike despawn, it does not check whether the enemy is
        /// currently spawned.
        /// </summary>
        public void DestroyEnemies()
        {
            if (!EnsureHostTools("enemy destroy"))
                return;

            int destroyed = 0;
            if (EnemyDirector.instance != null)
            {
                var enemies = SectorAccess.GetSpawnedEnemies(EnemyDirector.instance);
                foreach (var enemy in enemies.ToList())
                {
                    if (enemy == null)
                        continue;

                    enemies.Remove(enemy);
                    if (SemiFunc.IsMultiplayer())
                        PhotonNetwork.Destroy(enemy.gameObject);
                    else
                        UnityEngine.Object.Destroy(enemy.gameObject);
                    destroyed++;
                }
            }

            _state.PushToast(destroyed > 0 ? $"Destroyed {destroyed} enemy object(s)." : "No enemies found.");
        }

        /// <summary>
        /// Teleports every valuable that has a grab object to rings around the truck safety spawn,
        /// then calls DollarValueSetLogic on it. Needs host tools and a safety spawn in the scene.
        /// </summary>
        public void RecallValuablesToTruck()
        {
            if (!EnsureHostTools("valuable recall"))
                return;

            if (TruckSafetySpawnPoint.instance == null)
            {
                _state.PushToast("Truck safety spawn is unavailable in this scene.");
                return;
            }

            var valuables = UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None);
            int recalled = 0;

            for (int index = 0; index < valuables.Length; index++)
            {
                var valuable = valuables[index];
                var physGrab = SectorAccess.GetValuablePhysGrabObject(valuable);
                if (physGrab == null)
                    continue;

                // Eight valuables per ring. Each ring is 0.8 further out and 0.1 higher than the
                // last, starting at radius 1.2 and height 0.35. Index 10 gives column 2, row 1,
                // angle π/2, radius 2.0 and an offset of about (0, 0.45, 2.0). The index counts
                // every valuable found, including skipped ones, so a skipped one leaves a gap in
                // its ring.
                int column = index % 8;
                int row = index / 8;
                float angle = (column / 8f) * Mathf.PI * 2.0f;
                float radius = 1.2f + row * 0.8f;
                var offset = new Vector3(Mathf.Cos(angle) * radius, 0.35f + row * 0.1f, Mathf.Sin(angle) * radius);
                physGrab.Teleport(TruckSafetySpawnPoint.instance.transform.position + offset, TruckSafetySpawnPoint.instance.transform.rotation);
                valuable.DollarValueSetLogic();
                recalled++;
            }

            _state.PushToast(recalled > 0 ? $"Recalled {recalled} valuable(s) to the truck." : "No valuables found.");
        }

        /// <summary>
        /// Discovers at most one point: it stops if the round already has an active extraction
        /// point, otherwise activates the idle, unlocked point closest to the local player.
        /// </summary>
        public void DiscoverExtractionPoint()
        {
            if (!EnsureHostTools("extraction discovery"))
                return;

            if (SectorAccess.GetRoundExtractionPointActive(RoundDirector.instance))
            {
                _state.PushToast("An extraction point is already discovered.");
                return;
            }

            var point = FindNearestExtractionPoint(true);
            if (point == null)
            {
                _state.PushToast("No idle extraction point is available.");
                return;
            }

            if (SectorAccess.ActivateExtractionPoint(point))
                _state.PushToast("Extraction point discovery requested.");
            else
                _state.PushToast("Extraction point discovery failed.");
        }

        /// <summary>
        /// Only a current point in a state not listed below reaches the completion call. Idle or
        /// hidden points ask for discovery first, an active point is already completing, and either
        /// complete state is final.
        /// </summary>
        public void CompleteExtractionPoint()
        {
            if (!EnsureHostTools("extraction completion"))
                return;

            var extractionPoint = SectorAccess.GetRoundExtractionPointCurrent(RoundDirector.instance);

            if (extractionPoint == null)
            {
                _state.PushToast("Discover an extraction point first.");
                return;
            }

            var extractionState = SectorAccess.GetExtractionPointState(extractionPoint);
            switch (extractionState)
            {
                case ExtractionPoint.State.Idle:
                case ExtractionPoint.State.Hidden:
                    _state.PushToast("Discover an extraction point first.");
                    return;
                case ExtractionPoint.State.Active:
                    _state.PushToast("Extraction point is already completing.");
                    return;
                case ExtractionPoint.State.Complete:
                case ExtractionPoint.State.PermanentComplete:
                    _state.PushToast("Extraction point is already complete.");
                    return;
            }

            if (SectorAccess.CompleteExtractionPoint(extractionPoint))
                _state.PushToast("Extraction point completion requested.");
            else
                _state.PushToast("Extraction point completion failed.");
        }

        /// <summary>
        /// Calls the game's enemy investigate routine at the local player's position; requires host
        /// tools and a local player.
        /// </summary>
        public void ForceEnemyInvestigateHere()
        {
            if (!EnsureHostTools("enemy redirect"))
                return;

            var local = SectorGame.GetLocalPlayer();
            if (local == null)
            {
                _state.PushToast("Local player anchor is unavailable.");
                return;
            }

            SemiFunc.EnemyInvestigate(local.transform.position, InfiniteStrengthGrabValue, true);
            _state.PushToast("Enemies redirected toward your position.");
        }

        /// <summary>
        /// Reads the director's no-spawn-idle-pause flag and writes its inverse. True means the
        /// idle pause is switched off, which is why the toast for true says "disabled".
        /// </summary>
        public void ToggleSpawnIdlePause()
        {
            if (!EnsureHostTools("enemy idle timer toggle"))
                return;

            if (EnemyDirector.instance == null)
            {
                _state.PushToast("Enemy director is unavailable.");
                return;
            }

            bool next = !SectorAccess.GetEnemyNoSpawnIdlePause(EnemyDirector.instance);
            SectorAccess.SetEnemyNoSpawnIdlePause(EnemyDirector.instance, next);
            _state.PushToast(next ? "Enemy spawn idle pause disabled." : "Enemy spawn idle pause restored.");
        }

        /// <summary>
        /// The target is trimmed before matching and lower-cased for keywords; anything not a
        /// keyword is looked up by level name. An empty target is rejected before the host check,
        /// so even clients see the usage hint.
        /// </summary>
        public void SwitchLevel(string target)
        {
            var trimmed = (target ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                _state.PushToast("Type a level target or use one of the quick switch buttons.");
                return;
            }

            if (!EnsureHostTools("level switching"))
                return;

            if (RunManager.instance == null)
            {
                _state.PushToast("Run manager is unavailable.");
                return;
            }

            switch (trimmed.ToLowerInvariant())
            {
                case "next":
                    // "next" passes whether the run is currently in the arena as the second
                    // ChangeLevel argument; the other keyword branches pass false.
                    RunManager.instance.ChangeLevel(true, SemiFunc.RunIsArena(), RunManager.ChangeLevelType.Normal);
                    _state.PushToast("Advancing to the next level.");
                    break;
                case "random":
                    RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.RunLevel);
                    _state.PushToast("Switching to a random run level.");
                    break;
                case "refresh":
                    // After restarting the scene, the scene-switch hook runs with the run's
                    // game-over flag, except in the tutorial where it is not called.
                    RunManager.instance.RestartScene();
                    if (!SemiFunc.RunIsTutorial())
                        SemiFunc.OnSceneSwitch(SectorAccess.GetRunGameOver(RunManager.instance), false);
                    _state.PushToast("Refreshing the current level.");
                    break;
                case "shop":
                    RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Shop);
                    _state.PushToast("Switching to the shop.");
                    break;
                case "recording":
                    RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Recording);
                    _state.PushToast("Switching to the recording level.");
                    break;
                case "lobby":
                    // Lobby, arena and named targets go through SwitchToSpecificLevel, which
                    // forces the exact Level object rather than a change type.
                    SwitchToSpecificLevel(RunManager.instance.levelLobby);
                    break;
                // Two-step confirmation. The first "arena" only opens a six-second window tied to
                // the current scene; a second "arena" inside that window clears it and switches to
                // the first arena level, if any. A null arena list reaches SwitchToSpecificLevel
                // as null and ends in the unavailable toast.
                case "arena":
                    if (!ArenaPending)
                    {
                        _arenaConfirmationUntil = Time.unscaledTime + 6f;
                        _arenaScene = (int)SceneManager.GetActiveScene().handle;
                        _state.PushToast("Arena ends this run and can delete its save. Repeat within 6 seconds to confirm.");
                    }
                    else
                    {
                        _arenaConfirmationUntil = 0f;
                        SwitchToSpecificLevel(RunManager.instance.levelArena?.FirstOrDefault());
                    }
                    break;
                default:
                    {
                        // Exact name matches win over partial ones, so a typed name that equals
                        // one level and is contained in another picks the exact one.
                        var match = FindLevelMatch(trimmed);
                        if (match == null)
                        {
                            _state.PushToast("No level matched '" + trimmed + "'.");
                            break;
                        }

                        SwitchToSpecificLevel(match);
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds cash to the run total, saturating at int.MaxValue instead of overflowing. Because
        /// amount is positive, int.MaxValue - amount cannot overflow. With cash at 2,147,483,000
        /// and 1000 requested, next becomes 2,147,483,647 and the toast reports 647 added. The
        /// currency UI is refreshed when present.
        /// </summary>
        public void AddMoney(int amount)
        {
            if (amount <= 0)
            {
                _state.PushToast("Money amount must be above zero.");
                return;
            }

            if (!EnsureCurrencyTools())
                return;

            int current = SemiFunc.StatGetRunCurrency();
            int next = current > int.MaxValue - amount ? int.MaxValue : current + amount;
            SemiFunc.StatSetRunCurrency(next);
            CurrencyUI.instance?.FetchCurrency();
            _state.PushToast("Added " + SemiFunc.DollarGetString(next - current) + ". Cash now " + SemiFunc.DollarGetString(next) + ".");
        }

        /// <summary>
        /// Text entry for cash; non-integers stop here, and zero or negatives are rejected by the
        /// int overload rather than clamped.
        /// </summary>
        public void AddMoney(string amountText)
        {
            if (!int.TryParse((amountText ?? string.Empty).Trim(), out var amount))
            {
                _state.PushToast("Enter a whole number for cash.");
                return;
            }

            AddMoney(amount);
        }

        /// <summary>
        /// Builds the list of names the level box suggests. A non-blank search keeps levels whose
        /// narrative, cleaned or raw name contains it, ignoring case. Results use display names,
        /// drop blanks, merge names that differ only in case, and are sorted with the default
        /// string ordering.
        /// </summary>
        public IReadOnlyList<string> GetLevelSuggestions(string search)
        {
            if (RunManager.instance?.levels == null)
                return Array.Empty<string>();

            var levels = RunManager.instance.levels.Where(level => level != null);
            var trimmedSearch = (search ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(trimmedSearch))
                levels = levels.Where(level => LevelMatches(level, trimmedSearch, true));

            return levels
                .Select(GetLevelDisplayName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name)
                .ToList();
        }

        /// <summary>
        /// God mode, energy and strength setters only record intent; the next Tick applies or
        /// withdraws the effect. Strength is the exception on disable, where it restores the
        /// grabber at once.
        /// </summary>
        public void SetGodMode(bool enabled)
        {
            _state.GodMode = enabled;
            _state.PushToast(enabled ? "God mode armed for the local player." : "God mode disabled.");
        }

        public void SetInfiniteEnergy(bool enabled)
        {
            _state.InfiniteEnergy = enabled;
            _state.PushToast(enabled ? "Infinite energy armed." : "Infinite energy disabled.");
        }

        public void SetInfiniteStrength(bool enabled)
        {
            _state.InfiniteStrength = enabled;
            if (!enabled)
                RestoreInfiniteStrength();
            _state.PushToast(enabled ? "Infinite strength armed. Pick up whatever you want." : "Infinite strength disabled.");
        }

        /// <summary>
        /// Unlike the other powers, no-aggro is applied immediately and, in multiplayer, announced
        /// to the master client by RPC.
        /// </summary>
        public void SetNoAggro(bool enabled)
        {
            _state.NoAggro = enabled;
            ApplyNoAggroState(sendRpc: true);
            _state.PushToast(enabled ? "Enemy vision disabled." : "Enemy vision restored.");
        }

        /// <summary>
        /// Writes back the flags recorded in _previousGodMode and _previousEnergy, but only to
        /// targets that still exist; Unity's object truth test is false for destroyed components,
        /// so a target lost in a scene change is skipped. Both targets are cleared either way.
        /// </summary>
        private void RestorePowerFlags()
        {
            if (_godTarget)
                SectorAccess.SetPlayerGodMode(_godTarget, _previousGodMode);
            if (_energyTarget)
                SectorAccess.SetDebugEnergy(_energyTarget, _previousEnergy);

            _godTarget = null;
            _energyTarget = null;
        }

        /// <summary>
        /// Runs each frame from Tick. It works out which health and controller should carry forced
        /// flags and, when either differs from last frame, restores both old targets and records
        /// fresh originals before forcing again. Energy, strength and sticky boost then need
        /// PlayerController.instance, and no-aggro is re-applied locally without an RPC.
        /// </summary>
        private void ApplyLocalPowerState()
        {
            var local = SectorGame.GetLocalPlayer();
            var localHealth = SectorAccess.GetPlayerHealth(local);
            var nextGodTarget = _state.GodMode ? localHealth : null;
            var nextEnergyTarget = _state.InfiniteEnergy ? PlayerController.instance : null;

            // Comparing both targets together means switching one power also re-reads the other's
            // original flag; since the flags are restored first, that read sees the true original
            // value.
            if (_godTarget != nextGodTarget || _energyTarget != nextEnergyTarget)
            {
                RestorePowerFlags();
                _godTarget = nextGodTarget;
                _energyTarget = nextEnergyTarget;

                if (_godTarget)
                    _previousGodMode = SectorAccess.GetPlayerGodMode(_godTarget);
                if (_energyTarget)
                    _previousEnergy = SectorAccess.GetDebugEnergy(_energyTarget);
            }

            if (_godTarget)
                SectorAccess.SetPlayerGodMode(_godTarget, true);

            if (PlayerController.instance != null)
            {
                if (_energyTarget)
                {
                    SectorAccess.SetDebugEnergy(_energyTarget, true);
                    // Forcing the debug flag alone is not relied on; current energy is also reset
                    // to the starting value every frame.
                    SectorAccess.SetEnergyCurrent(PlayerController.instance, SectorAccess.GetEnergyStart(PlayerController.instance));
                }

                ApplyInfiniteStrength(local);

                // OverrideSpeed is given a 0.25 duration and re-applied each frame, so the boost
                // lasts only while sticky boost stays on and the multiplier is above 1.01.
                if (_state.StickyBoost && _state.SpeedMultiplier > 1.01f)
                {
                    PlayerController.instance.OverrideSpeed(_state.SpeedMultiplier, 0.25f);
                }
            }

            if (_state.NoAggro && EnemyDirector.instance != null)
                ApplyNoAggroState(sendRpc: false);
        }

        /// <summary>
        /// Sets the no-vision flag for the local player's Steam id on both the debug command
        /// handler and the enemy director. With no id available it does nothing, not even the RPC.
        /// The RPC to the master client is sent only when asked and only in multiplayer with a
        /// PunManager present.
        /// </summary>
        private void ApplyNoAggroState(bool sendRpc)
        {
            var steamId = SectorAccess.GetLocalSteamId();
            if (string.IsNullOrWhiteSpace(steamId))
                return;

            SectorAccess.SetDebugCommandEnemyNoVision(DebugCommandHandler.instance, steamId, _state.NoAggro);
            SectorAccess.SetEnemyNoVision(EnemyDirector.instance, steamId, _state.NoAggro);

            if (!sendRpc || !SemiFunc.IsMultiplayer() || PunManager.instance == null)
                return;

            var photonView = SectorAccess.GetPunManagerPhotonView(PunManager.instance);
            if (photonView != null)
                photonView.RPC("TesterNoAggroCommandRPC", RpcTarget.MasterClient, steamId, _state.NoAggro);
        }

        /// <summary>
        /// The local avatar's grabber is preferred, with the global PhysGrabber.instance as
        /// fallback. When the grabber in use changes, the previous one is restored before the new
        /// one's strength is saved and overwritten, so at most one grabber holds the override at a
        /// time.
        /// </summary>
        private void ApplyInfiniteStrength(PlayerAvatar localPlayer)
        {
            var grabber = localPlayer?.physGrabber ?? PhysGrabber.instance;
            if (!_state.InfiniteStrength)
            {
                RestoreInfiniteStrength();
                return;
            }

            if (grabber != null)
            {
                if (_strengthGrabber != grabber)
                {
                    RestoreInfiniteStrength();
                    _strengthGrabber = grabber;
                    _strengthGrabberOriginal = grabber.grabStrength;
                }

                grabber.grabStrength = InfiniteStrengthGrabValue;
            }
        }

        /// <summary>
        /// A stored grabber that has since been destroyed compares equal to null under Unity's
        /// rules, so only the bookkeeping is reset. Otherwise its saved strength is written back,
        /// and the default of 1.0 is kept ready for the next capture.
        /// </summary>
        private void RestoreInfiniteStrength()
        {
            var grabber = _strengthGrabber;
            if (grabber == null)
            {
                _strengthGrabber = null;
                _strengthGrabberOriginal = 1.0f;
                return;
            }

            grabber.grabStrength = _strengthGrabberOriginal;
            _strengthGrabber = null;
            _strengthGrabberOriginal = 1.0f;
        }

        /// <summary>
        /// Form is "spawn &lt;kind&gt; &lt;name words&gt; [count]". A trailing integer is taken as
        /// the count, so a name that ends in a number must be followed by an explicit count. A
        /// failed parse leaves countParsed at 0, which the clamp turns into 1.
        /// </summary>
        private void ExecuteSpawnCommand(string[] tokens)
        {
            if (tokens.Length < 3)
            {
                _state.PushToast("Usage: spawn enemy|item|valuable|box <name> [count]");
                return;
            }

            bool hasCount = int.TryParse(tokens[tokens.Length - 1], out var countParsed);
            countParsed = Mathf.Clamp(countParsed, 1, 25);

            var kindToken = tokens[1].ToLowerInvariant();
            int nameStart = 2;
            // The name is every word between the kind and the count. For "spawn enemy big duck 3"
            // there are 5 tokens and a count, so 5 − 3 = 2 words from index 2 give "big duck".
            // For "spawn enemy 3", 3 − 3 = 0 words and the missing-name toast fires.
            int nameWordCount = hasCount ? tokens.Length - 3 : tokens.Length - 2;
            if (nameWordCount < 1)
            {
                _state.PushToast("Spawn command is missing a target name.");
                return;
            }

            var query = string.Join(" ", tokens, nameStart, nameWordCount);
            if (!TryParseKind(kindToken, out var kind))
            {
                _state.PushToast("Unknown spawn type: " + kindToken);
                return;
            }

            // The catalog picks the single best match for the kind and joined name; how it ranks
            // entries is decided there.
            var entry = _catalog.FindBestMatch(kind, query);
            if (entry == null)
            {
                _state.PushToast("No " + kindToken + " matched '" + query + "'.");
                return;
            }

            Spawn(entry, countParsed);
        }

        /// <summary>
        /// Accepts only "me", which needs no host rights, or "all", which does; anything else
        /// repeats the usage text.
        /// </summary>
        private void ExecuteHealCommand(string[] tokens)
        {
            if (tokens.Length < 2)
            {
                _state.PushToast("Usage: heal me|all");
                return;
            }

            if (tokens[1].ToLowerInvariant() == "me")
            {
                RefillLocalPlayer();
                return;
            }

            if (tokens[1].ToLowerInvariant() == "all")
            {
                HealAllPlayers();
                return;
            }

            _state.PushToast("Usage: heal me|all");
        }

        private void ExecuteReviveCommand(string[] tokens)
        {
            if (tokens.Length < 2)
            {
                _state.PushToast("Usage: revive all");
                return;
            }

            if (tokens[1].Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                ReviveAllPlayers();
                return;
            }

            _state.PushToast("Usage: revive all");
        }

        /// <summary>
        /// A bare "boost" flips sticky boost and keeps the stored multiplier. "off" forces it off.
        /// A number is parsed with the invariant culture, so "1.5" works regardless of system
        /// locale.
        /// </summary>
        private void ExecuteBoostCommand(string[] tokens)
        {
            if (tokens.Length < 2)
            {
                _state.StickyBoost = !_state.StickyBoost;
                _state.PushToast(_state.StickyBoost ? $"Sticky boost enabled at {_state.SpeedMultiplier:0.0}x." : "Sticky boost disabled.");
                return;
            }

            if (tokens[1].Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                _state.StickyBoost = false;
                _state.PushToast("Sticky boost disabled.");
                return;
            }

            if (float.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var multiplier) && !float.IsNaN(multiplier) && !float.IsInfinity(multiplier))
            {
                // Multipliers are clamped to 1–4, and boost stays on only above 1.01. "boost 0.5"
                // becomes 1.0 and turns boost off; "boost 10" becomes 4.0x.
                _state.SpeedMultiplier = Mathf.Clamp(multiplier, 1.0f, 4f);
                _state.StickyBoost = _state.SpeedMultiplier > 1.01f;
                _state.PushToast(_state.StickyBoost ? $"Sticky boost set to {_state.SpeedMultiplier:0.0}x." : "Sticky boost disabled.");
                return;
            }

            _state.PushToast("Usage: boost <multiplier>|off");
        }

        private void ExecuteLevelCommand(string[] tokens)
        {
            if (tokens.Length < 2)
            {
                _state.PushToast("Usage: level <next|random|refresh|shop|lobby|arena|recording|name>");
                return;
            }

            // Rejoins every token after "level" with single spaces so multi-word level names reach
            // SwitchLevel intact.
            SwitchLevel(string.Join(" ", tokens.Skip(1)));
        }

        /// <summary>
        /// Distance is measured from the local player, or from the world origin when there is none.
        /// Entries without an ExtractionPoint component and locked points are dropped, and idleOnly
        /// further keeps only idle points. Null means no candidate was left.
        /// </summary>
        private static ExtractionPoint FindNearestExtractionPoint(bool idleOnly)
        {
            var director = RoundDirector.instance;
            if (director == null)
                return null;

            var anchor = SectorGame.GetLocalPlayer()?.transform.position ?? Vector3.zero;
            return SectorAccess.GetRoundExtractionPointList(director)
                .Select(point => point != null ? point.GetComponent<ExtractionPoint>() : null)
                .Where(point => point != null && !point.isLocked &&
                                (!idleOnly || SectorAccess.GetExtractionPointState(point) == ExtractionPoint.State.Idle))
                .OrderBy(point => Vector3.Distance(point.transform.position, anchor))
                .FirstOrDefault();
        }

        /// <summary>
        /// Each unit of count is one pack: every valid prefab in the enemy setup is created at the
        /// same point. Points come from the level; when fewer points than count are returned, the
        /// extra packs all reuse the last point, so 3 points and count 5 put packs 3, 4 and 5
        /// together.
        /// </summary>
        private void SpawnEnemyEntry(SectorSpawnEntry entry, int count)
        {
            if (entry.EnemySetup == null || entry.EnemySetup.spawnObjects == null || entry.EnemySetup.spawnObjects.Count == 0)
            {
                _state.PushToast("Enemy profile '" + entry.DisplayName + "' has no spawn objects.");
                return;
            }

            var spawnPoints = SectorGame.GetSpawnPoints(count).ToList();
            if (spawnPoints.Count == 0)
            {
                _state.PushToast("No usable level points are available yet.");
                return;
            }

            int spawned = 0;
            // The start and end calls bracket the spawning, and the finally block makes sure the
            // end call runs even if an instantiate throws partway through.
            RunManager.instance?.EnemiesSpawnedRemoveStart();
            try
            {
                for (int index = 0; index < count; index++)
                {
                    var point = spawnPoints[Mathf.Min(index, spawnPoints.Count - 1)];
                    var position = point.transform.position + Vector3.up * 0.1f;
                    bool anySpawned = false;

                    foreach (var prefabRef in entry.EnemySetup.spawnObjects)
                    {
                        if (prefabRef == null || !prefabRef.IsValid())
                            continue;

                        // In multiplayer the prefab is created as a room object by resource path
                        // so all clients receive it; offline a local Instantiate is used.
                        var spawnedObject = SemiFunc.IsMultiplayer()
                            ? PhotonNetwork.InstantiateRoomObject(prefabRef.ResourcePath, position, Quaternion.identity)
                            : UnityEngine.Object.Instantiate(prefabRef.Prefab, position, Quaternion.identity);

                        if (spawnedObject == null)
                            continue;

                        var enemyParent = spawnedObject.GetComponent<EnemyParent>();
                        if (enemyParent != null)
                        {
                            // A pack counts as spawned if at least one object carried an
                            // EnemyParent. That parent is marked set up and as having used its
                            // first spawn point, its enemy is teleported to the position, and it
                            // is registered with the director.
                            anySpawned = true;
                            SectorAccess.SetEnemySetupDone(enemyParent, true);
                            SectorAccess.SetEnemyFirstSpawnPointUsed(enemyParent, true);
                            enemyParent.GetComponentInChildren<Enemy>()?.EnemyTeleported(position);
                            EnemyDirector.instance?.FirstSpawnPointAdd(enemyParent);
                        }
                    }

                    if (anySpawned)
                        spawned++;
                }
            }
            finally
            {
                RunManager.instance?.EnemiesSpawnedRemoveEnd();
            }

            _state.PushToast($"Spawned {spawned} '{entry.DisplayName}' pack(s).");
        }

        /// <summary>
        /// Items are placed 1 unit above their spawn point, each later copy 0.03 higher, so copies
        /// sharing a point stack rather than overlap. Rotation is the point's rotation combined
        /// with the item's own offset.
        /// </summary>
        private void SpawnItemEntry(SectorSpawnEntry entry, int count)
        {
            if (entry.Item?.prefab == null || !entry.Item.prefab.IsValid())
            {
                _state.PushToast("Item '" + entry.DisplayName + "' is missing a valid prefab reference.");
                return;
            }

            var spawnPoints = SectorGame.GetSpawnPoints(count).ToList();
            if (spawnPoints.Count == 0)
            {
                _state.PushToast("No usable level points are available yet.");
                return;
            }

            int spawned = 0;
            for (int index = 0; index < count; index++)
            {
                var point = spawnPoints[Mathf.Min(index, spawnPoints.Count - 1)];
                var position = point.transform.position + Vector3.up * (1.0f + index * 0.03f);
                var rotation = point.transform.rotation * entry.Item.spawnRotationOffset;

                var obj = SemiFunc.IsMultiplayer()
                    ? PhotonNetwork.InstantiateRoomObject(entry.Item.prefab.ResourcePath, position, rotation)
                    : UnityEngine.Object.Instantiate(entry.Item.prefab.Prefab, position, rotation);

                if (obj != null)
                    spawned++;
            }

            _state.PushToast($"Spawned {spawned} '{entry.DisplayName}' item(s).");
        }

        /// <summary>
        /// Handles valuables and cosmetic boxes alike. The label changes only the messages, and its
        /// first letter is capitalised when it opens an error sentence.
        /// </summary>
        private void SpawnValuableEntry(SectorSpawnEntry entry, int count)
        {
            var spawnLabel = entry.Kind == SectorSpawnKind.CosmeticBox ? "cosmetic box" : "valuable";
            if (entry.PrefabRef == null || !entry.PrefabRef.IsValid())
            {
                _state.PushToast(GetSentenceCase(spawnLabel) + " '" + entry.DisplayName + "' is missing a valid prefab reference.");
                return;
            }

            var spawnPoints = SectorGame.GetSpawnPoints(count).ToList();
            if (spawnPoints.Count == 0)
            {
                _state.PushToast("No usable level points are available yet.");
                return;
            }

            int spawned = 0;
            for (int index = 0; index < count; index++)
            {
                var point = spawnPoints[Mathf.Min(index, spawnPoints.Count - 1)];
                // Same stacking as items but with a 0.04 step: count 3 on one point gives heights
                // of 1.00, 1.04 and 1.08 above it.
                var position = point.transform.position + Vector3.up * (1.0f + index * 0.04f);
                var obj = SemiFunc.IsMultiplayer()
                    ? PhotonNetwork.InstantiateRoomObject(entry.PrefabRef.ResourcePath, position, point.transform.rotation)
                    : UnityEngine.Object.Instantiate(entry.PrefabRef.Prefab, position, point.transform.rotation);

                if (obj)
                {
                    // Objects without a ValuableObject still count as spawned; those with one get
                    // DollarValueSetLogic called right after creation.
                    var valuable = obj.GetComponent<ValuableObject>();
                    if (valuable != null)
                        valuable.DollarValueSetLogic();

                    spawned++;
                }
            }

            _state.PushToast($"Spawned {spawned} '{entry.DisplayName}' {spawnLabel}(s).");
        }

        /// <summary>
        /// Shared gate for world-changing actions: a live run comes first, then host or
        /// singleplayer. The label is dropped into whichever refusal toast fires.
        /// </summary>
        private bool EnsureHostTools(string label)
        {
            if (!SectorGame.IsInPlayableRun())
            {
                _state.PushToast("Start or join a live run before using " + label + ".");
                return false;
            }

            if (!SemiFunc.IsMasterClientOrSingleplayer())
            {
                _state.PushToast(label + " is host or singleplayer only.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Targets one exact level by temporarily setting the run's debug level, calling a normal
        /// level change, and restoring the previous debug level in a finally block. The restore
        /// runs even if ChangeLevel throws.
        /// </summary>
        private void SwitchToSpecificLevel(Level level)
        {
            if (RunManager.instance == null || level == null)
            {
                _state.PushToast("That level target is unavailable.");
                return;
            }

            var levelName = GetLevelDisplayName(level);
            var previousLevel = SectorAccess.GetRunDebugLevel(RunManager.instance);
            SectorAccess.SetRunDebugLevel(RunManager.instance, level);
            try
            {
                RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Normal);
            }
            finally
            {
                SectorAccess.SetRunDebugLevel(RunManager.instance, previousLevel);
            }

            _state.PushToast("Switching to " + levelName + ".");
        }

        /// <summary>
        /// Cash and tokens may be edited in the lobby menu as well as in a run, but not on the
        /// plain main menu. The run and stats managers must exist, and only the host or a
        /// singleplayer game may edit.
        /// </summary>
        private bool EnsureCurrencyTools()
        {
            if (RunManager.instance == null || StatsManager.instance == null)
            {
                _state.PushToast("Currency controls are unavailable right now.");
                return false;
            }

            if (SemiFunc.IsMainMenu() && !SemiFunc.RunIsLobbyMenu())
            {
                _state.PushToast("Join a lobby or start singleplayer before editing cash.");
                return false;
            }

            if (!SemiFunc.IsMasterClientOrSingleplayer())
            {
                _state.PushToast("Currency editing is host or singleplayer only.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Colour words used in token toasts; any rarity not listed prints "unknown".
        /// </summary>
        private static string GetRarityName(SemiFunc.Rarity rarity)
        {
            switch (rarity)
            {
                case SemiFunc.Rarity.Common: return "green";
                case SemiFunc.Rarity.Rare: return "blue";
                case SemiFunc.Rarity.UltraRare: return "purple";
                case SemiFunc.Rarity.Legendary: return "gold";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Capitalises only the first character; null or empty input is returned as is.
        /// </summary>
        private static string GetSentenceCase(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return char.ToUpperInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// Runs two passes over the level list, exact matches first and containment second, and
        /// returns the first level found in list order. Null means no level matched or the run
        /// manager has no list.
        /// </summary>
        private static Level FindLevelMatch(string target)
        {
            if (RunManager.instance?.levels == null)
                return null;

            var exactMatch = RunManager.instance.levels.FirstOrDefault(level => LevelMatches(level, target, false));
            if (exactMatch != null)
                return exactMatch;

            return RunManager.instance.levels.FirstOrDefault(level => LevelMatches(level, target, true));
        }

        /// <summary>
        /// Case-insensitive match of the trimmed target against each of the level's name terms; a
        /// blank target never matches, so an empty search cannot select the first level.
        /// </summary>
        private static bool LevelMatches(Level level, string target, bool allowPartial)
        {
            if (level == null)
                return false;

            var normalized = target.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(normalized))
                return false;

            foreach (var term in EnumerateLevelTerms(level))
            {
                var candidate = term.ToLowerInvariant();
                if (candidate.Equals(normalized, StringComparison.Ordinal))
                    return true;
                if (allowPartial && candidate.Contains(normalized, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Yields up to three terms in order: narrative name, object name without its "Level - "
        /// prefix, and the raw object name. Blank terms are skipped, and a name that has no prefix
        /// is yielded twice with no effect on matching.
        /// </summary>
        private static IEnumerable<string> EnumerateLevelTerms(Level level)
        {
            if (level == null)
                yield break;

            var narrativeName = level.NarrativeName?.Trim();
            if (!string.IsNullOrEmpty(narrativeName))
                yield return narrativeName;

            var cleanedName = CleanLevelName(level.name);
            if (!string.IsNullOrEmpty(cleanedName))
                yield return cleanedName;

            var rawName = level.name?.Trim();
            if (!string.IsNullOrEmpty(rawName))
                yield return rawName;
        }

        /// <summary>
        /// Same preference as the matching terms, but stops at the cleaned name and never shows the
        /// raw prefixed name.
        /// </summary>
        private static string GetLevelDisplayName(Level level)
        {
            if (level == null)
                return "Unknown level";

            var narrativeName = level.NarrativeName?.Trim();
            if (!string.IsNullOrEmpty(narrativeName))
                return narrativeName;

            var cleanedName = CleanLevelName(level.name);
            if (!string.IsNullOrEmpty(cleanedName))
                return cleanedName;

            return "Unknown level";
        }

        /// <summary>
        /// Strips one leading "Level - ", ignoring case, and trims what follows, so "level - X "
        /// becomes "X".
        /// </summary>
        private static string CleanLevelName(string rawName)
        {
            var cleaned = (rawName ?? string.Empty).Trim();
            return cleaned.StartsWith("Level - ", StringComparison.OrdinalIgnoreCase)
                ? cleaned.Substring("Level - ".Length).Trim()
                : cleaned;
        }

        /// <summary>
        /// Recognised on and off words return fixed values. Anything else, including typos, inverts
        /// currentValue, so "god maybe" flips god mode rather than failing.
        /// </summary>
        private static bool ParseToggle(string token, bool currentValue)
        {
            switch (token.ToLowerInvariant())
            {
                case "on":
                case "true":
                case "enable":
                case "enabled":
                case "1":
                    return true;
                case "off":
                case "false":
                case "disable":
                case "disabled":
                case "0":
                    return false;
                default:
                    return !currentValue;
            }
        }

        /// <summary>
        /// Singular and plural forms map to the same kind, and several words select cosmetic boxes.
        /// On failure kind is set to Enemy only to satisfy the out parameter; callers must check
        /// the return value.
        /// </summary>
        private static bool TryParseKind(string token, out SectorSpawnKind kind)
        {
            switch (token.ToLowerInvariant())
            {
                case "enemy":
                case "enemies":
                    kind = SectorSpawnKind.Enemy;
                    return true;
                case "item":
                case "items":
                    kind = SectorSpawnKind.Item;
                    return true;
                case "valuable":
                case "valuables":
                    kind = SectorSpawnKind.Valuable;
                    return true;
                case "box":
                case "boxes":
                case "cosmetic":
                case "cosmetics":
                case "cosmeticbox":
                case "cosmeticboxes":
                    kind = SectorSpawnKind.CosmeticBox;
                    return true;
                default:
                    kind = SectorSpawnKind.Enemy;
                    return false;
            }
        }
    }
}
