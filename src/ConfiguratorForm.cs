using DalteTec.Configurator.Properties;
using System.Windows.Forms;

namespace DalteTec.Configurator
{
    /// <summary>
    /// The window that sets up, starts and stops the relay
    /// </summary>
    class ConfiguratorForm : Form
    {
        private readonly TextBox argsBox = new TextBox();
        private readonly Label stateLabel = new Label();

        /// <summary>
        /// Builds the window and shows the current settings and state
        /// </summary>
        public ConfiguratorForm()
        {
            Text = "Configurator";
            // Wide enough to read most of the command line.
            Width = 900;
            Height = 420;

            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = Settings.Default;
            // Each change is saved at once, so that a later "/start" at logon uses it.
            grid.PropertyValueChanged += delegate
            {
                Settings.Default.Save();
                ShowArgs();
            };

            argsBox.ReadOnly = true;
            argsBox.Dock = DockStyle.Bottom;

            CheckBox autoStartBox = new CheckBox();
            autoStartBox.Text = "Start with Windows";
            autoStartBox.AutoSize = true;
            autoStartBox.Checked = EmailRelayProcess.AutoStart;
            autoStartBox.Click += delegate { EmailRelayProcess.AutoStart = autoStartBox.Checked; };

            Button startButton = new Button();
            startButton.Text = "Start";
            startButton.Click += delegate { EmailRelayProcess.Start(); ShowState(); };
            Button stopButton = new Button();
            stopButton.Text = "Stop";
            stopButton.Click += delegate { EmailRelayProcess.Stop(); ShowState(); };

            stateLabel.AutoSize = true;
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Bottom;
            bar.AutoSize = true;
            bar.Controls.AddRange(new Control[] {
                autoStartBox, startButton, stopButton, stateLabel });

            // Docked last, the grid fills what the bottom rows leave.
            Controls.AddRange(new Control[] { grid, argsBox, bar });
            ShowArgs();
            ShowState();
        }

        /// <summary>
        /// Shows the relay's command line for the current settings without touching any file
        /// </summary>
        private void ShowArgs()
        {
            argsBox.Text = EmailRelayProcess.ConstructArgs(false);
        }

        /// <summary>
        /// Shows whether the relay runs
        /// </summary>
        private void ShowState()
        {
            stateLabel.Text = EmailRelayProcess.IsRunning ? "Relay running" : "Relay stopped";
        }
    }
}
