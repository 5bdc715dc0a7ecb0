/*
 * Turns chips and round results into status changes on the local character. PayChip adds each chip
 * to a running ledger and books it as Injury only in whole Step amounts. HealInjury takes a win
 * first out of that unbooked remainder before it removes Injury. Settle totals the local player's
 * bets and computes the net result in percent. Except at the airport, it then applies curse,
 * healing and bonus afflictions through Apply. The ledger belongs to one Character object and is
 * reset when a different one appears.
 */
using System;
using System.Collections.Generic;
using Peak.Afflictions;
using PeakRoulette.Net;
using UnityEngine;

namespace PeakRoulette.Table
{
    /// <summary>
    /// Verrechnung der Runde fuer den lokalen Spieler. Chips werden als Verletzung in vollen
    /// 2,5-%-Stufen abgebucht, Reste bleiben angeschrieben; Gewinne heilen und geben je nach
    /// Tarif zusaetzliche Effekte.
    /// </summary>
    public static class RewardService
    {
        /// <summary>Stufe, in der Verletzung gebucht wird.</summary>
        const float Step = 0.025f;
        /// <summary>
        /// Guards the floor below against float rounding, so an amount of exactly one step is not
        /// counted as 0.99999 steps.
        /// </summary>
        const float Epsilon = 0.0001f;

        /// <summary>Anteil eines Chips am Gesamtstatus (1 Chip = ChipPercent % der Leiste).</summary>
        public static float ChipFraction =>
            Mathf.Clamp(Plugin.ChipPercent != null ? Plugin.ChipPercent.Value : 1, 1, 10) / 100f;

        /// <summary>Chip-Wert in Ganzzahl fuer die Anzeige.</summary>
        public static int ChipPercent => Mathf.RoundToInt(ChipFraction * 100f);

        /// <summary>
        /// Chip darf gesetzt werden, solange Statusleiste, offener Rest und neuer Chip
        /// zusammen unter 93 % bleiben.
        /// </summary>
        public static bool CanAfford()
        {
            var character = Character.localCharacter;
            if (character == null || character.refs == null || character.refs.afflictions == null)
                return false;
            try
            {
                // Example with 1 % chips: a status sum of 0.90, plus 0.015 pending, plus 0.01
                // gives 0.925, and the chip passes. At a status sum of 0.91 the total reaches
                // 0.935, and the chip is refused.
                return character.refs.afflictions.statusSum + Pending + ChipFraction < 0.93f;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>Chip abbuchen. Rueckgabe: ob das Spiel den Abzug annimmt.</summary>
        public static bool PayChip()
        {
            var character = Character.localCharacter;
            if (character == null)
                return false;
            if (!CanAfford())
                return false;
            return ChargeInjury(character, ChipFraction);
        }

        /// <summary>Noch nicht gebuchter Rest der Einsaetze (nie negativ).</summary>
        public static float Pending => _pending >= 0f ? _pending : 0f;

        static float _pending;
        static Character _ledgerOwner;

        static void SyncLedger(Character character)
        {
            // The check compares instances, so a new Character object, not a new round, resets the
            // unbooked remainder.
            if (_ledgerOwner == character)
                return;
            _ledgerOwner = character;
            _pending = 0f;
        }

        /// <summary>
        /// Schreibt den Betrag an und bucht davon so viele volle Stufen als Verletzung,
        /// wie zusammengekommen sind.
        /// </summary>
        static bool ChargeInjury(Character character, float amount)
        {
            SyncLedger(character);
            _pending += amount;
            // Example with 1 % chips: the first two chips leave 0.01 and 0.02 pending and book
            // nothing. The third reaches 0.03, books one step of 0.025 and keeps 0.005.
            int steps = Mathf.FloorToInt(_pending / Step + Epsilon);
            if (steps <= 0)
            {
                RouletteLog.Info($"[Reward] Chip gesetzt: {_pending * 100f:F1} % angeschrieben (Leiste kennt nur 2,5-%-Stufen).");
                return true;
            }
            float committed = steps * Step;
            bool applied = character.refs.afflictions.AddStatus(
                CharacterAfflictions.STATUSTYPE.Injury, committed, false, true, true, false, true);
            // If the game rejects the Injury, the whole remainder is dropped rather than carried
            // into the next chip, and the caller learns of it through the false result.
            _pending = applied ? _pending - committed : 0f;
            RouletteLog.Info($"[Reward] Chip gesetzt: Injury +{committed:F3} ({(applied ? "angewendet" : "vom Spiel abgelehnt")}), Rest {_pending * 100f:F1} %.");
            return applied;
        }

        static void HealInjury(Character character, float amount)
        {
            SyncLedger(character);
            // A win first cancels chips not yet booked; only a shortfall below zero is taken from
            // the Injury bar.
            _pending -= amount;
            if (_pending >= 0f)
                return;
            float current = character.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury);
            // With no Injury left there is nothing to release, so the remaining credit is
            // discarded.
            if (current <= 0f)
            {
                _pending = 0f;
                return;
            }
            // Example: pending 0.005 and a heal of 0.06 give -0.055, which is two steps. Up to
            // 0.05 Injury is removed and -0.005 stays as credit. Pending reports that credit as 0,
            // and it offsets the next charge.
            int steps = Mathf.FloorToInt(-_pending / Step + Epsilon);
            if (steps <= 0)
                return;
            float release = Mathf.Min(steps * Step, current);
            character.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Injury, release, false, false);
            _pending += steps * Step;
        }

        static void ClearLedger()
        {
            _pending = 0f;
        }

