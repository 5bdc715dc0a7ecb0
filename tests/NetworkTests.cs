/*
 * Plays one room as client actor 3 and one as master client. Outgoing events are read from
 * PhotonNetwork.Sent, and incoming ones are pushed in by Receive. The client must send its bets,
 * leave closing the countdown to the host, ignore other tables' ids and play the host's number.
 * The host must spin at once on a request.
 */
using System.Linq;
using ExitGames.Client.Photon;
using PeakRoulette.Example;
using PeakRoulette.Net;
using PeakRoulette.Table;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Job 7: bets and spins travel between the players of a room.</summary>
    public class NetworkTests
    {
        /// <summary>
        /// Hands an event to the networking client as if actor sender had sent it, with content as
        /// its custom data.
        /// </summary>
        static void Receive(byte code, int sender, params object[] content) =>
            PhotonNetwork.NetworkingClient.OnEvent(new EventData { Code = code, Sender = sender, CustomData = content });

        [Fact]
        public void ClientSendsItsBetsAndPlaysTheHostsNumber()
        {
            using var host = new GameHost();
            PhotonNetwork.InRoom = true;
            PhotonNetwork.LocalPlayer = new Player(3, "Carol");
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];

            host.Hold(GameHost.Spot(table, 9));
            var bet = PhotonNetwork.Sent.Single();
            Assert.Equal(RouletteNet.BetEvent, bet.code);
            // A bet carries the table id, the key as a byte, the chip count and the player name,
            // and it is sent reliably to the others.
            Assert.Equal(new object[] { table.Id, (byte)9, 1, "Carol" }, bet.content);
            Assert.Equal(ReceiverGroup.Others, bet.receivers);
            Assert.True(bet.options.Reliability);

            Receive(RouletteNet.BetEvent, 2, table.Id, (byte)5, 2, "Bob");
            Assert.Equal(2, table.ChipsOf(2, 5));
            // Bob's two chips from actor 2 show up as two Chip_2 renderers on key 5.
            Assert.Equal(2, table.Anchors[5].GetComponentsInChildren<Renderer>().Count(r => r.name == "Chip_2"));

            host.Hold(GameHost.Wheel(table));
            var request = PhotonNetwork.Sent.Last();
            Assert.Equal(RouletteNet.SpinRequestEvent, request.code);
            Assert.Equal(ReceiverGroup.MasterClient, request.receivers);
            // Only the host ends the betting block.
            host.Run(25f);
            Assert.Equal(RouletteTable.TableState.Betting, table.State);

            // Events for table id 99 match no table here and change nothing.
            Receive(RouletteNet.BetEvent, 2, 99, (byte)5, 1, "Bob");
            Receive(RouletteNet.SpinEvent, 1, 99, 4);
            Assert.Equal(RouletteTable.TableState.Betting, table.State);

            Receive(RouletteNet.SpinEvent, 1, table.Id, 17);
            host.Run(7.7f);
            Assert.Equal(17, table.LastNumber);
            Assert.Equal("17 black", table.MessageText.text);

            // A late client still shows the last result when the next round's number arrives.
            Receive(RouletteNet.SpinEvent, 1, table.Id, 9);
            // The next number starts a new spin that clears the last round's bets and chips,
            // Carol's chip on 9 included.
            Assert.Empty(table.Bets);
            Assert.Empty(table.Anchors[9].GetComponentsInChildren<Renderer>());
        }

        [Fact]
        public void HostSpinsOnAClientsRequest()
        {
            using var host = new GameHost();
            PhotonNetwork.InRoom = true;
            PhotonNetwork.IsMasterClient = true;
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            Receive(RouletteNet.BetEvent, 2, table.Id, RouletteRules.Even, 1, "Bob");

            // As master, the table spins at once on a request and sends SpinEvent with its id and
            // the drawn number, and it lands on that number 7.5 s later.
            Receive(RouletteNet.SpinRequestEvent, 2, table.Id);
            Assert.Equal(RouletteTable.TableState.Spinning, table.State);
            var spin = PhotonNetwork.Sent.Last();
            Assert.Equal(RouletteNet.SpinEvent, spin.code);
            Assert.Equal(table.Id, ((object[])spin.content)[0]);
            host.Run(7.5f);
            Assert.Equal(((object[])spin.content)[1], table.LastNumber);
        }
    }
}
