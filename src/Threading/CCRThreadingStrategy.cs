/*
 * Runs caller-supplied work in parallel on a fixed-size CCR dispatcher and blocks until every
 * piece has finished. Each parallel method posts one integer per logical slot to a port, activates
 * a persistent receiver on the shared dispatcher queue, and waits on a countdown latch that each
 * handler signals once in its finally block. The range and block overloads first deal their items
 * round robin into one list per slot through the Map helpers, so each handler walks only its own
 * list. A request for one slot bypasses the dispatcher and runs everything inline on the caller
 * with index 0. The constructor creates the dispatcher and its queue, and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Ccr.Core;

namespace Salsa.Core.Threading
{
    public class CCRThreadingStrategy : IThreadingStrategy, IDisposable
    {
        /// <summary>
        /// Size of the dispatcher, fixed at construction, and also the slot count used by the
        /// overloads that take no explicit count.
        /// </summary>
        private int _threadCount;

        /// <summary>
        /// The dispatcher owns the worker threads, and every parallel call activates its receiver
        /// on the queue built on it, so all calls on this instance share both.
        /// </summary>
        private Dispatcher _dispatcher;
        private DispatcherQueue _dispatcherQueue;

        public CCRThreadingStrategy(string name, int threadCount)
        {
            // Zero or negative counts are rejected before any dispatcher exists, so a failed
            // construction leaves nothing to dispose.
            if (threadCount <= 0)
            {
                throw new ArgumentException("The thread count must be greater than zero.", "threadCount");
            }

            _threadCount = threadCount;

            // Both labels come from name, so a name of Worker gives "Worker Thread Pool" and
            // "Worker Task Queue".
            _dispatcher = new Dispatcher(_threadCount, name + " Thread Pool");
            _dispatcherQueue = new DispatcherQueue(name + " Task Queue", _dispatcher);
        }

        #region IThreadingStrategy Members

        public int ThreadCount
        {
            get { return _threadCount; }
        }

        public void ForEach(ForEachAction action)
        {
            ForEach(_threadCount, action);
        }

        public void ForEach(int numThreadsToRun, ForEachAction action)
        {
            if (numThreadsToRun <= 0)
            {
                throw new ArgumentOutOfRangeException("numThreadsToRun", "Number of threads to run must be greater than zero.");
            }

            // With one slot the action runs inline on the calling thread, and any exception goes
            // straight to the caller instead of being printed.
            if (numThreadsToRun == 1)
            {
                action(0);
                return;
            }

            // All indices 0 to n-1 are posted before the receiver is activated. The receiver then
            // takes each message once, so each index reaches exactly one handler run on some
            // dispatcher thread.
            Port<int> port = new Port<int>();
            for (int index = 0; index < numThreadsToRun; index++)
            {
                port.Post(index);
            }

            // The latch counts every posted index. Because each handler signals in finally, Wait
            // returns only after all n handlers have ended, whether or not they threw.
            CountdownLatch latch = new CountdownLatch(numThreadsToRun);
            // Passing true makes the receiver persistent, so it keeps taking indices instead of
            // stopping after the first one.
            Arbiter.Activate(_dispatcherQueue, Arbiter.Receive<int>(true, port, delegate(int threadIndex)
            {
                try
                {
                    action(threadIndex);
                }
                catch (Exception error)
                {
                    // Exceptions from action are printed and swallowed here, so the caller returns
                    // normally even if a slot failed.
                    Console.WriteLine(error.ToString());
                }
                finally
                {
                    latch.Signal();
                }
            }));

            latch.Wait();
        }

        public void ForEachRange(Range[] ranges, ForEachRangeAction action)
        {
            ForEachRange(ranges, ThreadCount, action);
        }


        public void ForEachRange(Range[] ranges, int numThreadsToRun, ForEachRangeAction action)
        {
            if (numThreadsToRun <= 0)
            {
                throw new ArgumentOutOfRangeException("numThreadsToRun", "Number of threads to run must be greater than zero.");
            }

            if (numThreadsToRun == 1)
            {
                foreach (Range range in ranges)
                {
                    action(0, range);
                }
                return;
            }

            // Deals the ranges into one list per slot, and the slot index chooses which list a
            // handler walks.
            List<Range>[] rangeToThreadMap = MapRangeToThread(numThreadsToRun, ranges);

            Port<int> port = new Port<int>();
            // Unlike the other parallel paths, index 0 is not posted. The calling thread processes
            // slot 0 itself below, so only n-1 handlers run on the dispatcher.
            for (int index = 1; index < numThreadsToRun; index++)
            {
                port.Post(index);
            }

            // The count is n-1 to match the posted indices, since slot 0 never signals.
            CountdownLatch latch = new CountdownLatch(numThreadsToRun - 1);
            Arbiter.Activate(_dispatcherQueue, Arbiter.Receive<int>(true, port, delegate(int threadIndex)
            {
                try
                {
                    for (int k = 0; k < rangeToThreadMap[threadIndex].Count; k++)
                    {
                        action(threadIndex, rangeToThreadMap[threadIndex][k]);
                    }
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.ToString());
                    // The exception is printed and rethrown inside the handler, not on the
                    // caller's thread. finally still signals, so the caller's Wait still receives
                    // every signal.
                    throw error;
                }
                finally
                {
                    latch.Signal();
                }
            }));

            // Slot 0 runs on the caller while dispatcher threads handle the others. An exception
            // here leaves the method before latch.Wait, and posted handlers may still be running.
            for (int k = 0; k < rangeToThreadMap[0].Count; k++)
            {
                action(0, rangeToThreadMap[0][k]);
            }

            latch.Wait();
        }

        public void ForEachBlock(Block[] blocks, ForEachBlockAction action)
        {
            ForEachBlock(blocks, ThreadCount, action);
        }


        public void ForEachBlock(Block[] blocks, int numThreadsToRun, ForEachBlockAction action)
        {
            if (numThreadsToRun <= 0)
            {
                throw new ArgumentOutOfRangeException("numThreadsToRun", "Number of threads to run must be greater than zero.");
            }

            if (numThreadsToRun == 1)
            {
                foreach (Block block in blocks)
                {
                    action(0, block);
                }
                return;
            }

            // Here every index, including 0, is posted, so the caller does no item work and only
            // waits.
            List<Block>[] blockToThreadMap = MapBlockToThread(numThreadsToRun, blocks);

            Port<int> port = new Port<int>();
            for (int index = 0; index < numThreadsToRun; index++)
            {
                port.Post(index);
            }

            CountdownLatch latch = new CountdownLatch(numThreadsToRun);
            Arbiter.Activate(_dispatcherQueue, Arbiter.Receive<int>(true, port, delegate(int threadIndex)
            {
                try
                {
                    for (int k = 0; k < blockToThreadMap[threadIndex].Count; k++)
                    {
                        action(threadIndex, blockToThreadMap[threadIndex][k]);
                    }
                }
                catch (Exception error)
                {
                    // As in ForEach, failures are printed and not passed on, and finally still
                    // signals the latch.
                    Console.WriteLine(error.ToString());
                }
                finally
                {
                    latch.Signal();
                }
            }));

            latch.Wait();
        }

        public void ForEachRange(Range64[] ranges, ForEachRange64Action action)
        {
            ForEachRange(ranges, ThreadCount, action);
        }


        /// <summary>
        /// Same shape as the Block path: all n indices go to the dispatcher, and errors are printed
        /// and swallowed.
        /// </summary>
        public void ForEachRange(Range64[] ranges, int numThreadsToRun, ForEachRange64Action action)
        {
            if (numThreadsToRun <= 0)
            {
                throw new ArgumentOutOfRangeException("numThreadsToRun", "Number of threads to run must be greater than zero.");
            }

            if (numThreadsToRun == 1)
            {
                foreach (Range64 range in ranges)
                {
                    action(0, range);
                }
                return;
            }

            // Uses the Range64 overload of the round-robin helper.
            List<Range64>[] rangeToThreadMap = MapRangeToThread(numThreadsToRun, ranges);

            Port<int> port = new Port<int>();
            for (int index = 0; index < numThreadsToRun; index++)
            {
                port.Post(index);
            }

            CountdownLatch latch = new CountdownLatch(numThreadsToRun);
            Arbiter.Activate(_dispatcherQueue, Arbiter.Receive<int>(true, port, delegate(int threadIndex)
            {
                try
                {
                    for (int k = 0; k < rangeToThreadMap[threadIndex].Count; k++)
                    {
                        action(threadIndex, rangeToThreadMap[threadIndex][k]);
                    }
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.ToString());
                }
                finally
                {
                    latch.Signal();
                }
            }));

            latch.Wait();
        }

        public void ForEachBlock(Block64[] blocks, ForEachBlock64Action action)
        {
            ForEachBlock(blocks, ThreadCount, action);
        }


        /// <summary>
        /// Same flow as the other Block overload, over 64-bit blocks.
        /// </summary>
        public void ForEachBlock(Block64[] blocks, int numThreadsToRun, ForEachBlock64Action action)
        {
            if (numThreadsToRun <= 0)
            {
                throw new ArgumentOutOfRangeException("numThreadsToRun", "Number of threads to run must be greater than zero.");
            }

            if (numThreadsToRun == 1)
            {
                foreach (Block64 block in blocks)
                {
                    action(0, block);
                }
                return;
            }

            List<Block64>[] blockToThreadMap = MapBlockToThread(numThreadsToRun, blocks);

            Port<int> port = new Port<int>();
            for (int index = 0; index < numThreadsToRun; index++)
            {
                port.Post(index);
            }

            CountdownLatch latch = new CountdownLatch(numThreadsToRun);
            Arbiter.Activate(_dispatcherQueue, Arbiter.Receive<int>(true, port, delegate(int threadIndex)
            {
                try
                {
                    for (int k = 0; k < blockToThreadMap[threadIndex].Count; k++)
                    {
                        action(threadIndex, blockToThreadMap[threadIndex][k]);
                    }
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.ToString());
                }
                finally
                {
                    latch.Signal();
                }
            }));

            latch.Wait();
        }

        /// <summary>
        /// Builds one list per slot, then deals items in input order, wrapping back to slot 0. For
        /// 5 ranges and 3 slots, slot 0 gets items 0 and 3, slot 1 gets 1 and 4, and slot 2 gets 2.
        /// With an empty input every list stays empty, so handlers still run but do nothing.
        /// </summary>
        private List<Range>[] MapRangeToThread(int threadCount, Range[] ranges)
        {
            List<Range>[] rangeToThreadMap = new List<Range>[threadCount];
            // Every slot gets a list, even one that receives no items, so handlers can index the
            // map without null checks.
            for (int i = 0; i < threadCount; i++)
            {
                rangeToThreadMap[i] = new List<Range>();
            }

            int threadIndex = 0;
            for (int i = 0; i < ranges.Length; i++)
            {
                // Wraps before use, so threadIndex never reaches threadCount when it indexes the
                // map.
                threadIndex = (threadIndex >= threadCount) ? 0 : threadIndex;
                rangeToThreadMap[threadIndex++].Add(ranges[i]);
            }
            return rangeToThreadMap;
        }

        /// <summary>
        /// Same round-robin dealing as MapRangeToThread, for blocks.
        /// </summary>
        private List<Block>[] MapBlockToThread(int threadCount, Block[] blocks)
        {
            List<Block>[] blockToThreadMap = new List<Block>[threadCount];
            for (int i = 0; i < threadCount; i++)
            {
                blockToThreadMap[i] = new List<Block>();
            }

            int threadIndex = 0;
            for (int i = 0; i < blocks.Length; i++)
            {
                threadIndex = (threadIndex >= threadCount) ? 0 : threadIndex;
                blockToThreadMap[threadIndex++].Add(blocks[i]);
            }
            return blockToThreadMap;
        }

        /// <summary>
        /// Same round-robin dealing, for 64-bit ranges.
        /// </summary>
        private List<Range64>[] MapRangeToThread(int threadCount, Range64[] ranges)
        {
            List<Range64>[] rangeToThreadMap = new List<Range64>[threadCount];
            for (int i = 0; i < threadCount; i++)
            {
                rangeToThreadMap[i] = new List<Range64>();
            }

            int threadIndex = 0;
            for (int i = 0; i < ranges.Length; i++)
            {
                threadIndex = (threadIndex >= threadCount) ? 0 : threadIndex;
                rangeToThreadMap[threadIndex++].Add(ranges[i]);
            }
            return rangeToThreadMap;
        }

        /// <summary>
        /// Same round-robin dealing, for 64-bit blocks.
        /// </summary>
        private List<Block64>[] MapBlockToThread(int threadCount, Block64[] blocks)
        {
            List<Block64>[] blockToThreadMap = new List<Block64>[threadCount];
            for (int i = 0; i < threadCount; i++)
            {
                blockToThreadMap[i] = new List<Block64>();
            }

            int threadIndex = 0;
            for (int i = 0; i < blocks.Length; i++)
            {
                threadIndex = (threadIndex >= threadCount) ? 0 : threadIndex;
                blockToThreadMap[threadIndex++].Add(blocks[i]);
            }
            return blockToThreadMap;
        }
        #endregion IThreadingStrategy Members

        #region IDisposable Members

        /// <summary>
        /// Releases the queue and the dispatcher, and suppresses finalization because the class has
        /// nothing else to clean up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The queue is disposed before the dispatcher it was created on. Setting each field to
        /// null after disposal turns a repeated Dispose into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dispatcherQueue != null)
                {
                    _dispatcherQueue.Dispose();
                    _dispatcherQueue = null;
                }

                if (_dispatcher != null)
                {
                    _dispatcher.Dispose();
                    _dispatcher = null;
                }
            }
        }

        #endregion
    }
}
