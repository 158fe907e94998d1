// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// A handler waiting on a port. Made by Arbiter.Receive and started by Arbiter.Activate.
    /// </summary>
    public class Receiver<T>
    {
        private bool _persist;
        private Port<T> _port;
        private Handler<T> _handler;

        internal Receiver(bool persist, Port<T> port, Handler<T> handler)
        {
            _persist = persist;
            _port = port;
            _handler = handler;
        }

        internal bool Persist
        {
            get { return _persist; }
        }

        internal Port<T> Port
        {
            get { return _port; }
        }

        internal Handler<T> Handler
        {
            get { return _handler; }
        }
    }
}
