// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
using System;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// Queues work items for the threads of one dispatcher. The name is not used.
    /// </summary>
    public class DispatcherQueue : IDisposable
    {
        private Dispatcher _dispatcher;

        public DispatcherQueue(string name, Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        internal void Enqueue(Action workItem)
        {
            _dispatcher.Enqueue(workItem);
        }

        /// <summary>
        /// Lets go of the dispatcher; the queue takes no more work.
        /// </summary>
        public void Dispose()
        {
            _dispatcher = null;
        }
    }
}
