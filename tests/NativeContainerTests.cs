/*
 * Tests the native containers: an atomic counter, value and array accumulators, a concurrently
 * filled array builder, array and list double buffers, and NativeOctree's index arithmetic. Thread
 * safety is checked by updating one container from Parallel.For for Adds iterations and requiring
 * exact totals. The octree expectations fit a flat layout where each depth follows the earlier
 * ones: root 0, depth 1 at 1 to 8, depth 2 at 9 to 72. Containers use Allocator.Persistent and are
 * freed by Dispose or using.
 */
using System.Threading;
using System.Threading.Tasks;
using Brivatia;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;

namespace Brivatia.Tests
{
    public class NativeContainerTests
    {
        /// <summary>
        /// Even, so the array test's Adds / 2 splits exactly between the two elements.
        /// </summary>
        private const int Adds = 20000;

        [Fact]
        public void CounterIncrementsAndResetReturnsTheCountAndStartsAgain()
        {
            var counter = new NativeCounter(Allocator.Persistent);
            // Increment returns the new count, starting at 1. Reset returns the count it clears.
            Assert.Equal(1, counter.Increment());
            Assert.Equal(2, counter.Increment());
            Assert.Equal(3, counter.Increment());
            Assert.Equal(3, counter.Reset());
            Assert.Equal(1, counter.Increment());

            counter.Reset();
            // Twenty thousand concurrent increments must all land, with no lost updates.
            Parallel.For(0, Adds, _ => counter.Increment());
            Assert.Equal(Adds, counter.Reset());
            counter.Dispose();
            Assert.False(counter.IsCreated);
        }

        [Fact]
        public void AccumulatorsAddAndSubtractExactlyFromManyThreadsAtOnce()
        {
            var ints = new NativeAccumulatorInt(5, Allocator.Persistent);
            var floats = new NativeAccumulatorFloat(0.5f, Allocator.Persistent);
            var array = new NativeAccumulatorFloatArray(2, 1f, Allocator.Persistent);

            // Each iteration adds 3 and subtracts 1, so ints ends at 5 + 40000. Floats move by 0.5
            // per iteration to 10000.5, and multiples of 0.5 this small add exactly in any order.
            Parallel.For(0, Adds, i =>
            {
                ints.Add(3);
                ints.Subtract(1);
                floats.Add(1.5f);
                floats.Subtract(1f);
                // Even i adds 0.25 to element 0 and takes 0.5 from element 1, and odd i does the
                // reverse. Each element ends at 1 + 2500 - 5000 = -2499.
                array.Add(i % 2, 0.25f);
                array.Subtract(1 - i % 2, 0.5f);
            });

            Assert.Equal(5 + 2 * Adds, ints.value);
            Assert.Equal(5, ints.initialValue);
            Assert.Equal(0.5f + 0.5f * Adds, floats.value);
            Assert.Equal(new[] { 1f + 0.25f * Adds / 2 - 0.5f * Adds / 2, 1f + 0.25f * Adds / 2 - 0.5f * Adds / 2 }, array.ToArray());
            Assert.Equal(array[1], array.AsArray()[1]);

            ints.Dispose();
            floats.Dispose();
            array.Dispose();
            Assert.False(ints.isCreated || floats.isCreated || array.IsCreated);
        }

        [Fact]
        public unsafe void ArrayBuilderGivesTheFirstCountItemsAndDoubleBuffersSwapRoles()
        {
            var builder = new NativeConcurrentArrayBuilder<int>(4, Allocator.Persistent);
            Parallel.For(0, 3, i =>
            {
                // Each thread reserves a slot by atomically incrementing the count and using the
                // new value minus 1, so the three writes take slots 0, 1 and 2.
                int slot = Interlocked.Increment(ref *builder.CountPtr) - 1;
                builder[slot] = 10;
            });
            // This write is past the count of 3, so ToArray leaves it out, while the deferred
            // array reports length 4.
            builder[3] = 99;
            Assert.Equal(new[] { 10, 10, 10 }, builder.ToArray());
            Assert.Equal(4, builder.AsDeferredJobArray().Length);
            builder.Dispose();
            Assert.False(builder.IsCreated);

            using var arrays = new NativeArrayDoubleBuffer<int>(2, Allocator.Persistent);
            NativeArray<int> back = arrays.backBuffer;
            back[0] = 7;
            // After the swap the written buffer is active and the old active, still zero, becomes
            // the back buffer. Swapping again restores the roles.
            arrays.SwapBuffers();
            Assert.Equal(7, arrays.activeBuffer[0]);
            Assert.Equal(0, arrays.backBuffer[0]);
            arrays.SwapBuffers();
            Assert.Equal(0, arrays.activeBuffer[0]);

            using var lists = new NativeListDoubleBuffer<int>(2, Allocator.Persistent);
            lists.backBuffer.Add(7);
            lists.SwapBuffers();
            Assert.Equal(1, lists.activeBuffer.Length);
            Assert.Equal(0, lists.backBuffer.Length);
        }

