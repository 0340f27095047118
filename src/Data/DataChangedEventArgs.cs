/*
 * Carries the document and the key-level changes of one data update, plus an optional tracking id.
 */
using System;
using Autodesk.Revit.DB;
using ElraLor.LiveSync.Revit.Entities;

namespace ElraLor.LiveSync.Revit.Data;

public class DataChangedEventArgs : EventArgs
{
    public required Document Document { get; init; }

    public required UserDataChange[] Changes { get; init; }

    public Guid? TrackingId { get; init; }
}
