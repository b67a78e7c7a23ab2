namespace ElnoNia
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Sets whether to use GDI+ rendering or GDI rendering.
            Application.EnableVisualStyles();
            // Specify default UI compatibility for text rendering.
            Application.SetCompatibleTextRenderingDefault(false);
            // MDIMain is the only top-level form, and the application ends when it closes.
            Application.Run(new MDIMain());
        }
    }
}
