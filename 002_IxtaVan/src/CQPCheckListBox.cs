using System.Windows.Forms;

namespace IxtaVan
{
    /// <summary>
    /// CQP ListBox derived from the Windows Forms ListBox class 
    /// </summary>
    public class CQPCheckListBox : ListBox
    {
        /// <summary>
        /// Overridden WndProc method (included because of security-related suppressions)
        /// </summary>
        [System.Security.SecuritySafeCritical]
        protected override void WndProc(ref Message message)
        {

            int messCode = message.Msg;
            // 0x0115 is WM_VSCROLL and 0x020A is WM_MOUSEWHEEL; the hide and show run before the
            // base control handles the scroll, so each scroll step forces a full repaint.
            if ((messCode == 0x0115) || (messCode == 0x020A))
            {
                // Hiding and showing the scrollbar allows us to get back the proper behavior after
                // manual bin commands, while not causing too much flicker
                bool hadFocus = Focused;
                Hide();
                Show();
                if (hadFocus)
                {
                    Focus();
                }
            }
            base.WndProc(ref message);
        }
    }
}
