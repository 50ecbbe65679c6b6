using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace CalvoTia.TE
{
	using static tc;

	public partial class tc
	{
		// The one-character lines that open and close a header or footer block (TerGetPageParam 11
		// and 12 answer the opening one; the HTML add-on looks for the closing ones).
		internal const char HDR_CHAR = (char)5, FTR_CHAR = (char)6, HDR_END_CHAR = (char)7, FTR_END_CHAR = (char)8;
		internal const int HF_LINE_FLAGS = ClsTe.PF_HDR | ClsTe.PF_FTR | ClsTe.PF_FIRST_HDR | ClsTe.PF_FIRST_FTR;
		// StrParaFrame.flags2 of a line drawing object read from RTF: it runs from right to left (fFlipH), bottom to top (fFlipV)
		internal const int PFRAME2_FLIP_H = 0x1, PFRAME2_FLIP_V = 0x2;
		internal const int SHPTYPE_LINE = 20;
		internal const uint TFLAG3_SHOW_FRAMES = 2097152;
	}

	/// <summary>
	/// Page views: in page mode the document shows page by page, each page a sheet with its
	/// margins, header, footer and frames; the frames (text boxes, drawing objects, positioned
	/// paragraphs) in the normal view too.
	/// </summary>
	public partial class Tern
	{
		internal Rectangle[] FrameLay = new Rectangle[0];	// each frame's box as laid out, in document pixels
		internal int TextHeight;							// height of the body text as laid out, in pixels
		string PageNoText, PageCountText;					// what PAGE and NUMPAGES fields show on the page being drawn
		int NumPagesShown;									// the page count NUMPAGES fields show (TerSetSectFirstPage), 0 the document's own
		const int PageGap = 12;
		bool ScreenView;									// the page view is being painted on the screen: selection and caret show
		readonly Dictionary<int, Point> CtlViewPos = new Dictionary<int, Point>();	// page view: embedded control (index) -> the left end of its character's baseline, in client pixels
		static readonly Rectangle AllDoc = new Rectangle(-1000000, -1000000, 2000000, 2000000);

		/// <summary>Shows the document page by page (TerCommand 674 toggles it).</summary>
		public bool PageMode
		{
			get { return TerArg.PageMode; }
			set { SetPageMode(value); }
		}

		/// <summary>Shows the pages as they print: sheets on a grey background; turns page mode on.</summary>
		public bool PrintViewMode
		{
			get { return TerArg.PrintView; }
			set { TerArg.PrintView = value; if (value) SetPageMode(true); else Invalidate(); }
		}

		/// <summary>In page mode, scales the pages to the window's width (TerCommand 739 toggles it).</summary>
		public bool FittedView
		{
			get { return TerArg.FittedView; }
			set { SetFittedView(value); }
		}

		// TerCommand(674): page mode on or off; the text wraps to the page's width in page mode.
		internal bool SetPageMode(bool on)
		{
			TerArg.PageMode = on;
			TerWinOrgX = TerWinOrgY = 0;
			TerRepaginate(true);
			return true;
		}

		// TerCommand(739): fitted view on or off.
		internal bool SetFittedView(bool on)
		{
			TerArg.FittedView = on;
			if (TerArg.PageMode)
			{
				TerWinOrgX = 0;
				PageRects();
				UpdateScrollBars();
			}
			Invalidate();
			return true;
		}

		/// <summary>
		/// Sets the first page number of a section and the page count that page-count fields show
		/// (0: the document's own). Returns the section's first page number before.
		/// </summary>
		public int TerSetSectFirstPage(int sect, int FirstPageNo, int TotalPagesShown)
		{
			if (sect < 0 || sect >= TotalSects) return 0;
			int old = TerSect[sect].FirstPageNo;
			if (FirstPageNo > 0) TerSect[sect].FirstPageNo = FirstPageNo;
			NumPagesShown = Math.Max(0, TotalPagesShown);
			TerRepaginate(true);
			return old;
		}

		/// <summary>Height of the document's body text in twips (headers, footers and frames not counted).</summary>
		public int TerGetTextHeight()
		{
			if (LayoutStale()) FormatLines();
			return COp.MulDiv(TextHeight, 1440, ResY);
		}

		// A line out of the body's flow: a header or footer line, or a frame's line.
		internal bool IsSideLine(int l) { return (text[l].flags & HF_LINE_FLAGS) != 0 || text[l].fid > 0; }

		internal bool IsHdrMarkLine(int l)
		{
			StrLine ln = text[l];
			return ln.len == 1 && (ln.flags & HF_LINE_FLAGS) != 0 && ln.txt[0] >= HDR_CHAR && ln.txt[0] <= FTR_END_CHAR;
		}

		// The space between a frame's edge and its text: text boxes keep 0.1 inch left and right, 0.05 inch top and bottom.
		void FrameInset(StrParaFrame pf, out int ix, out int iy)
		{
			bool box = pf.ShapeType == CDraw.SHPTYPE_TEXT_BOX;
			ix = box ? TwX(144) : 0;
			iy = box ? TwY(72) : 0;
		}

		// Lays out, out of the body's flow, the header or footer block or the frame's lines that begin at
		// line l, the flow being at y in the box x..x+width; l moves past them. A frame's box is placed
		// from its anchor (the flow's y) and kept in FrameLay; its height is the text's when it has none.
		void LaySide(ref int l, int x, int y, int width)
		{
			int hf = text[l].flags & HF_LINE_FLAGS, fid = hf != 0 ? 0 : text[l].fid, ix = 0, iy = 0;
			int bx = x, by = y, bw = width;
			StrParaFrame pf = null;
			if (fid > 0)
			{
				if (FrameLay.Length < TotalParaFrames) Array.Resize(ref FrameLay, Math.Max(TotalParaFrames, 8));
				pf = fid < TotalParaFrames && ParaFrame[fid] != null ? ParaFrame[fid] : new StrParaFrame();
				FrameInset(pf, out ix, out iy);
				bx = x + TwX(pf.x);
				by = y + ((pf.flags & PFRAME_ABSOLUTE) != 0 ? 0 : TwY(pf.y));
				if (pf.width > 0) bw = TwX(pf.width);
			}
			int ty = by + iy, tw = Math.Max(8, bw - 2 * ix);
			while (l < TotalLines && (hf != 0 ? (text[l].flags & HF_LINE_FLAGS) == hf : text[l].fid == fid && (text[l].flags & HF_LINE_FLAGS) == 0))
			{
				int c = CellAtDepth(text[l].cid > 0 && text[l].cid < TotalCells ? text[l].cid : 0, 0);
				if (c > 0 && cell[c].row > 0 && cell[c].row < TotalTableRows)
				{
					int n = LayRows.Count, l0 = l;
					ty = LayRow(ref l, cell[c].row, 0, bx + ix, ty, tw);
					LayRows.RemoveRange(n, LayRows.Count - n);	// painted with its page or frame, not with the body
					if (l > l0) continue;
				}
				ty += LayPara(l, bx + ix, tw, ty);
				l++;
			}
			if (fid > 0) FrameLay[fid] = new Rectangle(bx, by, bw, pf.height != 0 ? TwY(Math.Abs(pf.height)) : ty + iy - by);
		}

		// Page size in pixels of page p (its section's page as laid out).
		Size PageSizePx(int p)
		{
			int s = p >= 0 && p < TotalPages && PageInfo[p] != null ? PageInfo[p].TopSect : 0;
			if (s < 0 || s >= TotalSects) s = 0;
			StrSect1 s1 = TerSect1[s];
			double w = s1 != null && s1.PgWidth > 0 ? s1.PgWidth : TerSect[s].PprWidth, h = s1 != null && s1.PgHeight > 0 ? s1.PgHeight : TerSect[s].PprHeight;
			return new Size(Math.Max(1, (int)(w * ResX)), Math.Max(1, (int)(h * ResY)));
		}

		// Where each page shows in page mode (view pixels, scroll position 0): one below the other,
		// centred, at their size or scaled to the window's width in fitted view. Sets DocHeight and DocWidth.
		internal Rectangle[] PageRects()
		{
			int n = Math.Max(TotalPages, 0), y = PageGap, MaxW = 1;
			var r = new Rectangle[n];
			for (int p = 0; p < n; p++) MaxW = Math.Max(MaxW, PageSizePx(p).Width);
			float k = TerArg.FittedView ? Math.Max(0.05f, (ViewWidth - 2f * PageGap) / MaxW) : 1;
			for (int p = 0; p < n; p++)
			{
				Size s = PageSizePx(p);
				r[p] = new Rectangle(0, y, Math.Max(1, (int)(s.Width * k)), Math.Max(1, (int)(s.Height * k)));
				y += r[p].Height + PageGap;
			}
			DocHeight = y;
			DocWidth = (int)(MaxW * k) + 2 * PageGap;
			for (int p = 0; p < n; p++) r[p].X = Math.Max(PageGap, (Math.Max(ViewWidth, DocWidth) - r[p].Width) / 2);
			return r;
		}

		// Page mode's OnPaint: the visible pages on a grey background; clip is in window pixels.
		void PaintPageView(Graphics gr, Rectangle clip)
		{
			if (LayoutStale() || TotalPages <= 0 || PagedLayout != Layouts) TerRepaginate(false);	// also after a layout made without paging
			int dh = DocHeight, dw = DocWidth;
			Rectangle[] r = PageRects();
			if (dh != DocHeight || dw != DocWidth) UpdateScrollBars();
			GraphicsState st = gr.Save();
			gr.SetClip(clip);
			using (var b = new SolidBrush(Color.FromArgb(128, 128, 128))) gr.FillRectangle(b, clip);
			for (int p = 0; p < r.Length; p++)
			{
				Rectangle pr = r[p];
				pr.Offset(-TerWinOrgX, -TerWinOrgY);
				if (!clip.IntersectsWith(new Rectangle(pr.X, pr.Y, pr.Width + 4, pr.Height + 4))) continue;
				gr.FillRectangle(Brushes.DimGray, pr.X + 4, pr.Y + 4, pr.Width, pr.Height);
				ScreenView = true;
				try { DrawPage(gr, p, pr, false); }
				finally { ScreenView = false; }
			}
			gr.Restore(st);
			ShowControls();
		}

		/// <summary>
		/// Draws one page scaled into dest: the sheet, its header, the body lines of the page with
		/// the table header rows it repeats, its footer, then its frames. It does not depend on the
		/// scroll position; printing leaves out what only the screen shows (frame outlines).
		/// </summary>
		internal void DrawPage(Graphics g, int page, Rectangle dest, bool printing)
		{
			if (LayoutStale()) TerRepaginate(false);
			if (page < 0 || page >= TotalPages || PageInfo[page] == null || dest.Width <= 0 || dest.Height <= 0) return;
			StrPageInfo pi = PageInfo[page];
			StrSect s = TerSect[Math.Min(Math.Max(pi.TopSect, 0), TotalSects - 1)];
			Size ps = PageSizePx(page);
			GraphicsState st = g.Save();
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			g.SetClip(dest, CombineMode.Intersect);
			g.TranslateTransform(dest.X, dest.Y);
			g.ScaleTransform(dest.Width / (float)ps.Width, dest.Height / (float)ps.Height);
			g.FillRectangle(Brushes.White, 0, 0, ps.Width, ps.Height);
			PageNoText = pi.DispNbr.ToString();
			PageCountText = (NumPagesShown > 0 ? NumPagesShown : TotalPages).ToString();
			int left = (int)(s.LeftMargin * ResX), dx = left - BorderMarginPx;
			int top = (int)(s.TopMargin * ResY), bot = (int)(s.BotMargin * ResY);
			try
			{
				if (pi.hdr.FirstLine >= 0 && pi.hdr.FirstLine < TotalLines)
				{
					int hy = (int)(s.HdrMargin * ResY);
					top = Math.Max(top, hy + pi.hdr.height);
					PaintBlock(g, pi.hdr.FirstLine, pi.hdr.LastLine, dx, hy - text[pi.hdr.FirstLine].y, -1, 0);
				}
				if (pi.ftr.FirstLine >= 0 && pi.ftr.FirstLine < TotalLines)
				{
					int fm = (int)(s.FtrMargin * ResY);
					bot = Math.Max(bot, fm + pi.ftr.height);
					PaintBlock(g, pi.ftr.FirstLine, pi.ftr.LastLine, dx, ps.Height - fm - pi.ftr.height - text[pi.ftr.FirstLine].y, -1, 0);
				}
				GraphicsState bs = g.Save();
				g.SetClip(new Rectangle(0, top, ps.Width, Math.Max(0, ps.Height - top - bot)), CombineMode.Intersect);
				if (pi.TblHdrHt > 0 && pi.TblHdrFirstLine >= 0 && pi.TblHdrFirstLine < TotalLines && text[pi.TblHdrFirstLine].cid > 0)
				{	// the table's header rows repeated at the top of the page
					int r = cell[CellAtDepth(text[pi.TblHdrFirstLine].cid, 0)].row;
					PaintBlock(g, pi.TblHdrFirstLine, pi.TblHdrLastLine, dx, top - TableRow[r].y, -1, 0);
				}
				int cols = Math.Max(1, s.columns), space = TwX(s.ColumnSpace), ColW = (BodyWidthPx(s) - (cols - 1) * space) / cols;
				for (int c = 0; c < cols; c++)
				{
					int dy = BodyDy(page, c, top + (c == 0 ? pi.TblHdrHt : 0));
					if (dy != int.MinValue) PaintBlock(g, pi.FirstLine, pi.LastLine, dx + c * (ColW + space), dy, page, c);
				}
				g.Restore(bs);
				BuildFrames(page, left, top + pi.TblHdrHt);
				PaintFrames(g, printing);
			}
			finally
			{
				PageNoText = PageCountText = null;
				g.Restore(st);
			}
		}

		// Page mode: where page p's body (column col) shows: its rectangle in view pixels (scroll 0),
		// the scale from page pixels, and the move (dx, dy) of document points onto the page.
		bool PageBody(int p, int col, Rectangle[] r, out float k, out int dx, out int dy)
		{
			k = 1; dx = dy = 0;
			if (p < 0 || p >= r.Length || PageInfo[p] == null) return false;
			StrPageInfo pi = PageInfo[p];
			StrSect s = TerSect[Math.Min(Math.Max(pi.TopSect, 0), TotalSects - 1)];
			k = r[p].Width / (float)PageSizePx(p).Width;
			int top = (int)(s.TopMargin * ResY);
			if (pi.hdr.FirstLine >= 0 && pi.hdr.FirstLine < TotalLines) top = Math.Max(top, (int)(s.HdrMargin * ResY) + pi.hdr.height);
			int cols = Math.Max(1, s.columns), space = TwX(s.ColumnSpace), ColW = (BodyWidthPx(s) - (cols - 1) * space) / cols;
			dx = (int)(s.LeftMargin * ResX) - BorderMarginPx + col * (ColW + space);
			dy = BodyDy(p, col, top + (col == 0 ? pi.TblHdrHt : 0));
			return dy != int.MinValue;
		}

		// A point of the page view (view pixels, scroll included) as a document point of the body of
		// the page under it, or of the nearest page.
		internal Point PageViewToDoc(int x, int y)
		{
			Rectangle[] r = PageRects();
			if (r.Length == 0) return new Point(x, y);
			int p = 0;
			while (p + 1 < r.Length && y > r[p].Bottom + PageGap / 2) p++;
			float k = r[p].Width / (float)PageSizePx(p).Width, nk;
			int dx, dy, nx, ndy, col = 0;
			while (col < 7 && PageBody(p, col + 1, r, out nk, out nx, out ndy) && (x - r[p].X) / k >= nx) col++;     // the column under x
			if (!PageBody(p, col, r, out k, out dx, out dy)) return new Point(x, y);
			return new Point((int)((x - r[p].X) / k) - dx, (int)((y - r[p].Y) / k) - dy);
		}

		// Where document point (x, y) of line l shows in the page view (view pixels, scroll 0).
		internal Point DocToPageView(int l, int x, int y)
		{
			Rectangle[] r = PageRects();
			float k; int dx, dy;
			if (l < 0 || l >= TotalLines || !PageBody(text[l].page, text[l].column, r, out k, out dx, out dy)) return new Point(x, y);
			return new Point(r[text[l].page].X + (int)((x + dx) * k), r[text[l].page].Y + (int)((y + dy) * k));
		}

		int BodyWidthPx(StrSect s)
		{
			int i = Array.IndexOf(TerSect, s);
			double pw = i >= 0 && TerSect1[i] != null && TerSect1[i].PgWidth > 0 ? TerSect1[i].PgWidth : s.PprWidth;
			return Math.Max(20, (int)((pw - s.LeftMargin - s.RightMargin) * ResX));
		}

		// How far the body lines of a page's column move down from their document y so that the
		// first of them (or the top of the table row it opens) sits at top; int.MinValue when the
		// column has no lines.
		int BodyDy(int page, int col, int top)
		{
			StrPageInfo pi = PageInfo[page];
			int min = int.MaxValue;
			for (int l = Math.Max(pi.FirstLine, 0); l <= pi.LastLine && l < TotalLines; l++)
			{
				if (text[l].page != page || text[l].column != col || IsSideLine(l)) continue;
				int y = text[l].y, c = text[l].cid > 0 && text[l].cid < TotalCells ? CellAtDepth(text[l].cid, 0) : 0;
				if (c > 0 && TableAux[cell[c].row] != null && TableAux[cell[c].row].FirstPage == page) y = Math.Min(y, TableRow[cell[c].row].y);
				min = Math.Min(min, y);
			}
			return min == int.MaxValue ? int.MinValue : top - min;
		}

		// Paints lines first..last moved by (dx, dy) with the cells of their table rows: all of
		// them when page is -1, else those of the page's column that belong to the body.
		void PaintBlock(Graphics g, int first, int last, int dx, int dy, int page, int col)
		{
			var lines = new List<int>();
			var rows = new List<int>();
			var seen = new HashSet<int>();
			for (int l = Math.Max(first, 0); l <= last && l < TotalLines; l++)
			{
				if (page >= 0 && (text[l].page != page || text[l].column != col || IsSideLine(l))) continue;
				lines.Add(l);
				for (int c = text[l].cid, k = 0; c > 0 && c < TotalCells && k < 32; c = cell[c].ParentCell, k++)
					if (cell[c].row > 0 && cell[c].row < TotalTableRows && seen.Add(cell[c].row)) rows.Add(cell[c].row);
			}
			rows.Sort((a, b) => CellDepth(TableRow[a].FirstCell) - CellDepth(TableRow[b].FirstCell));
			GraphicsState st = g.Save();
			g.TranslateTransform(dx, dy);
			foreach (int r in rows)
				for (int c = TableRow[r].FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++)
				{
					Color bk = ShadedColor(cell[c].BackColor, cell[c].shading);
					if (!IsNoFill(bk)) using (var b = new SolidBrush(bk)) g.FillRectangle(b, CellRect[c]);
				}
			foreach (int l in lines)
				if (l < lay.Length && lay[l] != null && text[l].height > 0) PaintLine(g, l, AllDoc);
			foreach (int r in rows)
				for (int c = TableRow[r].FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++) PaintCellBorders(g, c);
			if (ScreenView)
			{
				PaintSelection(g, AllDoc, lines);
				if (lines.Contains(CurLine)) PaintCaret(g);
				// where the embedded controls' characters landed, for ShowControls
				foreach (int l in lines)
					for (int i = 0; i < text[l].len && Ctls.Count > 0; i++)
					{
						int f = text[l].cfmt[i];
						if (text[l].txt[i] != PICT_CHAR || !IsPict(f) || TerFont[f].CtlIndex <= 0) continue;
						Rectangle cp = CharPos(l, i);
						var pt = new[] { new Point(cp.X, cp.Y + lay[l].RowAscent[RowOf(l, i)]) };
						g.Transform.TransformPoints(pt);
						CtlViewPos[TerFont[f].CtlIndex - 1] = pt[0];
					}
			}
			g.Restore(st);
		}

		// Fills frame[] with the frames to show: page -1 as laid out in the document view, else those
		// anchored on the page, in page pixels (left: the left margin, top: where the body text begins).
		// A frame's anchor is the body line after its lines; its x is from the margin, its y from
		// the anchor or, for an absolute frame, from the page's top.
		void BuildFrames(int page, int left, int top)
		{
			TotalFrames = 0;
			var done = new HashSet<int>();
			var dys = new Dictionary<int, int>();
			for (int l = 0; l < TotalLines; l++)
			{
				int fid = text[l].fid;
				if (fid <= 0 || fid >= TotalParaFrames || fid >= FrameLay.Length || ParaFrame[fid] == null || (text[l].flags & HF_LINE_FLAGS) != 0 || !done.Add(fid)) continue;
				StrParaFrame pf = ParaFrame[fid];
				Rectangle box = FrameLay[fid];
				int last = l, a;
				while (last + 1 < TotalLines && text[last + 1].fid == fid) last++;
				if (page >= 0)
				{
					for (a = last + 1; a < TotalLines && IsSideLine(a); a++) ;
					if (a >= TotalLines) a = TotalLines - 1;
					if (text[a].page != page) continue;
					int dy;
					if (!dys.TryGetValue(text[a].column, out dy)) dys[text[a].column] = dy = BodyDy(page, text[a].column, top);
					if (dy == int.MinValue) dy = top - text[a].y;
					box.X = left + TwX(pf.x);
					box.Y = (pf.flags & PFRAME_ABSOLUTE) != 0 ? TwY(pf.y) : text[a].y + dy + TwY(pf.y);
				}
				if (TotalFrames >= frame.Length) Array.Resize(ref frame, Math.Max(4, TotalFrames * 2));
				frame[TotalFrames++] = new StrFrame { x = box.X, y = box.Y, width = box.Width, height = box.Height, ParaFrameId = fid, FirstLine = l, LastLine = last };
			}
		}

		// Draws the frames in frame[]: the drawing object or the text box's fill and border, then the
		// frame's text moved from where it was laid out; with Show Frames (TerFlags3 2097152) a dotted outline.
		void PaintFrames(Graphics g, bool printing)
		{
			for (int i = 0; i < TotalFrames; i++)
			{
				StrFrame fr = frame[i];
				int fid = fr.ParaFrameId;
				StrParaFrame pf = ParaFrame[fid];
				if (pf.ShapeType == SHPTYPE_LINE) DrawLineShape(g, pf, fr);
				else draw.DrawRectObject(g, i, 0, fr.x, fr.y, fr.width, fr.height, 3);
				GraphicsState st = g.Save();
				g.TranslateTransform(fr.x - FrameLay[fid].X, fr.y - FrameLay[fid].Y);
				for (int l = fr.FirstLine; l <= fr.LastLine && l < TotalLines; l++)
					if (text[l].fid == fid && l < lay.Length && lay[l] != null && text[l].height > 0) PaintLine(g, l, AllDoc);
				g.Restore(st);
				if (!printing && (TerFlags3 & TFLAG3_SHOW_FRAMES) != 0)
					using (var pen = new Pen(Color.Gray) { DashStyle = DashStyle.Dot }) g.DrawRectangle(pen, fr.x, fr.y, fr.width, fr.height);
			}
		}

		// A line drawing object: corner to corner of its box, flipped as read.
		void DrawLineShape(Graphics g, StrParaFrame pf, StrFrame fr)
		{
			if ((pf.flags & 1024) == 0) return;
			int x1 = fr.x, y1 = fr.y, x2 = fr.x + fr.width, y2 = fr.y + fr.height;
			if ((pf.flags2 & PFRAME2_FLIP_H) != 0) { int t = x1; x1 = x2; x2 = t; }
			if ((pf.flags2 & PFRAME2_FLIP_V) != 0) { int t = y1; y1 = y2; y2 = t; }
			using (var pen = new Pen(pf.LineColor, Math.Max(1, TwX(pf.LineWdth))))
			{
				if ((pf.flags & 2048) != 0) pen.DashStyle = DashStyle.Dot;
				g.DrawLine(pen, x1, y1, x2, y2);
			}
		}

		// The text a field's characters show: the page number and the page count on a page being drawn.
		internal string FieldText(StrFont f, string s)
		{
			if (PageNoText == null || f.FieldCode <= 0 || f.FieldCode >= FieldCodes.Count) return s;
			string code = FieldCodes[f.FieldCode].Trim();
			int sp = code.IndexOfAny(new[] { ' ', '\\' });
			code = (sp > 0 ? code.Substring(0, sp) : code).ToUpperInvariant();
			return code == "PAGE" ? PageNoText : code == "NUMPAGES" ? PageCountText : s;
		}
	}
}
