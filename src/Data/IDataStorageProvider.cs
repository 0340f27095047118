/*
 * Per-document storage of byte payloads keyed by Guid: read one or all, write a batch of changes,
 * and observe changes through an event.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ElraLor.LiveSync.Revit.Entities;

namespace ElraLor.LiveSync.Revit.Data
{
    public interface IDataStorageProvider
    {
        byte[] ReadData(Document document, Guid key);

        Dictionary<Guid, byte[]> ReadAllData(Document document);

        /// <summary>
        /// trackingId is nullable and may be omitted.
        /// </summary>
        void WriteData(Document document, UserDataChange[] changes, Guid? trackingId);

        event EventHandler<DataChangedEventArgs> DataChanged;
    }
}
