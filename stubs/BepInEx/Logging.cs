// Stand-in for BepInEx's logging (BepInEx.Logging) under the stand-in host: each source writes
// "[Level  :Source] text" lines to the console and keeps the newest lines for the host to show.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = Fatal | Error | Warning | Message | Info | Debug }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
    }

    public interface ILogSource
    {
        event EventHandler<LogEventArgs> LogEvent;
    }

    public class ManualLogSource : ILogSource
    {
        const int Keep = 50;
        readonly List<string> m_lines = new List<string>();
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            string name = level == LogLevel.None ? "None" : ((LogLevel)(1 << LowestBit((int)level))).ToString();
            string line = $"[{name,-7}:{SourceName}] {data}";
            Add(m_lines, line);
            Logger.Add(line);
            Console.WriteLine(line);
            LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        }
        static int LowestBit(int v) { int i = 0; while (i < 31 && (v & (1 << i)) == 0) i++; return i; }
        internal static void Add(List<string> list, string line) { list.Add(line); if (list.Count > Keep) list.RemoveRange(0, list.Count - Keep); }

        /// <summary>
        /// Only the warning and info helpers exist here, unlike BepInEx's ManualLogSource, which
        /// also has LogFatal, LogError, LogMessage and LogDebug.
        /// </summary>
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        static readonly List<string> s_lines = new List<string>();
        public static ICollection<ILogSource> Sources { get; } = new List<ILogSource>();
        // Stand-in: the newest log lines of every source (at most 50), oldest first.
        public static IReadOnlyList<string> RecentLines => s_lines;
        internal static void Add(string line) => ManualLogSource.Add(s_lines, line);

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }
    }
}
