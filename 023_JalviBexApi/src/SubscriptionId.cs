/*
 * Identifies a subscription by a 32-bit number. NewId hands out consecutive numbers under a lock,
 * and equality, hashing and both operators compare only that number. The value can be converted to
 * and from an IntPtr.
 */
using System;

namespace JalviBex.Api
{
    public struct SubscriptionId : IEquatable<SubscriptionId>
    {
        public static SubscriptionId NewId()
        {
            lock(_lock)
            {
                // The lock stops concurrent callers from receiving the same number.
                return new SubscriptionId(_nextId++);
            }
        }

        public static SubscriptionId FromIntPtr(IntPtr rawData)
        {
            return new SubscriptionId((uint)rawData.ToInt32());
        }

        private SubscriptionId(uint id)
        {
            _id = id;
        }

        public override bool Equals(object obj)
        {
            if(obj is SubscriptionId subscriptionId)
            {
                return subscriptionId._id == _id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public static bool operator ==(SubscriptionId val1, SubscriptionId val2)
        {
            return val1._id == val2._id;
        }

        public static bool operator !=(SubscriptionId val1, SubscriptionId val2)
        {
            return !(val1 == val2);
        }

        public override string ToString()
        {
            return $"SubscptionId({_id})";
        }

        public IntPtr ToIntPtr()
        {
            return new IntPtr((uint) _id);
        }

        public bool Equals(SubscriptionId other)
        {
            return _id == other._id;
        }
        
        private static object _lock                  = new object();
        /// <summary>
        /// Counting starts from the high 32 bits of the current UTC tick count rather than from
        /// zero, and each later id counts up from there.
        /// </summary>
        private static uint   _nextId                = (uint) (DateTime.UtcNow.Ticks >> 32);
        private readonly uint _id;
    }
}
