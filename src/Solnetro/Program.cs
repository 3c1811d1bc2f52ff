/*
 * Starts the Windows Forms application on an STA thread, turns on visual styles, and runs the main
 * form until it closes.
 */
using System;
using System.Windows.Forms;

using Solnetro.Forms;

namespace Solnetro
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
        }
    }
}
