/*
 * A set of unique elements kept as the keys of a Dictionary whose byte values are always 0 and
 * never read. Lookups, adds and removes go through the dictionary's hashing of T.
 */
using System.Collections.Generic;


namespace StdLib.Collections
{
    public class Set<T>
    {
        Dictionary<T, byte> m_oHashTable;

        public Set()
        {
            m_oHashTable = new Dictionary<T,byte>();
        }

        public Set(int iCapacity)
        {
            m_oHashTable = new Dictionary<T, byte>( iCapacity );
        }

        /// <summary>
        /// Copies only the entries, so reference-type elements are shared with the source set.
        /// </summary>
        public Set(Set<T> oSet)
        {
            m_oHashTable = new Dictionary<T,byte>( oSet.m_oHashTable );
        }

        public int Count
        {
            get
            {
                return m_oHashTable.Count;
            }
        }

        public bool Exists(T oElement)
        {
            return m_oHashTable.ContainsKey( oElement );
        }

        /// <summary>
        /// Returns false on a duplicate instead of letting Dictionary.Add throw.
        /// </summary>
        public bool Add(T oElement)
        {
            if ( Exists( oElement ) )
                return false;
            m_oHashTable.Add( oElement, 0 );
            return true;
        }

        public bool Remove(T oElement)
        {
            return m_oHashTable.Remove( oElement );
        }

        public void RemoveAll()
        {
            m_oHashTable.Clear();
        }
    }
}
