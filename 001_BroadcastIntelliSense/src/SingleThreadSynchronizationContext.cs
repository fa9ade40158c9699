using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// Runs the posted work, in order, on the one thread that calls RunOnCurrentThread.
    /// </summary>
    internal sealed class SingleThreadSynchronizationContext : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue =
            new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                _queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
            catch (InvalidOperationException)
            {
                // Posted after Dispose: dropped.
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            throw new NotSupportedException("Synchronously sending is not supported.");
        }

        /// <summary>
        /// Blocks, running the posted work until Dispose has been called and the queue is empty.
        /// </summary>
        public void RunOnCurrentThread()
        {
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
                work.Key(work.Value);
        }

        /// <summary>
        /// Takes no more work; what is already queued still runs, and then RunOnCurrentThread returns.
        /// </summary>
        public void Dispose()
        {
            _queue.CompleteAdding();
        }
    }
}
