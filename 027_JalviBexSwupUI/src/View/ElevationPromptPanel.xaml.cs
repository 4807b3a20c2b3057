/*
 * Code-behind for a WPF panel whose description text, hyperlink text and command are dependency
 * properties the host can bind; the XAML inside binds to them through the root grid's data
 * context.
 */
using System;
using System.Windows.Input;

namespace JalviBex.SwupUI.View
{
    public partial class ElevationPromptPanel
    {
        public static readonly System.Windows.DependencyProperty DescriptionTextProperty = System.Windows.DependencyProperty.Register("DescriptionText", typeof(String), typeof(ElevationPromptPanel));
        public static readonly System.Windows.DependencyProperty HyperlinkTextProperty = System.Windows.DependencyProperty.Register("HyperlinkText", typeof(String), typeof(ElevationPromptPanel));
        public static readonly System.Windows.DependencyProperty CommandProperty = System.Windows.DependencyProperty.Register("Command", typeof(ICommand), typeof(ElevationPromptPanel));

        public String DescriptionText
        {
            get => (String)GetValue(DescriptionTextProperty);
            set => SetValue(DescriptionTextProperty, value);
        }

        public String HyperlinkText
        {
            get => (String)GetValue(HyperlinkTextProperty);
            set => SetValue(HyperlinkTextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ElevationPromptPanel()
        {
            this.InitializeComponent();
            // Setting DataContext on rootGrid rather than on the panel leaves the panel's own
            // DataContext inherited from its host, so bindings the host sets on the panel still
            // resolve against the host's data.
            this.rootGrid.DataContext = this;
        }
    }
}
