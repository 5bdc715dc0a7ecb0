/*
 * Starts the plug-in through a GameHost and checks what Awake leaves behind: the version line in
 * the log, the defaults of the ten settings and how their ranges clamp. The second test checks how
 * RouletteLog filters by the LogLevel setting.
 */
using PeakRoulette.Example;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Jobs 1 and 11: the loader starts the plug-in; RouletteLog follows LogLevel.</summary>
    public class LoadTests
    {
        [Fact]
        public void AwakeBindsTheTenSettingsAndLogsTheVersion()
        {
            // The capture opens before the host, so it catches the line Awake writes on start.
            using var console = new ConsoleCapture();
            using var host = new GameHost();

            Assert.Contains("[Info: PEAK ROULETTE] PEAK ROULETTE 1.0.3 geladen.", console.Text);
            Assert.True(Plugin.EnableAtCampfires.Value);
            Assert.True(Plugin.EnableAtAirport.Value);
            Assert.Equal(1, Plugin.ChipPercent.Value);
            Assert.Equal(20, Plugin.MaxChipsPerRound.Value);
            Assert.Equal(20f, Plugin.BettingSeconds.Value);
            Assert.True(Plugin.BankCurse.Value);
            Assert.True(Plugin.PeakShader.Value);
            Assert.Equal(1f, Plugin.SoundVolume.Value);
            Assert.Equal(1f, Plugin.AttractVolume.Value);
            Assert.Equal(RouletteLogLevel.Info, Plugin.LogLevel.Value);

            // The ranges hold values to what the balance allows.
            Plugin.ChipPercent.Value = 50;
            Plugin.MaxChipsPerRound.Value = 0;
            Plugin.BettingSeconds.Value = 1f;
            Plugin.SoundVolume.Value = 5f;
            // Each value out of range is pulled to its nearest bound: 50 to 10, 0 to 1, 1 s to 5 s
            // and 5 to 2.
            Assert.Equal(10, Plugin.ChipPercent.Value);
            Assert.Equal(1, Plugin.MaxChipsPerRound.Value);
            Assert.Equal(5f, Plugin.BettingSeconds.Value);
            Assert.Equal(2f, Plugin.SoundVolume.Value);
        }

        [Fact]
        public void RouletteLogFiltersByLogLevel()
        {
            using var host = new GameHost();
            // Opened after the host, this capture misses the start-up line and sees only the four
            // messages below.
            using (var console = new ConsoleCapture())
            {
                RouletteLog.Error("[Test] e");
                RouletteLog.Warning("[Test] w");
                RouletteLog.Info("[Test] i");
                RouletteLog.Debug("[Test] d");
                Assert.Contains("[Error: PEAK ROULETTE] [PeakRoulette] [Test] e", console.Text);
                Assert.Contains("[Warning: PEAK ROULETTE] [PeakRoulette] [Test] w", console.Text);
                Assert.Contains("[Info: PEAK ROULETTE] [PeakRoulette] [Test] i", console.Text);
                // At the default Info level debug messages are dropped, and the others go out in
                // the channel of their own level with a [PeakRoulette] prefix.
                Assert.DoesNotContain("[Test] d", console.Text);
            }
            Plugin.LogLevel.Value = RouletteLogLevel.Debug;
            using (var console = new ConsoleCapture())
            {
                RouletteLog.Debug("[Test] d");
                // With LogLevel at Debug the debug message appears, written through the Info
                // channel.
                Assert.Contains("[Info: PEAK ROULETTE] [PeakRoulette] [Test] d", console.Text);
            }
        }
    }
}
