/*
 * Square matrix of order n on MatrixR's row-major storage. Its read/write indexers hide the base
 * read-only ones, and it has an identity factory. GetTransposedIndex converts a flat position into
 * the flat position of the mirrored element.
 */
using System;

namespace StdLib.Math
{
    // this is a square matrix meant for the optimization Hessian
    public class MatrixSq : MatrixR
    {
        #region indexer

        /// <summary>
        /// Flat access with no bounds check of its own. Position i is row i / n, column i % n.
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

        /// <summary>
        /// For n = 3, i = 5 is (1, 2), and 3 * (5 % 3) + 5 / 3 = 7 is (2, 1). Diagonal positions
        /// map to themselves.
        /// </summary>
        public int GetTransposedIndex(int i)
        {
            return m_iDim1 * (i % m_iDim1) + i / m_iDim1;
        }

        /// <summary>
        /// Sets the diagonal of a new order-iMatDim matrix to 1.0 through the checked indexer.
        /// </summary>
        public static MatrixSq I(int iMatDim)
        {
            MatrixSq oIdentMat = new MatrixSq(iMatDim);
            for (int i = 0; i < iMatDim; ++i)
                oIdentMat[i, i] = 1.0;
            return oIdentMat;
        }

        #region construction

        public MatrixSq(int iDimMat) : base (iDimMat, iDimMat)
        {
        }

        public MatrixSq(MatrixSq oSrc) : base(oSrc)
        {
        }
        
        public MatrixSq(int iDimMat, string sFileName) : base (iDimMat, iDimMat, sFileName) // creation from matrix file
        {
        }

        #endregion
    }
}
