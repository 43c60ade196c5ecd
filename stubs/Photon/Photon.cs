// Stand-in for Photon PUN 2 and its room server: the room state (offline, in a room as the master
// client, in a room as a client), callback targets, RaiseEvent, PhotonView.RPC,
// InstantiateRoomObject and Destroy. What would go to the server is printed the way the server
// would receive it, one "[photon] " line each, and kept in PhotonNetwork.Outbox; events from other
// players reach the callback targets through PhotonNetwork.DeliverEvent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// An event as it arrives from the server.
    /// </summary>
    public class EventData
    {
        public byte Code { get; set; }

        /// <summary>
        /// The actor number of the player who raised the event.
        /// </summary>
        public int Sender { get; set; }

        public object CustomData { get; set; }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };

        public bool Reliability { get; set; }
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup
    {
        Others,
        All
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    /// <summary>
    /// A player in the room (or the local player before joining one).
    /// </summary>
    public class Player
    {
        internal Player(int actorNumber)
        {
            ActorNumber = actorNumber;
        }

        public int ActorNumber { get; }

        /// <summary>
        /// True while this player is the master client of the room the local player is in.
        /// </summary>
        public bool IsMasterClient => Photon.Pun.PhotonNetwork.InRoom && ReferenceEquals(Photon.Pun.PhotonNetwork.MasterClient, this);
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        MasterClient
    }

    public static class PhotonNetwork
    {
        private static readonly List<string> SentLines = new List<string>();
        private static readonly List<object> CallbackTargets = new List<object>();
        private static Player _localPlayer = new Player(-1);
        private static Player _masterClient;

        public static bool InRoom { get; private set; }

        public static bool IsMasterClient => InRoom && LocalPlayer.IsMasterClient;

        /// <summary>
        /// The room's master client; null outside a room.
        /// </summary>
        public static Player MasterClient => InRoom ? _masterClient : null;

        /// <summary>
        /// The local player: actor -1 outside a room, 1 as the host, 2 as a client.
        /// </summary>
        public static Player LocalPlayer => _localPlayer;

        /// <summary>
        /// Every line sent to the server, as printed, oldest first.
        /// </summary>
        public static IReadOnlyList<string> Outbox => SentLines;

        /// <summary>
        /// Registers a target; one that implements IOnEventCallback receives room events. A
        /// target added twice is held once.
        /// </summary>
        public static void AddCallbackTarget(object target)
        {
            if (target != null && !CallbackTargets.Contains(target))
            {
                CallbackTargets.Add(target);
            }
        }

        public static void RemoveCallbackTarget(object target)
        {
            CallbackTargets.Remove(target);
        }

        /// <summary>
        /// Sends a custom event to the receivers; with All the server hands it back to the sender
        /// as well.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            ReceiverGroup receivers = raiseEventOptions?.Receivers ?? ReceiverGroup.Others;
            Send("RaiseEvent code=" + eventCode + " from=" + LocalPlayer.ActorNumber + " to=" + receivers + " " + (sendOptions.Reliability ? "reliable" : "unreliable") + " content=" + Format(eventContent));
            if (receivers == ReceiverGroup.All)
            {
                Dispatch(eventCode, LocalPlayer.ActorNumber, eventContent);
            }
            return true;
        }

        /// <summary>
        /// Creates a room object from a Resources prefab.
        /// </summary>
        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            GameObject instance = Object.Instantiate(prefab, position, rotation);
            Send("InstantiateRoomObject " + prefabName + " at " + Format(position));
            return instance;
        }

        /// <summary>
        /// Removes a networked object for everyone in the room.
        /// </summary>
        public static void Destroy(GameObject targetGo)
        {
            Send("Destroy " + targetGo.name);
            Object.Destroy(targetGo);
        }

        /// <summary>
        /// Joins a room as its master client: the local player is actor 1.
        /// </summary>
        public static void JoinRoomAsHost()
        {
            _localPlayer = new Player(1);
            _masterClient = _localPlayer;
            InRoom = true;
        }

        /// <summary>
        /// Joins a room as a client: the local player is actor 2, the master client actor 1.
        /// </summary>
        public static void JoinRoomAsClient()
        {
            _localPlayer = new Player(2);
            _masterClient = new Player(1);
            InRoom = true;
        }

        public static void LeaveRoom()
        {
            InRoom = false;
            _localPlayer = new Player(-1);
            _masterClient = null;
        }

        /// <summary>
        /// An event from another player reaches every callback target that takes events. Nothing
        /// arrives outside a room.
        /// </summary>
        public static void DeliverEvent(byte code, int sender, object content)
        {
            if (InRoom)
            {
                Dispatch(code, sender, content);
            }
        }

        /// <summary>
        /// Back offline, with no callback targets and an empty outbox.
        /// </summary>
        public static void ResetStatics()
        {
            LeaveRoom();
            CallbackTargets.Clear();
            SentLines.Clear();
        }

        /// <summary>
        /// Prints a line the server would receive and keeps it in the outbox.
        /// </summary>
        internal static void Send(string message)
        {
            string line = "[photon] " + message;
            SentLines.Add(line);
            Console.Out.WriteLine(line);
        }

        private static void Dispatch(byte code, int sender, object content)
        {
            EventData photonEvent = new EventData { Code = code, Sender = sender, CustomData = content };
            foreach (object target in CallbackTargets.ToList())
            {
                if (target is IOnEventCallback callback && CallbackTargets.Contains(target))
                {
                    callback.OnEvent(photonEvent);
                }
            }
        }

        /// <summary>
        /// Readable, culture-free text for a value sent over the network: arrays as [a, b],
        /// strings quoted.
        /// </summary>
        internal static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string text:
                    return "\"" + text + "\"";
                case bool flag:
                    return flag ? "true" : "false";
                case Vector3 vector:
                    return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", vector.x, vector.y, vector.z);
                case IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }

    /// <summary>
    /// Identifies an object on the network and sends RPCs for it.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        /// <summary>
        /// In a room the call goes to the server (printed and kept in the outbox). It also runs
        /// here when this client is the master, and outside a room it only runs here.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            parameters ??= new object[0];
            if (!PhotonNetwork.InRoom)
            {
                Execute(methodName, parameters);
                return;
            }
            PhotonNetwork.Send("RPC " + methodName + " to=" + target + " args=" + PhotonNetwork.Format(parameters));
            if (PhotonNetwork.IsMasterClient)
            {
                Execute(methodName, parameters);
            }
        }

        /// <summary>
        /// Calls the method of that name taking these arguments on every behaviour of this
        /// GameObject that defines it.
        /// </summary>
        private void Execute(string methodName, object[] parameters)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && Accepts(m, parameters));
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(behaviour, parameters);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        private static bool Accepts(MethodInfo method, object[] parameters)
        {
            ParameterInfo[] declared = method.GetParameters();
            if (declared.Length != parameters.Length)
            {
                return false;
            }
            for (int index = 0; index < declared.Length; index++)
            {
                Type type = declared[index].ParameterType;
                object argument = parameters[index];
                bool fits = argument == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(argument);
                if (!fits)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
