/*
 * Starts the app with the first command-line argument passed to Form1, or shows a message and
 * exits if none is given.
 */
using System;
using System.Windows.Forms;

namespace RALRORA.PayMent.FQA
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // Only args[0] is used; extra arguments are ignored.
            if (args.Length < 1) { MessageBox.Show("缺少收费号！"); return; }
            Application.Run(new Form1(args[0]));
        }
    }
}
