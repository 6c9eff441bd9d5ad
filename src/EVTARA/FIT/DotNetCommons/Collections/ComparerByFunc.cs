/*
 * Adapts a three-way comparison delegate to IComparer<T>, so a lambda can drive sorting; the
 * delegate is required at construction and every Compare call forwards to it.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ComparerByFunc<T> : System.Collections.Generic.IComparer<T>
    {
        private System.Func<T, T, int> _compareFunc;
        public ComparerByFunc(System.Func<T, T, int> compareFunc)
        {
            // Rejecting null here means Compare never has to check the delegate.
            if (compareFunc == null)
            {
                throw new System.ArgumentNullException("compareFunc");
            }
            _compareFunc = compareFunc;
        }

        public int Compare(T x, T y)
        {
            return _compareFunc(x, y);
        }
    }
}
