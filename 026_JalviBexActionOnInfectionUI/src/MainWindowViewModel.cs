/*
 * Builds the texts and action list of the action-selection dialog from the command-line Infection,
 * and turns the chosen action into a result. Texts come from localized resource templates filled
 * with the infection type's localized name. SelectAction hands an ordinary action to
 * ReturnCodeSetter. For Exclude, it hides the window and runs the elevated exclude process.
 */
using JalviBex.Latebound;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace JalviBex.ActionOnInfectionUI
{
    internal class MainWindowViewModel // no need to use ViewModelBase from Hub Client here
    {
        public string Title { get; private set; } = "";

        public string Description { get; private set; } = "";

        public string Location { get; private set; } = "";

        public string Threat { get; private set; } = "";

        public List<ActionOnInfection> Actions { get; private set; } = new List<ActionOnInfection>();

        public ActionOnInfection SelectedAction { get; set; }

        private ProgramOptions _options;

        public MainWindowViewModel(ProgramOptions options)
        {
            _options = options;
            InitFromInfection(_options.Infection);
        }

        private void InitFromInfection(Infection infection)
        {
            // The enum member name picks the resource key, so InfectionType.Riskware reads
            // "ActionOnInfection.Type.Riskware".
            var typeName = Enum.GetName(typeof(InfectionType), infection.InfectionType);
            typeName = Resources.FindResource(null, @"ActionOnInfection.Type." + typeName) as string;

            Title = Resources.FindResource(null, @"ActionOnInfection.Blocked") as string;
            Title = string.Format(CultureInfo.CurrentCulture, Title, typeName);

            Location = infection.Location;
            Threat = infection.Threat;
            switch (infection.ObjectType)
            {
                case ObjectType.File:
                    if (!infection.ReadOnly)
                    {
                        Description = Resources.FindResource(null, @"ActionOnInfection.Infection.File.Description") as string;
                    }
                    else
                    {
                        Description = Resources.FindResource(null, @"ActionOnInfection.Infection.File.Description.Readonly") as string;
                    }
                    // Both file templates take {0} as the localized type name and {1} as the bare
                    // file name.
                    Description = string.Format(CultureInfo.CurrentCulture, Description, typeName, infection.FileName);
                    break;
                case ObjectType.System:
                    Description = Resources.FindResource(null, @"ActionOnInfection.Infection.System.Description") as string;
                    // For system objects, {1} is the full path instead. Location is cleared so the
                    // dialog shows no separate location.
                    Description = string.Format(CultureInfo.CurrentCulture, Description, typeName, Path.Combine(infection.Location + "\\", infection.FileName));
                    Location = "";
                    break;
            }

            // The recommended action always comes first and is marked. Available entries equal to
            // it are skipped so it is not listed twice, but other repeats within Available stay.
            Actions.Add(new ActionOnInfection(infection.Recommended, true));

            foreach (var action in infection.Available)
            {
                if (action != infection.Recommended)
                {
                    Actions.Add(new ActionOnInfection(action, false));
                }
            }

            if (Actions.Count > 0)
            {
                // Preselects the recommended action.
                SelectedAction = Actions[0];
            }
        }

        public void SelectAction()
        {
            if (SelectedAction.Action != Action.Exclude)
            {
                ReturnCodeSetter.SelectAction(SelectedAction.Action);
            }
            else
            {
                // The window stays hidden while RunInExcludeMode blocks on the elevated copy. The
                // copy's ReturnCode is then passed on as this process's result.
                Application.Current.MainWindow.Hide();
                ReturnCodeSetter.ExitWithReturnCode(Excluder.RunInExcludeMode(_options.InfectionJson));
            }
        }

        public void CancelSelection()
        {
            ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Cancel);
        }

        /// <summary>
        /// One list entry: the action plus its localized name, read from
        /// "ActionOnInfection.Action." followed by the enum member name.
        /// </summary>
        public class ActionOnInfection
        {
            public ActionOnInfection(Action action, bool isRecommended = false)
            {
                Action = action;
                var name = Enum.GetName(typeof(Action), action);
                DisplayName = Resources.FindResource(null, @"ActionOnInfection.Action." + name) as string;
                if (isRecommended)
                {
                    var recommended = Resources.FindResource(null, @"ActionOnInfection.Action.Recommended") as string;
                    // If the two texts are "Exclude" and "recommended", DisplayName becomes
                    // "Exclude (recommended)".
                    DisplayName = DisplayName + " (" + recommended + ")";
                }
            }

            public string DisplayName { get; } = "";

            public Action Action { get; }
        }
    }
}
