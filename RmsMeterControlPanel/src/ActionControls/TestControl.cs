/*
 * Runs a live test page for the meter. Begin opens the device link and reads the configuration
 * page. It then attaches a reply handler and starts a timer that polls the device for a status
 * record. Each matching reply holds a frequency and a main reading. The reading is converted to
 * the unit chosen in the scale box, shown in the labels and appended to two oscillograms in a
 * creeping view. The check boxes decide which oscillograms the view draws, and the axis assignment
 * is rebuilt whenever that set or the priority choice changes.
 */
#region Using directives
using LanvaDor;
using LanvaDor.RmsConverter;
using MyLib;
using MyLib.Plots;
using MyLib.SerialIO;
using MyLib.SerialIO.ModbusRtu;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
#endregion

namespace RmsMeterControlPanel.ActionControls
{
	public class TestControl : ActionControl
	{
		#region Designer fields

		private System.ComponentModel.IContainer components;
		private MyLib.Plots.CreepingOscView oscView;
		private System.Windows.Forms.CheckBox checkBoxRms;
		private System.Windows.Forms.CheckBox checkBoxFreq;
		private System.Windows.Forms.Label labelRms;
		private System.Windows.Forms.Label labelFreq;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxScale;
		private System.Windows.Forms.Timer timerReader;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxPriority;

		#endregion

		#region Properties

		public override string ActionName { get { return "Тестирование"; } }

		#endregion

		#region Private datafields

		/// <summary>
		/// Holds the device's configuration page once Begin has loaded it. Its nominal input and
		/// output values drive the unit conversion, and its Length sets how many bytes Begin reads.
		/// </summary>
		private RmsConverterConfigPage config = new RmsConverterConfigPage();
		/// <summary>
		/// Both oscillograms live as long as the control. The check boxes only add them to or
		/// remove them from the view, and the reply handler appends to both lists regardless, so a
		/// hidden plot keeps collecting values.
		/// </summary>
		private Oscillogram oscRms = new Oscillogram { Scale = new ScaleInfo(), Values = new List<float>() };
		private Oscillogram oscFreq = new Oscillogram { Scale = new ScaleInfo(), Values = new List<float>() };
		/// <summary>
		/// Mirrors comboBoxScale: 0 is real, 1 is percent, 2 is custom. The starting -1 falls into
		/// the real branch of the handler, and the constructor overwrites it when it selects index
		/// 0.
		/// </summary>
		private int scaleIndex = -1;

		#endregion

