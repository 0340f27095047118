/*
 * Logs first-chance exceptions as warnings and unhandled exceptions as errors once
 * StartLoggingExceptions has subscribed to the AppDomain events. First-chance logging is filtered.
 * On the thread that built the object, it needs a matching active add-in GUID and no Dispose yet.
 * On other threads, it needs the async-local flag set by the static setter in the current flow. A
 * per-thread flag keeps an exception raised while logging from re-entering the handler.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autodesk.Revit.UI;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit
{
    public sealed class ExceptionLogger : IDisposable
    {
        /// <summary>
        /// AsyncLocal values flow into continuations and tasks started after the set, and nothing
        /// here resets the flag to false.
        /// </summary>
        private readonly static AsyncLocal<bool> isInsideLumionCode = new();
        private readonly static Guid lumionGuid = new("968c26fd-c5d2-49d0-af10-5106ff036cfa");
        private UIControlledApplication app;
        private ILogger<ExceptionLogger> logger;
        [ThreadStatic]
        private static bool inExceptionHandler;
        /// <summary>
        /// Captured in the constructor, so the object must be built on the thread whose exceptions
        /// are filtered by add-in GUID.
        /// </summary>
        private readonly Thread mainThread;
        private bool isDisposed;

        public ExceptionLogger(UIControlledApplication app, ILogger<ExceptionLogger> logger)
        {
            this.app = app;
            this.logger = logger;

            mainThread = Thread.CurrentThread;
        }

        public static void SetInsideLumionCode()
        {
            isInsideLumionCode.Value = true;
        }

        public void StartLoggingExceptions()
        {
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private void OnFirstChanceException(object? sender, FirstChanceExceptionEventArgs args)
        {
            // A logger that throws raises a new first-chance exception on this thread; the flag
            // sends that one to the console instead of recursing.
            if (inExceptionHandler)
            {
                Console.WriteLine($"nested Exception ({args.Exception.GetType()}) in FirstChanceException");
                return;
            }

            inExceptionHandler = true;
            try
            {
                if (Thread.CurrentThread == mainThread)
                {
                    // The exceptions caused by the WPF app in the UI thread should not be recorded, except for the main dispatcher errors
                    if (isDisposed || app.ActiveAddInId?.GetGUID() != lumionGuid)
                    {
                        return; 
                    }
                }
                else
                {
                    // The additional threads should log exceptions only from within the Lumion code as all LS logic is located there
                    if (!isInsideLumionCode.Value)
                    {
                        return; 
                    }
                }

                try
                {
                    logger.LogWarning(args.Exception, "FirstChanceException");
                }
                catch
                {
                    Console.WriteLine($"FirstChanceException: {args.Exception}");
                }
            }
            finally
            {
                inExceptionHandler = false;
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                logger.LogError(ex, "UnhandledException");
            }
            else
            {
                logger.LogError("UnhandledException {ExceptionObject}", e.ExceptionObject);
            }
        }

        /// <summary>
        /// Only sets the flag checked on the main thread; the AppDomain handlers stay subscribed,
        /// so other threads still log.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
