using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Editing in the window: typing, deleting, paragraph breaks, caret moves by key and mouse,
	/// the selection (drawn over the text), the clipboard, and the read-only mode.
	/// Table cells keep their terminators: a cell's last paragraph ends with CellChar and a row's
	/// end line (RowChar) is never edited or entered.
	/// </summary>
	public partial class Tern
	{
		int CaretX = -1;            // the x kept while moving up and down (document pixels)
		int TypeFont = -1;          // the font chosen for the text typed next (-1: the text's at the caret)
		bool MouseSelecting;
		static readonly Brush SelBrush = new SolidBrush(Color.FromArgb(96, 51, 153, 255));

		/// <summary>Stops every change to the document by the user and by the editing calls.</summary>
		public bool ReadOnlyMode
		{
			get { return TerArg.ReadOnly; }
			set { TerSetReadOnly(value); }
		}

		// --- keys ---

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down: case Keys.Home: case Keys.End:
				case Keys.PageUp: case Keys.PageDown: case Keys.Tab: case Keys.Enter: case Keys.Back: case Keys.Delete: return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs ev)
		{
			base.OnKeyDown(ev);
			if (!ev.Handled && DoKey(ev.KeyData)) ev.Handled = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs ev)
		{
			base.OnKeyPress(ev);
			if (!ev.Handled && DoChar(ev.KeyChar)) ev.Handled = true;
		}

		// A key with its modifiers: moves, deletions, paragraph breaks and the Ctrl shortcuts.
		internal bool DoKey(Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			bool shift = (keyData & Keys.Shift) != 0, ctrl = (keyData & Keys.Control) != 0;
			if (ctrl && !shift)
			{
				switch (key)
				{
					case Keys.C: case Keys.Insert: return TerCommand((int)ID.Copy);
					case Keys.X: return TerCommand((int)ID.Cut);
					case Keys.V: return TerCommand((int)ID.Paste);
					case Keys.A: return TerCommand((int)ID.SelectAll);
					case Keys.B: return TerCommand((int)ID.Bold);
					case Keys.I: return TerCommand((int)ID.Italic);
					case Keys.U: return TerCommand((int)ID.Uline);
				}
			}
			if (shift && !ctrl && key == Keys.Delete) return TerCommand((int)ID.Cut);
			if (shift && !ctrl && key == Keys.Insert) return TerCommand((int)ID.Paste);
			switch (key)
			{
				case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down: case Keys.Home: case Keys.End: case Keys.PageUp: case Keys.PageDown:
					MoveCaret(key, ctrl, shift);
					return true;
				case Keys.Back: return Backspace();
				case Keys.Delete: return DeleteKey();
				case Keys.Enter: return ParaBreak();
				case Keys.Tab: return !ctrl && TypeText("\t");
			}
			return false;
		}

		// A typed character: inserted at the caret in the current format, over the selection.
		internal bool DoChar(char c)
		{
			if (c < ' ' || c == 127) return false;	// control characters come as keys
			return TypeText(c.ToString());
		}

		// --- changing the text ---

		// The caret may be changed at: not read-only, and on a line that can hold text (a row's
		// end line moves the caret to the line after the table).
		bool CanEdit()
		{
			if (TerArg.ReadOnly || !ValidLine(CurLine)) return false;
			if (IsRowEndLine(CurLine))
			{
				int l = NextTextLine(CurLine);
				if (l < 0) return false;
				CurLine = l; CurCol = 0;
			}
			CurCol = Math.Max(0, Math.Min(CurCol, LineEndCol(CurLine)));
			return true;
		}

		// The font of the text typed at the caret.
		internal int CaretFont()
		{
			int f = TypeFont >= 0 && ValidFont(TypeFont) ? TypeFont : TerGetEffectiveFont();
			if (!ValidFont(f) || TerFont[f].PictType != 0)
			{
				StrLine ln = text[CurLine];
				for (f = 0; f < ln.len && f < TotalFonts; f++) if (ValidFont(ln.cfmt[f]) && TerFont[ln.cfmt[f]].PictType == 0) return ln.cfmt[f];
				return 0;
			}
			// text typed after a field (not inside it) takes the field's look, not its field
			StrLine cl = text[CurLine];
			if ((TerFont[f].FieldCode != 0 || TerFont[f].FieldId != 0) && (CurCol >= cl.len || IsLineEnd(cl.txt[CurCol]) || cl.cfmt[CurCol] != f)) f = DeriveFont(f, x => { x.FieldCode = 0; x.FieldId = 0; });
			return f;
		}

		internal bool TypeText(string s)
		{
			if (!CanEdit()) return false;
			int font = CaretFont();
			if (HilightType != 0 && !DeleteEditSel()) return false;
			int line = CurLine, col = CurCol;
			InsertTextAt(ref line, ref col, s, font);
			int at = col - 1;
			if (s.Length == 1 && TypedDash(line, ref at)) col = at + 1;	// hyphens and the trigger typed make a dash
			CurLine = line; CurCol = col;
			Edited();
			return true;
		}

		// Enter: ends the paragraph at the caret; in a cell the new paragraph stays in the cell.
		internal bool ParaBreak()
		{
			if (!CanEdit()) return false;
			int font = CaretFont();
			if (HilightType != 0 && !DeleteEditSel()) return false;
			SplitLine(CurLine, CurCol, font);
			CurLine++; CurCol = 0;
			Edited();
			return true;
		}

		internal bool Backspace()
		{
			if (!CanEdit()) return false;
			if (HilightType != 0) { if (!DeleteEditSel()) return false; }
			else if (CurCol > 0) { RemoveCharAt(CurLine, CurCol - 1); CurCol--; }
			else
			{
				// at a paragraph's start: joins it to the previous paragraph of the same cell
				int p = CurLine - 1;
				if (!CanJoin(p)) return false;
				int col = LineEndCol(p);
				JoinLine(p);
				CurLine = p; CurCol = col;
			}
			Edited();
			return true;
		}

		internal bool DeleteKey()
		{
			if (!CanEdit()) return false;
			if (HilightType != 0) { if (!DeleteEditSel()) return false; }
			else if (CurCol < LineEndCol(CurLine)) RemoveCharAt(CurLine, CurCol);
			else if (CanJoin(CurLine)) JoinLine(CurLine);
			else return false;
			Edited();
			return true;
		}

		// Line l ends a paragraph that the next line (a paragraph of the same cell) may join.
		bool CanJoin(int l)
		{
			if (!ValidLine(l) || !ValidLine(l + 1) || IsRowEndLine(l) || IsRowEndLine(l + 1)) return false;
			StrLine a = text[l];
			return a.len > 0 && a.txt[a.len - 1] == ParaChar && a.cid == text[l + 1].cid && a.fid == text[l + 1].fid;
		}

		// Removes one character; a bookmark on it passes to the next character.
		void RemoveCharAt(int line, int col)
		{
			StrLine ln = text[line];
			if (ln.tag != null && col + 1 < ln.len && ln.tag[col] != 0 && ln.tag[col + 1] == 0) ln.tag[col + 1] = ln.tag[col];
			RemoveChars(line, col, 1);
			for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line == line && CharTag[t].col > col) CharTag[t].col--;
		}

		// Joins line l+1 to line l: l loses its paragraph mark and ends as l+1 did.
		void JoinLine(int l)
		{
			StrLine a = text[l], b = text[l + 1];
			int at = a.len - 1;
			bool empty = at == 0;
			RemoveChars(l, at, 1);
			for (int t = 1; t < TotalCharTags; t++)
			{
				StrCharTag ct = CharTag[t];
				if (ct.line == l + 1) { ct.line = l; ct.col += at; }
				else if (ct.line > l + 1) ct.line--;
			}
			for (int i = 0; i < b.len; i++)
			{
				InsertChar(l, a.len, b.txt[i], b.cfmt[i]);
				if (b.tag != null && b.tag[i] != 0)
				{
					if (a.tag == null) a.tag = new ushort[a.txt.Length];
					if (a.tag.Length < a.txt.Length) Array.Resize(ref a.tag, a.txt.Length);
					a.tag[a.len - 1] = b.tag[i];
				}
			}
			const int ends = ClsTe.PF_PARA | ClsTe.PF_SECTION | ClsTe.PF_PAGE;
			a.flags = (a.flags & ~ends) | (b.flags & ends);
			if (empty) a.pfmt = b.pfmt;	// an empty paragraph takes the format of the one joined to it
			DeleteLines(l + 1, 1);
		}

		// Deletes the selection, keeping the table structure: a selection cannot span cells, and
		// a row's end line is never part of it. False (the selection kept) when it spans cells.
		internal bool DeleteEditSel()
		{
			if (HilightType == 0) return true;
			TerNormalizeBlock();
			while (HilightEndRow > HilightBegRow && IsRowEndLine(HilightEndRow)) { HilightEndRow--; HilightEndCol = text[HilightEndRow].len; }
			while (HilightBegRow < HilightEndRow && IsRowEndLine(HilightBegRow)) { HilightBegRow++; HilightBegCol = 0; }
			if (IsRowEndLine(HilightBegRow) || text[HilightBegRow].cid != text[HilightEndRow].cid) { Win32.MessageBeep(0); return false; }
			DeleteSelection();
			CurCol = Math.Min(CurCol, LineEndCol(CurLine));
			return true;
		}

		// After a change: the document is modified, laid out and paginated again, and shown.
		internal void Edited()
		{
			modified = true;
			CaretX = -1;
			TerRepaginate(false);
			CaretMoved();
		}

		// --- the caret and the selection ---

		int NextTextLine(int l)
		{
			for (l++; l < TotalLines; l++) if (!IsRowEndLine(l)) return l;
			return -1;
		}

		int PrevTextLine(int l)
		{
			for (l--; l >= 0; l--) if (!IsRowEndLine(l)) return l;
			return -1;
		}

		bool PrevPos(ref int l, ref int c)
		{
			if (c > 0) { c--; return true; }
			int p = PrevTextLine(l);
			if (p < 0) return false;
			l = p; c = LineEndCol(p);
			return true;
		}

		bool NextPos(ref int l, ref int c)
		{
			if (c < LineEndCol(l)) { c++; return true; }
			int n = NextTextLine(l);
			if (n < 0) return false;
			l = n; c = 0;
			return true;
		}

		// The row of line l's layout that holds column col.
		int RowOf(int l, int col)
		{
			LineLayout L = lay[l];
			int r = 0;
			while (r < L.RowCount - 1 && col >= L.RowStart[r + 1]) r++;
			return r;
		}

		// Moves the caret by a key; with Shift the selection follows it.
		void MoveCaret(Keys key, bool ctrl, bool shift)
		{
			if (!ValidLine(CurLine)) return;
			if (LayoutStale()) FormatLines();
			int l = CurLine, c = Math.Min(CurCol, LineEndCol(CurLine)), x = CaretX;
			bool keepX = false;
			if (IsRowEndLine(l)) { int n = NextTextLine(l); if (n < 0) n = PrevTextLine(l); if (n < 0) return; l = n; c = 0; }
			if (!shift && HilightType != 0 && (key == Keys.Left || key == Keys.Right))
			{
				// an arrow without Shift drops the selection at its start or end
				TerNormalizeBlock();
				if (key == Keys.Left) { l = HilightBegRow; c = HilightBegCol; } else { l = HilightEndRow; c = Math.Min(HilightEndCol, LineEndCol(HilightEndRow)); }
				SetCaret(l, c, false, false);
				return;
			}
			Rectangle r = CharPos(l, c);
			switch (key)
			{
				case Keys.Left:
					PrevPos(ref l, ref c);
					if (ctrl)
					{
						while (c > 0 && !IsWordChar(text[l].txt[c - 1])) c--;
						while (c > 0 && IsWordChar(text[l].txt[c - 1])) c--;
					}
					break;
				case Keys.Right:
					if (ctrl && c < LineEndCol(l))
					{
						while (c < LineEndCol(l) && IsWordChar(text[l].txt[c])) c++;
						while (c < LineEndCol(l) && !IsWordChar(text[l].txt[c])) c++;
					}
					else NextPos(ref l, ref c);
					break;
				case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown:
					if (x < 0) x = r.X;
					keepX = true;
					int page = Math.Max(r.Height, ViewHeight - r.Height);
					int y = key == Keys.Up ? r.Y - 1 : key == Keys.Down ? r.Bottom : key == Keys.PageUp ? r.Y - page : r.Y + page;
					if (key == Keys.PageUp || key == Keys.PageDown) ScrollTo(TerWinOrgX, TerWinOrgY + (key == Keys.PageUp ? -page : page));
					PosAt(x, y, out l, out c);
					break;
				case Keys.Home:
					if (ctrl) { l = NextTextLine(-1); c = 0; }
					else if (lay[l] != null) c = lay[l].RowStart[RowOf(l, c)];
					break;
				case Keys.End:
					if (ctrl) { l = PrevTextLine(TotalLines); c = LineEndCol(l); }
					else if (lay[l] != null)
					{
						LineLayout L = lay[l];
						int row = RowOf(l, c);
						if (row == L.RowCount - 1) c = LineEndCol(l);
						else { c = L.RowStart[row + 1]; if (c > 0 && text[l].txt[c - 1] == ' ') c--; }
					}
					break;
			}
			CaretX = x;
			SetCaret(l, c, shift, keepX);
		}

		// Puts the caret at (line, col); with extend the selection runs from its other end (or
		// from the old caret) to there.
		internal void SetCaret(int line, int col, bool extend, bool keepX)
		{
			if (!ValidLine(line)) return;
			col = Math.Max(0, Math.Min(col, LineEndCol(line)));
			if (extend)
			{
				int al = CurLine, ac = CurCol;
				if (HilightType != 0)
				{
					if (CurLine == HilightBegRow && CurCol == HilightBegCol) { al = HilightEndRow; ac = HilightEndCol; }
					else { al = HilightBegRow; ac = HilightBegCol; }
				}
				if (al == line && ac == col) HilightType = 0;
				else if (al < line || (al == line && ac < col)) { HilightType = 1; HilightBegRow = al; HilightBegCol = ac; HilightEndRow = line; HilightEndCol = col; }
				else { HilightType = 1; HilightBegRow = line; HilightBegCol = col; HilightEndRow = al; HilightEndCol = ac; }
			}
			else HilightType = 0;
			CurLine = line; CurCol = col;
			TypeFont = -1; CurFmtId = 0;
			if (!keepX) CaretX = -1;
			CaretMoved();
		}

		// After the caret moved: bring it into view, show the bars' state, repaint.
		internal void CaretMoved()
		{
			ScrollToCaret();
			UpdateBars();
			Invalidate();
		}

		// (in page mode, where the lines show moved onto their pages)
		void ScrollToCaret()
		{
			if (LayoutStale()) FormatLines();
			Rectangle r = CharPos(CurLine, CurCol);
			if (r.Height <= 0) return;
			if (TerArg.PageMode)
			{
				if (TotalPages <= 0) return;
				Point a = DocToPageView(CurLine, r.X, r.Y), b = DocToPageView(CurLine, r.X, r.Bottom);
				r = new Rectangle(a.X, a.Y, 1, Math.Max(1, b.Y - a.Y));
			}
			int ox = TerWinOrgX, oy = TerWinOrgY;
			if (r.Y < oy) oy = r.Y;
			else if (r.Bottom > oy + ViewHeight) oy = r.Bottom - ViewHeight;
			if (r.X < ox) ox = Math.Max(0, r.X - ViewWidth / 4);
			else if (r.X >= ox + ViewWidth - 2) ox = r.X - ViewWidth * 3 / 4;
			ScrollTo(ox, oy);
		}

		// The text position nearest to document point (x, y): the row nearest to it (rows of
		// table cells side by side are told apart by x), then the character edge nearest to x.
		// hit gets the character under the point, -1 when the point is not on one.
		internal bool PosAt(int x, int y, out int line, out int col) { int hit; return PosAt(x, y, out line, out col, out hit); }

		internal bool PosAt(int x, int y, out int line, out int col, out int hit)
		{
			line = -1; col = 0; hit = -1;
			if (LayoutStale()) FormatLines();
			int best = int.MaxValue, row = 0;
			for (int l = 0; l < TotalLines && l < lay.Length; l++)
			{
				StrLine ln = text[l];
				LineLayout L = lay[l];
				if (L == null || ln.height <= 0 || IsRowEndLine(l)) continue;
				int dx = x < ln.x ? ln.x - x : x > ln.x + ln.width ? x - ln.x - ln.width : 0;
				for (int r = 0; r < L.RowCount; r++)
				{
					int top = ln.y + L.RowY[r], bot = top + L.RowHeight[r];
					int dy = y < top ? top - y : y >= bot ? y - bot + 1 : 0;
					if (dx + dy < best) { best = dx + dy; line = l; row = r; }
				}
			}
			if (line < 0) return false;
			StrLine t = text[line];
			LineLayout lt = lay[line];
			int rs = lt.RowStart[row], re = lt.RowStart[row + 1];
			col = rs;
			for (int i = rs; i < re; i++)
			{
				if (IsLineEnd(t.txt[i])) break;
				float left = t.x + lt.cx[i], w = lt.cw[i];
				if (x >= left && x < left + w && best == 0) hit = i;
				if (x < left + w / 2) break;
				col = i + 1;
			}
			if (row < lt.RowCount - 1 && col >= re && re > rs && t.txt[re - 1] == ' ') col = re - 1;
			col = Math.Min(col, LineEndCol(line));
			return true;
		}

		// Selects the word at (line, col).
		void SelectWord(int line, int col)
		{
			StrLine ln = text[line];
			int b = col, e = col, end = LineEndCol(line);
			if (b < end && !IsWordChar(ln.txt[b]) && b > 0 && IsWordChar(ln.txt[b - 1])) b--;
			bool word = b < end && IsWordChar(ln.txt[b]);
			while (b > 0 && IsWordChar(ln.txt[b - 1]) == word && !IsLineEnd(ln.txt[b - 1])) b--;
			e = b;
			while (e < end && IsWordChar(ln.txt[e]) == word) e++;
			while (e < end && ln.txt[e] == ' ') e++;
			SetCaret(line, b, false, false);
			SetCaret(line, e, true, false);
		}

		// --- the mouse ---

		// Gives the keys to the text. Mono's container control hands its focus on to the child that
		// had it last (a toolbar box), so that child is forgotten first.
		internal void FocusText()
		{
			typeof(ContainerControl).GetField("active_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(this, null);
			Focus();
		}

		protected override void OnMouseDown(MouseEventArgs ev)
		{
			base.OnMouseDown(ev);
			if (!Focused) FocusText();
			if (ev.Button == MouseButtons.Left) MouseDownAt(ev.X, ev.Y, ev.Clicks, (ModifierKeys & Keys.Shift) != 0);
		}

		protected override void OnMouseMove(MouseEventArgs ev)
		{
			base.OnMouseMove(ev);
			MouseMoveAt(ev.X, ev.Y, ev.Button == MouseButtons.Left);
		}

		protected override void OnMouseUp(MouseEventArgs ev)
		{
			base.OnMouseUp(ev);
			if (ev.Button == MouseButtons.Left) MouseUpAt(ev.X, ev.Y);
		}

		// A press of the left button at client point (x, y): places the caret, or extends the
		// selection with Shift, or selects a word on a double click.
		internal void MouseDownAt(int x, int y, int clicks, bool shift)
		{
			if (!TextArea.Contains(x, y)) return;
			Point p = ClientToDoc(x, y);
			int l, c;
			if (!PosAt(p.X, p.Y, out l, out c)) return;
			if (clicks == 2) { SelectWord(l, c); return; }
			MouseSelecting = true;
			Capture = true;
			SetCaret(l, c, shift, false);
		}

		internal void MouseMoveAt(int x, int y, bool down)
		{
			Point p = ClientToDoc(x, y);
			int l, c, hit;
			if (MouseSelecting && down)
			{
				if (PosAt(p.X, p.Y, out l, out c)) SetCaret(l, c, true, false);
				return;
			}
			if (!TextArea.Contains(x, y)) return;
			StrHyperlink link;
			bool OnLink = PosAt(p.X, p.Y, out l, out c, out hit) && hit >= 0 && LinkAt(l, hit, out link);
			Cursor cur = OnLink ? Cursors.Hand : Cursors.IBeam;
			if (Cursor != cur) Cursor = cur;
		}

		// The release of the left button: a click (no selection made) on a link follows it.
		internal void MouseUpAt(int x, int y)
		{
			if (!MouseSelecting) return;
			MouseSelecting = false;
			Capture = false;
			if (HilightType != 0) return;
			Point p = ClientToDoc(x, y);
			int l, c, hit;
			if (PosAt(p.X, p.Y, out l, out c, out hit) && hit >= 0) ClickLink(l, hit, p);
		}

		// --- painting the selection ---

		// Called by PaintDoc: the selected characters get a translucent band over them (a paragraph
		// mark shows as a narrow box after the line's text). The bars follow a scrolled view and a caret
		// moved by a call.
		// The page view passes the lines of the block it paints (only).
		internal void PaintSelection(Graphics gr, Rectangle clip, List<int> only = null)
		{
			if (RulerOrg != new Point(TerWinOrgX, TerWinOrgY) || BarsCaret != new Point(CurCol, CurLine)) UpdateBars();
			if (HilightType == 0) return;
			int bl = HilightBegRow, bc = HilightBegCol, el = HilightEndRow, ec = HilightEndCol;
			if (el < bl || (el == bl && ec < bc)) { bl = HilightEndRow; bc = HilightEndCol; el = HilightBegRow; ec = HilightBegCol; }
			for (int l = Math.Max(0, bl); l <= el && l < TotalLines && l < lay.Length; l++)
			{
				StrLine ln = text[l];
				LineLayout L = lay[l];
				if (L == null || ln.height <= 0 || L.cx.Length != ln.len || ln.y > clip.Bottom || ln.y + ln.height < clip.Top) continue;
				if (only != null && !only.Contains(l)) continue;
				int from = l == bl ? bc : 0, to = l == el ? Math.Min(ec, ln.len) : ln.len;
				for (int r = 0; r < L.RowCount; r++)
				{
					int a = Math.Max(from, L.RowStart[r]), b = Math.Min(to, L.RowStart[r + 1]);
					if (a >= b) continue;
					float x1 = ln.x + L.cx[a], x2 = ln.x + L.cx[b - 1] + L.cw[b - 1];
					if (IsLineEnd(ln.txt[b - 1])) x2 = Math.Max(x2, ln.x + L.cx[b - 1] + ResX / 16);
					gr.FillRectangle(SelBrush, x1, ln.y + L.RowY[r], x2 - x1, L.RowHeight[r]);
				}
			}
		}

		// --- the clipboard ---

		// The selection as plain text: paragraphs end with CR LF, cells with a tab.
		internal string SelText()
		{
			if (HilightType == 0) return "";
			TerNormalizeBlock();
			return PlainText(HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol);
		}

		// The text from (BegRow, BegCol) to before (EndRow, EndCol) as SelText gives it.
		internal string PlainText(int BegRow, int BegCol, int EndRow, int EndCol)
		{
			var sb = new System.Text.StringBuilder();
			for (int l = BegRow; l <= EndRow && l < TotalLines; l++)
			{
				StrLine ln = text[l];
				for (int i = l == BegRow ? BegCol : 0; i < (l == EndRow ? Math.Min(EndCol, ln.len) : ln.len); i++)
				{
					char c = ln.txt[i];
					if (c == ParaChar || c == RowChar) sb.Append("\r\n");
					else if (c == CellChar) sb.Append('\t');
					else if (c >= ' ' || c == '\t') sb.Append(c);
				}
			}
			return sb.ToString();
		}

		// Puts the selection on the clipboard as plain text and as RTF.
		internal bool CopySel()
		{
			if (HilightType == 0) return false;
			TerNormalizeBlock();
			var data = new DataObject();
			data.SetData(DataFormats.UnicodeText, SelText());
			data.SetData(DataFormats.Rtf, rtfw.WriteRtf(HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol));
			Clipboard.SetDataObject(data, true);
			return true;
		}

		internal bool CutSel()
		{
			if (TerArg.ReadOnly || !CopySel() || !CanEdit() || !DeleteEditSel()) return false;
			Edited();
			return true;
		}

		// Inserts the clipboard at the caret, over the selection: its RTF when it has some
		// (without tables and frames), else its text.
		internal bool PasteClip()
		{
			if (!CanEdit()) return false;
			IDataObject data = Clipboard.GetDataObject();
			if (data == null) return false;
			string rtf = data.GetData(DataFormats.Rtf) as string;
			string txt = data.GetData(DataFormats.UnicodeText) as string ?? data.GetData(DataFormats.Text) as string;
			if (rtf == null && txt == null) return false;
			int font = CaretFont();
			if (HilightType != 0 && !DeleteEditSel()) return false;
			if (rtf == null || !PasteRtf(rtf))
			{
				if (txt == null) return false;
				int line = CurLine, col = CurCol;
				InsertTextAt(ref line, ref col, txt, font);
				CurLine = line; CurCol = col;
			}
			Edited();
			return true;
		}

		// Reads the RTF into a document of its own and inserts its paragraphs at the caret with
		// their fonts and paragraph formats. The last paragraph mark comes along only when the
		// RTF ends with one. False (nothing inserted) for RTF with tables or frames.
		bool PasteRtf(string rtf)
		{
			using (var tmp = new Tern())
			{
				tmp.InitDocument();
				tmp.TotalLines = 0;
				if (!tmp.rtfr.ReadRtf(rtf)) return false;
				for (int k = 0; k < tmp.TotalLines; k++) if (tmp.text[k].cid != 0 || tmp.text[k].fid != 0) return false;
				bool LastPar = Regex.IsMatch(rtf, @"\\par\s*(\}\s*)+$");
				var fonts = new Dictionary<int, int>();
				var paras = new Dictionary<int, int>();
				int line = CurLine, col = CurCol;
				for (int k = 0; k < tmp.TotalLines; k++)
				{
					StrLine s = tmp.text[k];
					for (int i = 0; i < s.len; i++)
					{
						char c = s.txt[i];
						int f = MapFont(tmp, s.cfmt[i], fonts);
						if (c == ParaChar)
						{
							if (k == tmp.TotalLines - 1 && !LastPar) break;
							SplitLine(line, col, f);
							text[line].pfmt = MapPara(tmp, s.pfmt, paras);
							line++; col = 0;
						}
						else if (!IsLineEnd(c)) InsertChar(line, col++, c, f);
					}
				}
				CurLine = line; CurCol = col;
				modified = true;
				return true;
			}
		}

		// A font of another document as a font of this one.
		int MapFont(Tern src, int id, Dictionary<int, int> map)
		{
			int f;
			if (map.TryGetValue(id, out f)) return f;
			StrFont t = src.TerFont[id].Copy();
			t.InUse = false; t.font = null; t.hFont = IntPtr.Zero;
			t.FieldCode = t.FieldCode > 0 && t.FieldCode < src.FieldCodes.Count ? AddFieldCode(src.FieldCodes[t.FieldCode]) : 0;
			t.CharStyle = t.ParaStyle = t.StoryId = 0;
			return map[id] = GetFontId(t);
		}

		// A paragraph format of another document as one of this: its tabs come along; styles,
		// lists and frames do not.
		int MapPara(Tern src, int id, Dictionary<int, int> map)
		{
			int p;
			if (map.TryGetValue(id, out p)) return p;
			StrPara t = src.PfmtId[id].Copy();
			t.InUse = false;
			t.TabId = t.TabId > 0 && t.TabId < src.TotalTabs ? GetTabId(src.TerTab[t.TabId]) : 0;
			t.StyId = t.BltId = t.ListOrId = t.ListLvl = t.ParaFrameId = 0;
			return map[id] = GetParaId(t);
		}
	}
}
