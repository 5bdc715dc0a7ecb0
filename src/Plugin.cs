/*
 * Entry point of the BepInEx plugin. Awake publishes the instance and logger, binds all
 * configuration entries, initializes localization and networking, and then hooks scene loading so
 * that table placement starts for each single-mode scene. RouletteLog, further down, filters every
 * mod message against the configured LogLevel and writes it through the plugin's logger.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using PeakRoulette.Localization;
using PeakRoulette.Net;
using PeakRoulette.Placement;
using UnityEngine.SceneManagement;

namespace PeakRoulette
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.evvivo.peakroulette";
        public const string PluginName = "PEAK ROULETTE";
        public const string PluginVersion = "1.0.3";

        public const string VersionLabel = "";

        /// <summary>
        /// When VersionLabel is null or empty, only the numeric version is shown; otherwise the
        /// label follows it after a space.
        /// </summary>
        public static string DisplayVersion =>
            string.IsNullOrEmpty(VersionLabel) ? PluginVersion : $"{PluginVersion} {VersionLabel}";

        /// <summary>
        /// Other classes read these static entries. They stay null until Awake has run, which is
        /// why readers such as RouletteLog, RewardService and PeakStyle check them for null.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }
        internal static Plugin Instance { get; private set; }

        internal static ConfigEntry<bool> EnableAtCampfires { get; private set; }
        internal static ConfigEntry<bool> EnableAtAirport { get; private set; }
        internal static ConfigEntry<int> ChipPercent { get; private set; }
        internal static ConfigEntry<int> MaxChipsPerRound { get; private set; }
        internal static ConfigEntry<float> BettingSeconds { get; private set; }
        internal static ConfigEntry<bool> BankCurse { get; private set; }
        internal static ConfigEntry<bool> PeakShader { get; private set; }
        internal static ConfigEntry<float> SoundVolume { get; private set; }
        internal static ConfigEntry<float> AttractVolume { get; private set; }
        internal static ConfigEntry<RouletteLogLevel> LogLevel { get; private set; }

        void Awake()
        {
            // Log must be assigned before anything calls RouletteLog, because that class drops
            // every message while Plugin.Log is null.
            Instance = this;
            Log = Logger;

            Log.LogInfo($"{PluginName} {DisplayVersion} geladen.");

            EnableAtCampfires = Config.Bind("General", "EnableAtCampfires", true,
                "Ein Roulette-Tisch neben jedem Lagerfeuer auf der Insel.");
            EnableAtAirport = Config.Bind("General", "EnableAtAirport", true,
                "Ein Tisch im Flughafen (Freispiel: Chips kosten nichts, Gewinne wirken nicht - das Spiel blockt dort Statuswerte).");
            // RewardService clamps this value to the same 1 to 10 range again and divides it by
            // 100 to get the share of the status bar that one chip costs.
            ChipPercent = Config.Bind("Balance", "ChipPercent", 1,
                new ConfigDescription("Wert eines Chips in Prozent der Lebensleiste (wird beim Setzen als Verletzung abgezogen).",
                    new AcceptableValueRange<int>(1, 10)));
            MaxChipsPerRound = Config.Bind("Balance", "MaxChipsPerRound", 20,
                new ConfigDescription("Hoechstzahl Chips je Spieler und Runde.",
                    new AcceptableValueRange<int>(1, 60)));
            BettingSeconds = Config.Bind("Balance", "BettingSeconds", 20f,
                new ConfigDescription("Sekunden vom ersten Chip bis zum Dreh (jeder weitere Chip haelt mindestens 5 s offen).",
                    new AcceptableValueRange<float>(5f, 90f)));
            BankCurse = Config.Bind("Balance", "BankCurse", true,
                "Faellt die Zero und niemand liegt auf ihr, verflucht die Bank alle, die gesetzt hatten.");
            PeakShader = Config.Bind("Visuals", "PeakShader", true,
                "Korpus im Spiel-Look (Shader W/Peak_Standard mit gemalten Schichten). Aus = glattes URP-Material.");
            SoundVolume = Config.Bind("Audio", "Volume", 1f,
                new ConfigDescription("Lautstaerke des Mods, zusaetzlich zu Master- und SFX-Regler des Spiels. 0 = stumm.",
                    new AcceptableValueRange<float>(0f, 2f)));
            AttractVolume = Config.Bind("Audio", "AttractVolume", 1f,
                new ConfigDescription("Lautstaerke der Lockmelodie im Leerlauf, zusaetzlich zu Audio.Volume. 0 = aus.",
                    new AcceptableValueRange<float>(0f, 2f)));
            // Until this entry is bound, RouletteLog assumes the Info level, so messages logged
            // earlier in Awake are filtered at that level.
            LogLevel = Config.Bind("Logging", "LogLevel", RouletteLogLevel.Info,
                "Wie gespraechig der Mod im BepInEx-Log ist.");

            Loc.Initialize();
            RouletteNet.Register();

            // Subscribed last, so configuration, localization and networking are ready before the
            // first scene callback arrives.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Runs for every scene load, additive ones included. It sits outside the try block, so
            // an exception here is not caught there.
            Loc.Refresh();
            try
            {
                if (mode != LoadSceneMode.Single)
                    return;
                RouletteLog.Info($"[Plugin] Szene '{scene.name}' geladen.");
                // The placement coroutine runs on this plugin component, so it stops if that
                // component's GameObject is destroyed or disabled.
                StartCoroutine(TablePlacer.PlaceForScene(scene.name));
            }
            catch (Exception e)
            {
                RouletteLog.Error($"[Plugin] Fehler in OnSceneLoaded: {e}");
            }
        }

        void OnDestroy()
        {
            // Without this, the static SceneManager event would keep calling into a destroyed
            // plugin.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    /// <summary>
    /// Thin level filter over the plugin logger. Debug messages go out through LogInfo, so they
    /// appear with Info severity in the BepInEx log.
    /// </summary>
    internal static class RouletteLog
    {
        const string Prefix = "[PeakRoulette] ";

        public static void Error(string message)
        {
            if (Enabled(RouletteLogLevel.Error)) Plugin.Log.LogError(Prefix + message);
        }

        public static void Warning(string message)
        {
            if (Enabled(RouletteLogLevel.Warning)) Plugin.Log.LogWarning(Prefix + message);
        }

        public static void Info(string message)
        {
            if (Enabled(RouletteLogLevel.Info)) Plugin.Log.LogInfo(Prefix + message);
        }

        public static void Debug(string message)
        {
            if (Enabled(RouletteLogLevel.Debug)) Plugin.Log.LogInfo(Prefix + message);
        }

        static bool Enabled(RouletteLogLevel level)
        {
            if (Plugin.Log == null) return false;
            var configured = Plugin.LogLevel != null ? (int)Plugin.LogLevel.Value : (int)RouletteLogLevel.Info;
            // A message passes when its level's numeric value does not exceed the configured one.
            // A setting therefore shows its own level and every level with a lower value.
            return (int)level <= configured;
        }
    }
}
