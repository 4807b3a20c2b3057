using System.Windows;

namespace JalviBex.UI.AppFileControl.View
{
	/// <summary>
	///     Interaction logic for ItemSubmissionDialogView.xaml
	/// </summary>
    public sealed partial class ItemSubmissionDialogView
    {
        /// <summary>
        /// Builds the dialog content defined in the XAML file.
        /// </summary>
        public ItemSubmissionDialogView()
        {
            InitializeComponent();
        }
    }
}
