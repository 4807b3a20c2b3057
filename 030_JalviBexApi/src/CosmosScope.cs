using System;
using System.Security.Principal;

namespace JalviBex.Api
{
    /// <summary>
    /// Which part of the settings store a CosmosApi opens: the machine-wide settings, the calling
    /// user's, or those of one user given by SID.
    /// </summary>
    public sealed class CosmosScope
    {
        public static readonly CosmosScope System = new CosmosScope("system");
        public static readonly CosmosScope CurrentUser = new CosmosScope("user");

        public CosmosScope(SecurityIdentifier sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }

            Value = sid.Value;
        }

        private CosmosScope(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The scope text the library takes: "system", "user" or the SID.
        /// </summary>
        internal string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }
}
