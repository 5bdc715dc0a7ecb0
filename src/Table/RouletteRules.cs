/*
 * Defines the roulette bet keys and the single-zero rules for them: which rolled number each key
 * wins on, what it pays, and how it is labelled, anchored and coloured. Keys 0 to 36 are straight
 * numbers and 37 to 48 are outside bets. Wins and Payout together settle a bet, while the naming
 * and colour helpers only present it. Zero is green and loses every outside bet.
 */
using System.Collections.Generic;
using PeakRoulette.Localization;
using UnityEngine;

namespace PeakRoulette.Table
{
    // Bet identifiers shared by the client, the host and every player (wire keys are bytes 0..48).
    //   0-36   straight numbers
    //   37-48  outside bets (colors, parity, halves, dozens, columns)
    public static class RouletteRules
    {
        /// <summary>
        /// Outside bet keys follow directly after 36 in a fixed order. Payout relies on this order:
        /// every key from Dozen1 upward pays 2, and the six keys before it pay 1.
        /// </summary>
        public const byte Red = 37;
        public const byte Black = 38;
        public const byte Even = 39;
        public const byte Odd = 40;
        public const byte Low = 41;
        public const byte High = 42;
        public const byte Dozen1 = 43;
        public const byte Dozen2 = 44;
        public const byte Dozen3 = 45;
        public const byte Column1 = 46;
        public const byte Column2 = 47;
        public const byte Column3 = 48;
        /// <summary>
        /// One past the highest key (49), so an array indexed by key can be sized with it.
        /// </summary>
        public const byte KeyCount = 49;

        /// <summary>
        /// The eighteen red numbers. Every other number from 1 to 36 counts as black, and 0 is
        /// neither.
        /// </summary>
        private static readonly HashSet<int> Reds = new HashSet<int>
        {
            1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36
        };

        public static bool IsRed(int number) => Reds.Contains(number);
        public static bool IsNumber(byte key) => key <= 36;

        // Scene anchor for a bet, matched against the host's marker names.
        public static string AnchorName(byte key) =>
            key <= 36 ? $"Bet_{key}" : key switch
            {
                Red => "Bet_Red",
                Black => "Bet_Black",
                Even => "Bet_Even",
                Odd => "Bet_Odd",
                Low => "Bet_Low",
                High => "Bet_High",
                Dozen1 => "Bet_Dozen1",
                Dozen2 => "Bet_Dozen2",
                Dozen3 => "Bet_Dozen3",
                Column1 => "Bet_Column1",
                Column2 => "Bet_Column2",
                _ => "Bet_Column3"
            };

        // Label as it appears on the table field / in chat (localised).
        public static string Name(byte key)
        {
            // Zero gets a localised label instead of its digit.
            if (key == 0)
            {
                return Loc.T("bet.zero");
            }
            if (key <= 36)
            {
                return key.ToString();
            }
            return key switch
            {
                Red => Loc.T("bet.red"),
                Black => Loc.T("bet.black"),
                Even => Loc.T("bet.even"),
                Odd => Loc.T("bet.odd"),
                Low => Loc.T("bet.low"),
                High => Loc.T("bet.high"),
                Dozen1 => Loc.T("bet.dozen1"),
                Dozen2 => Loc.T("bet.dozen2"),
                Dozen3 => Loc.T("bet.dozen3"),
                Column1 => Loc.T("bet.column1"),
                Column2 => Loc.T("bet.column2"),
                _ => Loc.T("bet.column3")
            };
        }

        // Payout ratio of a winning bet (winnings per unit staked, stake not included).
        public static int Payout(byte key)
        {
            if (key <= 36)
            {
                return 35;
            }
            // For example, Red (37) returns 1, while Dozen2 (44) and Column2 (47) return 2.
            return key >= Dozen1 ? 2 : 1;
        }

        public static bool Wins(byte key, int number)
        {
            if (key <= 36)
            {
                return key == number;
            }
            // Zero is checked first so that Black, which is defined as "not red", and Even, since
            // 0 % 2 == 0, cannot win on it.
            if (number == 0)
            {
                return false;
            }
            // Columns are read by remainder: 34 % 3 == 1 puts 34 in Column1, and 36 % 3 == 0 puts
            // 36 in Column3. Keys above 48 never win.
            return key switch
            {
                Red => IsRed(number),
                Black => !IsRed(number),
                Even => number % 2 == 0,
                Odd => number % 2 == 1,
                Low => number <= 18,
                High => number >= 19,
                Dozen1 => number <= 12,
                Dozen2 => number >= 13 && number <= 24,
                Dozen3 => number >= 25,
                Column1 => number % 3 == 1,
                Column2 => number % 3 == 2,
                Column3 => number % 3 == 0,
                _ => false
            };
        }

        // Colour name of a rolled number (localised).
        public static string ColorName(int number)
        {
            return number == 0 ? Loc.T("color.green") : (IsRed(number) ? Loc.T("color.red") : Loc.T("color.black"));
        }

        public static Color NumberColor(int number)
        {
            return number == 0 ? new Color(0.20f, 0.90f, 0.35f) : (IsRed(number) ? new Color(1.00f, 0.25f, 0.20f) : new Color(0.75f, 0.75f, 0.80f));
        }

        // Chips tint per player so everyone's bets are distinguishable on the shared table.
        public static Color ChipColor(int actorNumber)
        {
            var palette = new[]
            {
                new Color(0.85f, 0.12f, 0.12f),
                new Color(0.15f, 0.35f, 0.85f),
                new Color(0.15f, 0.60f, 0.22f),
                new Color(0.10f, 0.10f, 0.12f),
                new Color(0.95f, 0.75f, 0.20f),
                new Color(0.60f, 0.20f, 0.75f),
                new Color(0.95f, 0.50f, 0.15f),
                new Color(0.20f, 0.75f, 0.80f)
            };
            // Negative actor numbers take the first colour. Others wrap around the eight entries,
            // so actor 9 gets index 1, the blue.
            int i = actorNumber < 0 ? 0 : actorNumber % palette.Length;
            return palette[i];
        }
    }
}
