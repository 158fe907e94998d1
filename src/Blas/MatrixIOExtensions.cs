/*
 * Moves dense matrices of double, float, uint, int, ushort and short between files and the Matrix
 * type, in either a delimited text layout or a raw binary layout. Each file-path overload opens a
 * FileStream, wraps it in a reader or writer chosen by the DataFormat value, and hands it to the
 * matching stream overload, which runs the element loop; the stream overloads can also be called
 * directly on an already open reader or writer. Text files hold one line per matrix row, with
 * values split on spaces, commas or tabs. Binary files hold every element in row-major order with
 * no header, so the file itself carries no dimensions. The caller therefore sizes the target
 * matrix before reading: full reads need both dimensions to match, and row-range reads need the
 * column count to match and room for every selected line.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;

namespace Salsa.Core.Blas
{
    /// <summary>
    /// Static class that provides I/O method extensions for the 'Matrix' object.
    /// </summary>
    public static class MatrixIOExtensions
    {
        #region READ

        #region Full Data Set

        /// <summary>
        /// Read from file into a matrix using the specified format.
        /// ***CALLER MUST MAKE SURE MATRIX IS THE SAME DIMENSIONS AS THE FILE ***
        /// </summary>
        /// <param name="target">Matrix to read data into.</param>
        /// <param name="filePath">Path to file.</param>
        /// <param name="dataFormat">Format of data in the file.</param>
        public static void Read(this Matrix<double> target, string filePath, DataFormat dataFormat)
        {
            // FileMode.Open throws FileNotFoundException when the path does not exist, and nothing
            // in the matrix is touched until the chosen stream overload starts filling it.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Only Text and Binary are handled; any other DataFormat value falls out of the
                // switch, so the file is opened and closed and the matrix is left as it was.
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        // Disposing the StreamReader at the end of this block also closes the
                        // FileStream; the outer using then disposes it a second time, which is
                        // allowed for a FileStream.
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Resolves to the StreamReader overload below, which checks the value
                            // count of every line and the total line count against the matrix.
                            target.Read(reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // Resolves to the BinaryReader overload, which reads exactly RowCount
                            // × ColumnCount doubles of 8 bytes each and does not check where the
                            // file ends.
                            target.Read(reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the double version; only the text parser and the binary element size of
        /// 4 bytes differ.
        /// </summary>
        public static void Read(this Matrix<float> target, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }

                    // Binary float data is 4 bytes per element, so a 3×4 matrix needs a file of at
                    // least 48 bytes.
                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// For uint the text parser rejects negative entries, so "-1" raises OverflowException
        /// rather than wrapping to a large value.
        /// </summary>
        public static void Read(this Matrix<uint> target, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // Each uint takes 4 bytes in the binary layout.
                            target.Read(reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// For int, text entries with a fractional part such as "3.5" fail to parse with
        /// FormatException, because Convert.ToInt32 accepts only whole numbers.
        /// </summary>
        public static void Read(this Matrix<int> target, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// For ushort, text values outside 0 to 65535 raise OverflowException, and binary data uses
        /// 2 bytes per element.
        /// </summary>
        public static void Read(this Matrix<ushort> target, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// For short, text values outside -32768 to 32767 raise OverflowException, and binary data
        /// uses 2 bytes per element.
        /// </summary>
        public static void Read(this Matrix<short> target, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.Read(reader);
                            break;
                        }
                }
            }
        }

        public static void Read(this Matrix<double> target, StreamReader reader)
        {
            // rowIndex counts lines read so far, counted from zero; it is both the target row for
            // the next line and the line number quoted in error messages.
            int rowIndex = 0;
            
            // The loop is driven by the file, not the matrix, so the final row check only catches
            // files with too few lines; with too many, the extra line is handed to the indexer at
            // row RowCount before that check is reached.
            while (!reader.EndOfStream)
            {
                // ReadLine strips the line terminator, so a file that ends with a newline produces
                // no extra empty line at the end.
                string s = reader.ReadLine();
                // Empty entries are removed, so runs of separators collapse: "1.5, 2,\t3" yields
                // three values. A blank line inside the file yields none and fails the column
                // check unless ColumnCount is 0.
                string[] vals = s.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // The count is checked before any value of the line is stored, so a short or long
                // line leaves its own row untouched, though earlier rows are already overwritten.
                if (vals.Length != target.ColumnCount)
                    throw new InvalidDataException("Unexpected number of columns on line " + rowIndex);

                for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                    target[rowIndex, colIndex] = Convert.ToDouble(vals[colIndex]);
                rowIndex++;
            }

            // Example: a 3×2 target and a file of two valid lines ends with rowIndex 2 and throws
            // here, with rows 0 and 1 already filled from the file.
            if (rowIndex != target.RowCount)
                throw new InvalidDataException("Unexpected number of rows in file");
        }

        /// <summary>
        /// Same line handling as the double reader; Convert.ToSingle rounds each value to the
        /// nearest float, so long decimal strings lose digits.
        /// </summary>
        public static void Read(this Matrix<float> target, StreamReader reader)
        {
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                string s = reader.ReadLine();
                string[] vals = s.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length != target.ColumnCount)
                    throw new InvalidDataException("Unexpected number of columns on line " + rowIndex);

                for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                    target[rowIndex, colIndex] = Convert.ToSingle(vals[colIndex]);
                rowIndex++;
            }

            if (rowIndex != target.RowCount)
                throw new InvalidDataException("Unexpected number of rows in file");
        }

        /// <summary>
        /// Same line handling as the double reader; Convert.ToUInt32 throws OverflowException for
        /// negative values or values above 4294967295.
        /// </summary>
        public static void Read(this Matrix<uint> target, StreamReader reader)
        {
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                string s = reader.ReadLine();
                string[] vals = s.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length != target.ColumnCount)
                    throw new InvalidDataException("Unexpected number of columns on line " + rowIndex);

                for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                    target[rowIndex, colIndex] = Convert.ToUInt32(vals[colIndex]);
                rowIndex++;
            }

            if (rowIndex != target.RowCount)
                throw new InvalidDataException("Unexpected number of rows in file");
        }

        /// <summary>
        /// Same line handling as the double reader; Convert.ToInt32 throws FormatException for
        /// tokens with a decimal point and OverflowException outside the int range.
        /// </summary>
        public static void Read(this Matrix<int> target, StreamReader reader)
        {
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                string s = reader.ReadLine();
                string[] vals = s.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length != target.ColumnCount)
                    throw new InvalidDataException("Unexpected number of columns on line " + rowIndex);

                for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                    target[rowIndex, colIndex] = Convert.ToInt32(vals[colIndex]);
                rowIndex++;
            }

            if (rowIndex != target.RowCount)
                throw new InvalidDataException("Unexpected number of rows in file");
        }

        /// <summary>
        /// Same line handling as the double reader; this accepts the space-separated lines that the
        /// ushort text writer produces, and values above 65535 throw OverflowException.
        /// </summary>
        public static void Read(this Matrix<ushort> target, StreamReader reader)
        {
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                string s = reader.ReadLine();
                string[] vals = s.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length != target.ColumnCount)
                    throw new InvalidDataException("Unexpected number of columns on line " + rowIndex);

                for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                    target[rowIndex, colIndex] = Convert.ToUInt16(vals[colIndex]);
                rowIndex++;
            }

            if (rowIndex != target.RowCount)
                throw new InvalidDataException("Unexpected number of rows in file");
        }

        /// <summary>
        /// Same line handling as the double reader; Convert.ToInt16 throws OverflowException
        /// outside -32768 to 32767.
        /// </summary>
        public static void Read(this Matrix<short> target, StreamReader reader)
        {
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                string s = reader.ReadLine();
                string[] vals = s.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length != target.ColumnCount)
                    throw new InvalidDataException("Unexpected number of columns on line " + rowIndex);

                for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                    target[rowIndex, colIndex] = Convert.ToInt16(vals[colIndex]);
                rowIndex++;
            }

            if (rowIndex != target.RowCount)
                throw new InvalidDataException("Unexpected number of rows in file");
        }

        /// <summary>
        /// Fills row by row through Elements in the same order the BinaryWriter overload writes, so
        /// a 3×4 matrix takes 96 bytes. If the stream ends early, ReadDouble throws
        /// EndOfStreamException with the earlier elements already stored; bytes left over after the
        /// last element are ignored.
        /// </summary>
        public static void Read(this Matrix<double> target, BinaryReader reader)
        {
            for (int rowIndex = 0; rowIndex < target.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                    target.Elements[rowIndex][colIndex] = reader.ReadDouble();
        }

        /// <summary>
        /// Same row-major walk as the double reader at 4 bytes per float; a 3×4 matrix consumes 48
        /// bytes.
        /// </summary>
        public static void Read(this Matrix<float> target, BinaryReader reader)
        {
            for (int rowIndex = 0; rowIndex < target.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                    target.Elements[rowIndex][colIndex] = reader.ReadSingle();
        }

        /// <summary>
        /// Same row-major walk at 4 bytes per uint; BinaryReader decodes each value as
        /// little-endian.
        /// </summary>
        public static void Read(this Matrix<uint> target, BinaryReader reader)
        {
            for (int rowIndex = 0; rowIndex < target.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                    target.Elements[rowIndex][colIndex] = reader.ReadUInt32();
        }

        /// <summary>
        /// Same row-major walk at 4 bytes per int, decoded as little-endian two's complement.
        /// </summary>
        public static void Read(this Matrix<int> target, BinaryReader reader)
        {
            for (int rowIndex = 0; rowIndex < target.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                    target.Elements[rowIndex][colIndex] = reader.ReadInt32();
        }

        /// <summary>
        /// Same row-major walk at 2 bytes per ushort; a 3×4 matrix consumes 24 bytes.
        /// </summary>
        public static void Read(this Matrix<ushort> target, BinaryReader reader)
        {
            for (int rowIndex = 0; rowIndex < target.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                    target.Elements[rowIndex][colIndex] = reader.ReadUInt16();
        }

        /// <summary>
        /// Same row-major walk at 2 bytes per short, decoded as little-endian.
        /// </summary>
        public static void Read(this Matrix<short> target, BinaryReader reader)
        {
            for (int rowIndex = 0; rowIndex < target.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                    target.Elements[rowIndex][colIndex] = reader.ReadInt16();
        }

        #endregion

        #endregion

        #region WRITE

        #region Full Data Set

        /// <summary>
        /// Write matrix to a file using the specified format.
        /// </summary>
        /// <param name="source">Matrix to write to file.</param>
        /// <param name="filePath">Path to file.</param>
        /// <param name="dataFormat">Format to write data.</param>
        public static void Write(this Matrix<double> source, string filePath, DataFormat dataFormat)
        {
            // FileMode.Create empties an existing file or creates a new one before the format is
            // looked at, so a DataFormat other than Text or Binary leaves an empty file behind.
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        // The StreamWriter buffers text and flushes it when disposed at the end of
                        // this block, so the data reaches the file only once the block is left.
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            // Resolves to the StreamWriter overload below, which writes three
                            // decimal places per value.
                            source.Write(writer);
                            break;
                        }
                    case DataFormat.Binary:
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            // Resolves to the BinaryWriter overload, which writes 8 bytes per
                            // element in row-major order.
                            source.Write(writer);
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Same dispatch as the double version; text output uses three decimal places and binary
        /// output 4 bytes per element.
        /// </summary>
        public static void Write(this Matrix<float> source, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                    case DataFormat.Binary:
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Same dispatch as the double version; uint text output is exact, so it reads back
        /// unchanged.
        /// </summary>
        public static void Write(this Matrix<uint> source, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                    case DataFormat.Binary:
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Same dispatch as the double version for int matrices.
        /// </summary>
        public static void Write(this Matrix<int> source, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                switch (dataFormat )
                {
                    case DataFormat.Text:
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                    case DataFormat.Binary:
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                }
                
            }
        }

        public static void Write(this Matrix<ushort> source, string filePath, DataFormat dataFormat)
        {
            //need a buffer because we are writing huge amounts of data with smaller data types
            //and it is much slower than writing doubles.
            int bufferSize = 1048576; //1MB
            // FileShare.None stops other handles from opening the file while it is written; the
            // buffer size changes only how FileStream batches its writes, not the bytes that end
            // up in the file.
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write,FileShare.None, bufferSize))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            // The ushort text writer separates values with single spaces rather
                            // than ", ", which the text readers still split correctly.
                            source.Write(writer);
                            break;
                        }
                    case DataFormat.Binary:
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                }

            }
            
        }

        /// <summary>
        /// Same dispatch as the double version for short matrices, with the default FileStream
        /// buffer.
        /// </summary>
        public static void Write(this Matrix<short> source, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {

                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                    case DataFormat.Binary:
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            source.Write(writer);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Each matrix row becomes one text line with values joined by ", " and ended by WriteLine;
        /// the text readers split on commas and spaces, so the output reads back into a matrix of
        /// the same shape.
        /// </summary>
        public static void Write(this Matrix<double> source, StreamWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                {
                    if (colIndex != 0)
                        writer.Write(", ");
                    // "F3" fixes three decimal places: 2.71828 becomes "2.718" and 0.0004 becomes
                    // "0.000", so a text round trip loses precision. ToString also uses the
                    // current culture's number format.
                    writer.Write(source.Elements[rowIndex][colIndex].ToString("F3"));
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Same layout as the double text writer for float values.
        /// </summary>
        public static void Write(this Matrix<float> source, StreamWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                {
                    if (colIndex != 0)
                        writer.Write(", ");
                    // "F3" on a float gives the same three-decimal rounding, for example 0.1f is
                    // written as "0.100".
                    writer.Write(source.Elements[rowIndex][colIndex].ToString("F3"));
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// uint values are written in full with no decimals, so a text round trip through the uint
        /// reader is exact.
        /// </summary>
        public static void Write(this Matrix<uint> source, StreamWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                {
                    if (colIndex != 0)
                        writer.Write(", ");
                    writer.Write(source.Elements[rowIndex][colIndex].ToString());
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Same layout as the uint text writer; negative values keep their leading minus sign,
        /// which Convert.ToInt32 reads back.
        /// </summary>
        public static void Write(this Matrix<int> source, StreamWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                {
                    if (colIndex != 0)
                        writer.Write(", ");
                    writer.Write(source.Elements[rowIndex][colIndex].ToString());
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Only this writer separates values with a single space; lines still parse with the shared
        /// separator set of space, comma and tab.
        /// </summary>
        public static void Write(this Matrix<ushort> source, StreamWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                {
                    if (colIndex != 0)
                        writer.Write(" ");
                    writer.Write(source.Elements[rowIndex][colIndex].ToString());
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Same ", " layout as the int text writer for short values.
        /// </summary>
        public static void Write(this Matrix<short> source, StreamWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                {
                    if (colIndex != 0)
                        writer.Write(", ");
                    writer.Write(source.Elements[rowIndex][colIndex].ToString());
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Writes each element in row-major order through BinaryWriter.Write(double), 8
        /// little-endian bytes per value with no header, so reading back needs a matrix of the same
        /// shape; a 3×4 matrix gives 96 bytes.
        /// </summary>
        public static void Write(this Matrix<double> source, BinaryWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                    writer.Write(source.Elements[rowIndex][colIndex]);
        }

        /// <summary>
        /// Each float goes through BinaryWriter.Write(float), 4 bytes per element, so a 3×4 matrix
        /// gives 48 bytes.
        /// </summary>
        public static void Write(this Matrix<float> source, BinaryWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                    writer.Write(source.Elements[rowIndex][colIndex]);
        }

        /// <summary>
        /// Each uint is written as 4 little-endian bytes, matching ReadUInt32 in the reader.
        /// </summary>
        public static void Write(this Matrix<uint> source, BinaryWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                    writer.Write(source.Elements[rowIndex][colIndex]);
        }

        /// <summary>
        /// Each int is written as 4 little-endian bytes, matching ReadInt32 in the reader.
        /// </summary>
        public static void Write(this Matrix<int> source, BinaryWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                    writer.Write(source.Elements[rowIndex][colIndex]);
        }

        /// <summary>
        /// Each ushort is written as 2 bytes, so a matrix of N elements produces exactly 2N bytes.
        /// </summary>
        public static void Write(this Matrix<ushort> source, BinaryWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                    writer.Write(source.Elements[rowIndex][colIndex]);
        }

        /// <summary>
        /// Each short is written as 2 little-endian bytes, matching ReadInt16 in the reader.
        /// </summary>
        public static void Write(this Matrix<short> source, BinaryWriter writer)
        {
            for (int rowIndex = 0; rowIndex < source.RowCount; rowIndex++)
                for (int colIndex = 0; colIndex < source.ColumnCount; colIndex++)
                    writer.Write(source.Elements[rowIndex][colIndex]);
        }

        #endregion

        #endregion

        #region Specified Row Range

        /// <summary>
        /// Read from file into a matrix using the specified format.
        /// ***CALLER MUST MAKE SURE MATRIX IS THE SAME NUMBER OF COLUMNS AS THE FILE ***
        /// </summary>
        /// <param name="target">Matrix to read data into.</param>
        /// <param name="filePath">Path to file.</param>
        /// <param name="dataFormat"> format of data in the file.</param>
        public static void ReadRowRange(this Matrix<double> target, Range rowRange, string filePath, DataFormat dataFormat)
        {
            // Dispatches like the full-file Read, but hands the range to the stream overload,
            // which fills target rows from 0 upward with the selected file rows.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Resolves to the StreamReader overload, which stops reading once the
                            // line index reaches rowRange.EndIndex.
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // Resolves to the BinaryReader overload, which reads EndIndex rows of
                            // ColumnCount doubles and keeps only those in the range.
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the double version for float matrices.
        /// </summary>
        public static void ReadRowRange(this Matrix<float> target, Range rowRange, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the double version for uint matrices.
        /// </summary>
        public static void ReadRowRange(this Matrix<uint> target, Range rowRange, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the double version for int matrices.
        /// </summary>
        public static void ReadRowRange(this Matrix<int> target, Range rowRange, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the double version for ushort matrices.
        /// </summary>
        public static void ReadRowRange(this Matrix<ushort> target, Range rowRange, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the double version for short matrices.
        /// </summary>
        public static void ReadRowRange(this Matrix<short> target, Range rowRange, string filePath, DataFormat dataFormat)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                switch (dataFormat)
                {
                    case DataFormat.Text:
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }

                    case DataFormat.Binary:
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            target.ReadRowRange(rowRange, reader);
                            break;
                        }
                }
            }
        }

        public static void ReadRowRange(this Matrix<double> target, Range rowRange, StreamReader reader)
        {
            // lineIndex counts every line from the start of the file, including those outside the
            // range; it is the number quoted in error messages.
            int lineIndex = 0;
            // rowIndex counts only the lines the range accepts and is the target row each one
            // lands in.
            int rowIndex = 0;

            // No total count is checked: if the file ends before the range does, the loop exits
            // normally and the remaining target rows keep their previous values.
            while (!reader.EndOfStream)
            {
                if (lineIndex >= rowRange.EndIndex)
                    return;

                // Lines before the range still have to be read, because a text stream can only be
                // walked forward one line at a time.
                string line = reader.ReadLine();
                // Lines outside the range are never split or parsed, so malformed data there goes
                // unnoticed.
                if (rowRange.Contains(lineIndex))
                {
                    string[] vals = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length != target.ColumnCount)
                        throw new InvalidDataException("Unexpected number of columns on line " + lineIndex);

                    for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                        target[rowIndex, colIndex] = Convert.ToDouble(vals[colIndex]);
                    rowIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Same line skipping as the double version, parsing kept lines with Convert.ToSingle.
        /// </summary>
        public static void ReadRowRange(this Matrix<float> target, Range rowRange, StreamReader reader)
        {
            int lineIndex = 0;
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                if (lineIndex >= rowRange.EndIndex)
                    return;

                string line = reader.ReadLine();
                if (rowRange.Contains(lineIndex))
                {
                    string[] vals = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length != target.ColumnCount)
                        throw new InvalidDataException("Unexpected number of columns on line " + lineIndex);

                    for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                        target[rowIndex, colIndex] = Convert.ToSingle(vals[colIndex]);
                    rowIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Same line skipping as the double version, parsing kept lines with Convert.ToUInt32,
        /// which rejects negative values.
        /// </summary>
        public static void ReadRowRange(this Matrix<uint> target, Range rowRange, StreamReader reader)
        {
            int lineIndex = 0;
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                if (lineIndex >= rowRange.EndIndex)
                    return;

                string line = reader.ReadLine();
                if (rowRange.Contains(lineIndex))
                {
                    string[] vals = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length != target.ColumnCount)
                        throw new InvalidDataException("Unexpected number of columns on line " + lineIndex);

                    for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                        target[rowIndex, colIndex] = Convert.ToUInt32(vals[colIndex]);
                    rowIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Same line skipping as the double version, parsing kept lines with Convert.ToInt32.
        /// </summary>
        public static void ReadRowRange(this Matrix<int> target, Range rowRange, StreamReader reader)
        {
            int lineIndex = 0;
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                if (lineIndex >= rowRange.EndIndex)
                    return;

                string line = reader.ReadLine();
                if (rowRange.Contains(lineIndex))
                {
                    string[] vals = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length != target.ColumnCount)
                        throw new InvalidDataException("Unexpected number of columns on line " + lineIndex);

                    for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                        target[rowIndex, colIndex] = Convert.ToInt32(vals[colIndex]);
                    rowIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Same line skipping as the double version, parsing kept lines with Convert.ToUInt16 in
        /// the range 0 to 65535.
        /// </summary>
        public static void ReadRowRange(this Matrix<ushort> target, Range rowRange, StreamReader reader)
        {
            int lineIndex = 0;
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                if (lineIndex >= rowRange.EndIndex)
                    return;

                string line = reader.ReadLine();
                if (rowRange.Contains(lineIndex))
                {
                    string[] vals = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length != target.ColumnCount)
                        throw new InvalidDataException("Unexpected number of columns on line " + lineIndex);

                    for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                        target[rowIndex, colIndex] = Convert.ToUInt16(vals[colIndex]);
                    rowIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Same line skipping as the double version, parsing kept lines with Convert.ToInt16 in the
        /// range -32768 to 32767.
        /// </summary>
        public static void ReadRowRange(this Matrix<short> target, Range rowRange, StreamReader reader)
        {
            int lineIndex = 0;
            int rowIndex = 0;

            while (!reader.EndOfStream)
            {
                if (lineIndex >= rowRange.EndIndex)
                    return;

                string line = reader.ReadLine();
                if (rowRange.Contains(lineIndex))
                {
                    string[] vals = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length != target.ColumnCount)
                        throw new InvalidDataException("Unexpected number of columns on line " + lineIndex);

                    for (int colIndex = 0; colIndex < vals.Length; colIndex++)
                        target[rowIndex, colIndex] = Convert.ToInt16(vals[colIndex]);
                    rowIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Raw binary has no line breaks, so rows outside the range are still read and thrown away,
        /// one element at a time, to keep the reader on row boundaries. The loop walks the
        /// stream up to rowRange.EndIndex, and each row takes ColumnCount values.
        /// </summary>
        public static void ReadRowRange(this Matrix<double> target, Range rowRange,BinaryReader reader)
        {
            // newRowIndex is the next target row; it advances only for rows the range accepts, so
            // the selected rows are packed from row 0.
            int newRowIndex = 0;
            // Unlike the text version this loop does not look at the stream length, so a file with
            // fewer than EndIndex rows throws EndOfStreamException from the reader.
            for (int currentRowIndex = 0; currentRowIndex < rowRange.EndIndex; currentRowIndex++)
            {
                // Rows for which Contains holds are copied; with ColumnCount 4 and a range holding
                // rows 2 to 4, file rows 2, 3 and 4 become target rows 0, 1 and 2.
                if (rowRange.Contains(currentRowIndex))
                {
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        target.Elements[newRowIndex][colIndex] = reader.ReadDouble();
                    newRowIndex++;
                }
                else
                {
                    // Each skipped double advances the stream by 8 bytes, so with ColumnCount 4
                    // every skipped row costs 32 bytes; the row stride comes from the target, so
                    // its column count must equal the file's.
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        reader.ReadDouble();
                }
            }
        }

        public static void ReadRowRange(this Matrix<float> target, Range rowRange,BinaryReader reader)
        {
            // Same selection as the double version; each float element is 4 bytes.
            int newRowIndex = 0;
            for (int currentRowIndex = 0; currentRowIndex < rowRange.EndIndex; currentRowIndex++)
            {
                if (rowRange.Contains(currentRowIndex))
                {
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        target.Elements[newRowIndex][colIndex] = reader.ReadSingle();
                    newRowIndex++;
                }
                else
                {
                    // Skipping a float row of ColumnCount 4 moves the stream 16 bytes.
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        reader.ReadSingle();
                }
            }
        }

        public static void ReadRowRange(this Matrix<uint> target, Range rowRange,BinaryReader reader)
        {
            // Same selection as the double version; each uint element is 4 bytes.
            int newRowIndex = 0;
            for (int currentRowIndex = 0; currentRowIndex < rowRange.EndIndex; currentRowIndex++)
            {
                if (rowRange.Contains(currentRowIndex))
                {
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        target.Elements[newRowIndex][colIndex] = reader.ReadUInt32();
                    newRowIndex++;
                }
                else
                {
                    // Skipped uint values are read and discarded so the next row starts on its own
                    // boundary.
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        reader.ReadUInt32();
                }
            }
        }

        public static void ReadRowRange(this Matrix<int> target, Range rowRange,BinaryReader reader)
        {
            // Same selection as the double version; each int element is 4 bytes.
            int newRowIndex = 0;
            for (int currentRowIndex = 0; currentRowIndex < rowRange.EndIndex; currentRowIndex++)
            {
                if (rowRange.Contains(currentRowIndex))
                {
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        target.Elements[newRowIndex][colIndex] = reader.ReadInt32();
                    newRowIndex++;
                }
                else
                {
                    // Skipping an int row of ColumnCount 4 moves the stream 16 bytes.
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        reader.ReadInt32();
                }
            }
        }

        public static void ReadRowRange(this Matrix<ushort> target, Range rowRange,BinaryReader reader)
        {
            // Same selection as the double version; each ushort element is 2 bytes.
            int newRowIndex = 0;
            for (int currentRowIndex = 0; currentRowIndex < rowRange.EndIndex; currentRowIndex++)
            {
                if (rowRange.Contains(currentRowIndex))
                {
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        target.Elements[newRowIndex][colIndex] = reader.ReadUInt16();
                    newRowIndex++;
                }
                else
                {
                    // Skipping a ushort row of ColumnCount 4 moves the stream 8 bytes.
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        reader.ReadUInt16();
                }
            }
        }

        public static void ReadRowRange(this Matrix<short> target, Range rowRange,BinaryReader reader)
        {
            // Same selection as the double version; each short element is 2 bytes.
            int newRowIndex = 0;
            for (int currentRowIndex = 0; currentRowIndex < rowRange.EndIndex; currentRowIndex++)
            {
                if (rowRange.Contains(currentRowIndex))
                {
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        target.Elements[newRowIndex][colIndex] = reader.ReadInt16();
                    newRowIndex++;
                }
                else
                {
                    // Skipped short values are read and discarded, 2 bytes each, keeping the
                    // reader on row boundaries up to EndIndex.
                    for (int colIndex = 0; colIndex < target.ColumnCount; colIndex++)
                        reader.ReadInt16();
                }
            }
        }


        #endregion

    }
}
