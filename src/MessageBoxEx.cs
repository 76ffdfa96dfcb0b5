using System.Windows.Forms;

namespace CBMCfg
{
    /// <summary>
    /// The message boxes of the library, shown over the given owner.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
