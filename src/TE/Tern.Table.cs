using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Tables and cells, sections and margins: the public calls that build and read them.
	/// A cell id passed negated (-cell) names the cell as well; row calls take it as "the row of this cell".
	/// </summary>
	public partial class Tern
	{
		public delegate void EventPageSizeChanging(object sender, ref int NewPageSize);
		/// <summary>Raised when TerSetSectPageSize changes the page height; the handler gets the new height in twips.</summary>
		public event EventPageSizeChanging PageSizeChanging;

		// ---- helpers ----

		// The live cell an id names (negative ids too), 0 when none.
		internal int CellArg(int id)
		{
			if (id < 0) id = -id;
			return id > 0 && id < TotalCells && cell[id] != null && cell[id].InUse ? id : 0;
		}

		// The cell of the cursor line at the outermost level, 0 outside tables.
		int CursorCell()
		{
			if (CurLine < 0 || CurLine >= TotalLines) return 0;
			int c = text[CurLine].cid;
			while (c > 0 && cell[c].ParentCell > 0) c = cell[c].ParentCell;
			return c;
		}

		// The row of a cell (id or -id).
		int RowOfArg(int id) { int c = CellArg(id); return c > 0 ? cell[c].row : 0; }

		// A row id, or the row of a cell passed negated.
		int RowIdArg(int id)
		{
			if (id < 0) return RowOfArg(id);
			return id > 0 && id < TotalTableRows && TableRow[id].InUse ? id : 0;
		}

		int FirstRowOf(int row)
		{
			while (TableRow[row].PrevRow > 0 && TableRow[TableRow[row].PrevRow].InUse) row = TableRow[row].PrevRow;
			return row;
		}

		// The rows of the table holding 'row', first to last (rows without cells skipped).
		internal List<int> TableRowsOf(int row)
		{
			var rows = new List<int>();
			for (int r = FirstRowOf(row); r > 0; r = TableRow[r].NextRow) if (TableRow[r].InUse && TableRow[r].FirstCell > 0) rows.Add(r);
			return rows;
		}

		internal List<int> RowCells(int row)
		{
			var cells = new List<int>();
			for (int c = TableRow[row].FirstCell; c > 0; c = cell[c].NextCell) cells.Add(c);
			return cells;
		}

		int LastCellOf(int row) { int c = TableRow[row].FirstCell; while (c > 0 && cell[c].NextCell > 0) c = cell[c].NextCell; return c; }

		// Lays the cells of a row out from the row indent, each after the one before.
		void PlaceRowCells(int row)
		{
			int x = TableRow[row].indent;
			foreach (int c in RowCells(row)) { cell[c].x = x; x += cell[c].width; }
		}

		// A new row slot, linked after 'after' (0: a row of a new table).
		int NewTableRow(int after, int indent)
		{
			int row = rtfr.GetTableRowSlot();
			TableRow[row].InUse = true; TableRow[row].FirstCell = -1; TableRow[row].indent = indent;
			if (after > 0)
			{
				int next = TableRow[after].NextRow;
				TableRow[row].PrevRow = after; TableRow[row].NextRow = next;
				TableRow[after].NextRow = row;
				if (next > 0) TableRow[next].PrevRow = row;
				TableRow[row].CellSpacing = TableRow[after].CellSpacing; TableRow[row].FixWidth = TableRow[after].FixWidth; TableRow[row].PictId = TableRow[after].PictId;
			}
			return row;
		}

		// A new cell slot appended after 'after' in 'row' (0: first), set up as the RTF reader sets its cells.
		int NewCell(int row, int after, int width)
		{
			int c = rtfr.GetCellSlot(false);
			StrCell n = cell[c];
			n.InUse = true; n.row = row; n.FirstLine = n.LastLine = -1; n.NextCell = n.PrevCell = -1;
			n.LeftPad = n.RightPad = n.TopPad = n.BotPad = -1;
			n.width = width;
			rtfr.InsertCell(c, after, row, 'A');
			n.x = after > 0 ? cell[after].x + cell[after].width : TableRow[row].indent;
			if (after > 0) { n.level = cell[after].level; n.ParentCell = cell[after].ParentCell; }
			if (HtmlMode) n.flags |= ClsTe.CELL_HTML;
			return c;
		}

		// The text width of section 0 in twips.
		int TextWidthTwips(int sect)
		{
			StrSect s = TerSect[sect < 0 || sect >= TotalSects ? 0 : sect];
			double w = (s.IsPortrait ? s.PprWidth : Math.Max(s.PprWidth, s.PprHeight)) - s.LeftMargin - s.RightMargin;
			return Math.Max(1440, (int)Math.Round(w * 1440));
		}

		// Public row flags from the model's row flags, and back.
		static int PubRowFlags(uint f)
		{
			int p = (int)(f & 0xFFFF0000u);
			if ((f & ClsTe.ROW_CENTER) != 0) p |= TROW_CENTER;
			if ((f & ClsTe.ROW_RIGHT) != 0) p |= TROW_RIGHT;
			if ((f & THDR_ROW) != 0) p |= TROW_HDR;
			if ((f & ClsTe.ROW_KEEP) != 0) p |= TROW_KEEP;
			return p;
		}
		static uint ModelRowFlags(int p)
		{
			uint f = (uint)p & 0xFFFF0000u;
			if ((p & TROW_CENTER) != 0) f |= ClsTe.ROW_CENTER;
			if ((p & TROW_RIGHT) != 0) f |= ClsTe.ROW_RIGHT;
			if ((p & TROW_HDR) != 0) f |= THDR_ROW;
			if ((p & TROW_KEEP) != 0) f |= ClsTe.ROW_KEEP;
			return f;
		}

		// Public cell flags: the model's flags without its layout bits, plus 64 for a cell merged
		// into the one before, 16 for a cell under a row span, 256 for default cell spacing and 512
		// for a percent width.
		int PubCellFlags(int c)
		{
			StrCell n = cell[c];
			uint f = n.flags & ~(ClsTe.CELL_NOWIDTH | CELL_MERGED_LEFT | CELL_MERGED_RIGHT | CELL_OVERFLOW | CELL_TOUCHED_START_ADD_PAGE | CELL_END_SET | 0x40u);
			int p = (int)f;
			if ((n.flags & CELL_MERGED_LEFT) != 0) p |= 64;
			if ((n.flags & ClsTe.CELL_VMERGE) != 0 && (n.flags & ClsTe.CELL_VMERGE_FIRST) == 0) p |= 16;
			if (TableRow[n.row].CellSpacing == 0) p |= 256;
			if (n.FixWidth < 0) p |= 512;
			return p;
		}

		// ---- building tables ----

		/// <summary>
		/// Creates a cell of an HTML table after PrevCell: in a new row when NewRow is set or PrevCell
		/// is 0 (a new table). Widths in twips, a negative CellWidth is a percent. Returns the cell id.
		/// </summary>
		public int TerCreateCellId(bool NewRow, int PrevCell, int align, int RowIndent, int RowHeight, int CellWidth, int ParentCell,
			int LeftWidth, int RightWidth, int TopWidth, int BotWidth, int RowSpan, int ColSpan, int flags)
		{
			PrevCell = CellArg(PrevCell);
			int row;
			if (NewRow || PrevCell == 0)
			{
				row = NewTableRow(PrevCell > 0 ? cell[PrevCell].row : 0, RowIndent);
				TableRow[row].MinHeight = RowHeight;
				if (align == 1) TableRow[row].flags |= ClsTe.ROW_CENTER;
				else if (align == 2) TableRow[row].flags |= ClsTe.ROW_RIGHT;
			}
			else row = cell[PrevCell].row;
			int after = NewRow || PrevCell == 0 ? 0 : PrevCell;
			int c = NewCell(row, after, CellWidth > 0 ? CellWidth : 1440);
			StrCell n = cell[c];
			if (PrevCell > 0) { n.level = cell[PrevCell].level; n.ParentCell = cell[PrevCell].ParentCell; }
			ParentCell = CellArg(ParentCell);
			if (ParentCell > 0) SetCellParent(c, ParentCell);
			n.FixWidth = CellWidth;
			int[] w = { LeftWidth, RightWidth, TopWidth, BotWidth };
			int[] side = { ClsTe.CB_LEFT, ClsTe.CB_RIGHT, ClsTe.CB_TOP, ClsTe.CB_BOTTOM };
			for (int i = 0; i < 4; i++) { n.BorderWidth[i] = Math.Max(0, w[i]); if (w[i] > 0) n.border |= side[i]; n.BorderColor[i] = CLR_BLACK; }
			n.RowSpan = Math.Max(1, RowSpan); n.ColSpan = Math.Max(1, ColSpan);
			n.flags |= (uint)flags | ClsTe.CELL_HTML;
			if (RowSpan > 1) n.flags |= ClsTe.CELL_VMERGE_FIRST;
			return c;
		}

		void SetCellParent(int c, int parent)
		{
			cell[c].ParentCell = parent;
			cell[c].level = cell[parent].level + 1;
			TableRow[cell[parent].row].flags |= ClsTe.ROW_NESTED;
		}

		/// <summary>
		/// Inserts a table of rows x cols empty cells after the cursor's paragraph (before it when the
		/// paragraph is empty) and puts the cursor in the first cell.
		/// </summary>
		public bool TerCreateTable2(int rows, int cols, bool border, bool repaint)
		{
			if (rows <= 0 || cols <= 0) return false;
			if (CurLine < 0 || CurLine >= TotalLines) CurLine = TotalLines - 1;
			int at = CurLine, parent = text[at].cid;
			bool empty = text[at].len <= 1;
			if (!empty) at++;
			int font = text[CurLine].len > 0 ? text[CurLine].cfmt[0] : 0;
			if (font < TotalFonts && TerFont[font].PictType != 0) font = 0;
			int pfmt = text[CurLine].pfmt;
			int width = TextWidthTwips(0) / cols, indent = 0;
			if (parent > 0) width = cell[parent].width / cols;
			int prevRow = 0, first = 0;
			var lines = new List<StrLine>();
			for (int r = 0; r < rows; r++)
			{
				int row = NewTableRow(prevRow, indent), after = 0;
				for (int k = 0; k < cols; k++)
				{
					int c = NewCell(row, after, width);
					cell[c].FixWidth = width;
					if (parent > 0) SetCellParent(c, parent);
					if (border) for (int i = 0; i < 4; i++) { cell[c].BorderWidth[i] = 15; cell[c].BorderColor[i] = CLR_BLACK; }
					if (border) cell[c].border = ClsTe.CB_LEFT | ClsTe.CB_RIGHT | ClsTe.CB_TOP | ClsTe.CB_BOTTOM;
					lines.Add(new StrLine { txt = new[] { CellChar }, cfmt = new[] { font }, len = 1, pfmt = pfmt, cid = c, flags = ClsTe.PF_PARA });
					if (first == 0) first = c;
					after = c;
				}
				lines.Add(new StrLine { txt = new[] { RowChar }, cfmt = new[] { font }, len = 1, pfmt = 0, cid = after, flags = ClsTe.PF_PARA });
				prevRow = row;
			}
			InsertLines(at, lines.Count);
			for (int i = 0; i < lines.Count; i++) text[at + i] = lines[i];
			CurLine = at; CurCol = 0;
			modified = true;
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>
		/// Puts the cursor in a table cell: table 0 is the table at the cursor (or the first one after
		/// it), n > 0 the n-th table of the document; row and col count from 0; pos is the character
		/// offset in the cell's first line (-1: its end).
		/// </summary>
		public bool TerPosTable(int table, int row, int col, int pos, bool repaint)
		{
			int first = 0;
			if (table == 0)
			{
				int c = CursorCell();
				if (c == 0) for (int l = Math.Max(0, CurLine); l < TotalLines && c == 0; l++) { c = text[l].cid; while (c > 0 && cell[c].ParentCell > 0) c = cell[c].ParentCell; }
				if (c > 0) first = FirstRowOf(cell[c].row);
			}
			else
			{
				int n = 0, lastTable = 0;
				for (int l = 0; l < TotalLines && first == 0; l++)
				{
					int c = text[l].cid;
					while (c > 0 && cell[c].ParentCell > 0) c = cell[c].ParentCell;
					if (c == 0) continue;
					int t = FirstRowOf(cell[c].row);
					if (t != lastTable) { lastTable = t; if (++n == table) first = t; }
				}
			}
			if (first == 0) return false;
			List<int> rows = TableRowsOf(first);
			if (row < 0 || row >= rows.Count) return false;
			List<int> cells = RowCells(rows[row]);
			if (col < 0 || col >= cells.Count) return false;
			int target = cells[col];
			for (int l = 0; l < TotalLines; l++)
			{
				if (text[l].cid != target || text[l].txt[0] == RowChar) continue;
				int len = text[l].len > 0 && IsLineEnd(text[l].txt[text[l].len - 1]) ? text[l].len - 1 : text[l].len;
				CurLine = l; CurCol = pos < 0 || pos > len ? len : pos;
				HilightType = 0;
				if (repaint) Invalidate();
				return true;
			}
			return false;
		}

		/// <summary>Fits the HTML tables to their widths: percent cells take their share of the table, cells without a width share the rest.</summary>
		public bool TerAdjustHtmlTable()
		{
			var done = new HashSet<int>();
			for (int r = 1; r < TotalTableRows; r++)
			{
				if (!TableRow[r].InUse || TableRow[r].FirstCell <= 0) continue;
				int first = FirstRowOf(r);
				if (!done.Add(first)) continue;
				AdjustHtmlTable(first);
			}
			ReformatTable = true;
			return true;
		}

		void AdjustHtmlTable(int first)
		{
			List<int> rows = TableRowsOf(first);
			if (rows.Count == 0) return;
			int c0 = TableRow[rows[0]].FirstCell;
			int avail = cell[c0].ParentCell > 0 ? cell[cell[c0].ParentCell].width : TextWidthTwips(0);
			int tw = TableRow[first].FixWidth;
			int TableWidth = tw > 0 ? tw : tw < 0 ? MulDivT(avail, -tw, 100) : 0;
			foreach (int row in rows)
			{
				List<int> cells = RowCells(row);
				int spacing = TableRow[row].CellSpacing, fixedSum = 0, pctSum = 0, open = 0;
				int rowWidth = TableWidth > 0 ? TableWidth : 0;
				foreach (int c in cells)
				{
					if (cell[c].FixWidth > 0) fixedSum += cell[c].FixWidth + spacing;
					else if (cell[c].FixWidth < 0) pctSum += -cell[c].FixWidth;
					else open++;
				}
				if (rowWidth == 0) rowWidth = open > 0 || pctSum > 0 ? avail : fixedSum;
				int rest = rowWidth - fixedSum;
				foreach (int c in cells)
					if (cell[c].FixWidth < 0) { cell[c].width = Math.Max(144, MulDivT(rowWidth, -cell[c].FixWidth, 100)); rest -= cell[c].width; }
				foreach (int c in cells)
				{
					if (cell[c].FixWidth > 0) cell[c].width = cell[c].FixWidth + spacing;
					else if (cell[c].FixWidth == 0) cell[c].width = Math.Max(144, open > 0 ? rest / open : 1440);
				}
				// a fixed table width scales the cells to it
				int sum = 0;
				foreach (int c in cells) sum += cell[c].width;
				if (TableWidth > 0 && sum > 0 && sum != TableWidth) foreach (int c in cells) cell[c].width = Math.Max(72, MulDivT(cell[c].width, TableWidth, sum));
				if (TableWidth == 0 && sum > avail && sum > 0) foreach (int c in cells) cell[c].width = Math.Max(72, MulDivT(cell[c].width, avail, sum));
				// a centred or right-aligned table moves its indent
				sum = 0;
				foreach (int c in cells) sum += cell[c].width;
				if ((TableRow[row].flags & ClsTe.ROW_CENTER) != 0) TableRow[row].indent = Math.Max(0, (avail - sum) / 2);
				else if ((TableRow[row].flags & ClsTe.ROW_RIGHT) != 0) TableRow[row].indent = Math.Max(0, avail - sum);
				PlaceRowCells(row);
			}
		}

		static int MulDivT(int a, int b, int c) { return c == 0 ? 0 : (int)((long)a * b / c); }

		/// <summary>Gives every row of the table TotalCols columns: a short row's last cell spans the missing columns and reaches the right edge of the widest row.</summary>
		public bool TerEquateHtmlTable(int CellId, int TotalCols)
		{
			int row = RowOfArg(CellId);
			if (row == 0) return false;
			List<int> rows = TableRowsOf(row);
			int right = 0;
			foreach (int r in rows) { int last = LastCellOf(r); if (last > 0) right = Math.Max(right, cell[last].x + cell[last].width); }
			foreach (int r in rows)
			{
				int cols = 0;
				foreach (int c in RowCells(r)) cols += Math.Max(1, cell[c].ColSpan);
				int last = LastCellOf(r);
				if (last <= 0) continue;
				if (cols < TotalCols)
				{
					cell[last].ColSpan += TotalCols - cols;
					int end = cell[last].x + cell[last].width;
					if (end < right) cell[last].width += right - end;
				}
			}
			return true;
		}

		/// <summary>Whether two rows belong to different tables, or differ in indent, spacing or nesting.</summary>
		public bool TerDifTableRows(int row1, int row2)
		{
			if (row1 <= 0 || row2 <= 0 || row1 >= TotalTableRows || row2 >= TotalTableRows) return true;
			if (row1 == row2) return false;
			if (FirstRowOf(row1) != FirstRowOf(row2)) return true;
			StrTableRow a = TableRow[row1], b = TableRow[row2];
			if (a.indent != b.indent || a.CellSpacing != b.CellSpacing || a.FixWidth != b.FixWidth) return true;
			if (((a.flags ^ b.flags) & (ClsTe.ROW_CENTER | ClsTe.ROW_RIGHT)) != 0) return true;
			int c1 = a.FirstCell, c2 = b.FirstCell;
			return c1 <= 0 || c2 <= 0 || cell[c1].level != cell[c2].level || cell[c1].ParentCell != cell[c2].ParentCell;
		}

		/// <summary>Sets the minimum height (twips) of the table's rows that have none.</summary>
		public bool TerRowHeightHtml(int CellId, int height)
		{
			int row = RowOfArg(CellId);
			if (row == 0) return false;
			foreach (int r in TableRowsOf(row)) if (TableRow[r].MinHeight == 0) TableRow[r].MinHeight = height;
			return true;
		}

		/// <summary>Marks a cell as lying under the row span of the cell above it; last marks the span's last cell.</summary>
		public bool TerSetSpannedCellProp(int CellId, bool last)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			cell[c].flags |= ClsTe.CELL_VMERGE;
			cell[c].flags &= ~ClsTe.CELL_VMERGE_FIRST;
			// the spanning cell: the nearest cell at the same x in the rows above that begins a span
			for (int r = TableRow[cell[c].row].PrevRow; r > 0; r = TableRow[r].PrevRow)
			{
				int s = 0;
				foreach (int k in RowCells(r)) if (cell[k].x == cell[c].x) { s = k; break; }
				if (s == 0) break;
				if ((cell[s].flags & ClsTe.CELL_VMERGE_FIRST) != 0)
				{
					CellAux[c].SpanningCell = s;
					if (last) CellAux[s].LastSpannedCell = c;
					break;
				}
			}
			return true;
		}

		/// <summary>Column grid of the table of a row: the distinct cell edges of all its rows. Each cell's ColSpan becomes the number of grid columns it covers.</summary>
		public bool TerSetHtmlColSpan2(int row, ref int ColCount, ref int[] ColWidth)
		{
			row = RowIdArg(row);
			if (row == 0) return false;
			List<int> rows = TableRowsOf(row);
			var edges = new SortedSet<int>();
			foreach (int r in rows) foreach (int c in RowCells(r)) { edges.Add(cell[c].x - TableRow[r].indent); edges.Add(cell[c].x + cell[c].width - TableRow[r].indent); }
			var e = new List<int>(edges);
			ColCount = Math.Max(0, e.Count - 1);
			if (ColWidth == null || ColWidth.Length < ColCount) ColWidth = new int[Math.Max(ColCount, 1)];
			for (int i = 0; i < ColCount; i++) ColWidth[i] = e[i + 1] - e[i];
			foreach (int r in rows)
				foreach (int c in RowCells(r))
				{
					int x0 = cell[c].x - TableRow[r].indent, x1 = x0 + cell[c].width, n = 0;
					for (int i = 0; i < ColCount; i++) if (e[i] >= x0 && e[i + 1] <= x1) n++;
					cell[c].ColSpan = Math.Max(1, n);
				}
			return true;
		}

		// ---- cell properties ----

		public bool TerSetCellInfo(int CellId, Color BackColor, int shading)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			cell[c].BackColor = BackColor;
			if (shading >= 0) cell[c].shading = shading;
			return true;
		}

		/// <summary>Background colour, cell margin (twips) and the outer table's cell for a nested table (0: none).</summary>
		public bool TerSetCellInfo2(int CellId, Color BackColor, int margin, int ParentCell)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			cell[c].BackColor = BackColor;
			cell[c].margin = margin;
			TableRow[cell[c].row].CellMargin = margin;
			ParentCell = CellArg(ParentCell);
			if (ParentCell > 0 && ParentCell != c) SetCellParent(c, ParentCell);
			return true;
		}

		/// <summary>Reads a cell: its row, previous and next cell (-1: none), width (twips), widest border, shading, row and column span, flags.</summary>
		public bool TerGetCellInfo(int CellId, ref int row, ref int PrevCell, ref int NextCell, ref int width, ref int border, ref int shading,
			ref int RowSpan, ref int ColSpan, ref int flags)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			StrCell n = cell[c];
			row = n.row; PrevCell = n.PrevCell; NextCell = n.NextCell; width = n.width;
			border = Math.Max(Math.Max(n.BorderWidth[0], n.BorderWidth[1]), Math.Max(n.BorderWidth[2], n.BorderWidth[3]));
			shading = n.shading; RowSpan = n.RowSpan; ColSpan = n.ColSpan;
			flags = PubCellFlags(c);
			return true;
		}

		public bool TerGetCellInfo2(int CellId, out Color BackColor, out int margin)
		{
			int c = CellArg(CellId);
			BackColor = c > 0 ? cell[c].BackColor : CLR_WHITE;
			margin = c > 0 ? cell[c].margin : 0;
			return c > 0;
		}

		/// <summary>Border colours in the order top, bottom, left, right.</summary>
		public bool TerSetCellBorderColor(int CellId, Color top, Color bot, Color left, Color right)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			cell[c].BorderColor[0] = left; cell[c].BorderColor[1] = right; cell[c].BorderColor[2] = top; cell[c].BorderColor[3] = bot;
			return true;
		}

		public bool TerGetCellBorderColor(int CellId, out Color left, out Color right, out Color top, out Color bot)
		{
			int c = CellArg(CellId);
			Color[] b = c > 0 ? cell[c].BorderColor : new[] { CLR_AUTO, CLR_AUTO, CLR_AUTO, CLR_AUTO };
			// an automatic colour is handed as the black it is drawn in
			Color[] k = new Color[4];
			for (int s = 0; s < 4; s++) k[s] = b[s].IsEmpty || b[s].ToArgb() == CLR_AUTO.ToArgb() ? CLR_BLACK : b[s];
			left = k[0]; right = k[1]; top = k[2]; bot = k[3];
			return c > 0;
		}

		public bool TerGetCellBorderWidth(int CellId, out int left, out int right, out int top, out int bot)
		{
			int c = CellArg(CellId);
			int[] b = c > 0 ? cell[c].BorderWidth : new int[4];
			left = b[0]; right = b[1]; top = b[2]; bot = b[3];
			return c > 0;
		}

		// Cell parameters: 0 width as given (negative: percent), 1 row, 2 level, 3 parent cell,
		// 4 column span, 5 row span, 6 flags, 7 x, 8 width, 9 margin, 10..13 padding left, right,
		// top, bottom (-1: unset), 14 table picture, 15 cell picture, 16 text angle, 17 shading.
		int CellParam(int c, int type)
		{
			StrCell n = cell[c];
			switch (type)
			{
				case 0: return n.FixWidth;
				case 1: return n.row;
				case 2: return n.level;
				case 3: return n.ParentCell;
				case 4: return n.ColSpan;
				case 5: return n.RowSpan;
				case 6: return PubCellFlags(c);
				case 7: return n.x;
				case 8: return n.width;
				case 9: return n.margin;
				case 10: return n.LeftPad;
				case 11: return n.RightPad;
				case 12: return n.TopPad;
				case 13: return n.BotPad;
				case 14: return TableRow[n.row].PictId;
				case 15: return n.PictId;
				case 16: return n.TextAngle;
				case 17: return n.shading;
			}
			return -1;
		}

		public bool TerGetCellParam(int type, int CellId, out int val)
		{
			int c = CellArg(CellId);
			val = c > 0 ? CellParam(c, type) : 0;
			return c > 0 && type >= 0 && type <= 17;
		}

		/// <summary>A cell parameter (see TerGetCellParam); 9999 when the cell or type is unknown.</summary>
		public int TerGetCellParam2(int type, int CellId)
		{
			int c = CellArg(CellId);
			return c > 0 && type >= 0 && type <= 17 ? CellParam(c, type) : 9999;
		}

		/// <summary>Sets a cell parameter (numbers as in TerGetCellParam); the table picture goes to all rows of the table.</summary>
		public bool TerSetCellParam(int CellId, int type, int val, bool repaint)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			StrCell n = cell[c];
			switch (type)
			{
				case 0: n.FixWidth = val; if (val > 0) n.width = val; break;
				case 4: n.ColSpan = Math.Max(1, val); break;
				case 5: n.RowSpan = Math.Max(1, val); break;
				case 8: n.width = Math.Max(1, val); PlaceRowCells(n.row); break;
				case 9: n.margin = val; break;
				case 10: n.LeftPad = val; break;
				case 11: n.RightPad = val; break;
				case 12: n.TopPad = val; break;
				case 13: n.BotPad = val; break;
				case 14: foreach (int r in TableRowsOf(n.row)) TableRow[r].PictId = val; break;
				case 15: n.PictId = val; break;
				case 16: n.TextAngle = val; break;
				case 17: n.shading = val; break;
				default: return false;
			}
			if (repaint) Invalidate();
			return true;
		}

		public bool TerSetHtmlCellPaddingH(int CellId, int left, int right)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			cell[c].LeftPad = left; cell[c].RightPad = right;
			return true;
		}

		public bool TerSetHtmlCellPadding(int CellId, int top, int bot)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			cell[c].TopPad = top; cell[c].BotPad = bot;
			return true;
		}

		/// <summary>The minimum height (twips) of a cell that spans rows.</summary>
		public bool TerSetHtmlCellHeight(int CellId, int height)
		{
			int c = CellArg(CellId);
			if (c == 0) return false;
			CellAux[c].height = height;
			return true;
		}

		/// <summary>Cell spacing (twips) of the table holding the cell.</summary>
		public bool TerSetHtmlTblCellSpacing(int CellId, int spacing)
		{
			int row = RowOfArg(CellId);
			if (row == 0) return false;
			foreach (int r in TableRowsOf(row)) TableRow[r].CellSpacing = spacing;
			TableRow[row].CellSpacing = spacing;
			return true;
		}

		/// <summary>Width of the table holding the cell (-1: the table at the cursor): twips, negative a percent, 0 automatic.</summary>
		public bool TerSetHtmlTblWidth(int CellId, int width)
		{
			int row = CellId == -1 ? (CursorCell() > 0 ? cell[CursorCell()].row : 0) : RowOfArg(CellId);
			if (row == 0) return false;
			foreach (int r in TableRowsOf(row)) TableRow[r].FixWidth = width;
			TableRow[row].FixWidth = width;
			return true;
		}

		// ---- row properties ----

		public bool TerSetRowKeep(int CellId, bool keep, bool repaint)
		{
			int row = RowOfArg(CellId);
			if (row == 0) return false;
			if (keep) TableRow[row].flags |= ClsTe.ROW_KEEP; else TableRow[row].flags &= ~ClsTe.ROW_KEEP;
			return true;
		}

		/// <summary>Sets and then clears public row flags (tc.TROW_..., and the add-on's high bits) on the cell's row.</summary>
		public bool TerSetRowFlags(int CellId, int set, int reset, bool repaint)
		{
			int row = RowOfArg(CellId);
			if (row == 0) return false;
			TableRow[row].flags |= ModelRowFlags(set);
			TableRow[row].flags &= ~ModelRowFlags(reset);
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>
		/// Reads the row of a cell (-cell) or a row id: minimum height (twips, negative exact), laid out
		/// height (pixels), table width (twips, negative percent), first cell, cell count, indent,
		/// public flags (tc.TROW_...; TROW_TBL_BEGIN on a table's first row), next row and row width (twips).
		/// </summary>
		public bool TerGetRowInfo(int id, ref int MinHeight, ref int height, ref int TblWidth, ref int FirstCell, ref int CellCount,
			ref int indent, ref int flags, ref int NextRow, ref int RowWidth)
		{
			int row = RowIdArg(id);
			if (row == 0) return false;
			StrTableRow r = TableRow[row];
			MinHeight = r.MinHeight; height = r.height; TblWidth = r.FixWidth; FirstCell = r.FirstCell; indent = r.indent;
			flags = PubRowFlags(r.flags);
			if (FirstRowOf(row) == row) flags |= TROW_TBL_BEGIN;
			NextRow = r.NextRow;
			List<int> cells = RowCells(row);
			CellCount = cells.Count;
			RowWidth = 0;
			foreach (int c in cells) RowWidth += cell[c].width;
			return true;
		}

		/// <summary>A row parameter (tc.RtParam) of a row id or a cell (-cell).</summary>
		public bool TerGetRowParam(int type, int id, ref int val)
		{
			int row = RowIdArg(id);
			if (row == 0) return false;
			StrTableRow r = TableRow[row];
			switch ((RtParam)type)
			{
				case RtParam.Indent: val = r.indent; break;
				case RtParam.MinHeight: val = r.MinHeight; break;
				case RtParam.TblWidth: val = r.FixWidth; break;
				case RtParam.NestTblFlg2: val = PubRowFlags(r.flags) | (FirstRowOf(row) == row ? TROW_TBL_BEGIN : 0); break;
				case RtParam.CellSpacing: val = r.CellSpacing; break;
				case RtParam.FirstCell: val = r.FirstCell; break;
				case RtParam.Height: val = r.height; break;
				default: return false;
			}
			return true;
		}

		// ---- borders ----

		/// <summary>Puts a border round the whole table holding the cell: the outer sides of its outer cells.</summary>
		public bool TerTableOutlineBorder(int CellId, int width, Color color, bool repaint)
		{
			return TerTableOutlineBorder2(CellId, width, color, width, color, width, color, width, color, repaint);
		}

		/// <summary>Outline border of the table by side; a width of -1 leaves that side as it is.</summary>
		public bool TerTableOutlineBorder2(int CellId, int TopWidth, Color TopColor, int BotWidth, Color BotColor, int LeftWidth, Color LeftColor,
			int RightWidth, Color RightColor, bool repaint)
		{
			int row = RowOfArg(CellId);
			if (row == 0) return false;
			List<int> rows = TableRowsOf(row);
			return OutlineRows(rows, TopWidth, TopColor, BotWidth, BotColor, LeftWidth, LeftColor, RightWidth, RightColor, repaint);
		}

		/// <summary>Outline border round rows from the row of FirstCell to the row of LastCell (cells passed negated, or row ids).</summary>
		public bool TerRowsOutlineBorder(int FirstCell, int LastCell, int width, Color color, bool repaint)
		{
			return TerRowsOutlineBorder2(FirstCell, LastCell, width, color, width, color, width, color, width, color, repaint);
		}

		public bool TerRowsOutlineBorder2(int FirstCell, int LastCell, int TopWidth, Color TopColor, int BotWidth, Color BotColor, int LeftWidth, Color LeftColor,
			int RightWidth, Color RightColor, bool repaint)
		{
			int r1 = RowIdArg(FirstCell), r2 = RowIdArg(LastCell);
			if (r1 == 0) return false;
			if (r2 == 0) r2 = r1;
			var rows = new List<int>();
			for (int r = r1; r > 0; r = TableRow[r].NextRow)
			{
				if (TableRow[r].FirstCell > 0) rows.Add(r);
				if (r == r2) break;
			}
			return OutlineRows(rows, TopWidth, TopColor, BotWidth, BotColor, LeftWidth, LeftColor, RightWidth, RightColor, repaint);
		}

		bool OutlineRows(List<int> rows, int TopWidth, Color TopColor, int BotWidth, Color BotColor, int LeftWidth, Color LeftColor, int RightWidth, Color RightColor, bool repaint)
		{
			if (rows.Count == 0) return false;
			for (int i = 0; i < rows.Count; i++)
			{
				List<int> cells = RowCells(rows[i]);
				if (cells.Count == 0) continue;
				SetSide(cells[0], 0, ClsTe.CB_LEFT, LeftWidth, LeftColor);
				SetSide(cells[cells.Count - 1], 1, ClsTe.CB_RIGHT, RightWidth, RightColor);
				if (i == 0) foreach (int c in cells) SetSide(c, 2, ClsTe.CB_TOP, TopWidth, TopColor);
				if (i == rows.Count - 1) foreach (int c in cells) SetSide(c, 3, ClsTe.CB_BOTTOM, BotWidth, BotColor);
			}
			if (repaint) Invalidate();
			return true;
		}

		void SetSide(int c, int i, int bit, int width, Color color)
		{
			if (width < 0) return;
			cell[c].BorderWidth[i] = width; cell[c].BorderColor[i] = color;
			if (width > 0) cell[c].border |= bit; else cell[c].border &= ~bit;
		}

		// ---- lines and levels ----

		/// <summary>Nesting level of a line's cell (0: top-level table or no table).</summary>
		public int TerGetTableLevel(int line)
		{
			if (line < 0 || line >= TotalLines) return 0;
			int c = text[line].cid;
			return c > 0 && c < TotalCells ? cell[c].level : 0;
		}

		/// <summary>The cell at nesting level 'level' that holds the line, 0 when none.</summary>
		public int TerGetLevelCell(int level, int line)
		{
			if (line < 0 || line >= TotalLines) return 0;
			int c = text[line].cid;
			while (c > 0 && cell[c].level > level) c = cell[c].ParentCell;
			return c > 0 && cell[c].level == level ? c : 0;
		}

		// ---- sections and margins ----

		int SectArg(int sect) { return sect < 0 || sect >= TotalSects || !TerSect[sect].InUse ? SectOfLine(CurLine) : sect; }

		internal int SectOfLine(int line)
		{
			int s = 0;
			for (int i = 0; i < TotalSects; i++) if (TerSect[i].InUse && TerSect[i].FirstLine <= line && (TerSect[i].LastLine >= line || TerSect[i].LastLine <= 0)) s = i;
			return s;
		}

		/// <summary>Margins of a section in twips; sect -1 or -2: the section at the cursor.</summary>
		public bool TerGetMarginEx(int sect, out int left, out int right, out int top, out int bot, out int hdr, out int ftr)
		{
			StrSect s = TerSect[SectArg(sect)];
			left = COp.Twips(s.LeftMargin); right = COp.Twips(s.RightMargin); top = COp.Twips(s.TopMargin); bot = COp.Twips(s.BotMargin); hdr = COp.Twips(s.HdrMargin); ftr = COp.Twips(s.FtrMargin);
			return true;
		}


		/// <summary>Sets the margins (twips) of all sections; -1 leaves a margin as it is.</summary>
		public bool TerSetMargin(int left, int right, int top, int bot, bool repaint)
		{
			return TerSetMarginEx(-1, left, right, top, bot, -1, -1, repaint);
		}

		/// <summary>Margins of a section (-1: all sections) in twips, header and footer distance too; a negative value leaves it.</summary>
		public bool TerSetMarginEx(int sect, int left, int right, int top, int bot, int hdr, int ftr, bool repaint)
		{
			for (int i = 0; i < TotalSects; i++)
			{
				if (sect >= 0 && i != sect) continue;
				StrSect s = TerSect[i];
				if (!s.InUse) continue;
				if (left >= 0) s.LeftMargin = left / 1440.0;
				if (right >= 0) s.RightMargin = right / 1440.0;
				if (top >= 0) s.TopMargin = top / 1440.0;
				if (bot >= 0) s.BotMargin = bot / 1440.0;
				if (hdr >= 0) s.HdrMargin = hdr / 1440.0;
				if (ftr >= 0) s.FtrMargin = ftr / 1440.0;
			}
			modified = true;
			TerRepaginate(repaint);      // the pages follow the new size
			return true;
		}

		/// <summary>Page size (twips) of the section of a page; true when the page is landscape.</summary>
		public bool TerGetPageOrientEx(int page, out int width, out int height)
		{
			int sect = page >= 0 && page < TotalPages && PageInfo[page] != null ? PageInfo[page].TopSect : 0;
			if (sect < 0 || sect >= TotalSects || !TerSect[sect].InUse) sect = 0;
			StrSect s = TerSect[sect];
			width = COp.Twips(s.PprWidth); height = COp.Twips(s.PprHeight);
			bool landscape = s.orient != 0 || !s.IsPortrait;
			if (landscape && width < height) { int t = width; width = height; height = t; }
			return landscape;
		}

		/// <summary>Paper size of a section (-1: all) in twips; raises PageSizeChanging with the new height.</summary>
		public bool TerSetSectPageSize(int sect, PaperKind kind, int width, int height, bool repaint)
		{
			if (width <= 0 || height <= 0) return false;
			if (PageSizeChanging != null) PageSizeChanging(this, ref height);
			for (int i = 0; i < TotalSects; i++)
			{
				if (sect >= 0 && i != sect) continue;
				StrSect s = TerSect[i];
				if (!s.InUse) continue;
				s.PprKind = kind; s.PprWidth = width / 1440.0; s.PprHeight = height / 1440.0;
				s.IsPortrait = height >= width; s.orient = s.IsPortrait ? 0 : 1;
				if (i < TerSect1.Length && TerSect1[i] != null) { TerSect1[i].PgWidth = s.PprWidth; TerSect1[i].PgHeight = s.PprHeight; }
			}
			modified = true;
			TerRepaginate(repaint);      // the pages follow the new size
			return true;
		}

		/// <summary>
		/// A section parameter: 1 flags (1: the section begins a new page), 2 columns, 3 column space,
		/// 4 first page number, 5 orientation, 6 first line, 7 last line, 11..14 paper width, height
		/// and header/footer distance... 15..18 left, right, top, bottom margin (twips). 9999: unknown.
		/// </summary>
		public int TerGetSectParam(int sect, int type)
		{
			if (sect < 0 || sect >= TotalSects || TerSect[sect] == null) return 9999;
			StrSect s = TerSect[sect];
			switch (type)
			{
				case 1: return s.flags | (sect > 0 ? 1 : 0);
				case 2: return s.columns;
				case 3: return s.ColumnSpace;
				case 4: return s.FirstPageNo;
				case 5: return s.orient;
				case 6: return s.FirstLine;
				case 7: return s.LastLine;
				case 11: return COp.Twips(s.PprWidth);
				case 12: return COp.Twips(s.PprHeight);
				case 13: return COp.Twips(s.HdrMargin);
				case 14: return COp.Twips(s.FtrMargin);
				case 15: return COp.Twips(s.LeftMargin);
				case 16: return COp.Twips(s.RightMargin);
				case 17: return COp.Twips(s.TopMargin);
				case 18: return COp.Twips(s.BotMargin);
			}
			return 9999;
		}
	}
}
