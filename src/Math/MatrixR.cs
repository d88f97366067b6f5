/*
 * Holds a Dim1 x Dim2 real matrix in the inherited flat vector m_adV in row-major order, and
 * MatrixToVectorIndex is the one mapping from (row, column) to flat position. Operators,
 * transposition and the row/column removal and insertion methods leave their operands untouched.
 * Each of them builds and returns a new Matrix, filling it through its writable indexer. Det
 * expands recursively along rows, and Invert combines Det with RemoveCross minors. Most checks
 * raise MathException tagged with an ExceptionTypes value. The indexer, Warp and the file
 * element-count check raise plain Exception instead.
 */
using System;
using System.IO;


namespace StdLib.Math
{
    [Serializable()]
    public class MatrixR : VectorR
    {
        #region data

        protected int m_iDim1; // row dim
        protected int m_iDim2; // column dim

        public int Dim1 { get { return m_iDim1; } }
        public int Dim2 { get { return m_iDim2; } }
        /// <summary>
        /// Inclusive upper bound on each dimension in the constructors that take sizes.
        /// </summary>
        private const int mc_iMaxMatDim = 500;

        #endregion data
        #region indexer

        /// <summary>
        /// Read-only element access with bounds checks. Matrix, MatrixSq and MatrixSym hide it with
        /// read/write versions.
        /// </summary>
        public double this[int i, int j] // accessor for reading
        {
            get
            {
                if (i < 0 || i >= m_iDim1)
                    throw new Exception("Invalid first index (row) to access (read) matrix element.");
                if (j < 0 || j >= m_iDim2)
                    throw new Exception("Invalid second index (column) to access (read) matrix element.");
                return m_adV[MatrixToVectorIndex(i, j)];
            }
        }

        #endregion indexer
        #region operators

        /// <summary>
        /// Writes source element (i, j) into (j, i) of a new Dim2 x Dim1 matrix, so a 2x3 input
        /// yields a 3x2 result.
        /// </summary>
        public static Matrix operator ~(MatrixR oX) // transpose (~M) - returns transpose copy
        {
            Matrix oTransposed = new Matrix(oX.Dim2, oX.Dim1);
            for (int i = 0; i < oX.Dim1; i++)
                for (int j = 0; j < oX.Dim2; j++)
                    oTransposed.m_adV[oTransposed.MatrixToVectorIndex(j, i)] =
                        oX.m_adV[oX.MatrixToVectorIndex(i, j)];
            return oTransposed;
        }

        /// <summary>
        /// Dim is the element count the base was built with, Dim1 * Dim2, so one flat loop covers
        /// every element.
        /// </summary>
        public static Matrix operator -(MatrixR oX) // unitary minus (-M) - returns -M
        {
            Matrix oResult = new Matrix(oX.Dim1, oX.Dim2);
            for (int i = 0; i < oX.Dim; i++)
                oResult.m_adV[i] = -oX.m_adV[i];
            return oResult;
        }

        /// <summary>
        /// Adding flat positions pairwise is valid because equal shapes give the same row-major
        /// layout.
        /// </summary>
        public static Matrix operator +(MatrixR oX, MatrixR oY)
        {
            if (oX.Dim1 != oY.Dim1 || oX.Dim2 != oY.Dim2)
                throw new MathException("Matrix Error: operator+ on unequal_dim matrices.", MathException.ExceptionTypes.Dim);
            Matrix oResult = new Matrix(oX.Dim1, oX.Dim2);
            for (int i = 0; i < oX.Dim; i++)
                oResult.m_adV[i] = oX.m_adV[i] + oY.m_adV[i];
            return oResult;
        }

        public static Matrix operator -(MatrixR oX, MatrixR oY)
        {
            if (oX.Dim1 != oY.Dim1 || oX.Dim2 != oY.Dim2)
                throw new MathException("Matrix Error: operator- on unequal_dim matrices.", MathException.ExceptionTypes.Dim);
            Matrix oResult = new Matrix(oX.Dim1, oX.Dim2);
            for (int i = 0; i < oX.Dim; i++)
                oResult.m_adV[i] = oX.m_adV[i] - oY.m_adV[i];
            return oResult;
        }

