/*
 * The plain settings form: the same flow as DialogOptionsLiveEx (load on show, save and stop all
 * sessions on OK, nothing on Cancel) with only the options a user needs.
 */
using System;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.LiveSync;
using System.Windows.Forms;

namespace ElraLor.LiveSync.Revit.Dialogs;

public partial class DialogOptionsLive : Form
{
    private readonly IRegistryProvider _registryProvider;
    private readonly LiveSyncManager _liveSyncManager;
    private readonly OptionsConfiguration _configuration;
    private readonly OptionsLive _options;

    public DialogOptionsLive(IRegistryProvider registryProvider, LiveSyncManager liveSyncManager, OptionsConfiguration configuration)
    {
        _registryProvider = registryProvider;
        _liveSyncManager = liveSyncManager;
        _configuration = configuration;
        _options = new OptionsLive();
    }

    public void InitializeAndShow()
    {
        InitializeComponent();

        _options.LoadFromRegistry(_registryProvider, _configuration);

        InsertionPoint.SelectedIndex = _options.InsertionPoint;
        CameraSyncOnStart.Checked = _options.CameraSyncOnStart;

        ShowDialog();
    }

    private void buttonOK_Click( object? sender, EventArgs e )
    {
        _options.InsertionPoint = InsertionPoint.SelectedIndex;
        _options.CameraSyncOnStart = CameraSyncOnStart.Checked;

        _options.SaveToRegistry(_registryProvider, _configuration);

        _liveSyncManager.StopAllConnections(true);
    }
}
