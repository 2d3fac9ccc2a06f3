using System;
using System.Collections;
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Pages.History
{
    /// <summary>
    /// Orders task history entries by the string a function picks from each (name, elapsed seconds, timestamp...),
    /// compared with <see cref="NaturalComparer"/> so numbers compare by value, in the given direction.
    /// Non-generic IComparer too, for ListCollectionView.CustomSort.
    /// </summary>
    public class TaskHistoryEntryViewModelComparer : IComparer, IComparer<TaskHistoryEntryViewModel>
    {
        public enum SortDirection
        {
            Ascending,
            Descending
        }

        private readonly Func<TaskHistoryEntryViewModel, string> _targetPropertyFunc;
        private readonly SortDirection _direction;
        private readonly NaturalComparer _naturalComparer = new NaturalComparer();

        public TaskHistoryEntryViewModelComparer(Func<TaskHistoryEntryViewModel, string> targetPropertyFunc, SortDirection direction)
        {
            if (targetPropertyFunc == null)
            {
                throw new ArgumentNullException(nameof(targetPropertyFunc));
            }

            _targetPropertyFunc = targetPropertyFunc;
            _direction = direction;
        }

        public int Compare(TaskHistoryEntryViewModel x, TaskHistoryEntryViewModel y)
        {
            string valueX = x == null ? null : _targetPropertyFunc(x);
            string valueY = y == null ? null : _targetPropertyFunc(y);

            int result = _naturalComparer.Compare(valueX, valueY);
            return _direction == SortDirection.Descending ? -result : result;
        }

        int IComparer.Compare(object x, object y)
        {
            return Compare(x as TaskHistoryEntryViewModel, y as TaskHistoryEntryViewModel);
        }
    }
}
