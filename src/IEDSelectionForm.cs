using System.Windows.Forms;

namespace CBMCfg
{
    /// <summary>
    /// Lets the user choose one IED of a file that holds several.
    /// </summary>
    public partial class IEDSelectionForm : Form
    {
        public IEDSelectionForm()
        {
            InitializeComponent();
        }

        public void AddIED(string ied)
        {
            IEDlistBox.Items.Add(ied);
        }

        /// <summary>
        /// Returns the index of the IED picked, in the order of AddIED, or -1 on Cancel.
        /// </summary>
        public int SelectIED()
        {
            if (IEDlistBox.Items.Count > 0) IEDlistBox.SelectedIndex = 0;
            return ShowDialog() == DialogResult.OK ? IEDlistBox.SelectedIndex : -1;
        }
    }
}
