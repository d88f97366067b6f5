/*
 * Exercises the collection types with xUnit facts, each fact building its own objects so none
 * share state. CfgList is checked for key ordering, gap-filling insertion, removal by index,
 * renaming, copying and equality, and for the inputs it refuses. CircularQueue is run past its
 * capacity both with and without dropping. IntList equality and its order-sensitive hash are
 * checked against BinaryOperations.ShiftAndWrap. Set is checked for add, remove and copy
 * behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using StdLib.Collections;
using StdLib.Math;
using Xunit;

namespace StdLib.Tests
{
    public class CollectionsTests
    {
        /// <summary>
        /// Reads the arguments two at a time, as an int key and then a string name, and wraps each
        /// pair in a NameKeyPair. These named lists pass false as the last constructor argument,
        /// while the bare-int list further down passes true.
        /// </summary>
        private static CfgList Named(params object[] aoKeysAndNames)
        {
            ArrayList oMix = new ArrayList();
            for (int i = 0; i < aoKeysAndNames.Length; i += 2)
                oMix.Add(new CfgList.NameKeyPair((int)aoKeysAndNames[i], (string)aoKeysAndNames[i + 1]));
            return new CfgList("colors", oMix, false);
        }

        [Fact]
        public void CfgList_KeepsKeysSortedWithTheirNames()
        {
            // The keys go in as 5, 1, 3 and come back by index as 1, 3, 5, and each key keeps its
            // own name.
            CfgList oList = Named(5, "five", 1, "one", 3, "three");
            Assert.Equal(new[] { 1, 3, 5 }, new[] { oList.IndexToKey(0), oList.IndexToKey(1), oList.IndexToKey(2) });
            Assert.Equal("three", oList.KeyToName(3));
            Assert.Equal(2, oList.KeyToIndex(5));
            Assert.Equal("five", oList.IndexToName(2));

            // AddCompact fills the smallest unused key. With keys 1, 3 and 5 present, "two" gets
            // key 2, and the returned 1 is its index. That shifts key 3 from index 1 to index 2.
            Assert.Equal(1, oList.AddCompact("two"));
            Assert.Equal(2, oList.KeyToIndex(3));
            Assert.Equal("two", oList.KeyToName(2));
            // Uppend goes past the largest key, so with 5 as the maximum "six" gets key 6 at the
            // last index, 4.
            oList.Uppend("six");
            Assert.Equal(6, oList.IndexToKey(4));
            // Remove takes an index, not a key, so this drops key 1 and leaves key 2 at index 0,
            // which is the entry renamed next.
            oList.Remove(0);
            Assert.Equal(4, oList.NumElements);
            oList.SetNameOfIndex(0, "TWO");
            Assert.Equal("TWO", oList.KeyToName(2));

            // Equal content must give ==, Equals and matching hash codes, or the HashSet lookup
            // fails. The copy's later rename does not reach oList, and names take part in
            // equality.
            CfgList oCopy = new CfgList(oList);
            Assert.True(oCopy == oList);
            Assert.True(oCopy.Equals(oList));
            Assert.Contains(oCopy, new HashSet<CfgList> { oList });
            oCopy.SetNameOfIndex(0, "two");
            Assert.True(oCopy != oList);

            // With true and bare ints, the duplicate 2 is merged, giving keys 2, 4, 7 with empty
            // names. AddCompact then ignores its name and fills the gap at key 3, at index 1.
            CfgList oKeys = new CfgList("ids", new ArrayList { 4, 2, 2, 7 }, true);
            Assert.Equal(3, oKeys.NumElements);
            Assert.Equal("", oKeys.IndexToName(0));
            Assert.Equal(1, oKeys.AddCompact("ignored"));
            Assert.Equal(3, oKeys.IndexToKey(1));
            // The keys match the named list 2, 3, 4, 7, but the names differ, so the lists are not
            // equal.
            Assert.False(oKeys == Named(2, "a", 3, "b", 4, "c", 7, "d"));
        }

        [Fact]
        public void CfgList_RefusesInvalidInput()
        {
            // Errors are rejected: an empty list, a duplicate key when the last argument is false,
            // ints and pairs mixed in either order, an element of another type, and a key of (1 <<
            // 30) + 1.
            Assert.Throws<Exception>(() => new CfgList("x", new ArrayList(), false));
            Assert.Throws<Exception>(() => new CfgList("x", new ArrayList { 1, 1 }, false));
            Assert.Throws<Exception>(() => new CfgList("x", new ArrayList { 1, new CfgList.NameKeyPair(2, "b") }, false));
            Assert.Throws<Exception>(() => new CfgList("x", new ArrayList { new CfgList.NameKeyPair(1, "a"), 2 }, false));
            Assert.Contains("invalid type", Assert.Throws<Exception>(() => new CfgList("x", new ArrayList { 1, "two" }, false)).Message);
            Assert.Throws<Exception>(() => new CfgList("x", new ArrayList { (1 << 30) + 1 }, false));
            Assert.Throws<Exception>(() => Named(1, "a", 1, "b"));
            Exception oError = Assert.Throws<Exception>(() => Named(1, "a").KeyToIndex(2));
            // Messages start with the list's own name, here "colors", taken from Named.
            Assert.StartsWith("CfgList(colors) Error: invalid key.", oError.Message);
            Assert.Throws<Exception>(() => Named(1, "a").Remove(1));
            Assert.Throws<Exception>(() => Named(1, "a").IndexToKey(-1));
        }

        [Fact]
        public void CircularQueue_QueuesAndHandlesOverflow()
        {
            // With capacity 3 and no dropping, dequeuing 1 frees a slot, so 3 and 4 fit and index
            // 0 reads the oldest item, 2.
            CircularQueue<int> oQueue = new CircularQueue<int>(3, false);
            oQueue.Enqueue(1);
            oQueue.Enqueue(2);
            Assert.Equal(1, oQueue.Dequeue());
            oQueue.Enqueue(3);
            oQueue.Enqueue(4);
            Assert.Equal(new[] { 2, 3, 4 }, new[] { oQueue[0], oQueue[1], oQueue[2] });
            // A fourth item throws and still sets OverflowHappened. Index 3 is past the count of 3
            // and also throws.
            Assert.Throws<Exception>(() => oQueue.Enqueue(5));
            Assert.True(oQueue.OverflowHappened);
            Assert.Throws<Exception>(() => oQueue[3]);

            // With dropping on, enqueuing 3 into a full queue of 2 discards the oldest item, 1.
            // The flag stays set until DismissOverflowHappened.
            CircularQueue<int> oDropping = new CircularQueue<int>(2, true);
            oDropping.Enqueue(1);
            oDropping.Enqueue(2);
            oDropping.Enqueue(3);
            Assert.True(oDropping.OverflowHappened);
            oDropping.DismissOverflowHappened();
            Assert.False(oDropping.OverflowHappened);
            Assert.Equal(2, oDropping.QueueSize);
            Assert.Equal(2, oDropping.Dequeue());
            Assert.Equal(3, oDropping.Dequeue());
            Assert.Throws<Exception>(() => oDropping.Dequeue());
            Assert.Throws<Exception>(() => new CircularQueue<int>(0, true));
        }

        [Fact]
        public void IntList_EqualityAndHashCode()
        {
            // IntList copies the array, so zeroing aiValues[0] afterwards leaves oList[0] at 7.
            int[] aiValues = { 7, -3, 12 };
            IntList oList = new IntList(aiValues);
            aiValues[0] = 0;
            Assert.Equal(7, oList[0]);
            Assert.True(oList == new IntList(new[] { 7, -3, 12 }));
            Assert.True(oList != new IntList(new[] { 7, -3 }));
            Assert.False(oList.Equals((object)"7,-3,12"));
            // The hash XORs each element rotated left by its index. Rotating 0xC0000000 by 1 moves
            // the top bit to bit 0, giving 0x80000001. Order therefore matters: {1,2} gives 1^4=5,
            // while {2,1} gives 2^2=0, and an empty list gives 0.
            Assert.Equal(7 ^ BinaryOperations.ShiftAndWrap(-3, 1) ^ BinaryOperations.ShiftAndWrap(12, 2), oList.GetHashCode());
            Assert.Equal(unchecked((int)0x80000001), BinaryOperations.ShiftAndWrap(unchecked((int)0xC0000000), 1));
            Assert.NotEqual(new IntList(new[] { 1, 2 }).GetHashCode(), new IntList(new[] { 2, 1 }).GetHashCode());
            Assert.Equal(0, new IntList(new int[0]).GetHashCode());
        }

        [Fact]
        public void Set_AddsFindsAndRemoves()
        {
            Set<string> oSet = new Set<string>();
            Assert.True(oSet.Add("a"));
            Assert.False(oSet.Add("a"));
            oSet.Add("b");
            // The copy is independent: "a" removed from oSet stays in oCopy, and clearing oCopy
            // leaves oSet with one item.
            Set<string> oCopy = new Set<string>(oSet);
            Assert.True(oSet.Remove("a"));
            Assert.False(oSet.Remove("a"));
            Assert.False(oSet.Exists("a"));
            Assert.True(oCopy.Exists("a"));
            oCopy.RemoveAll();
            Assert.Equal(0, oCopy.Count);
            Assert.Equal(1, oSet.Count);
        }
    }
}
