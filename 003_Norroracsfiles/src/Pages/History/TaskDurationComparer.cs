using System;
using System.Collections;
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Pages.History
{
    /// <summary>
    /// Orders task duration entries by the string a function picks from each (task name, total seconds...),
    /// compared with <see cref="NaturalComparer"/> so numbers compare by value, in the given direction.
    /// Non-generic IComparer too, for ListCollectionView.CustomSort.
    /// </summary>
    public class TaskDurationComparer : IComparer, IComparer<TaskDurationEntryViewModel>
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
            if (targetPropertyFunc == null)
            {
                throw new ArgumentNullException(nameof(targetPropertyFunc));
            }

            _targetPropertyFunc = targetPropertyFunc;
            _direction = direction;
        }

        public int Compare(TaskDurationEntryViewModel x, TaskDurationEntryViewModel y)
        {
            string valueX = x == null ? null : _targetPropertyFunc(x);
            string valueY = y == null ? null : _targetPropertyFunc(y);

            int result = _naturalComparer.Compare(valueX, valueY);
            return _direction == SortDirection.Descending ? -result : result;
        }

        int IComparer.Compare(object x, object y)
        {
            return Compare(x as TaskDurationEntryViewModel, y as TaskDurationEntryViewModel);
        }
    }
}
