using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class Set<T>
    {
        /// <summary>
        /// The keys are the items; the values are unused.
        /// </summary>
        protected Dictionary<T, object> _dict = new Dictionary<T, object>();

        /// <summary>
        /// Returns false when the item is already in the set.
        /// </summary>
        public virtual bool Add(T item)
        {
            if (_dict.ContainsKey(item))
                return false;
            _dict.Add(item, null);
            return true;
        }

        /// <summary>
        /// Returns false when the item was not in the set.
        /// </summary>
        public virtual bool Remove(T item)
        {
            return _dict.Remove(item);
        }

        public virtual void Clear()
        {
            _dict.Clear();
        }
    }
}
