/*
 * Implements HTML editing commands on a text control reached through tern, with document state
 * kept on e. Each paragraph's HTML role is packed into an auxiliary id and read and written
 * through the GetFlag and SetFlag helpers. Most paragraph commands follow one path: GetParaRange
 * expands the selection, TerGetParaInfo reads each selected line, the aux id and flags are
 * changed, SetParaSpace recomputes spacing, TerCreateParaId and TerSetParaId apply the result, and
 * UpdateLineFont re-fonts the text. HtsRtfToHtmlEx tags paragraphs from their formatting and then
 * calls HtsReformat, which writes the document out and reads it back. Form fields are appended to
 * e.InField by PreInsertField, and JumpLink routes clicked links, image maps and image inputs.
 */
namespace CalvoTia.HT
{
	using System;
	using System.Drawing.Imaging;
	using tc = CalvoTia.TE.tc;

	/// <summary>
	/// Command set bound to one Htn through the COp base. Every piece of state it touches lives on
	/// e or in the text control tern.
	/// </summary>
	internal class CEdit : COp
	{
		internal CEdit(Htn Htn) : base(Htn)	{}

		/// <summary>
		/// Resize handler. It copies the control's current window rectangle into the frame record,
		/// and only when frames exist does it recompute their sizes and move them. If GetTerFields
		/// fails, nothing changes.
		/// </summary>
		internal void EvResize(object sender, EventArgs ev)
		{
			tc.StrTerField f;

			if (tern.GetTerFields(out f))
			{
				e.frame.x = f.TerWinRect.X;
				e.frame.y = f.TerWinRect.Y;
				e.frame.width = f.TerWinRect.Width;
				e.frame.height = f.TerWinRect.Height;
				if (e.frame.TotalFrames > 0)
				{
					CalcFrameSizes(e.frame); //Calculate new frame sizes/positions
					ResizeFrames(e.frame);
				}
			}
		}

		/// <summary>
		/// Same as HtsRtfToHtmlEx with flags 0, so heading detection by font size stays on.
		/// </summary>
		public bool HtsRtfToHtml(string BasePictFile)
		{
			return HtsRtfToHtmlEx(BasePictFile, 0);
		}

		/// <summary>
		/// Walks the document one paragraph at a time. In each paragraph's aux id, but only where
		/// it is still 0, it stores the HTML role inferred from the formatting: a heading level
		/// from the average character size, a list type and level from bullets, and misc type 3 for
		/// some one-character paragraphs. Bit 1 of flags turns heading detection off. It then runs
		/// HtsReformat with e.InRtfToHtml raised. Returns true on every path shown.
		/// </summary>
		public bool HtsRtfToHtmlEx(string BasePictFile, int flags)
		{
			int totallines, i, j, k, l, tot = 0;
			int aux_id = 0, ParaAuxId = 0, ParaFlags = 0;
			int LeftIndent = 0, FirstIndent = 0, dummy = 0;
			int size = 0, HdrOption, CharCount, PrevFontId;
			float SumCharPtSize, CharPtSize = 0f, line_ptsize, base_ptsize;
			string facename = null;
			string text;
			int[] FontId;

			// The wait cursor is shown for the whole scan, and the saved cursor is put back before
			// HtsReformat runs.
			System.Windows.Forms.Cursor saveCursor = null;
			saveCursor = ((System.Windows.Forms.Control)tern).Cursor;
			((System.Windows.Forms.Control)tern).Cursor = System.Windows.Forms.Cursors.WaitCursor;

			tc.StrTerField f;
			tern.GetTerFields(out f);
			totallines = f.TotalLines;

			i = -1;
			e.PictCount = 0;
			// Font 0 supplies the document's base size. The division by 20 is an integer division,
			// so fractions drop: a size of 250 gives 12.
			tern.GetFontInfo2(0, ref facename, ref size, ref aux_id);
			base_ptsize = size / 20;

			while(true)
			{
				if(!GetParaRange(i + 1, out l, out i)) break;

				// Per-paragraph accumulators: the running sum of character sizes, the number of
				// counted characters, and the last font looked up. Keeping the last font means
				// GetFontInfo2 runs only when the font changes along the line.
				SumCharPtSize = 0f; CharCount = 0; PrevFontId = -1;
				HdrOption = 0;
				for (j = l; j <= i; j++)
				{
					tot = tern.TerGetLine(j, out text, out FontId);
					if (tot == 0) continue;
					if (tot == 1 && l == i) // special case
					{
						if (text[0] == '\u0014' || text[0] == '\u0016' || text[0] == '\f')
						{
							bool bullet_up = LineIsBullet(j+1);
							if(!bullet_up) // is bullet or break down, change to null
							{
								text = "\u000f" + text.Substring(1);
								tern.TerSetLine(j, text, FontId);
								if(j + 1 < totallines) tern.TerSetParaId(j,j,f.pfmt);
							}
							continue;
						} // if
					}

					for (k = 0; k < tot; k++)
					{
						// Control characters are skipped so they do not lower the average size.
						if (text[k] == '\u0015' || text[k] == '\u000f' || text[k] == '\u0013' || text[k] == '\u0012' ||
							text[k] == '\u0014' || text[k] == '\u0016' || text[k] == '\u0011' || text[k] == '\u0010' || text[k] == '\f')
						{
							continue;
						}
						if (FontId[k] != PrevFontId)
						{
							// A failed font lookup stops measuring the rest of this line only. A
							// character whose font aux id has bit 64 set is not counted and does
							// not update PrevFontId, so the next character in that font is looked
							// up again.
							if(!tern.GetFontInfo2(FontId[k],ref facename,ref size,ref aux_id)) // to find font size
								break;

							if(True(aux_id & 64)) continue;

							PrevFontId = FontId[k];
							CharPtSize = size / 20;
						}
						SumCharPtSize += CharPtSize;
						++CharCount;
					} // for (k = 0; k < tot; k++)
				} // for (j = l; j <= i; j++)

				// A paragraph with no counted characters takes the base size. Otherwise the
				// average is truncated to a whole number: sizes 12, 12 and 18 give 14.
				if (CharCount == 0) line_ptsize = base_ptsize;
				else line_ptsize = (int)(SumCharPtSize / CharCount);

				if (line_ptsize > base_ptsize && !True(flags & 1)) // not a heading
				{
					// The excess over the document base is moved onto the HTML base size
					// HtsFont[0].PointSize. The result is compared against HtsFont[1] through
					// HtsFont[7] in that order, and the first size it reaches wins. Example: base
					// 10, HTML base 12 and an average of 14 give 16. A value below all seven sizes
					// sets no heading.
					line_ptsize = line_ptsize + e.HtsFont[0].PointSize - base_ptsize; //points
					
					if(line_ptsize >= e.HtsFont[1].PointSize) SetFlagHdr(ref HdrOption,1);  // hdr 1
					else if(line_ptsize >= e.HtsFont[2].PointSize) SetFlagHdr(ref HdrOption,2);  // hdr 2
					else if(line_ptsize >= e.HtsFont[3].PointSize) SetFlagHdr(ref HdrOption,3);  // hdr 3
					else if(line_ptsize >= e.HtsFont[4].PointSize) SetFlagHdr(ref HdrOption,4);  // hdr 4
					else if(line_ptsize >= e.HtsFont[5].PointSize) SetFlagHdr(ref HdrOption,5);  // hdr 5
					else if(line_ptsize >= e.HtsFont[6].PointSize) SetFlagHdr(ref HdrOption,6);  // hdr 6
					else if(line_ptsize >= e.HtsFont[7].PointSize) SetFlagHdr(ref HdrOption,7);  // hdr 7
				}

				// The paragraph info read for its last line, i, stands for the whole paragraph.
				if (tern.TerGetParaInfo(i, ref LeftIndent, ref dummy, ref FirstIndent, ref dummy, ref dummy, ref ParaAuxId,
					ref dummy, ref dummy, ref dummy, ref dummy, ref dummy, ref ParaFlags))
				{
					if (True(ParaFlags & 0x8) && FirstIndent < 0) // Bullet Found.
					{
						bool IsUnordered = true;							// Unordered - True, Ordered - False
						// The bullet's hanging position picks the list level, one level per 720
						// units. LeftIndent 1800 with FirstIndent -360 gives 1440/720+1 = 3.
						// Results outside 1 to 7 are clamped.
						int x = LeftIndent + FirstIndent;
						int level = x / 720 + 1;

						if (level < 1) level = 1;       // max of 7 levels possible
						if (level > 7) level = 7;

						// Unordered bullets become list type 2 and ordered ones type 1. Bit 0x2000
						// is also set, as HtsSetListEx does when a paragraph's list type changes.
						tern.TerGetBulletInfo(0, i, ref IsUnordered, ref dummy, ref dummy, ref dummy, ref dummy);

						SetFlagListType(ref HdrOption, IsUnordered ? 2 : 1);
						SetFlagListLevel(ref HdrOption, level);
						HdrOption |= 0x2000;
					}

					// Misc type 3 is the value HtsInsertRule gives rule paragraphs. Here it is
					// chosen for a single-line, one-character paragraph whose ParaFlags have any
					// bit of 0x100F0. tot is the character count of that line from the loop above.
					if (True(ParaFlags & 0x100F0) && l == i && tot == 1) SetFlagMisc(ref HdrOption,3);
				}

				// An existing aux id is never overwritten, so paragraphs already tagged keep their
				// role. The tag covers lines l through i.
				if (ParaAuxId == 0) tern.TerSetParaAuxId(l, i, HdrOption);
			} // while(true)

			((System.Windows.Forms.Control)tern).Cursor = saveCursor;
			// The tagging is not reported as a user change. HtsReformat later restores the
			// modified flag from a snapshot it takes after this call.
			tern.TerSetModify(false);

			e.InRtfToHtml = true;
			e.HtsReformat();
			e.InRtfToHtml = false;

			return true;
		}

		/// <summary>
		/// Rebuilds the document in four steps: write it through e.HtsWrite to a temporary file,
		/// clear the window, then read the file back with e.HtsRead while bit 1 of e.HtsOpFlags is
		/// set. During the round trip DefBasePictFile is derived from the document name. FileName,
		/// DefBasePictFile, the modified state and IgnoreActiveWnd are set back afterwards. Any
		/// failing step returns false at once.
		/// </summary>
		public bool HtsReformat()
		{
			string temp_name;
			tc.StrTerField f;
			string d;
			bool OldIgnoreActive = e.IgnoreActiveWnd;
			int i;
			// IgnoreActiveWnd is held true across the write and read, then set back to the
			// caller's value at the end.
			e.IgnoreActiveWnd = true;
			tern.GetTerFields(out f);

			d = e.FileName;
			string temp_pictfile = e.DefBasePictFile;
			// An unnamed document borrows the control's document name as a base for picture file
			// names; FileName itself is reset to d at the end.
			if (e.FileName.Length == 0) tern.TerDocName(true, ref e.FileName);
			if (e.FileName.Length > 0)  // for the new name part
			{
				e.DefBasePictFile = e.FileName;
				// Scanning from the end, each '.' met before a slash or colon cuts the name there,
				// so "a.b.htm" becomes "a". i ends on the separator's index, or at -1 when there
				// is none.
				for (i = e.DefBasePictFile.Length - 1; i >= 0; i--)
				{
					if (IsSlash(e.DefBasePictFile[i]) || e.DefBasePictFile[i] == ':') break;
					if (e.DefBasePictFile[i] == '.') e.DefBasePictFile = e.DefBasePictFile.Substring(0,i);
				}
				// Keeps the path up to and including the first four characters of the last name
				// segment, then appends an underscore; a name like "C:\docs\report.htm" gives
				// "C:\docs\repo_". A segment shorter than four characters is kept whole.
				e.DefBasePictFile = e.DefBasePictFile.Substring(0,Math.Min(i + 5, e.DefBasePictFile.Length));
				e.DefBasePictFile += "_";
			} // if (e.FileName.Length>0)

			// HtsWrite returns the temporary file's name in temp_name, and HtsRead loads that
			// file.
			if (!e.HtsWrite(1, null, out temp_name, false)) return false;
			if (!e.HtsClearWindow()) return false;
			// Bit 1 of HtsOpFlags is set only for the HtsRead call and cleared right after it.
			e.HtsOpFlags |= 1;

			if (!e.HtsRead(1, null, temp_name, null)) return false;

			hc.ResetUintFlag(ref e.HtsOpFlags, 1);
			e.DefBasePictFile = temp_pictfile;
			// f was read before the round trip, so the document is marked modified again only if
			// it was modified before.
			if (f.modified) tern.TerSetModify(true);
			e.FileName = d;
			e.IgnoreActiveWnd = OldIgnoreActive;
			return true;
		}

		/// <summary>
		/// Scrolls to the hyperlink field for an anchor name. It first searches for the name in
		/// double quotes, then in single quotes, each time with "=name" as the second key, and
		/// resets line and offset before each try. Returns false when neither search finds it;
		/// otherwise it puts the found line at the top of the window.
		/// </summary>
		public bool HtsPositionName(string name)
		{
			int	line = 0, offset = 0;
			int	q;

			for (q = 0;q < 2; q++)
			{
				string temp, fullname,newtemp;
				if (q == 0) temp = new string('\"',1);
				else                  temp = new string('\'',1);

				fullname = temp + name + temp;
				newtemp = new string('=',1);
				newtemp += name;

				offset = line = 0;
				if (tern.TerFindHlinkField(fullname, newtemp, ref line, ref offset))
				{
					break;
				}
			} // for (q=0; q<2; ++q)

			// q reaches 2 only when both searches failed, because a hit breaks out with q at 0 or
			// 1.
			if (q == 2) return false;
			tern.TerPosLineAtTop(line, true);

			return true;
		}

