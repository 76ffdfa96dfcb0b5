// Stand-in for the third-party CDiese.Actions library: only the members DSEditor uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace CDiese.Actions
{
    /// <summary>
    /// Holds the actions of a form. While the application is idle it raises each action's Update,
    /// so that the handlers can set Enabled and the like from the current state.
    /// </summary>
    public class ActionList : Component
    {
        public ActionList(IContainer container)
        {
            container.Add(this);
            Application.Idle += OnIdle;
        }

        public List<Action> Actions { get; } = new List<Action>();
        public ImageList ImageList { get; set; }
        public bool ShowTextOnToolBar { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Binds the control to the action: a click raises Execute, and the action's state and
        /// hint reach the control.
        /// </summary>
        public void SetAction(Control control, Action action)
        {
            action.Bind(control);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            Actions.ForEach(a => a.DoUpdate());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.Idle -= OnIdle;
            }
            base.Dispose(disposing);
        }
    }
}
