/*
 * Checks the spin from the player's side: the wheel refuses until a bet is placed, then spins, and
 * the ball ends parented in the drawn pocket. The second test shows a countdown that runs out
 * starting the spin by itself.
 */
using PeakRoulette.Example;
using PeakRoulette.Table;
using UnityEngine;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Job 5: the host draws, the wheel and ball animate into the pocket.</summary>
    public class SpinTests
    {
        [Fact]
        public void HoldingTheWheelSpinsIntoTheDrawnPocket()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            var wheel = GameHost.Wheel(table);
            Assert.Equal("Place a bet first", wheel.GetInteractionText());
            host.Hold(wheel);
            Assert.Equal(RouletteTable.TableState.Idle, table.State);

            host.Hold(GameHost.Spot(table, RouletteRules.Odd));
            Assert.Equal("Spin the wheel", wheel.GetInteractionText());
            Assert.True(host.Hold(wheel));
            Assert.Equal(RouletteTable.TableState.Spinning, table.State);
            Assert.Equal("The wheel is spinning", wheel.GetInteractionText());
            Assert.Equal("No more bets!", table.MessageText.text);
            // LastNumber stays -1 until the ball lands. By 7.2 s it lies in 0..36 and the ball
            // sits on Pocket_<number> as its child.
            Assert.Equal(-1, table.LastNumber);

            host.Run(7.2f);
            int number = table.LastNumber;
            Assert.InRange(number, 0, 36);
            var pocket = table.WheelPivot.Find($"Pocket_{number}");
            Assert.Same(pocket, table.Ball.parent);
            Assert.True((table.Ball.position - pocket.position).sqrMagnitude < 1e-6f);
            // Half a second later the message names the number and its colour, or gives the zero
            // text.
            host.Run(0.5f);
            var expected = number == 0 ? "ZERO - the bank wins!" : $"{number} {RouletteRules.ColorName(number)}";
            Assert.Equal(expected, table.MessageText.text);
        }

        [Fact]
        public void CountdownRunningOutSpinsAtTheHost()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            Plugin.BettingSeconds.Value = 8f;
            host.Hold(GameHost.Spot(table, 0));
            host.Run(7.5f);
            // At 7.5 s an 8 s countdown has 0.5 s left, shown rounded up as 1 s, and by 8.1 s the
            // wheel spins.
            Assert.Equal("Bets close in 1 s", table.MessageText.text);
            host.Run(0.6f);
            Assert.Equal(RouletteTable.TableState.Spinning, table.State);
        }
    }
}
