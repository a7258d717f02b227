// Stand-in for the Unity engine's native containers: managed arrays here.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    /// <summary>
    /// NativeArray.Dispose frees nothing in this stub, and the array stays usable afterwards,
    /// unlike Unity, where it releases the native memory and the array must not be used again.
    /// </summary>
    public enum Allocator { Persistent }

    public struct NativeArray<T> where T : struct
    {
        internal readonly T[] items;

        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        internal NativeArray(T[] items) { this.items = items; }

        public int Length => items.Length;
        public T[] ToArray() => (T[])items.Clone();
        public void CopyTo(T[] array) => Array.Copy(items, array, items.Length);
        public void Dispose() { }
    }

    public struct NativeSlice<T> where T : struct
    {
        private readonly T[] _items;

        public NativeSlice(NativeArray<T> array) { _items = array.items; }

        public int Length => _items.Length;
        public void CopyTo(T[] array) => Array.Copy(_items, array, _items.Length);

        /// <summary>The same bytes seen as another element type (a copy here).</summary>
        public NativeSlice<U> SliceConvert<U>() where U : struct
        {
            int bytes = _items.Length * Marshal.SizeOf(typeof(T));
            var result = new U[bytes / Marshal.SizeOf(typeof(U))];
            Buffer.BlockCopy(_items, 0, result, 0, bytes);
            return new NativeSlice<U>(new NativeArray<U>(result));
        }
    }
}
