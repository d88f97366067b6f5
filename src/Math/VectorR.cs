using System.IO;
using System;
using System.Collections.Generic;

namespace StdLib.Math
{
	/// <summary>
	/// "VectorR" is an Oriented class; "VectorR" is a vector-of-doubles class
	/// </summary>
	[Serializable]
	public class VectorR // ("R" is for readonly)
	{
		/// <summary>
		/// Constants
		/// </summary>
		protected const int mc_iMaxDim = 1000000; // senseless, no reason to exceed

        #region __DATA__

        /// <summary>
        /// May be the very array passed to the by-reference constructor.
        /// </summary>
        protected double[] m_adV;

		#endregion

		#region __ACCESSORS__

		/// <summary>
		/// Returns the dimension of the vector (read-only)
		/// </summary>
		public int Dim
		{
			get { return m_adV.Length; }
		}

		/// <summary>
		/// Returns the value of the vector's element labeled by the subscript (read-only)
		/// </summary>
		public double this[int i]
		{
			get { return m_adV[i]; }
		}

		/// <summary>
		/// The accessor returns the power-of-2 norm of the vector, |V|^2 (read-only)
		/// </summary>
		public double Abs2
		{
			get
			{
				double dResult = 0;
				for (int i = 0; i < m_adV.Length; i++)
					dResult += m_adV[i] * m_adV[i];
				return dResult;
			}
		}

		/// <summary>
		/// The accessor returns the norm of the vector, |V| (read-only)
		/// </summary>
		public double Abs
		{
			get { return System.Math.Sqrt(Abs2); }
		}

		/// <summary>
		/// Returns the sum of the vector's elements (read-only)
		/// </summary>
		public double Sum
		{
			get
			{
				double dRes = 0;

				for (int i = 0; i < Dim; i++)
					dRes += m_adV[i];

				return dRes;
			}
		}

		/// <summary>
		/// Returns the average value of all elemnts of the vector (read-only)
		/// </summary>
		public double Avg
		{
			// Dim is at least 1, so this never divides by zero.
			get { return Sum / Dim; }
		}

		/// <summary>
		/// Returns the variance of all elemnts of the vector (read-only)
		/// </summary>
		public double Var
		{
			get
			{
				double dAvg = Avg, dVar = 0d;

				for (int i = 0; i < Dim; i++)
				{
					double dTmp = m_adV[i] - dAvg;
					dVar += dTmp * dTmp;
				}

				// Population variance, divided by Dim rather than Dim-1. For [1, 2, 3] the result
				// is (1+0+1)/3 ≈ 0.667.
				return dVar / Dim;
			}
		}

		/// <summary>
		/// Returns the square-root of variance of all elemnts of the vector (read-only)
		/// </summary>
		public double Var2
		{
			// This is the standard deviation; for [1, 2, 3] it is about 0.816.
			get { return System.Math.Sqrt(Var); }
		}

		/// <summary>
		/// Returns the element with the maximal absolute value (read-only)
		/// </summary>
		public double MaxAbsElement
		{
			get
			{
				// Returns the largest magnitude, not the signed element: for [-5, 3] the result is
				// 5.
				double dMax = System.Math.Abs(m_adV[0]);

				for (int i = 1; i < m_adV.Length; i++)
				{
					double dTmp = System.Math.Abs(m_adV[i]);

					if (dMax < dTmp)
					{
						dMax = dTmp;
					}
				}

				return dMax;
			}
		}

		#endregion

		#region OPERATORS

		/// <summary>
		/// Unitary operator -V
		/// </summary>
		/// <param name="vX"></param>
		/// <returns></returns>
		static public Vector operator -(VectorR vX)
		{
			Vector vRes = new Vector(vX.Dim);

			for (int i = 0; i < vX.Dim; i++)
				vRes.m_adV[i] = -vX.m_adV[i];

			return vRes;
		}

		/// <summary>
		/// Implements the notation X + Y
		/// </summary>
		/// <param name="vX"></param>
		/// <param name="vY"></param>
		/// <returns></returns>
		static public Vector operator +(VectorR vX, VectorR vY)
		{
			if (vX.Dim != vY.Dim)
			{
				throw new MathException("Error in Vector: operator+ on unequal_dim.", MathException.ExceptionTypes.Dim);
			}

			Vector vRes = new Vector(vX.Dim);

			for (int i = 0; i < vX.Dim; i++)
				vRes.m_adV[i] = vX.m_adV[i] + vY.m_adV[i];

			return vRes;
		}