        /// <summary>
        /// oX's column count must equal oY's row count, and the result is oX.Dim1 x oY.Dim2. For
        /// example, 2x3 times 3x4 gives a 2x4 matrix, each entry a sum of 3 products.
        /// </summary>
        public static Matrix operator *(MatrixR oX, MatrixR oY)
        {
            if (oX.Dim2 != oY.Dim1)
                throw new MathException("Matrix Error: operator* on unmatched_dim matrices.", MathException.ExceptionTypes.Dim);
            Matrix oResult = new Matrix(oX.Dim1, oY.Dim2);
            for (int i = 0; i < oX.Dim1; i++)
                for (int j = 0; j < oY.Dim2; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < oX.Dim2; k++)
                        sum += oX.m_adV[oX.MatrixToVectorIndex(i, k)] * oY.m_adV[oY.MatrixToVectorIndex(k, j)];
                    oResult[i, j] = sum;
                }
            return oResult;
        }

        #endregion operators
        #region real number matrix operations

        /// <summary>
        /// Row-major mapping with no bounds check. In a 3x4 matrix, (2, 1) maps to 2*4 + 1 = 9.
        /// </summary>
        public int MatrixToVectorIndex(int i, int j)
        {
            return i * m_iDim2 + j;
        }
        
        public Vector GetColumn(int iCol)
        {
            if (iCol < 0 || iCol >= m_iDim2)
                throw new MathException("Matrix Error: invalid index for the column to extract.", MathException.ExceptionTypes.Indexing);
            Vector oCol = new Vector(m_iDim1);
            for (int j = 0; j < m_iDim1; j++)
                oCol[j] = m_adV[MatrixToVectorIndex(j, iCol)];
            return oCol;
        }

        public Vector GetRow(int iRow)
        {
            if (iRow < 0 || iRow >= m_iDim1)
                throw new MathException("Matrix Error: invalid index for the row to extract.", MathException.ExceptionTypes.Indexing);
            Vector oRow = new Vector(m_iDim2);
            for (int i = 0; i < m_iDim2; i++)
                oRow[i] = m_adV[MatrixToVectorIndex(iRow, i)];
            return oRow;
        }

        /// <summary>
        /// Copies every row except iRow into a (Dim1-1) x Dim2 result. Here j is the destination
        /// row and advances only for kept rows, so removing row 1 of three sends source rows 0 and
        /// 2 to rows 0 and 1. A single-row matrix is refused because the result would have zero
        /// rows, which the constructor rejects.
        /// </summary>
        public Matrix RemoveRow(int iRow)
        {
            try
            {
                if (this.Dim1 < 2)
                    throw new MathException("matrix is too small.", MathException.ExceptionTypes.StateForOperation);
                if (iRow < 0 || iRow >= this.Dim1)
                    throw new MathException("invalid row position to remove.", MathException.ExceptionTypes.Indexing);
                Matrix oResult = new Matrix(this.Dim1 - 1, this.Dim2);
                for (int i = 0, j = 0; i < this.Dim1; ++i)
                    if(i != iRow)
                    {
                        for (int k = 0; k < this.Dim2; ++k)
                            oResult[j, k] = this[i, k];
                        ++j;
                    }
                return oResult;
            }
            catch(MathException e)
            {
                // The form-2 constructor prefixes the message and keeps the original
                // ExceptionTypes value.
                throw new MathException("Matrix RemoveRow Error: ", e);
            }
        }

