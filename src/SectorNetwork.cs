/*
 * Sends and receives reward-token grants as a custom Photon event. The host raises the event for
 * everyone in the room, itself included, and each receiver's HandleEvent checks the sender and
 * the payload before adding the tokens locally and reporting the result as an overlay toast.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
namespace Alranix.SpawnBrowser;

internal static class SectorNetwork
{
	/// <summary>
	/// The sender and the receiver must use the same event code.
	/// </summary>
	private const byte TaxTokenEventCode = 171;

	public static bool BroadcastLobbyTaxToken(SemiFunc.Rarity rarity)
	{
		return BroadcastLobbyTaxToken(rarity, 1);
	}

	public static bool BroadcastLobbyTaxToken(SemiFunc.Rarity rarity, int amount)
	{
		// Only the master client in a room may send. The uint cast rejects negative rarity values
		// as well as values above 3, and the amount must be 1 to 999.
		if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient || (uint)rarity > 3u || amount < 1 || amount > 999)
		{
			return false;
		}
		// The payload is an array of the rarity as an int and the amount. Sending to All means
		// the host receives its own grant too.
		return PhotonNetwork.RaiseEvent(TaxTokenEventCode, new object[] { (int)rarity, amount }, new RaiseEventOptions
		{
			Receivers = ReceiverGroup.All
		}, SendOptions.SendReliable);
	}

	public static void HandleEvent(EventData photonEvent, SectorOverlayState state)
	{
		// Ignores other event codes, events not sent by the current master client, and payloads
		// that fail to parse.
		if (photonEvent.Code != TaxTokenEventCode || !IsFromMasterClient(photonEvent) || !TryReadTaxToken(photonEvent.CustomData, out var rarity, out var amount))
		{
			return;
		}
		if (SectorAccess.AddTaxTokens(rarity, amount))
		{
			string rarityName = GetRarityName(rarity);
			state?.PushToast($"Received {amount} {rarityName} tax token(s).");
		}
		else
		{
			state?.PushToast("Tax token bank is unavailable right now.");
		}
	}

	private static bool IsFromMasterClient(EventData photonEvent)
	{
		return PhotonNetwork.MasterClient != null && photonEvent.Sender == PhotonNetwork.MasterClient.ActorNumber;
	}

	private static bool TryReadTaxToken(object data, out SemiFunc.Rarity rarity, out int amount)
	{
		rarity = SemiFunc.Rarity.Common;
		amount = 1;
		// Accepts either a bare rarity value, which means an amount of 1, or an array of one or
		// two elements. An empty array is rejected here.
		if (data is object[] array)
		{
			if (array.Length < 1 || array.Length > 2)
			{
				return false;
			}
		}
		// For example, a bare byte 2 gives rarity 2 and amount 1, and the array {1, 5} gives
		// rarity 1 and amount 5.
		object rawRarity = data is object[] { Length: not 0 } rarityArray ? rarityArray[0] : data;
		object rawAmount = data is object[] { Length: >1 } amountArray ? amountArray[1] : null;
		int rarityValue = rawRarity switch
		{
			byte byteRarity => byteRarity, 
			int intRarity => intRarity, 
			_ => -1, 
		};
		if (rarityValue < 0 || rarityValue > 3)
		{
			return false;
		}
		rarity = (SemiFunc.Rarity)rarityValue;
		switch (rawAmount)
		{
		case byte byteAmount:
			amount = byteAmount;
			break;
		case int intAmount:
			amount = intAmount;
			break;
		default:
			// A missing or non-numeric amount is only allowed when no second element was sent. A
			// two-element array with an unusable amount fails.
			if (data is object[] { Length: 2 })
			{
				return false;
			}
			break;
		}
		// Uses the same 1 to 999 range as the sender.
		return amount >= 1 && amount <= 999;
	}

	private static string GetRarityName(SemiFunc.Rarity rarity)
	{
		return rarity switch
		{
			SemiFunc.Rarity.Common => "green", 
			SemiFunc.Rarity.Rare => "blue", 
			SemiFunc.Rarity.UltraRare => "purple", 
			SemiFunc.Rarity.Legendary => "gold", 
			_ => "unknown", 
		};
	}
}
