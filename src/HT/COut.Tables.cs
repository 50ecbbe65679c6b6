/*
 * Writes the HTML for the tables, cells and paragraphs of the document being exported.
 * BeginHtmlTable opens a table element with its width, alignment, spacing, style and an optional
 * colgroup. BeginHtmlCell opens each td or th with spans, alignment, size, background and border
 * style. EndHtmlCell and EndHtmlTable close that markup. Per-level state is shared through e
 * (CellOpen, RowOpen, OpenCellIsHdr, THeadOpen, ParaOpened) and html.table[level], so the calls
 * must nest: a table is begun before its cells, each new cell closes the previous one, and ending
 * the table closes any cell and row still open. OpenHtmlPara writes a p or div, wrapping it in a
 * bordered div built by WriteBorder when the paragraph has borders.
 */
using System;

using CalvoTia.TE;

using hc = CalvoTia.HT.hc;

namespace CalvoTia.HT
{
	internal partial class COut : COp
	{
		/// <summary>
		/// Returns false as soon as any write fails. pCenteredTable is set only for the outermost
		/// table (level 0), so that caller can close the center element this method opens.
		/// </summary>
		internal bool BeginHtmlTable(hc.ClsHtmlOut html, int CurCellId, ref bool pCenteredTable, int level)
		{
			int h, w = 0, cp, PaddingScr, x = 0, y;
			int wL=0, wR=0, wT=0, wB=0;
			bool CenteredTable = false;
			bool UseDefaultCellSpacing;
			int TableWidth = 0, TableWidth2, LeftIndent = 0, CellId = 0;
			string str3;
			System.Drawing.Color clrL, dum;
			string str;
			int Flags = 0, CellFlags = 0, ParentCellId = 0;
			// ParentCellId is only a scratch target for the outputs this method ignores; only w
			// and CellFlags are kept from this call.
			tern.TerGetCellInfo(CurCellId,ref ParentCellId, ref ParentCellId, ref ParentCellId, ref ParentCellId,
								ref w, ref ParentCellId, ref ParentCellId,ref ParentCellId,ref CellFlags);
			System.Drawing.Color clr;
			tern.TerGetCellInfo2(CurCellId, out clr, out cp);
			tern.TerGetCellBorderColor(CurCellId, out clrL,out dum,out dum,out dum);
			tern.TerGetCellBorderWidth(CurCellId, out wL, out wR, out wT, out wB);
			// Pending line text is flushed first so it is not written inside the table markup.
			FlushHtmlLine(html);

			// A flow span still open is closed before the table starts, and FlowSpanType is
			// cleared so it is not closed a second time.
			if (e.FlowSpanType != 0)
				if (!WriteHtmlTag(html, "span", false, true))
					return false;
			e.FlowSpanType = 0;
			// Row data is requested with the negated cell id. x receives the width, where a
			// negative value is a percentage, and TableWidth receives a width in twips.
			tern.TerGetRowInfo(-CurCellId, ref ParentCellId, ref ParentCellId, ref x, ref ParentCellId,
							   ref ParentCellId, ref LeftIndent, ref Flags, ref ParentCellId,ref TableWidth);
			// Only the outermost table records centering; nested tables leave CenteredTable false.
			if (level==0)
				CenteredTable = True(Flags & 1);
			// A row with either of the alignment bits 1 or 2 (centered or right, as written below)
			// drops its left indent.
			if (True(Flags & 3))
				LeftIndent = 0;
			// The indent div is changed only when the indent differs from the one already open,
			// and the previous div is closed first, so consecutive tables with the same indent
			// share one div.
			if (LeftIndent != html.TableIndent && level==0)
			{
				if (html.TableIndent != 0)
					WriteHtmlTag(html, "div", false, true);
				html.TableIndent = LeftIndent;
				if (LeftIndent != 0)
				{
					if (!OpenHtmlTag(html, "div"))
						return false;
					// Twips convert to millimetres as value*254/14400; 1440 twips gives 25.4,
					// written as an integer.
					str3 = "margin-left: "+MulDiv(LeftIndent, 254, 14400).ToString()+"mm; ";

					// HtsFlags bit 262144 suppresses every style attribute in this file, while the
					// surrounding tags are still written.
					if (False(e.HtsFlags & 262144) && !WriteHtmlAttrib(html, "style", str3))
						return false;

					if (!CloseHtmlTag(html, true))
						return false;
				}
			}
			if (CenteredTable)
				WriteHtmlTag(html, "center", true, true);

			if (!OpenHtmlTag(html, "table"))
				return false;

			// TableAlign is reset for this level. EndHtmlTable tests its bit 2 to emit a clearing
			// break after a right-aligned table.
			html.table[level].TableAlign = 0;
			// For a right-to-left row with none of the bits in 3073 set, right alignment is
			// written explicitly and recorded as 2. This also keeps the assignment at the later
			// TableAlign check from overwriting it.
			if (True(Flags & 65536))
			{
				if (!WriteHtmlAttrib(html, "dir", "rtl"))
					return false;
				if (False(Flags & 3073))
				{
					if (!WriteHtmlAttrib(html, "align", "right"))
						return false;
					html.table[level].TableAlign = 2;
				}
			}

			//	Set table's border
			if (True(w)  &&  True(CellFlags & 131072)  && !WriteHtmlAttrib(html, "border", "1"))
				return false;

			//  Set -table's border color
			if (clrL != tc.CLR_AUTO)
			{
				ColorToString(clrL, out str);
			}
            
			//	Set table's width
			TableWidth2 = 0;
			// A negative x is emitted as a percentage, for example -50 becomes "50%". A positive x
			// is converted from twips to pixels and is also kept in TableWidth2 for the column
			// rescaling below.
			if (True(x))
			{
				if (x < 0)
				{
					TableWidth = Math.Abs(x);
					str = TableWidth.ToString();
					if (x < 0)
						str += "%";
				}
				else
				{
					TableWidth = TwipsToScrX(x);
					str = TableWidth.ToString();
					TableWidth2 = x;
				}
				if (!WriteHtmlAttrib(html, "width", str))
					return false;
			}
			else if (True(e.HtsFlags & 134217728) || True(CellFlags & 512))
			{
				// With no explicit width, the export option bit or cell flag 512 gives full width;
				// otherwise the row's TableWidth in twips is used.
				if (!WriteHtmlAttrib(html, "width", "100%"))
					return false;
			}
			else if (TableWidth > 0)
			{
				str = TwipsToScrX(TableWidth).ToString();
				if (!WriteHtmlAttrib(html, "width", str))
					return false;
				TableWidth2 = TableWidth;
			}
			//  Set table's alignment
			if (True(Flags & 1)  &&  !WriteHtmlAttrib(html, "align", "center"))
				return false;
			else if (True(Flags & 2)  &&  !WriteHtmlAttrib(html, "align", "right"))
				return false;

			// TableAlign takes the alignment bits of the row, unless the right-to-left branch
			// already set it.
			if (html.table[level].TableAlign==0)
				html.table[level].TableAlign = Flags & 3;

			// Padding and spacing values for this level are reset. BeginHtmlCell reads cellspacing
			// and cellpaddingScr when it computes cell widths.
			html.table[level].cellpadding = html.table[level].cellpaddingScr = html.table[level].cellspacing = PaddingScr = 0;

			html.table[level].CellIsEmpty = true;
			UseDefaultCellSpacing = true;
			// Unless HtsFlags bit 16 is set, the loop walks from the current cell, taking the next
			// id from the third output, until the id is 0 or less. The first cell without flag 256
			// turns default spacing off.
			if (False(e.HtsFlags & 16))
			{
				for (CellId=CurCellId;CellId > 0;)
				{
					tern.TerGetCellInfo(CellId,ref ParentCellId, ref ParentCellId, ref CellId, ref ParentCellId,
									    ref ParentCellId, ref ParentCellId,ref ParentCellId,ref ParentCellId,ref CellFlags);
					if (False(CellFlags & 256))
					{
						UseDefaultCellSpacing = false;
						break;
					}
				}
			}
			// Both outcomes leave cellspacing at 0; y carries it into the cellspacing attribute.
			if (UseDefaultCellSpacing)
				html.table[level].cellspacing = 0;
			y = html.table[level].cellspacing;

			//  Set the CELLPADDING and CELLSPACING attributes
			if (UseDefaultCellSpacing || (cp != 60 && (!e.InRtfToHtml || cp==0)))
			{
				// cp comes from TerGetCellInfo2. The cellpadding attribute itself is written as 0,
				// while the padding is kept in twips and in pixels (one less when w is set) for
				// BeginHtmlCell to subtract.
				ParentCellId = Math.Abs(cp);
				if (ParentCellId < 0)
					ParentCellId = 0;
				html.table[level].cellpadding = ParentCellId;
				ParentCellId=TwipsToScrX(ParentCellId);
				if (True(w)  &&  ParentCellId > 0)
					ParentCellId--;
				html.table[level].cellpaddingScr = ParentCellId;
				str = ParentCellId.ToString();
				if (!WriteHtmlAttrib(html, "cellpadding","0"))
					return false;
				if (UseDefaultCellSpacing)
				{
					str = y.ToString();
					if (!WriteHtmlAttrib(html, "cellspacing", str))
						return false;
				}
				else if (cp == 0)
				{
					if (!WriteHtmlAttrib(html, "cellspacing", "0"))
						return false;
				}
			}
			str3 = "";
			// Fixed layout needs known columns, and either the row bits in 1572864 clear or
			// HtsFlags2 bit 67108864 set. LayoutFixed also enables the column rescaling below and
			// the row-height rule in BeginHtmlCell.
			if (html.table[level].ColCount > 0 && (False(Flags & 1572864) || True(e.HtsFlags2 & 67108864)))
			{
				if (False(e.HtsFlags2 & 262144))
					str3+="table-layout: fixed; ";
				html.table[level].LayoutFixed = true;
			}
			else
				html.table[level].LayoutFixed = false;
			// CellFlags holds the flags from the most recent TerGetCellInfo call, which is the
			// cell where the spacing loop stopped if that loop ran.
			if (False(CellFlags & 131072))
			{
				str3 += "border-collapse: collapse; ";
				if (False(w))
					str3 += "border: none; ";
			}
			if (True(w))
			{
				// Equal widths on all sides produce one border-width. Otherwise only the first
				// nonzero side, checked left, right, top, bottom, is written, always under
				// border-left-width.
				if (wL == wR  &&  wL == wT  &&  wL == wB)
				{
					str3 += "border-width: " +TwipsToScrX(wL).ToString() + "px; ";
				}
				else if (wL > 0)
					str3 += "border-left-width: " +TwipsToScrX(wL).ToString() + "px; ";
				else if (wR > 0)
					str3 += "border-left-width: " +TwipsToScrX(wR).ToString() + "px; ";
				else if (wT > 0)
					str3 += "border-left-width: " +TwipsToScrX(wT).ToString() + "px; ";
				else if (wB > 0)
					str3 += "border-left-width: " +TwipsToScrX(wB).ToString() + "px; ";

				// A border color is written when one is set, or when default spacing is in use
				// with zero spacing.
				if (clrL != tc.CLR_AUTO || (UseDefaultCellSpacing && y == 0))
				{
					str = "";
					ColorToString(clrL, out str);
					str3 += "border-color: "+str+"; ";
				}
			}

			if (False(e.HtsFlags & 262144) && str3.Length > 0 && !WriteHtmlAttrib(html, "style", str3))
				return false;

			if (!CloseHtmlTag(html, true))
				return false;
			// Matched by the decrement in EndHtmlTable.
			html.IndentLevel++;
			if (html.table[level].ColCount > 0)
			{
				// Column widths are rescaled to sum to the table width. Example: columns 1000 and
				// 3000 (sum 4000) with table 2000 become 500 and 1500. Columns that are all zero
				// are left as they are.
				if (html.table[level].LayoutFixed && TableWidth2 > 0)
				{
					// Integer division truncates, so the rescaled widths can sum to slightly less
					// than TableWidth2.
					y = 0;
					for (h=0;h < html.table[level].ColCount;h++)
						y += html.table[level].ColWidth[h];
					
					if (y != TableWidth2 && y != 0)
						for (h = 0; h<html.table[level].ColCount; h++)
							html.table[level].ColWidth[h] = html.table[level].ColWidth[h]*TableWidth2/y;
				}
			
				if (!WriteHtmlTag(html, "colgroup", true, true)) // htmlcolgroup
					return false;
				html.IndentLevel++;
				// Each col element is opened, given a pixel width, and then closed with an
				// explicit closing tag.
				for (h=0;h < html.table[level].ColCount;h++)
				{
					if (!OpenHtmlTag(html, "col"))
						return false;
					TableWidth = TwipsToScrX(html.table[level].ColWidth[h]);
					str = TableWidth.ToString();
					if (!WriteHtmlAttrib(html, "width", str))
						return false;
					if (!CloseHtmlTag(html, false))
						return false;
					if (!WriteHtmlTag(html, "col", false, true))
						return false;
				}
				html.IndentLevel--;
				if (!WriteHtmlTag(html, "colgroup", false, true)) // /htmlcolgroup
					return false;
			}
			// BeginHtmlCell drops cells with flag 16 only after the first row, so this flag must
			// be set before any cell of the table.
			html.table[level].InFirstRow = true;
			if (level==0)
				pCenteredTable = CenteredTable;
			return true;
		}

