/*
 * The four kinds of catalog entry the Spawn Forge lists and deploys.
 */
namespace Alranix.SpawnBrowser;

internal enum SectorSpawnKind
{
	Enemy,
	Item,
	Valuable,
	CosmeticBox
}
