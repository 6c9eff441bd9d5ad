/*
 * Event data for set changes: the affected item and whether it was added or removed, fixed once
 * constructed because the setters are private.
 */
namespace EVTARA.FIT.DotNetCommons.Collections
{
    public enum SetChangeType
    {
        ItemAdded, ItemRemoved
    }

    public class SetChangedEventArgs<T> : System.EventArgs
    {
        public SetChangedEventArgs(T item, SetChangeType changeType)
        {
            Item = item;
            SetChangeType = changeType;
        }

        public T Item { get; private set; }
        public SetChangeType SetChangeType { get; private set; }
    }
}