		/// <summary>
		/// Closes elements in nesting order: paragraph, cell (th or td, as it was opened), row,
		/// thead, table. Each is closed only if its per-level open flag is set, and those flags are
		/// cleared.
		/// </summary>
		internal bool EndHtmlTable(hc.ClsHtmlOut html, int level)
		{
			if (e.ParaOpened)
				TerminatePara(html);
			if (e.CellOpen[level] && !WriteHtmlTag(html, e.OpenCellIsHdr[level] ? "th" : "td", false, false))
				return false;
			if (e.RowOpen[level] && !WriteHtmlTag(html, "tr", false, true))
				return false;
			// <thead>. After we know the data...
			if (e.THeadOpen[level])
			{
				// Any failure while closing thead is ignored; only the indent and the open flag
				// are reset.
				html.IndentLevel--;
				WriteHtmlTag(html, "thead", false, true);
				e.THeadOpen[level] = false;
			}
			e.CellOpen[level] = e.RowOpen[level] = false;
			FlushHtmlLine(html);
			html.IndentLevel--;
			if (!WriteHtmlTag(html, "table", false, true))
				return false;
			// After a right-aligned table a clearing break is written so that following content
			// starts below it, and the paragraph is marked as not empty.
			if (True(html.table[level].TableAlign & 2))
			{
				if (!WriteHtmlTag(html, "br clear='all' /", true, true))
					return false;
				html.ParaIsEmpty = false;
			}
			return true;
		}

