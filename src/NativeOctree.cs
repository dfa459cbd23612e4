using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using System;

namespace Brivatia
{
    /// <summary>
    /// Octrees are very efficient data structures for doing spatial partitioning, as they allow us to prune down 
    /// parts of the tree when attempting assigning / querying objects within the tree. This makes the lookup process
    /// pretty efficient, it has a complexity of O(logN).
    /// 
    /// For conceptualization purposes, this particular octree implementation is structured in a similar method to a
    /// quadtree in order to visualize it more easily. The below description of the octree sees it from the lens of a
    /// top down view, eg. from the perspective of a quadtree. For a more detailed introduction to standard octrees,
    /// there are many great resources online: 
    /// 
    /// https://en.wikipedia.org/wiki/Octree
    /// 
    /// 
    /// Native Octrees are a different beast. As a data structure, octrees are not very amenable to parallelism, which
    /// leaves us with a few constraints;
    /// - all shared data structures must be represented as native containers. In the case of octree, we want to
    /// represent the tree nodes as a NativeArray. This is not easy to do when the octree structure is dynamic
    /// (nodes can expand infinitely).
    /// 
    /// The solution I came up with is create a "backbone" octree data structure when the octree is created, and simply
    /// use the backbone for node relationships proeprties. Instead of having a NativeArray of nodes be directly
    /// represents the tree in memory, the NativeArray now acts as a heap, where the backbone octree with its tree
    /// relationships in memory always knows the heap indexes of its child nodes.
    /// 
    /// For example, lets say that the entire space is initially divided into four quadrants, eg. a quadtree. Each node
    /// has four children, and will have two relevant indexes: its node index in the backbone octree to know its
    /// spacial bounds set at creation time, and its node index in the heap octree node array, eg. its actual node 
    /// index. Since each node has 4 children, we can compute these values by multiplying its node index by 4, and
    /// assigning that as its first child's node index. The other children will simply be incremented from this.
    /// 
    /// Another important note compared to standard octree structures is that memory per node is fixed. This allows 
    /// us to compute the irrelevant relationships between nodes in the tree simply by simple arithmetic. As a result,
    /// the backbone octree has a static number of nodes, determined by its depth parameter.
    /// 
    /// For our purposes here, the backbone octree and its heap are essentially homomorphic. We use the first value as
    /// a source of node relationships and index data, and will create separate NativeArrays of node data that is
    /// stored within the octree.
    /// 
    /// 
    /// Although this native octree sacrifices some memory efficiency and insertion lookup speed in exchange for some
    /// benefits:
    /// - we are able to produce a sort of "deferred job" read only recipe of the overall octree structure, which means
    /// that any job we wish schedule (as long as it doesn't create new nodes that weren't there originally), since we
    /// have a static piece of data that never changes in memory that has all information on parent child index
    /// relationships and node spatial bounds - from relationship to spatial bounds. Otherwise, with a dynamically
    /// structured tree, we aren't able to perform this operation as we don't have information on node relationships
    /// and spatial bounds before scheduling a job or two that creates this native octree.
    /// 
    /// - we are able to access all fixed 'cells' of the octree by simple arthimetic that is described above. The
    /// parent / child relationships are known to all nodes of the native octree. This is not possible in a non-native
    /// octree, where we can only get information on child nodes of that specific node.
    /// 
    /// - we can use this data structure with all the other native container job friendly features, like aliasing.
    /// </summary>
    [BurstCompile]
    public struct NativeOctree<T> : IDisposable where T : struct
    {
        /// <summary>
        /// This is returned for indices that are out of range, and for children of leaf nodes.
        /// </summary>
        public const int InvalidNodeId = -1;
        public const int InvalidDepthId = -1;
        /// <summary>
        /// Returned by GetGridCoordForNode for indices that are out of range.
        /// </summary>
        static public readonly int3 InvalidGridCoord = new int3(-1);

        /// <summary>
        /// Contains the spatial tree data. Nodes on the top level are ordered first, followed by second level nodes,
        /// and so on.
        /// 
        /// Note that this will only be initialized when the octree is built - the octree only has a "backbone" 
        /// when it is built initially.
        /// </summary>
        NativeArray<T> m_octreeNodes;

