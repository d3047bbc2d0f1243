using System.Windows.Controls;

namespace Configurator.Common
{
    /// <summary>
    /// ConfigStatusTraceListener.AddStatusText, queued to the status list's thread.
    /// </summary>
    internal delegate void AddStatusTextDelegate(ListBox StatusListBox, ListBoxItemObject Li);
}
