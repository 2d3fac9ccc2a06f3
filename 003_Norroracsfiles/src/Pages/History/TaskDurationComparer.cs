using System;
using System.Collections;
using NorroRa.Models;

namespace NorroRa.Pages.History
{
    /// <summary>
    /// Orders task duration entries by the string a function picks from each (task name, total seconds...),
    /// compared with <see cref="NaturalComparer"/> so numbers compare by value, in the given direction.
    /// For ListCollectionView.CustomSort.
    /// </summary>
    public class TaskDurationComparer : IComparer
    {
        public enum SortDirection
        {
            Ascending,
            Descending
        }

        private readonly Func<TaskDurationEntryViewModel, string> _targetPropertyFunc;
        private readonly SortDirection _direction;
        private readonly NaturalComparer _naturalComparer = new NaturalComparer();

        public TaskDurationComparer(Func<TaskDurationEntryViewModel, string> targetPropertyFunc, SortDirection direction)
        {
            _targetPropertyFunc = targetPropertyFunc;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = _naturalComparer.Compare(_targetPropertyFunc((TaskDurationEntryViewModel)x), _targetPropertyFunc((TaskDurationEntryViewModel)y));
            return _direction == SortDirection.Descending ? -result : result;
        }
    }
}
