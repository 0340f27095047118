/*
 * Serves the keyed data stored in one document to the LiveSync engine. Every read and write runs
 * in Revit's API context through the dispatcher, since a write opens a transaction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Entities;
using ElraLor.LiveSync.Revit.Threading;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public class RevitProducer : IProducer
    {
        private readonly IApiDispatcher apiDispatcher;
        private readonly IDataStorageProvider dataStorageProvider;
        private readonly Document document;

        public RevitProducer(IApiDispatcher apiDispatcher, IDataStorageProvider dataStorageProvider, Document document)
        {
            this.apiDispatcher = apiDispatcher;
            this.dataStorageProvider = dataStorageProvider;
            this.document = document;
        }

        private EventHandler<UserDataChange[]>? dataChanged;

        /// <summary>
        /// Listens to the storage provider only while the engine listens here, so a finished session leaves nothing behind.
        /// </summary>
        public event EventHandler<UserDataChange[]>? DataChanged
        {
            add
            {
                if (dataChanged is null)
                    dataStorageProvider.DataChanged += OnDataChanged;
                dataChanged += value;
            }
            remove
            {
                dataChanged -= value;
                if (dataChanged is null)
                    dataStorageProvider.DataChanged -= OnDataChanged;
            }
        }

        public Task<Dictionary<Guid, byte[]>> ReadAllAsync() =>
            apiDispatcher.InvokeAsync(() => dataStorageProvider.ReadAllData(document), CancellationToken.None);

        public Task<byte[]?> ReadAsync(Guid key) =>
            apiDispatcher.InvokeAsync<byte[]?>(() => dataStorageProvider.ReadData(document, key), CancellationToken.None);

        public Task WriteAsync(UserDataChange[] changes, Guid? trackingId) =>
            apiDispatcher.InvokeAsync(() =>
            {
                dataStorageProvider.WriteData(document, changes, trackingId);
                return true;
            }, CancellationToken.None);

        private void OnDataChanged(object? sender, DataChangedEventArgs e)
        {
            if (Equals(e.Document, document))
            {
                dataChanged?.Invoke(this, e.Changes);
            }
        }
    }
}
