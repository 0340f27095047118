/*
 * Progress window whose message can be changed and which is released through Dispose.
 */
using System;

namespace ElraLor.LiveSync.Revit
{
    public interface ISpinnerWindow : IDisposable
    {
        void SetMessage(string message);
    }
}
