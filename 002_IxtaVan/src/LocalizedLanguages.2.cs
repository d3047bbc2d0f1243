namespace IxtaVan
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contains the localized information for each language so far and is serialized and deserialized to save user preferences
    /// Defines the <see cref="LocalizedLanguages" />
    /// </summary>
    [Serializable]
    public class LocalizedLanguages
    {
        /// <summary>
        /// Gets or sets the LangDictDesc
        /// </summary>
        public SortedDictionary<String, String> LangDictDesc;

        /// <summary>
        /// Gets or sets the LangDictLoc
        /// </summary>
        public SortedDictionary<String, String> LangDictLoc;

        /// <summary>
        /// Gets or sets the LocalizedProductID
        /// </summary>
        public String LocalizedProductID = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedLanguages"/> class.
        /// </summary>
        /// <param name="LocalizedProductId">The LocalizedProductId<see cref="String"/></param>
        /// <param name="LangDictLoc">The LangDictLoc<see cref="SortedDictionary{String, String}"/></param>
        /// <param name="LangDictDesc">The LangDictDesc<see cref="SortedDictionary{String, String}"/></param>
        public LocalizedLanguages(String LocalizedProductId, SortedDictionary<String, String> LangDictLoc, SortedDictionary<String, String> LangDictDesc)
        {
            this.LangDictLoc = LangDictLoc;
            this.LangDictDesc = LangDictDesc;
            LocalizedProductID = LocalizedProductId;
        }
    }
}
