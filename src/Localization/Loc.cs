/*
 * Keeps two fixed text tables, English and German, and picks one from the game's language setting.
 * Initialize reads LocalizedText.CURRENT_LANGUAGE once. Refresh reads it again, and only when it
 * differs from the stored language does it swap the table and raise LanguageChanged so listeners
 * can rebuild their labels. T looks a key up in the chosen table, falls back to English and then
 * to the key itself, and fills {n} placeholders with string.Format. Every language other than
 * German, French included, maps to English.
 */
using System;
using System.Collections.Generic;

namespace PeakRoulette.Localization
{
    /// <summary>
    /// Texte des Tisches in der Sprache des Spiels: Deutsch bei deutscher Spieleinstellung,
    /// sonst Englisch.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Callers pass one argument list for either language, so both tables must use the same {n}
        /// indices per key; interact.bet.more, for example, takes the chip's share, the share
        /// already staked and the payout, in that order.
        /// </summary>
        static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            ["table.name"] = "ROULETTE",
            ["wheel.name"] = "Roulette wheel",
            ["screen.idle"] = "Place your bets!",
            ["screen.idle.airport"] = "Free play - place your bets!",
            ["screen.betting"] = "Bets close in {0} s",
            ["screen.spinning"] = "No more bets!",
            ["screen.result"] = "{0} {1}",
            ["screen.result.zero"] = "ZERO - the bank wins!",
            ["screen.result.zero.hit"] = "ZERO - hit!",
            ["screen.cursed"] = "The bank curses you!",
            ["screen.winners"] = "Winners: {0}",
            ["screen.nowinners"] = "No winners this round",
            ["interact.bet"] = "Bet a chip ({0} % life) - pays {1}:1",
            ["interact.bet.more"] = "Bet another chip ({0} %) - {1} % staked here - pays {2}:1",
            ["interact.bet.free"] = "Bet a chip (free play) - pays {0}:1",
            ["interact.bet.closed"] = "No more bets",
            ["interact.bet.limit"] = "Chip limit for this round reached",
            ["interact.bet.life"] = "Too little life for a chip",
            ["interact.spin"] = "Spin the wheel",
            ["interact.spin.busy"] = "The wheel is spinning",
            ["interact.spin.nobets"] = "Place a bet first",
            ["bet.zero"] = "Zero",
            ["bet.red"] = "Red",
            ["bet.black"] = "Black",
            ["bet.even"] = "Even",
            ["bet.odd"] = "Odd",
            ["bet.low"] = "1 to 18",
            ["bet.high"] = "19 to 36",
            ["bet.dozen1"] = "1st dozen",
            ["bet.dozen2"] = "2nd dozen",
            ["bet.dozen3"] = "3rd dozen",
            ["bet.column1"] = "1st column",
            ["bet.column2"] = "2nd column",
            ["bet.column3"] = "3rd column",
            ["color.green"] = "green",
            ["color.red"] = "red",
            ["color.black"] = "black",
        };

        /// <summary>
        /// Has the same keys as English; a key dropped here would still show in English through T's
        /// fallback.
        /// </summary>
        static readonly Dictionary<string, string> German = new Dictionary<string, string>
        {
            ["table.name"] = "ROULETTE",
            ["wheel.name"] = "Roulettekessel",
            ["screen.idle"] = "Machen Sie Ihr Spiel!",
            ["screen.idle.airport"] = "Freispiel - machen Sie Ihr Spiel!",
            ["screen.betting"] = "Noch {0} s fuer Einsaetze",
            ["screen.spinning"] = "Nichts geht mehr!",
            ["screen.result"] = "{0} {1}",
            ["screen.result.zero"] = "ZERO - die Bank gewinnt!",
            ["screen.result.zero.hit"] = "ZERO - Treffer!",
            ["screen.cursed"] = "Die Bank verflucht euch!",
            ["screen.winners"] = "Gewinner: {0}",
            ["screen.nowinners"] = "Keine Gewinner in dieser Runde",
            ["interact.bet"] = "Chip setzen ({0} % Leben) - zahlt {1}:1",
            ["interact.bet.more"] = "Noch ein Chip ({0} %) - {1} % hier gesetzt - zahlt {2}:1",
            ["interact.bet.free"] = "Chip setzen (Freispiel) - zahlt {0}:1",
            ["interact.bet.closed"] = "Nichts geht mehr",
            ["interact.bet.limit"] = "Chiplimit dieser Runde erreicht",
            ["interact.bet.life"] = "Zu wenig Leben fuer einen Chip",
            ["interact.spin"] = "Kessel drehen",
            ["interact.spin.busy"] = "Der Kessel dreht sich",
            ["interact.spin.nobets"] = "Erst einen Chip setzen",
            ["bet.zero"] = "Zero",
            ["bet.red"] = "Rot",
            ["bet.black"] = "Schwarz",
            ["bet.even"] = "Gerade",
            ["bet.odd"] = "Ungerade",
            ["bet.low"] = "1 bis 18",
            ["bet.high"] = "19 bis 36",
            ["bet.dozen1"] = "1. Dutzend",
            ["bet.dozen2"] = "2. Dutzend",
            ["bet.dozen3"] = "3. Dutzend",
            ["bet.column1"] = "1. Kolonne",
            ["bet.column2"] = "2. Kolonne",
            ["bet.column3"] = "3. Kolonne",
            ["color.green"] = "gruen",
            ["color.red"] = "rot",
            ["color.black"] = "schwarz",
        };

        /// <summary>
        /// Holds the enum default, English, until Apply runs; a Refresh before Initialize while
        /// German is set therefore applies German and raises the event.
        /// </summary>
        static LocalizedText.Language _language;
        /// <summary>
        /// Starts as English so T returns text even if Initialize was never called.
        /// </summary>
        static Dictionary<string, string> _current = English;

        /// <summary>Raised when the game's language changed, so tables can re-label.</summary>
        public static event Action LanguageChanged;

        public static void Initialize()
        {
            Apply(LocalizedText.CURRENT_LANGUAGE);
        }

        /// <summary>Reads the game's language again; raises LanguageChanged only on a change.</summary>
        public static void Refresh()
        {
            var language = LocalizedText.CURRENT_LANGUAGE;
            if (language == _language)
                return;
            Apply(language);
            // Raised after Apply, so handlers that call T already get the new language.
            LanguageChanged?.Invoke();
        }

        static void Apply(LocalizedText.Language language)
        {
            _language = language;
            _current = language == LocalizedText.Language.German ? German : English;
            RouletteLog.Info($"[Loc] Sprache: {language}.");
        }

        /// <summary>Text for the key in the current language, else in English, else the key itself.</summary>
        public static string T(string key, params object[] args)
        {
            // If the key is in neither table, the raw key is returned unformatted, even when args
            // are given.
            if (!_current.TryGetValue(key, out var text) && !English.TryGetValue(key, out text))
                return key;
            // With no args the text is returned as is, so braces in it are not parsed; with args,
            // too few values for the {n} places make string.Format throw FormatException, e.g.
            // T("screen.result", "red") needs {1} but gets one value.
            return args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
