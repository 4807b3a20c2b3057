/*
 * Provides fixed sample values for the About window in the XAML designer. No registry, settings or
 * files are touched. ShowUrl returns null, so no command is bound at design time. Portions returns
 * a new three-inline sample on each read.
 */
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Input;

namespace JalviBex.About
{
    public class DesignTimeDataContext : IAboutDataContext
    {
        public string ProductSubscription
        {
            get
            {
                return "JalviBex Elements EDR and EPP for Computers Premium";
            }
        }

        public string ProductVersion { get; } = "14.00";

        public string ComponentVersion
        {
            get
            {
                return "4.5555555555555502.347.0/PSB";
            }
        }

        public string CopyrightYears
        {
            get
            {
                return "1993-2020";
            }
        }

        public ObservableCollection<Inline> Portions
        {
            get
            {
                return new ObservableCollection<Inline>()
                {
                    new Run("Some text here"),
                    new LineBreak(),
                    new Run("Some more text here"),
                };
            }
        }

        public ICommand ShowUrl
        {
            get
            {
                return null;
            }
        }
    }
}
