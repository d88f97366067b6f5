using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StdLib.Math;
using StdLib.Sys;

namespace StdLib.Collections
{
    /// <summary>
    /// List of keys (ints) and optional association between them and names (strings).
    /// Maybe used e.g. in GUI object configuration files and/or database tables and other objects containing enumerations.
    /// The purpose is to store and retrieve attriutes connected to i-th element. Element is named by the key [i]. Optional names maybe used in GUI and
    /// other places where an index is not human-friendly enough.
    /// Interdependency of keys and names is minimalized. Every key must be an integer whose absolute value does not exceed the key limit. All keys must be unique.
    /// </summary>
    [Serializable]
    public class CfgList
    {
        /// <summary>
        /// Pairs compare by key only, so two pairs with the same key and different names are equal
        /// for ordering. Comparing with anything that is not a NameKeyPair, including null, throws
        /// ArgumentException.
        /// </summary>
        public class NameKeyPair : IComparable
        {
            readonly int _iKey;
            readonly string _sName;
            public int Key { get { return _iKey; } }
            public string Name { get { return _sName; } }
            public NameKeyPair( int iKey, string sName )
            {
                _iKey = iKey;
                _sName = sName;
            }
            public NameKeyPair( int iKey )
            {
                _iKey = iKey;
                _sName = "";
            }
            public int CompareTo( object o )
            {
                if ( o is NameKeyPair )
                    return _iKey.CompareTo( ( (NameKeyPair)o ).Key );
                throw new ArgumentException("Trying to compare CfgList.NameKeyPair to a different type.");
            }
        }

        // It is not unreasonable to assume at compile-time that types of keys and names are in fact ints and strings...?
        const int _iLimNumElements = 30000;
        /// <summary>
        /// Keys must lie in [-2^30, 2^30], i.e. within ±1073741824, so the +1 steps in Uppend and
        /// AddCompact stay far below int.MaxValue and cannot overflow.
        /// </summary>
        const int _iLimMaxAbsKey = 1<<30;
        
        readonly string _sErrorBase; // used to assemble error description; it consists of the constructor's first argument and an error hint
        /// <summary>
        /// Invariant after construction: ascending, no duplicates. KeyToIndex and the constructor's
        /// name pass use BinarySearch and depend on this order.
        /// </summary>
        readonly ArrayList _oSortedKeyList = new ArrayList(); // empty in constrcution

        /// <summary>
        /// When not null, this list is index-parallel to _oSortedKeyList, so every insert and
        /// remove must touch both lists at the same index.
        /// </summary>
        readonly ArrayList _oNames; // null if names not used (or if list is empty)

        public int NumElements { get { return _oSortedKeyList.Count; } }

        // copy constructor
        public CfgList( CfgList rCfgList )
        {
            _sErrorBase = rCfgList._sErrorBase;
            // ArrayList.Clone is shallow, but the elements are boxed ints and immutable strings,
            // so the copy changes independently of the source.
            _oSortedKeyList = (ArrayList)rCfgList._oSortedKeyList.Clone();
            _oNames = rCfgList._oNames != null ? (ArrayList)rCfgList._oNames.Clone() : null;
        }