        /// <summary>
        /// Column counterpart of RemoveRow: k is the destination column and advances only for kept
        /// columns.
        /// </summary>
        public Matrix RemoveColumn(int iCol)
        {
            try
            {
                if (this.Dim2 < 2)
                    throw new MathException("matrix is too small.", MathException.ExceptionTypes.StateForOperation);
                if (iCol < 0 || iCol >= this.Dim2)
                    throw new MathException("invalid column position to remove.", MathException.ExceptionTypes.Indexing);
                Matrix oResult = new Matrix(this.Dim1, this.Dim2 - 1);
                for (int j = 0, k = 0; j < this.Dim2; ++j)
                    if (j != iCol)
                    {
                        for (int i = 0; i < this.Dim1; ++i)
                            oResult[i, k] = this[i, j];
                        ++k;
                    }
                return oResult;
            }
            catch (MathException e)
            {
                throw new MathException("Matrix RemoveColumn Error: ", e);
            }
        }

        /// <summary>
        /// Yields the minor Invert needs. Both dimensions must be at least 2, and iCol is checked
        /// against the column count, which RemoveRow leaves unchanged.
        /// </summary>
        public Matrix RemoveCross(int iRow, int iCol)
        {
            return this.RemoveRow(iRow).RemoveColumn(iCol);
        }

        /// <summary>
        /// iRow may equal Dim1, which appends the row. The copy loop skips destination row iRow:
        /// for Dim1 = 2 and iRow = 1, source rows 0 and 1 land in rows 0 and 2, and vVec then fills
        /// row 1.
        /// </summary>
        public Matrix InsertRow(int iRow, Vector vVec)
        {
            if (iRow < 0 || iRow > this.Dim1)
                throw new MathException("invalid row position to insert.", MathException.ExceptionTypes.Indexing);
            Matrix oResult = new Matrix(Dim1 + 1, Dim2);
            for (int i = 0, iSrcRow = 0; i <= this.Dim1; ++i)
                if (iRow != i)
                {
                    for (int j = 0; j < this.Dim2; ++j)
                        oResult[i, j] = this[iSrcRow, j];
                    ++iSrcRow;
                }
            for (int j = 0; j < this.Dim2; ++j)
                oResult[iRow, j] = vVec[j];
            return oResult;
        }

        /// <summary>
        /// Column counterpart of InsertRow. iCol may equal Dim2 to append, and vVec supplies Dim1
        /// values.
        /// </summary>
        public Matrix InsertColumn(int iCol, Vector vVec)
        {
            if (iCol < 0 || iCol > this.Dim2)
                throw new MathException("invalid column position to insert.", MathException.ExceptionTypes.Indexing);
            Matrix oResult = new Matrix(this.Dim1, this.Dim2 + 1);
            for (int j = 0, iSrcCol = 0; j <= this.Dim2; ++j)
                if (iCol != j)
                {
                    for (int i = 0; i < this.Dim1; ++i)
                        oResult[i, j] = this[i, iSrcCol];
                    ++iSrcCol;
                }
            for (int i = 0; i < this.Dim1; ++i)
                oResult[i, iCol] = vVec[i];
            return oResult;
        }

        /// <summary>
        /// Builds a (Dim1+1) x (Dim2+1) result. vRow (Dim2 values) fills row iRow around column
        /// iCol, vCol (Dim1 values) fills column iCol around row iRow, and dCross goes in the
        /// crossing cell.
        /// </summary>
        public Matrix InsertCross(int iRow, int iCol, Vector vRow, Vector vCol, double dCross)
        {
            if (iRow < 0 || iRow > this.Dim1)
                throw new MathException("invalid row position to insert.", MathException.ExceptionTypes.Indexing);
            if (iCol < 0 || iCol > this.Dim2)
                throw new MathException("invalid column position to insert.", MathException.ExceptionTypes.Indexing);
            if (vRow.Dim != this.Dim2 || vCol.Dim != this.Dim1)
                throw new MathException("invalid size of vectors to insert.", MathException.ExceptionTypes.Dim);
            Matrix oResult = new Matrix(Dim1 + 1, Dim2 + 1);
            for (int i = 0, iSrcRow = 0; i <= this.Dim1; ++i)
                if (i != iRow)
                {
                    for (int j = 0, iSrcCol = 0; j <= this.Dim2; ++j)
                        oResult[i, j] = j == iCol ? vCol[iSrcRow] : this[iSrcRow, iSrcCol++];
                    ++iSrcRow;
                }
            for (int j = 0, iSrcCol = 0; j <= this.Dim2; ++j)
                if (j != iCol)
                    oResult[iRow, j] = vRow[iSrcCol++];
            oResult[iRow, iCol] = dCross;
            return oResult;
        }

