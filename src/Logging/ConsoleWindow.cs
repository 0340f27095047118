/*
 * Opens a console window for the process only when it runs inside Revit, and reads or sets one
 * flag in that console's output mode.
 */
namespace ElraLor.LiveSync.Revit.Logging
{
	using Windows.Win32;
	using Windows.Win32.System.Console;
	using System.IO;
	using System.Diagnostics;
	using System;

	public static class ConsoleWindow
	{
		public static void OpenConsole()
		{
			// Any other host executable returns without allocating a console.
			if (!"revit.exe".Equals(Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName), StringComparison.OrdinalIgnoreCase)) {
				return;
			}

			PInvoke.AllocConsole();

			// force non-null console loggers
			var outWriterField = typeof(Console).GetField("_out", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			// Clearing the cached writer makes Console build a new one on next use, bound to the
			// console just allocated.
			outWriterField?.SetValue(null, null);

			var errorWriterField = typeof(Console).GetField("_error", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			errorWriterField?.SetValue(null, null);
		}

		public static void EnableColors()
		{
			using var stdOutput = PInvoke.GetStdHandle_SafeHandle(STD_HANDLE.STD_OUTPUT_HANDLE);
			// Existing mode bits are kept and one is added; if the mode can't be read, nothing
			// changes.
			if (PInvoke.GetConsoleMode(stdOutput, out var consoleMode)) {
				PInvoke.SetConsoleMode(stdOutput, consoleMode | CONSOLE_MODE.ENABLE_VIRTUAL_TERMINAL_PROCESSING);
			}
		}

		public static bool HasColorsEnabled()
		{
			using var stdOutput = PInvoke.GetStdHandle_SafeHandle(STD_HANDLE.STD_OUTPUT_HANDLE);
			// No console, or an unreadable mode, counts as disabled.
			if (!PInvoke.GetConsoleMode(stdOutput, out var consoleMode)) {
				return false;
			}

			return (consoleMode & CONSOLE_MODE.ENABLE_VIRTUAL_TERMINAL_PROCESSING) is not 0;
		}
	}
}
