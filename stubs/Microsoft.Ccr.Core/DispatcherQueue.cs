// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
using System;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// Queues work items for the threads of one dispatcher.
    /// </summary>
    public class DispatcherQueue : IDisposable
    {
        private string _name;
        private Dispatcher _dispatcher;

        public DispatcherQueue(string name, Dispatcher dispatcher)
        {
            _name = name;
            _dispatcher = dispatcher;
        }

        internal void Enqueue(Action workItem)
        {
            if (_dispatcher == null)
            {
                throw new ObjectDisposedException(_name);
            }
            _dispatcher.Enqueue(workItem);
        }

        public void Dispose()
        {
            _dispatcher = null;
        }
    }
}