		/// <summary>
		/// Returns false only when a write fails. LineNo is where the scan for the cell's first
		/// paragraph starts. pParaMarkProcessed is set only when StartNewPara is true and the
		/// method runs to the end.
		/// </summary>
		internal bool BeginHtmlCell(hc.ClsHtmlOut html,int LineNo, int CurCellId, bool IsTopCell, ref tc.StrTerField CurFld, int ParaFlags,
			ref bool pParaMarkProcessed, int level, bool StartNewPara)
		{
			int h,wL=0,wR=0,wT=0,wB=0,Flags=0,CellId = 0;
			int n=0, cp=0,p=0,q=0,s, buint256, MinHeight=0, RowHeight=0, RowWidth=0;
			int	L=0,w,x=0,shading=0;
			int VAlign, flow;
			string str,str2,str3,str4,str5;
			System.Drawing.Color clr2, clr, clrL, clrR, clrT, clrB;
			int level2=0;
			string file="";

			// CellId is scratch here. cp serves as the cell width in twips, p and q are the row
			// and column spans, and Flags holds the cell flags.
			tern.TerGetCellInfo(CurCellId,ref CellId, ref n, ref CellId, ref cp, ref L, ref shading, ref p, ref q, ref Flags);
			tern.TerGetCellInfo2(CurCellId, out clr, out buint256);
			tern.TerGetRowInfo(-CurCellId, ref MinHeight, ref RowHeight, ref CellId, ref CellId, ref CellId,
								ref CellId, ref CellId, ref CellId, ref RowWidth);
			flow = tern.TerGetCellParam2(16, CurCellId);
			html.TagParaStyles = 0;
			html.IgnoreText = false;
			html.table[level].CellIsEmpty = true;
			// Cells with flag 64, and cells with flag 16 outside the first row, produce no markup.
			// Their text is suppressed through IgnoreText, and the previous cell is not closed.
			if (True(Flags & 64) || (True(Flags & 16) && !html.table[level].InFirstRow))
			{
				html.IgnoreText = true;
				return true;
			}

			// The previous cell at this level is closed here, so callers only begin cells.
			EndHtmlCell(html,level);

			FlushHtmlLine(html);
			e.OpenCellIsHdr[level] = (True(Flags & 128) ? true : false);
			if (!OpenHtmlTag(html, e.OpenCellIsHdr[level] ? "th" : "td"))
				return false;
			e.CellOpen[level] = true;
			if (p > 1)
			{
				str2 = p.ToString();
				if (!WriteHtmlAttrib(html, "rowspan", str2))
					return false;
			}
			if (q > 1)
			{
				str2 = q.ToString();
				if (!WriteHtmlAttrib(html, "colspan", str2))
					return false;
			}
			// ALIGN
			if (True(ParaFlags & 1))
				WriteHtmlAttrib(html, "align", "center");
			else if (True(ParaFlags & 2))
				WriteHtmlAttrib(html, "align", "right");
			else if (True(ParaFlags & 2048) && False(e.HtsFlags & 16777216))
				WriteHtmlAttrib(html, "align", "justify");
			else
				WriteHtmlAttrib(html, "align", "left");

            // Bits 4096 and 8192 give middle and bottom, and 0 gives top. After a successful
            // valign write, or for value 12288 which writes none, the chain falls into the else
            // block that writes the rest of the cell.
            VAlign = Flags & 12288;
            if (VAlign == 4096 && !WriteHtmlAttrib(html, "valign", "middle"))
                return false;
            else if (VAlign == 8192 && !WriteHtmlAttrib(html, "valign", "bottom"))
                return false;
            else if (VAlign == 0 && !WriteHtmlAttrib(html, "valign", "top"))
                return false;
			else
			{
				// For a pixel width, the cell width in twips loses the cell spacing when n > 0 and
				// is converted. It then loses half the left and right border pixels and twice the
				// padding, with 1 as the floor. Example: 100 px with 2 px borders and 3 px padding
				// gives 100-2-6 = 92.
				if (False(e.HtsFlags & 134217728) && (True(Flags & 256) ||
					True(e.HtsFlags & 16)))
				{
					w = cp;
					tern.TerGetCellBorderWidth(CurCellId,out wL, out wR, out wT, out wB);

					if (n > 0)	// Subtract gap
						w -= html.table[level].cellspacing;
					w = TwipsToScrX(w);

					if (wL > 0)
					{
						wL = TwipsToScrX(wL);
						if (wL == 0)
							wL = 1;
					}
					if (wR > 0)
					{
						wR = TwipsToScrX(wR);
						if (wR == 0)
							wR = 1;
					}
					w -= (wL+wR)/2;

					w -= 2 * html.table[level].cellpaddingScr;

					if (w < 1)
						w = 1;
					str2 = w.ToString();
					if (!WriteHtmlAttrib(html, "width", str2))
						return false;
				}
				else if (True(e.HtsFlags & 134217728) || True(Flags & 512))
				{
					// The percentage is cp*100/RowWidth, so 3000 of 6000 gives 50. With HtsFlags
					// bit 536870912 and a negative parameter 0, that value's magnitude is used
					// instead. The result is clamped to 1..100.
					tern.TerGetCellParam(0,CurCellId, out level2);
					if (!True(e.HtsFlags & 536870912) || level2 >= 0)
						w = MulDiv(cp, 100, RowWidth);
					else
						w = -level2;
					if (w < 1)
						w = 1;
					if (w > 100)
						w = 100;
					str2 = w.ToString();
					str2 += "%";
					if (!WriteHtmlAttrib(html, "width", str2))
						return false;
				}
				// RowHeight
				if (True(RowHeight))
				{
					str2 = "";
					// With fixed layout and a positive row height, the larger of that height and
					// MinHeight is used. Otherwise the absolute row height is used.
					if (html.table[level].LayoutFixed && RowHeight > 0)
					{
						w = Math.Abs(RowHeight);
						if (MinHeight > w)
							w = MinHeight;
						str2 = TwipsToScrY(w).ToString();
					}
					else
						str2 = TwipsToScrY(Math.Abs(RowHeight)).ToString();

					if (str2 != "" && !WriteHtmlAttrib(html, "height", str2))
						return false;
				}
				// QFN
				for (h=0;h < e.TotalTags;h++)
					if (e.TagTbl[h].type == 1 && e.TagTbl[h].id == CurCellId)
						break;
				// The first tag-table entry of type 1 for this cell supplies the qfn attribute.
				if (h < e.TotalTags && !WriteHtmlAttrib(html, "qfn", e.TagTbl[h].data1))
					return false;

				// Color
				if (clr != hc.CLR_WHITE)
				{
					ColorToString(clr, out str2);

					if (!WriteHtmlAttrib(html, "bgcolor",str2))
						return false;
				}
				else if (shading > 0)
				{
					// Shading percent becomes a grey level: 25 gives 255-6375/100 = 192, so the
					// background is (192,192,192).
					p = 255-255*shading/100;
					clr2 = System.Drawing.Color.FromArgb(p,p,p);
					ColorToString(clr2, out str2);
					if (!WriteHtmlAttrib(html, "bgcolor",str2))
						return false;
				}

				// Parameters 10 to 13 are the left, right, top and bottom padding. Each is written
				// only when the call succeeds and the value is positive. Top and bottom also use
				// the horizontal conversion.
				str3 = "";
				if (tern.TerGetCellParam(10,CurCellId,out x) && x > 0)
					str3 += "padding-left: " +TwipsToScrX(x).ToString()+"px; ";
				if (tern.TerGetCellParam(11,CurCellId,out x) && x > 0)
					str3 += "padding-right: " +TwipsToScrX(x).ToString()+"px; ";
				if (tern.TerGetCellParam(12,CurCellId,out x) && x > 0)
					str3 += "padding-top: " +TwipsToScrX(x).ToString()+"px; ";
				if (tern.TerGetCellParam(13,CurCellId,out x) && x > 0)
					str3 += "padding-bottom: " +TwipsToScrX(x).ToString()+"px; ";

				// Unless flag 131072 is set, borders go into the style. Identical widths and
				// colors produce one border shorthand; otherwise all four sides are written. Any
				// nonzero twip width that rounds to 0 pixels is raised to 1.
				if (False(Flags & 131072))
				{
					tern.TerGetCellBorderWidth(CurCellId,out wL, out wR, out wT, out wB);
					tern.TerGetCellBorderColor(CurCellId,out clrL, out clrR,out clrT,out clrB);
					x = TwipsToScrX(wL);
					if (x == 0 && wL > 0)
						x = 1;

					if (wL==wR && wL==wT && wL==wB && clrL==clrR && clrL==clrT && clrL==clrB)
					{
						// A zero-width uniform border becomes border: none only when HtsFlags3 bit
						// 4 is set. Otherwise a 0px solid border is written.
						if (True(e.HtsFlags3 & 4) && x == 0)
							str3 += "border: none; ";
						else
						{
							ColorToString(clrL, out str);
							str3 += "border: solid "+str+" "+x.ToString()+"px; ";
						}
					}
					else
					{
						wL = TwipsToScrX(wL) == 0 && wL > 0 ? 1 : TwipsToScrX(wL);
						wR = TwipsToScrX(wR) == 0 && wR > 0 ? 1 : TwipsToScrX(wR);
						wT = TwipsToScrY(wT) == 0 && wT > 0 ? 1 : TwipsToScrY(wT);
						wB = TwipsToScrY(wB) == 0 && wB > 0 ? 1 : TwipsToScrY(wB);

						ColorToString(clrL, out str);
						ColorToString(clrR, out str2);
						ColorToString(clrT, out str4);
						ColorToString(clrB, out str5);
						str3 += "border-left:solid "+str+" "+wL.ToString()+"px; ";
						str3 += "border-right:solid "+str2+" "+wR.ToString()+"px; ";
						str3 += "border-top:solid "+str4+" "+wT.ToString()+"px; ";
						str3 += "border-bottom:solid "+str5+" "+wB.ToString()+"px; ";
					}
				}

				if (flow != 0)
					str3 += " writing-mode: tb-rl;";
                              
  				if (True(Flags & 16777216))
					str3 += " white-space: nowrap;";

				if (True(Flags & 33554432))
					str3 += " break-word;word-break:break-all;";

				if (False(e.HtsFlags & 262144) && str3.Length > 0 && !WriteHtmlAttrib(html, "style", str3))
					return false;
				if (!CloseHtmlTag(html, false))
					return false;

				// The center, right and justify bits of the paragraph (mask 2051) go to
				// TagParaStyles. A header cell without them gets bit 1.
				if (True(s = (ParaFlags & 2051)))
					html.TagParaStyles |= s;
				else if (True(Flags & 128))
					html.TagParaStyles |= 1;

				// The top cell stops after its tag; paragraph handling happens only for other
				// cells.
				if (IsTopCell)
					return true;

				if (StartNewPara)
				{
					//since the next line can be a different type of line than the current one
					//the decision for making it b/w para or a table must be done here
					
					bool bIsBetweenPara = true;
					// Lines are scanned from LineNo until parameter 12 or 6 returns 9999, or until
					// a line of another cell is reached. A following cell nested deeper than this
					// level, or a line of this cell with nonzero flags, means the content is not a
					// simple paragraph.
					int iLineId = LineNo;
					int iLineFlags;
					int iCellId;

					do
					{
						iLineFlags = tern.TerGetLineParam(iLineId, 12);
						iCellId = tern.TerGetLineParam(iLineId, 6);

						if (iLineFlags == 9999 || iCellId == 9999)
							break;
						if (iCellId != CurCellId)
						{
							if (iCellId > 0 && tern.TerGetCellParam2(2, iCellId) > level)
								bIsBetweenPara = false;
							break;
						}
						else if (True(iLineFlags))
							bIsBetweenPara = false;

						if (bIsBetweenPara == false)
							break;
	
						iLineId++;
					}while(true);

					// WritingTableEnclosure stops OpenHtmlPara from writing a dir attribute for
					// this paragraph.
					html.WritingTableEnclosure = true;
					if (bIsBetweenPara && !OpenHtmlPara(html, ref CurFld))
						return false;
					html.WritingTableEnclosure = false;
					// Even when the cell is not a simple paragraph, a paragraph with indents is
					// opened so that its margins are kept, and it is marked open for
					// TerminatePara.
					if (!bIsBetweenPara && (CurFld.ParaLeftIndent != 0 || CurFld.ParaRightIndent != 0 || CurFld.ParaFirstIndent != 0))
					{
						if (!OpenHtmlPara(html, ref CurFld))
							return false;
						e.ParaOpened = true;
					}
					// A one-character field holding code 19 gets a non-breaking space so the cell
					// keeps its height. The space is wrapped in a span sized from the font's
					// height in twips, for example 240/20 = 12.0pt.
					if (!IsTopCell && CurFld.LineLen == 1 && CurFld.text[0] == 19)
					{
						int FontId = CurFld.font[0];
						bool SpanOpened = false;

						if (tern.GetFontInfo2(FontId, ref file, ref level2, ref buint256))
						{
							SpanOpened = true;
							if (!OpenHtmlTag(html, "span"))
								return false;
							str3 = "font-size: "+FloatToStr(level2/20.0f, 1)+"pt;";
							if (False(e.HtsFlags & 262144) && !WriteHtmlAttrib(html, "style",str3))
								return false;
							if (!CloseHtmlTag(html, false))
								return false;
						}
						if ((!bIsBetweenPara || !e.DivForPara) && !WriteHtmlText(html, "&nbsp;"))
							return false;
						if (SpanOpened && !WriteHtmlTag(html, "span", false, false))
							return false;
					}
					if (bIsBetweenPara)
					{
						// CellInPara tells EndHtmlCell to close a div for this cell. ParaOpened is
						// cleared so that TerminatePara does not also close it.
						html.table[level].CellInPara = true;
						e.ParaOpened = false;
						pParaMarkProcessed = true;
					}
					else
					{
						html.table[level].CellInPara = false;
						pParaMarkProcessed = true;
					}
				}
				return true;
			}
		}
					
