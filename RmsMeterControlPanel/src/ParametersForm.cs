/*
 * Modal dialog for editing the serial link of a MeterHelper: port name, baud rate, parity, stop
 * bits and a response timeout in milliseconds. InitFrom copies the helper's current settings into
 * the combo boxes, and each Validating handler parses its control into a private field while
 * setting or clearing its error mark. OK runs ValidateChildren over the visible enabled controls
 * and closes with DialogResult.OK only if all pass. ApplyTo then writes the cached fields back to
 * the helper. The public getters read those cached fields, so they are current only after
 * validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

using LanvaDor.Common;
using MyLib;
using MyLib.SerialIO.ModbusRtu;

namespace RmsMeterControlPanel
{
    public class ParametersForm : Form
    {
        private IContainer components;
        private Button buttonOK;
        private ComboBox comboBoxPort;
        private ComboBox comboBoxBaudrate;
        private ComboBox comboBoxParity;
        private ComboBox comboBoxStopBits;
        private ErrorProvider errorProvider;
        private ComboBox comboBoxTimeout;
        private Label label5;

        private string portName;
        private int baudrate;
        private Parity parity;
        private StopBits stopBits;
        private int timeout;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Buttons, labels and the form have CausesValidation off, so validation runs when a combo
        /// box loses focus or through ValidateChildren in the OK handler. AutoValidate lets focus
        /// leave an invalid box. The digit-only key filter together with MaxLength 8 and 6 keeps
        /// typed baud rate and timeout values within int range.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            Label label1 = new Label();
            Label label2 = new Label();
            Label label3 = new Label();
            Label label4 = new Label();
            label5 = new Label();
            Button buttonCancel = new Button();
            buttonOK = new Button();
            comboBoxPort = new ComboBox();
            comboBoxBaudrate = new ComboBox();
            comboBoxParity = new ComboBox();
            comboBoxStopBits = new ComboBox();
            errorProvider = new ErrorProvider(components);
            comboBoxTimeout = new ComboBox();
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            //
            // label1
            //
            label1.AutoSize = true;
            label1.CausesValidation = false;
            label1.Location = new System.Drawing.Point(24, 31);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(35, 13);
            label1.TabIndex = 0;
            label1.Text = "Порт:";
            //
            // label2
            //
            label2.AutoSize = true;
            label2.CausesValidation = false;
            label2.Location = new System.Drawing.Point(24, 58);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(58, 13);
            label2.TabIndex = 2;
            label2.Text = "Скорость:";
            //
            // label3
            //
            label3.AutoSize = true;
            label3.CausesValidation = false;
            label3.Location = new System.Drawing.Point(24, 85);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(58, 13);
            label3.TabIndex = 4;
            label3.Text = "Контроль:";
            //
            // label4
            //
            label4.AutoSize = true;
            label4.CausesValidation = false;
            label4.Location = new System.Drawing.Point(24, 112);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(62, 13);
            label4.TabIndex = 6;
            label4.Text = "Стоп-биты:";
            //
            // buttonCancel
            //
            buttonCancel.CausesValidation = false;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(167, 185);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 11;
            buttonCancel.Text = "Отмена";
            buttonCancel.UseVisualStyleBackColor = true;
            //
            // label5
            //
            label5.AutoSize = true;
            label5.CausesValidation = false;
            label5.Location = new System.Drawing.Point(24, 139);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(79, 13);
            label5.TabIndex = 8;
            label5.Text = "Таймаут (мс.):";
            //
            // buttonOK
            //
            buttonOK.CausesValidation = false;
            buttonOK.Location = new System.Drawing.Point(86, 185);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 10;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click +=
                new EventHandler(buttonOK_Click);
            //
            // comboBoxPort
            //
            comboBoxPort.Location = new System.Drawing.Point(109, 28);
            comboBoxPort.Name = "comboBoxPort";
            comboBoxPort.Size = new System.Drawing.Size(111, 21);
            comboBoxPort.TabIndex = 1;
            comboBoxPort.DropDown +=
                new EventHandler(comboBoxPort_DropDown);
            comboBoxPort.Validating +=
                new CancelEventHandler(comboBoxPort_Validating);
            //
            // comboBoxBaudrate
            //
            comboBoxBaudrate.AutoCompleteMode = AutoCompleteMode.Append;
            comboBoxBaudrate.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBoxBaudrate.Items.AddRange(
                new object[] { "1200", "2400", "4800", "9600", "14400", "19200", "28800", "38400", "57600",
                "76800", "115200", "230400", "500000", "1000000" });
            comboBoxBaudrate.Location = new System.Drawing.Point(109, 55);
            comboBoxBaudrate.MaxLength = 8;
            comboBoxBaudrate.Name = "comboBoxBaudrate";
            comboBoxBaudrate.Size = new System.Drawing.Size(111, 21);
            comboBoxBaudrate.TabIndex = 3;
            comboBoxBaudrate.KeyPress +=
                new KeyPressEventHandler(comboBoxUInt_KeyPress);
            comboBoxBaudrate.Validating +=
                new CancelEventHandler(comboBoxBaudrate_Validating);
            //
            // comboBoxParity
            //
            comboBoxParity.AutoCompleteMode = AutoCompleteMode.Append;
            comboBoxParity.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBoxParity.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxParity.Location = new System.Drawing.Point(109, 82);
            comboBoxParity.Name = "comboBoxParity";
            comboBoxParity.Size = new System.Drawing.Size(111, 21);
            comboBoxParity.TabIndex = 5;
            comboBoxParity.Validating +=
                new CancelEventHandler(comboBoxParity_Validating);
            //
            // comboBoxStopBits
            //
            comboBoxStopBits.AutoCompleteMode = AutoCompleteMode.Append;
            comboBoxStopBits.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBoxStopBits.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxStopBits.Location = new System.Drawing.Point(109, 109);
            comboBoxStopBits.Name = "comboBoxStopBits";
            comboBoxStopBits.Size = new System.Drawing.Size(111, 21);
            comboBoxStopBits.TabIndex = 7;
            comboBoxStopBits.Validating +=
                new CancelEventHandler(comboBoxStopBits_Validating);
            //
            // errorProvider
            //
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            //
            // comboBoxTimeout
            //
            comboBoxTimeout.Items.AddRange(
                new object[] { "50", "100", "200", "300", "400", "500" });
            comboBoxTimeout.Location = new System.Drawing.Point(109, 136);
            comboBoxTimeout.MaxLength = 6;
            comboBoxTimeout.Name = "comboBoxTimeout";
            comboBoxTimeout.Size = new System.Drawing.Size(111, 21);
            comboBoxTimeout.TabIndex = 9;
            comboBoxTimeout.KeyPress +=
                new KeyPressEventHandler(comboBoxUInt_KeyPress);
            comboBoxTimeout.Validating +=
                new CancelEventHandler(comboBoxTimeout_Validating);
            //
            // ParametersForm
            //
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode =
                AutoScaleMode.Font;
            AutoValidate = AutoValidate.EnableAllowFocusChange;
            CancelButton = buttonCancel;
            CausesValidation = false;
            ClientSize = new System.Drawing.Size(254, 220);
            Controls.Add(label5);
            Controls.Add(comboBoxTimeout);
            Controls.Add(comboBoxStopBits);
            Controls.Add(comboBoxParity);
            Controls.Add(comboBoxBaudrate);
            Controls.Add(comboBoxPort);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            FormBorderStyle =
                FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ParametersForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition =
                FormStartPosition.CenterParent;
            Text = "Параметры";
            FormClosed +=
                new FormClosedEventHandler(ParametersForm_FormClosed);
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Each setter writes only to its control; the matching field changes when that control is
        /// next validated.
        /// </summary>
        public string PortName
        {
            get { return portName; }
            set { comboBoxPort.Text = value; }
        }

        public int Baudrate
        {
            get { return baudrate; }
            set { comboBoxBaudrate.Text = value.ToString(); }
        }

        public Parity Parity
        {
            get { return parity; }
            set { comboBoxParity.SelectedItem = value; }
        }

        public StopBits StopBits
        {
            get { return stopBits; }
            set { comboBoxStopBits.SelectedItem = value; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { comboBoxTimeout.Text = value.ToString(); }
        }

        /// <summary>
        /// Resets the controls and error marks but leaves the cached fields, so the getters keep
        /// returning the previously validated values.
        /// </summary>
        public void Clear()
        {
            comboBoxPort.Text = null;
            comboBoxBaudrate.Text = null;
            comboBoxParity.Text = null;
            comboBoxStopBits.Text = null;
            comboBoxTimeout.Text = null;

            errorProvider.Clear();
        }

        public void InitFrom(MeterHelper meterHelper)
        {
            // A missing helper or port is treated as nothing to show, leaving the dialog blank.
            if ((meterHelper == null) || (meterHelper.Port == null))
            {
                this.Clear();
            }
            else
            {
                PortName = meterHelper.Port.PortName;
                Baudrate = meterHelper.Port.BaudRate;
                Parity = meterHelper.Port.Parity;
                StopBits = meterHelper.Port.StopBits;
                Timeout = meterHelper.TimeoutMilliseconds;

                errorProvider.Clear();
            }
        }

        /// <summary>
        /// Writes the cached fields, not the control text, so the values come from the last
        /// validation, normally the one run by the OK press. A missing helper or port makes this do
        /// nothing.
        /// </summary>
        public void ApplyTo(MeterHelper meterHelper)
        {
            if ((meterHelper == null) || (meterHelper.Port == null))
            {
                return;
            }

            meterHelper.Port.PortName = portName;
            meterHelper.Port.BaudRate = baudrate;
            meterHelper.Port.Parity = parity;
            meterHelper.Port.StopBits = stopBits;
            meterHelper.TimeoutMilliseconds = timeout;
        }

        public ParametersForm()
        {
            InitializeComponent();
            // Parity and stop-bit lists hold enum values paired with display text; the validators
            // cast the selected item back to the enum.
            comboBoxParity.Items.AddRange(
                new DescriptedValue<Parity>[] {
                    new DescriptedValue<Parity>(Parity.None, "нет"),
                    new DescriptedValue<Parity>(Parity.Odd, "нечетность"),
                    new DescriptedValue<Parity>(Parity.Even, "четность")
                });
            comboBoxStopBits.Items.AddRange(
                new DescriptedValue<StopBits>[] {
                    new DescriptedValue<StopBits>(StopBits.One, "1"),
                    new DescriptedValue<StopBits>(StopBits.OnePointFive, "1.5"),
                    new DescriptedValue<StopBits>(StopBits.Two, "2")
                });
        }

        /// <summary>
        /// Checks the port list each time it opens but rebuilds it only when the count differs, or
        /// when any name at the same position differs from GetPortNames. For example, a list of
        /// COM1, COM3 is rebuilt when COM1, COM4 is found.
        /// </summary>
        private void comboBoxPort_DropDown(object sender, EventArgs e)
        {
            string[] portNames = SerialPort.GetPortNames();
            if (portNames.Length != comboBoxPort.Items.Count)
            {
                comboBoxPort.Items.Clear();
                comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
                return;
            }
            for (int i = 0; i < portNames.Length; i++)
            {
                if (portNames[i] != (string)comboBoxPort.Items[i])
                {
                    comboBoxPort.Items.Clear();
                    comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
                    return;
                }
            }
        }

        private void comboBoxUInt_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void comboBoxPort_Validating(object sender, CancelEventArgs e)
        {
            bool invalid;
            // The trimmed text is stored even when it is empty, and then it is marked invalid; for
            // example, "  " becomes "".
            if (comboBoxPort.Text == null)
            {
                invalid = true;
            }
            else
            {
                portName = comboBoxPort.Text.Trim();
                invalid = portName == string.Empty;
            }
            errorProvider.SetError(comboBoxPort,
                invalid ? "Некорректное значение." : null);
            e.Cancel |= invalid;
        }

        private void comboBoxBaudrate_Validating(object sender, CancelEventArgs e)
        {
            // Any text int.TryParse accepts is taken as is, so "9600" becomes 9600. On failure,
            // baudrate is overwritten with 0.
            bool invalid = !int.TryParse(comboBoxBaudrate.Text, out baudrate);
            errorProvider.SetError(comboBoxBaudrate,
                invalid ? "Некорректное значение." : null);
            e.Cancel |= invalid;
        }

        private void comboBoxParity_Validating(object sender, CancelEventArgs e)
        {
            // SelectedIndex is -1 when no item is chosen, and in that case the cached parity keeps
            // its old value.
            bool invalid = comboBoxParity.SelectedIndex < 0;
            if (!invalid)
            {
                parity = (Parity)(DescriptedValue<Parity>)comboBoxParity.SelectedItem;
            }
            errorProvider.SetError(comboBoxParity,
                invalid ? "Значение не выбрано." : null);
            e.Cancel |= invalid;
        }

        private void comboBoxStopBits_Validating(object sender, CancelEventArgs e)
        {
            bool invalid = comboBoxStopBits.SelectedIndex < 0;
            if (!invalid)
            {
                stopBits = (StopBits)(DescriptedValue<StopBits>)comboBoxStopBits.SelectedItem;
            }
            errorProvider.SetError(comboBoxStopBits,
                invalid ? "Значение не выбрано." : null);
            e.Cancel |= invalid;
        }

        private void comboBoxTimeout_Validating(object sender, CancelEventArgs e)
        {
            // Text such as "200" becomes 200; empty text fails and sets timeout to 0.
            bool invalid = !int.TryParse(comboBoxTimeout.Text, out timeout);
            errorProvider.SetError(comboBoxTimeout,
                invalid ? "Некорректное значение." : null);
            e.Cancel |= invalid;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // A cancel from any handler makes this return false; the |= in each handler keeps a
            // cancel that was set earlier.
            if (!ValidateChildren(ValidationConstraints.Enabled | ValidationConstraints.Visible |
                ValidationConstraints.ImmediateChildren))
            {
                AltMessageBox.ShowWarning(this, "Заданы некорректные данные.");
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Clearing the marks here means a reused dialog reopens without stale error icons.
        /// </summary>
        private void ParametersForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            errorProvider.Clear();
        }
    }
}
