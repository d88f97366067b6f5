/*
 * Square matrix whose setters keep it symmetric by writing every value twice, at its position and
 * at its mirror across the diagonal, so reads need no extra work. GetTransposedIndex supplies the
 * mirror for flat positions. The file constructor checks loaded data for exact symmetry.
 */
using System;

namespace StdLib.Math
{
    public class MatrixSym : MatrixR // this is a symmetric square matrix meant for the optimization Hessian
    {
        #region indexer
        public new double this[int i]
        {
            get
            {
                return m_adV[i];
            }
            set
            {
                // With order 3, setting position 1 (row 0, column 1) also sets position 3 (row 1,
                // column 0).
                m_adV[i] = value;
                m_adV[GetTransposedIndex(i)] = value;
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
                // On the diagonal, i == j, so both writes hit the same cell.
                m_adV[MatrixToVectorIndex(i, j)] = value;
                m_adV[MatrixToVectorIndex(j, i)] = value;
            }
        }
        #endregion

        /// <summary>
        /// Same mapping as in MatrixSq: i is row i / n, column i % n, and the result is column * n
        /// + row.
        /// </summary>
        public int GetTransposedIndex(int i)
        {
            return m_iDim1 * (i % m_iDim1) + i / m_iDim1;
        }

        /// <summary>
        /// Each diagonal write goes through the mirroring setter, which for i == j touches a single
        /// cell.
        /// </summary>
        public static MatrixSym I(int iMatDim)
        {
            MatrixSym oIdentMat = new MatrixSym(iMatDim);
            for (int i = 0; i < iMatDim; ++i)
                oIdentMat[i,i] = 1.0;
            return oIdentMat;
        }

        #region construction

        public MatrixSym(int iDimMat) : base(iDimMat, iDimMat)
        {
        }

        public MatrixSym(MatrixSym oSrc) : base(oSrc)
        {
        }

        /// <summary>
        /// Compares each element with its transpose using exact equality, so any difference,
        /// however small, throws.
        /// </summary>
        public MatrixSym(int iDimMat, string sFileName) : base(iDimMat, iDimMat, sFileName) // creation from matrix file
        {
            for (int i = 0; i < this.Dim; ++i) // check symmetry
                if (m_adV[i] != m_adV[this.GetTransposedIndex(i)])
                    throw new Exception("MatrixSym constructor error: loaded from text file matrix is not symmetric.");
        }
        #endregion
    }
}
