/*
 * Switches the Windows Forms cursor to the wait cursor on construction, remembers the previous
 * cursor, and restores it only when the finalizer runs.
 */
using Microsoft.Win32;

using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;

namespace IxtaVan
{
  internal class ShowWaitCursor
  {
    private Cursor Previous = Cursors.Default;
    public ShowWaitCursor()
    {
      Previous = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
    }
    ~ShowWaitCursor()
    {
      Close();
    }
    void Close()
    {
      Cursor.Current = Previous;
    }
  }
}
