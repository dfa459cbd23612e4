using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    public static class MeshExtensions
    {
        /// <summary>
        /// Copies the mesh's vertices and triangle indices into new persistent arrays, which the
        /// caller must dispose.
        /// </summary>
        public static void CopyTriangleDataToNativeContainers(this Mesh mesh, ref NativeArray<float3> vertices, ref NativeArray<int> indices)
        {
            Vector3[] meshVertices = mesh.vertices;
            vertices = new NativeArray<float3>(meshVertices.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            for (int i = 0; i < meshVertices.Length; i++)
            {
                vertices[i] = meshVertices[i];
            }
            indices = new NativeArray<int>(mesh.triangles, Allocator.Persistent);
        }
    }
}
