/*
 * Holds one cached setting value with a flag that says whether it has been written to the
 * underlying storage. CachingSettingsApi keeps these in its caches and sets Synced once a pending
 * write succeeds.
 */
using System;

namespace JalviBex.Api
{
    internal class CachedSettingValue : IEquatable<CachedSettingValue>
    {
        public CachedSettingValue(object result, bool synced)
        {
            Result = result;
            Synced = synced;
        }

        public object Result { get; }
        public bool   Synced { get; set; }

        public bool Equals(CachedSettingValue other)
        {
            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(other == null)
            {
                return false;
            }

            if(Result.GetType() != other.Result.GetType())
            {
                return false;
            }

            return Result.Equals(other.Result);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CachedSettingValue);
        }

        public override int GetHashCode()
        {
            // The hash depends only on Result, which matches Equals: two entries with equal values
            // are equal whatever their Synced flags say.
            return Result.GetHashCode();
        }
    }
}
