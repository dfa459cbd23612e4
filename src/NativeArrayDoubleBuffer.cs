/*
 * Keeps two NativeArrays of the same length and flips which one is active, so one can be read
 * while the other is filled. SwapBuffers toggles the active index between 0 and 1. The finalizer
 * and Dispose free whichever arrays are still created.
 */
using System;
using Unity.Collections;

namespace Brivatia
{
    public class NativeArrayDoubleBuffer<T> : IDisposable
       where T : struct
    {
        private NativeArray<T>[] nativeArrays;
        private int activeBufferIndex;
        /// <summary>
        /// An active index of 0 gives 1, and 1 gives 0.
        /// </summary>
        private int backBufferIndex => (activeBufferIndex + 1) % 2;

        public NativeArray<T> activeBuffer => nativeArrays[activeBufferIndex];
        public NativeArray<T> backBuffer => nativeArrays[backBufferIndex];

        public NativeArrayDoubleBuffer(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            nativeArrays = new NativeArray<T>[2];
            for (int i = 0; i < 2; i++)
            {
                nativeArrays[i] = new NativeArray<T>(length, allocator, options);
            }
        }

        ~NativeArrayDoubleBuffer()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (nativeArrays != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (nativeArrays[i].IsCreated)
                    {
                        nativeArrays[i].Dispose();
                    }
                }
            }
        }

        public void SwapBuffers()
        {
            activeBufferIndex = backBufferIndex;
        }
    }
}
