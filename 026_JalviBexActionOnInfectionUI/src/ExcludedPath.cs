using Newtonsoft.Json;
using System;
using System.IO;

namespace JalviBex.ActionOnInfectionUI
{
    /// <summary>
    /// Only the marked properties are serialized, matching the stored exclusion path entries.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ExcludedPath : IComparable<ExcludedPath>
    {
        [JsonProperty("path")]
        public string PathToFile { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public static ExcludedPath FromInfection(Infection infection)
        {
            if (infection == null)
            {
                throw new ArgumentNullException("infection");
            }

            // The added backslash makes sure a separator comes before the file name; for location
            // "C:\\dir" and file "a.exe" the result is "C:\\dir\\a.exe". If FileName is rooted,
            // Path.Combine returns it alone.
            return new ExcludedPath() { PathToFile = Path.Combine(infection.Location + "\\", infection.FileName), Type = "file" };
        }

        /// <summary>
        /// Equals relies on this overload, and it throws rather than returning false for null or
        /// other types.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as ExcludedPath;
            if (other != null)
            {
                return CompareTo(other);
            }

            throw new ArgumentException("Compared object is not an ExcludedPath");
        }

        public int CompareTo(ExcludedPath other)
        {
            // If other is not a valid object reference, this instance is greater.
            if ((object)other == null)
            {
                return 1;
            }

            // If this instance and other refers to the same object, the return value is zero.
            if ((object)this == (object)other)
            {
                return 0;
            }

            // The path is compared first, then Type, both ordinal and case-insensitive, which
            // suits Windows paths.
            var pathCmp = string.Compare(PathToFile, other.PathToFile, StringComparison.OrdinalIgnoreCase);
            if (pathCmp != 0)
            {
                return pathCmp;
            }

            return string.Compare(Type, other.Type, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            // Upper-casing keeps the hash in line with the case-insensitive equality; both fields
            // must be non-null.
            return PathToFile.ToUpperInvariant().GetHashCode() ^ Type.ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(ExcludedPath one, ExcludedPath other)
        {
            // A null left operand with a non-null right is unequal; two nulls are handled by
            // ReferenceEquals.
            if ((object)one == null && (object)other != null)
            {
                return false;
            }

            // this make sure == return true for the same instance
            if (object.ReferenceEquals(one, other))
            {
                return true;
            }

            return one?.CompareTo(other) == 0;
        }

        public static bool operator !=(ExcludedPath one, ExcludedPath other)
        {
            return !(one == other);
        }

        public static bool operator >=(ExcludedPath one, ExcludedPath other)
        {
            // If null, it's less than any valid object reference. If other is null then this instance is greater.
            if ((object)one == null)
            {
                // Null sorts below every instance, so null >= x holds only when x is null too.
                return (object)other == null; // joint null case
            }

            return one.CompareTo(other) >= 0;
        }

        public static bool operator <=(ExcludedPath one, ExcludedPath other)
        {
            // Null is less than or equal to any non-null instance.
            if ((object)one == null && (object)other != null)
            {
                return true;
            }

            // this make sure == return true for the same instance
            if (object.ReferenceEquals(one, other))
            {
                return true;
            }

            return one?.CompareTo(other) <= 0;
        }

        public static bool operator >(ExcludedPath one, ExcludedPath other)
        {
            if ((object)one == null)
            {
                return false;
            }

            return one.CompareTo(other) > 0;
        }

        public static bool operator <(ExcludedPath one, ExcludedPath other)
        {
            if ((object)one == null)
            {
                return ((object)other != null);  // one is null, so it is less only when other is not
            }

            return one.CompareTo(other) < 0;
        }
    }
}
