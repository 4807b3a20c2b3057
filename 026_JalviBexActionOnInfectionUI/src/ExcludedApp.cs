/*
 * JSON record of an application exclusion, holding a name and a type, built from an Infection.
 * Ordering and equality all rest on CompareTo, which compares Name and then Type, both ordinal and
 * case-insensitive. The operators add null rules: null sorts below any instance, and two nulls are
 * equal.
 */
using Newtonsoft.Json;
using System;

namespace JalviBex.ActionOnInfectionUI
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ExcludedApp : IComparable<ExcludedApp>
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public static ExcludedApp FromInfection(Infection infection)
        {
            if (infection == null)
            {
                throw new ArgumentNullException("infection");
            }

            // Name comes from the threat name. Type is set only for Virus (as "Malware"), Riskware
            // and Spyware, and stays null for any other infection type.
            var excludedApp = new ExcludedApp();
            excludedApp.Name = infection.Threat;
            switch (infection.InfectionType)
            {
                case InfectionType.Virus:
                    excludedApp.Type = "Malware";
                    break;
                case InfectionType.Riskware:
                    excludedApp.Type = "Riskware";
                    break;
                case InfectionType.Spyware:
                    excludedApp.Type = "Spyware";
                    break;
            }

            return excludedApp;
        }

        /// <summary>
        /// Accepts only an ExcludedApp; null or any other type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as ExcludedApp;
            if (other != null)
            {
                return CompareTo(other);
            }

            throw new ArgumentException("Compared object is not an ExcludedApp");
        }

        public int CompareTo(ExcludedApp other)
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

            // For example, "foo"/"Riskware" against "Foo"/"riskware" gives 0. Excluder relies on
            // this result to detect duplicates.
            var nameCmp = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
            if (nameCmp != 0)
            {
                return nameCmp;
            }

            return string.Compare(Type, other.Type, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            // Upper-casing both parts makes case variants such as "Foo" and "FOO" hash alike, in
            // line with the case-insensitive comparison.
            return Name.ToUpperInvariant().GetHashCode() ^ Type.ToUpperInvariant().GetHashCode();
        }

        /// <summary>
        /// Two nulls reach ReferenceEquals and count as equal, while null against an instance
        /// counts as unequal.
        /// </summary>
        public static bool operator ==(ExcludedApp one, ExcludedApp other)
        {
            if ((object)one == null && (object)other != null)
            {
                return false;
            }

            // this make sure == same instances always return true
            if (object.ReferenceEquals(one, other))
            {
                return true;
            }

            // At this point one is never null, and a null other gives CompareTo 1, so the result
            // is false.
            return one?.CompareTo(other) == 0;
        }

        public static bool operator !=(ExcludedApp one, ExcludedApp other)
        {
            return !(one == other);
        }

        public static bool operator >=(ExcludedApp one, ExcludedApp other)
        {
            // If null, it's less than any valid object reference. If other is null then this instance is greater.
            if ((object)one == null)
            {
                return (object)other == null; // joint null case
            }

            return one.CompareTo(other) >= 0;
        }

        public static bool operator <=(ExcludedApp one, ExcludedApp other)
        {
            if ((object)one == null && (object)other != null)
            {
                return true;
            }

            // this make sure == same instances always return true
            if (object.ReferenceEquals(one, other))
            {
                return true;
            }

            // At this point one is non-null, and a null other gives 1, so the result is false.
            return one?.CompareTo(other) <= 0;
        }

        public static bool operator >(ExcludedApp one, ExcludedApp other)
        {
            if ((object)one == null)
            {
                return false;
            }

            // A non-null left side against a null other gives CompareTo 1, so the result is true.
            return one.CompareTo(other) > 0;
        }

        public static bool operator <(ExcludedApp one, ExcludedApp other)
        {
            if ((object)one == null)
            {
                return ((object)other != null);  // one is null, so it is less only when other is not
            }

            return one.CompareTo(other) < 0;
        }
    }
}