		/// <summary>
		/// Computes a paragraph's space before and after from its aux id. Both stay 0 unless three
		/// things hold: the line has misc type 0, it has none of field flags 0x180, and the
		/// paragraph has no list type and a misc type other than 2 or 4. Headings get half the
		/// configured before-space added and half the after-space removed, so 100 and 100 become
		/// 150 and 50. Returns false, with both values 0, only when the line info cannot be read.
		/// </summary>
		internal bool SetParaSpace(int line, int ParaAuxId, out int SpaceBefore, out int SpaceAfter)
		{
			SpaceBefore = SpaceAfter = 0;
			int FieldFlags = 0, MiscType = 0, j = 0;

			if (!tern.TerGetLineInfo(line, ref j, ref MiscType, ref j, ref j, ref j, ref j,
									ref FieldFlags, ref j)) return false;

			if (MiscType == 0 && False(FieldFlags & 0x180))
			{
				int ListType = GetFlagListType(ParaAuxId);
				int HdrType = GetFlagHdr(ParaAuxId);
				int ParaType = GetFlagMisc(ParaAuxId);

				if (ListType == 0 && ParaType != 4 && ParaType != 2)
				{
					SpaceBefore = e.ParaSpaceBefore;
					if(HdrType > 0) SpaceBefore += e.ParaSpaceBefore/2;
					SpaceAfter = e.ParaSpaceAfter;
					if(HdrType > 0) SpaceAfter -= e.ParaSpaceAfter/2;
				}
			} // if (MiscType == 0 && ...

			return true;
		}

		/// <summary>
		/// Re-fonts one line after its paragraph type changed from PreAuxId to NewAuxId. Each aux
		/// id maps to an HtsFont index: heading levels 1 to 7 as they are, misc 1 to 9, misc 2 to
		/// 8, misc 4 to 12, anything else to 0. Each character then gets a font from RetrieveFont
		/// built from the new style. Picture and object characters are left unchanged. Always
		/// returns true.
		/// </summary>
		internal bool UpdateLineFont(int line, int PreAuxId, int NewAuxId)
		{
			int TotChars;
			string Text;
			int[] FontId;

			int l, k, t, LinkType, hdr, misc;
			int size, OldSize;
			System.Drawing.Color PreTextColor, PreBkColor, TextColor, BkColor;
			int PictAttrib, pictId, PrevFont;
			int dummy = 0;

			int PreAttrib = 0, NewAttrib = 0;
			bool NewSet;
			string facename = "";
			System.Drawing.Rectangle Rect;
			Rect = new System.Drawing.Rectangle();
			
			t = GetFlagListType(PreAuxId);
			// List type 5 with aux bit 0x4000, the bit HtsSetListEx sets for DtDd 1, adds
			// attribute 2 on top of the style.
			if (t == 5 && True(PreAuxId & 0x4000)) PreAttrib |= 2;

			LinkType = 0;

			hdr = GetFlagHdr(PreAuxId);
			if (hdr > 0) LinkType = hdr;
			else
			{
				misc = GetFlagMisc(PreAuxId);
				if (misc == 1) LinkType = 9;
				else if (misc == 2) LinkType = 8;
				else if (misc == 4) LinkType = 12;
			}

			// PreAttrib gathers the style bits the old paragraph type applied, so they can be
			// stripped from each character below.
			PreAttrib |= e.HtsFont[LinkType].style;

			t = GetFlagListType(NewAuxId);
			if (t == 5 && True(NewAuxId & 0x4000)) NewAttrib |= 2;

			LinkType = 0;

			hdr = GetFlagHdr(NewAuxId);
			if (hdr > 0) LinkType = hdr;
			else
			{
				misc = GetFlagMisc(NewAuxId);
				if (misc == 1) LinkType = 9;
				else if (misc == 2) LinkType = 8;
				else if (misc == 4) LinkType = 12;
				else if (NewAuxId == 0) LinkType = 0;
			}

			// For headings and index 12 the new font takes the style's own size and face: both
			// sizes are zeroed and no face name is passed to RetrieveFont.
			NewSet = (LinkType >= 1 && LinkType <= 7) || LinkType == 12; // headers and address set size and color
			
			NewAttrib |= e.HtsFont[LinkType].style; 

			TotChars = tern.TerGetLine(line, out Text, out FontId);

			PrevFont = 0;
			PictAttrib = 0;
			pictId = 0;
			PreTextColor = tc.CLR_BLACK;
			PreBkColor = tc.CLR_WHITE;
			OldSize = size = 0;

			for (k = 0; k < TotChars; k++)
			{
				// Font details are refreshed only when the font id changes, and always for the
				// first character.
				if (FontId[k] != PrevFont || k == 0)
				{
					tern.TerGetPictInfo(FontId[k], ref PictAttrib, ref Rect, ref dummy, ref pictId);
					tern.TerGetTextColor(FontId[k], ref PreTextColor, ref PreBkColor);
					tern.GetFontInfo(FontId[k], ref facename, ref size, ref dummy);

					OldSize = tern.TerGetFontAux1Id(FontId[k]);

					PrevFont = FontId[k];
				}

				if (True(PictAttrib & 0xc0)) continue;  // pict or obj

				l = 0;

				// A style color of black, or a background of white, counts as unset, so in that
				// case the character keeps its current color.
				if (!IsSameColor(e.HtsFont[LinkType].TextColor , tc.CLR_BLACK)) TextColor = e.HtsFont[LinkType].TextColor;
					else TextColor = PreTextColor;

				if (!IsSameColor(e.HtsFont[LinkType].TextBkColor,  tc.CLR_WHITE))
						BkColor = e.HtsFont[LinkType].TextBkColor;
					else BkColor = PreBkColor;

				// pictId picks the treatment. Values 20 to 39 get the link style and link color.
				// Values below 20, and 40 to 59, lose the old paragraph's style bits and those of
				// style index pictId (or pictId-40), then gain the new bits. Values of 60 and
				// above keep l at 0.
				if (pictId >= 20 && pictId < 40)
				{	//  link
					l = 0x4000 | e.LinkStyle;
					TextColor = e.LinkColor;
				}
				else if(pictId < 60)
				{	// link_txt
					int k2;
					if (pictId < 20) k2 = pictId; else k2 = pictId - 40;
					
					int style = PreAttrib | e.HtsFont[k2].style;

					l = PictAttrib;
					hc.ResetUintFlag(ref l, style);
					l |= NewAttrib;

					// Unless the new type sets its own size, the style index derived from pictId
					// is passed to RetrieveFont.
					if (!NewSet) LinkType = k2;
				}

				if (NewSet) OldSize = size = 0;
				// The fifth argument is false only for pictId below 20.
				FontId[k] = RetrieveFont(LinkType, l, TextColor, BkColor,
					(pictId < 20) ? false : true, OldSize, size, NewSet ? null : facename, e.DocWinCharSet, 0);
			} // for (k = 0; k < TotChars; k++)

			tern.TerSetLine(line,Text,FontId);

			return true;
		}
		
		/// <summary>
		/// Replaces the seven HTML font sizes shared through hc.FontSize, but only if each is
		/// strictly larger than the one before. For example, 8,10,12,14,18,24,36 is accepted, while
		/// 8,10,10,... returns false and leaves the table unchanged.
		/// </summary>
		public static bool HtsSetFontSizeTbl(int size1, int size2, int size3, int size4, int size5, int size6, int size7)
		{
			if (!(size1 < size2)) return false;
			else if (!(size2 < size3)) return false;
			else if (!(size3 < size4)) return false;
			else if (!(size4 < size5)) return false;
			else if (!(size5 < size6)) return false;
			else if (!(size6 < size7)) return false;
			
			hc.FontSize[0] = size1;
			hc.FontSize[1] = size2;
			hc.FontSize[2] = size3;
			hc.FontSize[3] = size4;
			hc.FontSize[4] = size5;
			hc.FontSize[5] = size6;
			hc.FontSize[6] = size7;
			return true;
		}

		/// <summary>
		/// Sets HTML font size 1 to 7 on the selection, or on the font at the cursor when nothing
		/// is selected. With relative set, size is an offset from -7 to 7 added to each character's
		/// size; otherwise it is the absolute size. A size of 0 or one outside -7..7 first opens
		/// the size dialog, seeded from HtsGetFontSize. Sizes are stored in the font's aux id,
		/// where values above 100 are absolute.
		/// </summary>
		public bool HtsSetFontSize(int size, bool relative, bool repaint)
		{
			int pictId = 0, l, j, k;
			string Text;
			int[] FontId = null;
			int PrevFont, NewFont;
			System.Drawing.Color TextColor= tc.CLR_BLACK, BkColor = tc.CLR_WHITE;
			int newattrib;
			int PictAttrib = 0;
			tc.StrTerField f;
			int	startrow, startcol;
			int	endrow, endcol;
			int stCol, endCol;
			int newfontsize, oldsize = 0;
			int ParaAuxId = 0, hdr, misc, curline;
			int FontFieldId = 0;
			string facename = "";
			string FontFieldCode = "";
			bool hilight;
			int t = 0;
			System.Drawing.Rectangle Rect;
			Rect = new System.Drawing.Rectangle();

			if (size == 0 || size < -7 || size > 7)
			{
				size = HtsGetFontSize(out relative);
				e.DlgInt1 = size;
				e.DlgInt2 = relative  ? 1 : 0 ;

				if (!CallDialogBox(new htsdlg_font_size(e)))
					return false;

				size = e.DlgInt1;
				relative = True(e.DlgInt2);
			}

			// After the dialog the size is clamped. Relative offsets go to -7..7, and 0 means no
			// change; absolute sizes go to 1..7 and are then moved above 100.
			if (size > 7) size = 7;

			if (relative == true)
			{
				if (size < -7) size = -7;
				if (size == 0) return true;
			}
			else // absolute mode.
			{
				if (size < 1) size = 1;
				size += 100;  // absolute sizes are stored above 100
			}

			tern.TerNormalizeBlock();

			if(!tern.GetTerFields(out f))return false;
			// Only no selection (type 0) or HilightType 2 is handled; any other type returns
			// false. A reversed selection is swapped so startrow is the top row.
			if (f.HilightType!=2 && f.HilightType!=0 ) return false;
			hilight = (f.HilightType == 0);
			if (hilight)
			{
				startrow = endrow = f.CurLine;
				startcol = endcol = f.CurCol;
			}
			else if (f.HilightEndRow >= f.HilightBegRow)
			{
				startrow = f.HilightBegRow;
				startcol = f.HilightBegCol;
				endrow   = f.HilightEndRow;
				endcol   = f.HilightEndCol;
			} 
			else
			{
				startrow = f.HilightEndRow;
				startcol = f.HilightEndCol;
				endrow   = f.HilightBegRow;
				endcol   = f.HilightBegCol;
			}

			// If the end column is the last character of its line, that character is included too.
			k = tern.TerGetLineParam(endrow, 3); // line length
			if(endcol+1 == k) endcol++;

			for (j = startrow; j <= endrow; j++)
			{
				// Lines whose paragraph info cannot be read are skipped. curline maps the
				// paragraph type to an HtsFont index the same way UpdateLineFont does.
				if (!tern.TerGetParaInfo(j, ref t, ref t, ref t, ref t, ref t, ref ParaAuxId, ref t, ref t, ref t, ref t, ref t, ref t)) continue;

				curline = 0;
				if ((hdr = GetFlagHdr(ParaAuxId)) > 0) curline = hdr;
				else if ((misc = GetFlagMisc(ParaAuxId)) > 0)
				{
					if (misc == 1) curline = 9;
					else if (misc == 2) curline = 8;
					else if (misc == 4) curline = 12;
				}

				k = tern.TerGetLine(j, out Text,  out FontId);

				if (j == startrow) stCol = startcol;
				else stCol = 0;
				
				if (j == endrow) endCol = endcol;
				else endCol = k;

				PrevFont = 0;

				l = stCol;
				// With no selection the body runs once. It works on the control's effective font
				// instead of a character's font, and always leaves through a break.
				while (l < endCol  || hilight == true)
				{
					if (FontId[l] != PrevFont || l == stCol || hilight == true)
					{
						int fi; //font info

						if (hilight) fi = tern.TerGetEffectiveFont();
						else fi = FontId[l];

						tern.TerGetPictInfo(fi, ref PictAttrib, ref Rect, ref t, ref pictId);
						tern.TerGetTextColor(fi, ref TextColor, ref BkColor);
						tern.GetFontInfo(fi, ref facename, ref t, ref t);

						oldsize = tern.TerGetFontAux1Id(fi);

						FontFieldId = tern.TerGetFontFieldId(fi);
						tern.TerGetFontFieldCode(fi, ref FontFieldCode);

						PrevFont = fi;
					}

					if (True(PictAttrib & 0xc0))
					{ // pict or obj
						if (hilight) break;
					}
					else
					{
						newfontsize = oldsize;

						// Relative example: a stored 103 (absolute 3) plus 2 gives 105. A stored
						// value of 100 or less counts as the base size, so BaseFontSize 3 with -5
						// gives -2, which is clamped to 1 and stored as 101.
						if (relative == true)
						{
							if (newfontsize > 100) // absolute size
							{
								newfontsize -= 100;
								newfontsize += size;
							}
							else newfontsize = e.BaseFontSize + size;  // base font, add this size

							if (newfontsize < 1) newfontsize = 1;
							if (newfontsize > 7) newfontsize = 7;
							newfontsize += 100;  // absolute sizes are stored above 100
						}
						else // absolute mode, set it to this size
						{
							newfontsize = size;
						}

						newattrib = 0;
						// Link characters get the link style. Other text below pictId 60 keeps its
						// attributes minus the style bits of its index.
						if (pictId >= 20 && pictId < 40)
						{					//  link
							newattrib = 0x4000 | e.LinkStyle;
						}
						else if (pictId < 60 )
						{						//  link_txt
							int t2; 
							int style;      
							if(pictId < 20) t2 = pictId;
							else t2 = pictId - 40;
							style = e.HtsFont[t2].style;

							newattrib = PictAttrib;
							hc.ResetUintFlag(ref newattrib, style);
						}

						NewFont = RetrieveFont(curline, newattrib, TextColor, BkColor, (pictId < 20) ? false : true,
							newfontsize, 0f, facename, e.DocWinCharSet, 0);

						// Characters that belong to a field get a field-specific version of the
						// new font.
						if (FontFieldId > 0) NewFont = tern.TerGetFieldFont(NewFont, FontFieldId, FontFieldCode);

						if (hilight)
						{
							tern.TerSetEffectiveFont(NewFont);
							break;
						}

						FontId[l] = NewFont;
					} // if (True(PictAttrib & 0xc0))

					l++;
				} // while (l < endCol || hilight)

				tern.TerSetLine(j, Text, FontId);
			} // for (j=startrow; j <= endrow; ++j)

			// Repainting is skipped when only the effective font changed.
			if (repaint && hilight == false) tern.TerRepaint(false);

			return true;
		}

