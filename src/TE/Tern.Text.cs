using System;
using System.Drawing;
using System.IO;
using System.Text;
using static CalvoTia.TE.COp;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Text and fonts: reading and writing lines, inserting and appending text, the font calls,
	/// fields and hyperlinks, bookmarks, the cursor and selection, the control's flags.
	/// </summary>
	public partial class Tern
	{
		internal Color LinkColor = Color.Blue;
		internal int LinkStyle = ULINE;
		internal int NextFontAux1Id, DefLang = 1033, TerZoom = 100;
		internal bool ShowHiddenText;
		internal string[] RtfDocInfo = new string[12];           // \info: 0 title, 1 subject, 2 author ... 10 hyperlink base
		internal System.Collections.Generic.List<StrStory> stories = new System.Collections.Generic.List<StrStory> { new StrStory() };

		/// <summary>True when the control runs without a window of its own (a server process).</summary>
		public bool InServer { get { return !Environment.UserInteractive && !HasDisplay; } }
		// Mono answers UserInteractive false even on a desktop: there an X display stands for one.
		static bool HasDisplay { get { return Environment.OSVersion.Platform == PlatformID.Unix && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")); } }
		/// <summary>True when the control has a window to paint in.</summary>
		public bool UseWindow { get { return !InServer && IsHandleCreated; } }

		internal bool ValidLine(int l) { return l >= 0 && l < TotalLines; }
		internal bool ValidFont(int f) { return f >= 0 && f < TotalFonts && TerFont[f] != null && TerFont[f].InUse; }

		// The column of the line's terminator (its length when it has none).
		internal int LineEndCol(int l)
		{
			StrLine ln = text[l];
			return ln.len > 0 && IsLineEnd(ln.txt[ln.len - 1]) ? ln.len - 1 : ln.len;
		}

		// --- lines ---

		/// <summary>
		/// A line's text (its terminator included) and the font id of each character; returns the
		/// line's length, 0 when the line does not exist.
		/// </summary>
		public int TerGetLine(int line, out string LineText, out int[] fonts)
		{
			if (!ValidLine(line)) { LineText = ""; fonts = new int[0]; return 0; }
			StrLine ln = text[line];
			LineText = new string(ln.txt, 0, ln.len);
			fonts = new int[ln.len];
			Array.Copy(ln.cfmt, fonts, ln.len);
			return ln.len;
		}

		/// <summary>
		/// Replaces a line's text. fonts gives each character's font; when null the characters keep
		/// the fonts at their columns (the last one beyond). A text without a terminator keeps the
		/// line's old terminator.
		/// </summary>
		public bool TerSetLine(int line, string LineText, int[] fonts)
		{
			if (!ValidLine(line)) return false;
			StrLine ln = text[line];
			LineText = LineText ?? "";
			int n = LineText.Length, OldEnd = LineEndCol(line);
			char term = OldEnd < ln.len ? ln.txt[OldEnd] : (char)0;
			int TermFont = OldEnd < ln.len ? ln.cfmt[OldEnd] : (ln.len > 0 ? ln.cfmt[ln.len - 1] : 0);
			// the document's last line keeps no terminator when the text has none (appending goes on there)
			bool AddTerm = term != 0 && (n == 0 || !IsLineEnd(LineText[n - 1])) && line != TotalLines - 1;
			int len = n + (AddTerm ? 1 : 0);
			var txt = new char[Math.Max(len, 1)];
			var cfmt = new int[txt.Length];
			for (int i = 0; i < n; i++)
			{
				txt[i] = LineText[i];
				int f = fonts != null && i < fonts.Length ? fonts[i] : (i < ln.len ? ln.cfmt[i] : (ln.len > 0 ? ln.cfmt[ln.len - 1] : 0));
				cfmt[i] = ValidFont(f) ? f : 0;
			}
			if (AddTerm) { txt[n] = term; cfmt[n] = n > 0 && fonts == null ? TermFont : (n > 0 ? cfmt[n - 1] : TermFont); }
			if (ln.tag != null) Array.Resize(ref ln.tag, txt.Length);
			ln.txt = txt; ln.cfmt = cfmt; ln.len = len;
			if (len > 0 && IsLineEnd(txt[len - 1])) ln.flags |= ClsTe.PF_PARA; else ln.flags &= ~ClsTe.PF_PARA;
			modified = true;
			return true;
		}

		// The line flags (LFLAG_...) that TerGetLineInfo and TerGetLineParam answer.
		internal int LineFlags(int l)
		{
			StrLine ln = text[l];
			int flags = 0, end = LineEndCol(l);
			char term = end < ln.len ? ln.txt[end] : (char)0;
			if (term == ParaChar) flags |= LFLAG_PARA;
			if (term == CellChar) flags |= LFLAG_CELL;
			if (term == RowChar) flags |= LFLAG_ROW;
			if (l == 0 || (text[l - 1].len > 0 && IsLineEnd(text[l - 1].txt[text[l - 1].len - 1]))) flags |= LFLAG_PARA_FIRST;
			if ((ln.flags & ClsTe.PF_SECTION) != 0 || Array.IndexOf(ln.txt, SectChar, 0, ln.len) >= 0) flags |= LFLAG_SECT;
			if ((ln.flags & ClsTe.PF_PAGE) != 0 || Array.IndexOf(ln.txt, PageChar, 0, ln.len) >= 0) flags |= LFLAG_PAGE;
			if ((ln.flags & ClsTe.PF_HDR) != 0) flags |= LFLAG_HDR;
			if ((ln.flags & ClsTe.PF_FTR) != 0) flags |= LFLAG_FTR;
			for (int i = 0; i < ln.len; i++)
				if (ln.txt[i] == PICT_CHAR && ValidFont(ln.cfmt[i]) && TerFont[ln.cfmt[i]].PictType != 0)
				{
					flags |= LFLAG_PICT;
					int fr = TerFont[ln.cfmt[i]].FrameId;
					if (fr > 0 && fr < TotalParaFrames && (ParaFrame[fr].flags & PFRAME_HTML_RULER) != 0) flags |= LFLAG_RULE;     // the mark of a rule
				}
			if (ln.cid > 0) flags |= LFLAG_TABLE;
			if (ln.fid > 0) flags |= LFLAG_FRAME;
			StrPara p = PfmtId[ln.pfmt];
			if ((p.flags & BOX_TOP) != 0) flags |= LFLAG_BOX_TOP;
			if ((p.flags & BOX_BOT) != 0) flags |= LFLAG_BOX_BOT;
			if (end == 0 && (p.flags & (BOX_TOP | BOX_BOT)) != 0) flags |= LFLAG_RULE;    // an empty paragraph with a top or bottom line is an HTML rule
			if (p.ListOrId > 0) flags |= LFLAG_LIST;
			return flags;
		}

		/// <summary>
		/// A line's paragraph id, cell id, frame id, page, length, height (twips), line flags
		/// (LFLAG_...) and the model's own line flags.
		/// </summary>
		public bool TerGetLineInfo(int line, out int pfmt, out int CellId, out int FrameId, out int page, out int LineLen, out int height, out int flags, out int ModelFlags)
		{
			pfmt = CellId = FrameId = page = LineLen = height = flags = ModelFlags = 0;
			if (!ValidLine(line)) return false;
			StrLine ln = text[line];
			pfmt = ln.pfmt; CellId = ln.cid; FrameId = ln.fid; page = ln.page; LineLen = ln.len;
			height = MulDiv(ln.height, 1440, ResY);
			flags = LineFlags(line); ModelFlags = ln.flags;
			return true;
		}

		/// <summary>True when the line has any of the INFO_... flags in mask.</summary>
		public bool TerLineInfoFlags(int line, int mask)
		{
			if (!ValidLine(line)) return false;
			StrLine ln = text[line];
			int flags = 0, end = LineEndCol(line);
			char term = end < ln.len ? ln.txt[end] : (char)0;
			if (term == ParaChar) flags |= INFO_PARA;
			if (term == CellChar) flags |= INFO_CELL;
			if (term == RowChar) flags |= INFO_ROW;
			if ((ln.flags & ClsTe.PF_SECTION) != 0 || (end == 1 && ln.txt[0] == SectChar)) flags |= INFO_SECT;
			if ((ln.flags & ClsTe.PF_PAGE) != 0 || (end == 1 && ln.txt[0] == PageChar)) flags |= INFO_PAGE;
			if (end == 0) flags |= INFO_EMPTY;
			return (flags & mask) != 0;
		}

		/// <summary>
		/// One value of a line (tc.Line): 9999 when the line does not exist or has no such value.
		/// </summary>
		public int TerGetLineParam(int line, int type)
		{
			if (!ValidLine(line)) return 9999;
			StrLine ln = text[line];
			StrPara p = PfmtId[ln.pfmt];
			switch ((Line)type)
			{
				case Line.flags: return LineFlags(line);
				case Line.ParaInfo:
					int info = 0;
					if (p.ListOrId > 0 || p.BltId > 0) info |= PINFO_LIST;
					if (p.shading > 0) info |= PINFO_SHADED;
					if ((p.flags & PARA_BOX) != 0) info |= PINFO_BOX;
					if (!IsSameColor(p.BkColor, CLR_WHITE)) info |= PINFO_BKCOLOR;
					if (p.ParaFrameId > 0 || ln.fid > 0) info |= PINFO_FRAME;
					if (p.flow != 0) info |= PINFO_FLOW;
					if (p.DivId > 0) info |= PINFO_DIV;
					return info;
				case Line.length: return ln.len;
				case Line.ListNumber: return p.ListOrId > 0 ? ListNumber(line) : 9999;
				case Line.font: return ln.len > 0 ? ln.cfmt[0] : 9999;
				case Line.CellId: return ln.cid;
				case Line.FrameId: return ln.fid;
				case Line.pfmt: return ln.pfmt;
				case Line.ListOrId: return p.ListOrId;
				case Line.ListLevel: return p.ListLvl;
				case Line.ListId: return p.ListOrId > 0 && p.ListOrId < TotalListOr ? ListOr[p.ListOrId].ListIdx : 0;
				case Line.page: return ln.page;
				case Line.ModelFlags: return ln.flags & ~ClsTe.PF_PARA;
				case Line.y: return MulDiv(ln.y, 1440, ResY);
				case Line.height: return MulDiv(ln.height, 1440, ResY);
				case Line.x: return MulDiv(ln.x, 1440, ResX);
				case Line.width: return MulDiv(ln.width, 1440, ResX);
				case Line.BulletChar:
					string bullet = BulletText(line);
					return bullet.Length == 1 && p.BltId > 0 || IsBulletLevel(line) && bullet.Length > 0 ? bullet[0] : 9999;
				case Line.section: return LineSect(line);
				case Line.TextIndent: return p.FirstIndent != 0 ? p.FirstIndent : 9999;
				case Line.AirTabFid: return p.ParaFrameId;
			}
			return 9999;
		}

		/// <summary>A line's text value (tc.Line.BulletText: the list number or bullet text); "" when none.</summary>
		public string TerGetLineParamStr(int line, int type)
		{
			if (!ValidLine(line)) return "";
			if ((Line)type == Line.BulletText) return BulletText(line);
			return TerGetLineParam(line, type).ToString();
		}

		// The section a line is in: sections end at lines flagged PF_SECTION.
		internal int LineSect(int line)
		{
			int sect = 0;
			for (int l = 0; l < line; l++) if ((text[l].flags & ClsTe.PF_SECTION) != 0) sect++;
			return Math.Min(sect, TotalSects - 1);
		}

		/// <summary>True when the line is part of the selection; with none, the cursor's line.</summary>
		public bool TerLineSelected(int line)
		{
			if (!ValidLine(line)) return false;
			if (HilightType == 0) return line == CurLine;
			int beg = Math.Min(HilightBegRow, HilightEndRow), end = Math.Max(HilightBegRow, HilightEndRow);
			if (line < beg || line > end) return false;
			// a selection ending at column 0 does not take in its last line
			int EndCol = HilightEndRow >= HilightBegRow ? HilightEndCol : HilightBegCol;
			return !(line == end && end > beg && EndCol == 0);
		}

		/// <summary>True when every character of the line is deleted (struck through and hidden) text.</summary>
		public bool TerIsDeletedLine(int line)
		{
			if (!ValidLine(line)) return false;
			int end = LineEndCol(line);
			if (end == 0) return false;
			for (int i = 0; i < end; i++)
			{
				int st = TerFont[text[line].cfmt[i]].style;
				if ((st & HIDDEN) == 0) return false;
			}
			return true;
		}

		/// <summary>True when the line holds both text and pictures (or controls).</summary>
		public bool TerIsMixPara(int line)
		{
			if (!ValidLine(line)) return false;
			bool pict = false, txt = false;
			for (int i = 0; i < LineEndCol(line); i++)
			{
				if (TerFont[text[line].cfmt[i]].PictType != 0) pict = true;
				else txt = true;
			}
			return pict && txt;
		}

		/// <summary>The space after the line's paragraph in twips: 0 when the line does not end it.</summary>
		public int TerLineSpaceAfter(int line)
		{
			if (!ValidLine(line) || (LineFlags(line) & (LFLAG_PARA | LFLAG_CELL)) == 0) return 0;
			return PfmtId[text[line].pfmt].SpaceAfter;
		}

		// --- inserting text ---

		// Inserts s at (line, col) in font; a ParaChar (or \r\n, \r, \n) ends the paragraph there and
		// the text goes on in a new line of the same paragraph format. line and col end after the text.
		internal void InsertTextAt(ref int line, ref int col, string s, int font)
		{
			if (!ValidFont(font)) font = 0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\n' && i > 0 && s[i - 1] == '\r') continue;
				if (IsOpenLine(line) && col == text[line].len && (c == ParaChar || c == '\r' || c == '\n' || c == PageChar || c == SectChar || c == CellChar))
				{
					// the open last line ends here; text after it opens the next line
					StrLine ln = text[line];
					InsertChar(line, col, c == CellChar ? CellChar : ParaChar, font);
					ln.flags |= ClsTe.PF_PARA | (c == PageChar ? ClsTe.PF_PAGE : 0) | (c == SectChar ? ClsTe.PF_SECTION : 0);
					int rest = i + 1 < s.Length && c == '\r' && s[i + 1] == '\n' ? i + 2 : i + 1;
					if (rest < s.Length) { OpenLineAfter(line); line++; col = 0; }
					else col = ln.len;
					continue;
				}
				if (c == ParaChar || c == '\r' || c == '\n' || c == PageChar || c == SectChar)
				{
					SplitLine(line, col, font);
					if (c == PageChar) text[line].flags |= ClsTe.PF_PAGE;
					if (c == SectChar) text[line].flags |= ClsTe.PF_SECTION;
					line++; col = 0;
					continue;
				}
				if (c == CellChar)
				{
					// the cell's last paragraph ends with the cell character
					StrLine ln = text[line];
					if (col == LineEndCol(line) && ln.len > col) ln.txt[col] = CellChar;
					else { SplitLine(line, col, font); text[line].txt[text[line].len - 1] = CellChar; line++; col = 0; }
					continue;
				}
				if (c == RowChar)
				{
					// a row ends with a line of its own holding the row character; its cell is the row's last
					InsertLines(line + 1, 1);
					StrLine r = text[line + 1];
					r.txt = new[] { RowChar }; r.cfmt = new[] { font }; r.len = 1; r.cid = text[line].cid; r.flags = ClsTe.PF_PARA;
					for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line > line) CharTag[t].line++;
					line++; col = 0;
					continue;
				}
				InsertChar(line, col, c, font);
				col++;
			}
			modified = true;
		}

		// A line without its terminator: the document's last line while text is appended to it.
		internal bool IsOpenLine(int line) { return text[line].len == 0 || !IsLineEnd(text[line].txt[text[line].len - 1]); }

		// Adds an open line after 'line' in its paragraph format, cell and frame.
		internal void OpenLineAfter(int line)
		{
			InsertLines(line + 1, 1);
			StrLine a = text[line], b = text[line + 1];
			b.pfmt = a.pfmt; b.cid = a.cid; b.fid = a.fid; b.flags = a.flags & (ClsTe.PF_HDR | ClsTe.PF_FTR | ClsTe.PF_FIRST_HDR | ClsTe.PF_FIRST_FTR);
			for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line > line) CharTag[t].line++;
		}

		internal void InsertChar(int line, int col, char c, int font)
		{
			StrLine ln = text[line];
			if (ln.len + 1 > ln.txt.Length) { int size = Math.Max(16, ln.len * 2); Array.Resize(ref ln.txt, size); Array.Resize(ref ln.cfmt, size); }
			Array.Copy(ln.txt, col, ln.txt, col + 1, ln.len - col);
			Array.Copy(ln.cfmt, col, ln.cfmt, col + 1, ln.len - col);
			ln.txt[col] = c; ln.cfmt[col] = font;
			if (ln.tag != null)
			{
				if (ln.tag.Length < ln.txt.Length) Array.Resize(ref ln.tag, ln.txt.Length);
				Array.Copy(ln.tag, col, ln.tag, col + 1, ln.len - col);
				ln.tag[col] = 0;
			}
			ln.len++;
			for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line == line && CharTag[t].col >= col) CharTag[t].col++;
		}

		// Ends the paragraph at (line, col): the line keeps the text before col and a ParaChar,
		// a new line after it takes the rest with the same paragraph, cell and frame.
		internal void SplitLine(int line, int col, int font)
		{
			InsertLines(line + 1, 1);
			StrLine a = text[line], b = text[line + 1];
			int n = a.len - col;
			b.txt = new char[Math.Max(n, 1)]; b.cfmt = new int[b.txt.Length];
			Array.Copy(a.txt, col, b.txt, 0, n); Array.Copy(a.cfmt, col, b.cfmt, 0, n);
			b.len = n; b.pfmt = a.pfmt; b.cid = a.cid; b.fid = a.fid; b.page = a.page; b.flags = a.flags;
			if (a.tag != null) { b.tag = new ushort[b.txt.Length]; Array.Copy(a.tag, col, b.tag, 0, n); }
			if (n == 0) { b.txt[0] = ParaChar; b.cfmt[0] = font; b.len = 1; }
			a.len = col + 1;
			if (a.txt.Length < a.len) { Array.Resize(ref a.txt, a.len); Array.Resize(ref a.cfmt, a.len); }
			a.txt[col] = ParaChar; a.cfmt[col] = font;
			if (a.tag != null) { if (a.tag.Length < a.len) Array.Resize(ref a.tag, a.len); a.tag[col] = 0; }
			a.flags = (a.flags | ClsTe.PF_PARA) & ~(ClsTe.PF_SECTION | ClsTe.PF_PAGE);
			for (int t = 1; t < TotalCharTags; t++)
			{
				StrCharTag ct = CharTag[t];
				if (ct.line > line) ct.line++;
				else if (ct.line == line && ct.col >= col) { ct.line++; ct.col -= col; }
			}
		}

		/// <summary>
		/// Inserts text at the cursor in font (-1: the current font); a paragraph break in the text
		/// ends the paragraph. ParaId (-1: unchanged) becomes the format of the paragraphs the text
		/// goes into (text that ends in a break leaves the paragraph after it as it was).
		/// </summary>
		public bool TerInsertText(string InsText, int font, int ParaId, bool repaint)
		{
			if (InsText == null || !ValidLine(CurLine)) return false;
			if (HilightType != 0) DeleteSelection();
			if (font < 0) font = TerGetEffectiveFont();
			int line = CurLine, col = Math.Min(CurCol, LineEndCol(CurLine)), first = line;
			InsertTextAt(ref line, ref col, InsText, font);
			int last = col == 0 && line > first ? line - 1 : line;
			if (ParaId >= 0 && ParaId < TotalPfmts) for (int l = first; l <= last; l++) text[l].pfmt = ParaId;
			CurLine = line; CurCol = col;
			TextChanged(repaint);
			return true;
		}

		/// <summary>Inserts text at the cursor in the current font.</summary>
		public bool InsertTerText(string InsText, bool repaint) { return TerInsertText(InsText, -1, -1, repaint); }

		/// <summary>
		/// Appends text in font to the end of the document, or to the end of cell CellId (when
		/// above 0), or before cell InsertBefCell's table or frame InsertBefFrame's lines. ParaId
		/// (-1: unchanged) becomes the format of the paragraph the text goes into, ParaFID its frame.
		/// A ParaChar in the text ends the paragraph.
		/// </summary>
		public bool TerAppendTextEx2(string AppText, int font, int ParaId, int CellId, int ParaFID, int InsertBefCell, int InsertBefFrame, bool repaint)
		{
			if (AppText == null) return false;
			int line = -1;
			if (InsertBefCell > 0 || InsertBefFrame > 0)
			{
				int bef;
				for (bef = 0; bef < TotalLines; bef++) if (InsertBefCell > 0 ? text[bef].cid == InsertBefCell : text[bef].fid == InsertBefFrame) break;
				if (bef < TotalLines)
				{
					if (InsertBefCell > 0) while (bef > 0 && text[bef - 1].cid != 0 && text[bef - 1].cid != CellId && CellLevel(text[bef - 1].cid) >= CellLevel(InsertBefCell)) bef--;
					int prev = bef > 0 && text[bef - 1].len == 1 && text[bef - 1].txt[0] == ParaChar && text[bef - 1].cid == CellId ? bef - 1 : -1;
					if (prev >= 0) line = prev;    // the empty paragraph already made before it
					else
					{
						InsertLines(bef, 1);
						text[bef].txt = new char[] { ParaChar }; text[bef].cfmt = new int[] { ValidFont(font) ? font : 0 }; text[bef].len = 1;
						text[bef].cid = CellId; text[bef].flags = ClsTe.PF_PARA;
						for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line >= bef) CharTag[t].line++;
						line = bef;
					}
				}
			}
			if (line < 0 && CellId > 0) for (int l = TotalLines - 1; l >= 0; l--) if (text[l].cid == CellId && (text[l].len == 0 || text[l].txt[text[l].len - 1] != RowChar)) { line = l; break; }
			if (line < 0)
			{
				// the text goes on at the end of the document: on its open last line, or in a
				// line of its own after the last paragraph, table or frame (the empty paragraph
				// of a new document takes it)
				line = TotalLines - 1;
				bool fresh = TotalLines == 1 && text[0].len == 1 && text[0].txt[0] == ParaChar && text[0].cid == CellId && text[0].fid == ParaFID;
				if (fresh) { text[0].len = 0; text[0].flags &= ~ClsTe.PF_PARA; }
				else if (!IsOpenLine(line) || text[line].cid != CellId || (ParaFID == 0 && text[line].fid != 0))
				{
					OpenLineAfter(line);
					line++;
					text[line].cid = CellId; text[line].fid = ParaFID; text[line].flags = 0;
				}
			}
			if (ParaId >= 0 && ParaId < TotalPfmts) text[line].pfmt = ParaId;
			if (ParaFID > 0) text[line].fid = ParaFID;
			int col = LineEndCol(line);
			if (col == 0 && text[line].len > 0 && ValidFont(font) && TerFont[font].PictType == 0) text[line].cfmt[0] = font;   // the empty paragraph's mark takes the text's font
			if (ValidFont(font) && TerFont[font].PictType != 0) AppText = AppText.Replace('\u0018', PICT_CHAR);   // the add-on's placeholder of a picture or control
			InsertTextAt(ref line, ref col, AppText, font);
			TextChanged(repaint);
			return true;
		}

		internal int CellLevel(int cid) { return cid > 0 && cid < TotalCells ? cell[cid].level : -1; }

		// Removes the selected text.
		internal void DeleteSelection()
		{
			if (HilightType == 0) return;
			TerNormalizeBlock();
			int bl = HilightBegRow, bc = HilightBegCol, el = HilightEndRow, ec = HilightEndCol;
			HilightType = 0;
			if (!ValidLine(bl) || !ValidLine(el)) return;
			if (bl == el)
			{
				ec = Math.Min(ec, LineEndCol(el));
				if (ec > bc) RemoveChars(bl, bc, ec - bc);
			}
			else
			{
				// the first line keeps its text before bc and takes the last line's text from ec
				StrLine a = text[bl], b = text[el];
				ec = Math.Min(ec, LineEndCol(el));
				if (b.cid != a.cid) return;     // a selection across cells is not joined
				RemoveChars(bl, bc, a.len - bc);
				for (int i = ec; i < b.len; i++) InsertChar(bl, a.len, b.txt[i], b.cfmt[i]);
				DeleteLines(bl + 1, el - bl);
				for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line > el) CharTag[t].line -= el - bl;
			}
			CurLine = bl; CurCol = bc;
			modified = true;
		}

		internal void RemoveChars(int line, int col, int count)
		{
			StrLine ln = text[line];
			Array.Copy(ln.txt, col + count, ln.txt, col, ln.len - col - count);
			Array.Copy(ln.cfmt, col + count, ln.cfmt, col, ln.len - col - count);
			if (ln.tag != null) Array.Copy(ln.tag, col + count, ln.tag, col, ln.len - col - count);
			ln.len -= count;
		}

		// After an edit: lay out again, and show it when asked.
		internal void TextChanged(bool repaint)
		{
			modified = true;
			if (repaint) { FormatLines(); Invalidate(); UpdateBars(); }
		}

		// --- fonts ---

		/// <summary>A font's face, point size and style bits (a picture's also its picture flags, PICTF_...).</summary>
		public bool GetFontInfo(int font, out string TypeFace, out int PointSize, out int style)
		{
			TypeFace = ""; PointSize = style = 0;
			if (!ValidFont(font)) return false;
			StrFont f = TerFont[font];
			TypeFace = f.TypeFace; PointSize = f.TwipsSize / 20; style = FontStyleBits(f);
			return true;
		}

		/// <summary>A font's face, size in twips and style bits (a picture's also its picture flags).</summary>
		public bool GetFontInfo2(int font, ref string TypeFace, ref int TwipsSize, ref int style)
		{
			if (!ValidFont(font)) return false;
			StrFont f = TerFont[font];
			TypeFace = f.TypeFace; TwipsSize = f.TwipsSize; style = FontStyleBits(f);
			return true;
		}

		// The style bits the font calls answer: a picture or control adds PICTF_PICT and the flags
		// TerSetPictInfo gave it (PICTF_LINK inside a link); as PICTF_PICT is ULINED's bit, a
		// double underline is answered as an underline.
		static int FontStyleBits(StrFont f) { return f.PictType != 0 ? f.style | f.PictFlags | PICTF_PICT : (f.style & ULINED) != 0 ? (f.style & ~ULINED) | ULINE : f.style; }

		/// <summary>A font's text and background colours.</summary>
		public bool TerGetTextColor(int font, out Color TextColor, out Color BkColor)
		{
			TextColor = Color.Black; BkColor = CLR_WHITE;
			if (!ValidFont(font)) return false;
			// plain colour values (not named ones), so that they compare equal to the add-on's
			TextColor = Color.FromArgb(TerFont[font].TextColor.ToArgb()); BkColor = Color.FromArgb(TerFont[font].TextBkColor.ToArgb());
			return true;
		}

		/// <summary>One value of a font (tc.FontParam); -1 for a font that does not exist.</summary>
		public int TerGetFontParam(int font, int type)
		{
			if (!ValidFont(font)) return -1;
			StrFont f = TerFont[font];
			switch ((FontParam)type)
			{
				case FontParam.TwipsSize: return f.TwipsSize;
				case FontParam.CharSet: return f.CharSet;
				case FontParam.PictWidth: return f.PictWidth;
				case FontParam.PictHeight: return f.PictHeight;
				case FontParam.TextColor: return ToColorRef(f.TextColor);
				case FontParam.BkColor: return ToColorRef(f.TextBkColor);
				case FontParam.expand: return f.expand;
				case FontParam.offset: return f.offset;
				case FontParam.Field: return f.PictType != 0 ? (f.FrameId > 0 ? f.FrameId : f.DispFrame != 0 ? f.DispFrame : f.ObjectType != 0 ? font : 0) : (f.FieldId == FIELD_INPUT ? font : 0);     // an object's frame
				case FontParam.FieldId: return f.FieldId;
				case FontParam.type: return f.PictType == 0 ? 0 : f.ObjectType != 0 ? 2 : 1;
				case FontParam.lang: return f.lang;
				case FontParam.Aux1Id: return f.Aux1Id;
				case FontParam.AuxId: return f.AuxId;
				case FontParam.caps: return f.style & CAPS;
				case FontParam.SmallCaps: return f.style & SCAPS;
				case FontParam.CharStyle: return f.CharStyle;
				case FontParam.ParaStyle: return f.ParaStyle;
				case FontParam.height: return f.height;
				case FontParam.BaseHeight: return f.BaseHeight;
				case FontParam.style: return f.style;
				case FontParam.TextAngle: return f.TextAngle;
				case FontParam.UlineColor: return ToColorRef(f.UlineColor);
				case FontParam.FieldCode: return f.FieldCode;
				case FontParam.flow: return f.flow;
				case FontParam.StoryId: return f.StoryId;
			}
			return -1;
		}

		/// <summary>A colour value of a font (tc.FontParam TextColor, BkColor, UlineColor, StyleBkColor).</summary>
		public bool TerGetFontParam(int font, int type, ref Color color)
		{
			if (!ValidFont(font)) return false;
			StrFont f = TerFont[font];
			switch ((FontParam)type)
			{
				case FontParam.TextColor: color = f.TextColor; return true;
				case FontParam.BkColor: color = f.TextBkColor; return true;
				case FontParam.UlineColor: color = f.UlineColor; return true;
				case FontParam.StyleBkColor:
					// the background the character style gives, when the font itself has none
					if (f.CharStyle > 0 && f.CharStyle < TotalSID && !IsSameColor(StyleId[f.CharStyle].TextBkColor, CLR_AUTO)) { color = StyleId[f.CharStyle].TextBkColor; return true; }
					color = f.TextBkColor; return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a font (FontId -1), or gives slot FontId these attributes. size above 0 is in
		/// points, below 0 in twips. Returns the font id.
		/// </summary>
		public int TerCreateFont3(int FontId, bool shared, string TypeFace, int size, int style, Color TextColor, Color TextBkColor,
			int FieldId, int AuxId, int CharStyle, int ParaStyle, int expand, int CharSet)
		{
			var f = new StrFont
			{
				TypeFace = string.IsNullOrEmpty(TypeFace) ? "Times New Roman" : TypeFace, TwipsSize = size < 0 ? -size : size * 20, style = style,
				TextColor = TextColor, TextBkColor = TextBkColor, FieldId = FieldId, AuxId = AuxId, expand = expand, CharSet = CharSet,
				CharStyle = CharStyle < TotalSID ? CharStyle : 0, ParaStyle = ParaStyle < TotalSID ? ParaStyle : 0, lang = DefLang
			};
			if (f.TwipsSize == 0) f.TwipsSize = 240;
			if (NextFontAux1Id != 0) { f.Aux1Id = NextFontAux1Id; NextFontAux1Id = 0; }
			if (FontId >= 0 && ValidFont(FontId))
			{
				StrFont old = TerFont[FontId];
				f.FieldCode = old.FieldCode; f.flow = old.flow; f.StoryId = old.StoryId; f.lang = old.lang;
				if (f.Aux1Id == 0) f.Aux1Id = old.Aux1Id;
				if (old.PictType != 0)
				{
					// a picture slot keeps its picture and takes the text attributes for its caption
					old.TypeFace = f.TypeFace; old.TwipsSize = f.TwipsSize; old.style = (old.style & PICT) | (style & ~PICT); old.TextColor = TextColor;
					old.TextBkColor = TextBkColor; old.AuxId = AuxId; old.FieldId = FieldId;
					return FontId;
				}
				f.InUse = true;
				TerFont[FontId] = f;
				CreateTerFont(FontId);
				return FontId;
			}
			return shared ? GetFontId(f) : NewFontSlot(f);
		}

		// A font slot of its own (not shared with an equal font).
		internal int NewFontSlot(StrFont f)
		{
			if (TotalFonts >= TerFont.Length) { Array.Resize(ref TerFont, TotalFonts * 2); Array.Resize(ref PrtFont, TotalFonts * 2); }
			int id = TotalFonts++;
			f.InUse = true;
			TerFont[id] = f;
			CreateTerFont(id);
			return id;
		}

		// The font like 'font' but changed by 'change'.
		internal int DeriveFont(int font, Action<StrFont> change)
		{
			if (!ValidFont(font)) font = 0;
			StrFont f = TerFont[font].Copy();
			f.font = null; f.hFont = IntPtr.Zero; f.InUse = false;
			change(f);
			if (f.PictType != 0) return NewFontSlot(f);     // pictures are never shared
			return GetFontId(f);
		}

		/// <summary>The font like 'font' with the given style bits set or cleared.</summary>
		public int TerSetFontStyle(int font, int style, bool set)
		{
			return DeriveFont(font, f => { if (set) f.style |= style; else f.style &= ~style; });
		}

		/// <summary>The font like 'font' in field FieldId with field code FieldCode.</summary>
		public int TerGetFieldFont(int font, int FieldId, string FieldCode)
		{
			return DeriveFont(font, f => { f.FieldId = FieldId; f.FieldCode = AddFieldCode(FieldCode); });
		}

		/// <summary>The font like 'font' with text flow (direction) flow.</summary>
		public int TerGetFlowFont(int font, int flow) { return DeriveFont(font, f => f.flow = flow); }

		/// <summary>The font like 'font' in language lang.</summary>
		public int TerGetLangFont(int font, int lang) { return DeriveFont(font, f => f.lang = lang); }

		/// <summary>A font's Aux1Id (given by TerSetNextFontAux1Id when the font was made).</summary>
		public int TerGetFontAux1Id(int font) { return ValidFont(font) ? TerFont[font].Aux1Id : 0; }

		/// <summary>The Aux1Id the next font TerCreateFont3 makes gets.</summary>
		public bool TerSetNextFontAux1Id(int id) { NextFontAux1Id = id; return true; }

		/// <summary>A font's field id (tc.FIELD_...), 0 outside fields.</summary>
		public int TerGetFontFieldId(int font) { return ValidFont(font) ? TerFont[font].FieldId : 0; }

		/// <summary>A font's field code; false when the font has none.</summary>
		public bool TerGetFontFieldCode(int font, ref string code)
		{
			if (!ValidFont(font) || TerFont[font].FieldCode <= 0 || TerFont[font].FieldCode >= FieldCodes.Count) { code = ""; return false; }
			code = FieldCodes[TerFont[font].FieldCode];
			if (code.TrimStart().StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase)) code = LinkHref(code.Trim());    // the add-on reads a link's attributes
			return true;
		}

		/// <summary>Puts font slot 'font' in field FieldId with field code 'code'.</summary>
		public bool TerSetFontField(int font, int FieldId, string code)
		{
			if (!ValidFont(font)) return false;
			TerFont[font].FieldId = FieldId;
			TerFont[font].FieldCode = AddFieldCode(code);
			return true;
		}

		/// <summary>True when a font family of this name is installed.</summary>
		public bool TerIsAvailableFont(string TypeFace)
		{
			if (string.IsNullOrEmpty(TypeFace)) return false;
			foreach (FontFamily ff in FontFamily.Families) if (string.Compare(ff.Name, TypeFace, StringComparison.OrdinalIgnoreCase) == 0) return true;
			return false;
		}

		/// <summary>Reads a string whose characters are bytes in the code page of CharSet as Unicode.</summary>
		public string TerStrToUnicode(string str, int CharSet)
		{
			if (string.IsNullOrEmpty(str)) return str ?? "";
			int cp = CharSetCodePage(CharSet);
			var bytes = new byte[str.Length];
			for (int i = 0; i < str.Length; i++) { if (str[i] > 255) return str; bytes[i] = (byte)str[i]; }
			try { return Encoding.GetEncoding(cp).GetString(bytes); }
			catch (Exception) { return str; }
		}

		// The Windows code page of a font character set.
		internal static int CharSetCodePage(int CharSet)
		{
			switch (CharSet)
			{
				case 2: return 1252;        // symbol: taken byte for byte
				case 128: return 932; case 129: return 949; case 134: return 936; case 136: return 950;
				case 161: return 1253; case 162: return 1254; case 163: return 1258; case 177: return 1255; case 178: return 1256;
				case 186: return 1257; case 204: return 1251; case 222: return 874; case 238: return 1250;
				default: return 1252;
			}
		}

		/// <summary>The font of the text at the cursor: the selection's first character, else the character before the cursor.</summary>
		public int TerGetEffectiveFont()
		{
			if (!ValidLine(CurLine)) return 0;
			if (HilightType != 0 && ValidLine(HilightBegRow))
			{
				int bl = HilightBegRow, bc = HilightBegCol;
				if (HilightEndRow < bl || (HilightEndRow == bl && HilightEndCol < bc)) { bl = HilightEndRow; bc = HilightEndCol; }
				if (bc < text[bl].len) return text[bl].cfmt[bc];
			}
			if (ValidFont(CurFmtId) && CurFmtId > 0) return CurFmtId;
			StrLine ln = text[CurLine];
			int col = Math.Min(CurCol, ln.len - 1);
			if (col > 0 && TerFont[ln.cfmt[col - 1]].PictType == 0) col--;
			return col >= 0 ? ln.cfmt[col] : 0;
		}

		/// <summary>Applies a font to the selection, or makes it the font of the text typed next.</summary>
		public bool TerSetEffectiveFont(int font)
		{
			if (!ValidFont(font)) return false;
			if (HilightType != 0)
			{
				TerNormalizeBlock();
				for (int l = HilightBegRow; l <= HilightEndRow && l < TotalLines; l++)
				{
					int from = l == HilightBegRow ? HilightBegCol : 0, to = l == HilightEndRow ? HilightEndCol : text[l].len;
					for (int i = from; i < Math.Min(to, text[l].len); i++) if (TerFont[text[l].cfmt[i]].PictType == 0) text[l].cfmt[i] = font;
				}
				TextChanged(true);
			}
			else CurFmtId = font;
			return true;
		}

		/// <summary>Moves the cursor to the first character in this font (a picture, a field...) and makes the font current.</summary>
		public bool TerSetFontId(int font)
		{
			if (!ValidFont(font)) return false;
			for (int l = 0; l < TotalLines; l++)
				for (int i = 0; i < text[l].len; i++)
					if (text[l].cfmt[i] == font) { CurLine = l; CurCol = i; CurFmtId = font; HilightType = 0; return true; }
			CurFmtId = font;
			return true;
		}

		/// <summary>Sets the language of the text typed next and of new fonts.</summary>
		public bool TerSetDefLang(int lang)
		{
			if (lang <= 0) return false;
			DefLang = lang;
			CurFmtId = DeriveFont(TerGetEffectiveFont(), f => f.lang = lang);
			return true;
		}

		/// <summary>Sets the text colour of the default font (font 0) and of every font still in the old default colour.</summary>
		public bool TerSetDefTextColor(Color color, bool repaint)
		{
			Color old = TerFont[0].TextColor;
			for (int i = 0; i < TotalFonts; i++)
			{
				StrFont f = TerFont[i];
				if (f == null || !f.InUse || f.PictType != 0 || !IsSameColor(f.TextColor, old)) continue;
				f.TextColor = color;
			}
			CurForeColor = color;
			if (repaint) Invalidate();
			return true;
		}

		// --- fields, hyperlinks, bookmarks, comments ---

		// The run of characters around (line, col) in the same field code; false when the character has none.
		internal bool FieldRun(int line, int col, out int BegLine, out int BegCol, out int EndLine, out int EndCol)
		{
			BegLine = EndLine = line; BegCol = EndCol = col;
			if (!ValidLine(line) || col < 0 || col >= text[line].len) return false;
			int code = TerFont[text[line].cfmt[col]].FieldCode;
			if (code <= 0) return false;
			while (true)
			{
				if (BegCol > 0) { if (TerFont[text[BegLine].cfmt[BegCol - 1]].FieldCode != code) break; BegCol--; }
				else if (BegLine > 0 && text[BegLine - 1].len > 0 && TerFont[text[BegLine - 1].cfmt[text[BegLine - 1].len - 1]].FieldCode == code) { BegLine--; BegCol = text[BegLine].len - 1; }
				else break;
			}
			while (true)
			{
				if (EndCol + 1 < text[EndLine].len) { if (TerFont[text[EndLine].cfmt[EndCol + 1]].FieldCode != code) break; EndCol++; }
				else if (EndLine + 1 < TotalLines && text[EndLine + 1].len > 0 && TerFont[text[EndLine + 1].cfmt[0]].FieldCode == code) { EndLine++; EndCol = 0; }
				else break;
			}
			EndCol++;   // after the run's last character
			return true;
		}

		// The field run at the cursor: the character at it, else the one before it.
		bool CursorFieldRun(out int bl, out int bc, out int el, out int ec)
		{
			if (FieldRun(CurLine, CurCol, out bl, out bc, out el, out ec)) return true;
			return FieldRun(CurLine, CurCol - 1, out bl, out bc, out el, out ec);
		}

		/// <summary>
		/// The hyperlink at the cursor: its text and its code. False when the cursor is not on a link.
		/// </summary>
		public bool TerGetHypertextEx(ref string LinkText, ref string code, bool ShowCode)
		{
			int bl, bc, el, ec;
			if (!CursorFieldRun(out bl, out bc, out el, out ec)) return false;
			var sb = new StringBuilder();
			for (int l = bl; l <= el; l++)
				for (int i = l == bl ? bc : 0; i < (l == el ? ec : text[l].len); i++)
				{
					char c = text[l].txt[i];
					if (c == ParaChar) sb.Append("\r\n");
					else if (!IsLineEnd(c)) sb.Append(c);
				}
			LinkText = sb.ToString();
			code = FieldCodes[TerFont[text[bl].cfmt[bc]].FieldCode];
			if (ShowCode) { HilightType = 2; HilightBegRow = bl; HilightBegCol = bc; HilightEndRow = el; HilightEndCol = ec; Invalidate(); }
			return true;
		}

		/// <summary>
		/// Inserts a hyperlink at the cursor: LinkText in the link's colour and style, or the picture
		/// pict (above 0) as the link, with the code 'code'. Returns the link's font id, -1 on failure.
		/// </summary>
		public int TerInsertHyperlink(string LinkText, string code, int pict, bool repaint)
		{
			if (!ValidLine(CurLine)) return -1;
			int CodeId = AddFieldCode(code);
			if (pict > 0 && ValidFont(pict) && TerFont[pict].PictType != 0)
			{
				int PictFont = DeriveFont(pict, f => { f.FieldId = FIELD_HLINK; f.FieldCode = CodeId; });
				int ln = CurLine, cl = Math.Min(CurCol, LineEndCol(CurLine));
				// the picture already in the text becomes the link; else it is inserted
				for (int l = 0; l < TotalLines; l++) for (int i = 0; i < text[l].len; i++) if (text[l].cfmt[i] == pict) { text[l].cfmt[i] = PictFont; TextChanged(repaint); return PictFont; }
				InsertChar(ln, cl, PICT_CHAR, PictFont);
				CurCol = cl + 1;
				TextChanged(repaint);
				return PictFont;
			}
			if (string.IsNullOrEmpty(LinkText)) return -1;
			int font = DeriveFont(TerGetEffectiveFont(), f => { f.FieldId = FIELD_HLINK; f.FieldCode = CodeId; f.style |= LinkStyle; f.TextColor = LinkColor; });
			int line = CurLine, col = Math.Min(CurCol, LineEndCol(CurLine));
			if (HilightType != 0) { DeleteSelection(); line = CurLine; col = CurCol; }
			InsertTextAt(ref line, ref col, LinkText, font);
			CurLine = line; CurCol = col;
			CurFmtId = 0;
			TextChanged(repaint);
			return font;
		}

		/// <summary>Gives the hyperlink at the cursor a new code.</summary>
		public bool TerUpdateHyperlinkCode(string code)
		{
			int bl, bc, el, ec;
			if (!CursorFieldRun(out bl, out bc, out el, out ec)) return false;
			int CodeId = AddFieldCode(code);
			var done = new System.Collections.Generic.Dictionary<int, int>();
			for (int l = bl; l <= el; l++)
				for (int i = l == bl ? bc : 0; i < (l == el ? ec : text[l].len); i++)
				{
					int old = text[l].cfmt[i], nf;
					if (!done.TryGetValue(old, out nf)) done[old] = nf = DeriveFont(old, f => f.FieldCode = CodeId);
					text[l].cfmt[i] = nf;
				}
			modified = true;
			return true;
		}

		/// <summary>
		/// Finds, from (line, col) on, the first hyperlink whose code holds filter or filter2; line and
		/// col get its position.
		/// </summary>
		public bool TerFindHlinkField(string filter, string filter2, ref int line, ref int col)
		{
			if (line < 0) line = 0;
			for (int l = line; l < TotalLines; l++)
				for (int i = l == line ? Math.Max(col, 0) : 0; i < text[l].len; i++)
				{
					StrFont f = TerFont[text[l].cfmt[i]];
					if (f.FieldCode <= 0 || f.FieldId != FIELD_HLINK && !FieldCodes[f.FieldCode].StartsWith("HYPERLINK")) continue;
					string code = FieldCodes[f.FieldCode];
					if ((!string.IsNullOrEmpty(filter) && code.IndexOf(filter, StringComparison.Ordinal) >= 0)
						|| (!string.IsNullOrEmpty(filter2) && code.IndexOf(filter2, StringComparison.Ordinal) >= 0)) { line = l; col = i; return true; }
				}
			return false;
		}

		/// <summary>
		/// Adds a bookmark (tag) named name at the end of the document; returns its id.
		/// </summary>
		public int TerAppendTag(int type, string name, string AuxText, int flags)
		{
			int l = TotalLines - 1, col = LineEndCol(l);
			return AddTag(l, col, type, name, AuxText);
		}

		internal int AddTag(int l, int col, int type, string name, string AuxText)
		{
			int id = GetCharTagSlot();
			StrCharTag t = CharTag[id];
			t.line = l; t.col = col; t.type = type; t.name = name ?? ""; t.AuxText = AuxText ?? "";
			StrLine ln = text[l];
			if (ln.tag == null) ln.tag = new ushort[ln.txt.Length];
			if (ln.tag.Length < ln.txt.Length) Array.Resize(ref ln.tag, ln.txt.Length);
			t.next = ln.tag[col];       // chained in front of the tags already at this character
			ln.tag[col] = (ushort)id;
			return id;
		}

		/// <summary>
		/// The bookmark at (line, col): its name and text, type and next tag id; 'index' chooses
		/// among the tags at that character. Returns its id, 0 when there is none.
		/// </summary>
		public int TerGetTagEx(int line, int col, int index, ref string name, ref string AuxText, ref int type, ref int next)
		{
			if (!ValidLine(line) || col < 0 || col >= text[line].len || text[line].tag == null || col >= text[line].tag.Length) return 0;
			int id = text[line].tag[col];
			for (int i = 0; i < index && id > 0 && id < TotalCharTags; i++) id = CharTag[id].next;
			if (id <= 0 || id >= TotalCharTags) return 0;
			name = CharTag[id].name; AuxText = CharTag[id].AuxText; type = CharTag[id].type; next = CharTag[id].next;
			return id;
		}

		/// <summary>True when two fonts belong to the same comments.</summary>
		public bool TerIsSameStoryFont(int font1, int font2)
		{
			int s1 = ValidFont(font1) ? TerFont[font1].StoryId : 0, s2 = ValidFont(font2) ? TerFont[font2].StoryId : 0;
			return s1 == s2;
		}

		/// <summary>
		/// The comments font1 is in and font2 is not: their ids go to stories (at most max); returns the count.
		/// </summary>
		public int TerGetAddlStories(int font1, int font2, int[] stories, int max)
		{
			int s1 = ValidFont(font1) ? TerFont[font1].StoryId : 0, s2 = ValidFont(font2) ? TerFont[font2].StoryId : 0;
			if (s1 <= 0 || s1 == s2 || max < 1 || stories == null || stories.Length < 1) return 0;
			stories[0] = s1;
			return 1;
		}

		/// <summary>A comment's value: 1 user name, 2 initials, 3 comment text, 4 date, 5 id.</summary>
		public string TerGetStoryParam(int id, int type)
		{
			if (id <= 0 || id >= stories.Count) return "";
			StrStory s = stories[id];
			switch (type)
			{
				case 1: return s.UserName;
				case 2: return s.initials;
				case 3: return s.comment;
				case 4: return s.date;
				case 5: return s.id;
			}
			return "";
		}

		// --- cursor and selection ---

		/// <summary>Moves the cursor to (line, col) and drops the selection.</summary>
		public bool SetTerCursorPos(int line, int col, bool repaint)
		{
			if (!ValidLine(line)) return false;
			CurLine = line; CurCol = Math.Max(0, Math.Min(col, LineEndCol(line)));
			HilightType = 0;
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>The cursor as a character position from the start of the document; y gets its line.</summary>
		public bool GetTerCursorPos(out int pos, ref int y)
		{
			pos = 0;
			for (int l = 0; l < CurLine && l < TotalLines; l++) pos += text[l].len;
			pos += CurCol;
			y = CurLine;
			return true;
		}

		/// <summary>Drops the selection.</summary>
		public bool DeselectTerText(bool repaint)
		{
			HilightType = 0;
			if (repaint) TerRepaint(false);	// laid out anew: callers repaint after a format change
			return true;
		}

		/// <summary>Orders the selection so that it begins before it ends.</summary>
		public bool TerNormalizeBlock()
		{
			if (HilightType == 0) return false;
			if (HilightEndRow < HilightBegRow || (HilightEndRow == HilightBegRow && HilightEndCol < HilightBegCol))
			{
				int r = HilightBegRow, c = HilightBegCol;
				HilightBegRow = HilightEndRow; HilightBegCol = HilightEndCol; HilightEndRow = r; HilightEndCol = c;
			}
			return true;
		}

		/// <summary>Scrolls the line to the top of the window and puts the cursor on it.</summary>
		public bool TerPosLineAtTop(int line, bool repaint)
		{
			if (!ValidLine(line)) return false;
			CurLine = line; CurCol = 0;
			if (repaint) ScrollTo(TerWinOrgX, text[line].y);
			else TerWinOrgY = text[line].y;
			return true;
		}

		// --- flags and state ---

		static int SetFlags(ref uint flags, bool set, uint mask)
		{
			if (set) flags |= mask; else flags &= ~mask;
			return unchecked((int)flags);
		}

		/// <summary>Sets (set true) or clears flags of TerFlags (TerFlags2...); returns all of them. (true, 0) reads them.</summary>
		public int TerSetFlags(bool set, uint flags) { return SetFlags(ref TerFlags, set, flags); }
		public int TerSetFlags2(bool set, uint flags) { return SetFlags(ref TerFlags2, set, flags); }
		public int TerSetFlags3(bool set, uint flags)
		{
			int all = SetFlags(ref TerFlags3, set, flags);
			if ((flags & TFLAG3_SHOW_FRAMES) != 0) Invalidate();	// the frame outlines show or go at once
			return all;
		}
		public int TerSetFlags4(bool set, uint flags) { return SetFlags(ref TerFlags4, set, flags); }
		public int TerSetFlags5(bool set, uint flags) { return SetFlags(ref TerFlags5, set, flags); }
		public int TerSetFlags6(bool set, uint flags) { return SetFlags(ref TerFlags6, set, flags); }
		public int TerSetFlags7(bool set, uint flags) { return SetFlags(ref TerFlags7, set, flags); }
		public int TerSetFlags8(bool set, uint flags) { return SetFlags(ref TerFlags8, set, flags); }
		public int TerSetFlags11(bool set, uint flags) { return SetFlags(ref TerFlags11, set, flags); }

		/// <summary>Marks the document changed or unchanged.</summary>
		public bool TerSetModify(bool modify) { modified = modify; return true; }

		/// <summary>Makes the document read-only or editable.</summary>
		public bool TerSetReadOnly(bool ReadOnly)
		{
			TerArg.ReadOnly = ReadOnly;
			Invalidate();
			return true;
		}

		public bool TerGetReadOnly() { return TerArg.ReadOnly; }

		/// <summary>Sets the zoom percentage (tc.Zoom.GetScale leaves it); returns the zoom percentage.</summary>
		public int TerSetZoom(int zoom)
		{
			if (zoom > 0 && zoom != TerZoom) { TerZoom = Math.Max(10, Math.Min(zoom, 500)); FormatLines(); Invalidate(); }
			return TerZoom;
		}

		/// <summary>
		/// One value of the editor (tc.Param): 1 the line count, 5 the page count, 16 and 17 the
		/// cursor line and column, 70 1 when hidden text is shown.
		/// </summary>
		public int TerGetParam(int type)
		{
			switch ((Param)type)
			{
				case Param.TotalLines: return TotalLines;
				case Param.TotalFonts: return TotalFonts;
				case Param.TotalPfmts: return TotalPfmts;
				case Param.TotalSects: return TotalSects;
				case Param.TotalPages: return TotalPages;
				case Param.CurPage: return CurPage;
				case Param.TotalCells: return TotalCells;
				case Param.TotalTableRows: return TotalTableRows;
				case Param.TotalLists: return TotalLists;
				case Param.TotalListOr: return TotalListOr;
				case Param.TotalStyles: return TotalSID;
				case Param.TotalParaFrames: return TotalParaFrames;
				case Param.modified: return modified ? 1 : 0;
				case Param.ReadOnly: return TerArg.ReadOnly ? 1 : 0;
				case Param.CurLine: return CurLine;
				case Param.CurCol: return CurCol;
				case Param.HilightType: return HilightType;
				case Param.HilightBegRow: return HilightBegRow;
				case Param.HilightBegCol: return HilightBegCol;
				case Param.HilightEndRow: return HilightEndRow;
				case Param.HilightEndCol: return HilightEndCol;
				case Param.LastLine: return TotalLines - 1;
				case Param.zoom: return TerZoom;
				case Param.OutputFormat: return OutputFormat;
				case Param.BkColor: return ToColorRef(BackColor);
				case Param.ResX: return ResX;
				case Param.ResY: return ResY;
				case Param.ShowHiddenText: return ShowHiddenText ? 1 : 0;
			}
			return -1;
		}

		/// <summary>A colour value of the editor: tc.Param.BkColor the window's background.</summary>
		public bool TerGetParam(int type, ref Color color)
		{
			if ((Param)type != Param.BkColor) return false;
			color = BackColor;
			return true;
		}

		/// <summary>Gets (get true) the document's file name, or sets it.</summary>
		public bool TerDocName(bool get, ref string name)
		{
			if (get) name = DocName ?? "";
			else DocName = name ?? "";
			return true;
		}

		/// <summary>The folder part of a path or URL, with its closing separator.</summary>
		public bool TerGetDir(string path, ref string dir)
		{
			if (string.IsNullOrEmpty(path)) { dir = ""; return false; }
			int i = path.LastIndexOfAny(new[] { '/', '\\' });
			dir = i < 0 ? "" : path.Substring(0, i + 1);
			return i >= 0;
		}

		/// <summary>Sets a document property (the RTF \info entries: 0 title ... 10 hyperlink base).</summary>
		public bool TerSetRtfDocInfo(int index, string value)
		{
			if (index < 0 || index >= RtfDocInfo.Length) return false;
			RtfDocInfo[index] = value ?? "";
			return true;
		}

		/// <summary>The document's title: its title property, else its first line of text.</summary>
		public string TerGetHtmlDocTitle()
		{
			if (!string.IsNullOrEmpty(RtfDocInfo[0])) return RtfDocInfo[0];
			for (int l = 0; l < TotalLines; l++)
			{
				if (text[l].cid != 0 || text[l].fid != 0) continue;
				string s = LineText(l).Replace(PICT_CHAR.ToString(), "").Trim();
				if (s.Length > 0) return s.Length > 80 ? s.Substring(0, 80) : s;
			}
			return "";
		}

		/// <summary>Fetches a URL (http, https, ftp or file) into a local file.</summary>
		public bool TerInternetGet(string url, string file)
		{
			if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(file)) return false;
			try
			{
				System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
				using (var wc = new System.Net.WebClient()) wc.DownloadFile(url, file);
				return File.Exists(file);
			}
			catch (Exception) { return false; }
		}

		// --- tabs ---

		// The x position in twips of column col of a line, from the paragraph's left indent.
		internal int ColToTwips(int line, int col)
		{
			StrLine ln = text[line];
			float px = 0;
			using (var bm = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bm))
			{
				g.PageUnit = GraphicsUnit.Pixel;
				for (int i = 0; i < col && i < ln.len; i++)
				{
					StrFont f = TerFont[ln.cfmt[i]];
					if (f.PictType != 0) { px += f.PictWidth * ResX / 1440f; continue; }
					if (ln.txt[i] == '\t') { px = TabStop(line, MulDiv((int)px, 1440, ResX)) * ResX / 1440f; continue; }
					if (f.font == null) CreateTerFont(ln.cfmt[i]);
					px += g.MeasureString(ln.txt[i].ToString(), f.font, PointF.Empty, StringFormat.GenericTypographic).Width * ResX / g.DpiX;
				}
			}
			return MulDiv((int)Math.Round(px), 1440, ResX);
		}

		// The next tab stop after x (twips): the paragraph's stops, then every half inch.
		internal int TabStop(int line, int x)
		{
			StrPara p = PfmtId[text[line].pfmt];
			if (p.TabId > 0 && p.TabId < TotalTabs)
			{
				StrTab t = TerTab[p.TabId];
				for (int i = 0; i < t.count; i++) if (t.pos[i] - p.LeftIndent > x) return t.pos[i] - p.LeftIndent;
			}
			return (x / 720 + 1) * 720;
		}

		/// <summary>The width in twips of the tab character at (line, col).</summary>
		public int TerTabWidth(int line, int col)
		{
			if (!ValidLine(line) || col < 0 || col >= text[line].len) return 0;
			// the laid-out width when the line has its layout, else measured from the tab stops
			if (line < lay.Length && lay[line] != null && lay[line].cw.Length == text[line].len) return MulDiv((int)Math.Round(lay[line].cw[col]), 1440, ResX);
			int x = ColToTwips(line, col);
			return TabStop(line, x) - x;
		}

		/// <summary>The number of spaces (of the tab's font) that fill the tab at (line, col).</summary>
		public int TerTab2Spaces(int line, int col)
		{
			int width = TerTabWidth(line, col);
			if (width <= 0) return 0;
			StrFont f = TerFont[text[line].cfmt[col]];
			if (f.font == null) CreateTerFont(text[line].cfmt[col]);
			float space;
			using (var bm = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bm))
				space = g.MeasureString(" ", f.font, PointF.Empty, StringFormat.GenericTypographic).Width * 1440f / g.DpiX;
			if (space < 1) space = f.TwipsSize / 4f;
			return Math.Max(1, (int)Math.Round(width / space));
		}
	}
}
