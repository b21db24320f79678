/*
 * Exercises assorted library pieces through their public members: ScaleInfo's choice of axis marks
 * and number format, the ConnectControl combo boxes and their fallbacks, the linear-algebra
 * solver, the CRC, the event order of ControlledCollection, and several parse and compare helpers.
 * Tests that change the thread culture restore it in a finally block, so later tests see the
 * original one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MyLib;
using MyLib.Collections;
using MyLib.Plots;
using MyLib.SerialIO.Controls;
using Xunit;

namespace RmsMeterControlPanel.Tests
{
    // ScaleInfo, ConnectControl and the small helpers.
    public class LibraryTests
    {
        /// <summary>
        /// Invariant formatting keeps "." as the separator in the expected strings whatever the
        /// machine's culture.
        /// </summary>
        static string Join(IEnumerable<float> values)
        {
            return string.Join(";", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The step is the range divided by count, rounded up to a round value: for 0..30 with 4
        /// marks, 7.5 becomes 10. Marks stop at the last one not past the max. The format carries
        /// as many decimals as the step needs. The sample text is zeros as wide as the widest mark,
        /// with a sign when a mark is negative, as -00 for -50.
        /// </summary>
        [Theory]
        [InlineData(0f, 7f, 5, "0;2;4;6", "0", "0")]                 // step 1.4 rounds up to 2
        [InlineData(0f, 1f, 4, "0;0.25;0.5;0.75;1", "0.00", "0.00")] // step 2.5 keeps one more decimal
        [InlineData(0f, 30f, 4, "0;10;20;30", "0", "00")]            // step 7.5 becomes 10
        [InlineData(0f, 22f, 10, "0;2.5;5;7.5;10;12.5;15;17.5;20", "0.0", "00.0")] // 2.2 rounds up to 2.5
        [InlineData(-50f, 50f, 4, "-50;-25;0;25;50", "0", "-00")]
        [InlineData(10f, 0f, 5, "10;8;6;4;2;0", "0", "00")]          // inverted scale
        [InlineData(0.5f, 0.8f, 1, "0.5;0.8", "0.00", "0.00")]       // under 3 marks: only the ends
        public void RecalcScaleChoosesRoundMarksAndFormat(float min, float max, int count, string marks, string format, string sample)
        {
            var scale = new ScaleInfo { MinValue = min, MaxValue = max };
            scale.RecalcScale(count);
            Assert.Equal(marks, Join(scale.Values));
            Assert.Equal(format, scale.Format);
            Assert.Equal(sample, scale.SampleText);
        }

        /// <summary>
        /// CalcFixedGrid(n) resets the range to 0..1 and returns only the n - 1 inner marks at k /
        /// n, leaving out both ends.
        /// </summary>
        [Fact]
        public void FixedGridSplitsZeroToOne()
        {
            var scale = new ScaleInfo();
            scale.CalcFixedGrid(4);
            Assert.Equal("0.25;0.5;0.75", Join(scale.Values));
            Assert.Equal(0f, scale.MinValue);
            Assert.Equal(1f, scale.MaxValue);
            scale.CalcFixedGrid(2);
            Assert.Equal("0.5", Join(scale.Values));
        }

        /// <summary>
        /// Children are looked up by their control names, so renaming a combo box breaks these
        /// helpers.
        /// </summary>
        static ComboBox Combo(ConnectControl control, string name)
        {
            return (ComboBox)control.Controls[name];
        }

        static string[] Items(ConnectControl control, string name)
        {
            return Combo(control, name).Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        /// <summary>
        /// The port list is read from SerialPort.GetPortNames, so the check holds even on a machine
        /// with no ports. InitProperties with values missing from the lists, such as baud rate 0,
        /// Parity.Mark or StopBits.None, falls back to 9600, no parity and two stop bits instead of
        /// throwing.
        /// </summary>
        [Fact]
        public void ConnectControlListsChoicesAndFallsBackToDefaults()
        {
            using (var control = new ConnectControl())
            {
                Assert.Equal(SerialPort.GetPortNames(), Items(control, "comboBoxPort"));
                Assert.Equal(new[] { "1200", "2400", "4800", "9600", "19200", "28800", "38400", "57600", "76800", "115200",
                    "230400", "500000", "1000000" }, Items(control, "comboBoxBaudrate"));
                Assert.Equal(new[] { "нет", "нечетность", "четность" }, Items(control, "comboBoxParity"));
                Assert.Equal(new[] { "1", "1.5", "2" }, Items(control, "comboBoxStopBits"));
                Assert.Equal(9600, control.Baudrate);

                control.InitProperties("", 19200, Parity.Even, StopBits.OnePointFive);
                Assert.Equal(new object[] { 19200, Parity.Even, StopBits.OnePointFive },
                    new object[] { control.Baudrate, control.Parity, control.StopBits });

                control.InitProperties("", 0, Parity.Mark, StopBits.None);
                Assert.Equal(new object[] { 9600, Parity.None, StopBits.Two },
                    new object[] { control.Baudrate, control.Parity, control.StopBits });
            }
        }

        /// <summary>
        /// Setting Style moves the combo boxes each time. Horizontal puts them in one row at y 16,
        /// with the port at x 3 and stop bits at x 269; vertical stacks them in a column at x 71,
        /// from y 3 to y 84.
        /// </summary>
        [Fact]
        public void ConnectControlStyleSwitchesLayout()
        {
            using (var control = new ConnectControl())
            {
                Assert.Equal(ConnectControl.LayoutStyle.Vertical, control.Style);
                control.Style = ConnectControl.LayoutStyle.Horizontal;
                Assert.Equal(new Point(3, 16), Combo(control, "comboBoxPort").Location);
                Assert.Equal(new Point(269, 16), Combo(control, "comboBoxStopBits").Location);
                control.Style = ConnectControl.LayoutStyle.Vertical;
                Assert.Equal(new Point(71, 3), Combo(control, "comboBoxPort").Location);
                Assert.Equal(new Point(71, 84), Combo(control, "comboBoxStopBits").Location);
            }
        }

        /// <summary>
        /// The setters reject values outside their lists with exceptions. The Baudrate getter
        /// reports -1 when the combo text does not parse as a number, here because it holds letters
        /// O.
        /// </summary>
        [Fact]
        public void ConnectControlRefusesInvalidValues()
        {
            using (var control = new ConnectControl())
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => control.Baudrate = 0);
                Assert.Throws<ArgumentException>(() => control.Parity = Parity.Space);
                Assert.Throws<ArgumentException>(() => control.StopBits = StopBits.None);
                Combo(control, "comboBoxBaudrate").Text = "96OO";
                Assert.Equal(-1, control.Baudrate);
            }
        }

        [Fact]
        public void ResolveSlaePivotsAndSolves()
        {
            // First pivot is zero, so a row swap is needed; the answer is (1, 2, 3).
            var slae = new double[,] { { 0, 2, 1, 7 }, { 1, 1, 1, 6 }, { 2, 1, 3, 13 } };
            // The matrix is augmented: each row holds the coefficients followed by the right-hand
            // side, so a 3 by 4 array gives three unknowns.
            double[] x = LinearAlgebra.ResolveSlae(slae);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, x.Select(v => Math.Round(v, 12)));
            // The first element is still zero after the solve, so the row swap is not made in the
            // caller's array.
            Assert.Equal(0, slae[0, 0]);
        }

        /// <summary>
        /// Singular systems give null instead of throwing, so callers must check the result.
        /// </summary>
        [Fact]
        public void ResolveSlaeGivesNullForSingularSystems()
        {
            Assert.Null(LinearAlgebra.ResolveSlae(new double[,] { { 0, 1, 1 }, { 0, 2, 2 } }));  // zero column
            Assert.Null(LinearAlgebra.ResolveSlae(new double[,] { { 1, 2, 3 }, { 2, 4, 7 } }));  // zero last pivot
        }

        [Fact]
        public void DeterminantAndInvert()
        {
            var m5 = new double[,] { { 2, 0, 1, 3, 1 }, { 1, 1, 0, 2, 0 }, { 0, 3, 1, 1, 2 }, { 4, 1, 2, 0, 1 }, { 1, 2, 0, 1, 3 } };
            // The last argument is the number of decimal places compared, which absorbs rounding
            // in the elimination.
            Assert.Equal(-98, LinearAlgebra.Determinant(m5), 9);

            var m = new double[,] { { 2, 0, 1, 3 }, { 1, 1, 0, 2 }, { 0, 3, 1, 1 }, { 4, 1, 2, 0 } };
            double[,] inv = LinearAlgebra.Invert(m);
            // The inverse is checked by multiplying m by it and comparing every cell with the
            // identity matrix.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    Assert.Equal(i == j ? 1 : 0, Enumerable.Range(0, 4).Sum(k => m[i, k] * inv[k, j]), 9);

            // The matrix 1 2 / 2 4 has determinant 0, so no inverse exists and null comes back.
            Assert.Null(LinearAlgebra.Invert(new double[,] { { 1, 2 }, { 2, 4 } }));
        }

        [Fact]
        public void Crc16OfKnownModbusFrame()
        {
            // 0xA001 is the reflected form of the Modbus polynomial 0x8005. Calc takes the buffer,
            // a start, a count and the starting CRC value, which is 0xFFFF for a fresh frame.
            var crc = new Crc16(0xA001);
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A };
            Assert.Equal(0xCDC5, crc.Calc(frame, 0, 6, 0xFFFF));   // sent as C5 CD
            // The initial value continues a CRC computed over the earlier bytes.
            Assert.Equal(0xCDC5, crc.Calc(frame, 2, 4, crc.Calc(frame, 0, 2, 0xFFFF)));
        }

        [Fact]
        public void ControlledCollectionRaisesAndHonoursCancel()
        {
            // The log records each event with its action, index and item, so the final list fixes
            // both the order of events and which operations were vetoed.
            var list = new ControlledCollection<string> { "a" };
            var log = new List<string>();
            list.Changing += (s, e) => { log.Add("ing " + e.Action + " " + e.Index + " " + e.NewItem); e.Cancel = e.NewItem == "veto"; };
            list.Changed += (s, e) => log.Add("ed " + e.Action + " " + e.Index + " " + e.OldItem);
            list.Clearing += (s, e) => { log.Add("clearing"); e.Cancel = list.Count > 1; };
            list.Cleared += (s, e) => log.Add("cleared");

            // Adding "veto" is cancelled in Changing, so no Changed follows and the list keeps one
            // item. "b" is inserted at index 1, and setting index 0 reports the old "a". The first
            // Clear is cancelled because two items remain, and removing index 0 takes "c". The
            // last Clear sees one item, goes through and empties the list; Clear raises only
            // Clearing and Cleared, with no Changing per item.
            list.Add("veto");
            list.Add("b");
            list[0] = "c";
            list.Clear();
            list.RemoveAt(0);
            list.Clear();

            Assert.Empty(list);
            Assert.Equal(new[] { "ing Insert 1 veto", "ing Insert 1 b", "ed Insert 1 ", "ing Set 0 c", "ed Set 0 a",
                "clearing", "ing Remove 0 ", "ed Remove 0 c", "clearing", "cleared" }, log);
        }

        [Theory]
        [InlineData("", "1.5")]
        [InlineData("", "1,5")]
        [InlineData("ru-RU", "1.5")]
        [InlineData("ru-RU", "1,5")]
        public void ParseToDoubleAcceptsEitherSeparator(string culture, string text)
        {
            // The culture is set per case and restored in finally, so it cannot leak into other
            // tests on the same thread; an empty name gives the invariant culture.
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                double value;
                Assert.True(MyLib.Parse.ToDouble(text, out value));
                Assert.Equal(1.5, value);
                // Trailing characters make the whole parse fail rather than reading the leading
                // number.
                Assert.False(MyLib.Parse.ToDouble("1.5x", out value));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void DescriptedValueEqualsItsRawValue()
        {
            // Equality ignores the description: a DescriptedValue equals its raw value and any
            // other DescriptedValue with the same value. The int 1 is not equal even though
            // Parity.Odd has that number, since the type differs. The hash code matches the raw
            // value's, in keeping with that equality.
            var odd = new DescriptedValue<Parity>(Parity.Odd, "нечетность");
            Assert.True(odd.Equals(Parity.Odd));
            Assert.True(odd.Equals(new DescriptedValue<Parity>(Parity.Odd, "другое")));
            Assert.False(odd.Equals(Parity.Even));
            Assert.False(odd.Equals(1));
            Assert.Equal(Parity.Odd.GetHashCode(), odd.GetHashCode());
        }

        [Theory]
        [InlineData(1, 0, 3, true)]
        [InlineData(1, 0, 4, false)]   // listA too short
        [InlineData(0, 2, 2, false)]   // listB too short
        [InlineData(0, 0, 2, false)]   // values differ
        [InlineData(4, 3, 0, true)]
        public void ListToolsEqualsComparesRanges(int startA, int startB, int count, bool expected)
        {
            // Both lists compare count items from their start positions. A range reaching past
            // either end gives false instead of an exception, and a count of 0 gives true even
            // when both starts equal the list lengths.
            Assert.Equal(expected, ListTools.Equals(new[] { 9, 1, 2, 3 }, startA, new[] { 1, 2, 3 }, startB, count));
        }
    }
}
