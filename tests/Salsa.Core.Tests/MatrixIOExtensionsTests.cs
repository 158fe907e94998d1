/*
 * Round-trips small matrices of several element types through MatrixIOExtensions in both formats.
 * The checks cover the values read back, the text layout and the binary file size, the error
 * messages for a text file of the wrong shape, and reading a row range into a target the size of
 * that range. Make builds every 4 × 3 input, and WriteThenRead does the temp-file round trip.
 */
using System;
using System.IO;
using System.Text;

using Salsa.Core.Blas;
using Xunit;

namespace Salsa.Core.Tests
{
    public class MatrixIOExtensionsTests
    {
        /// <summary>
        /// Matches the shape of the Write and Read extension methods, so both can be passed to
        /// WriteThenRead as method groups.
        /// </summary>
        private delegate void FileAction<T>(Matrix<T> matrix, string filePath, DataFormat dataFormat);

        [Fact]
        public void TextWriteAndReadKeepEveryElementType()
        {
            byte[] file;
            // Element [0, 1] is 1 + 0.12345, and text keeps three decimals, so 1.123 comes back,
            // not 1.12345.
            Assert.Equal(1.123, WriteThenRead(Make(i => i + 0.12345), DataFormat.Text, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file)[0, 1]);
            // Floating values on a line are separated by a comma and a space, and rows end with
            // Environment.NewLine.
            Assert.StartsWith("0.123, 1.123, 2.123" + Environment.NewLine, Encoding.UTF8.GetString(file));
            // Element [1, 2] is element 5, which is 5.5f; float text also keeps three decimals.
            Assert.Equal(5.5f, WriteThenRead(Make(i => i + 0.5f), DataFormat.Text, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file)[1, 2]);
            Assert.StartsWith("0.500, 1.500, 2.500" + Environment.NewLine, Encoding.UTF8.GetString(file));

            Matrix<ushort> ushorts = Make(i => (ushort)(60000 + i));
            Assert.Equal(ushorts.Elements, WriteThenRead(ushorts, DataFormat.Text, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            // Integer types are written without decimals and separated by single spaces. The
            // second row starts at 60003, above short's range, which still round-trips as ushort.
            Assert.StartsWith("60000 60001 60002" + Environment.NewLine + "60003 ", Encoding.UTF8.GetString(file));

            // These values lie above int.MaxValue, so the round trip needs uint handling; the int
            // and short cases below start at -3 to cover negatives.
            Matrix<uint> uints = Make(i => 4000000000u + (uint)i);
            Assert.Equal(uints.Elements, WriteThenRead(uints, DataFormat.Text, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Matrix<int> ints = Make(i => i - 3);
            Assert.Equal(ints.Elements, WriteThenRead(ints, DataFormat.Text, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Matrix<short> shorts = Make(i => (short)(i - 3));
            Assert.Equal(shorts.Elements, WriteThenRead(shorts, DataFormat.Text, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
        }

        [Fact]
        public void BinaryWriteAndReadKeepEveryElementType()
        {
            byte[] file;
            Matrix<double> doubles = Make(i => i + 0.12345);
            Assert.Equal(doubles.Elements, WriteThenRead(doubles, DataFormat.Binary, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            // 4 rows × 3 columns × 8 bytes per double: the file holds exactly the elements and
            // nothing else.
            Assert.Equal(4 * 3 * 8, file.Length);
            Matrix<float> floats = Make(i => i + 0.12345f);
            // In binary, 0.12345f comes back exactly, unlike the three-decimal text.
            Assert.Equal(floats.Elements, WriteThenRead(floats, DataFormat.Binary, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Assert.Equal(4 * 3 * 4, file.Length);
            Matrix<uint> uints = Make(i => 4000000000u + (uint)i);
            Assert.Equal(uints.Elements, WriteThenRead(uints, DataFormat.Binary, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Assert.Equal(4 * 3 * 4, file.Length);
            Matrix<int> ints = Make(i => i - 3);
            Assert.Equal(ints.Elements, WriteThenRead(ints, DataFormat.Binary, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Assert.Equal(4 * 3 * 4, file.Length);
            Matrix<ushort> ushorts = Make(i => (ushort)(60000 + i));
            Assert.Equal(ushorts.Elements, WriteThenRead(ushorts, DataFormat.Binary, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Assert.Equal(4 * 3 * 2, file.Length);
            Matrix<short> shorts = Make(i => (short)(i - 3));
            Assert.Equal(shorts.Elements, WriteThenRead(shorts, DataFormat.Binary, MatrixIOExtensions.Write, MatrixIOExtensions.Read, out file).Elements);
            Assert.Equal(4 * 3 * 2, file.Length);
        }

        [Fact]
        public void TextReadRefusesAWrongShape()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "1 2 3\n4 5\n");
                InvalidDataException error = Assert.Throws<InvalidDataException>(() => new Matrix<double>(2, 3).Read(path, DataFormat.Text));
                Assert.Equal("Unexpected number of columns on line 1", error.Message);

                // One full line against two expected rows fails on the row count instead.
                File.WriteAllText(path, "1 2 3\n");
                error = Assert.Throws<InvalidDataException>(() => new Matrix<double>(2, 3).Read(path, DataFormat.Text));
                Assert.Equal("Unexpected number of rows in file", error.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadRowRangeFillsATargetSizedToTheRange()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "not a row\n1, 2\n3\t4\nnot a row either\n");
                Matrix<double> text = new Matrix<double>(2, 2);
                text.ReadRowRange(new Range(1, 3), path, DataFormat.Text);
                Assert.Equal(new[] { new[] { 1.0, 2.0 }, new[] { 3.0, 4.0 } }, text.Elements);

                Make(i => i).Write(path, DataFormat.Binary);
                Matrix<int> binary = new Matrix<int>(2, 3);
                // Make(i => i) writes 0 to 11 row by row, so rows 1 and 2 are 3, 4, 5 and 6, 7, 8.
                // The target has two rows, one for each row of the range.
                binary.ReadRowRange(new Range(1, 3), path, DataFormat.Binary);
                Assert.Equal(new[] { new[] { 3, 4, 5 }, new[] { 6, 7, 8 } }, binary.Elements);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A 4 x 3 matrix whose element i, counted row by row, is value(i).
        /// </summary>
        private static Matrix<T> Make<T>(Func<int, T> value)
        {
            Matrix<T> matrix = new Matrix<T>(4, 3);
            for (int i = 0; i < 12; i++)
            {
                // Element i lands in row i / 3 and column i % 3; for example, i = 5 goes to [1,
                // 2].
                matrix[i / 3, i % 3] = value(i);
            }
            return matrix;
        }

        /// <summary>
        /// Writes source to a file, reads it into a new matrix of the same size and hands back
        /// the file's bytes.
        /// </summary>
        private static Matrix<T> WriteThenRead<T>(Matrix<T> source, DataFormat dataFormat, FileAction<T> write, FileAction<T> read, out byte[] file)
        {
            // GetTempFileName creates an empty file, and the finally deletes it even when the
            // write or the read throws.
            string path = Path.GetTempFileName();
            try
            {
                write(source, path, dataFormat);
                // The bytes are captured before the read, so callers can check the raw layout.
                file = File.ReadAllBytes(path);
                Matrix<T> target = new Matrix<T>(source.RowCount, source.ColumnCount);
                read(target, path, dataFormat);
                return target;
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
