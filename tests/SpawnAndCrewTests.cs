// Tests the Spawn Forge (catalog of four kinds with search and refresh, deploying N of an entry),
// the Crew Board player rows, and the catalog rules: name cleaning, duplicates, the Pony alias,
// enemy orbs and how a typed name is matched.
using System.Linq;
using BepInEx.Logging;
using HostStubs;
using UnityEngine;
using Xunit;

namespace Alranix.SpawnBrowser.Tests
{
    public sealed class SpawnAndCrewTests : PluginFixture
    {
        /// <summary>
        /// Projects the catalog's entries into display names in the order GetEntries returns them,
        /// so array assertions check sort order as well as contents.
        /// </summary>
        private static string[] Names(SectorCatalog catalog, SectorSpawnKind kind, string search) => catalog.GetEntries(kind, search).Select(e => e.DisplayName).ToArray();

        [Fact]
        public void SpawnForgeListsFourKindsSearchesAndRefreshes()
        {
            // The enemy list is the default view, and it already shows the Pony alias before any
            // filter is applied.
            OpenTab("Spawn Forge");
            Assert.True(Drew("label", "Showing 4 enemy profiles."));
            Assert.True(Drew("label", "Pony"));
            Click("Items");
            Assert.True(Drew("label", "Showing 3 item profiles."));
            Click("Valuables");
            Assert.True(Drew("label", "Showing 8 valuable profiles."));
            Click("Cosmetic Boxes");
            Assert.True(Drew("label", "Showing 4 cosmetic box profiles."));

            // The upper-case query still finds "Cosmetic Box (Ultra Rare)", so matching ignores
            // case; RunFrame redraws the panel so the new filter shows before Drew is checked.
            Type("Search", "ULTRA");
            Engine.RunFrame();
            Assert.True(Drew("label", "Showing 1 cosmetic box profiles."));
            Assert.True(Drew("label", "Cosmetic Box (Ultra Rare)"));

            Click("Items");
            // Clears the search so the item count is not narrowed by the earlier query.
            Type("Search", "");
            Item rope = ScriptableObject.CreateInstance<Item>();
            rope.name = "Item Rope";
            rope.itemName = "Climbing Rope";
            rope.prefab = new PrefabRef { prefabName = "Item Grenade", resourcePath = "Items/Item Grenade" };
            // The rope is written straight into the item dictionary, so nothing tells the catalog
            // that it changed.
            StatsManager.instance.itemDictionary[rope.name] = rope;
            Engine.RunFrame();
            // The rope is still hidden after a frame, so the catalog is not rebuilt on every draw;
            // only Refresh reads the dictionary again, taking items from 3 to 4.
            Assert.False(Drew("label", "Climbing Rope"));
            Click("Refresh");
            Assert.Equal("Spawn list refreshed.", Toast);
            Assert.True(Drew("label", "Showing 4 item profiles."));
            Assert.True(Drew("label", "Climbing Rope"));
        }

        [Fact]
        public void DeployButtonSpawnsCountOfEntryAtLevelPoints()
        {
            OpenTab("Spawn Forge");
            Click("Items");
            // The count field also renames the row buttons to "Deploy x3"; the trailing 1 picks
            // the first such button, which belongs to the Grenade row.
            Type("Count", "3");
            Engine.RunFrame();
            // Grenades already in the world are counted first, so the check below measures only
            // what this deploy added.
            int before = Object.FindObjectsByType<PhysGrabObject>(FindObjectsSortMode.None).Count(o => o.name.StartsWith("Item Grenade"));
            Click("Deploy x3", 1);
            Assert.Equal("Spawned 3 'Grenade' item(s).", Toast);
            GameObject[] grenades = Object.FindObjectsByType<PhysGrabObject>(FindObjectsSortMode.None).Where(o => o.name.StartsWith("Item Grenade")).Select(o => o.gameObject).ToArray();
            Assert.Equal(before + 3, grenades.Length);
            // Every grenade, old and new, must lie within 1.2 units of some level point.
            Assert.All(grenades, g => Assert.Contains(World.LevelPoints, p => Vector3.Distance(p.transform.position, g.transform.position) < 1.2f));

            Click("Enemies");
            Type("Count", "2");
            Engine.RunFrame();
            Click("Deploy x2", 1);
            Assert.Equal("Spawned 2 'Duck' pack(s).", Toast);
            // The total also holds enemies that were in the world before the deploy, so this
            // checks the director's list rather than a per-pack count.
            Assert.Equal(4, EnemyDirector.instance.enemiesSpawned.Count);
        }

