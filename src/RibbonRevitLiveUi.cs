/*
 * The ribbon UI Revit shows: every button runs the generic command class of its handler.
 */
using System;
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;

namespace ElraLor.LiveSync.Revit;

public class RibbonRevitLiveUi : RevitLiveUi
{
    public RibbonRevitLiveUi(UIControlledApplication revitApp, IRegistryProvider registryProvider, LumionVersionInformation lumionVersion,
        EndPoints endPoints, RevitMainWindow revitMainWindow, OptionsConfiguration optionsConfiguration, UiConfiguration configuration)
        : base(revitApp, registryProvider, lumionVersion, endPoints, revitMainWindow, optionsConfiguration, configuration)
    {
    }

    /// <summary>
    /// Every ribbon button's command type is CommandBase closed over that button's handler type, so
    /// one generic class serves all handlers.
    /// </summary>
    protected override Type GetCommandClass<THandler>() => typeof(CommandBase<THandler>);

    /// <summary>
    /// The same availability class is returned for every button.
    /// </summary>
    protected override Type GetCommandAvailabilityClass() => typeof(CommandAvailabilityAll);
}