		/// <summary>
		/// Implements the notation X - Y
		/// </summary>
		/// <param name="vX"></param>
		/// <param name="vY"></param>
		/// <returns></returns>
		static public Vector operator -(VectorR vX, VectorR vY)
		{
			if (vX.Dim != vY.Dim)
			{
				throw new MathException("Error in Vector: operator- on unequal_dim.", MathException.ExceptionTypes.Dim);
			}

			Vector vRes = new Vector(vX.Dim);

			for (int i = 0; i < vX.Dim; i++)
				vRes.m_adV[i] = vX.m_adV[i] - vY.m_adV[i];

			return vRes;
		}

		/// <summary>
		/// Implements the notation of scalar-product: X*Y
		/// </summary>
		/// <param name="vX"></param>
		/// <param name="vY"></param>
		/// <returns></returns>
		static public double operator *(VectorR vX, VectorR vY)
		{
			if (vX.Dim != vY.Dim)
			{
				throw new MathException("Error in Vector: operator* on unequal_dim.", MathException.ExceptionTypes.Dim);
			}

			double dRes = 0;

			for (int i = 0; i < vX.Dim; i++)
				dRes += (vX.m_adV[i] * vY.m_adV[i]);

			return dRes;
		}

		/// <summary>
		/// Implements the notation x*A
		/// </summary>
		/// <param name="vX"></param>
		/// <param name="dA"></param>
		/// <returns></returns>
		static public Vector operator *(VectorR vX, double dA)
		{
			Vector vRes = new Vector(vX.Dim);

			for (int i = 0; i < vX.Dim; i++)
				vRes.m_adV[i] = vX.m_adV[i] * dA;

			return vRes;
		}

		/// <summary>
		/// Implements the notation A*x
		/// </summary>
		/// <param name="dA"></param>
		/// <param name="vX"></param>
		/// <returns></returns>
		static public Vector operator *(double dA, VectorR vX)
		{
			return vX * dA;
		}

		/// <summary>
		/// Implements the scalar-to-vector-division operator
		/// </summary>
		/// <param name="vX"></param>
		/// <param name="dA"></param>
		/// <returns></returns>
		static public Vector operator /(VectorR vX, double dA)
		{
			// Only an exact zero divisor is rejected; very small divisors can still overflow to
			// infinity.
			if (dA == 0d)
			{
				throw new MathException("Error in Vector: division by zero.", MathException.ExceptionTypes.DivideByZero);
			}

			Vector vRes = new Vector(vX.Dim);

			for (int i = 0; i < vX.Dim; i++)
				vRes.m_adV[i] = vX.m_adV[i] / dA;

			return vRes;
		}

		/// <summary>
		/// Matrix (see Matrix.cs) multiplied by a vector: Matrix*Vector
		/// </summary>
		/// <param name="oM"></param>
		/// <param name="vV"></param>
		/// <returns></returns>
		static public Vector operator *(MatrixR oM, VectorR vV)
		{
			// The matrix column count must equal the vector length. A 2x3 matrix times a 3-vector
			// gives a 2-vector.
			if (oM.Dim2 != vV.Dim)
			{
				throw new MathException("Matrix Error: operator*(Matrix, Vector) on unmatched_dim matrix/vector.", MathException.ExceptionTypes.Dim);
			}

			Vector vRes = new Vector(oM.Dim1);

			for (int iRow = 0; iRow < oM.Dim1; iRow++)
			{
				double dSum = 0.0D;

				for (int iCol = 0; iCol < oM.Dim2; iCol++)
				{
					dSum += (oM.m_adV[oM.MatrixToVectorIndex(iRow, iCol)] * vV.m_adV[iCol]);
				}

				vRes.m_adV[iRow] = dSum;
			}

			return vRes;
		}

