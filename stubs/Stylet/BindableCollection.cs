// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Stylet
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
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
    }
}
