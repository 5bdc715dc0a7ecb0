using System;
using UnityEngine;
using UnityEngine.Audio;
using Zorro.Core;

namespace PeakRoulette.Table
{
    // Synthesized sound for the roulette: there are no third-party audio assets in the package, so all cues
    // are generated as in-memory samples (deterministic, tiny, no licensing questions). They are built lazily
    // and cached on first use.
    public static class RouletteAudio
    {
        /// <summary>
        /// Every clip is rendered mono at this rate, so the sample count of a clip is seconds *
        /// 44100 (a 0.16 s chip is 7056 samples).
        /// </summary>
        private const int Rate = 44100;

        private static AudioClip _chip;
        private static AudioClip _roll;
        private static AudioClip _drop;
        private static AudioClip _win;
        private static AudioClip _jackpot;
        private static AudioClip _lose;
        private static AudioClip _curse;
        private static AudioClip _coin;
        private static AudioClip _attract;
        private static AudioClip _tick;

        // Pegel 0-2, standardmaessig 1 (100 %). Da wir direkt ueber die Master-/SFX-Mixergruppe ausspielen,
        // folgen wir sowieso den Reglern (OST + SFX) - Abschwaechung ist damit sehr leise, Verstaerkung bis 200 %.
        public static float Volume => Plugin.SoundVolume != null ? Mathf.Clamp(Plugin.SoundVolume.Value, 0f, 2f) : 1f;
        // Volume factor for the attract fanfare; 1 = the normal setting, 0 = mute.
        public static float AttractVolume => Volume * (Plugin.AttractVolume != null ? Mathf.Clamp(Plugin.AttractVolume.Value, 0f, 2f) : 1f);

        // The game's SFX mixer group - playing through it makes roulette sound fit the rest of the game and
        // lets it follow the player's Master/SFX volume sliders. Looked up lazily every few seconds so we still
        // pick it up if the SFX_Player isn't instantiated yet when the first sound fires.
        private static AudioMixerGroup _sfxGroup;
        /// <summary>
        /// Unscaled time, so the 5-second retry spacing between mixer searches still holds while
        /// the game is paused or slowed.
        /// </summary>
        private static float _nextSearch;