		public TestControl()
		{
			InitializeComponent();
			oscRms.Pen = Pens.LimeGreen;
			oscFreq.Pen = Pens.DodgerBlue;
			// The vertical grid gets its own scale, not tied to either oscillogram, so it stays
			// the same when plots are added or removed.
			oscView.VerticalGridScale = new ScaleInfo();
			oscView.VerticalGridScale.CalcFixedGrid(9);
			// Setting these indexes and the check box fires their change handlers. As a result
			// scaleIndex becomes 0 and the main-reading plot is added to the view with its axes
			// assigned before the page is shown.
			comboBoxScale.SelectedIndex = 0;
			comboBoxPriority.SelectedIndex = 0;
			checkBoxRms.Checked = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.oscView = new MyLib.Plots.CreepingOscView();
			this.checkBoxRms = new System.Windows.Forms.CheckBox();
			this.checkBoxFreq = new System.Windows.Forms.CheckBox();
			this.labelRms = new System.Windows.Forms.Label();
			this.labelFreq = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxScale = new System.Windows.Forms.ComboBox();
			this.timerReader = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxPriority = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// oscView
			// 
			this.oscView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.oscView.AxesVisible = false;
			this.oscView.BackColor = System.Drawing.Color.Black;
			this.oscView.CausesValidation = false;
			this.oscView.DragScale = null;
			this.oscView.HorizontalGridScale = null;
			this.oscView.LeftScale = null;
			this.oscView.Location = new System.Drawing.Point(3, 57);
			this.oscView.MouseSensibility = 5;
			this.oscView.Name = "oscView";
			this.oscView.OscillogramPadding = 0.1F;
			this.oscView.OscillogramPaddingSpread = 0.05F;
			this.oscView.Padding = new System.Windows.Forms.Padding(15, 10, 15, 10);
			this.oscView.RightScale = null;
			this.oscView.ScaleMarkLength = 0F;
			this.oscView.ScaleTextMargin = 0F;
			this.oscView.Size = new System.Drawing.Size(443, 197);
			this.oscView.SplitterWidth = 5F;
			this.oscView.TabIndex = 0;
			this.oscView.TabStop = false;
			this.oscView.Text = "oscView";
			this.oscView.TickLength = 5F;
			this.oscView.VerticalGridScale = null;
			// 
			// checkBoxRms
			// 
			this.checkBoxRms.AutoSize = true;
			this.checkBoxRms.Location = new System.Drawing.Point(3, 3);
			this.checkBoxRms.Name = "checkBoxRms";
			this.checkBoxRms.Size = new System.Drawing.Size(99, 17);
			this.checkBoxRms.TabIndex = 1;
			this.checkBoxRms.Text = "Осн. величина";
			this.checkBoxRms.UseVisualStyleBackColor = true;
			this.checkBoxRms.CheckedChanged += new System.EventHandler(this.checkBoxRms_CheckedChanged);
			// 
			// checkBoxFreq
			// 
			this.checkBoxFreq.AutoSize = true;
			this.checkBoxFreq.Location = new System.Drawing.Point(135, 3);
			this.checkBoxFreq.Name = "checkBoxFreq";
			this.checkBoxFreq.Size = new System.Drawing.Size(68, 17);
			this.checkBoxFreq.TabIndex = 2;
			this.checkBoxFreq.Text = "Частота";
			this.checkBoxFreq.UseVisualStyleBackColor = true;
			this.checkBoxFreq.CheckedChanged += new System.EventHandler(this.checkBoxFreq_CheckedChanged);
			// 
			// labelRms
			// 
			this.labelRms.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelRms.Location = new System.Drawing.Point(-1, 23);
			this.labelRms.Name = "labelRms";
			this.labelRms.Size = new System.Drawing.Size(108, 22);
			this.labelRms.TabIndex = 3;
			this.labelRms.Text = "Н/Д";
			this.labelRms.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelFreq
			// 
			this.labelFreq.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelFreq.Location = new System.Drawing.Point(131, 23);
			this.labelFreq.Name = "labelFreq";
			this.labelFreq.Size = new System.Drawing.Size(108, 22);
			this.labelFreq.TabIndex = 4;
			this.labelFreq.Text = "Н/Д";
			this.labelFreq.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(276, 6);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(43, 13);
			this.label3.TabIndex = 5;
			this.label3.Text = "Шкала:";
			// 
			// comboBoxScale
			// 
			this.comboBoxScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxScale.Items.AddRange(new object[] {
            "реальная",
            "процентная",
            "заказная"});
			this.comboBoxScale.Location = new System.Drawing.Point(325, 3);
			this.comboBoxScale.Name = "comboBoxScale";
			this.comboBoxScale.Size = new System.Drawing.Size(121, 21);
			this.comboBoxScale.TabIndex = 6;
			this.comboBoxScale.SelectedIndexChanged += new System.EventHandler(this.comboBoxScale_SelectedIndexChanged);
			// 
			// timerReader
			// 
			this.timerReader.Tick += new System.EventHandler(this.timerReader_Tick);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(255, 33);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Приоритет:";
			// 
			// comboBoxPriority
			// 
			this.comboBoxPriority.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPriority.FormattingEnabled = true;
			this.comboBoxPriority.Items.AddRange(new object[] {
            "осн. величина",
            "частота"});
			this.comboBoxPriority.Location = new System.Drawing.Point(325, 30);
			this.comboBoxPriority.Name = "comboBoxPriority";
			this.comboBoxPriority.Size = new System.Drawing.Size(121, 21);
			this.comboBoxPriority.TabIndex = 8;
			this.comboBoxPriority.SelectedIndexChanged += new System.EventHandler(this.comboBoxPriority_SelectedIndexChanged);
			// 
			// TestControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.comboBoxPriority);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBoxScale);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.labelFreq);
			this.Controls.Add(this.labelRms);
			this.Controls.Add(this.checkBoxFreq);
			this.Controls.Add(this.checkBoxRms);
			this.Controls.Add(this.oscView);
			this.Name = "TestControl";
			this.Size = new System.Drawing.Size(449, 257);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public override void Begin()
		{
			base.Begin();
			try
			{
				// If this fails, the handler is never attached and the timer never starts. End can
				// still run afterwards, because removing a handler that was never added does
				// nothing.
				MeterHelper.Open();
			}
			catch
			{
				SetStatus(StatusCategory.Error, "Ошибка связи с прибором");
				return;
			}
			// The configuration page is read in two requests, the first 144 bytes and then the
			// rest, and joined before parsing.
			byte[] buffer = MeterHelper.ReadPage(LanvaDor.Common.StandardPageNumbers.Config, 0, 144, false);
			// The second read asks for config.Length - 144 bytes, so the joined buffer is exactly
			// one page long for SetBytes.
			byte[] buffer2 = MeterHelper.ReadPage(LanvaDor.Common.StandardPageNumbers.Config, 144, config.Length - 144, false);
			if (buffer == null || buffer2 == null)
			{
				SetStatus(StatusCategory.Error, "Ошибка связи с прибором");
				return;
			}
			byte[] bytes = new byte[buffer.Length + buffer2.Length];
			buffer.CopyTo(bytes, 0);
			buffer2.CopyTo(bytes, buffer.Length);
			config.SetBytes(bytes, 0, bytes.Length);
			// Handlers are attached only after the configuration loads, because the scale
			// conversions read from it.
			MeterHelper.Received += MeterHelper_Received;
			// The designer sets no interval, so the timer polls at the Windows Forms default of
			// 100 ms.
			timerReader.Start();
		}

		public override bool End()
		{
			// Unsubscribing before closing keeps stray replies from updating a hidden page.
			MeterHelper.Received -= MeterHelper_Received;
			timerReader.Stop();
			MeterHelper.Close();
			// Returns whatever the base class decides about ending.
			return base.End();
		}

		/// <summary>
		/// Each accepted reply updates both labels once, adds one point to each oscillogram and
		/// advances the view.
		/// </summary>
		private void MeterHelper_Received(object sender, ReceivedEventArgs e)
		{
			if (e.Packet is ReadFileRecordResponse)
			{
				ReadFileRecordResponse response = (ReadFileRecordResponse)e.Packet;
				// Only a single four-register segment from this device carries the pair of floats;
				// other replies on the shared link are ignored.
				if (response.Address != MeterHelper.Address || response.Segments.Count != 1 || response.Segments[0].Count != 4)
					return;
				byte[] buffer = ModbusRtuTools.RegistersFileToBytes(response.Segments[0]);
				// The eight bytes hold frequency first, then the reading, each as a float.
				float freq = BitConverter.ToSingle(buffer, 0);
				float rms = BitConverter.ToSingle(buffer, 4);
				// A NaN reading means no valid measurement, so nothing is plotted and both labels
				// show no data.
				if (float.IsNaN(rms))
				{
					labelRms.Text = "Н/Д";
					labelFreq.Text = "Н/Д";
					return;
				}
				int intDigits;
				if (scaleIndex == 1)
				{
					// Percent scale treats the reading as a fraction of nominal, so 0.5 shows as
					// 50.000.
					rms *= 100;
					intDigits = 3;
				}
				else if (scaleIndex == 2)
				{
					// Custom scale maps the 0..1 relative reading linearly onto the nominal output
					// range; e.g. min -5, max 5, reading 0.75 gives 2.5.
					rms = config.NominalOutputMinValue + rms * (config.NominalOutputMaxValue - config.NominalOutputMinValue);
					float scaleValue = Math.Max(Math.Abs(config.NominalOutputMinValue), Math.Abs(config.NominalOutputMaxValue));
					// Digits before the point grow with the largest output magnitude so the label
					// keeps six digits in total; e.g. magnitude 250 gives format "000.000".
					intDigits = scaleValue < 10 ? 1 : scaleValue < 100 ? 2 : scaleValue < 1000 ? 3 : scaleValue < 10000 ? 4 : 5;
				}
				else
				{
					// Real scale multiplies the relative reading by the nominal input; nominal 5
					// and reading 0.2 give 1.0 with format "0.00000".
					rms *= config.NominalInputValue;
					float scaleValue = config.NominalInputValue;
					// Nominal 5 gives intDigits 1; 10000 or more gives 5, which leaves a single
					// fractional digit.
					intDigits = scaleValue < 10 ? 1 : scaleValue < 100 ? 2 : scaleValue < 1000 ? 3 : scaleValue < 10000 ? 4 : 5;
				}
				// A NaN frequency is plotted as 0 so the two value lists stay the same length.
				// Otherwise the value is multiplied by 50, so a raw 1.0 shows as 50.0000.
				if (float.IsNaN(freq))
					freq = 0;
				else
					freq *= 50;
				// The integer part has intDigits digits and the fraction 6 - intDigits, so intDigits
				// must stay within 1..6 or the format string breaks.
				labelRms.Text = rms.ToString(new string('0', intDigits) + "." + new string('0', 6 - intDigits));
				labelFreq.Text = freq.ToString("0.0000");
				oscRms.Values.Add(rms);
				oscFreq.Values.Add(freq);
				oscView.Tick();
			}
		}

		private void timerReader_Tick(object sender, EventArgs e)
		{
			ReadFileRecordRequest request = new ReadFileRecordRequest();
			request.Address = MeterHelper.Address;
			// Requests four registers matching the four the reply handler accepts.
			request.Segments.Add(new FileSegmentHeader(LanvaDor.Common.StandardPageNumbers.Status, 8, 4));
			MeterHelper.Send(request);
		}

		/// <summary>
		/// The scales are reassigned after every change, because the view's axes depend on how many
		/// plots are shown.
		/// </summary>
		private void checkBoxRms_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxRms.Checked)
				oscView.Oscillograms.Add(oscRms);
			else
				oscView.Oscillograms.Remove(oscRms);
			// Priority matters only when both plots are shown.
			comboBoxPriority.Enabled = oscView.Oscillograms.Count > 1;
			SetOscillogramScales();
		}