		/// <summary>
		/// Vector (line) multiplied by a Matrix: Vector*Matrix
		/// </summary>
		/// <param name="vV"></param>
		/// <param name="oM"></param>
		/// <returns></returns>
		static public Vector operator *(VectorR vV, MatrixR oM)
		{
			// The vector acts as a row vector: its length must equal the matrix row count, and the
			// result has one element per column.
			if (oM.Dim1 != vV.Dim)
			{
				throw new MathException("Matrix Error: operator*(Vector, Matrix) on unmatched_dim matrix/vector.", MathException.ExceptionTypes.Dim);
			}

			Vector vRes = new Vector(oM.Dim2);

			for (int iCol = 0; iCol < oM.Dim2; iCol++)
			{
				double dSum = 0.0D;

				for (int iRow = 0; iRow < oM.Dim1; iRow++)
				{
					dSum += (oM.m_adV[oM.MatrixToVectorIndex(iRow, iCol)] * vV.m_adV[iRow]);
				}

				vRes.m_adV[iCol] = dSum;
			}

			return vRes;
		}

		#endregion

		public void FillArray(double[] adDst, int iVecStartPos)
		{
			if ((iVecStartPos < 0) || (iVecStartPos >= m_adV.Length))
			{
				throw new System.Exception("Error in Vector.FillArray: vector start position is invalid.");
			}

			if (adDst == null)
			{
				throw new System.Exception("Error in Vector.FillArray: destination array is null.");
			}

			// Copies adDst.Length elements starting at iVecStartPos. With Dim 10 and start 7, a
			// destination of length 3 takes elements 7..9, while length 4 throws. The start must
			// be below Dim even for an empty destination.
			if (iVecStartPos + adDst.Length > m_adV.Length)
			{
				throw new System.Exception("Error in Vector.FillArray: vector have insufficient length to fill all the elements of the destination array.");
			}

			System.Array.Copy(m_adV, iVecStartPos, adDst, 0, adDst.Length);
		}

		/// <summary>
		/// "RemoveAvg" function returns a new vector identical to the current vector, but subtracted by its Avg
		/// </summary>
		/// <returns></returns>
		public Vector RemoveAvg()
		{
			Vector vNew = new Vector(this);
			// Works on a copy; this vector is left unchanged.
			double dAvg = Avg;

			for (int i = 0; i < Dim; i++)
			{
				vNew.m_adV[i] -= dAvg;
			}

			return vNew;
		}

		/// <summary>
		/// Checks if the current vector is parallel to the input one.
		/// </summary>
		/// <param name="vX"></param>
		/// <param name="dThreshold"></param>
		/// <returns></returns>
		public bool IsParallel(VectorR vX, double dThreshold)
		{
			if (dThreshold <= 0)
			{
				throw new MathException("Error in Vector: IsParallel threshold parameter is non-positive.", MathException.ExceptionTypes.Dim);
			}

			if (vX.Dim != Dim)
			{
				throw new MathException("Error in Vector: IsParallel called for unequal_dim.", MathException.ExceptionTypes.Dim);
			}

			// if both vectors are tiny vectors - consider them non-parallel
			double dAbs = Abs, dXAbs = vX.Abs;
			// The result is false if either norm is below the threshold, even when only one vector
			// is tiny.
			if ((dXAbs < dThreshold) || (dAbs < dThreshold))
			{
				return false;
			}

			// normalize both vectors

			vX = vX / dXAbs;
			// Operator / returns a new vector, so neither input is modified.
			VectorR vTX = this / dAbs;
			// Checking both the difference and the sum of the unit vectors makes opposite
			// directions count as parallel too. The same threshold bounds the norms and this
			// distance.
			return ((vX - vTX).Abs < dThreshold) || ((vX + vTX).Abs < dThreshold);
		}

		/// <summary>
		/// Exact match count of distincts. Not practical.
		/// </summary>
		/// <returns></returns>
		public int CountDistinct()
		{
			// Each value is counted at its last occurrence: an element is skipped if an equal
			// value appears later. The final element always counts, hence the start at 1. For [1,
			// 2, 1] the result is 2.
			int iRetVal = 1;

			for (int i = 0; i < Dim - 1; i++)
			{
				iRetVal++;

				for (int j = i + 1; j < Dim; j++)
				{
					if (m_adV[j] == m_adV[i])
					{
						iRetVal--;
						break;
					}
				}
			}

			return iRetVal;
		}

		/// <summary>
		/// Count of distincts with threshold (practical)
		/// </summary>
		/// <param name="dThreshold"></param>
		/// <returns></returns>
		public int CountDistinct(double dThreshold)
		{
			// The tolerance is the threshold times the variance, not the standard deviation:
			// threshold 0.5 with variance 4 allows differences up to 2. If all elements are equal
			// the variance is 0, so only exact matches merge. Matches are not transitive: [0, 1,
			// 2] with tolerance 1 gives 1.
			dThreshold = dThreshold * Var;

			int iRetVal = 1;

			for (int i = 0; i < Dim - 1; i++)
			{
				iRetVal++;

				for (int j = i + 1; j < Dim; j++)
				{
					if (System.Math.Abs(m_adV[j] - m_adV[i]) <= dThreshold)
					{
						iRetVal--;
						break;
					}
				}
			}

			return iRetVal;
		}

