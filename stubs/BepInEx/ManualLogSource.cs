// 替身（stand-in）：BepInEx 的日志（ManualLogSource/Logger）。不是真品，只有本插件调用到的成员。
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data) => Logger.Raise(new LogEventArgs(data, level, this));

        public void LogError(object data) => Log(LogLevel.Error, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogMessage(object data) => Log(LogLevel.Message, data);

        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }

        public LogLevel Level { get; }

        public ManualLogSource Source { get; }

        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public static class Logger
    {
        // 宿主订阅它来读日志：每条日志一次。
        public static event EventHandler<LogEventArgs> LogEvent;

        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

        /// <summary>
        /// All sources feed this one static event; in BepInEx each source raises its own LogEvent,
        /// and Logger passes it on to the registered ILogListener objects.
        /// </summary>
        internal static void Raise(LogEventArgs args) => LogEvent?.Invoke(args.Source, args);
    }
}
