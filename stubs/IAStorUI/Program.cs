// Stand-in for the management console, which is outside this project: one empty window titled as
// the console is (IAStorIcon's I_1_0_1), so that the tray icon can start it and find it open.
using System;
using System.Windows.Forms;

namespace IAStorUI
{
    class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form { Text = "Storage Manager" });
        }
    }
}
