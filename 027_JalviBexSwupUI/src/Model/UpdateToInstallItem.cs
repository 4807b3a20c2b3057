using System;
using Newtonsoft.Json;

namespace JalviBex.SwupUI.Model
{
    /// <summary>
    /// The JSON field names come from the JsonProperty attributes, not from the C# property names.
    /// </summary>
    class PatchSpecifier
    {
        #region Properties

        /// <summary>
        /// Update Id
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Update region
        /// </summary>
        [JsonProperty("region")]
        public String Region { get; set; }
        #endregion

        public override string ToString()
        {
            // Only the id is printed; Region is left out of the text.
            return String.Format("{0}", Id);
        }
    }
    /// <summary>
    /// Handles UpdateItem request sent from the server 
    /// </summary>
    class UpdateToInstallItem
    {
        #region Properties
        
        /// <summary>
        /// Update data
        /// </summary>
        [JsonProperty("patch_specifier")]
        public PatchSpecifier PatchSpecifier { get; set; }
        #endregion
    }


}
