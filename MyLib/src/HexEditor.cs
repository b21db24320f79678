/*
 * Shows a byte list as hex text and edits the bytes rather than the text: two uppercase digits per
 * byte, spaces between bytes, three-space splitters between groups, and GroupLength × GroupsCount
 * bytes per line. Key handlers map the caret's text offset to a byte and digit, change data,
 * rebuild the text with UpdateView, restore the caret and raise DataChanged. Text changed any
 * other way is reparsed into bytes, and lockTextChanged keeps the control's own writes out of that
 * path.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;

namespace MyLib
{
	public class HexEditor : TextBox
	{
		#region Variables

		static Regex byteRegex;
		static string hexChars;
		static string[] convTable;
		static char byteSplitter;
		static string groupSplitter;
		
		private List<byte> data = new List<byte>();
		
		/// <summary>
		/// Live read-only view of data; data is refilled but never reassigned, so the view stays
		/// current.
		/// </summary>
		private ReadOnlyCollection<byte> readOnlyData;
		
		[Browsable(true)]
		[DefaultValue(4)]
		public int GroupLength
		{
			get { return groupLength; }
			set
			{
				if (groupLength == value) return;
				if (value < 1) throw new ArgumentOutOfRangeException();
				
				groupLength = value;
				if (autoGroupsCount) groupsCount = GetAutoGroupsCount();
				UpdateView(true);
			}
		}
		private int groupLength = 4;

		[Browsable(true)]
		[DefaultValue(4)]
		public int GroupsCount
		{
			get { return groupsCount; }
			set
			{
				// The early return matters because size and font changes set this repeatedly, and
				// an equal count then skips the redraw.
				if (groupsCount == value) return;
				if (value < 1) throw new ArgumentOutOfRangeException();
				
				groupsCount = value;
				UpdateView(true);
			}
		}
		private int groupsCount = 4;
		
		[Browsable(true)]
		[DefaultValue(false)]
		public bool AutoGroupsCount
		{
			get { return autoGroupsCount; }
			set
			{
				if (autoGroupsCount == value) return;
				autoGroupsCount = value;
				
				if (autoGroupsCount)
				{
					GroupsCount = GetAutoGroupsCount();
				}
			}
		}
		private bool autoGroupsCount;
		
		/// <summary>
		/// Length of the selected text; Mono's base property counts a line break more than once.
		/// </summary>
		public override int SelectionLength
		{
			get { return SelectedText.Length; }
			set { base.SelectionLength = value; }
		}
		
		public ReadOnlyCollection<byte> Data
		{
			get { return readOnlyData; }
		}
		
		/// <summary>
		/// Above zero during the control's own Text writes, so OnTextChanged does not reparse them
		/// into data.
		/// </summary>
		private int lockTextChanged;
		
		#endregion
		
		#region Private

		static HexEditor()
		{
			// Matches one or two hex digits greedily, so Parse reads "ABC" as 0xAB then 0x0C; any
			// other character only separates matches.
			byteRegex = new Regex("[0-9A-Fa-f]{1,2}", RegexOptions.Compiled);
			hexChars = "0123456789ABCDEF";
			byteSplitter = ' ';
			groupSplitter = "   ";
			
			// Two-digit uppercase strings for all 256 byte values, e.g. 10 gives "0A", so
			// GetTextView indexes instead of formatting each byte.
			convTable = new string[256];
			for (int i = 0; i < 256; i++)
			{
				convTable[i] = i.ToString("X2");
			}
		}
		
		public HexEditor()
		{
			readOnlyData = data.AsReadOnly();
			
			InitializeComponent();
			UpdateCharWidth();
		}

		/// <summary>
		/// Multiline without word wrap, so lines break only where GetTextView puts line breaks, as
		/// the offset arithmetic assumes.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			
			this.CharacterCasing = CharacterCasing.Upper;
			this.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0xCC)));
			this.MaxLength = int.MaxValue;
			this.Multiline = true;
			this.ScrollBars = ScrollBars.Both;
			this.Size = new Size(200, 100);
			this.WordWrap = false;
			
			this.ResumeLayout(false);
		}
		
		private int LineLength
		{
			get { return groupLength * groupsCount; }
		}
		
		/// <summary>
		/// Two digits per byte plus a separating space, with none after the last byte: 4 bytes take
		/// 11 chars.
		/// </summary>
		private int CharsInGroup
		{
			get { return groupLength * 3 - 1; }
		}
		
		/// <summary>
		/// Groups, splitters between them and one line break: with defaults and a two-char new
		/// line, 4 × (11 + 3) − 3 + 2 = 55; this must match what GetTextView's AppendLine writes.
		/// </summary>
		private int CharsInLine
		{
			get { return groupsCount * (CharsInGroup + groupSplitter.Length) - groupSplitter.Length + System.Environment.NewLine.Length; }
		}

		#region Caret position

		/// <summary>
		/// Half false is before byte ByteIndex and Half true is between its two digits; Next and
		/// Previous step one digit, e.g. (5,false) → (5,true) → (6,false).
		/// </summary>
		struct CaretPosition
		{
			public int ByteIndex;
			public bool Half;
			
			public CaretPosition(int byteIndex, bool halfByte)
			{
				ByteIndex = byteIndex;
				Half = halfByte;
			}
			
			public CaretPosition Previous()
			{
				return new CaretPosition(ByteIndex - (Half ? 0 : 1), !Half);
			}
			
			public CaretPosition Next()
			{
				return new CaretPosition(ByteIndex + (Half ? 1 : 0), !Half);
			}
		}
		
		private CaretPosition GetCaretPosition(int offset)
		{
			bool half = false;
			int byteIndex = offset / CharsInLine * LineLength;
			int lineOffset = offset % CharsInLine;
			
			int group = lineOffset / (CharsInGroup + groupSplitter.Length);
			if (group > groupsCount) group = groupsCount;
			byteIndex += group * groupLength;
			lineOffset -= group * (CharsInGroup + groupSplitter.Length);
			
			if (group < groupsCount)
			{
				int groupOffset = lineOffset / 3;
				// An offset inside a group splitter yields groupOffset equal to groupLength, which
				// is the next group's first byte.
				if (groupOffset > groupLength) groupOffset = groupLength;
				byteIndex += groupOffset;
				lineOffset -= groupOffset * 3;
				
				// Within a byte, 0 is before the high digit, 1 is between the digits, and 2, the
				// following space, means the next byte.
				if (groupOffset < groupLength)
				{
					// Space placed after printed byte
					if (lineOffset >= 2)
						byteIndex++;
					else
						half = lineOffset == 1;
				}
			}
			
			return new CaretPosition(byteIndex, half);
		}
		
		/// <summary>
		/// Inverse of GetCaretPosition: (18, true) gives 55 + 2 × 3 + 1 = 62. An index that is a
		/// multiple of LineLength lands at the start of the next line.
		/// </summary>
		private void SetCaretPosition(CaretPosition caretPosition)
		{
			int textOffset = caretPosition.ByteIndex / LineLength * CharsInLine;
			int lineOffset = caretPosition.ByteIndex % LineLength;
			
			textOffset += lineOffset / groupLength * (CharsInGroup + groupSplitter.Length);
			lineOffset %= groupLength;
			
			textOffset += lineOffset * 3 + (caretPosition.Half ? 1 : 0);
			// Collapse first, since setting only SelectionStart keeps the old length and would
			// leave text selected.
			SelectionLength = 0;
			SelectionStart = textOffset;
			ScrollToCaret();
		}
		#endregion
		
		#region Parse

		private static List<byte> Parse(string s)
		{
			var result = new List<byte>();
			
			var match = byteRegex.Match(s);
			while (match.Success)
			{
				result.Add(Convert.ToByte(match.Value, 16));
				match = match.NextMatch();
			}
		
			return result;
		}
		#endregion
		
		#region View
			
		private string GetTextView()
		{
			if (data.Count <= 0) return string.Empty;

			var sb = new StringBuilder((data.Count / LineLength + 1) * CharsInLine);
			sb.Append(convTable[data[0]]);

			for (int i = 1; i < data.Count; i++)
			{
				if (i % LineLength == 0) {
					sb.AppendLine();
				} else if (i % groupLength == 0) {
					sb.Append(groupSplitter);
				} else {
					sb.Append(byteSplitter);
				}
				sb.Append(convTable[data[i]]);
			}

			// The trailing separator gives the caret after the last byte a text position where
			// typing appends: bytes 0 to 4 render as "00 01 02 03   04 ".
			if (data.Count % LineLength == 0) {
				sb.AppendLine();
			} else if (data.Count % groupLength == 0) {
				sb.Append(groupSplitter);
			} else {
				sb.Append(byteSplitter);
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Generates text view for current data collection
		/// </summary>
		/// <param name="saveCaretPosition">True if selection must be saved, otherwise false</param>
		private void UpdateView(bool saveCaretPosition)
		{
			string view = GetTextView();
			int selectionStart = 0;
			int selectionLength = 0;

			if (saveCaretPosition)
			{
				selectionStart = SelectionStart;
				selectionLength = SelectionLength;

				if (selectionStart > view.Length) selectionStart = view.Length;
				if (selectionLength > view.Length - selectionStart)
					selectionLength = view.Length - selectionStart;

				SelectionLength = 0;
			}

			lockTextChanged++;
			Text = view;
			lockTextChanged--;

			if (saveCaretPosition)
			{
				SelectionStart = selectionStart;
				SelectionLength = selectionLength;

				ScrollToCaret();
			}
		}
		#endregion
		
		// If selected half byte, corrects it
		private void CorrectSelection()
		{
			if (SelectionLength <= 0) return;
			// Widens an edge that sits between digits to whole bytes: with defaults, selecting
			// offsets 1 to 4 becomes 0 to 5, covering bytes 0 and 1.
			if (GetCaretPosition(SelectionStart).Half)
			{
				SelectionStart--;
				SelectionLength++;
			}
			if (GetCaretPosition(SelectionStart + SelectionLength).Half)
			{
				SelectionLength++;
			}
		}
		
		#region Edit
		
		/// <summary>
		/// Removed selected block. 
		/// </summary>
		private void ProcessDeleteSelected()
		{
			// Removes the start byte through the end byte, and includes the end byte only if the
			// end sits between its digits, so offsets 0 to 5 remove bytes 0 and 1.
			CaretPosition start = GetCaretPosition(SelectionStart);
			CaretPosition end = GetCaretPosition(SelectionStart + SelectionLength);
			
			data.RemoveRange(
				start.ByteIndex,
				end.ByteIndex - start.ByteIndex + (end.Half ? 1 : 0)
			);
			
			UpdateView(false);
			SetCaretPosition(new CaretPosition(start.ByteIndex, false));
			OnDataChanged();
		}
		
		/// <summary>
		/// Process key Delete
		/// </summary>
		private void ProcessDelete()
		{
			if (SelectionLength > 0)
			{
				ProcessDeleteSelected();
				return;
			}
			
			CaretPosition caretPosition = GetCaretPosition(SelectionStart);
			if (caretPosition.ByteIndex >= data.Count) return;
			// Between digits with a nonzero low digit, Delete clears that digit (0xA5 → 0xA0) and
			// a second press removes the byte; in every other case the byte is removed at once.
			caretPosition.Half &= (data[caretPosition.ByteIndex] & 0xF) > 0;
			
			if (caretPosition.Half) data[caretPosition.ByteIndex] &= 0xF0;
			else data.RemoveAt(caretPosition.ByteIndex);
			
			UpdateView(false);
			SetCaretPosition(caretPosition);
			OnDataChanged();
		}
		
		/// <summary>
		/// Process key <<Backspace>>
		/// </summary>
		private void ProcessBackspace()
		{
			if (SelectionLength > 0)
			{
				ProcessDeleteSelected();
				return;
			}
			
			CaretPosition caretPosition = GetCaretPosition(SelectionStart);
			// Between digits, Backspace removes that byte. After a byte, it clears the previous
			// byte's low digit and moves between that byte's digits, so removing a byte this way
			// takes two presses.
			if (caretPosition.ByteIndex == 0 && !caretPosition.Half) return;
			
			if (caretPosition.Half) data.RemoveAt(caretPosition.ByteIndex);
			else data[caretPosition.ByteIndex - 1] &= 0xF0;
			
			UpdateView(false);
			SetCaretPosition(caretPosition.Previous());
			OnDataChanged();
		}
		
		/// <summary>
		/// Process key <see cref="char" /> in <see cref="OnKeyPress(KeyPressEventArgs)">OnKeyPress</see>
		/// </summary>
		/// <param name="ch">Symbol</param>
		private void ProcessChar(char ch)
		{
			ch = char.ToUpper(ch);
			int index = hexChars.IndexOf(ch);
			if (index == -1) return;
			CaretPosition caretPosition = GetCaretPosition(SelectionStart);

			if (SelectionLength > 0)
			{
				caretPosition.Half = false;
				CaretPosition end = GetCaretPosition(SelectionStart + SelectionLength);
				data.RemoveRange(caretPosition.ByteIndex, end.ByteIndex - caretPosition.ByteIndex + (end.Half ? 1 : 0));
			}

			// Sets the low digit only between the digits of an existing byte; otherwise the digit
			// is inserted as a new byte's high half. At (3,false), 'B' inserts 0xB0 and moves to
			// (3,true), then '7' gives 0xB7 and moves to (4,false).
			if (caretPosition.Half && caretPosition.ByteIndex < data.Count)
				data[caretPosition.ByteIndex] = (byte)((data[caretPosition.ByteIndex] & 0xF0) | index);
			else
				data.Insert(caretPosition.ByteIndex, (byte)(index << 4));

			UpdateView(false);
			SetCaretPosition(caretPosition.Next());
			OnDataChanged();
		}
		#endregion
		
		// Calculates width of one char
		private void UpdateCharWidth()
		{
			// Measuring overwrites Text, so text and selection are saved, and the lock keeps the
			// sample out of data.
			int selectionStart = SelectionStart;
			int selectionLength = SelectionLength;
			string text = Text;
			lockTextChanged++;
			
			// Character width is measured from a two-char sample, then text and selection are
			// restored. The positions need the handle, which Mono does not create on demand; one made
			// here is destroyed again, since Mono would keep it away from the parent added later.
			bool ownHandle = !IsHandleCreated;
			if (ownHandle) CreateHandle();
			Text = "00";
			Point p1 = GetPositionFromCharIndex(0);
			Point p2 = GetPositionFromCharIndex(1);
			
			Text = text;
			lockTextChanged--;
			SelectionLength = 0;
			SelectionStart = selectionStart;
			SelectionLength = selectionLength;
			ScrollToCaret();
			if (ownHandle) DestroyHandle();
			
			charWidth = p2.X - p1.X;
		}
		
		// Gets groups count for auto groups count mode
		private int GetAutoGroupsCount()
		{
			// Always at least one group: a width of 400 with 7-pixel chars gives (400 − 10) / 7 −
			// 11 = 44 spare chars, and 44 / 14 = 3 more groups.
			int fitChars = (ClientSize.Width - 10) / charWidth - CharsInGroup;
			return 1 + (fitChars <= 0 ? 0 : fitChars / (CharsInGroup + groupSplitter.Length));
		}
		
		private int charWidth;
		
		#endregion
		
		/// <summary>
		/// Sets data collection and generates new view
		/// </summary>
		/// <param name="data">New data collection</param>
		public void SetData(IEnumerable<byte> data)
		{
			// Refills the same list instead of replacing it, because readOnlyData wraps this
			// instance.
			this.data.Clear();
			this.data.AddRange(data);
			
			UpdateView(true);
			OnDataChanged();
		}
		
		#region Events & Overrides
		
		/// <summary>
		/// Occurs after data changed
		/// </summary>
		public event EventHandler DataChanged;
		
		private void OnDataChanged()
		{
			if (DataChanged != null) DataChanged(this, EventArgs.Empty);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Keys are matched on the full KeyData, so only unmodified presses are handled and
			// suppressed here; Shift+arrow reaches the base handler, and CorrectSelection rounds
			// the result on key-up.
			if (e.KeyData == Keys.Delete)
			{
				ProcessDelete();
				e.SuppressKeyPress = true;
				
				return;
			}
			
			if (e.KeyData == Keys.Back)
			{
				ProcessBackspace();
				e.SuppressKeyPress = true;
				
				return;
			}
			
			if (e.KeyData == Keys.Left)
			{
				CaretPosition position = GetCaretPosition(SelectionStart);
				if (position.ByteIndex > 0 || position.Half)
					SetCaretPosition(position.Previous());
				e.SuppressKeyPress = true;
				
				return;
			}
			
			if (e.KeyData == Keys.Right)
			{
				CaretPosition position = GetCaretPosition(SelectionStart);
				if (position.ByteIndex < data.Count)
					SetCaretPosition(position.Next());
				e.SuppressKeyPress = true;
				
				return;
			}
			
			base.OnKeyDown(e);
		}
		
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Printable characters are consumed so the text box never inserts them; control
			// characters keep the base handling.
			if (!char.IsControl(e.KeyChar))
			{
				ProcessChar(e.KeyChar);
				e.Handled = true;
			}
			else base.OnKeyPress(e);
		}
		
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.KeyCode == Keys.ShiftKey) CorrectSelection();
		}
		
		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			base.OnMouseUp(mevent);
			CorrectSelection();
		}
		
		protected override void OnTextChanged(EventArgs e)
		{
			// Text changed outside the lock, such as by assignment, is reparsed and then redrawn
			// in grid form by SetData.
			if (lockTextChanged > 0) return;
			SetData(Parse(Text));
		}
		
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			UpdateCharWidth();
			if (autoGroupsCount) GroupsCount = GetAutoGroupsCount();
		}
		
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (autoGroupsCount) GroupsCount = GetAutoGroupsCount();
		}
		#endregion
	}
}