		/// <summary>
		/// Reads the size stored in the effective font's aux id. Above 100 gives the absolute size
		/// minus 100, with relative false. 0 gives absolute 3. Any other value is returned as a
		/// relative offset, with relative true and a floor of -7. Every result is capped at 7, so
		/// 105 gives 5 and -9 gives -7.
		/// </summary>
		public int HtsGetFontSize(out bool relative)
		{
			int aux_id;
			int FontId = tern.TerGetEffectiveFont();
			aux_id = tern.TerGetFontAux1Id(FontId);

			relative = false;

			if (aux_id > 100) aux_id -= 100;
			else
			{
				if (aux_id == 0) aux_id = 3;
				else
				{
					relative = true;
					if (aux_id < -7) aux_id = -7;
				}
			}

			if (aux_id > 7) aux_id = 7;
			return aux_id;
		}

		/// <summary>
		/// Changes the default text color only when it differs from the current one, and records
		/// that a text color was set.
		/// </summary>
		public bool HtsSetNewTextColor(System.Drawing.Color color)
		{
			if (!IsSameColor(color, e.CurTextColor))
			{
				tern.TerSetDefTextColor(color, true);
				e.CurTextColor = color;
				e.TextColorSet = true;
			}
			return true;
		}

		/// <summary>
		/// Sets the window background color, or with set false resets it to the default text
		/// background. The page is recolored and invalidated only on a real change. BkColorSet ends
		/// true only when the color differs from the default.
		/// </summary>
		public bool HtsSetNewBkColor(System.Drawing.Color color, bool set)
		{
			if (set) e.NewWinBkColor = color;
			else     e.NewWinBkColor = e.TextDefBkColor;

			if (!IsSameColor(e.NewWinBkColor, e.CurWinBkColor))
			{
				e.CurWinBkColor = e.NewWinBkColor;
				tern.TerSetPageBkColor(e.CurWinBkColor);
				((System.Windows.Forms.Control)tern).Invalidate();
			}

			e.BkColorSet = (e.CurWinBkColor == e.TextDefBkColor) ? false : true;
			return true;
		}

		/// <summary>
		/// Sets the base name that SetPictFileName uses when it is given no base of its own.
		/// </summary>
		public bool HtsSetPictFileBase(string name)
		{
			e.DefBasePictFile = name;
			return true;
		}

		/// <summary>
		/// A non-empty file is inserted as a picture and made the background, but only if
		/// InsertHtmlPict returns a positive id; a failing file changes nothing. Otherwise the
		/// background picture is removed.
		/// </summary>
		public bool HtsSetBkPict(string PictFile)
		{
			if (True(PictFile) && PictFile.Length > 0)
			{
				int PictId = InsertHtmlPict(PictFile,0);

				if (PictId > 0)
				{
					tern.TerSetBkPictId(PictId, 2, true);
					e.BkndPictFile = PictFile;
				}
			}
			else
			{
				tern.TerSetBkPictId(0,2, true);
				e.BkndPictFile = "";
			}

			return true;
		}

		/// <summary>
		/// Inserts a picture at the cursor and returns its picture id. It returns 0 when the cursor
		/// line or font refuses it, the picture is invalid, or the dialog is cancelled. A null or
		/// empty file opens the picture dialog, which reopens after each invalid picture; a given
		/// file that fails reports an error instead. IsMap and IsInput set the picture's number
		/// that JumpLink reads back: 1 for an image map, 2 plus the field index for an image input.
		/// </summary>
		public int HtsInsertPicture(string file, int align, bool IsMap, bool IsInput, bool repaint)
		{
			int style = 0, x = 0, n = 0, align2, BasePictId = 0;
			tc.StrTerField f;
			int	Line, FontId, FieldFlags = 0;
			int Attrib;
			string FaceName = null;
			string PictFile;
			hc.ClsField Inp;
			hc.ClsHtml h = null;
			hc.ClsHtmlGroup group = null;

			if(IsInput && !CanInsertField(true)) return 0; // only in a form

			if(!tern.GetTerFields(out f)) return 0;

			Line = f.CurLine;
			if(!tern.TerGetLineInfo(Line, ref x, ref x, ref x,
				ref x, ref x, ref x, ref FieldFlags, ref x)) return 0;
			// Lines with field flag 0x100 refuse insertion; the same check guards links and form
			// fields.
			if(True(FieldFlags & 0x100))return 0;

			FontId = f.font[f.CurCol];
			tern.GetFontInfo(FontId, ref FaceName, ref x, ref style);

			// A cursor font whose style has bit 0x40 refuses insertion with a beep.
			if(True(style & 0x40))
			{
				MessageBeep(0);
				return 0;
			}

			e.DlgString1 = "";
			if(True(file) && file.Length == 0) file = null; // change to null if empty

			while (true)
			{
				if(file==null) // prompt for the picture file
				{
					e.DlgInt3 = IsInput ? 1 : 0;
					if(!CallDialogBox(new htsdlg_picture(e))) return 0;
					PictFile = e.DlgString1;
					IsMap = True(e.DlgInt1);
					align = e.DlgInt2;
				}
				else
				{
					PictFile = file;
					// A given file accepts align 1 to 4; anything else becomes 0. InsertHtmlPict
					// only receives 1, 2 or 0. Aligns 3 and 4 are applied after insertion as
					// floating frames on side 1 or 2.
					if(!(align == 1 || align == 2 || align == 3 || align == 4)) align = 0; // default align
				}

				align2 = align;
				if(align2 != 2 && align2 != 1) align2 = 0;

				if (0 == (BasePictId=InsertHtmlPict(PictFile, align2)))
				{
					if(file==null)
					{	
						continue;
					}
					else
					{
						PrintError("Invalid Picture File",12);
						return 0;
					}
				}
				break;
			} // while (true)

			tern.TerPictLinkName(BasePictId, false, ref PictFile);
			Attrib = 0x80;
			// Attribute 0x80 is always set. 0x4000 is added for image inputs, when the cursor font
			// style has it, or when the preceding character's style has bit 0x40.
			if (True(style & 0x4000) || IsInput) Attrib |=0x4000;
			else
			{
				if (f.CurCol > 0)
				{
					int font_id2 = f.font[f.CurCol - 1];
					tern.GetFontInfo(font_id2, ref FaceName, ref x, ref n);
					if(True(n & 0x40)) Attrib |= 0x4000;
				}
			}

			if(IsInput)
			{
				// PreInsertField appends a new field to e.InField and increments TotalFields, so
				// TotalFields-1 is the new field's index and n becomes 2 plus that index.
				if(!PreInsertField(out h,out group,out Inp )) return 0;

				Inp.type = 8; // image
			}

			n=0;
			if(IsMap) n = 1;
			if(IsInput) n = 2+(e.TotalFields-1);

			tern.TerSetPictInfo(BasePictId, Attrib, align, n);
			if (align == 3 || align == 4) // frame is floating
			{
				int align_ = (align == 3)? 1 : 2;
				tern.TerSetPictFrame(BasePictId, align_, false);
			}

			tern.TerInsertObjectId(BasePictId, repaint);

			return BasePictId;
		}

		/// <summary>
		/// Gives a picture a file name and saves it there. Unless e.HtsFlags2 bit 0x20000000 is
		/// set, a picture that already has a link name keeps it and nothing is saved. The name is
		/// the base minus its extension, an underscore, then the running e.PictCount: base
		/// "C:\web\page.htm" with count 3 gives "C:\web\page_3" plus an extension. Returns false
		/// only when the existing name cannot be read.
		/// </summary>
		internal bool SetPictFileName(int pict, string BasePictFile)
		{
			string current_name = "";

			if(False(e.HtsFlags2 & 0x20000000))
			{
				if(!tern.TerPictLinkName(pict, true, ref current_name)) return false;
				if(current_name.Length > 0) return true;
			}

			e.PictCount++;
			// e.DefBasePictFile is used as is, with no underscore added; HtsReformat builds it
			// already ending in one.
			if(BasePictFile == null || BasePictFile.Length == 0) current_name = e.DefBasePictFile;
				else
				{
					current_name = BasePictFile;
					for(int i = current_name.Length-1; i >= 0; i--)
					{
						if(IsSlash(current_name[i]) || current_name[i] == ':') break;
						if(current_name[i] == '.') current_name = current_name.Substring(0,i);
					}

					current_name += "_";
				}		
			current_name += e.PictCount.ToString();

			// Flags choose the format, tested in this order: EMF, BMP, JPEG. By default JPEG is
			// tried through TerSavePict2, and PNG is written when that returns false.
			if(True(e.HtsFlags & 0x200))
			{
				current_name += ".EMF";
				tern.TerSavePict(pict, current_name, ImageFormat.Emf);
			}
			else if(True(e.HtsFlags2 & 0x800))
			{
				current_name += ".BMP";
				tern.TerSavePict(pict, current_name, ImageFormat.Bmp);
			}
			else if(True(e.HtsFlags2 & 0x100000))
			{
				current_name += ".JPG";
				tern.TerSavePict(pict, current_name, ImageFormat.Jpeg);
			}
			else
			{
				string tempname = current_name;

				current_name = tempname + ".JPG";
				if(!tern.TerSavePict2(pict, current_name, ImageFormat.Jpeg, true))
				{
					current_name = tempname + ".PNG";
					tern.TerSavePict(pict, current_name, ImageFormat.Png);
				}
			}

			// The chosen file name is stored as the picture's link name.
			tern.TerPictLinkName(pict, false, ref current_name);

			return true;
		}

		/// <summary>
		/// Inserts a full-width, left-aligned solid rule. The cursor line must have field flag 4.
		/// The current paragraph format is copied and turned into misc type 3 with no heading or
		/// list, and a line break carrying the new paragraph id is inserted at column 0 of the
		/// cursor line.
		/// </summary>
		public bool HtsInsertRule(bool repaint)
		{
			int ParaAuxId = 0, dl = 0, tn = 0, h;
			tc.StrTerField f;
			
			int	line, x = 0, y = 0, z = 0, w = 0, v = 0, FieldFlags = 0, vv = 0, ww = 0, ii = 0, jj = 0, d = 0;

			if (!tern.GetTerFields(out f)) return false;
			line = f.CurLine;
			if (!tern.TerGetLineInfo(line, ref d, ref d, ref d, ref d, ref d, ref d, ref FieldFlags, ref d)) return false;
			if (False(FieldFlags & 4)) return false;

			if(!tern.TerGetParaInfo(line, ref x, ref y, ref z, ref v,
					ref w, ref ParaAuxId, ref vv, ref dl, ref ww, ref ii, ref jj, ref tn)) return false;

			SetFlagHdr(ref ParaAuxId,0);
			SetFlagListType(ref ParaAuxId,0);
			SetFlagListLevel(ref ParaAuxId,0);
			SetFlagMisc(ref ParaAuxId,3);

			// In TerGetParaInfo's order, x, y and z are the left, right and first indents, vv the
			// shading, dl the second paragraph flags, ww, ii and jj the space before, after and
			// between, and tn the paragraph flags. Bit 0x10 of dl is the one the header code calls
			// keep with next.
			dl = hc.ResetUintFlag(ref dl, 0x10);

			// SetRuleParam with width 100, thickness 0 and left alignment fills in indents,
			// spacing, shading and flags. SetParaSpace then overwrites the space before and after.
			SetRuleParam(100,0,1024,ref x,ref y,ref z,ref ww,ref ii,ref jj,ref vv,ref tn);
			SetParaSpace(line, ParaAuxId, out ww, out ii);
			h = tern.TerCreateParaId(-1,true,x,y,z,v,w,ParaAuxId,vv,dl,ww,ii,jj,tn);

			tern.SetTerCursorPos(line,0,false);
			tern.TerInsertText("\r\n",0,h,repaint);
			return true;
		}

