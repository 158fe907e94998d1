/*
 * Pairs a long row range with a long column range and exposes both as read-only; the struct checks
 * neither range.
 */
namespace Salsa.Core
{
    /// <summary>
    /// A block of a matrix with long indices.
    /// </summary>
    public struct Block64
    {
        private Range64 _rowRange;
        private Range64 _columnRange;

        public Block64(Range64 rowRange, Range64 columnRange)
        {
            _rowRange = rowRange;
            _columnRange = columnRange;
        }

        public Range64 RowRange
        {
            get { return _rowRange; }
        }

        public Range64 ColumnRange
        {
            get { return _columnRange; }
        }
    }
}
