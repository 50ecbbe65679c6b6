using System;
using System.Drawing;
using System.Windows.Forms;

using CalvoTia.TE;

namespace CalvoTia.HT
{
	partial class CIn : COp
	{
		/// <summary>
		/// Opens a div or p block, and returns false only when sending a marker fails. An inline or
		/// inline-block div is fully handled by IsInlineBlock and returns at once. Every other
		/// block ends up as a paragraph, a positioned frame, a div-table or a div box.
		/// </summary>
		bool BeginHtmlDiv (hc.ClsHtml html, int CurGroup)
		{
			hc.ClsHtmlGroup[] h = html.group;

			bool Unit = false;
			bool IsPara;
			bool OverflowHidden;
			bool AlignSet;
			bool BkColorSet;
			string StyleText;
			int PictHeight;
			int StyJustFlags;
			int PadTop, PadBottom, PadLeft, PadRight;
			bool IsFloat, IsAbsolute, IsRelative;
			int IndentPad;
			int NewParaFID = 0;

			// For inline block.
			if (IsInlineBlock (html, CurGroup))
				return true;

			IsPara = false;
			OverflowHidden = false;
			AlignSet = false;
			BkColorSet = false;
			PictHeight = 0;
			StyJustFlags = 0;
			PadTop = 0;
			PadBottom = 0;
			PadLeft = 0;
			PadRight = 0;

			// To preserve the space if the paragraph is ended through forced parameters.
			if ( OurCmp( html.CurWord, "div") && CurGroup > 0 && 
				OurCmp( h[CurGroup-1].ControlWord, "p"))
			{
				// Step back to the enclosing p group so the forced paragraph marker is written
				// with that group's properties. GroupLevel is raised again afterwards.
				html.GroupLevel--;

				float SavePointSize = h[html.GroupLevel].PointSize;
				int SaveFontSize = h[html.GroupLevel].FontSize;
				bool SaveNoAutoSpace = h[html.GroupLevel].NoAutoSpaceAfter;

				// A 1-point size, zero font size and no automatic space after make the forced
				// paragraph end take as little room as possible. The saved values must be put back
				// before the group level is raised.
				h[html.GroupLevel].PointSize = 1f;
				h[html.GroupLevel].FontSize = 0;
				h[html.GroupLevel].NoAutoSpaceAfter = true;

				if ( ! SendMarker (html, e.ParaChar, true))
					return false;

				h[html.GroupLevel].PointSize = SavePointSize;
				h[html.GroupLevel].FontSize = SaveFontSize;
				h[html.GroupLevel].NoAutoSpaceAfter = SaveNoAutoSpace;

				html.GroupLevel++;
				IsPara = true;
			}

			if ( ! html.ParaEnded && ! h[CurGroup].InPreFormat)
			{
				// The style is saved because bit 64 is only set for the marker below, and it is
				// restored once the marker is sent.
				int style = h[CurGroup].style;

				if (! html.ParaTextFound)
					h[CurGroup].style |= 64;
					// This is to preserve all the control characters that precede this 
					// div tag. By making this font invisible we preserve those characters.

				if ( html.LineBreak)
					ConvertLastBreak( html, '\u000F', '\u000E');

				if ( OurCmp( html.CurWord, "div"))
					html.DivEnding = true;		// So as not to delete invisible text.

				if (! SendMarker (html, e.ParaChar, true))
					return false;
				IsPara = true;
				h[CurGroup].style = style;
			}

			// From here on the group at html.GroupLevel is used, not the index that was passed in.
			CurGroup = html.GroupLevel;

			html.ParaTextFound = false;

			if (h[CurGroup].ListType == 0 && False(GetFlagMisc(h[CurGroup].AuxFlags) & 1))
			{
				h[CurGroup].LeftIndent = 
					h[CurGroup].RightIndent = 
					h[CurGroup].FirstIndent = 0;
			}

			// Clears bits 17 and 18 (393216), which are set below for a p that has no top or
			// bottom margin.
			h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 65776);
			h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 393216);

			h[CurGroup].SpaceBefore = 0;
			h[CurGroup].SpaceAfter = 0;
			h[CurGroup].SpaceBetween = 0;

			h[CurGroup].MarginLeft = 0;
			h[CurGroup].MarginRight = 0;

			h[CurGroup].GrpStyPropUsed = 0;

			if ( strcmpi( html.CurWord, "div") == 0)
			{
				h[CurGroup].PictId = 0;
				h[CurGroup].DivToTable = false;

				// EndHtmlDiv unwinds back to this group when the div closes.
				h[CurGroup].DivGroup = CurGroup;
				h[CurGroup].InlineDiv = false;
			}

			if ( CurGroup > 0)
				h[CurGroup].TextBkColor = h[CurGroup-1].TextBkColor;

			SetStyleInfo (html, CurGroup);

