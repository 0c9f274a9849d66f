using System;
using System.Threading;
using WelmeLio.Core.Architecture.AsyncWorker;
using WelmeLio.Core.Architecture.Interface;

// Stand-in for the WelmeLio framework: starts an action on a background thread.
namespace WelmeLio.Core.Architecture.Background
{
    public static class Messenger
    {
        /// <summary>
        /// Creates and runs the action in the background; an exception is kept in the tracker's
        /// Error, and actComplete gets the tracker once the action has ended.
        /// </summary>
        public static ITracker<TResult> Start<TAction, TParams, TResult>(TParams parameter, Action<ITracker<TResult>> actComplete)
            where TAction : IAsynAction<TParams, TResult>, new()
        {
            TAction action = new TAction();
            Monitor<TParams, TResult> monitor = new Monitor<TParams, TResult>(parameter, action.Abandon);
            Thread thread = new Thread(() =>
            {
                try
                {
                    action.Initialise(monitor);
                    action.Execute(monitor);
                }
                catch (Exception ex)
                {
                    monitor.Error = ex;
                }
                monitor.End();
                actComplete?.Invoke(monitor);
            });
            thread.IsBackground = true;
            thread.Start();
            return monitor;
        }
    }
}
