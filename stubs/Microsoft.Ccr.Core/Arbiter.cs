// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
namespace Microsoft.Ccr.Core
{
    public static class Arbiter
    {
        /// <summary>
        /// A receiver that calls handler for messages of port: for every one when persist is true,
        /// else for one only.
        /// </summary>
        public static Receiver<T> Receive<T>(bool persist, Port<T> port, Handler<T> handler)
        {
            return new Receiver<T>(persist, port, handler);
        }

        /// <summary>
        /// Starts the receiver: each message it takes, already in the port or posted later,
        /// becomes one work item of dispatcherQueue.
        /// </summary>
        public static void Activate<T>(DispatcherQueue dispatcherQueue, Receiver<T> receiver)
        {
            receiver.Port.Attach(receiver, dispatcherQueue);
        }
    }
}