        /// <summary>
        /// Each result column is GetColumn(iCol).RemoveAvg() of this matrix, which itself is
        /// unchanged.
        /// </summary>
        public Matrix RemoveAvgColumnwise()
        {
            Matrix oMat = new Matrix(Dim1, Dim2);
            for (int iCol = 0; iCol < Dim2; ++iCol)
                oMat.InitColumn(iCol, this.GetColumn(iCol).RemoveAvg());
            return oMat;
        }
        
        /// <summary>
        /// Each row adds one and is taken back on its first later row that IsParallel reports
        /// within dThreshold. For example, with three rows where only the pair (0, 1) is parallel,
        /// the count is 3 - 1 = 2.
        /// </summary>
        public int CountIndependentRows(double dThreshold)
        {
            int count = 0;
            for (int i = 0; i < this.Dim1; ++i)
            {
                ++count;
                for (int j = i + 1; j < this.Dim1; ++j)
                    if (this.GetRow(i).IsParallel(this.GetRow(j), dThreshold))
                    {
                        --count;
                        break;
                    }

            }

            return count;
        }

        /// <summary>
        /// Builds the adjugate: entry (i, j) is (-1)^(i+j) times the determinant with row j and
        /// column i removed, divided by Det. For [[a, b], [c, d]], entry (0, 1) leaves [[b]] and
        /// gives -b / (ad - bc). A 1x1 matrix is handled separately because RemoveCross cannot
        /// shrink it.
        /// </summary>
        public Matrix Invert(double dMinAbsDetToInvert)
        {
            try
            {
                if (this.Dim1 != this.Dim2)
                    throw new MathException("cannot invert non-square matrix.", MathException.ExceptionTypes.StateForOperation);
                double dDet = this.Det();
                if (System.Math.Abs(dDet) < dMinAbsDetToInvert)
                    throw new MathException("matrix is too close to singular to invert.", MathException.ExceptionTypes.ZeroDet);
                Matrix oInv = new Matrix(this.Dim1, this.Dim2);
                if (this.Dim1 == 1)
                {
                    oInv[0, 0] = 1.0 / dDet;
                }
                else
                {
                    for (int i = 0; i < this.Dim1; ++i)
                        for (int j = 0; j < this.Dim2; ++j)
                        {
                            int iSign = 1 - ((i + j) % 2) * 2;
                            oInv[i, j] = iSign * this.RemoveCross(j, i).Det() / dDet; // N.B. transposed order of (i,j)
                        }
                }
                return oInv;
            }
            catch(MathException e)
            {
                throw new MathException("Matrix.Invert Error: ", e);
            }
        }

        /// <summary>
        /// The mask records the column chosen for each row. It is shared and overwritten as the
        /// recursion backtracks.
        /// </summary>
        public double Det()
        {
            int[] aiCol = new int[Dim1];
            return DetRecursor(0, aiCol);
        }

        /// <summary>
        /// Sums over every choice of a distinct column per row from iRow on, so the cost grows
        /// factorially with size. iChngOfSgn counts used columns left of i, which makes the parity
        /// of i - iChngOfSgn (equal to that of i + iChngOfSgn) the cofactor sign among the free
        /// columns. For [[a, b], [c, d]], column 0 then d gives +ad, and column 1 then c gives -bc.
        /// </summary>
        private double DetRecursor(int iRow, int[] aiMask)
        {
            double dDet = 0.0;
            for(int i = 0; i < Dim2; ++i)
            {
                int iChngOfSgn = 0;
                bool blOccupied = false;
                for(int j = 0; j < iRow; ++j)
                {
                    if (i == aiMask[j])
                    {
                        blOccupied = true;
                        break;
                    }
                    if (i > aiMask[j])
                        ++iChngOfSgn;
                }
                if (blOccupied)
                    continue;
                aiMask[iRow] = i;
                double dMinorDet = (1 - ((i + iChngOfSgn) % 2) * 2) * this[iRow, i];
                if (iRow + 1 < Dim1)
                    dMinorDet *= DetRecursor(iRow + 1, aiMask);
                dDet += dMinorDet;
            }
            return dDet;
        }
        #endregion
        #region others

