/*
 * An application exclusion keyed only by a SHA-1 hash string, serialized as sha1_hash. Equality
 * and hashing both use that string alone with case-sensitive comparison, so the same hash written
 * in upper case and in lower case counts as two entries.
 */
using Newtonsoft.Json;
using System;

namespace JalviBex.UI.AppFileControl.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ExcludedAppByHash : IEquatable<ExcludedAppByHash>
    {
        public ExcludedAppByHash(string sha1)
        {
            Sha1Hash = sha1;
        }

        [JsonProperty("sha1_hash")]
        public string Sha1Hash { get; set; }

        public bool Equals(ExcludedAppByHash other) => Sha1Hash == other.Sha1Hash;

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
            return Equals((ExcludedAppByHash)other);
        }

        public override int GetHashCode() => Sha1Hash.GetHashCode();
    }
}
