/*
 * Writes a text into the status bar of Revit's main window.
 */
using Windows.Win32;
using Windows.Win32.Foundation;

namespace ElraLor.LiveSync.Revit
{
    public class RevitWindowUtility
    {
        private readonly RevitMainWindow mainWindow;

        public RevitWindowUtility(RevitMainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        public void SetStatusText(string text)
        {
            var statusBar = PInvoke.FindWindowEx((HWND)mainWindow.MainWindowHandle, HWND.Null, "msctls_statusbar32", null);
            if (statusBar != HWND.Null)
            {
                PInvoke.SetWindowText(statusBar, text);
            }
        }
    }
}
