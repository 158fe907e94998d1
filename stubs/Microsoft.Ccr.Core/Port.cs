// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
using System.Collections.Generic;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// Holds posted messages until a receiver is activated on it.
    /// </summary>
    public class Port<T>
    {
        private object _lock = new object();
        private Queue<T> _messages = new Queue<T>();
        private Receiver<T> _receiver;
        private DispatcherQueue _dispatcherQueue;

        public void Post(T item)
        {
            lock (_lock)
            {
                _messages.Enqueue(item);
                Deliver();
            }
        }

        internal void Attach(Receiver<T> receiver, DispatcherQueue dispatcherQueue)
        {
            lock (_lock)
            {
                _receiver = receiver;
                _dispatcherQueue = dispatcherQueue;
                Deliver();
            }
        }

        private void Deliver()
        {
            while (_receiver != null && _messages.Count > 0)
            {
                T message = _messages.Dequeue();
                Handler<T> handler = _receiver.Handler;
                if (!_receiver.Persist)
                {
                    _receiver = null;
                }
                _dispatcherQueue.Enqueue(delegate { handler(message); });
            }
        }
    }
}
