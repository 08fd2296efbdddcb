// Stand-in for Unity.Collections' NativeArray<T> and Allocator (engine package): a managed array behind the native
// container's surface.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public partial struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        private T[] items;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            items = array ?? throw new ArgumentNullException(nameof(array));
        }

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            items = array.ToArray();
        }

        public int Length { get { return items?.Length ?? 0; } }

        public bool IsCreated { get { return items != null; } }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public Span<T> AsSpan()
        {
            return items;
        }

        public T[] ToArray()
        {
            return items == null ? Array.Empty<T>() : (T[])items.Clone();
        }

        public void CopyTo(T[] array)
        {
            Array.Copy(items, array, Length);
        }

        public void CopyTo(NativeArray<T> array)
        {
            Array.Copy(items, array.items, Length);
        }

        public void CopyFrom(T[] array)
        {
            Array.Copy(array, items, Length);
        }

        public void CopyFrom(NativeArray<T> array)
        {
            Array.Copy(array.items, items, Length);
        }

        public void Dispose()
        {
            items = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)(items ?? Array.Empty<T>())).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Equals(NativeArray<T> other)
        {
            return ReferenceEquals(items, other.items);
        }

        public override bool Equals(object obj)
        {
            return obj is NativeArray<T> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return items == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(items);
        }

        public static bool operator ==(NativeArray<T> a, NativeArray<T> b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(NativeArray<T> a, NativeArray<T> b)
        {
            return !a.Equals(b);
        }
    }
}
