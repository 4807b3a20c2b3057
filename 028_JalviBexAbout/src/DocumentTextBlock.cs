/*
 * A TextBlock whose content comes from an ObservableCollection<Inline> in the Document property,
 * which XAML fills as the element's content. Setting Document clears the current inlines, copies
 * in the new collection and subscribes to its changes. From then on, DocumentChanged mirrors the
 * collection's additions and removals into Inlines. A null Document leaves the block empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace JalviBex.About
{
    /// <summary>
    /// Replacement for standard text block wor wrapping.
    /// </summary>
    [ContentProperty("Document")]
    public class DocumentTextBlock : TextBlock
    {
        /// <summary>
        /// The Document Dependency Property
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(ObservableCollection<Inline>),
                typeof(DocumentTextBlock), new UIPropertyMetadata(null, OnPropertyChanged));

        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = sender as DocumentTextBlock;

            // Clearing happens before the null check, so setting Document to null also empties the
            // block.
            textBlock.Inlines.Clear();
            var document = e.NewValue as ObservableCollection<Inline>;

            if (document == null) return;
            textBlock.Inlines.AddRange(document);
            // After this copy, later edits to the collection reach Inlines only through
            // DocumentChanged.
            document.CollectionChanged += textBlock.DocumentChanged;
        }

        /// <summary>
        /// The Document property defines the single document to display. Multiple usage or nested
        /// panels is not supported.
        /// </summary>
        public ObservableCollection<Inline> Document
        {
            get { return (ObservableCollection<Inline>)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        private void DocumentChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Other actions, such as Replace, Move and Reset, leave Inlines unchanged.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the last entry of NewItems is used, and it is appended at the end of
                // Inlines; adding one inline gives Count 1, so index 0.
                var index = args.NewItems.Count - 1;
                var newItem = args.NewItems[index] as Inline;
                Inlines.Add(newItem);
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                var index = args.OldItems.Count - 1;
                var item = args.OldItems[index] as Inline;
                // Removal is by reference, so it only works for an Inline object that was added to
                // Inlines earlier.
                Inlines.Remove(item);
            }
        }
    }
}
