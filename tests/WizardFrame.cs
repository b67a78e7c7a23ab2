using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElnoNia;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the program once, as its user does (Program.Main on a thread of its own), and runs
    /// test code on its UI thread. The frame can start only once per process, since MDIMain
    /// defines Common's device table.
    /// </summary>
    internal static class WizardFrame
    {
        private static readonly Lazy<Form> frame = new Lazy<Form>(Start);

        public static Form Frame
        {
            get { return frame.Value; }
        }

        /// <summary>Type, frame title and page title of the page the program opened at start.</summary>
        public static string[] StartPage { get; private set; }

        /// <summary>Home, answered Yes: every page closes and a fresh welcome page opens.</summary>
        public static Form Home()
        {
            Answer(() => Raise(Find("pnlBreadcrumbs", "pbHome")), DialogResult.Yes);
            return Invoke(() => Frame.ActiveMdiChild);
        }

        public static T Invoke<T>(Func<T> func)
        {
            return (T)Frame.Invoke(func);
        }

        /// <summary>Waits until the UI thread is idle, so posted events (Load, Shown) have run.</summary>
        public static void Settle()
        {
            Invoke(() => { Application.DoEvents(); return 0; });
        }

        /// <summary>A control of the frame by its path of names, e.g. "pnlBreadcrumbs", "pbHome".</summary>
        public static Control Find(params string[] names)
        {
            return Invoke(() => names.Aggregate((Control)Frame, (parent, name) => parent.Controls[name]));
        }

        /// <summary>Raises the control's Click (or another On* event) on the UI thread.</summary>
        public static void Raise(Control control, string onEvent = "OnClick", EventArgs args = null)
        {
            Invoke(() => control.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args ?? EventArgs.Empty }));
        }

        /// <summary>
        /// Starts the action on the UI thread without waiting, hands each modal form it raises in
        /// turn to the next step (run on the UI thread), and waits for the action to end.
        /// Returns the captions of the forms met.
        /// </summary>
        public static string[] Respond(Action action, params Action<Form>[] steps)
        {
            IAsyncResult done = Frame.BeginInvoke(action);
            var captions = new System.Collections.Generic.List<string>();
            Form last = null;
            for (int i = 0; i < 100 && captions.Count < steps.Length && !done.IsCompleted; i++)
            {
                Form box = Invoke(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f != last));
                if (box == null)
                {
                    Thread.Sleep(100);
                    continue;
                }
                captions.Add(Invoke(() => { string caption = box.Text; steps[captions.Count](box); return caption; }));
                last = box;
            }
            if (!done.AsyncWaitHandle.WaitOne(30000))
            {
                throw new TimeoutException("a dialog stayed open: " + string.Join(", ", captions));
            }
            Frame.EndInvoke(done);
            return captions.ToArray();
        }

        /// <summary>Respond with one step that closes a message box with the given answer.</summary>
        public static string Answer(Action action, DialogResult answer)
        {
            return Respond(action, box => box.DialogResult = answer).FirstOrDefault();
        }

        private static Form Start()
        {
            var thread = new Thread(() => typeof(MDIMain).Assembly.EntryPoint.Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            for (int i = 0; i < 300; i++)
            {
                Form main = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is MDIMain);
                if (main != null && main.IsHandleCreated && main.ActiveMdiChild != null)
                {
                    StartPage = (string[])main.Invoke((Func<string[]>)(() => new[] { main.ActiveMdiChild.GetType().Name, main.Text, main.ActiveMdiChild.Controls["lblTitle"].Text }));
                    return main;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("the frame did not open its first page");
        }
    }
}
