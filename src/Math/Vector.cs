/*
 * Extends the read-only vector base with writable indexing, direct access to the backing array,
 * filling every element with one value, and inserting an element. The constructors only forward to
 * the base class, so its dimension and null checks apply unchanged.
 */
using System;

namespace StdLib.Math
{
	/// <summary>
	/// Vector is a vector-R with the following benefits: direct array access, inseration of an element, and more.
	/// </summary>
	[Serializable]
	public class Vector : VectorR
	{
		#region ACCESSORS

		public new double this[int i]
		{
			get { return m_adV[i]; }
			set { m_adV[i] = value; }
		}

		/// <summary>
		/// Returns the live backing array, so writes through it change the vector.
		/// </summary>
		public double[] InternalArray
		{
			get { return m_adV; }
		}

		#endregion

		public void Init(double dVal)
		{
			for (int i = 0; i < Dim; i++)
				m_adV[i] = dVal;
		}

		public void InsertElement(int iPos, double dVal)
		{
			if ((iPos < 0) || (iPos > Dim))
			{
				throw new MathException("Error in Vector.InsertElement: invalid position to insert.", MathException.ExceptionTypes.Indexing);
			}

			// Insertion copies into a new array one element longer; inserting 9 at position 1 of
			// [1,2,3] gives [1,9,2,3], and iPos equal to Dim appends.
			double[] adTmp = new double[Dim + 1];

			for (int i = 0; i < iPos; i++)
			{
				adTmp[i] = m_adV[i];
			}

			adTmp[iPos] = dVal;

			for (int i = iPos; i < Dim; i++)
			{
				adTmp[i + 1] = m_adV[i];
			}

			// Arrays obtained earlier from InternalArray stop tracking the vector after this swap.
			m_adV = adTmp;
		}

		#region CONSTRUCTORS

		public Vector(int iDim)
			: base(iDim)
		{
		}

		public Vector(double[] adV, bool bAssignByRef)
			: base(adV, bAssignByRef)
		{
		}

		public Vector(System.Collections.Generic.List<double> oV)
			: base(oV)
		{
		}

		public Vector(VectorR vV)
			: base(vV)
		{
		}

		#endregion
	}
}
