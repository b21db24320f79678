/*
 * Runs two calibration procedures on a meter, each by reading and writing device pages through
 * MeterHelper. For input calibration, Begin loads the config page and puts the device into
 * calibration mode. Each Step sends a timed measurement command, and a timer polls the message
 * page until the device reports the result. End scales the collected points, fits a least-squares
 * polynomial, writes the config back and reads it again to verify. For analog outputs, four
 * buttons must be pressed in order: each drives a test fill factor and records the operator's
 * reading of the previous one, and End extends a line through the last two readings to the nominal
 * ends. Both procedures share the connection opened at their start, and every exit path closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MyLib;

namespace RmsMeterControlPanel.ActionControls
{
    /// <summary>
    /// The user control shown as one action of the control panel. The base class calls ActionName,
    /// Begin and End, and the buttons and the timer drive all the calibration work through their
    /// event handlers.
    /// </summary>
    public class CalibrationControl : ActionControl
    {
        /// <summary>
        /// Reference frequencies are divided by this, so 1.0 corresponds to 50 Hz.
        /// </summary>
        private const float nominalInputFreq = 50f;

        #region Form Controls

        /// <summary>
        /// Container created in InitializeComponent. The input-calibration timer is constructed
        /// with it, so disposing the container also disposes the timer.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Holds three pages: input calibration, analog-output calibration, and a discrete-output
        /// page that has no child controls.
        /// </summary>
        private TabControl tabControl;
        private TabPage tabPageInput;
        private TabPage tabPageAnalogOut;
        private TabPage tabPageDiscreteOut;

        /// <summary>
        /// The reference RMS value typed by the operator, in the device's physical units. It is
        /// divided by config.NominalInputValue before it is stored.
        /// </summary>
        private TextBox textBoxRms;
        /// <summary>
        /// The reference frequency typed by the operator, in hertz. It is divided by
        /// nominalInputFreq before it is stored.
        /// </summary>
        private TextBox textBoxFreq;
        private Label label2;
        private Label label1;
        private GroupBox groupBoxCalibStep;
        private Button buttonInputCalibStep;
        private GroupBox groupBox1;
        private Button buttonInputCalibCancel;
        private Button buttonInputCalibEnd;
        private Button buttonInputCalibBegin;
        private Label labelAnalogOut;
        /// <summary>
        /// Offers outputs "1" and "2". Its SelectedIndex (0 or 1) is sent as the output-number byte
        /// of every analog command and also indexes analogOutConfig.AnalogOuts.
        /// </summary>
        private ComboBox comboBoxAnalogOut;
        private GroupBox groupBox3;
        private Label label4;
        private TrackBar trackBar1;
        private Label label5;
        private TrackBar trackBar2;
        private Button buttonCancel;
        private GroupBox groupBox4;
        private Label labelStep4;
        private Label labelStep3;
        private Label labelStep2;
        private Label labelStep1;
        /// <summary>
        /// Each textBoxStepN holds the reading for the fill factor sent by the previous button. It
        /// is parsed by the next button: buttonStep2 through buttonStep4, and then buttonEnd for
        /// the fourth box.
        /// </summary>
        private TextBox textBoxStep4;
        private TextBox textBoxStep3;
        private TextBox textBoxStep2;
        private TextBox textBoxStep1;
        private Button buttonEnd;
        private Button buttonStep4;
        private Button buttonStep3;
        private Button buttonStep2;
        private Button buttonStep1;

        /// <summary>
        /// Polls the device while a step is running. Its interval is set to the step duration each
        /// time a step starts.
        /// </summary>
        private Timer timerInputCalib;

        /// <summary>
        /// An editable combo box, so its Text is parsed as the duration in seconds and any typed
        /// value within the allowed range is accepted.
        /// </summary>
        private ComboBox comboBoxDuration;
        private Label label10;

        private GroupBox groupBoxCalibProtocol;
        private TextBox textBoxProtocol;
        /// <summary>
        /// The current stage of input calibration. It starts as Stopped, the enum default, and
        /// every change is followed by EnableInputCalibControls.
        /// </summary>
        private InputCalibStatus inputCalibStatus;
        /// <summary>
        /// The config image used by input calibration. Begin fills it from the device, End changes
        /// only the normalization fields and writes it back. Its Length also sets the size of the
        /// second read part in both verification reads.
        /// </summary>
        private LanvaDor.RmsConverter.RmsConverterConfigPage config = new LanvaDor.RmsConverter.RmsConverterConfigPage();
        /// <summary>
        /// One entry per step that was started. The reference values are set when the step starts
        /// and the measured values when the timer sees it finished. The list is emptied whenever
        /// calibration is left.
        /// </summary>
        private List<InputCalibStep> inputCalibSteps = new List<InputCalibStep>();
        /// <summary>
        /// A separate config image for analog-output calibration. It is read in step 1 and written
        /// in End, so it does not touch the input-calibration image.
        /// </summary>
        private LanvaDor.RmsConverter.RmsConverterConfigPage analogOutConfig = new LanvaDor.RmsConverter.RmsConverterConfigPage();
        /// <summary>
        /// The first two entries are fixed test fill factors, 40% and 60% of full scale. The last
        /// two are computed in step 3 from the line through the first two.
        /// </summary>
        private double[] testFillFactors = new double[] { 0.4, 0.6, 0, 0 };
        /// <summary>
        /// The operator's readings. measuredOutputs[i] is the output value observed while
        /// testFillFactors[i] was applied.
        /// </summary>
        private double[] measuredOutputs = new double[4];

        private Label label3;
        private ComboBox comboBoxValue;

        /// <summary>
        /// Standard designer disposal: owned components are released only on explicit disposal,
        /// then the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and sets the initial enabled states. On the input tab, only Begin and
        /// the value selector are usable. On the analog tab, only Start (buttonStep1) is usable.
        /// The group with the track bars is created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageInput = new System.Windows.Forms.TabPage();
            this.groupBoxCalibProtocol = new System.Windows.Forms.GroupBox();
            this.textBoxProtocol = new System.Windows.Forms.TextBox();
            this.groupBoxCalibStep = new System.Windows.Forms.GroupBox();
            this.comboBoxDuration = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.buttonInputCalibStep = new System.Windows.Forms.Button();
            this.textBoxFreq = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxRms = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonInputCalibCancel = new System.Windows.Forms.Button();
            this.buttonInputCalibEnd = new System.Windows.Forms.Button();
            this.buttonInputCalibBegin = new System.Windows.Forms.Button();
            this.tabPageAnalogOut = new System.Windows.Forms.TabPage();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.labelStep4 = new System.Windows.Forms.Label();
            this.labelStep3 = new System.Windows.Forms.Label();
            this.labelStep2 = new System.Windows.Forms.Label();
            this.labelStep1 = new System.Windows.Forms.Label();
            this.textBoxStep4 = new System.Windows.Forms.TextBox();
            this.textBoxStep3 = new System.Windows.Forms.TextBox();
            this.textBoxStep2 = new System.Windows.Forms.TextBox();
            this.textBoxStep1 = new System.Windows.Forms.TextBox();
            this.buttonEnd = new System.Windows.Forms.Button();
            this.buttonStep4 = new System.Windows.Forms.Button();
            this.buttonStep3 = new System.Windows.Forms.Button();
            this.buttonStep2 = new System.Windows.Forms.Button();
            this.buttonStep1 = new System.Windows.Forms.Button();
            this.comboBoxAnalogOut = new System.Windows.Forms.ComboBox();
            this.labelAnalogOut = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.trackBar2 = new System.Windows.Forms.TrackBar();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.tabPageDiscreteOut = new System.Windows.Forms.TabPage();
            this.timerInputCalib = new System.Windows.Forms.Timer(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxValue = new System.Windows.Forms.ComboBox();
            this.tabControl.SuspendLayout();
            this.tabPageInput.SuspendLayout();
            this.groupBoxCalibProtocol.SuspendLayout();
            this.groupBoxCalibStep.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPageAnalogOut.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageInput);
            this.tabControl.Controls.Add(this.tabPageAnalogOut);
            this.tabControl.Controls.Add(this.tabPageDiscreteOut);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(526, 370);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageInput
            // 
            this.tabPageInput.Controls.Add(this.groupBoxCalibProtocol);
            this.tabPageInput.Controls.Add(this.groupBoxCalibStep);
            this.tabPageInput.Controls.Add(this.groupBox1);
            this.tabPageInput.Location = new System.Drawing.Point(4, 22);
            this.tabPageInput.Name = "tabPageInput";
            this.tabPageInput.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageInput.Size = new System.Drawing.Size(518, 344);
            this.tabPageInput.TabIndex = 0;
            this.tabPageInput.Text = "Калибровка входного каскада";
            this.tabPageInput.UseVisualStyleBackColor = true;
            // 
            // groupBoxCalibProtocol
            // 
            this.groupBoxCalibProtocol.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.groupBoxCalibProtocol.Controls.Add(this.textBoxProtocol);
            this.groupBoxCalibProtocol.Enabled = false;
            this.groupBoxCalibProtocol.Location = new System.Drawing.Point(6, 167);
            this.groupBoxCalibProtocol.Name = "groupBoxCalibProtocol";
            this.groupBoxCalibProtocol.Size = new System.Drawing.Size(506, 171);
            this.groupBoxCalibProtocol.TabIndex = 6;
            this.groupBoxCalibProtocol.TabStop = false;
            this.groupBoxCalibProtocol.Text = "Протокол калибровки";
            // 
            // textBoxProtocol
            // 
            this.textBoxProtocol.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.textBoxProtocol.Location = new System.Drawing.Point(6, 19);
            this.textBoxProtocol.Multiline = true;
            this.textBoxProtocol.Name = "textBoxProtocol";
            this.textBoxProtocol.ReadOnly = true;
            this.textBoxProtocol.ScrollBars = ScrollBars.Both;
            this.textBoxProtocol.Size = new System.Drawing.Size(494, 146);
            this.textBoxProtocol.TabIndex = 0;
            this.textBoxProtocol.WordWrap = false;
            // 
            // groupBoxCalibStep
            // 
            this.groupBoxCalibStep.Controls.Add(this.comboBoxDuration);
            this.groupBoxCalibStep.Controls.Add(this.label10);
            this.groupBoxCalibStep.Controls.Add(this.buttonInputCalibStep);
            this.groupBoxCalibStep.Controls.Add(this.textBoxFreq);
            this.groupBoxCalibStep.Controls.Add(this.label1);
            this.groupBoxCalibStep.Controls.Add(this.label2);
            this.groupBoxCalibStep.Controls.Add(this.textBoxRms);
            this.groupBoxCalibStep.Enabled = false;
            this.groupBoxCalibStep.Location = new System.Drawing.Point(6, 61);
            this.groupBoxCalibStep.Name = "groupBoxCalibStep";
            this.groupBoxCalibStep.Size = new System.Drawing.Size(250, 100);
            this.groupBoxCalibStep.TabIndex = 5;
            this.groupBoxCalibStep.TabStop = false;
            this.groupBoxCalibStep.Text = "Калибровка";
            // 
            // comboBoxDuration
            // 
            this.comboBoxDuration.Items.AddRange(new object[] {
            "0.5",
            "1",
            "2",
            "3",
            "5",
            "20",
            "60"});
            this.comboBoxDuration.Location = new System.Drawing.Point(107, 71);
            this.comboBoxDuration.Name = "comboBoxDuration";
            this.comboBoxDuration.Size = new System.Drawing.Size(75, 21);
            this.comboBoxDuration.TabIndex = 4;
            this.comboBoxDuration.Text = "1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 74);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(95, 13);
            this.label10.TabIndex = 3;
            this.label10.Text = "Длительность, с:";
            // 
            // buttonInputCalibStep
            // 
            this.buttonInputCalibStep.Location = new System.Drawing.Point(188, 19);
            this.buttonInputCalibStep.Name = "buttonInputCalibStep";
            this.buttonInputCalibStep.Size = new System.Drawing.Size(55, 73);
            this.buttonInputCalibStep.TabIndex = 2;
            this.buttonInputCalibStep.Text = "Шаг";
            this.buttonInputCalibStep.UseVisualStyleBackColor = true;
            this.buttonInputCalibStep.Click += new System.EventHandler(this.buttonInputCalibStep_Click);
            // 
            // textBoxFreq
            // 
            this.textBoxFreq.Location = new System.Drawing.Point(107, 19);
            this.textBoxFreq.Name = "textBoxFreq";
            this.textBoxFreq.Size = new System.Drawing.Size(75, 20);
            this.textBoxFreq.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Частота, Гц:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Вход¹ :";
            // 
            // textBoxRms
            // 
            this.textBoxRms.Location = new System.Drawing.Point(107, 45);
            this.textBoxRms.Name = "textBoxRms";
            this.textBoxRms.Size = new System.Drawing.Size(75, 20);
            this.textBoxRms.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBoxValue);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.buttonInputCalibCancel);
            this.groupBox1.Controls.Add(this.buttonInputCalibEnd);
            this.groupBox1.Controls.Add(this.buttonInputCalibBegin);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(422, 49);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Общее управление";
            // 
            // buttonInputCalibCancel
            // 
            this.buttonInputCalibCancel.Enabled = false;
            this.buttonInputCalibCancel.Location = new System.Drawing.Point(168, 19);
            this.buttonInputCalibCancel.Name = "buttonInputCalibCancel";
            this.buttonInputCalibCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonInputCalibCancel.TabIndex = 2;
            this.buttonInputCalibCancel.Text = "Отмена";
            this.buttonInputCalibCancel.UseVisualStyleBackColor = true;
            this.buttonInputCalibCancel.Click += new System.EventHandler(this.buttonInputCalibCancel_Click);
            // 
            // buttonInputCalibEnd
            // 
            this.buttonInputCalibEnd.Enabled = false;
            this.buttonInputCalibEnd.Location = new System.Drawing.Point(87, 19);
            this.buttonInputCalibEnd.Name = "buttonInputCalibEnd";
            this.buttonInputCalibEnd.Size = new System.Drawing.Size(75, 23);
            this.buttonInputCalibEnd.TabIndex = 1;
            this.buttonInputCalibEnd.Text = "Конец";
            this.buttonInputCalibEnd.UseVisualStyleBackColor = true;
            this.buttonInputCalibEnd.Click += new System.EventHandler(this.buttonInputCalibEnd_Click);
            // 
            // buttonInputCalibBegin
            // 
            this.buttonInputCalibBegin.Location = new System.Drawing.Point(6, 19);
            this.buttonInputCalibBegin.Name = "buttonInputCalibBegin";
            this.buttonInputCalibBegin.Size = new System.Drawing.Size(75, 23);
            this.buttonInputCalibBegin.TabIndex = 0;
            this.buttonInputCalibBegin.Text = "Начало";
            this.buttonInputCalibBegin.UseVisualStyleBackColor = true;
            this.buttonInputCalibBegin.Click += new System.EventHandler(this.buttonInputCalibBegin_Click);
            // 
            // tabPageAnalogOut
            // 
            this.tabPageAnalogOut.Controls.Add(this.buttonCancel);
            this.tabPageAnalogOut.Controls.Add(this.groupBox4);
            this.tabPageAnalogOut.Controls.Add(this.comboBoxAnalogOut);
            this.tabPageAnalogOut.Controls.Add(this.labelAnalogOut);
            this.tabPageAnalogOut.Controls.Add(this.groupBox3);
            this.tabPageAnalogOut.Location = new System.Drawing.Point(4, 22);
            this.tabPageAnalogOut.Name = "tabPageAnalogOut";
            this.tabPageAnalogOut.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAnalogOut.Size = new System.Drawing.Size(518, 344);
            this.tabPageAnalogOut.TabIndex = 1;
            this.tabPageAnalogOut.Text = "Калибровка аналоговых выходов";
            this.tabPageAnalogOut.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Enabled = false;
            this.buttonCancel.Location = new System.Drawing.Point(243, 191);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.labelStep4);
            this.groupBox4.Controls.Add(this.labelStep3);
            this.groupBox4.Controls.Add(this.labelStep2);
            this.groupBox4.Controls.Add(this.labelStep1);
            this.groupBox4.Controls.Add(this.textBoxStep4);
            this.groupBox4.Controls.Add(this.textBoxStep3);
            this.groupBox4.Controls.Add(this.textBoxStep2);
            this.groupBox4.Controls.Add(this.textBoxStep1);
            this.groupBox4.Controls.Add(this.buttonEnd);
            this.groupBox4.Controls.Add(this.buttonStep4);
            this.groupBox4.Controls.Add(this.buttonStep3);
            this.groupBox4.Controls.Add(this.buttonStep2);
            this.groupBox4.Controls.Add(this.buttonStep1);
            this.groupBox4.Location = new System.Drawing.Point(121, 6);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(197, 179);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Калибровка";
            // 
            // labelStep4
            // 
            this.labelStep4.AutoSize = true;
            this.labelStep4.Enabled = false;
            this.labelStep4.Location = new System.Drawing.Point(6, 141);
            this.labelStep4.Name = "labelStep4";
            this.labelStep4.Size = new System.Drawing.Size(39, 13);
            this.labelStep4.TabIndex = 2;
            this.labelStep4.Text = "Шаг 4:";
            // 
            // labelStep3
            // 
            this.labelStep3.AutoSize = true;
            this.labelStep3.Enabled = false;
            this.labelStep3.Location = new System.Drawing.Point(6, 112);
            this.labelStep3.Name = "labelStep3";
            this.labelStep3.Size = new System.Drawing.Size(39, 13);
            this.labelStep3.TabIndex = 2;
            this.labelStep3.Text = "Шаг 3:";
            // 
            // labelStep2
            // 
            this.labelStep2.AutoSize = true;
            this.labelStep2.Enabled = false;
            this.labelStep2.Location = new System.Drawing.Point(6, 83);
            this.labelStep2.Name = "labelStep2";
            this.labelStep2.Size = new System.Drawing.Size(39, 13);
            this.labelStep2.TabIndex = 2;
            this.labelStep2.Text = "Шаг 2:";
            // 
            // labelStep1
            // 
            this.labelStep1.AutoSize = true;
            this.labelStep1.Enabled = false;
            this.labelStep1.Location = new System.Drawing.Point(6, 53);
            this.labelStep1.Name = "labelStep1";
            this.labelStep1.Size = new System.Drawing.Size(39, 13);
            this.labelStep1.TabIndex = 2;
            this.labelStep1.Text = "Шаг 1:";
            // 
            // textBoxStep4
            // 
            this.textBoxStep4.Enabled = false;
            this.textBoxStep4.Location = new System.Drawing.Point(50, 137);
            this.textBoxStep4.Name = "textBoxStep4";
            this.textBoxStep4.Size = new System.Drawing.Size(55, 20);
            this.textBoxStep4.TabIndex = 7;
            // 
            // textBoxStep3
            // 
            this.textBoxStep3.Enabled = false;
            this.textBoxStep3.Location = new System.Drawing.Point(50, 108);
            this.textBoxStep3.Name = "textBoxStep3";
            this.textBoxStep3.Size = new System.Drawing.Size(55, 20);
            this.textBoxStep3.TabIndex = 5;
            // 
            // textBoxStep2
            // 
            this.textBoxStep2.Enabled = false;
            this.textBoxStep2.Location = new System.Drawing.Point(50, 79);
            this.textBoxStep2.Name = "textBoxStep2";
            this.textBoxStep2.Size = new System.Drawing.Size(55, 20);
            this.textBoxStep2.TabIndex = 3;
            // 
            // textBoxStep1
            // 
            this.textBoxStep1.Enabled = false;
            this.textBoxStep1.Location = new System.Drawing.Point(50, 49);
            this.textBoxStep1.Name = "textBoxStep1";
            this.textBoxStep1.Size = new System.Drawing.Size(55, 20);
            this.textBoxStep1.TabIndex = 1;
            // 
            // buttonEnd
            // 
            this.buttonEnd.Enabled = false;
            this.buttonEnd.Location = new System.Drawing.Point(111, 135);
            this.buttonEnd.Name = "buttonEnd";
            this.buttonEnd.Size = new System.Drawing.Size(75, 23);
            this.buttonEnd.TabIndex = 8;
            this.buttonEnd.Text = ReadyStatusString;
            this.buttonEnd.UseVisualStyleBackColor = true;
            this.buttonEnd.Click += new System.EventHandler(this.buttonEnd_Click);
            // 
            // buttonStep4
            // 
            this.buttonStep4.Enabled = false;
            this.buttonStep4.Location = new System.Drawing.Point(111, 106);
            this.buttonStep4.Name = "buttonStep4";
            this.buttonStep4.Size = new System.Drawing.Size(75, 23);
            this.buttonStep4.TabIndex = 6;
            this.buttonStep4.Text = "Далее";
            this.buttonStep4.UseVisualStyleBackColor = true;
            this.buttonStep4.Click += new System.EventHandler(this.buttonStep4_Click);
            // 
            // buttonStep3
            // 
            this.buttonStep3.Enabled = false;
            this.buttonStep3.Location = new System.Drawing.Point(111, 77);
            this.buttonStep3.Name = "buttonStep3";
            this.buttonStep3.Size = new System.Drawing.Size(75, 23);
            this.buttonStep3.TabIndex = 4;
            this.buttonStep3.Text = "Далее";
            this.buttonStep3.UseVisualStyleBackColor = true;
            this.buttonStep3.Click += new System.EventHandler(this.buttonStep3_Click);
            // 
            // buttonStep2
            // 
            this.buttonStep2.Enabled = false;
            this.buttonStep2.Location = new System.Drawing.Point(111, 48);
            this.buttonStep2.Name = "buttonStep2";
            this.buttonStep2.Size = new System.Drawing.Size(75, 23);
            this.buttonStep2.TabIndex = 2;
            this.buttonStep2.Text = "Далее";
            this.buttonStep2.UseVisualStyleBackColor = true;
            this.buttonStep2.Click += new System.EventHandler(this.buttonStep2_Click);
            // 
            // buttonStep1
            // 
            this.buttonStep1.Location = new System.Drawing.Point(111, 19);
            this.buttonStep1.Name = "buttonStep1";
            this.buttonStep1.Size = new System.Drawing.Size(75, 23);
            this.buttonStep1.TabIndex = 0;
            this.buttonStep1.Text = "Старт";
            this.buttonStep1.UseVisualStyleBackColor = true;
            this.buttonStep1.Click += new System.EventHandler(this.buttonStep1_Click);
            // 
            // comboBoxAnalogOut
            // 
            this.comboBoxAnalogOut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalogOut.FormattingEnabled = true;
            this.comboBoxAnalogOut.Items.AddRange(new object[] {
            "1",
            "2"});
            this.comboBoxAnalogOut.Location = new System.Drawing.Point(54, 6);
            this.comboBoxAnalogOut.Name = "comboBoxAnalogOut";
            this.comboBoxAnalogOut.Size = new System.Drawing.Size(61, 21);
            this.comboBoxAnalogOut.TabIndex = 0;
            // 
            // labelAnalogOut
            // 
            this.labelAnalogOut.AutoSize = true;
            this.labelAnalogOut.Location = new System.Drawing.Point(6, 9);
            this.labelAnalogOut.Name = "labelAnalogOut";
            this.labelAnalogOut.Size = new System.Drawing.Size(42, 13);
            this.labelAnalogOut.TabIndex = 0;
            this.labelAnalogOut.Text = "Выход:";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.trackBar2);
            this.groupBox3.Controls.Add(this.trackBar1);
            this.groupBox3.Location = new System.Drawing.Point(6, 33);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(109, 152);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Начальные точки";
            this.groupBox3.Visible = false;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(57, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(45, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "60%";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 25);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "40%";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // trackBar2
            // 
            this.trackBar2.LargeChange = 10;
            this.trackBar2.Location = new System.Drawing.Point(57, 41);
            this.trackBar2.Maximum = 100;
            this.trackBar2.Name = "trackBar2";
            this.trackBar2.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackBar2.Size = new System.Drawing.Size(45, 104);
            this.trackBar2.TabIndex = 1;
            this.trackBar2.TickFrequency = 10;
            this.trackBar2.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackBar2.Value = 60;
            // 
            // trackBar1
            // 
            this.trackBar1.LargeChange = 10;
            this.trackBar1.Location = new System.Drawing.Point(6, 41);
            this.trackBar1.Maximum = 100;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackBar1.Size = new System.Drawing.Size(45, 104);
            this.trackBar1.TabIndex = 0;
            this.trackBar1.TickFrequency = 10;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackBar1.Value = 40;
            // 
            // tabPageDiscreteOut
            // 
            this.tabPageDiscreteOut.Location = new System.Drawing.Point(4, 22);
            this.tabPageDiscreteOut.Name = "tabPageDiscreteOut";
            this.tabPageDiscreteOut.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDiscreteOut.Size = new System.Drawing.Size(518, 344);
            this.tabPageDiscreteOut.TabIndex = 2;
            this.tabPageDiscreteOut.Text = "Проверка дискретных выходов";
            this.tabPageDiscreteOut.UseVisualStyleBackColor = true;
            // 
            // timerInputCalib
            // 
            this.timerInputCalib.Tick += new System.EventHandler(this.timerInputCalib_Tick);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(259, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Величина:";
            // 
            // comboBoxValue
            // 
            this.comboBoxValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxValue.FormattingEnabled = true;
            this.comboBoxValue.Items.AddRange(new object[] {
            "основная",
            "частота"});
            this.comboBoxValue.Location = new System.Drawing.Point(323, 21);
            this.comboBoxValue.Name = "comboBoxValue";
            this.comboBoxValue.Size = new System.Drawing.Size(92, 21);
            this.comboBoxValue.TabIndex = 4;
            // 
            // CalibrationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "CalibrationControl";
            this.Size = new System.Drawing.Size(526, 370);
            this.tabControl.ResumeLayout(false);
            this.tabPageInput.ResumeLayout(false);
            this.groupBoxCalibProtocol.ResumeLayout(false);
            this.groupBoxCalibProtocol.PerformLayout();
            this.groupBoxCalibStep.ResumeLayout(false);
            this.groupBoxCalibStep.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPageAnalogOut.ResumeLayout(false);
            this.tabPageAnalogOut.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        public CalibrationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The display name of this action, returned as a fixed string.
        /// </summary>
        public override string ActionName
        {
            get { return "Калибровка"; }
        }

        public override void Begin()
        {
            // The base setup runs before the combo-box selections are made.
            base.Begin();
            // The combo boxes start with no selection. Selecting index 0 here keeps SelectedIndex
            // from being -1 when it is used as the output index or value kind.
            comboBoxAnalogOut.SelectedIndex = 0;
            comboBoxValue.SelectedIndex = 0;
        }
        public override bool End()
        {
            // Returns the base result unchanged. Nothing calibration-specific happens here.
            return base.End();
        }

        #region Input Calibration
        /// <summary>
        /// Maps each calibration state to the controls available in it. During Progress the step
        /// parameters are locked until the timer sees a result. End is allowed only after at least
        /// one step has finished.
        /// </summary>
        private void EnableInputCalibControls()
        {
            // The enum has exactly these four values, so every state sets all six controls.
            switch (inputCalibStatus)
            {
                case InputCalibStatus.Stopped:
                    comboBoxValue.Enabled = true;
                    buttonInputCalibBegin.Enabled = true;
                    buttonInputCalibEnd.Enabled = false;
                    buttonInputCalibCancel.Enabled = false;
                    groupBoxCalibStep.Enabled = false;
                    groupBoxCalibProtocol.Enabled = false;
                    break;
                case InputCalibStatus.Begin:
                    comboBoxValue.Enabled = false;
                    buttonInputCalibBegin.Enabled = false;
                    buttonInputCalibEnd.Enabled = false;
                    buttonInputCalibCancel.Enabled = true;
                    groupBoxCalibStep.Enabled = true;
                    groupBoxCalibProtocol.Enabled = true;
                    break;
                case InputCalibStatus.Progress:
                    comboBoxValue.Enabled = false;
                    buttonInputCalibBegin.Enabled = false;
                    buttonInputCalibEnd.Enabled = false;
                    buttonInputCalibCancel.Enabled = true;
                    groupBoxCalibStep.Enabled = false;
                    groupBoxCalibProtocol.Enabled = true;
                    break;
                case InputCalibStatus.Step:
                    comboBoxValue.Enabled = false;
                    buttonInputCalibBegin.Enabled = false;
                    buttonInputCalibEnd.Enabled = true;
                    buttonInputCalibCancel.Enabled = true;
                    groupBoxCalibStep.Enabled = true;
                    groupBoxCalibProtocol.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// The values are the first byte of a Control page write. The input-calibration commands
        /// are in the 0x1x range and the analog-output commands in the 0x2x range.
        /// </summary>
        private enum ControlPageIdentifier { InputCalibrationEnter = 0x10, InputCalibrationStart, InputCalibrationLeave, AnalogOutSetTestState = 0x20, AnalogOutSetNormalMode }

        /// <summary>
        /// Pages of the device used by the calibration: the config, the control commands and the
        /// calibration message (the status page).
        /// </summary>
        private enum PageIdentifier : ushort { Config = LanvaDor.Common.StandardPageNumbers.Config, Control = LanvaDor.Common.StandardPageNumbers.Control, Message = LanvaDor.Common.StandardPageNumbers.Status }

        /// <summary>
        /// Reference values are stored normalized: frequency over nominalInputFreq and RMS over
        /// NominalInputValue. Real values are stored as the device reported them, then multiplied
        /// by 2^shift in End before fitting. Offset is used only to average the zero offset.
        /// </summary>
        private class InputCalibStep
        {
            public int Offset { get; set; }
            public double ReferenceFrequency { get; set; }
            public double ReferenceRms { get; set; }
            public double RealFrequency { get; set; }
            public double RealRms { get; set; }
        }

        /// <summary>
        /// Normal flow is Stopped → Begin → Progress → Step, then back to Progress for each further
        /// step. LeaveInputCalibration returns any state to Stopped.
        /// </summary>
        private enum InputCalibStatus { Stopped = 0, Begin, Progress, Step }

        /// <summary>
        /// Ends an input-calibration session. It sends the leave command without checking the
        /// result, closes the connection, and resets the state, the collected steps and the
        /// protocol text.
        /// </summary>
        private void LeaveInputCalibration()
        {
            byte[] bytes = new byte[] { (byte)ControlPageIdentifier.InputCalibrationLeave, 0x00 };
            MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false);
            MeterHelper.Close();

            inputCalibStatus = InputCalibStatus.Stopped;
            // Clearing here means a new session never reuses points from an earlier one.
            inputCalibSteps.Clear();

            EnableInputCalibControls();

            textBoxProtocol.Clear();
        }

        /// <summary>
        /// Opens the connection and loads the config before the device is switched into calibration
        /// mode. On any failure it closes the connection and the state stays Stopped.
        /// </summary>
        private void buttonInputCalibBegin_Click(object sender, EventArgs e)
        {
            SetStatus("Подготовка...", -1);
            // The connection stays open for the whole session and is closed only by
            // LeaveInputCalibration or by the failure paths below.
            MeterHelper.Open();

            // The config page is read in two parts: the first 144 bytes, then the rest. Writes and
            // verification use the same split.
            byte[] configBytes1 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 0, 144, false);//прочитали первую половину
            byte[] configBytes2 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 144, config.Length - 144, false);
            // If either part fails to read, preparation stops before anything is written to the
            // device.
            if (configBytes1 == null || configBytes2 == null)
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка при подготовке прибора", null);
                return;
            }
            // Joins the two parts into one buffer so SetBytes sees the full page in order.
            byte[] configBytes = new byte[configBytes1.Length + configBytes2.Length];
            configBytes1.CopyTo(configBytes, 0);
            configBytes2.CopyTo(configBytes, configBytes1.Length);
            try
            {
                // A parse failure here throws. The catch closes the connection, so the session
                // never starts with a partly loaded config.
                config.SetBytes(configBytes, 0, configBytes.Length);
            }
            catch
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка при подготовке прибора", null);
                return;
            }

            // Command 0x10 puts the device into input-calibration mode. 0x11 starts a step and
            // 0x12 leaves the mode; these match ControlPageIdentifier.
            byte[] bytes = new byte[] { (byte)ControlPageIdentifier.InputCalibrationEnter, 0x00 };
            if (MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false) == false)
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка при подготовке прибора", null);
                return;
            }

            // Only after the device accepted the enter command does the UI allow steps.
            inputCalibStatus = InputCalibStatus.Begin;
            EnableInputCalibControls();

            SetStatus(ReadyStatusString, null);
        }

        /// <summary>
        /// Starts one measurement step. It validates the operator's reference values and duration,
        /// sends the start command, records the normalized references and begins polling.
        /// </summary>
        private void buttonInputCalibStep_Click(object sender, EventArgs e)
        {
            double refFreq;
            double refRms;
            double duration;
            // A zero reference would make the normalized value 0, which cannot serve as the
            // divisor in the preshift.
            if (!Parse.ToDouble(textBoxFreq.Text, out refFreq) || refFreq == 0 ||
                !Parse.ToDouble(textBoxRms.Text, out refRms) || refRms == 0 ||
                !Parse.ToDouble(comboBoxDuration.Text, out duration) || duration < 0.001 || duration > 60f)
            {
                SetStatus(StatusCategory.Warning, "Параметры шага калибровки заданы неверно", null);
                return;
            }
            // Fractional milliseconds are truncated. For example, 1.0015 s gives 1001.
            int durationMs = (int)(duration * 1000);
            // The duration is sent in milliseconds as a little-endian 16-bit value after command
            // 0x11. The 60 s limit gives 60000, which still fits in 16 bits. For example, 0.5 s
            // gives 500, or bytes F4 01.
            byte[] bytes = new byte[] { (byte)ControlPageIdentifier.InputCalibrationStart, (byte)durationMs, (byte)(durationMs >> 8), 0x00 };
            // On failure no step is recorded and the state is not changed, so the operator can
            // retry the step.
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false))
            {
                SetStatus(StatusCategory.Error, "Ошибка при инициализации шага калибровки", null);
                return;
            }
            // Only the references are known now; the timer fills in the measured values later. For
            // example, 55 Hz is stored as 55 / 50 = 1.1.
            inputCalibSteps.Add(new InputCalibStep()
            {
                ReferenceFrequency = refFreq / nominalInputFreq,
                ReferenceRms = refRms / config.NominalInputValue
            });
            // Progress disables the step group, so a second step cannot be started while this one
            // is still measuring.
            inputCalibStatus = InputCalibStatus.Progress;
            EnableInputCalibControls();

            // The first poll happens only after the measurement window has elapsed. After that,
            // the timer keeps polling at the same interval while the device reports it is busy.
            timerInputCalib.Interval = durationMs;
            timerInputCalib.Start();

            SetStatus("Идет процесс калибровки...", -1);
        }

        /// <summary>
        /// Reads the first 16 bytes of the message page, which are enough to cover the status byte
        /// and the three result fields.
        /// </summary>
        private void timerInputCalib_Tick(object sender, EventArgs e)
        {
            byte[] result = MeterHelper.ReadPage((ushort)PageIdentifier.Message, 0, 16, false);

            // Byte 1 of the message page is the step state: 1 means still computing and 2 means
            // done. Anything else, or a failed read, aborts the whole calibration.
            if (result == null || (result[1] != 0x01 && result[1] != 0x02))
            {
                timerInputCalib.Stop();
                LeaveInputCalibration();
                SetStatus(StatusCategory.Error, "Ошибка на текущем шаге калибровки", null);
                return;
            }
            // Busy: leave the timer running and poll again on the next tick.
            if (result[1] == 1) return;//вычисления еще не закончены

            timerInputCalib.Stop();

            // The step being completed is always the one most recently added by the Step button.
            InputCalibStep currStep = inputCalibSteps.Last();
            // The result layout is an Int32 offset at byte 4, the measured frequency as a float at
            // byte 8, and the RMS as a float at byte 12.
            currStep.Offset = BitConverter.ToInt32(result, 4);
            currStep.RealFrequency = BitConverter.ToSingle(result, 8);
            currStep.RealRms = BitConverter.ToSingle(result, 12);

            // Step enables End, because at least one complete point now exists.
            inputCalibStatus = InputCalibStatus.Step;
            EnableInputCalibControls();

            // Converts the stored references back to physical units for the log. For example, a
            // stored 1.1 is shown as 55 Hz.
            textBoxProtocol.AppendText(string.Format("{0:0.######} ({1:0.######} Гц)",
                currStep.ReferenceRms * config.NominalInputValue, currStep.ReferenceFrequency * nominalInputFreq) + Environment.NewLine);

            SetStatus(StatusCategory.Info, "Шаг калибровки выполнен успешно", null);
        }

        /// <summary>
        /// The timer is stopped first so that a pending tick cannot poll after the session has been
        /// left.
        /// </summary>
        private void buttonInputCalibCancel_Click(object sender, EventArgs e)
        {
            timerInputCalib.Stop();
            LeaveInputCalibration();
            SetStatus("Процесс калибровки прерван пользователем", null);
        }

        /// <summary>
        /// Turns the collected points into calibration coefficients, writes the config back in its
        /// two parts, and verifies it by reading it again. Every path ends by leaving calibration
        /// mode.
        /// </summary>
        private void buttonInputCalibEnd_Click(object sender, EventArgs e)
        {
            // Index 0 calibrates the main quantity (RMS plus zero offset). Any other index
            // calibrates frequency only. Each branch changes only its own fields in the config.
            if (comboBoxValue.SelectedIndex == 0)
            {
                // The shift scales the measured values so the anchor step's measured-to-reference
                // ratio falls near 1. The points therefore reach the fit on a scale comparable to
                // the references.
                int ampShift = PreshiftRms();
                foreach (InputCalibStep step in inputCalibSteps)
                    step.RealRms *= Math.Pow(2.0f, ampShift);
                float[] rmsCoeffs = ApproximateRms();
                if (rmsCoeffs == null)
                {
                    LeaveInputCalibration();
                    SetStatus(StatusCategory.Error, "Ошибка при обработке результатов калибровки", null);
                    return;
                }
                config.RmsNormalizationPreshift = (sbyte)ampShift;
                // The stored length counts only the meaningful leading coefficients, while the
                // full padded array is copied below.
                config.RmsNormalizationCoeffsLen = (byte)GetCoeffsCount(rmsCoeffs);
                // The zero offset is the rounded mean of the offsets reported by all steps.
                config.ZeroOffset = (int)Math.Round(inputCalibSteps.Average(step => step.Offset));
                // The array is padded to the maximum length, so this copy fills every coefficient
                // slot in the config.
                rmsCoeffs.CopyTo(config.RmsNormalizationCoeffs, 0);
            }
            else
            {
                // The frequency branch uses the same pattern, with the frequency fields and
                // limits.
                int freqShift = PreshiftFrequency();
                foreach (InputCalibStep step in inputCalibSteps)
                    step.RealFrequency *= Math.Pow(2.0f, freqShift);
                float[] freqCoeffs = ApproximateFrequency();
                if (freqCoeffs == null)
                {
                    LeaveInputCalibration();
                    SetStatus(StatusCategory.Error, "Ошибка при обработке результатов калибровки", null);
                    return;
                }
                config.FreqNormalizationPreshift = (sbyte)freqShift;
                config.FreqNormalizationCoeffsLen = (byte)GetCoeffsCount(freqCoeffs);
                // The full padded array is copied, so any leftover frequency coefficients from
                // before are overwritten.
                freqCoeffs.CopyTo(config.FreqNormalizationCoeffs, 0);
            }
            
            // Serializes the whole config, including the fields this session did not change as
            // they were read at Begin.
            byte[] configBytes = config.GetBytes();
            // The first part has a fixed length of 144, matching the split used when reading.
            byte[] configBytes1 = new byte[144];
            byte[] configBytes2 = new byte[configBytes.Length - configBytes1.Length];
            Array.Copy(configBytes, 0, configBytes1, 0, configBytes1.Length);
            Array.Copy(configBytes, configBytes1.Length, configBytes2, 0, configBytes2.Length);

            // The second part is written at offset 144. The data is then read back and compared
            // byte by byte before the calibration is reported as successful.
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Config, configBytes1, false) ||
                !MeterHelper.WritePage((ushort)PageIdentifier.Config, configBytes1.Length, configBytes2, false))
            {
                LeaveInputCalibration();
                SetStatus(StatusCategory.Error, "Ошибка 1 при записи калибровочных параметров", null);
                return;
            }

            // The read-back uses the same offsets and lengths as the write, so each part can be
            // compared directly.
            byte[] checkConfigBytes1 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 0, 144, false);
            byte[] checkConfigBytes2 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 144, config.Length - 144, false);
            if (!ListTools.Equals(configBytes1, 0, checkConfigBytes1, 0, configBytes1.Length) ||
                !ListTools.Equals(configBytes2, 0, checkConfigBytes2, 0, configBytes2.Length))
            {
                LeaveInputCalibration();
                SetStatus(StatusCategory.Error, "Ошибка 2 при записи калибровочных параметров", null);
                return;
            }

            // A successful calibration also leaves the mode and closes the connection.
            LeaveInputCalibration();
            SetStatus(StatusCategory.OK, "Калибровка выполнена успешно", null);
        }

        private int PreshiftFrequency()
        {
            // Uses the step whose normalized reference frequency is nearest 1.0, the nominal
            // point, to set the scale. With no steps, First() throws.
            InputCalibStep step = inputCalibSteps.OrderBy(s => Math.Abs(1.0f - s.ReferenceFrequency)).First();
            // The measured-to-reference ratio. Abs ensures a negative ratio still yields a valid
            // exponent.
            double freqRatio = Math.Abs(step.RealFrequency / step.ReferenceFrequency);
            // The high 16 bits of an IEEE double hold the sign, the 11-bit exponent in bits 4..14,
            // and the top mantissa bits below that. The shift is minus the unbiased exponent, less
            // one more when the top mantissa bit (bit 3) is set, so the ratio times 2^shift falls
            // roughly in [0.75, 1.5). For example, 8 has exponent 1026 and a clear bit 3, so the
            // shift is -3 and 8 becomes 1. 12 is 1.5·2^3, so bit 3 is set, the shift is -4 and 12
            // becomes 0.75.
            ushort freqHighBits = BitConverter.ToUInt16(BitConverter.GetBytes(freqRatio), 6);
            // A ratio of exactly 1.0 has exponent 1023 and a clear bit 3, so the shift is 0 and no
            // scaling is applied.
            return 1023 - ((freqHighBits >> 4) & 2047) - ((freqHighBits >> 3) & 1);
        }

        private int PreshiftRms()
        {
            // Same exponent-based preshift as the frequency one, applied to RMS. Its anchor is the
            // step nearest the nominal input value.
            InputCalibStep step = inputCalibSteps.OrderBy(s => Math.Abs(1.0f - s.ReferenceRms)).First();
            // The ratio of measured RMS to normalized reference RMS for the anchor step.
            double rmsRatio = Math.Abs(step.RealRms / step.ReferenceRms);
            ushort rmsHighBits = BitConverter.ToUInt16(BitConverter.GetBytes(rmsRatio), 6);
            // For example, a ratio of 0.25 has exponent 1021 and a clear bit 3, so the shift is 2
            // and the measured values are multiplied by 4.
            return 1023 - ((rmsHighBits >> 4) & 2047) - ((rmsHighBits >> 3) & 1);
        }

        /// <summary>
        /// Fits a polynomial that maps the scaled measured frequency (X) to the normalized
        /// reference frequency (Y). It returns null when no fit of at least a straight line can be
        /// solved.
        /// </summary>
        private float[] ApproximateFrequency()
        {
            // ConvertAll builds a new list, so prepending the artificial point below does not
            // change inputCalibSteps.
            IEnumerable<Point> points = inputCalibSteps.ConvertAll(step => new Point() { X = step.RealFrequency, Y = step.ReferenceFrequency });
            // With fewer than two measured points, a default Point (0, 0) is prepended so that a
            // line through the origin can still be fitted.
            if (points.Count() < 2) points = new Point[1].Concat(points); //искусственная точка (0, 0)
            // The number of coefficients is one less than the number of points, at least 2 and at
            // most 4. For example, 3 points give 2 coefficients and 7 points give 4. The config
            // always receives 4 floats, padded with zeros.
            int startLength = Math.Max(2, Math.Min(points.Count() - 1, LanvaDor.RmsConverter.RmsConverterConfigPage.FreqNormalizationCoeffsMaxLength));
            // Approximate may lower the order below startLength, so the result can be shorter than
            // requested.
            double[] doubleCoeffs = Approximate(points, startLength);
            if (doubleCoeffs == null) return null;
            // The device config stores single-precision values, so the coefficients are narrowed
            // here.
            float[] floatCoeffs = Array.ConvertAll(doubleCoeffs, v => (float)v);
            // A full-length result is returned as is; shorter ones are zero-padded below.
            if (floatCoeffs.Length == LanvaDor.RmsConverter.RmsConverterConfigPage.FreqNormalizationCoeffsMaxLength) return floatCoeffs;
            float[] paddedCoeffs = new float[LanvaDor.RmsConverter.RmsConverterConfigPage.FreqNormalizationCoeffsMaxLength];
            floatCoeffs.CopyTo(paddedCoeffs, 0);
            return paddedCoeffs;
        }

        /// <summary>
        /// The RMS counterpart of ApproximateFrequency: X is the scaled measured RMS and Y the
        /// normalized reference RMS.
        /// </summary>
        private float[] ApproximateRms()
        {
            // With one step, the prepended (0, 0) makes the fit a line through the origin and that
            // single point.
            IEnumerable<Point> points = inputCalibSteps.ConvertAll(step => new Point() { X = step.RealRms, Y = step.ReferenceRms });
            if (points.Count() < 2) points = new Point[1].Concat(points); //искусственная точка (0, 0)
            // Same rule as for frequency but capped at 6 coefficients. For example, 8 points give
            // 6. The array is padded to 6 floats.
            int startLength = Math.Max(2, Math.Min(points.Count() - 1, LanvaDor.RmsConverter.RmsConverterConfigPage.RmsNormalizationCoeffsMaxLength));
            double[] doubleCoeffs = Approximate(points, startLength);
            if (doubleCoeffs == null) return null;
            float[] floatCoeffs = Array.ConvertAll(doubleCoeffs, v => (float)v);
            if (floatCoeffs.Length == LanvaDor.RmsConverter.RmsConverterConfigPage.RmsNormalizationCoeffsMaxLength) return floatCoeffs;
            float[] paddedCoeffs = new float[LanvaDor.RmsConverter.RmsConverterConfigPage.RmsNormalizationCoeffsMaxLength];
            floatCoeffs.CopyTo(paddedCoeffs, 0);
            return paddedCoeffs;
        }

        /// <summary>
        /// Least-squares polynomial fit. Column j of the normal matrix holds the sums of x^(i+j),
        /// so solution element j is the coefficient of x^j, running from the constant term upward.
        /// It returns null if even a straight line cannot be solved acceptably.
        /// </summary>
        private double[] Approximate(IEnumerable<Point> points, int startLength)
        {
            double[,] matrix;
            double[] powerSums;
            double[] coeffs;
            // The body runs exactly once. The retry for lower orders is the inner while loop.
            do
            {
                // Builds the least-squares normal equations for a polynomial with startLength
                // coefficients. powerSums holds the power sums Σx^k for k = 0..2n-2, and
                // the last column of the matrix holds Σx^i·y.
                matrix = new double[startLength, startLength + 1];
                powerSums = new double[startLength * 2 - 1];
                foreach (Point point in points)
                {
                    // Starting at x^0 = 1 means powerSums[0] ends up as the number of points, and
                    // matrix[0, n] as the sum of Y.
                    double pow = 1;
                    powerSums[0] += pow;
                    matrix[0, startLength] += point.Y;
                    int i;
                    for (i = 1; i < startLength; i++)
                    {
                        pow *= point.X;
                        powerSums[i] += pow;
                        matrix[i, startLength] += pow * point.Y;
                    }
                    // Continues the powers up to x^(2n-2). Only the power sums need these higher
                    // degrees, not the right-hand side.
                    for (; i < powerSums.Length; i++)
                        powerSums[i] += pow = pow * point.X;
                }
                // Each normal-matrix entry [x, y] is the power sum of degree x+y. This is why 2n-1
                // sums were collected.
                for (int x = 0; x < startLength; x++)
                    for (int y = 0; y < startLength; y++)
                        matrix[x, y] = powerSums[x + y];
                // Solves the augmented n × (n+1) system whose last column is the right-hand side.
                coeffs = LinearAlgebra.ResolveSlae(matrix);
                // A null or oversized solution triggers a retry with one fewer coefficient,
                // reusing the sums already computed.
                while (coeffs == null || !IsWellConditioned(coeffs))
                {
                    // Lowers the polynomial order one step at a time until the system solves with
                    // sane values. Below two coefficients (a straight line) the fit is abandoned
                    // and null is returned.
                    if (--startLength < 2) return null;
                    double[,] newMatrix = new double[startLength, startLength + 1];
                    for (int i = 0; i < startLength; i++)
                    {
                        // Array.Copy treats the 2-D array as flat row-major storage. After the
                        // decrement, an old row is startLength+2 wide and a new row is
                        // startLength+1 wide. Each row keeps its first startLength columns, and
                        // the right-hand side is taken from the old last column. This drops the
                        // highest-degree term without rebuilding the sums.
                        Array.Copy(matrix, i * (startLength + 2), newMatrix, i * (startLength + 1), startLength);
                        newMatrix[i, startLength] = matrix[i, startLength + 1];
                    }
                    // The reduced system replaces the old one, so a further reduction trims from
                    // this smaller matrix.
                    matrix = newMatrix;
                    coeffs = LinearAlgebra.ResolveSlae(matrix);
                }
            } while (false);
            // Holds the solution of whichever order first passed the check.
            return coeffs;
        }

        /// <summary>
        /// Rejects a solution if any element has a binary exponent above 63.
        /// </summary>
        private bool IsWellConditioned(double[] solution)
        {
            foreach (double val in solution)
            {
                // Extracts the unbiased binary exponent of the double. An exponent above 63 means
                // |value| ≥ 2^64, and such a solution is treated as coming from a near-singular
                // system.
                int exponent = (BitConverter.ToInt16(BitConverter.GetBytes(val), 6) >> 4 & 2047) - 1023;
                // NaN and infinity have the all-ones exponent, which gives 2047 - 1023 = 1024, so
                // they are rejected too. Zero gives -1023 and passes.
                if (exponent > 63) return false;
            }
            return true;
        }

        /// <summary>
        /// Counts the coefficients up to the last one that is not zero or subnormal, never fewer
        /// than 2. For example, {1.2, 0.5, 0, 0} gives 2 and {a, b, c, 0, 0, 0} with c nonzero
        /// gives 3.
        /// </summary>
        private int GetCoeffsCount(float[] coeffs)
        {
            for (int i = coeffs.Length; i > 2; i--)
            {
                // Bytes 2..3 of a float hold its 8-bit exponent in bits 7..14. An exponent of 0
                // means zero or a subnormal. Trailing coefficients like that are not counted, but
                // the count never goes below 2.
                int exponent = (BitConverter.ToInt16(BitConverter.GetBytes(coeffs[i - 1]), 2) >> 7 & 255);
                if (exponent != 0) return i;
            }
            // Reached when every coefficient above index 1 is zero or subnormal.
            return 2;
        }

        /// <summary>
        /// A fit sample. Its default value (0, 0) serves as the artificial point that is prepended
        /// when only one step exists.
        /// </summary>
        private struct Point
        {
            public double X;
            public double Y;
        }
        #endregion

        #region Analog Output Calibration

        /// <summary>
        /// Returns the analog tab to its state before Start and switches the selected output back
        /// to normal mode. It does not close the connection, so callers that end the session close
        /// it themselves.
        /// </summary>
        private void CancelAnalogCalibration()
        {
            labelAnalogOut.Enabled = true;
            comboBoxAnalogOut.Enabled = true;
            buttonStep1.Enabled = true;
            buttonStep2.Enabled = false;
            buttonStep3.Enabled = false;
            buttonStep4.Enabled = false;
            buttonEnd.Enabled = false;
            buttonCancel.Enabled = false;
            labelStep1.Enabled = false;
            labelStep2.Enabled = false;
            labelStep3.Enabled = false;
            labelStep4.Enabled = false;
            textBoxStep1.Enabled = false;
            textBoxStep2.Enabled = false;
            textBoxStep3.Enabled = false;
            textBoxStep4.Enabled = false;
            textBoxStep1.Clear();
            textBoxStep2.Clear();
            textBoxStep3.Clear();
            textBoxStep4.Clear();
            // The current output is always switched back to normal mode, whether the sequence
            // finished or was cancelled.
            byte[] bytes = { (byte)ControlPageIdentifier.AnalogOutSetNormalMode, (byte)comboBoxAnalogOut.SelectedIndex };
            // The result is ignored, so a failed write here does not stop the reset.
            MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false);
        }

        /// <summary>
        /// Opens the connection, loads the config into analogOutConfig, and applies the first test
        /// fill factor (0.4) to the selected output.
        /// </summary>
        private void buttonStep1_Click(object sender, EventArgs e)
        {
            SetStatus("Подготовка...", -1);
            MeterHelper.Open();
            byte[] configBytes1 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 0, 144, false);//прочитали первую половину
            byte[] configBytes2 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 144, config.Length - 144, false);
            if (configBytes1 == null || configBytes2 == null)
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка при подготовке прибора", null);
                return;
            }
            byte[] configBytes = new byte[configBytes1.Length + configBytes2.Length];
            configBytes1.CopyTo(configBytes, 0);
            configBytes2.CopyTo(configBytes, configBytes1.Length);
            try
            {
                analogOutConfig.SetBytes(configBytes, 0, configBytes.Length);
            }
            catch
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка при подготовке прибора", null);
                return;
            }
            // The command layout is: byte 0 command, byte 1 output index, bytes 2..5 the fill
            // factor as a uint.
            byte[] bytes = new byte[6];
            bytes[0] = (byte)ControlPageIdentifier.AnalogOutSetTestState;
            bytes[1] = (byte)comboBoxAnalogOut.SelectedIndex;
            // A fill factor is sent as a fraction of uint.MaxValue. For example, 0.4 becomes
            // 1717986918, written little-endian at byte 2 after the command and output index.
            BitConverter.GetBytes((uint)(uint.MaxValue * this.testFillFactors[0])).CopyTo(bytes, 2);
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false))
            {
                // Even after a failed write, the reset tries to restore normal mode before the
                // connection is closed.
                CancelAnalogCalibration();
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка связи при калибровке", null);
                return;
            }

            // Locking the output selector keeps SelectedIndex fixed for the rest of the sequence,
            // so every command and the final settings target the same output.
            labelAnalogOut.Enabled = false;
            comboBoxAnalogOut.Enabled = false;
            buttonStep1.Enabled = false;
            buttonCancel.Enabled = true;
            labelStep1.Enabled = true;
            textBoxStep1.Enabled = true;
            buttonStep2.Enabled = true;

            SetStatus(ReadyStatusString, null);
        }

        /// <summary>
        /// Records the reading taken at fill 0.4 and applies the second fixed fill factor, 0.6.
        /// </summary>
        private void buttonStep2_Click(object sender, EventArgs e)
        {
            double value;
            if (!Parse.ToDouble(textBoxStep1.Text, out value))
            {
                SetStatus(StatusCategory.Warning, "Значение задано неверно", null);
                return;
            }
            // The value is stored only after it parses, so a bad entry leaves the step unchanged
            // and the operator can correct it.
            measuredOutputs[0] = value;
            byte[] bytes = new byte[6];
            bytes[0] = (byte)ControlPageIdentifier.AnalogOutSetTestState;
            bytes[1] = (byte)comboBoxAnalogOut.SelectedIndex;
            BitConverter.GetBytes((uint)(uint.MaxValue * this.testFillFactors[1])).CopyTo(bytes, 2);
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false))
            {
                CancelAnalogCalibration();
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка связи при калибровке", null);
                return;
            }

            labelStep1.Enabled = false;
            textBoxStep1.Enabled = false;
            buttonStep2.Enabled = false;
            labelStep2.Enabled = true;
            textBoxStep2.Enabled = true;
            buttonStep3.Enabled = true;

            SetStatus(ReadyStatusString, null);
        }

        /// <summary>
        /// Records the reading at fill 0.6, fits a line from reading to fill factor, and from it
        /// derives and applies the third test fill factor.
        /// </summary>
        private void buttonStep3_Click(object sender, EventArgs e)
        {
            double value;
            if (!Parse.ToDouble(textBoxStep2.Text, out value))
            {
                SetStatus(StatusCategory.Warning, "Значение задано неверно", null);
                return;
            }
            measuredOutputs[1] = value;

            // Provides the nominal range of the selected output, used to place the inner test
            // points.
            LanvaDor.RmsConverter.RmsConverterConfigPage.AnalogOutSettings settings = analogOutConfig.AnalogOuts[comboBoxAnalogOut.SelectedIndex];
            // Solves a·reading + b = fill for the two points measured so far. This gives the fill
            // factor that produces any wanted output value.
            double[,] matrix = new double[2, 3];
            matrix[0, 0] = measuredOutputs[0];
            matrix[0, 1] = 1;
            matrix[0, 2] = testFillFactors[0];
            matrix[1, 0] = measuredOutputs[1];
            matrix[1, 1] = 1;
            matrix[1, 2] = testFillFactors[1];
            // coeffs[0] is the slope a and coeffs[1] the intercept b. For example, readings of 8
            // at fill 0.4 and 12 at fill 0.6 give a = 0.05 and b = 0.
            double[] coeffs = LinearAlgebra.ResolveSlae(matrix);
            if (coeffs == null)
            {
                CancelAnalogCalibration();
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Калибровка невозможна", null);
                return;
            }
            double range = settings.NominalMaxValue - settings.NominalMinValue;
            // The next two test points lie 5% of the nominal range inside each end. For example,
            // with a minimum of 4 and a maximum of 20, the range is 16 and the points are 4.8 and
            // 19.2.
            testFillFactors[2] = coeffs[0] * (settings.NominalMinValue + range * 0.05) + coeffs[1];
            // Continuing that example with a range of 4 to 20, the fills are 0.05 × 4.8 = 0.24 and
            // 0.05 × 19.2 = 0.96.
            testFillFactors[3] = coeffs[0] * (settings.NominalMaxValue - range * 0.05) + coeffs[1];

            byte[] bytes = new byte[6];
            bytes[0] = (byte)ControlPageIdentifier.AnalogOutSetTestState;
            bytes[1] = (byte)comboBoxAnalogOut.SelectedIndex;
            BitConverter.GetBytes((uint)(uint.MaxValue * this.testFillFactors[2])).CopyTo(bytes, 2);
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false))
            {
                CancelAnalogCalibration();
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка связи при калибровке", null);
                return;
            }

            labelStep2.Enabled = false;
            textBoxStep2.Enabled = false;
            buttonStep3.Enabled = false;
            labelStep3.Enabled = true;
            textBoxStep3.Enabled = true;
            buttonStep4.Enabled = true;

            SetStatus(ReadyStatusString, null);
        }

        /// <summary>
        /// Records the reading at the third fill factor and applies the fourth, which makes the
        /// last entry and End available.
        /// </summary>
        private void buttonStep4_Click(object sender, EventArgs e)
        {
            double value;
            if (!Parse.ToDouble(textBoxStep3.Text, out value))
            {
                SetStatus(StatusCategory.Warning, "Значение задано неверно", null);
                return;
            }
            measuredOutputs[2] = value;
            byte[] bytes = new byte[6];
            bytes[0] = (byte)ControlPageIdentifier.AnalogOutSetTestState;
            bytes[1] = (byte)comboBoxAnalogOut.SelectedIndex;
            BitConverter.GetBytes((uint)(uint.MaxValue * this.testFillFactors[3])).CopyTo(bytes, 2);
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Control, bytes, false))
            {
                CancelAnalogCalibration();
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка связи при калибровке", null);
                return;
            }

            labelStep3.Enabled = false;
            textBoxStep3.Enabled = false;
            buttonStep4.Enabled = false;
            labelStep4.Enabled = true;
            textBoxStep4.Enabled = true;
            buttonEnd.Enabled = true;

            SetStatus(ReadyStatusString, null);
        }

        /// <summary>
        /// Records the last reading, computes the fill factors for the nominal ends, writes the
        /// analog config back and verifies it. The connection is closed on every path after the
        /// reading parses.
        /// </summary>
        private void buttonEnd_Click(object sender, EventArgs e)
        {
            double value;
            if (!Parse.ToDouble(textBoxStep4.Text, out value))
            {
                SetStatus(StatusCategory.Warning, "Значение задано неверно", null);
                return;
            }
            // This returns the output to normal mode and resets the step controls before the
            // result is computed. The selected output index is unchanged, so it still picks the
            // right settings.
            CancelAnalogCalibration();

            // The reading is stored after the reset, which clears only the text boxes; the value
            // was already parsed.
            measuredOutputs[3] = value;

            LanvaDor.RmsConverter.RmsConverterConfigPage.AnalogOutSettings settings = analogOutConfig.AnalogOuts[comboBoxAnalogOut.SelectedIndex];
            double[,] matrix = new double[2, 3];
            matrix[0, 0] = measuredOutputs[2];
            matrix[0, 1] = 1;
            matrix[0, 2] = testFillFactors[2];
            matrix[1, 0] = measuredOutputs[3];
            matrix[1, 1] = 1;
            matrix[1, 2] = testFillFactors[3];
            double[] coeffs = LinearAlgebra.ResolveSlae(matrix);
            // Normal mode was already restored by the reset above, so only the connection is
            // closed here.
            if (coeffs == null)
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Калибровка невозможна", null);
                return;
            }
            // The line through the two inner points is extended to the nominal ends. The fill
            // factors at those ends are stored as the output's minimum and maximum.
            double minFillFactor = coeffs[0] * settings.NominalMinValue + coeffs[1];
            // For example, inner readings of 4.8 and 19.2 at fills 0.24 and 0.96 give a = 0.05 and
            // b = 0. The minimum of 4 then maps to 0.2 and the maximum of 20 to 1.0.
            double maxFillFactor = coeffs[0] * settings.NominalMaxValue + coeffs[1];
            // Fill factors are stored as fractions of uint.MaxValue, the same scale as the test
            // commands. A fill of 1.0 maps to 4294967295.
            settings.MinFillFactor = (uint)Math.Round(minFillFactor * uint.MaxValue);
            settings.MaxFillFactor = (uint)Math.Round(maxFillFactor * uint.MaxValue);

            byte[] configBytes = analogOutConfig.GetBytes();
            byte[] configBytes1 = new byte[144];
            byte[] configBytes2 = new byte[configBytes.Length - configBytes1.Length];
            Array.Copy(configBytes, 0, configBytes1, 0, configBytes1.Length);
            Array.Copy(configBytes, configBytes1.Length, configBytes2, 0, configBytes2.Length);
            // Uses the same two-part write as input calibration, with the second part at offset
            // 144.
            if (!MeterHelper.WritePage((ushort)PageIdentifier.Config, configBytes1, false) ||
                !MeterHelper.WritePage((ushort)PageIdentifier.Config, configBytes1.Length, configBytes2, false))
            {
                MeterHelper.Close();
                SetStatus(StatusCategory.Error, "Ошибка 1 при записи калибровочных параметров", null);
                return;
            }

            byte[] checkConfigBytes1 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 0, 144, false);
            byte[] checkConfigBytes2 = MeterHelper.ReadPage((ushort)PageIdentifier.Config, 144, config.Length - 144, false);
            // The connection is closed before the comparison, so it is released whether
            // verification passes or fails.
            MeterHelper.Close();
            if (!ListTools.Equals(configBytes1, 0, checkConfigBytes1, 0, configBytes1.Length) ||
                !ListTools.Equals(configBytes2, 0, checkConfigBytes2, 0, configBytes2.Length))
            {
                SetStatus(StatusCategory.Error, "Ошибка 2 при записи калибровочных параметров", null);
                return;
            }
            SetStatus(StatusCategory.OK, "Калибровка выполнена успешно", null);
        }



        /// <summary>
        /// The reset runs before the connection closes, so the command restoring normal mode can
        /// still reach the device.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            CancelAnalogCalibration();
            MeterHelper.Close();
            SetStatus("Процесс калибровки прерван пользователем", null);
        }

        #endregion Analog Output Calibration
    }
}
