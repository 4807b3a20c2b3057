/*
 * A small window that shows the text in Message, which its XAML reads through DataContext set to
 * the window itself. It takes the application's main window as its owner and closes when its
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.Settings.Gui
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : Window
    {
        public ErrorDialog()
        {
            InitializeComponent();
            DataContext = this;

            Owner = Application.Current.MainWindow;
        }

        public string Message { get; set; } = "Error message";

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
