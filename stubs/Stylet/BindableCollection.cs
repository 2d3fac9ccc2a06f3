// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Stylet
{
    /// <summary>
    /// An ObservableCollection whose changes run on the thread that created it (the UI thread for view models),
    /// so that view models may fill it from a background task.
    /// </summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                Add(item);
            }
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            // Copy first: the argument may be a query over this collection.
            foreach (T item in items.ToList())
            {
                Remove(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            OnCreatingThread(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            OnCreatingThread(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            OnCreatingThread(() => base.RemoveItem(index));
        }

        protected override void ClearItems()
        {
            OnCreatingThread(() => base.ClearItems());
        }

        private void OnCreatingThread(Action change)
        {
            if (synchronizationContext == null || synchronizationContext == SynchronizationContext.Current)
            {
                change();
            }
            else
            {
                synchronizationContext.Send(state => change(), null);
            }
        }
    }
}
