/*
 * Builds an IEqualityComparer<T> from an equality delegate, a hash delegate, or both, for
 * hash-based collections and LINQ. Equals prefers the equality delegate and otherwise compares
 * hashes; GetHashCode prefers the hash delegate, then a constant, then the default comparer's
 * hash. Both delegates are public settable properties, so behaviour can change after construction.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class EqualityComparerByFunc<T> : IEqualityComparer<T>
    {
        public static IEqualityComparer<T> Get(System.Func<T, T, bool> comparisonFunc)
        {
            return new EqualityComparerByFunc<T>(comparisonFunc);
        }

        public static IEqualityComparer<T> Get(System.Func<T, int> hashCodeFunc)
        {
            return new EqualityComparerByFunc<T>(hashCodeFunc);
        }

        public EqualityComparerByFunc()
        {
            // With this default every pair counts as unequal, even an item with itself.
            ComparisonFunc = (a, b) => false;
        }

        public EqualityComparerByFunc(System.Func<T, T, bool> comparisonFunc)
        {
            ComparisonFunc = comparisonFunc;
        }

        public EqualityComparerByFunc(System.Func<T, int> hashCodeFunc)
        {
            HashCodeFunc = hashCodeFunc;
        }

        public EqualityComparerByFunc(System.Func<T, T, bool> comparisonFunc, System.Func<T, int> hashCodeFunc)
        {
            ComparisonFunc = comparisonFunc;
            HashCodeFunc = hashCodeFunc;
        }

        public System.Func<T, T, bool> ComparisonFunc { get; set; }

        public System.Func<T, int> HashCodeFunc { get; set; }

        public bool Equals(T x, T y)
        {
            if (ComparisonFunc != null)
            {
                return ComparisonFunc(x, y);
            }
            // With only a hash delegate, two items are equal exactly when their hashes match, e.g.
            // hashes 7 and 7 give true even for different items.
            return GetHashCode(x) == GetHashCode(y);
        }

        public int GetHashCode(T obj)
        {
            if (HashCodeFunc != null)
            {
                return HashCodeFunc(obj);
            }
            if (ComparisonFunc != null)
            {
                // Equality is decided by ComparisonFunc alone, so all items share one hash bucket.
                return 0;
            }
            // Reached only when both delegates are null, where Equals also compares these default
            // hashes.
            return EqualityComparer<T>.Default.GetHashCode(obj);
        }
    }
}
