/*
 * Reads RTF text into the editor's model of lines, cells, rows, fonts, paragraphs, styles and
 * lists. ReadRtf scans the string one character at a time: braces open and close groups, a
 * backslash goes to DoRtfControl and then DoRtfWord, and other characters go to SendRtfChar. Each
 * group is a StrRtfGroup copied from its parent on '{' and carries the current formats and
 * destination. Body characters gather in rtf.OutBuf and reach the lines through SendRtfText and
 * AddToLine, so the buffer is flushed before every format change. Other destinations gather in
 * DestText, which EndRtfGroup uses when their owning group closes. Table rows are linked lists of
 * cells; EndRtfRow opens the next row in advance, and DeleteRtfRow drops it when no row follows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The RTF reader's main loop: groups, control words, destinations and text. Tables go through
	/// BeginRtfTable, SetRtfRowDefault and CreateRtfCell; \u and special characters through
	/// DoRtfUnicodeChar and SendRtfSpecChar.
	/// </summary>
	internal partial class CRtfr : COp
	{
		// destinations (StrRtfGroup.dest)
		const int DEST_TEXT = 0, DEST_SKIP = 1, DEST_FONTTBL = 2, DEST_COLORTBL = 3, DEST_STYLESHEET = 4, DEST_PICT = 5, DEST_FLDINST = 6, DEST_BKMKSTART = 7, DEST_BKMKEND = 8, DEST_LISTS = 9, DEST_LEVELTEXT = 10;

		/// <summary>
		/// EndFontEntry fills these two: FontTable holds the faces in the order their entries end,
		/// and FontNums maps an RTF font number to a position in FontTable. FontFace reads both and
		/// falls back to a fixed face for numbers it does not know.
		/// </summary>
		List<string> FontTable;             // face by RTF font number
		Dictionary<int, int> FontNums;
		/// <summary>
		/// One entry is added for each ';' in the colour table, so an RTF colour number is an index
		/// into this list; RtfColor gives CLR_AUTO for any number outside it.
		/// </summary>
		List<Color> ColorTable;
		/// <summary>
		/// Decodes the single bytes of \'xx escapes; ReadRtf sets it before each read and \ansicpg
		/// replaces it whenever the platform has that encoding.
		/// </summary>
		Encoding CodePage;
		/// <summary>
		/// SetDest keeps the builder it replaces in the group's SavedText, and EndRtfGroup puts it
		/// back when the group closes, so a nested destination does not mix its text into the outer
		/// one.
		/// </summary>
		StringBuilder DestText;              // text of the destination being read (font name, picture hex, field code...)
		/// <summary>
		/// Both dictionaries map an RTF number to a slot in the editor's tables. ListSlots is
		/// filled when a \list group ends and StyleSlots by EndStyleEntry; numbers missing from
		/// them resolve to slot 0.
		/// </summary>
		Dictionary<int, int> ListSlots, StyleSlots;   // RTF \listid and style numbers to their slots
		/// <summary>
		/// The list, list level and list override being read. The words \list, \listlevel and
		/// \listoverride create them, and EndListGroup stores each one and clears the field when
		/// its group closes.
		/// </summary>
		StrList RtfList; StrListLevel RtfLevel; StrListOr RtfListOr;

		// Reads an RTF document into the (emptied) model. Returns false for text that is not RTF.
		internal bool ReadRtf(string rtfText)
		{
			// Null text, or text that does not begin with "{\rtf" once leading white space is
			// skipped, returns false before any part of the model is touched.
			if (rtfText == null || !rtfText.TrimStart().StartsWith("{\\rtf")) return false;
			// Group 0 is the outermost state; every '{' pushes a copy of the current group, up to
			// MAX_RTF_GROUPS levels.
			ClsRtf rtf = new ClsRtf(MAX_RTF_GROUPS, MAX_TBL_LEVELS);
			rtf.text = rtfText;
			rtf.group[0].dest = DEST_TEXT;
			// All lookup tables are rebuilt for each read, so font, colour, list and style numbers
			// from an earlier document cannot resolve here.
			FontTable = new List<string>(); FontNums = new Dictionary<int, int>();
			ListSlots = new Dictionary<int, int>(); StyleSlots = new Dictionary<int, int>();
			ColorTable = new List<Color>();
			CodePage = Encoding.GetEncoding(1252);
			// With no table row open and CurLine past the last line, the first text read starts a
			// new line at the end of the document.
			e.RtfInput = FMT_RTFR;
			e.RtfInitLevel = 1;
			e.RtfCurRowId = e.RtfCurCellId = e.RtfLastCellX = 0;
			e.CurLine = e.TotalLines;

			string s = rtfText;
			int len = s.Length;
			// The loop ends at the end of the text, when RTF_ABORT or RTF_CANCELED is set, or when
			// a '}' closes group 0 and EndRtfGroup returns false.
			for (rtf.pos = 0; rtf.pos < len && False(rtf.flags & (ClsRtf.RTF_ABORT | ClsRtf.RTF_CANCELED)); )
			{
				// The position moves past the character before it is dispatched, so DoRtfControl
				// starts on the character that follows the backslash.
				char c = s[rtf.pos++];
				if (c == '{') BeginRtfGroup(rtf);
				else if (c == '}') { if (!EndRtfGroup(rtf)) break; }
				else if (c == '\\') DoRtfControl(rtf);
				else if (c == '\r' || c == '\n') continue;
				else SendRtfChar(rtf, c);
			}
			// Text still buffered after the last group (for instance when there are no closing
			// braces) is written out here.
			SendRtfText(rtf);
			// A row still recorded in rtf.OpenRowId, and the row that EndRtfRow opened in advance
			// but that never got a cell, are removed before the document is finished.
			if (rtf.OpenRowId > 0) DeleteRtfRow(rtf, rtf.OpenRowId);
			if (e.RtfCurRowId > 0 && e.TableRow[e.RtfCurRowId].FirstCell <= 0) DeleteRtfRow(rtf, e.RtfCurRowId);
			// Row spans and the final paragraph are set only after every line and cell exists.
			EndRtfDocument();
			// Only a cancelled read gives false. A read stopped by RTF_ABORT (groups nested too
			// deep) still returns true and keeps what was read up to that point.
			return True(rtf.flags & ClsRtf.RTF_CANCELED) ? false : true;
		}

		// The document ends with a paragraph outside any table.
		internal void EndRtfDocument()
		{
			// Row spans are worked out first, from the vertical merge flags that \clvmgf and
			// \clvmrg left on the cells.
			SetRowSpans();
			int last = e.TotalLines - 1;
			// A last body line with no paragraph end gets ParaChar in the font of its own last
			// character.
			if (last >= 0 && (e.text[last].flags & ClsTe.PF_PARA) == 0 && e.text[last].cid == 0)
			{
				AppendToLine(last, e.ParaChar, LastFont());
				e.text[last].flags |= ClsTe.PF_PARA;
			}
			// A new paragraph line is then appended when the document is empty, when its last line
			// belongs to a cell, when that line still lacks PF_PARA, or when IsSideLine reports
			// it.
			if (e.TotalLines == 0 || e.text[e.TotalLines - 1].cid != 0 || (e.text[e.TotalLines - 1].flags & ClsTe.PF_PARA) == 0 || e.IsSideLine(e.TotalLines - 1))
				e.AppendLine(new char[] { e.ParaChar }, new int[] { LastFont() }, 0, 0);
			// The caret goes back to the start of the document once reading is done.
			e.CurLine = 0;
		}

		// Vertically merged cells (\clvmgf, then \clvmrg below it) become a cell spanning rows: the
		// first gets RowSpan, the ones below are marked merged into it.
		void SetRowSpans()
		{
			// Cell ids begin at 1; an id of 0 or less means "no cell" throughout the table links.
			for (int c = 1; c < e.TotalCells; c++)
			{
				StrCell f = e.cell[c];
				// Only cells in use that belong to a row and open a vertical merge start a span;
				// each of them is counted from 1.
				if (!f.InUse || (f.flags & ClsTe.CELL_VMERGE_FIRST) == 0 || f.row <= 0) continue;
				f.RowSpan = 1;
				// The walk goes down the rows linked by NextRow and stops at the first row that
				// does not continue the span.
				for (int r = e.TableRow[f.row].NextRow; r > 0; r = e.TableRow[r].NextRow)
				{
					// The matching cell is the one whose left edge lies within 15 twips of the
					// first cell's. For a first cell at x = 2880, a cell at 2895 matches (a
					// difference of 15), and a cell at 2900 does not (a difference of 20).
					int m = e.TableRow[r].FirstCell;
					while (m > 0 && Math.Abs(e.cell[m].x - f.x) > 15) m = e.cell[m].NextCell;
					// The span ends at a row with no cell in that column, or where that cell does
					// not carry \clvmrg.
					if (m <= 0 || (e.cell[m].flags & ClsTe.CELL_VMERGE) == 0) break;
					// Each merged cell below is flagged as merged into the one above, and RowSpan
					// counts the first row as well: a first cell with two merged cells below it
					// ends with RowSpan 3.
					e.cell[m].flags |= CELL_MERGED_LEFT;
					f.RowSpan++;
				}
			}
		}

		/// <summary>
		/// The font of the last character of the last line, or 0 when there are no lines or that
		/// line is empty; new terminators and row lines take this font.
		/// </summary>
		int LastFont() { return e.TotalLines > 0 && e.text[e.TotalLines - 1].len > 0 ? e.text[e.TotalLines - 1].cfmt[e.text[e.TotalLines - 1].len - 1] : 0; }

		void BeginRtfGroup(ClsRtf rtf)
		{
			// Text read before the '{' is written out in the formats of the outer group, before
			// the new group can change them.
			SendRtfText(rtf);
			// Nesting that would reach MAX_RTF_GROUPS stops the whole read instead of overrunning
			// the group array.
			if (rtf.GroupLevel + 1 >= MAX_RTF_GROUPS) { rtf.flags |= ClsRtf.RTF_ABORT; return; }
			rtf.GroupLevel++;
			// The child starts from a copy of its parent's state. Format words inside the group
			// change the child's entry, so the parent's formats apply again once GroupLevel drops
			// at '}'.
			rtf.group[rtf.GroupLevel] = rtf.group[rtf.GroupLevel - 1].Copy();
			// A \* flag and the ownership of a destination belong only to the group where they
			// appear; a child that inherits the destination does not finish it when it closes.
			rtf.group[rtf.GroupLevel].gflags2 &= ~ClsTe.RG_DEST_STAR;
			rtf.group[rtf.GroupLevel].DestOwner = false;
			BeginSubGroup(rtf.GroupLevel);
		}

		bool EndRtfGroup(ClsRtf rtf)
		{
			// The closing group is taken before the flush so that its pending text goes to its own
			// destination.
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			SendRtfText(rtf);
			// A '}' at level 0 has no group to close; the false result ends the main loop.
			if (rtf.GroupLevel == 0) return false;
			StrRtfGroup parent = rtf.group[rtf.GroupLevel - 1];
			// The trimmed text of a shape property's name or value group goes to ShapeProp.
			if (g.DestOwner && (g.dest == DEST_SN || g.dest == DEST_SV)) ShapeProp(g.dest, DestText.ToString().Trim());
			// Only the group that started a destination (through SetDest or the words that set
			// DestOwner) acts on the gathered text.
			if (g.DestOwner)
			{
				if (g.dest == DEST_PICT) EndPicture(rtf, g);
				else if (g.dest == DEST_FLDINST) parent.FieldCode = DestText.ToString().Trim();     // the field's code, for its result
				else if (g.dest == DEST_BKMKSTART) AddBookmark(DestText.ToString().Trim());
				else if (g.dest == DEST_LEVELTEXT && RtfLevel != null)
				{
					// the first character is the text's length; a character below 9 stands for that level's number
					string t = DestText.ToString();
					// The level text starts with a length character. n is that value, capped by
					// the characters after it and by the size of the level's buffer: a text of
					// four characters whose first character has the value 3, with a buffer of 10,
					// gives n = 3 and copies t[1] to t[3].
					int n = t.Length > 0 ? Math.Min(t[0], Math.Min(t.Length - 1, RtfLevel.text.Length - 1)) : 0;
					// A fresh array of the same size leaves nothing of an earlier level text
					// behind the n characters copied.
					RtfLevel.text = new char[RtfLevel.text.Length];
					RtfLevel.text[0] = (char)n;
					for (int k = 1; k <= n; k++) RtfLevel.text[k] = t[k];
				}
				// The outer builder is restored only when the parent reads a different
				// destination; otherwise DestText stays the builder this group used.
				if (g.dest != parent.dest) DestText = g.SavedText;
			}
			else if (g.dest == DEST_FONTTBL && DestText != null && DestText.Length > 0) EndFontEntry(g);
			// A group inside the list tables stores its list, level or override when it closes,
			// whether or not it started the destination.
			if (g.dest == DEST_LISTS) EndListGroup(g);
			EndSubGroup(rtf, g);
			// Popping the level makes the parent's formats current again for the text that
			// follows.
			rtf.GroupLevel--;
			return true;
		}

		// Reads a control word or symbol after the backslash.
		void DoRtfControl(ClsRtf rtf)
		{
			string s = rtf.text;
			if (rtf.pos >= s.Length) return;
			char c = s[rtf.pos];
			// A character after the backslash that is not a letter forms a one-character control
			// symbol; there is no parameter and no delimiter to consume.
			if (!char.IsLetter(c))
			{
				rtf.pos++;
				switch (c)
				{
					// Escaped braces and backslashes are literal text.
					case '\\': case '{': case '}': SendRtfChar(rtf, c); return;
					case '~': SendRtfChar(rtf, (char)160); return;
					case '_': SendRtfChar(rtf, (char)8209); return;
					// An optional hyphen adds nothing to the text.
					case '-': return;                        // optional hyphen
					// The \* flag marks only this group; DoRtfWord then skips a destination word
					// it does not recognise.
					case '*': rtf.group[rtf.GroupLevel].gflags2 |= ClsTe.RG_DEST_STAR; return;
					// A backslash followed by a line break ends the paragraph, the same as \par.
					case '\r': case '\n': EndRtfPara(rtf, e.ParaChar, 0); return;
					case '\'':
						{
							int hex = 0;
							// Two hex digits follow \'; when they do not parse, the position does
							// not move and the byte read is 0.
							if (rtf.pos + 2 <= s.Length && int.TryParse(s.Substring(rtf.pos, 2), System.Globalization.NumberStyles.HexNumber, null, out hex)) rtf.pos += 2;
							StrRtfGroup g = rtf.group[rtf.GroupLevel];
							if (g.IgnoreCount > 0) { g.IgnoreCount--; return; }
							// The byte is decoded with the current code page.
							char chr = CodePage.GetChars(new byte[] { (byte)hex })[0];
							// In body text, bytes from 128 up go through SendRtfSpecChar with the
							// group's character set; lower bytes and other destinations take the
							// decoded character as it is.
							if (g.dest == DEST_TEXT && hex >= 128) SendRtfSpecChar(rtf, chr, g.CharSet);
							else SendRtfChar(rtf, chr);
							return;
						}
					// Control symbols not listed are ignored.
					default: return;
				}
			}
			// A control word is the run of letters after the backslash.
			int start = rtf.pos;
			while (rtf.pos < s.Length && char.IsLetter(s[rtf.pos])) rtf.pos++;
			string word = s.Substring(start, rtf.pos - start);
			rtf.HasParam = false; rtf.IntParam = 0;
			int pstart = rtf.pos;
			// An optional parameter follows: a '-' or a digit, then digits. A lone '-' fails to
			// parse, leaving a parameter of 0 that still counts as present.
			if (rtf.pos < s.Length && (s[rtf.pos] == '-' || char.IsDigit(s[rtf.pos])))
			{
				rtf.pos++;
				while (rtf.pos < s.Length && char.IsDigit(s[rtf.pos])) rtf.pos++;
				long v;
				long.TryParse(s.Substring(pstart, rtf.pos - pstart), out v);
				// The value is clamped to the int range, so \li3000000000 gives 2147483647.
				rtf.IntParam = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, v));
				rtf.HasParam = true;
			}
			// A single space after a control word only delimits it and is not part of the text.
			if (rtf.pos < s.Length && s[rtf.pos] == ' ') rtf.pos++;
			rtf.word = word;
			DoRtfWord(rtf, word);
		}

		void SetDest(ClsRtf rtf, int dest)
		{
			// Buffered text is written out first so that it reaches the destination it was read
			// in.
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			SendRtfText(rtf);
			g.dest = dest; g.DestOwner = true;
			// The old builder is saved in the group so that EndRtfGroup can restore it.
			g.SavedText = DestText;
			DestText = new StringBuilder();
		}

		// Handles one control word: rtf.IntParam holds its parameter (0 when none).
		void DoRtfWord(ClsRtf rtf, string word)
		{
			int cg = rtf.GroupLevel;
			StrRtfGroup g = rtf.group[cg];
			int p = rtf.IntParam;
			// A toggle word is on when it has no parameter or a nonzero one: \b switches bold on
			// and \b0 switches it off.
			bool on = !rtf.HasParam || p != 0;

			// Inside a skipped destination every word is ignored; nested groups inherit the
			// destination and are skipped as well.
			if (g.dest == DEST_SKIP) return;
			// Picture words only describe the picture; DoPictWord handles them all.
			if (g.dest == DEST_PICT) { DoPictWord(rtf, g, word, p); return; }
			// Inside the colour table, \red, \green and \blue set the parts of the next entry. Any
			// word read there marks the entry as set, so the following ';' adds a colour instead
			// of CLR_AUTO.
			if (g.dest == DEST_COLORTBL)
			{
				if (word == "red") g.ColorR = p; else if (word == "green") g.ColorG = p; else if (word == "blue") g.ColorB = p;
				g.ColorSet = true;
				return;
			}

			// Destination and list words are handled before the \* test below, so known
			// destinations are read even when marked with \*.
			switch (word)
			{
				// destinations
				case "fonttbl": SetDest(rtf, DEST_FONTTBL); return;
				case "colortbl": SetDest(rtf, DEST_COLORTBL); return;
				case "stylesheet": SetDest(rtf, DEST_STYLESHEET); return;
				// A new picture starts with no type or size and at 100 percent scale; EndPicture
				// uses these defaults when the data gives none.
				case "pict": SetDest(rtf, DEST_PICT); g.PictType = 0; g.picw = g.pich = g.picwgoal = g.pichgoal = 0; g.picscalex = g.picscaley = 100; return;
				case "fldinst": SetDest(rtf, DEST_FLDINST); return;
				// The field's result stays body text, but while FieldResult is set RtfFontId puts
				// the field code into each font it makes.
				case "fldrslt": g.FieldResult = true; g.DestOwner = true; return;
				// \field clears the code so that a field never takes the code of the one before
				// it.
				case "field": g.FieldCode = ""; return;
				case "bkmkstart": SetDest(rtf, DEST_BKMKSTART); return;
				case "nesttableprops": g.gflags |= ClsTe.RG_NESTROW; g.DestOwner = true; return;
				case "listtable": case "listoverridetable": SetDest(rtf, DEST_LISTS); return;
				// ListPart tells EndListGroup whether the group that is closing held a list (1), a
				// level (2) or an override (3).
				case "list": if (g.dest == DEST_LISTS) { RtfList = new StrList().init(); RtfList.InUse = true; g.ListPart = 1; } return;
				// The group's indents are reset here because EndListGroup copies them into the
				// level when it closes.
				case "listlevel": if (g.dest == DEST_LISTS && RtfList != null) { RtfLevel = new StrListLevel().init(); g.ListPart = 2; g.LeftIndent = g.FirstIndent = 0; } return;
				case "listoverride": if (g.dest == DEST_LISTS) { RtfListOr = new StrListOr().init(); RtfListOr.InUse = true; g.ListPart = 3; } return;
				case "leveltext": if (g.dest == DEST_LISTS) SetDest(rtf, DEST_LEVELTEXT); return;
				case "listtext": g.ListText = true; return;
				// These destinations are skipped together with everything inside them.
				case "info": case "nonshppict": case "xmlnstbl": case "rsidtbl": case "generator": case "levelnumbers": case "listname":
				case "themedata": case "colorschememapping": case "latentstyles": case "datastore": case "pgdsctbl": case "revtbl": case "fldtype": case "pn": case "pntext":
				case "bkmkend": case "nonesttables": case "do": case "object": case "footnote": case "annotation": case "comment": case "atnid": case "atnauthor":
					SetDest(rtf, DEST_SKIP); return;
				// Header, footer, shape and frame position words all go to DoShapeWord.
				case "header": case "headerl": case "headerr": case "headerf": case "footer": case "footerl": case "footerr": case "footerf": case "chpgn":
				case "shp": case "shpinst": case "shptxt": case "shprslt": case "shpgrp": case "sp": case "sn": case "sv":
				case "shpleft": case "shptop": case "shpright": case "shpbottom": case "shpbxpage": case "shpbxmargin": case "shpbxcolumn":
				case "shpbypage": case "shpbymargin": case "shpbypara": case "shpz":
				case "posx": case "posy": case "absw": case "absh": case "phpg": case "phmrg": case "phcol": case "pvpg": case "pvmrg": case "pvpara":
					DoShapeWord(rtf, word); return;
				// \shppict itself adds nothing; the \pict group inside it is read as usual.
				case "shppict": return;                 // the picture inside is read
				case "levelnfc": if (RtfLevel != null) RtfLevel.NumType = p; return;
				case "levelstartat": if (RtfLevel != null) RtfLevel.start = p; return;
				case "levelfollow": if (RtfLevel != null) RtfLevel.CharAft = p; return;
				// Inside a \list, \listid gives the list its number. Inside an override it names
				// the list to use, mapped through ListSlots, and a list not yet read gives slot 0.
				case "listid":
					if (g.dest != DEST_LISTS) return;
					if (g.ListPart == 1 && RtfList != null) RtfList.id = p;
					else if (RtfListOr != null) { int slot; RtfListOr.ListIdx = ListSlots.TryGetValue(p, out slot) ? slot : 0; }
					return;
				// \ls numbers an override in the override table; elsewhere it selects the
				// paragraph's list.
				case "ls":
					if (g.dest == DEST_LISTS) { if (RtfListOr != null) RtfListOr.RtfLs = p; }
					else g.RtfLs = p;
					return;
				// The level is clamped into 0 to MAX_LIST_LEVELS - 1, so an out-of-range \ilvl
				// still indexes a valid level.
				case "ilvl": g.ListLvl = Math.Max(0, Math.Min(MAX_LIST_LEVELS - 1, p)); return;
				// A code page the platform cannot supply leaves the current one in use.
				case "ansicpg": try { CodePage = Encoding.GetEncoding(p); } catch (Exception) { } return;
				// The font number set in group 0 is the one \plain returns to.
				case "deff": g.FontNo = p; return;
			}
			// Reaching this point means the word is not a known destination. In a \* group that
			// has not started a destination of its own, the rest of the group is skipped.
			if (True(g.gflags2 & ClsTe.RG_DEST_STAR) && g.dest == rtf.group[Math.Max(0, cg - 1)].dest && !g.DestOwner)
			{
				SetDest(rtf, DEST_SKIP);             // an unknown \* destination is skipped
				return;
			}

			switch (word)
			{
				// font and style table entries
				case "f":
					// In the font table, \f starts a new entry and clears the name buffer. In text
					// it writes out the buffer first, then switches the font.
					if (g.dest == DEST_FONTTBL) { g.FontNo = p; DestText.Length = 0; }
					else { SendRtfText(rtf); g.FontNo = p; g.TypeFace = FontFace(p); }
					return;
				case "s": case "cs": case "ds": case "ts":
					// In the stylesheet these words start an entry; \cs marks it as a character
					// style. In text only \s applies, choosing a paragraph style.
					if (g.dest == DEST_STYLESHEET) { g.StyleNo = p; DestText.Length = 0; g.StyleIsChar = word == "cs"; }
					else if (word == "s")
					{
						int slot;
						// An RTF style number not in the stylesheet maps to slot 0. The style's
						// outline level applies only when the paragraph has not set one of its
						// own.
						g.ParaStyle = StyleSlots.TryGetValue(p, out slot) ? slot : 0;
						if (g.OutlineLevel == 0) g.OutlineLevel = e.StyleId[g.ParaStyle].OutlineLevel;
					}
					return;
				case "fcharset": g.CharSet = p; return;

				// characters
				case "par": EndRtfPara(rtf, e.ParaChar, 0); return;
				// The line that \sect ends is flagged as the end of its section, and a new section
				// is opened with the settings of the last one.
				case "sect": EndRtfPara(rtf, e.ParaChar, ClsTe.PF_SECTION); NewRtfSection(rtf); return;
				case "page": EndRtfPara(rtf, e.ParaChar, ClsTe.PF_PAGE); return;
				case "line": SendRtfChar(rtf, e.LineChar); return;
				case "tab": SendRtfChar(rtf, '\t'); return;
				// \cell puts the group at depth 1 inside a table before the cell is closed.
				case "cell": g.TableDepth = 1; g.InTable = true; EndRtfCell(rtf); return;
				case "nestcell": EndRtfCell(rtf); return;
				// \row ends a top-level row, so a reader still at a nested level returns to level
				// 1 first.
				case "row": g.TableDepth = 1; g.InTable = true; if (rtf.CurTblLevel > 1) SetRtfTblLevel(rtf, cg, 1, rtf.CurTblLevel); EndRtfRow(rtf); return;
				case "nestrow": EndRtfRow(rtf); return;
				case "emdash": SendRtfSpecChar(rtf, (char)8212, 0); return;
				case "endash": SendRtfSpecChar(rtf, (char)8211, 0); return;
				case "bullet": SendRtfSpecChar(rtf, (char)8226, 0); return;
				case "lquote": SendRtfSpecChar(rtf, (char)8216, 0); return;
				case "rquote": SendRtfSpecChar(rtf, (char)8217, 0); return;
				case "ldblquote": SendRtfSpecChar(rtf, (char)8220, 0); return;
				case "rdblquote": SendRtfSpecChar(rtf, (char)8221, 0); return;
				case "emspace": case "enspace": case "qmspace": SendRtfSpecChar(rtf, ' ', 0); return;
				case "u":
					if (rtf.IntParam < 0) rtf.IntParam += 65536;
					// Outside body text the character goes straight into DestText, and the
					// fallback characters after it are still skipped.
					if (g.dest != DEST_TEXT) { DestText.Append((char)rtf.IntParam); g.IgnoreCount = g.UcIgnoreCount; return; }
					DoRtfUnicodeChar(rtf, cg);
					return;
				case "uc": g.UcIgnoreCount = p; return;

				// character formats
				case "plain": SendRtfText(rtf); g.style = 0; g.PointSize2 = 24; g.TextColor = CLR_AUTO; g.TextBkColor = CLR_AUTO; g.offset = 0; g.TypeFace = FontFace(rtf.group[0].FontNo); g.FontNo = rtf.group[0].FontNo; return;
				case "b": SetStyle(rtf, BOLD, on); return;
				case "i": SetStyle(rtf, ITALIC, on); return;
				case "ul": SetStyle(rtf, ULINE, on); return;
				// All underline variants are read as a plain underline.
				case "uld": case "uldb": case "ulw": case "uldash": case "ulth": SetStyle(rtf, ULINE, on); return;
				case "ulnone": SetStyle(rtf, ULINE | ULINED, false); return;
				case "strike": SetStyle(rtf, STRIKE, on); return;
				case "v": SetStyle(rtf, HIDDEN, on); return;
				case "caps": SetStyle(rtf, CAPS, on); return;
				case "scaps": SetStyle(rtf, SCAPS, on); return;
				// Superscript and subscript exclude each other: setting one clears the other.
				case "super": SendRtfText(rtf); g.style = (g.style & ~SUBSCR) | SUPSCR; return;
				case "sub": SendRtfText(rtf); g.style = (g.style & ~SUPSCR) | SUBSCR; return;
				case "nosupersub": SendRtfText(rtf); g.style &= ~(SUPSCR | SUBSCR); return;
				// A size of 0 or less falls back to 24.
				case "fs": SendRtfText(rtf); g.PointSize2 = p > 0 ? p : 24; return;
				case "cf": SendRtfText(rtf); g.TextColor = RtfColor(p); return;
				case "cb": case "highlight": case "chcbpat": SendRtfText(rtf); g.TextBkColor = RtfColor(p); return;
				case "expndtw": SendRtfText(rtf); g.expand = p; return;
				case "lang": g.lang = p; return;

				// paragraph formats
				case "pard":
					// \pard resets the paragraph formats and also leaves the table (InTable
					// false), so text that belongs in a cell needs \intbl or \itap after it.
					g.LeftIndent = g.RightIndent = g.FirstIndent = g.SpaceBefore = g.SpaceAfter = g.SpaceBetween = g.LineSpacing = 0;
					g.flags = 0; g.pflags = 0; g.ParShading = 0; g.ParaBkColor = CLR_WHITE; g.ParaBorderColor = CLR_AUTO; g.tab = new StrTab(); g.ParaStyle = 0;
					g.InTable = false; g.TableDepth = 1; g.BorderSide = 0; g.keepn = false; g.RtfLs = g.ListLvl = 0; g.OutlineLevel = 0;
					g.FrmFlags = 0; g.ParaFrameInfo = new StrParaFrameInfo();
					return;
				// The three alignment bits exclude one another; \ql clears all of them, so left
				// alignment has no bit of its own.
				case "ql": g.flags &= ~(RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED); return;
				case "qc": g.flags = (g.flags & ~(RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED)) | RTE_CENTER_JUSTIFIED; return;
				case "qr": g.flags = (g.flags & ~(RTE_CENTER_JUSTIFIED | RTE_JUSTIFIED)) | RTE_RIGHT_JUSTIFIED; return;
				case "qj": g.flags = (g.flags & ~(RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED)) | RTE_JUSTIFIED; return;
				case "li": g.LeftIndent = p; return;
				case "ri": g.RightIndent = p; return;
				case "fi": g.FirstIndent = p; return;
				case "sb": g.SpaceBefore = p; return;
				case "sa": g.SpaceAfter = p; return;
				case "sl": g.SpaceBetween = p; return;
				case "slmult": g.LineSpacing = p; return;
				case "pagebb": g.flags |= PARA_PAGE_BREAK_BEFORE; return;
				// The level is stored one higher so that 0 can mean none: \outlinelevel0 gives 1.
				case "outlinelevel": g.OutlineLevel = p + 1; return;       // heading level, 1 the top
				case "keep": g.flags |= PARA_KEEP; return;
				case "keepn": g.flags |= PARA_KEEP_NEXT; return;
				// The tab type and leader apply only to the next \tx or \tb, which resets them to
				// 0.
				case "tqr": g.TabType = 2; return;
				case "tqc": g.TabType = 1; return;
				case "tqdec": g.TabType = 3; return;
				case "tldot": g.TabLeader = '.'; return;
				case "tlhyph": g.TabLeader = '-'; return;
				case "tlul": g.TabLeader = '_'; return;
				case "tx": case "tb":
					// Each stop is added to a copy of the tab set. Stops past MAX_TABS are
					// dropped, yet they still reset the type and the leader.
					if (g.tab.count < MAX_TABS) { g.tab = g.tab.Copy(); g.tab.pos[g.tab.count] = p; g.tab.type[g.tab.count] = g.TabType; g.tab.leader[g.tab.count] = g.TabLeader; g.tab.count++; }
					g.TabType = 0; g.TabLeader = (char)0;
					return;
				case "cbpat": g.ParaBkColor = RtfColor(p); return;
				case "shading": g.ParShading = p; return;
				// Paragraph border words set the box flag and record the side, so that a later
				// \brdrcf sets the paragraph border colour.
				case "brdrt": g.BorderSide = BOX_TOP; g.flags |= BOX_TOP; return;
				case "brdrb": g.BorderSide = BOX_BOT; g.flags |= BOX_BOT; return;
				case "brdrl": g.BorderSide = BOX_LEFT; g.flags |= BOX_LEFT; return;
				case "brdrr": g.BorderSide = BOX_RIGHT; g.flags |= BOX_RIGHT; return;
				case "box": g.BorderSide = PARA_BOX; g.flags |= PARA_BOX; return;

				// tables
				case "intbl": g.InTable = true; return;
				// \itap sets the nesting depth. A positive value moves the reader to that table
				// level, while \itap0 leaves the table with the depth at 1.
				case "itap": g.TableDepth = Math.Max(1, p); g.InTable = p > 0; if (p > 0) SetRtfTblLevel(rtf, cg, g.TableDepth, rtf.CurTblLevel); return;
				// Text read before the row definition is written out first; a row inside
				// \nesttableprops sits at level 2 or deeper.
				case "trowd":
					{
						int ResultCode;
						SendRtfText(rtf);
						g.InTable = true;
						if (True(g.gflags & ClsTe.RG_NESTROW)) g.level = Math.Max(rtf.CurTblLevel, 2);
						BeginRtfTable(rtf, rtf.group, cg, out ResultCode);
						return;
					}
				// Each \cellx adds one cell to the row being defined, and its parameter is the
				// cell's right edge.
				case "cellx": rtf.IntParam = p; CreateRtfCell(rtf, rtf.group, cg); return;
				// Row words change only the row being defined; with no current row they are
				// ignored.
				case "trleft": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].indent = p; return;
				case "trgaph": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].CellMargin = p; return;
				case "trrh": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].MinHeight = p; return;
				case "trhdr": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].flags |= THDR_ROW; return;
				case "trkeep": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_KEEP; return;
				case "trqc": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_CENTER; return;
				case "trqr": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_RIGHT; return;
				case "trautofit": if (e.RtfCurRowId > 0 && on) e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_AUTOFIT; return;
				case "trpaddl": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].LeftPad = p; return;
				case "trpaddr": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].RightPad = p; return;
				case "trpaddt": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].TopPad = p; return;
				case "trpaddb": if (e.RtfCurRowId > 0) e.TableRow[e.RtfCurRowId].BotPad = p; return;
				// Each padding side also sets its flag, so that a padding of 0 still counts as
				// given.
				case "clpadl": g.ClLeftPad = p; g.ClPadFlags |= ClsTe.CLPAD_LEFT; return;
				case "clpadr": g.ClRightPad = p; g.ClPadFlags |= ClsTe.CLPAD_RIGHT; return;
				case "clpadt": g.ClTopPad = p; g.ClPadFlags |= ClsTe.CLPAD_TOP; return;
				case "clpadb": g.ClBotPad = p; g.ClPadFlags |= ClsTe.CLPAD_BOT; return;
				// A cell border word clears BorderSide and selects one of the slots 4 to 7 of
				// BorderWidth and BorderColor; the \brdr words that follow fill that slot.
				case "clbrdrl": g.BorderSide = 0; g.CellBorderType = 4; return;
				case "clbrdrr": g.BorderSide = 0; g.CellBorderType = 5; return;
				case "clbrdrt": g.BorderSide = 0; g.CellBorderType = 6; return;
				case "clbrdrb": g.BorderSide = 0; g.CellBorderType = 7; return;
				case "brdrs": case "brdrth": case "brdrdb": case "brdrdot": case "brdrdash":
					// A border style gives the selected cell border a width of 15 twips when it
					// does not have one yet.
					if (g.CellBorderType >= 4 && g.BorderWidth[g.CellBorderType] == 0) g.BorderWidth[g.CellBorderType] = 15;
					return;
				case "brdrnone": if (g.CellBorderType >= 4) g.BorderWidth[g.CellBorderType] = 0; return;
				// \brdrw applies only to cell borders and is at least 1, so a zero width cannot
				// undo the style word.
				case "brdrw": if (g.CellBorderType >= 4 && g.BorderSide == 0) g.BorderWidth[g.CellBorderType] = Math.Max(1, p); return;
				case "brdrcf":
					// \brdrcf colours the selected cell border, or the paragraph border when a
					// paragraph side was the last one named.
					if (g.CellBorderType >= 4 && g.BorderSide == 0) g.BorderColor[g.CellBorderType] = RtfColor(p);
					else g.ParaBorderColor = RtfColor(p);
					return;
				case "clcbpat": g.CellPatBC = RtfColor(p); return;
				case "clcfpat": g.CellPatFC = RtfColor(p); return;
				case "clshdng": g.CellShading = p; return;
				case "clvertalc": g.CellFlags |= ClsTe.CELL_VALIGN_CENTER; return;
				case "clvertalb": g.CellFlags |= ClsTe.CELL_VALIGN_BOTTOM; return;
				case "clvmgf": g.CellFlags |= ClsTe.CELL_VMERGE_FIRST; return;
				case "clvmrg": g.CellFlags |= ClsTe.CELL_VMERGE; return;
				case "clftsWidth": g.clftsWidth = p; return;
				case "clwWidth": g.clwWidth = p; return;

				// sections and document
				case "paperw": e.TerSect[0].PprWidth = p / 1440.0; return;
				case "paperh": e.TerSect[0].PprHeight = p / 1440.0; return;
				case "margl": e.TerSect[0].LeftMargin = p / 1440.0; return;
				case "margr": e.TerSect[0].RightMargin = p / 1440.0; return;
				case "margt": e.TerSect[0].TopMargin = p / 1440.0; return;
				case "margb": e.TerSect[0].BotMargin = p / 1440.0; return;
				case "landscape": e.TerSect[0].IsPortrait = false; return;
				case "sectd": return;
				// Section words change the newest section, the one that the last \sect opened.
				case "pgwsxn": e.TerSect[CurSect()].PprWidth = p / 1440.0; return;
				case "pghsxn": e.TerSect[CurSect()].PprHeight = p / 1440.0; return;
				case "marglsxn": e.TerSect[CurSect()].LeftMargin = p / 1440.0; return;
				case "margrsxn": e.TerSect[CurSect()].RightMargin = p / 1440.0; return;
				case "margtsxn": e.TerSect[CurSect()].TopMargin = p / 1440.0; return;
				case "margbsxn": e.TerSect[CurSect()].BotMargin = p / 1440.0; return;
				case "headery": e.TerSect[CurSect()].HdrMargin = p / 1440.0; return;
				case "footery": e.TerSect[CurSect()].FtrMargin = p / 1440.0; return;
				case "lndscpsxn": e.TerSect[CurSect()].IsPortrait = false; return;
				// \titlepg sets bit 1 of the section's flags.
				case "titlepg": e.TerSect[CurSect()].flags |= 1; return;
				case "sbkodd": e.TerSect[CurSect()].flags |= SECT_BEGIN_ODD; return;
				case "sbkeven": e.TerSect[CurSect()].flags |= SECT_BEGIN_EVEN; return;
				// A section always keeps at least one column, whatever \cols gives.
				case "cols": e.TerSect[CurSect()].columns = Math.Max(1, p); return;
				case "colsx": e.TerSect[CurSect()].ColumnSpace = p; return;
				case "pgnstarts": e.TerSect[CurSect()].FirstPageNo = p; return;
			}
		}

		/// <summary>
		/// The newest section is the one that section words and the next \sect refer to.
		/// </summary>
		int CurSect() { return e.TotalSects - 1; }

		void NewRtfSection(ClsRtf rtf)
		{
			// The new section copies the page size, margins and orientation of the one before it;
			// its columns, flags and first page number are not copied.
			int prev = CurSect();
			int s = e.GetSectSlot();
			StrSect a = e.TerSect[prev], b = e.TerSect[s];
			b.PprWidth = a.PprWidth; b.PprHeight = a.PprHeight; b.LeftMargin = a.LeftMargin; b.RightMargin = a.RightMargin;
			b.TopMargin = a.TopMargin; b.BotMargin = a.BotMargin; b.HdrMargin = a.HdrMargin; b.FtrMargin = a.FtrMargin; b.IsPortrait = a.IsPortrait;
		}

		void SetStyle(ClsRtf rtf, int bits, bool on)
		{
			// The buffer is written out in the old style before the bits change.
			SendRtfText(rtf);
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			if (on) g.style |= bits; else g.style &= ~bits;
		}

		string FontFace(int no)
		{
			int i;
			// A font number with no entry in the font table falls back to a fixed default face.
			if (FontNums != null && FontNums.TryGetValue(no, out i)) return FontTable[i];
			return "Times New Roman";
		}

		/// <summary>
		/// Colour numbers out of range (and every number while no colour table has been read) give
		/// CLR_AUTO.
		/// </summary>
		Color RtfColor(int i) { return i >= 0 && i < ColorTable.Count ? ColorTable[i] : CLR_AUTO; }

		// A character of text, or of the destination being read.
		void SendRtfChar(ClsRtf rtf, char c)
		{
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			if (g.IgnoreCount > 0) { g.IgnoreCount--; return; }
			switch (g.dest)
			{
				case DEST_TEXT:
					// While SkipSpaces is set, spaces are dropped until the first other character
					// reaches the empty buffer.
					if (c == ' ' && rtf.SkipSpaces && rtf.OutBufLen == 0) return;
					rtf.SkipSpaces = false;
					// Characters wait in OutBuf until SendRtfText writes them out in the group's
					// current formats.
					rtf.OutBuf += c; rtf.OutBufLen++;
					return;
				case DEST_COLORTBL:
					// ';' ends a colour entry: "\red255\green0\blue0;" adds red, and a bare ';'
					// adds CLR_AUTO.
					if (c == ';') { ColorTable.Add(g.ColorSet ? ToColor(g.ColorR, g.ColorG, g.ColorB) : CLR_AUTO); g.ColorR = g.ColorG = g.ColorB = 0; g.ColorSet = false; }
					return;
				case DEST_SKIP: return;
				case DEST_FONTTBL:
					// A font name runs up to its ';'.
					if (c == ';') EndFontEntry(g);
					else DestText.Append(c);
					return;
				case DEST_STYLESHEET:
					if (c == ';') EndStyleEntry(rtf, g);
					else DestText.Append(c);
					return;
				// Every other destination (picture hex, field code, bookmark name, level text)
				// gathers its characters for EndRtfGroup.
				default: DestText.Append(c); return;
			}
		}

		void EndFontEntry(StrRtfGroup g)
		{
			if (DestText == null) return;
			// Entries with an empty name are dropped. A font number read twice points to its newer
			// face, while the older face stays in FontTable.
			string name = DestText.ToString().Trim();
			DestText.Length = 0;
			if (name.Length == 0) return;
			FontNums[g.FontNo] = FontTable.Count;
			FontTable.Add(name);
		}

		// A stylesheet entry keeps its name and the formats read inside it.
		void EndStyleEntry(ClsRtf rtf, StrRtfGroup g)
		{
			if (DestText == null) return;
			// Entries with an empty name are dropped, and the name buffer is cleared for the next
			// entry.
			string name = DestText.ToString().Trim();
			DestText.Length = 0;
			if (name.Length == 0) return;
			// StyleId doubles in size when it is full.
			if (e.TotalSID >= e.StyleId.Length) Array.Resize(ref e.StyleId, e.TotalSID * 2);
			// RTF style 0 always takes slot 0 and overwrites what is there; any other number takes
			// the next free slot, so a number read twice maps to its newest entry.
			int id = g.StyleNo == 0 ? 0 : e.TotalSID++;
			StyleSlots[g.StyleNo] = id;
			// The formats read inside the entry become the style: a size of 24 gives TwipsSize
			// 240, and \cs makes it a character style (type 1).
			var s = new StrStyleId { InUse = true, name = name, type = g.StyleIsChar ? 1 : 0, TypeFace = FontFace(g.FontNo), TwipsSize = g.PointSize2 * 10, style = g.style, TextColor = g.TextColor };
			s.LeftIndentTwips = g.LeftIndent; s.RightIndentTwips = g.RightIndent; s.FirstIndentTwips = g.FirstIndent;
			s.SpaceBefore = g.SpaceBefore; s.SpaceAfter = g.SpaceAfter; s.SpaceBetween = g.SpaceBetween; s.ParaFlags = g.flags; s.RtfSID = g.StyleNo;
			// a heading style gives its paragraphs their outline level
			int level;
			// An explicit \outlinelevel wins. Otherwise a name such as "heading 2" gives level 2,
			// and a name like "heading x" gives 0.
			s.OutlineLevel = g.OutlineLevel > 0 ? g.OutlineLevel : name.StartsWith("heading ", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(8), out level) ? level : 0;
			e.StyleId[id] = s;
		}

		// Pictures: the hex data between \pict and its closing brace.
		void DoPictWord(ClsRtf rtf, StrRtfGroup g, string word, int p)
		{
			switch (word)
			{
				case "pngblip": case "jpegblip": case "dibitmap": case "wbitmap": case "emfblip": case "wmetafile": case "macpict":
					// dibitmap gives type 2, wmetafile 3 and emfblip 4; every other listed format
					// is type 1 and goes to the image reader as it is.
					g.PictType = word == "dibitmap" ? 2 : word == "wmetafile" ? 3 : word == "emfblip" ? 4 : 1; return;
				case "picw": g.picw = p; return;
				case "pich": g.pich = p; return;
				case "picwgoal": g.picwgoal = p; return;
				case "pichgoal": g.pichgoal = p; return;
				case "picscalex": g.picscalex = p; return;
				case "picscaley": g.picscaley = p; return;
				case "bin":
					// \bin takes the next p characters as raw bytes and adds them as two hex
					// digits each (a character of value 255 becomes "ff"), so EndPicture can parse
					// hex and binary data the same way.
					for (int i = 0; i < p && rtf.pos < rtf.text.Length; i++) DestText.Append(((int)rtf.text[rtf.pos++]).ToString("x2"));
					return;
			}
		}

		void EndPicture(ClsRtf rtf, StrRtfGroup g)
		{
			string hex = DestText.ToString();
			var data = new List<byte>(hex.Length / 2);
			int hi = -1;
			foreach (char c in hex)
			{
				// Characters that are not hex digits, such as line breaks, are skipped; two digits
				// make a byte, and a last odd digit is dropped.
				int v = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
				if (v < 0) continue;
				if (hi < 0) hi = v; else { data.Add((byte)(hi * 16 + v)); hi = -1; }
			}
			byte[] bytes = data.ToArray();
			// A device-independent bitmap gets a 14-byte file header in front of its data. The
			// pixel offset is 14 plus the info header size plus the palette, which is 4 bytes an
			// entry and has 2^bits entries when the count used is 0: a 40-byte header at 8 bits
			// gives 14 + 40 + 1024 = 1078.
			if (g.PictType == 2)
			{
				// a device-independent bitmap gets the file header that the image reader needs
				int offset = 14 + BitConverter.ToInt32(bytes, 0);
				int bits = BitConverter.ToInt16(bytes, 14), used = BitConverter.ToInt32(bytes, 32);
				if (bits <= 8) offset += 4 * (used > 0 ? used : 1 << bits);
				var file = new byte[14 + bytes.Length];
				file[0] = (byte)'B'; file[1] = (byte)'M';
				// The file size is stored at byte 2 of the header and the pixel offset at byte 10.
				BitConverter.GetBytes(file.Length).CopyTo(file, 2);
				BitConverter.GetBytes(offset).CopyTo(file, 10);
				bytes.CopyTo(file, 14);
				bytes = file;
			}
			Image img = null;
			// Data that no image reader accepts adds no picture and no character.
			try { img = Image.FromStream(new MemoryStream(bytes)); }
			catch (Exception) { return; }          // data that no image reader takes is left out
			// The size in twips is the goal size, else the pixel size at 96 per inch (200 pixels
			// give 3000 twips), then scaled: a \picscalex of 50 makes it 1500.
			int w = g.picwgoal > 0 ? g.picwgoal : img.Width * 1440 / 96;
			int h = g.pichgoal > 0 ? g.pichgoal : img.Height * 1440 / 96;
			w = w * g.picscalex / 100; h = h * g.picscaley / 100;
			// The picture is stored in every case, but a character is placed in the text only when
			// the enclosing group reads body text.
			int id = e.AddPicture(img, bytes, w, h);
			// EndRtfGroup calls this before it lowers GroupLevel, so the entry one below the
			// current one is the enclosing group.
			StrRtfGroup parent = rtf.group[rtf.GroupLevel - 1];
			if (parent.dest != DEST_TEXT) return;
			AddToLine(rtf, Tern.PICT_CHAR, id);
		}

		// A bookmark is a character tag on the next character to be read.
		internal void AddBookmark(string name)
		{
			// An empty name adds no tag.
			if (name.Length == 0) return;
			int t = e.GetCharTagSlot();
			e.CharTag[t].name = name;
			e.CharTag[t].type = 1;
			// The tag is attached by AddToLine to the next character it adds; a second bookmark
			// before that character replaces the first.
			PendingTag = t;
		}
		/// <summary>
		/// 0 means no bookmark is waiting for a character.
		/// </summary>
		int PendingTag;

		// Ends the paragraph being read with the given terminator.
		void EndRtfPara(ClsRtf rtf, char term, int flags)
		{
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			// Paragraph ends inside a destination other than body text are ignored.
			if (g.dest != DEST_TEXT) return;
			// The terminator goes through the buffer, so AddToLine marks the line as ended; the
			// extra flags (section or page break) then go on that same last line.
			rtf.OutBuf += term; rtf.OutBufLen++;
			SendRtfText(rtf);
			int last = e.TotalLines - 1;
			e.text[last].flags |= flags;
		}

		void EndRtfCell(ClsRtf rtf)
		{
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			// A \cell inside a destination other than body text is ignored.
			if (g.dest != DEST_TEXT) return;
			g.InTable = true;
			// The cell's text ends with CellChar instead of ParaChar.
			EndRtfPara(rtf, e.CellChar, 0);
			// the next text goes to the next cell of this row
			StrTblLevel lv = rtf.TblLevel[rtf.CurTblLevel];
			int c = lv.CurCellId;
			// The cell pointer moves to the next cell of the row, or to -1 after the last one; on
			// -1, TextCell appends a new cell for the text that follows.
			lv.CurCellId = c > 0 && e.cell[c].NextCell > 0 ? e.cell[c].NextCell : -1;
		}

		// A row ends with a line of its own holding the row character.
		internal void EndRtfRow(ClsRtf rtf)
		{
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			SendRtfText(rtf);
			int row = e.RtfCurRowId;
			// A row with no cells adds no row line.
			if (row <= 0 || e.TableRow[row].FirstCell <= 0) return;
			int last = e.TableRow[row].FirstCell;
			while (e.cell[last].NextCell > 0) last = e.cell[last].NextCell;
			int font = LastFont();
			// The row ends with a line holding only RowChar and belonging to the last cell of the
			// row; the pagination code recognises this line as the end of the row.
			int l = e.AppendLine(new char[] { e.RowChar }, new int[] { font }, 0, last);
			e.text[l].flags |= ClsTe.PF_PARA | LineHdrFtr(rtf);
			e.CurLine = e.TotalLines;
			// the next row is opened at once, linked after this one, and dropped if no row follows
			int next = GetTableRowSlot();
			if (next <= 0) return;
			e.TableRow[next].InUse = true;
			e.TableRow[next].PrevRow = row; e.TableRow[next].NextRow = -1; e.TableRow[next].FirstCell = -1;
			e.TableRow[row].NextRow = next;
			e.TableRow[next].indent = e.TableRow[row].indent;
			e.TableRow[next].CellMargin = e.TableRow[row].CellMargin;
			e.TableAux[next].flags |= ClsTe.CELL_EMPTY_ROW;
			e.RtfCurRowId = next;
			e.RtfCurCellId = 0;
			e.RtfLastCellX = 0;
			// The level's cell pointer goes back to 0, so the first text of the new row goes to
			// its first cell.
			rtf.TblLevel[rtf.CurTblLevel].CurCellId = 0;
			// Text that follows is outside the table until \intbl, \itap or \cell puts it back.
			g.InTable = false;
		}

		// The cell that the text of the current paragraph goes to. A row whose cells are not
		// defined yet (a nested row defines them at its end, a row may repeat the one before it)
		// gets them now, copied from the row before it or one cell a time.
		int TextCell(ClsRtf rtf)
		{
			int row = e.RtfCurRowId;
			StrTblLevel lv = rtf.TblLevel[rtf.CurTblLevel];
			// Text in a table before any row exists opens a row with no cells.
			if (row <= 0)
			{
				if ((row = GetTableRowSlot()) <= 0) return 0;
				e.TableRow[row].InUse = true;
				e.TableAux[row].flags |= ClsTe.CELL_EMPTY_ROW;
				e.RtfCurRowId = row; e.RtfCurCellId = e.RtfLastCellX = 0; lv.CurCellId = 0;
			}
			if (lv.CurCellId > 0) return lv.CurCellId;
			// With the pointer at 0 and cells already defined, the text goes to the first cell;
			// the pointer is then set to follow it.
			if (lv.CurCellId == 0 && e.TableRow[row].FirstCell > 0) return lv.CurCellId = e.TableRow[row].FirstCell;
			int last = e.TableRow[row].FirstCell, count = 0;
			for (int c = last; c > 0; c = e.cell[c].NextCell) { last = c; count++; }
			// pc is the cell of the previous row in the position the new cell will take: with two
			// cells in this row already, it is the previous row's third cell.
			int prev = e.TableRow[row].PrevRow, pc = prev > 0 ? e.TableRow[prev].FirstCell : -1;
			for (int i = 0; i < count && pc > 0; i++) pc = e.cell[pc].NextCell;
			int cell = GetCellSlot(false);
			if (cell <= 0) return 0;
			StrCell n = e.cell[cell];
			n.InUse = true; n.row = row; n.FirstLine = n.LastLine = -1; n.NextCell = n.PrevCell = -1;
			n.LeftPad = n.RightPad = n.TopPad = n.BotPad = -1;
			// Cells of a top-level table (reader level 1) get level 0, and each nesting step adds
			// one.
			n.level = rtf.CurTblLevel - 1;
			// A nested cell records the cell of the table around it as its parent.
			n.ParentCell = rtf.CurTblLevel > 1 ? rtf.TblLevel[rtf.CurTblLevel - 1].CurCellId : 0;
			// The new cell starts at the right edge of the row's last cell, or at the row indent
			// when the row has none.
			n.x = last > 0 ? e.cell[last].x + e.cell[last].width : e.TableRow[row].indent;
			if (pc > 0)
			{
				StrCell o = e.cell[pc];
				n.width = o.width; n.FixWidth = o.FixWidth; n.border = o.border; n.margin = o.margin; n.BackColor = o.BackColor; n.shading = o.shading;
				n.BorderWidth = (int[])o.BorderWidth.Clone(); n.BorderColor = (Color[])o.BorderColor.Clone();
			}
			else n.width = n.FixWidth = 1440;
			InsertCell(cell, last > 0 ? last : 0, row, 'A');
			e.TableAux[row].flags |= ClsTe.CELL_EMPTY_ROW;
			// The row keeps its first created cell in RtfCurCellId and the newest one in
			// RtfLastCellX.
			if (e.RtfCurCellId == 0) e.RtfCurCellId = cell;
			e.RtfLastCellX = cell;
			return lv.CurCellId = cell;
		}

		// Hands the characters gathered in rtf.OutBuf to the document in the group's formats.
		internal bool SendRtfText(ClsRtf rtf)
		{
			// An empty buffer is only reset, and nothing is written.
			if (rtf.OutBufLen == 0 || rtf.OutBuf.Length == 0) { rtf.OutBuf = ""; rtf.OutBufLen = 0; rtf.OutBufHasUnicode = false; return true; }
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			string buf = rtf.OutBuf;
			rtf.OutBuf = ""; rtf.OutBufLen = 0; rtf.OutBufHasUnicode = false;
			// Outside body text the buffer goes to DestText.
			if (g.dest != DEST_TEXT) { if (DestText != null) DestText.Append(buf); return true; }
			rtf.SomeTextRead = true;
			// One font id serves the whole buffer, which is why every format change writes out the
			// buffer before it applies.
			int font = RtfFontId(g);
			foreach (char c in buf) AddToLine(rtf, c, font);
			return true;
		}

		// Adds a character to the line being read; a terminator ends the line.
		internal void AddToLine(ClsRtf rtf, char c, int font)
		{
			StrRtfGroup g = rtf.group[rtf.GroupLevel];
			int last = e.TotalLines - 1;
			// The table depth matters only while the group is in a table; a change of depth moves
			// the reader to that level first.
			int level = g.InTable ? g.TableDepth : 0;
			if (level > 0 && level != rtf.CurTblLevel) SetRtfTblLevel(rtf, rtf.GroupLevel, level, rtf.CurTblLevel);
			int cid = g.InTable ? TextCell(rtf) : 0;
			// Text outside any table while the reader is still at a table level moves it to level
			// 0, which also removes an empty row held open for a next row.
			if (!g.InTable && (e.RtfCurRowId > 0 || rtf.CurTblLevel > 0))
			{
				// text outside the table: the row held open for a next row is dropped
				SetRtfTblLevel(rtf, rtf.GroupLevel, 0, rtf.CurTblLevel);
			}
			int fid = LineFid(rtf, g, last, cid), hf = LineHdrFtr(rtf);
			// A new line starts when there is no line, when the last line has ended, or when the
			// cell, frame or header/footer kind differs from that of the text now arriving.
			if (last < 0 || (e.text[last].flags & ClsTe.PF_PARA) != 0 || e.text[last].cid != cid || e.text[last].fid != fid || (e.text[last].flags & HF_LINE_FLAGS) != hf)
			{
				// A line that is left unfinished is closed with ParaChar, or with CellChar when it
				// belongs to a cell.
				if (last >= 0 && (e.text[last].flags & ClsTe.PF_PARA) == 0 && e.text[last].len > 0)
				{
					AppendToLine(last, e.text[last].cid == 0 ? e.ParaChar : e.CellChar, font);
					e.text[last].flags |= ClsTe.PF_PARA;
				}
				last = e.AppendLine(new char[0], new int[0], 0, cid);
				e.text[last].fid = fid;
				e.text[last].flags |= hf;
				e.CurLine = e.TotalLines;
			}
			AppendToLine(last, c, font);
			// A waiting bookmark is placed on the character just added. The line's tag array grows
			// to the size of its text, and the tag is chained in front of any tag already on that
			// character.
			if (PendingTag > 0)
			{
				if (e.text[last].tag == null || e.text[last].tag.Length < e.text[last].txt.Length) Array.Resize(ref e.text[last].tag, e.text[last].txt.Length);
				e.CharTag[PendingTag].line = last; e.CharTag[PendingTag].col = e.text[last].len - 1;
				e.CharTag[PendingTag].next = e.text[last].tag[e.text[last].len - 1];
				e.text[last].tag[e.text[last].len - 1] = (ushort)PendingTag;
				PendingTag = 0;
			}
			// The paragraph formats in effect when the terminator arrives become the line's
			// paragraph format.
			if (e.IsLineEnd(c))
			{
				e.text[last].flags |= ClsTe.PF_PARA;
				e.text[last].pfmt = RtfParaId(g, LineHdrFtr(rtf));
			}
		}

		internal void AppendToLine(int l, char c, int font)
		{
			StrLine ln = e.text[l];
			if (ln.len >= ln.txt.Length)
			{
				// The buffers grow to the larger of 16 and twice the length: 0 becomes 16, and 16
				// becomes 32.
				int size = Math.Max(16, ln.len * 2);
				Array.Resize(ref ln.txt, size); Array.Resize(ref ln.cfmt, size);
			}
			ln.txt[ln.len] = c; ln.cfmt[ln.len] = font; ln.len++;
			if (ln.tag != null && ln.tag.Length < ln.txt.Length) Array.Resize(ref ln.tag, ln.txt.Length);
		}

		int RtfFontId(StrRtfGroup g)
		{
			// Automatic colours become black text on a white background. Size 24 gives 240 twips.
			// Text inside a list's number text, or a field result whose code begins with
			// HYPERLINK, is tagged with that field kind.
			var f = new StrFont
			{
				TypeFace = string.IsNullOrEmpty(g.TypeFace) ? FontFace(g.FontNo) : g.TypeFace, TwipsSize = g.PointSize2 * 10, style = g.style,
				TextColor = IsSameColor(g.TextColor, CLR_AUTO) ? Color.Black : g.TextColor, TextBkColor = IsSameColor(g.TextBkColor, CLR_AUTO) ? CLR_WHITE : g.TextBkColor,
				expand = g.expand, lang = g.lang, FieldCode = g.FieldResult ? e.AddFieldCode(g.FieldCode) : 0, FieldId = g.ListText ? FIELD_LIST_TEXT : g.FieldResult && g.FieldCode.TrimStart().StartsWith("HYPERLINK") ? FIELD_HLINK : 0
			};
			// Characters marked as high type use the group's face for high characters when it has
			// one.
			if (g.CharType == g_CHARTEST_HIGH && !string.IsNullOrEmpty(g.TypeFaceHi)) f.TypeFace = g.TypeFaceHi;
			return e.GetFontId(f);
		}

		int RtfParaId(StrRtfGroup g, int HdrFtr)
		{
			// Header and footer lines become PARA_HDR and PARA_FTR flags. A tab set is registered
			// only when it has stops, and the \ls number is turned into its override slot.
			var p = new StrPara
			{
				LeftIndent = g.LeftIndent, RightIndent = g.RightIndent, FirstIndent = g.FirstIndent, SpaceBefore = g.SpaceBefore, SpaceAfter = g.SpaceAfter,
				SpaceBetween = g.SpaceBetween, LineSpacing = g.LineSpacing, flags = g.flags | (True(HdrFtr & ClsTe.PF_HDR) ? PARA_HDR : 0) | (True(HdrFtr & ClsTe.PF_FTR) ? PARA_FTR : 0), shading = g.ParShading, BkColor = g.ParaBkColor, BorderColor = g.ParaBorderColor,
				StyId = g.ParaStyle, TabId = g.tab.count > 0 ? e.GetTabId(g.tab) : 0, ListOrId = ListOrSlot(g.RtfLs), ListLvl = g.ListLvl, OutlineLevel = g.OutlineLevel
			};
			return e.GetParaId(p);
		}

		// A list group's end stores its list, level or override.
		void EndListGroup(StrRtfGroup g)
		{
			// A level is added to its list when the level's group closes, up to MAX_LIST_LEVELS
			// levels; the indents read inside the group become its indents.
			if (g.ListPart == 2 && RtfList != null && RtfLevel != null)
			{
				RtfLevel.indent = g.LeftIndent; RtfLevel.FirstIndent = g.FirstIndent;
				if (RtfList.LevelCount < MAX_LIST_LEVELS) RtfList.level[RtfList.LevelCount++] = RtfLevel;
				RtfLevel = null;
			}
			else if (g.ListPart == 1 && RtfList != null)
			{
				// A finished list gets a slot, and its \listid is mapped to that slot, so
				// overrides read later can find it.
				int slot = e.xml.GetListSlot();
				e.list[slot] = RtfList;
				ListSlots[RtfList.id] = slot;
				RtfList = null;
			}
			else if (g.ListPart == 3 && RtfListOr != null)
			{
				int slot = e.xml.GetListOrSlot();
				// An override copies the levels of the list its \listid named; a list number never
				// read gives slot 0.
				StrList l = e.list[RtfListOr.ListIdx];
				RtfListOr.LevelCount = l.LevelCount;
				for (int i = 0; i < l.LevelCount; i++) RtfListOr.level[i] = l.level[i].Copy();
				e.ListOr[slot] = RtfListOr;
				RtfListOr = null;
			}
		}

		// The override slot of an RTF \ls number, 0 when there is none.
		int ListOrSlot(int ls)
		{
			// Numbers of 0 or less mean no list; otherwise the overrides are searched in order
			// from slot 1, and the first one in use with that \ls number is taken.
			if (ls <= 0) return 0;
			for (int i = 1; i < e.TotalListOr; i++) if (e.ListOr[i] != null && e.ListOr[i].InUse && e.ListOr[i].RtfLs == ls) return i;
			return 0;
		}

		// The named glyph test, with the answers kept per face and character.
		Dictionary<string, bool> GlyphCache = new Dictionary<string, bool>();
		bool FontHasGlyph(string typeface, char uchr)
		{
			if (string.IsNullOrEmpty(typeface)) return false;
			// The cache key joins the face and the character with a NUL, so each face and
			// character pair is tested once.
			string key = typeface + "\0" + uchr;
			bool has;
			if (!GlyphCache.TryGetValue(key, out has)) GlyphCache[key] = has = HasGlyph(typeface, uchr);
			return has;
		}

		// An installed font that shows the character, or "" when none does.
		string FontForGlyph(char uchr, string exclude)
		{
			// The installed families are tried in the order the system lists them, skipping the
			// excluded face; the first one that has the glyph is returned.
			foreach (FontFamily ff in FontFamily.Families)
			{
				if (strcmpi(ff.Name, exclude) == 0) continue;
				if (FontHasGlyph(ff.Name, uchr)) return ff.Name;
			}
			return "";
		}

		// The character set of an installed face; fontFound tells whether the face is installed.
		int GetCharSet(Graphics gr, string typeface, ref bool fontFound)
		{
			// The result is 0 for an installed face and -1 for a face not installed, found by a
			// case-insensitive name match.
			fontFound = false;
			foreach (FontFamily ff in FontFamily.Families) if (strcmpi(ff.Name, typeface) == 0) { fontFound = true; break; }
			return fontFound ? 0 : -1;
		}

		// The font slot with these attributes (the editor's font table keeps one slot each).
		int GetNewFont(Graphics gr, int CurFont, string typeface, int TwipsSize, int style, Color TextColor, Color TextBkColor, Color UlineColor,
			int FieldId, int AuxId, int Aux1Id, int CharStyle, int ParaStyle, int expand, int offset, int lang, string FieldCode, int CharFlags, byte CharSet, int CharFlags2, int TextAngle)
		{
			var f = new StrFont { TypeFace = typeface, TwipsSize = TwipsSize, style = style, TextColor = TextColor, TextBkColor = TextBkColor, UlineColor = UlineColor,
				FieldId = FieldId, AuxId = AuxId, expand = expand, offset = offset, lang = lang, CharSet = CharSet, TextAngle = TextAngle };
			return e.GetFontId(f);
		}

		// A pattern colour laid over a background at shading/100 percent.
		Color GetShadedColor(Color pattern, Color background, int shading)
		{
			// shading is in hundredths of a percent and clamped to 0 to 10000. At 5000, a black
			// pattern over a white background gives 255 + (0 - 255) * 5000 / 10000 = 128 in each
			// channel.
			if (shading < 0) shading = 0;
			if (shading > 10000) shading = 10000;
			int r = background.R + (pattern.R - background.R) * shading / 10000;
			int g = background.G + (pattern.G - background.G) * shading / 10000;
			int b = background.B + (pattern.B - background.B) * shading / 10000;
			return ToColor(r, g, b);
		}

		// A free cell slot; slots are never handed out twice while in use.
		internal int GetCellSlot(bool init)
		{
			// When full, the cell arrays double; a new slot always comes from the end, and the
			// count only grows, so removed cells keep their slots.
			if (e.TotalCells >= e.cell.Length) { Array.Resize(ref e.cell, e.TotalCells * 2); Array.Resize(ref e.CellAux, e.TotalCells * 2); }
			int c = e.TotalCells++;
			e.cell[c] = new StrCell(); e.CellAux[c] = new StrCellAux();
			return c;
		}

		internal int GetTableRowSlot()
		{
			// Rows grow the same way as cells, and every new row starts from init().
			if (e.TotalTableRows >= e.TableRow.Length) { Array.Resize(ref e.TableRow, e.TotalTableRows * 2); Array.Resize(ref e.TableAux, e.TotalTableRows * 2); }
			int r = e.TotalTableRows++;
			e.TableRow[r] = new StrTableRow().init(); e.TableAux[r] = new StrTableAux();
			return r;
		}

		// Links a cell into a row after the cell 'after' (0: first). 'A' appends.
		internal bool InsertCell(int cell, int after, int row, char mode)
		{
			e.cell[cell].row = row;
			// An 'after' of 0 or less puts the cell first in the row and links the old first cell
			// behind it.
			if (after <= 0)
			{
				e.cell[cell].PrevCell = -1;
				e.cell[cell].NextCell = e.TableRow[row].FirstCell;
				if (e.TableRow[row].FirstCell > 0) e.cell[e.TableRow[row].FirstCell].PrevCell = cell;
				e.TableRow[row].FirstCell = cell;
			}
			else
			{
				// Otherwise the cell is linked between 'after' and the cell that followed it, in
				// both directions.
				int next = e.cell[after].NextCell;
				e.cell[cell].PrevCell = after;
				e.cell[cell].NextCell = next;
				e.cell[after].NextCell = cell;
				if (next > 0) e.cell[next].PrevCell = cell;
			}
			return true;
		}

		// Unlinks a cell from its row; the cell keeps its own NextCell so a walk can go on.
		internal bool RemoveCell(int cell)
		{
			int row = e.cell[cell].row, prev = e.cell[cell].PrevCell, next = e.cell[cell].NextCell;
			// Removing the first cell moves the row's FirstCell on to the next cell.
			if (prev > 0) e.cell[prev].NextCell = next; else if (row > 0) e.TableRow[row].FirstCell = next;
			if (next > 0) e.cell[next].PrevCell = prev;
			e.cell[cell].InUse = false;
			return true;
		}

		// Drops a row that no text went to, unlinking it from its neighbours.
		internal bool DeleteRtfRow(ClsRtf rtf, int row)
		{
			if (row <= 0 || !e.TableRow[row].InUse) return true;
			// The row's cells are only marked as not in use; their slots stay taken.
			for (int x = e.TableRow[row].FirstCell; x > 0; x = e.cell[x].NextCell) e.cell[x].InUse = false;
			// The row is unlinked from its neighbours, so walks along NextRow and PrevRow skip it.
			int prev = e.TableRow[row].PrevRow, next = e.TableRow[row].NextRow;
			if (prev > 0) e.TableRow[prev].NextRow = next;
			if (next > 0) e.TableRow[next].PrevRow = prev;
			e.TableRow[row].InUse = false;
			e.TableRow[row].FirstCell = -1;
			// Removing the current row leaves the reader with no row, so the next text in a table
			// opens a new one.
			if (e.RtfCurRowId == row) e.RtfCurRowId = e.RtfCurCellId = e.RtfLastCellX = 0;
			return true;
		}

		// Moves the reader between table nesting levels, keeping each level's row and cell.
		internal bool SetRtfTblLevel(ClsRtf rtf, int CurGroup, int NewLevel, int OldLevel)
		{
			if (NewLevel < 0) NewLevel = 0;
			// The level is clamped into 0 to MAX_TBL_LEVELS - 1, so the level array is always
			// indexed within range.
			if (NewLevel >= MAX_TBL_LEVELS) NewLevel = MAX_TBL_LEVELS - 1;
			if (NewLevel == OldLevel) return true;
			// Text read before the change is written out while the old level's cell is still
			// current.
			SendRtfText(rtf);
			int i;
			if (NewLevel > OldLevel)
			{
				StrTblLevel o = rtf.TblLevel[OldLevel];
				// Going deeper saves the current row, cell and cell positions in the old level's
				// entry, and starts each new level empty.
				o.CurRowId = e.RtfCurRowId; o.LastCellX = e.RtfLastCellX; o.RowCellId = e.RtfCurCellId; o.PrevCellX = rtf.PrevCellX; o.OrigPrevCellX = rtf.OrigPrevCellX;
				for (i = OldLevel + 1; i <= NewLevel; i++) rtf.TblLevel[i] = new StrTblLevel();
			}
			else
			{
				// leaving a level drops the row opened after its last row
				if (e.RtfCurRowId > 0 && e.TableRow[e.RtfCurRowId].FirstCell <= 0) DeleteRtfRow(rtf, e.RtfCurRowId);
				for (i = OldLevel - 1; i > NewLevel; i--)
				{
					int row = rtf.TblLevel[i].CurRowId;
					if (row > 0 && e.TableRow[row].FirstCell <= 0) DeleteRtfRow(rtf, row);
				}
				for (i = NewLevel + 1; i <= OldLevel; i++) rtf.TblLevel[i] = new StrTblLevel();
			}
			StrTblLevel n = rtf.TblLevel[NewLevel];
			// The new level's saved state becomes current: going from level 1 to 2 and back
			// restores level 1's row and cell as they were.
			e.RtfCurRowId = n.CurRowId; e.RtfLastCellX = n.LastCellX; e.RtfCurCellId = n.RowCellId; rtf.PrevCellX = n.PrevCellX; rtf.OrigPrevCellX = n.OrigPrevCellX;
			rtf.CurTblLevel = NewLevel;
			return true;
		}
	}
}
