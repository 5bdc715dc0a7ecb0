/*
 * Carries bets and spins between clients as Photon events with codes 171 to 173, each an object
 * array whose first item is the table id. Bets and spin results go to the other clients, and spin
 * requests go only to the master client. Outside a room nothing is sent and IsAuthority makes the
 * local player the one who draws. Register hooks OnEvent to the networking client once. OnEvent
 * finds the table in RouletteTable.Registry by id and passes the event to ApplyBet, MasterSpin or
 * PlaySpin, logging an unreadable payload as a warning instead of throwing.
 */
using System;
using ExitGames.Client.Photon;
using PeakRoulette.Table;
using Photon.Pun;
using Photon.Realtime;

namespace PeakRoulette.Net
{
    /// <summary>
    /// Einsaetze und Drehs ueber Photon-Events. Der Host (Master-Client) zieht die Zahl; ohne Raum
    /// ist der lokale Spieler selbst der Host.
    /// </summary>
    public static class RouletteNet
    {
        internal const byte BetEvent = 171;
        internal const byte SpinRequestEvent = 172;
        internal const byte SpinEvent = 173;

        static bool _registered;

        /// <summary>
        /// -1 when there is no local player.
        /// </summary>
        public static int LocalActor => PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : -1;

        public static string LocalName =>
            string.IsNullOrEmpty(PhotonNetwork.NickName) ? "Player " + LocalActor : PhotonNetwork.NickName;

        public static bool IsAuthority => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

        public static void Register()
        {
            // Keeps the handler from being added twice, which would apply every received event
            // twice.
            if (_registered)
                return;
            PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
            _registered = true;
            RouletteLog.Debug("[Net] Event-Empfang registriert.");
        }

        public static void SendBet(int tableId, byte key, int count, string name)
        {
            // The array order must match OnEvent's reads: [0] table id, [1] key, [2] count, [3]
            // name.
            Send(BetEvent, new object[] { tableId, key, count, name }, ReceiverGroup.Others);
        }

        public static void SendSpinRequest(int tableId)
        {
            Send(SpinRequestEvent, new object[] { tableId }, ReceiverGroup.MasterClient);
        }

        public static void SendSpin(int tableId, int number)
        {
            Send(SpinEvent, new object[] { tableId, number }, ReceiverGroup.Others);
        }

        static void Send(byte code, object[] content, ReceiverGroup receivers)
        {
            if (!PhotonNetwork.InRoom)
                return;
            PhotonNetwork.RaiseEvent(code, content, new RaiseEventOptions { Receivers = receivers }, SendOptions.SendReliable);
        }

        static void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != BetEvent && photonEvent.Code != SpinRequestEvent && photonEvent.Code != SpinEvent)
                return;
            try
            {
                var content = (object[])photonEvent.CustomData;
                // A payload of another shape fails a cast here or below and ends in the catch.
                if (!RouletteTable.Registry.TryGetValue((int)content[0], out var table) || table == null)
                {
                    RouletteLog.Debug($"[Net] Event {photonEvent.Code} fuer unbekannten Tisch {content[0]} ignoriert.");
                    return;
                }
                switch (photonEvent.Code)
                {
                    case BetEvent:
                        // photonEvent.Sender is the actor who raised the bet, so the bet is booked
                        // for that player, not for the local one.
                        table.ApplyBet(photonEvent.Sender, (string)content[3], (byte)content[1], (int)content[2]);
                        break;
                    case SpinRequestEvent:
                        // Checked again on receipt, so that only the authority draws the number
                        // even if a request reaches another client.
                        if (IsAuthority)
                            table.MasterSpin();
                        break;
                    // Only SpinEvent can reach default, since the first check lets just the three
                    // codes through.
                    default:
                        table.PlaySpin((int)content[1]);
                        break;
                }
            }
            catch (Exception e)
            {
                RouletteLog.Warning($"[Net] Event {photonEvent.Code} nicht lesbar: {e.Message}");
            }
        }
    }
}