        /// <summary>
        /// The type of the first element fixes the kind of list. With an int first, every element
        /// must be an int. Otherwise every element must be a NameKeyPair.
        /// </summary>
        public CfgList( string sDescription, ArrayList oCfgMix, bool bIgnoreDuplicates )
        {
            if ( sDescription == null )
                throw new Exception("CfgList construction error: Description is null.");
            _sErrorBase = "CfgList(" + sDescription + ") Error: ";

            if ( oCfgMix == null )
                throw new Exception("CfgList construction error: input array is null.");
            if ( oCfgMix.Count == 0 )
                throw new Exception("CfgList construction error: input array is empty.");

            // determine type of list, i.e. list containing simple ints or ints with associated names
            bool bIsSimpleIdListType = oCfgMix[0] is int;
            foreach( object oElem in oCfgMix )
            {
                bool bIsNamesListType = oElem is NameKeyPair;
                if ( !( ( bIsSimpleIdListType && oElem is int ) || bIsNamesListType ) )
                    throw new Exception(_sErrorBase + "initializator has elements of invalid type.");
                // In an int list, a NameKeyPair gets past the check above, so it is rejected here.
                if ( bIsSimpleIdListType && bIsNamesListType )
                    throw new Exception(_sErrorBase + "initializator has elements of inconsistent type.");

                int iKey = bIsSimpleIdListType ? (int)oElem : ((NameKeyPair)oElem).Key;
                if ( iKey < -_iLimMaxAbsKey || iKey > _iLimMaxAbsKey )
                    throw new Exception("key value is out of valid range.");

                // check for duplicates and insert new IDs
                if ( _oSortedKeyList.IndexOf(iKey)>=0 )
                {
                    // With bIgnoreDuplicates, a repeated key is skipped and only its first
                    // occurrence counts toward the element limit.
                    if ( !bIgnoreDuplicates )
                        throw new Exception(_sErrorBase + "initializator has duplicate elements.");
                }
                else
                {
                    // The limit counts distinct keys only.
                    if ( _oSortedKeyList.Count >= _iLimNumElements )
                        throw new Exception(_sErrorBase + "initializator has too many elements.");
                    _oSortedKeyList.Add( iKey ); // add a key to the (unsorted yet) list of keys
                }
            }

            // Keys are collected unsorted; sorting must come before the BinarySearch below.
            _oSortedKeyList.Sort();

            if ( bIsSimpleIdListType )
                return; //no names to store

            // now both key list and names are available - clone key list into sorted key array
            string[] asSortedNames = new string[_oSortedKeyList.Count];
            // A repeated key in a names list is accepted only if every occurrence carries the same
            // name, since the string operands compare by value.
            foreach( NameKeyPair oElem in oCfgMix )
            {
                int iIdx = _oSortedKeyList.BinarySearch(oElem.Key);
                if ( iIdx < 0 )
                    throw new Exception(_sErrorBase + "initializator has invalid key in the keys-names list.");
                if ( oElem.Name == null )
                    throw new Exception(_sErrorBase + "initializator has name == null in the key-names list.");
                if ( asSortedNames[iIdx] != null )
                {
                    if( asSortedNames[iIdx]!=oElem.Name )
                        throw new Exception(_sErrorBase + "initializator names are inconsistent in the key-names list.");
                }
                else
                    asSortedNames[iIdx] = oElem.Name;
            }

            for(int iIdx = 0; iIdx < NumElements; iIdx++)
                if ( asSortedNames[iIdx] == null )
                    throw new Exception(_sErrorBase + "initializator has keys with missing names.");

            // Names are stored in key order, so index i names key i.
            _oNames = new ArrayList( asSortedNames );

        }

        /// <summary>
        /// Adds a new element to the list, setting it's key to a value one greater than the key of all the other elements.
        /// This means the list is kept sorted by the key value.
        /// </summary>
        public void Uppend( string sName )
        {
            //CfgList list is assumed to contain at least one element and keys are assumed to increase with index.
            int iNewKey = (int)_oSortedKeyList[_oSortedKeyList.Count-1]+1;
            // Precondition: at least one element. On an empty list the read above throws. With
            // keys {3, 7} the new key is 8 and its index is 2.
            if ( iNewKey> _iLimMaxAbsKey )
                throw new Exception(_sErrorBase + "can't uppend new element: max key value is too high already.");

            // In a list without names, sName is dropped.
            _oSortedKeyList.Add(iNewKey);
            if (_oNames != null)
                _oNames.Add(sName);
        }

        /// <summary>
        /// Adds another element to the list in such a way, that if possible the list is kept densely ordered and sorted by keys.
        /// If such insertion is not possible the element is added to the end of the list.
        /// </summary>
        public int AddCompact( string sName )
        {
            //CfgList list is assumed to contain at least one element and key list keys are assumed to increase with index (list sorted by key).

            int iNewKey = (int)_oSortedKeyList[0]+1;
            // Finds the first free key after the smallest key. Keys below the smallest are never
            // reused. With keys {2, 3, 5}, key 4 goes in at index 2 and 2 is returned. With {2, 3,
            // 4}, key 5 is appended at index 3.
            int iIdx = 1;
            while ( iIdx < _oSortedKeyList.Count ) //try to fit into a gap of a numbering list
            {
                if ( iNewKey < (int)_oSortedKeyList[iIdx] )
                {
                    _oSortedKeyList.Insert( iIdx, iNewKey );
                    if ( _oNames != null )
                        _oNames.Insert( iIdx, sName );
                    return iIdx;
                }
                iIdx++;
                iNewKey++;
            }
            //no place in numbering in the middle - extend the array with a new element or complain if the maximum value for the key type was exceeded
            if ( iNewKey > _iLimMaxAbsKey )
                throw new Exception(_sErrorBase + "can't insert new element: max key value is too high already.");

            _oSortedKeyList.Add( iNewKey );
            if ( _oNames != null )
                _oNames.Add( sName );

            return _oSortedKeyList.Count-1; //  i.e. iIdx
        }

