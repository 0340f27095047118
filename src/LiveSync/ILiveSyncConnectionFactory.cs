using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public interface ILiveSyncConnectionFactory
    {
        ILiveSyncProducer CreateConnection(IProducer producer);
    }
}
