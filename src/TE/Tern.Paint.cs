using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Display: paints the visible part of the laid-out document (text, pictures, paragraph
	/// shading and boxes, table cells, frames, the caret) and scrolls it with the scroll bars and
	/// the mouse wheel. TerWinOrgX and TerWinOrgY are the document pixel at the window's top left.
	/// </summary>
	public partial class Tern
	{
		VScrollBar vbar;
		HScrollBar hbar;
		bool ShowVScroll, ShowHScroll, PaintInit, InScrollUpdate;

		/// <summary>Wraps lines to the window's width (or the page's in page mode).</summary>
		public bool WordWrap
		{
			get { return TerArg.WordWrap; }
			set { TerArg.WordWrap = value; FormatLines(); Invalidate(); }
		}

		/// <summary>Leaves a margin between the window's edges and the text.</summary>
		public bool BorderMargin
		{
			get { return TerArg.BorderMargin; }
			set { TerArg.BorderMargin = value; FormatLines(); Invalidate(); }
		}

		/// <summary>Shows the vertical scroll bar.</summary>
		public bool VertScrollBar
		{
			get { return ShowVScroll; }
			set { ShowVScroll = value; SetScrollBars(); }
		}

		/// <summary>Shows the horizontal scroll bar.</summary>
		public bool HorzScrollBar
		{
			get { return ShowHScroll; }
			set { ShowHScroll = value; SetScrollBars(); }
		}

		/// <summary>Lays the document out again and repaints it; with PaintNow the window is
		/// painted before the call returns.</summary>
		public bool TerRepaint(bool PaintNow)
		{
			FormatLines();
			Invalidate();
			if (PaintNow && IsHandleCreated) Update();
			return true;
		}

		// The window's text area: the client area less the scroll bars and the bars (Tern.Menu.cs: toolbar, rulers, status bar).
		internal int ViewWidth { get { return Math.Max(0, ClientSize.Width - AreaLeft - (ShowVScroll ? SystemInformation.VerticalScrollBarWidth : 0)); } }
		internal int ViewHeight { get { return Math.Max(0, ClientSize.Height - AreaTop - AreaBottom - (ShowHScroll ? SystemInformation.HorizontalScrollBarHeight : 0)); } }

		// Creates, shows or hides the scroll bars; the text area changes, so the layout may too.
		void SetScrollBars()
		{
			if (ShowVScroll && vbar == null)
			{
				vbar = new VScrollBar { TabStop = false };
				vbar.ValueChanged += (s, a) => { if (!InScrollUpdate) ScrollTo(TerWinOrgX, vbar.Value); };
				Controls.Add(vbar);
			}
			if (ShowHScroll && hbar == null)
			{
				hbar = new HScrollBar { TabStop = false };
				hbar.ValueChanged += (s, a) => { if (!InScrollUpdate) ScrollTo(hbar.Value, TerWinOrgY); };
				Controls.Add(hbar);
			}
			if (vbar != null) vbar.Visible = ShowVScroll;
			if (hbar != null) hbar.Visible = ShowHScroll;
			PlaceScrollBars();
			FormatLines();
			Invalidate();
		}

		void PlaceScrollBars()
		{
			if (vbar != null && ShowVScroll) vbar.Bounds = new Rectangle(ClientSize.Width - SystemInformation.VerticalScrollBarWidth, AreaTop, SystemInformation.VerticalScrollBarWidth, ViewHeight);
			if (hbar != null && ShowHScroll) hbar.Bounds = new Rectangle(AreaLeft, AreaTop + ViewHeight, ViewWidth, SystemInformation.HorizontalScrollBarHeight);
		}

		// Keeps the view inside the document and sets the scroll bars' ranges and positions.
		void UpdateScrollBars()
		{
			TerWinOrgY = Math.Max(0, Math.Min(TerWinOrgY, DocHeight - ViewHeight));
			TerWinOrgX = Math.Max(0, Math.Min(TerWinOrgX, DocWidth - ViewWidth));
			InScrollUpdate = true;
			if (vbar != null)
			{
				vbar.Minimum = 0;
				vbar.Maximum = Math.Max(0, DocHeight - 1);
				vbar.LargeChange = Math.Max(1, ViewHeight);
				vbar.SmallChange = ScrollStep;
				vbar.Value = TerWinOrgY;
				vbar.Enabled = DocHeight > ViewHeight;
			}
			if (hbar != null)
			{
				hbar.Minimum = 0;
				hbar.Maximum = Math.Max(0, DocWidth - 1);
				hbar.LargeChange = Math.Max(1, ViewWidth);
				hbar.SmallChange = ScrollStep;
				hbar.Value = TerWinOrgX;
				hbar.Enabled = DocWidth > ViewWidth;
			}
			InScrollUpdate = false;
		}

		int ScrollStep { get { return ResY / 6; } }

		// Moves the view so that document pixel (x, y) is at the window's top left.
		internal void ScrollTo(int x, int y)
		{
			int ox = TerWinOrgX, oy = TerWinOrgY;
			TerWinOrgX = x; TerWinOrgY = y;
			UpdateScrollBars();
			if (TerWinOrgX != ox || TerWinOrgY != oy) Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs ev)
		{
			base.OnMouseWheel(ev);
			ScrollTo(TerWinOrgX, TerWinOrgY - ev.Delta * 3 * ScrollStep / 120);
		}

		protected override void OnResize(EventArgs ev)
		{
			base.OnResize(ev);
			PlaceScrollBars();
			if (!TerArg.PageMode) FormatLines();	// the window's width wraps the text, or aligns it when WordWrap is off
			else UpdateScrollBars();
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			if (!PaintInit)
			{
				// the caret shows only while the control has the focus
				PaintInit = true;
				GotFocus += (s, a) => Invalidate();
				LostFocus += (s, a) => Invalidate();
			}
			Graphics gr = pe.Graphics;
			gr.TextRenderingHint = TextRenderingHint.AntiAlias;
			Rectangle clip = Rectangle.Intersect(pe.ClipRectangle, TextArea);
			if (clip.IsEmpty) return;
			if (TerArg.PageMode) { gr.TranslateTransform(AreaLeft, AreaTop); clip.Offset(-AreaLeft, -AreaTop); PaintPageView(gr, clip); return; }
			if (LayoutStale()) FormatLines();
			GraphicsState st = gr.Save();
			gr.SetClip(clip);
			gr.TranslateTransform(AreaLeft - TerWinOrgX, AreaTop - TerWinOrgY);
			clip.Offset(TerWinOrgX - AreaLeft, TerWinOrgY - AreaTop);
			PaintDoc(gr, clip);
			gr.Restore(st);
		}

		// Paints the document part inside clip (document pixels) on gr, whose origin is the
		// document's: cell backgrounds, then the lines, then cell borders, frames and the caret.
		void PaintDoc(Graphics gr, Rectangle clip)
		{
			foreach (int r in LayRows)
				if (RowVisible(r, clip))
					for (int c = TableRow[r].FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++)
					{
						Color bk = ShadedColor(cell[c].BackColor, cell[c].shading);
						if (!IsNoFill(bk)) using (var b = new SolidBrush(bk)) gr.FillRectangle(b, CellRect[c]);
					}
			for (int l = 0; l < TotalLines && l < lay.Length; l++)
			{
				StrLine ln = text[l];
				if (lay[l] == null || ln.height <= 0 || IsSideLine(l) || ln.y >= clip.Bottom || ln.y + ln.height <= clip.Top) continue;
				PaintLine(gr, l, clip);
			}
			foreach (int r in LayRows)
				if (RowVisible(r, clip))
					for (int c = TableRow[r].FirstCell, k = 0; c > 0 && c < TotalCells && k < TotalCells; c = cell[c].NextCell, k++) PaintCellBorders(gr, c);
			BuildFrames(-1, 0, 0);
			PaintFrames(gr, false);
			PaintSelection(gr, clip);
			PaintCaret(gr);
		}

		// The caret, in document pixels on gr: it shows only while the control has the focus.
		internal void PaintCaret(Graphics gr)
		{
			if (!Focused || !ValidLine(CurLine)) return;
			Rectangle cp = CharPos(CurLine, CurCol);
			if (cp.Height > 0) using (var pen = new Pen(ForeColor)) gr.DrawLine(pen, cp.X, cp.Y, cp.X, cp.Bottom - 1);
		}

		bool RowVisible(int r, Rectangle clip)
		{
			return r > 0 && r < TotalTableRows && TableRow[r].y < clip.Bottom && TableRow[r].y + TableRow[r].height > clip.Top;
		}

		// One line: its shading and box, then each row's text runs and pictures.
		void PaintLine(Graphics gr, int l, Rectangle clip)
		{
			StrLine ln = text[l];
			LineLayout L = lay[l];
			StrPara p = ln.pfmt >= 0 && ln.pfmt < TotalPfmts && PfmtId[ln.pfmt] != null ? PfmtId[ln.pfmt] : PfmtId[0];
			GraphicsState st = null;
			if (ln.cid > 0 && ln.cid < TotalCells && cell[ln.cid].row > 0 && cell[ln.cid].row < TotalTableRows && TableRow[cell[ln.cid].row].MinHeight < 0)
			{
				// an exact-height row cuts off what does not fit
				st = gr.Save();
				gr.SetClip(CellRect[ln.cid], CombineMode.Intersect);
			}
			int n = L.RowCount;
			bool scaled = false;
			if (ScreenView) using (var m = gr.Transform) scaled = m.Elements[0] != 1 || m.Elements[3] != 1;
			var box = new Rectangle(ln.x + TwX(p.LeftIndent), ln.y + L.RowY[0], ln.width - TwX(p.LeftIndent) - TwX(p.RightIndent), L.RowY[n - 1] + L.RowHeight[n - 1] - L.RowY[0]);
			Color bk = ShadedColor(p.BkColor, p.shading);
			if (!IsNoFill(bk)) using (var b = new SolidBrush(bk)) gr.FillRectangle(b, box);
			if ((p.flags & PARA_BOX) != 0)
			{
				box.Inflate(2, 1);
				using (var pen = new Pen(IsAutoColor(p.BorderColor) ? Color.Black : p.BorderColor))
				{
					if ((p.flags & BOX_LEFT) != 0) gr.DrawLine(pen, box.Left, box.Top, box.Left, box.Bottom);
					if ((p.flags & BOX_RIGHT) != 0) gr.DrawLine(pen, box.Right, box.Top, box.Right, box.Bottom);
					if ((p.flags & BOX_TOP) != 0) gr.DrawLine(pen, box.Left, box.Top, box.Right, box.Top);
					if ((p.flags & BOX_BOT) != 0) gr.DrawLine(pen, box.Left, box.Bottom, box.Right, box.Bottom);
				}
			}
			for (int r = 0; r < n; r++)
			{
				int top = ln.y + L.RowY[r], h = L.RowHeight[r];
				if (top >= clip.Bottom || top + h <= clip.Top) continue;
				float bas = top + L.RowAscent[r];
				if (r == 0 && L.bullet != null && FontMets[L.BulletFont] != null)
				{
					StrFont bf = TerFont[L.BulletFont];
					using (var b = new SolidBrush(IsAutoColor(bf.TextColor) ? ForeColor : bf.TextColor))
						gr.DrawString(L.bullet, bf.font, b, ln.x + L.BulletX, bas - FontMets[L.BulletFont].DrawBase, TypoFmt);
				}
				for (int i = L.RowStart[r], re = L.RowStart[r + 1]; i < re; )
				{
					float x = ln.x + L.cx[i];
					if (IsPictChar(ln, i))
					{
						StrFont pf = TerFont[ln.cfmt[i]];
						var rc = new RectangleF(x, bas - TwY(pf.PictHeight), L.cw[i], TwY(pf.PictHeight));
						if (pf.pict != null) gr.DrawImage(pf.pict, rc);
						else gr.DrawRectangle(Pens.Gray, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
						i++;
						continue;
					}
					if (ln.txt[i] == '\t' && L.leader != null && L.leader[i] != '\0') { PaintLeader(gr, ln, L, i, bas); i++; continue; }
					if (!IsTextChar(ln, i)) { i++; continue; }
					int e = RunEnd(ln, i, re), fid = ln.cfmt[i];
					StrFont f = TerFont[fid];
					if (!IsNoFill(f.TextBkColor))
						using (var b = new SolidBrush(f.TextBkColor)) gr.FillRectangle(b, x, top, L.cx[e - 1] + L.cw[e - 1] - L.cx[i], h);
					string run = FieldText(f, RunText(ln, i, e));
					using (var b = new SolidBrush(IsAutoColor(f.TextColor) ? ForeColor : f.TextColor))
					{
						// a page scaled on the screen (fitted view) draws the glyphs wider or narrower than the
						// layout measured them: each character then goes to its own laid-out place
						if (!scaled || run.Length != e - i) gr.DrawString(run, f.font, b, x, bas - Rise(fid) - FontMets[fid].DrawBase, TypoFmt);
						else for (int k = i; k < e; k++) gr.DrawString(run[k - i].ToString(), f.font, b, ln.x + L.cx[k], bas - Rise(fid) - FontMets[fid].DrawBase, TypoFmt);
					}
					i = e;
				}
			}
			if (st != null) gr.Restore(st);
		}

		// A tab's leader: its character repeated across the tab's width.
		void PaintLeader(Graphics gr, StrLine ln, LineLayout L, int i, float bas)
		{
			int fid = ln.cfmt[i];
			if (fid < 0 || fid >= TotalFonts || FontMets[fid] == null) return;
			float w = Advances(fid, L.leader[i].ToString())[0];
			int count = w > 0 ? (int)((L.cw[i] - w) / w) : 0;
			if (count <= 0) return;
			StrFont f = TerFont[fid];
			using (var b = new SolidBrush(IsAutoColor(f.TextColor) ? ForeColor : f.TextColor))
				gr.DrawString(new string(L.leader[i], count), f.font, b, ln.x + L.cx[i] + L.cw[i] - count * w - w / 2, bas - FontMets[fid].DrawBase, TypoFmt);
		}

		// A cell's borders: each side's width in twips (at least a pixel), centred on the edge.
		void PaintCellBorders(Graphics gr, int c)
		{
			StrCell ce = cell[c];
			Rectangle r = CellRect[c];
			if (r.IsEmpty) return;        // a cell merged into the one above it
			for (int s = 0; s < 4; s++)
			{
				if (ce.BorderWidth[s] <= 0) continue;
				int w = Math.Max(1, TwX(ce.BorderWidth[s]));
				Rectangle b;
				if (s == 0) b = new Rectangle(r.Left - w / 2, r.Top - w / 2, w, r.Height + w);
				else if (s == 1) b = new Rectangle(r.Right - w / 2, r.Top - w / 2, w, r.Height + w);
				else if (s == 2) b = new Rectangle(r.Left - w / 2, r.Top - w / 2, r.Width + w, w);
				else b = new Rectangle(r.Left - w / 2, r.Bottom - w / 2, r.Width + w, w);
				Color color = IsAutoColor(ce.BorderColor[s]) ? Color.Black : ce.BorderColor[s];
				using (var br = new SolidBrush(color)) gr.FillRectangle(br, b);
			}
		}

		static bool IsAutoColor(Color c) { return c.IsEmpty || c.ToArgb() == CLR_AUTO.ToArgb(); }
		static bool IsNoFill(Color c) { return IsAutoColor(c) || (c.R == 255 && c.G == 255 && c.B == 255); }

		// A background colour darkened by a shading of 0 to 10000 (hundredths of a percent).
		static Color ShadedColor(Color c, int shading)
		{
			if (IsAutoColor(c)) c = Color.White;
			if (shading <= 0) return c;
			int k = 10000 - Math.Min(shading, 10000);
			return Color.FromArgb(c.R * k / 10000, c.G * k / 10000, c.B * k / 10000);
		}
	}
}
