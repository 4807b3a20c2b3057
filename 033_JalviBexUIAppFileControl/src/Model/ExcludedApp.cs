/*
 * An application exclusion identified by name and type and serialized under the JSON fields name
 * and type. Two instances are equal when both fields match exactly, including case. The hash joins
 * the two strings, so ("ab","c") and ("a","bc") share a hash while staying unequal.
 */
using Newtonsoft.Json;
using System;

namespace JalviBex.UI.AppFileControl.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ExcludedApp : IEquatable<ExcludedApp>
    {
        // Constructor.
        public ExcludedApp(string name, string type)
        {
            Name = name;
            Type = type;
        }

        // Properties.
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        // Methods.
        public bool Equals(ExcludedApp other) => Name == other.Name && Type == other.Type;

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
            return Equals((ExcludedApp)other);
        }

        public override int GetHashCode() => (Name + Type).GetHashCode();
    }
}
