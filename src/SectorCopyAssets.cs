/*
 * A component that owns Unity objects handed to Track and destroys each one that is still alive
 * when its own GameObject is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Alranix.SpawnBrowser;

internal sealed class SectorCopyAssets : MonoBehaviour
{
	private readonly List<Object> _owned = new List<Object>();

	public void Track(Object asset)
	{
		_owned.Add(asset);
	}

	private void OnDestroy()
	{
		foreach (Object item in _owned)
		{
			// The Unity bool check skips entries that are null or already destroyed.
			if (item)
			{
				Object.Destroy(item);
			}
		}
		_owned.Clear();
	}
}
