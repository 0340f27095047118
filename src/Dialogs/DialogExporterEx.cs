/*
 * The advanced COLLADA export options: loads OptionsExporter from the registry, offers the file path
 * (Browse opens a save-file dialog seeded with the offered folder and name) and all of OptionsExporter's
 * options. OK saves them and returns them; Cancel returns null and saves nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ElraLor.Abstractions.Registry;

namespace ElraLor.LiveSync.Revit.Dialogs;

public partial class DialogExporterEx : Form
{
    private readonly IRegistryProvider _registryProvider;
    private readonly OptionsConfiguration _configuration;
    private readonly OptionsExporter _options;
    /// <summary>
    /// Kept only to seed the Browse dialog; the name and folder a user picks there reach FilePath
    /// but are not stored back into these fields.
    /// </summary>
    private string _fileName = string.Empty;
    private string _lastDir = string.Empty;

    public DialogExporterEx(IRegistryProvider registryProvider, OptionsConfiguration configuration)
    {
        _registryProvider = registryProvider;
        _configuration = configuration;
        _options = new OptionsExporter();
    }

    /// <summary>
    /// Controls are created here rather than in the constructor, so this must be the first call.
    /// The same _options instance is returned on OK, after buttonOK_Click has copied the controls
    /// back into it and saved it.
    /// </summary>
    public OptionsExporter? InitializeAndShow(string? fileName, string? lastDir)
    {
        InitializeComponent();

        _options.LoadFromRegistry(_registryProvider, _configuration);
        _fileName = fileName ?? string.Empty;
        _lastDir = lastDir ?? string.Empty;

        // With both parts empty the box starts empty; with folder "out" and name "a.dae" it shows
        // out\a.dae.
        FilePath.Text = Path.Combine(_lastDir, _fileName);
        // The stored index must be -1 or a valid item index, or the combo box throws
        // ArgumentOutOfRangeException.
        InsertionPoint.SelectedIndex = _options.InsertionPoint;
        SkipInteriorDetails.Checked = _options.SkipInteriorDetails;
        ExportNodes.Checked = _options.ExportNodes;
        ExportLights.Checked = _options.ExportLights;
        ExportFaces.Checked = _options.ExportFaces;
        ExportEdges.Checked = _options.ExportEdges;
        CollectTextures.Checked = _options.CollectTextures;
        EmbedTextures.Checked = _options.EmbedTextures;
        StrictMode.Checked = _options.StrictMode;

        // Only an OK result returns the options; any other result, such as closing the window,
        // gives null.
        return ShowDialog() == DialogResult.OK ? _options : null;
    }

    private void buttonBrowse_Click( object? sender, EventArgs e )
    {
        // Seeded from the values passed to InitializeAndShow, not from whatever the user has typed
        // into FilePath.
        using var dialog = new SaveFileDialog { Filter = "COLLADA file (*.dae)|*.dae", DefaultExt = "dae", InitialDirectory = _lastDir, FileName = _fileName };
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            FilePath.Text = dialog.FileName;
        }
    }

    private void buttonOK_Click( object? sender, EventArgs e )
    {
        // The path text is taken as typed, with no check that it exists or ends in .dae.
        _options.FilePath = FilePath.Text;
        _options.InsertionPoint = InsertionPoint.SelectedIndex;
        _options.SkipInteriorDetails = SkipInteriorDetails.Checked;
        _options.ExportNodes = ExportNodes.Checked;
        _options.ExportLights = ExportLights.Checked;
        _options.ExportFaces = ExportFaces.Checked;
        _options.ExportEdges = ExportEdges.Checked;
        _options.CollectTextures = CollectTextures.Checked;
        _options.EmbedTextures = EmbedTextures.Checked;
        _options.StrictMode = StrictMode.Checked;

        // Saving happens in the click handler, before the dialog closes and returns.
        _options.SaveToRegistry(_registryProvider, _configuration);
    }
}