		/// <summary>
		/// Safe to call with no cell open, as BeginHtmlCell does for a row's first cell. It closes
		/// the paragraph, the cell's div and the wrapper, then th or td, and always leaves CellOpen
		/// cleared.
		/// </summary>
		internal bool EndHtmlCell(hc.ClsHtmlOut html, int level)
		{
			string cellElement = "div";	// The value of this variable will be used while writing HTML tags for cell
			if (e.ParaOpened)
				TerminatePara(html);
			if(html.table[level].CellInPara)
				WriteHtmlTag(html,cellElement, false, true);
			html.table[level].CellInPara=false;
			CloseDevWrapper(html);
			if (e.CellOpen[level])
			{
				// With option 268435456 an empty cell gets &nbsp; so browsers still draw it.
				if(True(e.HtsFlags & 268435456) && html.table[level].CellIsEmpty)
				{
					if(!WriteHtmlText(html,"&nbsp;"))
						return false;
				}
				if(!WriteHtmlTag(html, e.OpenCellIsHdr[level] ? "th" : "td", false, false))
					return false;
			}
			e.CellOpen[level]=false;
			return true;
		}

		//
		//	Para
		//
		internal bool OpenHtmlPara(hc.ClsHtmlOut html, ref tc.StrTerField CurFld)
		{
			int h, l, height;
			int ParaFlags = CurFld.ParaFlags;
			string str, str2;
			bool isDiv;
			bool NewDivWrapper=false;
			bool shaded;
			System.Drawing.Color color = tc.CLR_WHITE;
			int topspacing=0, bottomspacing=0, linespacing=100, minspacing=0;
			int paraflow=0;

			//
			//	Initialization
			//
			e.DivForPara = !True(e.HtsFlags & 8) && CurFld.ParaSpaceAfter == 0 && CurFld.ParaSpaceBetween == 0;
			// Paragraphs inside a table cell always use div.
			if (CurFld.ParaCellId > 0)	// when the para. is in the table don't use <P>
				e.DivForPara = true;
			if (e.DivForPara)
				str = "div";
			else
				str = "p";

			if (!FlushHtmlLine(html))
				return false;
			// Any htmlblock tag on the line is written before the paragraph tag.
			WriteHtmlRawBlock(html, CurFld.CurLine);
			h = tern.TerGetLineParam(CurFld.CurLine, 1);
			l = tern.TerGetLineParam(CurFld.CurLine, 2);
			shaded = false;
			html.IsMixPara = tern.TerIsMixPara(CurFld.CurLine);

			if (True(l & 32))
				paraflow = tern.TerGetParaParam(CurFld.CurLine,false,1);

			if (True(CurFld.ParaFlags & 2))
				shaded = true;

			tern.TerGetParaParam(CurFld.CurLine, false, 3, out color);

			// -999999 means the value is unset, so the default is used.
			if ((topspacing = tern.TerGetParaParam(CurFld.CurLine,false,4)) == -999999)
				topspacing = 0;
			if ((bottomspacing = tern.TerGetParaParam(CurFld.CurLine,false,5)) == -999999)
				bottomspacing = 0;
			// Divs get 270 twips of top or bottom spacing when ParaFlags bit 131072 or 262144 asks
			// for it and no spacing is set.
			if (topspacing == 0 && e.DivForPara && True(CurFld.ParaFlags & 131072))
				topspacing = 270;
			if (bottomspacing == 0 && e.DivForPara && True(CurFld.ParaFlags & 262144))
				bottomspacing = 270;
			if ((minspacing = tern.TerGetParaParam(CurFld.CurLine,false,6)) == -999999)
				minspacing = 0;
			if ((linespacing = tern.TerGetParaParam(CurFld.CurLine,false,7)) == -999999)
			linespacing = 100;


			html.ParaIsEmpty = true;

			// Avoid <p> or <div> if possible...
			isDiv = !True(ParaFlags & 2051) && CurFld.ParaLeftIndent == 0 && CurFld.ParaRightIndent == 0 && CurFld.ParaFirstIndent == 0 &&
				IsSameColor(color, tc.CLR_WHITE) && !shaded && topspacing == 0 && bottomspacing == 0 && linespacing == 100 &&
				False(h & 1536) && False(CurFld.ParaFlags & 192) && paraflow == 0;

			if (isDiv && True(e.HtsFlags2 & 4096))
				isDiv=false;

			// isDiv is true when nothing needs styling: no alignment, indents, color, shading,
			// spacing, line spacing, borders or flow. If the paragraph does not use a div and
			// isDiv is true, a bare p is written and the method returns. HtsFlags2 bit 4096 turns
			// isDiv off so that the full path can write dir.
			if (!(e.DivForPara || !isDiv))
				return WriteHtmlTag(html, str, true, false);

			//
			// OPEN DIV before PARA
			//
			if (True(h & 1536) || True(CurFld.ParaFlags & 192))	// open the DIV wrapper with the border attributes
			{
				// Border lines (h bits 1536) or side borders (ParaFlags bits 192) put the border
				// style on a wrapper div. HasDevWrapper lets CloseDevWrapper, called from
				// EndHtmlCell, close it.
				if (!OpenHtmlTag(html, "div"))
					return false;
				html.HasDevWrapper = true;
				NewDivWrapper = true;
				str2 = "";
				WriteBorder(ref str2, h, CurFld);
				if (False(e.HtsFlags & 262144) && str2 != "" && !WriteHtmlAttrib(html, "style", str2))
					return false;
				if (!CloseHtmlTag(html, false))
					return false;
			}
			if (!OpenHtmlTag(html, str)) // open PARA
				return false;

			//
			// Inside PARA 
			//
			if (shaded)
			{
				// The shaded state comes from ParaFlags bit 2, so this branch writes align=right
				// and skips the others.
				if (!WriteHtmlAttrib(html, "align", "right"))
					return false;
			}
			else
			{
				if (True(ParaFlags & 1) && !WriteHtmlAttrib(html, "align", "center"))
					return false;
				if (True(ParaFlags & 2048) && False(l & 32) &&
                    !WriteHtmlAttrib(html, "align", "justify"))
					return false;
				// A div gets an explicit left alignment unless it is centered or justified (mask
				// 2049).
				if (e.DivForPara && !True(ParaFlags & 2049) && !WriteHtmlAttrib(html, "align", "left"))
					return false;
				// Justified text with flow (l bit 32) is written with left alignment instead of
				// justify.
				if (True(ParaFlags & 2048) && True(l & 32) &&
                    !WriteHtmlAttrib(html, "align", "left"))
					return false;
			}

			html.ParaFlow = paraflow;
			e.FlowSpanType = 0;
			if (!html.WritingTableEnclosure)	// In case this para is in the beginning of the table, don't put the DIR attribute here
			{
				if (paraflow == 2)
				{
					if (!WriteHtmlAttrib(html, "dir", "rtl"))
						return false;
				}
				else if (True(e.HtsFlags2 & 4096))
				{
					if (!WriteHtmlAttrib(html, "dir", "ltr"))
						return false;
				}
			}

			//
			//STYLE=
			//
			str2 = "";
			bool _bIndent = false;

			if (CurFld.ParaLeftIndent != 0 || CurFld.ParaRightIndent != 0 
				|| CurFld.ParaFirstIndent != 0 || topspacing != 0 || bottomspacing != 0)
			{
				// ParaFlags bit 8 suppresses all margins. A spacing of exactly 1 twip counts as 0,
				// and inside a wrapper negative indents are clamped to 0.
				if (!True(CurFld.ParaFlags & 8))
				{
					if (topspacing == 1)
						topspacing = 0;
					if (bottomspacing == 1)
						bottomspacing = 0;

					if (html.HasDevWrapper)
					{
						if (CurFld.ParaLeftIndent < 0)
							CurFld.ParaLeftIndent = 0;
						if (CurFld.ParaRightIndent < 0)
							CurFld.ParaRightIndent = 0;
					}

					str2 += "margin-left:"+MulDiv(CurFld.ParaLeftIndent, 254, 14400).ToString()+"mm; ";
					str2 += "margin-right:"+MulDiv(CurFld.ParaRightIndent, 254, 14400).ToString()+"mm; ";
					str2 += "text-indent:"+MulDiv(CurFld.ParaFirstIndent, 254, 14400).ToString()+"mm; ";
					// With a new wrapper, spacing becomes padding and margins are set to 0. For
					// example, 270 twips becomes 270*254/14400 = 4.7625mm.
					if (NewDivWrapper)
					{
						str2 += "padding-top:"+FloatToStr(topspacing*254f/14400f)+"mm; ";
						str2 += "padding-bottom:"+FloatToStr(bottomspacing*254f/14400f)+"mm; ";
						str2 += "margin-top:0mm; ";
						str2 += "margin-bottom:0mm; ";
					}
					else
					{
						str2 += "margin-top:"+FloatToStr(topspacing*254f/14400f)+"mm; ";
						str2 += "margin-bottom:"+FloatToStr(bottomspacing*254f/14400f)+"mm; ";
					}
					_bIndent = true;
				}
			}
			// A p without indent styling gets zero vertical margins, so only the spacing given by
			// the document applies.
			if (!_bIndent && !e.DivForPara && False(CurFld.ParaFlags & 8))
				str2+="margin-top:0; margin-bottom:0; ";

			if (linespacing != 100 && tern.TerGetLineParam(CurFld.CurLine,3) == 1 && True(h & 1))
				linespacing = 100;

			if (linespacing!=100)
			{
				str2 += "line-height: "+linespacing+"%; ";
			}
			else 
			{
				// With normal line spacing, the line height from parameter 14 loses the top
				// spacing, and the bottom spacing when h bit 1 is set. It is then written in
				// points: 300-60 = 240 twips gives 12pt.
				height = tern.TerGetLineParam(CurFld.CurLine, 14);
				height-=topspacing;
				if (True(h & 1))
                    height -= bottomspacing;
				if (height > 0)
				{
                    if (minspacing != 0)
                        str2 += "line-height: " +(height/20).ToString() + "pt; ";
                    str2 += "min-height: " + (height/20).ToString() + "pt; ";
				}
			}

			if (!IsSameColor(color, tc.CLR_WHITE))
			{
                str2 += "background: ";
				ColorToString(color, out str);
                str2 += str + "; ";
			}

			if (False(e.HtsFlags & 262144) && str2!="" && !WriteHtmlAttrib(html,"style",str2))
				return false;

			if (!CloseHtmlTag(html, false))
				return false;
				
			return true;
		}

