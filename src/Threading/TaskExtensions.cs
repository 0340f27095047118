/*
 * Lets a task run on without being awaited; a failure goes to the given handler instead of being
 * lost as an unobserved exception.
 */
using System;
using System.Threading.Tasks;

namespace ElraLor.LiveSync.Revit.Threading
{
    public static class TaskExtensions
    {
        public static void FireAndForget(this Task task, Action<Exception>? onError = null)
        {
            task.ContinueWith(t => onError?.Invoke(t.Exception!.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
