/*
 * Modal dialog that asks for a one-byte device address. Keystrokes are limited to digits and
 * control keys. The Validating handler parses the text into the cached address field and rejects
 * anything outside 1..254. OK closes the dialog with DialogResult.OK only when ValidateChildren
 * passes. Callers set Address or call Clear before showing the dialog, and read Address after an
 * OK result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using MyLib;

namespace RmsMeterControlPanel
{
    public class DeviceAddressForm : Form
    {
        private byte address;
        private IContainer components;
        private ComboBox comboBoxAddress;
        private Button buttonOK;
        private ErrorProvider errorProvider;

        /// <summary>
        /// The getter returns the value cached by the last validation, not the current text. The
        /// setter only fills the text, so the getter reflects the new value only after validation
        /// runs.
        /// </summary>
        public byte Address
        {
            get { return address; }
            set { comboBoxAddress.Text = value.ToString(); }
        }

        public void Clear()
        {
            comboBoxAddress.Text = null;
            errorProvider.Clear();
        }

        public DeviceAddressForm()
        {
            InitializeComponent();
        }

        private void comboBoxAddress_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void comboBoxAddress_Validating(object sender, CancelEventArgs e)
        {
            // TryParse fails on empty text or on values above 255, such as "300", and then leaves
            // address at 0. "0" and "255" parse but are rejected on the next line.
            bool invalid = !byte.TryParse(comboBoxAddress.Text, out address);
            invalid |= (address == 0) || (address == 255);
            errorProvider.SetError(comboBoxAddress,
                invalid ? "Некорректное значение." : null);
            e.Cancel |= invalid;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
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

        private void DeviceAddressForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            errorProvider.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Label label1 = new Label();
            Button buttonCancel = new Button();
            comboBoxAddress = new ComboBox();
            buttonOK = new Button();
            errorProvider = new ErrorProvider(components);
            ((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
            SuspendLayout();
            //
            // label1
            //
            label1.AutoSize = true;
            label1.CausesValidation = false;
            label1.Location = new System.Drawing.Point(18, 30);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(41, 13);
            label1.TabIndex = 0;
            label1.Text = "Адрес:";
            //
            // buttonCancel
            //
            buttonCancel.CausesValidation = false;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(93, 72);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Отмена";
            buttonCancel.UseVisualStyleBackColor = true;
            //
            // comboBoxAddress
            //
            comboBoxAddress.Items.AddRange(new object[] {
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            comboBoxAddress.Location = new System.Drawing.Point(65, 27);
            comboBoxAddress.Name = "comboBoxAddress";
            comboBoxAddress.Size = new System.Drawing.Size(85, 21);
            comboBoxAddress.TabIndex = 1;
            comboBoxAddress.KeyPress += new KeyPressEventHandler(comboBoxAddress_KeyPress);
            comboBoxAddress.Validating += new CancelEventHandler(comboBoxAddress_Validating);
            //
            // buttonOK
            //
            buttonOK.CausesValidation = false;
            buttonOK.Location = new System.Drawing.Point(12, 72);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(buttonOK_Click);
            //
            // errorProvider
            //
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            //
            // DeviceAddressForm
            //
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            CausesValidation = false;
            ClientSize = new System.Drawing.Size(179, 108);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(comboBoxAddress);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DeviceAddressForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Адрес устройства";
            FormClosed += new FormClosedEventHandler(DeviceAddressForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
