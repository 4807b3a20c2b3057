using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace JalviBex.ScanWizard
{
    /// <summary>
    /// Equality and hashing use only Action, so two items with different display text are equal
    /// when their actions match.
    /// </summary>
    public class InfectionActionStr: System.IEquatable<InfectionActionStr>
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        public string DisplayAction { get; set; }

        public Visibility ShieldVisibility { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as InfectionActionStr;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Overrides equality
        /// </summary>
        /// <param name="other">InfectionActionStr</param>
        /// <returns>whether different or not</returns>
        public bool Equals(InfectionActionStr other)
        {
            // Comparing against null returns true only when Action is also null.
            return Action == other?.Action;
        }

        /// <summary>
        /// Overrides get hash code
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // Throws an exception when Action is null, even though Equals accepts a null Action.
            return Action.GetHashCode();
        }

        /// <summary>
        /// Converts the JSON infection action to list from
        /// comma separated actions String
        /// </summary>
        /// <param name="commaSeparatedActions">comma separated actions String</param>
        /// <returns>list of InfectionActionStr</returns>
        public static IReadOnlyCollection<InfectionActionStr> CreateInfectionActionsList(string commaSeparatedActions)
        {
            List<InfectionActionStr> actionList = new List<InfectionActionStr>();

            if (!string.IsNullOrEmpty(commaSeparatedActions))
            {
                // Entries are not trimmed, so "clean, delete" produces " delete" with a leading
                // space. Empty entries are kept too: "a,,b" yields three items.
                string[] actions = commaSeparatedActions.Split(',');

                foreach (string action in actions)
                {
                    actionList.Add(new InfectionActionStr
                    {
                        Action = action,
                    });
                }
            }

            return actionList;
        }

        /// <summary>
        /// Converts an InfectionAction to string
        /// </summary>
        /// <returns>String equivalent of InfectionAction</returns>
        public override string ToString()
        {
            // Returns null until DisplayAction has been set, for example for items built by
            // CreateInfectionActionsList.
            return DisplayAction;
        }

        /// <summary>
        /// Construct a deep copy of an InfectionActionStr
        /// </summary>
        /// <returns>A deep copy of InfectionActionStr</returns>
        public InfectionActionStr DeepCopy()
        {
            // MemberwiseClone already copies every field. The strings are immutable, so the copy
            // shares nothing mutable with the original.
            var copy = (InfectionActionStr)MemberwiseClone();
            copy.Action = Action;
            copy.DisplayAction = DisplayAction;
            return copy;
        }
    }
}
