using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BrireVio.Scripts;
using System;
using System.Numerics;
using UnityEngine;
using static BepInEx.ThreadingHelper;

namespace BrireVio
{
    [BepInPlugin(modGUID, modName, ModVersion)]
    public class BrireVio : BaseUnityPlugin
    {
        private const string modGUID = "brasatix.BrireVio";
        private const string modName = "BrireVio";
        public const string ModVersion = "0.11.4";

        public static BrireVio Instance { get; private set; }

        internal static ManualLogSource mls;

        // Config variables
        private ConfigEntry<LogSeverity> logSeverityConfig;

        public void Awake()
        {
            Instance = this;
            mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);

            // Default type at starting.
            logSeverityConfig = Config.Bind(
                "Logging",
                "Logging Output",
                LogSeverity.User,
                "Select maximum log severity to output (ImportantOnly, User, Debug, Bravenix)."
            );

            // Correct initialization expected by the KLogger
            KLogger.Init(Logger, logSeverityConfig.Value);

            try
            {
                Config.Save();
                Logger.LogWarning($"BrireVio: Config loaded. Logging level set to [{logSeverityConfig.Value}]");
                KLogger.Bravenix("Hi, I hope you like logs.");
            }
            catch (Exception ex)
            {
                Logger.LogError($"BrireVio: Failed to save config on Awake: {ex}");
            }

            KLogger.Info(modName + $" v{ModVersion} loaded successfully. :3");

            logSeverityConfig.SettingChanged += (_, __) =>
            {
                KLogger.CurrentSeverity = logSeverityConfig.Value;
                Logger.LogWarning($"BrireVio: LogSeverity changed to {KLogger.CurrentSeverity}");
            };
        }
    }
}
