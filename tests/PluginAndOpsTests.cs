// Tests the plug-in shell and the Ops Deck: loading and the toggle key, opening and closing with
// cursor and controls, rebinding, scene-change resets, status cards, powers, quick actions and the
// command deck; then the rules under them: command parsing, the host guard, power restore and key
// capture.
using System.IO;
using System.Linq;
using System.Reflection;
using HostStubs;
using Photon.Pun;
using SelviRex.Example;
using UnityEngine;
using Xunit;

namespace Alranix.SpawnBrowser.Tests
{
    /// <summary>
    /// Each test gets the fixture's fresh engine, world and loaded plug-in. The assembly turns off
    /// parallel runs, so the static engine, cursor, input and Photon state that one test changes
    /// can't be seen by another test while it runs.
    /// </summary>
    public sealed class PluginAndOpsTests : PluginFixture
    {
        /// <summary>
        /// The config file lives in the per-test temporary folder that Dispose deletes. The rebind
        /// tests read it back to check which key was saved.
        /// </summary>
        private string CfgPath => Path.Combine(ConfigFolder, "Alranix.SpawnBrowser.cfg");

        /// <summary>
        /// Reads the plug-in's private _actions field by reflection so tests can call the action
        /// layer without going through the overlay. If the field is renamed, GetField returns null
        /// and the GetValue call throws a NullReferenceException.
        /// </summary>
        internal SectorActions Actions => (SectorActions)Plugin.GetType().GetField("_actions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Plugin);

        /// <summary>
        /// Runs the line straight on the actions object and returns the toast it left. No frame
        /// runs, so only results that show up at once can be checked this way.
        /// </summary>
        private string Exec(string line)
        {
            Actions.ExecuteCommand(line);
            return Toast;
        }

        [Fact]
        public void LoadsWithInsertAndHonoursToggleKeyFromCfg()
        {
            Open();
            Assert.True(State.Visible);
            Assert.True(Drew("label", "Toggle: Insert"));

            // The config is written before the second load so that this load reads it. The section
            // and key line follow the layout that the rebind test later finds in the saved file.
            Directory.CreateDirectory(ConfigFolder);
            File.WriteAllText(CfgPath, "[Input]\nToggleKey = F5\n");
            // The engine is reset before a second world and plug-in are built on top of the
            // written config. RunFrame lets the new plug-in start before any key is pressed.
            Engine.Reset();
            World.Build();
            PluginHost.Load(ConfigFolder);
            Engine.RunFrame();
            Engine.PressKey(KeyCode.Insert);
            // Drew matches by prefix, so an empty text matches any window. This assert therefore
            // means no window was drawn at all after Insert.
            Assert.False(Drew("window", ""));
            Engine.PressKey(KeyCode.F5);
            Assert.True(Drew("label", "Toggle: F5"));
        }

        [Fact]
        public void HotkeyOpensAndClosesEscapeClosesWithoutToastCursorAndControlsFollow()
        {
            // The game starts with the cursor locked. Opening must unlock it, show it and set a
            // custom cursor.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Open();
            Assert.True(State.Visible);
            Assert.Equal("SelviRex opened.", Toast);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Assert.NotNull(Cursor.Current);
            // All five game inputs must be reported disabled while the overlay is open. Closing
            // frees them again, which is checked on Jump below.
            Assert.All(new[] { InputKey.Jump, InputKey.Esc, InputKey.Grab, InputKey.Tab, InputKey.Chat }, key => Assert.True(InputManager.instance.IsDisabled(key)));
            // The overlay draws its own cursor: three textures centred on the mouse point.
            Engine.MoveMouse(300f, 200f);
            // Each texture's centre is x + width / 2 and y + height / 2. For example, a 16-wide
            // texture drawn at x = 292 has its centre at 300, matching the mouse.
            Rect[] cursor = Engine.Drawn.Where(c => c.Kind == "texture").Select(c => c.Rect.Value).ToArray();
            Assert.Equal(3, cursor.Length);
            Assert.All(cursor, r => Assert.Equal((300f, 200f), (r.x + r.width / 2f, r.y + r.height / 2f)));

            // The second Insert hides the window and gives the cursor back to the game: locked,
            // invisible, no custom cursor and no cursor textures drawn.
            Engine.PressKey(KeyCode.Insert);
            Assert.False(State.Visible);
            Assert.Equal("SelviRex hidden.", Toast);
            Assert.Null(Cursor.Current);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
            Assert.False(InputManager.instance.IsDisabled(InputKey.Jump));
            Assert.DoesNotContain(Engine.Drawn, c => c.Kind == "texture");

            Open();
            // Escape closes the window but the toast is still "SelviRex opened.", which shows that
            // closing by Escape sets no toast of its own.
            Engine.PressKey(KeyCode.Escape);
            Assert.False(State.Visible);
            Assert.Equal("SelviRex opened.", Toast);
            Assert.Null(Cursor.Current);
        }

        [Fact]
        public void RebindCapturesKeySavesCfgAndNewKeyToggles()
        {
            Open();
            Click("Rebind");
            Assert.True(Drew("label", "Waiting for keyboard input."));
            // The test runs one more frame after the key press before it checks the toast and the
            // saved config.
            Engine.PressKey(KeyCode.F7);
            Engine.RunFrame();
            Assert.Equal("SelviRex toggle key set to F7.", Toast);
            Assert.Contains("ToggleKey = F7", File.ReadAllText(CfgPath));
            // Insert no longer toggles the window, so it stays open, while F7 now closes it.
            Engine.PressKey(KeyCode.Insert);
            Assert.True(State.Visible);
            Engine.PressKey(KeyCode.F7);
            Assert.False(State.Visible);

            // F7 reopens the window so the key list can be used. Picking Home from the list saves
            // it without any key capture.
            Engine.PressKey(KeyCode.F7);
            Click("Key List");
            Click("Home");
            Assert.Contains("ToggleKey = Home", File.ReadAllText(CfgPath));
            // The window is still open after picking Home, so pressing Home closes it.
            Engine.PressKey(KeyCode.Home);
            Assert.False(State.Visible);
        }

        [Fact]
        public void KeyCaptureEscapeCancelsModifiersIgnoredAndHotkeyDoesNotToggle()
        {
            Open();
            Click("Rebind");
            // Shift and Control presses neither end the capture nor change the binding, which
            // still reads Insert.
            Engine.PressKey(KeyCode.LeftShift);
            Engine.PressKey(KeyCode.RightControl);
            Assert.True(State.ToggleKeyCaptureActive);
            Assert.True(Drew("label", "Toggle: Insert"));

            // Escape during capture cancels only the capture; the window stays open.
            Engine.PressKey(KeyCode.Escape);
            Assert.False(State.ToggleKeyCaptureActive);
            Assert.True(State.Visible);
            Assert.Equal("Toggle key capture cancelled.", Toast);

            Click("Rebind");
            // While capture is active, Insert is taken as the new binding instead of toggling the
            // window, so the window stays visible.
            Engine.PressKey(KeyCode.Insert);
            Engine.RunFrame();
            Assert.True(State.Visible);
            Assert.Equal("SelviRex toggle key set to Insert.", Toast);
        }

        [Fact]
        public void SceneChangeHidesWindowDropsCaptureAndClickAndResetsPowersOnlyOnMainMenu()
        {
            Open();
            // God mode is armed and applied first. Capture then starts, and Infinite Energy is
            // clicked with no frame run, so that click is still pending when the level changes.
            Click("God Mode");
            Assert.True(World.LocalPlayer.playerHealth.godMode);
            Click("Rebind");
            Assert.True(Engine.Click("Infinite Energy"));
            // A change to the shop hides the window, ends capture, drops the pending click and
            // clears the cursor. God mode stays armed.
            World.Run.ChangeLevel(false, false, RunManager.ChangeLevelType.Shop);
            Engine.RunFrame();
            Assert.False(State.Visible);
            Assert.False(State.ToggleKeyCaptureActive);
            Assert.False(State.InfiniteEnergy);
            Assert.Null(Cursor.Current);
            Assert.True(State.GodMode);

            // Only the change to the main menu clears the powers, and clearing also sets the
            // player's own godMode flag back to false.
            World.Run.ChangeLevel(false, false, RunManager.ChangeLevelType.MainMenu);
            Engine.RunFrame();
            Assert.False(State.GodMode);
            Assert.False(World.LocalPlayer.playerHealth.godMode);
        }

        [Fact]
        public void OpsDeckShowsStatusCardsPillsAndActivity()
        {
            Open();
            // Each label is matched by prefix, and the text is passed as the assert message so a
            // failure names the missing label.
            foreach (string text in new[] { "2 active / 1 down", "vision live", "19", "4E / 3I / 8V / 4B", "LIVE RUN: Hollow Manor", "HOST / SINGLEPLAYER AUTHORITY", "WORLD CONTROLS ON", "Health 40/100", "Energy 12/40" })
            {
                Assert.True(Drew("label", text), text);
            }
            // Activity lines begin with a bracketed stamp, so only their endings are compared.
            Assert.Contains(Engine.Drawn, c => c.Kind == "label" && c.Text.EndsWith("] SelviRex opened."));

            Click("No Aggro");
            Assert.True(Drew("label", "vision disabled"));
            Assert.Contains(Engine.Drawn, c => c.Text.EndsWith("] Enemy vision disabled."));

            // After the player joins as a client, the next frame shows client mode and world
            // controls off.
            PhotonNetwork.JoinRoomAsClient();
            Engine.RunFrame();
            Assert.True(Drew("label", "CLIENT MODE"));
            Assert.True(Drew("label", "WORLD CONTROLS OFF"));

            // With an empty narrative name, the run label reads "Level - Manor" instead of "Hollow
            // Manor".
            World.Run.levelCurrent.NarrativeName = "";
            Engine.RunFrame();
            Assert.True(Drew("label", "LIVE RUN: Level - Manor"));
        }

        [Fact]
        public void PowersAreAppliedToLocalPlayerEachFrame()
        {
            Open();
            Click("God Mode");
            Click("Infinite Energy");
            Click("Infinite Strength");
            Click("No Aggro");
            // The typed 3 becomes the boost multiplier, and the toast shows it with one decimal as
            // "3.0x".
            Type("Speed Multiplier", "3");
            Click("Sticky Boost");
            Assert.Equal("Sticky boost enabled at 3.0x.", Toast);
            // Health starts at 40. After Hurt(30) and one frame it is still 40, and energy set to
            // 1 is back at 40, the value the Energy card shows as its maximum.
            World.LocalPlayer.playerHealth.Hurt(30);
            World.Controller.EnergyCurrent = 1f;
            Engine.RunFrame();

            Assert.Equal(40, World.LocalPlayer.playerHealth.health);
            Assert.Equal(40f, World.Controller.EnergyCurrent);
            // Infinite strength holds grab strength at 100. Turning it off below brings it back to
            // 1.
            Assert.Equal(100f, World.LocalPlayer.physGrabber.grabStrength);
            Assert.Equal(3f, World.Controller.SpeedMultiplier);
            // No aggro puts the local player's steam ID into both no-vision lists.
            Assert.Contains(World.LocalPlayer.steamID, EnemyDirector.instance.debugNoVision);
            Assert.Contains(World.LocalPlayer.steamID, DebugCommandHandler.instance.enemyNoVision);

            // Four of the five powers are switched off here; infinite energy stays on. Three
            // frames are run before the restored values are checked.
            Click("God Mode");
            Click("Infinite Strength");
            Click("Sticky Boost");
            Click("No Aggro");
            Engine.RunFrames(3);
            Assert.False(World.LocalPlayer.playerHealth.godMode);
            Assert.Equal(1f, World.LocalPlayer.physGrabber.grabStrength);
            Assert.Equal(1f, World.Controller.SpeedMultiplier);
            Assert.Empty(EnemyDirector.instance.debugNoVision);
        }

        [Fact]
        public void QuickActionsReviveHealRefillRedirectDespawnAndRecall()
        {
            Open();
            // The order matters. The first heal reaches only the living player. The dead player is
            // revived next, and only the second heal brings it to 100.
            Click("Heal Everyone");
            Assert.Equal("Healed 1 player(s).", Toast);
            Assert.Equal(100, World.LocalPlayer.playerHealth.health);
            Click("Revive Everyone");
            Assert.Equal("Revive requested for 1 player(s).", Toast);
            Assert.False(World.DeadPlayer.deadSet);
            Click("Heal Everyone");
            Assert.Equal("Healed 1 player(s).", Toast);
            Assert.Equal(100, World.DeadPlayer.playerHealth.health);
            Click("Refill Me");
            Assert.Equal(40f, World.Controller.EnergyCurrent);

            // The counts come from the example world: 2 enemies queued for despawn and 3 valuables
            // recalled.
            Click("Redirect Enemies Here");
            Assert.Equal("Enemies redirected toward your position.", Toast);
            Click("Despawn Enemies");
            Assert.Equal("Queued 2 enemy despawn(s).", Toast);
            Click("Recall Valuables");
            Assert.Equal("Recalled 3 valuable(s) to the truck.", Toast);
        }

        [Fact]
        public void CommandDeckRunsEveryVerb()
        {
            (string Line, string Toast)[] steps =
            {
                ("help", "Commands: spawn, heal"),
                ("spawn enemy duck 2", "Spawned 2 'Duck' pack(s)."),
                ("revive all", "Revive requested for 1 player(s)."),
                ("heal all", "Healed 2 player(s)."),
                ("heal me", "Local player refilled."),
                ("noaggro on", "Enemy vision disabled."),
                ("energy on", "Infinite energy armed."),
                ("god on", "God mode armed"),
                ("strength on", "Infinite strength armed."),
                ("boost 2.5", "Sticky boost set to 2.5x."),
                ("despawn enemies", "Queued 4 enemy despawn(s)."),
                ("destroy enemies", "Destroyed 4 enemy object(s)."),
                ("truck valuables", "Recalled 3 valuable(s) to the truck."),
                ("dance now", "Unknown command: dance now"),
                ("level shop", "Switching to the shop."),
            };
            // Each line goes through the deck's text field and Run button, and only the start of
            // the toast is checked. The steps depend on their order: after "spawn enemy duck 2"
            // adds two packs to the world's 2 enemies, despawn and destroy report 4.
            foreach ((string line, string toast) in steps)
            {
                Command(line);
                Assert.StartsWith(toast, Toast);
            }
            // After the loop every power is armed, boost holds 2.5, destroy has left no spawned
            // enemies, and the level change has made the shop current.
            Assert.True(State.GodMode && State.InfiniteEnergy && State.InfiniteStrength && State.NoAggro && State.StickyBoost);
            Assert.Equal(2.5f, State.SpeedMultiplier);
            Assert.Empty(EnemyDirector.instance.enemiesSpawned);
            Assert.Equal(World.Shop, World.Run.levelCurrent);
        }

        [Fact]
        public void CommandParsingGivesUsageAndReadsSpawnNameAndTrailingCount()
        {
            // A line of only spaces counts as empty.
            Assert.Equal("Command deck is empty.", Exec("   "));
            Assert.Equal("Usage: spawn enemy|item|valuable|box <name> [count]", Exec("spawn enemy"));
            // A trailing number is read as the count, so "spawn enemy 3" is left with no name.
            Assert.Equal("Spawn command is missing a target name.", Exec("spawn enemy 3"));
            Assert.Equal("Unknown spawn type: ghost", Exec("spawn ghost duck"));
            Assert.Equal("No enemy matched 'zzz'.", Exec("spawn enemy zzz"));
            // "items" is accepted as the item type, and "health pack" finds "Small Health Pack". A
            // request for 40 yields 25.
            Assert.Equal("Spawned 25 'Small Health Pack' item(s).", Exec("spawn items health pack 40"));
            // The verb is matched ignoring case, and a missing count spawns 1.
            Assert.Equal("Spawned 1 'Cosmetic Box (Legendary)' cosmetic box(s).", Exec("SPAWN box legendary"));
            Assert.Equal("Usage: heal me|all", Exec("heal"));
            Assert.Equal("Usage: heal me|all", Exec("heal bob"));
            Assert.Equal("Usage: revive all", Exec("revive bob"));
            // "despawn" and "truck" with no argument are unknown commands, not usage errors.
            Assert.Equal("Unknown command: despawn", Exec("despawn"));
            Assert.Equal("Unknown command: truck", Exec("truck"));
            Assert.StartsWith("Usage: level <", Exec("level"));
        }

        [Fact]
        public void ToggleWordsAndBoostRangeClampAndOff()
        {
            // A bare "god" turns it on. "maybe" reads as off and "ENABLED" as on, ignoring case.
            // "0" reads as off.
            Exec("god");
            Assert.True(State.GodMode);
            Exec("god maybe");
            Assert.False(State.GodMode);
            Exec("god ENABLED");
            Assert.True(State.GodMode);
            Exec("god 0");
            Assert.False(State.GodMode);

            // 10 is clamped to 4.0. "boost off" disables boost, and a bare "boost" re-enables it
            // at the kept 4.0.
            Assert.Equal("Sticky boost set to 4.0x.", Exec("boost 10"));
            Assert.Equal(4f, State.SpeedMultiplier);
            Assert.Equal("Sticky boost disabled.", Exec("boost off"));
            Assert.Equal("Sticky boost enabled at 4.0x.", Exec("boost"));
            // A value below 1, such as 0.5, disables boost and puts the multiplier back to 1
            // instead of storing 0.5.
            Assert.Equal("Sticky boost disabled.", Exec("boost 0.5"));
            Assert.Equal(1f, State.SpeedMultiplier);
            Assert.False(State.StickyBoost);
            Assert.Equal("Usage: boost <multiplier>|off", Exec("boost fast"));
        }

        [Fact]
        public void WorldActionsAreRefusedAsClientAndOutsideARun()
        {
            // As a client, world actions are refused with a message that starts with the action's
            // name, and health stays at 40.
            PhotonNetwork.JoinRoomAsClient();
            Open();
            Click("Heal Everyone");
            Assert.Equal("healing everyone is host or singleplayer only.", Toast);
            Assert.Equal(40, World.LocalPlayer.playerHealth.health);
            Assert.Equal("spawning is host or singleplayer only.", Exec("spawn enemy duck"));
            Assert.Equal("enemy despawn is host or singleplayer only.", Exec("despawn enemies"));
            // A revive aimed at a healthy player is refused as not revivable.
            Actions.RevivePlayer(World.HealthyPlayer);
            Assert.Equal("That player is not in a revivable state.", Toast);
            // Refill Me still works as a client, bringing the player's own health to 100.
            Click("Refill Me");
            Assert.Equal(100, World.LocalPlayer.playerHealth.health);

            // After leaving the room, the lobby menu level counts as outside a run. Actions are
            // refused there, and the dead player stays dead.
            PhotonNetwork.LeaveRoom();
            World.Run.levelCurrent = World.Run.levelLobbyMenu;
            Assert.Equal("Start or join a live run before using enemy despawn.", Exec("despawn enemies"));
            Assert.True(World.DeadPlayer.deadSet);
            Assert.Equal("Start or join a live run before using reviving.", Exec("revive all"));
        }

        [Fact]
        public void PowersRestoreOriginalFlagsOnTargetChangeAndReset()
        {
            // These start values differ from what the powers set, so the restore is visible:
            // DebugEnergy false and grab strength 2.5.
            World.Controller.DebugEnergy = false;
            World.LocalPlayer.physGrabber.grabStrength = 2.5f;
            Actions.SetGodMode(true);
            Actions.SetInfiniteEnergy(true);
            Actions.SetInfiniteStrength(true);
            Engine.RunFrame();
            Assert.True(World.LocalPlayer.playerHealth.godMode);
            Assert.True(World.Controller.DebugEnergy);
            Assert.Equal(100f, World.LocalPlayer.physGrabber.grabStrength);

            // Pointing the controller at another avatar moves god mode. The old target's flag goes
            // back to false, and the new target gets true.
            World.Controller.playerAvatarScript = World.HealthyPlayer;
            Engine.RunFrame();
            Assert.False(World.LocalPlayer.playerHealth.godMode);
            Assert.True(World.HealthyPlayer.playerHealth.godMode);

            // The reset restores each target's saved values, including grab strength 2.5 rather
            // than 1, and disarms the powers.
            Actions.ResetLocalPowerState();
            Assert.False(World.HealthyPlayer.playerHealth.godMode);
            Assert.False(World.Controller.DebugEnergy);
            Assert.Equal(2.5f, World.LocalPlayer.physGrabber.grabStrength);
            Assert.False(State.GodMode || State.InfiniteEnergy || State.InfiniteStrength);
        }
    }
}
