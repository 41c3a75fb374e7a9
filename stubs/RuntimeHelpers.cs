// Stand-in for the .NET runtime's RuntimeHelpers.GetSubArray, which net48 lacks: the compiler
// calls it for array slices such as blob[..12]. Compiled into the net48 builds only.
namespace System.Runtime.CompilerServices;

internal static class RuntimeHelpers
{
    public static T[] GetSubArray<T>(T[] array, Range range)
    {
        var (offset, length) = range.GetOffsetAndLength(array.Length);
        var result = new T[length];
        Array.Copy(array, offset, result, 0, length);
        return result;
    }
}