        [Fact]
        public void OctreeIndexMathFindsCountsParentsChildrenDepthsAndCoordinates()
        {
            // Depth 2 has 8^2 = 64 nodes, 2^2 = 4 per axis, 1 + 8 + 64 = 73 in total, and starts
            // at index 1 + 8 = 9. The values fit a first child of 8n + 1 and a parent of (n - 1) /
            // 8: the parent of 12 is 1, and the root has none.
            Assert.Equal(64, NativeOctree<int>.NodeCountAtDepth(2));
            Assert.Equal(4, NativeOctree<int>.NodesPerAxisAtDepth(2));
            Assert.Equal(73, NativeOctree<int>.CalculateTotalNodeCountForDepth(2));
            Assert.Equal(9, NativeOctree<int>.StartingNodeIndexAtDepth(2));
            Assert.Equal(9, NativeOctree<int>.FirstChildIndex(1));
            Assert.Equal(1, NativeOctree<int>.NodeParentIndex(12));
            Assert.Equal(-1, NativeOctree<int>.NodeParentIndex(0));

            using var octree = new NativeOctree<int>(2, Allocator.Persistent);
            Assert.Equal(73, octree.nodeCount);
            Assert.Equal(64, octree.leafNodeCount);
            Assert.Equal(0, octree.GetDepthOfNode(0));
            Assert.Equal(1, octree.GetDepthOfNode(8));
            Assert.Equal(2, octree.GetDepthOfNode(72));
            // 8 * 2 + 1 = 17, and (17 - 1) / 8 = 2.
            Assert.Equal(17, octree.GetFirstChildIndex(2));
            Assert.Equal(2, octree.GetNodeParentIndex(17));
            Assert.True(octree.IsLeafNode(9));
            Assert.False(octree.IsLeafNode(8));

            // Node 4 is slot 3 at depth 1, with bits x = 1, y = 1, z = 0. Node 20 has parent 2 at
            // (1,0,0) and offset 3 from child 17, so it sits at 2 * (1,0,0) + (1,1,0). Node 61 has
            // parent 7 at (0,1,1) and offset 4, giving (0,2,2) + (0,0,1).
            Assert.Equal(new int3(1, 1, 0), octree.GetGridCoordForNode(4));
            Assert.Equal(new int3(3, 1, 0), octree.GetGridCoordForNode(9 + 8 + 3));
            Assert.Equal(new int3(0, 2, 3), octree.GetGridCoordForNode(9 + 48 + 4));
            // At depth 3 the node lies in its parent's cell (3, 0, 0), whose own parent is (1, 0, 0).
            using var deeper = new NativeOctree<int>(3, Allocator.Persistent);
            // Node 145 is 8 * 18 + 1, the first child of node 18, so its offset is 0 and its
            // coordinate is twice (3,0,0).
            Assert.Equal(new int3(6, 0, 0), deeper.GetGridCoordForNode(73 + 72));

            Assert.Equal(8, octree.GetNodeArraySliceAtDepth(1).Length);
            // The leaf slice starts at node 9 and writes through to octreeNodes.
            NativeSlice<int> leaves = octree.GetLeafNodeArraySlice();
            leaves[0] = 5;
            Assert.Equal(5, octree.octreeNodes[9]);
        }

        [Fact]
        public void OctreeAnswersInvalidForIndicesOutsideTheTree()
        {
            // A depth-1 tree holds nodes 0 to 8, so 9 and -1 are outside it. Node 3 is a leaf, so
            // it has no children, and the root has no parent.
            using var octree = new NativeOctree<int>(1, Allocator.Persistent);
            Assert.Equal(NativeOctree<int>.InvalidDepthId, octree.GetDepthOfNode(9));
            Assert.Equal(NativeOctree<int>.InvalidDepthId, octree.GetDepthOfNode(-1));
            Assert.Equal(NativeOctree<int>.InvalidNodeId, octree.GetFirstChildIndex(3));
            Assert.Equal(NativeOctree<int>.InvalidNodeId, octree.GetFirstChildIndex(9));
            Assert.Equal(NativeOctree<int>.InvalidNodeId, octree.GetNodeParentIndex(0));
            Assert.Equal(NativeOctree<int>.InvalidNodeId, octree.GetNodeParentIndex(9));
            Assert.Equal(NativeOctree<int>.InvalidGridCoord, octree.GetGridCoordForNode(9));

            using var root = new NativeOctree<int>(0, Allocator.Persistent);
            // With depth 0 the only node is both root and leaf, at grid (0,0,0).
            Assert.True(root.IsLeafNode(0));
            Assert.Equal(new int3(0, 0, 0), root.GetGridCoordForNode(0));
        }
    }
}
