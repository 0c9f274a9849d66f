// Stand-in for the WelmeLio framework: an action that Messenger runs in the background.
namespace WelmeLio.Core.Architecture.AsyncWorker
{
    /// <summary>
    /// Initialise and Execute get the monitor of their run; Abandon is called when it is stopped.
    /// </summary>
    public interface IAsynAction<TParams, TResult>
    {
        void Initialise(Monitor<TParams, TResult> monitor);

        void Execute(Monitor<TParams, TResult> monitor);

        void Abandon();
    }
}
