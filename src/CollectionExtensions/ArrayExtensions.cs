/*
 * Bounds-checked array read that reports failure instead of throwing: a null array or an index
 * outside 0 to Length-1 gives false and default(T).
 */
namespace CollectionExtensions
{
    public static class ArrayExtensions
    {
        public static bool TryGetElementAt<T>(this T[] array, int index, out T element)
        {
            if (array != null && index >= 0 && index < array.Length) {
                element = array[index];
                return true;
            }
            element = default(T);
            return false;
        }
    }
}
