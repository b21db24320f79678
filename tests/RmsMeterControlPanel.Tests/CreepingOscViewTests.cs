using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MyLib.Plots;
using RmsMeterControlPanel.ActionControls;
using Xunit;

namespace RmsMeterControlPanel.Tests
{
    public class CreepingOscViewTests
    {
        static CreepingOscView CreateView(Oscillogram osc)
        {
            var view = new CreepingOscView
            {
                Size = new Size(443, 197),
                BackColor = Color.Black,
                Padding = new Padding(15, 10, 15, 10),
                OscillogramPadding = 0.1f,
                OscillogramPaddingSpread = 0.05f,
            };
            view.Oscillograms.Add(osc);
            view.RightScale = osc.Scale;
            view.HorizontalGridScale = osc.Scale;
            view.DragScale = osc.Scale;
            view.VerticalGridScale = new ScaleInfo();
            view.VerticalGridScale.CalcFixedGrid(9);
            return view;
        }

        [Fact]
        public void TickScalesValuesAndDrawsThemWithThePen()
        {
            var osc = new Oscillogram { Scale = new ScaleInfo(), Values = new List<float> { 10, 12, 11, 14, 13, 10 }, Pen = Pens.LimeGreen };
            using (var view = CreateView(osc))
            using (var bmp = new Bitmap(443, 197))
            {
                view.Tick();
                // Values span 10..14, so 10 % padding of 4 gives 9.6..14.4.
                Assert.Equal(9.6f, osc.Scale.MinValue, 3);
                Assert.Equal(14.4f, osc.Scale.MaxValue, 3);

                view.DrawToBitmap(bmp, new Rectangle(0, 0, 443, 197));
                int lime = Color.LimeGreen.ToArgb();
                bool found = false;
                for (int x = 15; x < 428 && !found; x++)
                    for (int y = 10; y < 187 && !found; y++)
                        found = bmp.GetPixel(x, y).ToArgb() == lime;
                Assert.True(found);
            }
        }

        [Fact]
        public void RangeMovesOnlyForValuesOutsideItUnlessFixed()
        {
            var osc = new Oscillogram { Scale = new ScaleInfo(), Values = new List<float> { 10, 14 }, Pen = Pens.LimeGreen };
            using (var view = CreateView(osc))
            {
                view.Tick();
                // 9.5..14.5 is wider than the 9.6..14.4 a recalculation would give but within
                // padding plus spread, so an inside value leaves it alone.
                osc.Scale.MinValue = 9.5f;
                osc.Scale.MaxValue = 14.5f;
                osc.Values.Add(12);
                view.Tick();
                Assert.Equal(9.5f, osc.Scale.MinValue);
                Assert.Equal(14.5f, osc.Scale.MaxValue);

                osc.Values.Add(100);
                view.Tick();
                Assert.True(osc.Scale.MaxValue > 100 && osc.Scale.MinValue < 10);

                osc.Scale.Fixed = true;
                float min = osc.Scale.MinValue, max = osc.Scale.MaxValue;
                osc.Values.Add(-500);
                view.Tick();
                Assert.Equal(min, osc.Scale.MinValue);
                Assert.Equal(max, osc.Scale.MaxValue);
            }
        }

        [Fact]
        public void FrequencyPriorityGivesItTheRightScaleGridAndDrag()
        {
            using (var control = new TestControl())
            {
                var view = (CreepingOscView)control.Controls.Find("oscView", true).Single();
                var freq = (CheckBox)control.Controls.Find("checkBoxFreq", true).Single();
                var priority = (ComboBox)control.Controls.Find("comboBoxPriority", true).Single();

                freq.Checked = true;
                Assert.Equal(2, view.Oscillograms.Count);
                Assert.True(priority.Enabled);

                priority.SelectedIndex = 1;
                ScaleInfo freqScale = view.Oscillograms[1].Scale;
                Assert.Same(freqScale, view.RightScale);
                Assert.Same(freqScale, view.HorizontalGridScale);
                Assert.Same(freqScale, view.DragScale);
            }
        }
    }
}
