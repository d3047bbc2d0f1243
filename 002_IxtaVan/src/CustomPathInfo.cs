/*
 * Row model for a product guid, feature name and path. Each settable property raises
 * PropertyChanged after assignment, even when the value is unchanged, so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using QUAVIRA.MSI;

using Microsoft.Win32;

namespace IxtaVan
{
  [Serializable()]
  public class CustomPathInfo : INotifyPropertyChanged
  {
    string guid;
    string featurename;
    string path;
    bool disabledRow;
    bool ischanged;
    public CustomPathInfo() { }

    public CustomPathInfo(string guid, string featureName, string path)
    {
      this.guid = guid;
      this.featurename = featureName;
      this.path = path;
    }

    /// <summary>
    /// Marked non-browsable and read-only; the guid can be set only through the three-argument
    /// constructor.
    /// </summary>
    [Browsable(false)]
    public string Guid
    {
      get { return guid; }
    }
    public string FeatureName
    {
      get { return featurename; }
      set
      {
        featurename = value;
        OnPropertyChanged("FeatureName");
      }
    }
    public string Path
    {
      get { return path; }
      set
      {
        path = value;
        OnPropertyChanged("Path");
      }
    }
    public bool IsChanged
    {
      get { return ischanged; }
      set
      {
        ischanged = value; OnPropertyChanged("IsChanged");
      }
    }
    public bool DisabledRow
    {
      get { return disabledRow; }
      set { disabledRow = value; OnPropertyChanged("DisabledRow"); }
    }
    /// <summary>
    /// Copying the handler is not done, so the event is read twice; with no subscribers nothing is
    /// raised.
    /// </summary>
    void OnPropertyChanged(string prop)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
  }
}
