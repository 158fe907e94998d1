namespace Salsa.Core
{
    /// <summary>
    /// A block of a matrix: the rows of RowRange crossed with the columns of ColumnRange.
    /// </summary>
    public struct Block
    {
        private Range _rowRange;
        private Range _columnRange;

        public Block(Range rowRange, Range columnRange)
        {
            _rowRange = rowRange;
            _columnRange = columnRange;
        }

        public Range RowRange
        {
            get { return _rowRange; }
        }

        public Range ColumnRange
        {
            get { return _columnRange; }
        }
    }
}
