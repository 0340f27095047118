/*
 * Writes log lines to one file per provider instance, created under the temp path with a name
 * built from the prefix, the start time and the process id. Every logger from a provider shares
 * its StreamWriter and its lock, so lines from different categories and threads never interleave.
 * Loggers are cached per category name, and each captures the scope provider current at creation,
 * so SetScopeProvider must run before CreateLogger for scopes to work.
 */
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Logging
{
	using ElraLor.Abstractions.Files;
	using System.Collections.Concurrent;
	using System.Diagnostics;
	using System;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Path is a subfolder below a fixed folder in the temp path; FilePrefix starts each file name.
	/// </summary>
	public class LogFileConfiguration
	{
		public required string Path { get; init; }
		public required string FilePrefix { get; init; }
	}

	public class FileLoggerProvider : ILoggerProvider, ISupportExternalScope
	{
		private IExternalScopeProvider scopeProvider;
		private readonly StreamWriter file;
		private readonly ConcurrentDictionary<string, FileLogger> loggers = new ConcurrentDictionary<string, FileLogger>();
		private readonly object lockObject = new object();

		public FileLoggerProvider(IFileProvider fileProvider, LogFileConfiguration configuration)
		{
			var basePath = Path.Combine(TempPath.GetRealTempPath(), "Act-3D", configuration.Path);
			var currentPid = Process.GetCurrentProcess().Id;
			var fileName = $"{configuration.FilePrefix}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{currentPid}.log";
			// The directory is created first, because the file stream below needs it to exist.
			fileProvider.GetDirectoryContents(basePath).Create();
			var fileInfo = fileProvider.GetFileInfo(Path.Combine(basePath, fileName));
			// CreateNew throws if the file already exists, which takes the same prefix, second and
			// process id.
			file = new StreamWriter(fileInfo.CreateWriteStream(FileMode.CreateNew));
			// Each line reaches the file as soon as it is written, so nothing is lost if the
			// process ends without Dispose.
			file.AutoFlush = true;
		}

		public void Dispose() => file.Close();

		public ILogger CreateLogger(string categoryName)
		{
			// The first call for a name creates its logger; later calls return that same instance.
			return loggers.GetOrAdd(categoryName, name => new FileLogger(name, scopeProvider, file, lockObject));
		}

		public void SetScopeProvider(IExternalScopeProvider scopeProvider)
		{
			this.scopeProvider = scopeProvider;
		}
	}

	public class FileLogger : ILogger
	{
		private readonly string name;
		private readonly IExternalScopeProvider scopeProvider;
		private readonly TextWriter writer;
		private readonly object lockObject;

		public FileLogger(string name, IExternalScopeProvider scopeProvider, TextWriter writer, object lockObject)
		{
			this.name = name;
			this.scopeProvider = scopeProvider;
			this.writer = writer;
			this.lockObject = lockObject;
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
		{
			var timestamp = DateTimeOffset.Now;
			var threadName = GetCurrentThreadName();
			var message = formatter(state, exception);
			// The line holds the round-trip timestamp, the thread, a four-letter level, the
			// category, the event id and the message; an exception follows on its own line.
			var line = $"{timestamp:O} [{threadName}] {GetLogLevelString(logLevel)}: {name}[{eventId}] {message}";
			if (exception is not null) {
				line = $"{line}{Environment.NewLine}{exception}";
			}

			// The lock is shared with every logger of the provider, since they all write to one
			// writer.
			lock (lockObject) {
				writer.WriteLine(line);
			}
		}

		/// <summary>
		/// Every level is reported enabled, so filtering is left to the logging framework's rules.
		/// </summary>
		public bool IsEnabled(LogLevel logLevel) => true;

		/// <summary>
		/// Returns null when no scope provider was set before this logger was created.
		/// </summary>
		public IDisposable BeginScope<TState>(TState state) => scopeProvider?.Push(state);

		private string GetCurrentThreadName()
		{
			var thread = System.Threading.Thread.CurrentThread;
			// Unnamed threads are shown by their managed id.
			return thread.Name ?? thread.ManagedThreadId.ToString();
		}

		private static string GetLogLevelString(LogLevel logLevel) => logLevel switch {
			LogLevel.Trace => "trce",
			LogLevel.Debug => "dbug",
			LogLevel.Information => "info",
			LogLevel.Warning => "warn",
			LogLevel.Error => "fail",
			LogLevel.Critical => "crit",
			_ => throw new ArgumentOutOfRangeException(nameof(logLevel))
		};
	}
}
