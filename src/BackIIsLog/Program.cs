/*
 * Starts the Windows Forms message loop with frmMain as its window.
 */
using System;
using System.Windows.Forms;

namespace BackIIsLog
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
