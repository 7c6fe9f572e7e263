using System;
using System.Windows.Forms;

namespace DalteTec.Configurator
{
    static class Program
    {
        /// <summary>
        /// Starts the relay with "/start", else opens the configurator window
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // "/start" is what AutoStart registers to run at logon, so it shows no window.
            if (args.Length > 0 && args[0] == "/start")
                EmailRelayProcess.Start();
            else
                Application.Run(new ConfiguratorForm());
        }
    }
}
