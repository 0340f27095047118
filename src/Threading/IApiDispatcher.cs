/*
 * Runs a function through a dispatcher and returns its result as a cancellable task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Threading
{
    public interface IApiDispatcher
    {
        Task<T> InvokeAsync<T>(Func<T> method, CancellationToken cancellationToken);
    }
}
