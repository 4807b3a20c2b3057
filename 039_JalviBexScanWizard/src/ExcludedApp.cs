/*
 * Represents an excluded application as a name, a type and a file name; Name and Type are
 * serialized to JSON as "name" and "type". Equality and ordering compare Name, then Type, using
 * ordinal rules that ignore case. FileName takes no part in equality, ordering or the hash.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Security.AccessControl;
using System.Security.Principal;

namespace JalviBex.ScanWizard
{
    public class ExcludedApp : IComparable
    {
        #region Properties

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET uses the property name itself as the key.
        /// </summary>
        public string FileName { get; set; }

        #endregion

        #region Public functions

        public ExcludedApp(string name = "", string type = "", string filename = "")
        {
            this.Name = name;
            this.Type = type;
            this.FileName = filename;
        }

        /// <summary>
        /// Any object that is not an ExcludedApp, including null, counts as unequal instead of
        /// reaching CompareTo, which would throw.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExcludedApp rhs = obj as ExcludedApp;
            return rhs != null && CompareTo(rhs) == 0;
        }
        
        public static bool operator ==(ExcludedApp left, ExcludedApp right)
        {
            if (((object)left) == null)
            {
                return ((object)right) == null;
            }

            return left.Equals(right);
        }
        
        public static bool operator !=(ExcludedApp left, ExcludedApp right)
        {
            return !(left == right);
        }
        
        /// <summary>
        /// Null sorts first: two nulls or the same reference give 0, and a null left gives -1. A
        /// non-null left with a null right goes to CompareTo, which throws ArgumentException.
        /// </summary>
        public static int Compare(ExcludedApp left, ExcludedApp right)
        {
            if (((object)left) == ((object)right))
            {
                return 0;
            }

            if (((object)left) == null)
            {
                return -1;
            }

            return left.CompareTo(right);
        }
        
        public static bool operator <(ExcludedApp left, ExcludedApp right)
        {
            return Compare(left, right) < 0;
        }
        
        public static bool operator <=(ExcludedApp left, ExcludedApp right)
        {
            return Compare(left, right) <= 0;
        }
        
        public static bool operator >(ExcludedApp left, ExcludedApp right)
        {
            return Compare(left, right) > 0;
        }
        
        public static bool operator >=(ExcludedApp left, ExcludedApp right)
        {
            return Compare(left, right) >= 0;
        }
        
        /// <summary>
        /// Adds the two string hashes, so swapping the Name and Type values gives the same hash; a
        /// null string contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (EqualityComparer<string>.Default.GetHashCode(Name)
                    + EqualityComparer<string>.Default.GetHashCode(Type));
        }

        /// <summary>
        /// Orders by Name, then Type. For example, ("Foo", "exe") against ("foo", "dll") ties on
        /// the name, and "exe" sorts after "dll", giving a positive result.
        /// </summary>
        public int CompareTo(object obj)
        {
            ExcludedApp rhs = obj as ExcludedApp;
            if (rhs != null)
            {
                var res = String.Compare(Name, rhs.Name, StringComparison.OrdinalIgnoreCase);
                if (res != 0) return res;

                return String.Compare(Type, rhs.Type, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                throw new ArgumentException("Compared object is not an ExcludedApp");
            }
        }

        #endregion
    }
}
