using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	public partial class tc
	{
		/// <summary>The commands of TerCommand, the editor's menu and its toolbar.</summary>
		public enum ID
		{
			New = 601, Open = 602, Save = 603, SaveAs = 604, Close = 605,
			Cut = 628, Copy = 629, Paste = 630, Delete = 631, SelectAll = 632,
			Bold = 641, Italic = 642, Uline = 643, Strike = 644, Font = 647,
			LeftJustify = 651, CenterJustify = 652, RightJustify = 653, Justify = 654, IndentMore = 655, IndentLess = 656, List = 657,
			PageMode = 674, ShowRuler = 676, ShowVertRuler = 677, ShowToolBar = 678, ShowStatusBar = 679, WordWrap = 680,
			FittedView = 739
		}

		/// <summary>The Action event's type for a menu item added by TerAddMenuItem.</summary>
		public const int ACTION_MENU = 1;
	}

	/// <summary>
	/// The editor's menu and its commands (TerCommand), the toolbar, the rulers and the status
	/// bar. The bars sit inside the control: the toolbar and the ruler at the top, the vertical
	/// ruler at the left, the status bar at the bottom; the text fills the rest (TextArea).
	/// </summary>
	public partial class Tern
	{
		ToolStrip tbar;
		ToolStripComboBox FaceBox, SizeBox;
		ToolStripButton[] CmdButtons = new ToolStripButton[0];
		RulerBar ruler, vruler;
		StatusStrip sbar;
		ToolStripStatusLabel StatusText;
		bool BarsInit, InBarUpdate;
		Point RulerOrg;             // the view's origin when the bars were last brought up to date
		Point BarsCaret;            // the caret's column and line then
		const int RulerSize = 22;

		/// <summary>Shows the toolbar: font, size, bold, italic, underline and alignment.</summary>
		public bool ShowToolBar
		{
			get { return TerArg.ShowToolBar; }
			set { TerArg.ShowToolBar = value; if (value && tbar == null) MakeToolBar(); BarsChanged(); }
		}

		/// <summary>Shows the ruler: margins, the current paragraph's indents and tab stops.</summary>
		public bool ShowRuler
		{
			get { return TerArg.ShowRuler; }
			set { TerArg.ShowRuler = value; if (value && ruler == null) Controls.Add(ruler = new RulerBar(this, false)); BarsChanged(); }
		}

		/// <summary>Shows the vertical ruler at the left.</summary>
		public bool ShowVertRuler
		{
			get { return TerArg.ShowVertRuler; }
			set { TerArg.ShowVertRuler = value; if (value && vruler == null) Controls.Add(vruler = new RulerBar(this, true)); BarsChanged(); }
		}

		/// <summary>Shows the status bar: the caret's page, line and column.</summary>
		public bool ShowStatusBar
		{
			get { return TerArg.ShowStatusBar; }
			set
			{
				TerArg.ShowStatusBar = value;
				if (value && sbar == null)
				{
					sbar = new StatusStrip { SizingGrip = false, Dock = DockStyle.None };
					sbar.Items.Add(StatusText = new ToolStripStatusLabel { TextAlign = ContentAlignment.MiddleLeft });
					Controls.Add(sbar);
				}
				BarsChanged();
			}
		}

		/// <summary>Sets the command TerCommand carries out; reads the last one set.</summary>
		public int Command
		{
			get { return LastCommand; }
			set { LastCommand = value; TerCommand(value); }
		}
		int LastCommand;

		// The bars' room around the text, in client pixels.
		int AreaTop { get { return (TerArg.ShowToolBar && tbar != null ? tbar.Height : 0) + (TerArg.ShowRuler ? RulerSize : 0); } }
		int AreaLeft { get { return TerArg.ShowVertRuler ? RulerSize : 0; } }
		int AreaBottom { get { return TerArg.ShowStatusBar && sbar != null ? sbar.Height : 0; } }

		// The text's part of the client area, scroll bars excluded.
		internal Rectangle TextArea { get { return new Rectangle(AreaLeft, AreaTop, ViewWidth, ViewHeight); } }

		internal Point ClientToDoc(int x, int y)
		{
			if (TerArg.PageMode) return PageViewToDoc(x - AreaLeft + TerWinOrgX, y - AreaTop + TerWinOrgY);
			return new Point(x - AreaLeft + TerWinOrgX, y - AreaTop + TerWinOrgY);
		}

		// A bar was shown or hidden: place the bars, and lay the text out for its new room.
		void BarsChanged()
		{
			if (!BarsInit)
			{
				BarsInit = true;
				Resize += (s, a) => PlaceBars();
			}
			PlaceBars();
			PlaceScrollBars();
			FormatLines();
			UpdateBars();
			Invalidate();
		}

		void PlaceBars()
		{
			int w = ClientSize.Width, h = ClientSize.Height, y = 0;
			if (tbar != null) { tbar.Visible = TerArg.ShowToolBar; if (tbar.Visible) { tbar.SetBounds(0, 0, w, tbar.Height); y += tbar.Height; } }
			if (ruler != null) { ruler.Visible = TerArg.ShowRuler; if (ruler.Visible) { ruler.SetBounds(0, y, w, RulerSize); y += RulerSize; } }
			int bot = h;
			if (sbar != null) { sbar.Visible = TerArg.ShowStatusBar; if (sbar.Visible) { sbar.SetBounds(0, h - sbar.Height, w, sbar.Height); bot -= sbar.Height; } }
			if (vruler != null) { vruler.Visible = TerArg.ShowVertRuler; if (vruler.Visible) vruler.SetBounds(0, y, RulerSize, Math.Max(0, bot - y)); }
		}

		// Shows the caret's state on the bars: the status text, the toolbar's font and buttons, the rulers.
		internal void UpdateBars()
		{
			if (!ValidLine(CurLine)) return;
			if (StatusText != null && TerArg.ShowStatusBar)
			{
				int page = text[CurLine].page, row = 0;
				if (!LayoutStale() && lay[CurLine] != null) row = RowOf(CurLine, CurCol);
				// the line is counted in display rows from the top of the caret's page
				int line = row + 1;
				for (int l = CurLine - 1; l >= 0 && text[l].page == page; l--) if (lay.Length > l && lay[l] != null && text[l].height > 0) line += lay[l].RowCount;
				StatusText.Text = "Page " + (page + 1) + "/" + Math.Max(1, TotalPages) + "    Line " + line + "    Col " + (CurCol + 1) + (modified ? "    Modified" : "");
			}
			if (tbar != null && TerArg.ShowToolBar)
			{
				InBarUpdate = true;
				StrFont f = TerFont[CaretFont()];
				FaceBox.Text = f.TypeFace;
				SizeBox.Text = (f.TwipsSize / 20f).ToString();
				foreach (ToolStripButton b in CmdButtons) b.Checked = TerMenuSelect2((int)b.Tag);
				InBarUpdate = false;
			}
			RulerOrg = new Point(TerWinOrgX, TerWinOrgY);
			BarsCaret = new Point(CurCol, CurLine);
			if (ruler != null && TerArg.ShowRuler) ruler.Invalidate();
			if (vruler != null && TerArg.ShowVertRuler) vruler.Invalidate();
		}

		// --- the menu ---

		/// <summary>The editor's menu: File, Edit, View, Font and Paragraph; each item runs its TerCommand.</summary>
		public MainMenu BuildMenu()
		{
			var menu = new MainMenu();
			AddMenu(menu, "&File", "&New", ID.New, "&Open...", ID.Open, "&Save", ID.Save, "Save &As...", ID.SaveAs, "-", 0, "&Close", ID.Close);
			AddMenu(menu, "&Edit", "Cu&t", ID.Cut, "&Copy", ID.Copy, "&Paste", ID.Paste, "&Delete", ID.Delete, "-", 0, "Select &All", ID.SelectAll);
			AddMenu(menu, "&View", "&Page Mode", ID.PageMode, "&Fitted View", ID.FittedView, "&Word Wrap", ID.WordWrap, "-", 0,
				"&Toolbar", ID.ShowToolBar, "&Ruler", ID.ShowRuler, "&Vertical Ruler", ID.ShowVertRuler, "&Status Bar", ID.ShowStatusBar);
			AddMenu(menu, "F&ont", "&Font...", ID.Font, "-", 0, "&Bold", ID.Bold, "&Italic", ID.Italic, "&Underline", ID.Uline, "&Strike", ID.Strike);
			AddMenu(menu, "&Paragraph", "&Left", ID.LeftJustify, "&Center", ID.CenterJustify, "&Right", ID.RightJustify, "&Justify", ID.Justify, "-", 0,
				"&Increase Indent", ID.IndentMore, "&Decrease Indent", ID.IndentLess, "-", 0, "L&ist", ID.List);
			return menu;
		}

		// A menu with its items, given as text and command pairs; its items' state is set as it opens.
		void AddMenu(MainMenu menu, string title, params object[] items)
		{
			var m = new MenuItem(title);
			for (int i = 0; i + 1 < items.Length; i += 2) TerAddMenuItem(m, (string)items[i], Convert.ToInt32(items[i + 1]));
			m.Popup += (s, a) =>
			{
				foreach (MenuItem c in m.MenuItems)
				{
					if (!(c.Tag is int) || !Enum.IsDefined(typeof(ID), (int)c.Tag)) continue;	// separators and added items stay as they are
					c.Enabled = TerMenuEnable2((int)c.Tag);
					c.Checked = TerMenuSelect2((int)c.Tag);
				}
			};
			menu.MenuItems.Add(m);
		}

		/// <summary>
		/// Adds an item to a menu: "-" a separator. Choosing it runs the control's command 'id';
		/// an id that is not a command of the control raises the Action event (ACTION_MENU, id).
		/// </summary>
		public bool TerAddMenuItem(MenuItem menu, string text, int id)
		{
			if (menu == null) return false;
			var item = new MenuItem(text) { Tag = id };
			if (text != "-") item.Click += (s, a) => MenuChoice(id);
			menu.MenuItems.Add(item);
			return true;
		}

		internal void MenuChoice(int id)
		{
			if (Enum.IsDefined(typeof(ID), id)) TerCommand(id);
			else RaiseAction(ACTION_MENU, id);
		}

		/// <summary>
		/// Carries out a command (tc.ID): files, clipboard, character and paragraph formats, the
		/// view modes and the bars. False when the command cannot be done now.
		/// </summary>
		public bool TerCommand(int id)
		{
			if (!TerMenuEnable2(id)) return false;
			switch ((ID)id)
			{
				case ID.New:
					if (!TerQueryExit()) return false;
					InitDocument();
					DocName = "";
					DocumentChanged();
					CaretMoved();
					return true;
				case ID.Open:
					if (!TerQueryExit()) return false;
					using (var dlg = new OpenFileDialog { Filter = "Documents (*.rtf;*.docx;*.txt)|*.rtf;*.docx;*.txt|All files (*.*)|*.*" })
					{
						if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return false;
						bool ok = ReadTerFile(dlg.FileName);
						CaretMoved();
						return ok;
					}
				case ID.Save: return SaveDocument(false);
				case ID.SaveAs: return SaveDocument(true);
				case ID.Close:
					Form form = FindForm();
					if (form == null) return false;
					form.Close();
					return true;
				case ID.Copy: return CopySel();
				case ID.Cut: return CutSel();
				case ID.Paste: return PasteClip();
				case ID.Delete:
					if (!CanEdit() || !DeleteEditSel()) return false;
					Edited();
					return true;
				case ID.SelectAll:
					int last = TotalLines - 1;
					SetCaret(0, 0, false, false);
					SetCaret(last, LineEndCol(last), true, false);
					return true;
				case ID.Bold: return ToggleStyle(BOLD);
				case ID.Italic: return ToggleStyle(ITALIC);
				case ID.Uline: return ToggleStyle(ULINE);
				case ID.Strike: return ToggleStyle(STRIKE);
				case ID.Font: return FontDlg();
				case ID.LeftJustify: return SetAlign(0);
				case ID.CenterJustify: return SetAlign(RTE_CENTER_JUSTIFIED);
				case ID.RightJustify: return SetAlign(RTE_RIGHT_JUSTIFIED);
				case ID.Justify: return SetAlign(RTE_JUSTIFIED);
				case ID.IndentMore: return Indent(720);
				case ID.IndentLess: return Indent(-720);
				case ID.List: return ToggleList();
				case ID.PageMode: SetPageMode(!TerArg.PageMode); CaretMoved(); return true;
				case ID.FittedView: SetFittedView(!TerArg.FittedView); CaretMoved(); return true;
				case ID.WordWrap: WordWrap = !WordWrap; CaretMoved(); return true;
				case ID.ShowToolBar: ShowToolBar = !ShowToolBar; return true;
				case ID.ShowRuler: ShowRuler = !ShowRuler; return true;
				case ID.ShowVertRuler: ShowVertRuler = !ShowVertRuler; return true;
				case ID.ShowStatusBar: ShowStatusBar = !ShowStatusBar; return true;
			}
			return false;
		}

		/// <summary>True when the command (tc.ID) can be carried out now.</summary>
		public bool TerMenuEnable2(int id)
		{
			bool edit = !TerArg.ReadOnly, sel = HilightType != 0;
			switch ((ID)id)
			{
				case ID.New: case ID.Open: case ID.SaveAs: case ID.Close: case ID.SelectAll:
				case ID.PageMode: case ID.FittedView: case ID.WordWrap: case ID.ShowToolBar: case ID.ShowRuler: case ID.ShowVertRuler: case ID.ShowStatusBar:
					return true;
				case ID.Save: return modified || DocName.Length == 0;
				case ID.Copy: return sel;
				case ID.Cut: case ID.Delete: return sel && edit;
				case ID.Paste:
					if (!edit) return false;
					IDataObject data = Clipboard.GetDataObject();
					return data != null && (data.GetDataPresent(DataFormats.Rtf) || data.GetDataPresent(DataFormats.UnicodeText) || data.GetDataPresent(DataFormats.Text));
				case ID.Bold: case ID.Italic: case ID.Uline: case ID.Strike: case ID.Font:
				case ID.LeftJustify: case ID.CenterJustify: case ID.RightJustify: case ID.Justify: case ID.IndentMore: case ID.IndentLess: case ID.List:
					return edit;
			}
			return false;
		}

		/// <summary>True when the command's item shows checked: the style or alignment at the caret, a view mode or bar that is on.</summary>
		public bool TerMenuSelect2(int id)
		{
			if (!ValidLine(CurLine)) return false;
			int style = TerFont[CaretFont()].style, align = PfmtId[text[CurLine].pfmt].flags & (RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED);
			switch ((ID)id)
			{
				case ID.Bold: return (style & BOLD) != 0;
				case ID.Italic: return (style & ITALIC) != 0;
				case ID.Uline: return (style & (ULINE | ULINED)) != 0;
				case ID.Strike: return (style & STRIKE) != 0;
				case ID.LeftJustify: return align == 0;
				case ID.CenterJustify: return align == RTE_CENTER_JUSTIFIED;
				case ID.RightJustify: return align == RTE_RIGHT_JUSTIFIED;
				case ID.Justify: return align == RTE_JUSTIFIED;
				case ID.List: return PfmtId[text[CurLine].pfmt].ListOrId > 0;
				case ID.PageMode: return TerArg.PageMode;
				case ID.FittedView: return TerArg.FittedView;
				case ID.WordWrap: return TerArg.WordWrap;
				case ID.ShowToolBar: return TerArg.ShowToolBar;
				case ID.ShowRuler: return TerArg.ShowRuler;
				case ID.ShowVertRuler: return TerArg.ShowVertRuler;
				case ID.ShowStatusBar: return TerArg.ShowStatusBar;
			}
			return false;
		}

		// --- character and paragraph formats ---

		// Changes the selected characters' fonts by 'change', or the font of the text typed next.
		bool ChangeFont(Action<StrFont> change)
		{
			if (!CanEdit()) return false;
			if (HilightType == 0)
			{
				TypeFont = DeriveFont(CaretFont(), change);
				UpdateBars();
				return true;
			}
			TerNormalizeBlock();
			var done = new System.Collections.Generic.Dictionary<int, int>();
			for (int l = HilightBegRow; l <= HilightEndRow && l < TotalLines; l++)
			{
				StrLine ln = text[l];
				for (int i = l == HilightBegRow ? HilightBegCol : 0; i < (l == HilightEndRow ? Math.Min(HilightEndCol, ln.len) : ln.len); i++)
				{
					int f = ln.cfmt[i], nf;
					if (TerFont[f].PictType != 0) continue;
					if (!done.TryGetValue(f, out nf)) done[f] = nf = DeriveFont(f, change);
					ln.cfmt[i] = nf;
				}
			}
			Edited();
			return true;
		}

		// Bold, italic...: on unless the caret's text (the selection's first character) has it already.
		bool ToggleStyle(int style)
		{
			bool on = (TerFont[CaretFont()].style & style) == 0;
			return ChangeFont(f => { if (on) f.style |= style; else f.style &= ~style; });
		}

		internal bool SetFontFace(string face) { return !string.IsNullOrEmpty(face) && ChangeFont(f => f.TypeFace = face); }

		internal bool SetFontSize(float points)
		{
			int twips = (int)Math.Round(points * 20);
			return twips >= 20 && twips <= 32000 && ChangeFont(f => f.TwipsSize = twips);
		}

		bool FontDlg()
		{
			StrFont cur = TerFont[CaretFont()];
			using (var dlg = new FontDialog { ShowColor = true, Font = cur.font, Color = cur.TextColor })
			{
				if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return false;
				Font font = dlg.Font;
				Color color = dlg.Color;
				int style = (font.Bold ? BOLD : 0) | (font.Italic ? ITALIC : 0) | (font.Underline ? ULINE : 0) | (font.Strikeout ? STRIKE : 0);
				return ChangeFont(f =>
				{
					f.TypeFace = font.Name; f.TwipsSize = (int)Math.Round(font.SizeInPoints * 20); f.TextColor = color;
					f.style = (f.style & ~(BOLD | ITALIC | ULINE | ULINED | STRIKE)) | style;
				});
			}
		}

		// Changes the paragraphs of the selection (or the caret's) by 'change'.
		bool ChangeParas(Action<StrPara> change)
		{
			if (!CanEdit()) return false;
			int first = CurLine, last = CurLine;
			if (HilightType != 0) { TerNormalizeBlock(); first = HilightBegRow; last = HilightEndRow; }
			var done = new System.Collections.Generic.Dictionary<int, int>();
			for (int l = first; l <= last && l < TotalLines; l++)
			{
				if (IsRowEndLine(l)) continue;
				int p = text[l].pfmt, np;
				if (!done.TryGetValue(p, out np)) done[p] = np = DerivePara(p, change);
				text[l].pfmt = np;
			}
			Edited();
			return true;
		}

		bool SetAlign(int flag)
		{
			return ChangeParas(p => p.flags = (p.flags & ~(RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED | RTE_LEFT_JUSTIFIED)) | flag);
		}

		bool Indent(int twips)
		{
			return ChangeParas(p => p.LeftIndent = Math.Max(0, p.LeftIndent + twips));
		}

		// The selected paragraphs leave their list, or become a new list in the default list
		// format (TerSetDefListFormat, TerAddBullet).
		bool ToggleList()
		{
			if (PfmtId[text[CurLine].pfmt].ListOrId > 0) return ChangeParas(p => { p.ListOrId = 0; p.ListLvl = 0; });
			int or = NewDefaultList();
			if (or <= 0) return false;
			StrListLevel lv = ListOr[or].level[0];
			return ChangeParas(p => { p.ListOrId = or; p.ListLvl = 0; if (lv.indent > 0) { p.LeftIndent = lv.indent; p.FirstIndent = lv.FirstIndent; } });
		}

		// --- the toolbar ---

		void MakeToolBar()
		{
			tbar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, CanOverflow = true, Stretch = true };
			FaceBox = new ToolStripComboBox { AutoSize = false, Width = 140, DropDownStyle = ComboBoxStyle.DropDown, ToolTipText = "Font" };
			FaceBox.DropDown += (s, a) =>
			{
				if (FaceBox.Items.Count > 0) return;
				foreach (FontFamily ff in FontFamily.Families) FaceBox.Items.Add(ff.Name);
			};
			FaceBox.SelectedIndexChanged += (s, a) => { if (!InBarUpdate && SetFontFace(FaceBox.Text)) FocusText(); };
			FaceBox.KeyDown += (s, a) => { if (a.KeyCode == Keys.Enter && SetFontFace(FaceBox.Text)) { a.Handled = true; FocusText(); } };
			SizeBox = new ToolStripComboBox { AutoSize = false, Width = 50, DropDownStyle = ComboBoxStyle.DropDown, ToolTipText = "Size" };
			foreach (int s in new[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36, 48, 72 }) SizeBox.Items.Add(s.ToString());
			SizeBox.SelectedIndexChanged += (s, a) => { float v; if (!InBarUpdate && float.TryParse(SizeBox.Text, out v) && SetFontSize(v)) FocusText(); };
			SizeBox.KeyDown += (s, a) => { float v; if (a.KeyCode == Keys.Enter && float.TryParse(SizeBox.Text, out v) && SetFontSize(v)) { a.Handled = true; FocusText(); } };
			tbar.Items.Add(FaceBox);
			tbar.Items.Add(SizeBox);
			tbar.Items.Add(new ToolStripSeparator());
			var buttons = new System.Collections.Generic.List<ToolStripButton>
			{
				StyleButton("B", FontStyle.Bold, ID.Bold, "Bold"), StyleButton("I", FontStyle.Italic, ID.Italic, "Italic"), StyleButton("U", FontStyle.Underline, ID.Uline, "Underline"),
				AlignButton(0, ID.LeftJustify, "Align left"), AlignButton(1, ID.CenterJustify, "Centre"), AlignButton(2, ID.RightJustify, "Align right"), AlignButton(3, ID.Justify, "Justify")
			};
			for (int i = 0; i < buttons.Count; i++)
			{
				if (i == 3) tbar.Items.Add(new ToolStripSeparator());
				tbar.Items.Add(buttons[i]);
			}
			CmdButtons = buttons.ToArray();
			Controls.Add(tbar);
		}

		ToolStripButton StyleButton(string letter, FontStyle style, ID id, string tip)
		{
			var b = new ToolStripButton(letter) { Tag = (int)id, ToolTipText = tip, Font = new Font(FontFamily.GenericSerif, 10, style), DisplayStyle = ToolStripItemDisplayStyle.Text, AutoSize = false, Width = 24 };
			b.Click += (s, a) => { TerCommand((int)id); Focus(); };
			return b;
		}

		// A button with lines drawn left, centred, right or justified.
		ToolStripButton AlignButton(int kind, ID id, string tip)
		{
			var bmp = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				for (int i = 0; i < 5; i++)
				{
					int w = kind == 3 || i % 2 == 0 ? 14 : 9, x = kind == 0 || kind == 3 ? 1 : kind == 1 ? 1 + (14 - w) / 2 : 15 - w;
					g.FillRectangle(Brushes.Black, x, 2 + i * 3, w, 1);
				}
			}
			var b = new ToolStripButton(null, bmp) { Tag = (int)id, ToolTipText = tip, DisplayStyle = ToolStripItemDisplayStyle.Image };
			b.Click += (s, a) => { TerCommand((int)id); Focus(); };
			return b;
		}

		// --- the rulers ---

		// A ruler: it paints itself through the control's PaintRuler.
		class RulerBar : Control
		{
			readonly Tern t;
			readonly bool vertical;
			public RulerBar(Tern t, bool vertical)
			{
				this.t = t; this.vertical = vertical;
				SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
				SetStyle(ControlStyles.Selectable, false);
				TabStop = false;
			}
			protected override void OnPaint(PaintEventArgs pe) { t.PaintRuler(pe.Graphics, this, vertical); }
		}

		// The horizontal ruler shows the caret paragraph's box (its cell's or the page's text
		// width) in white with grey margins, inch and eighth marks, the first-line and left
		// indents at the bottom left, the right indent at the bottom right and the tab stops.
		// The vertical ruler shows the document's top margin and the inches down the text.
		void PaintRuler(Graphics g, Control bar, bool vertical)
		{
			g.Clear(SystemColors.Control);
			if (!ValidLine(CurLine)) return;
			if (LayoutStale()) FormatLines();
			StrLine ln = text[CurLine];
			var font = SystemFonts.DefaultFont;
			using (var small = new Font(font.FontFamily, 7f))
			{
				if (vertical)
				{
					int org = AreaTop - bar.Top - TerWinOrgY;	// document y 0 in the bar
					int top = org + BorderMarginPx, bottom = Math.Min(bar.Height, org + DocHeight - BorderMarginPx);
					g.FillRectangle(Brushes.White, 3, Math.Max(0, top), bar.Width - 6, Math.Max(0, bottom - top));
					for (int k = 1; org + BorderMarginPx + k * ResY / 8 < bar.Height; k++)
					{
						int y = top + k * ResY / 8;
						if (y < 0) continue;
						if (k % 8 == 0) g.DrawString((k / 8).ToString(), small, Brushes.Black, 3, y - 6);
						else g.DrawLine(Pens.Gray, bar.Width / 2 - (k % 4 == 0 ? 4 : 2), y, bar.Width / 2 + (k % 4 == 0 ? 4 : 2), y);
					}
					g.DrawLine(Pens.Gray, bar.Width - 1, 0, bar.Width - 1, bar.Height);
					return;
				}
				int ox = AreaLeft - TerWinOrgX;	// document x 0 in the bar
				int left = ox + ln.x, right = ox + ln.x + ln.width;
				g.FillRectangle(Brushes.White, left, 3, right - left, bar.Height - 6);
				for (int k = 1; left + k * ResX / 8 < right; k++)
				{
					int x = left + k * ResX / 8;
					if (k % 8 == 0) { string s = (k / 8).ToString(); g.DrawString(s, small, Brushes.Black, x - g.MeasureString(s, small).Width / 2, 5); }
					else g.DrawLine(Pens.Gray, x, bar.Height / 2 - (k % 4 == 0 ? 3 : 1), x, bar.Height / 2 + (k % 4 == 0 ? 3 : 1));
				}
				StrPara p = PfmtId[ln.pfmt];
				int li = left + TwX(p.LeftIndent), fi = li + TwX(p.FirstIndent), ri = right - TwX(p.RightIndent), b = bar.Height - 1;
				g.FillPolygon(Brushes.DimGray, new[] { new Point(fi - 4, 0), new Point(fi + 4, 0), new Point(fi, 5) });
				g.FillPolygon(Brushes.DimGray, new[] { new Point(li - 4, b), new Point(li + 4, b), new Point(li, b - 5) });
				g.FillPolygon(Brushes.DimGray, new[] { new Point(ri - 4, b), new Point(ri + 4, b), new Point(ri, b - 5) });
				if (p.TabId > 0 && p.TabId < TotalTabs)
				{
					StrTab tab = TerTab[p.TabId];
					for (int k = 0; k < tab.count; k++)
					{
						int x = left + TwX(tab.pos[k]);
						g.DrawLine(Pens.Black, x, b - 6, x, b - 1);
						if (tab.type[k] == TAB_CENTER) g.DrawLine(Pens.Black, x - 3, b - 1, x + 3, b - 1);
						else g.DrawLine(Pens.Black, x, b - 1, tab.type[k] == TAB_RIGHT ? x - 4 : x + 4, b - 1);
					}
				}
				g.DrawLine(Pens.Gray, 0, bar.Height - 1, bar.Width, bar.Height - 1);
			}
		}
	}
}
