using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElnoNia;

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

        public static T Invoke<T>(Func<T> func)
        {
            return (T)Frame.Invoke(func);
        }

        /// <summary>Waits until the UI thread is idle, so posted events (Load, Shown) have run.</summary>
        public static void Settle()
        {
            Invoke(() => { Application.DoEvents(); return 0; });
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
                    return main;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("the frame did not open its first page");
        }
    }
}
