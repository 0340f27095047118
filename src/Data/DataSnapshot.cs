/*
 * Holds an immutable map from storage element id to stored key and value. When several elements
 * store the same key, the entry with the smallest element id wins.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ElraLor.LiveSync.Revit.Data;

public class DataSnapshot
{
    public required ImmutableDictionary<ElementId, SingleDataSnapshot> StoredData { get; init; }

    public SingleDataSnapshot? GetData( Guid key )
    {
        return GetData( key, out ReadOnlySpan<SingleDataSnapshot> _ );
    }

    /// <summary>
    /// Example: key K stored in elements 12, 5 and 9 returns element 5 and reports 9 and 12 as
    /// conflicting; an unknown key returns null with an empty span.
    /// </summary>
    public SingleDataSnapshot? GetData( Guid key, out ReadOnlySpan<SingleDataSnapshot> conflictingData )
    {
        // order by element id to ensure deterministic selection of single data element
        var sorted = StoredData
            .Values
            .Where( x => x.Key == key )
            .OrderBy( x => x.ElementId.Value() )
            .ToArray();

        if ( sorted.Length == 0 )
        {
            conflictingData = ReadOnlySpan<SingleDataSnapshot>.Empty;
            return null;
        }

        conflictingData = sorted.AsSpan( 1 );
        return sorted[ 0 ];
    }

    /// <summary>
    /// Applies the same smallest-id rule per key, so it always agrees with GetData.
    /// </summary>
    public Dictionary<Guid, byte[]> GetResolvedData()
    {
        return StoredData
            .Values
            .GroupBy( x => x.Key )
            .ToDictionary( group => group.Key, group => group
                .OrderBy( x => x.ElementId.Value() )
                .First()
                .Value );
    }
}