		#region CONSTRUCTORS

		public VectorR(int iDim)
		{
			// The dimension must be 1..mc_iMaxDim (1,000,000). Every constructor keeps Dim at
			// least 1, which Avg, Var and MaxAbsElement rely on.
			if ((iDim <= 0) || (iDim > mc_iMaxDim))
			{
				throw new MathException("Error in Vector constructor: construction dimension is invalid.", MathException.ExceptionTypes.Dim);
			}

			m_adV = new double[iDim];
		}

		public VectorR(int iDim, double dX)
			: this(iDim)
		{
			for (int i = 0; i < m_adV.Length; i++)
			{
				m_adV[i] = dX;
			}
		}

		public VectorR(double[] adV, bool bAssignByRef)
		{
			if (adV == null)
			{
				throw new MathException("Error in Vector constructor: input array is null.", MathException.ExceptionTypes.InputParam);
			}

			if ((adV.Length < 1) || (adV.Length > mc_iMaxDim))
			{
				throw new MathException("Error in Vector constructor: input array dimension is invalid.", MathException.ExceptionTypes.Dim);
			}

			// With bAssignByRef the caller's array is shared, so later changes to it show in this
			// vector; otherwise a copy is taken.
			m_adV = bAssignByRef ? adV : (double[])adV.Clone();
		}

		public VectorR(List<double> oV)
		{
			if (oV == null)
			{
				throw new MathException("Error in Vector constructor: input array-list is null.", MathException.ExceptionTypes.InputParam);
			}

			if ((oV.Count < 1) || (oV.Count > mc_iMaxDim))
			{
				throw new MathException("Error in Vector constructor: input array-list dimension is invalid.", MathException.ExceptionTypes.Dim);
			}

			// ToArray copies, so the list and the vector stay independent.
			m_adV = oV.ToArray();
		}

		public VectorR(VectorR vV)
		{
			if (vV == null)
			{
				throw new MathException("Error in Vector constructor: input vector is null.", MathException.ExceptionTypes.InputParam);
			}

			// Cloned so the new vector does not share storage with vV.
			m_adV = (double[])vV.m_adV.Clone();
		}

		public VectorR(string sFileName)
		{
			StreamReader oStreamReader = null;
			try
			{
				oStreamReader = File.OpenText(sFileName);
				List<double> oV = new List<double>(); string sLine;

				while ((sLine = oStreamReader.ReadLine()) != null)
				{
					// Each line holds tab-separated numbers, all flattened into one vector in
					// reading order. A blank line or trailing tab gives an empty field that fails
					// double.Parse, which uses the current culture.
					foreach (string sNumber in sLine.Split('\t'))
					{
						oV.Add(double.Parse(sNumber));
					}
				}

				if ((oV.Count < 1) || (oV.Count > mc_iMaxDim))
				{
					throw new MathException("Error in Vector constructor (load from file): number of read elemetns (dimension) is invalid.", MathException.ExceptionTypes.Dim);
				}

				m_adV = oV.ToArray();
			}
			catch (System.Exception ex)
			{
				throw new System.Exception("Error in the Vector WriteToFileTxt: " + ex.Message);
			}
			finally
			{
				if (oStreamReader != null)
				{
					oStreamReader.Close();
				}
			}
		}

		#endregion

		public void WriteToFileTxt(string sFileName, string sFormat)
		{
			StreamWriter oStreamWriter = null;

			try
			{
				oStreamWriter = File.CreateText(sFileName);

				for (int i = 0; i < Dim; i++)
				{
					// Writes one element per line in the current culture; the file constructor
					// reads these back as single-column lines.
					oStreamWriter.WriteLine(m_adV[i].ToString(sFormat));
				}
			}
			catch (System.Exception ex)
			{
				throw new System.Exception("Error in the Vector WriteToFileTxt: " + ex.Message);
			}
			finally
			{
				if (oStreamWriter != null)
				{
					oStreamWriter.Close();
				}
			}
		}
	}
}
