/*
 * Checks what needs no device: the main form's mode list, default port line and window title, the
 * config page's 256-byte round trip, and the Modbus RTU parser's reading of an exception reply.
 */
using System.Linq;
using System.Windows.Forms;
using LanvaDor.RmsConverter;
using MyLib.SerialIO.ModbusRtu;
using RmsMeterControlPanel;
using Xunit;

namespace RmsMeterControlPanel.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainFormListsModesAndShowsDefaultPort()
        {
            using (var form = new MainForm())
            {
                // Item 0 of the menu bar is Режим.
                var mode = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
                Assert.Equal(new[] { "Конфигурирование", "Калибровка", "Тестирование" },
                    mode.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
                var status = (StatusStrip)form.Controls.Find("mainStatus", true).Single();
                Assert.Contains(status.Items.Cast<ToolStripItem>(), i => i.Text == "Порт: COM1 (9600-N-1)   Адрес: 1");

                mode.DropDownItems[0].PerformClick();
                Assert.Equal("RMS meter - Панель управления - Конфигурирование", form.Text);
            }
        }

        [Fact]
        public void ConfigPageIs256BytesAndRoundTrips()
        {
            var page = new RmsConverterConfigPage();
            page.SetDefaults();
            Assert.Equal(256, page.Length);
            page.ZeroOffset = -12345;
            page.NominalInputValue = 2.5f;
            byte[] bytes = page.GetBytes();
            Assert.Equal(256, bytes.Length);

            var back = new RmsConverterConfigPage();
            // Setting the bytes back must give the same values and the same bytes.
            back.SetBytes(bytes, 0, bytes.Length);
            Assert.Equal(-12345, back.ZeroOffset);
            Assert.Equal(2.5f, back.NominalInputValue);
            Assert.Equal(bytes, back.GetBytes());
        }

        [Fact]
        public void ExceptionReplyParsesAsErrorResponse()
        {
            var parser = new ModbusRtuParser();
            parser.AddDefaultResponses();
            // Address 1, then function 0x14 with the Modbus exception bit 0x80 set, exception code
            // 2, and two CRC bytes filled in below.
            byte[] frame = { 0x01, 0x94, 0x02, 0, 0 };
            // The Modbus RTU CRC is taken over the first three bytes, starting from 0xffff, and
            // stored low byte first.
            ushort crc = ModbusRtuTools.Crc.Calc(frame, 0, 3, 0xffff);
            frame[3] = (byte)crc;
            frame[4] = (byte)(crc >> 8);

            int length;
            var error = Assert.IsType<ErrorResponse>(parser.Parse(frame, 0, out length));
            Assert.Equal(5, length);
            // The parser strips the exception bit and reports the function that was asked for.
            Assert.Equal(0x14, error.NormalFunctionCode);
            Assert.Equal(2, error.ExceptionCode);
        }
    }
}
