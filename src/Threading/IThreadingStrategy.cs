/*
 * Declares an action type for each kind of work item. Each takes a slot index and, where there is
 * one, the range or block it is handed. The interface pairs every loop with an overload that takes
 * an explicit slot count.
 */
namespace Salsa.Core.Threading
{
    public delegate void ForEachAction(int threadIndex);

    public delegate void ForEachRangeAction(int threadIndex, Range range);

    public delegate void ForEachBlockAction(int threadIndex, Block block);

    public delegate void ForEachRange64Action(int threadIndex, Range64 range);

    public delegate void ForEachBlock64Action(int threadIndex, Block64 block);

    /// <summary>
    /// Runs parallel loops over thread slots, ranges and blocks. The overloads without a slot
    /// count use ThreadCount slots.
    /// </summary>
    public interface IThreadingStrategy
    {
        int ThreadCount { get; }

        void ForEach(ForEachAction action);

        void ForEach(int numThreadsToRun, ForEachAction action);

        /// <summary>
        /// The Range and Range64 overloads share the name ForEachRange and are told apart by the
        /// element type of the array and the delegate; the block overloads work the same way.
        /// </summary>
        void ForEachRange(Range[] ranges, ForEachRangeAction action);

        void ForEachRange(Range[] ranges, int numThreadsToRun, ForEachRangeAction action);

        void ForEachBlock(Block[] blocks, ForEachBlockAction action);

        void ForEachBlock(Block[] blocks, int numThreadsToRun, ForEachBlockAction action);

        void ForEachRange(Range64[] ranges, ForEachRange64Action action);

        void ForEachRange(Range64[] ranges, int numThreadsToRun, ForEachRange64Action action);

        void ForEachBlock(Block64[] blocks, ForEachBlock64Action action);

        void ForEachBlock(Block64[] blocks, int numThreadsToRun, ForEachBlock64Action action);
    }
}
