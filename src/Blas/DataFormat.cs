namespace Salsa.Core.Blas
{
    /// <summary>
    /// How a matrix is stored in a file: text, one row a line, or raw binary in row-major order.
    /// </summary>
    public enum DataFormat
    {
        Text,
        Binary
    }
}