		/// <summary>
		/// Changes the rule paragraph at the cursor; the line must have field flag 0x100. A width
		/// or thickness of 0 or less opens the rule dialog, seeded from the current paragraph.
		/// Afterwards width is clamped to 1..100 percent and thickness to 0..50, and an align value
		/// without bits 0x3 becomes left (1024). Then the paragraph is rebuilt through
		/// SetRuleParam.
		/// </summary>
		public bool HtsEditRule(int width, int thickness, int align, bool repaint)
		{
			int ParaAuxId = 0, dl = 0, tn = 0, h, l;
			tc.StrTerField f;
			
			int	line, x = 0, y = 0, z = 0, w = 0, v = 0, FieldFlags = 0, vv = 0, ww = 0, ii = 0, jj = 0, d = 0;

			if (!tern.GetTerFields(out f)) return false;
			line = f.CurLine;
			if (!tern.TerGetLineInfo(line, ref d, ref d,
										 ref d,ref d,ref d,ref d,
										 ref FieldFlags, ref d)) return false;

			if (False(FieldFlags & 0x100)) return false;

			if(!tern.TerGetParaInfo(line, ref x, ref y, ref z, ref v,
									ref w, ref ParaAuxId, ref vv, ref dl, ref ww, ref ii, ref jj, ref tn)) return false;

			if(width <=0 || thickness <= 0)
			{
				// A rule whose flags contain 0x10, as SetRuleParam's solid branch sets, reads back
				// as thickness 0. Otherwise the thickness comes from the negative line spacing,
				// with a minimum of 1.
				if(True(tn & 0x10)) thickness = 0;
				else
				{
					thickness = (int)TwipsToPoints(-jj);
					if (thickness < 1) thickness = 1;
				}

				if (x > 0 || y > 0)
				{
					l = f.TerWinRect.Width;
					// Width is the share of the window left after both indents. A window 800 wide
					// with indents converting to 200 pixels gives (800-200)*100/800 = 75 percent.
					width = l-TwipsToScrX(x+y);
					width = MulDiv(width, 100, l);
					if(width<0) width=0;
					if(width>100) width=100;
				}
				else
					width = 100;    // full width rule by default.

				// Both indents set means centred (1), a left indent only means right aligned (2),
				// and anything else means left aligned (1024). These are the cases SetRuleParam
				// handles.
				align = 1024;
				if (x > 0)
				{
					if (y > 0) align = 1;
					else if (y == 0) align = 2;
				}

				e.DlgInt1 = width; e.DlgInt2 = thickness; e.DlgInt3 = align;

				if (!CallDialogBox(new htsdlg_rule(e))) return false;

				width = e.DlgInt1;
				thickness = e.DlgInt2;
				align = e.DlgInt3;
			}

			if(thickness < 0) thickness = 0;
			if(thickness > 50) thickness = 50;

			if(width < 1) width = 1;
			if(width > 100) width = 100;

			if (False(align & 0x3)) align = 1024;

	        SetRuleParam(width, -thickness, align, ref x,ref y,ref z,ref ww, ref ii, ref jj, ref vv,ref tn);
			SetParaSpace(line, ParaAuxId, out ww, out ii);

			h = tern.TerCreateParaId(-1,true,x,y,z,v,w,ParaAuxId,vv,dl,ww,ii,jj,tn);
			tern.TerSetParaId(-1,-1,h);
			if(repaint) tern.TerRepaint(false);
		
			return true;
		}

		/// <summary>
		/// Computes the paragraph settings that draw a horizontal rule. A negative thickness is
		/// taken as points and converted; a result up to 25 gives a solid rule with fixed spacing,
		/// and a larger one a dark shaded band whose height is the negative line spacing. A
		/// non-negative width is a percentage of the window split equally into left and right
		/// indents. Alignment 1024 then moves all indent to the right and 2 moves it to the left.
		/// Always returns true.
		/// </summary>
		internal bool SetRuleParam(int width, int thickness, int align,
									ref int LeftIndent, ref int RightIndent,
									ref int FirstIndent, ref int SpaceBefore,
									ref int SpaceAfter, ref int SpaceBetween,
									ref int shading, ref int ParaFlags)
		{
			int w;
			
			if(thickness < 0) thickness = PointsToTwips(-thickness);
			if(thickness <= 25)
			{
				shading = 0;        		// solid
				ParaFlags = 0x210;
				SpaceBefore = 0;
				SpaceBetween = -20;  		// lower line spacing to 1 point.
				SpaceAfter = 150;
			}
			else    // 25-50 shading
			{
				shading = 8000;				// shading, dark
				ParaFlags = 0x20;
				SpaceBefore = 0;
				SpaceBetween = -thickness;
				SpaceAfter = 0;
			}

			tc.StrTerField f;
			tern.GetTerFields(out f);

	        if(width >= 0)                       // percentage, positive
	        {
				if(width > 100) width = 100;
				// Width 60 in a 1000-pixel window leaves 400 pixels, so each indent is
				// ScrToTwipsX(200). Left alignment then gives a left indent of 0 and a right
				// indent of twice that.
				w = MulDiv(f.TerWinRect.Width, 100-width, 100);

				RightIndent = LeftIndent = ScrToTwipsX(w/2);
				FirstIndent = 0;            // no indent of first line
			}
			else    //  negative, in pixels.
			{
			    // A negative width is an absolute width, compared directly with the window width
			    // converted by ScrToTwipsX and capped at it.
			    width = -width;
				int l = ScrToTwipsX(f.TerWinRect.Width);
				if (width > l) width = l;
				RightIndent = LeftIndent = (l-width)/2;
     	        FirstIndent = 0;            // no indent of first line
			}

			if(align == 1024)                // left aligned
			{
				RightIndent = RightIndent + LeftIndent;
				LeftIndent = 0;
			}
			else if(align == 2)          // right aligned
			{
				LeftIndent = LeftIndent + RightIndent;
				RightIndent = 0;
			}

			return true;
		}

		/// <summary>
		/// Inserts a hyperlink at the cursor. It is shown as text, or as a picture when the text is
		/// empty. With neither text nor picture given, the link dialog supplies text, picture, href
		/// and name, and reopens after an invalid picture. Returns false if TerInsertHyperlink
		/// returns a negative id, the line has field flag 0x100, or the cursor font has attribute
		/// bits 0x4040 or field id 14.
		/// </summary>
		public bool HtsInsertLink(string LinkText, string LinkPict, string LinkHref, string LinkName,
				bool IsMap, bool repaint)
		{
			int x = 0, FieldFlags = 0, FontId;
			tc.StrTerField f;
			int	line;
			int	PictMap = 0, pictId = 0;
			int	att = 0;
			string	parms;
			string text = "", pict = null, href = "", name = "";
			System.Drawing.Color TextColor = new System.Drawing.Color(), BkColor = new System.Drawing.Color();
			System.Drawing.Rectangle Rect;
			bool IsDefault = true;
			bool IntOpt = false;
			bool FormDefined = false;
			Rect = new System.Drawing.Rectangle();

			if (!tern.GetTerFields(out f)) return false;
			line = f.CurLine;
			if (!tern.TerGetLineInfo(line, ref x, ref x,
				ref x, ref x, ref x, ref x,
				ref FieldFlags, ref x)) return false;
			if (True(FieldFlags & 0x100)) return false;

			FontId = tern.TerGetEffectiveFont();  // font holding the picture if any
			tern.TerGetPictInfo(FontId, ref att, ref Rect, ref x, ref pictId);

			if (True(att & 0x4040) || tern.TerGetFontFieldId(FontId) == 14)
			{
				MessageBeep(0);
				return false;
			}

			tern.TerGetTextColor(FontId, ref TextColor, ref BkColor);
			if(True(LinkText) && LinkText.Length == 0) LinkText = null;
			if(True(LinkPict) && LinkPict.Length == 0) LinkPict = null;
			if(False(LinkText) && False(LinkPict))// default prompt box?
				IntOpt = true;    // prompt for text and picture.

			e.DlgString4 = e.DlgString3 = e.DlgString2 = e.DlgString1 = "";

			while (true)
			{
				if (IntOpt==true)
				{
					if(!CallDialogBox(new htsdlg_link(e))) return false;

					IsMap = True(e.DlgInt1);
					text = e.DlgString1;
					pict = e.DlgString2;
					href = e.DlgString3;
					name = e.DlgString4;
				}
				else
				{
					if(True(LinkText)) text = LinkText;
					if(True(LinkPict)) pict = LinkPict;
					if(True(LinkHref)) href = LinkHref;
					if(True(LinkName)) name = LinkName;
				} //else

				// Text wins over a picture: a picture is inserted only when the text is empty.
				if (text.Length > 0) IsDefault = true;
				else IsDefault = false;

				if (!IsDefault)
				{
					if (0 == (PictMap=InsertHtmlPict(pict, 0)))
					{
						if (IntOpt==true)
						{
							continue;
						}
						else
						{
							PrintError("Invalid Picture File",12);
							return false;
						}
					}
					tern.TerPictLinkName(PictMap, false, ref pict);
				}
				break;
			} //while

			// href "a.htm" with name "x" gives href="a.htm" name="x"; an empty part is left out.
			parms = "";
			if (href.Length > 0)
			{
				parms += "href=";
				parms += '\"';
				parms += href;
				parms += '\"';
				FormDefined = true;
			}

			if (name.Length > 0)
			{
				if (FormDefined)  parms += ' ';
				parms += "name=";
				parms += '\"';
				parms += name;
				parms += '\"';
			}

			FontId = tern.TerInsertHyperlink(text, parms, PictMap, repaint);
			if (FontId < 0) return false;

			return true;
		}

		public bool HtsUpdateLink(string LinkHref, string LinkName, bool repaint)
		{
			return HtsUpdateLinkEx(LinkHref, LinkName, null, repaint);
		}

		/// <summary>
		/// Changes the href, name and target of the link at the cursor, and fails at once unless
		/// TerGetHypertextEx finds one. Empty arguments count as missing. When all three are
		/// missing, the link data dialog opens, seeded from the image map rectangle or the current
		/// link attributes. Image map links are updated with TerSetMapRectInfo and return true.
		/// Other links get a new attribute string in e.TempString, and the method returns what
		/// TerUpdateHyperlinkCode returns.
		/// </summary>
		public bool HtsUpdateLinkEx(string LinkHref, string LinkName, string LinkTarget, bool repaint)
		{
			int FontId, att = 0, pictId = 0;
            int t = 0, MapId;
			System.Drawing.Color TextColor = new System.Drawing.Color(), BkColor = new System.Drawing.Color();
			string param = null;
			bool FormDefined = false, IntOpt = false;
			string	code, name, target;

			System.Drawing.Rectangle Rect;
			Rect = new System.Drawing.Rectangle();

			if (!tern.TerGetHypertextEx(ref param, ref param, false)) return false;

		    tc.StrTerField f;
			if (!tern.GetTerFields(out f)) return false;
			
			FontId = f.font[f.CurCol];
			tern.TerGetPictInfo(FontId, ref att, ref Rect, ref t, ref pictId);
			MapId = tern.TerGetPictMapId(FontId);
			tern.TerGetTextColor(FontId, ref TextColor, ref BkColor);

			if (True(LinkHref) && LinkHref.Length == 0) LinkHref = null;
			if (True(LinkName) && LinkName.Length == 0) LinkName = null;
			if (True(LinkTarget) && LinkTarget.Length == 0) LinkTarget = null;

			if (False(LinkHref) && False(LinkName) && False(LinkTarget)) IntOpt = true; // default prompt box?

			target = name = code = "";
			e.DlgString3 = e.DlgString4 = "";

			// The body always reaches the break, so it runs once.
			while (true)
			{
				if (IntOpt)
				{
					if (MapId > 0) tern.TerGetImageMapRectInfo(MapId, -1, ref e.DlgString4 , ref e.DlgString3,
							ref e.DlgString5, ref t, ref t, ref t, ref t);
					else
						HtsGetLinkDataEx(out e.DlgString3 , out e.DlgString4, out e.DlgString5);

					if (!CallDialogBox(new htsdlg_link_data(e))) return false;

					code = e.DlgString3;
					name = e.DlgString4;
					target = e.DlgString5;

				} // if IntOpt...
				else
				{
					// Missing arguments keep the empty strings set above, so those attributes are
					// left out of the rebuilt string.
					if (True(LinkHref))    code = LinkHref;
					if (True(LinkName))     name     = LinkName;
					if (True(LinkTarget))   target   = LinkTarget;
				}
				break;
			} // while (true)

			if (MapId > 0)
			{
				tern.TerSetMapRectInfo(MapId, -1, name, code, target);
				FormDefined = true;
			}
			else
			{
				e.TempString = "";

				if (code.Length > 0)
				{
					e.TempString += "href=";
					e.TempString += '\"';
					e.TempString += code;
					e.TempString += '\"';
					FormDefined = true;
				} // if (code.Length > 0)

				if (name.Length > 0)
				{
					if (FormDefined) e.TempString += ' ';
					e.TempString += "name=";
					e.TempString += '\"';
					e.TempString += name;
					e.TempString += '\"';
					FormDefined = true;
				} // if (name.Length > 0)

				if (target.Length > 0)
				{
					if (FormDefined) e.TempString += ' ';
					e.TempString += "target=";
					e.TempString += '\"';
					e.TempString += target;
					e.TempString += '\"';
				} // if (target.Length > 0)

				FormDefined = tern.TerUpdateHyperlinkCode(e.TempString);
			} // else

			return FormDefined;
		}

		public bool HtsGetLinkData(out string LinkHref, out string LinkName)
		{
			string tempTarget;
			return HtsGetLinkDataEx(out LinkHref, out LinkName, out tempTarget);
		}