        /// <summary>
        /// Removing the last element leaves an empty list, after which Uppend and AddCompact throw.
        /// </summary>
        public void Remove( int iIndex )
        {
            if ( iIndex < 0 || iIndex >= _oSortedKeyList.Count )
                throw new Exception(_sErrorBase + "can't remove an element: index to remove is invalid.");
            _oSortedKeyList.RemoveAt( iIndex );
            if ( _oNames != null )
                _oNames.RemoveAt( iIndex );
        }

        public int IndexToKey( int iIndex )
        {
            if ( iIndex < 0 || iIndex >= _oSortedKeyList.Count )
                throw new Exception(_sErrorBase + "invalid index.");
            return (int)_oSortedKeyList[iIndex];
        }

        public int KeyToIndex( int iKey )
        {
            int iRes = _oSortedKeyList.BinarySearch(iKey);
            if ( iRes < 0 )
                throw new Exception(_sErrorBase + "invalid key.");
            return iRes;
        }

        public string IndexToName( int iIndex )
        {
            if ( iIndex < 0 || iIndex >= _oSortedKeyList.Count )
                throw new Exception(_sErrorBase + "invalid index.");
            if ( _oNames != null )
                return (string)_oNames[iIndex];
            return "";
        }

        /// <summary>
        /// Without names this returns "" even for a key that is not in the list; the key is checked
        /// only when names exist.
        /// </summary>
        public string KeyToName( int iKey )
        {
            if ( _oNames != null )
                return (string)_oNames[KeyToIndex( iKey )];
            return "";
        }

        /// <summary>
        /// Without names the call does nothing.
        /// </summary>
        public void SetNameOfIndex( int iIndex, string sName )
        {
            if ( iIndex < 0 || iIndex >= _oSortedKeyList.Count )
                throw new Exception(_sErrorBase + "invalid index.");
            if ( _oNames != null )
                _oNames[iIndex] = sName;
        }

        public static bool operator ==( CfgList o1, CfgList o2 )
        {
            if ( (object)o1 == null )
                return (object)o2 == null;
            if ( (object)o2 == null )
                return false;

            // The description is part of equality, so lists with the same content but different
            // descriptions are unequal.
            if ( o1._sErrorBase != o2._sErrorBase )
                return false;

            if ( o1.NumElements != o2.NumElements )
                return false;
            for ( int iIdx = 0; iIdx < o1.NumElements; iIdx++ )
            {
                if ( o1.IndexToKey( iIdx ) != o2.IndexToKey( iIdx ) )
                    return false;
                // A list without names reports "" for every index, so it equals a names list whose
                // names are all empty.
                if ( o1.IndexToName( iIdx ) != o2.IndexToName( iIdx ) )
                    return false;
            }
            return true;
        }

        public static bool operator !=( CfgList o1, CfgList o2 )
        {
            return !( o1 == o2 );
        }

        public override bool Equals( object o )
        {
            // For any other type, and for null, this falls back to reference equality and returns
            // false.
            if ( ! ( o is CfgList ) )
                return base.Equals( o );

            return this == (CfgList)o;
        }

        public override int GetHashCode()
        {
            int iRes = _sErrorBase.GetHashCode();
            // Names are left out of the hash. Equal lists still hash alike, because equality
            // requires equal keys and descriptions.
            for ( int iIdx = 0; iIdx < NumElements; iIdx++ )
                iRes = iRes ^ BinaryOperations.ShiftAndWrap( IndexToKey( iIdx ), iIdx );
            return iRes;
        }
    }
}
