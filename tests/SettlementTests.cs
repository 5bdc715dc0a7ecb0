/*
 * Settles bets through RewardService.Settle and checks the outcome, the net percent and the local
 * character's statuses and effects. Each theory case pays one 10 % chip on top of 0.1 injury, and
 * Bob's remote bet on 30 never enters the local net. The other tests cover the bank curse switched
 * off, the airport, and a full round back to idle.
 */
using System;
using System.Linq;
using Peak.Afflictions;
using PeakRoulette.Example;
using PeakRoulette.Table;
using UnityEngine;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Job 6: each client settles its own bets; the round ends idle.</summary>
    public class SettlementTests
    {
        static CharacterAfflictions Afflictions(GameHost host) => host.Character.refs.afflictions;

        /// <summary>
        /// With one 10 % chip, red on 1 pays 1:1 for +10 (Win), the first dozen on 5 pays 2:1 for
        /// +20 (BigWin) and 17 straight pays 35:1 for +350 (Jackpot). Red on 2 loses the 10, and
        /// red on 0 loses it too but is Cursed with 0.11 curse.
        /// </summary>
        [Theory]
        [InlineData(RouletteRules.Red, 1, RoundOutcome.Win, 10, 0f, typeof(Affliction_AddBonusStamina))]
        [InlineData(RouletteRules.Dozen1, 5, RoundOutcome.BigWin, 20, 0f, typeof(Affliction_HealAll))]
        [InlineData((byte)17, 17, RoundOutcome.Jackpot, 350, 0f, typeof(Affliction_InfiniteStamina))]
        [InlineData(RouletteRules.Red, 2, RoundOutcome.Lose, -10, 0.2f, null)]
        [InlineData(RouletteRules.Red, 0, RoundOutcome.Cursed, -10, 0.2f, null)]
        public void SettleHealsOrCursesTheLocalPlayer(byte key, int number, RoundOutcome outcome, int net, float injuryAfter, Type effect)
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            Plugin.ChipPercent.Value = 10;
            Afflictions(host).AddStatus(CharacterAfflictions.STATUSTYPE.Injury, 0.1f);
            host.Hold(GameHost.Spot(table, key));
            table.ApplyBet(2, "Bob", 30, 1);
            // The 10 % chip goes straight to injury, taking it from 0.1 to 0.2.
            Assert.Equal(0.2f, Afflictions(host).GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury), 4);

            Assert.Equal(outcome, RewardService.Settle(table.Bets, number, false, out int netPercent));
            Assert.Equal(net, netPercent);
            Assert.Equal(injuryAfter, Afflictions(host).GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury), 4);
            var added = Afflictions(host).afflictionList;
            Assert.Equal(effect, added.FirstOrDefault()?.GetType());
            if (outcome == RoundOutcome.Jackpot)
            {
                // A jackpot adds infinite stamina for 120 s, with low gravity as the second
                // effect.
                Assert.Equal(120f, added[0].totalTime);
                Assert.IsType<Affliction_LowGravity>(added[1]);
            }
            float curse = outcome == RoundOutcome.Cursed ? 0.11f : 0f;
            Assert.Equal(curse, Afflictions(host).GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Curse), 4);
        }

        [Fact]
        public void NoCurseWithBankCurseOffAndNoEffectsAtTheAirport()
        {
            using var host = new GameHost();
            var island = host.LoadIsland("Level_1", Vector3.zero)[0];
            host.Hold(GameHost.Spot(island, RouletteRules.Black));
            Plugin.BankCurse.Value = false;
            // With BankCurse off, zero is a plain Lose with no curse, and no bets at all give
            // NotPlaying.
            Assert.Equal(RoundOutcome.Lose, RewardService.Settle(island.Bets, 0, false, out _));
            Assert.Equal(0f, Afflictions(host).GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Curse));
            Assert.Equal(RoundOutcome.NotPlaying, RewardService.Settle(new RouletteTable.BetEntry[0], 0, false, out _));

            var airport = host.LoadAirport();
            host.Hold(GameHost.Spot(airport, 17));
            // At the airport, one chip on 17 still reports Jackpot with net 35 and zero still
            // reports Cursed, yet no affliction or status is added.
            Assert.Equal(RoundOutcome.Jackpot, RewardService.Settle(airport.Bets, 17, true, out int net));
            Assert.Equal(35, net);
            Assert.Equal(RoundOutcome.Cursed, RewardService.Settle(airport.Bets, 0, true, out _));
            Assert.Empty(Afflictions(host).afflictionList);
            Assert.Equal(0f, Afflictions(host).statusSum);
        }

        [Fact]
        public void RoundShowsTheWinnersAndReturnsToIdle()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            host.Hold(GameHost.Spot(table, RouletteRules.Red));
            table.ApplyBet(2, "Bob", 17, 1);

            table.PlaySpin(17);
            // From PlaySpin the number shows by 7.6 s, the winners line by 10.2 s while the table
            // is in Result, and idle by 14.9 s with bets, text and chips reset.
            host.Run(7.6f);
            Assert.Equal("17 black", table.MessageText.text);
            host.Run(2.6f);
            // Only Bob's chip on 17 won, paying 1 % at 35:1. The local red bet lost and is not
            // listed.
            Assert.Equal("Winners: BOB +35%", table.MessageText.text);
            Assert.Equal(RouletteTable.TableState.Result, table.State);
            host.Run(4.7f);
            Assert.Equal(RouletteTable.TableState.Idle, table.State);
            Assert.Empty(table.Bets);
            Assert.Equal("Place your bets!", table.MessageText.text);
            Assert.Empty(table.Anchors[17].GetComponentsInChildren<Renderer>());
        }
    }
}
