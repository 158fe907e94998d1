namespace Salsa.Core
{
    /// <summary>
    /// A range of indices from StartIndex up to, but not including, EndIndex.
    /// </summary>
    public struct Range
    {
        private int _startIndex;
        private int _endIndex;

        public Range(int startIndex, int endIndex)
        {
            _startIndex = startIndex;
            _endIndex = endIndex;
        }

        public int StartIndex
        {
            get { return _startIndex; }
        }

        public int EndIndex
        {
            get { return _endIndex; }
        }

        public bool Contains(int index)
        {
            return _startIndex <= index && index < _endIndex;
        }
    }
}
