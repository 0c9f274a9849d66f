using System;
using System.Threading;
using WelmeLio.Core.Architecture.Interface;

// Stand-in for the WelmeLio framework: the monitor an action is handed, which is also the
// tracker its starter holds.
namespace WelmeLio.Core.Architecture.AsyncWorker
{
    /// <summary>
    /// One run of an action: its parameter, result, error and message, and whether it should go on.
    /// </summary>
    public class Monitor<TParams, TResult> : IMonitor, ITracker<TResult>
    {
        private readonly Action _abandon;
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);
        private volatile bool _running = true;

        public Monitor(TParams parameter, Action abandon)
        {
            Parameter = parameter;
            _abandon = abandon;
        }

        public TParams Parameter { get; private set; }

        public TResult Result { get; set; }

        public Exception Error { get; internal set; }

        public string Message { get; private set; }

        public bool Running
        {
            get { return _running; }
        }

        public void SetMessageTemplate(string message)
        {
            Message = message;
        }

        public void Stop()
        {
            _running = false;
            _abandon();
        }

        public void Wait()
        {
            _ended.WaitOne();
        }

        /// <summary>
        /// Marks the run as ended, which releases Wait.
        /// </summary>
        internal void End()
        {
            _ended.Set();
        }
    }
}
