/*
 * Shows a meter configuration for editing, either as property views in a PropertyGrid or as raw
 * bytes in a hex editor, and moves it between files and the meter. The static device table holds
 * each model's shared ConfigPart, its views and the byte signature that prefixes its saved files.
 * SetConfig chooses the device and rebuilds the view list, SelectView swaps the visible editor,
 * and CommitConfigChanges copies hex-editor bytes back into the ConfigPart before any switch, save
 * or write. Two flags stop the combo box's change events from re-entering this logic while the
 * list is rebuilt or a rejected selection is restored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LanvaDor.Common;
using LanvaDor.RmsConverter;
using MyLib;

namespace RmsMeterControlPanel.ActionControls
{
	public class ConfigControl : ActionControl
	{
		#region Объявления

		/// <summary>Тип редактора, который используется в данный момент. Тип виден только внутри ConfigControl.</summary>
		private enum Editor
		{
			/// <summary>
			/// No view is selected and both editors are hidden.
			/// </summary>
			None,
			PropertyEditor,
			HexEditor
		}

		/// <summary>Одно из устройств</summary>
		private class DeviceItem
		{
			/// <summary>Наименование модели</summary>
			public string ModelName { get; set; }
			/// <summary>Конфигурация</summary>
			public ConfigPart Config { get; set; }
			/// <summary>Возможные отображения конфигурации.</summary>
			public ConfigPartView[] ConfigViews { get; set; }
			/// <summary>Строка, определяющая файл конфигурации</summary>
			public byte[] FileSign { get; set; }
		}

		#endregion

		#region Поля

		/// <summary>
		/// SelectView tests for this exact string instance by reference, so the combo box must hold
		/// this constant, not an equal string.
		/// </summary>
		private const string RawViewStringItem = "raw";
		/// <summary>
		/// Static, so every ConfigControl instance edits the same ConfigPart objects.
		/// </summary>
		private static readonly DeviceItem[] devices;

		/// <summary>
		/// -1 means no configuration is loaded; SetConfig uses it to disable save, write and the
		/// view selector.
		/// </summary>
		private int deviceItemIndex = -1;
		/// <summary>
		/// The item last applied by SelectView; it is compared by reference and restored into the
		/// combo box when a commit is refused.
		/// </summary>
		private object view;
		private Editor editor;
		/// <summary>
		/// Clearing and refilling the combo box raises SelectedIndexChanged; while this is set,
		/// SelectView and CommitConfigChanges ignore those events.
		/// </summary>
		private bool updatingViewList;
		/// <summary>
		/// Set only while viewComboBox_SelectedIndexChanged puts back the previous item, so that
		/// assignment does not run the handler again.
		/// </summary>
		private bool blockInvoke_viewComboBox_SelectedIndexChanged;

		private IContainer components = null;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripComboBox viewComboBox;
		private PropertyGrid propertyEditor;
		private HexEditor hexEditor;

		private ToolStripDropDownButton newToolStripButton;
		private ToolStripButton saveToolStripButton;
		private ToolStripButton writeToolStripButton;
		private ToolStripLabel viewToolStripLabel;
		private OpenFileDialog openFileDialog;
		private SaveFileDialog saveFileDialog;

		#endregion

		#region Инициализация и освобоождение

		static ConfigControl()
		{
			// The sign is written before the config bytes on save, and LoadFromFile matches it
			// against the file's first bytes.
			devices = new DeviceItem[]
			{
				new DeviceItem { ModelName = "Е854ЭЛ", Config = new RmsConverterConfigPage(),
					ConfigViews = new ConfigPartView[]
					{
						new RmsConverterConfigPageView()
					},
					FileSign = Encoding.ASCII.GetBytes("RmsConverter_v1.0_E854EL\0")
				}
			};
		}

		public ConfigControl()
		{
			InitializeComponent();

			for (int i = 0; i < devices.Length; i++)
			{
				// The menu item's Tag carries the device index that newMenuItem_Click reads back.
				foreach (ConfigPartView configView in devices[i].ConfigViews) configView.SetSource(devices[i].Config);
				ToolStripMenuItem newMenuItem = new ToolStripMenuItem(devices[i].ModelName);
				newMenuItem.Tag = i;
				newMenuItem.Click += new EventHandler(newMenuItem_Click);
				newToolStripButton.DropDownItems.Add(newMenuItem);
			}
		}

		private void newMenuItem_Click(object sender, EventArgs e)
		{
			int deviceIndex = (int)((ToolStripMenuItem)sender).Tag;
			// The shared Config is reset before it is shown, so a new configuration starts from
			// default values.
			devices[deviceIndex].Config.SetDefaults();
			SetConfig(deviceIndex);
		}

		#endregion

		#region Отдельное действие

		public override string ActionName
		{
			get { return "Конфигурирование"; }
		}

		public override void Begin()
		{
			base.Begin();
		}

		public override bool End()
		{
			// Index -1 hides both editors and disables the device-dependent tool strip items.
			SetConfig(-1);
			return base.End();
		}

		/// <summary>Задать конфигурацию, который будет отображаться для редактирования в данный момент. Установка <see cref="deviceItemIndex"/> обновляет список предложений в <see cref="viewComboBox" /> и переключает на первый из них.</summary>
		private void SetConfig(int newDeviceItemIndex)
		{
			updatingViewList = true;
			viewComboBox.Items.Clear();

			deviceItemIndex = newDeviceItemIndex;
			if (deviceItemIndex == -1)
			{
				viewComboBox.SelectedIndex = -1;
			}
			else
			{
				// Views come first and the raw item is always last, so index 0 selects the first
				// property view; with one view the list is [view, raw].
				viewComboBox.Items.AddRange(devices[deviceItemIndex].ConfigViews);
				viewComboBox.Items.Add(RawViewStringItem);
				viewComboBox.SelectedIndex = 0;
			}

			updatingViewList = false;
			// Applied after the flag is reset; with index -1 SelectedItem is null, so both editors
			// are hidden. Reselecting the same view keeps the grid as it was, so it is refreshed to
			// show the new Config values.
			SelectView(viewComboBox.SelectedItem);
			if (editor == Editor.PropertyEditor) propertyEditor.Refresh();
			saveToolStripButton.Enabled = deviceItemIndex != -1;
			writeToolStripButton.Enabled = deviceItemIndex != -1;
			viewToolStripLabel.Enabled = deviceItemIndex != -1;
			viewComboBox.Enabled = deviceItemIndex != -1;
		}

		/// <summary>Переключиться на отображение указанного "вида" конфигурации. Установка <see cref="view"/> обновляет его отображение в редакторе.</summary>
		private void SelectView(object newView)
		{
			if (updatingViewList) return;
			if (view == newView) return;

			Editor newEditor = Editor.None;
			// The cast to object makes this a reference comparison, not a string equality check.
			if (newView is ConfigPartView) newEditor = Editor.PropertyEditor;
			else if (newView == (object)RawViewStringItem) newEditor = Editor.HexEditor;

			// The old editor is hidden only when the editor kind changes; moving between two
			// property views just changes the grid's SelectedObject.
			if (editor != newEditor)
			{
				switch (editor)
				{
					case Editor.PropertyEditor:
						propertyEditor.Hide();
						propertyEditor.SelectedObject = null;
						break;
					case Editor.HexEditor:
						hexEditor.Hide();
						hexEditor.Clear();
						hexEditor.ClearUndo();
						break;
				}
			}
			switch (newEditor)
			{
				case Editor.PropertyEditor:
					propertyEditor.SelectedObject = newView;
					if (editor != newEditor) propertyEditor.Show();
					break;
				case Editor.HexEditor:
					// The hex editor gets a copy of the bytes, so its edits reach Config only
					// through CommitConfigChanges.
					hexEditor.SetData(devices[deviceItemIndex].Config.GetBytes());
					hexEditor.ClearUndo();
					if (editor != newEditor) hexEditor.Show();
					break;
			}

			view = newView;
			editor = newEditor;
		}

		/// <summary>
		/// Returns true when there is nothing to commit, when the bytes were applied, or when the
		/// user chose to drop them; false means the user wants to stay in the hex editor.
		/// </summary>
		private bool CommitConfigChanges()
		{
			if (updatingViewList) return true;
			if (editor != Editor.HexEditor) return true;

			byte[] newBytes = hexEditor.Data.ToArray();
			// The bytes are first parsed into a new instance of the same ConfigPart type built by
			// its parameterless constructor, so an exception from SetBytes leaves the shared
			// Config unchanged.
			try
			{
				((ConfigPart) devices[deviceItemIndex].Config.GetType().GetConstructor(Type.EmptyTypes)
					.Invoke(null)).SetBytes(newBytes, 0, newBytes.Length);
			}
			catch
			{
				return MessageBox.Show(this, "Конфигурация задана некорректно. Отменить изменения в hex-редакторе и продолжить?"
					+ Environment.NewLine + Environment.NewLine
					+ "Для продолжения работы в hex-редакторе нажмите 'Нет'."
					, "Ошибка"
					, MessageBoxButtons.YesNo
					, MessageBoxIcon.Error) == DialogResult.Yes;
			}

			// Reached only after the trial parse succeeded.
			devices[deviceItemIndex].Config.SetBytes(newBytes, 0, newBytes.Length);
			return true;
		}

		private void viewComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (blockInvoke_viewComboBox_SelectedIndexChanged) return;
			if (!CommitConfigChanges())
			{
				// Puts back the previously applied view; the flag stops this assignment from
				// calling CommitConfigChanges again.
				blockInvoke_viewComboBox_SelectedIndexChanged = true;
				viewComboBox.SelectedItem = view;
				blockInvoke_viewComboBox_SelectedIndexChanged = false;
				return;
			}
			SelectView(viewComboBox.SelectedItem);
		}

		private void LoadFromFile(string path)
		{
			byte[] fileBytes = System.IO.File.ReadAllBytes(path);
			for (int i = 0; i < devices.Length; i++)
			{
				DeviceItem di = devices[i];
				// The length check keeps the comparison inside the file; the first device whose
				// sign matches is used.
				if (fileBytes.Length >= di.FileSign.Length && ListTools.Equals<byte>(fileBytes, 0, di.FileSign, 0, di.FileSign.Length))
				{
					((ConfigPart)di.Config.GetType().GetConstructor(Type.EmptyTypes).Invoke(null))
						.SetBytes(fileBytes, di.FileSign.Length, fileBytes.Length - di.FileSign.Length);
					// The payload is the file minus the sign: a 10-byte sign in a 100-byte file
					// gives 90 bytes from offset 10. A trial parse into a new instance runs first,
					// as in CommitConfigChanges.
					di.Config.SetBytes(fileBytes, di.FileSign.Length, fileBytes.Length - di.FileSign.Length);
					SetConfig(i);
					SetStatus("Открыт файл конфигурации " + di.ModelName);
					return;
				}
			}
			// Caught by openToolStripButton_Click, which reports it as a generic open error.
			throw new Exception("Неизвестный формат файла.");
		}

		private void SaveToFile(string path)
		{
			if (deviceItemIndex == -1) throw new Exception();
			// Edits in the hex editor are saved too; No in CommitConfigChanges keeps the user there
			// and saves nothing.
			if (!CommitConfigChanges()) return;
			// FileMode.Create replaces any existing file; the layout is the device sign followed
			// by the Config bytes.
			System.IO.FileStream f = System.IO.File.Open(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			try
			{
				f.Write(devices[deviceItemIndex].FileSign, 0, devices[deviceItemIndex].FileSign.Length);
				devices[deviceItemIndex].Config.WriteTo(f);
			}
			finally
			{
				f.Close();
			}
		}

		private void openToolStripButton_Click(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
				return;

			try
			{
				LoadFromFile(openFileDialog.FileName);
			}
			catch
			{
				// Any exception, whether from I/O, an unknown sign or parsing, ends in this one
				// message.
				AltMessageBox.ShowError("При открытии файла конфигурации произошла ошибка.");
			}
		}

		private void saveToolStripButton_Click(object sender, EventArgs e)
		{
			if (saveFileDialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
				return;

			try
			{
				SaveToFile(saveFileDialog.FileName);
			}
			catch
			{
				AltMessageBox.ShowError("При сохранении конфигурации в файл произошла ошибка.");
			}
		}

		private void readToolStripButton_Click(object sender, EventArgs e)
		{
			MeterHelper.Open();
			// Read in two parts: 144 bytes from offset 0, then the remainder from offset 144; for
			// a 200-byte Config the second read is 56 bytes.
			byte[] page1 = MeterHelper.ReadPage(StandardPageNumbers.Config, 0x0000, 144, false);
			byte[] page2 = MeterHelper.ReadPage(StandardPageNumbers.Config, 144, devices[0].Config.Length - 144, false);
			MeterHelper.Close();
			// If either part is missing, Config is left as it was.
			if (page1 == null || page2 == null)
			{
				AltMessageBox.ShowError("Конфигурацию прочитать не удалось.");
				return;
			}
			byte[] newData = new byte[page1.Length + page2.Length];
			page1.CopyTo(newData, 0);
			page2.CopyTo(newData, page1.Length);
			// The data always goes into the first device's Config, and that device is then
			// selected.
			devices[0].Config.SetBytes(newData, 0, newData.Length);

			SetConfig(0);
			switch (editor)
			{
				case Editor.None: return;
				case Editor.PropertyEditor: propertyEditor.Refresh(); return;
				case Editor.HexEditor: hexEditor.SetData(newData); hexEditor.ClearUndo(); return;
			}
		}

		private void writeToolStripButton_Click(object sender, EventArgs e)
		{
			// Edits in the hex editor are written too, as in SaveToFile.
			if (!CommitConfigChanges()) return;
			byte[] curData = devices[0].Config.GetBytes();

			// Split the same way as the read, at 144 bytes, so Config must be at least 144 bytes
			// long.
			byte[] page1 = new byte[144];
			byte[] page2 = new byte[curData.Length - page1.Length];
			Array.Copy(curData, 0, page1, 0, page1.Length);
			Array.Copy(curData, page1.Length, page2, 0, page2.Length);

			MeterHelper.Open();
			// With &&, the second part is written only if the first succeeded; this overload takes
			// the offset 144 explicitly.
			bool ok = MeterHelper.WritePage(StandardPageNumbers.Config, page1, false)
				&& MeterHelper.WritePage(StandardPageNumbers.Config, page1.Length, page2, false);
			if (!ok) AltMessageBox.ShowError("При записи произошла ошибка.");
			// The read-back runs even after a failed write, so a failed write can show both error
			// messages.
			byte[] readBack1 = MeterHelper.ReadPage(StandardPageNumbers.Config, 0x0000, 144, false);
			byte[] readBack2 = MeterHelper.ReadPage(StandardPageNumbers.Config, 144, devices[0].Config.Length - 144, false);
			MeterHelper.Close();
			// readBack2 may be longer than page2; only its first page2.Length bytes are compared,
			// after the length check.
			if (readBack1 == null || readBack2 == null
				|| !ListTools.Equals<byte>(page1, 0, readBack1, 0, page1.Length)
				|| readBack2.Length < page2.Length
				|| !ListTools.Equals<byte>(page2, 0, readBack2, 0, page2.Length))
			{
				AltMessageBox.ShowError("При проверке корректности записи произошла ошибка.");
			}
		}

		#endregion

		#region Designer-generated

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.ToolStrip toolStrip1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigControl));
			this.newToolStripButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.writeToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.viewComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.viewToolStripLabel = new System.Windows.Forms.ToolStripLabel();
			this.propertyEditor = new System.Windows.Forms.PropertyGrid();
			this.hexEditor = new MyLib.HexEditor();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			toolStrip1 = new System.Windows.Forms.ToolStrip();
			System.Windows.Forms.ToolStripButton openToolStripButton = new System.Windows.Forms.ToolStripButton();
			System.Windows.Forms.ToolStripButton readToolStripButton = new System.Windows.Forms.ToolStripButton();
			toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton,
            openToolStripButton,
            this.saveToolStripButton,
            this.toolStripSeparator1,
            readToolStripButton,
            this.writeToolStripButton,
            this.viewComboBox,
            this.viewToolStripLabel});
			toolStrip1.Location = new System.Drawing.Point(0, 0);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Size = new System.Drawing.Size(366, 25);
			toolStrip1.TabIndex = 0;
			toolStrip1.Text = "toolStrip1";
			// 
			// newToolStripButton
			// 
			this.newToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripButton.Image")));
			this.newToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newToolStripButton.Name = "newToolStripButton";
			this.newToolStripButton.Size = new System.Drawing.Size(79, 22);
			this.newToolStripButton.Text = "Создать";
			// 
			// openToolStripButton
			// 
			openToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			openToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripButton.Image")));
			openToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			openToolStripButton.Name = "openToolStripButton";
			openToolStripButton.Size = new System.Drawing.Size(23, 22);
			openToolStripButton.Text = "Открыть";
			openToolStripButton.Click += new System.EventHandler(this.openToolStripButton_Click);
			// 
			// saveToolStripButton
			// 
			this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveToolStripButton.Enabled = false;
			this.saveToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripButton.Image")));
			this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveToolStripButton.Name = "saveToolStripButton";
			this.saveToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.saveToolStripButton.Text = "Сохранить";
			this.saveToolStripButton.Click += new System.EventHandler(this.saveToolStripButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// readToolStripButton
			// 
			readToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			readToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("readToolStripButton.Image")));
			readToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			readToolStripButton.Name = "readToolStripButton";
			readToolStripButton.Size = new System.Drawing.Size(23, 22);
			readToolStripButton.Text = "Прочитать";
			readToolStripButton.Click += new System.EventHandler(this.readToolStripButton_Click);
			// 
			// writeToolStripButton
			// 
			this.writeToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.writeToolStripButton.Enabled = false;
			this.writeToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("writeToolStripButton.Image")));
			this.writeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.writeToolStripButton.Name = "writeToolStripButton";
			this.writeToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.writeToolStripButton.Text = "Записать";
			this.writeToolStripButton.Click += new System.EventHandler(this.writeToolStripButton_Click);
			// 
			// viewComboBox
			// 
			this.viewComboBox.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.viewComboBox.CausesValidation = false;
			this.viewComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.viewComboBox.Enabled = false;
			this.viewComboBox.Name = "viewComboBox";
			this.viewComboBox.Size = new System.Drawing.Size(121, 25);
			this.viewComboBox.SelectedIndexChanged += new System.EventHandler(this.viewComboBox_SelectedIndexChanged);
			// 
			// viewToolStripLabel
			// 
			this.viewToolStripLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.viewToolStripLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.viewToolStripLabel.Enabled = false;
			this.viewToolStripLabel.Name = "viewToolStripLabel";
			this.viewToolStripLabel.Size = new System.Drawing.Size(30, 22);
			this.viewToolStripLabel.Text = "Вид:";
			this.viewToolStripLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// propertyEditor
			// 
			this.propertyEditor.CausesValidation = false;
			this.propertyEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyEditor.Location = new System.Drawing.Point(0, 25);
			this.propertyEditor.Name = "propertyEditor";
			this.propertyEditor.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.propertyEditor.Size = new System.Drawing.Size(366, 264);
			this.propertyEditor.TabIndex = 1;
			this.propertyEditor.ToolbarVisible = false;
			this.propertyEditor.Visible = false;
			// 
			// hexEditor
			// 
			this.hexEditor.AutoGroupsCount = true;
			this.hexEditor.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.hexEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hexEditor.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.hexEditor.GroupsCount = 3;
			this.hexEditor.Location = new System.Drawing.Point(0, 25);
			this.hexEditor.MaxLength = 2147483647;
			this.hexEditor.Multiline = true;
			this.hexEditor.Name = "hexEditor";
			this.hexEditor.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.hexEditor.Size = new System.Drawing.Size(366, 264);
			this.hexEditor.TabIndex = 2;
			this.hexEditor.Visible = false;
			this.hexEditor.WordWrap = false;
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "cfg";
			this.openFileDialog.Filter = "Файлы конфигураций (*.cfg)|*.cfg|Все файлы (*.*)|*.*";
			this.openFileDialog.RestoreDirectory = true;
			this.openFileDialog.SupportMultiDottedExtensions = true;
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "cfg";
			this.saveFileDialog.Filter = "Файлы конфигураций (*.cfg)|*.cfg|Все файлы (*.*)|*.*";
			this.saveFileDialog.RestoreDirectory = true;
			this.saveFileDialog.SupportMultiDottedExtensions = true;
			// 
			// ConfigControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.propertyEditor);
			this.Controls.Add(this.hexEditor);
			this.Controls.Add(toolStrip1);
			this.Name = "ConfigControl";
			this.Size = new System.Drawing.Size(366, 289);
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#endregion
	}
}
