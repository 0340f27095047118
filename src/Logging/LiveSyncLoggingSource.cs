/*
 * Routes messages from the LiveSyncNET engine's static Logger into a Microsoft logger under the
 * category "LSE". StartLogging installs the handler and limits the engine to warnings and above.
 */
namespace ElraLor.LiveSync.Revit.Logging
{
	using LiveSyncNET;
	using Microsoft.Extensions.Logging;
	using System;

	public class LiveSyncLoggingSource
	{
		private readonly ILogger logger;

		public LiveSyncLoggingSource(ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger("LSE");
		}

		public void StartLogging()
		{
			Logger.ConsoleHandler = ConsoleHandler;
			Logger.Level = LoggerLevel.WARNING;
		}

		private void ConsoleHandler(string message, LoggerLevel level)
		{
			try {
				logger.Log(GetLogLevel(level), message);
			}
			catch (AggregateException ex) when (ex.InnerExceptions is not null and [ObjectDisposedException]) {
			}
			catch (Exception ex) {
				// Any other failure goes to the console instead of propagating back into the
				// engine.
				Console.WriteLine($"Exception during LSE logging: {ex}");
			}
		}

		/// <summary>
		/// Unknown engine levels fall back to Information rather than throwing.
		/// </summary>
		private static LogLevel GetLogLevel(LoggerLevel level) => level switch {
			LoggerLevel.DEBUG_MINIMAL => LogLevel.Information,
			LoggerLevel.DEBUG_STANDARD => LogLevel.Information,
			LoggerLevel.ERROR => LogLevel.Error,
			LoggerLevel.WARNING => LogLevel.Warning,
			LoggerLevel.INFO => LogLevel.Information,
			LoggerLevel.DEBUG_VERBOSE => LogLevel.Trace,
			_ => LogLevel.Information
		};
	}
}
