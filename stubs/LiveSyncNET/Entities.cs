// Stands in for the types the LiveSync engine and the add-in exchange for keyed document data
// (ElraLor.LiveSync.Revit.Entities): the engine calls IProducer, the add-in implements it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElraLor.LiveSync.Revit.Entities
{
    public class UserDataChange
    {
        public Guid Key { get; init; }
        public byte[]? PreviousValue { get; init; }
        public byte[]? NewValue { get; init; }
    }

    public interface IProducer
    {
        Task<Dictionary<Guid, byte[]>> ReadAllAsync();
        Task<byte[]?> ReadAsync(Guid key);
        Task WriteAsync(UserDataChange[] changes, Guid? trackingId);
        event EventHandler<UserDataChange[]>? DataChanged;
    }

    public interface ILiveSyncProducer : IDisposable
    {
        int Port { get; }
        Guid ProducerId { get; }
    }
}
