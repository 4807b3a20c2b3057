/*
 * Treats two UpdateItem objects as equal when update id, status code and status value all match;
 * the hash XORs the same three fields, counting a null code as 0, so equal items hash alike.
 */
using System.Collections.Generic;
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI.ViewModel
{
    class UpdateItemEqualityComparer : IEqualityComparer<UpdateItem>
    {
        public bool Equals(UpdateItem left, UpdateItem right)
        {
            return left.UpdateId == right.UpdateId 
                && left.Status.Code == right.Status.Code 
                && left.Status.Value == right.Status.Value;            
        }

        public int GetHashCode(UpdateItem obj)
        {
            return obj.UpdateId.GetHashCode() ^ (obj.Status.Code?.GetHashCode() ?? 0) ^ obj.Status.Value.GetHashCode();
        }              
    }
}
