using JalviBex.SwupUI.Model;
using System.Collections.Generic;

namespace JalviBex.SwupUI
{
    class UpdateItemEqualityComparer : IEqualityComparer<UpdateItem>
    {
        /// <summary>
        /// Null items throw here; both arguments must be non-null.
        /// </summary>
        public bool Equals(UpdateItem left, UpdateItem right) =>
            left.UpdateId == right.UpdateId
            && left.InstallationTime == right.InstallationTime
            && left.Status.Value == right.Status.Value
            && left.Status.Code == right.Status.Code
            && left.IsFake == right.IsFake;
        
        /// <summary>
        /// Hashes only fields that Equals also compares, so equal items always hash alike.
        /// </summary>
        public int GetHashCode(UpdateItem obj) => obj.UpdateId.GetHashCode() ^ obj.Status.Value.GetHashCode();
    }
}
