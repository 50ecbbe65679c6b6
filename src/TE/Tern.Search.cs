using System;
using System.Collections.Generic;
using System.Text;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Search, replace and retrieve over character positions (a position counts every character
	/// of the lines before it, line ends included, as GetTerCursorPos does).
	/// </summary>
	public partial class Tern
	{
		// TerSearchReplace flags
		public const int SRCH_SCROLL = 1, SRCH_SEARCH = 2, SRCH_REPLACE = 4, SRCH_RETRIEVE = 8, SRCH_CASE = 16, SRCH_WORD = 32, SRCH_SKIP_HIDDEN = 64, SRCH_BACKWARD = 128;

		/// <summary>
		/// Searches, replaces or retrieves text between positions CurPos and EndPos (CurPos -1: the
		/// cursor, or the selection's end, or its start searching backward; EndPos 0 or less: the
		/// document's end, or its start searching backward).
		/// SRCH_SEARCH selects the first match (the last one backward), SRCH_REPLACE replaces every
		/// match by 'replace' and moves a given EndPos by the change in length, SRCH_RETRIEVE hands
		/// the range's text back in 'search'. SRCH_CASE matches case, SRCH_WORD whole words only,
		/// SRCH_SKIP_HIDDEN leaves hidden text out, SRCH_SCROLL shows the result. BufSize gets the
		/// match's length, the count of replacements, or the retrieved text's length. False when
		/// nothing was found (or the range is empty).
		/// </summary>
		public bool TerSearchReplace(ref string search, string replace, int flags, int CurPos, ref int EndPos, out int BufSize)
		{
			BufSize = 0;
			bool back = (flags & SRCH_BACKWARD) != 0, show = (flags & SRCH_SCROLL) != 0;
			int total = LineColToPos(TotalLines, 0);
			if (CurPos < 0)
			{
				if (HilightType != 0) { TerNormalizeBlock(); CurPos = back ? LineColToPos(HilightBegRow, HilightBegCol) : LineColToPos(HilightEndRow, HilightEndCol); }
				else CurPos = LineColToPos(CurLine, CurCol);
			}
			CurPos = Math.Min(CurPos, total);
			int lo = CurPos, hi = EndPos <= 0 || EndPos > total ? total : EndPos;
			if (back) { lo = Math.Max(0, Math.Min(EndPos, CurPos)); hi = CurPos; }

			if ((flags & SRCH_RETRIEVE) != 0)
			{
				var sb = new StringBuilder();
				for (int p = lo; p < hi; p++)
				{
					int l, c;
					PosToLineCol(p, out l, out c);
					char ch = text[l].txt[c];
					if ((flags & SRCH_SKIP_HIDDEN) != 0 && (TerFont[text[l].cfmt[c]].style & HIDDEN) != 0) continue;
					if (ch == ParaChar || ch == CellChar) sb.Append("\r\n");
					else if (!IsLineEnd(ch)) sb.Append(ch);
				}
				search = sb.ToString();
				BufSize = search.Length;
				return hi > lo;
			}

			string what = (search ?? "").Replace("\r\n", "\n").Replace('\n', ParaChar);
			if (what.Length == 0) return false;
			List<int[]> found = FindMatches(what, flags, lo, hi);
			if (found.Count == 0) return false;

			if ((flags & SRCH_REPLACE) != 0)
			{
				string with = (replace ?? "").Replace("\r\n", "\n").Replace('\n', ParaChar);
				int delta = 0;
				for (int k = found.Count - 1; k >= 0; k--)     // from the last, so earlier positions stay
				{
					int bl, bc, el, ec;
					PosToLineCol(found[k][0], out bl, out bc);
					PosToLineCol(found[k][1], out el, out ec);
					if (text[bl].cid != text[el].cid) continue;
					int font = text[bl].cfmt[bc];
					int before = LineColToPos(TotalLines, 0);
					HilightType = 2; HilightBegRow = bl; HilightBegCol = bc; HilightEndRow = el; HilightEndCol = ec;
					DeleteSelection();
					int line = CurLine, col = CurCol;
					InsertTextAt(ref line, ref col, with, font);
					CurLine = line; CurCol = col;
					delta += LineColToPos(TotalLines, 0) - before;
					BufSize++;
				}
				if (EndPos > 0 && EndPos < total) EndPos += delta;
				TextChanged(show);
				return BufSize > 0;
			}

			// search: select the match, the cursor after it (before it backward)
			int[] m = back ? found[found.Count - 1] : found[0];
			PosToLineCol(m[0], out HilightBegRow, out HilightBegCol);
			PosToLineCol(m[1], out HilightEndRow, out HilightEndCol);
			HilightType = 2;
			if (back) { CurLine = HilightBegRow; CurCol = HilightBegCol; }
			else { CurLine = HilightEndRow; CurCol = HilightEndCol; }
			BufSize = m[1] - m[0];
			if (show) ShowTextPos(CurLine, CurCol);
			return true;
		}

		// The matches of 'what' inside positions lo..hi, as { start, end } positions in document order.
		List<int[]> FindMatches(string what, int flags, int lo, int hi)
		{
			bool MatchCase = (flags & SRCH_CASE) != 0, word = (flags & SRCH_WORD) != 0, SkipHidden = (flags & SRCH_SKIP_HIDDEN) != 0;
			// the text as one run of characters with their positions; hidden characters left out when asked
			var chars = new List<char>();
			var pos = new List<int>();
			for (int l = 0, p = 0; l < TotalLines; p += text[l].len, l++)
				for (int c = 0; c < text[l].len; c++)
				{
					if (SkipHidden && (TerFont[text[l].cfmt[c]].style & HIDDEN) != 0) continue;
					chars.Add(text[l].txt[c]); pos.Add(p + c);
				}
			var found = new List<int[]>();
			int n = what.Length;
			for (int i = 0; i + n <= chars.Count; i++)
			{
				if (pos[i] < lo || pos[i + n - 1] >= hi) continue;
				int k = 0;
				while (k < n && (MatchCase ? chars[i + k] == what[k] : char.ToUpperInvariant(chars[i + k]) == char.ToUpperInvariant(what[k]))) k++;
				if (k < n) continue;
				if (word && ((i > 0 && IsWordChar(chars[i - 1])) || (i + n < chars.Count && IsWordChar(chars[i + n])))) continue;
				found.Add(new[] { pos[i], pos[i + n - 1] + 1 });
				i += n - 1;     // matches do not overlap
			}
			return found;
		}

		static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '_'; }

		// Position of (line, col); line TotalLines gives the document's length.
		internal int LineColToPos(int line, int col)
		{
			int p = 0;
			for (int l = 0; l < line && l < TotalLines; l++) p += text[l].len;
			return p + col;
		}

		// The line and column of a position; past the end, the end of the last line.
		internal void PosToLineCol(int pos, out int line, out int col)
		{
			for (line = 0; line < TotalLines - 1 && pos >= text[line].len; line++) pos -= text[line].len;
			col = Math.Max(0, Math.Min(pos, text[line].len));
		}

		// Scrolls the view, when needed, so that (line, col) shows, and repaints.
		internal void ShowTextPos(int line, int col)
		{
			if (LayoutStale()) FormatLines();
			System.Drawing.Rectangle r = CharPos(line, col);
			if (!r.IsEmpty && (r.Y < TerWinOrgY || r.Bottom > TerWinOrgY + ViewHeight)) ScrollTo(TerWinOrgX, Math.Max(0, r.Y - ViewHeight / 3));
			Invalidate();
		}
	}
}