		/// <summary>
		/// Reads HREF, NAME and TARGET from the attribute string of the link at the cursor. When no
		/// link is found, all three stay empty and false is returned.
		/// </summary>
		public bool HtsGetLinkDataEx(out string LinkHref, out string LinkName, out string LinkTarget)
		{
			string param = null, link = null;
			LinkName = LinkTarget = LinkHref = "";

			if(!tern.TerGetHypertextEx(ref link, ref param, false)) return false;

			ExtractHtmlAttrib(param, "HREF", out LinkHref);
			ExtractHtmlAttrib(param, "NAME", out LinkName);
			ExtractHtmlAttrib(param, "TARGET", out LinkTarget);

			return true;
		}

		/// <summary>
		/// Handles a click on a hyperlink. link.code is replaced by its HREF value, and the target
		/// attribute is read, falling back to e.DefTarget when it is empty. Both pass through
		/// XlateHexChars unless e.HtsFlags bit 0x400000 is set, and then go to JumpLink. The raw
		/// code stays in e.TempString while its attributes are read.
		/// </summary>
		internal void EvHypertext(object Sender, ref tc.StrHyperlink link)
		{
			string target;

			e.TempString = link.code;
			if(!ExtractHtmlAttrib( e.TempString,"HREF",out link.code)) if(link.code.Length > 0) return;

			if(!ExtractHtmlAttrib( e.TempString,"target",out target)) target = "";
			if(target.Length == 0)target = e.DefTarget;

			if(False(e.HtsFlags & 0x400000))
			{
				XlateHexChars(ref link.code);
				XlateHexChars(ref target);
			}

			JumpLink(link.code,target);
		}

		/// <summary>
		/// Follows a link code. A '#' at the start, or after a path naming the current file, makes
		/// an in-document jump. In read-only mode that fires FireInternalLink and scrolls to the
		/// anchor after the '#'; in edit mode it fires FireLinkInfo. A code equal to the current
		/// file name does nothing. A click on an image map or an image input adds coordinates or
		/// submits the form. Other links are prefixed with e.LinkBase and reported through the top
		/// window.
		/// </summary>
		internal bool JumpLink(string code, string target)
		{
			tc.StrTerField f;
			int line, col, font_id, pict_id = 0;
			string text = "";
			string buffer;
			int[] FontArray;
			int j, p1, code_fmt = 0;
			bool read_only;
			int event_id = 0;
			System.Drawing.Rectangle wri_win;
			wri_win = new System.Drawing.Rectangle();

			read_only = tern.TerGetReadOnly();
			int cnt = code.Length;
			p1 = -1;

			// p1 is the index of the first '#', or -1. "page.htm#top" gives 8 and "#top" gives 0.
			for (j = 0; j < cnt; j++) if (code[j] == '#') break;

			if (j < cnt)  p1 = j;

			bool same_file = false;

			if (p1 == 0) same_file = true;
			else if (p1 > 0)
			{
				string code2 = code.Substring(0,p1);
				if (IsSameFile(e.FileName, code2)) same_file = true;
			}

			if (same_file)
			{
				if (read_only == true)
				{
					e.FireInternalLink(code);

					string temp = code.Substring(p1+1);

					return HtsPositionName(temp);  
				}
				else
				{
					e.FireLinkInfo(code);
				}
				return true;
			}

			if(string.Compare(e.FileName, code,true) == 0 && e.FileName.Length > 0) return true;

			tern.GetTerFields(out f);

			line = f.CurLine;
			col = f.CurCol;

			tern.TerGetLine(line, out buffer, out FontArray);

			font_id = FontArray[col];

			tern.TerGetPictInfo(font_id, ref code_fmt, ref wri_win, ref event_id, ref pict_id);

			// Bit 0x80 is the attribute HtsInsertPicture sets on inserted pictures; the click
			// position is then taken relative to the picture. pict_id 1, an image map, appends
			// "?x,y" to the link, for example "?15,40". A value of 2 or more is an image input
			// whose field index is pict_id-2; it records the point and submits the form.
			if (True(code_fmt & 0x80))
			{
				int x = f.MouseX - wri_win.X - f.TerWinRect.X;
				int y = f.MouseY - wri_win.Y - f.TerWinRect.Y;

				if (pict_id == 1) text = "?" + x.ToString() + "," + y.ToString();
				else if (pict_id >= 2) // input field
				{
					int idx;
					idx = pict_id-2;

					e.InField[idx].x = x;
					e.InField[idx].y = y;

					e.SentField = idx;
					return SendFormData(e.InField[idx].FormId) ;
				}
			}

			string buffer2 = e.LinkBase;
			buffer2 += code + text;
			
			if (read_only == true) e.HtsSetTarget(target);

			// In read-only mode, a link with a path part that is clicked in a frame whose name
			// differs from the target is tried as a same-file jump in the top window, using the
			// top window's default target.
			if ((read_only == true) && p1 > 0 && e.TopHtn != e) // different frame of the same top window
			{
				if (String.Compare(e.FrameName, target,true) != 0) 
				{
					Htn temp_win = e.TopHtn;
					string temp = buffer2;

					temp_win.HtsSetTarget("");
					same_file = IsSameFile(temp_win.FileName, temp.Substring(0,p1));

					if(same_file) return temp_win.edit.JumpLink(temp, temp_win.DefTarget);
				}
			}

			if (read_only == true) e.TopHtn.FireLink(buffer2);
			else e.TopHtn.FireLinkInfo(buffer2);

			return true;
		}

		/// <summary>
		/// Turns each selected paragraph back into a plain paragraph. Heading, list, misc type and
		/// aux bits 0x6000 are cleared. The left and first indents go to 0, ParaFlags bits 0x80B
		/// are cleared and 0x400 is set, and spacing is recomputed. Rule paragraphs, unselected
		/// lines and lines without paragraph info are skipped.
		/// </summary>
		public bool HtsParaNormal(bool repaint)
		{
			int LeftIndent = 0, RightIndent = 0, FirstIndent = 0, aux_id4 = 0, aux_id5 = 0;
			int ParaAuxId = 0, shading = 0, ParaFlags2 = 0, SpaceBefore = 0, SpaceAfter = 0, SpaceBetween = 0, ParaFlags = 0;
			int	i;
			int	firstline, lastline;

			if(!GetParaRange(-1, out firstline, out lastline)) return false;

			for (i=firstline; i <= lastline; ++i)
			{
				if (!tern.TerLineSelected(i)) continue;
				if (!tern.TerGetParaInfo(i, ref LeftIndent, ref RightIndent, ref FirstIndent, ref aux_id4, ref aux_id5,
							ref ParaAuxId, ref shading, ref ParaFlags2, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref ParaFlags)) continue;

				if (GetFlagMisc(ParaAuxId) == 3) continue;  // rules are left alone

				SetFlagHdr(ref ParaAuxId,0);
				SetFlagListType(ref ParaAuxId,0);
				SetFlagListLevel(ref ParaAuxId,0);
				SetFlagMisc(ref ParaAuxId,0);
				ParaAuxId = hc.ResetUintFlag(ref ParaAuxId,0x6000);
				ParaFlags2 = hc.ResetUintFlag(ref ParaFlags2, 0x10);

				tern.TerSetParaAuxId(i,i,ParaAuxId);

				FirstIndent = LeftIndent = 0;
				
				ParaFlags = hc.ResetUintFlag(ref ParaFlags, 0x80B);
				ParaFlags |= 0x400;

				SetParaSpace(i, ParaAuxId, out SpaceBefore, out SpaceAfter);

				int pid = tern.TerCreateParaId(-1, true, LeftIndent, RightIndent, FirstIndent, aux_id4, aux_id5, ParaAuxId, shading, ParaFlags2,
							                      SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags);
				tern.TerSetParaId(i,i,pid);
			} // for (i=firstline; i <= lastline; ++i)

			if (repaint == true) tern.TerRepaint(false);
			return true;
		}

		/// <summary>
		/// Turns paragraph spacing on (the configured before and after) or off through
		/// TerSetParaSpacing. It only does so when the cursor paragraph's aux id is 0; any tagged
		/// paragraph returns false.
		/// </summary>
		public bool HtsSetParaSpace(bool space, bool repaint)
		{
			tc.StrTerField f;
			if (!tern.GetTerFields(out f)) return false;

			int b = 0, c = 0;
			tern.TerGetParaInfo(f.CurLine,ref c,ref c,ref c,ref c,ref c,ref b,ref c,ref c,ref c,ref c,ref c,ref c);

			if (!ParaSpaceEnabled(b)) return false;

			if (space) tern.TerSetParaSpacing(e.ParaSpaceBefore, e.ParaSpaceAfter, 0, repaint);
			else       tern.TerSetParaSpacing(0, 0, 0, repaint);

			return true;
		}

		/// <summary>
		/// Sets misc type 1, 2 or 4 on the selected paragraphs and clears heading and list
		/// settings; any other type returns false. Type 4 sets ParaFlags2 bit 0x10 and the other
		/// types clear it. Each line is re-fonted from its old aux id to its new one. Rule
		/// paragraphs are skipped, but a line without paragraph info ends the command with false.
		/// </summary>
		public bool HtsSetMiscParaType(int type, bool repaint)
		{
			int LeftIndent = 0, RightIndent = 0, FirstIndent = 0, aux_id4 = 0, aux_id5 = 0;
			int ParaAuxId = 0, shading = 0, ParaFlags2 = 0, SpaceBefore = 0, SpaceAfter = 0, SpaceBetween = 0, ParaFlags = 0;
			int	line, PrevAuxId;
			int firstline, lastline;

			if (type != 1 && type != 2 && type != 4) return false;

			if(!GetParaRange(-1, out firstline, out lastline)) return false;

			for (line=firstline; line <= lastline; ++line)
			{
				if (!tern.TerLineSelected(line)) continue;
				if (!tern.TerGetParaInfo(line, ref LeftIndent, ref RightIndent, ref FirstIndent, ref aux_id4, ref aux_id5,
							ref ParaAuxId, ref shading, ref ParaFlags2, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref ParaFlags)) return false;

				PrevAuxId = ParaAuxId;

				if (GetFlagMisc(ParaAuxId) == 3) continue;   // preserve the rules

				SetFlagHdr(ref ParaAuxId,0);
				SetFlagListType(ref ParaAuxId,0);
				SetFlagListLevel(ref ParaAuxId,0);
				ParaAuxId = hc.ResetUintFlag(ref ParaAuxId,0x6000);
				SetFlagMisc(ref ParaAuxId, type);

                if (type == 4) ParaFlags2 |= 0x10;
                    else ParaFlags2 = hc.ResetUintFlag(ref ParaFlags2, 0x10);

				SetParaSpace(line, ParaAuxId, out SpaceBefore, out SpaceAfter);
				int pid = tern.TerCreateParaId(-1, true, LeftIndent, RightIndent, FirstIndent, aux_id4, aux_id5, ParaAuxId, shading, ParaFlags2,
									SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags);
				tern.TerSetParaId(line,line,pid);
				UpdateLineFont(line, PrevAuxId, ParaAuxId);
			} // for (line=firstline; line <= lastline; ++line)

			if (repaint == true) tern.TerRepaint(false);

			return true;
		}

		public bool HtsSetList(int ListType, int ListLevel, int DtDd, bool repaint)
		{
			return HtsSetListEx(ListType, ListLevel, DtDd, 0, repaint);
		}

