// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// A fixed pool of background threads that run the work items its queues hand on.
    /// </summary>
    public class Dispatcher : IDisposable
    {
        private BlockingCollection<Action> _workItems = new BlockingCollection<Action>();

        public Dispatcher(int threadCount, string threadPoolName)
        {
            for (int i = 0; i < threadCount; i++)
            {
                Thread thread = new Thread(Run);
                thread.Name = threadPoolName;
                thread.IsBackground = true;
                thread.Start();
            }
        }

        internal void Enqueue(Action workItem)
        {
            _workItems.Add(workItem);
        }

        private void Run()
        {
            foreach (Action workItem in _workItems.GetConsumingEnumerable())
            {
                try
                {
                    workItem();
                }
                catch (Exception)
                {
                    // A failing handler must not end the process or the thread; the handler
                    // reports its own errors.
                }
            }
        }

        /// <summary>
        /// Takes no more work. The threads end once the items already queued are done.
        /// </summary>
        public void Dispose()
        {
            _workItems.CompleteAdding();
        }
    }
}
