/*
 * Checks how holding a bet spot at an island table becomes chips: the spot's texts, the countdown
 * the first chip opens, the life paid per chip and the chip objects under the spot's anchor.
 * Further cases cover a late chip, refused bets and free chips at the airport.
 */
using System.Linq;
using PeakRoulette.Example;
using PeakRoulette.Net;
using PeakRoulette.Table;
using UnityEngine;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Job 4: chips paid as injury, stacked on the field, opening the countdown.</summary>
    public class BettingTests
    {
        /// <summary>
        /// Reads the injury status of the host's character, which is where chip costs are taken.
        /// </summary>
        static float Injury(GameHost host) =>
            host.Character.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury);

        [Fact]
        public void HoldingASpotPlacesAChipPaidAsInjury()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            var spot = GameHost.Spot(table, 17);
            Assert.Equal("17", spot.GetName());
            Assert.Equal("Bet a chip (1 % life) - pays 35:1", spot.GetInteractionText());

            Assert.True(host.Hold(spot));
            Assert.Equal(RouletteTable.TableState.Betting, table.State);
            host.Run(GameHost.FrameSeconds);
            // One frame later the message counts down from the default 20 s, and the spot's text
            // names what is already staked there.
            Assert.Equal("Bets close in 20 s", table.MessageText.text);
            Assert.Equal("Bet another chip (1 %) - 1 % staked here - pays 35:1", spot.GetInteractionText());
            // Two 1 % chips stay on the slate; the third books one 2.5 % step and carries 0.5 %.
            Assert.Equal(0f, Injury(host));
            host.Hold(spot);
            Assert.Equal(0f, Injury(host));
            host.Hold(GameHost.Spot(table, RouletteRules.Red));
            Assert.Equal(0.025f, Injury(host), 4);
            Assert.Equal(0.005f, RewardService.Pending, 4);

            Assert.Equal(2, table.ChipsOf(RouletteNet.LocalActor, 17));
            Assert.Equal(3, table.ChipsOf(RouletteNet.LocalActor));
            // The local chips are the renderers named Chip_1. The second sits 0.0046 up in local
            // space, takes ChipColor(1) and carries no collider.
            var chips = table.Anchors[17].GetComponentsInChildren<Renderer>().Where(r => r.name == "Chip_1").ToArray();
            Assert.Equal(2, chips.Length);
            Assert.Equal(0.0046f, chips[1].transform.localPosition.y, 5);
            Assert.Equal(RouletteRules.ChipColor(1), chips[0].sharedMaterial.GetColor("_BaseColor"));
            Assert.Null(chips[0].GetComponent<Collider>());
        }

        /// <summary>
        /// The countdown is 20 s by default. The second chip comes at 17 s with 3 s left, yet
        /// betting still holds at 21.5 s and has closed by 22.5 s, so a chip leaves at least 5 s to
        /// bet.
        /// </summary>
        [Fact]
        public void ALateChipKeepsBetsOpenForFiveSeconds()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            host.Hold(GameHost.Spot(table, 5));
            host.Run(17f);
            host.Hold(GameHost.Spot(table, 6));
            host.Run(4.5f);
            Assert.Equal(RouletteTable.TableState.Betting, table.State);
            host.Run(1f);
            Assert.Equal(RouletteTable.TableState.Spinning, table.State);
        }

        [Fact]
        public void RefusedBetsSayWhyAndPlaceNothing()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            var spot = GameHost.Spot(table, 3);

            // With two chips allowed per round, the third hold places nothing and the spot names
            // the limit.
            Plugin.MaxChipsPerRound.Value = 2;
            host.Hold(spot);
            host.Hold(spot);
            Assert.Equal("Chip limit for this round reached", spot.GetInteractionText());
            host.Hold(spot);
            Assert.Equal(2, table.ChipsOf(RouletteNet.LocalActor));

            Plugin.MaxChipsPerRound.Value = 20;
            // Hunger at 0.91 leaves too little life for a 1 % chip, so nothing is placed.
            host.Character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hunger, 0.91f);
            Assert.Equal("Too little life for a chip", spot.GetInteractionText());
            host.Hold(spot);
            Assert.Equal(2, table.ChipsOf(RouletteNet.LocalActor));

            // Once the wheel spins, the spot refuses, Hold returns false and a bet applied for
            // remote actor 2 is dropped.
            host.Hold(GameHost.Wheel(table));
            Assert.Equal("No more bets", spot.GetInteractionText());
            Assert.False(host.Hold(spot));
            table.ApplyBet(2, "Bob", 3, 1);
            Assert.Equal(0, table.ChipsOf(2));
        }

        [Fact]
        public void AirportChipsAreFree()
        {
            using var host = new GameHost();
            var table = host.LoadAirport();
            // Even with hunger at 0.95 the airport takes the chip and books no injury.
            host.Character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hunger, 0.95f);
            var spot = GameHost.Spot(table, RouletteRules.Dozen2);
            Assert.Equal("Bet a chip (free play) - pays 2:1", spot.GetInteractionText());
            host.Hold(spot);
            Assert.Equal(1, table.ChipsOf(RouletteNet.LocalActor, RouletteRules.Dozen2));
            Assert.Equal(0f, Injury(host));
        }
    }
}
