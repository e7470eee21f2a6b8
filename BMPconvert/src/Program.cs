using System;
using System.Windows.Forms;

namespace BMPconvert
{
    static class Program
    {
        /// <summary>
        /// The converter's window. HTMLtoImage and ImageConverter reach its browser and picture box
        /// through it.
        /// </summary>
        public static Form1 MainForm;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainForm = new Form1();
            Application.Run(MainForm);
        }
    }
}
