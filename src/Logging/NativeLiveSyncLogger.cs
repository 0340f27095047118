/*
 * Adapts ILiveSyncLogger calls to a typed Microsoft logger by translating each engine level to the
 * matching LogLevel.
 */
namespace ElraLor.LiveSync.Revit.Logging
{
	using LiveSyncEngine;
	using Microsoft.Extensions.Logging;
	using System;

	public class NativeLiveSyncLogger : ILiveSyncLogger
	{
		private readonly ILogger<NativeLiveSyncLogger> logger;

		public NativeLiveSyncLogger(ILogger<NativeLiveSyncLogger> logger)
		{
			this.logger = logger;
		}

		public void Log(ILiveSyncLogger.LevelEnum level, string message)
		{
			logger.Log(ToLogLevel(level), message);
		}

		/// <summary>
		/// NONE maps to LogLevel.None and DEBUG_STANDARD to Debug; an undefined enum value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static LogLevel ToLogLevel(ILiveSyncLogger.LevelEnum level) => level switch {
			ILiveSyncLogger.LevelEnum.TRACE => LogLevel.Trace,
			ILiveSyncLogger.LevelEnum.DEBUG_STANDARD => LogLevel.Debug,
			ILiveSyncLogger.LevelEnum.INFO => LogLevel.Information,
			ILiveSyncLogger.LevelEnum.WARNING => LogLevel.Warning,
			ILiveSyncLogger.LevelEnum.ERROR => LogLevel.Error,
			ILiveSyncLogger.LevelEnum.FATAL => LogLevel.Critical,
			ILiveSyncLogger.LevelEnum.NONE => LogLevel.None,
			_ => throw new ArgumentOutOfRangeException(nameof(level), level, null)
		};
	}
}
