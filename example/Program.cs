/*
 * Checks the arguments, reads a rows × columns text matrix from the given file, squares every
 * element in place on two slots, writes the result as binary to the same path plus ".bin", reads
 * the last row of that binary file back into a one-row matrix, and prints all rows and then that
 * row. Bad arguments or a failing construct or read print a message and return 1.
 */
using System;

using Salsa.Core.Blas;
using Salsa.Core.Threading;

using Range = Salsa.Core.Range;

namespace Example
{
    /// <summary>
    /// Squares a text matrix on two threads, writes it as binary and reads its last row back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int rowCount;
            int columnCount;
            // The count check comes first, and || stops early, so the parses never touch a missing
            // argument.
            if (args.Length != 3 || !int.TryParse(args[1], out rowCount) || !int.TryParse(args[2], out columnCount))
            {
                Console.WriteLine("Usage: dotnet run --project example -- <matrix file> <rows> <columns>");
                return 1;
            }

            string path = args[0];
            Matrix<double> matrix;
            try
            {
                // Construction sits inside the try with the read, so an error from either one is
                // printed and ends the run with exit code 1.
                matrix = new Matrix<double>(rowCount, columnCount);
                matrix.Read(path, DataFormat.Text);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return 1;
            }

            using (CCRThreadingStrategy strategy = new CCRThreadingStrategy("Example", 2))
            {
                // One range of rows for each of the two slots.
                Range[] ranges = { new Range(0, rowCount / 2), new Range(rowCount / 2, rowCount) };
                // Each slot squares only the rows of its own range, so no two calls touch the same
                // element. For 5 rows the ranges are [0, 2) and [2, 5).
                strategy.ForEachRange(ranges, delegate(int threadIndex, Range range)
                {
                    for (int rowIndex = range.StartIndex; rowIndex < range.EndIndex; rowIndex++)
                        for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                            matrix[rowIndex, columnIndex] *= matrix[rowIndex, columnIndex];
                });

                // This runs after ForEachRange has returned, so the file holds the squared values.
                matrix.Write(path + ".bin", DataFormat.Binary);
                Matrix<double> lastRow = new Matrix<double>(1, columnCount);
                // The range [rowCount - 1, rowCount) is one row long, which matches the one-row
                // target; for 4 rows it is [3, 4).
                lastRow.ReadRowRange(new Range(rowCount - 1, rowCount), path + ".bin", DataFormat.Binary);

                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    // string.Join takes each row array as a sequence and puts a space between its
                    // elements.
                    Console.WriteLine(string.Join(" ", matrix.Elements[rowIndex]));
                }
                Console.WriteLine("Last row: " + string.Join(" ", lastRow.Elements[0]));
            }
            return 0;
        }
    }
}
