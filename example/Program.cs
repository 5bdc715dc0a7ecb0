/*
 * Runs the plug-in through a GameHost without the game. It loads the airport, stands at its table,
 * bets on 17 and red, spins the wheel and prints the table's messages for 15 seconds. It then
 * loads an island scene with the two given points, takes the first table, bets on 7 and twice on
 * black, runs 36 seconds and prints the character's injury, curse and afflictions. Last, it fills
 * the hunger bar and tries field 12, printing how many chips the local actor holds there. Each
 * step prints the interactibles' texts around Hold, so the output follows the state as the host
 * runs frames.
 */
using System;
using PeakRoulette.Net;
using PeakRoulette.Table;
using UnityEngine;

namespace PeakRoulette.Example
{
    /// <summary>
    /// Starts the plug-in as the mod loader does, then plays a free round in the airport and a
    /// round at a campfire, printing what a player would see.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using var host = new GameHost();
            var character = host.Character;

            Say("== Flughafen ==");
            var airport = host.LoadAirport();
            host.StandAt(airport);
            host.Run(GameHost.FrameSeconds);
            Say($"Tisch: {airport.TitleText.text} / {airport.MessageText.text}");
            Say($"Reichweite beim Tisch: {host.Interaction.distance:F1} m");
            foreach (var key in new[] { (byte)17, RouletteRules.Red })
            {
                var spot = GameHost.Spot(airport, key);
                Say($"Feld {spot.GetName()}: {spot.GetInteractionText()}");
                host.Hold(spot);
                Say($"  gesetzt, jetzt: {spot.GetInteractionText()}");
            }
            var wheel = GameHost.Wheel(airport);
            Say($"Kessel: {wheel.GetInteractionText()}");
            host.Hold(wheel);
            Watch(host, airport, 15f);

            Say("== Insel ==");
            var tables = host.LoadIsland("Level_1", new Vector3(40f, 12f, 80f), new Vector3(-25f, 3f, 10f));
            Say($"{tables.Length} Tische an den Lagerfeuern");
            var table = tables[0];
            host.StandAt(table);
            // Black is listed twice, so that field is held twice in a row.
            foreach (var key in new[] { (byte)7, RouletteRules.Black, RouletteRules.Black })
            {
                var spot = GameHost.Spot(table, key);
                Say($"Feld {spot.GetName()}: {spot.GetInteractionText()}");
                host.Hold(spot);
            }
            // Printed before the spin, so this shows what the bets alone did to the injury bar.
            Say($"Verletzung nach den Einsaetzen: {Injury(character):F3}");
            Watch(host, table, 36f);
            Say($"Verletzung: {Injury(character):F3}, Fluch: {Status(character, CharacterAfflictions.STATUSTYPE.Curse):F3}");
            foreach (var affliction in character.refs.afflictions.afflictionList)
                Say($"Effekt: {affliction.GetType().Name} ({affliction.totalTime:F0} s)");

            Say("== Zu wenig Leben ==");
            // AddStatus adds at most what is left below a status sum of 1, so afterwards the bars
            // together leave at most 0.05 free.
            character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hunger, 0.95f);
            var refused = GameHost.Spot(table, 12);
            Say($"Feld {refused.GetName()}: {refused.GetInteractionText()}");
            host.Hold(refused);
            // LocalActor is -1 when PhotonNetwork has no local player, and the count is looked up
            // under that number.
            Say($"Chips auf {refused.GetName()}: {table.ChipsOf(RouletteNet.LocalActor, 12)}");
        }

        static float Injury(Character character) => Status(character, CharacterAfflictions.STATUSTYPE.Injury);

        static float Status(Character character, CharacterAfflictions.STATUSTYPE type) =>
            character.refs.afflictions.GetCurrentStatus(type);

        /// <summary>Runs frames and prints the table's message each time it changes.</summary>
        static void Watch(GameHost host, RouletteTable table, float seconds)
        {
            // Starting from null means the first frame's message is printed, unless that message
            // is itself null.
            string last = null;
            // t is the time elapsed before this frame runs, so each change is stamped with the
            // start of the frame that produced it.
            for (float t = 0f; t < seconds; t += GameHost.FrameSeconds)
            {
                host.Run(GameHost.FrameSeconds);
                var text = table.MessageText.text;
                if (text == last)
                    continue;
                last = text;
                Say($"  [{t,5:F1} s] {text}");
            }
        }

        static void Say(string line) => Console.WriteLine(line);
    }
}
