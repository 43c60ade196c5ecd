/*
 * Immutable record for one spawnable choice. It holds a kind, a key, display and search strings,
 * and up to three optional payload references, each of which defaults to null.
 */
namespace Alranix.SpawnBrowser
{
    internal sealed class SectorSpawnEntry
    {
        public SectorSpawnEntry(
            SectorSpawnKind kind,
            string key,
            string displayName,
            string subtitle,
            string searchText,
            EnemySetup enemySetup = null,
            Item item = null,
            PrefabRef prefabRef = null)
        {
            Kind = kind;
            Key = key;
            DisplayName = displayName;
            Subtitle = subtitle;
            SearchText = searchText;
            // The constructor does not check the three payload references against Kind, so any
            // combination of them may be null.
            EnemySetup = enemySetup;
            Item = item;
            PrefabRef = prefabRef;
        }

        public SectorSpawnKind Kind { get; }
        public string Key { get; }
        public string DisplayName { get; }
        public string Subtitle { get; }
        public string SearchText { get; }
        public EnemySetup EnemySetup { get; }
        public Item Item { get; }
        public PrefabRef PrefabRef { get; }
    }
}
