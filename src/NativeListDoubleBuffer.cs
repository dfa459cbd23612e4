/*
 * Keeps two NativeLists with the same initial capacity and flips which one is active, so one can
 * be read while the other is filled. SwapBuffers toggles the active index between 0 and 1. The
 * finalizer and Dispose free whichever lists are still created.
 */
using System;
using Unity.Collections;

namespace Brivatia
{
    public class NativeListDoubleBuffer<T> : IDisposable
       where T : unmanaged
    {
        private NativeList<T>[] nativeLists;
        private int activeBufferIndex;
        private int backBufferIndex => (activeBufferIndex + 1) % 2;

        /// <summary>
        /// Returns the list struct by value, but it refers to the same list storage, so changes
        /// made through it reach the buffer.
        /// </summary>
        public NativeList<T> activeBuffer => nativeLists[activeBufferIndex];
        public NativeList<T> backBuffer => nativeLists[backBufferIndex];

        public NativeListDoubleBuffer(int capacity, Allocator allocator)
        {
            nativeLists = new NativeList<T>[2];
            for (int i = 0; i < 2; i++)
            {
                nativeLists[i] = new NativeList<T>(capacity, allocator);
            }
        }

        ~NativeListDoubleBuffer()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (nativeLists != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (nativeLists[i].IsCreated)
                    {
                        nativeLists[i].Dispose();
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
