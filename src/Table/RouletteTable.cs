/*
 * Runs one roulette table as a Unity component. Chips placed locally or received over the network
 * are booked into one entry per actor and field, and each chip is shown as an object stacked on
 * that field. The first bet opens a timed betting block, and when it runs out the authority draws
 * a number from 0 to 36, sends it and plays it. PlaySpin starts a single coroutine that animates
 * wheel and ball, settles the bets through RewardService, shows the result and then clears the
 * chips and returns to Idle. Update keeps the wheel turning, counts down the block, drives lights
 * and ambient audio and reports camera reach. Initialize registers the table by Id and hooks
 * language changes, and OnDestroy undoes both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;
using PeakRoulette.Net;
using PeakRoulette.Localization;

namespace PeakRoulette.Table
{
    // Ein Roulette-Tisch im laufenden Level. Spieler setzen Chips auf Felder, gezogen werden
    // Zahlen 0-36. Das Spin-Ergebnis bestimmt der Host (Authority) und schickt es an alle.
    public class RouletteTable : MonoBehaviour
    {
        /// <summary>
        /// Idle moves to Betting on the first booked bet, then to Spinning while the spin coroutine
        /// runs, then to Result after settlement, and back to Idle once the chips are cleared; bets
        /// are accepted only in Idle and Betting.
        /// </summary>
        public enum TableState { Idle, Betting, Spinning, Result }

        /// <summary>
        /// ApplyBet merges bets, so there is at most one entry per actor and field key. Chips
        /// counts booked chips, and ChipObjects counts the chips actually spawned; these differ
        /// when SpawnChip finds no prefab or anchor.
        /// </summary>
        public sealed class BetEntry
        {
            public int Actor;
            public string Name;
            public byte Key;
            public int Chips;
            public readonly List<GameObject> ChipObjects = new List<GameObject>();
        }

        /// <summary>
        /// Local start position of the ball on BallPivot for every spin, because the previous round
        /// left the ball parented to a pocket.
        /// </summary>
        private const float BallTrackRadius = 0.385f;
        private const float BallTrackHeight = 0.1655f;
        /// <summary>
        /// Total spin animation: the 5.46 s track phase plus a 1.54 s drop phase.
        /// </summary>
        private const float SpinSeconds = 7f;
        private const float ResultSeconds = 7f;
        /// <summary>
        /// Each bet leaves at least this long before the block closes, and it is also the lower
        /// bound for the configured betting time.
        /// </summary>
        private const float MinSecondsAfterBet = 5f;
        private const float AmbientVolume = 0.1f;
        /// <summary>
        /// One-shot and loop volumes are further multiplied by RouletteAudio.Volume; the ambient
        /// volume is multiplied by RouletteAudio.AttractVolume.
        /// </summary>
        private const float OneShotVolume = 0.5f;
        private const float LoopVolume = 0.35f;

        // Alle Tische im Level, nach Tisch-Id.
        public static readonly Dictionary<int, RouletteTable> Registry = new Dictionary<int, RouletteTable>();

        // Lila Farbton des Marquee-Lichts beim Fluch
        private static readonly Color CurseLight = new Color(0.6f, 0.15f, 0.9f);

        /// <summary>
        /// Key in Registry and InteractionRange, sent with bets and spins, and mixed into the spin
        /// seed.
        /// </summary>
        public int Id;
        /// <summary>
        /// Airport tables skip the affordability check and the chip payment, show their own idle
        /// text and pass the flag on to RewardService.Settle.
        /// </summary>
        public bool IsAirport;

        // Modellteile (aus dem AssetBundle, im Prefab verdrahtet).
        public Transform WheelPivot;
        public Transform BallPivot;
        public Transform Ball;
        /// <summary>
        /// Marker moved onto the winning number's field and lifted to the top of the chip stack
        /// there.
        /// </summary>
        public Transform Dolly;
        public GameObject ChipPrefab;
        public Material ChipMaterial;
        /// <summary>
        /// When this is null or empty, UpdateLights returns at once, so neither the renderers nor
        /// the marquee light are animated.
        /// </summary>
        public Renderer[] Lights;
        public TMP_Text TitleText;
        public TMP_Text MessageText;

        // Chip-Material je Spieler
        private readonly Dictionary<int, Material> _chipMaterials = new Dictionary<int, Material>();

        public Material LightOff;
        public Material LightOn;

        // Neonlicht ueber dem Tisch: flackert beim Spin, pulsiert bei Gewinn, blinkt beim Fluch
        public Material LightBright;
        public AudioSource Audio;

        // Dauerschleife (Roulette-Rollen waehrend des Drehs) und verorteter Hintergrundton des Tisches
        public AudioSource LoopAudio;
        public AudioSource AmbientAudio;

        // Helligkeit und Farbe des Marquee-Lichts beim Start
        private float _marqueeLightBase = 1.2f;
        /// <summary>
        /// Replaced in Initialize by the light's own intensity and color; UpdateLights multiplies
        /// or blends from these values, so the light never drifts from its start settings.
        /// </summary>
        private Color _marqueeLightColor = Color.white;
        // Ueber dem Tisch
        public Light MarqueeLight;

        // Titel mit der aktuellen Sprache neu setzen
        public void RefreshTexts()
        {
            // The message is only rewritten in Idle, so a language change does not overwrite the
            // countdown or result text; the countdown picks up the new language at its next
            // second.
            if (TitleText != null)
                TitleText.text = Loc.T("table.name");
            if (State == TableState.Idle && MessageText != null)
                MessageText.text = IdleText();
        }

        private string IdleText()
        {
            return Loc.T(IsAirport ? "screen.idle.airport" : "screen.idle");
        }

        public Renderer[] HoverRenderers;
        public Color HoverGlow;

        // Effekte
        public ParticleSystem FxCoins, FxLose, FxBallDrop, FxConfetti, FxRays, FxSparkle;

        // Ankerpunkte der Setzfelder, nach Feldschluessel
        public Dictionary<byte, Transform> Anchors = new Dictionary<byte, Transform>();

        // Einsaetze dieser Runde
        private readonly List<BetEntry> _bets = new List<BetEntry>();
        public IReadOnlyList<BetEntry> Bets { get { return _bets; } }
        public bool HasBets { get { return _bets.Count > 0; } }
        public TableState State { get; private set; } = TableState.Idle;
        public bool BetsOpen { get { return State == TableState.Idle || State == TableState.Betting; } }

        // Die letzte gezogene Zahl
        public int LastNumber { get; private set; } = -1;

        /// <summary>
        /// Time.time at which Update makes the authority spin; only meaningful in Betting.
        /// </summary>
        private float _betsCloseAt;
        /// <summary>
        /// Runs continuously and is never reset, so the light patterns keep their phase between
        /// modes.
        /// </summary>
        private float _lightClock;
        /// <summary>
        /// 0 is the running light, 1 the win flash, 2 the curse flicker and 3 dark; PlayOutcome
        /// sets it, and SpinRoutine resets it to 0 at the start and end of each spin.
        /// </summary>
        private int _lightMode;
        /// <summary>
        /// A later table with the same Id replaces this one in Registry. The wheel starts at 12,
        /// the idle target Update eases toward, so there is no ramp at start.
        /// </summary>
        public void Initialize()
        {
            Registry[Id] = this;
            RefreshTexts();
            Loc.LanguageChanged += RefreshTexts;
            if (MarqueeLight != null) { _marqueeLightBase = MarqueeLight.intensity; _marqueeLightColor = MarqueeLight.color; }
            // Lockmelodie des Tisches, ab einer zufaelligen Position
            if (AmbientAudio != null)
            {
                try
                {
                    AmbientAudio.clip = RouletteAudio.Attract;
                    AmbientAudio.time = UnityEngine.Random.Range(0f, 5.9f);
                    AmbientAudio.Play();
                }
                catch (Exception e) { RouletteLog.Debug("[Audio] Lockmelodie: " + e.Message); }
            }
            _wheelSpeed = 12f;
        }

        /// <summary>
        /// Removes the Registry entry only if it still points to this table, so a newer table with
        /// the same Id stays registered.
        /// </summary>
        private void OnDestroy()
        {
            InteractionRange.Forget(Id);
            Loc.LanguageChanged -= RefreshTexts;
            RouletteTable existing;
            if (Registry.TryGetValue(Id, out existing) && existing == this)
                Registry.Remove(Id);
        }

        // --- Einsaetze ------------------------------------------------------

        // Alle Chips eines Spielers auf diesem Tisch
        public int ChipsOf(int actor)
        {
            // Sums chips across all fields; CanLocalBet uses this total for the per-round cap.
            int n = 0;
            foreach (BetEntry e in _bets)
                if (e.Actor == actor) n += e.Chips;
            return n;
        }

        // Chips eines Spielers auf einem bestimmten Feld
        public int ChipsOf(int actor, byte key)
        {
            // Because ApplyBet merges entries, the first match already holds the full count for
            // this actor and field.
            foreach (BetEntry e in _bets)
                if (e.Actor == actor && e.Key == key) return e.Chips;
            return 0;
        }

        // Darf der lokale Spieler gerade einen Chip setzen? Der Grund ist ein
        // Lokalisierungsschluessel.
        public bool CanLocalBet(out string reasonKey)
        {
            // Checks run in a fixed order, closed, then cap, then affordability, and the first
            // failure decides the key. For example, with the default cap of 20 and 20 chips
            // already placed, the result is interact.bet.limit even if the player could not afford
            // another chip.
            reasonKey = null;
            if (!BetsOpen) { reasonKey = "interact.bet.closed"; return false; }
            int max = Plugin.MaxChipsPerRound != null ? Plugin.MaxChipsPerRound.Value : 20;
            if (ChipsOf(RouletteNet.LocalActor) >= max) { reasonKey = "interact.bet.limit"; return false; }
            if (!IsAirport && !RewardService.CanAfford()) { reasonKey = "interact.bet.life"; return false; }
            return true;
        }

        // Lokaler Einsatz: zahlt den Chip, sendet ihn, setzt ihn lokal sofort
        public void LocalBet(byte key)
        {
            // Payment happens only after the checks pass, and a failed payment stops the chip
            // before anything is sent. The local copy then goes through ApplyBet like a received
            // bet, with a count of 1.
            if (!CanLocalBet(out _)) return;
            if (!IsAirport && !RewardService.PayChip())
            {
                RouletteLog.Info("[Bet] Chip nicht bezahlt - kein Einsatz.");
                return;
            }
            string name = RouletteNet.LocalName;
            RouletteNet.SendBet(Id, key, 1, name);
            ApplyBet(RouletteNet.LocalActor, name, key, 1);
        }

        // Einsatz verbuchen (lokal und empfangen)
        public void ApplyBet(int actor, string name, byte key, int count)
        {
            // Bets arriving in Spinning or Result are only logged and dropped; keys outside
            // RouletteRules.KeyCount and counts of zero or less are dropped silently.
            if (!BetsOpen)
            {
                RouletteLog.Debug($"[Bet] Einsatz von {name} auf {key} waehrend {State} ignoriert.");
                return;
            }
            if (key >= RouletteRules.KeyCount || count <= 0) return;

            BetEntry entry = null;
            foreach (BetEntry e in _bets)
                if (e.Actor == actor && e.Key == key) { entry = e; break; }
            if (entry == null)
            {
                // The name is stored only when the entry is created; later bets on the same field
                // do not update it.
                entry = new BetEntry { Actor = actor, Name = name, Key = key };
                _bets.Add(entry);
            }

            // Chips are spawned one at a time, so each new object sees the current stack height on
            // its field.
            for (int i = 0; i < count; i++)
            {
                entry.Chips += 1;
                SpawnChip(entry);
            }
            Play(RouletteAudio.Chip, 0.8f);

            // Der erste Einsatz oeffnet den Setzblock, jeder weitere verlaengert ihn bei Bedarf.
            if (State == TableState.Idle)
            {
                // For example, a configured block of 20 s closes 20 s from now, while a configured
                // 3 s is raised to 5 s; with no config, 20 s is used.
                State = TableState.Betting;
                float seconds = Plugin.BettingSeconds != null ? Plugin.BettingSeconds.Value : 20f;
                _betsCloseAt = Time.time + Mathf.Max(MinSecondsAfterBet, seconds);
                // Forces Update to redraw the countdown on the next frame.
                _lastShownSeconds = -1;
            }
            else if (_betsCloseAt - Time.time < MinSecondsAfterBet)
                _betsCloseAt = Time.time + MinSecondsAfterBet;
            RouletteLog.Debug($"[Bet] {name} (Actor {actor}) hat {entry.Chips} Chip(s) auf {RouletteRules.AnchorName(key)}.");
        }

        // Ein Chip auf dem Feld (weitere Chips stapeln sich auf dem Feld)
        private void SpawnChip(BetEntry entry)
        {
            Transform anchor;
            // Without a prefab or anchor the chip stays booked but is not shown.
            if (ChipPrefab == null || !Anchors.TryGetValue(entry.Key, out anchor) || anchor == null) return;
            // Counts the spawned chips of every actor on this field before this one is added, so
            // stacks from several players share one column.
            int onSameKey = 0;
            foreach (BetEntry e in _bets) if (e.Key == entry.Key) onSameKey += e.ChipObjects.Count;
            try
            {
                GameObject chip = UnityEngine.Object.Instantiate(ChipPrefab, anchor);
                chip.name = $"Chip_{entry.Actor}";
                // Each chip sits 0.0046 above the one below; the third chip on a field is at y
                // 0.0092. The chip is rotated by 23 degrees per stack position plus 41 degrees per
                // actor id.
                chip.transform.localPosition = new Vector3(0f, onSameKey * 0.0046f, 0f);
                chip.transform.localRotation = Quaternion.Euler(0f, onSameKey * 23f + entry.Actor * 41f, 0f);
                SetLayerRecursive(chip.transform, gameObject.layer);
                Material personal = ChipMaterialFor(entry.Actor);
                foreach (Renderer r in chip.GetComponentsInChildren<Renderer>())
                {
                    // Only renderers whose shared material name starts with M_Chip get the
                    // player's color; other parts of the prefab keep their material.
                    if (r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("M_Chip", StringComparison.Ordinal))
                        r.sharedMaterial = personal;
                    Collider c = r.GetComponent<Collider>();
                    // Colliders on the renderer objects are removed from each spawned chip.
                    if (c != null) UnityEngine.Object.Destroy(c);
                }
                entry.ChipObjects.Add(chip);
            }
            catch (Exception e) { RouletteLog.Warning("[Bet] Chip konnte nicht gesetzt werden: " + e.Message); }
        }

        private Material ChipMaterialFor(int actor)
        {
            Material m;
            // The m != null check also catches a cached material that Unity has already destroyed,
            // which is then rebuilt.
            if (_chipMaterials.TryGetValue(actor, out m) && m != null) return m;
            m = ChipMaterial != null
                ? new Material(ChipMaterial)
                : new Material(Shader.Find("Universal Render Pipeline/Lit"));
            m.SetColor("_BaseColor", RouletteRules.ChipColor(actor));
            _chipMaterials[actor] = m;
            return m;
        }

        /// <summary>
        /// Destroys the chip objects and empties the round; the per-actor materials are kept.
        /// </summary>
        private void ClearBets()
        {
            foreach (BetEntry entry in _bets)
                foreach (GameObject chip in entry.ChipObjects)
                    if (chip != null) UnityEngine.Object.Destroy(chip);
            _bets.Clear();
        }

        private static void SetLayerRecursive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
        }

        // --- Spin -----------------------------------------------------------

        // Lokaler Spieler will drehen - geht an den Host
        public void RequestSpin()
        {
            // Requests only count during Betting. The authority spins directly, and any other
            // client sends the request to the host.
            if (State != TableState.Betting) return;
            if (RouletteNet.IsAuthority) MasterSpin();
            else RouletteNet.SendSpinRequest(Id);
        }

        // Host: Ergebnis festlegen und an alle senden
        public void MasterSpin()
        {
            // The seed mixes tick count times 397, the table Id and elapsed milliseconds with XOR.
            // Next(0, 37) yields 0 through 36 inclusive. The number is sent before it is played
            // locally.
            if (State != TableState.Betting) return;
            int number = new System.Random(Environment.TickCount * 397 ^ Id ^ (int)(Time.realtimeSinceStartup * 1000f)).Next(0, 37);
            RouletteLog.Info($"[Spin] Tisch {Id}: {number} ({RouletteRules.ColorName(number)}), {_bets.Count} Einsaetze.");
            RouletteNet.SendSpin(Id, number);
            PlaySpin(number);
        }

        // Rad und Kugel laufen, die Kugel faellt ins Fach der Zahl, danach Abrechnung
        public void PlaySpin(int number)
        {
            // Unlike MasterSpin, this does not require Betting, so a received number also starts a
            // spin from Idle or Result.
            if (number < 0 || number > 36) return;
            if (State == TableState.Spinning)
            {
                RouletteLog.Debug($"[Spin] Tisch {Id}: Dreh laeuft schon, {number} ignoriert.");
                return;
            }
            // Only one spin coroutine may drive the wheel, ball and state at a time. An older one
            // is stopped, and its settled bets cleared, before starting the next.
            if (_spin != null) { StopCoroutine(_spin); ClearBets(); }
            _spin = StartCoroutine(SpinRoutine(number));
        }

        private Coroutine _spin;
        private float _wheelSpeed;

        /// <summary>
        /// The coroutine owns State from Spinning through Result back to Idle, and clears _spin
        /// only when it finishes normally.
        /// </summary>
        private IEnumerator SpinRoutine(int number)
        {
            State = TableState.Spinning;
            _lightMode = 0;
            if (MessageText != null) MessageText.text = Loc.T("screen.spinning");
            if (Ball != null && BallPivot != null)
            {
                Ball.SetParent(BallPivot, false);
                Ball.localPosition = new Vector3(BallTrackRadius, BallTrackHeight, 0f);
                Ball.localRotation = Quaternion.identity;
            }
            if (LoopAudio != null)
            {
                LoopAudio.clip = RouletteAudio.Roll;
                LoopAudio.pitch = 1.3f;
                LoopAudio.volume = LoopVolume * RouletteAudio.Volume;
                LoopAudio.Play();
            }

            // Spurphase: die Kugel kreist gegen das Rad und wird langsamer, danach rollt sie
            // ins Zielfach aus.
            Transform pocket = WheelPivot != null
                ? WheelPivot.Find($"Pocket_{number}") : null;

            const float TrackPhase = 5.46f;
            const float DropPhase = SpinSeconds - TrackPhase;
            float t = 0f;
            // The first tick sounds at about 3.0 s, 55 percent into the track phase.
            float nextTick = TrackPhase * 0.55f;
            float ballAngle = 0f;

            while (t < TrackPhase)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / TrackPhase);
                // Update applies this speed to the wheel and does not ease it while Spinning, so
                // the wheel slows from 200 to 60 degrees per second here.
                _wheelSpeed = Mathf.Lerp(200f, 60f, u);
                // The ball speed eases quadratically from -620 to -90 degrees per second, opposite
                // to the wheel's positive rotation. At u = 0.5 it is -620 + 530 × 0.25 = -487.5.
                float omega = Mathf.Lerp(-620f, -90f, u * u);
                ballAngle += omega * Time.deltaTime;
                if (BallPivot != null) BallPivot.localRotation = Quaternion.Euler(0f, ballAngle, 0f);
                if (LoopAudio != null)
                {
                    LoopAudio.pitch = Mathf.Lerp(1.3f, 0.7f, u);
                    LoopAudio.volume = Mathf.Lerp(LoopVolume, 0.21f, u) * RouletteAudio.Volume;
                }
                if (t >= nextTick)
                {
                    Play(RouletteAudio.Tick, Mathf.Lerp(0.3f, 0.8f, u));
                    // Ticks come closer together as the ball slows, from 0.18 s to 0.06 s apart.
                    nextTick = t + Mathf.Lerp(0.18f, 0.06f, u);
                }
                yield return null;
            }
            if (LoopAudio != null) LoopAudio.Stop();

            // Ausrollen: die Kugel gleitet mit kleinen Huepfern ins Zielfach
            Vector3 startWorld = Ball != null ? Ball.position : Vector3.zero;
            t = 0f;
            while (t < DropPhase && Ball != null && pocket != null)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / DropPhase);
                _wheelSpeed = Mathf.Lerp(60f, 40f, u);
                // At u = 0.5, e is 0.75, so the ball covers most of the way early and settles
                // slowly.
                float e = 1f - (1f - u) * (1f - u); // ease-out
                Vector3 p = Vector3.Lerp(startWorld, pocket.position, e);
                // Both the 3 cm arc and the small bounces shrink with (1 - u) and are zero at u =
                // 1, so the ball ends exactly on the pocket.
                p += Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.03f * (1f - u)
                   + Vector3.up * Mathf.Abs(Mathf.Sin(u * 14f)) * 0.006f * (1f - u);
                Ball.position = p;
                yield return null;
            }

            // Einrasten: die Kugel bleibt im Fach (das Rad laeuft aus).
            if (Ball != null && pocket != null)
            {
                // Parenting the ball to the pocket makes it turn with the wheel while the wheel
                // coasts down.
                Ball.SetParent(pocket, false);
                Ball.localPosition = Vector3.zero;
            }
            LastNumber = number;
            Play(RouletteAudio.Drop, 1f);
            if (FxBallDrop != null && pocket != null)
            {
                FxBallDrop.transform.position = pocket.position;
                PlayFx(FxBallDrop);
            }

            Transform anchor;
            // The marker goes onto the field whose key equals the number, 0.0046 above it per
            // spawned chip there.
            if (Dolly != null && Anchors.TryGetValue((byte)number, out anchor) && anchor != null)
                Dolly.position = anchor.position + Vector3.up * 0.0046f * CountChipsOn((byte)number);
            yield return new WaitForSeconds(0.4f);

            // Abrechnung
            bool zeroBet = false;
            foreach (BetEntry e in _bets)
                if (e.Key == 0) zeroBet = true;
            // The bank wins when zero is drawn, nobody has a bet on key 0, and the table had at
            // least one bet; zero on an empty table is not a curse.
            bool bankWins = number == 0 && !zeroBet && _bets.Count > 0;
            if (MessageText != null)
                MessageText.text = number == 0
                    ? Loc.T(zeroBet ? "screen.result.zero.hit" : "screen.result.zero")
                    : Loc.T("screen.result", number, RouletteRules.ColorName(number));

            RoundOutcome outcome;
            int net = 0;
            // A failed settlement is logged and treated as NotPlaying, so the round still shows
            // its result, clears the chips and returns to Idle.
            try { outcome = RewardService.Settle(_bets, number, IsAirport, out net); }
            catch (Exception e)
            {
                RouletteLog.Error($"[Spin] Abrechnung fehlgeschlagen: {e}");
                outcome = RoundOutcome.NotPlaying;
            }
            RouletteLog.Info($"[Spin] Tisch {Id}: lokal {outcome} ({net:+0;-0;0}%).");
            PlayOutcome(outcome, bankWins, net);

            // From here on, bets are still refused until the table is Idle again.
            State = TableState.Result;
            yield return new WaitForSeconds(2.5f);

            // After 2.5 s the result line is replaced by either the curse text or the winners
            // line.
            if (MessageText != null)
                MessageText.text = bankWins ? Loc.T("screen.cursed") : WinnersLine(number);
            yield return new WaitForSeconds(4.5f);

            // Bets are cleared after the 7 s result display (2.5 + 4.5 s), 7.4 s after the
            // drop.
            ClearBets();
            _lightMode = 0;
            State = TableState.Idle;
            if (MessageText != null) MessageText.text = IdleText();
            _spin = null;
        }

        // Zahl der Chips eines Feldes (fuer die Hoehe der Dolly-Markierung)
        private int CountChipsOn(byte key)
        {
            // Counts spawned chip objects, not booked chips, so the marker matches the visible
            // stack.
            int n = 0;
            foreach (BetEntry e in _bets) if (e.Key == key) n += e.ChipObjects.Count;
            return n;
        }

        // Anzeigezeile der Gewinner dieser Runde mit ihrem Nettogewinn in Prozent
        private string WinnersLine(int number)
        {
            // Computes each actor's net chips independently of RewardService. For example, 2 chips
            // on a field that wins with Payout 35 give -2 + 2 × 36 = +70, shown as 70 ×
            // ChipPercent percent.
            Dictionary<int, int> deltas = new Dictionary<int, int>();
            Dictionary<int, string> names = new Dictionary<int, string>();
            foreach (BetEntry e in _bets)
            {
                // If an actor has several entries, the name from the last one is used.
                names[e.Actor] = e.Name;
                int d;
                deltas.TryGetValue(e.Actor, out d);
                // Einsatz weg, bei Treffer Auszahlung plus Einsatz zurueck
                d -= e.Chips;
                if (RouletteRules.Wins(e.Key, number))
                    d += e.Chips * (RouletteRules.Payout(e.Key) + 1);
                deltas[e.Actor] = d;
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, int> kv in deltas)
            {
                // Only actors with a positive net are listed, upper-cased and separated by three
                // spaces.
                if (kv.Value > 0)
                {
                    if (sb.Length > 0) sb.Append("   ");
                    sb.Append(names[kv.Key].ToUpperInvariant()).Append(" +").Append(kv.Value * RewardService.ChipPercent).Append('%');
                }
            }
            return sb.Length > 0 ? Loc.T("screen.winners", sb.ToString()) : Loc.T("screen.nowinners");
        }

        /// <summary>
        /// The outcome is the local player's. Jackpot, BigWin and Win set the win flash, and Cursed
        /// sets the curse flicker. Any other outcome, including NotPlaying after a failed
        /// settlement, still shows the curse when the bank wins.
        /// </summary>
        private void PlayOutcome(RoundOutcome outcome, bool bankWins, int net)
        {
            switch (outcome)
            {
                case RoundOutcome.Jackpot:
                    Play(RouletteAudio.Jackpot, 1f); PlayFx(FxCoins); PlayFx(FxConfetti); PlayFx(FxRays);
                    PlaySparkle(new Color(1f, 0.95f, 0.6f), new Color(1f, 0.7f, 0.2f)); _lightMode = 1;
                    break;
                case RoundOutcome.BigWin:
                    Play(RouletteAudio.Win, 1f); Play(RouletteAudio.Coin, 0.8f); PlayFx(FxCoins); PlayFx(FxConfetti); _lightMode = 1;
                    break;
                case RoundOutcome.Win:
                    Play(RouletteAudio.Win, 0.9f); PlayFx(FxCoins); _lightMode = 1;
                    break;
                case RoundOutcome.Cursed:
                    Play(RouletteAudio.Curse, 1f); _lightMode = 2;
                    break;
                case RoundOutcome.Lose:
                    Play(RouletteAudio.Lose, 0.8f); PlayFx(FxLose);
                    break;
                default:
                    if (bankWins) { Play(RouletteAudio.Curse, 0.6f); _lightMode = 2; }
                    else Play(RouletteAudio.Coin, 0.5f);
                    break;
            }
        }

        // --- Laufende Effekte ----------------------------------------------

        // Rad dreht im Leerlauf langsam; Countdown, Tischlicht, Audio und Reichweite
        // Zuletzt angezeigte Restsekunden des Setzblocks
        private int _lastShownSeconds = -1;

        /// <summary>
        /// Outside a spin, the wheel eases toward 12 degrees per second at 12 per second per
        /// second; from the 40 left after a drop, it takes about 2.3 s.
        /// </summary>
        private void Update()
        {
            if (State != TableState.Spinning)
                _wheelSpeed = Mathf.MoveTowards(_wheelSpeed, 12f, Time.deltaTime * 12f);
            if (WheelPivot != null) WheelPivot.Rotate(0f, _wheelSpeed * Time.deltaTime, 0f, Space.Self);

            if (State == TableState.Betting)
            {
                float left = Mathf.Max(0f, _betsCloseAt - Time.time);
                // Rounding up means 4.2 s left shows 5, and 0 appears only once time is up.
                int seconds = Mathf.CeilToInt(left);
                if (seconds != _lastShownSeconds && MessageText != null)
                {
                    _lastShownSeconds = seconds;
                    MessageText.text = Loc.T("screen.betting", seconds);
                }
                // MasterSpin moves the table to Spinning through PlaySpin, so this fires once;
                // other clients stay in Betting showing 0 until a spin arrives.
                if (left <= 0f && RouletteNet.IsAuthority) MasterSpin();
            }

            UpdateLights();

            // Audioquellen einmal an die SFX-Gruppe haengen, sobald sie da ist
            if (!_audioRouted && RouletteAudio.SfxGroup != null)
            {
                RouletteAudio.Route(Audio);
                RouletteAudio.Route(LoopAudio);
                RouletteAudio.Route(AmbientAudio);
                _audioRouted = true;
            }

            // Interaktionsreichweite: 4,5 Meter von der Kamera zum Tisch
            Transform cam = MainCamera.instance != null ? MainCamera.instance.transform : null;
            if (cam != null)
            {
                // The reach point is 0.8 above the table origin in local space. 20.25 is 4.5
                // squared, and the result is reported every frame.
                Vector3 focus = transform.TransformPoint(new Vector3(0f, 0.8f, 0f));
                InteractionRange.Report(Id, (cam.position - focus).sqrMagnitude < 20.25f);
            }

            // Hintergrundton nur im Leerlauf, weich ein- und ausgeblendet
            if (AmbientAudio != null)
            {
                // The ambient sound moves toward its target by at most 0.5 per second; 0.1 fades
                // to silence in 0.2 s.
                float target = State == TableState.Idle ? AmbientVolume * RouletteAudio.AttractVolume : 0f;
                AmbientAudio.volume = Mathf.MoveTowards(AmbientAudio.volume, target, Time.deltaTime * 0.5f);
            }
        }

        // Audioquellen sind an den Mixer gehaengt
        private bool _audioRouted;

        // Neonlicht ueber dem Tisch: im Leerlauf ruhiges Lauflicht, im Setzblock schneller,
        // waehrend des Drehs am schnellsten, bei Gewinn blinkt es hell, beim Fluch flackert
        // es lila, im Modus 3 bleibt es dunkel.
        private void UpdateLights()
        {
            if (Lights == null || Lights.Length == 0) return;
            _lightClock += Time.deltaTime;

            // Marquee-Helligkeit je Modus
            if (MarqueeLight != null)
            {
                float brightness;
                switch (_lightMode)
                {
                    // The win flash ranges from 1.6 to 2.4 times base, the curse from 0.6 to 1.1,
                    // and the default breathes between 0.92 and 1.08.
                    case 1: brightness = 1.6f + 0.8f * Mathf.Abs(Mathf.Sin(_lightClock * 12f)); break;
                    case 2: brightness = 0.6f + 0.5f * Mathf.PerlinNoise(_lightClock * 9f, 0.3f); break;
                    case 3: brightness = 0.2f; break;
                    default: brightness = 1f + 0.08f * Mathf.Sin(_lightClock * 3f); break;
                }
                MarqueeLight.intensity = _marqueeLightBase * brightness;
                MarqueeLight.color = _lightMode == 1
                    ? Color.Lerp(_marqueeLightColor, Color.white, 0.5f + 0.5f * Mathf.Sin(_lightClock * 12f))
                    : _lightMode == 2
                        ? Color.Lerp(_marqueeLightColor, CurseLight, 0.6f + 0.4f * Mathf.PerlinNoise(_lightClock * 7f, 0.7f))
                        : _marqueeLightColor;
            }

            switch (_lightMode)
            {
                case 1: // Gewinnblitz: pulsiert hell
                {
                    // Each on or off state lasts 1/8 s, so the full flash cycle is 0.25 s.
                    bool on = Mathf.FloorToInt(_lightClock * 8f) % 2 == 0;
                    foreach (Renderer l in Lights) l.sharedMaterial = on ? LightBright : LightOff;
                    break;
                }
                case 2: // Fluch: unruhig flackern
                {
                    int flick = Mathf.FloorToInt(_lightClock * 14f);
                    for (int i = 0; i < Lights.Length; i++)
                    {
                        // Each renderer gets its own pseudo-random pattern, on for 3 of 7 residues
                        // and changing 14 times per second.
                        bool on = (flick * 31 + i * 17) % 7 < 3;
                        Lights[i].sharedMaterial = on ? LightOn : LightOff;
                    }
                    break;
                }
                case 3: // dunkel: Neonlicht aus
                    foreach (Renderer l in Lights) l.sharedMaterial = LightOff;
                    break;
                default: // Lauflicht, Tempo je nach Zustand
                {
                    // The pattern steps 5 times per second in Idle, 9 in Betting and 18 while
                    // Spinning.
                    float phase = State == TableState.Spinning ? 18f
                        : State == TableState.Betting ? 9f : 5f;
                    int step = Mathf.FloorToInt(_lightClock * phase);
                    for (int i = 0; i < Lights.Length; i++)
                        Lights[i].sharedMaterial = ((i + step) % 3 == 0) ? LightOn : LightOff;
                    break;
                }
            }
        }

        // --- Audio ----------------------------------------------------------

        private void Play(AudioClip clip, float volume = 1f)
        {
            // The final volume is volume × 0.5 × RouletteAudio.Volume, so a chip sound at 0.8
            // plays at 0.4 of the global level. A missing source or clip is skipped silently.
            if (Audio == null || clip == null) return;
            Audio.PlayOneShot(clip, volume * OneShotVolume * RouletteAudio.Volume);
        }

        private void PlayFx(ParticleSystem fx)
        {
            if (fx == null) return;
            // Passing true also plays child particle systems.
            try { fx.Play(true); }
            catch (Exception e) { RouletteLog.Debug($"[Fx] {fx.name}: {e.Message}"); }
        }

        // Funkeln ueber dem Tisch im Farbverlauf zwischen zwei Farben (gold beim Jackpot).
        private void PlaySparkle(Color a, Color b)
        {
            if (FxSparkle == null) return;
            // A MinMaxGradient built from two colors gives each particle a random start color
            // between them, and it is set before the system plays.
            try { ParticleSystem.MainModule m = FxSparkle.main; m.startColor = new ParticleSystem.MinMaxGradient(a, b); }
            catch (Exception e) { RouletteLog.Debug($"[Fx] Sparkle-Farbe: {e.Message}"); }
            PlayFx(FxSparkle);
        }
    }
}
