using BepInEx.Logging;

namespace BrireVio
{
    public static class KLogger
    {
        public static ManualLogSource mls;

        private static LogSeverity currentSeverity = LogSeverity.User;

        public static LogSeverity CurrentSeverity
        {
            get { return currentSeverity; }
            set { currentSeverity = value; }
        }

        public static void Init(ManualLogSource source, LogSeverity severity)
        {
            mls = source;
            currentSeverity = severity;
        }

        public static void Log(LogSeverity severity, string message)
        {
            if (mls == null)
                return;

            if (severity > currentSeverity)
                return;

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

        public static void Error(string message)
        {
            Log(LogSeverity.ImportantOnly, message);
        }

        public static void Warning(string message)
        {
            Log(LogSeverity.ImportantOnly, message);
        }

        public static void Info(string message)
        {
            Log(LogSeverity.User, message);
        }

        public static void Debug(string message)
        {
            Log(LogSeverity.Debug, message);
        }

        public static void Bravenix(string message)
        {
            Log(LogSeverity.Bravenix, message);
        }
    }
}
