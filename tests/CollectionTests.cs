/*
 * Exercises the collection helpers through their public calls and checks each result with xUnit
 * asserts. The pools are reached through static calls, so a collection released in one block is
 * the very one the next Get hands back; the Assert.Same checks depend on that order of Release and
 * Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivatia;
using UnityEditor;
using Xunit;

namespace Brivatia.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void IndexOfFindsTheFirstMatchPastANullAndClearZeroesEveryElement()
        {
            var words = new[] { null, "a", "b", "a" };
            // The leading null does not stop the search: "a" at 1 and 3 gives the first index, 1;
            // null itself is matched at 0; a value that is absent gives -1.
            Assert.Equal(1, words.IndexOf("a"));
            Assert.Equal(0, words.IndexOf(null));
            Assert.Equal(-1, words.IndexOf("c"));

            var numbers = new[] { 3, 4, 5 };
            // Clear on an array sets every element to its default, 0 here, and keeps the length of
            // 3.
            numbers.Clear();
            Assert.Equal(new[] { 0, 0, 0 }, numbers);
        }

        [Fact]
        public void EraseSwapMovesTheLastItemIntoTheGapAndSwapExchangesTwoItems()
        {
            var list = new List<int> { 1, 2, 3, 4 };
            // Removing index 1 of {1,2,3,4} moves the last item, 4, into the gap and drops the
            // tail, giving {1,4,3}, so order is not kept.
            list.EraseSwap(1);
            Assert.Equal(new[] { 1, 4, 3 }, list);
            // Removing the last index, 2, just shortens the list to {1,4}.
            list.EraseSwap(2);
            Assert.Equal(new[] { 1, 4 }, list);

            list.Swap(0, 1);
            Assert.Equal(new[] { 4, 1 }, list);
        }

        [Theory]
        [InlineData(-1, 0)]
        [InlineData(0, 2)]
        public void SwapWithABadIndexThrowsAndLeavesTheListUnchanged(int first, int second)
        {
            var list = new List<int> { 1, 2 };
            // Index -1 and index 2 of a two-item list are both out of range, and the throw leaves
            // the list as {1,2}.
            Assert.Throws<ArgumentOutOfRangeException>(() => list.Swap(first, second));
            Assert.Equal(new[] { 1, 2 }, list);
        }

        [Fact]
        public void MultiValueDictionaryAccumulatesAndDropsAKeyWhoseListEmpties()
        {
            var dictionary = new MultiValueDictionary<string, int>();
            dictionary.Add("a", 1);
            // A list added under an existing key is appended after the values already there, so
            // key a holds 1, 2, 3.
            dictionary.Add("a", new List<int> { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, dictionary["a"]);

            Assert.True(dictionary.RemoveValue("a", 1));
            Assert.False(dictionary.RemoveValue("a", 9));
            Assert.True(dictionary.RemoveValue("a", 2));
            Assert.True(dictionary.RemoveValue("a", 3));
            // Once the last value, 3, is removed the key itself is gone, so no empty list is left
            // behind.
            Assert.False(dictionary.ContainsKey("a"));

            // Both Remove and RemoveValue return false, without throwing, for a key that was never
            // added.
            Assert.False(dictionary.Remove("missing"));
            Assert.False(dictionary.RemoveValue("missing", 1));
        }

        [Fact]
        public void MultiValueDictionaryKeepsACopyOfAnAddedList()
        {
            var dictionary = new MultiValueDictionary<int, int>();
            var values = new List<int> { 1 };
            dictionary.Add(0, values);
            // The dictionary holds its own copy, so items added later to the caller's list do not
            // appear under key 0.
            values.Add(2);
            Assert.Equal(new[] { 1 }, dictionary[0]);
        }

        [Fact]
        public void PoolsHandOutReleasedCollectionsClearedAndTakeThemBackAfterUsing()
        {
            List<byte> list = ListPool<byte>.Get();
            list.Add(1);
            ListPool<byte>.Release(list);
            List<byte> again = ListPool<byte>.Get();
            // The released list comes back from the next Get as the same instance, emptied.
            Assert.Same(list, again);
            Assert.Empty(again);
            ListPool<byte>.Release(again);

            // The using form hands out a pooled list through the out parameter and releases it
            // when the block ends.
            using (ListPool<byte>.Get(out var pooled))
            {
                Assert.Same(list, pooled);
                pooled.Add(2);
            }
            // The next Get returns that instance again, which shows the block released it.
            Assert.Same(list, ListPool<byte>.Get());

            HashSet<string> set = HashSetPool<string>.Get();
            set.Add("x");
            HashSetPool<string>.Release(set);
            Assert.Empty(HashSetPool<string>.Get());

            using (DictionaryPool<int, string>.Get(out var dictionary))
            {
                dictionary[1] = "one";
            }
            // The dictionary pool behaves the same way: the entry written inside the block is gone
            // from the next dictionary handed out.
            Assert.Empty(DictionaryPool<int, string>.Get());
        }

        [Fact]
        public void ObjectPoolCountsTheObjectsWaitingForReuse()
        {
            IObjectPool<List<int>> pool = new ObjectPool<List<int>>(() => new List<int>(), list => list.Clear());
            List<int> first = pool.Get();
            List<int> second = pool.Get();
            // Two Gets on an empty pool create two lists, and neither is counted as inactive.
            Assert.Equal(0, pool.CountInactive);

            pool.Release(first);
            using (pool.Get(out var reused))
            {
                Assert.Same(first, reused);
                // Taking first back out drops the count from 1 to 0; leaving the block releases it
                // again.
                Assert.Equal(0, pool.CountInactive);
            }
            pool.Release(second);
            // first, released by the block, and second make 2.
            Assert.Equal(2, pool.CountInactive);

            pool.Clear();
            Assert.Equal(0, pool.CountInactive);
            // Clear discards the waiting lists, so the next Get builds a new one instead of
            // returning first.
            Assert.NotSame(first, pool.Get());
        }

        [Fact]
        public void DefaultValueListResetsOnlyTheSlotsAddedOutsideIt()
        {
            var values = new DefaultValueList<string> { "kept" };
            // The inspector's add button appends to the serialized list, copying the last item.
            var serialized = (List<string>)new SerializedProperty(values, "list").value;
            serialized.Add("kept");

            // OnBeforeSerialize sets the slot appended through the serialized list back to
            // default, null for strings, while the earlier item stays.
            values.OnBeforeSerialize();
            Assert.Equal(new[] { "kept", null }, values);

            values[1] = "set";
            // A slot written through the indexer and an item added through Add both count as set,
            // so this time nothing is reset.
            values.Add("added");
            values.OnBeforeSerialize();
            Assert.Equal(new[] { "kept", "set", "added" }, values);
        }
    }
}
