using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NLog;

namespace JalviBex.ScanWizard.View
{
 	/// <summary>
	/// Interaction logic for InfectionDetails.xaml
	/// </summary>
	public partial class InfectionDetails : Window
	{
        public Infection Infection { get; }

        public bool ApplyToAll { get; set; }

		public InfectionDetails(Window owner, Infection infection)
		{
			Infection = infection;
			DataContext = this;
			Owner = owner;
			InitializeComponent();
		}

		private void OnModifyAction(object sender, EventArgs e)
		{
            _logger.Debug("OnModifyAction");
            // The combo box binds DefaultAction with UpdateSourceTrigger=Explicit, so the chosen
            // action is written to the Infection only here, on OK.
            var be = PossibleActionsComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            be.UpdateSource();
            DialogResult = true;
		}

		private void OnCancel(object sender, EventArgs e)
		{
            _logger.Debug("OnCancel");
            // Pushing the stored DefaultAction back into the combo box undoes any selection the
            // user made before cancelling.
            var be = PossibleActionsComboBox.GetBindingExpression(Selector.SelectedValueProperty);
            be.UpdateTarget();
            DialogResult = false;
		}

        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var mw = System.Windows.Application.Current.MainWindow as MainWindow;
            mw?.ShowHelp();
        }

        private void InfectionDetailsWindow_ContentRendered(object sender, EventArgs e)
        {
            // Builds one help string with file name, location and infection name so a screen
            // reader can read the whole threat once the window has rendered.
            string help = this.Infection.InfectionFileName + ", ";
            // Titles come from resources and may be missing; a null here adds nothing to the
            // string.
            help += GetStringFromResources("ScanWizard.ExpandedLocationTitle") + " ";
            help += this.Infection.InfectionPath + ", ";
            help += GetStringFromResources("ScanWizard.ExpandedInfectionTitle") + " ";
            help += this.Infection.InfectionName;
 
            System.Windows.Automation.AutomationProperties.SetHelpText(this, help);
            // Announces the action list once the dialog is shown, since the selection is already
            // set when the window opens.
            LiveRegion.NotifyChange(PossibleActionsComboBox);
        }

        /// <summary>
        /// Returns null when the key is missing or the resource is not a string.
        /// </summary>
        private string GetStringFromResources(string id)
        {
            return TryFindResource(id) as string;
        }

        /// <summary>
        /// Small hack to force InfectionDetailsWindow to let NVDA announce that the possible actions description textbox got modified.
        /// Without calling LiveRegion.NotifyChange() the target NVDA control for a Text Block is not informed for any change.
        /// LINK: issue with narrator, https://support.microsoft.com/en-us/kb/4000734
        /// LINK: KB for supported controls in NVDA https://www.nvaccess.org/files/nvda/documentation/developerGuide.html#LiveRegions
        /// </summary>
        private void ActionDescription_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // Runs when the description binding transfers a new value, which needs
            // NotifyOnSourceUpdated on that binding.
            LiveRegion.NotifyChange(ActionDescription);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The window has no title bar (WindowStyle None), so dragging anywhere on it moves it.
            DragMove();
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
