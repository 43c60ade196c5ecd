/*
 * The five tabs of the overlay window, in sidebar order: Ops Deck, Spawn Forge, Crew Board, World
 * Rail and Scene Rail.
 */
namespace Alranix.SpawnBrowser;

internal enum SectorTab
{
	Ops,
	Spawn,
	Players,
	World,
	Scene
}
