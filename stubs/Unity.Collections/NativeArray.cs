// Stand-in for Unity.Collections.NativeArray<T> (Unity engine): backed by a managed array (Texture2D.GetRawTextureData shares the texture's own pixels).
namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        T[] _array;
        internal NativeArray(T[] array) { _array = array; }
        public int Length => _array?.Length ?? 0;
        public T this[int index] { get => _array[index]; set => _array[index] = value; }
    }
}
