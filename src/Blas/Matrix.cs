/*
 * Keeps a dense matrix as an outer array holding one separate array per row. The counts are fixed
 * at construction, and the indexer reads and writes single cells.
 */
namespace Salsa.Core.Blas
{
    /// <summary>
    /// A dense matrix stored as one array per row.
    /// </summary>
    public class Matrix<T>
    {
        private int _rowCount;
        private int _columnCount;
        private T[][] _elements;

        public Matrix(int rowCount, int columnCount)
        {
            _rowCount = rowCount;
            _columnCount = columnCount;
            _elements = new T[rowCount][];
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                _elements[rowIndex] = new T[columnCount];
            }
        }

        public int RowCount
        {
            get { return _rowCount; }
        }

        public int ColumnCount
        {
            get { return _columnCount; }
        }

        /// <summary>
        /// Hands out the live row arrays, so writing through them changes the matrix.
        /// </summary>
        public T[][] Elements
        {
            get { return _elements; }
        }

        /// <summary>
        /// Indexes row first, then column, with no range check beyond the arrays' own.
        /// </summary>
        public T this[int rowIndex, int columnIndex]
        {
            get { return _elements[rowIndex][columnIndex]; }
            set { _elements[rowIndex][columnIndex] = value; }
        }
    }
}
