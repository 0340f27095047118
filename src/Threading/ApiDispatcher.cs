/*
 * Runs functions in Revit's API context: each call is queued, an external event is raised, and
 * Revit runs the queue when it next calls the event's handler; the task completes with the result.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Threading
{
    public class ApiDispatcher : IApiDispatcher, IExternalEventHandler
    {
        private readonly ConcurrentQueue<Action> queue = new();
        private readonly ExternalEvent externalEvent;

        public ApiDispatcher()
        {
            externalEvent = ExternalEvent.Create(this);
        }

        public Task<T> InvokeAsync<T>(Func<T> method, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Enqueue(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    completion.TrySetCanceled(cancellationToken);
                    return;
                }

                try
                {
                    completion.TrySetResult(method());
                }
                catch (Exception e)
                {
                    completion.TrySetException(e);
                }
            });
            externalEvent.Raise();
            return completion.Task;
        }

        public void Execute(UIApplication app)
        {
            while (queue.TryDequeue(out var action))
            {
                action();
            }
        }

        public string GetName() => nameof(ApiDispatcher);
    }
}