        [Fact]
        public void CrewBoardRowsHealRefillAndRevive()
        {
            OpenTab("Crew Board");
            Assert.True(Drew("label", "Rin [LOCAL]"));
            Assert.True(Drew("label", "Active | 40/100 HP"));
            Assert.True(Drew("label", "Downed | 0/100 HP"));
            // Only two of the three rows draw a Refill button.
            Assert.Equal(2, Engine.Drawn.Count(c => c.Kind == "button" && c.Text.StartsWith("Refill")));

            // Row indexes run Rin, Kai, Tomo; healing raises Rin from 40 to the 100 maximum.
            Click("Heal", 1);
            Assert.Equal("Healed Rin.", Toast);
            Assert.Equal(100, World.LocalPlayer.playerHealth.health);
            Click("Heal", 2);
            Assert.Equal("Kai is already full.", Toast);
            Click("Heal", 3);
            Assert.Equal("Tomo is down. Revive them first.", Toast);
            // Kai is active, so revive is refused; only the downed Tomo qualifies.
            Click("Revive", 2);
            Assert.Equal("That player is not in a revivable state.", Toast);
            Click("Revive", 3);
            Assert.Equal("Revive requested for Tomo.", Toast);
            // A revive clears deadSet and brings Tomo back at 1/100 HP, not full health.
            Assert.False(World.DeadPlayer.deadSet);
            Assert.True(Drew("label", "Active | 1/100 HP"));
            Click("Refill", 1);
            Assert.Equal("Local player refilled.", Toast);
            Assert.Equal(40f, World.Controller.EnergyCurrent);
        }

        [Fact]
        public void CatalogCleansNamesKeepsDuplicatesApartAndRanksMatches()
        {
            EnemySetup angry = ScriptableObject.CreateInstance<EnemySetup>();
            angry.name = "enemy Angry Duck";
            angry.spawnObjects.Add(new PrefabRef { prefabName = "Enemy - Duck", resourcePath = "Enemies/Enemy - Duck" });
            EnemyDirector.instance.enemiesDifficulty3.Add(angry);
            // The same setup now sits in two difficulty pools, yet "Duck" is listed once below.
            EnemyDirector.instance.enemiesDifficulty3.Add(EnemyDirector.instance.enemiesDifficulty1[0]);
            SectorCatalog catalog = new SectorCatalog(new ManualLogSource("test"));

            // A whitespace-only search acts as no filter; the lowercase "enemy " prefix is
            // stripped from the new setup's name, and names sort alphabetically.
            Assert.Equal(new[] { "Angry Duck", "Clown", "Duck", "Gnome", "Pony" }, Names(catalog, SectorSpawnKind.Enemy, " "));
            // "Snatcher" resolves through the Pony alias.
            Assert.Equal("Pony", catalog.FindBestMatch(SectorSpawnKind.Enemy, "Snatcher").DisplayName);
            Assert.Equal(new[] { "Pony" }, Names(catalog, SectorSpawnKind.Enemy, "PON"));
            // Surrounding spaces and case are ignored, so the exact name "Duck" wins.
            Assert.Equal("Duck", catalog.FindBestMatch(SectorSpawnKind.Enemy, " DUCK ").DisplayName);
            // With no exact hit, the fragment picks "Angry Duck" over "Duck", even though "Duck"
            // starts with it; any change to match ranking shows up here.
            Assert.Equal("Angry Duck", catalog.FindBestMatch(SectorSpawnKind.Enemy, "duc").DisplayName);
            // Lookups stay within one kind, so an item name finds no enemy.
            Assert.Null(catalog.FindBestMatch(SectorSpawnKind.Enemy, "grenade"));

            // Two valuables with the same base name are both kept; the second is labelled with its
            // level's name.
            Assert.Equal(new[] { "Vase", "Vase (Gale Academy)" }, Names(catalog, SectorSpawnKind.Valuable, "vase"));
            Assert.Single(Names(catalog, SectorSpawnKind.Valuable, "goblet"));
            // Enemy orbs are listed under valuables, and their size labels sort alphabetically.
            Assert.Equal(new[] { "Enemy Orb (Large)", "Enemy Orb (Medium)", "Enemy Orb (Small)" }, Names(catalog, SectorSpawnKind.Valuable, "orb"));
            // The plain "Vase" wins over the labelled copy.
            Assert.Equal("Vase", catalog.FindBestMatch(SectorSpawnKind.Valuable, "vase").DisplayName);
        }
    }
}