        /// <summary>
        /// Always returns true. Parameter 3 of the line gives a count, and the tag at the position
        /// before it is read. If that tag is named htmlblock (case-insensitive) and its file text
        /// is not empty, the text is written as is.
        /// </summary>
        internal bool WriteHtmlRawBlock(hc.ClsHtmlOut html,int line)
        {
            int h;
			int l = 0;
            string file="", str="";
            
            h=tern.TerGetLineParam(line, 3);
            if (tern.TerGetTagEx(line, h-1, 0, ref str, ref file, ref l, ref l) == 0)
                return true;
            if (strcmpi(str, "htmlblock") == 0 && file.Length > 0)
                WriteHtmlText(html, file);
            return true;
        }

        /// <summary>
        /// Appends CSS border declarations to str and always returns true. ParaFlags bit 256
        /// selects double borders (6px or 3px) over solid ones (2px or 1px), with bit 512 choosing
        /// the thicker width. Every side takes its color from paragraph parameter 2, read with the
        /// negated pfmt.
        /// </summary>
        internal bool WriteBorder(ref string str, int LineFlags, tc.StrTerField CurFld)
        {
            int h,l;
            int n = 0;
            System.Drawing.Color clr;
            string str2;

            if (True(LineFlags & 512))
            {
                if (True(CurFld.ParaFlags & 256))
                {
                    str+="border-top: double ";
                        if (True(CurFld.ParaFlags & 512))
                            str+="6px ";
                        else
                            str+="3px ";
                }
                else
                {
                    str+="border-top: solid ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="2px ";
                    else
                        str+="1px ";
                }
                tern.TerGetParaParam(-CurFld.pfmt, false, 2,out clr);
                ColorToString(clr, out str2);
                str+=str2+"; ";
            }
            // When the line has neither bit 1 nor bit 2 set, the scan runs to the line count from
            // TerGetParam(1) and uses the flags of the first later line that has one of them. If
            // no such line exists, the last line's flags are used.
            n = LineFlags;
            if (False(LineFlags & 3))
            {
                l = tern.TerGetParam(1);
                for (h=CurFld.CurLine;h < l;h++)
                {
                    n = tern.TerGetLineParam(h,1);
                    if (True(n & 3))
                    {
                        break;
                    }
                }
            }

            // Bit 1024 of the chosen flags adds the bottom border.
            if (True(n & 1024))
            {
                if (True(CurFld.ParaFlags & 256))
                {
                    str+="border-bottom: double ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="6px ";
                    else
                        str+="3px ";
                }
                else
                {
                    str+="border-bottom: solid ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="2px ";
                    else
                        str+="1px ";
                }
                tern.TerGetParaParam(-CurFld.pfmt, false, 2, out clr);
                ColorToString(clr,out str2);
                str+=str2+"; ";
            }
            // ParaFlags bits 64 and 128 add the left and right borders.
            if (True(CurFld.ParaFlags & 64))
            {
                if (True(CurFld.ParaFlags & 256))
                {
                    str+="border-left: double ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="6px ";
                    else
                        str+="3px ";
                }
                else
                {
                    str+="border-left: solid ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="2px ";
                    else
                        str+="1px ";
                }
                tern.TerGetParaParam(-CurFld.pfmt, false, 2, out clr);
                ColorToString(clr, out str2);
                str+=str2+"; ";
            }
            if (True(CurFld.ParaFlags & 128))
            {
                if (True(CurFld.ParaFlags & 256))
                {
                    str+="border-right: double ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="6px ";
                    else
                        str+="3px ";
                }
                else
                {
                    str+="border-right: solid ";
                    if (True(CurFld.ParaFlags & 512))
                        str+="2px ";
                    else
                        str+="1px ";
                }
                tern.TerGetParaParam(-CurFld.pfmt, false, 2, out clr);
                ColorToString(clr, out str2);
                str+=str2+"; ";
            }
            return true;
        }
	}
}
