using System;
using System.Collections;
using NorroRa.Models;

namespace NorroRa.Pages.History
{
    /// <summary>
    /// Orders task history entries by the string a function picks from each (name, elapsed seconds, timestamp...),
    /// compared with <see cref="NaturalComparer"/> so numbers compare by value, in the given direction.
    /// For ListCollectionView.CustomSort.
    /// </summary>
    public class TaskHistoryEntryViewModelComparer : IComparer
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
            _targetPropertyFunc = targetPropertyFunc;
            _direction = direction;
        }

        /// <summary>
        /// Both items must be TaskHistoryEntryViewModel; any other item in the view throws on the
        /// cast.
        /// </summary>
        public int Compare(object x, object y)
        {
            int result = _naturalComparer.Compare(_targetPropertyFunc((TaskHistoryEntryViewModel)x), _targetPropertyFunc((TaskHistoryEntryViewModel)y));
            // Descending flips the sign only. Equal keys stay 0, so their relative order is left
            // to the sort.
            return _direction == SortDirection.Descending ? -result : result;
        }
    }
}
