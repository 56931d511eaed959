/*
 * Combines the hash codes of an array's elements into one value.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL
{
    public static class Utility
    {
        public static int CalculateHash(object[] array)
        {
            // Seeds with the array length, then folds in each element as hash * 31 + its hash,
            // with null counting as 0. For example, [null, null] gives 62 and then 1922. Element
            // order changes the result.
            var hash = array.Length;
            for (var i = 0; i < array.Length; i++)
            {
                var itemHashCode = (array[i] != null ? array[i].GetHashCode() : 0);

                hash = (hash * 31) + itemHashCode;
            }
            return hash;
        }
    }
}
