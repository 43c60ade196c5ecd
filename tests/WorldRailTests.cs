// Tests the World Rail tab: enemy flow, valuable recall, tax tokens (bank, broadcast, receipt),
// extraction, cash and level switching, then the rules they rest on (token payload checks, amount
// parsing and clamps, currency guards, level matching and suggestions, the arena confirmation).
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using HostStubs;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Alranix.SpawnBrowser.Tests
{
    public sealed class WorldRailTests : PluginFixture
    {
        /// <summary>
        /// Reads the plugin's private "_actions" field by reflection; if that field is renamed,
        /// this property throws at run time rather than failing to compile.
        /// </summary>
        private SectorActions Actions => (SectorActions)Plugin.GetType().GetField("_actions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Plugin);

        /// <summary>
        /// Reads the run currency again on every access, so each assertion sees the current value.
        /// </summary>
        private static int Cash => SemiFunc.StatGetRunCurrency();

        [Fact]
        public void EnemyFlowButtonsDriveTheDirector()
        {
            EnemyDirector director = EnemyDirector.instance;
            EnemyParent duck = director.enemiesSpawned[0];
            OpenTab("World Rail");

            Click("Toggle No Aggro");
            Assert.True(State.NoAggro);

            Click("Redirect Enemies Here");
            // Redirecting sets each enemy's investigate target to the local player's position.
            Assert.True(duck.GetComponentInChildren<Enemy>().investigateTarget == World.LocalPlayer.transform.position);
            Assert.Equal("Enemies redirected toward your position.", Toast);

            // The button flips debugNoSpawnIdlePause each time, and the toast reports which way it
            // went.
            Click("Toggle Spawn Idle Timer");
            Assert.True(director.debugNoSpawnIdlePause);
            Assert.Equal("Enemy spawn idle pause disabled.", Toast);
            Click("Toggle Spawn Idle Timer");
            Assert.False(director.debugNoSpawnIdlePause);
            Assert.Equal("Enemy spawn idle pause restored.", Toast);

            // Despawning keeps the parents in enemiesSpawned with Spawned set to false; the
            // Destroy step that follows removes them from the list.
            Click("Despawn Enemies");
            Assert.Equal("Queued 2 enemy despawn(s).", Toast);
            Assert.All(director.enemiesSpawned, enemy => Assert.False(enemy.Spawned));

            Click("Destroy Enemies");
            Assert.Equal("Destroyed 2 enemy object(s).", Toast);
            Assert.Empty(director.enemiesSpawned);
            // Uses == rather than Assert.Null because a destroyed Unity object compares equal to
            // null while the C# reference stays set.
            Assert.True(duck == null);
        }

        [Fact]
        public void RecallPutsValuablesInARingAroundTheTruckSpawn()
        {
            OpenTab("World Rail");
            Click("Recall Valuables To Truck");

            // The ring centre is the truck spawn point raised by 0.35 units.
            Vector3 centre = TruckSafetySpawnPoint.instance.transform.position + new Vector3(0f, 0.35f, 0f);
            Assert.Equal("Recalled 3 valuable(s) to the truck.", Toast);
            Assert.All(World.Valuables, valuable =>
            {
                // Each valuable sits 1.2 units from the centre, checked to three decimal places.
                Assert.Equal(1.2f, Vector3.Distance(valuable.transform.position, centre), 3);
                Assert.True(valuable.dollarValueSet);
            });
            // Three distinct positions show the valuables are spread around the ring, not stacked
            // on one spot.
            Assert.Equal(3, World.Valuables.Select(valuable => valuable.transform.position.ToString()).Distinct().Count());
        }

        [Fact]
        public void TaxTokensAreBankedOfflineAndBroadcastAsHost()
        {
            OpenTab("World Rail");
            Type("Amount", "3");
            Click("Blue Token");
            // The bank starts with one 0 entry; three blue tokens append three entries of rarity
            // 1, followed by a single save, and the token UI shows 3.
            Assert.Equal(new[] { 0, 1, 1, 1 }, World.Bank.cosmeticTokens);
            Assert.Equal(1, World.Bank.saveCount);
            Assert.Equal(3, CosmeticTokenUI.instance.shownCounts[1]);
            Assert.Equal("Added 3 blue tax token(s).", Toast);

            // After joining as host, a grant is both broadcast and banked locally.
            PhotonNetwork.JoinRoomAsHost();
            Engine.RunFrame();
            Click("Gold Token");
            // Event 171 carries [rarity, amount], here gold 3 and amount 3, sent reliably to all
            // players.
            Assert.Equal("[photon] RaiseEvent code=171 from=1 to=All reliable content=[3, 3]", PhotonNetwork.Outbox.Last());
            // The host also appends its own three rarity-3 entries.
            Assert.Equal(new[] { 0, 1, 1, 1, 3, 3, 3 }, World.Bank.cosmeticTokens);
            Assert.Equal("Sent 3 gold tax token(s) to Spawn Browser clients.", Toast);
        }

        [Fact]
        public void ClientBanksAGrantFromTheMaster()
        {
            PhotonNetwork.JoinRoomAsClient();
            Engine.RunFrame();
            // Sender 1 is the master; the payload [2, 5] appends five rarity-2 entries, which the
            // toast calls purple.
            PhotonNetwork.DeliverEvent(171, 1, new object[] { 2, 5 });

            Assert.Equal(new[] { 0, 2, 2, 2, 2, 2 }, World.Bank.cosmeticTokens);
            Assert.Equal(1, World.Bank.saveCount);
            Assert.Equal("Received 5 purple tax token(s).", Toast);
        }

        [Fact]
        public void DiscoverOpensTheNearestPointAndCompleteFinishesIt()
        {
            ExtractionPoint near = World.ExtractionPoints[0];
            OpenTab("World Rail");
            // Only the first extraction point becomes Active and is set as the round's current
            // point; the second stays Idle.
            Click("Discover Extraction");
            Assert.Equal(ExtractionPoint.State.Active, near.currentState);
            Assert.Equal(ExtractionPoint.State.Idle, World.ExtractionPoints[1].currentState);
            Assert.Same(near, RoundDirector.instance.extractionPointCurrent);

            // The point is forced into Extracting before completion is requested.
            near.currentState = ExtractionPoint.State.Extracting;
            Click("Complete Extraction");
            Assert.Equal(ExtractionPoint.State.Complete, near.currentState);
            Assert.True(near.isCompletedRightAway);
            // Completing marks the point Complete right away and clears the round's
            // active-extraction flag.
            Assert.False(RoundDirector.instance.extractionPointActive);
            Assert.Equal("Extraction point completion requested.", Toast);
        }

        [Fact]
        public void CashButtonsAndCustomAmountRaiseTheRunCash()
        {
            OpenTab("World Rail");
            Assert.True(Drew("label", "CURRENT CASH: $5,000"));
            Click("+1,000");
            Click("+10,000");
            Click("+100,000");
            // 5,000 + 1,000 + 10,000 + 100,000 = 116,000.
            Assert.Equal(116000, Cash);

            // The padded text is trimmed before parsing: 116,000 + 2,500 = 118,500, and the
            // currency UI is updated to match.
            Type("Custom Amount", " 2500 ");
            Click("Add Cash");
            Assert.Equal(118500, Cash);
            Assert.Equal(118500, CurrencyUI.instance.shownCurrency);
            Assert.Equal("Added $2,500. Cash now $118,500.", Toast);
            Assert.True(Drew("label", "CURRENT CASH: $118,500"));
        }

        [Fact]
        public void LevelSwitchReachesEveryTarget()
        {
            RunManager run = RunManager.instance;
            // Reopens the tab before each click, because each switch loads a new scene.
            void Go(string button)
            {
                OpenTab("World Rail");
                Click(button);
            }

            OpenTab("World Rail");
            // The label lists the run levels by their display names in alphabetical order.
            Assert.True(Drew("label", "Run levels: Frost Station  |  Gale Academy  |  Hollow Manor"));

            // Moves from run level 0 to level 1 and loads the matching scene.
            Go("Next Level");
            Assert.Same(World.RunLevels[1], run.levelCurrent);
            Assert.Equal("Level - Academy", SceneManager.GetActiveScene().name);

            // A normal change would go to the debug level; the random change ignores it.
            run.debugLevel = World.Shop;
            Go("Random Level");
            // Clears the debug level so later switches are not redirected to the shop.
            run.debugLevel = null;
            Assert.Equal("Switching to a random run level.", Toast);
            Assert.Contains(run.levelCurrent, World.RunLevels);
            // The random pick is a run level other than the current one.
            Assert.NotSame(World.RunLevels[1], run.levelCurrent);

            Level before = run.levelCurrent;
            SceneHandle handle = SceneManager.GetActiveScene().handle;
            // Refresh reloads the same level into a new scene handle, and the switch count then
            // reads 1.
            Go("Refresh Scene");
            Assert.Same(before, run.levelCurrent);
            Assert.True(handle != SceneManager.GetActiveScene().handle);
            Assert.Equal(1, run.sceneSwitchCount);

            Go("To Shop");
            Assert.Same(World.Shop, run.levelCurrent);

            Go("To Lobby");
            Assert.Same(World.Lobby, run.levelCurrent);
            Assert.Null(run.debugLevel);

            // The first arena request only arms a confirmation and leaves the level unchanged;
            // Confirm End Run carries out the switch.
            Go("To Arena");
            Assert.Same(World.Lobby, run.levelCurrent);
            Assert.StartsWith("Arena ends this run", Toast);
            Click("Confirm End Run");
            Assert.Same(World.Arena, run.levelCurrent);

            OpenTab("World Rail");
            // "frost" matches Frost Station, which is run level 2.
            Type("Specific Level", "frost");
            Click("Skip Level");
            Assert.Same(World.RunLevels[2], run.levelCurrent);
            Assert.Equal("Switching to Frost Station.", Toast);

            // The text command reaches the recording level, which has no button on the tab.
            Command("level recording");
            Assert.Same(run.levelRecording, run.levelCurrent);
            Assert.Equal("Switching to the recording level.", Toast);
        }

        [Fact]
        public void TaxTokenEventAcceptsOnlyValidPayloadsFromTheMaster()
        {
            PhotonNetwork.JoinRoomAsClient();
            Engine.RunFrame();
            // Feeds one event straight to the handler and returns how many bank entries it added.
            int Granted(object data, byte code = 171, int sender = 1)
            {
                int before = World.Bank.cosmeticTokens.Count;
                SectorNetwork.HandleEvent(new EventData { Code = code, Sender = sender, CustomData = data }, State);
                return World.Bank.cosmeticTokens.Count - before;
            }

            // Events with any other code, or from any sender but 1, are ignored.
            Assert.Equal(0, Granted(new object[] { 1, 2 }, code: 170));
            Assert.Equal(0, Granted(new object[] { 1, 2 }, sender: 2));
            // A lone byte or int is read as a rarity with amount 1; a long is rejected.
            Assert.Equal(1, Granted((byte)3));
            Assert.Equal(3, World.Bank.cosmeticTokens.Last());
            Assert.Equal(1, Granted(1));
            Assert.Equal(0, Granted(1L));
            // A one-element array also means amount 1, and a byte amount is accepted.
            Assert.Equal(1, Granted(new object[] { 2 }));
            Assert.Equal(7, Granted(new object[] { 1, (byte)7 }));
            // Arrays with zero or three elements, a rarity outside 0–3, an amount outside 1–999,
            // or a string amount add nothing.
            Assert.Equal(0, Granted(new object[0]));
            Assert.Equal(0, Granted(new object[] { 1, 1, 1 }));
            Assert.Equal(0, Granted(new object[] { 4, 1 }));
            Assert.Equal(0, Granted(new object[] { -1, 1 }));
            Assert.Equal(0, Granted(new object[] { 1, 0 }));
            Assert.Equal(0, Granted(new object[] { 1, 1000 }));
            Assert.Equal(999, Granted(new object[] { 1, 999 }));
            Assert.Equal(0, Granted(new object[] { 1, "5" }));
            // The toast shows the last accepted grant, 999 blue; rejected payloads leave it
            // unchanged.
            Assert.Equal("Received 999 blue tax token(s).", Toast);
        }

        [Fact]
        public void TaxTokenAmountTextIsParsedAndClamped()
        {
            int Added(string text)
            {
                int before = World.Bank.cosmeticTokens.Count;
                Actions.AddLobbyTaxToken(SemiFunc.Rarity.Common, text);
                return World.Bank.cosmeticTokens.Count - before;
            }

            // Decimal text is refused outright rather than rounded.
            Assert.Equal(0, Added("2.5"));
            Assert.Equal("Enter a whole number for tax tokens.", Toast);
            // Surrounding spaces are trimmed, "0" is raised to 1, and 5000 is clamped to 999.
            Assert.Equal(4, Added(" 4 "));
            Assert.Equal(1, Added("0"));
            Assert.Equal("Added 1 green tax token(s).", Toast);
            Assert.Equal(999, Added("5000"));
        }

        [Fact]
        public void CashSaturatesAndRejectsBadAmounts()
        {
            // Neither bad input changes the starting 5,000.
            Actions.AddMoney("abc");
            Assert.Equal("Enter a whole number for cash.", Toast);
            Actions.AddMoney("0");
            Assert.Equal("Money amount must be above zero.", Toast);
            Assert.Equal(5000, Cash);

            SemiFunc.StatSetRunCurrency(2147483000);
            // 2,147,483,000 + 1,000 would overflow, so the sum saturates at int.MaxValue and the
            // toast reports only the 647 actually added.
            Actions.AddMoney(1000);
            Assert.Equal(int.MaxValue, Cash);
            Assert.Equal("Added $647. Cash now $2,147,483,647.", Toast);
        }

        [Fact]
        public void CurrencyEditsAreRefusedOnTheMainMenuAndForClients()
        {
            RunManager run = RunManager.instance;
            run.levelCurrent = World.MainMenu;
            // On the main menu both cash and tokens are refused, so the bank keeps its single
            // starting entry.
            Actions.AddMoney(1000);
            Assert.Equal("Join a lobby or start singleplayer before editing cash.", Toast);
            Actions.AddLobbyTaxToken(SemiFunc.Rarity.Rare, 2);
            Assert.Single(World.Bank.cosmeticTokens);

            run.levelCurrent = run.levelLobbyMenu;
            // The lobby menu counts as editable: 5,000 + 1,000 = 6,000.
            Actions.AddMoney(1000);
            Assert.Equal(6000, Cash);

            run.levelCurrent = World.RunLevels[0];
            PhotonNetwork.JoinRoomAsClient();
            // A client inside a run level is refused, and cash stays at 6,000.
            Actions.AddMoney(1000);
            Assert.Equal("Currency editing is host or singleplayer only.", Toast);
            Assert.Equal(6000, Cash);
        }

        [Fact]
        public void LevelNamesMatchExactFirstAndSuggestDistinctSorted()
        {
            RunManager run = RunManager.instance;
            Level manor = World.RunLevels[0];
            Level annex = ScriptableObject.CreateInstance<Level>();
            // Padding and the upper-case "LEVEL - " prefix are stripped, giving the display name
            // "Manor Annex".
            annex.name = " LEVEL - Manor Annex ";
            run.levels.Insert(0, annex);
            run.levelCurrent = World.Shop;

            // An exact name match wins over Manor Annex, which is listed first but only contains
            // "manor".
            Actions.SwitchLevel("manor");
            Assert.Same(manor, run.levelCurrent);
            Assert.Equal("Switching to Hollow Manor.", Toast);
            Actions.SwitchLevel("annex");
            Assert.Same(annex, run.levelCurrent);
            Assert.Equal("Switching to Manor Annex.", Toast);
            // An unmatched name leaves the current level unchanged.
            Actions.SwitchLevel("Volcano");
            Assert.Same(annex, run.levelCurrent);
            Assert.Equal("No level matched 'Volcano'.", Toast);

            Level copy = ScriptableObject.CreateInstance<Level>();
            copy.name = "Level - Station 2";
            // This narrative name equals "Frost Station" apart from case, so suggestions list that
            // name once.
            copy.NarrativeName = "frost STATION";
            run.levels.Add(copy);
            // The padded fragment is trimmed, and only Frost Station contains "st"; an empty
            // fragment lists every distinct run-level name, sorted.
            Assert.Equal(new[] { "Frost Station" }, Actions.GetLevelSuggestions(" st "));
            Assert.Equal(new[] { "Frost Station", "Gale Academy", "Hollow Manor", "Manor Annex" }, Actions.GetLevelSuggestions(""));
        }

        [Fact]
        public void ArenaConfirmationExpiresAndDropsOnSceneChange()
        {
            RunManager run = RunManager.instance;
            Actions.SwitchLevel("arena");
            // The confirmation still holds after 59 frames and has lapsed after 61.
            Engine.RunFrames(59);
            Assert.True(Actions.ArenaPending);
            Engine.RunFrames(2);
            Assert.False(Actions.ArenaPending);
            // Once expired, a new request only arms the confirmation again and does not switch.
            Actions.SwitchLevel("arena");
            Assert.StartsWith("Arena ends this run", Toast);
            Assert.Same(World.RunLevels[0], run.levelCurrent);

            // Loading a scene drops a pending confirmation, so the next request again only arms
            // it.
            SceneManager.LoadScene("Level - Manor");
            Assert.False(Actions.ArenaPending);
            Actions.SwitchLevel("arena");
            Assert.Same(World.RunLevels[0], run.levelCurrent);
        }
    }
}