		// Convert the top and bottom margins and paddings into
		// space before and space after for this block.
			h[CurGroup].SpaceBefore = 0;
			h[CurGroup].SpaceAfter = 0;

			// Only the k == CurGroup pass adds anything. The walk stops at a table, body, head or
			// html element. An inline value of 0 or more takes precedence over the style sheet
			// value, and a negative inline value means unset. Example: margin-top 120 and
			// padding-top 60 (both inline) give SpaceBefore 180.
			for (int k = CurGroup; k >= 0; k--)
			{
				if ( strcmpi( h[k].EleName, "td" ) == 0 || 
					strcmpi( h[k].EleName, "tr" ) == 0 || 
					strcmpi( h[k].EleName, "tbody" ) == 0 || 
					strcmpi( h[k].EleName, "table" ) == 0 || 
					strcmpi( h[k].EleName, "body" ) == 0 || 
					strcmpi( h[k].EleName, "head" ) == 0 || 
					strcmpi( h[k].EleName, "html" ) == 0)

					break;

				if ( k == CurGroup)
				{
					// Inline margin top.
					if ( h[k].InlineMargTop >= 0)
						h[CurGroup].SpaceBefore += h[k].InlineMargTop;
					else if ( True(h[k].StyPropUsed & (1 << 20)))		// 1048576
						h[CurGroup].SpaceBefore += h[k].sty.SpaceBefore;

					else if ( strcmpi( html.CurWord, "p") == 0)
						h[CurGroup].ParaFlags |= (1 << 17);	// 0x00020000

					if ( h[k].InlineMargBot >= 0)
						h[CurGroup].SpaceAfter += h[k].InlineMargBot;
					else if ( True(h[k].StyPropUsed & (1 << 21)))		// 0x00200000
						h[CurGroup].SpaceAfter += h[k].sty.SpaceAfter;

					else if ( strcmpi( html.CurWord, "p") == 0)
						h[CurGroup].ParaFlags |= (1 << 18);	// 0x00040000

					// Padding top.
					if ( h[k].InlinePadTop >= 0)
						h[CurGroup].SpaceBefore += h[k].InlinePadTop;
					else if ( True(h[k].StyProp2Used & (1 << 10)))
						h[CurGroup].SpaceBefore += h[k].sty.PaddingTop;

					if ( h[k].InlinePadBot >= 0)
						h[CurGroup].SpaceAfter += h[k].InlinePadBot;
					else if ( True(h[k].StyProp2Used & (1 << 11)))
						h[CurGroup].SpaceAfter += h[k].sty.PaddingBot;
				}
			}

		// Margins (Indent) & align
			if ( True(h[CurGroup].StyPropUsed & ( 1 << 16)))		// 65536
				StyJustFlags = h[CurGroup].ParaFlags & 0x0c03;

			if ( IsPara && True(h[CurGroup].AuxFlags & (1 << 13)))
			{
				h[CurGroup].AuxFlags = hc.ResetUintFlag( ref h[CurGroup].AuxFlags, 0x00002000);
			}

