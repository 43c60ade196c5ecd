/*
 * Reads and writes non-public fields of game objects and calls their non-public methods through
 * reflection, so the rest of the add-on can query and change player, enemy, token, extraction and
 * run state with typed static calls. Each field or method is looked up by name once, into a static
 * readonly handle, when the class is first used; if AccessTools finds no member by that name the
 * handle is null. Every public member funnels into four private helpers: GetFieldValue,
 * SetFieldValue, SetStringListMembership and InvokeMethod. On a null handle, a null target, a type
 * mismatch or any exception, these helpers return a fallback, do nothing or return false. Callers
 * therefore never see an exception from here and must check returned nulls, defaults and booleans
 * themselves.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace Alranix.SpawnBrowser;

/// <summary>
/// Keeps no mutable state of its own: the handles never change after the type initializer runs, so
/// its methods may be called in any order.
/// </summary>
internal static class SectorAccess
{
	/// <summary>
	/// Each handle pairs a game type with a member name. If the name or the stored type stops
	/// matching the game, getters quietly return their fallback and setters quietly do nothing.
	/// </summary>
	private static readonly FieldInfo PlayerAvatarPlayerHealthField = AccessTools.Field(typeof(PlayerAvatar), "playerHealth");

	private static readonly FieldInfo PlayerAvatarPlayerDeathHeadField = AccessTools.Field(typeof(PlayerAvatar), "playerDeathHead");

	private static readonly FieldInfo PlayerAvatarPlayerNameField = AccessTools.Field(typeof(PlayerAvatar), "playerName");

	private static readonly FieldInfo PlayerAvatarIsLocalField = AccessTools.Field(typeof(PlayerAvatar), "isLocal");

	private static readonly FieldInfo PlayerAvatarIsDisabledField = AccessTools.Field(typeof(PlayerAvatar), "isDisabled");

	private static readonly FieldInfo PlayerAvatarDeadSetField = AccessTools.Field(typeof(PlayerAvatar), "deadSet");

	private static readonly FieldInfo PlayerAvatarSteamIdField = AccessTools.Field(typeof(PlayerAvatar), "steamID");

	private static readonly FieldInfo PlayerHealthHealthField = AccessTools.Field(typeof(PlayerHealth), "health");

	private static readonly FieldInfo PlayerHealthMaxHealthField = AccessTools.Field(typeof(PlayerHealth), "maxHealth");

	private static readonly FieldInfo PlayerHealthGodModeField = AccessTools.Field(typeof(PlayerHealth), "godMode");

	private static readonly FieldInfo PlayerControllerDebugEnergyField = AccessTools.Field(typeof(PlayerController), "DebugEnergy");

	private static readonly FieldInfo PlayerControllerEnergyCurrentField = AccessTools.Field(typeof(PlayerController), "EnergyCurrent");

	private static readonly FieldInfo PlayerControllerEnergyStartField = AccessTools.Field(typeof(PlayerController), "EnergyStart");

	private static readonly FieldInfo PlayerControllerAvatarField = AccessTools.Field(typeof(PlayerController), "playerAvatarScript");

	private static readonly FieldInfo PlayerControllerSteamIdField = AccessTools.Field(typeof(PlayerController), "playerSteamID");

	private static readonly FieldInfo PlayerDeathHeadInExtractionPointField = AccessTools.Field(typeof(PlayerDeathHead), "inExtractionPoint");

	/// <summary>
	/// Read and written as a List&lt;string&gt; of Steam IDs, not as a flag.
	/// </summary>
	private static readonly FieldInfo EnemyDirectorDebugNoVisionField = AccessTools.Field(typeof(EnemyDirector), "debugNoVision");

	private static readonly FieldInfo EnemyDirectorDebugNoSpawnIdlePauseField = AccessTools.Field(typeof(EnemyDirector), "debugNoSpawnIdlePause");

	private static readonly FieldInfo EnemyDirectorDebugSpawnCloseField = AccessTools.Field(typeof(EnemyDirector), "debugSpawnClose");

	private static readonly FieldInfo EnemyDirectorEnemiesSpawnedField = AccessTools.Field(typeof(EnemyDirector), "enemiesSpawned");

	private static readonly FieldInfo EnemyParentSpawnedField = AccessTools.Field(typeof(EnemyParent), "Spawned");

	private static readonly FieldInfo EnemyParentSetupDoneField = AccessTools.Field(typeof(EnemyParent), "SetupDone");

	private static readonly FieldInfo EnemyParentFirstSpawnPointUsedField = AccessTools.Field(typeof(EnemyParent), "firstSpawnPointUsed");

	private static readonly FieldInfo ValuableObjectPhysGrabObjectField = AccessTools.Field(typeof(ValuableObject), "physGrabObject");

	private static readonly FieldInfo AssetManagerEnemyValuableSmallField = AccessTools.Field(typeof(AssetManager), "enemyValuableSmall");

	private static readonly FieldInfo AssetManagerEnemyValuableMediumField = AccessTools.Field(typeof(AssetManager), "enemyValuableMedium");

	private static readonly FieldInfo AssetManagerEnemyValuableBigField = AccessTools.Field(typeof(AssetManager), "enemyValuableBig");

	private static readonly FieldInfo PrefabRefPrefabNameField = AccessTools.Field(typeof(PrefabRef), "prefabName");

	private static readonly FieldInfo PrefabRefResourcePathField = AccessTools.Field(typeof(PrefabRef), "resourcePath");

	/// <summary>
	/// A second Steam ID list, separate from the EnemyDirector one and managed by the same
	/// membership rules.
	/// </summary>
	private static readonly FieldInfo DebugCommandHandlerEnemyNoVisionField = AccessTools.Field(typeof(DebugCommandHandler), "enemyNoVision");

	/// <summary>
	/// Read as a List&lt;int&gt; in which each entry is a SemiFunc.Rarity cast to int.
	/// </summary>
	private static readonly FieldInfo MetaManagerCosmeticTokensField = AccessTools.Field(typeof(MetaManager), "cosmeticTokens");

	/// <summary>
	/// Invoked with no arguments, so the member found must take no parameters.
	/// </summary>
	private static readonly MethodInfo MetaManagerSaveMethod = AccessTools.Method(typeof(MetaManager), "Save");

	private static readonly MethodInfo CosmeticTokenUiSetupMethod = AccessTools.Method(typeof(CosmeticTokenUI), "Setup");

	private static readonly FieldInfo RoundDirectorExtractionPointActiveField = AccessTools.Field(typeof(RoundDirector), "extractionPointActive");

	private static readonly FieldInfo RoundDirectorExtractionPointListField = AccessTools.Field(typeof(RoundDirector), "extractionPointList");

	private static readonly FieldInfo RoundDirectorExtractionPointCurrentField = AccessTools.Field(typeof(RoundDirector), "extractionPointCurrent");

	private static readonly FieldInfo ExtractionPointCurrentStateField = AccessTools.Field(typeof(ExtractionPoint), "currentState");

	private static readonly FieldInfo ExtractionPointCompletedRightAwayField = AccessTools.Field(typeof(ExtractionPoint), "isCompletedRightAway");

	/// <summary>
	/// Invoked with no arguments.
	/// </summary>
	private static readonly MethodInfo ExtractionPointOnClickMethod = AccessTools.Method(typeof(ExtractionPoint), "OnClick");

	/// <summary>
	/// Invoked with a single ExtractionPoint.State argument.
	/// </summary>
	private static readonly MethodInfo ExtractionPointStateSetMethod = AccessTools.Method(typeof(ExtractionPoint), "StateSet");

	private static readonly FieldInfo RunManagerDebugLevelField = AccessTools.Field(typeof(RunManager), "debugLevel");

	private static readonly FieldInfo RunManagerGameOverField = AccessTools.Field(typeof(RunManager), "gameOver");

	private static readonly FieldInfo PunManagerPhotonViewField = AccessTools.Field(typeof(PunManager), "photonView");

	/// <summary>
	/// Returns null if the avatar is null, the field is unresolved, or the stored value is null or
	/// not a PlayerHealth.
	/// </summary>
	public static PlayerHealth? GetPlayerHealth(PlayerAvatar player)
	{
		return GetFieldValue<PlayerHealth>(PlayerAvatarPlayerHealthField, player);
	}

	public static PlayerDeathHead? GetPlayerDeathHead(PlayerAvatar player)
	{
		return GetFieldValue<PlayerDeathHead>(PlayerAvatarPlayerDeathHeadField, player);
	}

	/// <summary>
	/// A null or non-string stored name yields "Unknown operative" rather than null.
	/// </summary>
	public static string GetPlayerName(PlayerAvatar player)
	{
		return GetFieldValue(PlayerAvatarPlayerNameField, player, "Unknown operative");
	}

	/// <summary>
	/// These bool getters return false when the field cannot be read, so false cannot tell "not
	/// local" apart from "unreadable".
	/// </summary>
	public static bool IsPlayerLocal(PlayerAvatar player)
	{
		return GetFieldValue<bool>(PlayerAvatarIsLocalField, player);
	}

	public static bool IsPlayerDisabled(PlayerAvatar player)
	{
		return GetFieldValue<bool>(PlayerAvatarIsDisabledField, player);
	}

	public static bool IsPlayerDead(PlayerAvatar player)
	{
		return GetFieldValue<bool>(PlayerAvatarDeadSetField, player);
	}

	public static string GetPlayerSteamId(PlayerAvatar player)
	{
		return GetFieldValue(PlayerAvatarSteamIdField, player, string.Empty);
	}

	/// <summary>
	/// Prefers the controller's stored ID and falls back to the avatar's. An empty or
	/// whitespace-only controller ID triggers the fallback, and if both are missing the result is
	/// an empty string, never null.
	/// </summary>
	public static string GetLocalSteamId()
	{
		string controllerSteamId = GetFieldValue(PlayerControllerSteamIdField, PlayerController.instance, string.Empty);
		if (string.IsNullOrWhiteSpace(controllerSteamId))
		{
			return GetPlayerSteamId(PlayerAvatar.instance);
		}
		return controllerSteamId;
	}

	/// <summary>
	/// Returns 0 when unreadable. A caller forming a ratio such as GetHealth / GetMaxHealth must
	/// guard against a 0 maximum.
	/// </summary>
	public static int GetHealth(PlayerHealth playerHealth)
	{
		return GetFieldValue<int>(PlayerHealthHealthField, playerHealth);
	}

	public static int GetMaxHealth(PlayerHealth playerHealth)
	{
		return GetFieldValue<int>(PlayerHealthMaxHealthField, playerHealth);
	}

	public static bool GetPlayerGodMode(PlayerHealth health)
	{
		return GetFieldValue<bool>(PlayerHealthGodModeField, health);
	}

	public static bool GetDebugEnergy(PlayerController controller)
	{
		return GetFieldValue<bool>(PlayerControllerDebugEnergyField, controller);
	}

	public static Level? GetRunDebugLevel(RunManager manager)
	{
		return GetFieldValue<Level>(RunManagerDebugLevelField, manager);
	}

	/// <summary>
	/// The bool is boxed and written through FieldInfo.SetValue. A field of another type throws
	/// inside SetFieldValue, and that error is swallowed.
	/// </summary>
	public static void SetPlayerGodMode(PlayerHealth playerHealth, bool enabled)
	{
		SetFieldValue(PlayerHealthGodModeField, playerHealth, enabled);
	}

	public static float GetEnergyCurrent(PlayerController playerController)
	{
		return GetFieldValue<float>(PlayerControllerEnergyCurrentField, playerController);
	}

	public static float GetEnergyStart(PlayerController playerController)
	{
		return GetFieldValue<float>(PlayerControllerEnergyStartField, playerController);
	}

	/// <summary>
	/// The value is written as given, with no clamping against EnergyStart or zero.
	/// </summary>
	public static void SetEnergyCurrent(PlayerController playerController, float value)
	{
		SetFieldValue(PlayerControllerEnergyCurrentField, playerController, value);
	}

	public static void SetDebugEnergy(PlayerController playerController, bool enabled)
	{
		SetFieldValue(PlayerControllerDebugEnergyField, playerController, enabled);
	}

	public static PlayerAvatar? GetControllerAvatar(PlayerController playerController)
	{
		return GetFieldValue<PlayerAvatar>(PlayerControllerAvatarField, playerController);
	}

	public static void SetInExtractionPoint(PlayerDeathHead playerDeathHead, bool enabled)
	{
		SetFieldValue(PlayerDeathHeadInExtractionPointField, playerDeathHead, enabled);
	}

	/// <summary>
	/// Both overloads without an ID use GetLocalSteamId. If that resolves to empty, the getter
	/// returns false and the setter does nothing.
	/// </summary>
	public static bool GetEnemyNoVision(EnemyDirector enemyDirector)
	{
		return GetEnemyNoVision(enemyDirector, GetLocalSteamId());
	}

	public static void SetEnemyNoVision(EnemyDirector enemyDirector, bool enabled)
	{
		SetEnemyNoVision(enemyDirector, GetLocalSteamId(), enabled);
	}

	public static bool GetEnemyNoVision(EnemyDirector enemyDirector, string steamId)
	{
		if (string.IsNullOrWhiteSpace(steamId))
		{
			return false;
		}
		List<string> steamIds = GetFieldValue<List<string>>(EnemyDirectorDebugNoVisionField, enemyDirector);
		// A null or non-list stored value reads as false.
		return steamIds?.Contains(steamId) ?? false;
	}

	public static void SetEnemyNoVision(EnemyDirector enemyDirector, string steamId, bool enabled)
	{
		// Changes the director's list in place: enabling adds the ID only if it is absent,
		// disabling removes one occurrence, and a null list is left untouched.
		SetStringListMembership(EnemyDirectorDebugNoVisionField, enemyDirector, steamId, enabled);
	}

	/// <summary>
	/// Affects only the handler's list. A caller that wants the EnemyDirector list changed as well
	/// must call SetEnemyNoVision too.
	/// </summary>
	public static void SetDebugCommandEnemyNoVision(DebugCommandHandler debugCommandHandler, string steamId, bool enabled)
	{
		SetStringListMembership(DebugCommandHandlerEnemyNoVisionField, debugCommandHandler, steamId, enabled);
	}

	public static bool AddTaxToken(SemiFunc.Rarity rarity)
	{
		return AddTaxTokens(rarity, 1);
	}

	/// <summary>
	/// Returns false only when the token list cannot be read, including when MetaManager.instance
	/// is null.
	/// </summary>
	public static bool AddTaxTokens(SemiFunc.Rarity rarity, int amount)
	{
		MetaManager metaManager = MetaManager.instance;
		List<int> tokens = GetFieldValue<List<int>>(MetaManagerCosmeticTokensField, metaManager);
		if (tokens == null)
		{
			return false;
		}
		// Example: amount 0 adds 1 token, amount 5000 adds 999.
		int tokenCount = Mathf.Clamp(amount, 1, 999);
		for (int i = 0; i < tokenCount; i++)
		{
			tokens.Add((int)rarity);
		}
		// Runs after the list is extended, so the UI refresh and the save both happen with the new
		// tokens in place. Their results are ignored, so the method returns true even if either
		// call fails.
		InvokeMethod(CosmeticTokenUiSetupMethod, CosmeticTokenUI.instance);
		InvokeMethod(MetaManagerSaveMethod, metaManager);
		return true;
	}

	public static bool GetEnemyNoSpawnIdlePause(EnemyDirector enemyDirector)
	{
		return GetFieldValue<bool>(EnemyDirectorDebugNoSpawnIdlePauseField, enemyDirector);
	}

	public static void SetEnemyNoSpawnIdlePause(EnemyDirector enemyDirector, bool enabled)
	{
		SetFieldValue(EnemyDirectorDebugNoSpawnIdlePauseField, enemyDirector, enabled);
	}

	public static bool GetEnemySpawnClose(EnemyDirector enemyDirector)
	{
		return GetFieldValue<bool>(EnemyDirectorDebugSpawnCloseField, enemyDirector);
	}

	public static void SetEnemySpawnClose(EnemyDirector enemyDirector, bool enabled)
	{
		SetFieldValue(EnemyDirectorDebugSpawnCloseField, enemyDirector, enabled);
	}

	/// <summary>
	/// When readable, the director's own list is returned, so changes made by the caller change the
	/// director's state. Otherwise a fresh empty list is returned, so the result is never null.
	/// </summary>
	public static List<EnemyParent> GetSpawnedEnemies(EnemyDirector enemyDirector)
	{
		return GetFieldValue(EnemyDirectorEnemiesSpawnedField, enemyDirector, new List<EnemyParent>());
	}

	public static bool IsEnemySpawned(EnemyParent enemyParent)
	{
		return GetFieldValue<bool>(EnemyParentSpawnedField, enemyParent);
	}

	public static void SetEnemySetupDone(EnemyParent enemyParent, bool enabled)
	{
		SetFieldValue(EnemyParentSetupDoneField, enemyParent, enabled);
	}

	public static void SetEnemyFirstSpawnPointUsed(EnemyParent enemyParent, bool enabled)
	{
		SetFieldValue(EnemyParentFirstSpawnPointUsedField, enemyParent, enabled);
	}

	public static PhysGrabObject? GetValuablePhysGrabObject(ValuableObject valuableObject)
	{
		return GetFieldValue<PhysGrabObject>(ValuableObjectPhysGrabObjectField, valuableObject);
	}

	public static GameObject? GetEnemyValuableSmall(AssetManager assetManager)
	{
		return GetFieldValue<GameObject>(AssetManagerEnemyValuableSmallField, assetManager);
	}

	public static GameObject? GetEnemyValuableMedium(AssetManager assetManager)
	{
		return GetFieldValue<GameObject>(AssetManagerEnemyValuableMediumField, assetManager);
	}

	public static GameObject? GetEnemyValuableBig(AssetManager assetManager)
	{
		return GetFieldValue<GameObject>(AssetManagerEnemyValuableBigField, assetManager);
	}

	/// <summary>
	/// Here prefab == null uses UnityEngine.Object equality, so a destroyed prefab counts as null.
	/// A path made only of whitespace is also rejected.
	/// </summary>
	public static PrefabRef? CreateResourcePrefabRef(GameObject prefab, string resourcePath)
	{
		if (prefab == null || string.IsNullOrWhiteSpace(resourcePath))
		{
			return null;
		}
		PrefabRef prefabRef = new PrefabRef();
		// Both writes are silent on failure, so the IsValid check below is the only check that a
		// usable reference was built.
		SetFieldValue(PrefabRefPrefabNameField, prefabRef, prefab.name);
		SetFieldValue(PrefabRefResourcePathField, prefabRef, resourcePath);
		if (!prefabRef.IsValid())
		{
			return null;
		}
		return prefabRef;
	}

	public static PhotonView? GetPunManagerPhotonView(PunManager punManager)
	{
		return GetFieldValue<PhotonView>(PunManagerPhotonViewField, punManager);
	}

	public static bool GetRoundExtractionPointActive(RoundDirector roundDirector)
	{
		return GetFieldValue<bool>(RoundDirectorExtractionPointActiveField, roundDirector);
	}

	/// <summary>
	/// Follows the same pattern as GetSpawnedEnemies: the live list when readable, otherwise a new
	/// empty list, never null.
	/// </summary>
	public static List<GameObject> GetRoundExtractionPointList(RoundDirector roundDirector)
	{
		return GetFieldValue(RoundDirectorExtractionPointListField, roundDirector, new List<GameObject>());
	}

	public static ExtractionPoint? GetRoundExtractionPointCurrent(RoundDirector roundDirector)
	{
		return GetFieldValue<ExtractionPoint>(RoundDirectorExtractionPointCurrentField, roundDirector);
	}

	/// <summary>
	/// Passing null clears the current extraction point.
	/// </summary>
	public static void SetRoundExtractionPointCurrent(RoundDirector roundDirector, ExtractionPoint? extractionPoint)
	{
		SetFieldValue(RoundDirectorExtractionPointCurrentField, roundDirector, extractionPoint);
	}

	/// <summary>
	/// When unreadable, returns default(ExtractionPoint.State), the enum's zero value, which cannot
	/// be told apart from a real state with that value.
	/// </summary>
	public static ExtractionPoint.State GetExtractionPointState(ExtractionPoint extractionPoint)
	{
		return GetFieldValue<ExtractionPoint.State>(ExtractionPointCurrentStateField, extractionPoint);
	}

	/// <summary>
	/// True means only that OnClick was found and returned without throwing, not that the point
	/// became active.
	/// </summary>
	public static bool ActivateExtractionPoint(ExtractionPoint extractionPoint)
	{
		return InvokeMethod(ExtractionPointOnClickMethod, extractionPoint);
	}

	public static bool CompleteExtractionPoint(ExtractionPoint extractionPoint)
	{
		// Uses UnityEngine.Object equality, so a destroyed point also returns false.
		if (extractionPoint == null)
		{
			return false;
		}
		// Set before the state change so the flag is already in place when StateSet runs. A failed
		// write is not reported, and the result reflects only the invoke.
		SetFieldValue(ExtractionPointCompletedRightAwayField, extractionPoint, value: true);
		return InvokeMethod(ExtractionPointStateSetMethod, extractionPoint, ExtractionPoint.State.Complete);
	}

	public static bool GetRunGameOver(RunManager runManager)
	{
		return GetFieldValue<bool>(RunManagerGameOverField, runManager);
	}

	public static void SetRunDebugLevel(RunManager runManager, Level level)
	{
		SetFieldValue(RunManagerDebugLevelField, runManager, level);
	}

	/// <summary>
	/// A stored null or a value of another type yields the fallback, because "is T" is false for
	/// both. Exceptions, for example from a target of the wrong type, also yield the fallback. For
	/// value types the default fallback is 0 or false.
	/// </summary>
	private static T? GetFieldValue<T>(FieldInfo? fieldInfo, object? instance, T? fallback = default)
	{
		if (fieldInfo == null || instance == null)
		{
			return fallback;
		}
		try
		{
			object value = fieldInfo.GetValue(instance);
			return value is T typedValue ? typedValue : fallback;
		}
		catch
		{
			return fallback;
		}
	}

	/// <summary>
	/// Every failure is swallowed, and nothing is returned, so callers cannot detect a write that
	/// did not happen.
	/// </summary>
	private static void SetFieldValue<T>(FieldInfo? fieldInfo, object? instance, T? value)
	{
		if (fieldInfo == null || instance == null)
		{
			return;
		}
		try
		{
			fieldInfo.SetValue(instance, value);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Rejects null, empty and whitespace-only values before touching the list. Example: enabling
	/// "123" on ["123"] leaves the list unchanged, and disabling it leaves [].
	/// </summary>
	private static void SetStringListMembership(FieldInfo? fieldInfo, object? instance, string? value, bool enabled)
	{
		if (fieldInfo == null || instance == null || string.IsNullOrWhiteSpace(value))
		{
			return;
		}
		try
		{
			// If the field holds null or a non-List<string> value, the pattern match fails and
			// nothing changes.
			if (fieldInfo.GetValue(instance) is List<string> list)
			{
				if (enabled)
				{
					if (!list.Contains(value))
					{
						list.Add(value);
					}
				}
				else
				{
					list.Remove(value);
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Exceptions thrown inside the invoked method, as well as argument mismatches, are caught and
	/// reported as false. With no extra arguments, parameters is an empty array, which suits a
	/// parameterless method.
	/// </summary>
	private static bool InvokeMethod(MethodInfo? methodInfo, object? instance, params object?[]? parameters)
	{
		if (methodInfo == null || instance == null)
		{
			return false;
		}
		try
		{
			methodInfo.Invoke(instance, parameters);
			return true;
		}
		catch
		{
			return false;
		}
	}
}
