/*
 * Hosts several ActionControl panels and shows one at a time in actionPanel, chosen from the Режим
 * menu. A single MeterHelper is shared by every panel. Its port, timeout and address are loaded
 * from Settings when the form is built and saved when it closes. Changing the port parameters or
 * the address closes the helper, refreshes the status text and calls OnMeterHelperChanged on the
 * active panel. Status events from the active panel are shown in the status strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using LanvaDor.Common;
using MyLib;
using MyLib.SerialIO;
using MyLib.SerialIO.ModbusRtu;

using RmsMeterControlPanel.ActionControls;

using RmsMeterControlPanel.Properties;

namespace RmsMeterControlPanel
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Kept in the same order as the Режим menu items; currentAction stays null until the user
        /// picks a mode.
        /// </summary>
        private List<Action> actions = new List<Action>();
        private Action currentAction;

        /// <summary>
        /// Every ActionControl gets this same instance in AddNewAction, so a change to its port or
        /// address reaches all panels.
        /// </summary>
        private MeterHelper meterHelper = new MeterHelper();

        /// <summary>
        /// Needs meterHelper.Port to be set already, which is why the constructor assigns the port
        /// before calling this.
        /// </summary>
        private void LoadSettings()
        {
            meterHelper.Port.PortName     = Settings.Default.PortName;
            meterHelper.Port.BaudRate     = Settings.Default.Baudrate;
            meterHelper.Port.Parity       = Settings.Default.Parity;
            meterHelper.Port.StopBits     = Settings.Default.StopBits;

            meterHelper.TimeoutMilliseconds = Settings.Default.SerialIOTimeout;
            meterHelper.Address             = Settings.Default.DeviceAddress;
        }
        

        private void SaveSettings()
        {
            Settings.Default.PortName     = meterHelper.Port.PortName;
            Settings.Default.Baudrate     = meterHelper.Port.BaudRate;
            Settings.Default.Parity       = meterHelper.Port.Parity;
            Settings.Default.StopBits     = meterHelper.Port.StopBits;

            Settings.Default.SerialIOTimeout = meterHelper.TimeoutMilliseconds;
            Settings.Default.DeviceAddress = meterHelper.Address;

            Settings.Default.Save();
        }

        private void UpdateMainStatus()
        {
            // For example, COM3 at 9600 baud with no parity and one stop bit shows "COM3
            // (9600-N-1)". Parity or stop-bit values not listed here show "?", and a blank port
            // name shows "(нет)".
            string port = string.IsNullOrWhiteSpace(meterHelper.Port.PortName) ? "(нет)" :
                string.Format("{0} ({1}-{2}-{3})",
                    meterHelper.Port.PortName.Trim(),
                    meterHelper.Port.BaudRate,
                    meterHelper.Port.Parity == System.IO.Ports.Parity.None ? "N" : meterHelper.Port.Parity == System.IO.Ports.Parity.Even ? "E" : meterHelper.Port.Parity == System.IO.Ports.Parity.Odd ? "O" : "?",
                    meterHelper.Port.StopBits == System.IO.Ports.StopBits.One ? "1" : meterHelper.Port.StopBits == System.IO.Ports.StopBits.OnePointFive ? "1.5" : meterHelper.Port.StopBits == System.IO.Ports.StopBits.Two ? "2" : "?"
                   );

            mainStatusLabel.Text = string.Format("Порт: {0}   Адрес: {1}", port, meterHelper.Address);
        }

        private void SetDeviceAddress(byte newAddress)
        {
            // Picking the address already in use returns here, so the helper is not closed for
            // nothing.
            if (meterHelper.Address == newAddress) return;

            meterHelper.Close();
            meterHelper.Address = newAddress;

            UpdateMainStatus();

            if (currentAction != null)
                currentAction.Control.OnMeterHelperChanged();
        }




        public MainForm()
        {
            InitializeComponent();

            // The port has to exist before LoadSettings writes into it. The invoker lambda passes
            // work to the form's BeginInvoke, which runs it on the form's UI thread.
            meterHelper.Port = new System.IO.Ports.SerialPort();
            meterHelper.DefaultAsyncInvoker = new AsyncInvoker((method, args) => BeginInvoke(method, args));

            // The order of these calls sets the order of the items in the Режим menu.
            AddNewAction(new ConfigControl());
            AddNewAction(new CalibrationControl());
            AddNewAction(new TestControl());

            LoadSettings();
                        
            UpdateMainStatus();
        }



        private void AddNewAction(ActionControl control)
        {            
            control.Dock = DockStyle.Fill;
            control.MeterHelper = meterHelper;

            var menuitem = new ToolStripMenuItem(control.ActionName);
            menuitem.Click += modeMenuItem_Click;
            modeToolStripMenuItem.DropDownItems.Add(menuitem);

            actions.Add(new Action { Control = control, MenuItem = menuitem });
        }

        
        private void modeMenuItem_Click(object sender, EventArgs e)
        {
            // The sender is one of the items created in AddNewAction, so First finds a match.
            Action selectedAction = actions.Where(a => a.MenuItem == (ToolStripMenuItem)sender).First();
            if (selectedAction == currentAction) return;

            if (currentAction != null)
            {
                // If End returns false, the switch is abandoned and the old panel stays shown and
                // checked.
                if (!currentAction.Control.End()) return;

                currentAction.Control.StatusChanged -= control_StatusChanged;
                currentAction.Control.Parent = null;
                currentAction.MenuItem.Checked = false;
            }

            // Clears whatever status the previous panel left in the status strip.
            mainActionStatusLabel.Image = null;
            mainActionStatusLabel.Text  = null;
            mainProgressBar.Visible     = false;

            currentAction = selectedAction;
            Text = "RMS meter - Панель управления - " + currentAction.Control.ActionName;

            // The handler is attached before Begin, so a status raised during Begin still reaches
            // the status strip.
            currentAction.Control.StatusChanged += control_StatusChanged;
            currentAction.Control.Begin();
            currentAction.Control.Parent = actionPanel;
            currentAction.MenuItem.Checked = true;
        }        


        private void control_StatusChanged(object sender, ActionControl.StatusChangedEventArgs e)
        {
            SuspendLayout();

            mainActionStatusLabel.Image = e.Image;
            mainActionStatusLabel.Text  = e.StatusString;

            if (e.ProgressValue == null)
            {
                mainProgressBar.Visible = false;
            }
            else
            {
                // A negative value shows a marquee. Otherwise the value is read as a fraction
                // scaled by Maximum, so 0.25 gives 250 of 1000.
                if (e.ProgressValue < 0 && e.ProgressValue.HasValue)
                {
                    mainProgressBar.Style   = ProgressBarStyle.Marquee;              
                    mainProgressBar.Visible = true;
                }
                else
                {
                    mainProgressBar.Style   = ProgressBarStyle.Blocks;
                    mainProgressBar.Value   = (int)Math.Round((double)e.ProgressValue.Value * mainProgressBar.Maximum);
                    mainProgressBar.Visible = true;
                }
            }

            ResumeLayout();
        }

        private ParametersForm parametersForm = null;
        private void параметрыToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A single dialog instance is reused, and InitFrom refills it from the helper every
            // time it opens.
            if (parametersForm == null)
            {
                parametersForm = new ParametersForm();
            }

            parametersForm.InitFrom(meterHelper);
            if (parametersForm.ShowDialog(this) != DialogResult.OK)
                return;

            // Runs only after OK. The helper is closed before ApplyTo changes its port settings.
            meterHelper.Close();

            parametersForm.ApplyTo(meterHelper);

            UpdateMainStatus();

            if (currentAction != null)
                currentAction.Control.OnMeterHelperChanged();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Using |= keeps a cancel that is already set. An active panel whose End returns false
            // stops the form from closing.
            e.Cancel |= currentAction != null && !currentAction.Control.End();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Saving comes first, while meterHelper.Port is still attached and its values can be
            // read.
            SaveSettings();

            meterHelper.Close();

            var port = meterHelper.Port;
            if (port == null) return;

            // The port is detached from the helper before it is disposed.
            meterHelper.Port = null;
            port.Dispose();
        }

        private DeviceAddressForm deviceAddressForm = null;
        private void адресУстройства1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetDeviceAddress(1);
        }

        private void адресУстройства2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetDeviceAddress(2);
        }

        private void адресУстройстваЗадатьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (deviceAddressForm == null)
                deviceAddressForm = new DeviceAddressForm();

            // The dialog is cleared and then given the current address, so it opens on the value
            // in use.
            deviceAddressForm.Clear();
            deviceAddressForm.Address = meterHelper.Address;

            if (deviceAddressForm.ShowDialog(this) != DialogResult.OK)
                return;

            meterHelper.Close();

            meterHelper.Address = deviceAddressForm.Address;

            UpdateMainStatus();

            if (currentAction != null)
                currentAction.Control.OnMeterHelperChanged();
        }


        /// <summary>
        /// Pairs a panel with its menu item. Inside MainForm this nested name hides System.Action.
        /// </summary>
        private class Action
        {
            public ActionControl Control { get; set; }
            public ToolStripMenuItem MenuItem { get; set; }
        }
    }
}
