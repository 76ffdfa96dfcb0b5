// Stand-in for the third-party CDiese.Actions library: only the members DSEditor uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace CDiese.Actions
{
    /// <summary>
    /// A command bound to controls by ActionList.SetAction. Its Enabled, Visible, Text and
    /// Checked reach every bound control as soon as they are set.
    /// </summary>
    public class Action : Component
    {
        private readonly List<Control> controls = new List<Control>();
        private readonly ToolTip toolTip;
        private bool enabled = true;
        private bool visible = true;
        private bool isChecked;
        private string text = "";
        private string hint;

        public Action(IContainer container)
        {
            container.Add(this);
            toolTip = new ToolTip(container);
        }

        public event EventHandler Execute;
        public event EventHandler Update;

        /// <summary>
        /// The tool tip of every bound control.
        /// </summary>
        public string Hint
        {
            get { return hint; }
            set { hint = value; controls.ForEach(c => toolTip.SetToolTip(c, value)); }
        }

        public Shortcut Shortcut { get; set; }
        public object Tag { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; controls.ForEach(c => c.Enabled = value); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; controls.ForEach(c => c.Visible = value); }
        }

        public string Text
        {
            get { return text; }
            set { text = value; controls.ForEach(c => c.Text = value); }
        }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; controls.ForEach(SetChecked); }
        }

        private void SetChecked(Control c)
        {
            if (c is CheckBox box) box.Checked = isChecked;
            else if (c is RadioButton radio) radio.Checked = isChecked;
        }

        internal void Bind(Control c)
        {
            controls.Add(c);
            c.Enabled = enabled;
            c.Visible = visible;
            c.Text = text;
            SetChecked(c);
            toolTip.SetToolTip(c, hint);
            c.Click += (sender, e) => Execute?.Invoke(this, e);
        }

        internal void DoUpdate()
        {
            Update?.Invoke(this, EventArgs.Empty);
        }
    }
}
