/*
 * Keeps the document as growable arrays of slots, each paired with a Total count of the slots in
 * use, plus the text lines in text[0..TotalLines). InitDocument resets every table to an empty
 * document. The font, paragraph and tab lookups return an existing equal slot or append a new one,
 * so equal formats share one id. The other slot getters always append. Arrays double when full.
 * Each line's cfmt holds a font id per character and its pfmt a paragraph format id. InsertLines
 * and DeleteLines move lines but leave CharTag positions to their callers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The document model's tables: slots for fonts, paragraph formats, tabs, cells, rows, frames
	/// and sections, and the text lines.
	/// </summary>
	public partial class Tern
	{
		/// <summary>
		/// Dots per inch used to turn point sizes into pixels in CreateTerFont.
		/// </summary>
		internal int ResX = 96, ResY = 96;
		internal int LastError;
		internal bool modified;
		internal string DocName = "";
		internal const char PICT_CHAR = (char)1;
		internal System.Collections.Generic.List<Graphics> OpGr = new System.Collections.Generic.List<Graphics>();
		internal System.Collections.Generic.List<IntPtr> OpDC = new System.Collections.Generic.List<IntPtr>();
		internal System.Collections.Generic.List<int> OpDCCount = new System.Collections.Generic.List<int>();

		// An empty document: font 0, paragraph 0, tab 0, one section and one empty paragraph.
		internal void InitDocument()
		{
			// Each handle came from Win32.AddObject in CreateTerFont, and the arrays replaced
			// below drop these slots.
			for (int i = 0; i < TotalFonts; i++) if (TerFont[i] != null && TerFont[i].hFont != IntPtr.Zero) Win32.DeleteObject(TerFont[i].hFont);   // the old fonts' handles go
			TerFont = new StrFont[16]; TotalFonts = 0;
			PrtFont = new StrPrtFont[16];
			PfmtId = new StrPara[16]; TotalPfmts = 0;
			TerTab = new StrTab[8]; TotalTabs = 0;
			StyleId = new StrStyleId[8]; TotalSID = 0;
			// Lists, list overrides, char tags, cells, rows and paragraph frames keep a default
			// placeholder in slot 0 and count from 1, so id 0 means none. This is why the CharTag
			// loops start at t = 1.
			list = new StrList[4]; TotalLists = 1; list[0] = new StrList();
			ListOr = new StrListOr[4]; TotalListOr = 1; ListOr[0] = new StrListOr();
			CharTag = new StrCharTag[4]; TotalCharTags = 1; CharTag[0] = new StrCharTag();
			cell = new StrCell[16]; CellAux = new StrCellAux[16]; TotalCells = 1; cell[0] = new StrCell(); CellAux[0] = new StrCellAux();
			TableRow = new StrTableRow[8]; TableAux = new StrTableAux[8]; TotalTableRows = 1; TableRow[0] = new StrTableRow(); TableAux[0] = new StrTableAux();
			ParaFrame = new StrParaFrame[4]; TotalParaFrames = 1; ParaFrame[0] = new StrParaFrame();
			frame = new StrFrame[4]; TotalFrames = 0;
			TerSect = new StrSect[2]; TerSect1 = new StrSect1[2]; TotalSects = 1; TerSect[0] = new StrSect { InUse = true }; TerSect1[0] = new StrSect1();
			PageInfo = new StrPageInfo[1]; TotalPages = 1; PageInfo[0] = new StrPageInfo();
			StyleId[0] = new StrStyleId { InUse = true, name = "Normal" }; TotalSID = 1;
			// With TotalFonts at 0 this lands in slot 0: Times New Roman at 240 twips (12 pt), no
			// style bits, black on white.
			GetFontId("Times New Roman", 240, 0, Color.Black, CLR_WHITE);
			TerTab[0] = new StrTab { InUse = true }; TotalTabs = 1;
			PfmtId[0] = new StrPara { InUse = true }; TotalPfmts = 1;
			text = new StrLine[16]; TotalLines = 0;
			// The empty document is one line that holds only a paragraph mark, in font 0 and
			// paragraph format 0, outside any cell.
			AppendLine(new char[] { ParaChar }, new int[] { 0 }, 0, 0);
			CurLine = CurCol = 0;
			InputFormat = 2;
			RtfCurRowId = RtfCurCellId = RtfLastCellX = 0;
			// Index 0 is a null placeholder, like the slot 0 of the tables above.
			ImageMaps = new System.Collections.Generic.List<StrImageMap> { null };
			foreach (StrControl c in Ctls) Controls.Remove(c.ctl);
			Ctls.Clear();
			BkPictId = 0;
			RtfDocInfo = new string[12];
			modified = false;
		}

		// Adds a line after the last one.
		internal int AppendLine(char[] txt, int[] cfmt, int pfmt, int cid)
		{
			// The txt and cfmt arrays are stored as given, not copied, and len takes the whole of
			// txt.
			InsertLines(TotalLines, 1);
			int l = TotalLines - 1;
			text[l].txt = txt; text[l].cfmt = cfmt; text[l].len = txt.Length; text[l].pfmt = pfmt; text[l].cid = cid;
			return l;
		}

		// Opens count empty lines before line 'at'.
		internal void InsertLines(int at, int count)
		{
			// Grows to twice the needed size, but never below 16. For example, 16 slots full with
			// one line to insert become 34.
			if (TotalLines + count > text.Length) Array.Resize(ref text, Math.Max(16, (TotalLines + count) * 2));
			// After the overlapping copy, the gap still refers to the same StrLine objects as the
			// moved lines, so the loop below gives each gap slot a fresh line.
			Array.Copy(text, at, text, at + count, TotalLines - at);
			for (int i = 0; i < count; i++) text[at + i] = new StrLine();
			TotalLines += count;
		}

		/// <summary>
		/// Needs at + count &lt;= TotalLines. The freed tail slots are nulled, but the array never
		/// shrinks.
		/// </summary>
		internal void DeleteLines(int at, int count)
		{
			Array.Copy(text, at + count, text, at, TotalLines - at - count);
			TotalLines -= count;
			for (int i = TotalLines; i < TotalLines + count; i++) text[i] = null;
		}

		// The font slot with these attributes, created when there is none yet.
		internal int GetFontId(string face, int TwipsSize, int style, Color TextColor, Color BkColor)
		{
			var f = new StrFont { TypeFace = face, TwipsSize = TwipsSize, style = style, TextColor = TextColor, TextBkColor = BkColor };
			return GetFontId(f);
		}

		internal int GetFontId(StrFont f)
		{
			// Picture slots are never shared: each one gets a new id. Colors are compared by
			// ToArgb because Color equality also compares whether the color was named.
			if (f.PictType == 0)
			{
				for (int i = 0; i < TotalFonts; i++)
				{
					StrFont t = TerFont[i];
					if (t.InUse && t.PictType == 0 && t.TypeFace == f.TypeFace && t.TwipsSize == f.TwipsSize && t.style == f.style && t.TextColor.ToArgb() == f.TextColor.ToArgb()
						&& t.TextBkColor.ToArgb() == f.TextBkColor.ToArgb() && t.UlineColor.ToArgb() == f.UlineColor.ToArgb() && t.offset == f.offset && t.expand == f.expand
						&& t.FieldId == f.FieldId && t.FieldCode == f.FieldCode && t.CharStyle == f.CharStyle && t.TextAngle == f.TextAngle && t.lang == f.lang && t.AuxId == f.AuxId
						&& t.Aux1Id == f.Aux1Id && t.flow == f.flow && t.StoryId == f.StoryId && t.CharSet == f.CharSet) return i;
				}
			}
			// PrtFont grows with TerFont so that PrtFont[id] exists when CreateTerFont fills it.
			if (TotalFonts >= TerFont.Length) { Array.Resize(ref TerFont, TotalFonts * 2); Array.Resize(ref PrtFont, TotalFonts * 2); }
			int id = TotalFonts++;
			TerFont[id] = f;
			// The caller's object itself becomes the slot, which is why MapFont passes a copy.
			f.InUse = true;
			CreateTerFont(id);
			return id;
		}

		// Makes the System.Drawing font of a slot, and its handle for the Win32 calls.
		internal void CreateTerFont(int id)
		{
			StrFont f = TerFont[id];
			// A picture slot gets no font and no handle.
			if (f.PictType != 0) return;
			FontStyle fs = FontStyle.Regular;
			if ((f.style & BOLD) != 0) fs |= FontStyle.Bold;
			if ((f.style & ITALIC) != 0) fs |= FontStyle.Italic;
			if ((f.style & (ULINE | ULINED)) != 0) fs |= FontStyle.Underline;
			if ((f.style & STRIKE) != 0) fs |= FontStyle.Strikeout;
			// Twips divided by 20 give points: 240 becomes 12 pt, and 8 pt for a superscript.
			// Sizes never go below 1 pt.
			float pts = f.TwipsSize / 20f;
			if ((f.style & (SUPSCR | SUBSCR)) != 0) pts = pts * 2 / 3;
			if (pts < 1) pts = 1;
			string face = string.IsNullOrEmpty(f.TypeFace) ? "Times New Roman" : f.TypeFace;
			FontFamily ext = ExtFontFamily(face);
			// For a family from ExtFontFamily, a style the family lacks falls back to Regular.
			f.font = ext != null ? new Font(ext, pts, ext.IsStyleAvailable(fs) ? fs : FontStyle.Regular, GraphicsUnit.Point) : new Font(face, pts, fs, GraphicsUnit.Point);
			f.hFont = Win32.AddObject(f.font);
			f.height = (int)Math.Ceiling(f.font.GetHeight(ResY));
			FontFamily ff = f.font.FontFamily;
			// The ascent in pixels: points × ResY / 72 gives the em size in pixels, 16 for 12 pt
			// at 96 dpi, scaled by the cell ascent's share of the em height.
			f.BaseHeight = (int)Math.Ceiling(pts * ResY / 72f * ff.GetCellAscent(f.font.Style) / ff.GetEmHeight(f.font.Style));
			// The printer slot shares the screen slot's Font object and handle.
			PrtFont[id] = new StrPrtFont { font = f.font, hFont = f.hFont, height = f.height, BaseHeight = f.BaseHeight };
		}

		// The paragraph format slot equal to p, created when there is none yet.
		internal int GetParaId(StrPara p)
		{
			for (int i = 0; i < TotalPfmts; i++)
			{
				StrPara t = PfmtId[i];
				// Every listed field must match, with colors compared by their ARGB values, before
				// a slot is reused.
				if (t.InUse && t.LeftIndent == p.LeftIndent && t.RightIndent == p.RightIndent && t.FirstIndent == p.FirstIndent && t.SpaceBefore == p.SpaceBefore
					&& t.SpaceAfter == p.SpaceAfter && t.SpaceBetween == p.SpaceBetween && t.LineSpacing == p.LineSpacing && t.flags == p.flags && t.pflags == p.pflags
					&& t.shading == p.shading && t.TabId == p.TabId && t.StyId == p.StyId && t.BltId == p.BltId && t.flow == p.flow && t.border == p.border && t.AuxId == p.AuxId
					&& t.OutlineLevel == p.OutlineLevel && t.ListLvl == p.ListLvl && t.ListOrId == p.ListOrId && t.ParaFrameId == p.ParaFrameId
					&& t.BkColor.ToArgb() == p.BkColor.ToArgb() && t.BorderColor.ToArgb() == p.BorderColor.ToArgb()
					&& t.Aux1Id == p.Aux1Id && t.width == p.width && t.height == p.height && t.BorderSpace == p.BorderSpace && t.BorderWidth == p.BorderWidth
					&& t.PadLeft == p.PadLeft && t.PadRight == p.PadRight && t.PadTop == p.PadTop && t.PadBot == p.PadBot && t.DivId == p.DivId && t.DivBox == p.DivBox) return i;
			}
			if (TotalPfmts >= PfmtId.Length) Array.Resize(ref PfmtId, TotalPfmts * 2);
			// The caller's object itself is stored, so MapPara hands over a copy.
			p.InUse = true;
			PfmtId[TotalPfmts] = p;
			return TotalPfmts++;
		}

		internal int GetTabId(StrTab tab)
		{
			for (int i = 0; i < TotalTabs; i++)
			{
				StrTab t = TerTab[i];
				// Two tab sets are equal when their counts match and every stop's position, type
				// and leader agree.
				if (t.count != tab.count) continue;
				int k;
				for (k = 0; k < t.count; k++) if (t.pos[k] != tab.pos[k] || t.type[k] != tab.type[k] || t.leader[k] != tab.leader[k]) break;
				if (k == t.count) return i;
			}
			if (TotalTabs >= TerTab.Length) Array.Resize(ref TerTab, TotalTabs * 2);
			// Unlike GetParaId, the slot gets a copy, so the caller's StrTab stays separate from
			// the table.
			tab = tab.Copy(); tab.InUse = true;
			TerTab[TotalTabs] = tab;
			return TotalTabs++;
		}

		// A new picture slot holding img; the picture's size is given in twips.
		internal int AddPicture(Image img, byte[] data, int WidthTwips, int HeightTwips)
		{
			// The sizes are in twips, so a one-inch picture is 1440 × 1440. GetFontId never shares
			// a picture slot, so each call adds one.
			var f = new StrFont { PictType = 1, pict = img, PictData = data, style = PICT, PictWidth = WidthTwips, PictHeight = HeightTwips };
			return GetFontId(f);
		}

		internal int GetSectSlot()
		{
			// TerSect and TerSect1 grow together and use the same index.
			if (TotalSects >= TerSect.Length) { Array.Resize(ref TerSect, TotalSects * 2); Array.Resize(ref TerSect1, TotalSects * 2); }
			TerSect[TotalSects] = new StrSect { InUse = true }; TerSect1[TotalSects] = new StrSect1();
			return TotalSects++;
		}

		internal int GetParaFrameSlot()
		{
			if (TotalParaFrames >= ParaFrame.Length) Array.Resize(ref ParaFrame, TotalParaFrames * 2);
			ParaFrame[TotalParaFrames] = new StrParaFrame { InUse = true };
			return TotalParaFrames++;
		}

		internal int GetCharTagSlot()
		{
			// Always appends and doubles when full. For example, 4 tags in 4 slots grow to 8.
			if (TotalCharTags >= CharTag.Length) Array.Resize(ref CharTag, TotalCharTags * 2);
			CharTag[TotalCharTags] = new StrCharTag();
			return TotalCharTags++;
		}

		// Field codes (HYPERLINK "...") by id; a character of a field result keeps its field's id in FieldCode.
		internal System.Collections.Generic.List<string> FieldCodes = new System.Collections.Generic.List<string> { "" };
		internal int AddFieldCode(string code)
		{
			// A null or empty code maps to 0. An existing code is found by a linear IndexOf, so
			// duplicates share one id.
			if (string.IsNullOrEmpty(code)) return 0;
			int i = FieldCodes.IndexOf(code);
			if (i < 0) { FieldCodes.Add(code); i = FieldCodes.Count - 1; }
			return i;
		}

		// The line's text as a string, without its terminator.
		internal string LineText(int l)
		{
			int len = text[l].len;
			// Only the last character is checked. For example, "abc" plus ParaChar, len 4, gives
			// "abc".
			if (len > 0 && IsLineEnd(text[l].txt[len - 1])) len--;
			return new string(text[l].txt, 0, len);
		}

		internal bool IsLineEnd(char c) { return c == ParaChar || c == CellChar || c == RowChar; }
	}
}
