/*
 * Pairs a setting name with its type; equality ignores the case of the name, and the hash code and
 * operators follow the same rule.
 */
using System;

namespace JalviBex.Api
{
	public struct SettingInfo : IEquatable<SettingInfo>
	{
		public string SettingName { get; set; }
		public CosmosType SettingType { get; set; }

		public override bool Equals(object obj)
		{
			// Null or any object that is not a SettingInfo converts to null here, so Equals
			// returns false.
			SettingInfo? other = obj as SettingInfo?;
			if (other == null) return false;
			return Equals(other.Value);
		}

		public bool Equals(SettingInfo other)
		{
			return string.Equals(SettingName, other.SettingName, StringComparison.OrdinalIgnoreCase)
				&& SettingType == other.SettingType;
		}

		public override int GetHashCode()
		{
			// Hashing with OrdinalIgnoreCase gives "Foo" and "FOO" of one type the same hash,
			// matching Equals; a null name hashes as 0.
			return (SettingName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(SettingName) : 0) ^ SettingType.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("SettingInfo {{ Name: {0}, Type: {1} }}", SettingName, SettingType);
		}

		public static bool operator ==(SettingInfo value1, SettingInfo value2)
		{
			return value1.Equals(value2);
		}

		public static bool operator !=(SettingInfo value1, SettingInfo value2)
		{
			return !value1.Equals(value2);
		}
	}
}
