/*
 * The example's stand-in for the add-in's ribbon UI (WPF does not run under Mono): prints every
 * message and state it is given and answers each question as the README says.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Registry;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.Example
{
    /// <summary>
    /// Each message method prints one line through Print, and each question method prints its fixed
    /// answer and returns it without waiting for input.
    /// </summary>
    public class ConsoleRevitLiveUi : IRevitLiveUi, IDriverIssueDisplayHandler
    {
        /// <summary>
        /// The registry provider and options configuration are used only by ShowOptionsExporter, to
        /// load the stored export options.
        /// </summary>
        private readonly IRegistryProvider registryProvider;
        private readonly OptionsConfiguration optionsConfiguration;

        public ConsoleRevitLiveUi(IRegistryProvider registryProvider, OptionsConfiguration optionsConfiguration)
        {
            this.registryProvider = registryProvider;
            this.optionsConfiguration = optionsConfiguration;
        }

        /// <summary>
        /// Holds the last state passed to Update, or DynamicRevitUiState.Default if Update has not
        /// been called yet.
        /// </summary>
        public DynamicRevitUiState State { get; private set; } = DynamicRevitUiState.Default;

        /// <summary>
        /// Spinner output also goes through this method, so overriding it redirects all of this
        /// class's output.
        /// </summary>
        protected virtual void Print(string message) => Console.WriteLine("[ui] " + message);

        public void OnShutdown(UIControlledApplication revitApp) => Print(nameof(OnShutdown));
        public void ShowConnectionExist(string fileName) => Print($"{nameof(ShowConnectionExist)}: {fileName}");
        public void ShowSaveFirst() => Print(nameof(ShowSaveFirst));
        public void ShowSelectView() => Print(nameof(ShowSelectView));
        public void ShowSelectViewExport() => Print(nameof(ShowSelectViewExport));
        public void ShowHosts() => Print(nameof(ShowHosts));
        public void ShowLumionRestart() => Print(nameof(ShowLumionRestart));
        public void ShowAxogramStartFailed() => Print(nameof(ShowAxogramStartFailed));
        /// <summary>
        /// Reads doc.Title and ex.Message directly, so a null doc or ex throws here.
        /// </summary>
        public void ShowInitialExportFailed(Document doc, Exception ex) => Print($"{nameof(ShowInitialExportFailed)}: {doc.Title}: {ex.Message}");

        /// <summary>
        /// Always answers No by returning false; a subclass can override it to answer otherwise.
        /// </summary>
        public virtual bool ShowLumionNeedNewerVersion()
        {
            Print($"{nameof(ShowLumionNeedNewerVersion)} -> No");
            return false;
        }

        public virtual bool ShowLumionStart()
        {
            Print($"{nameof(ShowLumionStart)} -> OK");
            return true;
        }

        /// <summary>
        /// Always answers Yes; the printed line includes the title from validation.GetErrorTitle().
        /// </summary>
        public virtual GpuValidationUserChoice ShowDriverIssueDialog(IGpuValidationResult validation)
        {
            Print($"{nameof(ShowDriverIssueDialog)}: {validation.GetErrorTitle()} -> Yes");
            return GpuValidationUserChoice.Yes;
        }

        public void Update(DynamicRevitUiState state)
        {
            State = state;
            // For example, sync disabled and unavailable prints "camera sync off (unavailable)";
            // the suffix appears only when CameraSyncAvailable is false.
            Print($"State: {state.State}, camera sync {(state.CameraSyncEnabled ? "on" : "off")}{(state.CameraSyncAvailable ? "" : " (unavailable)")}");
        }

        /// <summary>
        /// The advanced flag only changes the printed line; the stored options are loaded, then
        /// FilePath becomes lastDir combined with fileName ("C:\out" and "m.dae" give
        /// "C:\out\m.dae"), and nothing is saved back.
        /// </summary>
        public OptionsExporter ShowOptionsExporter(bool advanced, string fileName, string lastDir)
        {
            var options = new OptionsExporter();
            options.LoadFromRegistry(registryProvider, optionsConfiguration);
            options.FilePath = Path.Combine(lastDir, fileName);
            Print($"{nameof(ShowOptionsExporter)}{(advanced ? " (advanced)" : "")} -> {options.FilePath}");
            return options;
        }

        /// <summary>
        /// Each call returns a new spinner bound to this UI; its messages and its Dispose only
        /// print.
        /// </summary>
        public ISpinnerWindow ShowSpinnerWindow() => new ConsoleSpinner(this);

        private sealed class ConsoleSpinner : ISpinnerWindow
        {
            private readonly ConsoleRevitLiveUi ui;

            public ConsoleSpinner(ConsoleRevitLiveUi ui) => this.ui = ui;

            public void SetMessage(string message) => ui.Print("Spinner: " + message);

            public void Dispose() => ui.Print("Spinner closed");
        }
    }
}
