/*
 * Decides whether two update items match on identity, install time, status and install
 * eligibility, for use wherever update collections are compared or looked up.
 */
using JalviBex.SwupUI.Model;
using System.Collections.Generic;

namespace JalviBex.SwupUI
{
    class UpdateItemEqualityComparer : IEqualityComparer<UpdateItem>
    {
        /// <summary>
        /// A missing CanInstallInfo on one side yields null, which never equals a present value on
        /// the other side; two missing ones count as equal.
        /// </summary>
        public bool Equals(UpdateItem left, UpdateItem right) =>
            left.UpdateId == right.UpdateId
            && left.InstallationTime == right.InstallationTime
            && left.Status.Value == right.Status.Value
            && left.Status.Code == right.Status.Code
            && left.IsFake == right.IsFake
            && left.Status.IsRebootRequired == right.Status.IsRebootRequired
            && left.CanInstallInfo?.CanExecute == right.CanInstallInfo?.CanExecute
            && left.CanInstallInfo?.Reason == right.CanInstallInfo?.Reason;
        
        /// <summary>
        /// Equals also compares both hashed fields, so equal items always get equal hashes.
        /// </summary>
        public int GetHashCode(UpdateItem obj) => obj.UpdateId.GetHashCode() ^ obj.Status.Value.GetHashCode();
    }
}
