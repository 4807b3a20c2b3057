using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalviBex.Wpf
{
    public enum MsgBoxSeverity
    {
        Info
    }

    /// <summary>
    /// Modal message dialog with a primary (bold), secondary and tertiary text, an OK button and an
    /// optional Cancel button.
    /// </summary>
    public static class MsgBox
    {
        /// <summary>
        /// Shows the dialog and returns its result: true for OK, false for Cancel or when it is
        /// closed without a choice. Null or empty texts are not shown; an empty cancel text hides
        /// the Cancel button.
        /// </summary>
        public static bool? Show(
            Window owner,
            string title,
            MsgBoxSeverity severity,
            string primaryText,
            string secondaryText,
            string tertiaryText,
            string okButtonText,
            string cancelButtonText)
        {
            // SizeToContent together with MaxWidth makes long text wrap at 560 rather than
            // widening the dialog.
            var window = new Window
            {
                Title = title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 320,
                MaxWidth = 560,
            };

            // With an owner, the dialog is centred on that window; without one, on the screen.
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // A text that is null or empty collapses along with its margin, so missing texts leave
            // no gap.
            texts.Children.Add(CreateText(primaryText, FontWeights.Bold));
            texts.Children.Add(CreateText(secondaryText, FontWeights.Normal));
            texts.Children.Add(CreateText(tertiaryText, FontWeights.Normal));

            var body = new DockPanel { Margin = new Thickness(16) };
            var glyph = CreateGlyph(severity);
            DockPanel.SetDock(glyph, Dock.Left);
            body.Children.Add(glyph);
            body.Children.Add(texts);

            var okButton = new Button
            {
                Content = string.IsNullOrEmpty(okButtonText) ? "OK" : okButtonText,
                IsDefault = true,
                MinWidth = 80,
                Padding = new Thickness(8, 2, 8, 2),
            };
            // Setting DialogResult closes the dialog, and ShowDialog then returns true.
            okButton.Click += (s, e) => window.DialogResult = true;

            var cancelButton = new Button
            {
                Content = cancelButtonText,
                IsCancel = true,
                MinWidth = 80,
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(8, 0, 0, 0),
                Visibility = string.IsNullOrEmpty(cancelButtonText) ? Visibility.Collapsed : Visibility.Visible,
            };

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(16, 0, 16, 16),
            };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            var root = new DockPanel();
            // The buttons are added before the body, so the body, as the last child, fills the
            // space above them.
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(body);
            window.Content = root;

            return window.ShowDialog();
        }

        private static TextBlock CreateText(string text, FontWeight weight)
        {
            return new TextBlock
            {
                Text = text ?? string.Empty,
                FontWeight = weight,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8),
                Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible,
            };
        }

        private static FrameworkElement CreateGlyph(MsgBoxSeverity severity)
        {
            // Info is the only severity: a blue circle with an "i".
            var glyph = new Grid { Width = 32, Height = 32, Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Top };
            glyph.Children.Add(new System.Windows.Shapes.Ellipse { Fill = Brushes.SteelBlue });
            glyph.Children.Add(new TextBlock
            {
                Text = "i",
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 20,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });
            return glyph;
        }
    }
}
