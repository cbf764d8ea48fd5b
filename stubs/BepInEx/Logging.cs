// Stand-in for BepInEx's logging (BepInEx.Logging): a log source writes "[Level:Source] text" lines to
// the console, where BepInEx's console and log file would get them.
using System;

namespace BepInEx.Logging {
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    public class ManualLogSource {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }

    public static class Logger {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
