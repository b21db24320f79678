/*
 * Drives the control panel's main form the way a user would, through its menus, status strip,
 * modal dialogs and config editor, and checks what each job shows and keeps. Static helpers find
 * controls by name and walk menu paths by their visible text. InDialog opens a modal form and acts
 * inside it from an Application.Idle handler. ConfigMode wraps the config mode after Создать →
 * Е854ЭЛ and edits the page through the grid's converters or through ConfigControl's private file
 * methods. Tests that change saved settings reset them in a finally block, so later forms start
 * from COM1/9600 again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using LanvaDor.RmsConverter;
using MyLib;
using RmsMeterControlPanel;
using RmsMeterControlPanel.ActionControls;
using Xunit;

// The program keeps its settings (Properties.Settings) and the config being edited in process-wide
// state, and WinForms under Mono is safest on one thread at a time, so test classes run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RmsMeterControlPanel.Tests
{
    public class ProgramJobTests
    {
        /// <summary>
        /// Searches the whole subtree of root; Single throws when the name is missing or matches
        /// more than one control, so a test fails at the lookup instead of acting on the wrong
        /// control.
        /// </summary>
        static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Descends one menu level per path element, each time looking only in the drop-down of the
        /// item found before; ("Сервис", "Параметры...") finds Сервис on the bar, then Параметры...
        /// under it. OfType skips separators, and an empty path returns null.
        /// </summary>
        static ToolStripMenuItem Menu(Form form, params string[] path)
        {
            ToolStripItemCollection items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        static ToolStripItem Status(Form form, string name)
        {
            // Items[name] matches the item's Name, not its text, and gives null when nothing
            // matches.
            return Find<StatusStrip>(form, "mainStatus").Items[name];
        }

        // Opens a modal dialog through 'open' and lets 'user' act in it once it is shown; a dialog
        // still open afterwards is cancelled so a failed check cannot hang the test.
        static void InDialog<T>(Action open, Action<T> user) where T : Form
        {
            // An exception thrown inside the idle handler is kept here and rethrown on the test's
            // call stack once open has returned, with its original stack trace.
            ExceptionDispatchInfo failure = null;
            // Declared first as null so the lambda can refer to itself and unsubscribe.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                // Idle can fire before the modal form is on screen; returning while still
                // subscribed retries on the next idle pass.
                if (dialog == null) return;
                // Unsubscribed before user runs, so idle passes raised while user works cannot
                // enter the handler a second time.
                Application.Idle -= idle;
                try { user(dialog); }
                catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
                // Giving a modal form a DialogResult closes it, which lets ShowDialog inside open
                // return.
                if (dialog.DialogResult == DialogResult.None) dialog.DialogResult = DialogResult.Cancel;
            };
            Application.Idle += idle;
            // The finally block drops the handler even when no dialog ever showed, so it cannot
            // act in a later test.
            try { open(); }
            finally { Application.Idle -= idle; }
            if (failure != null) failure.Throw();
        }

        /// <summary>
        /// Reads the dialog's private errorProvider field by reflection; GetError gives the message
        /// left on the combo by validation, or an empty string when there is none.
        /// </summary>
        static string ErrorOf(Form dialog, string comboName)
        {
            var provider = (ErrorProvider)dialog.GetType()
                .GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
            return provider.GetError(Find<ComboBox>(dialog, comboName));
        }

        static bool Validate(Form dialog)
        {
            // Validates only the dialog's direct children that are enabled and visible; the result
            // is false as soon as a Validating handler cancels.
            return dialog.ValidateChildren(ValidationConstraints.Enabled | ValidationConstraints.Visible |
                ValidationConstraints.ImmediateChildren);
        }

        [Fact]
        public void ModeSwitchChecksOneItemAndShowsModeStatus()
        {
            using (var form = new MainForm())
            {
                form.Show();
                // The three Режим items in menu order, so index i here matches Checked position i
                // in choose.
                ToolStripMenuItem[] modes = Menu(form, "Режим").DropDownItems.Cast<ToolStripMenuItem>().ToArray();
                var label = Status(form, "mainActionStatusLabel");
                var bar = (ToolStripProgressBar)Status(form, "mainProgressBar");
                Action<int> choose = i =>
                {
                    modes[i].PerformClick();
                    // Exactly one item is checked; choose(1), for example, expects {false, true,
                    // false}.
                    Assert.Equal(new[] { i == 0, i == 1, i == 2 }, modes.Select(m => m.Checked).ToArray());
                    Assert.Equal("RMS meter - Панель управления - " + modes[i].Text, form.Text);
                };

                choose(0);
                choose(1);
                // Начало shows a marquee while it prepares; the bar is looked at as the status arrives.
                var calibration = Find<ActionControl>(form, "CalibrationControl");
                string seen = null;
                calibration.StatusChanged += (s, e) =>
                {
                    // Only the first status is kept, because the port failure that follows
                    // replaces the label text.
                    if (seen == null) seen = label.Text + "|" + bar.Available + "|" + bar.Style;
                };
                // The port failure after the marquee is swallowed; only the status seen on the way
                // matters here.
                Record.Exception(() => Find<Button>(calibration, "buttonInputCalibBegin").PerformClick());
                Assert.Equal("Подготовка...|True|Marquee", seen);

                // Under Mono the port cannot open, so Тестирование reports a link error.
                choose(2);
                Assert.Equal("Ошибка связи с прибором", label.Text);
                Assert.NotNull(label.Image);
                Assert.False(bar.Available);

                // Going back to mode 0 clears the error text and icon left by Тестирование.
                choose(0);
                Assert.True(string.IsNullOrEmpty(label.Text));
                Assert.Null(label.Image);
            }
        }

        static object SavedSettings()
        {
            // Gets the static Default instance of the program's Settings class through reflection.
            return typeof(MainForm).Assembly.GetType("RmsMeterControlPanel.Properties.Settings")
                .GetProperty("Default").GetValue(null);
        }

        [Fact]
        public void ParametersAreCheckedAppliedAndKeptAcrossStarts()
        {
            try
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    InDialog<ParametersForm>(() => Menu(form, "Сервис", "Параметры...").PerformClick(), dialog =>
                    {
                        // Defaults before any change, which the reset in the finally block brings
                        // back.
                        Assert.Equal("COM1", Find<ComboBox>(dialog, "comboBoxPort").Text);
                        Assert.Equal("9600", Find<ComboBox>(dialog, "comboBoxBaudrate").Text);
                        Assert.Equal("100", Find<ComboBox>(dialog, "comboBoxTimeout").Text);

                        // Mono stops validating at the first bad field, so each is checked alone.
                        Find<ComboBox>(dialog, "comboBoxPort").Text = "  ";
                        Assert.False(Validate(dialog));
                        Assert.NotEmpty(ErrorOf(dialog, "comboBoxPort"));
                        // Padded on purpose: the status line expected below shows plain COM7.
                        Find<ComboBox>(dialog, "comboBoxPort").Text = " COM7 ";
                        Find<ComboBox>(dialog, "comboBoxBaudrate").Text = "96k";
                        Assert.False(Validate(dialog));
                        Assert.NotEmpty(ErrorOf(dialog, "comboBoxBaudrate"));

                        Find<ComboBox>(dialog, "comboBoxBaudrate").Text = "19200";
                        // Parity index 2 and stop bits index 2 appear as "E" and "2" in the status
                        // line.
                        Find<ComboBox>(dialog, "comboBoxParity").SelectedIndex = 2;
                        Find<ComboBox>(dialog, "comboBoxStopBits").SelectedIndex = 2;
                        Find<ComboBox>(dialog, "comboBoxTimeout").Text = "300";
                        Find<Button>(dialog, "buttonOK").PerformClick();
                        Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    });
                    Assert.Equal("Порт: COM7 (19200-E-2)   Адрес: 1", Status(form, "mainStatusLabel").Text);
                    form.Close();
                }
                // A second form that is never shown still reads the values saved by the first one.
                using (var form = new MainForm())
                {
                    Assert.Equal("Порт: COM7 (19200-E-2)   Адрес: 1", Status(form, "mainStatusLabel").Text);
                    Menu(form, "Режим", "Конфигурирование").PerformClick();
                    // The timeout reaches the MeterHelper of the config control once that mode is
                    // chosen.
                    Assert.Equal(300, Find<ActionControl>(form, "ConfigControl").MeterHelper.TimeoutMilliseconds);
                }
            }
            finally
            {
                object settings = SavedSettings();
                // Reset is called through reflection on the same Default instance; the form built
                // after it must show the default port line again.
                settings.GetType().GetMethod("Reset").Invoke(settings, null);
            }
            using (var form = new MainForm())
                Assert.Equal("Порт: COM1 (9600-N-1)   Адрес: 1", Status(form, "mainStatusLabel").Text);
        }

        [Fact]
        public void AddressMenuSetsAcceptedAddresses()
        {
            using (var form = new MainForm())
            {
                form.Show();
                var status = Status(form, "mainStatusLabel");
                // The menu item "2" sets the address at once, without a dialog.
                Menu(form, "Устройство", "Адрес", "2").PerformClick();
                Assert.EndsWith("Адрес: 2", status.Text);

                InDialog<DeviceAddressForm>(() => Menu(form, "Устройство", "Адрес", "Задать...").PerformClick(), dialog =>
                {
                    var box = Find<ComboBox>(dialog, "comboBoxAddress");
                    // The dialog opens on the address that is currently set.
                    Assert.Equal("2", box.Text);
                    // 0, 255 and 300 are refused, and 1 and 254 below pass, which pins the
                    // accepted range to 1..254.
                    foreach (string bad in new[] { "0", "255", "300" })
                    {
                        box.Text = bad;
                        Assert.False(Validate(dialog), bad);
                        Assert.NotEmpty(ErrorOf(dialog, "comboBoxAddress"));
                    }
                    box.Text = "1";
                    Assert.True(Validate(dialog));
                    box.Text = "254";
                    Find<Button>(dialog, "buttonOK").PerformClick();
                });
                Assert.EndsWith("Адрес: 254", status.Text);

                Menu(form, "Устройство", "Адрес", "1").PerformClick();
                // Address 1 gives back the whole default line, so nothing else in it changed.
                Assert.Equal("Порт: COM1 (9600-N-1)   Адрес: 1", status.Text);
            }
        }

        // The config mode after Создать → Е854ЭЛ, with its grid, hex editor and view list.
        class ConfigMode
        {
            /// <summary>
            /// The config control, found again on each construction.
            /// </summary>
            public ActionControl Control;
            public PropertyGrid Grid;
            public HexEditor Hex;
            public ToolStripComboBox Views;
            public RmsConverterConfigPage Page;

            /// <summary>
            /// Each construction clicks Создать again, so building a second ConfigMode on the same
            /// form starts a fresh default page.
            /// </summary>
            public ConfigMode(MainForm form)
            {
                Menu(form, "Режим", "Конфигурирование").PerformClick();
                Control = Find<ActionControl>(form, "ConfigControl");
                var strip = Find<ToolStrip>(Control, "toolStrip1");
                ((ToolStripDropDownItem)strip.Items["newToolStripButton"]).DropDownItems
                    .Cast<ToolStripItem>().Single(i => i.Text == "Е854ЭЛ").PerformClick();
                Grid = Find<PropertyGrid>(Control, "propertyEditor");
                Hex = Find<HexEditor>(Control, "hexEditor");
                Views = (ToolStripComboBox)strip.Items["viewComboBox"];
                // The page behind the grid's view object, so reading Page shows every edit made
                // through the grid or the hex view.
                Page = ((RmsConverterConfigPageView)Grid.SelectedObject).Source;
            }

            /// <summary>
            /// Climbs from the selected entry to the root, then descends by label, e.g.
            /// ("Аналоговые выходы", "Выход 1", "Выходной диапазон"); Single throws on a missing or
            /// repeated label.
            /// </summary>
            public GridItem Item(params string[] labels)
            {
                GridItem item = Grid.SelectedGridItem;
                while (item.Parent != null) item = item.Parent;
                foreach (string label in labels)
                    item = item.GridItems.Cast<GridItem>().Single(i => i.Label == label);
                return item;
            }

            // Sets a property from typed text the way the grid does: through the property's
            // converter, with the grid entry as context.
            public void Edit(string text, params string[] labels)
            {
                GridItem item = Item(labels);
                var context = (ITypeDescriptorContext)item;
                PropertyDescriptor property = item.PropertyDescriptor;
                // Converter errors surface here unchanged, before anything is set.
                object value = property.Converter.ConvertFrom(context, CultureInfo.CurrentCulture, text);
                // The setter's exception comes wrapped in TargetInvocationException; the inner one
                // is rethrown with its stack, so a test can expect ArgumentException itself.
                try { property.SetValue(context.Instance, value); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }

            // SaveToFile / LoadFromFile, which the Сохранить / Открыть buttons call after their file dialogs.
            public void Call(string method, string path)
            {
                try
                {
                    // The methods are private instance members of ConfigControl, so they are
                    // invoked through reflection with the file path as the only argument.
                    typeof(ConfigControl).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(Control, new object[] { path });
                }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
        }

        /// <summary>
        /// Reference bytes of a fresh page after SetDefaults, compared against what the form holds.
        /// </summary>
        static byte[] DefaultPage()
        {
            var page = new RmsConverterConfigPage();
            page.SetDefaults();
            return page.GetBytes();
        }

        [Fact]
        public void ConfigIsEditedInGridAndHexView()
        {
            using (var form = new MainForm())
            {
                form.Show();
                var mode = new ConfigMode(form);
                Assert.Equal(new object[] { "профессиональный", "raw" },
                    mode.Views.Items.Cast<object>().Select(v => v.ToString()).ToArray());
                // A newly created page is byte-for-byte the default page.
                Assert.Equal(DefaultPage(), mode.Page.GetBytes());

                mode.Edit("10^3", "Аппаратура", "Множитель входа");
                mode.Edit("DC", "Основные", "Режим измерения");
                var output = mode.Item("Аналоговые выходы", "Выход 1", "Выходной диапазон");
                Assert.Contains("4 .. 20", output.PropertyDescriptor.Converter
                    .GetStandardValues((ITypeDescriptorContext)output).Cast<string>());
                mode.Edit("4 .. 20", "Аналоговые выходы", "Выход 1", "Выходной диапазон");
                // The text "10^3" is stored as exponent 1, and DC clears bit 0 of Flags.
                Assert.Equal(1, mode.Page.NominalInputValueExp);
                Assert.Equal(0, mode.Page.Flags & 1);
                var output1 = mode.Page.AnalogOuts[0];
                // The chosen range text is stored as the numbers 4 and 20.
                Assert.Equal(new[] { 4, 20 }, new int[] { output1.OutputMinValue, output1.OutputMaxValue });

                mode.Views.SelectedItem = "raw";
                Assert.True(mode.Hex.Visible);
                // The editor's window is on screen inside the config control, not left under a hidden parent.
                Assert.True(mode.Control.RectangleToScreen(mode.Control.ClientRectangle)
                    .Contains(mode.Hex.PointToScreen(Point.Empty)));
                Assert.Equal(mode.Page.GetBytes(), mode.Hex.Data);
                // The hex view holds the whole 256-byte page, the same bytes as the page.
                Assert.Equal(256, mode.Hex.Data.Count);

                // Byte 7 holds NominalInputValueExp; the edit reaches the page when the grid is chosen again.
                string[] hex = mode.Hex.Text.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                hex[7] = "02";
                mode.Hex.Text = string.Join(" ", hex);
                // Typing in the hex view alone leaves the page as it was.
                Assert.Equal(1, mode.Page.NominalInputValueExp);
                mode.Views.SelectedIndex = 0;
                Assert.Equal(2, mode.Page.NominalInputValueExp);

                // Записать takes the hex edits as they stand; under Mono the port then fails to open.
                mode.Views.SelectedItem = "raw";
                hex[7] = "03";
                mode.Hex.Text = string.Join(" ", hex);
                // The port failure is swallowed; the page must already hold the value typed in the
                // hex view.
                Record.Exception(() => Find<ToolStrip>(mode.Control, "toolStrip1").Items["writeToolStripButton"].PerformClick());
                Assert.Equal(3, mode.Page.NominalInputValueExp);
            }
        }

        [Fact]
        public void OutputRangeKeepsSignOfSecondNumber()
        {
            using (var form = new MainForm())
            {
                var mode = new ConfigMode(form);
                var settings = mode.Page.AnalogOuts[0];
                // Both ends may be negative; the minus sign of the second number is kept, not read
                // as a separator.
                mode.Edit("-20 .. -4", "Аналоговые выходы", "Выход 1", "Выходной диапазон");
                Assert.Equal(new[] { -20, -4 }, new int[] { settings.OutputMinValue, settings.OutputMaxValue });

                // An upper end below the lower end is refused with ArgumentException from the
                // setter.
                Assert.Throws<ArgumentException>(() =>
                    mode.Edit("4 .. -20", "Аналоговые выходы", "Выход 1", "Выходной диапазон"));
                // The refused edit leaves the earlier range in place.
                Assert.Equal(new[] { -20, -4 }, new int[] { settings.OutputMinValue, settings.OutputMaxValue });
            }
        }

        [Fact]
        public void ConfigFileIsSavedAndOpenedBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var form = new MainForm())
                {
                    var mode = new ConfigMode(form);
                    // Set on the page directly, so the saved bytes differ from the defaults in
                    // more than byte 7.
                    mode.Page.ZeroOffset = -4321;
                    byte[] page = mode.Page.GetBytes();
                    // An edit left in the hex editor is saved too.
                    mode.Views.SelectedItem = "raw";
                    page[7] = 2;
                    // Two uppercase hex digits per byte, joined with spaces, in the same form the
                    // editor shows.
                    mode.Hex.Text = string.Join(" ", page.Select(b => b.ToString("X2")));
                    mode.Call("SaveToFile", path);
                    byte[] sign = Encoding.ASCII.GetBytes("RmsConverter_v1.0_E854EL\0");
                    // The file is the ASCII signature with its trailing zero byte, followed by the
                    // page bytes.
                    Assert.Equal(sign.Concat(page).ToArray(), File.ReadAllBytes(path));

                    // Создать with the grid shown rebuilds the grid's items from the new values.
                    mode.Views.SelectedIndex = 0;
                    // The entry is kept so the next check can show that Создать rebuilt the grid's
                    // entries instead of reusing them.
                    GridItem zero = mode.Item("Расчет", "Смещение нуля");
                    mode = new ConfigMode(form);
                    Assert.Equal(0, mode.Page.ZeroOffset);
                    Assert.NotSame(zero, mode.Item("Расчет", "Смещение нуля"));
                    mode.Call("LoadFromFile", path);
                    // The loaded page matches the saved bytes, including the byte 7 edit from the
                    // hex view.
                    Assert.Equal(page, mode.Page.GetBytes());
                    Assert.Equal("Открыт файл конфигурации Е854ЭЛ", Status(form, "mainActionStatusLabel").Text);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConfigFileWithOtherStartOrShortBodyIsRefused()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var form = new MainForm())
                {
                    var mode = new ConfigMode(form);
                    byte[] body = mode.Page.GetBytes();
                    // A changed byte, so a body that was wrongly taken in would show in the page
                    // bytes.
                    body[7] = 3;

                    File.WriteAllBytes(path,
                        Encoding.ASCII.GetBytes("RmsConverter_v1.0_E854EX\0").Concat(body).ToArray());
                    var ex = Assert.Throws<Exception>(() => mode.Call("LoadFromFile", path));
                    Assert.Equal("Неизвестный формат файла.", ex.Message);

                    // A body cut short is parsed into a spare page first, so the open one is untouched.
                    File.WriteAllBytes(path,
                        Encoding.ASCII.GetBytes("RmsConverter_v1.0_E854EL\0").Concat(body.Take(200)).ToArray());
                    Assert.ThrowsAny<Exception>(() => mode.Call("LoadFromFile", path));
                    // The page still holds the defaults, so nothing from the cut body reached it.
                    Assert.Equal(DefaultPage(), mode.Page.GetBytes());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
