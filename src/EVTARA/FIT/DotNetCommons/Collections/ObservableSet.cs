/*
 * Extends the base set so that successful adds and removals raise ItemAdded and ItemRemoved,
 * carrying the item and its change type. Events fire after the base call has changed the set, so
 * handlers see the updated contents. Clearing is reported as one ItemRemoved per former item.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ObservableSet<T> : EVTARA.FIT.DotNetCommons.Collections.Set<T>
    {
        public event System.EventHandler<SetChangedEventArgs<T>> ItemAdded;
        public event System.EventHandler<SetChangedEventArgs<T>> ItemRemoved;

        public override bool Add(T item)
        {
            var result = base.Add(item);
            // Raised only when the item was not already in the set.
            if (result && ItemAdded != null)
            {
                ItemAdded(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemAdded));
            }
            return result;
        }

        public override bool Remove(T item)
        {
            bool result = base.Remove(item);
            // Raised only when the item was in the set.
            if (result && ItemRemoved != null)
            {
                ItemRemoved(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemRemoved));
            }
            return result;
        }

        public override void Clear()
        {
            // The keys are snapshotted first so the removed items can still be reported after
            // base.Clear runs.
            var items = _dict.Keys.ToList();
            base.Clear();
            // An empty set gives an empty snapshot, so Clear then raises no event.
            if (ItemRemoved != null)
            {
                foreach (var item in items)
                {
                    ItemRemoved(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemRemoved));
                }
            }
        }
    }
}
