/*
 * Checks the table's three audio sources and the interaction reach through GameHost. All sources
 * play through the host's SFX group, the attract loop plays while idle and falls silent once
 * betting starts, and every source follows SoundVolume. The reach test moves the camera to and
 * from a table.
 */
using PeakRoulette.Example;
using PeakRoulette.Table;
using UnityEngine;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Jobs 9 and 10: sound through the game's mixer, and the interaction reach.</summary>
    public class SoundAndReachTests
    {
        [Fact]
        public void SoundGoesThroughTheSfxGroupAndFollowsTheVolumes()
        {
            using var host = new GameHost();
            Plugin.AttractVolume.Value = 0.5f;
            var table = host.LoadIsland("Level_1", Vector3.zero)[0];
            Assert.Same(GameHost.SfxGroup, table.Audio.outputAudioMixerGroup);
            Assert.Same(GameHost.SfxGroup, table.LoopAudio.outputAudioMixerGroup);
            Assert.Same(GameHost.SfxGroup, table.AmbientAudio.outputAudioMixerGroup);

            Assert.Same(RouletteAudio.Attract, table.AmbientAudio.clip);
            Assert.True(table.AmbientAudio.isPlaying);
            Assert.Equal(6f, RouletteAudio.Attract.length, 3);
            host.Run(1f);
            // With AttractVolume at 0.5 the idle loop reads 0.05 after a second.
            Assert.Equal(0.05f, table.AmbientAudio.volume, 4);

            host.Hold(GameHost.Spot(table, 8));
            // A chip plays the chip clip as a one-shot at scale 0.4, and within 0.2 s the attract
            // loop is at zero.
            Assert.Equal((RouletteAudio.Chip, 0.4f), table.Audio.OneShots[^1]);
            host.Run(0.2f);
            Assert.Equal(0f, table.AmbientAudio.volume);

            host.Hold(GameHost.Wheel(table));
            Assert.Same(RouletteAudio.Roll, table.LoopAudio.clip);
            Assert.True(table.LoopAudio.isPlaying);

            Plugin.SoundVolume.Value = 0f;
            host.Run(15f);
            Assert.Equal(0f, table.LoopAudio.volume);
            // After SoundVolume drops to 0, the loop and ambient sources are silent, and every
            // one-shot past the first two plays at 0.
            Assert.All(table.Audio.OneShots.GetRange(2, table.Audio.OneShots.Count - 2), shot => Assert.Equal(0f, shot.volumeScale));
            Assert.Equal(0f, table.AmbientAudio.volume);
        }

        [Fact]
        public void ReachIsRaisedWhileAtATable()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", new Vector3(30f, 0f, 30f))[0];
            Assert.Equal(2f, host.Interaction.distance);

            // At a table the reach rises from 2 to 3.4, and moving the camera away restores 2.
            host.StandAt(table);
            host.Run(GameHost.FrameSeconds);
            Assert.Equal(3.4f, host.Interaction.distance);

            host.Camera.transform.position = Vector3.zero;
            host.Run(GameHost.FrameSeconds);
            Assert.Equal(2f, host.Interaction.distance);

            // A longer reach of the game's own is kept.
            host.Interaction.distance = 5f;
            host.StandAt(table);
            host.Run(GameHost.FrameSeconds);
            Assert.Equal(5f, host.Interaction.distance);
        }
    }
}
