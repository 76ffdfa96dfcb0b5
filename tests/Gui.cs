using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CBMCfg.Tests
{
    /// <summary>
    /// Runs the tests on one UI thread with a main form open, as the configurator's main window
    /// would be, and answers the modal dialogs it opens from a timer.
    /// </summary>
    static class Gui
    {
        public static Form Main => Application.OpenForms[0];

        // Mono's Windows Forms posts BackgroundWorker completions to the first thread that used
        // it, so every test runs on this one thread.
        private static readonly BlockingCollection<System.Action> bodies = new BlockingCollection<System.Action>();

        static Gui()
        {
            var thread = new Thread(() =>
            {
                new Form { Text = "CBMCfg test" }.Show();
                foreach (System.Action body in bodies.GetConsumingEnumerable()) body();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(System.Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            bodies.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            if (!done.Wait(60000)) throw new TimeoutException("the UI test did not end");
            if (error != null) throw new Exception("UI test failed", error);
        }

        /// <summary>
        /// Runs one step a tick while the next modal call waits. A step that fails closes the open
        /// dialogs.
        /// </summary>
        public static void Steps(params System.Action[] steps)
        {
            timer = new System.Windows.Forms.Timer { Interval = 100 };
            int next = 0;
            failure = null;
            timer.Tick += (sender, e) =>
            {
                if (next == steps.Length) return;
                System.Action step = steps[next++];
                // A step may open a modal dialog, so it runs outside the tick, which does not
                // come again while it runs.
                Main.BeginInvoke((MethodInvoker)(() =>
                {
                    try { step(); }
                    catch (NotYet) { next--; }
                    catch (Exception ex)
                    {
                        failure = ex;
                        next = steps.Length;
                        foreach (Form f in Application.OpenForms.Cast<Form>().Skip(1).Reverse().ToList()) f.Close();
                    }
                }));
            };
            timer.Start();
        }

        private static System.Windows.Forms.Timer timer;
        private static Exception failure;

        /// <summary>
        /// After the modal call: stops the steps, and rethrows the failure of one.
        /// </summary>
        public static void Check()
        {
            timer.Dispose();
            if (failure != null) throw new Exception("a dialog step failed", failure);
        }

        private class NotYet : Exception { }

        /// <summary>
        /// In a step: the topmost dialog once it is of the given type; until then the step is tried
        /// again at the next tick.
        /// </summary>
        public static Form WaitFor(string typeName)
        {
            if (Top.GetType().Name != typeName) throw new NotYet();
            return Top;
        }

        /// <summary>The topmost open dialog.</summary>
        public static Form Top => Application.OpenForms.Cast<Form>().Last();

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string name) => Find<Button>(form, name).PerformClick();
    }
}
