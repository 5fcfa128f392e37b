// Stand-in for Il2CppInterop and Il2CppSystem: managed objects play the IL2CPP objects, so a cast
// is a plain type check and a type handle is the managed type.
namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T Cast<T>() where T : Il2CppObjectBase =>
            this as T ?? throw new InvalidCastException($"{GetType().Name} is not a {typeof(T).Name}");

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppReferenceArray<T>(T[] items)
    {
        public int Length => items.Length;
        public T this[int index] => items[index];
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}
