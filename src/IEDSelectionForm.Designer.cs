using System.Windows.Forms;

namespace CBMCfg
{
    partial class IEDSelectionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            IEDlistBox = new ListBox();
            OKbutton = new Button();
            Cancelbutton = new Button();
            SuspendLayout();
            // 
            // IEDlistBox
            // 
            IEDlistBox.Location = new System.Drawing.Point(12, 12);
            IEDlistBox.Name = "IEDlistBox";
            IEDlistBox.Size = new System.Drawing.Size(300, 160);
            IEDlistBox.TabIndex = 0;
            // 
            // OKbutton
            // 
            OKbutton.DialogResult = DialogResult.OK;
            OKbutton.Location = new System.Drawing.Point(12, 184);
            OKbutton.Name = "OKbutton";
            OKbutton.Size = new System.Drawing.Size(75, 23);
            OKbutton.TabIndex = 1;
            OKbutton.Text = "OK";
            // 
            // Cancelbutton
            // 
            Cancelbutton.DialogResult = DialogResult.Cancel;
            Cancelbutton.Location = new System.Drawing.Point(237, 184);
            Cancelbutton.Name = "Cancelbutton";
            Cancelbutton.Size = new System.Drawing.Size(75, 23);
            Cancelbutton.TabIndex = 2;
            Cancelbutton.Text = "Cancel";
            // 
            // IEDSelectionForm
            // 
            AcceptButton = OKbutton;
            CancelButton = Cancelbutton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(324, 219);
            Controls.Add(IEDlistBox);
            Controls.Add(OKbutton);
            Controls.Add(Cancelbutton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "IEDSelectionForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Select IED";
            ResumeLayout(false);

        }


        private ListBox IEDlistBox;
        private Button OKbutton;
        private Button Cancelbutton;
        #endregion
    }
}
