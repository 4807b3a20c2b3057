/*
 * Confirmation dialog for excluding items. It binds to itself, and its static properties read the
 * shared scan data and the user's admin status.
 */
using JalviBex.Tools;
using System.Windows;

namespace JalviBex.ScanWizard.View
{
	/// <summary>
	/// Interaction logic for ExclusionPopup.xaml
	/// </summary>
	public partial class ExclusionPopup : Window
	{
		public static int ExcludedCount
		{
			get
			{
				// Expects PrepareExclusions to have found at least one exclusion, since Exclusions
				// is otherwise null.
				return (Application.Current as App).ScanTaskData.Exclusions.Count;
            }
		}

		public static uint InfectionCount
		{
			get
			{
                return (Application.Current as App).ScanTaskData.InfectionsCount;
            }
		}

		public static bool IsAdmin
		{
			get
			{
				return GroupMembership.IsAdministrator();
			}
		}

		public ExclusionPopup()
		{
			InitializeComponent();

			this.DataContext = this;
		}
		private void OnExclude(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the dialog and makes ShowDialog return this value.
			DialogResult = true;
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
