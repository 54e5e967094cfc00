/*
 * Gives loggers a LogDebug that writes at Info level only when the DebugLogs setting exists and is
 * on.
 */
namespace SolviZo;

internal static class LoggerExtensions
{
	internal static void LogDebug(this BepInEx.Logging.ManualLogSource logger, string message)
	{
		if (SolviZoPlugin.DebugLogs != null && SolviZoPlugin.DebugLogs.Value)
			logger.LogInfo(message);
	}
}
