/*
 * Stand-in for Il2CppInterop and the Il2Cpp corlib (not to be had here): every wrapped object
 * gets a distinct Pointer, the identity the mod compares; arrays and lists are plain managed
 * wrappers. Namespaces the mod imports without using a type hold one empty placeholder.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>A wrapped native object; Pointer stands for its native address.</summary>
    public class Il2CppObjectBase
    {
        private static long _next;

        public IntPtr Pointer { get; } = new(Interlocked.Increment(ref _next));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A native array, as the engine's object lookups return it.</summary>
    public class Il2CppArrayBase<T> : InteropTypes.Il2CppObjectBase
    {
        private readonly T[] _items;

        public Il2CppArrayBase(T[] items) => _items = items;

        public int Length => _items.Length;

        public T this[int index] => _items[index];
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>A native list.</summary>
    public class List<T> : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        private readonly System.Collections.Generic.List<T> _items = new();

        public int Count => _items.Count;

        public T this[int index] { get => _items[index]; set => _items[index] = value; }

        public void Add(T item) => _items.Add(item);
    }
}

namespace Il2CppInterop.Runtime { public sealed class Placeholder { } }
namespace Il2CppInterop.Runtime.Injection { public sealed class Placeholder { } }
namespace Il2CppInterop.Runtime.InteropTypes.Fields { public sealed class Placeholder { } }
namespace Il2CppInterop.Runtime.Runtime { public sealed class Placeholder { } }
namespace Il2CppInterop.Runtime.Runtime.Debugger { public sealed class Placeholder { } }
