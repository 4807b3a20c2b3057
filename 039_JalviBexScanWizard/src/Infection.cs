/*
 * Holds one detected threat as deserialized by Newtonsoft.Json and turns its raw action names into
 * UI entries whose text comes from application resources. Setting PossibleActions rebuilds each
 * entry from its Action alone and reads DefaultAction as it stands at that moment, so
 * DefaultAction has to be assigned first. EraseExcludeAction and DeepCopy work on the same backing
 * list. CleanEnd carries the reboot flag reported when a clean finishes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace JalviBex.ScanWizard
{
    public class Infection
    {
        [JsonProperty("infection_name", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string InfectionName { get; set; } = string.Empty;
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string InfectionFileName { get; set; } = string.Empty;
        /// <summary>
        /// This property has no initializer, so a missing "path" only becomes the empty string
        /// through the Populate handling during deserialization; an Infection built directly keeps
        /// null here.
        /// </summary>
        [JsonProperty("path", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string InfectionPath { get; set; }
        [JsonProperty("type")]
        public string InfectionType { get; set; }
        [JsonProperty("default_action")]
        public string DefaultAction { get; set; }
        [JsonProperty("possible_actions")]
        public List<InfectionActionStr> PossibleActions
        {
            get
            {
                return _possibleActions;
            }
            set
            {
                // Only Action is read from each incoming item, and DisplayAction and
                // ShieldVisibility are recomputed. Example: with DefaultAction "quarantine" and
                // actions clean, quarantine, the quarantine entry gets its display text plus the
                // expanded-action postfix and the clean entry gets its text alone. A null value
                // throws from Select.
                _possibleActions = value.Select((possibleAction) =>
                     {
                         string displayStringInUI = ConstructDisplayAction(possibleAction.Action);

                         // This is an exact, case-sensitive match, and a default of "none" never
                         // gets the postfix.
                         if (DefaultAction == possibleAction.Action && DefaultAction != "none")
                         {
                             displayStringInUI += " " + (GetAppResource("ScanWizard.ExpandedActionPostfix") as string);
                         }

                         var action = new InfectionActionStr
                         {
                             Action = possibleAction.Action,
                             DisplayAction = displayStringInUI,
                         };

                         // Only the exact lowercase "exclude" shows the shield. Every other entry
                         // is Hidden, which in WPF still reserves the shield's layout space.
                         action.ShieldVisibility = (action.Action == "exclude") ? Visibility.Visible : Visibility.Hidden;

                         return action;
                     }).ToList();
            }
        }
        [JsonProperty("id")]
        public int InfectionId { get; set; }
        /// <summary>
        /// Stays null until the PossibleActions setter runs.
        /// </summary>
        private List<InfectionActionStr> _possibleActions;

        public bool IsExcludeMode { get; set; }

        public string ConstructDisplayAction(string action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            String resourceName = "";

            // The match ignores case, so "Clean" and "CLEAN" both select the clean resource.
            if (action.ToString().ToUpperInvariant() == "NONE")
            {
                resourceName = "ScanWizard.ResultActionNone";
            }
            else if (action.ToString().ToUpperInvariant() == "CLEAN")
            {
                resourceName = "ScanWizard.ResultActionClean";
            }
            else if (action.ToString().ToUpperInvariant() == "DELETE")
            {
                resourceName = "ScanWizard.ResultActionDelete";
            }
            else if (action.ToString().ToUpperInvariant() == "QUARANTINE")
            {
                resourceName = "ScanWizard.ResultActionQuarantine";
            }
            else if (action.ToString().ToUpperInvariant() == "EXCLUDE")
            {
                resourceName = "ScanWizard.ResultActionExclude";
            }

            // Yields null when the resource is missing or is not a string.
            return GetAppResource(resourceName) as string;
        }
        /// <summary>
        /// Virtual, so a derived class can supply strings without going through
        /// Application.Current.
        /// </summary>
        protected virtual object GetAppResource(string resourceId)
        {
            return Application.Current.TryFindResource(resourceId);
        }

        public void EraseExcludeAction()
        {
            // Removes only the first entry whose Action is exactly "exclude". If there is none,
            // the list is unchanged.
            var excludeActionIndex = _possibleActions.FindIndex(it => it.Action == "exclude");
            if (excludeActionIndex >= 0)
            {
                _possibleActions.RemoveAt(excludeActionIndex);
            }
        }


        /// <summary>
        /// Construct a deep copy of an Infection
        /// </summary>
        /// <returns>A deep copy of Infection</returns>
        public Infection DeepCopy()
        {
            // MemberwiseClone already copies every field, including InfectionId and IsExcludeMode.
            // The steps below turn a null file name or path into "" and give the copy its own list
            // of copied actions, which is empty when the source list is null.
            var copy = (Infection)MemberwiseClone();
            copy.DefaultAction = DefaultAction;
            copy.InfectionName = InfectionName;
            copy.InfectionFileName = InfectionFileName ?? "";
            copy.InfectionPath = InfectionPath ?? "";
            copy.InfectionType = InfectionType;
            copy._possibleActions = new List<InfectionActionStr>();
            if (_possibleActions != null)
            {
                foreach (InfectionActionStr resource in _possibleActions)
                {
                    copy._possibleActions.Add(resource.DeepCopy());
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// Holds the result of a finished clean, read from the "reboot_needed" JSON field.
    /// </summary>
    public class CleanEnd
    {
        [JsonProperty("reboot_needed")]
        public bool RebootNeeded { get; set; }
    }
}
