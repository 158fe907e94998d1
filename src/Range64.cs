namespace Salsa.Core
{
    /// <summary>
    /// A range of long indices from StartIndex up to, but not including, EndIndex.
    /// </summary>
    public struct Range64
    {
        private long _startIndex;
        private long _endIndex;

        public Range64(long startIndex, long endIndex)
        {
            _startIndex = startIndex;
            _endIndex = endIndex;
        }

        public long StartIndex
        {
            get { return _startIndex; }
        }

        public long EndIndex
        {
            get { return _endIndex; }
        }
    }
}
