/*
 * Tests CCRThreadingStrategy with two threads. The cases cover how often and how concurrently
 * ForEach runs each slot, how failures in slots are reported, the inline single slot and refused
 * counts, the round-robin dealing of ranges and blocks to slots, and a repeated Dispose. Each case
 * builds its own strategy and, except the last, disposes it through using.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

using Salsa.Core.Threading;
using Xunit;

namespace Salsa.Core.Tests
{
    public class CCRThreadingStrategyTests
    {
        /// <summary>
        /// The (slot, start) pairs expected when three items are dealt over two slots: item 0 goes
        /// to slot 0, item 1 to slot 1, item 2 back to slot 0.
        /// </summary>
        private static readonly (int, long)[] RoundRobinOfThree = { (0, 0L), (1, 1L), (0, 2L) };

        [Fact]
        public void ForEachRunsEveryIndexOnceAndAtTheSameTime()
        {
            using (CCRThreadingStrategy strategy = new CCRThreadingStrategy("Test", 2))
            {
                ConcurrentBag<int> indices = new ConcurrentBag<int>();
                // Five slots on two threads must still give the indices 0 to 4, once each; the bag
                // has no order, so it is sorted first.
                strategy.ForEach(5, delegate(int threadIndex) { indices.Add(threadIndex); });
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, indices.OrderBy(i => i));

                // Each index waits for the other, so both meet only when they run at the same time.
                using (Barrier barrier = new Barrier(2))
                {
                    ConcurrentBag<bool> met = new ConcurrentBag<bool>();
                    // With no count, ThreadCount slots run, two here. SignalAndWait returns false
                    // on timeout, and the ten-second limit keeps the test from hanging.
                    strategy.ForEach(delegate(int threadIndex) { met.Add(barrier.SignalAndWait(TimeSpan.FromSeconds(10))); });
                    Assert.Equal(new[] { true, true }, met);
                }
            }
        }

        [Fact]
        public void PooledFailuresArePrintedAndTheCallReturns()
        {
            // Console output is captured here so the printed failure messages can be checked; the
            // finally puts the old writer back for other tests.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                using (CCRThreadingStrategy strategy = new CCRThreadingStrategy("Test", 2))
                {
                    ConcurrentBag<int> done = new ConcurrentBag<int>();
                    strategy.ForEach(3, delegate(int threadIndex)
                    {
                        if (threadIndex == 1)
                        {
                            throw new InvalidOperationException("index 1 failed");
                        }
                        done.Add(threadIndex);
                    });
                    // Slot 1 threw, yet slots 0 and 2 still finished and ForEach returned instead
                    // of throwing.
                    Assert.Equal(new[] { 0, 2 }, done.OrderBy(i => i));
                    Assert.Contains("index 1 failed", output.ToString());

                    // A worker slot of ForEachRange rethrows after printing; the worker survives.
                    strategy.ForEachRange(new[] { new Range(0, 1), new Range(1, 2) }, delegate(int threadIndex, Range range)
                    {
                        // With two ranges, range 1 is dealt to slot 1, which runs on a worker.
                        if (threadIndex == 1)
                        {
                            throw new InvalidOperationException("range slot failed");
                        }
                    });
                    Assert.Contains("range slot failed", output.ToString());

                    done = new ConcurrentBag<int>();
                    // Both slots running again shows that the earlier failures left the pool
                    // working.
                    strategy.ForEach(delegate(int threadIndex) { done.Add(threadIndex); });
                    Assert.Equal(new[] { 0, 1 }, done.OrderBy(i => i));
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void OneSlotRunsInlineAndZeroIsRefused()
        {
            using (CCRThreadingStrategy strategy = new CCRThreadingStrategy("Test", 2))
            {
                int caller = Environment.CurrentManagedThreadId;
                // With one slot, the exception reaches the caller, and the thread id in its
                // message must equal the caller's, which shows the slot ran inline.
                InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => strategy.ForEach(1, delegate(int threadIndex)
                {
                    throw new InvalidOperationException(threadIndex + " on " + Environment.CurrentManagedThreadId);
                }));
                Assert.Equal("0 on " + caller, error.Message);

                Assert.Throws<ArgumentOutOfRangeException>(() => strategy.ForEach(0, delegate(int threadIndex) { }));
            }
            // xUnit's Assert.Throws demands the exact type, so the constructor must throw
            // ArgumentException itself and not a subclass.
            Assert.Throws<ArgumentException>(() => new CCRThreadingStrategy("Test", 0));
        }

        [Fact]
        public void ForEachRangeDealsRoundRobinWithSlotZeroOnTheCaller()
        {
            using (CCRThreadingStrategy strategy = new CCRThreadingStrategy("Test", 2))
            {
                int caller = Environment.CurrentManagedThreadId;
                // Five ranges of ten: [0, 10), [10, 20) and so on up to [40, 50).
                Range[] ranges = Enumerable.Range(0, 5).Select(i => new Range(i * 10, i * 10 + 10)).ToArray();
                ConcurrentBag<(int Slot, int Start, int Thread)> calls = new ConcurrentBag<(int, int, int)>();
                strategy.ForEachRange(ranges, delegate(int threadIndex, Range range)
                {
                    calls.Add((threadIndex, range.StartIndex, Environment.CurrentManagedThreadId));
                });

                // Round robin sends ranges 0, 2 and 4 to slot 0, with starts 0, 20 and 40, and
                // ranges 1 and 3 to slot 1, with starts 10 and 30.
                Assert.Equal(new[] { 0, 20, 40 }, calls.Where(c => c.Slot == 0).Select(c => c.Start).OrderBy(s => s));
                Assert.Equal(new[] { 10, 30 }, calls.Where(c => c.Slot == 1).Select(c => c.Start).OrderBy(s => s));
                // Calls for slot 0, and only those, run on the calling thread.
                Assert.All(calls, c => Assert.Equal(c.Slot == 0, c.Thread == caller));
            }
        }

        [Fact]
        public void BlocksAndLongRangesRunOnceOnTheirSlots()
        {
            using (CCRThreadingStrategy strategy = new CCRThreadingStrategy("Test", 2))
            {
                ConcurrentBag<(int, long)> blocks = new ConcurrentBag<(int, long)>();
                // Three one-by-one blocks at rows 0, 1 and 2; the int start widens to long, so the
                // same expected array fits all three checks.
                strategy.ForEachBlock(Enumerable.Range(0, 3).Select(i => new Block(new Range(i, i + 1), new Range(0, 1))).ToArray(),
                    (threadIndex, block) => blocks.Add((threadIndex, block.RowRange.StartIndex)));
                Assert.Equal(RoundRobinOfThree, blocks.OrderBy(b => b.Item2));

                ConcurrentBag<(int, long)> ranges = new ConcurrentBag<(int, long)>();
                strategy.ForEachRange(Enumerable.Range(0, 3).Select(i => new Range64(i, i + 1L)).ToArray(),
                    (threadIndex, range) => ranges.Add((threadIndex, range.StartIndex)));
                Assert.Equal(RoundRobinOfThree, ranges.OrderBy(r => r.Item2));

                ConcurrentBag<(int, long)> blocks64 = new ConcurrentBag<(int, long)>();
                strategy.ForEachBlock(Enumerable.Range(0, 3).Select(i => new Block64(new Range64(i, i + 1L), new Range64(0, 1))).ToArray(),
                    (threadIndex, block) => blocks64.Add((threadIndex, block.RowRange.StartIndex)));
                Assert.Equal(RoundRobinOfThree, blocks64.OrderBy(b => b.Item2));
            }
        }

        [Fact]
        public void SecondDisposeDoesNothing()
        {
            // The test has no assert: it passes if the second Dispose throws nothing.
            CCRThreadingStrategy strategy = new CCRThreadingStrategy("Test", 2);
            strategy.Dispose();
            strategy.Dispose();
        }
    }
}
