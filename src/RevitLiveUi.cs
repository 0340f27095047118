/*
 * Builds a Revit ribbon tab with LiveSync, Lumion View, Export and Axogram panels, keeps their
 * buttons in step with the sync state, and shows the message boxes, option dialogs and spinner
 * window that callers ask for. The constructor creates panels according to UiConfiguration, keeps
 * the optional PushButtons in fields and renders them once. Later Update stores a new
 * DynamicRevitUiState and re-applies enable flags, captions, icons and tooltips. A theme handler
 * registered in the constructor re-renders icons when Revit's theme changes, and OnShutdown
 * removes it. Derived classes choose which command and availability classes the buttons launch.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Dialogs;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Properties;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using LiveSyncNET;
using Windows.Win32;
using Windows.Win32.Graphics.Gdi;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;

// ReSharper disable LocalizableElement

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Abstract because derived classes must supply the concrete command types that Revit instantiates.
/// The class also serves as the driver-issue dialog handler, so GPU validation prompts go through
/// the same UI object.
/// </summary>
public abstract class RevitLiveUi : IRevitLiveUi, IDriverIssueDisplayHandler
{
    /// <summary>
    /// Passed to the exporter option dialogs and not used otherwise here.
    /// </summary>
    private readonly IRegistryProvider registryProvider;
    /// <summary>
    /// Supplies the build version shown in the titles of the About tooltips.
    /// </summary>
    private readonly LumionVersionInformation lumionVersion;
    /// <summary>
    /// Supplies the support URL that every tooltip attaches as contextual help.
    /// </summary>
    private readonly EndPoints endPoints;
    /// <summary>
    /// Its window handle becomes the owner of the spinner window.
    /// </summary>
    private readonly RevitMainWindow revitMainWindow;
    private readonly OptionsConfiguration optionsConfiguration;
    /// <summary>
    /// Its flags decide which panels exist and which camera tooltip texts apply, and it supplies
    /// the ribbon tab name.
    /// </summary>
    private readonly UiConfiguration configuration;

    /// <summary>
    /// Every button field is nullable because it is only assigned when its panel's configuration
    /// flag is set. Every later access therefore checks for null first.
    /// </summary>
    private readonly PushButton? buttonStart;
    private readonly PushButton? buttonStartAxogram;
    private readonly PushButton? buttonStop;
    private readonly PushButton? buttonStopAxogram;
    private readonly PushButton? buttonSettings;
    /// <summary>
    /// There are two camera-sync buttons, one per panel. Both bind to the same command and are
    /// refreshed by the same routine.
    /// </summary>
    private readonly PushButton? buttonCameraSync;
    private readonly PushButton? buttonCameraSyncAxogram;
    private readonly PushButton? buttonStatus;
    private readonly PushButton? buttonExport;
    private readonly PushButton? buttonStartLumionView;

    /// <summary>
    /// Holds the theme that the icons were last rendered for. CheckTheme compares against it so
    /// icons are only rebuilt on a real change.
    /// </summary>
    private UITheme currentTheme;

    /// <summary>
    /// Adapts the concrete SpinnerWindow to ISpinnerWindow so callers can update the text and close
    /// the window without seeing its type.
    /// </summary>
    private sealed class SpinnerWindowImpl : ISpinnerWindow
    {
        private readonly SpinnerWindow window;

        public SpinnerWindowImpl(SpinnerWindow window)
        {
            this.window = window;
        }

        /// <summary>
        /// Disposing the wrapper disposes the window it owns, so callers close the spinner by
        /// disposing what ShowSpinnerWindow returned.
        /// </summary>
        public void Dispose()
        {
            window.Dispose();
        }

        public void SetMessage(string message)
        {
            window.Message = message;
        }
    }

    /// <summary>
    /// Returns the class Revit should load for the command whose handler type is THandler.
    /// AddButton binds to it through the type's assembly location and full name.
    /// </summary>
    protected abstract Type GetCommandClass<THandler>()
        where THandler : IExternalCommandHandler;

    /// <summary>
    /// Supplies the availability class that AddButton attaches to every button the class creates.
    /// </summary>
    protected abstract Type GetCommandAvailabilityClass();

    /// <summary>
    /// Starts as the default state so the first UpdateDynamicButtons call in the constructor has
    /// something to render. The switch treats anything unrecognised as Stop.
    /// </summary>
    private DynamicRevitUiState state = DynamicRevitUiState.Default;

    /// <summary>
    /// Fields that are never created stay null. For example, with CreateLiveSyncUi false and
    /// CreateAxogramUi true, only the Axogram panel exists, and every LiveSync button field stays
    /// null.
    /// </summary>
    public RevitLiveUi(
        UIControlledApplication revitApp,
        IRegistryProvider registryProvider,
        LumionVersionInformation lumionVersion,
        EndPoints endPoints,
        RevitMainWindow revitMainWindow,
        OptionsConfiguration optionsConfiguration,
        UiConfiguration configuration)
    {
        this.registryProvider = registryProvider;
        this.lumionVersion = lumionVersion;
        this.endPoints = endPoints;
        this.revitMainWindow = revitMainWindow;
        this.optionsConfiguration = optionsConfiguration;
        this.configuration = configuration;

        // Runs before any button is added, so the initial icons already use the current light or
        // dark set.
        this.ApplyTheme(revitApp);

        // The tab must exist before panels can be created on it under the same name.
        revitApp.CreateRibbonTab(configuration.RibbonTabName);

        if (this.configuration.CreateLiveSyncUi)
        {
            RibbonPanel ribbonPanelLiveSync = revitApp.CreateRibbonPanel(configuration.RibbonTabName, "LiveSync");
            this.AddButtonAboutLiveSync(ribbonPanelLiveSync);
            // Separates the About button from the action buttons in the panel.
            AddSeparator(ribbonPanelLiveSync);
            this.buttonStart = this.AddButtonLiveSyncStart(ribbonPanelLiveSync);
            this.buttonStop = this.AddButtonLiveSyncStop(ribbonPanelLiveSync);
            this.buttonCameraSync = this.AddButtonCameraSync(ribbonPanelLiveSync);
            this.buttonStatus = this.AddButtonStatus(ribbonPanelLiveSync);
            this.buttonSettings = this.AddButtonSettings(ribbonPanelLiveSync);

            RibbonPanel ribbonPanelLumionView = revitApp.CreateRibbonPanel(configuration.RibbonTabName, "Lumion View");
            this.AddButtonAboutLumionView(ribbonPanelLumionView);
            AddSeparator(ribbonPanelLumionView);
            this.buttonStartLumionView = this.AddButtonLumionViewStart(ribbonPanelLumionView);

            RibbonPanel ribbonPanelExport = revitApp.CreateRibbonPanel(configuration.RibbonTabName, "Export");
            this.buttonExport = this.AddButtonExport(ribbonPanelExport);
        }

        if (this.configuration.CreateAxogramUi)
        {
            RibbonPanel ribbonPanelAxogram = revitApp.CreateRibbonPanel(configuration.RibbonTabName, "Axogram");
            this.AddButtonAboutAxogram(ribbonPanelAxogram);
            AddSeparator(ribbonPanelAxogram);
            this.buttonStartAxogram = this.AddButtonAxogramStart(ribbonPanelAxogram);
            this.buttonStopAxogram = this.AddButtonAxogramStop(ribbonPanelAxogram);
            // The same helper and button name as in the LiveSync panel are used here. Names repeat
            // only across different panels.
            this.buttonCameraSyncAxogram = this.AddButtonCameraSync(ribbonPanelAxogram);
        }

        // Gives the state-dependent buttons their first captions, icons and enable flags.
        this.UpdateDynamicButtons();

        // Uses the underlying Autodesk.Windows ribbon objects, which the Revit UI API does not
        // expose, to hide captions and lay buttons out horizontally. It runs after every panel has
        // been added so it covers all of them.
        foreach (Autodesk.Windows.RibbonPanel panel in Autodesk.Windows.ComponentManager.Ribbon.FindTab(configuration.RibbonTabName).Panels)
        foreach (Autodesk.Windows.RibbonItem item in panel.Source.Items)
        {
            item.ShowText = false;
            if (item is Autodesk.Windows.RibbonButton button)
            {
                button.Orientation = Orientation.Horizontal;
            }
        }
    }

    /// <summary>
    /// Removes the theme handler registered in ApplyTheme, so Revit no longer calls into this
    /// object after shutdown.
    /// </summary>
    public void OnShutdown(UIControlledApplication revitApp)
    {
        RevitPolyfills.RemoveThemeChangedHandler(revitApp, this.CheckTheme);
    }

    /// <summary>
    /// Modal error box naming the file that another Revit instance is already syncing.
    /// </summary>
    public void ShowConnectionExist(string fileName)
    {
        MessageBox.Show("Cannot start the LiveSync connection.\n" +
            "\n" +
            "File \"" + fileName + "\" " +
            "is being used by another instance of Revit.\n" +
            "\n" +
            "Save the file with a different name or stop other connections.", "Lumion LiveSync - File already open", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public void ShowSaveFirst()
    {
        MessageBox.Show("Please save your project before starting Lumion LiveSync.",
            "Lumion LiveSync - Save project first", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public void ShowSelectView()
    {
        MessageBox.Show("Please select a 3D view before starting Lumion LiveSync.",
            "Lumion LiveSync - Select 3D view", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public void ShowSelectViewExport()
    {
        MessageBox.Show("Please select a 3D view to export.",
            "Lumion LiveSync - Select 3D view", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public void ShowHosts()
    {
        MessageBox.Show("LiveSync will not work on your computer.\n", "Lumion LiveSync - Host file hacked",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Returns true only when the user answers Yes. Closing the box or choosing No returns false.
    /// </summary>
    public bool ShowLumionNeedNewerVersion()
    {
        var result = MessageBox.Show(
            "You need to have Lumion 2023.0 or newer to start LiveSync.\n" +
            "Are you interested in learning more about the current version of Lumion?",
            "Lumion LiveSync - Newer Lumion version required",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);
        return result == DialogResult.Yes;
    }

    /// <summary>
    /// Returns true only for OK. Cancel or closing the box returns false.
    /// </summary>
    public bool ShowLumionStart()
    {
        var result = MessageBox.Show(
            "Lumion 2023.0 or newer is not running.\n" +
            "Would you like to start Lumion now?",
            "Lumion LiveSync - Lumion is not running",
            MessageBoxButtons.OKCancel,
            MessageBoxIcon.Question);
        return result == DialogResult.OK;
    }

    public void ShowLumionRestart()
    {
        MessageBox.Show("Lumion 2023.0 or newer is not running.\n" +
                                "Please close your current version and start Lumion 2023.0 or newer.",
            "Lumion LiveSync - Lumion is not running", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Passes a null caption, so the box shows without a title text.
    /// </summary>
    public void ShowAxogramStartFailed()
    {
        MessageBox.Show("Axogram was not started successfully", null, MessageBoxButtons.OK);
    }

    /// <summary>
    /// Maps the three-way answer onto GpuValidationUserChoice. Yes and No map directly; Cancel, or
    /// any other result such as closing the box, becomes Cancel.
    /// </summary>
    public GpuValidationUserChoice ShowDriverIssueDialog(IGpuValidationResult validation)
    {
        var errorTitle = validation.GetErrorTitle();
        var dialogResult = MessageBox.Show(validation.GenerateErrorText(), errorTitle,
            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        return dialogResult switch
        {
            DialogResult.Yes => GpuValidationUserChoice.Yes,
            DialogResult.No => GpuValidationUserChoice.No,
            _ => GpuValidationUserChoice.Cancel,
        };
    }

    /// <summary>
    /// Shows the document title and the exception message as a warning. It does not rethrow, so the
    /// caller decides how to continue.
    /// </summary>
    public void ShowInitialExportFailed(Document doc, Exception ex)
    {
        MessageBox.Show($"Error initializing document \"{doc.Title}\"\r\n" +
                                       $"Description: {ex.Message}",
            "Lumion LiveSync®", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Replaces the stored state and re-renders every state-dependent button. Captions, icons,
    /// tooltips and enable flags always follow the most recent call.
    /// </summary>
    public void Update(DynamicRevitUiState state)
    {
        this.state = state;
        this.UpdateDynamicButtons();
    }

    /// <summary>
    /// Chooses the extended or the simple exporter dialog. Both receive the same registry provider,
    /// options configuration, file name and last directory, and the result of the chosen dialog is
    /// returned unchanged.
    /// </summary>
    public OptionsExporter? ShowOptionsExporter(bool advanced, string? fileName, string? lastDir)
    {
        if (advanced)
        {
            var dialogAdvanced = new DialogExporterEx(registryProvider, optionsConfiguration);
            return dialogAdvanced.InitializeAndShow(fileName, lastDir);
        }
        else
        {
            var dialog = new DialogExporter(registryProvider, optionsConfiguration);
            return dialog.InitializeAndShow(fileName, lastDir);
        }
    }

    public ISpinnerWindow ShowSpinnerWindow()
    {
        // The main window handle is cast through long to ulong, the form the SpinnerWindow
        // constructor takes. The window is shown before the wrapper is returned, so it is already
        // visible when the caller gets it.
        var window = new SpinnerWindow((ulong)(long)revitMainWindow.MainWindowHandle);
        window.Show();
        return new SpinnerWindowImpl(window);
    }

    /// <summary>
    /// Re-applies icons only for buttons whose image never depends on the sync state. It is used on
    /// theme changes, together with UpdateDynamicButtons, which handles the state-dependent images.
    /// </summary>
    private void UpdateStaticButtons()
    {
        ButtonSetImage(this.buttonStop, IconType.StopLiveSync);
        ButtonSetImage(this.buttonStopAxogram, IconType.StopAxogram);
        ButtonSetImage(this.buttonSettings, IconType.Settings);
        ButtonSetImage(this.buttonExport, IconType.Export);
        ButtonSetImage(this.buttonStartLumionView, IconType.PlayLumionView);
    }

    /// <summary>
    /// A camera button is enabled only while playing (Play or PlayAxogram) and when camera sync is
    /// available. Its icon and tooltip then follow availability and the current sync flag. Example:
    /// in state Pause with available and enabled both true, the button is disabled, so Enabled is
    /// false and it shows the start icon rather than the stop icon.
    /// </summary>
    private void UpdateCameraButton(PushButton? button)
    {
        if (button is null) return;

        // The pattern "is A or B" binds tighter than &&, so this reads as (playing) && available.
        button.SetEnabled(this.state.State is LiveSyncState.Play or LiveSyncState.PlayAxogram &&
                                         this.state.CameraSyncAvailable);

        if (this.state.CameraSyncAvailable)
        {
            // Reads button.Enabled after SetEnabled above, so a disabled button never shows the
            // stop icon even when sync is flagged as enabled.
            if (this.state.CameraSyncEnabled && button.Enabled)
            {
                ButtonSetImage(button, IconType.CameraStop);
                ButtonSetToolTip(button, "Stop camera synchronization",
                    GetCameraStopString(), Resources.TTContentCameraStopEx);
            }
            else
            {
                ButtonSetImage(button, IconType.CameraSync);
                ButtonSetToolTip(button, "Start camera synchronization",
                    GetCameraStartString(), Resources.TTContentCameraStartEx);
            }
        }
        else
        {
            ButtonSetImage(button, IconType.CameraIdle);
            // When sync is unavailable, the non-perspective explanation is shown only while
            // playing. Otherwise the normal start tooltip is kept.
            if (this.state.State is LiveSyncState.Play or LiveSyncState.PlayAxogram)
            {
                ButtonSetToolTip(button, "Camera cannot be synchronized in a non-perspective view",
                    Resources.TTContentCameraIddle, Resources.TTContentCameraIddleEx);
            }
            else
            {
                ButtonSetToolTip(button, "Start camera synchronization",
                    GetCameraStartString(), Resources.TTContentCameraStartEx);
            }
        }
    }

    /// <summary>
    /// With the Axogram UI present, the camera tooltips use their Axogram wording, for both camera
    /// buttons alike.
    /// </summary>
    private string GetCameraStartString() => this.configuration.CreateAxogramUi
        ? Resources.TTContentCameraStartAxogram
        : Resources.TTContentCameraStart;

    private string GetCameraStopString() => this.configuration.CreateAxogramUi
        ? Resources.TTContentCameraStopAxogram
        : Resources.TTContentCameraStop;

    /// <summary>
    /// Camera buttons are refreshed first. The per-state method then overrides buttonCameraSync's
    /// enable flag, giving the same value it just computed for that state.
    /// </summary>
    private void UpdateDynamicButtons()
    {
        this.UpdateCameraButton(this.buttonCameraSync);
        this.UpdateCameraButton(this.buttonCameraSyncAxogram);

        switch (this.state.State)
        {
            case LiveSyncState.Play:
                this.SetButtonStatePlay();
                break;
            case LiveSyncState.Pause:
                this.SetButtonStatePause();
                break;
            case LiveSyncState.PlayAxogram:
                this.SetButtonStatePlayAxogram();
                break;
            case LiveSyncState.PauseAxogram:
                this.SetButtonStatePauseAxogram();
                break;
            case LiveSyncState.Stop:
            // Unknown enum values are handled like Stop, which re-enables the start and settings
            // buttons.
            default:
                this.SetButtonStateStop();
                break;
        }
    }

    /// <summary>
    /// While LiveSync plays, the start button turns into Pause, and Axogram start/stop and settings
    /// are locked. Only the LiveSync stop button stays available for ending the session.
    /// </summary>
    private void SetButtonStatePlay()
    {
        this.buttonStop?.SetEnabled(true);
        this.buttonStopAxogram?.SetEnabled(false);
        this.buttonSettings?.SetEnabled(false);
        this.buttonStartAxogram?.SetEnabled(false);
        this.buttonCameraSync?.SetEnabled(this.state.CameraSyncAvailable);
        if (this.buttonStart is not null) this.buttonStart.ItemText = "Pause";

        ButtonSetImage(this.buttonStart, IconType.Pause);
        ButtonSetToolTip(this.buttonStart, "Pause LiveSync", Resources.TTContentPause,
            Resources.TTContentPauseEx);
        ButtonSetImage(this.buttonStatus, IconType.StatusActive);
        ButtonSetToolTip(this.buttonStatus, "Status: LiveSync running",
            Resources.TTContentStatus, Resources.TTContentStatusEx);
    }

    /// <summary>
    /// Paused keeps Stop enabled and relabels the start button as Resume with the play icon. Camera
    /// sync is disabled because syncing needs an active session.
    /// </summary>
    private void SetButtonStatePause()
    {
        this.buttonStop?.SetEnabled(true);
        this.buttonStopAxogram?.SetEnabled(false);
        this.buttonSettings?.SetEnabled(false);
        this.buttonStartAxogram?.SetEnabled(false);
        this.buttonCameraSync?.SetEnabled(false);
        if (this.buttonStart is not null) this.buttonStart.ItemText = "Resume";

        ButtonSetImage(this.buttonStart, IconType.PlayLiveSync);
        ButtonSetToolTip(this.buttonStart, "Resume LiveSync", Resources.TTContentResume,
            Resources.TTContentResumeEx);
        ButtonSetImage(this.buttonStatus, IconType.StatusPaused);
        ButtonSetToolTip(this.buttonStatus, "Status: LiveSync paused",
            Resources.TTContentStatus, Resources.TTContentStatusEx);
    }

    /// <summary>
    /// Mirrors Play for the Axogram panel. The LiveSync start and stop buttons are disabled, so
    /// only the Axogram controls can change the session.
    /// </summary>
    private void SetButtonStatePlayAxogram()
    {
        this.buttonStop?.SetEnabled(false);
        this.buttonStopAxogram?.SetEnabled(true);
        this.buttonSettings?.SetEnabled(false);
        this.buttonStart?.SetEnabled(false);
        this.buttonCameraSync?.SetEnabled(this.state.CameraSyncAvailable);
        if (this.buttonStartAxogram is not null) this.buttonStartAxogram.ItemText = "Pause";

        ButtonSetImage(this.buttonStartAxogram, IconType.Pause);
        ButtonSetToolTip(this.buttonStartAxogram, "Pause Axogram", Resources.TTContentPauseAxogram,
            Resources.TTContentPauseEx);
        ButtonSetImage(this.buttonStatus, IconType.StatusActive);
        ButtonSetToolTip(this.buttonStatus, "Status: LiveSync Live running",
            Resources.TTContentStatus, Resources.TTContentStatusEx);
    }

    /// <summary>
    /// Mirrors Pause for Axogram. The Axogram start button becomes Resume, and only the Axogram
    /// stop button stays enabled.
    /// </summary>
    private void SetButtonStatePauseAxogram()
    {
        this.buttonStop?.SetEnabled(false);
        this.buttonStopAxogram?.SetEnabled(true);
        this.buttonSettings?.SetEnabled(false);
        this.buttonStart?.SetEnabled(false);
        this.buttonCameraSync?.SetEnabled(false);
        if (this.buttonStartAxogram is not null) this.buttonStartAxogram.ItemText = "Resume";

        ButtonSetImage(this.buttonStartAxogram, IconType.PlayAxogram);
        ButtonSetToolTip(this.buttonStartAxogram, "Resume Axogram", Resources.TTContentResumeAxogram,
            Resources.TTContentResumeEx);
        ButtonSetImage(this.buttonStatus, IconType.StatusPaused);
        ButtonSetToolTip(this.buttonStatus, "Status: LiveSync paused",
            Resources.TTContentStatus, Resources.TTContentStatusEx);
    }

    /// <summary>
    /// Idle state: both start buttons and settings are enabled, both stop buttons and camera sync
    /// are disabled, and captions return to Play / Play Axogram.
    /// </summary>
    private void SetButtonStateStop()
    {
        this.buttonStop?.SetEnabled(false);
        this.buttonStopAxogram?.SetEnabled(false);
        this.buttonSettings?.SetEnabled(true);
        this.buttonStart?.SetEnabled(true);
        this.buttonStartAxogram?.SetEnabled(true);
        this.buttonCameraSync?.SetEnabled(false);
        if (this.buttonStart is not null) this.buttonStart.ItemText = "Play";
        if (this.buttonStartAxogram is not null) this.buttonStartAxogram.ItemText = "Play Axogram";

        ButtonSetImage(this.buttonStart, IconType.PlayLiveSync);
        ButtonSetToolTip(this.buttonStart, "Start LiveSync", Resources.TTContentStart,
            Resources.TTContentStartEx);
        ButtonSetImage(this.buttonStartAxogram, IconType.PlayAxogram);
        ButtonSetToolTip(this.buttonStartAxogram, "Start Axogram", Resources.TTContentStartAxogram,
            Resources.TTContentStartEx);
        ButtonSetImage(this.buttonStatus, IconType.StatusInactive);
        ButtonSetToolTip(this.buttonStatus, "Status: LiveSync stopped",
            Resources.TTContentStatus, Resources.TTContentStatusEx);
    }

    /// <summary>
    /// The Conditional attribute removes every call to this method when DEBUG is not defined. The
    /// panel it creates holds a single button.
    /// </summary>
    [Conditional("DEBUG")]
    private void AddDebugPanel(
        UIControlledApplication revitApp,
        UiConfiguration configuration)
    {
        RibbonPanel ribbonPanel = revitApp.CreateRibbonPanel(configuration.RibbonTabName, "Debug");
        AddButton<CommandGenerateAssetPropertyNameConstants>(ribbonPanel, "AssetPropertyNames",
            "Generate AssetPropertyNameConstants.cs", IconType.Export);
    }

    /// <summary>
    /// Creates a PushButtonData that points Revit at the derived class's command type by assembly
    /// path and full name, with the shared availability class. It adds the button to the panel,
    /// sets its icon, and sets a tooltip only when a non-empty title is given.
    /// </summary>
    private PushButton AddButton<THandler>(
        RibbonPanel panel,
        string name,
        string text,
        IconType iconType = IconType.None,
        string? tooltipTitle = null,
        string? tooltipContent = null,
        string? tooltipContentExtra = null)
        where THandler : IExternalCommandHandler
    {
        var commandClass = GetCommandClass<THandler>();
        var pushButtonData = new PushButtonData(name, text, commandClass.Assembly.Location, commandClass.FullName)
        {
            AvailabilityClassName = this.GetCommandAvailabilityClass().FullName,
        };
        // AddItem returns the base RibbonItem. The cast holds because PushButtonData always yields
        // a PushButton.
        var button = (PushButton)panel.AddItem(pushButtonData);

        ButtonSetImage(button, iconType);
        if (!String.IsNullOrEmpty(tooltipTitle))
        {
            ButtonSetToolTip(button, tooltipTitle, tooltipContent, tooltipContentExtra);
        }

        return button;
    }

    /// <summary>
    /// The About tooltip title appends the assembly build version, so it shows the installed build
    /// at runtime.
    /// </summary>
    private void AddButtonAboutLiveSync(RibbonPanel panel)
    {
        this.AddButton<CommandAbout>(panel, "About", "LiveSync", IconType.AboutLiveSync,
            "About Lumion LiveSync for Autodesk® Revit® v" + this.lumionVersion.AssemblyBuildVersion,
            Resources.TTContentAbout, Resources.TTContentAboutEx);
    }

    private void AddButtonAboutLumionView(RibbonPanel panel)
    {
        this.AddButton<CommandLumionViewAdaption>(panel, "AboutLumionView", "Lumion View", IconType.AboutLumionView,
            "About Lumion View for Autodesk® Revit® v" + this.lumionVersion.AssemblyBuildVersion,
            Resources.TTContentAboutLumionView, Resources.TTContentAboutLumionViewEx);
    }

    private PushButton AddButtonLumionViewStart(RibbonPanel panel)
    {
        return this.AddButton<CommandStartLumionView>(panel, "Start", "Lumion View", IconType.PlayLumionView,
            "Start Lumion View", Resources.TTContentStartLumionView, Resources.TTContentStartEx);
    }

    private void AddButtonAboutAxogram(RibbonPanel panel)
    {
        this.AddButton<CommandAboutAxogram>(panel, "AboutAxogram", "Axogram", IconType.AboutAxogram,
            "About Axogram for Autodesk® Revit® v" + this.lumionVersion.AssemblyBuildVersion,
            Resources.TTContentAboutAxogram, Resources.TTContentAboutAxogramEx);
    }

    /// <summary>
    /// No icon or tooltip is set here. UpdateDynamicButtons provides them according to the state.
    /// </summary>
    private PushButton AddButtonLiveSyncStart(RibbonPanel panel)
    {
        return this.AddButton<CommandStart>(panel, "Start", "Start");
    }

    private PushButton AddButtonAxogramStart(RibbonPanel panel)
    {
        return this.AddButton<CommandStartAxogram>(panel, "Start", "Start");
    }

    private PushButton AddButtonLiveSyncStop(RibbonPanel panel)
    {
        return this.AddButton<CommandStop>(panel, "Stop", "Stop", IconType.StopLiveSync,
            "Stop LiveSync", Resources.TTContentStop, Resources.TTContentStopEx);
    }

    /// <summary>
    /// Reuses the LiveSync stop command for the Axogram panel, so both stop buttons run the same
    /// handler.
    /// </summary>
    private PushButton AddButtonAxogramStop(RibbonPanel panel)
    {
        return this.AddButton<CommandStop>(panel, "StopAxogram", "Stop", IconType.StopAxogram,
            "Stop Axogram", Resources.TTContentStopAxogram, Resources.TTContentStopEx);
    }

    private PushButton AddButtonCameraSync(RibbonPanel panel)
    {
        return this.AddButton<CommandCameraSync>(panel, "Camera Sync", "Camera Sync");
    }

    /// <summary>
    /// Bound to CommandEmpty, so the status button works only as an indicator with a state-driven
    /// icon and tooltip.
    /// </summary>
    private PushButton AddButtonStatus(RibbonPanel panel)
    {
        return this.AddButton<CommandEmpty>(panel, "Status", "Status");
    }

    private PushButton AddButtonSettings(RibbonPanel panel)
    {
        return this.AddButton<CommandSettings>(panel, "Settings", "Settings", IconType.Settings,
            "LiveSync Settings", Resources.TTContentSettings, Resources.TTContentSettingsEx);
    }

    private PushButton AddButtonExport(RibbonPanel panel)
    {
        return this.AddButton<CommandExport>(panel, "Export", "Save File", IconType.Export,
            "Export as COLLADA file", Resources.TTContentExport, Resources.TTContentExportEx);
    }

    /// <summary>
    /// Sets the large image from the theme-dependent icon and the small image only for icon types
    /// that have one. For IconType.None both lookups return null and the button keeps its images.
    /// </summary>
    private void ButtonSetImage(RibbonButton? button, IconType iconType)
    {
        if (button is null) return;

        Bitmap? bitmap = GetIconFor(iconType);
        if (bitmap is not null)
        {
            // GetHbitmap allocates a GDI bitmap that .NET does not free. DeleteObject in the
            // finally block releases it even if the conversion throws.
            IntPtr bmpPtr = bitmap.GetHbitmap();
            try
            {
                button.LargeImage = Imaging.CreateBitmapSourceFromHBitmap(
                    bmpPtr,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                PInvoke.DeleteObject((HGDIOBJ)bmpPtr);
            }
        }

        // Only the About icons have small variants, so most buttons never get their Image property
        // set here.
        Bitmap? bitmapSmall = GetSmallIconFor(iconType);
        if (bitmapSmall is not null)
        {
            IntPtr bmpPtr = bitmapSmall.GetHbitmap();
            try
            {
                button.Image = Imaging.CreateBitmapSourceFromHBitmap(
                    bmpPtr,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                PInvoke.DeleteObject((HGDIOBJ)bmpPtr);
            }
        }
    }

    /// <summary>
    /// Builds a rich tooltip on the underlying ribbon item when it can be reached. Empty content
    /// strings become null so those sections are left out. If the item cannot be reached, it falls
    /// back to a plain title-only tooltip.
    /// </summary>
    private void ButtonSetToolTip(RibbonItem? item, string title, string? content, string? contentEx)
    {
        if (item is null) return;
        var ribbonItem = ConvertRibbonItem(item);
        if (ribbonItem is not null)
        {
            ribbonItem.ToolTip = new Autodesk.Windows.RibbonToolTip
            {
                Title = title,
                Content = content == ""
                    ? null
                    : content,
                ExpandedContent = contentEx == ""
                    ? null
                    : contentEx,
            };
        }
        else
        {
            item.ToolTip = title;
        }
        // Every button that gets a tooltip also gets the support URL as contextual help.
        item.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, this.endPoints.UrlPluginSupport));
    }

    /// <summary>
    /// Reaches the wrapped Autodesk.Windows item by invoking the non-public getRibbonItem method
    /// through reflection. A missing method, a failed invoke or a result of another type all yield
    /// null.
    /// </summary>
    private static Autodesk.Windows.RibbonItem? ConvertRibbonItem(RibbonItem item)
    {
        try
        {
            return item.GetType().GetMethod("getRibbonItem", BindingFlags.NonPublic | BindingFlags.Instance)
                ?.Invoke(item, null) as Autodesk.Windows.RibbonItem;
        }
        catch (Exception)
        {
        }

        return null;
    }

    private static void AddSeparator(RibbonPanel panel)
    {
        panel.AddSeparator();
    }

    /// <summary>
    /// Records the theme first so CheckTheme has a baseline, then subscribes through RevitPolyfills
    /// for later changes.
    /// </summary>
    private void ApplyTheme(UIControlledApplication revitApp)
    {
        this.currentTheme = UIThemeManager.CurrentTheme;
        RevitPolyfills.AddThemeChangedHandler(revitApp, this.CheckTheme);
    }

    /// <summary>
    /// The early return skips re-rendering when the event fires with the theme unchanged. Both
    /// button groups are redrawn, because static icons also have dark variants.
    /// </summary>
    private void CheckTheme(object? sender, RevitAPIEventArgs args)
    {
        var theme = UIThemeManager.CurrentTheme;
        if (theme == this.currentTheme) return;
        this.currentTheme = theme;
        UpdateDynamicButtons();
        UpdateStaticButtons();
    }

    /// <summary>
    /// Any theme other than Dark uses the light icon set.
    /// </summary>
    private Bitmap? GetIconFor(IconType iconType)
    {
        return this.currentTheme != UITheme.Dark
            ? GetIconForLightMode(iconType)
            : GetIconForDarkMode(iconType);
    }

    /// <summary>
    /// Only the three About types map to a small icon; every other type returns null.
    /// </summary>
    private static Bitmap? GetSmallIconFor(IconType iconType)
    {
        return iconType switch
        {
            IconType.AboutLiveSync => Resources.AboutLiveSync_Small,
            IconType.AboutLumionView => Resources.AboutAxogram_Small,
            IconType.AboutAxogram => Resources.AboutAxogram_Small,
            _ => null,
        };
    }

    /// <summary>
    /// None deliberately returns null, so no image is applied. A value outside the enum throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static Bitmap? GetIconForLightMode(IconType iconType)
    {
        return iconType switch
        {
            IconType.None => null,
            IconType.StopLiveSync => Resources.StopLiveSync,
            IconType.StopAxogram => Resources.StopAxogram,
            IconType.PlayLiveSync => Resources.PlayLiveSync,
            IconType.PlayLumionView => Resources.PlayLumionView,
            IconType.PlayAxogram => Resources.PlayAxogram,
            IconType.Pause => Resources.Pause,
            IconType.Settings => Resources.Settings,
            IconType.StatusActive => Resources.StatusActive,
            IconType.StatusPaused => Resources.StatusPaused,
            IconType.StatusInactive => Resources.StatusInactive,
            IconType.CameraSync => Resources.CameraSync,
            IconType.CameraIdle => Resources.CameraIdle,
            IconType.CameraStop => Resources.CameraStop,
            IconType.AboutLiveSync => Resources.AboutLiveSync,
            IconType.AboutLumionView => Resources.AboutLumionView,
            IconType.AboutAxogram => Resources.AboutAxogram,
            IconType.Export => Resources.Export,
            _ => throw new ArgumentOutOfRangeException(nameof(iconType), iconType, null),
        };
    }

    /// <summary>
    /// Types without a dark variant, such as the status and About icons, fall through to the light
    /// set. For example, StatusActive in Dark resolves to the light StatusActive bitmap.
    /// </summary>
    private static Bitmap? GetIconForDarkMode(IconType iconType)
    {
        return iconType switch
        {
            IconType.StopLiveSync => Resources.StopLiveSync_DarkMode,
            IconType.StopAxogram => Resources.StopAxogram_DarkMode,
            IconType.PlayLiveSync => Resources.PlayLiveSync_DarkMode,
            IconType.PlayLumionView => Resources.PlayLumionView_DarkMode,
            IconType.PlayAxogram => Resources.PlayAxogram_DarkMode,
            IconType.Pause => Resources.Pause_DarkMode,
            IconType.Settings => Resources.Settings_DarkMode,
            IconType.CameraSync => Resources.CameraSync_DarkMode,
            IconType.CameraIdle => Resources.CameraIdle_DarkMode,
            IconType.CameraStop => Resources.CameraStop_DarkMode,
            IconType.Export => Resources.Export_DarkMode,
            _ => GetIconForLightMode(iconType),
        };
    }

    /// <summary>
    /// Private key for choosing resource bitmaps. Each member has an explicit value, and None = 0
    /// means no image.
    /// </summary>
    private enum IconType
    {
        None = 0,
        StopLiveSync = 1,
        StopAxogram = 2,
        PlayLiveSync = 3,
        PlayLumionView = 4,
        PlayAxogram = 5,
        Pause = 6,
        Settings = 7,
        StatusActive = 8,
        StatusPaused = 9,
        StatusInactive = 10,
        CameraSync = 11,
        CameraIdle = 12,
        CameraStop = 13,
        AboutLiveSync = 14,
        AboutLumionView = 15,
        AboutAxogram = 16,
        Export = 17,
    }
}
