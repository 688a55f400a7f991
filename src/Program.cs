/*
 * Runs MainForm's message loop on a single-threaded apartment thread until the window closes.
 */
using System;
using System.Windows.Forms;

namespace DIMTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
