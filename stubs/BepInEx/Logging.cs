// Stand-in for BepInEx's logging: a log source that prints "[Level:Source] message" to the console.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Error = 2,
        Warning = 4,
        Info = 16,
        Debug = 32,
    }

    public partial class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>
        /// Prints the line, as BepInEx's console does. Debug lines are left out, as BepInEx's
        /// console leaves them out by default.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            if (level == LogLevel.Debug) return;
            System.Console.Out.WriteLine($"[{level}:{SourceName}] {data}");
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