        public static AudioMixerGroup SfxGroup
        {
            get
            {
                if (_sfxGroup != null)
                {
                    return _sfxGroup;
                }
                // Until a group is found, calls inside the retry window return null and Route
                // leaves the source on its default output.
                if (Time.unscaledTime < _nextSearch)
                {
                    return null;
                }
                // Set before the search so that a throwing search is also retried only after 5
                // seconds.
                _nextSearch = Time.unscaledTime + 5f;
                try
                {
                    // 1) Die Gruppe, ueber die das Spiel seine Geraeusche ausspielt (Standardgruppe des SFX_Player).
                    SFX_Player sfx = UnityEngine.Object.FindFirstObjectByType<SFX_Player>();
                    if (sfx != null && sfx.defaultMixerGroup != null)
                    {
                        _sfxGroup = sfx.defaultMixerGroup;
                    }

                    // The master mixer is only used when the SFX_Player has no default group; it
                    // feeds the name search below.
                    AudioMixer mixer = _sfxGroup != null ? _sfxGroup.audioMixer : MasterMixer;
                    if (_sfxGroup == null && mixer != null)
                    {
                        // 2) Fallback: einfach die im Mixer vorhandene SFX-Gruppe (nicht den Master).
                        _sfxGroup = FindSfx(mixer);
                    }

                    // 3) Letzter Strohhalm: jede Gruppe eines bekannten Mixers nehmen, die per
                    // SFXVolume-Parameter steuerbar ist - also ziemlich sicher ein Kanal, der den SFX-Regler
                    // kennt, statt einfach Master.
                    if (_sfxGroup == null)
                    {
                        AudioMixerGroup named = null;
                        // Scans every loaded mixer group, including inactive assets; this runs at
                        // most once per 5 seconds and stops once a group is cached.
                        foreach (var group in Resources.FindObjectsOfTypeAll<AudioMixerGroup>())
                        {
                            if (group == null || group.audioMixer == null)
                            {
                                continue;
                            }
                            // Nur Mixer mit einem "SFXVolume"-Parameter kommen in Frage.
                            if (group.audioMixer.GetFloat("SFXVolume", out _))
                            {
                                // An exact "SFX" name wins at once; any other name containing
                                // "sfx" is kept only as a fallback, and the first such match is
                                // used.
                                if (string.Equals(group.name, "SFX", StringComparison.OrdinalIgnoreCase))
                                {
                                    _sfxGroup = group;
                                    break;
                                }
                                if (named == null && group.name.IndexOf("sfx", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    named = group;
                                }
                                // Remembers the first mixer exposing SFXVolume so the Master
                                // fallback below has a mixer even when no SFX-named group exists.
                                mixer ??= group.audioMixer;
                            }
                        }
                        _sfxGroup ??= named;
                    }

                    // 4) Wirklich nichts gefunden -> Master als letzte Hoffnung (schlechtester Fall).
                    if (_sfxGroup == null && mixer != null)
                    {
                        var master = mixer.FindMatchingGroups("Master");
                        if (master != null && master.Length > 0)
                        {
                            _sfxGroup = master[0];
                        }
                    }

                    if (_sfxGroup != null)
                    {
                        RouletteLog.Info(
                            $"[Audio] Ausgabe ueber Mixer-Gruppe '{_sfxGroup.name}' ({_sfxGroup.audioMixer.name}) - " +
                            "folgt Master- und SFX-Regler.");
                    }
                    else
                    {
                        RouletteLog.Warning(
                            "[Audio] Keine Mixergruppe gefunden - Lautstaerke folgt den Spielreglern nicht " +
                            "(Config: Audio.Volume).");
                    }
                }
                catch (Exception e)
                {
                    // Not available yet / different mixer layout -> plain playback without routing.
                    RouletteLog.Warning($"[Audio] Mixer-Suche fehlgeschlagen: {e.Message}");
                }
                // A group found once stays cached for the rest of the process; later calls return
                // it without searching.
                return _sfxGroup;
            }
        }

        // Process-wide master mixer (StaticReferences.masterMixerGroup.audioMixer) - found via the game's
        // static singleton, not by scanning for every AudioMixerGroup asset in memory. Used as a fallback
        // source of the SFX group.
        private static AudioMixer MasterMixer
        {
            get
            {
                try
                {
                    // Read defensively because the singleton can be missing or laid out
                    // differently; a failure gives null so the other search steps still run.
                    AudioMixerGroup master = SingletonAsset<StaticReferences>.Instance != null
                        ? SingletonAsset<StaticReferences>.Instance.masterMixerGroup
                        : null;
                    return master != null ? master.audioMixer : null;
                }
                catch (Exception e)
                {
                    // StaticReferences fehlt oder hat ein anderes Layout - Diagnose statt lautlos schlucken.
                    RouletteLog.Debug($"[Audio] StaticReferences nicht lesbar: {e.Message}");
                    return null;
                }
            }
        }

        // Picks the mixer's SFX group by name, tolerant of capitalisation.
        private static AudioMixerGroup FindSfx(AudioMixer mixer)
        {
            // "SFXVolume" (nicht nur "volume") - sonst nimmt die Schleife irgendeine volume-Gruppe, auch wenn
            // gar kein SFX-Regler da ist.
            if (mixer == null || !mixer.GetFloat("SFXVolume", out _))
            {
                return null;
            }
            // Three spellings are tried in order and the first non-empty match is taken.
            foreach (var candidate in new[] { "SFX", "Sfx", "sfx" })
            {
                var groups = mixer.FindMatchingGroups(candidate);
                if (groups != null && groups.Length > 0)
                {
                    return groups[0];
                }
            }
            return null;
        }

        // Routes a newly created audio source through the dedicated sound group (no effect if it can't be found).
        public static bool Route(AudioSource source)
        {
            if (source == null)
            {
                return false;
            }
            AudioMixerGroup group = SfxGroup;
            if (group == null)
            {
                return false;
            }
            // Must be set before the source plays to take effect on that playback; returns false
            // when no group is known so callers can keep their own volume path.
            source.outputAudioMixerGroup = group;
            return true;
        }

        public static AudioClip Chip
        {
            get
            {
                // Clips are built on first access and then reused; the generator below runs once
                // per sample for the whole clip.
                _chip ??= Build("PeakRoulette_Chip", 0.16f, (t, d) =>
                    Mathf.Sin(2f * Mathf.PI * 2900f * t) * Env(t, 0f, 0.010f, 60f) * 0.7f
                    + Noise(t) * Env(t, 0f, 0.004f, 120f) * 0.5f);
                return _chip;
            }
        }

        public static AudioClip Roll
        {
            get
            {
                // Rolling rumble: two low tones plus noise, gently pulsing
                _roll ??= Build("PeakRoulette_Roll", 1.2f, (t, d) =>
                {
                    // 240 Hz and 361 Hz are not harmonically related, which keeps the rumble from
                    // sounding like a clean chord.
                    float tones = Mathf.Sin(2f * Mathf.PI * 240f * t) * 0.1f + Mathf.Sin(2f * Mathf.PI * 361f * t) * 0.06f;
                    float rumble = Noise(t) * 0.22f;
                    // Amplitude swings between 0.6 and 1.0 at 3.3 Hz to suggest the ball circling.
                    float pulse = 0.8f + 0.2f * Mathf.Sin(2f * Mathf.PI * 3.3f * t);
                    return (tones + rumble) * pulse;
                });
                return _roll;
            }
        }

        public static AudioClip Tick
        {
            get
            {
                _tick ??= Build("PeakRoulette_Tick", 0.08f, (t, d) =>
                    Mathf.Sin(2f * Mathf.PI * 1800f * t) * Env(t, 0f, 0.005f, 140f) * 0.8f);
                return _tick;
            }
        }

        public static AudioClip Drop
        {
            get
            {
                _drop ??= Build("PeakRoulette_Drop", 0.55f, (t, d) =>
                {
                    float v = 0f;
                    // Six descending clicks (the ball falling and settling into a pocket)
                    for (int i = 0; i < 6; i++)
                    {
                        // Quadratic spacing makes the gaps widen: clicks start at 0, 12, 48, 108,
                        // 192 and 300 ms, each lower in pitch and quieter.
                        float start = i * i * 0.012f;
                        float lt = t - start;
                        if (lt >= 0f)
                        {
                            v += Mathf.Sin(2f * Mathf.PI * (1500f - i * 120f) * lt)
                                 * Env(lt, 0f, 0.004f, 150f) * (0.5f - i * 0.05f);
                        }
                    }
                    // Final "plink" as it drops in
                    float l2 = t - 0.3f;
                    if (l2 >= 0f)
                    {
                        v += Mathf.Sin(2f * Mathf.PI * 420f * l2) * Env(l2, 0f, 0.030f, 40f) * 0.9f
                             + Noise(t) * Env(l2, 0f, 0.010f, 90f) * 0.3f;
                    }
                    return v;
                });
                return _drop;
            }
        }

        public static AudioClip Win
        {
            get
            {
                _win ??= Build("PeakRoulette_Win", 0.95f, (t, d) =>
                    Arpeggio(t, new[] { 523.25f, 659.25f, 783.99f, 1046.5f }, 0.17f, 0.9f));
                return _win;
            }
        }

        public static AudioClip Jackpot
        {
            get
            {
                _jackpot ??= Build("PeakRoulette_Jackpot", 2.4f, (t, d) =>
                {
                    if (t < 1.1f)
                    {
                        // Rising triumphant run
                        return Arpeggio(t, new[] { 523.25f, 659.25f, 783.99f, 1046.5f, 1318.5f, 1568f, 2093f }, 0.11f, 0.9f);
                    }
                    // Sustained chord with a slow wobble
                    float lt = t - 1.1f;
                    float chord = Mathf.Sin(2f * Mathf.PI * 1046.5f * lt) + Mathf.Sin(2f * Mathf.PI * 1318.5f * lt) + Mathf.Sin(2f * Mathf.PI * 1568f * lt);
                    float wobble = 1f + 0.02f * Mathf.Sin(2f * Mathf.PI * 6f * lt);
                    return chord / 3f * wobble * Env(lt, 0.02f, 1.2f, 2.2f) * 0.8f;
                });
                return _jackpot;
            }
        }

        public static AudioClip Lose
        {
            get
            {
                _lose ??= Build("PeakRoulette_Lose", 0.7f, (t, d) =>
                {
                    // Pitch slides linearly from 170 Hz at the start to 85 Hz at the end of the
                    // clip, using d as the total length.
                    float freq = Mathf.Lerp(170f, 85f, t / d);
                    return Saw(freq, t) * Env(t, 0.01f, 0.6f, 3f) * 0.45f;
                });
                return _lose;
            }
        }

        public static AudioClip Curse
        {
            get
            {
                _curse ??= Build("PeakRoulette_Curse", 1.4f, (t, d) =>
                {
                    // A falling, wavering hum
                    float freq = Mathf.Lerp(240f, 95f, t / d);
                    float wave = Mathf.Sin(2f * Mathf.PI * freq * t);
                    float wave2 = Mathf.Sin(2f * Mathf.PI * (freq * 1.06f) * t);
                    float vibrato = 0.6f + 0.4f * Mathf.Sin(2f * Mathf.PI * 9f * t);
                    return (wave + wave2) * 0.5f * vibrato * Env(t, 0.05f, 1.2f, 1.8f) * 0.7f;
                });
                return _curse;
            }
        }

        public static AudioClip Coin
        {
            get
            {
                _coin ??= Build("PeakRoulette_Coin", 0.5f, (t, d) =>
                {
                    // A two-ping "cha-ching": a pair of quick bell pings with an airy decay
                    float lt = t < 0.22f ? t : t - 0.22f;
                    float tone = Mathf.Sin(2f * Mathf.PI * 2350f * lt) + 0.6f * Mathf.Sin(2f * Mathf.PI * 3520f * lt);
                    return tone * Env(lt, 0f, 0.20f, 22f) * 0.5f;
                });
                return _coin;
            }
        }

        // Slot-style win fanfare: a quick bell melody, the same run again an octave lower, and a few
        // coin pings. ~6s long so it reads as music, not a single sting.
        public static AudioClip Attract
        {
            get
            {
                _attract ??= Build("PeakRoulette_Attract", 6.0f, (t, d) =>
                {
                    var notes = new[]
                    {
                        659.25f, 783.99f, 987.77f, 1318.50f, 987.77f, 783.99f, 659.25f, 587.33f,
                        698.46f, 880.00f, 1046.5f, 1396.9f, 1046.5f, 880.00f, 698.46f, 523.25f
                    };
                    float m = 0f;
                    // 16 notes of 0.17 s make the first run about 2.72 s; later idx values fall
                    // past the array and add nothing.
                    int idx = (int)(t / 0.17f);
                    if (idx < notes.Length)
                    {
                        float lt = t - idx * 0.17f;
                        float f = notes[idx];
                        float voice = Mathf.Sin(2f * Mathf.PI * f * lt) + 0.4f * Mathf.Sin(2f * Mathf.PI * f * 2f * lt)
                                      + 0.12f * Mathf.Sin(2f * Mathf.PI * f * 4f * lt);
                        m += (voice / 1.5f) * Env(lt, 0.004f, 0.030f, 9f) * 0.5f;
                    }
                    // The second run after the melody, an octave down.
                    float u = t - 3.2f;
                    if (u >= 0f)
                    {
                        int idx2 = (int)(u / 0.17f);
                        if (idx2 < notes.Length)
                        {
                            float lt2 = u - idx2 * 0.17f;
                            float f = notes[idx2] * 0.5f;
                            m += Mathf.Sin(2f * Mathf.PI * f * lt2) * Env(lt2, 0.005f, 0.05f, 10f) * 0.28f;
                        }
                    }
                    // Coin pings sprinkled on top
                    foreach (float at in new[] { 2.9f, 5.8f })
                    {
                        float pl = t - at;
                        // Each ping is gated to 0.25 s; the one at 5.8 s is cut by the clip end at
                        // 6 s after 0.2 s.
                        if (pl >= 0f && pl < 0.25f)
                        {
                            m += (Mathf.Sin(2f * Mathf.PI * 2350f * pl) + 0.5f * Mathf.Sin(2f * Mathf.PI * 3520f * pl))
                                 * Env(pl, 0f, 0.05f, 24f) * 0.22f;
                        }
                    }
                    return m;
                });
                return _attract;
            }
        }

        // Attack/hold/release envelope value (0..1) at time t.
        private static float Env(float t, float attack, float hold, float decayRate)
        {
            // Negative time means a voice that has not started yet, so it contributes silence.
            if (t < 0f)
            {
                return 0f;
            }
            if (t < attack)
            {
                // The attack is a linear ramp from 0 to 1; with attack 0 this branch is skipped,
                // since t < 0 is already handled.
                return t / attack;
            }
            float released = t - attack - hold;
            // After attack plus hold the level falls as exp(-rate * seconds); at rate 60, 50 ms
            // into the release it is about 0.05.
            return released <= 0f ? 1f : Mathf.Exp(-released * decayRate);
        }

        // Sawtooth wave in [-1, 1].
        private static float Saw(float freq, float t)
        {
            // In C# the % of a negative float stays negative, so phase lies in [0, 1) only for
            // non-negative freq * t.
            float phase = freq * t % 1f;
            return 2f * phase - 1f;
        }

        // Cheap deterministic noise in [-1, 1] (xorshift).
        private static uint _noiseState = 0x9E3779B9u;
        /// <summary>
        /// The parameter t is not used; values come from shared state, so a clip's noise depends on
        /// how many noise samples were drawn before it.
        /// </summary>
        private static float Noise(float t)
        {
            _noiseState ^= _noiseState << 13;
            _noiseState ^= _noiseState >> 17;
            _noiseState ^= _noiseState << 5;
            // Maps the 32-bit state onto [-1, 1); the seed is non-zero and xorshift never reaches
            // zero from a non-zero state.
            return (_noiseState / 4294967296f) * 2f - 1f;
        }

        // A rising arpeggio across the given notes with a short fade-in/out per note; the last note is held longer.
        private static float Arpeggio(float t, float[] notes, float noteLength, float gain)
        {
            // Clamped so time past the last note keeps sounding the final note instead of indexing
            // past the array.
            int idx = Mathf.Min(notes.Length - 1, (int)(t / noteLength));
            float lt = t - idx * noteLength;
            float f = notes[idx];
            // fundamental plus two overtones for a slightly bright, bell-ish tone
            float voice = Mathf.Sin(2f * Mathf.PI * f * lt) + 0.35f * Mathf.Sin(2f * Mathf.PI * f * 2f * lt)
                          + 0.15f * Mathf.Sin(2f * Mathf.PI * f * 3f * lt);
            // The last note holds 0.5 s before decaying so the run ends on a sustained tone.
            float hold = idx == notes.Length - 1 ? 0.5f : 0.02f;
            return (voice / 1.5f) * Env(lt, 0.005f, hold, 12f) * gain;
        }

        // Renders a mono clip from a per-sample generator, normalized so peaks stay <= 0.85 (no clipping).
        private static AudioClip Build(string name, float seconds, Func<float, float, float> generator)
        {
            int count = (int)(seconds * Rate);
            var data = new float[count];
            // A small non-zero floor keeps the division below finite for a silent generator.
            float peak = 0.001f;
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)Rate;
                float v = generator(t, seconds);
                data[i] = v;
                peak = Mathf.Max(peak, Mathf.Abs(v));
            }
            // Only attenuates: quiet clips keep their level, and loud ones are scaled so the peak
            // is 0.85 (a peak of 1.7 gives norm 0.5).
            float norm = Mathf.Min(1f, 0.85f / peak);
            for (int i = 0; i < count; i++)
            {
                data[i] = Mathf.Clamp(data[i] * norm, -1f, 1f);
            }
            // Non-streamed, so the whole sample buffer is held in memory for the lifetime of the
            // cached clip.
            var clip = AudioClip.Create(name, count, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
