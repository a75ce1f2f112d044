using System;
using System.Windows.Forms;

namespace Flash
{
    /// <summary>
    /// Starts the flashing form on an STA thread, as Windows Forms requires.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Flash());
        }

    }
}
