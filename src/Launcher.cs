/*
 * Runs the program on an STA thread, using the first command-line argument as the address to open
 * when it is non-empty, and keeps the splash form's message loop running until it exits.
 */
using System;
using System.Windows.Forms;

namespace TelvaVio
{
    static class Launcher
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                string url = "https://retail-portal.example/home";
                if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
                {
                    url = args[0];
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new SplashScreenForm(url));
            }
            catch (Exception ex)
            {
                // Exceptions from setup or the message loop end up in this dialog.
                MessageBox.Show("Could not launch TelvaVio:\n" + ex.Message, "TelvaVio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