		/// <summary>
		/// Applies list type 0, 1, 2 or 5 and level 0..7 to the selected paragraphs. For type 5,
		/// DtDd 1 or 2 picks the term or the definition part. The first paragraph processed creates
		/// a new list, override and level definition. The Saved values then make every later
		/// paragraph share that list, its bullet id and its indents. Variables declared before the
		/// loop keep their values from one paragraph to the next. Repagination happens only when
		/// repaint is set.
		/// </summary>
		public bool HtsSetListEx(int ListType, int ListLevel, int DtDd, int nbr, bool repaint)
		{
			int LeftIndent = 0, RightIndent = 0, FirstIndent = 0, aux_id4 = 0, aux_id5 = 0;
			int ParaAuxId = 0, shading = 0, ParaFlags2 = 0, SpaceBefore = 0, SpaceAfter = 0, SpaceBetween = 0, ParaFlags = 0;
			int zero = 0;
			bool ordered = false;
			string ListName = null;
			int fc_symbol = 0;
			string bullet_str = null;
			int line, ilvl, CurListType, ParaId, firstline, lastline;
			int BltId;
			int BltLevel = 0;
			int ListOrId = 0;
			int ListId = 0;
			int OrLevels = 0;
			int ListFlags = 0;
			int SavedListOrId = 0;
			int SavedListId = 0;
			int SavedBltId = 0;
			int SavedFirstIndent = 0;
			int SavedLeftIndent = 0;
            bool AddH = false;

			switch(ListType)
			{
				case 0:
				case 1:
				case 2:
				case 5: break; //all is posible
				default: return false;
			}

			if(ListLevel < 0 || ListLevel> 7) return false;

			switch(DtDd)
			{
				case 1: 
				case 2: break; //we have Dt or Dd
				case 0: break; // Normal Paragraph
				default: return false;
			}

			// AddH marks a call with type 0 and level 0. The level is then raised to 1 for the
			// indent arithmetic.
			if (ListType == 0 && ListLevel == 0) AddH = true;

			if (ListLevel < 1) ListLevel = 1;
			// nbr values other than 1 or 2 become 0. 1 and 2 choose numbering symbol code 3 or 4
			// below.
			if (nbr != 1 && nbr != 2) nbr = 0;
			if(!GetParaRange(-1, out firstline, out lastline)) return false;

			for (line = firstline; line <= lastline; ++line)
			{
				if (!tern.TerLineSelected(line)) continue;
				if (!tern.TerGetParaInfo(line, ref LeftIndent, ref RightIndent, ref FirstIndent, ref aux_id4, ref aux_id5,
							ref ParaAuxId, ref shading, ref ParaFlags2, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref ParaFlags)) continue;

				if (GetFlagMisc(ParaAuxId) == 3) continue;  // rules are left alone

				SetFlagMisc(ref ParaAuxId,0);
				ParaFlags2 = hc.ResetUintFlag(ref ParaFlags2, 0x10);

				CurListType = 0;
				BltId = 0;

				// find the current list type from the bullet information
				if ((BltId = tern.TerGetBulletInfo2(0, line, ref ordered, ref zero, ref BltLevel, ref zero, ref ListOrId, ref zero)) != 0)
				{
					// The current type comes from the paragraph's bullet. Ordered gives 2. An
					// unordered bullet with an override gives 2 when its level's symbol code is 23
					// and 1 otherwise; that level info is read from the list itself when the
					// override has no more levels than the bullet's level. Any other bullet gives
					// 1. Without a bullet, the type stored in the aux id is used.
					if (ordered) CurListType = 2;
					else if (ListOrId > 0)
					{
						tern.TerGetListOrInfo(ListOrId, ref ListId, ref OrLevels, ref zero);
						tern.TerGetListInfo(ListId, ref ListName, ref ListFlags, ref zero);
						bool UseList = (OrLevels <= BltLevel);
						if (tern.TerGetListLevelInfo(UseList, UseList ? ListId : ListOrId,
							                                   BltLevel, ref zero, ref fc_symbol, ref zero,
							                                   ref bullet_str, ref zero, ref zero))
						{
							CurListType = (fc_symbol == 23) ? 2 : 1;
						}
					}
					else CurListType = 1;
				}

				if (CurListType == 0) CurListType = GetFlagListType(ParaAuxId);

				// Type 0 with a list whose flags are 9 and that has no override levels keeps each
				// paragraph's current type. A paragraph with no list type is skipped.
				if (ListType == 0 && OrLevels == 0 && ListFlags == 9)
				{
					if (CurListType == 0) continue;
					switch(CurListType)
					{
						case 1:
						case 2:
						case 5:
							ListType = CurListType; break;
						default: continue;
					}
				}
				else
				{
					// A changed type sets aux bit 0x2000. It also resets the hanging indent to
					// -260, or for type 5 removes bullet flag 0x8 and the bullet. Passing type 0
					// here keeps the paragraph's current type.
					SetFlagListType(ref ParaAuxId,ListType);
					if(CurListType != ListType)	// only type change here
					{
						if(ListType == 0) ListType = CurListType;

						ParaAuxId |= 0x2000;	// forces new refresh list indent options.

						if (ListType == 5)
						{
							ParaFlags = hc.ResetUintFlag(ref ParaFlags, 0x8);
							BltId = 0;
						}
						else FirstIndent = -260;
					}

                    // Bulleted and numbered types share one list. The first paragraph creates a
                    // list with an unused name plus an override for it; later paragraphs reuse
                    // both through SavedListId.
                    if (ListType == 2 || ListType == 1)
                    {
                        if (SavedListId > 0) // reuse the list of the first paragraph
                        {
                            ListId = SavedListId;
                            ListOrId = SavedListOrId;
                        }
                        else
                        {
                            string NewName;
                            GetNewListName(0, out NewName);
                            ListId = tern.TerEditList(true,0,false,NewName,true,0);
                            ListOrId = tern.TerEditListOr(true,0,false,ListId,false,0);
                        }
                    }

					// With an override, the level comes from the bullet's level plus one;
					// otherwise it comes from the aux id. Out-of-range levels reset to 1. Type 5
					// indents 260 per level and the other types one level more, so level 2 gives
					// 520 or 780.
					if (ListOrId > 0) ilvl = BltLevel+1;
					else ilvl = GetFlagListLevel(ParaAuxId);

					if (ilvl < 1 || ilvl > 7)
					{
						SetFlagListLevel(ref ParaAuxId,1);
						ilvl = 1;
					}

					if (ListType == 5) LeftIndent = 260*ilvl;
					else LeftIndent = 260*(ilvl+1);
				} //else

				if (ListLevel > 0)
				{
					SetFlagListLevel(ref ParaAuxId,ListLevel);

					if (ListType == 5) LeftIndent = 260*ListLevel;
					else
					{
						LeftIndent = 260*(ListLevel+1);

						// Level definitions are written only for the first paragraph, the one that
						// creates the list. Type 2 uses symbol code 23 with a level-dependent
						// bullet: Symbol font for level 1, 'o' for level 2, Wingdings below that.
						// Type 1 uses symbol code 3 or 4 from nbr, or 0, with the text "~" level
						// "~.", for example "~2~." at level 2.
						if(SavedListId == 0)
						{
							fc_symbol = 0;
							bullet_str = "";
							if (ListType == 2)
							{
								string symb_nm = "";
								fc_symbol = 23;

								if(ListLevel == 1)
								{
									symb_nm = "Symbol"; 
									bullet_str = '\uF0B7'.ToString();
								}
								else if(ListLevel == 2)
								{
									bullet_str = 'o'.ToString();
								}
								else
								{
									symb_nm = "Wingdings";
									bullet_str = '\uF0A7'.ToString();
								} // else

								int font_id;
								if (symb_nm == "") font_id = 0;
								else
									font_id=tern.TerCreateFont3(-1,true,symb_nm,-(int)(e.HtsFont[0].PointSize*20f),e.HtsFont[0].style,tc.CLR_BLACK,tc.CLR_WHITE, 0,0,0,0,0,1);

								tern.TerEditListLevel(true,ListId,ListLevel-1,1,fc_symbol,0,bullet_str,font_id,0);
							} // if (ListType == 2) 
							else if (ListType == 1)
							{
                                if (nbr == 1) fc_symbol = 3;
                                    else if (nbr == 2) fc_symbol = 4;
                                    else if (nbr == 3) fc_symbol = 1;
                                    else if (nbr == 4) fc_symbol = 2;
                                    else fc_symbol = 0;

								bullet_str = "~"+ListLevel.ToString()+"~.";

								tern.TerEditListLevel(true,ListId,ListLevel-1,1,fc_symbol,0,bullet_str,0,0);
							}
                            else tern.TerEditListLevel(true,ListId,ListLevel-1,1,fc_symbol,0,bullet_str,0,0);
						} //if (SavedListId == 0)
					} //else
				} //if(ListLevel > 0)

				// For type 5, DtDd 1 marks a term with aux bit 0x4000 and a -260 hanging indent;
				// DtDd 2 clears both.
				if (ListType == 5 && DtDd > 0)
				{
					if(DtDd == 1)
					{
						ParaAuxId |= 0x4000;
						FirstIndent = -260;
					}
					else
					{
						ParaAuxId = hc.ResetUintFlag(ref ParaAuxId,0x4000);	
						FirstIndent = 0;
					} //else
				} // if (ListType == 5 && DtDd > 0)

				// For type 0 at level 0, a paragraph with an override drops it, so no bullet id is
				// created below. Otherwise ListLevel follows the previous line's bullet level plus
				// one when that line has a bullet.
				if (AddH == true)
				{
					if (ListOrId > 0)
					{
						ListOrId = 0; ilvl = 1;
					}
					else if (line > 0)
					{
						if(tern.TerGetBulletInfo2(0,line-1, ref ordered,ref zero, ref BltLevel, ref zero, ref ListOrId, ref zero) != 0)
						{
							ListLevel = BltLevel+1;
						}
					} // if (line > 0)
				} // if (AddH == true)

				SetParaSpace(line, ParaAuxId, out SpaceBefore, out SpaceAfter);

				// A paragraph with an override gets bullet flag 0x8 and a bullet id, which is
				// created once and then shared through SavedBltId. Without an override the bullet
				// id is 0.
				if (ListOrId > 0)
				{
					ParaFlags |= 0x8;
					if (SavedBltId > 0) BltId = SavedBltId;
					else BltId = tern.TerCreateListBulletId(ListOrId,ListLevel-1);
				}
				else BltId = 0;

				if (SavedListId > 0)
				{
					FirstIndent = SavedFirstIndent;
					LeftIndent  = SavedLeftIndent;
				}

				ParaId = tern.TerCreateParaIdEx(-1,true,LeftIndent,RightIndent,FirstIndent,aux_id4,aux_id5,ParaAuxId,shading,ParaFlags2,
						SpaceBefore,SpaceAfter,SpaceBetween,ParaFlags,BltId,tc.CLR_WHITE);

				tern.TerSetParaId(line,line,ParaId);

		        // The first paragraph written records the list, override, bullet and indents;
		        // later paragraphs take these instead of their own.
		        if (SavedListId == 0)
				{
					SavedListId = ListId;
					SavedListOrId = ListOrId;
					SavedBltId = BltId;
					SavedFirstIndent = FirstIndent;
					SavedLeftIndent = LeftIndent;
				}
			} // for (line=firstline; line <= lastline; ++line)

			if (repaint) tern.TerRepaginate(true);

			return true;
		}

		/// <summary>
		/// Sets heading level 0..7 on the selected paragraphs, where 0 removes the heading. It also
		/// clears the misc type and ParaFlags2 bit 0x10, recomputes spacing and re-fonts each line.
		/// Rule paragraphs are skipped; a line without paragraph info ends the command with false.
		/// </summary>
		public bool HtsSetHeader(int HdrLevel, bool repaint)
		{
			int LeftIndent = 0, RightIndent = 0, FirstIndent = 0, aux_id4 = 0, aux_id5 = 0;
			int ParaAuxId = 0, shading = 0, ParaFlags2 = 0, SpaceBefore = 0, SpaceAfter = 0, SpaceBetween = 0, ParaFlags = 0;
			int	line, PrevAuxId;
			int firstline, lastline;

			if (HdrLevel < 0 || HdrLevel > 7) return false;
			
			if(!GetParaRange(-1, out firstline, out lastline)) return false;

			for (line=firstline; line <= lastline; ++line)
			{
				if (!tern.TerLineSelected(line)) continue;
				if(!tern.TerGetParaInfo(line, ref LeftIndent, ref RightIndent, ref FirstIndent, ref aux_id4, ref aux_id5,
										ref ParaAuxId, ref shading, ref ParaFlags2, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref ParaFlags)) return false;

				if (GetFlagMisc(ParaAuxId) == 3) continue;  // rules are left alone

				PrevAuxId = ParaAuxId;
				SetFlagHdr(ref ParaAuxId,HdrLevel);
				SetFlagMisc(ref ParaAuxId,0);
				ParaFlags2 = hc.ResetUintFlag(ref ParaFlags2, 0x10);  // remove keep with next para

				SetParaSpace(line, ParaAuxId, out SpaceBefore, out SpaceAfter);
				int ParaId = tern.TerCreateParaId(-1, true, LeftIndent, RightIndent, FirstIndent, aux_id4, aux_id5, ParaAuxId, shading, ParaFlags2,
						SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags);

				tern.TerSetParaId(line,line,ParaId);
				UpdateLineFont(line, PrevAuxId, ParaAuxId);
			} // for (line=firstline; line <= lastline; ++line)

			if (repaint == true) tern.TerRepaint(false);

			return true;
		}

		/// <summary>
		/// Decodes the cursor paragraph's aux id into heading level, list type, list level and misc
		/// type, and also returns the raw aux id. Every output is 0 when false is returned.
		/// </summary>
		public bool HtsGetParaAttrib(out int HdrLevel, out int ListType, out int ListLevel,
				out int ParaAuxId, out int MiscType)
		{
			int x = 0, ParaAuxId2 = 0;
			tc.StrTerField f;
			int line;

			MiscType = ParaAuxId = ListLevel = ListType = HdrLevel = 0;

			if(!tern.GetTerFields(out f)) return false;
			line = f.CurLine;

			if (!tern.TerGetParaInfo(line, ref x, ref x, ref x, ref x, 
					ref x, ref ParaAuxId2, ref x, ref x, ref x, ref x, ref x, ref x)) return false;

			HdrLevel  = GetFlagHdr(ParaAuxId2);
			ListType  = GetFlagListType(ParaAuxId2);
			ListLevel = GetFlagListLevel(ParaAuxId2);
			ParaAuxId = ParaAuxId2;
			MiscType  = GetFlagMisc(ParaAuxId2);
			return true;
		}

		/// <summary>
		/// Spacing may be changed only on a paragraph whose aux id is 0, that is, one with no HTML
		/// tag at all.
		/// </summary>
		internal bool ParaSpaceEnabled(int ParaAuxId)
		{
			if (ParaAuxId == 0) return true;
			return false;
		}

