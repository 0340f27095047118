/*
 * One stored entry: its storage element, its Guid key and its decoded bytes.
 */
using System;
using Autodesk.Revit.DB;

namespace ElraLor.LiveSync.Revit.Data;

public class SingleDataSnapshot
{
    public required ElementId ElementId { get; init; }

    public required Guid Key { get; init; }

    public required byte[] Value { get; init; }
}
