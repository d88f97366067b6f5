/*
 * Wraps a private copy of an int array as a read-only value with element-by-element equality and a
 * matching hash code. Two lists with the same ints in the same order compare equal and produce the
 * same hash.
 */
using System;
using StdLib.Math;

namespace StdLib.Collections
{
    /// <summary>
    /// A list of ints with hash code calculation.
    /// </summary>
    public class IntList: IEquatable<IntList>
    {
        readonly int[] m_aiIntList;

        public int Length { get { return m_aiIntList.Length; } }
        public int this[int i] { get { return m_aiIntList[i]; } }

        /// <summary>
        /// Cloning means later changes to the caller's array do not reach this list. A null
        /// argument throws on the Clone call.
        /// </summary>
        public IntList( int[] aiList )
        {
            // keep a private shallow copy of the input array
            m_aiIntList = (int[])aiList.Clone();
        }

        public static bool operator ==( IntList oX, IntList oY )
        {
            // Casting to object compares references, so this operator does not call itself. Two
            // nulls are equal, and a null never equals a non-null list.
            return (object)oX != null ? oX.Equals( oY ) : (object)oY == null;
        }

        public static bool operator !=( IntList oX, IntList oY )
        {
            return ! ( oX == oY );
        }

        public bool Equals(IntList oList)
        {
            if ( oList == null )
                return false;
            if ( Length != oList.Length )
                return false;

            for ( int i = 0; i < Length; i++ )
                if ( m_aiIntList[i] != oList[i] )
                    return false;
            return true;
        }

        public override bool Equals(object oObj)
        {
            if ( ReferenceEquals( this, oObj ) ) 
                return true;
            if(!(oObj is IntList))
                return false;

            // Use strongly typed member function.
            return Equals( (IntList)oObj );
        }

        /// <summary>
        /// An empty list hashes to 0, and a one-element list hashes to that element, e.g. [5] gives
        /// 5. Each later element is passed with its position to BinaryOperations.ShiftAndWrap and
        /// the result is XORed in.
        /// </summary>
        public override int GetHashCode()
        {
            if ( Length == 0 )
                return 0;
            int iRes = m_aiIntList[0];
            for ( int iIdx = 1; iIdx < Length; iIdx++ )
                iRes = iRes ^ BinaryOperations.ShiftAndWrap( m_aiIntList[iIdx], iIdx );
            return iRes;
        }
    }
}
