/*
 * Runs the updater's FrmSynchro window on an STA thread with the command-line arguments;
 * Application.Run returns only when that window closes.
 */
using System;
using System.Windows.Forms;

namespace ProgSynchroHand
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点
        /// </summary>
        /// <param name="args">参数数组</param>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmSynchro(args));
        }
    }
}
