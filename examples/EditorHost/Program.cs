using System;
using System.Windows.Forms;

namespace IXVOTEC.TELVOZO.EditorHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmEditorHost());
        }
    }
}
