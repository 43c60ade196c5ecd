/*
 * Builds and caches a searchable list of spawnable enemies, items, valuables and cosmetic boxes by
 * scanning the game's directors and every loaded asset of each type. GetEntries and FindBestMatch
 * both call RefreshIfNeeded first, so the list is rebuilt at most once every 12 seconds of
 * unscaled time, or on the next query after Invalidate. Each builder runs on its own, so one that
 * throws drops only its own kind and is logged. Each entry holds a lowercase key, a display label
 * and a lowercase search string joined from several name fragments, and searches match against
 * that string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using UnityEngine;
namespace Alranix.SpawnBrowser;

internal sealed class SectorCatalog
{
	/// <summary>
	/// Strips a leading "Enemy " or "Enemy - " in any case, so "Enemy - Duck" becomes "Duck".
	/// </summary>
	private static readonly Regex EnemyPrefix = new Regex("^Enemy (- )?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	private static readonly Regex ItemPrefix = new Regex("^Item ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	private static readonly Regex ValuablePrefix = new Regex("^Valuable ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	/// <summary>
	/// Shared by every builder and cleared at the start of each rebuild, so between rebuilds it
	/// holds one complete snapshot.
	/// </summary>
	private readonly List<SectorSpawnEntry> _entries = new List<SectorSpawnEntry>();

	private readonly ManualLogSource _logger;

	/// <summary>
	/// Starts at zero, so the first query always builds the catalog.
	/// </summary>
	private float _nextRefreshTime;

	/// <summary>
	/// These counts read the current list without refreshing it, so they show zero until some query
	/// has triggered a build.
	/// </summary>
	public int EnemyCount => _entries.Count(entry => entry.Kind == SectorSpawnKind.Enemy);

	public int ItemCount => _entries.Count(entry => entry.Kind == SectorSpawnKind.Item);

	public int ValuableCount => _entries.Count(entry => entry.Kind == SectorSpawnKind.Valuable);

	public int CosmeticBoxCount => _entries.Count(entry => entry.Kind == SectorSpawnKind.CosmeticBox);

	public SectorCatalog(ManualLogSource logger)
	{
		_logger = logger;
	}

	public IReadOnlyList<SectorSpawnEntry> GetEntries(SectorSpawnKind kind, string search)
	{
		RefreshIfNeeded();
		// A null search counts as empty, and a whitespace-only search returns every entry of the
		// kind.
		string text = (search ?? string.Empty).Trim();
		if (string.IsNullOrEmpty(text))
		{
			return (from entry in _entries
				where entry.Kind == kind
				orderby entry.DisplayName
				select entry).ToList();
		}
		// SearchText is lowercased at build time, so lowering the query makes the ordinal Contains
		// match regardless of case: "Duck" becomes "duck".
		string normalized = text.ToLowerInvariant();
		return (from entry in _entries
			where entry.Kind == kind && entry.SearchText.Contains(normalized, StringComparison.Ordinal)
			orderby entry.DisplayName
			select entry).ToList();
	}

	public SectorSpawnEntry FindBestMatch(SectorSpawnKind kind, string query)
	{
		RefreshIfNeeded();
		if (string.IsNullOrWhiteSpace(query))
		{
			return null;
		}
		string trimmed = query.Trim();
		string lowered = trimmed.ToLowerInvariant();
		// Exact match first: the key against the lowered query, or the display name ignoring case.
		// This takes the first hit in build order, not in alphabetical order.
		SectorSpawnEntry entry = _entries.FirstOrDefault(candidate => candidate.Kind == kind && (candidate.Key.Equals(lowered, StringComparison.Ordinal) || candidate.DisplayName.Equals(trimmed, StringComparison.OrdinalIgnoreCase)));
		if (entry != null)
		{
			return entry;
		}
		// The fallback takes the alphabetically first entry whose key starts with the query or
		// whose search text contains it anywhere.
		return (from candidate in _entries
			where candidate.Kind == kind
			orderby candidate.DisplayName
			select candidate).FirstOrDefault(candidate => candidate.Key.StartsWith(lowered, StringComparison.Ordinal) || candidate.SearchText.Contains(lowered, StringComparison.Ordinal));
	}

	internal void Invalidate()
	{
		_entries.Clear();
		// Resetting the time to zero makes the next RefreshIfNeeded rebuild at once.
		_nextRefreshTime = 0f;
	}

	internal void RefreshIfNeeded()
	{
		if (Time.unscaledTime >= _nextRefreshTime)
		{
			// The next refresh time is set before building, so a build that throws is not retried
			// on every call.
			_nextRefreshTime = Time.unscaledTime + 12f;
			BuildCatalog();
		}
	}

	private void BuildCatalog()
	{
		_entries.Clear();
		// Each builder appends to _entries. Queries sort the results, so this order only matters
		// for the exact-match lookup.
		Action[] builders = new Action[] { BuildEnemyEntries, BuildItemEntries, BuildValuableEntries, BuildCosmeticWorldObjectEntries };
		foreach (Action builder in builders)
		{
			try
			{
				builder();
			}
			catch (Exception ex)
			{
				// The log names the builder's method. Entries it added before throwing stay in the
				// list.
				_logger.LogError($"{builder.Method.Name} failed. {ex}");
			}
		}
	}

	private void BuildEnemyEntries()
	{
		if (EnemyDirector.instance == null)
		{
			return;
		}
		HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
		// The director's difficulty lists come before all loaded EnemySetup assets, so on a
		// duplicate name the director's setup is the one kept.
		foreach (EnemySetup enemySetup in Enumerate(EnemyDirector.instance.enemiesDifficulty1).Concat(Enumerate(EnemyDirector.instance.enemiesDifficulty2)).Concat(Enumerate(EnemyDirector.instance.enemiesDifficulty3))
			.Concat(Resources.FindObjectsOfTypeAll<EnemySetup>()))
		{
			// Skips destroyed setups and setups without at least one valid spawn prefab.
			if (!enemySetup || enemySetup.spawnObjects == null || !enemySetup.spawnObjects.Any(p => p != null && p.IsValid()))
			{
				continue;
			}
			string cleanedName = CleanEnemyName(enemySetup.name);
			string key = cleanedName.ToLowerInvariant();
			if (seen.Add(key))
			{
				// Snatcher is listed as "Pony", but its search text keeps both names, so either
				// one finds it.
				bool isSnatcher = cleanedName == "Snatcher";
				string displayName = isSnatcher ? "Pony" : cleanedName;
				_entries.Add(new SectorSpawnEntry(SectorSpawnKind.Enemy, key, displayName, isSnatcher ? "Snatcher" : "Enemy profile", BuildSearchText(isSnatcher ? "Pony" : null, cleanedName, enemySetup.name, string.Join(" ", enemySetup.spawnObjects.Where(p => p != null).Select(p => p.PrefabName)), "enemy"), enemySetup));
			}
		}
	}

	private void BuildItemEntries()
	{
		HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		if (StatsManager.instance == null)
		{
			return;
		}
		HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
		foreach (Item candidate in StatsManager.instance.itemDictionary.Values.Concat(Resources.FindObjectsOfTypeAll<Item>()))
		{
			if (candidate != null && !candidate.disabled && candidate.prefab != null && candidate.prefab.IsValid())
			{
				string cleanedName = CleanItemName(candidate.name);
				string key = cleanedName.ToLowerInvariant();
				if (!seen.Add(key))
				{
					continue;
				}
				// The item's own itemName becomes the label only the first time that trimmed name
				// appears, ignoring case. Later items with the same name, or items with a blank
				// name, fall back to the cleaned asset name.
				string label = string.IsNullOrWhiteSpace(candidate.itemName) || !usedNames.Add(candidate.itemName.Trim()) ? cleanedName : candidate.itemName.Trim();
				_entries.Add(new SectorSpawnEntry(SectorSpawnKind.Item, key, label, cleanedName + " / " + candidate.itemType, BuildSearchText(cleanedName, candidate.itemName, candidate.name, candidate.prefab.PrefabName, candidate.description, candidate.itemType.ToString(), "item"), null, candidate));
			}
		}
	}

	private void BuildValuableEntries()
	{
		if (RunManager.instance == null || RunManager.instance.levels == null)
		{
			return;
		}
		// Holds lowercased labels and is later passed to the enemy orb builder, so those labels
		// are checked against the same set.
		HashSet<string> seenPresetNames = new HashSet<string>(StringComparer.Ordinal);
		HashSet<LevelValuables> seenPresets = new HashSet<LevelValuables>();
		// Deduping on resource path means a prefab shared by several presets is listed once, under
		// whichever source reaches it first.
		HashSet<string> seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		void AddPreset(LevelValuables preset, string source)
		{
			if (preset != null && seenPresets.Add(preset))
			{
				foreach (PrefabRef valuable in EnumerateValuables(preset))
				{
					if (valuable != null && valuable.IsValid() && seenPaths.Add(valuable.ResourcePath))
					{
						string cleanedName = CleanValuableName(valuable.PrefabName);
						string label = cleanedName;
						// A second prefab with the same cleaned name gets its source appended: two
						// prefabs that both clean to "Vase" in level X become "Vase" and "Vase
						// (X)".
						if (!seenPresetNames.Add(label.ToLowerInvariant()))
						{
							label = label + " (" + source + ")";
						}
						_entries.Add(new SectorSpawnEntry(SectorSpawnKind.Valuable, label.ToLowerInvariant(), label, source, BuildSearchText(label, valuable.PrefabName, source, preset.name, valuable.ResourcePath, "valuable"), null, null, valuable));
					}
				}
			}
		}
		// Level presets go first, so they are labelled with the level's narrative name. Loaded
		// presets already seen here are skipped, and the rest are labelled with their asset name.
		foreach (Level level in RunManager.instance.levels)
		{
			if (!level || level.ValuablePresets == null)
			{
				continue;
			}
			foreach (LevelValuables levelPreset in level.ValuablePresets)
			{
				AddPreset(levelPreset, level.NarrativeName);
			}
		}
		foreach (LevelValuables loadedPreset in Resources.FindObjectsOfTypeAll<LevelValuables>())
		{
			AddPreset(loadedPreset, loadedPreset.name);
		}
		BuildEnemyValuableEntries(seenPresetNames);
	}

	private void BuildEnemyValuableEntries(HashSet<string> seen)
	{
		if (AssetManager.instance != null)
		{
			AddEnemyValuableEntry(seen, SectorAccess.GetEnemyValuableSmall(AssetManager.instance), "Small");
			AddEnemyValuableEntry(seen, SectorAccess.GetEnemyValuableMedium(AssetManager.instance), "Medium");
			AddEnemyValuableEntry(seen, SectorAccess.GetEnemyValuableBig(AssetManager.instance), "Large");
		}
	}

	private void AddEnemyValuableEntry(HashSet<string> seen, GameObject prefab, string size)
	{
		if (prefab == null)
		{
			return;
		}
		// One label per size, checked against the valuable labels passed in.
		string label = "Enemy Orb (" + size + ")";
		string key = label.ToLowerInvariant();
		if (seen.Add(key))
		{
			// The GameObject is wrapped as a resource reference under "Valuables/" plus its name.
			// If no reference comes back, no entry is added.
			PrefabRef prefabRef = SectorAccess.CreateResourcePrefabRef(prefab, "Valuables/" + prefab.name);
			if (prefabRef != null)
			{
				_entries.Add(new SectorSpawnEntry(SectorSpawnKind.Valuable, key, label, "Enemy Orb", BuildSearchText(label, prefab.name, size, "enemy", "monster", "orb", "valuable"), null, null, prefabRef));
			}
		}
	}

	private void BuildCosmeticWorldObjectEntries()
	{
		if (ValuableDirector.instance == null || ValuableDirector.instance.cosmeticWorldObjectSetups == null)
		{
			return;
		}
		HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
		foreach (ValuableDirector.CosmeticWorldObjectSetup setup in ValuableDirector.instance.cosmeticWorldObjectSetups)
		{
			if (setup == null)
			{
				continue;
			}
			PrefabRef prefab = setup.prefab;
			if (prefab != null && prefab.IsValid())
			{
				// The rarity enum name is given a space, so UltraRare gives "Cosmetic Box (Ultra
				// Rare)". Only the first setup of each rarity is listed.
				string rarity = setup.rarity.ToString().Replace("UltraRare", "Ultra Rare");
				string label = "Cosmetic Box (" + rarity + ")";
				string key = label.ToLowerInvariant();
				if (seen.Add(key))
				{
					_entries.Add(new SectorSpawnEntry(SectorSpawnKind.CosmeticBox, key, label, "Cosmetics", BuildSearchText(label, prefab.PrefabName, rarity, "cosmetic", "box", "valuable"), null, null, prefab));
				}
			}
		}
	}

	private static IEnumerable<T> Enumerate<T>(IEnumerable<T> source)
	{
		// Treats a null list as empty, so the Concat chains never get a null source.
		return source ?? Array.Empty<T>();
	}

	private static IEnumerable<PrefabRef> EnumerateValuables(LevelValuables preset)
	{
		if (preset != null)
		{
			// Yields the seven size lists in this fixed order, lazily, skipping any that are null.
			foreach (PrefabRef valuable in Enumerate(preset.tiny).Concat(Enumerate(preset.small)).Concat(Enumerate(preset.medium))
				.Concat(Enumerate(preset.big))
				.Concat(Enumerate(preset.wide))
				.Concat(Enumerate(preset.tall))
				.Concat(Enumerate(preset.veryTall)))
			{
				yield return valuable;
			}
		}
	}

	private static string BuildSearchText(params string[] fragments)
	{
		// Drops null and blank fragments, joins the rest with spaces and lowercases the result:
		// ("Duck", null, "Item Duck") gives "duck item duck".
		return string.Join(" ", fragments.Where(fragment => !string.IsNullOrWhiteSpace(fragment))).ToLowerInvariant();
	}

	private static string CleanEnemyName(string rawName)
	{
		return EnemyPrefix.Replace(rawName ?? string.Empty, string.Empty).Trim();
	}

	private static string CleanItemName(string rawName)
	{
		return ItemPrefix.Replace(rawName ?? string.Empty, string.Empty).Trim();
	}

	private static string CleanValuableName(string rawName)
	{
		return ValuablePrefix.Replace(rawName ?? string.Empty, string.Empty).Trim();
	}
}
