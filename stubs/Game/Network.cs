// Stand-in for the game's networked debug commands: PunManager (the game's Photon view and the
// RPCs it receives) and DebugCommandHandler (the debug command state kept on each client).
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class PunManager : MonoBehaviour
{
    public static PunManager instance;

    /// <summary>
    /// The view the game's RPCs go through; when unset, the one on the same object is taken.
    /// </summary>
    public PhotonView photonView;

    private void Awake()
    {
        instance = this;
        if (!photonView)
        {
            photonView = GetComponent<PhotonView>();
        }
    }

    /// <summary>
    /// Received by the master client: enemies stop (or start again) seeing the player with this
    /// Steam ID. Does nothing on a client.
    /// </summary>
    public void TesterNoAggroCommandRPC(string steamId, bool enabled)
    {
        EnemyDirector director = EnemyDirector.instance;
        if (!SemiFunc.IsMasterClientOrSingleplayer() || !director || string.IsNullOrWhiteSpace(steamId))
        {
            return;
        }
        if (director.debugNoVision == null)
        {
            director.debugNoVision = new List<string>();
        }
        if (enabled)
        {
            if (!director.debugNoVision.Contains(steamId))
            {
                director.debugNoVision.Add(steamId);
            }
        }
        else
        {
            director.debugNoVision.Remove(steamId);
        }
    }
}

public class DebugCommandHandler : MonoBehaviour
{
    public static DebugCommandHandler instance;

    /// <summary>
    /// Steam IDs of the players the no-vision debug command is on for.
    /// </summary>
    public List<string> enemyNoVision = new List<string>();

    private void Awake()
    {
        instance = this;
    }
}
