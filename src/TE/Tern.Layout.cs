using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The display layout of one line (paragraph): its wrapped rows and where each character sits.
	/// Rows and characters are in pixels from the line's x and y (StrLine.x, StrLine.y).
	/// </summary>
	internal class LineLayout
	{
		public int RowCount;
		public int[] RowStart;                   // first character of each row; RowStart[RowCount] is the line length
		public int[] RowY, RowHeight, RowAscent; // row top from the line's y, its height (line spacing included), its baseline from the row top
		public float[] cx, cw;                   // x of each character from the line's x (alignment and tabs applied), and its width
		public char[] leader;                    // the leader character of each tab (null when no tab has one)
		public string bullet;                    // the bullet or number drawn in the first-line indent (null when none)
		public int BulletFont;                   // its font
		public float BulletX;                    // its x from the line's x
	}

	/// <summary>
	/// Layout: wraps every line into display rows for the current width, lays table rows and
	/// cells, and gives the document's height and width in pixels.
	/// </summary>
	public partial class Tern
	{
		internal LineLayout[] lay = new LineLayout[0];
		internal int DocHeight, DocWidth;
		internal Rectangle[] CellRect = new Rectangle[0];  // each cell's box in document pixels
		internal List<int> LayRows = new List<int>();     // the table rows laid out, outer rows before the rows nested in them
		Dictionary<int, int[]> SpanState = new Dictionary<int, int[]>();   // a cell spanning rows: its top y, content height, rows left
		int LaySect, LaidLines = -1;
		int Layouts, PagedLayout = -1;	// the layouts made, and the one the pages were cut from

		// tab stop types (StrTab.type)
		const int TAB_CENTER = 1, TAB_RIGHT = 2, TAB_DECIMAL = 3;

		// Measuring: a Graphics over a small bitmap; widths are cached by font and text, metrics by
		// font. Each control has its own, so controls on other threads do not share them.
		Bitmap MeasBmp;
		Graphics MeasGr;
		readonly Dictionary<string, float[]> MeasCache = new Dictionary<string, float[]>();
		readonly Dictionary<string, FontMet> MetCache = new Dictionary<string, FontMet>();
		internal readonly StringFormat TypoFmt = MakeTypoFmt();
		string[] FontKey = new string[0];
		FontMet[] FontMets = new FontMet[0];

		// A font's layout ascent and descent (their sum is its line height) and the distance from
		// the point given to DrawString down to the baseline it draws on.
		internal class FontMet { public float ascent, descent, DrawBase; }

		static StringFormat MakeTypoFmt()
		{
			var sf = (StringFormat)StringFormat.GenericTypographic.Clone();
			sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return sf;
		}

		// The margin between the window's edge and the text.
		internal int BorderMarginPx { get { return TerArg.BorderMargin ? ResX / 8 : 2; } }

		int TwX(int twips) { return COp.MulDiv(twips, ResX, 1440); }
		int TwY(int twips) { return COp.MulDiv(twips, ResY, 1440); }

		// Lays out every line for the current width: the window's width when wrapping to the
		// window, the page's text width in page mode; no wrapping when WordWrap is off.
		internal void FormatLines()
		{
			if (lay.Length < TotalLines) lay = new LineLayout[Math.Max(TotalLines, 16)];
			if (CellRect.Length < TotalCells) CellRect = new Rectangle[Math.Max(TotalCells, 16)];
			PrepareFonts();
			LayRows.Clear();
			SpanState.Clear();
			LaySect = 0;
			DocWidth = 0;
			int margin = BorderMarginPx;
			int l = 0;
			int end = LayFlow(ref l, 0, margin, margin, TotalLines);
			TextHeight = end - margin;
			DocHeight = end + margin;
			DocWidth += margin;
			LaidLines = TotalLines;
			Layouts++;
			if (TerArg.PageMode) PageRects();	// the view's size is the pages'
			UpdateScrollBars();
		}

		// The layout no longer fits the text: lines were added, removed or changed since.
		internal bool LayoutStale()
		{
			if (LaidLines != TotalLines || lay.Length < TotalLines) return true;
			for (int l = 0; l < TotalLines; l++) if (lay[l] == null || lay[l].cx.Length != text[l].len) return true;
			return false;
		}

		// The width of the body text: the page's text width in page mode, else the window's.
		int BodyWidth()
		{
			if (TerArg.PageMode && LaySect < TotalSects)
			{
				StrSect s = TerSect[LaySect];
				double pw = TerSect1[LaySect] != null && TerSect1[LaySect].PgWidth > 0 ? TerSect1[LaySect].PgWidth : s.PprWidth;
				int cols = Math.Max(1, s.columns), body = (int)((pw - s.LeftMargin - s.RightMargin) * ResX);
				return Math.Max(20, (body - (cols - 1) * TwX(s.ColumnSpace)) / cols);      // a column's width on a page of columns
			}
			return Math.Max(20, ViewWidth - 2 * BorderMarginPx);
		}

		bool Wrapping { get { return TerArg.WordWrap || TerArg.PageMode; } }

		// Font keys and metrics for every font slot; the keys index the width cache.
		void PrepareFonts()
		{
			if (FontKey.Length < TotalFonts) { FontKey = new string[TotalFonts]; FontMets = new FontMet[TotalFonts]; }
			if (MeasGr == null)
			{
				MeasBmp = new Bitmap(8, 8);
				MeasGr = Graphics.FromImage(MeasBmp);
				MeasGr.TextRenderingHint = TextRenderingHint.AntiAlias;
			}
			if (MeasCache.Count > 100000) MeasCache.Clear();
			for (int i = 0; i < TotalFonts; i++)
			{
				StrFont f = TerFont[i];
				FontKey[i] = null; FontMets[i] = null;
				if (f == null || f.PictType != 0) continue;
				if (f.font == null) CreateTerFont(i);
				Font font = f.font;
				string key = font.Name + "|" + font.SizeInPoints + "|" + (int)font.Style;
				FontMet m;
				if (!MetCache.TryGetValue(key, out m)) MetCache[key] = m = MeasureFont(font);
				FontKey[i] = key; FontMets[i] = m;
			}
		}

		// The layout ascent and descent split the font's line height in the ratio of its cell
		// ascent and descent. The baseline that DrawString uses is found by drawing an H (its
		// bottom is the baseline), as font libraries disagree on where they put it.
		FontMet MeasureFont(Font font)
		{
			var m = new FontMet();
			FontFamily ff = font.FontFamily;
			float h = font.GetHeight(ResY), ca = ff.GetCellAscent(font.Style), cd = ff.GetCellDescent(font.Style);
			m.ascent = ca + cd > 0 ? h * ca / (ca + cd) : h * 0.8f;
			m.descent = h - m.ascent;
			m.DrawBase = font.SizeInPoints * ResY / 72f * ca / ff.GetEmHeight(font.Style);
			int size = (int)Math.Ceiling(h) + 4, org = size / 2;
			using (var plain = new Font(font, font.Style & ~(FontStyle.Underline | FontStyle.Strikeout)))
			using (var bmp = new Bitmap(size * 2, size * 2))
			using (var g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				g.TextRenderingHint = TextRenderingHint.AntiAlias;
				g.DrawString("H", plain, Brushes.Black, org, org, TypoFmt);
				g.Flush();
				for (int y = bmp.Height - 1; y >= 0; y--)
					for (int x = 0; x < bmp.Width; x++)
						if (bmp.GetPixel(x, y).R < 128) { m.DrawBase = y + 1 - org; return m; }
			}
			return m;
		}

		// The right edge of each prefix of s in a font (cached).
		float[] Advances(int fid, string s)
		{
			string key = FontKey[fid] + "\u0001" + s;
			float[] adv;
			if (MeasCache.TryGetValue(key, out adv)) return adv;
			adv = new float[s.Length];
			Font font = TerFont[fid].font;
			for (int k = 0; k < s.Length; k++)
			{
				adv[k] = MeasGr.MeasureString(s.Substring(0, k + 1), font, 100000, TypoFmt).Width;
				if (k > 0 && adv[k] < adv[k - 1]) adv[k] = adv[k - 1];
			}
			MeasCache[key] = adv;
			return adv;
		}

		// A character drawn as text (not a picture, tab, terminator or other control character).
		bool IsTextChar(StrLine ln, int i)
		{
			char c = ln.txt[i];
			if (c < ' ' || c == PICT_CHAR) return false;
			int f = ln.cfmt[i];
			return f >= 0 && f < TotalFonts && f < FontKey.Length && FontKey[f] != null && (TerFont[f].style & HIDDEN) == 0;
		}

		internal bool IsPictChar(StrLine ln, int i)
		{
			int f = ln.cfmt[i];
			return ln.txt[i] == PICT_CHAR && f >= 0 && f < TotalFonts && TerFont[f] != null && TerFont[f].PictType != 0;
		}

		// The text of the characters s..e-1 as displayed (capitals for CAPS and SCAPS).
		internal string RunText(StrLine ln, int s, int e)
		{
			string t = new string(ln.txt, s, e - s);
			return (TerFont[ln.cfmt[s]].style & (CAPS | SCAPS)) != 0 ? t.ToUpper() : t;
		}

		// The end of the run of characters from s measured (and drawn) together: one font, a word
		// and the spaces after it, at most 64 characters.
		internal int RunEnd(StrLine ln, int s, int end)
		{
			int e = s + 1;
			while (e < end && e - s < 64 && ln.cfmt[e] == ln.cfmt[s] && IsTextChar(ln, e) && (ln.txt[e - 1] != ' ' || ln.txt[e] == ' ')) e++;
			return e;
		}

		// Natural widths of the line's characters; tabs get theirs when placed.
		void MeasureLine(StrLine ln, float[] cw)
		{
			for (int i = 0; i < ln.len; )
			{
				if (IsPictChar(ln, i)) { cw[i] = TwX(TerFont[ln.cfmt[i]].PictWidth); i++; continue; }
				if (!IsTextChar(ln, i)) { cw[i] = 0; i++; continue; }
				int e = RunEnd(ln, i, ln.len);
				float[] adv = Advances(ln.cfmt[i], RunText(ln, i, e));
				float expand = TwX(TerFont[ln.cfmt[i]].expand);
				for (int k = i; k < e; k++) cw[k] = adv[k - i] - (k > i ? adv[k - i - 1] : 0) + expand;
				i = e;
			}
		}

		// Ascent and descent of a character's box: a picture stands on the baseline; raised and
		// lowered text (offset in twips, super- and subscript) moves its box.
		void CharBox(StrLine ln, int i, out float asc, out float desc)
		{
			int f = ln.cfmt[i];
			if (IsPictChar(ln, i)) { asc = TwY(TerFont[f].PictHeight); desc = 0; return; }
			if (f < 0 || f >= TotalFonts || FontMets[f] == null) f = 0;
			FontMet m = FontMets[f];
			if (m == null) { asc = desc = 0; return; }
			float rise = Rise(f);
			asc = m.ascent + rise; desc = m.descent - rise;
		}

		// How far a font's text sits above the baseline.
		internal float Rise(int f)
		{
			StrFont tf = TerFont[f];
			float rise = TwY(tf.offset);
			if (FontMets[f] != null)
			{
				if ((tf.style & SUPSCR) != 0) rise += FontMets[f].ascent * 0.5f;
				else if ((tf.style & SUBSCR) != 0) rise -= FontMets[f].ascent * 0.3f;
			}
			return rise;
		}

		bool IsRowEndLine(int l) { return text[l].len == 1 && text[l].txt[0] == RowChar; }

		// A break may come before character i: after a space, tab or hyphen, or around a picture.
		bool CanBreakBefore(StrLine ln, int i)
		{
			char p = ln.txt[i - 1], c = ln.txt[i];
			if (c == ' ') return false;
			return p == ' ' || p == '\t' || p == '-' || p == PICT_CHAR || c == PICT_CHAR;
		}

		// The next tab stop after pos (pixels from the paragraph box's left): the paragraph's
		// stops, the hanging indent, then the default stops every 720 twips.
		int NextTab(StrPara p, int left, int first, float pos, out int type, out char leader)
		{
			type = 0; leader = '\0';
			StrTab tab = p.TabId > 0 && p.TabId < TotalTabs ? TerTab[p.TabId] : null;
			if (tab != null)
				for (int k = 0; k < tab.count; k++)
				{
					int tp = TwX(tab.pos[k]);
					if (tp > pos + 0.5f) { type = tab.type[k]; leader = tab.leader[k]; return tp; }
				}
			if (first < left && pos < left - 0.5f) return left;
			int step = Math.Max(1, TwX(720));
			return ((int)(pos + 0.5f) / step + 1) * step;
		}

		// Lays out line l in the box x..x+width from document y; returns its height.
		int LayPara(int l, int x, int width, int y)
		{
			StrLine ln = text[l];
			int len = ln.len;
			var L = new LineLayout { cx = new float[len], cw = new float[len] };
			lay[l] = L;
			ln.x = x; ln.y = y; ln.width = width;
			var rows = new List<int>();
			StrPara p = ln.pfmt >= 0 && ln.pfmt < TotalPfmts && PfmtId[ln.pfmt] != null ? PfmtId[ln.pfmt] : PfmtId[0];
			if (len == 0 || IsRowEndLine(l) || IsHdrMarkLine(l))
			{
				// a row's end line (and a header's or footer's marker line) has no height: it sits at the bottom of its row
				L.RowCount = 1; L.RowStart = new[] { 0, len }; L.RowY = new[] { 0 }; L.RowHeight = new[] { 0 }; L.RowAscent = new[] { 0 };
				ln.height = ln.ascent = 0;
				return 0;
			}
			int left = TwX(p.LeftIndent), right = width - TwX(p.RightIndent), first = left + TwX(p.FirstIndent);
			if (right < left + 8) right = left + 8;
			float wrapRight = Wrapping || ln.cid > 0 ? right : float.MaxValue;	// table cells wrap to their width always
			float[] cx = L.cx, cw = L.cw;
			MeasureLine(ln, cw);
			int bf;
			string bt = ParaBullet(l, p, out bf);
			if (bt != null)
			{
				// the bullet sits at the first-line indent; the text follows at the left indent, or
				// after the bullet and a gap when the hanging indent has no room for it
				float bw = Advances(bf, bt)[bt.Length - 1];
				L.bullet = bt; L.BulletFont = bf; L.BulletX = first;
				int after = first + (int)Math.Ceiling(bw) + TwX(120);
				first = after <= left ? left : after;
			}

			// wrap into rows at break opportunities; a word wider than the row breaks anywhere
			int i = 0;
			while (true)
			{
				int rs = i, brk = -1;
				float pos = rows.Count == 0 ? first : left;
				for (; i < len; i++)
				{
					char c = ln.txt[i];
					if (c == '\t')
					{
						int type; char leader;
						int tp = NextTab(p, left, first, pos, out type, out leader);
						float w = tp - pos;
						if (type == TAB_RIGHT || type == TAB_CENTER || type == TAB_DECIMAL)
						{
							float seg = 0;
							for (int j = i + 1; j < len && ln.txt[j] != '\t' && !IsLineEnd(ln.txt[j]); j++)
							{
								if (type == TAB_DECIMAL && (ln.txt[j] == '.' || ln.txt[j] == ',')) break;
								seg += cw[j];
							}
							w = type == TAB_CENTER ? tp - seg / 2 - pos : tp - seg - pos;
						}
						cw[i] = Math.Max(0, w);
						if (leader != '\0' && leader != ' ')
						{
							if (L.leader == null) L.leader = new char[len];
							L.leader[i] = leader;
						}
					}
					if (i > rs && CanBreakBefore(ln, i)) brk = i;
					if (pos + cw[i] > wrapRight && i > rs && c != ' ' && !IsLineEnd(c))
					{
						if (brk > rs) i = brk;
						break;
					}
					if (c == LineChar) cw[i] = 0;
					cx[i] = pos;
					pos += cw[i];
					if (c == LineChar && i + 1 < len) { i++; break; }     // a line break ends the row
				}
				rows.Add(rs);
				if (i >= len) break;
			}

			// row heights, line spacing and alignment
			int n = rows.Count;
			L.RowCount = n;
			L.RowStart = new int[n + 1]; L.RowY = new int[n]; L.RowHeight = new int[n]; L.RowAscent = new int[n];
			rows.CopyTo(L.RowStart); L.RowStart[n] = len;
			int align = p.flags & (RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED);
			int ry = TwY(p.SpaceBefore);
			for (int r = 0; r < n; r++)
			{
				int rs = L.RowStart[r], re = L.RowStart[r + 1];
				float asc = 0, desc = 0, a, d;
				int last = -1;	// last character that takes room (trailing spaces and the terminator do not)
				for (int k = rs; k < re; k++)
				{
					char c = ln.txt[k];
					if (c != '\t' && !IsPictChar(ln, k) && !IsTextChar(ln, k)) continue;
					CharBox(ln, k, out a, out d);
					asc = Math.Max(asc, a); desc = Math.Max(desc, d);
					if (c != ' ') last = k;
				}
				if (asc + desc <= 0)
				{
					CharBox(ln, re - 1, out a, out d);
					asc = a; desc = d;
				}
				float h = asc + desc, extra = 0;
				int sb = TwY(p.SpaceBetween);
				if (p.LineSpacing != 0) { if (p.SpaceBetween > 0) extra = h * (p.SpaceBetween - 240) / 240f; }	// a multiple of single spacing, in 240ths
				else if (sb > 0 && sb > h) extra = sb - h;	// at least
				else if (sb < 0) extra = -sb - h;	// exactly
				L.RowY[r] = ry;
				L.RowAscent[r] = (int)Math.Round(asc + extra);
				L.RowHeight[r] = Math.Max(1, (int)Math.Round(h + extra));
				ry += L.RowHeight[r];

				// alignment shifts the row; justification widens its spaces after the last tab
				float end = last >= 0 ? cx[last] + cw[last] : (r == 0 ? first : left);
				float room = right - end, shift = 0;
				if (align == RTE_CENTER_JUSTIFIED) shift = room / 2;
				else if (align == RTE_RIGHT_JUSTIFIED) shift = room;
				if (shift < 0) shift = 0;
				if (align == RTE_JUSTIFIED && r < n - 1 && room > 0 && last >= 0)
				{
					int from = rs, spaces = 0;
					for (int k = rs; k < last; k++) if (ln.txt[k] == '\t') from = k + 1;
					for (int k = from; k < last; k++) if (ln.txt[k] == ' ') spaces++;
					if (spaces > 0)
					{
						float add = room / spaces, acc = 0;
						for (int k = from; k < re; k++)
						{
							cx[k] += acc;
							if (ln.txt[k] == ' ' && k < last) { cw[k] += add; acc += add; }
						}
					}
				}
				if (shift != 0) for (int k = rs; k < re; k++) cx[k] += shift;
				if (r == 0) L.BulletX += shift;
				if (last >= 0) DocWidth = Math.Max(DocWidth, x + (int)Math.Ceiling(cx[last] + cw[last]));
			}
			ln.height = ry + TwY(p.SpaceAfter);
			ln.ascent = L.RowY[0] + L.RowAscent[0];
			return ln.height;
		}

		// The bullet or number that line l shows in front of its text: a paragraph's first line in
		// a list (or with the bullet flag) that has no number text of its own (FIELD_LIST_TEXT).
		// font gets the font to draw it in: the list level's, else the text's.
		internal string ParaBullet(int l, StrPara p, out int font)
		{
			font = 0;
			if ((p.ListOrId <= 0 && p.BltId <= 0 && (p.flags & PARA_BULLET) == 0) || HasListText(l)) return null;
			if (l > 0 && text[l - 1].len > 0 && !IsLineEnd(text[l - 1].txt[text[l - 1].len - 1])) return null;
			string s = BulletText(l), shown = s.Length == 1 ? BulletShown(s[0]) : s.Length == 0 ? "\u2022" : s;
			StrListLevel lv = ListLevelOf(p.ListOrId, p.ListLvl);
			StrLine ln = text[l];
			// a bullet turned into its Unicode character is drawn in the text's font
			font = lv != null && lv.FontId > 0 && ValidFont(lv.FontId) && shown == s ? lv.FontId : ln.len > 0 ? ln.cfmt[0] : 0;
			if (font < 0 || font >= FontKey.Length || FontKey[font] == null) font = 0;
			return shown;
		}

		// A bullet character as shown: the add-on's codes (3 a square, 1 and 2 the default bullet)
		// and the symbol fonts' private codes become the Unicode characters.
		static string BulletShown(char c)
		{
			if (c == 3 || c == 0xF0A7 || c == 0xF0A8) return "\u25AA";
			if (c < ' ' || c >= 0xF000) return "\u2022";
			return c.ToString();
		}

		// A cell's depth in nested tables (0 for a top-level cell), by its parent chain.
		int CellDepth(int c)
		{
			int d = 0;
			for (int k = 0; k < 32 && c > 0 && c < TotalCells && cell[c].ParentCell > 0; k++) { c = cell[c].ParentCell; d++; }
			return d;
		}

		// The cell at the given depth that holds cell c (c itself or a parent), 0 when none.
		int CellAtDepth(int c, int depth)
		{
			if (c <= 0 || c >= TotalCells || depth < 0) return 0;
			int d = CellDepth(c);
			for (; d > depth && c > 0; d--) c = cell[c].ParentCell;
			return d == depth ? c : 0;
		}

		// Lays out the lines from l that belong to the body (ctx 0) or to cell ctx, in the box
		// x..x+width from document y, and returns the y below them. Table rows met on the way are
		// laid out by LayRow. For a cell it stops after the line that ends the cell.
		int LayFlow(ref int l, int ctx, int x, int y, int width)
		{
			int depth = ctx == 0 ? -1 : CellDepth(ctx);
			if (ctx == 0) width = BodyWidth();
			while (l < TotalLines)
			{
				StrLine ln = text[l];
				if (ctx == 0 && IsSideLine(l)) { LaySide(ref l, x, y, width); continue; }	// headers, footers and frames take no room in the flow
				int cid = ln.cid > 0 && ln.cid < TotalCells ? ln.cid : 0;
				if (cid == ctx)
				{
					if (ctx != 0 && IsRowEndLine(l)) return y;
					y += LayPara(l, x, width, y);
					l++;
					if (ctx == 0 && (ln.flags & ClsTe.PF_SECTION) != 0 && LaySect + 1 < TotalSects) { LaySect++; width = BodyWidth(); }
					if (ctx != 0 && ln.len > 0 && ln.txt[ln.len - 1] == CellChar) return y;
					continue;
				}
				int c = CellAtDepth(cid, depth + 1);
				if (c > 0 && (ctx == 0 || cell[c].ParentCell == ctx) && cell[c].row > 0 && cell[c].row < TotalTableRows)
				{
					int l0 = l;
					y = LayRow(ref l, cell[c].row, depth + 1, x, y, width);
					if (l > l0) continue;
				}
				if (ctx != 0) return y;	// a line of an outer cell: this cell has ended
				y += LayPara(l, x, width, y);	// a line whose cell is not in a row: show it in the body
				l++;
			}
			return y;
		}

		// Lays out table row 'row' (cells at the given depth) from line l, in the box x..x+width
		// (the body's or the parent cell's text box) from document y; returns the y below the row.
		// Cell x and width are twips from the box's left; the row is as high as its highest cell
		// (paddings included) or as its minimum height (negative: exactly that height).
		int LayRow(ref int l, int row, int depth, int x, int y, int width)
		{
			StrTableRow tr = TableRow[row];
			LayRows.Add(row);
			tr.y = y;
			int lo = int.MaxValue, hi = int.MinValue;
			for (int c = tr.FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++) { lo = Math.Min(lo, cell[c].x); hi = Math.Max(hi, cell[c].x + cell[c].width); }
			if (lo <= hi && (tr.flags & ClsTe.ROW_CENTER) != 0) x += (width - TwX(hi - lo)) / 2 - TwX(lo);
			else if (lo <= hi && (tr.flags & ClsTe.ROW_RIGHT) != 0) x += width - TwX(hi);

			var laid = new List<int[]>();	// cell, its first and last line, its content height
			int height = 0, EndLine = -1;
			while (l < TotalLines)
			{
				int cid = text[l].cid > 0 && text[l].cid < TotalCells ? text[l].cid : 0;
				int c = CellAtDepth(cid, depth);
				if (c == 0 || cell[c].row != row) break;
				if (cid == c && IsRowEndLine(l)) { EndLine = l++; break; }
				StrCell ce = cell[c];
				int cx = x + TwX(ce.x), cw = TwX(ce.width);
				int lp = TwX(ce.LeftPad >= 0 ? ce.LeftPad : ce.margin), rp = TwX(ce.RightPad >= 0 ? ce.RightPad : ce.margin);
				int tp = TwY(Math.Max(0, ce.TopPad)), bp = TwY(Math.Max(0, ce.BotPad));
				int first = l;
				int end = LayFlow(ref l, c, cx + lp, y + tp, Math.Max(1, cw - lp - rp));
				if (l == first) { LayPara(l, cx + lp, Math.Max(1, cw - lp - rp), y + tp); l++; }
				CellRect[c] = new Rectangle(cx, y, cw, 0);
				laid.Add(new[] { c, first, l - 1, end + bp - y });
				if (ce.RowSpan > 1) SpanState[c] = new[] { y, end + bp - y, ce.RowSpan - 1 };     // its rows share its height
				else if ((ce.flags & CELL_MERGED_LEFT) == 0) height = Math.Max(height, end + bp - y);
				DocWidth = Math.Max(DocWidth, cx + cw);
			}
			// a span that ends in this row makes it high enough for the spanning cell's text
			for (int c = tr.FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++)
			{
				int sc = (cell[c].flags & CELL_MERGED_LEFT) != 0 ? SpanAt(c) : 0;
				if (sc > 0 && --SpanState[sc][2] == 0) height = Math.Max(height, SpanState[sc][1] - (y - SpanState[sc][0]));
			}
			if (tr.MinHeight < 0) height = TwY(-tr.MinHeight);
			else height = Math.Max(height, TwY(tr.MinHeight));
			tr.height = height;

			// every cell of the row gets the row's height; vertical alignment moves a cell's lines
			for (int c = tr.FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++)
			{
				CellRect[c] = new Rectangle(x + TwX(cell[c].x), y, TwX(cell[c].width), height);
				int sc = (cell[c].flags & CELL_MERGED_LEFT) != 0 ? SpanAt(c, true) : 0;
				if (sc <= 0) continue;
				CellRect[c] = Rectangle.Empty;       // covered by the cell above, which reaches down over it
				CellRect[sc].Height = y + height - SpanState[sc][0];
			}
			foreach (int[] a in laid)
			{
				uint f = cell[a[0]].flags;
				int dy = (f & ClsTe.CELL_VALIGN_CENTER) != 0 ? (height - a[3]) / 2 : (f & ClsTe.CELL_VALIGN_BOTTOM) != 0 ? height - a[3] : 0;
				if (dy > 0) ShiftLines(a[1], a[2], a[0], dy);
			}
			if (EndLine >= 0) LayPara(EndLine, x, width, y + height);
			return y + height;
		}

		// The cell spanning down over merged cell c: an open span at c's place and nesting.
		int SpanAt(int c, bool ended = false)
		{
			int best = 0;
			foreach (var kv in SpanState)
			{
				StrCell s = cell[kv.Key];
				if (Math.Abs(s.x - cell[c].x) <= 15 && s.level == cell[c].level && s.ParentCell == cell[c].ParentCell && s.row != cell[c].row
					&& (ended || kv.Value[2] > 0) && (best == 0 || kv.Value[0] > SpanState[best][0])) best = kv.Key;
			}
			return best;
		}

		// Moves lines first..last of cell c down by dy, with the rows and cells nested in it.
		void ShiftLines(int first, int last, int c, int dy)
		{
			var done = new HashSet<int>();
			for (int l = first; l <= last; l++)
			{
				text[l].y += dy;
				int k = text[l].cid;
				if (k == c || k <= 0 || k >= TotalCells || !done.Add(k)) continue;
				CellRect[k].Y += dy;
				int r = cell[k].row;
				if (r > 0 && r < TotalTableRows && done.Add(-r)) TableRow[r].y += dy;
			}
		}

		// The box a picture character is drawn in (document pixels): on the row's baseline.
		internal RectangleF PictRect(int l, int col)
		{
			LineLayout L = lay[l];
			int r = 0;
			while (r < L.RowCount - 1 && col >= L.RowStart[r + 1]) r++;
			float h = TwY(TerFont[text[l].cfmt[col]].PictHeight), bas = text[l].y + L.RowY[r] + L.RowAscent[r];
			return new RectangleF(text[l].x + L.cx[col], bas - h, L.cw[col], h);
		}

		// Where the caret before character col of line l sits: x and row top in document pixels,
		// and the row's height.
		internal Rectangle CharPos(int l, int col)
		{
			if (l < 0 || l >= TotalLines || l >= lay.Length || lay[l] == null || lay[l].cx.Length != text[l].len) return Rectangle.Empty;
			LineLayout L = lay[l];
			StrLine ln = text[l];
			int len = ln.len, r = 0;
			if (col > len) col = len;
			if (col < 0) col = 0;
			while (r < L.RowCount - 1 && col >= L.RowStart[r + 1]) r++;
			float x;
			if (len == 0) x = 0;
			else if (col < len) x = L.cx[col];
			else x = L.cx[len - 1] + L.cw[len - 1];
			return new Rectangle(ln.x + (int)Math.Round(x), ln.y + L.RowY[r], 1, L.RowHeight[r]);
		}
	}
}