        /// <summary>
        /// Returns the sum of vX[i] * M[i, j] * vY[j], i.e. vX^T M vY. vX needs Dim1 entries and vY
        /// needs Dim2.
        /// </summary>
        public double Warp(VectorR vX, VectorR vY)
        {
            if (vX.Dim != m_iDim1 || vY.Dim != m_iDim2)
                throw new Exception("matrixR.Warp Error: vector(s) dimension(s) do not match matrix dimensions.");
            double dWarp = 0.0;
            for (int i = 0; i < m_iDim1; ++i)
                for (int j = 0; j < m_iDim2; ++j)
                    dWarp += vX[i] * m_adV[MatrixToVectorIndex(i, j)] * vY[j];
            return dWarp;
        }

        /// <summary>
        /// Writes one line per row with tab-separated values formatted by sFormat, and puts no \n
        /// after the last line. File.CreateText replaces any existing file. The using statement
        /// closes the writer once the loop ends or throws.
        /// </summary>
        public void WriteToFileTxt(string sFileName, string sFormat)
        {
            using (StreamWriter outputFile = File.CreateText(sFileName))
            for (int i = 0; i < this.Dim1; ++i)
            {
                if (i > 0)
                    outputFile.Write("\n");
                for (int j = 0; j < this.Dim2; ++j)
                {
                    if (j > 0)
                        outputFile.Write("\t");
                    outputFile.Write(this[i, j].ToString(sFormat));
                }
            }
        }

        #endregion others
        #region construction

        /// <summary>
        /// Only the diagonal is set. Off-diagonal entries stay as the constructor left them.
        /// </summary>
        public static Matrix I(int iMatDim)
        {
            Matrix oIdentMat = new Matrix(iMatDim, iMatDim);
            for (int i = 0; i < iMatDim; ++i)
                oIdentMat[i, i] = 1.0;
            return oIdentMat;
        }

        /// <summary>
        /// The base is sized to iDim1 * iDim2 before the 1..500 check, so 500 x 500 passes while 0
        /// x 5 or 501 x 1 throw.
        /// </summary>
        public MatrixR(int iDim1, int iDim2)
            :
            base(iDim1 * iDim2)
        {
            if (iDim1 < 1 || iDim2 < 1 || iDim1 > mc_iMaxMatDim || iDim2 > mc_iMaxMatDim)
                throw new MathException("Matrix Error: construction dimension(s) are invalid.", MathException.ExceptionTypes.Dim);
            m_iDim1 = iDim1;
            m_iDim2 = iDim2;
        }

        public MatrixR(MatrixR oSrc)
            :
            base(oSrc)
        {
            m_iDim1 = oSrc.Dim1;
            m_iDim2 = oSrc.Dim2;
        }

        /// <summary>
        /// The loaded element count must equal iDim1 * iDim2, which the row-major layout then reads
        /// as iDim1 rows of iDim2.
        /// </summary>
        public MatrixR(int iDim1, int iDim2, string sFileName) : base(sFileName) // creation from matrix file
        {
            if (iDim1 < 1 || iDim2 < 1 || iDim1 > mc_iMaxMatDim || iDim2 > mc_iMaxMatDim)
                throw new MathException("Matrix Error: construction dimension(s) are invalid.", MathException.ExceptionTypes.Dim);
            if (this.Dim != iDim1 * iDim2)
                throw new Exception("Matrix constructor error: loaded from text file matrix have unexpected number of elements.");
            m_iDim1 = iDim1;
            m_iDim2 = iDim2;
        }

        #endregion construction
    }
}
