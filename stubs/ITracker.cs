using System;

// Stand-in for the WelmeLio framework: what the starter of a background action holds.
namespace WelmeLio.Core.Architecture.Interface
{
    /// <summary>
    /// Follows a background action: its result, the error that ended it and its last message.
    /// </summary>
    public interface ITracker<TResult>
    {
        TResult Result { get; }

        /// <summary>
        /// The exception that ended the action, else null.
        /// </summary>
        Exception Error { get; }

        string Message { get; }

        /// <summary>
        /// Asks the action to stop: Running turns false and the action is abandoned.
        /// </summary>
        void Stop();

        /// <summary>
        /// Blocks until the action has ended.
        /// </summary>
        void Wait();
    }
}
