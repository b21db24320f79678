/*
 * User control for choosing serial-port settings: port name, baud rate, parity and stop bits, each
 * held in a combo box that the properties read and write directly. The constructor fills the fixed
 * lists and applies defaults through InitProperties, which replaces unsupported values, while the
 * public setters throw on them. The port list is rebuilt from the system's current port names
 * whenever it is set or opened. Style switches between two hand-placed layouts: a row of labels
 * above boxes, or a column of labels beside boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MyLib.SerialIO.Controls
{
    public partial class ConnectControl : UserControl
    {
        /// <summary>
        /// Starts as Vertical to match the positions set by InitializeComponent; the Style setter
        /// returns early on an equal value, so no layout work happens until Horizontal is chosen.
        /// </summary>
        private LayoutStyle style = LayoutStyle.Vertical;

        public ConnectControl()
        {
            // Must run first, because it creates the labels and combo boxes that the following
            // lines fill.
            this.InitializeComponent();

            // The baud rate box keeps the default editable style, so these values are only
            // suggestions and other digits can be typed.
            this.comboBoxBaudrate.Items.AddRange(new[] { "1200", "2400", "4800", "9600", "19200", "28800", "38400", "57600", "76800", "115200",
                "230400", "500000", "1000000" });
            // Each item pairs an enum value with its display text; only these three parities and
            // three stop-bit settings are offered, matching the checks in InitProperties and the
            // setters.
            this.comboBoxParity.Items.AddRange(new[]
            {
                new DescriptedValue<System.IO.Ports.Parity>(System.IO.Ports.Parity.None, "нет"),
                new DescriptedValue<System.IO.Ports.Parity>(System.IO.Ports.Parity.Odd, "нечетность"),
                new DescriptedValue<System.IO.Ports.Parity>(System.IO.Ports.Parity.Even, "четность"),
            });
            this.comboBoxStopBits.Items.AddRange(new[]
            {
                new DescriptedValue<System.IO.Ports.StopBits>(System.IO.Ports.StopBits.One, "1"),
                new DescriptedValue<System.IO.Ports.StopBits>(System.IO.Ports.StopBits.OnePointFive, "1.5"),
                new DescriptedValue<System.IO.Ports.StopBits>(System.IO.Ports.StopBits.Two, "2"),
            });

            // Defaults: the empty name selects the first available port, -1 becomes 9600, with no
            // parity and two stop bits.
            this.InitProperties(string.Empty, -1, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.Two);
        }

        /// <summary>
        /// One-row layout: labels along y 0, boxes below them at y 16.
        /// </summary>
        private void SetHorizontalStyle()
        {
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label2.Location = new System.Drawing.Point(78, 0);
            this.label2.Size = new System.Drawing.Size(55, 13);
            this.label3.Location = new System.Drawing.Point(163, 0);
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label4.Location = new System.Drawing.Point(266, 0);
            this.label4.Size = new System.Drawing.Size(59, 13);

            this.comboBoxPort.Location = new System.Drawing.Point(3, 16);
            this.comboBoxPort.Size = new System.Drawing.Size(72, 21);
            this.comboBoxBaudrate.Location = new System.Drawing.Point(81, 16);
            this.comboBoxBaudrate.Size = new System.Drawing.Size(79, 21);
            this.comboBoxParity.Location = new System.Drawing.Point(166, 16);
            this.comboBoxParity.Size = new System.Drawing.Size(97, 21);
            this.comboBoxStopBits.Location = new System.Drawing.Point(269, 16);
            this.comboBoxStopBits.Size = new System.Drawing.Size(56, 21);
        }

        /// <summary>
        /// Column layout: labels on the left, boxes at x 71, rows 27 pixels apart.
        /// </summary>
        private void SetVerticalStyle()
        {
            this.label1.Location = new System.Drawing.Point(30, 6);
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label2.Location = new System.Drawing.Point(7, 33);
            this.label2.Size = new System.Drawing.Size(55, 13);
            this.label3.Location = new System.Drawing.Point(7, 60);
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label4.Location = new System.Drawing.Point(3, 87);
            this.label4.Size = new System.Drawing.Size(59, 13);

            this.comboBoxPort.Location = new System.Drawing.Point(71, 3);
            this.comboBoxPort.Size = new System.Drawing.Size(97, 21);
            this.comboBoxBaudrate.Location = new System.Drawing.Point(71, 30);
            this.comboBoxBaudrate.Size = new System.Drawing.Size(97, 21);
            this.comboBoxParity.Location = new System.Drawing.Point(71, 57);
            this.comboBoxParity.Size = new System.Drawing.Size(97, 21);
            this.comboBoxStopBits.Location = new System.Drawing.Point(71, 84);
            this.comboBoxStopBits.Size = new System.Drawing.Size(97, 21);
        }

        /// <summary>
        /// Gets or sets the layout style.
        /// </summary>
        public LayoutStyle Style
        {
            get { return this.style; }
            set
            {
                if (this.style == value)
                {
                    return;
                }

                // Layout is suspended so that all eight moves are applied in one pass at
                // ResumeLayout.
                this.SuspendLayout();

                this.style = value;
                switch (this.style)
                {
                    case LayoutStyle.Horizontal:
                        this.SetHorizontalStyle();
                        break;
                    case LayoutStyle.Vertical:
                        this.SetVerticalStyle();
                        break;
                    default:
                        throw new ArgumentException();
                }

                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Unlike the property setters, this never throws for bad settings. For example,
        /// InitProperties("com3", 0, Parity.Mark, StopBits.None) selects a port matching com3
        /// case-insensitively (or else the first port), shows 9600, and picks no parity and two
        /// stop bits.
        /// </summary>
        public void InitProperties(string portName, int baudrate, System.IO.Ports.Parity parity, System.IO.Ports.StopBits stopBits)
        {
            if (parity != System.IO.Ports.Parity.None && parity != System.IO.Ports.Parity.Odd && parity != System.IO.Ports.Parity.Even)
            {
                parity = System.IO.Ports.Parity.None;
            }
            switch (stopBits)
            {
                case System.IO.Ports.StopBits.One:
                case System.IO.Ports.StopBits.OnePointFive:
                case System.IO.Ports.StopBits.Two:
                    break;
                default:
                    stopBits = System.IO.Ports.StopBits.Two;
                    break;
            }

            this.UpdateComboBoxPort(portName);
            this.comboBoxBaudrate.Text = baudrate <= 0 ? "9600" : baudrate.ToString();
            this.comboBoxParity.SelectedItem = parity;
            this.comboBoxStopBits.SelectedItem = stopBits;
        }

        /// <summary>
        /// Reads the current system port names and finds selectValue among them, ignoring case,
        /// before the list is cleared, then refills the box. With ports COM1 and COM3, "com3"
        /// selects COM3, "COM9" falls back to COM1, and with no ports nothing is selected.
        /// </summary>
        private void UpdateComboBoxPort(string selectValue)
        {
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            int selectedIndex = Array.FindIndex(ports, name => StringComparer.OrdinalIgnoreCase.Compare(name, selectValue) == 0);

            this.comboBoxPort.Items.Clear();
            this.comboBoxPort.Items.AddRange(ports);

            if (selectedIndex >= 0)
            {
                this.comboBoxPort.SelectedIndex = selectedIndex;
            }
            else if (ports.Length > 0)
            {
                this.comboBoxPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Refreshes the list each time it opens, so newly present ports appear and the current
        /// choice is kept while it still exists.
        /// </summary>
        private void comboBoxPort_DropDown(object sender, EventArgs e)
        {
            this.UpdateComboBoxPort(this.comboBoxPort.Text);
        }

        /// <summary>
        /// Drops any typed character that is neither a digit nor a control key such as Backspace.
        /// </summary>
        private void comboBoxBaudrate_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets or sets the name of the serial port.
        /// </summary>
        public string PortName
        {
            // With the drop-down list style, this is the selected port's name, or empty when there
            // are no ports.
            get { return this.comboBoxPort.Text; }
            set
            {
                // An absent name leaves the first port selected, so reading PortName back may
                // return a different name.
                this.UpdateComboBoxPort(value);
            }
        }

        /// <summary>
        /// Gets or sets the serial port's baud rate.
        /// </summary>
        public int Baudrate
        {
            get
            {
                uint value;
                // Text that is not a whole non-negative number, such as an empty box, gives -1;
                // "115200" gives 115200.
                return uint.TryParse(this.comboBoxBaudrate.Text, out value) ? (int)value : -1;
            }
            set
            {
                // Zero and negative values throw here, whereas InitProperties replaces them with
                // 9600.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                this.comboBoxBaudrate.Text = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the parity-checking protocol.
        /// </summary>
        public System.IO.Ports.Parity Parity
        {
            // Converts the selected item back to the enum through a conversion defined on
            // DescriptedValue.
            get { return (System.IO.Ports.Parity)(DescriptedValue<System.IO.Ports.Parity>)this.comboBoxParity.SelectedItem; }
            set
            {
                // Mark, Space and any value other than None, Odd or Even throw here, whereas
                // InitProperties turns them into None.
                if (value != System.IO.Ports.Parity.None && value != System.IO.Ports.Parity.Odd && value != System.IO.Ports.Parity.Even)
                    throw new ArgumentException();
                this.comboBoxParity.SelectedItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the standard number of stopbits per byte.
        /// </summary>
        public System.IO.Ports.StopBits StopBits
        {
            get { return (System.IO.Ports.StopBits)(DescriptedValue<System.IO.Ports.StopBits>)this.comboBoxStopBits.SelectedItem; }
            set
            {
                // StopBits.None and any undefined value throw here, whereas InitProperties turns
                // them into Two.
                switch (value)
                {
                    case System.IO.Ports.StopBits.One:
                    case System.IO.Ports.StopBits.OnePointFive:
                    case System.IO.Ports.StopBits.Two:
                        break;
                    default:
                        throw new ArgumentException();
                }

                this.comboBoxStopBits.SelectedItem = value;
            }
        }

        /// <summary>
        /// Defines how the component is laid out on the parent control.
        /// </summary>
        public enum LayoutStyle
        {
            Horizontal,
            Vertical
        }
    }
}
