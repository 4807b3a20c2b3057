/*
 * Wraps a value with a selection flag and raises IsSelectedChanged whenever the flag's setter
 * callback runs, so owners can react to each checkbox change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    internal class SelectableViewModel<T> : NotifyPropertyChangedBase
    {
        private bool _isSelected;

        public EventHandler IsSelectedChanged;

        public SelectableViewModel(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value, () => IsSelectedChanged?.Invoke(this, EventArgs.Empty));
        }


        /// <summary>
        /// Matches each selectable against the selected values with a group join, setting
        /// IsSelected true when its Value occurs at least once in selected and false otherwise, so
        /// duplicates in selected change nothing.
        /// </summary>
        public static void Select(
            IEnumerable<SelectableViewModel<T>> selectables,
            IEnumerable<T> selected)
        {
            foreach (var x in selectables
                .GroupJoin(selected, l => l.Value, r => r, (l, rs) => new { Selectable = l, IsSelected = rs.Any() }))
                x.Selectable.IsSelected = x.IsSelected;
        }
    }
}
