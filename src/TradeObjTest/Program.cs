/*
 * Enables visual styles, makes GDI+ text rendering off by default, then runs MainForm's message
 * loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace TradeObjTest
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
