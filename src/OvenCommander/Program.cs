/*
 * Initialises the configuration before MainForm is built, since the form's fields fetch
 * AppCfg.instance().
 */
using System;
using System.Windows.Forms;

namespace OvenCommander
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            AppCfg.init();
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