		private void checkBoxFreq_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxFreq.Checked)
				oscView.Oscillograms.Add(oscFreq);
			else
				oscView.Oscillograms.Remove(oscFreq);
			comboBoxPriority.Enabled = oscView.Oscillograms.Count > 1;
			SetOscillogramScales();
		}

		/// <summary>
		/// Chooses which oscillogram's scale drives each side of the view, based on how many plots
		/// are shown, and then ticks the view so it redraws with the new assignment.
		/// </summary>
		private void SetOscillogramScales()
		{
			if (oscView.Oscillograms.Count == 0)
			{
				oscView.LeftScale = null;
				oscView.RightScale = null;
				oscView.HorizontalGridScale = null;
				oscView.DragScale = null;
			}
			else if (oscView.Oscillograms.Count == 1)
			{
				// A single plot takes the right scale, the grid and dragging, whichever plot it
				// is, and the left side is left empty.
				Oscillogram osc = oscView.Oscillograms[0];
				oscView.LeftScale = null;
				oscView.RightScale = osc.Scale;
				oscView.HorizontalGridScale = osc.Scale;
				oscView.DragScale = osc.Scale;
			}
			else
			{
				// With both plots shown, the priority plot owns the right scale, grid and
				// dragging, the other gets the left scale.
				Oscillogram oscMain = oscRms;
				Oscillogram oscAlt = oscFreq;
				// Index 0 means the main reading has priority. Any other index hands priority to
				// the frequency plot.
				if (comboBoxPriority.SelectedIndex != 0)
				{
					oscMain = oscFreq;
					oscAlt = oscRms;
				}
				oscView.LeftScale = oscAlt.Scale;
				oscView.RightScale = oscMain.Scale;
				oscView.HorizontalGridScale = oscMain.Scale;
				oscView.DragScale = oscMain.Scale;
			}
			oscView.Tick();
		}

		private void comboBoxPriority_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetOscillogramScales();
		}

		/// <summary>
		/// The reply handler reads the new scaleIndex on the next reply, so the first point in the
		/// new unit arrives with the next poll.
		/// </summary>
		private void comboBoxScale_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Changing units clears the plotted history so old and new units never share one plot.
			scaleIndex = comboBoxScale.SelectedIndex;
			labelRms.Text = "Н/Д";
			labelFreq.Text = "Н/Д";
			oscRms.Values.Clear();
			oscFreq.Values.Clear();
			oscView.Tick();
		}
	}
}
