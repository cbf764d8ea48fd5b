// Stand-in for Unity's native containers (Unity.Collections): NativeArray, NativeList and NativeSlice
// over managed arrays; NativeList.AsArray and Slice share the storage they view.
using System;

namespace Unity.Collections {
    public enum Allocator { TempJob }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct {
        T[] buffer;
        internal NativeArray(T[] buffer, int length) {
            this.buffer = buffer;
            Length = length;
        }
        public NativeArray(int length, Allocator allocator) : this(new T[length], length) { }

        public int Length { get; }
        public T this[int index] {
            get => buffer[index];
            set => buffer[index] = value;
        }
        public NativeSlice<T> Slice(int start, int length) => new NativeSlice<T>(buffer, start, length);
        public void Dispose() => buffer = null;
    }

    public struct NativeSlice<T> where T : struct {
        readonly T[] buffer;
        readonly int start;
        internal NativeSlice(T[] buffer, int start, int length) {
            this.buffer = buffer;
            this.start = start;
            Length = length;
        }

        public int Length { get; }
        public T this[int index] => buffer[start + index];
        public void CopyFrom(T[] array) => Array.Copy(array, 0, buffer, start, Length);
    }

    public struct NativeList<T> : IDisposable where T : struct {
        sealed class Storage {
            internal T[] items = new T[0];
            internal int length;
        }
        readonly Storage storage;

        public NativeList(Allocator allocator) => storage = new Storage();

        public int Length => storage.length;

        /// <summary>New elements are cleared; growing past the capacity moves the storage, as in Unity.</summary>
        public void Resize(int length) {
            if(length > storage.items.Length) Array.Resize(ref storage.items, Math.Max(length, 2 * storage.items.Length));
            if(length > storage.length) Array.Clear(storage.items, storage.length, length - storage.length);
            storage.length = length;
        }

        public NativeArray<T> AsArray() => new NativeArray<T>(storage.items, storage.length);
        public void Dispose() => storage.items = null;
    }
}
