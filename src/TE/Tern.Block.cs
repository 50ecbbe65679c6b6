using System;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Deleting the selected block, and the typed-dash rule of the typing code.
	/// </summary>
	public partial class Tern
	{
		internal bool DashesOn;
		internal int DashTrigChar = ' ', DashEmCount = 3;

		/// <summary>
		/// Deletes the selected text. A selection of whole lines (from column 0 to column 0) goes
		/// line by line, tables included; any other is joined as typing over it would. False when
		/// nothing is selected.
		/// </summary>
		public bool TerDeleteBlock(bool repaint)
		{
			if (HilightType == 0) return false;
			TerNormalizeBlock();
			int bl = HilightBegRow, el = HilightEndRow;
			if (HilightBegCol == 0 && HilightEndCol == 0 && el > bl && ValidLine(bl) && ValidLine(el))
			{
				int n = el - bl;
				DeleteLines(bl, n);
				for (int t = 1; t < TotalCharTags; t++)
				{
					StrCharTag ct = CharTag[t];
					if (ct.line >= el) ct.line -= n;
					else if (ct.line >= bl) { ct.line = bl; ct.col = 0; ct.name = ""; }     // its line went: the tag is gone
				}
				HilightType = 0;
				CurLine = bl; CurCol = 0;
				modified = true;
			}
			else DeleteSelection();
			TextChanged(repaint);
			return true;
		}

		/// <summary>
		/// Turns typed dashes on or off: typing TrigChar (32, a space) right after two hyphens
		/// makes them an en dash, after EmCount (or more) hyphens an em dash.
		/// </summary>
		public bool TerEnableDashes(int TrigChar, int EmCount, bool enable)
		{
			if (enable && (TrigChar <= 0 || EmCount < 2)) return false;
			DashesOn = enable;
			if (enable) { DashTrigChar = TrigChar; DashEmCount = EmCount; }
			return true;
		}

		// For the typing code, once character (line, col) has been typed: when it is the trigger
		// after a run of hyphens, the run becomes one dash and col moves back onto the trigger.
		internal bool TypedDash(int line, ref int col)
		{
			if (!DashesOn || !ValidLine(line) || col <= 0 || col >= text[line].len || text[line].txt[col] != DashTrigChar) return false;
			int n = 0;
			while (col - n > 0 && text[line].txt[col - n - 1] == '-') n++;
			if (n < 2) return false;
			int font = text[line].cfmt[col - n];
			RemoveChars(line, col - n, n);
			InsertChar(line, col - n, n >= DashEmCount ? '\u2014' : '\u2013', font);
			col -= n - 1;
			modified = true;
			return true;
		}
	}
}
