using System;
using System.Collections.Generic;

namespace CalvoTia.TE
{
	using static tc;

	public partial class tc
	{
		// section flags (StrSect.flags): the section starts on an odd / on an even page (0x1 is the title page)
		internal const int SECT_BEGIN_ODD = 0x100, SECT_BEGIN_EVEN = 0x200;
	}

	/// <summary>
	/// Pagination: cuts the laid-out lines into pages and columns by each section's page size and
	/// margins, and the control's page calls.
	/// </summary>
	public partial class Tern
	{
		/// <summary>
		/// Lays the document out and cuts it into pages: fills PageInfo, text[].page and TotalPages.
		/// </summary>
		/// <param name="repaint">Repaint the control afterwards.</param>
		public bool TerRepaginate(bool repaint)
		{
			page.RecreateSections();		// sections and page sizes for the layout
			FormatLines();
			new Repaginator(this).Run();
			PagedLayout = Layouts;
			CurPage = TotalLines > 0 ? page.PageFromLine(Math.Min(Math.Max(CurLine, 0), TotalLines - 1), -1) : 0;
			UpdateBars();	// the page count, and the caret's place and format
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>
		/// The first line (paragraph) of a page (0-based); -1 for a page that does not exist.
		/// </summary>
		public int TerGetPageFirstLine(int PageNo)
		{
			if (PageNo < 0 || PageNo >= TotalPages) return -1;
			return PageInfo[PageNo].FirstLine;
		}

		/// <summary>
		/// The page that holds the caret: its index in the page table (0-based) and the page
		/// number shown for it. False when the document has no pages.
		/// </summary>
		public bool TerGetPagePos(out int ArrIndex, out int DispPage)
		{
			ArrIndex = DispPage = 0;
			if (TotalPages <= 0 || TotalLines <= 0) return false;
			ArrIndex = CurPage = page.PageFromLine(Math.Min(Math.Max(CurLine, 0), TotalLines - 1), -1);
			DispPage = PageInfo[ArrIndex].DispNbr;
			return true;
		}

		public bool TerPrintBlankPageBefore(int page) { return this.page.TerPrintBlankPageBefore(page); }
		public bool TerExpandWidthToFit(bool repaint) { return page.TerExpandWidthToFit(repaint); }
		public bool TerIsBlankPage(int PageNo) { return page.TerIsBlankPage(PageNo); }
		public int TerGetPageParam(int PageNo, int type) { return page.TerGetPageParam(PageNo, type); }
		public int TerPageFromLine(int LineNo) { return page.TerPageFromLine(LineNo); }

		/// <summary>
		/// One pagination run. Lines outside tables are kept whole; a table row is the unit and
		/// goes to the next column or page when it does not fit, and only a row taller than a page
		/// is split, each cell's paragraphs (and nested rows) flowing on. The CPage functions keep
		/// the cell and row records a row needs across pages.
		/// </summary>
		class Repaginator
		{
			Tern e;
			CPage pg;
			int p = -1, col, ht, top, body;		// page, column, height used in the column, column top (repeated header rows), body height
			bool empty = true, brk = true;		// nothing placed in the column yet; the next body line opens a page
			int[] rowHt, open;					// layout height of each row; row open at each nesting level
			const int NOT_PLACED = int.MaxValue;

			internal Repaginator(Tern e) { this.e = e; pg = e.page; }

			internal void Run()
			{
				int l;
				pg.RecreateSections();
				pg.RowPageColHt.Clear();
				PrepareTables();
				// Lines not placed yet show a page after any, for the CPage functions that look ahead.
				for (l = 0; l < e.TotalLines; l++) e.text[l].page = NOT_PLACED;
				e.TotalPages = 0;
				for (l = 0; l < e.TotalLines;)
				{
					if (pg.IsHdrFtrLine(l)) l++;
					else if (e.text[l].cid == 0 || e.text[l].fid > 0) l = PlaceLine(l);
					else l = PlaceRow(l);
				}
				if (e.TotalPages == 0) NewPage(0);
				Close();
				e.RepageCol = 0;

				// Header and footer lines belong to the first page of their section.
				for (l = 0; l < e.TotalLines; l++)
				{
					if (!pg.IsHdrFtrLine(l)) continue;
					int s = pg.GetSection(l), k;
					for (k = 0; k < e.TotalPages - 1 && e.PageInfo[k].TopSect < s; k++) ;
					e.text[l].page = k;
					pg.UpdateBookmark(l, k);
				}
				// A page's line range runs from its first to its last body line; rows split across
				// pages make the ranges of their pages overlap.
				for (int k = 0; k < e.TotalPages; k++) { e.PageInfo[k].FirstLine = int.MaxValue; e.PageInfo[k].LastLine = -1; }
				for (l = 0; l < e.TotalLines; l++)
				{
					if (pg.IsHdrFtrLine(l)) continue;
					StrPageInfo pi = e.PageInfo[e.text[l].page];
					if (l < pi.FirstLine) pi.FirstLine = l;
					if (l > pi.LastLine) pi.LastLine = l;
				}
				for (int k = 0; k < e.TotalPages; k++)
					if (e.PageInfo[k].LastLine < 0) e.PageInfo[k].FirstLine = e.PageInfo[k].LastLine = Math.Min(k > 0 ? e.PageInfo[k - 1].LastLine : 0, e.TotalLines - 1);
			}

			// Keeps the layout's row heights and clears the cell and row records of the last run;
			// links each merged cell to the cell spanning it from above.
			void PrepareTables()
			{
				int r, c, n;
				rowHt = new int[Math.Max(e.TotalTableRows, 1)];
				int levels = 1;
				for (r = 1; r < e.TotalTableRows; r++)
				{
					if (e.TableRow[r] == null) continue;
					if (e.TableAux[r] == null) e.TableAux[r] = new StrTableAux();
					rowHt[r] = e.TableRow[r].height;
					ResetUintFlag(ref e.TableAux[r].flags, ROW_BEGIN_HT_SET);
				}
				for (c = 1; c < e.TotalCells; c++)
				{
					StrCell cl = e.cell[c];
					if (cl == null) continue;
					if (e.CellAux[c] == null) e.CellAux[c] = new StrCellAux();
					StrCellAux a = e.CellAux[c];
					ResetUintFlag(ref a.flags, CELL_AUX_END_SET | CELL_END_SET | CELL_OVERFLOW | CELL_TOUCHED_START_ADD_PAGE);
					a.SpanningCell = a.LastSpannedCell = 0;
					a.FirstPage = a.LastPage = a.CurCellHeightPage = a.CurHeightPg = -1;
					a.NestedRowHeightNotYetAdded = 0;
					// the row minimum measured to the cell's bottom padding; a negative (exact) one as it is
					int mh = e.TableRow[cl.row].MinHeight, bp = cl.BotPad >= 0 ? cl.BotPad : Math.Max(e.TableRow[cl.row].BotPad, 0);
					a.MinHeightWithBotPad = mh > 0 ? mh + bp : mh;
					if (cl.level + 1 > levels) levels = cl.level + 1;
				}
				open = new int[levels + 1];
				for (c = 1; c < e.TotalCells; c++)
				{
					StrCell cl = e.cell[c];
					if (cl == null || !cl.InUse || cl.RowSpan <= 1) continue;
					int x = cl.x;
					for (r = e.TableRow[cl.row].NextRow, n = cl.RowSpan - 1; r > 0 && n > 0; r = e.TableRow[r].NextRow, n--)
					{
						int m;
						for (m = e.TableRow[r].FirstCell; m > 0; m = e.cell[m].NextCell)
							if (Math.Abs(e.cell[m].x - x) <= 15) break;
						if (m <= 0 || (e.cell[m].flags & CELL_MERGED_LEFT) == 0) break;
						e.CellAux[m].SpanningCell = c;
						e.CellAux[c].LastSpannedCell = m;
					}
				}
			}

			// A paragraph outside tables (or a frame's line, which takes no body height).
			int PlaceLine(int l)
			{
				StrLine t = e.text[l];
				int h = t.fid > 0 ? 0 : t.height;
				bool BreakBefore = t.fid == 0 && t.pfmt < e.TotalPfmts && (e.PfmtId[t.pfmt].flags & PARA_PAGE_BREAK_BEFORE) != 0;
				if (brk || (BreakBefore && !empty)) NewPage(l);
				else if (ht + h > body && !empty) NextColumn(l);
				Put(l);
				ht += h;
				if (t.fid == 0) empty = false;
				if ((t.flags & (ClsTe.PF_PAGE | ClsTe.PF_SECTION)) != 0) brk = true;
				return l + 1;
			}

			// A top-level table row from its first line l; returns the line after its row end.
			int PlaceRow(int l)
			{
				int r = e.cell[pg.LevelCell(0, -e.text[l].cid)].row;
				int end = RowEnd(l, r);
				if (brk) NewPage(l);
				int fresh = body - HdrHtAt(l);		// what a new page or column would hold
				if (ht + BlockHt(r, fresh) <= body || (empty && ht + rowHt[r] <= body)) PlaceWhole(l, end);
				else if (!empty && rowHt[r] <= fresh)
				{
					NextColumn(l);
					PlaceWhole(l, end);
				}
				else Split(l, end, r);
				if ((e.text[end].flags & (ClsTe.PF_PAGE | ClsTe.PF_SECTION)) != 0) brk = true;
				return end + 1;
			}

			// The line that ends row r (at r's level), searching from line l.
			int RowEnd(int l, int r)
			{
				int k;
				for (k = l; k < e.TotalLines && e.text[k].cid > 0; k++)
					if (pg.LineInfo(k, LF_ROW_END) && e.cell[e.text[k].cid].row == r) return k;
				return k - 1;
			}

			// The height to keep together from row r: the rows that continue its vertical spans,
			// and the row after header rows, when all of it fits a fresh page; else the row alone.
			int BlockHt(int r, int fresh)
			{
				int h = rowHt[r], k, n;
				for (k = r, n = e.TableRow[r].NextRow; n > 0 && (pg.RowHasSpannedCells(n) || (e.TableRow[k].flags & THDR_ROW) != 0); k = n, n = e.TableRow[n].NextRow)
				{
					if (h + rowHt[n] > fresh) return rowHt[r];
					h += rowHt[n];
				}
				return h;
			}

			bool RowIsHdr(int l)
			{
				int c = pg.LevelCell(0, l);
				return c > 0 && (e.TableRow[e.cell[c].row].flags & THDR_ROW) != 0;
			}

			// Height of the header rows repeated above line l when a page or column opens there.
			int HdrHtAt(int l)
			{
				bool prev = false;
				if (e.text[l].cid == 0 || RowIsHdr(l)) return 0;
				int h = pg.CalcTblHdrHtForCol(Math.Max(p, 0), l - 1, ref prev);
				return h < body ? h : 0;
			}

			// Places a whole row, its nested rows included, in the column.
			void PlaceWhole(int l, int end)
			{
				for (int i = l; i <= end; i++)
				{
					StrLine t = e.text[i];
					int c = t.cid, lv = e.cell[c].level;
					for (int v = 0; v <= lv; v++)
					{
						int r = e.cell[pg.LevelCell(v, -c)].row;
						if (open[v] != r) BeginRow(r, v, false);
					}
					Put(i);
					if (pg.LineInfo(i, LF_ROW_END)) { EndRow(e.cell[c].row, lv); continue; }
					ht += t.height;
					if (t.len > 0 && t.txt[t.len - 1] == e.CellChar) EndCell(i, c, false, false, ht - e.TableAux[e.cell[c].row].CurPgHeight);
				}
				empty = false;
			}

			// Records where a row begins (or, cont, goes on) in this column.
			void BeginRow(int r, int v, bool cont)
			{
				StrTableAux a = e.TableAux[r];
				a.PageNo = p; a.ColNo = col;
				a.CurPgHeight = a.PageColHeight = a.EndPgHeight = a.EndPageColHeight = a.MinEndY = ht;
				a.TopRowHt = 0;
				if (!cont)
				{
					a.BotRowHt = a.FirstPageHt = 0;
					a.FirstPage = p;
					if (e.TableRow[r].FirstCell > 0) pg.SetSameRowSpan(e.TableRow[r].FirstCell);
				}
				open[v] = r;
				for (int w = v + 1; w < open.Length; w++) open[w] = 0;
			}

			// A cell ends at line i with the given height in this column; the column height goes
			// back to the top of the cell's row.
			void EndCell(int i, int c, bool InPartTopRow, bool InPartBotRow, int CellHt)
			{
				int cc = c, MinHt = 0, ColHt = ht;
				bool spanned = false;
				pg.EndCellOnPage(i, p, InPartTopRow, InPartBotRow, ref cc, ref MinHt, ref ColHt, ref ht, CellHt, ref spanned, top, body, DebugMode);
			}

			// The row ends: it takes its layout height in the column.
			void EndRow(int r, int v)
			{
				StrTableAux a = e.TableAux[r];
				int h = rowHt[r] > 0 ? rowHt[r] : Math.Max(e.TableRow[r].height, a.EndPgHeight - a.CurPgHeight);
				e.TableRow[r].height = h;
				ht = a.CurPgHeight + h;
				pg.SetRowPageColHeight(r, p, col, h);
				for (int c = e.TableRow[r].FirstCell; c > 0; c = e.cell[c].NextCell) e.CellAux[c].flags |= CELL_AUX_END_SET;
				open[v] = 0;
			}

			// A row taller than the space left: each cell's paragraphs and nested rows flow on to
			// the next columns and pages, one round a page.
			void Split(int l, int end, int r)
			{
				var cells = new List<int>();
				var units = new List<List<int[]>>();		// each unit: first line, last line, height
				int i, j;
				for (i = l; i < end;)
				{
					int c = e.text[i].cid, c0 = pg.LevelCell(0, -c);
					if (cells.Count == 0 || cells[cells.Count - 1] != c0) { cells.Add(c0); units.Add(new List<int[]>()); }
					if (c == c0) { units[units.Count - 1].Add(new int[] { i, i, e.text[i].height }); i++; }
					else
					{
						int nr = e.cell[pg.LevelCell(1, -c)].row, k = Math.Max(i, Math.Min(RowEnd(i, nr), end - 1));
						units[units.Count - 1].Add(new int[] { i, k, rowHt[nr] });
						i = k + 1;
					}
				}
				int n = cells.Count, round = 0;
				int[] pos = new int[n], from = new int[n], part = new int[n];
				BeginRow(r, 0, false);
				while (true)
				{
					StrTableAux a = e.TableAux[r];
					int avail = body - ht;
					bool more = false, any = false;
					for (j = 0; j < n; j++)
					{
						from[j] = pos[j]; part[j] = 0;
						List<int[]> u = units[j];
						// a fresh column takes at least one unit of each cell
						while (pos[j] < u.Count && (part[j] + u[pos[j]][2] <= avail || (part[j] == 0 && empty))) part[j] += u[pos[j]++][2];
						if (pos[j] > from[j]) any = true;
						if (pos[j] < u.Count) { more = true; e.CellAux[cells[j]].flags |= CELL_OVERFLOW; }
						else ResetUintFlag(ref e.CellAux[cells[j]].flags, CELL_OVERFLOW);
					}
					if (round == 0 && !any && !empty && pg.AllCellsOverflow(r))
					{	// nothing of the row fits here: it begins in the next column
						NextColumn(l);
						BeginRow(r, 0, false);
						continue;
					}
					int RowTop = ht, PartHt = 0;
					for (j = 0; j < n; j++)
					{
						int last = -1;
						for (int k = from[j]; k < pos[j]; k++)
							for (i = units[j][k][0]; i <= units[j][k][1]; i++) { Put(i); if (e.text[i].cid == cells[j]) last = i; }
						if (pos[j] == from[j]) continue;
						if (last < 0) last = units[j][pos[j] - 1][1];
						ht = RowTop + part[j];
						EndCell(last, cells[j], round > 0, more, part[j]);
						if (pos[j] == units[j].Count) e.CellAux[cells[j]].flags |= CELL_AUX_END_SET;
						if (part[j] > PartHt) PartHt = part[j];
					}
					pg.SetRowPageColHeight(r, p, col, PartHt);
					ht = RowTop + PartHt;
					if (any) empty = false;
					if (!more) break;
					for (j = 0; j < n && pos[j] == units[j].Count; j++) ;
					NextColumn(units[j][pos[j]][0]);
					BeginRow(r, 0, true);
					round++;
				}
				Put(end);
				e.TableRow[r].height = rowHt[r];
				for (int c = e.TableRow[r].FirstCell; c > 0; c = e.cell[c].NextCell) e.CellAux[c].flags |= CELL_AUX_END_SET;
				open[0] = 0;
			}

			void Put(int l)
			{
				e.text[l].page = p;
				e.text[l].column = col;
				pg.UpdateBookmark(l, p);
			}

			// The text height of the page is the tallest of its columns.
			void Close()
			{
				if (p >= 0 && e.PageInfo[p].BodyTextHt < ht) e.PageInfo[p].BodyTextHt = ht;
			}

			// The next column of the page, or a new page after the last column.
			void NextColumn(int l)
			{
				StrSect s = e.TerSect[e.PageInfo[p].TopSect];
				if (col + 1 >= Math.Max(s.columns, 1)) { NewPage(l); return; }
				Close();
				e.RepageCol = ++col;
				top = ht = HdrHtAt(l);
				empty = true;
			}

			// Opens a page whose first body line is l: its section, number, header, footer, body
			// height, and the table header rows repeated at its top.
			void NewPage(int l)
			{
				Close();
				p = e.TotalPages++;
				if (p >= e.PageInfo.Length) Array.Resize(ref e.PageInfo, Math.Max(4, p * 2));
				int sect = pg.GetSection(l);
				StrSect s = e.TerSect[sect];
				StrPageInfo pi = e.PageInfo[p] = new StrPageInfo { FirstLine = l, LastLine = l, TopSect = sect };
				bool first = p == 0 || e.PageInfo[p - 1].TopSect != sect;
				// numbering goes on across sections unless a section sets its own first page number
				int disp = first && (p == 0 || s.FirstPageNo != 1) ? s.FirstPageNo : e.PageInfo[p - 1].DispNbr + 1;
				if (first && p > 0 && (((s.flags & SECT_BEGIN_ODD) != 0 && disp % 2 == 0) || ((s.flags & SECT_BEGIN_EVEN) != 0 && disp % 2 == 1)))
				{	// a blank page is printed before, and takes a number
					pi.flags |= PGF_PRINT_EVEN_PAGE_BF;
					disp++;
				}
				pi.DispNbr = disp;
				StrHdrFtr[] hf = pg.SectHdrFtr;
				pi.hdr = first && hf[sect * 4 + CPage.HF_FIRST_HDR].FirstLine >= 0 ? hf[sect * 4 + CPage.HF_FIRST_HDR] : hf[sect * 4 + CPage.HF_HDR];
				pi.ftr = first && hf[sect * 4 + CPage.HF_FIRST_FTR].FirstLine >= 0 ? hf[sect * 4 + CPage.HF_FIRST_FTR] : hf[sect * 4 + CPage.HF_FTR];
				// a header or footer taller than its margin pushes the body in
				int TopM = (int)(s.TopMargin * e.ResY), BotM = (int)(s.BotMargin * e.ResY);
				if (pi.hdr.FirstLine >= 0) TopM = Math.Max(TopM, (int)(s.HdrMargin * e.ResY) + pi.hdr.height);
				if (pi.ftr.FirstLine >= 0) BotM = Math.Max(BotM, (int)(s.FtrMargin * e.ResY) + pi.ftr.height);
				body = pi.BodyHt = (int)(e.TerSect1[sect].PgHeight * e.ResY) - TopM - BotM;
				e.RepageCol = col = 0;
				pg.CalcTblHdrHt(p);
				// a page opening in the header rows, or too short for them, repeats none
				if (pi.TblHdrHt > 0 && (RowIsHdr(l) || pi.TblHdrHt >= body))
				{
					pi.TblHdrHt = 0;
					pi.TblHdrFirstLine = pi.TblHdrLastLine = -1;
				}
				top = ht = pi.TblHdrHt;
				empty = true;
				brk = false;
			}
		}
	}
}
