/*
 * A path exclusion serialized as path and type. The constructor sets Type to "file". Two instances
 * are equal when their paths match under EqualsIgnoreCase and their types match exactly.
 */
using JalviBex.UI.AppFileControl.Helpers;
using Newtonsoft.Json;
using System;

namespace JalviBex.UI.AppFileControl.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ExcludedPath : IEquatable<ExcludedPath>
    {
        /// <summary>
        /// The type given to every instance created through the constructor.
        /// </summary>
        public const string FileType = "file";

        public ExcludedPath(string path)
        {
            Path = path;
            Type = FileType;
        }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        // Methods.
        public bool Equals(ExcludedPath other) =>
            Path.EqualsIgnoreCase(other.Path) && Type == other.Type;

        /// <summary>
        /// Null and every other runtime type, subclasses included, are rejected before the typed
        /// comparison runs.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            return Equals((ExcludedPath)other) ;
        }

        /// <summary>
        /// The hash ignores the case of the path like Equals does, so "C:\A" and "c:\a" hash alike.
        /// </summary>
        public override int GetHashCode() => (Path?.ToUpperInvariant() + Type).GetHashCode();
    }
}
