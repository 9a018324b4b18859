/*
 * Starts the tool. With --console as the first argument it runs Diagnostics on the console and
 * exits; otherwise it opens MainForm in a standard WinForms message loop.
 */
using System;
using System.Windows.Forms;

namespace ThemlerDiagnostics
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--console")
            {
                new Diagnostics(new ConsoleUtility()).Run();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new MainForm());
        }
    }
}
