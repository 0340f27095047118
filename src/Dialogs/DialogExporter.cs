/*
 * The plain COLLADA export options: loads OptionsExporter from the registry, offers the file path
 * (Browse opens a save-file dialog seeded with the offered folder and name) and the few options a
 * user needs. OK saves them and returns them; Cancel returns null and saves nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ElraLor.Abstractions.Registry;

namespace ElraLor.LiveSync.Revit.Dialogs;

public partial class DialogExporter : Form
{
    private readonly IRegistryProvider _registryProvider;
    private readonly OptionsConfiguration _configuration;
    private readonly OptionsExporter _options;
    private string _fileName = string.Empty;
    private string _lastDir = string.Empty;

    public DialogExporter(IRegistryProvider registryProvider, OptionsConfiguration configuration)
    {
        _registryProvider = registryProvider;
        _configuration = configuration;
        _options = new OptionsExporter();
    }

    public OptionsExporter? InitializeAndShow(string? fileName, string? lastDir)
    {
        InitializeComponent();

        _options.LoadFromRegistry(_registryProvider, _configuration);
        _fileName = fileName ?? string.Empty;
        _lastDir = lastDir ?? string.Empty;

        FilePath.Text = Path.Combine(_lastDir, _fileName);
        InsertionPoint.SelectedIndex = _options.InsertionPoint;
        ExportLights.Checked = _options.ExportLights;
        CollectTextures.Checked = _options.CollectTextures;

        return ShowDialog() == DialogResult.OK ? _options : null;
    }

    private void buttonBrowse_Click( object? sender, EventArgs e )
    {
        using var dialog = new SaveFileDialog { Filter = "COLLADA file (*.dae)|*.dae", DefaultExt = "dae", InitialDirectory = _lastDir, FileName = _fileName };
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            FilePath.Text = dialog.FileName;
        }
    }

    private void buttonOK_Click( object? sender, EventArgs e )
    {
        _options.FilePath = FilePath.Text;
        _options.InsertionPoint = InsertionPoint.SelectedIndex;
        _options.ExportLights = ExportLights.Checked;
        _options.CollectTextures = CollectTextures.Checked;

        _options.SaveToRegistry(_registryProvider, _configuration);
    }
}