		/// <summary>
		/// Expands a line, or the selection when LineNo is negative, to whole paragraphs. FirstLine
		/// is the line after the nearest earlier line that has flags 0x3. LastLine is the first
		/// line from the end row onward that has them. Returns false if line info fails along the
		/// way; HtsRtfToHtmlEx stops its paragraph loop on that result.
		/// </summary>
		internal bool GetParaRange(int LineNo, out int FirstLine, out int LastLine)
		{
			FirstLine = LastLine = 0;
			int startrow, endrow, j;
			int flags = 0, i = 0;

			tc.StrTerField f;

            if(LineNo < 0)
	        {
		        if (!tern.GetTerFields(out f)) return false;

		        if (f.HilightType == 0)
			        startrow = endrow = f.CurLine;
                else 
		        {
			        if (f.HilightEndRow >= f.HilightBegRow)
			        {
				        startrow = f.HilightBegRow;
				        endrow   = f.HilightEndRow;
				        // A selection that ends at column 0 of a later line does not include that
				        // line, so rows 5 to 7 with end column 0 give rows 5 to 6.
				        if(endrow > startrow && f.HilightEndCol == 0) endrow--;
			        }
			        else
			        {
				        startrow = f.HilightEndRow;
				        endrow   = f.HilightBegRow;
			        }
		        }
            }
            else startrow=endrow = LineNo;

			if(startrow == 0) FirstLine = startrow;
			else
			{
				for (j = startrow-1; j >= 0;  j--)
				{
					if(!tern.TerGetLineInfo(j, ref i, ref i, ref i, ref i, ref i, ref i, ref flags, ref i)) return false;

					if (True(flags & 0x3))
					{ //we have a page break or a carriage return
						break;
					}
				}

				FirstLine = j+1;
			}

			for (j = endrow;;  j++)
			{
				if(!tern.TerGetLineInfo(j, ref i, ref i, ref i, ref i, ref i, ref i, ref flags, ref i))
					return false;

				if (True(flags & 0x3))
				{ //we have a page break or a carriage return
					break;
				}
			}

			endrow = j;

			LastLine  = endrow;
			return true;
		}

		/// <summary>
		/// Finds a list name of the form "HTML-List" plus a number, starting at counter, that
		/// TerGetListId reports as unused (-1). Always returns true.
		/// </summary>
		internal bool GetNewListName(int counter, out string name)
		{
			name = "";
			while (true)
			{
				name = "HTML-List" + counter.ToString();
				if (tern.TerGetListId(name) == -1) break; // name not in use
				counter++;
				counter++;
			} // while (true)

			return true;
		}

		/// <summary>
		/// Puts the selected paragraphs into a form by setting aux bit 0x1000, the bit
		/// CanInsertField requires, or takes them out. In edit mode, non-rule paragraphs get
		/// FORM_SHADING when they are in a form and HtsFlags bit 0x20 is clear, and no shading
		/// otherwise. In read-only mode the shading is left as it is.
		/// </summary>
		public bool HtsSetForm(bool IsForm, bool repaint)
		{
			int LeftIndent = 0, RightIndent = 0, FirstIndent = 0, aux_id4 = 0, aux_id5 = 0;
			int ParaAuxId = 0, shading = 0, ParaFlags2 = 0, SpaceBefore = 0, SpaceAfter = 0, SpaceBetween = 0, ParaFlags = 0;
		    int line;
			int	firstline, lastline;
			bool read_only;

			if(!GetParaRange(-1, out firstline, out lastline)) return false;

			tern.DeselectTerText(false);
			read_only = tern.TerGetReadOnly();

			for (line=firstline; line <= lastline; ++line)
			{
				if (!tern.TerLineSelected(line)) continue;
				if(!tern.TerGetParaInfo(line, ref LeftIndent, ref RightIndent, ref FirstIndent, ref aux_id4, ref aux_id5,
										ref ParaAuxId, ref shading, ref ParaFlags2, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref ParaFlags)) return false;

                if (IsForm) ParaAuxId |= 0x1000;
                    else ParaAuxId = hc.ResetUintFlag(ref ParaAuxId, 0x1000);
				
				if (GetFlagMisc(ParaAuxId) != 3 && !read_only)  // rules are left alone
				{
					if (True(ParaAuxId & 0x1000) && False(e.HtsFlags & 0x20)) shading = FORM_SHADING;
					else shading = 0;
				}

				SetParaSpace(line, ParaAuxId, out SpaceBefore, out SpaceAfter);
				int pid = tern.TerCreateParaId(-1, true, LeftIndent, RightIndent, FirstIndent, aux_id4, aux_id5, ParaAuxId, shading, ParaFlags2,
												SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags);
				tern.TerSetParaId(line,line,pid);
			} // for (line=firstline; line <= lastline; ++line)
			
			if (repaint == true) tern.TerRepaint(false);
			return true;
		}

		/// <summary>
		/// Inserts a select field into the current form paragraph and returns its CtlId, or 0.
		/// Without a name, the dialog supplies the name, multiple choice and visible lines, which
		/// default to 4. Lines are clamped to 1..20, and a one-line field cannot be multiple. The
		/// field starts with no items (iData -1) and room for 50 in pItem; HtsAddSelectionItem adds
		/// the items.
		/// </summary>
		public int HtsInsertSelectField(string name, bool MultSelect, int NumLines, bool repaint)
		{
			hc.ClsField	Inp;
			hc.ClsHtml h = null;
			hc.ClsHtmlGroup group = null;
			bool	retStatus = false;

			if(!CanInsertField(true)) return 0; // only in a form

			if (False(name) || name.Length == 0)
			{
				e.DlgInt1 = 0;
				MultSelect=false;

				e.DlgInt2 = NumLines=4;
				e.DlgString1 = "";

				if (!CallDialogBox(new htsdlg_select_field(e))) return 0;

				MultSelect = True(e.DlgInt1);
				NumLines   = e.DlgInt2;
			}
			else
				e.DlgString1 = name;

			name = e.DlgString1;
			if (NumLines < 1) NumLines = 1;
			if (NumLines > 20) NumLines = 20;
			if (NumLines == 1) MultSelect = false;

			if(!PreInsertField(out h,out group,out Inp)) return 0;

			Inp.type = 9; // select
			Inp.name = name;

			Inp.multiple = MultSelect;
			Inp.size = NumLines;
			Inp.iData = -1;
			// pItem has one slot more than MaxItems, and HtsAddSelectionItem keeps that spare slot
			// when it grows the array.
			Inp.pItem = new hc.ClsSelectItem[51];
			for(int i = 0; i < 50;i++) Inp.pItem[i] = new hc.ClsSelectItem();

			Inp.MaxItems = 50;

			retStatus = ImportHtmlField(group,false, repaint);
			if (retStatus==true) return Inp.CtlId;

			return 0;
		}

		/// <summary>
		/// Inserts a button-type field and returns its CtlId, or 0. Without a name, the dialog
		/// supplies type, checked state, name and value; otherwise the arguments are used. The
		/// value is stored in pData, empty when missing, and the checked state in iData as 1 or 0.
		/// </summary>
		public int HtsInsertButtonField(string name, int type,
									bool IsChecked, string value, bool repaint)
		{
			hc.ClsField	Inp;
			hc.ClsHtml h = null;
			hc.ClsHtmlGroup group = null;

			bool	retStatus = false;
			
			if(!CanInsertField(true)) return 0; // only in a form

			if (False(name) || name.Length == 0)
			{
				e.DlgInt1 = -1;
				e.DlgInt2 = IsChecked ? 1 : 0;
				e.DlgString1 = "";
				e.DlgString2 = "";

				if (!CallDialogBox(new htsdlg_button_field(e))) return 0;

				type      = e.DlgInt1;
				IsChecked = True(e.DlgInt2);
				name      = e.DlgString1;
				value     = e.DlgString2;
			}
			else
			{
				e.DlgString1 =  name;
				
				name = e.DlgString1;

				if (True(value))
				{
					e.DlgString2 = value;
					value = e.DlgString2;
				}
			}
			
			if(!PreInsertField(out h, out group, out Inp)) return 0;

			Inp.type    = type;
			Inp.name    = name;
			if (True(value)) Inp.pData = value;
			else Inp.pData = "";
			Inp.iData   = IsChecked ? 1 : 0;

			retStatus = ImportHtmlField(group,false,repaint);
			if (retStatus==true) return Inp.CtlId;
			return 0;
		}

		/// <summary>
		/// Inserts a text field. Without a name, the dialog supplies type, columns (default 30),
		/// maximum length (50), rows (2) and the name. Returns 0 for fewer than one column, or for
		/// a textarea (type 4) with fewer than 2 rows. Otherwise it returns the field's CtlId, or 0
		/// if ImportHtmlField fails.
		/// </summary>
		public int HtsInsertTextField(string name, int type,
				int NumCols, int MaxCols, int NumRows,  string InitText, bool repaint)
		{
			hc.ClsField	Inp;
			hc.ClsHtml h = null;
			hc.ClsHtmlGroup group = null;
			bool	retStatus = false;

            if (!CanInsertField(true)) return 0; // only in a form

			if (False(name) || name.Length == 0)
			{
				e.DlgInt1 = -1; // type
				e.DlgInt2 = 30; // cols
				e.DlgInt3 = 50; // maxcols
				e.DlgInt4 = 2;  // rows
				e.DlgString1 = "";

				if (!CallDialogBox(new htsdlg_text_field(e))) return 0;

				type     = e.DlgInt1;
				NumCols  = e.DlgInt2;
				MaxCols  = e.DlgInt3;
				NumRows  = e.DlgInt4;
				name     = e.DlgString1;
			}
			else
			{
				e.DlgString1 = name;
				name = e.DlgString1;
			}

		if(NumCols < 1) return 0;
		if(type == 4 && NumRows < 2) return 0; // textarea

		 if(!PreInsertField(out h, out group, out Inp)) return 0;

		Inp.type = type;
		Inp.name = name;

		if (True(InitText)) Inp.pData = InitText;
		else Inp.pData = "";

		Inp.size = Inp.cols = NumCols;
		Inp.rows = NumRows;
		Inp.MaxLength = MaxCols;

		retStatus = ImportHtmlField(group, false, repaint);

		if (retStatus == true) return Inp.CtlId;
		return 0;
		}

		/// <summary>
		/// Prepares a new form field for ImportHtmlField. It builds a ClsHtml with 100 empty
		/// groups, whose current form is the FormId of the field FindFirstFormField returns for the
		/// cursor line, or 0 when it finds none. It then appends a new ClsField at index
		/// TotalFields, growing e.InField through ExpandFields when it is full, and gives it the
		/// next control id. Callers fill in the field and pass group 0 on. Always returns true.
		/// </summary>
		private bool PreInsertField(out hc.ClsHtml html,
						out hc.ClsHtmlGroup group, out hc.ClsField fld)
		{
			html = null;
			group = null;
			fld = null;

			int	line, y = 0, f;
			tc.StrTerField fs;

			tern.GetTerFields(out fs);

			line = 	fs.CurLine;

			f = FindFirstFormField(line);
			if (f < 0) y = 0;
			else y = e.InField[f].FormId;

			html = new hc.ClsHtml();

			html.CurForm = y;
			html.group = new hc.ClsHtmlGroup[100];
			for(int i = 0; i < 100; i++) html.group[i] = new hc.ClsHtmlGroup();

			group = html.group[0];
			group.html = html;

			group.TextBkColor = System.Drawing.Color.White;
			group.html = html;

			if(!(e.TotalFields < e.MaxFields)) ExpandFields();// expand

			fld = e.InField[e.TotalFields] = new hc.ClsField();

			html.CurField = e.TotalFields;
			e.TotalFields++;

			fld.FormId = html.CurForm;
			fld.CtlId = e.NextFieldId;
			e.NextFieldId++;

			return true;
		}

		/// <summary>
		/// Assigns a form number to the field FindFirstFormField returns for the cursor line. A
		/// negative FormId opens the form dialog, and a negative result from it cancels. Fails when
		/// there are no forms, when the cursor paragraph lacks form bit 0x1000, or when no field is
		/// found.
		/// </summary>
		public bool HtsSetFormId(int FormId)
		{
			tc.StrTerField f;
			int	line, ParaAuxId = 0, j = 0;
			int fi;

			if(e.TotalForms==0)
				return PrintError("Form Table Empty!",13);

			if (!tern.GetTerFields(out f)) return false;
			line = f.CurLine;
			if (!tern.TerGetParaInfo(line, ref j,ref j,ref j,ref j,ref j,
					ref ParaAuxId, ref j, ref j, ref j, ref j, ref j, ref j)) return false;
			if(!True(ParaAuxId & 0x1000)) return false;

			fi = FindFirstFormField(line);
			if (fi < 0)
			{
				return PrintError("Current Form Empty! The e.form must have atleast one field",13);
			}

			if (FormId < 0)
			{
				e.DlgInt1 = e.InField[fi].FormId;
				
				CallDialogBox(new htsdlg_set_form(e));
				FormId = e.DlgResult;
				if (FormId < 0) return false;
			} // if (FormId < 0)

			e.InField[fi].FormId = FormId;
			return true;
		}

		/// <summary>
		/// Creates or edits a form entry and returns its index, or -1. With ShowDialog, the list
		/// dialog picks the form. An index at or past TotalForms means a new form, which is refused
		/// once 100 exist, and the edit dialog supplies method and action. An empty action returns
		/// -1, and any method other than 1 becomes 0; HtsGetFormInfo reports 0 as GET.
		/// </summary>
		public int HtsEditFormId(bool NewForm, int id, int method, string action, bool ShowDialog)
		{
			if (ShowDialog)
			{
				CallDialogBox(new htsdlg_form_list(e));  
				id = e.DlgResult;
				if (id == -1) return -1;
				
				if (!(id < e.TotalForms)) NewForm = true;
				else NewForm = false;
				if(NewForm && e.TotalForms >= 100) return -1;

				e.DlgInt1 = id;
				if (!CallDialogBox(new htsdlg_form_edit(e)))return -1;

				method = e.DlgInt2;
				action = e.DlgString1;

			} // if (ShowDialog)

			if (action.Length == 0) return -1;
			if(!(method == 1)) method = 0;

			if (NewForm)
			{
				if (!(e.TotalForms < 100)) return - 1;
				id = e.TotalForms;
				++e.TotalForms;
			}

			e.form[id].method = method;
			e.form[id].action = action;

			return id;
		}

