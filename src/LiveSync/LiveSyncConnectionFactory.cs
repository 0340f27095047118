/*
 * Builds live-sync producer connections by passing each producer to LiveSyncProducer.Create with
 * the single logger supplied at construction.
 */
using ElraLor.LiveSync.Revit.Entities;
using LiveSyncEngine;

namespace ElraLor.LiveSync.Revit.LiveSync
{
	public class LiveSyncConnectionFactory : ILiveSyncConnectionFactory
	{
		public LiveSyncConnectionFactory(ILiveSyncLogger liveSyncLogger)
		{
			this.liveSyncLogger = liveSyncLogger;
		}
		ILiveSyncLogger liveSyncLogger;
		public ILiveSyncProducer CreateConnection(IProducer producer)
		{
			return LiveSyncProducer.Create(producer, liveSyncLogger);
		}
	}
}
