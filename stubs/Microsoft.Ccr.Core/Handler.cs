// Stands in for Microsoft's CCR (Concurrency and Coordination Runtime): only what Salsa.Core calls.
namespace Microsoft.Ccr.Core
{
    public delegate void Handler<T>(T message);
}
