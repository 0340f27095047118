/*
 * Tracks element-level changes to a Revit document as sets of added, modified and removed ids plus
 * two broad flags. Combine merges two change records taken in order, so a series of batches
 * collapses into one net record. Everything and Visibilities are shared preset instances for
 * changes too broad for id lists, and Combine returns the Everything instance itself whenever
 * either input carries that flag.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ElraLor.LiveSync.Revit.Export;

public class AccumulatedChanges
{
    public bool EverythingMightHaveChanged { get; init; }
    public bool VisibilitiesMightHaveChanged { get; init; }

    public required HashSet<ElementId> AddedElementIds { get; init; }
    public required HashSet<ElementId> ModifiedElementIds { get; init; }
    public required HashSet<ElementId> RemovedElementIds { get; init; }

    public static AccumulatedChanges Everything { get; } = new()
    {
        EverythingMightHaveChanged = true,
        AddedElementIds = [],
        ModifiedElementIds = [],
        RemovedElementIds = [],
    };

    public static AccumulatedChanges Visibilities { get; } = new()
    {
        VisibilitiesMightHaveChanged = true,
        AddedElementIds = [],
        ModifiedElementIds = [],
        RemovedElementIds = [],
    };

    public static AccumulatedChanges Combine(AccumulatedChanges first, AccumulatedChanges second)
    {
        if (first.EverythingMightHaveChanged || second.EverythingMightHaveChanged)
        {
            return Everything;
        }

        // Fresh copies of the first record's sets, so neither input is changed by the merge.
        var addedElementIds = new HashSet<ElementId>(first.AddedElementIds);
        var modifiedElementIds = new HashSet<ElementId>(first.ModifiedElementIds);
        var removedElementIds = new HashSet<ElementId>(first.RemovedElementIds);

        foreach (var elementId in second.AddedElementIds)
        {
            // An id removed earlier and added again nets to modified; an id already modified stays
            // modified rather than becoming added.
            if (removedElementIds.Remove(elementId))
            {
                modifiedElementIds.Add(elementId);
            }
            else if (!modifiedElementIds.Contains(elementId))
            {
                addedElementIds.Add(elementId);
            }
        }

        foreach (var elementId in second.ModifiedElementIds)
        {
            // A modification of an id already counted as added leaves it added; otherwise the id
            // counts as modified and is no longer removed.
            if (!addedElementIds.Contains(elementId))
            {
                removedElementIds.Remove(elementId);
                modifiedElementIds.Add(elementId);
            }
        }

        foreach (var elementId in second.RemovedElementIds)
        {
            // Added then removed cancels out entirely; otherwise the id leaves the modified set
            // and counts as removed.
            if (!addedElementIds.Remove(elementId))
            {
                modifiedElementIds.Remove(elementId);
                removedElementIds.Add(elementId);
            }
        }

        return new()
        {
            VisibilitiesMightHaveChanged = first.VisibilitiesMightHaveChanged || second.VisibilitiesMightHaveChanged,
            AddedElementIds = addedElementIds,
            ModifiedElementIds = modifiedElementIds,
            RemovedElementIds = removedElementIds,
        };
    }
}
