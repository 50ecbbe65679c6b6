using System;
using System.Collections.Generic;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Named fields: a field is a run of characters whose font has a field code (e.FieldCodes);
	/// its name is the code's first argument (MERGEFIELD name, HYPERLINK "#mark").
	/// </summary>
	public partial class Tern
	{
		// TerLocateField: where to look from
		public const int LOC_FIRST = 0, LOC_LAST = 1, LOC_NEXT = 2, LOC_PREV = 3;

		// The name in a field code: the word after the field's kind, without its quotes.
		internal static string FieldName(string code)
		{
			code = (code ?? "").Trim();
			int sp = code.IndexOf(' ');
			if (sp < 0) return "";
			string rest = code.Substring(sp + 1).TrimStart();
			if (rest.StartsWith("\"")) { int q = rest.IndexOf('"', 1); return q < 0 ? rest.Substring(1) : rest.Substring(1, q - 1); }
			sp = rest.IndexOf(' ');
			return sp < 0 ? rest : rest.Substring(0, sp);
		}

		// The field code id of a character, 0 outside fields.
		int CharField(int l, int c) { return TerFont[text[l].cfmt[c]].FieldCode; }

		/// <summary>
		/// Puts the cursor at the start of a field named 'name': LOC_FIRST the first in the document,
		/// LOC_LAST the last, LOC_NEXT the next after the cursor and LOC_PREV the one before it
		/// (these two go round the document's end). The name is compared without case unless
		/// MatchCase. False when no field has that name.
		/// </summary>
		public bool TerLocateField(int loc, string name, bool MatchCase, bool repaint)
		{
			var starts = new List<int[]>();
			int prev = 0;
			for (int l = 0; l < TotalLines; l++)
				for (int c = 0; c < text[l].len; c++)
				{
					int code = CharField(l, c);
					if (code > 0 && code != prev && code < FieldCodes.Count
						&& string.Compare(FieldName(FieldCodes[code]), name ?? "", MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
						starts.Add(new[] { l, c });
					prev = code;
				}
			if (starts.Count == 0) return false;
			int[] at;
			if (loc == LOC_FIRST) at = starts[0];
			else if (loc == LOC_LAST) at = starts[starts.Count - 1];
			else
			{
				Func<int[], int> cmp = s => s[0] != CurLine ? s[0] - CurLine : s[1] - CurCol;
				at = loc == LOC_NEXT ? (starts.Find(s => cmp(s) > 0) ?? starts[0]) : (starts.FindLast(s => cmp(s) < 0) ?? starts[starts.Count - 1]);
			}
			CurLine = at[0]; CurCol = at[1];
			HilightType = 0;
			if (repaint) ShowTextPos(CurLine, CurCol);
			return true;
		}

		/// <summary>
		/// Gives the field at the cursor the result text 'text' (in the field's own font); the
		/// cursor stays at the field's start. False when the cursor is not in a field.
		/// </summary>
		public bool TerSetUserField(string text)
		{
			int bl, bc, el, ec;
			if (!CursorFieldRun(out bl, out bc, out el, out ec)) return false;
			int font = this.text[bl].cfmt[bc];
			HilightType = 2; HilightBegRow = bl; HilightBegCol = bc; HilightEndRow = el; HilightEndCol = ec;
			DeleteSelection();
			int line = bl, col = bc;
			InsertTextAt(ref line, ref col, text ?? "", font);
			CurLine = bl; CurCol = bc;
			TextChanged(true);
			return true;
		}

		/// <summary>The font id of the character at (line, col), or of the line's last one past its end; -1 for no line.</summary>
		public int TerGetCurFont(int line, int col)
		{
			if (!ValidLine(line) || text[line].len == 0) return -1;
			return text[line].cfmt[Math.Max(0, Math.Min(col, text[line].len - 1))];
		}
	}
}
