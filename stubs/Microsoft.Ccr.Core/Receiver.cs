// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// A handler waiting on a port. Made by Arbiter.Receive and started by Arbiter.Activate.
    /// </summary>
    public class Receiver<T>
    {
        internal Receiver(bool persist, Port<T> port, Handler<T> handler)
        {
            Persist = persist;
            Port = port;
            Handler = handler;
        }

        internal bool Persist { get; private set; }

        internal Port<T> Port { get; private set; }

        internal Handler<T> Handler { get; private set; }
    }
}