        /// <summary>
        /// Wertet die Runde fuer den lokalen Spieler aus. Im Flughafen wird nur der Ausgang
        /// gemeldet. Am Lagerfeuer verflucht die Bank, wenn die Zero faellt und niemand auf ihr
        /// liegt; sonst heilt ein Gewinn, Einzelfeld (x35) gibt zusaetzlich volle Heilung,
        /// unendliche Ausdauer und leichte Schwerkraft, x2 Heilung aller Werte, alle anderen
        /// Bonus-Ausdauer.
        /// </summary>
        public static RoundOutcome Settle(IReadOnlyList<RouletteTable.BetEntry> bets, int number, bool airport, out int netPercent)
        {
            netPercent = 0;
            var local = RouletteNet.LocalActor;
            int localChips = 0;
            int gained = 0;
            int bestMult = 0;
            int bestChips = 0;
            bool zero = false;
            bool anyBet = false;
            foreach (var bet in bets)
            {
                anyBet = true;
                // The zero flag covers every player's bets, while the sums below count only the
                // local player's bets.
                if (bet.Key == 0)
                    zero = true;
                if (bet.Actor != local)
                    continue;
                localChips += bet.Chips;
                if (RouletteRules.Wins(bet.Key, number))
                {
                    int mult = RouletteRules.Payout(bet.Key);
                    // A win returns the stake plus the payout: 2 chips on a field paying 2 yield
                    // 6.
                    gained += bet.Chips * (mult + 1);
                    // The best win is the one with the highest multiplier, with ties going to the
                    // larger stake. Its chip count scales the bonus effects below.
                    if (mult > bestMult || (mult == bestMult && bet.Chips > bestChips))
                    {
                        bestMult = mult;
                        bestChips = bet.Chips;
                    }
                }
            }
            if (localChips == 0)
                return RoundOutcome.NotPlaying;

            // Example with ChipPercent 1 (fraction 0.01) and only the bet above: (6 - 2) × 0.01 ×
            // 100 gives 4. An unbound config counts as 1 %.
            netPercent = Mathf.RoundToInt((gained - localChips) * ChipFraction * 100f);

            // At the airport the round is only classified; nothing is applied to the character.
            if (airport)
            {
                if (number == 0 && !zero)
                    return RoundOutcome.Cursed;
                if (gained == 0)
                    return RoundOutcome.Lose;
                if (bestMult < 35)
                    return bestMult < 2 ? RoundOutcome.Win : RoundOutcome.BigWin;
                return RoundOutcome.Jackpot;
            }

            var character = Character.localCharacter;
            if (character == null)
                return RoundOutcome.Lose;

            // The bank curse hits only if nobody at all bet on zero. It replaces any winnings,
            // because the method returns before healing. With BankCurse off, the round is settled
            // as a normal win or loss.
            if (number == 0 && !zero && anyBet)
            {
                if (Plugin.BankCurse == null || Plugin.BankCurse.Value)
                {
                    // Example: 5 chips give 0.15 Curse; from 20 chips on, it stays at the 0.3 cap.
                    float curse = Mathf.Clamp(0.1f + 0.01f * localChips, 0.1f, 0.3f);
                    Apply(() => character.refs.afflictions.AddStatus(
                            CharacterAfflictions.STATUSTYPE.Curse, curse, false, true, true, false, false),
                        $"Bank verflucht: Curse +{curse:F2}");
                    return RoundOutcome.Cursed;
                }
            }

            if (gained == 0)
                return RoundOutcome.Lose;

            float heal = gained * ChipFraction;
            Apply(() => HealInjury(character, heal), $"Heilung {heal:F2}");
            int chips = Mathf.Max(1, bestChips);

            if (bestMult == 35)
            {
                Apply(() =>
                {
                    // Runs after HealInjury and then wipes all statuses and the ledger, so no
                    // unbooked remainder survives a jackpot.
                    character.refs.afflictions.ClearAllStatus(true, true);
                    ClearLedger();
                },
                "volle Heilung");
                // The duration is 90 plus 30 per chip, capped at 240: 1 chip gives 120, and 5 or
                // more give 240.
                Apply(() => character.refs.afflictions.AddAffliction(new Affliction_InfiniteStamina(
                        Mathf.Min(240f, 90f + 30f * chips)), false),
                    "unendliche Ausdauer");
                Apply(() => character.refs.afflictions.AddAffliction(new Affliction_LowGravity(1, 45f), false),
                    "leichte Schwerkraft");
                return RoundOutcome.Jackpot;
            }

            if (bestMult == 2)
            {
                Apply(() =>
                {
                    // The heal-all effect is limited to half of the amount already healed through
                    // the ledger.
                    var healAll = new Affliction_HealAll { maxHealing = heal * 0.5f };
                    healAll.totalTime = 0.1f;
                    character.refs.afflictions.AddAffliction(healAll, false);
                },
                "Heilung aller Werte");
                return RoundOutcome.BigWin;
            }

            // The bonus is 0.2 plus 0.05 per chip, capped at 0.5: 2 chips give 0.3, and 6 or more
            // give 0.5.
            Apply(() => character.refs.afflictions.AddAffliction(
                    new Affliction_AddBonusStamina(Mathf.Min(0.5f, 0.2f + 0.05f * chips), 0.1f), false),
                "Bonus-Ausdauer");
            return RoundOutcome.Win;
        }

        /// <summary>
        /// Each effect runs in its own try block, so a failing effect is logged while the other
        /// effects and the returned outcome are unaffected.
        /// </summary>
        static void Apply(Action action, string what)
        {
            try
            {
                action.Invoke();
                RouletteLog.Info($"[Reward] {what}.");
            }
            catch (Exception e)
            {
                RouletteLog.Warning($"[Reward] {what} fehlgeschlagen: {e.Message}");
            }
        }
    }
}