        /// <summary>
        /// Contains the spatial tree data. Nodes on the top level are ordered first, followed by second level nodes,
        /// and so on.
        /// 
        /// Note that this will only be initialized when the octree is built - the octree only has a "backbone" 
        /// when it is built initially.
        /// </summary>
        public NativeArray<T> octreeNodes => m_octreeNodes;

        /// <summary>
        /// The total amount of nodes that are in this tree. Usually used to verify if structure matches your 
        /// expectations. Use ``NativeOctree.CalculateTotalNodeCountForDepth`` to get the total
        /// </summary>
        public int nodeCount { get; private set; }

        /// <summary>
        /// The total amount of leaf nodes that are in this tree. Usually used to verify if structure matches your 
        /// expectations
        /// </summary>
        public int leafNodeCount { get; private set; }

        /// <summary>
        /// Used to define how many "top level" nodes there are in this space. Defines how many recursions down the
        /// octree are needed before we find the leaf level nodes (the lowest level nodes in this tree). 
        /// 
        /// For example - if the depth is 2, this means that there is a total of 8 nodes, which will span 1x1x1 
        /// cubiods. 2 recursions down, or at the depth of 2, we will find 64 nodes. If you want to retreive the 
        /// lowest level nodes in the tree - just focus on that depth level.
        /// </summary>
        public int depth { get; private set; }

        /// <summary>
        /// Check this to make sure the generated octree is valid - ie. was created with a valid allocator type
        /// and initialized to non null.
        /// </summary>
        /// <returns></returns>
        public bool isCreated { get { return octreeNodes.IsCreated; } }

        /// <summary>
        /// Utility function to compute how many nodes are created at a specific depth. This is different from the
        /// total amount of nodes that an octree of this depth needs.
        /// </summary>
        /// <param name="depth">The depth to query</param>
        /// <returns>How many nodes are created at a specific depth. Note that the top parent will have 0 parents,
        /// and will have 8 children</returns>
        public static int NodeCountAtDepth(int depth) => (int)math.pow(8, depth);

        /// <summary>
        /// Utility function to compute how many nodes per X,Y, and Z axis there are at each depth.
        /// </summary>
        /// <param name="depth">The depth to query</param>
        /// <returns>How manude nodes per axis there are at a depth</returns>
        public static int NodesPerAxisAtDepth(int depth) => (int)math.pow(2, depth);

        /// <summary>
        /// Utility function to compute how many nodes are required to address a certain depth level.
        /// </summary>
        /// <param name="depth">The depth to query</param>
        /// <returns></returns>
        public static int CalculateTotalNodeCountForDepth(int depth)
        {
            // Sums the powers of 8 from 0 up to depth. For example, depth 2 gives 1 + 8 + 64 = 73
            // nodes.
            int total = 0;
            for (int i = 0; i <= depth; i++)
            {
                total += (int)math.pow(8, i);
            }
            return total;
        }

        /// <summary>
        /// Utility function to identify the starting node index at some depth. For octrees, all nodes at a specific
        /// depth will have a minimum(starter) index and a max(finisher) index - this function computes the starter
        /// index, useful for calculating offsets.
        /// </summary>
        /// <param name="depth"></param>
        /// <returns></returns>
        public static int StartingNodeIndexAtDepth(int depth)
        {
            // Sums the powers of 8 below depth. For example, depth 2 starts at index 1 + 8 = 9.
            int total = 0;
            for (int i = 0; i < depth; i++)
            {
                total += (int)math.pow(8, i);
            }
            return total;
        }

        /// <summary>
        /// Children are stored contiguously, in the same way as a binary heap but with 8 children
        /// per node. For example, node 1 has children 9 to 16.
        /// </summary>
        public static int FirstChildIndex(int nodeIndex) => (nodeIndex * 8) + 1;
        /// <summary>
        /// Node 0 is the root and has no parent, so it gets InvalidNodeId. For example, node 12 has
        /// parent (12 - 1) / 8 = 1.
        /// </summary>
        public static int NodeParentIndex(int nodeIndex) => math.select(InvalidNodeId, (nodeIndex - 1) / 8, nodeIndex > 0);

