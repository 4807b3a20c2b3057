/*
 * An excluded object whose Path is serialized under the JSON name object. Equality and hashing use
 * Path only, compared case-sensitively, so two entries that differ only in letter case stay
 * distinct.
 */
using Newtonsoft.Json;
using System;

namespace JalviBex.UI.AppFileControl.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ExcludedObject : IEquatable<ExcludedObject>
    {
        [JsonProperty("object")]
        public string Path { get; set; }

        public bool Equals(ExcludedObject other) => Path == other.Path;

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
            return Equals((ExcludedObject)other);
        }

        public override int GetHashCode() => Path.GetHashCode();
    }
}
