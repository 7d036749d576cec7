/*
 * Enables visual styles and GDI text rendering, then runs Form_Updata as the main window until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Updata
{
    static class Program
    {
        // 程序入口
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form_Updata());
        }
    }
}
