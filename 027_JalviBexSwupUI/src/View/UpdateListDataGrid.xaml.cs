/*
 * Drives a tri-state select-all check box for a grid of updates, counting only rows whose
 * CanInstallInfo allows execution. Checking or unchecking the box sets IsSelectedForUpdate on each
 * of those rows. ReevaluateSelectAllCheckBoxState recomputes the box from the same rows, and it
 * also runs whenever the grid's item view reports a collection change, through a handler attached
 * on first load.
 */
namespace JalviBex.SwupUI.View
{
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using JalviBex.SwupUI.Model;
    using JalviBex.Tools;

    /// <summary>
    /// A DataGrid instance containing information about installable updates.
    /// </summary>
    [SuppressMessage(
        "Style",
        "IDE0044:Add readonly modifier",
        Justification = "Causes compile error using PresentationBuildTasks v6.0.6"
        )]
    public partial class UpdateListDataGrid : UserControl
    {
        /// <summary>
        /// Guards against attaching the CollectionChanged handler twice, since Loaded can be raised
        /// more than once for the same control.
        /// </summary>
        private bool _wasSubscribedOnItemSource = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateListDataGrid"/> class.
        /// </summary>
        public UpdateListDataGrid()
        {
            this.InitializeComponent();
        }

        private void OnSelectAllChecked(object sender, RoutedEventArgs e)
        {
            // Only installable rows are touched; rows whose CanInstallInfo forbids execution keep
            // their current flag.
            foreach (var item in this.GetUpdateItems())
            {
                item.IsSelectedForUpdate = true;
            }
        }

        private void OnSelectAllUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.GetUpdateItems())
            {
                item.IsSelectedForUpdate = false;
            }
        }

        private void ReevaluateSelectAllCheckBoxState(object sender, RoutedEventArgs e)
        {
            var updateItems = this.GetUpdateItems();

            // Example: 3 installable rows with 2 selected fail this test and the next one, so the
            // box becomes indeterminate (null). An empty list fails Any() here and lands in the
            // next branch, which leaves the box unchecked.
            if (updateItems.Any() && updateItems.All(item => item.IsSelectedForUpdate))
            {
                this.selectAllCheckBox.IsChecked = true;
            }
            else if (!updateItems.Any(item => item.IsSelectedForUpdate))
            {
                this.selectAllCheckBox.IsChecked = false;
            }
            else
            {
                this.selectAllCheckBox.IsChecked = null;
            }
        }

        private void OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ExplorerShell.LaunchUrl(e.Uri);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.SubscribeOnItemsSourceChange();
        }

        private void SubscribeOnItemsSourceChange()
        {
            if (this._wasSubscribedOnItemSource)
            {
                return;
            }

            // The default view of the grid's Items is cast to INotifyCollectionChanged so that
            // additions and removals in the bound list re-run the select-all evaluation.
            var view = (System.Collections.Specialized.INotifyCollectionChanged)System.Windows.Data.CollectionViewSource.GetDefaultView(this.updateListDataGrid.Items);

            view.CollectionChanged += this.OnDataGridItemsSourceChanged;
            this._wasSubscribedOnItemSource = true;
        }

        private void OnDataGridItemsSourceChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            this.ReevaluateSelectAllCheckBoxState(sender, new RoutedEventArgs());
        }

        private System.Collections.Generic.IReadOnlyList<UpdateItem> GetUpdateItems()
        {
            // Materialized to a list so the several Any and All passes in
            // ReevaluateSelectAllCheckBoxState work on one snapshot; the cast expects every row to
            // be an UpdateItem.
            return this.updateListDataGrid.Items
                .Cast<UpdateItem>()
                .Where(item => item.CanInstallInfo.CanExecute)
                .ToList();
        }
    }
}
