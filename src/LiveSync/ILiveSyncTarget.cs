/*
 * Receiving end of a live sync: scene tree, materials keyed by id and sun position are pushed as
 * one task, while camera, sync flag and stats go in synchronous calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public interface ILiveSyncTarget : IDisposable
    {
        Task PushAsync(SceneNode rootNode, Dictionary<SceneMaterialId, MaterialData> materials, SunPosition sunPosition);

        void SendCamera(Camera camera, string name);

        void PushSyncEnabled(bool isEnabled);

        void SendStats(Dictionary<string, object> stats);

        /// <summary>
        /// Lets the sender ask whether a close was requested.
        /// </summary>
        bool IsCloseRequested();
    }
}
