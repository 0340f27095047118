/*
 * Factory contract that wraps an IProducer in a new ILiveSyncProducer connection.
 */
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;
using ElraLor.LiveSync.Revit.Entities;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public interface ILiveSyncConnectionFactory
    {
        ILiveSyncProducer CreateConnection(IProducer producer);
    }
}