			if ( html.InTable)
			{
				hc.ClsHtmlTable table = GetTablePtr( html);
				if ( table != null)
				{
					// Inside a table, the cell alignment replaces the style alignment. An ALIGN
					// attribute below still overrides it.
					h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);
					h[CurGroup].ParaFlags |= table.cell.CellAlign;
				}
			}

			if ( ExtractHtmlAttrib( html.CtrlArgs, "ALIGN", out e.TempString))
			{
				h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);

				if ( OurCmp( e.TempString, "right"))
					h[CurGroup].ParaFlags |= 2;

				else if ( OurCmp( e.TempString, "center"))
					h[CurGroup].ParaFlags |= 1;

				else if ( OurCmp( e.TempString, "middle"))
					h[CurGroup].ParaFlags |= 1;

				else if ( OurCmp( e.TempString, "justify"))
					h[CurGroup].ParaFlags |= 2048;

				else
				{
					// Any unrecognised align value falls back to left alignment.
					h[CurGroup].ParaFlags |= 1024;

					// If the align value is not recognized, turn off centering to respect <center> tags.
					if ( h[CurGroup].InCenterTag)
					{
						// Clears the center flag set by an enclosing center tag. EndHtmlDiv sets
						// it again when InCenterTag is still true.
						hc.ResetUintFlag( ref html.SetParaFlags, 1);

						h[CurGroup].InCenterTag = false;
					}
				}
				// AlignSet stops the text direction from choosing the alignment below.
				AlignSet = true;
			}
			else if ( StyJustFlags != 0) 
			{
				// Transfer the settings to the new paragraph.
				h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);
				h[CurGroup].ParaFlags |= StyJustFlags;

				AlignSet = true;
			}

			// Direction RTL handling.
			if ( ExtractHtmlAttrib( html.CtrlArgs, "dir", out e.TempString))
			{
				if ( strcmpi( e.TempString, "rtl") == 0)
				{
					h[CurGroup].ParaFlow = 2;		// Right to left paragraph.
				}
				else if ( strcmpi( e.TempString, "ltr") == 0)
				{
					h[CurGroup].ParaFlow = 1;		// Left to right paragraph.
					h[CurGroup].CharFlow = 1;	
				}

				if ( strcmpi( html.CurWord, "div") == 0)
					h[CurGroup].DivRtl = h[CurGroup].ParaFlow;
			}
			else if ( h[CurGroup].sty.flow != 0)
			{
				h[CurGroup].ParaFlow = h[CurGroup].sty.flow;

				if ( strcmpi( html.CurWord, "div") == 0)
					h[CurGroup].DivRtl = h[CurGroup].ParaFlow;
			}

		// If style sheet is used we need to adjust flags.
			if ( ! AlignSet && h[CurGroup].ParaFlow != 0)
			{
				// With no explicit alignment, an RTL block is right-aligned and any other
				// direction is left-aligned.
				h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);
				if ( h[CurGroup].ParaFlow == 2)
					h[CurGroup].ParaFlags |= 2;
				else
					h[CurGroup].ParaFlags |= 1024;
			}

			if ( True(h[CurGroup].StyPropUsed & (1 << 9)))		// 512, 0x200
			{
				// The text background is set to white while the style background colour goes to
				// the paragraph and the div.
				h[CurGroup].DivBkColor = h[CurGroup].ParaBkColor = h[CurGroup].StyBkColor;
				h[CurGroup].TextBkColor = hc.CLR_WHITE;
			}

			if ( ExtractHtmlAttrib( html.CtrlArgs, "hidden", out e.TempString))
				h[CurGroup].style |= (1 << 6);

			hc.ResetUintFlag( ref h[CurGroup].GrpStyProp2Used, 16640);

			if ( ! ExtractHtmlAttrib( html.CtrlArgs, "style", out StyleText))
				StyleText = "";

			IsFloat = IsAbsolute = IsRelative = false;
			IndentPad = 0;

			ExtractHtmlBlockInfo( html, StyleText);
			ExtractHtmlIndent( html, StyleText, ref h[CurGroup].LeftIndent, ref h[CurGroup].RightIndent, ref h[CurGroup].FirstIndent, ref IndentPad);

			if ( h[CurGroup].FirstIndent != 0 && html.LineBreak)
				LineBreakToPara( html);

		// Indent set by inline styles ex. <div style="margin-left: 5em;"> overrides all
		// the control word indents.
			if ( h[CurGroup].InlinePadLeft > 0)
				h[CurGroup].LeftIndent += h[CurGroup].InlinePadLeft;

			if ( h[CurGroup].InlinePadRight > 0)
				h[CurGroup].RightIndent += h[CurGroup].InlinePadRight;

			if ( h[CurGroup].InlinePadTop > 0)
				h[CurGroup].SpaceBefore += h[CurGroup].InlinePadTop;
			if ( h[CurGroup].InlinePadBot > 0)
				h[CurGroup].SpaceAfter += h[CurGroup].InlinePadBot;

		// Inline text alignment (setting of para alignment on style info instead of align attribute).
			if ( ExtractSpanStyleAttrib( StyleText, "text-align",  out e.TempString))
			{
				// The text-align style is applied after the ALIGN attribute and the direction, so
				// it wins over both.
				hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);

				if ( OurCmp( e.TempString, "right"))
					h[CurGroup].ParaFlags |= 2;

				else if ( OurCmp( e.TempString, "center"))
					h[CurGroup].ParaFlags |= 1;

				else if ( OurCmp( e.TempString, "justify"))
					h[CurGroup].ParaFlags |= 2048;

				else
					h[CurGroup].ParaFlags |= 1024;
			}

			if ( ExtractSpanStyleAttrib( StyleText, "line-height",  out e.TempString))
			{
				h[CurGroup].SpaceBetween = SizeToTwips( e.TempString, true, true, ref Unit);

				// Example: line-height 150% comes back as -150 and becomes MulDiv(240, 150, 100) =
				// 360 twips.
				if( h[CurGroup].SpaceBetween < 0)	// Negative value means percent.
				{
					int percent = -h[CurGroup].SpaceBetween;
					h[CurGroup].SpaceBetween = MulDiv( 240, percent, 100);
				}
			}

			if ( ExtractSpanStyleAttrib( StyleText, "background",  out e.TempString))
			{
				if ( e.TempString.IndexOf( "transparent") < 0 && e.TempString.IndexOf( "url") < 0)
				{
					h[CurGroup].ParaBkColor = ExtractColor( e.TempString);
					BkColorSet = true;
				}
			}
			else if ( ExtractSpanStyleAttrib( StyleText, "background-color", out e.TempString))
			{
				if ( strcmpi( e.TempString, "transparent") != 0 && strcmpi( e.TempString, "inherit") != 0 && e.TempString.IndexOf( "url") < 0)
				{
					h[CurGroup].ParaBkColor = ExtractColor( e.TempString);

					if ( IsSameColor ( h[CurGroup].ParaBkColor, tc.CLR_WHITE))
					{	// Enforce transparency for dynamic HTML behaviour effect.
						// A white background is replaced by CLR_WHITE_FORCE when the parent's
						// background is not white, or when the window background differs from
						// white.
						if ((CurGroup > 0 && !IsSameColor(h[CurGroup - 1].ParaBkColor, tc.CLR_WHITE)) || !IsSameColor(h[CurGroup].ParaBkColor, e.NewWinBkColor))
						{
							h[CurGroup].ParaBkColor = h[CurGroup].TextBkColor = tc.CLR_WHITE_FORCE;
						}
					}

					BkColorSet = true;
				}
			}

			if ( BkColorSet && strcmpi( html.CurWord, "div") == 0)
				h[CurGroup].DivBkColor = h[CurGroup].ParaBkColor;

			if ( ExtractSpanStyleAttrib( StyleText, "padding-top",  out e.TempString))
			{
				PadTop = SizeToTwips( e.TempString, true, true, ref Unit);
			}
			if ( ExtractSpanStyleAttrib( StyleText, "padding-bottom",  out e.TempString))
			{
				PadBottom = SizeToTwips( e.TempString, true, true, ref Unit);
			}
			if ( ExtractSpanStyleAttrib( StyleText, "padding-left",  out e.TempString))
			{
				PadLeft = SizeToTwips( e.TempString, true, true, ref Unit);
			}
			if ( ExtractSpanStyleAttrib( StyleText, "padding-right",  out e.TempString))
			{
				PadRight = SizeToTwips( e.TempString, true, true, ref Unit);
			}

			if ( ExtractSpanStyleAttrib( StyleText, "visibility",  out e.TempString))
			{
				if ( OurCmp( e.TempString, "hidden"))
					h[CurGroup].StyleVisibility = 2;
				else if ( OurCmp( e.TempString, "visible"))
					h[CurGroup].StyleVisibility = 1;
				else if ( OurCmp( e.TempString, "inherit"))
					h[CurGroup].StyleVisibility = 3;
				else
					h[CurGroup].StyleVisibility = 0;

				if ( h[CurGroup].StyleVisibility == 2)		// hidden
					h[CurGroup].style |= 64;

				else if ( h[CurGroup].StyleVisibility == 1)	// visible
					hc.ResetUintFlag( ref h[CurGroup].style, 64);

				else if ( h[CurGroup].StyleVisibility == 3)	// inherit
				{
					// Walks up past parents that also inherit. The first parent that is hidden or
					// visible decides. A parent with no visibility set ends the walk and leaves
					// the style unchanged.
					for ( int k = CurGroup-1; k >= 0; k--)
					{
						if ( h[k].StyleVisibility == 3)
							continue;

						else if ( h[k].StyleVisibility == 2)
							h[CurGroup].style |= 64;

						else if ( h[k].StyleVisibility == 1)
							hc.ResetUintFlag( ref h[CurGroup].style, 64);

						break;
					}
				}
			}

			if ( ExtractSpanStyleAttrib( StyleText, "display",  out e.TempString))
			{
				if ( OurCmp( e.TempString, "none"))
					h[CurGroup].style |= 64;

				else if ( OurCmp( e.TempString, "inline"))
					h[CurGroup].InlineDiv = true;
			}

			// Process page breaks.
			if ( ExtractSpanStyleAttrib( StyleText, "page-break-before",  out e.TempString) || 
				ExtractSpanStyleAttrib( StyleText, "page-break-after",  out e.TempString))
			{
				// page-break-after is only read when page-break-before is absent. Either one sends
				// the page break at the start of the block.
				if( string.Compare( e.TempString, "always", true)==0)	// case insensitive
				{
					if ( ! SendMarker( html, '\u000C', true))
						return false;
				}
			}

			// for white space: preserve and enforce.
			if ( ExtractSpanStyleAttrib( StyleText, "white-space",  out e.TempString))
			{
				if( strcmpi( e.TempString, "pre")==0 || strcmpi( e.TempString, "pre-wrap")==0)
				{
					// Both flags and InPreFormat are needed together. The last one makes the CR-LF
					// pairs in this block become spaces.
					h[CurGroup].ParaFlags1 |= (1<<4);	// preserve
					SetFlagMisc( ref h[CurGroup].AuxFlags, (1<<2));	// enforce
					h[CurGroup].InPreFormat = true;	// for convert CR-LF to space
				}
			}

			// For DIV tags.
			if ( ExtractSpanStyleAttrib( StyleText, "height",  out e.TempString))
			{
				// A p keeps its height as the paragraph height. For a div the height goes to the
				// div box or the frame.
				if ( OurCmp( html.CurWord, "p"))
				{
					h[CurGroup].ParaHeight = SizeToTwips( e.TempString, true, true, ref Unit);
				}
				else
					PictHeight = SizeToTwips( e.TempString, true, true, ref Unit);
			}

			if ( ExtractSpanStyleAttrib( StyleText, "overflow",  out e.TempString))
			{
				if ( OurCmp( e.TempString, "hidden"))
					OverflowHidden = true;
			}

			if ( ExtractSpanStyleAttrib( StyleText, "float",  out e.TempString))
			{
				if( e.TempString != "none")
					IsFloat = true;
			}
			else if ( True(h[CurGroup].StyProp2Used & 33554432))
			{
				if ( h[CurGroup].sty.FloatType != 0)
					IsFloat = true;
			}

			if ( ExtractSpanStyleAttrib( StyleText, "position", out e.TempString))
			{
				IsAbsolute = OurCmp( e.TempString, "absolute");		// To take care of position: absolute attrib.
				IsRelative = OurCmp( e.TempString, "relative");		// To take care of position: relative attrib.

				if( e.TempString != "static")
				{
					if( ExtractSpanStyleAttrib( StyleText, "clear",  out e.TempString))
					{
						if( !OurCmp( e.TempString, "none") && !IsAbsolute)
							IsRelative = true;
					}
				}
			}

			if ( IsRelative)
			{
				// Relative positioning cancels the float as well. As a result, only a float
				// without relative positioning, or an absolute position, creates a frame.
				IsFloat = IsRelative = false;
			}

			// Check whether absolute position is turned off.
			if ( True( e.HtsFlags2 & 4194304))
			{
				// This option turns off every kind of positioning, so the div is laid out inline.
				IsFloat = IsRelative = IsAbsolute = false;
			}

			if ( strcmpi( html.CurWord, "div") == 0)
			{
				// A frame is only created when this group is not already inside one. A div nested
				// in a frame goes down the div-table branch instead.
				if ( (IsFloat || IsAbsolute || IsRelative) && h[CurGroup].ParaFID == 0)
				{
					int Width = 0;
					int LeftPos = 0;
					int TopPos = 0;
					int Height = PictHeight;
					bool PosFloatLeft = false;
					bool PosFloatRight = false;
					string BorderText;
					bool IsBorder = false;
					bool Border = false;
					Color BorderColor = tc.CLR_BLACK;
					int BorderWidth = 0;
					int PictId = 0;
					int type = 0;
					int type2 = 0;
					int NewPictId = 202;		// Shape graphic id (rectangle = 202).

					h[CurGroup].StartGroup = CurGroup;

					if ( IsFloat)
					{
						// A float is placed as a relative frame.
						IsRelative = true;
						IsAbsolute = false;
					}

					if ( IsRelative && ExtractSpanStyleAttrib( StyleText, "float", out e.TempString))
					{
						if ( strcmpi( e.TempString, "left") == 0)
							PosFloatLeft = true;

						if ( strcmpi( e.TempString, "right") == 0)
							PosFloatRight = true;
					}
					else if ( IsRelative && True(h[CurGroup].StyProp2Used & 33554432))
					{
						if ( h[CurGroup].sty.FloatType == 1)
							PosFloatLeft = true;
						else if ( h[CurGroup].sty.FloatType == 2)
							PosFloatRight = true;
					}

					if ( ExtractSpanStyleAttrib( StyleText, "width",  out e.TempString))
					{
						Width = SizeToTwips( e.TempString, true, true, ref Unit);
					}

					if ( ExtractSpanStyleAttrib( StyleText, "left", out e.TempString))
					{
						LeftPos = SizeToTwips( e.TempString, true, true, ref Unit);

						if ( IsAbsolute)
							LeftPos -= html.LeftMarg;

						// A left float is always placed at 0, whatever the left value says.
						if ( PosFloatLeft)
							LeftPos = 0;
					}

					if ( ExtractSpanStyleAttrib( StyleText, "top",  out e.TempString))
					{
						TopPos = SizeToTwips( e.TempString, true, true, ref Unit);
					}
					else
					{
						// Without a top value the frame cannot be placed absolutely, so it becomes
						// relative.
						IsRelative = true;
						IsAbsolute = false;
					}

					// Only one page is advanced, even when the top value lies several pages
					// further on. Example: PageBeginY 0, PageHeight 15840 and top 20000 send one
					// break, set PageBeginY to 15840 and leave TopPos at 4160.
					if( IsAbsolute && TopPos > html.PageBeginY + html.PageHeight)
					{
						if( !SendMarker( html, '\u000C', true))
							return false;
						html.PageBeginY += html.PageHeight;
					}

					if( IsAbsolute)
						TopPos -= html.PageBeginY;

					if ( ExtractSpanStyleAttrib( StyleText, "border", out BorderText))
					{
						GetStyBorder( html, BorderText, out IsBorder, out BorderWidth, out Border, out BorderColor);
					}

					type |= 128;		// Pass back the pos frame extent
					type2 |= 65536;

					if( IsAbsolute)
						type |= 32;

					if( IsBorder)
						type |= 1024;

					if ( html.InTable)
						type |= 16777216;

					if( PosFloatRight)
						type |= 4;
					if( PosFloatLeft)
						type2 |= 4096;
					if( !PosFloatLeft && !PosFloatRight)
						type |= 16384;

					// Support nested indent.
					if ( h[CurGroup].ParaFID > 0)
					{
						hc.ResetUintFlag( ref type, 97);
						type |= 536870912;
					}

					PictId = tern.TerCreateShape( NewPictId, LeftPos, TopPos, Width, Height, 
												h[CurGroup].ParaFID, BorderWidth, BorderColor, type, type2, false, ref NewParaFID, false);

					// On success, the paragraph end sent above is turned back into a line break so
					// that no empty paragraph comes before the frame.
					if( PictId > 0 && NewParaFID > 0)
					{
						h[CurGroup].PictId = PictId;

						if ( IsPara)
						{
							ConvertLastBreak( html, '\u000F', '\u000E');
							html.ParaEnded = false;
							IsPara = false;
						}

						if ( PadTop > 0)
							tern.TerSetFrameParam( NewParaFID, 23, PadTop);
						if ( PadBottom > 0)
							tern.TerSetFrameParam( NewParaFID, 24, PadBottom);
						// Left and right padding share one value, their average. Example: 100 and
						// 200 give 150.
						if ( PadLeft > 0 || PadRight > 0)
							tern.TerSetFrameParam( NewParaFID, 22, (PadLeft+PadRight)/2);

						if ( BkColorSet || True( h[CurGroup].StyPropUsed & (1 << 9)))    // 512 (1<<9)=DIV_BKCOLOR
							tern.TerSetFrameParam( NewParaFID, 4, 1);
						else
							tern.TerSetFrameParam( NewParaFID, 4, 0);

						if ( html.InTable)
							h[CurGroup].InsertBefCell = html.table[html.TableLevel].CellId;

					// Nested shapes.
						if ( h[CurGroup].ParaFID > 0)
						{
							h[CurGroup].InsertBefFrame = h[CurGroup].ParaFID;
							tern.TerSetFrameParam( NewParaFID, 21, h[CurGroup].ParaFID);
						}

						// Text that follows goes into the new frame. PushTableStack here is
						// matched by PopTableStack in EndHtmlDiv.
						h[CurGroup].ParaFID = NewParaFID;

						PushTableStack( html);
					}

					hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 65776);
				}
				else if ( h[CurGroup].ParaFID > 0 && html.TableLevel+1 < 49)
				{
					// The nesting is limited to keep TableLevel + 1 below 49.
					BeginTableForDiv( html);
				}
			}

			if ( OurCmp( html.CurWord, "div") && h[CurGroup].PictId == 0 && ! h[CurGroup].DivToTable)
			{
				// A negative first indent (an outdent) reduces the right margin that is passed on.
				int mar = h[CurGroup].RightIndent;

				if ( h[CurGroup].FirstIndent < 0)	// outdent
					mar += h[CurGroup].FirstIndent;

				// A negative height tells TerNewDivId2 that overflow is hidden.
				if ( OverflowHidden)
					PictHeight = -PictHeight;

				// This uses the parent group's DivId, so CurGroup must be greater than 0 here.
				h[CurGroup].DivId = tern.TerNewDivId2( h[CurGroup-1].DivId, PictHeight, mar, h[CurGroup].RightIndent, h[CurGroup].ParaBkColor, h[CurGroup].ParaFlags);
				h[CurGroup].DivBox = true;
			}

			ReadFontStyles( html);		// Have to call after all margins read from top.

			// The left indent is rebuilt from MarginLeft, which discards the left indent set
			// earlier, and the inline or style padding is then added.
			h[CurGroup].LeftIndent = h[CurGroup].MarginLeft;

			// Padding set by inline styles.
			if ( h[CurGroup].InlinePadLeft > 0)
				h[CurGroup].LeftIndent += h[CurGroup].InlinePadLeft;
			else
				h[CurGroup].LeftIndent += h[CurGroup].PaddingLeft;

			// When the style direction is RTL, right alignment replaces justification.
			if ( h[CurGroup].sty.flow == 2 &&
				True(h[CurGroup].ParaFlags & 2048))	// RTL should have priority over flushed
			{
				h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);
				h[CurGroup].ParaFlags |= 2;
			}

			if ( True(h[CurGroup].StyPropUsed & (1 << 9)))
				h[CurGroup].ParaBkColor = h[CurGroup].StyBkColor;

			if ( OurCmp( html.CurWord, "p"))
			{
				html.InParaGroup = true;
				html.ParaGroupLevel = CurGroup;
			}

			SetFlagTextAftNestedBlockTag( html, CurGroup, true);

			h[CurGroup].ParaEnded = false;

			return true;
		} // BeginHtmlDiv



		/// <summary>
		/// Closes a div or p block. It ends the open paragraph when needed, closes any frame or
		/// div-table, and lowers GroupLevel by one. It returns false only when sending a marker or
		/// ending a line fails.
		/// </summary>
		bool EndHtmlDiv (hc.ClsHtml html, int CurGroup)
		{
			hc.ClsHtmlGroup[] h = html.group;
			int CellId;
			int DivPictId = 0;
			int ListGroup, ListType;
			bool ParaSent = false;
			bool BreakLine;
			string MarkerText;

		// Inline DIVs usually start and end in line. So assume they are all 
		// inside a paragraph containing other inline text, without forcing a hard
		// return or affecting paragraph settings.

			if ( h[CurGroup].InlineDiv)
			{
				// An inline div only undoes the PushFontStack from IsInlineBlock and its group
				// level. No paragraph is ended.
				PopFontStack( html);

				if ( html.GroupLevel > 0)
					html.GroupLevel--;

				return true;
			}

			if ( html.PrevDivEnded)	// Non-empty but have marker. So we force 
			{						// a return to go back into parent.
				html.ParaEnded = h[CurGroup].ParaEnded = true;
			}

			if ( ! html.ParaTextFound && False(h[CurGroup].GrpStyProp2Used & (1 << 17)))	// 131072
			{
				html.ParaEnded = h[CurGroup].ParaEnded = true;
			}

			if ( strcmpi( html.CurWord, "div") == 0 && CurGroup > h[CurGroup].DivGroup)
			{
				// Unwinds any groups left open inside the div back to the group recorded in
				// BeginHtmlDiv.
				html.GroupLevel = CurGroup = h[CurGroup].DivGroup;

				if ( CurGroup < 0)
					html.GroupLevel = CurGroup = 0;
			}

			if ( strcmpi( html.CurWord, "div") == 0)
				html.PrevDivEnded = true;

			// Inside a frame, ParaEnded is cleared so that the last paragraph in the frame is
			// always ended.
			if ( h[CurGroup].ParaFID > 0)
			{
				DivPictId = h[CurGroup].PictId;
				html.ParaEnded = false;
			}

		// If we are terminating a div table divide then add an empty paragraph.
			if ( DivPictId == 0 && h[CurGroup].DivToTable &&
				strcmpi( html.CurWord, "div") == 0)
			{
				TerminateTableForDiv( html);
			}

			ListGroup = h[CurGroup].ListGroupIndex;
			ListType = h[CurGroup].ListType;

			// A list item whose text was never written gets its pending line ended first. This is
			// only done when the output buffer is empty.
			if ( ListType > 0 && ! h[ListGroup].ListTextWritten && h[ListGroup].ListCounter > 1)
			{
				if ( html.OutBufLen == 0)
				{
					html.ParaEnded = false;
					if ( TerminatePrevLine( html, false) == false)
						return false;
				}
			}

			if ( h[CurGroup].HasNestedInlineText)
				html.ParaEnded = false;

			if ( ! h[CurGroup].ParaEnded)
				html.ParaEnded = false;

			if ( h[CurGroup].TextAftObject || html.OutBufLen > 0)
				html.ParaEnded = false;

			if ( html.ParaEnded == false || html.OutBufLen > 0)
			{
				if ( OurCmp( html.CurWord, "div"))
					html.DivEnding = true;

				BreakLine = true;

				// A plain div (not a table and not a frame) ends without a paragraph break unless
				// text followed a nested block or text is still waiting.
				if ( html.DivEnding && ! h[CurGroup].DivToTable && h[CurGroup].ParaFID == 0)
				{
					if ( html.OutBufLen > 0)
						h[CurGroup].TextAftNestedBlockTag = true;

					if ( False(h[CurGroup].TextAftNestedBlockTag) || h[CurGroup].InlineDiv)
						BreakLine = false;
				}

				if ( BreakLine)
				{
					if ( html.OutBufLen > 0)
					{
						SendHtmlText( html);
						DelLastSpace( html);

						if( ! SendMarker( html, e.ParaChar, true))
							return false;

						ParaSent = true;
					}
					else
					{
						if ( html.LineBreak)
							ConvertLastBreak( html, '\u000F', '\u000E');

						if ( ! SendMarker( html, e.ParaChar, true))
							return false;

						ParaSent = true;
					}
				}
				else
				{
					if ( html.OutBufLen > 0)
						SendHtmlText( html);

					html.ParaEnded = true;
					h[CurGroup].ParaEnded = true;

					// The nearest enclosing block that is not inline is marked as holding inline
					// text, so that its own end will send a paragraph break.
					for ( int k = html.GroupLevel-1; k >= 0; k--)
					{
						if ( ! h[k].InlineDiv)
						{
							h[k].HasNestedInlineText = true;
							break;
						}
					}
				}

				if ( True(h[CurGroup].AuxFlags & (1 << 13)))
				{
					h[CurGroup].AuxFlags = hc.ResetUintFlag( ref h[CurGroup].AuxFlags, 0x00002000);
				}

				h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 2051);

				CurGroup = html.GroupLevel;

				if ( h[CurGroup].ListType == 0)
					h[CurGroup].LeftIndent = h[CurGroup].RightIndent = h[CurGroup].FirstIndent = 0;

				// Reset indentation for next text to default.
				h[CurGroup].ParaFlags = hc.ResetUintFlag( ref h[CurGroup].ParaFlags, 0x0c03);
				h[CurGroup].ParaFlags |= 1024;
			}

			if ( html.GroupLevel > 0)		// The idea is to just decrement to close anything
				html.GroupLevel--;

			CurGroup = html.GroupLevel;

			if ( ParaSent)
				SetFlagTextAftNestedBlockTag( html, CurGroup, false);

			// This closes a frame. The marker character and a paragraph end are written into the
			// parent frame, before InsertBefFrame and inside the current cell, if there is one.
			if ( strcmpi( html.CurWord, "div") == 0 && DivPictId > 0)
			{
				PopTableStack( html);

				CellId = html.InTable ? html.table[html.TableLevel].CellId : 0;

				MarkerText = new string( '\u0018', 1);
				tern.TerAppendTextEx2( MarkerText, DivPictId, -1, CellId, h[CurGroup].ParaFID, 0, h[CurGroup].InsertBefFrame, false);

				MarkerText = new string( e.ParaChar, 1);
				tern.TerAppendTextEx2( MarkerText, 0, -1, CellId, h[CurGroup].ParaFID, 0, h[CurGroup].InsertBefFrame, false);

				html.ParaEnded = true;
				h[CurGroup].ParaEnded = true;
			}

			if ( strcmpi( html.CurWord, "p") == 0)
				SaveGroupProps( html, html.GroupLevel, false);

			CurGroup = html.GroupLevel;

			if ( True(h[CurGroup].AuxFlags & (1 << 13)))
			{
				h[CurGroup].AuxFlags = hc.ResetUintFlag( ref h[CurGroup].AuxFlags, 0x00002000);
			}

			// Restores the center flag that an unknown align value cleared in BeginHtmlDiv.
			if ( h[CurGroup].InCenterTag)
				html.SetParaFlags |= 1;

			return true;
		} // EndHtmlDiv



		/// <summary>
		/// Returns true for display inline or inline-block. In that case it pushes the font stack,
		/// and EndHtmlDiv pops it when the div closes.
		/// </summary>
		bool IsInlineBlock (hc.ClsHtml html, int CurGroup)
		{
			hc.ClsHtmlGroup[] h = html.group;

			int InlineHeight = 0;
			bool Unit = false;
			string InlineStyle = "";
			string InlineTemp = "";


			h[CurGroup].InlineDiv = false;

			// Test for inline block.
			if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out InlineStyle))
			{
				if ( ExtractSpanStyleAttrib( InlineStyle, "display", out e.TempString))
				{
					if ( strcmpi( e.TempString, "inline") == 0)
						h[CurGroup].InlineDiv = true;
					else if ( strcmpi( e.TempString, "inline-block") == 0)
						h[CurGroup].InlineDiv = true;
				}
			}

			if ( h[CurGroup].InlineDiv)
			{
				if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out InlineStyle))
				{
					if ( ExtractSpanStyleAttrib( InlineStyle, "height", out InlineTemp))
					{
						InlineHeight = SizeToTwips( InlineTemp, true, true, ref Unit);
					}

					if ( ExtractSpanStyleAttrib( InlineStyle, "display", out InlineTemp))
					{
						if ( strcmpi( InlineTemp, "none") == 0)
						{
							h[CurGroup].style |= 64;
						}
					}
				}

				// Give some height to previous cell so inline border applies.
				if ( InlineHeight > 0 && CurGroup > 0)
					h[CurGroup-1].ParaHeight = InlineHeight;

				if ( ExtractHtmlAttrib( html.CtrlArgs, "dir", out e.TempString))
				{
					if ( strcmpi( e.TempString, "rtl") == 0)
						h[CurGroup].CharFlow = 2;

					else if ( strcmpi( e.TempString, "ltr") == 0)
						h[CurGroup].CharFlow = 1;
				}
				else if ( h[CurGroup].ParaFlow != 2)
					h[CurGroup].CharFlow = 0;

				PushFontStack( html);
				SetStyleInfo( html, html.GroupLevel);
				ReadFontStyles( html);
			}
			return h[CurGroup].InlineDiv;
		} // IsInlineBlock

	} // CIn

} // CalvoTia.HT
