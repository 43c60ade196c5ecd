/*
 * Marks a placed copy with the name of the object it came from. It has no behaviour of its own.
 */
using UnityEngine;
namespace Alranix.SpawnBrowser;

internal sealed class SectorPlacedCopyMarker : MonoBehaviour
{
	public string SourceName = string.Empty;
}
