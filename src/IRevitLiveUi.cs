/*
 * UI hooks that the live sync code calls to show messages, prompts and dialogs inside Revit. Two
 * prompts return a bool to the caller, ShowOptionsExporter returns exporter options, and Update
 * receives a new UI state.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit
{
    public interface IRevitLiveUi
    {
        void OnShutdown(UIControlledApplication revitApp);

        void ShowConnectionExist(string fileName);

        void ShowSaveFirst();

        void ShowSelectView();

        void ShowSelectViewExport();

        void ShowHosts();

        bool ShowLumionNeedNewerVersion();

        bool ShowLumionStart();

        void ShowLumionRestart();

        void ShowAxogramStartFailed();

        void ShowInitialExportFailed(Document doc, Exception ex);

        void Update(DynamicRevitUiState state);

        OptionsExporter ShowOptionsExporter(bool advanced, string fileName, string lastDir);

        /// <summary>
        /// The returned window is IDisposable, so the caller owns it and should dispose it when
        /// done.
        /// </summary>
        ISpinnerWindow ShowSpinnerWindow();
    }
}
