/*
 * Round-trip tests for writing matrices and vectors as text files and reading them back, including
 * the symmetry check done on reading. Each test instance gets its own temporary file, which
 * Dispose deletes.
 */
using System;
using System.IO;
using StdLib.Math;
using Xunit;

namespace StdLib.Tests
{
    public class MatrixFileTests : IDisposable
    {
        private readonly string m_sFile = Path.GetTempFileName();

        public void Dispose() { File.Delete(m_sFile); }

        [Fact]
        public void MatrixR_WrittenToTextFile_ReadsBack()
        {
            Matrix oM = new Matrix(2, 3);
            for (int i = 0; i < 6; i++)
                oM[i] = i - 2.5;
            oM.WriteToFileTxt(m_sFile, "R");
            MatrixR oRead = new MatrixR(2, 3, m_sFile);
            Assert.Equal(2, oRead.Dim1);
            // Flat index 3 is row 1, column 0, which was written as 3 - 2.5 = 0.5.
            Assert.Equal(0.5, oRead[1, 0]);
            Assert.Equal(new Vector(oM).InternalArray, new Vector(oRead).InternalArray);
            // Asking for more rows than the file holds throws.
            Assert.Throws<Exception>(() => new MatrixR(3, 3, m_sFile));

            Vector vV = new Vector(new[] { 1.25, -3.0 }, false);
            vV.WriteToFileTxt(m_sFile, "R");
            Assert.Equal(vV.InternalArray, new Vector(new VectorR(m_sFile)).InternalArray);
        }

        [Fact]
        public void MatrixSymAndSq_ReadFromTextFile_SymmetryIsChecked()
        {
            File.WriteAllText(m_sFile, "1\t2\t3\n2\t5\t6\n3\t6\t9");
            MatrixSym oSym = new MatrixSym(3, m_sFile);
            Assert.Equal(6.0, oSym[2, 1]);
            Assert.Equal(9.0, new MatrixSq(3, m_sFile)[2, 2]);

            // Only cell [2,1] changes, from 6 to 7, so it no longer matches [1,2] and MatrixSym
            // rejects the file.
            File.WriteAllText(m_sFile, "1\t2\t3\n2\t5\t6\n3\t7\t9");
            Exception oError = Assert.Throws<Exception>(() => new MatrixSym(3, m_sFile));
            Assert.Contains("not symmetric", oError.Message);
        }
    }
}
