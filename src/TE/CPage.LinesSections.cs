using System;
using System.Collections.Generic;

namespace CalvoTia.TE
	{
	/// <summary>
	/// The helpers that the pagination of tables and pages calls: sections, headers and footers,
	/// nesting levels, row spans and the heights a row takes on each page.
	/// </summary>
	internal partial class CPage : COp
	{
		// Headers and footers of each section, four a section (header, footer, first-page header,
		// first-page footer); FirstLine is -1 when the section has none of that kind.
		internal const int HF_HDR = 0, HF_FTR = 1, HF_FIRST_HDR = 2, HF_FIRST_FTR = 3;
		internal StrHdrFtr[] SectHdrFtr = new StrHdrFtr[0];
		// The height a table row takes on a page and column, filled while paginating.
		internal Dictionary<long, int> RowPageColHt = new Dictionary<long, int>();

		internal int UnitToTwipsY (int y)
			{
			return ScrToTwipsY (y);
			}

		/// <summary>
		/// Whether the line has the given property; LF_ROW_END: the line (holding just RowChar)
		/// ends a table row.
		/// </summary>
		internal bool LineInfo (int line, int type)
			{
			if (line < 0 || line >= e.TotalLines) return false;
			StrLine t = e.text[line];
			if (type == LF_ROW_END) return t.cid > 0 && t.len > 0 && t.txt[t.len-1] == e.RowChar;
			return false;
			}

		// A line of a header or a footer (first-page ones too): such lines are not body text.
		internal bool IsHdrFtrLine (int line)
			{
			return True (e.text[line].flags & (ClsTe.PF_HDR|ClsTe.PF_FTR|ClsTe.PF_FIRST_HDR|ClsTe.PF_FIRST_FTR));
			}

		/// <summary>
		/// The cell at the given nesting level that holds n: a line when n >= 0, the cell -n when
		/// n is negative. 0 when it lies outside tables or above that level.
		/// </summary>
		internal int LevelCell (int level, int n)
			{
			int c = n < 0 ? -n : (n < e.TotalLines ? e.text[n].cid : 0);
			while (c > 0 && e.cell[c].level > level) c = e.cell[c].ParentCell;
			return c > 0 && e.cell[c].level == level ? c : 0;
			}

		// The row at the given nesting level that holds the row RowId (itself at that level).
		internal int LevelRow (int level, int RowId)
			{
			if (RowId <= 0 || e.TableRow[RowId].FirstCell <= 0) return 0;
			int c = LevelCell (level, -e.TableRow[RowId].FirstCell);
			return c > 0 ? e.cell[c].row : 0;
			}

		// Top padding of a cell in twips: its own, else its row's, else none.
		internal int CellTopPad (int CurCell)
			{
			if (e.cell[CurCell].TopPad >= 0) return e.cell[CurCell].TopPad;
			int r = e.cell[CurCell].row;
			return e.TableRow[r].TopPad > 0 ? e.TableRow[r].TopPad : 0;
			}

		static long RowPageColKey (int row, int PageNo, int col)
			{
			return ((long)row << 40) | ((long)PageNo << 12) | (long)(col & 0xFFF);
			}

		internal int GetRowPageColHeight (int row, int PageNo, int col)
			{
			int ht;
			return RowPageColHt.TryGetValue (RowPageColKey (row, PageNo, col), out ht) ? ht : 0;
			}

		internal void SetRowPageColHeight (int row, int PageNo, int col, int height)
			{
			RowPageColHt[RowPageColKey (row, PageNo, col)] = height;
			}

		/// <summary>
		/// Sets each section's line range from the section breaks (a line flagged PF_SECTION ends
		/// its section), the page size as laid out (TerSect1, in inches) and the header
		/// and footer lines of each section with their heights.
		/// </summary>
		internal bool RecreateSections ()
			{
			int s = 0, l;
			e.TerSect[0].FirstLine = 0;
			for (l = 0; l < e.TotalLines-1; l++)
				{
				if (False (e.text[l].flags & ClsTe.PF_SECTION)) continue;
				e.TerSect[s].LastLine = l;
				if (++s >= e.TotalSects)
					{	// a break without its own section takes the settings of the one before
					StrSect a = e.TerSect[e.GetSectSlot ()], b = e.TerSect[s-1];
					a.LeftMargin = b.LeftMargin; a.RightMargin = b.RightMargin; a.TopMargin = b.TopMargin; a.BotMargin = b.BotMargin;
					a.HdrMargin = b.HdrMargin; a.FtrMargin = b.FtrMargin; a.PprWidth = b.PprWidth; a.PprHeight = b.PprHeight; a.PprKind = b.PprKind;
					a.columns = b.columns; a.ColumnSpace = b.ColumnSpace; a.orient = b.orient; a.IsPortrait = b.IsPortrait;
					}
				e.TerSect[s].FirstLine = l + 1;
				}
			e.TerSect[s].LastLine = e.TotalLines - 1;
			e.TotalSects = s + 1;		// sections past the last break hold no lines any longer

			if (SectHdrFtr.Length < e.TotalSects * 4) SectHdrFtr = new StrHdrFtr[e.TotalSects * 4];
			for (s = 0; s < e.TotalSects; s++)
				{
				StrSect a = e.TerSect[s];
				if (e.TerSect1[s] == null) e.TerSect1[s] = new StrSect1 ();
				// a landscape page is the wide way round, whichever way its paper size is given
				e.TerSect1[s].PgWidth = a.IsPortrait ? a.PprWidth : Math.Max (a.PprWidth, a.PprHeight);
				e.TerSect1[s].PgHeight = a.IsPortrait ? a.PprHeight : Math.Min (a.PprWidth, a.PprHeight);
				for (int k = 0; k < 4; k++) SectHdrFtr[s*4+k] = new StrHdrFtr { FirstLine = -1, LastLine = -1 };
				}
			for (s = 0, l = 0; l < e.TotalLines; l++)
				{
				while (l > e.TerSect[s].LastLine) s++;
				int f = e.text[l].flags, kind;
				if (True (f & ClsTe.PF_FIRST_HDR)) kind = HF_FIRST_HDR;
				else if (True (f & ClsTe.PF_FIRST_FTR)) kind = HF_FIRST_FTR;
				else if (True (f & ClsTe.PF_HDR)) kind = HF_HDR;
				else if (True (f & ClsTe.PF_FTR)) kind = HF_FTR;
				else continue;
				ref StrHdrFtr h = ref SectHdrFtr[s*4+kind];
				if (h.FirstLine < 0) h.FirstLine = l;
				h.LastLine = l;
				h.height += e.text[l].height;
				}
			for (s = 0; s < e.TotalSects; s++)
				{
				e.TerSect[s].hdr = SectHdrFtr[s*4+HF_HDR].FirstLine;
				e.TerSect[s].ftr = SectHdrFtr[s*4+HF_FTR].FirstLine;
				}
			return true;
			}

		// The section that holds the line (sections as last set by RecreateSections).
		internal int GetSection (int line)
			{
			for (int s = 0; s < e.TotalSects; s++) if (line <= e.TerSect[s].LastLine) return s;
			return e.TotalSects - 1;
			}

		/// <summary>
		/// The page's header (PageHdrSect) or footer (PageFtrSect): its lines and height. Returns
		/// the page's section, or -1 when the page has none.
		/// </summary>
		internal int PageHdrSect (int PageNo, out StrHdrFtr hdr) { return PageHdrFtr (PageNo, true, out hdr); }

		internal int PageFtrSect (int PageNo, out StrHdrFtr ftr) { return PageHdrFtr (PageNo, false, out ftr); }

		int PageHdrFtr (int PageNo, bool header, out StrHdrFtr hf)
			{
			hf = new StrHdrFtr { FirstLine = -1, LastLine = -1 };
			if (PageNo < 0 || PageNo >= e.TotalPages) return -1;
			StrHdrFtr h = header ? e.PageInfo[PageNo].hdr : e.PageInfo[PageNo].ftr;
			if (h.FirstLine < 0 || h.FirstLine >= e.TotalLines || !IsHdrFtrLine (h.FirstLine)) return -1;
			hf = h;
			return e.PageInfo[PageNo].TopSect;
			}

		/// <summary>
		/// The page that holds the line. The line's own page is taken when that page's range
		/// covers it; otherwise the pages are searched from StartPage (from the first when it is
		/// negative).
		/// </summary>
		internal int PageFromLine (int line, int StartPage)
			{
			if (e.TotalPages <= 0) return 0;
			if (line < 0) line = 0;
			if (line >= e.TotalLines) line = e.TotalLines - 1;
			int p = line < 0 ? 0 : e.text[line].page;
			if (p >= 0 && p < e.TotalPages && e.PageInfo[p].FirstLine <= line && line <= e.PageInfo[p].LastLine) return p;
			for (p = StartPage < 0 ? 0 : StartPage; p < e.TotalPages; p++) if (line <= e.PageInfo[p].LastLine) return p;
			return e.TotalPages - 1;
			}

		// A merged cell that is the last one under its spanning cell.
		internal bool IsLastSpannedCell (int CurCell)
			{
			int sc = e.CellAux[CurCell].SpanningCell;
			return sc > 0 && e.CellAux[sc].LastSpannedCell == CurCell;
			}

		/// <summary>
		/// The height the last merged cell of a span must give its row so that the spanning cell
		/// fits on this page: the spanning cell's height on the page less the heights the spanned
		/// rows above (SpanAdj) take on this page and column. Negative when those rows are taller.
		/// </summary>
		internal int GetLastSpannedCellHeight (int CurCell, out int SpanAdj, int PageNo)
			{
			int sc = e.CellAux[CurCell].SpanningCell, LastRow = e.cell[CurCell].row, r;
			SpanAdj = 0;
			if (sc <= 0) return 0;
			for (r = e.cell[sc].row; r > 0 && r != LastRow; r = e.TableRow[r].NextRow)
				SpanAdj += GetRowPageColHeight (r, PageNo, e.RepageCol);
			int ht = e.CellAux[sc].CurCellHeightPage == PageNo ? e.CellAux[sc].CurCellHeight : 0;
			return ht - SpanAdj;
			}

		/// <summary>
		/// True when row RowId continues spans from rows above it and every line of those rows
		/// (walking back from line l) lies on a page before PageNo.
		/// </summary>
		internal bool AllSpannedRowsOnPrevPage (int l, int PageNo, int RowId)
			{
			int c, i, found = 0, prev = RowId;
			if (e.TableRow[RowId].FirstCell <= 0) return false;
			var SpanRows = new List<int> ();		// rows where the spans reaching this row begin
			for (c = e.TableRow[RowId].FirstCell; c > 0; c = e.cell[c].NextCell)
				{
				int sc = e.CellAux[c].SpanningCell;
				if (True (e.cell[c].flags & CELL_MERGED_LEFT) && sc > 0 && e.cell[sc].row != RowId) SpanRows.Add (e.cell[sc].row);
				}
			int level = e.cell[e.TableRow[RowId].FirstCell].level;
			for (i = l - 1; i >= 0 && SpanRows.Count > 0; i--)
				{
				c = LevelCell (level, i);
				if (c == 0) break;
				int r = e.cell[c].row;
				if (r != prev)
					{	// leaving a row upward: done once the highest span row is passed
					SpanRows.RemoveAll (x => x == prev);
					prev = r;
					if (SpanRows.Count == 0) break;
					}
				if (r == RowId) continue;
				if (e.text[i].page >= PageNo) return false;
				found++;
				}
			return found > 0;
			}

		/// <summary>
		/// True when every line of the rows below its own that the spanning cell CurCell covers
		/// (walking on from line l) lies on a page before PageNo.
		/// </summary>
		internal bool AllSpannedRowsOnPrevPage2 (int l, int PageNo, int CurCell)
			{
			int level = e.cell[CurCell].level, k = e.cell[CurCell].row, found = 0;
			for (int i = l + 1; i < e.TotalLines; i++)
				{
				int c = LevelCell (level, i);
				if (c == 0) break;
				int r = e.cell[c].row;
				if (r == k) continue;
				int x, n;
				for (x = e.TableRow[k].NextRow, n = e.cell[CurCell].RowSpan - 1; x > 0 && n > 0 && x != r; x = e.TableRow[x].NextRow) n--;
				if (!(x == r && n > 0)) break;		// past the rows of the span
				if (e.text[i].page >= PageNo) return false;
				found++;
				}
			return found > 0;
			}
	}//class CPage
	}//namespace
