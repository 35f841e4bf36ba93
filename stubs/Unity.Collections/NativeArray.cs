// Stand-in for Unity.Collections.NativeArray<T> / Allocator (Unity engine): backed by a managed array (Texture2D.GetRawTextureData shares the texture's own pixels).
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] _array;
        public NativeArray(int length, Allocator allocator) { _array = new T[length]; }
        internal NativeArray(T[] array) { _array = array; }
        public int Length => _array?.Length ?? 0;
        public T this[int index] { get => _array[index]; set => _array[index] = value; }
        public void Dispose() { _array = null; }
    }
}
