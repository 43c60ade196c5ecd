/*
 * Static helpers that check whether a generated run is active outside the menus, lobby and
 * tutorial, find the local player, and list the level points nearest to that player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Alranix.SpawnBrowser;

internal static class SectorGame
{
	public static bool IsInPlayableRun()
	{
		if (RunManager.instance == null || LevelGenerator.Instance == null)
		{
			return false;
		}
		if (!LevelGenerator.Instance.Generated)
		{
			return false;
		}
		if (SemiFunc.IsMainMenu() || SemiFunc.RunIsLobbyMenu() || SemiFunc.RunIsTutorial())
		{
			return false;
		}
		return true;
	}

	public static PlayerAvatar GetLocalPlayer()
	{
		// Prefers the avatar held by the player controller and falls back to the static avatar
		// instance.
		PlayerAvatar controllerAvatar = SectorAccess.GetControllerAvatar(PlayerController.instance);
		if (controllerAvatar != null)
		{
			return controllerAvatar;
		}
		return PlayerAvatar.instance;
	}

	public static IEnumerable<PlayerAvatar> GetPlayers()
	{
		return SemiFunc.PlayerGetList() ?? new List<PlayerAvatar>();
	}

	public static IEnumerable<LevelPoint> GetSpawnPoints(int desiredCount)
	{
		if (!IsInPlayableRun())
		{
			return Array.Empty<LevelPoint>();
		}
		// With no local player, distances are measured from the world origin.
		Vector3 anchor = GetLocalPlayer()?.transform.position ?? Vector3.zero;
		List<LevelPoint> points = SemiFunc.LevelPointsGetAll();
		if (points == null || points.Count == 0)
		{
			return Array.Empty<LevelPoint>();
		}
		// Sorted by distance, nearest first. A count of zero or less still returns one point, and
		// asking for 3 out of 10 points returns the three nearest.
		return (from point in points
			where point != null
			orderby Vector3.Distance(point.transform.position, anchor)
			select point).Take(Mathf.Max(desiredCount, 1)).ToList();
	}
}
