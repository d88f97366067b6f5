/*
 * Adds write access to the row-major element storage inherited from MatrixR, and fills a whole row
 * or column from a vector. Both indexers are declared with new, so they take effect only when the
 * object is reached through a Matrix reference. Through a MatrixR reference the 2D indexer stays
 * read-only.
 */
using System;

namespace StdLib.Math
{
    [Serializable]
    public class Matrix : MatrixR
    {
        #region indexer

        /// <summary>
        /// Reads and writes the flat storage directly, with no bounds check of its own. Flat
        /// position i is row i / Dim2, column i % Dim2.
        /// </summary>
        public new double this[int i]
        {
            get
            {
                return m_adV[i];
            }
            set
            {
                m_adV[i] = value;
            }
        }

        /// <summary>
        /// Checks both indices before mapping them through MatrixToVectorIndex. For example, in a
        /// 3x4 matrix (1, 2) maps to 1*4 + 2 = 6.
        /// </summary>
        public new double this[int i, int j] // accessor for both reading and writing
        {
            get
            {
                if (i < 0 || i >= m_iDim1)
                    throw new Exception("Invalid first index (row) to access (read) matrix element.");
                if (j < 0 || j >= m_iDim2)
                    throw new Exception("Invalid second index (column) to access (read) matrix element.");
                return m_adV[MatrixToVectorIndex(i, j)];
            }
            set
            {
                if (i < 0 || i >= m_iDim1)
                    throw new Exception("Invalid first index (row) to access (read) matrix element.");
                if (j < 0 || j >= m_iDim2)
                    throw new Exception("Invalid second index (column) to access (read) matrix element.");
                m_adV[MatrixToVectorIndex(i, j)] = value;
            }
        }

        #endregion

        #region real number matrix operations

        /// <summary>
        /// Copies vX into column iCol. The column must exist and vX.Dim must equal the row count.
        /// </summary>
        public void InitColumn(int iCol, VectorR vX)
        {
            if (iCol < 0 || iCol >= m_iDim2)
                throw new MathException("Matrix Error: invalid index for the column to init.", MathException.ExceptionTypes.Indexing);
            if (vX.Dim != m_iDim1)
                throw new MathException("Matrix Error: invalid vector dim to use as a column init.", MathException.ExceptionTypes.Dim);
            for (int i = 0; i < m_iDim1; i++)
                m_adV[MatrixToVectorIndex(i, iCol)] = vX[i];
        }

        /// <summary>
        /// Mirror of InitColumn: vX.Dim must equal the column count.
        /// </summary>
        public void InitRow(int iRow, VectorR vX)
        {
            if (iRow < 0 || iRow >= m_iDim1)
                throw new MathException("Matrix Error: invalid index for the row to init.", MathException.ExceptionTypes.Indexing);
            if (vX.Dim != m_iDim2)
                throw new MathException("Matrix Error: invalid vector dim to use as a row init.", MathException.ExceptionTypes.Dim);
            for (int j = 0; j < m_iDim2; j++)
                m_adV[MatrixToVectorIndex(iRow, j)] = vX[j];
        }

        #endregion

        #region construction

        public Matrix(int iDim1, int iDim2)
            :
            base(iDim1, iDim2)
        {
        }

        public Matrix(MatrixR oSrc)
            :
            base(oSrc)
        {
        }

        #endregion
    }
}
