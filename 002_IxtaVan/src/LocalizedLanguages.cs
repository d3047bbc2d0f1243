/*
 * Serializable holder pairing a localized product ID with three sorted string dictionaries. The
 * constructor stores the passed dictionaries by reference without copying them, so later changes
 * by the caller show through.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Principal;

namespace IxtaVan
{
  [Serializable()]
  public class LocalizedLanguages
  {
    public SortedDictionary<String, String> LangDictDesc;
    public SortedDictionary<String, String> LangDictLoc;
    public SortedDictionary<String, String> LangDictDisplayName;
    public string LocalizedProductID = string.Empty;
    public LocalizedLanguages(String LocalizedProductId, SortedDictionary<String, String> LangDictLoc, SortedDictionary<String, String> LangDictDesc, SortedDictionary<String, String> LangDictDisplayName)
    {
      this.LangDictLoc = LangDictLoc;
      this.LangDictDesc = LangDictDesc;
      this.LocalizedProductID = LocalizedProductId;
      this.LangDictDisplayName = LangDictDisplayName;
    }
  }

}
