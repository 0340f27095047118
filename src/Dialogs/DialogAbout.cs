/*
 * A small modal about box: product line, the add-in's version and the support link, with OK.
 * The Lumion View and Axogram about boxes are this form with another product line.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace ElraLor.LiveSync.Revit.Dialogs;

public partial class DialogAbout : Form
{
    private readonly LumionVersionInformation _version;
    private readonly EndPoints _endPoints;
    private readonly string _product;

    public DialogAbout(LumionVersionInformation version, EndPoints endPoints)
        : this(version, endPoints, "Lumion LiveSync")
    {
    }

    protected DialogAbout(LumionVersionInformation version, EndPoints endPoints, string product)
    {
        _version = version;
        _endPoints = endPoints;
        _product = product;
    }

    public void InitializeAndShow()
    {
        InitializeComponent();

        Text = "About " + _product;
        labelProduct.Text = _product + " for Autodesk® Revit®";
        labelVersion.Text = "Version " + _version.AssemblyBuildVersion;
        linkSupport.Text = "Support: " + _endPoints.UrlPluginSupport.Split('?')[0];

        ShowDialog();
    }

    private void linkSupport_LinkClicked( object? sender, LinkLabelLinkClickedEventArgs e )
    {
        Process.Start(_endPoints.UrlPluginSupport);
    }
}
