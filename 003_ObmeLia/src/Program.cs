/*
 * Starts the Windows Forms app: visual styles and GDI text rendering are set before any window
 * exists, then the Trainer form runs until it closes.
 */
using System;
using System.Windows.Forms;

namespace ObmeLia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Trainer());
        }
    }
}
