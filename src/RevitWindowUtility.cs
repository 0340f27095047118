/*
 * Writes a text into the status bar of Revit's main window, and into the log.
 */
using Microsoft.Extensions.Logging;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace ElraLor.LiveSync.Revit
{
    public class RevitWindowUtility
    {
        private readonly RevitMainWindow mainWindow;
        private readonly ILogger<RevitWindowUtility> logger;

        public RevitWindowUtility(RevitMainWindow mainWindow, ILogger<RevitWindowUtility> logger)
        {
            this.mainWindow = mainWindow;
            this.logger = logger;
        }

        public void SetStatusText(string text)
        {
            logger.LogInformation("Status: {Text}", text);
            // Searches the main window's children for the common-controls status bar class. The
            // text has already been logged even when no status bar is found.
            var statusBar = PInvoke.FindWindowEx((HWND)mainWindow.MainWindowHandle, HWND.Null, "msctls_statusbar32", null);
            if (statusBar != HWND.Null)
            {
                PInvoke.SetWindowText(statusBar, text);
            }
        }
    }
}
