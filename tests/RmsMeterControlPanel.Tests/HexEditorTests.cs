using System;
using System.Linq;
using System.Windows.Forms;
using MyLib;
using Xunit;

namespace RmsMeterControlPanel.Tests
{
    // HexEditor shows bytes in groups; typed digits, Delete and Backspace edit Data.
    public class HexEditorTests
    {
        // Feeds keys through the control's own key handlers, as the window would.
        class KeyedHexEditor : HexEditor
        {
            public void Type(string keys)
            {
                foreach (char c in keys)
                {
                    if (c == '<') OnKeyDown(new KeyEventArgs(Keys.Back));
                    else if (c == '>') OnKeyDown(new KeyEventArgs(Keys.Delete));
                    else OnKeyPress(new KeyPressEventArgs(c));
                }
            }
        }

        static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        static string Hex(KeyedHexEditor editor)
        {
            return string.Concat(editor.Data.Select(b => b.ToString("X2")));
        }

        [Fact]
        public void ShowsGroupedHexAndTypedDigitsAppendAByte()
        {
            using (var editor = new KeyedHexEditor())
            {
                int changes = 0;
                editor.DataChanged += delegate { changes++; };
                editor.SetData(new byte[] { 0x00, 0x01, 0x02, 0x0A, 0xFF, 0x10 });
                Assert.Equal("00 01 02 0A   FF 10 ", editor.Text);
                Assert.Equal(1, changes);

                editor.SelectionStart = editor.Text.Length;
                editor.Type("a5");
                Assert.Equal("000102" + "0AFF10A5", Hex(editor));
                Assert.Equal("00 01 02 0A   FF 10 A5 ", editor.Text);
                Assert.Equal(3, changes);
            }
        }

        // Offsets count a line break as one char; Windows' two-char break is added past the first line.
        static int TextOffset(int offset)
        {
            return offset > 53 ? offset + Environment.NewLine.Length - 1 : offset;
        }

        // '<' = Backspace, '>' = Delete; caret is a text offset in "12 34 " (1 = inside byte 0).
        [Theory]
        [InlineData("1234", 0, 0, ">", "34", 1)]      // Delete before a byte removes it
        [InlineData("1234", 1, 0, ">", "1034", 1)]    // Delete after the high digit clears the low one
        [InlineData("1034", 1, 0, ">", "34", 1)]      // ... or removes the byte if the low digit is 0
        [InlineData("1234", 6, 0, ">", "1234", 0)]    // Delete past the end does nothing
        [InlineData("1234", 1, 0, "<", "34", 1)]      // Backspace after the high digit removes the byte
        [InlineData("1234", 3, 0, "<", "1034", 1)]    // Backspace at a byte start clears the previous low digit
        [InlineData("1234", 0, 0, "<", "1234", 0)]    // Backspace at the start does nothing
        [InlineData("1234", 1, 0, "F", "1F34", 1)]    // a digit after the high digit sets the low one
        [InlineData("1234", 3, 0, "F", "12F034", 1)]  // a digit at a byte start inserts a byte
        [InlineData("1234", 3, 0, "x", "1234", 0)]    // a non-hex key is ignored
        [InlineData("123456", 3, 3, "<", "1256", 1)]  // a selection is deleted whole
        [InlineData("123456", 1, 4, "7", "7056", 1)]  // a digit replaces a selection widened to bytes
        // 17 bytes: byte 16 starts the second line (line = 4 groups of 11 chars, 3 gaps of 3, newline).
        [InlineData("000102030405060708090A0B0C0D0E0F10", 55, 0, "9", "000102030405060708090A0B0C0D0E0F19", 1)]
        // A selection over the line break (0E 0F | 10 11), and one over the whole text, edit only what they hold.
        [InlineData("000102030405060708090A0B0C0D0E0F10111213", 48, 12, ">", "000102030405060708090A0B0C0D1213", 1)]
        [InlineData("000102030405060708090A0B0C0D0E0F10", 0, 57, "A", "A0", 1)]
        public void EditKeysChangeDataByNibbleRules(string data, int caret, int selection, string keys, string expected, int changes)
        {
            using (var editor = new KeyedHexEditor())
            {
                editor.SetData(Bytes(data));
                int raised = 0;
                editor.DataChanged += delegate { raised++; };
                editor.SelectionStart = TextOffset(caret);
                editor.SelectionLength = TextOffset(caret + selection) - TextOffset(caret);

                editor.Type(keys);

                Assert.Equal(expected, Hex(editor));
                Assert.Equal(changes, raised);
            }
        }

        [Fact]
        public void PastedTextIsParsedAndRegrouped()
        {
            using (var editor = new KeyedHexEditor())
            {
                editor.Text = "ab, c 0102 zz 7";
                Assert.Equal("AB0C010207", Hex(editor));
                Assert.Equal("AB 0C 01 02   07 ", editor.Text);
            }
        }
    }
}
