/*
 * Mutable state the overlay UI reads and writes each frame: window rectangle, tabs, scroll
 * positions, toggles, text fields kept as typed, the current toast and a short activity log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Alranix.SpawnBrowser;

internal sealed class SectorOverlayState
{
	/// <summary>
	/// Default window position and size, in pixels.
	/// </summary>
	public Rect WindowRect = new Rect(72f, 72f, 1180f, 720f);

	public bool Visible;

	public SectorTab ActiveTab;

	public SectorSpawnKind ActiveSpawnKind;

	public Vector2 OpsScroll;

	public Vector2 SpawnScroll;

	public Vector2 PlayersScroll;

	public Vector2 WorldScroll;

	public Vector2 SceneScroll;

	public bool GodMode;

	public bool InfiniteEnergy;

	public bool InfiniteStrength;

	public bool StickyBoost;

	public bool NoAggro;

	public bool ShowLevelPoints;

	public bool ShowMeshLabels;

	public bool ShowMeshBounds;

	public int SelectedSceneObjectId;

	public string SpawnSearch = string.Empty;

	public string CommandText = string.Empty;

	/// <summary>
	/// Raw text as typed. SpawnAmount and TaxTokenAmount parse and clamp it.
	/// </summary>
	public string SpawnAmountText = "1";

	public string ObjectSearch = string.Empty;

	public string LevelSwitchText = string.Empty;

	public string MoneyAddText = "1000";

	public string TaxTokenAmountText = "1";

	public float SpeedMultiplier = 2f;

	public string FlashMessage = string.Empty;

	public float FlashUntil;

	public bool ToggleKeyCaptureActive;

	public bool ToggleKeyPresetPickerOpen;

	private readonly List<string> _activity = new List<string>();

	public IReadOnlyList<string> Activity => _activity;

	public int SpawnAmount
	{
		get
		{
			if (int.TryParse(SpawnAmountText, out var value))
			{
				// "40" gives 25, while "0" and "abc" both give 1.
				return Mathf.Clamp(value, 1, 25);
			}
			return 1;
		}
	}

	public int TaxTokenAmount
	{
		get
		{
			if (int.TryParse(TaxTokenAmountText, out var value))
			{
				// Clamps to the same 1 to 999 range that SectorNetwork checks before sending.
				return Mathf.Clamp(value, 1, 999);
			}
			return 1;
		}
	}

	public void PushToast(string message)
	{
		// Blank messages are ignored. Any other message becomes the toast for 4.5 seconds and is
		// added at the top of the log with a timestamp.
		if (!string.IsNullOrWhiteSpace(message))
		{
			FlashMessage = message.Trim();
			FlashUntil = Time.unscaledTime + 4.5f;
			_activity.Insert(0, $"[{DateTime.Now:HH:mm:ss}] {FlashMessage}");
			// Keeps only the ten newest log lines.
			if (_activity.Count > 10)
			{
				_activity.RemoveRange(10, _activity.Count - 10);
			}
		}
	}
}
