/*
 * Builds an RTF string from the whole document or from a range of its lines. WriteRtf first
 * collects the font faces and colours used by fonts, table cells and styles. It then writes the
 * body into a separate buffer, and the body can add more colours. Only after that does it write
 * the head (font table, colour table, stylesheet, lists and the first section's page setup) and
 * append the body. WriteBody walks the lines: a table row gets its definition before its first
 * cell line and its \row at the row-end line, and every other line becomes \pard properties
 * followed by runs of characters grouped by font. WriteSide catches headers, footers and shapes
 * and writes each as its own group by calling WriteBody again with InSide set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The RTF writer: the document, or a range of it, as RTF text. It writes back what the RTF
	/// reader takes in.
	/// </summary>
	internal partial class CRtfw : COp
	{
		/// <summary>
		/// The buffer every Append goes to; WriteRtf points it at the body buffer while the body is
		/// written, then back at the head.
		/// </summary>
		StringBuilder o;
		/// <summary>
		/// The font table: a face's index here is its \f number.
		/// </summary>
		List<string> faces;
		/// <summary>
		/// The colour table: slot 0 is the auto colour, and slots from 1 on are written as
		/// \red\green\blue entries.
		/// </summary>
		List<Color> colors;

		// Writes lines FirstLine..LastLine, from FirstCol of the first line to before LastCol of
		// the last (-1: to its end).
		internal string WriteRtf(int FirstLine, int FirstCol, int LastLine, int LastCol)
		{
			// Each call starts new tables, so numbers from one call never carry into the next.
			o = new StringBuilder();
			faces = new List<string>();
			// Keeping CLR_AUTO at slot 0 matches the lone ';' written first in \colortbl; ColorNo
			// answers 0 for it.
			colors = new List<Color> { CLR_AUTO };
			for (int i = 0; i < e.TotalFonts; i++)
			{
				StrFont f = e.TerFont[i];
				// A picture font holds an image, not a face, so it adds nothing to either table.
				if (f.PictType != 0) continue;
				if (!faces.Contains(f.TypeFace)) faces.Add(f.TypeFace);
				ColorNo(f.TextColor); ColorNo(f.TextBkColor);
			}
			// Cell slots are counted from 1.
			for (int i = 1; i < e.TotalCells; i++) { ColorNo(e.cell[i].BackColor); for (int k = 0; k < 4; k++) ColorNo(e.cell[i].BorderColor[k]); }
			for (int i = 0; i < e.TotalSID; i++)
				if (e.StyleId[i] != null && e.StyleId[i].InUse)
				{
					if (!string.IsNullOrEmpty(e.StyleId[i].TypeFace) && !faces.Contains(e.StyleId[i].TypeFace)) faces.Add(e.StyleId[i].TypeFace);
					ColorNo(e.StyleId[i].TextColor);
				}
			// The body goes first because WritePara, CharProps and WriteRowDef can add colours
			// through ColorNo, and the colour table written afterwards must hold them.
			var body = new StringBuilder();
			StringBuilder head = o;
			o = body;
			WriteBody(FirstLine, FirstCol, LastLine, LastCol);
			o = head;
			o.Append(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl");
			// With faces Arial and Courier this writes {\f0 Arial;}{\f1 Courier;}, and \deff0
			// above makes the first one the default.
			for (int i = 0; i < faces.Count; i++) o.Append(@"{\f").Append(i).Append(' ').Append(Escape(faces[i])).Append(";}");
			o.Append(@"}{\colortbl;");
			// Starts at 1 because slot 0 is the empty auto entry.
			for (int i = 1; i < colors.Count; i++) o.Append(@"\red").Append(colors[i].R).Append(@"\green").Append(colors[i].G).Append(@"\blue").Append(colors[i].B).Append(';');
			o.Append('}');
			// A stylesheet is written only when there is more than one style slot.
			if (e.TotalSID > 1)
			{
				o.Append(@"{\stylesheet");
				for (int i = 0; i < e.TotalSID; i++) if (e.StyleId[i] != null && e.StyleId[i].InUse) WriteStyle(i, e.StyleId[i]);
				o.Append('}');
			}
			WriteLists();
			// The document's page setup comes from section 0; later sections are written by
			// WriteSect at each section break in the body.
			StrSect s0 = e.TerSect[0];
			o.Append(@"\paperw").Append(Twips(s0.PprWidth)).Append(@"\paperh").Append(Twips(s0.PprHeight)).Append(@"\margl").Append(Twips(s0.LeftMargin))
				.Append(@"\margr").Append(Twips(s0.RightMargin)).Append(@"\margt").Append(Twips(s0.TopMargin)).Append(@"\margb").Append(Twips(s0.BotMargin));
			if (!s0.IsPortrait) o.Append(@"\landscape");
			o.Append(SectProps(s0));
			o.Append("\r\n").Append(body).Append("}");
			return o.ToString();
		}


		/// <summary>
		/// Returns a colour's table index, adding it when new. For example, with [auto, red], blue
		/// is added and gets 2, and asking for blue again also gives 2.
		/// </summary>
		int ColorNo(Color c)
		{
			if (IsSameColor(c, CLR_AUTO)) return 0;
			// Alpha is forced to 255, so colours that differ only in alpha share one entry.
			c = Color.FromArgb(255, c);
			int i = colors.FindIndex(x => x.ToArgb() == c.ToArgb());
			if (i < 0) { colors.Add(c); i = colors.Count - 1; }
			return i;
		}

		void WriteBody(int FirstLine, int FirstCol, int LastLine, int LastCol)
		{
			// sect counts the sections written so far; CurRow is the top-level row whose
			// definition was written last, and 0 means none.
			int sect = 0, CurRow = 0;
			int[] RowAtLevel = new int[MAX_TBL_LEVELS];
			// Both bounds are checked, so a LastLine past the document's end is cut short.
			for (int l = FirstLine; l <= LastLine && l < e.TotalLines; l++)
			{
				// When WriteSide has written a header, footer or shape, l already stands on that
				// group's last line.
				if (WriteSide(ref l, LastLine)) continue;
				StrLine ln = e.text[l];
				int from = l == FirstLine ? FirstCol : 0, to = l == LastLine && LastCol >= 0 ? Math.Min(LastCol, ln.len) : ln.len;
				// level is 0 outside tables and the cell's level plus one inside, so top-level
				// cells are 1.
				int cid = ln.cid, level = cid > 0 ? e.cell[cid].level + 1 : 0;
				bool RowEnd = ln.len == 1 && ln.txt[0] == e.RowChar;
				// a top-level row opens with its definition
				if (cid > 0 && level == 1 && !RowEnd && e.cell[cid].row != CurRow)
				{
					// A new row's definition comes before its first cell's text; the row-end line
					// is left out because it writes its own.
					CurRow = e.cell[cid].row;
					WriteRowDef(CurRow);
				}
				if (RowEnd)
				{
					int row = e.cell[cid].row;
					// A nested row repeats its definition inside \nesttableprops before \nestrow.
					// A top-level row repeats it before \row and resets CurRow, so the next row
					// writes a fresh definition.
					if (level > 1) { o.Append(@"{\*\nesttableprops"); WriteRowDef(row); o.Append("\\nestrow}{\\nonesttables\\par}\r\n"); }
					else { WriteRowDef(row); o.Append("\\row\r\n"); CurRow = 0; }
					continue;
				}
				// \pard properties are written for every line, including one that begins inside a
				// paragraph.
				WritePara(ln, level);
				for (int i = from; i < to; i++)
				{
					char c = ln.txt[i];
					// Each bookmark on a character is written as an empty start/end pair just
					// before it, following the CharTag next chain.
					if (ln.tag != null && ln.tag[i] != 0)
						for (int t = ln.tag[i]; t != 0; t = e.CharTag[t].next) o.Append(@"{\*\bkmkstart ").Append(Escape(e.CharTag[t].name)).Append(@"}{\*\bkmkend ").Append(Escape(e.CharTag[t].name)).Append('}');
					StrFont f = e.TerFont[ln.cfmt[i]];
					// Inside a table the paragraph character is always \par; elsewhere the line's
					// section or page flag turns it into \sect or \page.
					if (c == e.ParaChar) o.Append(level > 0 ? @"\par" : (ln.flags & ClsTe.PF_SECTION) != 0 ? @"\sect" : (ln.flags & ClsTe.PF_PAGE) != 0 ? @"\page" : @"\par");
					else if (c == e.CellChar) o.Append(level > 1 ? @"\nestcell" : @"\cell");
					else if (f.PictType != 0) WritePicture(f);
					else
					{
						// a run of characters in one font; field results carry their field code
						int j = i;
						while (j < to && ln.cfmt[j] == ln.cfmt[i] && !e.IsLineEnd(ln.txt[j]) && (ln.tag == null || j == i || ln.tag[j] == 0)) j++;
						// The run stops at a font change, a line-end character or a tagged
						// character other than its first, so a tagged character always starts a
						// run and gets its bookmark written first.
						string run = Escape(new string(ln.txt, i, j - i));
						if (f.FieldId == FIELD_LIST_TEXT) o.Append(@"{\listtext ").Append(CharProps(f)).Append(' ').Append(run).Append('}');
						else if (f.FieldCode > 0 && f.FieldCode < e.FieldCodes.Count)
							o.Append(@"{\field{\*\fldinst ").Append(Escape(e.FieldCodeText(f.FieldCode))).Append(@"}{\fldrslt {").Append(CharProps(f)).Append(' ').Append(run).Append("}}}");
						else o.Append('{').Append(CharProps(f)).Append(' ').Append(run).Append('}');
						// j - 1 because the loop's i++ moves on to j, the first character not in
						// the run.
						i = j - 1;
					}
				}
				o.Append("\r\n");
				// After a section-break line the next section's properties follow; the count check
				// keeps sect inside TotalSects.
				if ((ln.flags & ClsTe.PF_SECTION) != 0 && sect + 1 < e.TotalSects) WriteSect(++sect);
			}
		}

		// A stylesheet entry with the formats it gives its paragraphs and characters.
		void WriteStyle(int i, StrStyleId st)
		{
			// Type 1 is a character style (\*\cs); any other is a paragraph style (\s). The number
			// is the style slot, which WritePara also writes as \s.
			o.Append(st.type == 1 ? @"{\*\cs" : @"{\s").Append(i);
			if ((st.ParaFlags & RTE_CENTER_JUSTIFIED) != 0) o.Append(@"\qc");
			else if ((st.ParaFlags & RTE_RIGHT_JUSTIFIED) != 0) o.Append(@"\qr");
			else if ((st.ParaFlags & RTE_JUSTIFIED) != 0) o.Append(@"\qj");
			if (st.LeftIndentTwips != 0) o.Append(@"\li").Append(st.LeftIndentTwips);
			if (st.RightIndentTwips != 0) o.Append(@"\ri").Append(st.RightIndentTwips);
			if (st.FirstIndentTwips != 0) o.Append(@"\fi").Append(st.FirstIndentTwips);
			if (st.SpaceBefore != 0) o.Append(@"\sb").Append(st.SpaceBefore);
			if (st.SpaceAfter != 0) o.Append(@"\sa").Append(st.SpaceAfter);
			// Outline levels are kept from 1 and written from 0, so level 1 gives \outlinelevel0.
			if (st.OutlineLevel > 0) o.Append(@"\outlinelevel").Append(st.OutlineLevel - 1);
			if (!string.IsNullOrEmpty(st.TypeFace)) o.Append(@"\f").Append(faces.IndexOf(st.TypeFace));
			// Twips divided by 10 gives half-points: 240 twips gives \fs24, which is 12 points.
			if (st.TwipsSize > 0) o.Append(@"\fs").Append(st.TwipsSize / 10);
			if ((st.style & BOLD) != 0) o.Append(@"\b");
			if ((st.style & ITALIC) != 0) o.Append(@"\i");
			if ((st.style & (ULINE | ULINED)) != 0) o.Append(@"\ul");
			// ColorNo answers 0 for auto, so \cf appears only for a real colour.
			int fc = ColorNo(st.TextColor);
			if (fc > 0) o.Append(@"\cf").Append(fc);
			o.Append(' ').Append(Escape(st.name)).Append(";}");
		}

		// The list table (\listid is the list's slot) and the overrides (\ls is the override's slot).
		void WriteLists()
		{
			bool any = false;
			for (int i = 1; i < e.TotalListOr; i++) if (e.ListOr[i] != null && e.ListOr[i].InUse) any = true;
			// Nothing is written unless some list override is in use; the list table then holds
			// every list in use.
			if (!any) return;
			o.Append(@"{\*\listtable");
			for (int i = 1; i < e.TotalLists; i++)
			{
				StrList l = e.list[i];
				if (l == null || !l.InUse) continue;
				// \listtemplateid and \listid both carry the list's slot i, and the overrides
				// point back at it.
				o.Append(@"{\list\listtemplateid").Append(i);
				// At least one level is written even when LevelCount is 0.
				for (int k = 0; k < Math.Max(1, l.LevelCount); k++)
				{
					StrListLevel v = l.level[k];
					o.Append(@"{\listlevel\levelnfc").Append(v.NumType).Append(@"\levelstartat").Append(v.start).Append(@"\levelfollow").Append(v.CharAft).Append(@"{\leveltext");
					// text[0] holds the level text's length, clipped to what the array holds. For
					// example, text[0] = 2 writes \'02 and then text[1] and text[2].
					int n = Math.Min((int)v.text[0], v.text.Length - 1);
					o.Append(@"\'").Append(n.ToString("x2"));
					for (int c = 1; c <= n; c++) { if (v.text[c] < 32) o.Append(@"\'").Append(((int)v.text[c]).ToString("x2")); else o.Append(Escape(v.text[c].ToString())); }
					o.Append(@";}\fi").Append(v.FirstIndent).Append(@"\li").Append(v.indent).Append('}');
				}
				o.Append(@"\listid").Append(i).Append('}');
			}
			o.Append(@"}{\*\listoverridetable");
			for (int i = 1; i < e.TotalListOr; i++)
				if (e.ListOr[i] != null && e.ListOr[i].InUse) o.Append(@"{\listoverride\listid").Append(e.ListOr[i].ListIdx).Append(@"\listoverridecount0\ls").Append(i).Append('}');
			o.Append("}\r\n");
		}

		void WriteSect(int s)
		{
			StrSect t = e.TerSect[s];
			// \sectd resets section properties before this section's own sxn words.
			o.Append(@"\sectd\pgwsxn").Append(Twips(t.PprWidth)).Append(@"\pghsxn").Append(Twips(t.PprHeight)).Append(@"\marglsxn").Append(Twips(t.LeftMargin))
				.Append(@"\margrsxn").Append(Twips(t.RightMargin)).Append(@"\margtsxn").Append(Twips(t.TopMargin)).Append(@"\margbsxn").Append(Twips(t.BotMargin));
			if (!t.IsPortrait) o.Append(@"\lndscpsxn");
			o.Append(SectProps(t)).Append("\r\n");
		}

		void WritePara(StrLine ln, int level)
		{
			StrPara p = e.PfmtId[ln.pfmt];
			o.Append(@"\pard");
			if (p.StyId > 0) o.Append(@"\s").Append(p.StyId);
			if (level > 0) o.Append(@"\intbl");
			// \itap is written only for nested cells; \intbl alone means level 1.
			if (level > 1) o.Append(@"\itap").Append(level);
			// \ls is written only when the override slot is in range and filled.
			if (p.ListOrId > 0 && p.ListOrId < e.TotalListOr && e.ListOr[p.ListOrId] != null) o.Append(@"\ls").Append(p.ListOrId).Append(@"\ilvl").Append(p.ListLvl);
			if ((p.flags & RTE_CENTER_JUSTIFIED) != 0) o.Append(@"\qc");
			else if ((p.flags & RTE_RIGHT_JUSTIFIED) != 0) o.Append(@"\qr");
			else if ((p.flags & RTE_JUSTIFIED) != 0) o.Append(@"\qj");
			if (p.LeftIndent != 0) o.Append(@"\li").Append(p.LeftIndent);
			if (p.RightIndent != 0) o.Append(@"\ri").Append(p.RightIndent);
			if (p.FirstIndent != 0) o.Append(@"\fi").Append(p.FirstIndent);
			if (p.SpaceBefore != 0) o.Append(@"\sb").Append(p.SpaceBefore);
			if (p.SpaceAfter != 0) o.Append(@"\sa").Append(p.SpaceAfter);
			if (p.SpaceBetween != 0) o.Append(@"\sl").Append(p.SpaceBetween).Append(@"\slmult").Append(p.LineSpacing);
			if ((p.flags & PARA_PAGE_BREAK_BEFORE) != 0) o.Append(@"\pagebb");
			if (p.OutlineLevel > 0) o.Append(@"\outlinelevel").Append(p.OutlineLevel - 1);
			if ((p.flags & PARA_KEEP) != 0) o.Append(@"\keep");
			if ((p.flags & PARA_KEEP_NEXT) != 0) o.Append(@"\keepn");
			if ((p.flags & BOX_TOP) != 0) o.Append(@"\brdrt\brdrs");
			if ((p.flags & BOX_BOT) != 0) o.Append(@"\brdrb\brdrs");
			if ((p.flags & BOX_LEFT) != 0) o.Append(@"\brdrl\brdrs");
			if ((p.flags & BOX_RIGHT) != 0) o.Append(@"\brdrr\brdrs");
			// A border colour is written only when the paragraph is boxed and its colour is not
			// auto.
			if ((p.flags & PARA_BOX) != 0 && !IsSameColor(p.BorderColor, CLR_AUTO)) o.Append(@"\brdrcf").Append(ColorNo(p.BorderColor));
			if (p.shading != 0) o.Append(@"\shading").Append(p.shading);
			if (!IsSameColor(p.BkColor, CLR_WHITE)) o.Append(@"\cbpat").Append(ColorNo(p.BkColor));
			StrTab tab = e.TerTab[p.TabId];
			// Tab id 0 means no tab stops. A type 0 stop is a left tab and writes only \tx.
			for (int k = 0; p.TabId > 0 && k < tab.count; k++)
			{
				if (tab.type[k] == 1) o.Append(@"\tqc"); else if (tab.type[k] == 2) o.Append(@"\tqr"); else if (tab.type[k] == 3) o.Append(@"\tqdec");
				if (tab.leader[k] == '.') o.Append(@"\tldot"); else if (tab.leader[k] == '-') o.Append(@"\tlhyph"); else if (tab.leader[k] == '_') o.Append(@"\tlul");
				o.Append(@"\tx").Append(tab.pos[k]);
			}
			// A frame that is not a shape is a positioned paragraph and gets its \pos words here;
			// PosProps gives "" for shapes.
			if (ln.fid > 0) o.Append(PosProps(ln.fid));
			// The space ends the last control word, so the text after it is not read as part of
			// that word.
			o.Append(' ');
		}

		string CharProps(StrFont f)
		{
			// \plain clears character formatting, so each run stands on its own.
			var s = new StringBuilder(@"\plain\f").Append(faces.IndexOf(f.TypeFace)).Append(@"\fs").Append(f.TwipsSize / 10);
			if ((f.style & BOLD) != 0) s.Append(@"\b");
			if ((f.style & ITALIC) != 0) s.Append(@"\i");
			if ((f.style & (ULINE | ULINED)) != 0) s.Append(@"\ul");
			if ((f.style & STRIKE) != 0) s.Append(@"\strike");
			if ((f.style & HIDDEN) != 0) s.Append(@"\v");
			if ((f.style & CAPS) != 0) s.Append(@"\caps");
			if ((f.style & SCAPS) != 0) s.Append(@"\scaps");
			if ((f.style & SUPSCR) != 0) s.Append(@"\super");
			if ((f.style & SUBSCR) != 0) s.Append(@"\sub");
			if (f.expand != 0) s.Append(@"\expndtw").Append(f.expand);
			int fc = ColorNo(f.TextColor);
			// Black is left out like auto, so both are written with no \cf.
			if (fc > 0 && f.TextColor.ToArgb() != Color.Black.ToArgb()) s.Append(@"\cf").Append(fc);
			// A character background is written only when it is neither white nor auto.
			if (!IsSameColor(f.TextBkColor, CLR_WHITE) && !IsSameColor(f.TextBkColor, CLR_AUTO)) s.Append(@"\chcbpat").Append(ColorNo(f.TextBkColor));
			return s.ToString();
		}

		void WriteRowDef(int row)
		{
			StrTableRow r = e.TableRow[row];
			o.Append(@"\trowd\trgaph").Append(r.CellMargin).Append(@"\trleft").Append(r.indent);
			if (r.MinHeight != 0) o.Append(@"\trrh").Append(r.MinHeight);
			if ((r.flags & THDR_ROW) != 0) o.Append(@"\trhdr");
			if ((r.flags & ClsTe.ROW_KEEP) != 0) o.Append(@"\trkeep");
			if ((r.flags & ClsTe.ROW_CENTER) != 0) o.Append(@"\trqc");
			if ((r.flags & ClsTe.ROW_RIGHT) != 0) o.Append(@"\trqr");
			string[] side = { "l", "r", "t", "b" };
			// Cells are chained from FirstCell through NextCell; 0 ends the row.
			for (int c = r.FirstCell; c > 0; c = e.cell[c].NextCell)
			{
				StrCell cl = e.cell[c];
				if ((cl.flags & ClsTe.CELL_VALIGN_CENTER) != 0) o.Append(@"\clvertalc");
				if ((cl.flags & ClsTe.CELL_VALIGN_BOTTOM) != 0) o.Append(@"\clvertalb");
				if ((cl.flags & ClsTe.CELL_VMERGE_FIRST) != 0) o.Append(@"\clvmgf");
				if ((cl.flags & ClsTe.CELL_VMERGE) != 0) o.Append(@"\clvmrg");
				for (int k = 0; k < 4; k++)
				{
					// Sides with no width are skipped; k runs in the order l, r, t, b, matching
					// the side array.
					if (cl.BorderWidth[k] <= 0) continue;
					o.Append(@"\clbrdr").Append(side[k]).Append(@"\brdrs\brdrw").Append(cl.BorderWidth[k]);
					if (!IsSameColor(cl.BorderColor[k], CLR_AUTO)) o.Append(@"\brdrcf").Append(ColorNo(cl.BorderColor[k]));
				}
				if (!IsSameColor(cl.BackColor, CLR_WHITE)) o.Append(@"\clcbpat").Append(ColorNo(cl.BackColor));
				if (cl.shading > 0) o.Append(@"\clshdng").Append(cl.shading);
				// \cellx is the cell's right edge: x 0 and width 1440 give \cellx1440.
				o.Append(@"\cellx").Append(cl.x + cl.width);
			}
			o.Append("\r\n");
		}

		// A section's header and footer distances, title page and first page number.
		static string SectProps(StrSect s)
		{
			var b = new StringBuilder(@"\headery").Append(Twips(s.HdrMargin)).Append(@"\footery").Append(Twips(s.FtrMargin));
			// Section flag 1 is the title page.
			if ((s.flags & 1) != 0) b.Append(@"\titlepg");
			// Page numbering from 1 is RTF's default, so only another start is written, along with
			// \pgnrestart.
			if (s.FirstPageNo != 1) b.Append(@"\pgnstarts").Append(s.FirstPageNo).Append(@"\pgnrestart");
			return b.ToString();
		}

		/// <summary>
		/// Set while WriteSide has WriteBody write a group's lines, so the inner call writes them
		/// as plain lines and does not open the group again.
		/// </summary>
		bool InSide;	// writing the lines of a header, footer or text box

		// Writes a header or footer (from its opening marker line) or a shape (from its frame's first
		// line) as its group, and moves l to its last line; false for other lines.
		bool WriteSide(ref int l, int LastLine)
		{
			if (InSide) return false;
			StrLine ln = e.text[l];
			// All lines of a header or footer carry the same header/footer flags, and the group
			// runs as far as they stay the same.
			int hf = ln.flags & HF_LINE_FLAGS, fid = ln.fid, end = l;
			if (hf != 0)
			{
				while (end < LastLine && end + 1 < e.TotalLines && (e.text[end + 1].flags & HF_LINE_FLAGS) == hf) end++;
				int first = e.IsHdrMarkLine(l) ? l + 1 : l, last = end > l && e.IsHdrMarkLine(end) ? end - 1 : end;
				// The first-page flags are tested before PF_HDR because they are set together with
				// it.
				o.Append((hf & ClsTe.PF_FIRST_HDR) != 0 ? @"{\headerf " : (hf & ClsTe.PF_FIRST_FTR) != 0 ? @"{\footerf " : (hf & ClsTe.PF_HDR) != 0 ? @"{\header " : @"{\footer ");
				InSide = true;
				// An empty header or footer writes only its group.
				if (first <= last) WriteBody(first, 0, last, -1);
				InSide = false;
				o.Append("}\r\n");
				// l moves to the group's last line, so the loop's l++ goes on after the group.
				l = end;
				return true;
			}
			// Only a valid frame slot that is a shape is handled here; positioned paragraphs fall
			// through to WritePara.
			if (fid <= 0 || fid >= e.TotalParaFrames || !IsShape(e.ParaFrame[fid])) return false;
			while (end < LastLine && end + 1 < e.TotalLines && e.text[end + 1].fid == fid) end++;
			StrParaFrame pf = e.ParaFrame[fid];
			bool box = pf.ShapeType == CDraw.SHPTYPE_TEXT_BOX;
			// x is always written from the margin; y is from the page when the frame is absolute
			// and from the paragraph otherwise.
			o.Append(@"{\shp{\*\shpinst\shpleft").Append(pf.x).Append(@"\shptop").Append(pf.y).Append(@"\shpright").Append(pf.x + pf.width).Append(@"\shpbottom").Append(pf.y + pf.height)
				.Append(@"\shpbxmargin").Append((pf.flags & PFRAME_ABSOLUTE) != 0 ? @"\shpbypage" : @"\shpbypara").Append(@"\shpwr3\shpz").Append(pf.ZOrder);
			// A text box writes the shape it has as OrigShapeType, or the text-box type when it
			// has none.
			ShapeProp("shapeType", box ? (pf.OrigShapeType > 0 ? pf.OrigShapeType : CDraw.SHPTYPE_TEXT_BOX) : pf.ShapeType);
			ShapeProp("fFilled", pf.FillPattern > 0 ? 1 : 0);
			ShapeProp("fillColor", ToColorRef(pf.BackColor));
			ShapeProp("fLine", (pf.flags & 1024) != 0 ? 1 : 0);
			ShapeProp("lineColor", ToColorRef(pf.LineColor));
			// Twips times 635 gives EMUs: the default 15 twips gives 9525.
			ShapeProp("lineWidth", pf.LineWdth * 635);
			if ((pf.flags & 2048) != 0) ShapeProp("lineDashing", 2);
			if ((pf.flags2 & PFRAME2_FLIP_H) != 0) ShapeProp("fFlipH", 1);
			if ((pf.flags2 & PFRAME2_FLIP_V) != 0) ShapeProp("fFlipV", 1);
			// Only a text box writes its lines, inside \shptxt. A drawing object's single empty
			// line is passed over when l moves to end.
			if (box)
			{
				o.Append(@"{\shptxt ");
				InSide = true;
				WriteBody(l, 0, end, -1);
				InSide = false;
				o.Append('}');
			}
			o.Append("}}\r\n");
			l = end;
			return true;
		}

		// Text boxes and drawing objects are shapes; other frames are positioned paragraphs.
		static bool IsShape(StrParaFrame pf) { return pf != null && (pf.ShapeType == CDraw.SHPTYPE_TEXT_BOX || (pf.flags & 512) != 0); }

		void ShapeProp(string name, int val) { o.Append(@"{\sp{\sn ").Append(name).Append(@"}{\sv ").Append(val).Append("}}"); }

		// A positioned paragraph's frame: from the margin, from the page or its paragraph.
		string PosProps(int fid)
		{
			// Gives "" for a slot past the end or for a shape.
			if (fid >= e.TotalParaFrames || IsShape(e.ParaFrame[fid])) return "";
			StrParaFrame pf = e.ParaFrame[fid];
			var b = new StringBuilder(@"\phmrg\posx").Append(pf.x).Append((pf.flags & PFRAME_ABSOLUTE) != 0 ? @"\pvpg\posy" : @"\pvpara\posy").Append(pf.y);
			if (pf.width > 0) b.Append(@"\absw").Append(pf.width);
			// Height is written whenever it is non-zero, and width only when it is positive.
			if (pf.height != 0) b.Append(@"\absh").Append(pf.height);
			return b.ToString();
		}

		// Pictures are written as PNG data.
		void WritePicture(StrFont f)
		{
			if (f.pict == null) return;
			var ms = new MemoryStream();
			// The image is saved as PNG, and its bytes are written below as hex.
			f.pict.Save(ms, ImageFormat.Png);
			o.Append(@"{\pict\pngblip\picw").Append(f.pict.Width).Append(@"\pich").Append(f.pict.Height)
				.Append(@"\picwgoal").Append(f.PictWidth).Append(@"\pichgoal").Append(f.PictHeight).Append("\r\n");
			byte[] b = ms.ToArray();
			// A line break after every 64 bytes, which is 128 hex digits.
			for (int i = 0; i < b.Length; i++) { o.Append(b[i].ToString("x2")); if (i % 64 == 63) o.Append("\r\n"); }
			o.Append('}');
		}

		// Text with RTF's special characters escaped and other characters as \u.
		static string Escape(string s)
		{
			var b = new StringBuilder();
			foreach (char c in s)
			{
				if (c == '\\' || c == '{' || c == '}') b.Append('\\').Append(c);
				else if (c == '\t') b.Append(@"\tab ");
				else if (c == (char)15) b.Append(@"\line ");
				else if (c == (char)160) b.Append(@"\~");
				else if (c > 126 || c < 32) b.Append(@"\u").Append((int)(short)c).Append('?');
				else b.Append(c);
			}
			return b.ToString();
		}
	}
}
