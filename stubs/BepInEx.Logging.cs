// Stand-in for BepInEx.Logging, the plug-in loader's log: a log source that writes to the console.
using System;

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        Info,
        Debug
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            Console.WriteLine($"[{level}:{SourceName}] {data}");
        }
    }
}
