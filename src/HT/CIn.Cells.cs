/*
 * Turns an HTML table cell's properties into cell settings for the tern editor. GetCellProps fills
 * a cell record from three sources, in order: the current group's style bit masks, the tag's plain
 * attributes, and its inline style attribute, so later sources override earlier ones. SetCellId
 * then sends the gathered values from the table's current cell record to tern to create the cell.
 * CreateColSpanCells adds cells for columns still covered by a row span from an earlier row.
 * GetTablePtr picks the table record for the current nesting level. The shared e.TempString field
 * is overwritten by each attribute lookup.
 */
namespace CalvoTia.HT
{
	internal partial class CIn : COp
	{
		/// <summary>
		/// Fills cell from style and attribute data and may also change tbl (RowHeight, and
		/// SpanHeight, TextAngle and IsHidden on tbl.cell) and group[grp] (text colours, spacing
		/// and wrap flags). Steps run in a fixed order, and a later match replaces an earlier
		/// value. The only return is true.
		/// </summary>
		bool GetCellProps(hc.ClsHtml html, ref hc.StrHtmlCell cell)
		{
			int grp=html.GroupLevel;
			bool mode;
			int inl,ic;
			System.Drawing.Color uval;
			hc.ClsHtmlGroup [] group=html.group;
			hc.ClsHtmlTable tbl=GetTablePtr(html);
			string str;
			string p;
			bool is_pct=false;

			ic=group[grp].StyId;
			inl=0;
			// Bits 256 and 512 of StyProp2Used mark left and right padding. The half-sum becomes
			// the shared cellpadding: the old cellpadding is taken out of CellMargin in twips
			// before the new one is added. For example, left 120 and right 60 give inl 90.
			if(True(group[grp].StyProp2Used & 256))
			{
				cell.CellPaddingLeft=e.HtsStyle[ic].PaddingLeft;
				inl+=e.HtsStyle[ic].PaddingLeft;
			}
			if(True(group[grp].StyProp2Used & 512))
			{
				cell.CellPaddingRight=e.HtsStyle[ic].PaddingRight;
				inl+=e.HtsStyle[ic].PaddingRight;
			}
			if(inl>0)
			{
				inl/=2;
				cell.CellMargin-=ScrToTwipsX(cell.cellpadding);
				cell.cellpadding=TwipsToScrX(inl);
				cell.CellMargin+=inl;
			}
			if(True(group[grp].StyProp2Used & 1024))
				cell.CellPaddingTop=TwipsToScrY(e.HtsStyle[ic].PaddingTop);
			if(True(group[grp].StyProp2Used & 2048))
				cell.CellPaddingBot=TwipsToScrY(e.HtsStyle[ic].PaddingBot);
			
			// Width sums below are multiplied by ColSpan, so a zero or negative span would cancel
			// or flip them.
			if(tbl.ColSpan<1) tbl.ColSpan=1;
			if(True(group[grp].StyPropUsed & 131072))
			{
				cell.CellWidth=group[grp].width;
				// Only positive widths get spacing and padding added: twice
				// (cellspacing+cellpadding) in twips for each spanned column. With spacing 2,
				// padding 1 and ColSpan 2, ScrToTwipsX(6)*2 is added.
				if(cell.CellWidth>0)
					cell.CellWidth+=(ScrToTwipsX(2*(cell.cellspacing+cell.cellpadding))*tbl.ColSpan);
			}
			else if(ExtractHtmlAttrib(html.CtrlArgs,"width",out e.TempString))
			{
				cell.CellWidth=this.SizeToTwips(e.TempString,true,true,ref is_pct);
				if(cell.CellWidth>0)
					cell.CellWidth+=(ScrToTwipsX(2*(cell.cellspacing+cell.cellpadding))*tbl.ColSpan);
			}
			else cell.CellWidth=0;
			int cw,ch;
			if(True(group[grp].StyPropUsed & 262144))
			{
				ch=group[grp].height;
				// A single-row cell can only raise the row height. A cell spanning rows keeps its
				// height separately in SpanHeight.
				if(tbl.RowSpan==1 && ch>tbl.RowHeight)
					tbl.RowHeight=ch;
				if(tbl.RowSpan>1 && ch>0)
					tbl.cell.SpanHeight=ch;
			}
			else if(ExtractHtmlAttrib(html.CtrlArgs,"height",out e.TempString))
			{
				cw=e.TempString.Length;
				// A height attribute ending in '%' is ignored. A plain number is read as screen
				// units and converted with the X scale.
				if(cw>0 && e.TempString[cw-1]!='%')
				{
					ch=ToInt(e.TempString);
					ch=ScrToTwipsX(ch);
					if(tbl.RowSpan==1 && ch>tbl.RowHeight)
						tbl.RowHeight=ch;
					if(tbl.RowSpan>1 && ch>0)
						tbl.cell.SpanHeight=ch;
				}
			}
			if(True(group[grp].StyPropUsed & 512))
			{
				cell.CellBackColor=group[grp].StyBkColor;
				// When the style gives a cell background, the text background is set to white.
				group[grp].TextBkColor=CalvoTia.TE.tc.CLR_WHITE;
			}
			else if(ExtractHtmlAttrib(html.CtrlArgs,"bgcolor",out e.TempString))
			{
				cell.CellBackColor=ExtractColor(e.TempString);
				// White is stored as CLR_WHITE_FORCE rather than CLR_WHITE. The same swap is made
				// wherever a cell colour is parsed below.
				if(IsSameColor(cell.CellBackColor,CalvoTia.TE.tc.CLR_WHITE)) cell.CellBackColor=CalvoTia.TE.tc.CLR_WHITE_FORCE;
			}
			else if(ExtractHtmlAttrib(html.CtrlArgs,"background-color",out e.TempString))
			{
				// "transparent" and "inherit" leave the background unset.
				if(strcmpi(e.TempString,"transparent")!=0 && strcmpi(e.TempString,"inherit")!=0)
				{
					cell.CellBackColor=ExtractColor(e.TempString);
					if(IsSameColor(cell.CellBackColor,CalvoTia.TE.tc.CLR_WHITE)) cell.CellBackColor=CalvoTia.TE.tc.CLR_WHITE_FORCE;
					group[grp].TextBkColor=cell.CellBackColor;
				}
			}
			if(True(group[grp].StyPropUsed & 256))
			{
				group[grp].TextColor=group[grp].StyColor;
			}
			string id;
			if(ExtractHtmlAttrib(html.CtrlArgs,"background",out e.TempString)
			   || ExtractHtmlAttrib(html.CtrlArgs,"background-image",out e.TempString))
			{
				id=e.TempString;
				cell.PictId=InsertHtmlPict(id,0);
			}
			else cell.PictId=0;

			if(True(group[grp].StyPropUsed & 65536))
			{
				// 3075 is 1|2|1024|2048, the four horizontal alignment bits, so they are cleared
				// before one is set.
				hc.ResetUintFlag(ref cell.CellAlign,3075);
				cell.CellAlign=group[grp].ParaFlags & 3075;
			}
			else if(ExtractHtmlAttrib(html.CtrlArgs,"align",out e.TempString)
				 || ExtractHtmlAttrib(html.CtrlArgs,"text-align",out e.TempString))
			{
				hc.ResetUintFlag(ref cell.CellAlign,3075);
				if(OurCmp(e.TempString,"center")) cell.CellAlign|=1;
				if(OurCmp(e.TempString,"middle")) cell.CellAlign|=1;
				if(OurCmp(e.TempString,"right")) cell.CellAlign|=2;
				if(OurCmp(e.TempString,"justify")) cell.CellAlign|=2048;
				if(OurCmp(e.TempString,"left")) cell.CellAlign|=1024;
			}
			if(True(group[grp].StyPropUsed & 4096))
			{
				// Maps the style's valign codes to cell flags: 1 gives 0, 3 gives 4096, 2 gives
				// 8192, 4 gives 65536, and any other code gives 0.
				inl=group[grp].sty.valign;
				if (inl==1)
					cell.CellVertAlign=0;
				else if(inl==3)
					cell.CellVertAlign=4096;
				else if(inl==2)
					cell.CellVertAlign=8192;
				else if(inl==4)
					cell.CellVertAlign=65536;
				else cell.CellVertAlign=0;
			}
			else if(ExtractHtmlAttrib(html.CtrlArgs,"valign",out e.TempString))
			{
				if(OurCmp(e.TempString,"center")) cell.CellVertAlign=4096;
				else if(OurCmp(e.TempString,"middle")) cell.CellVertAlign=4096;
				else if(OurCmp(e.TempString,"bottom")) cell.CellVertAlign=8192;
				else cell.CellVertAlign=0;
			}
			else
			{
				// If neither style nor attribute sets it, a tag word found within "td,th" takes
				// the row's vertical alignment.
				if(!("td,th".IndexOf(html.OrigCurWord)<0))
					cell.CellVertAlign=tbl.row.CellVertAlign;
				else
					cell.CellVertAlign=0;
			}
			string st;
			string ln;
			string w1s;
			int NumOfMargins;
			string [] aargs;
			int nnn,w1;
			bool n1;
			
			// Table rules 1, 2 and 3 give 20-twip borders on all sides, top and bottom only, or
			// left and right only.
			if(tbl.rules==1)
			{
				cell.Border3D=false;
				cell.CellTopWidth=cell.CellBotWidth=cell.CellLeftWidth=cell.CellRightWidth=20;
			}
			else if(tbl.rules==2)
			{
				cell.Border3D=false;
				cell.CellTopWidth=cell.CellBotWidth=20;
			}
			else if(tbl.rules==3)
			{
				cell.Border3D=false;
				cell.CellRightWidth=cell.CellLeftWidth=20;
			}
			// 85 is 1|4|16|64, the four per-side width bits. If any is set, all widths are zeroed
			// first, so sides the style does not name end with no border.
			if(True(group[grp].StyProp2Used & 85))
			{
				cell.Border3D=false;
				cell.CellTopWidth=cell.CellBotWidth=cell.CellLeftWidth=cell.CellRightWidth=0;
			}
			// A uniform style width is applied before the per-side values below, which then
			// override single sides.
			if(True(group[grp].StyPropUsed & 4194304))
			{
				cell.CellTopWidth=cell.CellBotWidth=cell.CellLeftWidth=cell.CellRightWidth=group[grp].sty.BorderWidth;
			}
			if(True(group[grp].StyPropUsed & 8388608))
			{
				cell.CellTopColor=cell.CellBotColor=cell.CellLeftColor=cell.CellRightColor=group[grp].sty.BorderColor;
			}
			if(True(group[grp].StyProp2Used & 1)) cell.CellTopWidth=group[grp].sty.BrdrTopWidth;
			if(True(group[grp].StyProp2Used & 4)) cell.CellBotWidth=group[grp].sty.BrdrBotWidth;
			if(True(group[grp].StyProp2Used & 16)) cell.CellLeftWidth=group[grp].sty.BrdrLeftWidth;
			if(True(group[grp].StyProp2Used & 64)) cell.CellRightWidth=group[grp].sty.BrdrRightWidth;
			if(True(group[grp].StyProp2Used & 2)) cell.CellTopColor=group[grp].sty.BrdrTopColor;
			if(True(group[grp].StyProp2Used & 8)) cell.CellBotColor=group[grp].sty.BrdrBotColor;
			if(True(group[grp].StyProp2Used & 32)) cell.CellLeftColor=group[grp].sty.BrdrLeftColor;
			if(True(group[grp].StyProp2Used & 128)) cell.CellRightColor=group[grp].sty.BrdrRightColor;

			// Fake tags get no borders from style or rules. The inline style below can still add
			// them.
			if(html.IsFakeTag)
			{
				cell.CellRightWidth=cell.CellLeftWidth=cell.CellBotWidth=cell.CellTopWidth=0;
			}

			if(ExtractHtmlAttrib(html.CtrlArgs,"style",out str))
			{
				inl=0;
				if(ExtractSpanStyleAttrib(str,"padding-left",out p))
				{
					// SizeToTwips is called twice per value here: once for the field and once for
					// the sum.
					cell.CellPaddingLeft=SizeToTwips(p,true,true, ref is_pct);
					inl+=SizeToTwips(p,true,true, ref is_pct);
				}
				if(ExtractSpanStyleAttrib(str,"padding-right",out p))
				{
					cell.CellPaddingRight=SizeToTwips(p,true,true, ref is_pct);
					inl+=SizeToTwips(p,true,true, ref is_pct);
				}
				if(inl>0)
				{
					inl/=2;
					cell.CellMargin-=ScrToTwipsX(cell.cellpadding);
					cell.cellpadding=TwipsToScrX(inl);
					cell.CellMargin+=inl;
				}

				if(ExtractSpanStyleAttrib(str,"padding-top",out p))
				{
					cw=SizeToTwips(p,true,true, ref is_pct);
					cell.CellPaddingTop=TwipsToScrY(cw);
				}
				if(ExtractSpanStyleAttrib(str,"padding-bottom",out p))
				{
					cw=SizeToTwips(p,true,true, ref is_pct);
					cell.CellPaddingBot=TwipsToScrY(cw);
				}
				// Shorthand order: the first value sets all four sides, the second sets left and
				// right, the third sets bottom, and the fourth sets left. Top and bottom are
				// stored in screen units, and left and right in twips.
				if(ExtractSpanStyleAttrib(str,"padding",out e.TempString))
				{
					aargs=e.TempString.Split(' ');
					inl=0;
					NumOfMargins=aargs.Length;
					if(aargs.Length>0)
					{
						for(nnn=0;nnn<NumOfMargins;nnn++)
						{
							n1=false;
							cw=SizeToTwips(aargs[nnn],true,true, ref n1);
							// A percentage comes back negative and is taken of the window width.
							// With WinWidth 800, a value of -5 gives 40 screen units before
							// conversion to twips.
							if(n1)
							{
								cw=html.WinWidth*-cw/100;
								cw=ScrToTwipsX(cw);
							}
							if(nnn==0)
							{
								cell.CellPaddingTop=TwipsToScrY(cw);
								cell.CellPaddingBot=TwipsToScrY(cw);
								cell.CellPaddingLeft=cw;
								cell.CellPaddingRight=cw;
							}
							else
								if(nnn==1)
							{
								cell.CellPaddingLeft=cw;
								cell.CellPaddingRight=cw;
							}
							else
								if(nnn==2)
							{
								cell.CellPaddingBot=TwipsToScrY(cw);
							}
							else
								if(nnn==3)
							{
								cell.CellPaddingLeft=cw;
							}
						}
						inl=(cell.CellPaddingLeft+cell.CellPaddingRight)/2;
					}
				}

				if(ExtractSpanStyleAttrib(str,"width",out st))
				{
					cell.CellWidth=SizeToTwips(st,true,true, ref is_pct);
					// Unlike the attribute path, only the cell spacing is added per spanned
					// column, not the padding.
					if(cell.CellWidth>0)
						cell.CellWidth+=ScrToTwipsX(2*cell.cellspacing)*tbl.ColSpan;
				}
				if(ExtractSpanStyleAttrib(str,"height",out p))
				{
					ch=SizeToTwips(p,true,true, ref is_pct);
					if(tbl.RowSpan==1 && ch>tbl.RowHeight)
						tbl.RowHeight=ch;
					if(tbl.RowSpan>1 && ch>0)
						tbl.cell.SpanHeight=ch;
				}
				if(ExtractSpanStyleAttrib(str,"writing-mode",out p))
				{
					// Only "tb-rl" rotates the text, by 270. Any other writing-mode resets the
					// angle to 0.
					if(OurCmp(p,"tb-rl"))
						tbl.cell.TextAngle=270;
					else
						tbl.cell.TextAngle=0;
				}
				if(ExtractSpanStyleAttrib(str,"visibility",out p))
				{
					if(OurCmp(p,"hidden"))
						tbl.cell.IsHidden=true;
				}
				if(ExtractSpanStyleAttrib(str,"border",out st))
				{
					p=st;
					// GetStyBorder reports separately whether a width (n1) and a colour (mode)
					// were found, so either can be applied alone.
					GetStyBorder(html,p,out n1,out w1,out mode,out uval);
					if(n1)
					{
						cell.CellRightWidth=cell.CellLeftWidth=cell.CellBotWidth=cell.CellTopWidth=w1;
						cell.Border3D=false;
					}
					if(mode)
					{
						cell.CellTopColor=cell.CellBotColor=cell.CellLeftColor=cell.CellRightColor=uval;
					}
				}
				if(ExtractSpanStyleAttrib(str,"border-top",out st))
				{
					p=st;
					GetStyBorder(html,p,out n1,out w1,out mode,out uval);
					if(n1) cell.CellTopWidth=w1;
					if(mode) cell.CellTopColor=uval;
					// Any per-side border declaration turns off the 3D look, even if it yields no
					// width or colour.
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"border-bottom",out st))
				{
					p=st;
					GetStyBorder(html,p,out n1,out w1,out mode,out uval);
					if(n1) cell.CellBotWidth=w1;
					if(mode) cell.CellBotColor=uval;
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"border-left",out st))
				{
					p=st;
					GetStyBorder(html,p,out n1,out w1,out mode,out uval);
					if(n1) cell.CellLeftWidth=w1;
					if(mode) cell.CellLeftColor=uval;
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"border-right",out st))
				{
					p=st;
					GetStyBorder(html,p,out n1,out w1,out mode,out uval);
					if(n1) cell.CellRightWidth=w1;
					if(mode) cell.CellRightColor=uval;
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"mso-border-alt",out st))
				{
					cell.CellRightWidth=cell.CellLeftWidth=cell.CellBotWidth=cell.CellTopWidth=ExtractBorderWidth(html,st);
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"mso-border-top-alt",out st))
				{
					cell.CellTopWidth=ExtractBorderWidth(html,st);
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"mso-border-bottom-alt",out st))
				{
					cell.CellBotWidth=ExtractBorderWidth(html,st);
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"mso-border-left-alt",out st))
				{
					cell.CellLeftWidth=ExtractBorderWidth(html,st);
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"mso-border-right-alt",out st))
				{
					cell.CellRightWidth=ExtractBorderWidth(html,st);
					cell.Border3D=false;
				}
				if(ExtractSpanStyleAttrib(str,"border-width",out st))
				{
					// Same positional pattern as padding: the second value sets left and right,
					// the third sets bottom, and the fourth sets left.
					NumOfMargins=0;
					aargs=st.Split(' ');
					NumOfMargins=aargs.Length;
					for(nnn=0;nnn<NumOfMargins;nnn++)
					{
						inl=ExtractBorderWidth(html,aargs[nnn]);
						if(nnn==0)
							cell.CellRightWidth=cell.CellLeftWidth=cell.CellBotWidth=cell.CellTopWidth=inl;
						else if(nnn==1)
							cell.CellLeftWidth=cell.CellRightWidth=inl;
						else if(nnn==2)
							cell.CellBotWidth=inl;
						else if(nnn==3)
							cell.CellLeftWidth=inl;
					}
				}
				if(ExtractSpanStyleAttrib(str,"border-top-width",out st))
				{
					cell.CellTopWidth=this.SizeToTwips(st,true,true, ref is_pct);
				}
				if(ExtractSpanStyleAttrib(str,"border-bottom-width",out st))
				{
					cell.CellBotWidth=this.SizeToTwips(st,true,true, ref is_pct);
				}
				if(ExtractSpanStyleAttrib(str,"border-left-width",out st))
				{
					cell.CellLeftWidth=this.SizeToTwips(st,true,true, ref is_pct);
				}
				if(ExtractSpanStyleAttrib(str,"border-right-width",out st))
				{
					cell.CellRightWidth=this.SizeToTwips(st,true,true, ref is_pct);
				}
				if(ExtractSpanStyleAttrib(str,"border-top-style",out st))
				{
					// "none" removes the side. Any other style gives a side with zero width a
					// width of 1, so the style alone still draws a line.
					if(strcmpi(st,"none")==0) cell.CellTopWidth=0;
					else if(cell.CellTopWidth==0) cell.CellTopWidth=1;
				}
				if(ExtractSpanStyleAttrib(str,"border-bottom-style",out st))
				{
					if(strcmpi(st,"none")==0) cell.CellBotWidth=0;
					else if(cell.CellBotWidth==0) cell.CellBotWidth=1;
				}
				if(ExtractSpanStyleAttrib(str,"border-left-style",out st))
				{
					if(strcmpi(st,"none")==0) cell.CellLeftWidth=0;
					else if(cell.CellLeftWidth==0) cell.CellLeftWidth=1;
				}
				if(ExtractSpanStyleAttrib(str,"border-right-style",out st))
				{
					if(strcmpi(st,"none")==0) cell.CellRightWidth=0;
					else if(cell.CellRightWidth==0) cell.CellRightWidth=1;
				}
				if(ExtractSpanStyleAttrib(str,"border-style",out p))
				{
					// The array holds top, right, bottom and left. The first value fills all four
					// sides and a second value fills the left side as well. Values beyond the
					// fourth are ignored.
					NumOfMargins=0; bool[] mp_abMargins=new bool[4];
					aargs=p.Split(' ');
					NumOfMargins=aargs.Length;
					for(nnn=0;nnn<NumOfMargins && nnn<4;nnn++)
					{
						mp_abMargins[nnn]=BorderSet(html,aargs[nnn]);
						if(nnn==0)
							mp_abMargins[3]=mp_abMargins[2]=mp_abMargins[1]=mp_abMargins[nnn];
						else
							if(nnn==1)
							mp_abMargins[3]=mp_abMargins[nnn];
					}
					// Sides whose flag stays false lose their width. Sides marked true keep
					// whatever width was set above.
					if(mp_abMargins[0]==false)
						cell.CellTopWidth=0;
					if(mp_abMargins[1]==false)
						cell.CellRightWidth=0;
					if(mp_abMargins[2]==false)
						cell.CellBotWidth=0;
					if(mp_abMargins[3]==false)
						cell.CellLeftWidth=0;
				}
				if(ExtractSpanStyleAttrib(str,"background-color",out ln))
				{
					// Only "transparent" is skipped here. Unlike the attribute path, "inherit" is
					// parsed as a colour.
					if(strcmpi(ln,"transparent")!=0)
					{
						cell.CellBackColor=ExtractColor(ln);
						if(IsSameColor(cell.CellBackColor,CalvoTia.TE.tc.CLR_WHITE)) cell.CellBackColor=CalvoTia.TE.tc.CLR_WHITE_FORCE;
						group[grp].TextBkColor=cell.CellBackColor;
					}
				}
				if(ExtractSpanStyleAttrib(str,"background",out ln))
				{
					// The background shorthand is read as a colour only when it holds neither
					// "transparent" nor a url. A url is handled by the next block.
					if(ln.IndexOf("transparent")<0 && ln.IndexOf("url")<0)
					{
						cell.CellBackColor=ExtractColor(ln);
						if(IsSameColor(cell.CellBackColor,CalvoTia.TE.tc.CLR_WHITE)) cell.CellBackColor=CalvoTia.TE.tc.CLR_WHITE_FORCE;
					}
				}
				if(ExtractSpanStyleAttrib(str,"background",out p)
				   || ExtractSpanStyleAttrib(str,"background-image",out p))
				{
					if(p.StartsWith("url"))
						cell.PictId=InsertHtmlPict(p,0);
				}
				
				// Fallback for a width that the style width above left at zero. The spacing and
				// padding sum is added once, not per spanned column.
				if(cell.CellWidth==0 && ExtractSpanStyleAttrib(str,"width",out w1s))
				{
					cell.CellWidth=this.SizeToTwips(w1s,true,true, ref is_pct);
					if(cell.CellWidth>0)
						cell.CellWidth+=ScrToTwipsX(2*(cell.cellspacing+cell.cellpadding));
				}

				if(ExtractSpanStyleAttrib(str,"text-align",out e.TempString))
				{
					hc.ResetUintFlag(ref cell.CellAlign,3075);
					if(OurCmp(e.TempString,"center")) cell.CellAlign|=1;
					else if(OurCmp(e.TempString,"middle")) cell.CellAlign|=1;
					else if(OurCmp(e.TempString,"right")) cell.CellAlign|=2;
					else if(OurCmp(e.TempString,"justify")) cell.CellAlign|=2048;
					else if(OurCmp(e.TempString,"left")) cell.CellAlign|=1024;
				}
				if(ExtractSpanStyleAttrib(str,"vertical-align",out e.TempString))
				{
					if(OurCmp(e.TempString,"center")) cell.CellVertAlign=4096;
					else if(OurCmp(e.TempString,"middle")) cell.CellVertAlign=4096;
						else if(OurCmp(e.TempString,"bottom")) cell.CellVertAlign=8192;
					else cell.CellVertAlign=0;
				}

				if(ExtractSpanStyleAttrib(str,"white-space",out e.TempString))
				{
					// nowrap sets both the paragraph flag and the cell flag, and, like pre, it
					// also keeps spaces. pre-wrap only stops spaces from collapsing.
					if(OurCmp(e.TempString,"nowrap"))
					{
						group[grp].ParaFlags1|=16;
						cell.NoWrap=true;
					}
					if(OurCmp(e.TempString,"pre") || OurCmp(e.TempString,"nowrap"))
					{
						group[grp].PreserveSpaces=true;
					}
					else if(OurCmp(e.TempString,"pre-wrap"))
					{
						group[grp].NoCollapseSpaces=true;
					}
				}
				if(ExtractSpanStyleAttrib(str,"word-wrap",out e.TempString))
				{
					// Wrapping on any character needs both word-wrap:break-word and
					// word-break:break-all.
					if(OurCmp(e.TempString,"break-word"))
					{
						if(ExtractSpanStyleAttrib(str,"word-break",out e.TempString))
						{
							if(OurCmp(e.TempString,"break-all"))
								cell.WrapOnChar=true;
						}
					}
				}
				if(ExtractSpanStyleAttrib(str,"line-height",out e.TempString))
				{
					group[grp].SpaceBetween=this.SizeToTwips(e.TempString,true,true, ref is_pct);
					// A negative result is read as a percentage of 240: -150 gives
					// MulDiv(240,150,100) = 360.
					if(group[grp].SpaceBetween<0)
					{
						cw=-group[grp].SpaceBetween;
						group[grp].SpaceBetween=MulDiv(240,cw,100);
					}
				}
				// Font styles are read only when the tag carries a style attribute.
				ReadFontStyles(html);
			}
			return true;
		}

		/// <summary>
		/// For each column at CurCol that a row span still covers, this creates a cell with the
		/// stored span width and column span and marks the cell's end. It then counts down the
		/// remaining rows and skips past the spanned columns. For example, TblRowSpan[2]=2 with
		/// TblColSpan[2]=1 creates one cell, leaves the count at 1, passes false as the last-row
		/// flag and moves CurCol to 3. It returns false as soon as SetCellId or SendMarker fails.
		/// </summary>
		internal bool CreateColSpanCells(hc.ClsHtml html)
		{
			hc.ClsHtmlTable tbl=this.GetTablePtr(html);

			while(tbl.CurCol<tbl.TotalCols && tbl.TblRowSpan[tbl.CurCol]>0)
			{
				// RowSpan 0 is passed to SetCellId for these cells.
				tbl.RowSpan=0;
				tbl.ColSpan=tbl.TblColSpan[tbl.CurCol];
				tbl.cell.CellWidth=tbl.TblRowSpanWidth[tbl.CurCol];
				if(!SetCellId(html)) return(false);
				if(!SendMarker(html,'\u0013',true)) return false;
				tbl.TblRowSpan[tbl.CurCol]-=1;
				tern.TerSetSpannedCellProp(tbl.CellId,tbl.TblRowSpan[tbl.CurCol]==0);
				tbl.CurCol+=tbl.TblColSpan[tbl.CurCol];
			}
			return(true);
		}

		/// <summary>
		/// InitIndent holds the indent from before the list was opened. A repeated call restores it
		/// before adding, so indents do not pile up. For example, with LeftIndent 0 and ListType 2,
		/// two calls both leave LeftIndent at 260 with a -260 first-line indent. It always returns
		/// true.
		/// </summary>
		internal bool SetOpenList(hc.ClsHtml html, int ListType, bool IsDt)
		{
			int grp;
			hc.ClsHtmlGroup [] group=html.group;
			grp=html.GroupLevel;
			if(ListType==2)
				group[grp].FirstIndent=-260;
			else
				group[grp].FirstIndent=0;

			if(!group[grp].InOpenList)
				group[grp].InitIndent=group[grp].LeftIndent;
			else
				group[grp].LeftIndent=group[grp].InitIndent;

			if(ListType==2)
				group[grp].LeftIndent+=260;
			else if(ListType==5 && !IsDt)
				group[grp].LeftIndent+=260;
			SetFlagListType(ref group[grp].AuxFlags,ListType);
			SetFlagListLevel(ref group[grp].AuxFlags,1);
			group[grp].AuxFlags|=8192;
			group[grp].InOpenList=true;
			return(true);
		}

		/// <summary>
		/// Index 0 is used outside tables. Nesting levels from 49 upward are clamped to 48: for
		/// example, TableLevel 60 uses table[48].
		/// </summary>
		internal hc.ClsHtmlTable GetTablePtr(hc.ClsHtml html)
		{
			int nest=0;
			if(html.InTable)
			{
				nest=html.TableLevel;
				if(nest>=49) nest=48;
			}
			return(html.table[nest]);
		}

		internal bool SetCellId(hc.ClsHtml html)
		{
			int cell_flags;
			hc.ClsHtmlGroup grp;
			int halign,rid,cmar;
			hc.ClsHtmlTable tbl=this.GetTablePtr(html);
			
			grp=html.group[html.GroupLevel];
			// th cells get 160 and other cells get 32. The border, vertical alignment, hidden and
			// wrap-on-char bits are added on top.
			if(OurCmp(html.CurWord,"th")) cell_flags=160;
			else cell_flags=32;

			if(tbl.cell.Border3D) cell_flags|=131072;
			cell_flags|=tbl.cell.CellVertAlign;
			if(tbl.cell.IsHidden) cell_flags|=4194304;
			if(tbl.cell.WrapOnChar) cell_flags|=33554432;
			halign=tbl.TableAlign;
			// Horizontal alignment falls back from the table's own alignment to paragraph flag bit
			// 1, then to an enclosing center tag. Both fallbacks give only 0 or 1.
			if(halign==0)
			{
				halign=True(html.SetParaFlags & 1) ? 1 : 0;
			}
			if(halign==0)
			{
				halign=grp.InCenterTag ? 1 : 0;
			}

			tbl.CellId=tern.TerCreateCellId(tbl.NewRow,tbl.CellId,halign,tbl.RowIndent,
											tbl.RowHeight,tbl.cell.CellWidth,
											0,tbl.cell.CellLeftWidth,
											tbl.cell.CellRightWidth,tbl.cell.CellTopWidth,
											tbl.cell.CellBotWidth,tbl.RowSpan,tbl.ColSpan,
											cell_flags);
			// Cleared so that later cells in this row join the row just created instead of
			// starting a new one.
			tbl.NewRow=false;

			rid=0;
			if(html.TableLevel>0)
			{
				// For nested tables, the enclosing table's current cell id is passed as the
				// parent.
				rid=html.table[html.TableLevel-1].CellId;
			}

			cmar=tbl.cell.CellMargin;
			if(cmar==-1) cmar=0;
			if(!True(cell_flags & 131072))
			{
				// ph and pv are the larger of the margin, the border width and the padding on the
				// left and right sides. With margin 60, left width 20 and left padding 100, ph is
				// 100 and pv stays 60, and they are sent because ph exceeds the margin.
				int ph=cmar,pv=cmar;
				if(tbl.cell.CellLeftWidth>cmar)
					ph=tbl.cell.CellLeftWidth;
				if(tbl.cell.CellPaddingLeft>ph)
					ph=tbl.cell.CellPaddingLeft;
				if(tbl.cell.CellRightWidth>cmar)
					pv=tbl.cell.CellRightWidth;
				if(tbl.cell.CellPaddingRight>pv)
					pv=tbl.cell.CellPaddingRight;
				if(ph>cmar || pv>cmar)
				{
					tern.TerSetHtmlCellPaddingH(tbl.CellId,ph,pv);
				}
			}
			tern.TerSetCellInfo2(tbl.CellId,tbl.cell.CellBackColor,cmar,rid);
			if(True(tbl.TableWidth))
			{
				tern.TerSetHtmlTblWidth(tbl.CellId,tbl.TableWidth);
			}
			// Border colours are sent when any side is not black or has a nonzero width.
			if(!IsSameColor(tbl.cell.CellTopColor,hc.CLR_BLACK)
				|| !IsSameColor(tbl.cell.CellBotColor,hc.CLR_BLACK) 
				|| !IsSameColor(tbl.cell.CellLeftColor,hc.CLR_BLACK) 
				|| !IsSameColor(tbl.cell.CellRightColor,hc.CLR_BLACK) 
				|| tbl.cell.CellTopWidth!=0 
				|| tbl.cell.CellBotWidth!=0 
				|| tbl.cell.CellLeftWidth!=0 
				|| tbl.cell.CellRightWidth!=0
				)
			{
				tern.TerSetCellBorderColor(tbl.CellId,tbl.cell.CellTopColor,tbl.cell.CellBotColor,tbl.cell.CellLeftColor,tbl.cell.CellRightColor);
			}
			if(tbl.cell.cellspacing>0)
				tern.TerSetHtmlTblCellSpacing(tbl.CellId,ScrToTwipsX(tbl.cell.cellspacing));
			int cup,cbp;
			// A negative padding falls back to the table-level cell margin.
			if(tbl.cell.CellPaddingTop<0) cup=tbl.tbl.CellMargin;
			else cup=ScrToTwipsX(tbl.cell.CellPaddingTop);
			if(tbl.cell.CellPaddingBot<0) cbp=tbl.tbl.CellMargin;
			else cbp=ScrToTwipsX(tbl.cell.CellPaddingBot);
			tern.TerSetHtmlCellPadding(tbl.CellId,cup,cbp);
			if(True(e.HtsFlags2 & 512))
				tern.TerSetRowKeep(tbl.CellId,true,false);
			if(tbl.rtl) tern.TerSetRowFlags(tbl.CellId,65536,0,false);
			if(grp.InTFoot) tern.TerSetRowFlags(tbl.CellId,268435456,0,false);
			if(grp.InTHead) tern.TerSetRowFlags(tbl.CellId,4,0,false);
			// Flag 16777216 is set on every row created here.
			tern.TerSetRowFlags(tbl.CellId,16777216,0,false);
			
			// The flags 8388608 and 524288 are passed in swapped positions, depending on whether
			// the table layout is fixed.
			if(tbl.LayoutFixed)
				tern.TerSetRowFlags(tbl.CellId,8388608,524288,false);
			else
				tern.TerSetRowFlags(tbl.CellId,524288,8388608,false);

			// A negative cell id is passed with parameter codes 15, 14 and 16 for the cell
			// picture, the table picture and the text angle.
			if(tbl.cell.PictId>0)
				tern.TerSetCellParam(-tbl.CellId,15,tbl.cell.PictId,false);
			if(tbl.TblPictId>0)
				tern.TerSetCellParam(-tbl.CellId,14,tbl.TblPictId,false);
			if(tbl.cell.TextAngle!=0)
				tern.TerSetCellParam(-tbl.CellId,16,tbl.cell.TextAngle,false);
			// Only cells that span rows send their stored SpanHeight.
			if(tbl.RowSpan>1 && tbl.cell.SpanHeight>0)
				tern.TerSetHtmlCellHeight(tbl.CellId,tbl.cell.SpanHeight);

			return(true);
		}
	}
}
