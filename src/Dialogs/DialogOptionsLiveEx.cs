/*
 * Shows a modal settings form whose controls mirror an options object: InitializeAndShow builds
 * the controls, loads the options through the registry provider and configuration, copies them
 * into the controls and blocks in ShowDialog. Only the OK handler copies the controls back, saves
 * them and calls StopAllConnections on the sync manager; Cancel saves nothing.
 */
using System;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.LiveSync;
using System.Windows.Forms;

namespace ElraLor.LiveSync.Revit.Dialogs;

public partial class DialogOptionsLiveEx : Form
{
    private readonly IRegistryProvider _registryProvider;
    private readonly LiveSyncManager _liveSyncManager;
    private readonly OptionsConfiguration _configuration;
    private readonly OptionsLive _options;

    public DialogOptionsLiveEx(IRegistryProvider registryProvider, LiveSyncManager liveSyncManager, OptionsConfiguration configuration)
    {
        _registryProvider = registryProvider;
        _liveSyncManager = liveSyncManager;
        _configuration = configuration;
        _options = new OptionsLive();
    }

    public void InitializeAndShow()
    {
        // Controls are built here rather than in the constructor, so none of them exists before
        // this call.
        InitializeComponent();

        // load options from registry
        _options.LoadFromRegistry(_registryProvider, _configuration);

        // sync ui with options
        InsertionPoint.SelectedIndex = _options.InsertionPoint;
        CameraSyncOnStart.Checked = _options.CameraSyncOnStart;
        ExportFaces.Checked = _options.ExportFaces;
        ExportEdges.Checked = _options.ExportEdges;

        ShowDialog();
    }

    /// <summary>
    /// Runs before the form closes, because the OK button's DialogResult closes the dialog only
    /// after the click.
    /// </summary>
    private void buttonOK_Click( object? sender, EventArgs e )
    {
        // update options from ui
        _options.InsertionPoint = InsertionPoint.SelectedIndex;
        _options.CameraSyncOnStart = CameraSyncOnStart.Checked;
        _options.ExportFaces = ExportFaces.Checked;
        _options.ExportEdges = ExportEdges.Checked;

        // save options to registry
        _options.SaveToRegistry(_registryProvider, _configuration);

        // terminate any communication since options has changed
        _liveSyncManager.StopAllConnections(true);
    }
}
