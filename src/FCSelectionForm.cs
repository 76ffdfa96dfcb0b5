using System.Collections.Generic;
using System.Windows.Forms;

namespace CBMCfg
{
    /// <summary>
    /// Lets the user choose the functional constraint of a data set element that has several.
    /// </summary>
    public partial class FCSelectionForm : Form
    {
        public FCSelectionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the index in fcList of the FC picked, or -1 on Cancel.
        /// </summary>
        public int SelectFC(string elementName, List<string> fcList)
        {
            descriptionLabel.Text = elementName;
            foreach (string fc in fcList) FClistBox.Items.Add(fc.Trim());
            if (FClistBox.Items.Count > 0) FClistBox.SelectedIndex = 0;
            return ShowDialog() == DialogResult.OK ? FClistBox.SelectedIndex : -1;
        }
    }
}
