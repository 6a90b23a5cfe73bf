/*
 * Runs the main editor window on an STA thread, and exceptions raised on the UI thread go to the
 * shared event logger instead of the default WinForms error dialog.
 */
using System;
using System.Windows.Forms;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            //工具抛出的异常写入日志，窗口继续运行
            Application.ThreadException += (sender, e) => EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(e.Exception);
            Application.Run(new FrmEditorHost());
        }
    }
}
