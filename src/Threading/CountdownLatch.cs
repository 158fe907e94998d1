using System.Threading;

namespace Salsa.Core.Threading
{
    /// <summary>
    /// Wait blocks until Signal has been called count times.
    /// </summary>
    public class CountdownLatch : CountdownEvent
    {
        public CountdownLatch(int count)
            : base(count)
        {
        }
    }
}
