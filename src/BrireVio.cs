/*
 * Loads the plugin, binds a configurable log level and routes all library logging through KLogger,
 * which drops any message above the chosen level. Awake must pass the plugin's logger to
 * KLogger.Init before anything else logs, because Log returns silently while no source is set.
 * Afterwards a SettingChanged handler keeps the level in step when the config entry is edited at
 * runtime.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using Unity.Netcode;


namespace BrireVio
{
    /// <summary>
    /// BepInEx entry point. Instance is assigned in Awake, so other code can reach the plugin once
    /// it has loaded.
    /// </summary>
    [BepInPlugin(modGUID, modName, ModVersion)]
    public class BrireVio : BaseUnityPlugin
    {

        private const string modGUID = "brasatix.BrireVio";
        private const string modName = "BrireVio";

        public const string ModVersion = "0.11.4";

        internal static ManualLogSource mls;

        public static BrireVio Instance { get; private set; }

        private ConfigEntry<LogSeverity> logSeverityConfig;

        public void Awake()
        {
            Instance = this;

            // A second log source named after the GUID. KLogger writes through the plugin's own
            // Logger instead.
            mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);

            logSeverityConfig = Config.Bind(
                "Logging",
                "Logging Output",
                LogSeverity.User,
                "Select maximum log severity to output (ImportantOnly, User, Debug, Bravenix)."
            );
            // Must run before the logging calls below, or they would be discarded while
            // KLogger.mls is still null.
            KLogger.Init(Logger, logSeverityConfig.Value);


            try
            {
                // Writes the config file, so the Logging entry exists on disk even on a first
                // launch.
                Config.Save();
                Logger.LogWarning($"BrireVio: Config loaded. Logging level set to [{logSeverityConfig.Value}]");
                // Printed only when the configured level is Bravenix.
                KLogger.Bravenix("Hi, I hope you like logs.");

            }
            catch (Exception e)
            {
                Logger.LogError($"BrireVio: Failed to save config on Awake: {e}");
            }

            KLogger.Info(modName + " v" + ModVersion + " loaded successfully. :3");

            logSeverityConfig.SettingChanged += (_, __) =>
            {
                KLogger.CurrentSeverity = logSeverityConfig.Value;
                Logger.LogWarning($"BrireVio: LogSeverity changed to {KLogger.CurrentSeverity}");
            };

        }
    }

    public static class KLogger
    {
        public static ManualLogSource mls;
        private static LogSeverity currentSeverity = LogSeverity.User;

        public static LogSeverity CurrentSeverity
        {
            get => currentSeverity;
            set => currentSeverity = value;
        }

        public static void Init(ManualLogSource source, LogSeverity severity)
        {
            mls = source;
            currentSeverity = severity;
        }

        public static void Log(LogSeverity severity, string message)
        {
            if (mls == null) return;
            // Compares enum values numerically: a message is emitted only when its level is not
            // greater than the current one.
            if (severity > currentSeverity) return;

            switch (severity)
            {
                case LogSeverity.ImportantOnly:
                    mls.LogError(message);
                    mls.LogWarning(message);
                    break;
                case LogSeverity.User:
                    mls.LogInfo("[Info] " + message);
                    break;
                case LogSeverity.Debug:
                    mls.LogInfo("[Debug] " + message);
                    break;
                case LogSeverity.Bravenix:
                    mls.LogWarning("[Bravenix] " + message);
                    break;
            }
        }

        // Helpers: wrappers
        public static void Error(string message) => Log(LogSeverity.ImportantOnly, message);
        /// <summary>
        /// Warning uses the same ImportantOnly level as Error, so both go through the branch that
        /// writes the message as an error and again as a warning.
        /// </summary>
        public static void Warning(string message) => Log(LogSeverity.ImportantOnly, message);
        public static void Info(string message) => Log(LogSeverity.User, message);
        public static void Debug(string message) => Log(LogSeverity.Debug, message);
        public static void Bravenix(string message) => Log(LogSeverity.Bravenix, message);
    }



}
