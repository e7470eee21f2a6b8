using System;
using System.Windows.Forms;

namespace TalreVex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Form1 loads the embedded editor page; the application ends when that form closes.
            Application.Run(new Form1());
        }
    }
}
