using BepInEx.Logging;
using HostLogLevel = BepInEx.Logging.LogLevel;

namespace soldavex.ModSdk
{
    /// <summary>
    /// A named log that writes through the host's log source only what is at or above its
    /// LogLevel.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Ordered from most to least verbose. With LogLevel Debug, Trace is dropped and Debug and
        /// Info pass.
        /// </summary>
        public enum LogLevels
        {
            Trace,
            Debug,
            Info
        }

        private readonly ManualLogSource m_logSource;

        private Logging(LogLevels logLevel, string name)
        {
            LogLevel = logLevel;
            m_logSource = new ManualLogSource(name);
        }

        public LogLevels LogLevel { get; set; }

        public static Logging GetLogger(LogLevels logLevel, string name)
        {
            return new Logging(logLevel, name);
        }

        public void Trace(string message)
        {
            // Trace has no host level of its own, so it goes out at the host's Debug.
            Write(LogLevels.Trace, HostLogLevel.Debug, message);
        }

        public void Debug(string message)
        {
            Write(LogLevels.Debug, HostLogLevel.Debug, message);
        }

        public void Info(string message)
        {
            Write(LogLevels.Info, HostLogLevel.Info, message);
        }

        private void Write(LogLevels level, HostLogLevel hostLevel, string message)
        {
            if (level >= LogLevel)
            {
                m_logSource.Log(hostLevel, message);
            }
        }
    }
}
