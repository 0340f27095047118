/*
 * Keeps keyed byte arrays in the document as DataStorage elements, each with one
 * extensible-storage entity holding a Guid key and a Base64 string array, and caches one immutable
 * snapshot per document. Reads load that snapshot lazily on first use. WriteData checks each
 * change's expected previous value against the snapshot, then applies all changes in one
 * transaction. WriteData never updates the cache itself: the application's DocumentChanged, reload
 * and synchronize events rebuild it and raise DataChanged with key-level differences, so writes
 * from here and changes from anywhere else in the document reach listeners the same way.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ElraLor.LiveSync.Revit.Entities;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ElraLor.LiveSync.Revit.Data;

public class DataStorageProvider : IDataStorageProvider
{
    /// <summary>
    /// Identifies the storage schema; ReadDataSnapshot filters elements by it, and InitializeSchema
    /// reuses a schema already registered under it.
    /// </summary>
    public static readonly Guid SchemaGuid = new Guid( "D70C3D7F-4F6D-4844-BC75-B0214AE0A42E" );
    private const string KeyFieldName = "Key";
    private const string ValueFieldName = "Value";
    /// <summary>
    /// Static initializers run in declaration order, so Schema is set before KeyField and
    /// ValueField look up their fields.
    /// </summary>
    private static readonly Schema Schema = InitializeSchema();
    private static readonly Field KeyField = Schema.GetField( KeyFieldName );
    private static readonly Field ValueField = Schema.GetField( ValueFieldName );

    /// <summary>
    /// One cached snapshot per document, found by a linear search with Equals; entries for closed
    /// documents are removed in OnDocumentClosed.
    /// </summary>
    private readonly List<KeyValuePair<Document, DataSnapshot>> loadedData = new();
    /// <summary>
    /// Set only while WriteData runs, so DataChanged raised by DocumentChanged during its commit
    /// carries the caller's id; every other change reports none.
    /// </summary>
    private Guid? currentTrackingId;

    /// <summary>
    /// Reload and synchronize-with-central share one handler, which rereads all stored data instead
    /// of working from changed element ids.
    /// </summary>
    public DataStorageProvider( ControlledApplication application )
    {
        application.DocumentClosed += OnDocumentClosed;
        application.DocumentChanged += OnDocumentChanged;
        application.DocumentReloadedLatest += OnDocumentReloadedLatest;
        application.DocumentSynchronizedWithCentral += OnDocumentReloadedLatest;
    }

    /// <summary>
    /// Returns the value of the smallest-element-id entry for the key, or null when nothing is
    /// stored.
    /// </summary>
    public byte[]? ReadData( Document document, Guid key )
    {
        var snapshot = LoadDataSnapshot( document );
        return snapshot.GetData( key )?.Value;
    }

    public Dictionary<Guid, byte[]> ReadAllData( Document document )
    {
        var snapshot = LoadDataSnapshot( document );
        return snapshot.GetResolvedData();
    }

    /// <summary>
    /// Changes are compare-and-set: each PreviousValue must equal the current resolved value, with
    /// null meaning nothing stored. A single mismatch rejects the whole batch before any
    /// transaction starts.
    /// </summary>
    public void WriteData( Document document, UserDataChange[] changes, Guid? trackingId )
    {
        currentTrackingId = trackingId;
        try
        {
            var snapshot = LoadDataSnapshot( document );

            // verify old values match
            var notMatchedData = GetNotMatchingData( snapshot, changes ).ToList();
            if ( notMatchedData.Count > 0 )
            {
                throw new Exception( "Wrong previous value for data: " + string.Join( ", ", notMatchedData ) );
            }

            // update the data
            using var tx = new Transaction( document, "Change Axogram Data" );
            if ( tx.Start() != TransactionStatus.Started )
            {
                throw new Exception( "Couldn't start transaction" );
            }

            // Any failure in here, including a failed commit, rolls back the whole batch; if the
            // rollback itself fails, that exception wraps the original one.
            try
            {
                // execute each change
                foreach ( var change in changes )
                {
                    ExecuteChange( document, snapshot, change );
                }

                if ( tx.Commit() != TransactionStatus.Committed )
                {
                    throw new Exception( "Couldn't commit transaction" );
                }
            }
            catch ( Exception ex )
            {
                if ( tx.RollBack() != TransactionStatus.RolledBack )
                {
                    throw new Exception( "Couldn't rollback transaction", ex );
                }

                throw;
            }
        }
        finally
        {
            // Cleared even when the write fails, so later unrelated changes never inherit the id.
            currentTrackingId = null;
        }
    }

    public event EventHandler<DataChangedEventArgs>? DataChanged;

    private void OnDocumentClosed( object? sender, DocumentClosedEventArgs e )
    {
        // A closed document's Document object stops being a valid object, so every entry whose key
        // fails IsValidObject is dropped.
        loadedData.RemoveAll( x => !x.Key.IsValidObject );
    }

    /// <summary>
    /// Patches the cached snapshot from the changed element ids instead of rescanning the document,
    /// and raises DataChanged once for the whole change.
    /// </summary>
    private void OnDocumentChanged( object? sender, DocumentChangedEventArgs e )
    {
        var document = e.GetDocument();
        if ( !TryFindSnapshot( document, out var index ) )
        {
            // ignore document changes if the document hasn't been loaded yet
            return;
        }

        // we need to batch changes and send them all at once
        // find only our relevant changes
        bool anyChanged = false;
        // Works on a builder copy, so the cached snapshot stays unchanged until the new one
        // replaces it below.
        var data = loadedData[ index ].Value.StoredData.ToBuilder();
        foreach ( var id in e.GetDeletedElementIds() )
        {
            if ( data.Remove( id ) )
            {
                anyChanged = true;
            }
        }

        // read all non-deleted relevant changed elements
        var relevantChangedElements = new List<ElementId>();
        // Modified elements are removed first and read again below, so an element that has lost
        // the schema entity drops out of the data.
        foreach ( var id in e.GetModifiedElementIds() )
        {
            relevantChangedElements.Add( id );
            if ( data.Remove( id ) )
            {
                anyChanged = true;
            }
        }
        foreach ( var id in e.GetAddedElementIds() )
        {
            relevantChangedElements.Add( id );
        }

        // iterate over added / modified elements to find only our relevant data
        foreach ( var id in relevantChangedElements )
        {
            // Elements that are not DataStorage, or lack this schema's entity, are skipped. Any
            // kept element sets anyChanged even when its key and value are unchanged, so
            // DataChanged can fire with an empty Changes array.
            if ( document.GetElement( id ) is not DataStorage storage )
            {
                continue;
            }

            var entity = storage.GetEntity( Schema );
            if ( !entity.IsValid() )
            {
                continue;
            }

            var (key, value) = ReadData( entity );
            data[ id ] = new SingleDataSnapshot
            {
                ElementId = id,
                Key = key,
                Value = value
            };
            anyChanged = true;
        }

        // once processing is done, fire the event if needed
        if ( !anyChanged )
        {
            return;
        }

        var newSnapshot = new DataSnapshot
        {
            StoredData = data.ToImmutable(),
        };

        var oldSnapshot = loadedData[ index ].Value;
        // Replaced before the event is raised, so handlers that read data already see the new
        // values.
        loadedData[ index ] = new( document, newSnapshot );
        // Changes compare resolved per-key values, so removing a duplicate storage that did not
        // hold the winning value produces no change.
        DataChanged?.Invoke( this, new DataChangedEventArgs
        {
            Document = document,
            Changes = CalculateChanges( oldSnapshot.GetResolvedData(), newSnapshot.GetResolvedData() ).ToArray(),
            TrackingId = currentTrackingId
        } );
    }

    /// <summary>
    /// Rereads the whole snapshot, but only on success and only for documents already cached; this
    /// event never carries a tracking id.
    /// </summary>
    private void OnDocumentReloadedLatest( object? sender, RevitAPIPostDocEventArgs e )
    {
        if ( e.Status != RevitAPIEventStatus.Succeeded )
        {
            return;
        }

        var document = e.Document;
        if ( !TryFindSnapshot( document, out var index ) )
        {
            // ignore document changes if the document hasn't been loaded yet
            return;
        }

        var snapshot = ReadDataSnapshot( document );

        var oldSnapshot = loadedData[ index ].Value;
        loadedData[ index ] = new( document, snapshot );
        DataChanged?.Invoke( this, new DataChangedEventArgs
        {
            Document = document,
            Changes = CalculateChanges( oldSnapshot.GetResolvedData(), snapshot.GetResolvedData() ).ToArray()
        } );
    }

    /// <summary>
    /// Example: old {A:x, B:y} and new {A:z, C:w} yield A changed from x to z, B deleted with
    /// NewValue null, and C added without PreviousValue. Keys whose bytes are equal yield nothing.
    /// </summary>
    private IEnumerable<UserDataChange> CalculateChanges( Dictionary<Guid, byte[]> oldData, Dictionary<Guid, byte[]> newData )
    {
        // changed / deleted keys
        foreach ( var kvp in oldData )
        {
            if ( newData.TryGetValue( kvp.Key, out var newValue ) )
            {
                // key found in old/new data
                if ( !DataEquals( kvp.Value, newValue ) )
                {
                    yield return new()
                    {
                        Key = kvp.Key,
                        PreviousValue = kvp.Value,
                        NewValue = newValue,
                    };
                }
            }
            else
            {
                // key not found in new data, it has been deleted
                yield return new()
                {
                    Key = kvp.Key,
                    PreviousValue = kvp.Value,
                    NewValue = null,
                };
            }
        }

        // added keys
        foreach ( var kvp in newData )
        {
            if ( !oldData.ContainsKey( kvp.Key ) )
            {
                // key added
                yield return new()
                {
                    Key = kvp.Key,
                    NewValue = kvp.Value,
                };
            }
        }
    }

    /// <summary>
    /// Yields each key whose stored value does not match PreviousValue: stored but expected absent,
    /// absent but expected, or different bytes. Repeated keys in changes are each checked against
    /// the same unchanged snapshot.
    /// </summary>
    private IEnumerable<Guid> GetNotMatchingData( DataSnapshot snapshot, UserDataChange[] changes )
    {
        foreach ( var change in changes )
        {
            var value = snapshot.GetData( change.Key )?.Value;
            if ( value == null )
            {
                if ( change.PreviousValue != null )
                {
                    yield return change.Key;
                }

                continue;
            }

            if ( change.PreviousValue == null )
            {
                yield return change.Key;
                continue;
            }

            if ( !DataEquals( value, change.PreviousValue ) )
            {
                yield return change.Key;
            }
        }
    }

    /// <summary>
    /// Deletes every conflicting duplicate first, so at most one storage element holds the key
    /// afterwards. An update reuses the lowest-id element, keeping its element id.
    /// </summary>
    private void ExecuteChange( Document document, DataSnapshot snapshot, UserDataChange change )
    {
        // delete all existing data
        var existingData = snapshot.GetData( change.Key, out var conflictingData );
        foreach ( var data in conflictingData )
        {
            document.Delete( data.ElementId );
        }

        if ( change.NewValue == null )
        {
            // value is a delete, so just clean up existing entries
            if ( existingData != null )
            {
                document.Delete( existingData.ElementId );
                return;
            }

            // nothing to do, there is nothing stored
            return;
        }

        // create / update data
        DataStorage dataStorage;
        if ( existingData != null )
        {
            dataStorage = (DataStorage)document.GetElement( existingData.ElementId );
        }
        else
        {
            dataStorage = DataStorage.Create( document );
            dataStorage.Name = "Axogram Data";
        }

        // A new entity replaces the element's whole entity for this schema, key and value
        // together.
        var entity = new Entity( Schema );
        entity.Set( KeyField, change.Key );
        entity.Set( ValueField, Serialize( change.NewValue ) );
        dataStorage.SetEntity( entity );
    }

    /// <summary>
    /// The first read of a document scans it and caches the result; later reads use the cache,
    /// which the change events keep current.
    /// </summary>
    private DataSnapshot LoadDataSnapshot( Document document )
    {
        if ( TryFindSnapshot( document, out var index ) )
        {
            // already loaded
            return loadedData[ index ].Value;
        }

        // not loaded yet, load and return it
        var loaded = ReadDataSnapshot( document );
        loadedData.Add( new( document, loaded ) );
        return loaded;
    }

    /// <summary>
    /// Skips entries whose document is no longer valid, so stale entries are never matched even
    /// before OnDocumentClosed removes them.
    /// </summary>
    private bool TryFindSnapshot( Document document, out int index )
    {
        for ( int i = 0; i < loadedData.Count; i++ )
        {
            var loadedDocument = loadedData[ i ].Key;
            if ( loadedDocument.IsValidObject && loadedDocument.Equals( document ) )
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    /// <summary>
    /// Scans every DataStorage element carrying this schema, keyed by element id; duplicates for
    /// one key are kept and resolved later by DataSnapshot.
    /// </summary>
    private DataSnapshot ReadDataSnapshot( Document document )
    {
        var data = ImmutableDictionary.CreateBuilder<ElementId, SingleDataSnapshot>();
        foreach ( var rawElement in new FilteredElementCollector( document )
                     .OfClass( typeof( DataStorage ) )
                     .WherePasses( new ExtensibleStorageFilter( SchemaGuid ) ) )
        {
            var storage = (DataStorage)rawElement;
            ElementId elementId = storage.Id;
            Entity entity = storage.GetEntity( Schema );
            var (key, value) = ReadData( entity );
            data[ elementId ] = new SingleDataSnapshot
            {
                ElementId = elementId,
                Key = key,
                Value = value
            };
        }

        return new DataSnapshot
        {
            StoredData = data.ToImmutable(),
        };
    }

    /// <summary>
    /// The value field holds the string parts written by Serialize; Deserialize joins them back
    /// into one Base64 text before decoding.
    /// </summary>
    private (Guid key, byte[] value) ReadData( Entity entity )
    {
        var key = entity.Get<Guid>( KeyField );
        var serializedValue = entity.Get<IList<string>>( ValueField );
        var value = Deserialize( serializedValue );

        return (key, value);
    }

    /// <summary>
    /// Reuses a schema already registered under the Guid instead of building it again; otherwise it
    /// builds a Guid key field and a string array value field.
    /// </summary>
    private static Schema InitializeSchema()
    {
        var existingSchema = Schema.Lookup( SchemaGuid );
        if ( existingSchema != null )
        {
            return existingSchema;
        }

        var schemaBuilder = new SchemaBuilder( SchemaGuid );
        schemaBuilder.SetSchemaName( "ElraLor_Axogram_Data" );
        schemaBuilder.AddSimpleField( KeyFieldName, typeof( Guid ) );
        schemaBuilder.AddArrayField( ValueFieldName, typeof( string ) );
        return schemaBuilder.Finish();
    }

    /// <summary>
    /// Example: 30,000,000 Base64 characters become parts of 16,777,216 and 13,222,784 characters,
    /// while text of up to 16,777,216 characters stays one part. Deserialize concatenates the parts
    /// in order.
    /// </summary>
    private static IList<string> Serialize( byte[] data )
    {
        // store in sections of 16 M characters
        const int SectionSize = 16 * 1024 * 1024;
        var serialized = Convert.ToBase64String( data );
        if ( serialized.Length <= SectionSize )
        {
            return new List<string>( 1 ) { serialized };
        }

        var result = new List<string>();
        for ( int i = 0; i < serialized.Length; i += SectionSize )
        {
            var length = Math.Min( serialized.Length - i, SectionSize );
            var sub = serialized.Substring( i, length );
            result.Add( sub );
        }

        return result.ToArray();
    }

    private static byte[] Deserialize( IList<string> data )
    {
        return Convert.FromBase64String( string.Join( "", data ) );
    }

    /// <summary>
    /// The reference check lets the same array skip the byte comparison; otherwise SequenceEqual
    /// compares both length and bytes.
    /// </summary>
    private static bool DataEquals( byte[] a, byte[] b )
    {
        return a == b || a.AsSpan().SequenceEqual( b );
    }
}