        /// <summary>
        /// The node array is zero-filled and fixed in size. Depth 0 gives one root node, which is
        /// also the only leaf.
        /// </summary>
        public NativeOctree(int depth, Allocator allocatorLabel)
        {
            this.depth = depth;
            nodeCount = CalculateTotalNodeCountForDepth(depth);
            leafNodeCount = NodeCountAtDepth(depth);
            m_octreeNodes = new NativeArray<T>(nodeCount, allocatorLabel, NativeArrayOptions.ClearMemory);
        }

        public void Dispose()
        {
            if (m_octreeNodes.IsCreated)
            {
                m_octreeNodes.Dispose();
            }
        }

        /// <summary>
        /// Returns the depth level that a node index belongs to, or InvalidDepthId when the index is outside
        /// of this tree.
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <returns></returns>
        public int GetDepthOfNode(int nodeIndex)
        {
            // Walks the level boundaries 1, 9, 73 and so on. The first boundary above the index
            // gives its level.
            if (nodeIndex >= 0 && nodeIndex < nodeCount)
            {
                int offset = 0;
                for (int i = 0; i <= depth; i++)
                {
                    offset += (int)math.pow(8, i);
                    if (nodeIndex < offset)
                    {
                        return i;
                    }
                }
            }
            return InvalidDepthId;
        }

        public int GetFirstChildIndex(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= nodeCount)
            {
                return InvalidNodeId;
            }
            // Leaf nodes have no children, so for them this returns InvalidNodeId.
            if (GetDepthOfNode(nodeIndex) != depth)
                return FirstChildIndex(nodeIndex);
            return InvalidNodeId;
        }

        public int GetNodeParentIndex(int nodeIndex)
        {
            // The root, index 0, is rejected here, since it has no parent.
            if (nodeIndex <= 0 || nodeIndex >= nodeCount)
            {
                return InvalidNodeId;
            }
            if (GetDepthOfNode(nodeIndex) != InvalidDepthId)
                return NodeParentIndex(nodeIndex);
            return InvalidNodeId;
        }

        public int3 GetGridCoordForNode(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= nodeCount)
            {
                return InvalidGridCoord;
            }

            // The position is decoded from the index offset within its level. Since children
            // follow their parent's place, the offset holds one octal digit per level, the lowest
            // three bits picking the child within its parent's 2x2x2 block.
            var nodeDepth = GetDepthOfNode(nodeIndex);
            var nodeOffset = nodeIndex - StartingNodeIndexAtDepth(nodeDepth);

            // For example, at depth 1 node index 4 has offset 3, which decodes to (1,1,0).
            int column = 0;
            int row = 0;
            int depthLayer = 0;
            for (int i = 0; i < nodeDepth; i++)
            {
                // Within a block of 8, bit 0 selects x, bit 1 selects y and bit 2 selects z. Digit
                // i is the place of the node's ancestor i levels up and gives bit i of each
                // coordinate.
                int indexOffset = (nodeOffset >> (3 * i)) % 8;
                column += (indexOffset % 2) << i;
                row += ((indexOffset / 2) % 2) << i;
                depthLayer += (indexOffset / 4) << i;
            }

            return new int3(column, row, depthLayer);
        }

        public bool IsLeafNode(int nodeIndex)
        {
            return GetDepthOfNode(nodeIndex) == depth;
        }

        /// <summary>
        /// Gets the first bottom level node in this 3d tree.
        /// 
        /// This function has been tested - note that it will not have the same degree of accuracy as iterating
        /// through every node going down the tree. For example:
        /// 
        /// iterate from depth 0 -> 1, getting first node at each layer, and get ``GetLeafNodeArray[0]``
        /// versus
        /// get ``GetLeafNodeArray[0]``
        /// 
        /// will give you different results.
        /// </summary>
        /// <returns>The first bottom level node for this octree.</returns>
        public NativeSlice<T> GetLeafNodeArraySlice()
        {
            return GetNodeArraySliceAtDepth(depth);
        }

        /// <summary>
        /// The slice covers exactly the nodes of one level. The depth must lie between 0 and depth,
        /// otherwise the slice falls outside the array.
        /// </summary>
        public NativeSlice<T> GetNodeArraySliceAtDepth(int sliceDepth)
        {
            return new NativeSlice<T>(octreeNodes, StartingNodeIndexAtDepth(sliceDepth), NodeCountAtDepth(sliceDepth));
        }
    }
}