		/// <summary>
		/// Raises the form event for form frm; always returns true.
		/// </summary>
		internal bool SendFormData(int frm)
		{
			e.FireForm(frm);
			return true;
		}

		/// <summary>
		/// Adds an item to a select field, found by CtlId or, for a negative CtlId, as the field
		/// whose control has focus. Without text, the dialog supplies it along with value, selected
		/// and insert. The item goes into both the control (a ComboBox for size 1, a ListBox
		/// otherwise) and pItem. With insert it goes before the selected entry, otherwise at the
		/// end, and iData becomes the new last index.
		/// </summary>
		public bool HtsAddSelectionItem(int CtlId, string text, string value, bool selected, bool insert)
		{
			int	i;
			hc.ClsField fld;
			hc.ClsSelectItem[] array;
			System.Windows.Forms.ComboBox sel = null;
			System.Windows.Forms.ListBox list = null;

			if (CtlId < 0)
			{
				for (i=0; i < e.TotalFields; i++)
					if (e.InField[i].ctl != null && e.InField[i].ctl.Focused)
					{
						CtlId = e.InField[i].CtlId;
						break;
					}
			}
			else 
			{
				for (i=0; i < e.TotalFields; ++i)
					if (e.InField[i].CtlId == CtlId) break;
			}

			// i equals TotalFields when no field matched; for a negative CtlId, having no focused
			// field also ends here.
			if (i == e.TotalFields) return false;
			if (!(e.InField[i].type == 9)) return false; // select
			fld = e.InField[i];

			if (False(text) || text.Length == 0)
			{	// prompt for new item
				selected = false; insert = true;
				e.DlgInt1 = 0; e.DlgInt2 = 1;
				e.DlgString1 = e.DlgString2 = "";

				if (!CallDialogBox(new htsdlg_add_sel_item(e))) return false;

				selected = True(e.DlgInt1);
				insert   = True(e.DlgInt2);
				value    = e.DlgString2;
			}
			else
			{
				e.DlgString1 = text;

				if (True(value))
				{
					e.DlgString2 = value;
					value        = e.DlgString2;
				}
			}

		text = e.DlgString1;
        // cnt is the current item count. The array grows by 50 when full and keeps one spare slot,
        // so MaxItems 50 with 50 items becomes 100 with 101 slots.
        int nSel, cnt = fld.iData+1;
		if(!(cnt < fld.MaxItems))
		{
			fld.MaxItems += 50;
			hc.ClsSelectItem[] grown = new hc.ClsSelectItem[fld.MaxItems + 1];
			if (fld.pItem != null) Array.Copy(fld.pItem, grown, Math.Min(fld.pItem.Length, grown.Length));
			fld.pItem = grown;
		}

		array = fld.pItem;

		if (fld.size == 1) sel = (System.Windows.Forms.ComboBox)fld.ctl;
		else list = (System.Windows.Forms.ListBox)fld.ctl;

		if (insert)
		{
			if (fld.size == 1)  nSel = sel.SelectedIndex;
			else nSel = list.SelectedIndex;

			// The insert position is the control's selection clamped to 0..cnt-1, so with no
			// selection it is 0. Items from there on shift up one place: with 3 items and position
			// 1, items 1 and 2 move to 2 and 3.
			if (!(nSel < cnt)) nSel = cnt-1;
			if (nSel < 0) nSel = 0;
			
			if (fld.size == 1) sel.Items.Insert(nSel,text);
			else list.Items.Insert(nSel,text);

			for (i=cnt-1; i >= nSel; --i)
				array[i+1] = array[i];
		}
		else
		{
			nSel = cnt;
			if (fld.size == 1) sel.Items.Add(text);
			else list.Items.Add(text);
		}

		if (selected)
		{
			if (fld.size == 1) sel.SelectedIndex = nSel;
			else list.SelectedIndex = nSel;
		}

		array[nSel] = new hc.ClsSelectItem();
		array[nSel].selected = selected;
		array[nSel].pText = text;
		if(True(value)) array[nSel].pValue = value;

		cnt++;
		fld.iData = cnt-1;
		tern.TerSetModify(true);

		return true;
	}

	/// <summary>
	/// Removes items from a select field, found the same way HtsAddSelectionItem finds it.
	/// Single-choice fields lose their selected item; multiple-choice lists lose every selected
	/// item. Removal runs from the highest selected index down, so lower indices stay valid while
	/// pItem is shifted. Returns false when the field is missing, is not a select, or is empty.
	/// </summary>
	public bool HtsDelSelectionItem(int CtlId)
	{
		int	i, selpos;
		hc.ClsField fld;
		hc.ClsSelectItem[] array;
		int  cnt;
		System.Windows.Forms.ComboBox sel = null;
		System.Windows.Forms.ListBox list = null;

		if (CtlId < 0)
		{
			for (i=0; i < e.TotalFields; i++)
				if (e.InField[i].ctl != null && e.InField[i].ctl.Focused)
				{
					CtlId = e.InField[i].CtlId;
					break;
				}
		}
		else 
		{
			for (i=0; i < e.TotalFields; ++i)
				if (e.InField[i].CtlId == CtlId) break;
		}

		if (i == e.TotalFields) return false;
		if (!(e.InField[i].type == 9)) return false; // select
		fld = e.InField[i];

		array = fld.pItem;
		cnt = fld.iData+1;
		if (!(cnt > 0)) return false;

		if (fld.size == 1) sel = (System.Windows.Forms.ComboBox)fld.ctl;
		else list = (System.Windows.Forms.ListBox)fld.ctl;

		if (fld.size == 1 || !fld.multiple)
		{
			if (fld.size == 1) selpos = sel.SelectedIndex;
			else selpos = list.SelectedIndex;

			if (selpos >= 0 && selpos < cnt)
			{
				if (fld.size == 1) sel.Items.RemoveAt(selpos);
				else list.Items.RemoveAt(selpos);

				for (i=selpos; i < cnt-1; i++) array[i] = array[i+1];
				cnt--;
			} // if (selpos >= 0 && selpos < cnt)
		}
		else // multiple
		{
			int z = list.SelectedIndices.Count-1;
			for (i = z; i >= 0; i--)
			{
				selpos = list.SelectedIndices[i];
				list.Items.RemoveAt(selpos);
				for (int j=selpos; j < cnt-1; j++) array[j] = array[j+1];
				cnt--;
			}
		} // else

		fld.iData = cnt-1;
		tern.TerSetModify(true);

		return true;
	}

	/// <summary>
	/// Checks that a form field may be placed at the cursor. The line must lack field flag 0x100,
	/// the paragraph must carry form bit 0x1000, and the cursor font must not have attribute bits
	/// 0x4040. With msg set, the last two failures report an error or beep. When no forms exist
	/// yet, form 0 is created first with method 0 and action "empty".
	/// </summary>
	internal bool CanInsertField(bool msg)
	{
		tc.StrTerField f;
		int	line;
		int	FontId, ParaAuxId = 0, y = 0, FieldFlags = 0, Attrib = 0;
		System.Drawing.Rectangle win;
		win = new System.Drawing.Rectangle();

		if(e.TotalForms==0)
		{
			if (!(e.TotalForms < e.MaxForms)) ExpandForms();// expand
			
			e.form[0].method = 0; //GET METHOD
			e.form[0].action = "empty";
			e.TotalForms++;
		}

		if (!tern.GetTerFields(out f)) return false;
		line = f.CurLine;
		if (!tern.TerGetLineInfo(line, ref y, ref y, ref y, ref y, ref y, ref y, ref FieldFlags, ref y)) return false;
		if (True(FieldFlags & 0x100)) return false;

		if (!tern.TerGetParaInfo(line, ref y, ref y, ref y, ref y, ref y,
				ref ParaAuxId, ref y, ref y, ref y, ref y, ref y, ref y)) return false;

		if (!True(ParaAuxId & 0x1000))
		{
			if (msg == true) PrintError("Must be positioned in a Form",13);
			return  false;
		}

		FontId = f.font[f.CurCol];
		tern.TerGetPictInfo(FontId, ref Attrib, ref win, ref y, ref y);
		if (True(Attrib & 0x4040))
		{
			if (msg == true) COp.Win32.MessageBeep(0);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns a form's action, its method as "GET" (0) or "POST" (any other value), and the number
	/// of fields whose FormId is FormNo. Returns -1 for a form number out of range.
	/// </summary>
	public int HtsGetFormInfo(int FormNo, out string action, out string method)
	{
		action = method = "";
		int i,n;

		if (FormNo < 0 || FormNo >= e.TotalForms) return - 1;

		action = e.form[FormNo].action;
		if (e.form[FormNo].method == 0) method = "GET";
		else method = "POST";

		n = 0;
		for (i=0; i < e.TotalFields; ++i)
			if (e.InField[i].FormId == FormNo) ++n;

		return n;
	}

	/// <summary>
	/// Reads a field's current data and returns its type, or -1. A negative FormNo reads the field
	/// that last sent its form, which JumpLink sets for image inputs. Otherwise FieldNo counts only
	/// that form's fields, so FieldNo 1 is the second field with that FormId. Text fields give
	/// their text; radio buttons and checkboxes give 1 or 0 plus pData; hidden and submit fields
	/// give pData; image fields give "x,y".
	/// </summary>
	public int HtsGetFieldData(int FormNo, int FieldNo,
								out string name, out int IntData, out string TextData)
	{
		name = TextData = "";
		IntData = 0;
		int	i, j;
		hc.ClsField	fld;

	if(FormNo<0) // use the field that sent the form
	{
		i=e.SentField;
	}
	else
	{
		if (FormNo < 0 || FormNo >= e.TotalForms) return -1;
		if (FieldNo < 0 || FieldNo >= e.TotalFields) return -1;

		j = 0;
		for (i=0; i < e.TotalFields; ++i)
			if (e.InField[i].FormId == FormNo)
			{
				if (FieldNo == j) break;
				// When no field matches, i ends at TotalFields and the range check below returns
				// -1.
				++j;
			}
	}

	System.Windows.Forms.TextBox text;
	System.Windows.Forms.RadioButton radio;
	System.Windows.Forms.CheckBox check;

	bool	mult;
	int       k;
	hc.ClsSelectItem[] pItem;

	if (i < 0 || i >= e.TotalFields) return -1;
	fld = e.InField[i];

	name = fld.name;
	if (fld.type == 0 || fld.type == 7 || fld.type == 4) // text, password, textarea
	{
		text = (System.Windows.Forms.TextBox)fld.ctl;
		TextData = text.Text;
	}
	else if (fld.type == 1) // radio
	{
		radio = (System.Windows.Forms.RadioButton)fld.ctl;
		IntData = (radio.Checked ? 1 : 0);
		if (fld.pData != null)
			TextData = fld.pData;
	}
	else if (fld.type == 5) // checkbox
	{
		check = (System.Windows.Forms.CheckBox)fld.ctl;
		IntData = (check.Checked ? 1 : 0);
		if (fld.pData != null)
			TextData = fld.pData;
	}
	else if (fld.type == 6 || fld.type == 2) // hidden, submit
	{
		if (fld.pData != null)
			TextData = fld.pData;
	}
	else if (fld.type == 8) // image
	{
		TextData = fld.x.ToString() + "," + fld.y.ToString();
	}
	else if (fld.type == 9) // select
	{
		// A size-1 select is read from its ComboBox as a single item. Other selects are read from
		// the ListBox, joining every selected item with '|', for example "red|blue". Each item
		// contributes its value, or its text when it has no value.
		mult = false;
		pItem = fld.pItem;
		if (fld.size == 1) mult = true;

		if (mult)
		{
			System.Windows.Forms.ComboBox combo;
			combo = (System.Windows.Forms.ComboBox)fld.ctl;
			j = combo.SelectedIndex;
			if (j != -1)
			{
				if (pItem[j].pValue != null)
					TextData = pItem[j].pValue;
				else
					TextData = pItem[j].pText;
			} // if (j != -1)
		}
		else
		{
			System.Windows.Forms.ListBox list;
			System.Windows.Forms.ListBox.SelectedIndexCollection selIndices;
			
			list = (System.Windows.Forms.ListBox)fld.ctl;
			selIndices = list.SelectedIndices;

			for (i=0; i < selIndices.Count;i++)
			{
				k = selIndices[i];
				if (TextData.Length > 0)
					  TextData += "|";
				if (pItem[k].pValue != null)
					 TextData += pItem[k].pValue;
				else
					 TextData += pItem[k].pText;
			}

		} // else
	} // else if (select)

		return fld.type;
	}

	/// <summary>
	/// Sets the width of the current HTML table, passing -1 as the table argument. A positive width
	/// is in screen pixels and is converted to twips; zero or negative widths pass through
	/// unchanged. Only on success is the table adjusted and repaginated and the document marked
	/// modified.
	/// </summary>
	public bool HtsSetTableWidth(int width, bool repaint)
	{
		if (width > 0) width = ScrToTwipsX(width);

		if (tern.TerSetHtmlTblWidth(-1, width))
		{
			tern.TerAdjustHtmlTable();
			tern.TerRepaginate(repaint);
			tern.TerSetModify(true);
			return true;
		}

		return false;
	}
	}
}
