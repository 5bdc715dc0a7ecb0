// Stand-in for Photon PUN, the game's network layer. The host sets the room state and the local
// player; RaiseEvent keeps what was sent and delivers nothing to other machines; OnEvent hands an
// incoming event to the client's listeners.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; }

        public Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        /// <summary>An event that arrived from the server.</summary>
        public void OnEvent(EventData photonEvent) => EventReceived?.Invoke(photonEvent);
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }
        public static Player LocalPlayer { get; set; }
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        public static string NickName => LocalPlayer?.NickName ?? "";

        /// <summary>Every event raised: code, content, receivers and options.</summary>
        public static List<(byte code, object content, ReceiverGroup receivers, SendOptions options)> Sent { get; } =
            new List<(byte, object, ReceiverGroup, SendOptions)>();

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            Sent.Add((eventCode, eventContent, raiseEventOptions?.Receivers ?? ReceiverGroup.Others, sendOptions));
            return true;
        }
    }
}
