/*
 * Carries out the editing commands of an Htn by reading and rewriting line text, character font
 * ids and paragraph ids through tern, and by keeping counters, form tables and dialog values on e.
 * Most paragraph commands follow the same steps. GetParaRange widens the cursor or selection to
 * whole paragraphs. Each selected line's paragraph info is read, and the flags packed into its
 * ParaAuxId are changed with the SetFlag helpers. SetParaSpace recomputes the spacing, a new
 * paragraph id is created and assigned, and UpdateLineFont rebuilds the character fonts where the
 * paragraph's font class changes. Form-field commands append records to e.InField through
 * PreInsertField and pass values to and from dialogs through e.DlgInt*, e.DlgString* and
 * e.DlgResult.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	//	Editing functions for class htn.
	internal class CEdit : COp
	{
		internal CEdit( Htn Htn ) : base( Htn )
		{
		}
		//
		//  Called every time the editor is resized.
		//
		internal void EvResize( object sender, EventArgs ev )
		{
			tc.StrTerField TerFields = default(tc.StrTerField);

			// The frame rectangle is copied from the editor window rectangle only when
			// GetTerFields succeeds; otherwise e.frame keeps its previous size.
			if( tern.GetTerFields( ref TerFields ) ) {
				e.frame.x = TerFields.TerWinRect.X;
				e.frame.y = TerFields.TerWinRect.Y;
				e.frame.width  = TerFields.TerWinRect.Width;
				e.frame.height = TerFields.TerWinRect.Height;

				// Frame layout is recomputed only when at least one frame exists. CalcFrameSizes
				// runs before ResizeFrames, so the resize uses the sizes just calculated from the
				// new rectangle.
				if( e.frame.TotalFrames > 0 ) {
					CalcFrameSizes( e.frame );
					ResizeFrames( e.frame );
				}
			}
		}
		public bool HtsRtfToHtml( string BasePictFile )
		{
			// Passes flags 0, so bit 1 is clear and HtsRtfToHtmlEx derives header levels from
			// point sizes.
			return HtsRtfToHtmlEx( BasePictFile, 0 );
		}
		public bool HtsRtfToHtmlEx( string BasePictFile, int flags )
		{
			int cp = 0;
			string FamName = null;
			int PointSize = 0;
			tc.StrTerField TerFields = default(tc.StrTerField);
			int CharFormat;
			int FirstLine, LastLine;
			int line;
			float BasePointSize, PointSize2, TotalPointSize;
			int FontChars;
			int eff;
			float fontheight1 = 0.0f, fontheight2;
			string LineData;
			int[] LineAuxId;
			int l;
			int ErrCode = 0;
			int LeftIndent, FirstIndent, ParaAuxId, ParaFlags, dummy;
			Cursor OldCursor = null;

			// The wait cursor is shown for the whole paragraph walk, and the saved cursor is put
			// back once the loop ends.
			OldCursor = ((Control)tern).Cursor;
			((Control)tern).Cursor = Cursors.WaitCursor;

			tern.GetTerFields( ref TerFields );
			int LinesInText;

			// The line count is read once before any paragraph ids are changed. It decides later
			// whether a line has a successor that can take a paragraph id.
			LinesInText = TerFields.TotalLines;
			LastLine = -1;
			// Restarts the counter that SetPictFileName increments and appends to picture file
			// names.
			e.PictCount = 0;

			// Font id 0 gives the base size. The division by 20 is done in integers before the
			// result is stored as a float, so a PointSize of 250 gives 12, not 12.5.
			tern.GetFontInfo2( 0, ref FamName, ref PointSize, ref cp );
			BasePointSize = PointSize / 20;
			for( ;;) {
				// GetParaRange returns false as soon as a line lookup fails, and that is the only
				// way this loop ends.
				if( !GetParaRange( LastLine + 1, out FirstLine, out LastLine ) )
					break;

				/*
				 * Scan all chars,compute average point size.
				 */
				TotalPointSize = 0;
				// These values are reset for each paragraph. eff caches the last font id looked
				// up, and -1 forces a lookup on the first counted character.
				FontChars = 0;
				eff = -1;
				CharFormat = 0;
				for( line=FirstLine; line <= LastLine; line++) {
					// TerGetLine returns the number of blocks in the line, and lines with none are
					// skipped. ErrCode keeps the count of the last line read, which the misc-type
					// test after the loop relies on.
					if( (ErrCode = tern.TerGetLine(line, out LineData, out LineAuxId)) == 0 )
						continue;

					// A paragraph that is a single one-block line holding character 20, 22 or 12
					// is not averaged. If the next line is not a bullet, the character is replaced
					// with character 15, and the line takes paragraph id TerFields.pfmt unless it
					// is the last line of the text.
					if( ErrCode == 1 && FirstLine == LastLine ) {
						if( LineData[0] == ((char) 20) ||
						    LineData[0] == ((char) 22) ||
						    LineData[0] == ((char) 12) ) {
							bool IsBullet = LineIsBullet( line + 1 );
							if( !IsBullet ) {
								// The line has exactly one block here, so the result is character
								// 15 followed by an empty remainder.
								LineData = new string( (char) 15, 1 ) + LineData.Substring(1);
								tern.TerSetLine( line, LineData, LineAuxId );
								if( line + 1 < LinesInText )
									tern.TerSetParaId( line, line, TerFields.pfmt );
							}
							continue;
						}
					}

					// Characters with these codes are left out of the average, so a line holding
					// only such characters adds nothing to FontChars.
					for( l=0; l < ErrCode; l++ ) {
						if( LineData[l] == ((char) 21)  ||
						    LineData[l] == ((char) 15)  ||
						    LineData[l] == ((char) 19)  ||
						    LineData[l] == ((char) 18)  ||
						    LineData[l] == ((char) 20)  ||
						    LineData[l] == ((char) 22)  ||
						    LineData[l] == ((char) 17)  ||
						    LineData[l] == ((char) 16)  ||
						    LineData[l] == ((char) 12))
							continue;

						// A run of characters in the same font reuses the cached height and skips
						// the font lookup.
						if( LineAuxId[l] == eff ) {
							TotalPointSize += fontheight1;
							FontChars++;
							continue;
						}
						// A failed font lookup stops the scan of this line only. The outer loop
						// goes on with the next line.
						if( !tern.GetFontInfo2( LineAuxId[l], ref FamName, ref PointSize, ref cp ) )
							break;

						fontheight2 = PointSize / 20;
						// Characters whose font has bit 64 are not counted. eff is not updated for
						// them, so each such character repeats the lookup.
						if( True(cp & 64) )
							continue;

						eff = LineAuxId[l];
						fontheight1 = fontheight2;

						TotalPointSize += fontheight1;
						FontChars++;
					}
				}

				/*
				 * Compute header level based on the average point size.
				 */
				if( FontChars == 0 )
					PointSize2 = BasePointSize;
				else
					PointSize2 = (int)( TotalPointSize / FontChars );

				// PointSize2 is the average truncated to an integer, so 10 characters at 12 and 5
				// at 18 give 210/15 = 14. Only paragraphs larger than the base are examined. The
				// average is shifted by HtsFont[0].PointSize minus the base, and then compared
				// against HtsFont[1..7] in that order, with the first threshold reached giving the
				// level. With base 10, HtsFont[0] 12 and average 14, the shifted size is 16; if
				// HtsFont[1..3] are 24, 18 and 14, the level is 3.
				if( PointSize2 > BasePointSize && !True(flags & 1) ) {
					PointSize2 = PointSize2 + e.HtsFont[0].PointSize - BasePointSize;
					if( PointSize2 >= e.HtsFont[1].PointSize )
						SetFlagHdr( ref CharFormat, 1 );
					else if( PointSize2 >= e.HtsFont[2].PointSize )
						SetFlagHdr( ref CharFormat, 2 );
					else if( PointSize2 >= e.HtsFont[3].PointSize )
						SetFlagHdr( ref CharFormat, 3 );
					else if( PointSize2 >= e.HtsFont[4].PointSize )
						SetFlagHdr( ref CharFormat, 4 );
					else if( PointSize2 >= e.HtsFont[5].PointSize )
						SetFlagHdr( ref CharFormat, 5 );
					else if( PointSize2 >= e.HtsFont[6].PointSize )
						SetFlagHdr( ref CharFormat, 6 );
					else if( PointSize2 >= e.HtsFont[7].PointSize )
						SetFlagHdr( ref CharFormat, 7 );
				}

				// Paragraph properties come from the last line of the range. ParaAuxId is an out
				// argument, so it is refreshed here for each paragraph before the test after this
				// block.
				if( tern.TerGetParaInfo( LastLine, out LeftIndent, out dummy, out FirstIndent, out dummy, out dummy,
							 out ParaAuxId, out dummy, out dummy, out dummy, out dummy, out dummy, out ParaFlags ) ) {
					// Bit 8 together with a negative first indent marks a list. The level is
					// (LeftIndent + FirstIndent)/720 + 1, clamped to 1..7, so 1080 and -360 give
					// 720, which is level 2. Integer division truncates toward zero, so -300 also
					// gives level 1.
					if( True(ParaFlags & 8) && FirstIndent < 0 ) {
						bool  ListType = true;
						int indent = LeftIndent + FirstIndent;
						int ListLevel = indent/720 + 1;
						if( ListLevel < 1 ) ListLevel = 1;
						if( ListLevel > 7 ) ListLevel = 7;
						// A bullet result maps to list type 2 and anything else to type 1. Bit
						// 8192 is added as well, the same bit that HtsSetListEx sets in ParaAuxId
						// when a list type changes.
						tern.TerGetBulletInfo( 0, LastLine, ref ListType, ref dummy, ref dummy, ref dummy, ref dummy );
						SetFlagListType( ref CharFormat, (ListType? 2 : 1 ) );
						SetFlagListLevel( ref CharFormat, ListLevel );
						CharFormat|= 8192;
					}
					// ErrCode holds the block count of the last line read. A one-line, one-block
					// paragraph with any bit of mask 65776 gets misc type 3, which the paragraph
					// commands below skip as a horizontal rule.
					if( True(ParaFlags & 65776) && FirstLine==LastLine && ErrCode == 1 ) {
						SetFlagMisc( ref CharFormat, 3 );
					}
				}

				// Paragraphs that already carry an aux id keep it, so formats set earlier are not
				// overwritten by the detected values.
				if( ParaAuxId == 0 )
					tern.TerSetParaAuxId( FirstLine, LastLine, CharFormat );
			}

			((Control)tern).Cursor = OldCursor;
			// The modified flag is cleared before the reformat. e.InRtfToHtml is true only for the
			// length of the e.HtsReformat call.
			tern.TerSetModify( false );
			e.InRtfToHtml = true;
			e.HtsReformat();
			e.InRtfToHtml = false;

			return true;
		}
		//
		//  Called whenever the current file must be automatically
		//	restored.
		//
		public bool HtsReformat()
		{
			string PageTmpFile;
			tc.StrTerField TerFields = default(tc.StrTerField);
			string oldFileName;
			bool IsTopWin = (e == e.HtsGetTopWin());
			// IgnoreActiveWnd is saved and forced on for the round trip, then restored at the
			// normal end of the method.
			bool IgnoreActiveWndSav = e.IgnoreActiveWnd;

			e.IgnoreActiveWnd = true;

			tern.GetTerFields( ref TerFields );

			// The current name is kept so it can be put back at the end. A document without a name
			// borrows one from TerDocName for the length of the round trip.
			oldFileName = e.FileName;
			string DefPictFileBase = e.DefBasePictFile;
			if( e.FileName.Length == 0 )
				tern.TerDocName( true, ref e.FileName );

			// Builds a picture base name from the file name. The scan runs backward to the last
			// slash or colon and cuts at every dot it passes, so the last path part ends up cut at
			// its first dot: "page.old.htm" gives "page".
			if( e.FileName.Length > 0 ) {
				e.DefBasePictFile = e.FileName;
				int i;
				for( i = e.DefBasePictFile.Length - 1; i >= 0; i-- ) {
					if( IsSlash( e.DefBasePictFile[i] ) || e.DefBasePictFile[i] == ':' )
						break;
					if( e.DefBasePictFile[i] == '.')
						e.DefBasePictFile = e.DefBasePictFile.Substring( 0,i );
				}
				// i is the index of the separator, or -1 when there is none. At most four
				// characters are kept after it: "C:\docs\homepage" has its separator at index 7
				// and becomes "C:\docs\home", and then "C:\docs\home_" once the underscore is
				// added.
				if( i + 5 < e.DefBasePictFile.Length )
					e.DefBasePictFile = e.DefBasePictFile.Substring( 0,i+5 );

				e.DefBasePictFile+= "_";
			}

			// The text is written to a temporary page, the window is cleared and the page is read
			// back, in that order. Any failing step returns false at once.
			if( !e.HtsWrite( 1, null, out PageTmpFile, false ) )
				return false;
			if( !e.HtsClearWindow() )
				return false;

			// HtsOpFlags bit 1 is set only while HtsRead runs, and the derived picture base is
			// dropped right after.
			e.HtsOpFlags |= 1;
			if( !e.HtsRead( 1, null, PageTmpFile, null ) )
				return false;
			hc.ResetUintFlag( ref e.HtsOpFlags, 1 );
			e.DefBasePictFile = DefPictFileBase;

			// The modified state captured before the write is restored, so the round trip does not
			// leave a changed document looking saved.
			if( TerFields.modified )
				tern.TerSetModify( true );

			e.FileName = oldFileName;
			e.IgnoreActiveWnd = IgnoreActiveWndSav;

			return true;
		}
		//
		// Function to jump to a HTML name.
		//
		public bool HtsPositionName( string name )
		{
			int CodeLine = 0;
			int CodeOffset = 0;
			int iCode;
			int iFormat;

			// Tries the name enclosed in double quotes first and then in single quotes, each
			// together with "=name" as the second filter. Searching for "top" uses "\"top\"" and
			// then "'top'". The first match found ends the loop.
			for( iCode = 0, iFormat = 2 ; iCode < iFormat; iCode++) {
				string filter;
				string filter2;

				if( iCode == 0)
					filter = new string( '"', 1 );
				else
					filter = new string( '\'', 1 );

				filter = filter + name + filter;
				filter2 = new string( '=', 1 ) + name;

				CodeOffset=0;
				CodeLine=0;
				if( tern.TerFindHlinkField( filter, filter2, ref CodeLine, ref CodeOffset ) ) {
					break;
				}
			}
			// iCode reaches 2 only when both searches fail, and in that case the view is left
			// where it was.
			if( iCode == iFormat )
				return false;

			tern.TerPosLineAtTop( CodeLine, true );
			return true;
		}
		/// <summary>
		/// Computes the spacing a paragraph should get from its aux flags. Both outputs start at 0,
		/// so callers that passed earlier values in these variables always get them replaced. The
		/// method returns false only when the line info cannot be read.
		/// </summary>
		internal bool SetParaSpace( int line, int ParaAuxId, out int SpaceBefore, out int SpaceAfter )
		{
			SpaceBefore = 0;
			SpaceAfter = 0;
			int ParaFormat;
			int tmp;
			int prev;
			if( !tern.TerGetLineInfo( line, out tmp, out prev, out tmp, out tmp, out tmp, out tmp, out ParaFormat, out tmp) )
				return false;
			// Spacing applies only when the second value from TerGetLineInfo is 0 and ParaFormat
			// bits 384 are clear. Lists and misc types 4 and 2 keep zero spacing.
			if( prev == 0 && False(ParaFormat & 384) ) {
				int ListType;
				int HeaderLevel;
				int HorizRule;
				ListType = GetFlagListType( ParaAuxId );
				HeaderLevel = GetFlagHdr( ParaAuxId );
				HorizRule = GetFlagMisc( ParaAuxId );
				if( ListType == 0 && HorizRule != 4 && HorizRule != 2 ) {
					// Headers get half as much space again before and half as much less after,
					// using integer halves. With ParaSpaceBefore 100 and ParaSpaceAfter 60, a
					// header gets 150 before and 30 after.
					SpaceBefore = e.ParaSpaceBefore;
					if( HeaderLevel > 0 )
						SpaceBefore += e.ParaSpaceBefore/2;
					SpaceAfter = e.ParaSpaceAfter;
					if( HeaderLevel > 0 )
						SpaceAfter -= e.ParaSpaceAfter/2;
				}
			}
			return true;
		}
		/// <summary>
		/// Rebuilds the font ids of one line when its paragraph moves from the class of PreAuxId to
		/// that of NewAuxId. Header levels 1..7 map to HtsFont[1..7], misc 1 to HtsFont[9], misc 2
		/// to HtsFont[8], misc 4 to HtsFont[12], and everything else to HtsFont[0]. The style bits
		/// of the old class are removed from each character and those of the new class are added.
		/// </summary>
		internal bool UpdateLineFont( int line, int PreAuxId, int NewAuxId )
		{
			int nBlocks;
			string LineData;
			int[] LineAuxId;
			int i;
			int FontAux1Id;
			int FontAuxId;
			int FontAux1IdNew;
			int FontAuxIdNew;
			int eff = 0, font;
			Color Tcolor, Bcolor, Tcolor2, Bcolor2;
			int ChrFlags;
			int Fflags = 0, NewFflags = 0, Tflags;
			int ListType;
			string FamName = "";
			int DefFontSize;
			bool InValue;
			Rectangle rect = new Rectangle();

			ListType = GetFlagListType( PreAuxId );
			// Type 5 list items with bit 16384 also take style bit 2, both in the old and in the
			// new style set.
			if( ListType == 5 && True(PreAuxId & 16384 ) )
				Fflags |= 2;

			FontAux1Id = 0;
			FontAuxId = GetFlagHdr( PreAuxId );
			int misc = 0;
			if( FontAuxId > 0 )
				FontAux1Id = FontAuxId;
			else {
				misc = GetFlagMisc( PreAuxId );
				if( misc == 1 )
					FontAux1Id = 9;
				else if( misc == 2 )
					FontAux1Id = 8;
				else if( misc == 4 )
					FontAux1Id = 12;
			}
			Fflags|= e.HtsFont[FontAux1Id].style;

			ListType = GetFlagListType( NewAuxId );
			if( ListType == 5 && True(NewAuxId & 16384) )
				NewFflags |= 2;
			FontAux1IdNew = 0;
			FontAuxIdNew = GetFlagHdr( NewAuxId );
			if( FontAuxIdNew > 0 )
				FontAux1IdNew = FontAuxIdNew;
			else {
				misc = GetFlagMisc( NewAuxId );
				if( misc == 1 )
					FontAux1IdNew = 9;
				else if( misc == 2 )
					FontAux1IdNew = 8;
				else if( misc == 4 )
					FontAux1IdNew = 12;
				else if( NewAuxId == 0 )
					FontAux1IdNew = 0;
			}
			// In headers and in class 12, InValue drops each character's own size and family so
			// that the class font decides them.
			InValue = (FontAux1IdNew >= 1 && FontAux1IdNew <= 7) || FontAux1IdNew == 12;
			NewFflags|= e.HtsFont[FontAux1IdNew].style;
			nBlocks = tern.TerGetLine( line, out LineData, out LineAuxId );
			eff = 0;
			ChrFlags = 0;
			font = 0;
			Tcolor = tc.CLR_BLACK;
			Bcolor = tc.CLR_WHITE;
			FontAux1Id = DefFontSize = 0;
			for( i = 0; i < nBlocks; i++) {
				// Font properties are fetched again only when the id changes. The i == 0 test is
				// needed because eff starts at 0, which would otherwise let a first block in font
				// 0 keep the black, white and zero defaults.
				if( LineAuxId[i] != eff || i == 0) {
					tern.TerGetPictInfo( LineAuxId[i], ref ChrFlags, ref rect, ref misc, ref font );
					tern.TerGetTextColor( LineAuxId[i], out Tcolor, out Bcolor );
					tern.GetFontInfo( LineAuxId[i], out FamName, out DefFontSize, out misc );
					FontAux1Id = tern.TerGetFontAux1Id( LineAuxId[i] );
					eff = LineAuxId[i];
				}
				// Blocks whose ChrFlags have bits 192 set keep their font id unchanged.
				if( True(ChrFlags & 192) )
					continue;

				int NewFontId;

				// A class color replaces the character's own color only when it differs from the
				// black text or white background default.
				if( !IsSameColor( e.HtsFont[FontAux1IdNew].TextColor, tc.CLR_BLACK ) )
					Tcolor2 = e.HtsFont[FontAux1IdNew].TextColor;
				else
					Tcolor2 = Tcolor;
				if( !IsSameColor( e.HtsFont[FontAux1IdNew].TextBkColor, tc.CLR_WHITE ) )
					Bcolor2 = e.HtsFont[FontAux1IdNew].TextBkColor;
				else
					Bcolor2 = Bcolor;

				Tflags = 0;
				// The fourth TerGetPictInfo value picks the branch. Values 20..39 take the link
				// style and link color. Values below 20 and 40..59 index HtsFont directly or after
				// subtracting 40, and their old style bits are cleared before the new ones are
				// added. Values of 60 or more get no style flags.
				if( font >= 20 && font < 40 ) {
					Tflags = 16384 | e.LinkStyle;
					Tcolor2 = e.LinkColor;
				}
				else if( font < 60 ) {
					int Findex;

					if( font < 20 )
						Findex = font;
					else
						Findex = font - 40;

					int FlagsOld = Fflags | e.HtsFont[Findex].style;

					Tflags = ChrFlags;
					hc.ResetUintFlag( ref Tflags, FlagsOld );
					Tflags|= NewFflags;
					if( !InValue )
						FontAux1IdNew = Findex;
				}
				if( InValue )
					FontAux1Id = DefFontSize = 0;
				NewFontId = RetrieveFont( FontAux1IdNew, Tflags, Tcolor2, Bcolor2, font >= 20, FontAux1Id, DefFontSize,
							  InValue? null : FamName, e.DocWinCharSet, 0 );
				LineAuxId[i] = NewFontId;
			}

			tern.TerSetLine( line, LineData, LineAuxId );

			return true;
		}
		/// <summary>
		/// Accepts the seven sizes only when each is strictly greater than the one before. On any
		/// failure hc.FontSize is left unchanged, so (1, 2, 2, ...) is rejected.
		/// </summary>
		public static bool  HtsSetFontSizeTbl( int size1, int size2, int size3, int size4, int size5, int size6, int size7 )
		{
			if( ! (size1 < size2 ) )
				return false;
			if( ! (size2 < size3 ) )
				return false;
			if( ! (size3 < size4 ) )
				return false;
			if( ! (size4 < size5 ) )
				return false;
			if( ! (size5 < size6 ) )
				return false;
			if( ! (size6 < size7 ) )
				return false;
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
		/// Font sizes are stored as FontAux1Id values. 101..107 are absolute sizes 1..7 and other
		/// non-zero values are relative steps. A size of 0 or one outside -7..7 opens the size
		/// dialog, prefilled from HtsGetFontSize. The method applies to the selection, or to the
		/// effective font when nothing is selected.
		/// </summary>
		public bool HtsSetFontSize(int size, bool relative, bool repaint )
		{
			int bf = 0;
			int FontId;
			int FirstLine, LastLine;
			string LineData;
			int[] LineAuxId = null;
			Color Color = tc.CLR_BLACK, Bcolor = tc.CLR_WHITE;
			int line;
			int fnt, pictflags1 = 0, pictflags2, FontAux1Id = 0, FontAuxId = 0, eff;
			bool NoTextSelection;
			tc.StrTerField TerFields = default(tc.StrTerField);
			int i, size1, FirstPos, LastPos, StartCol, EndCol;
			int ParaAuxId;
			string FamName = "";
			string FieldCode = "";
			int misc;
			Rectangle rect = new Rectangle();

			/*==============================*
			 *						*
			 * Read font size.						*
			 *						*
			 *==============================*/

			//  If size not specified, open dialog box
			if( size==0 || size < -7  || size > 7) {
				size = HtsGetFontSize( out relative );
				e.DlgInt1 = size;
				e.DlgInt2 = relative? 1 : 0;
				if( !CallDialogBox( new htsdlg_font_size ( e ) ) )
					return false;
				size = e.DlgInt1;
				relative = True( e.DlgInt2 );
			}
			if( size > 7 ) size = 7;

			// Relative steps are clamped to -7..7, and a step of 0 changes nothing. Absolute sizes
			// are clamped to 1..7 and shifted by 100, so 3 becomes 103.
			if( relative ) {
				if( size < -7 ) size = -7;
				if( size == 0 )
					return true;
			}
			else {
				if( size < 1 ) size = 1;
				size+= 100;
			}

			tern.TerNormalizeBlock();

			if( !tern.GetTerFields( ref TerFields ) )
				return false;
			// Only no highlight (0) and highlight type 2 are handled. Any other type returns false
			// before anything is changed.
			if( TerFields.HilightType != 2 && TerFields.HilightType!=0 ) {
				return false;
			}
			NoTextSelection  = (TerFields.HilightType == 0);

			if( NoTextSelection) {
				FirstLine = LastLine = TerFields.CurLine;
				FirstPos = LastPos = TerFields.CurCol;
			}
			else {
				// The selection is put in order by row only, so the start is always the earlier
				// row whichever way it was dragged.
				if( TerFields.HilightEndRow >= TerFields.HilightBegRow ) {
					FirstLine = TerFields.HilightBegRow;
					FirstPos = TerFields.HilightBegCol;
					LastLine = TerFields.HilightEndRow;
					LastPos = TerFields.HilightEndCol;
				}
				else {
					FirstLine = TerFields.HilightEndRow;
					FirstPos = TerFields.HilightEndCol;
					LastLine = TerFields.HilightBegRow;
					LastPos = TerFields.HilightBegCol;
				}
			}

			int len;
			// When the end position is one short of line parameter 3, it is moved up by one so the
			// last character of the line is included.
			len = tern.TerGetLineParam( LastLine, 3 );
			if( LastPos + 1 == len )
				LastPos++;

			for( line=FirstLine; line <= LastLine; line++) {
				if( !tern.TerGetParaInfo( line, out misc, out misc, out misc, out misc, out misc,
							  out ParaAuxId, out misc, out misc, out misc, out misc, out misc, out misc ) )
					continue;

				// size1 is the HtsFont index of the paragraph class, worked out as in
				// UpdateLineFont: the header level, or 9, 8 or 12 for misc types 1, 2 and 4.
				size1 = 0;
				if( ( i = GetFlagHdr(ParaAuxId) ) > 0) size1 = i;
				else if( ( i = GetFlagMisc(ParaAuxId) ) > 0 ) {
					if( i == 1 ) size1 = 9;
					else if( i == 2 ) size1 = 8;
					else if( i == 4 ) size1 = 12;
				}
				int nBlocks;
				nBlocks = tern.TerGetLine( line, out LineData, out LineAuxId);
				if( line == FirstLine )
					StartCol = FirstPos;
				else
					StartCol = 0;
				if( line == LastLine )
					EndCol = LastPos;
				else
					EndCol = nBlocks;


				/*===========================================*
				 *							 *
				 *	Change font identifier.			 *
				 *							 *
				 *===========================================*/
				eff = 0;
				// With no selection, NoTextSelection keeps the loop condition true and forces a
				// lookup of the effective font. The loop is left through the break after
				// TerSetEffectiveFont, so exactly one font id is computed and no line block is
				// changed.
				for( i=StartCol; i < EndCol || NoTextSelection; i++ ) {
					if( LineAuxId[i] != eff || i == StartCol || NoTextSelection) {
						int LineChar;
						if( NoTextSelection )
							LineChar = tern.TerGetEffectiveFont();
						else
							LineChar = LineAuxId[i];
						tern.TerGetPictInfo( LineChar, ref pictflags1, ref rect, ref misc, ref bf );
						tern.TerGetTextColor( LineChar, out Color, out Bcolor );
						tern.GetFontInfo( LineChar, out FamName, out misc, out misc );
						FontAux1Id = tern.TerGetFontAux1Id( LineChar );
						FontAuxId = tern.TerGetFontFieldId( LineChar );
						tern.TerGetFontFieldCode( LineChar, ref FieldCode );
						eff = LineChar;
					}

					if( True(pictflags1 & 192) )
						continue;

					fnt = FontAux1Id;
					if( relative ) {
						// A relative step applied to an absolute size works from that size. On any
						// other font it works from BaseFontSize. The result is clamped to 1..7 and
						// stored as an absolute size. For example, 105 with -3 gives 102.
						if( fnt > 100 ) {
							fnt-= 100;
							fnt+= size;
						}
						else
							fnt = e.BaseFontSize + size;
						if( fnt < 1 ) fnt = 1;
						if( fnt > 7 ) fnt = 7;
						fnt+= 100;
					}
					else
						fnt = size;

					// Style flags follow the same ranges as in UpdateLineFont, except that only
					// the style of HtsFont[Findex] is removed and the paragraph class style is not
					// added.
					pictflags2 = 0;
					if( bf >= 20 && bf < 40 ) {
						pictflags2 = 16384 | e.LinkStyle;
					}
					else if( bf < 60 ) {
						int Findex;

						if( bf < 20 )
							Findex = bf;
						else
							Findex = bf - 40;

						int FlagsOld = e.HtsFont[Findex].style;

						pictflags2 = pictflags1;
						hc.ResetUintFlag( ref pictflags2, FlagsOld );
					}

					// Font ids that belong to a field are wrapped again through TerGetFieldFont,
					// using the field id and code read with the source font.
					FontId = RetrieveFont( size1, pictflags2, Color, Bcolor, bf >= 20, fnt, 0, FamName, e.DocWinCharSet, 0 );
					if( FontAuxId > 0 )
						FontId = tern.TerGetFieldFont( FontId, FontAuxId, FieldCode );
					if( NoTextSelection) {
						tern.TerSetEffectiveFont( FontId );
						break;
					}

					LineAuxId[i] = FontId;
				}

				// The line is written back on every pass, including the no-selection case, where
				// its blocks are unchanged.
				tern.TerSetLine( line, LineData, LineAuxId );
			}

			// A repaint happens only for a selection. Changing the effective font alone does not
			// redraw.
			if( repaint && !NoTextSelection)
				tern.TerRepaint( false );

			return true;
		}
		//
		//	Function to compute the font size of the
		//	character at the current cursor position.
		//
		public int HtsGetFontSize( out bool relative )
		{
			// Turns the stored size into the dialog form. Values above 100 are absolute: 105 gives
			// 5 and 150 gives 7 after the clamp. A stored 0 counts as absolute 3. Any other value
			// counts as relative, is clamped to at least -7, and positive values are limited to 7.
			int CurLineFont;
			int size;

			CurLineFont = tern.TerGetEffectiveFont();
			size = tern.TerGetFontAux1Id( CurLineFont );
			relative = false;
			if( size > 100 )
				size-= 100;
			else {
				if( size == 0)
					size = 3;
				else {
					relative = true;
					if( size < -7 )
						size = -7;
				}
			}
			if( size > 7 )
				size = 7;

			return size;
		}
		//
		//  Function to set the default text color.
		//
		public bool HtsSetNewTextColor( Color color )
		{
			// The editor default, CurTextColor and TextColorSet change only when the color differs
			// from the current one. The method returns true in both cases.
			if( !IsSameColor( color, e.CurTextColor ) ) {
				tern.TerSetDefTextColor( color, true );
				e.CurTextColor = color;
				e.TextColorSet = true;
			}

			return true;
		}
		//
		//	Function to set the page backgroung color.
		//
		public bool HtsSetNewBkColor( Color color, bool set)
		{
			// Passing set false goes back to TextDefBkColor. The page is recolored and invalidated
			// only when the color actually changes, while BkColorSet is recomputed on every call.
			if( set )
				e.NewWinBkColor = color;
			else
				e.NewWinBkColor = e.TextDefBkColor;

			if( !IsSameColor( e.NewWinBkColor, e.CurWinBkColor) ) {
				e.CurWinBkColor = e.NewWinBkColor;
				tern.TerSetPageBkColor( e.CurWinBkColor );
				((Control)tern).Invalidate();
			}

			e.BkColorSet = e.CurWinBkColor != e.TextDefBkColor;

			return true;
		}
		//
		//	Function to set background picture base name.
		//
		public bool HtsSetPictFileBase( string name )
		{
			// SetPictFileName falls back to this base when it gets no base name of its own.
			// HtsReformat replaces it for the length of its round trip and then restores it.
			e.DefBasePictFile = name;
			return true;
		}
		//
		//	Function to set background picture.
		//
		public bool HtsSetBkPict( string PictFile )
		{
			// A non-empty name becomes the background only when InsertHtmlPict returns a positive
			// id. Otherwise the current background stays. Any other name clears picture id 0 and
			// BkndPictFile.
			if( True(PictFile) && PictFile.Length > 0 ) {
				int pictid = InsertHtmlPict( PictFile, 0 );
				if( pictid > 0 ) {
					tern.TerSetBkPictId( pictid, 2, true );
					e.BkndPictFile = PictFile;
				}
			}
			else {
				tern.TerSetBkPictId( 0, 2, true );
				e.BkndPictFile = "";
			}
			return true;
		}
		/// <summary>
		/// Inserts a picture at the cursor and returns its id, or 0 on any refusal or failure. Form
		/// input pictures need CanInsertField. Table lines (line info bit 256) and positions whose
		/// font has bit 64 are refused.
		/// </summary>
		public int HtsInsertPicture(string file, int align, bool IsMap, bool IsInput, bool repaint)
		{
			tc.StrTerField TerFields = default(tc.StrTerField);
			int line;
			int pictid = 0;
			int CharAuxFlags;
			int aux3;
			int font;
			int FontFlags;
			int TctBlockType;
			hc.ClsField field = null;
			hc.ClsHtml html = null;
			hc.ClsHtmlGroup group = null;
			int AlignField;
			string pict;

			if( IsInput && !CanInsertField( true ) )
				return 0;

			if( !tern.GetTerFields( ref TerFields ) )
				return 0;

			line = TerFields.CurLine;

			// can't insert inside a table
			int dummy;
			if( !tern.TerGetLineInfo( line, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy, out TctBlockType, out dummy ) )
				return 0;
			if( True(TctBlockType & 256 ) )
				return 0;

			font = TerFields.font[TerFields.CurCol];
			string fam;
			tern.GetFontInfo( font, out fam, out dummy, out FontFlags );
			if( True(FontFlags & 64) ) {
				MessageBeep( 0 );
				return 0;
			}

			e.DlgString1 = "";

			if( False(file) || file.Length==0)
				file = null;

			// Without a file, the dialog repeats until it supplies a valid picture or is
			// cancelled. A given file that fails to load reports an error and returns 0 instead of
			// asking again.
			for(;;) {
				if( file == null) {
					e.DlgInt3 = IsInput? 1 : 0;
					if( !CallDialogBox( new htsdlg_picture( e ) ) )
						return 0;
					pict = e.DlgString1;
					IsMap = True( e.DlgInt1 );
					align = e.DlgInt2;
				}
				else {
					pict = file;
					// Alignments outside 1..4 become 0. Only 1 and 2 reach InsertHtmlPict, while 3
					// and 4 make the picture a frame of type 1 or 2 after its info is set.
					if( align != 1  && align != 2 && align != 3 && align != 4 )
						align = 0;
				}
				AlignField = align;
				if( AlignField != 2 && AlignField != 1)
					AlignField = 0;

				if( (pictid = InsertHtmlPict( pict, AlignField ) ) == 0) {
					if( file == null) {
						continue;
					}
					PrintError( "Invalid Picture File", 12 );
					return 0;
				}
				break;
			}

			// The false form, also used at the end of SetPictFileName, passes pict to
			// TerPictLinkName as the picture's link name.
			tern.TerPictLinkName( pictid, false, ref pict );

			CharAuxFlags = 128;

			// Bit 16384 is added for input pictures, for a current font that has it, or when the
			// character before the cursor has font bit 64.
			if( True(FontFlags & 16384) || IsInput )
				CharAuxFlags|= 16384;
			else {
				if(TerFields.CurCol > 0 ) {
					int FontChar;

					FontChar = TerFields.font[TerFields.CurCol - 1];
					tern.GetFontInfo( FontChar, out fam, out dummy, out aux3 );
					if( True( aux3 & 64 ) )
						CharAuxFlags|= 16384;
				}
			}

			// The field record must exist before aux3 is computed, because aux3 uses the count
			// that PreInsertField has just raised.
			if( IsInput ) {
				if( !PreInsertField( out html, out group, out field ) )
					return 0;

				field.type = 8;
			}

			aux3 = 0;

			if( IsMap )
				aux3 = 1;
			// Input pictures store 2 plus their InField index. JumpLink subtracts 2 from this
			// value to find the field, so after an insert that leaves TotalFields at 3, aux3 is 4
			// and the click goes to InField[2]. Image maps store 1.
			if( IsInput )
				aux3 = 2 + (e.TotalFields-1);
			tern.TerSetPictInfo( pictid, CharAuxFlags, align, aux3 );

			if( align == 3 || align == 4 ) {
				int pricturetype = align == 3? 1 : 2;
				tern.TerSetPictFrame( pictid, pricturetype, false );
			}

			tern.TerInsertObjectId( pictid, repaint );

			return pictid;
		}
		//
		//	Get new local filename for a picture file.
		//
		internal bool  SetPictFileName( int pict, string BasePictFile )
		{
			string PictFileName = "";

			if( False(e.HtsFlags2 & 536870912) ) {
				if( !tern.TerPictLinkName( pict, true, ref PictFileName ) )
					return false;

				if( PictFileName.Length > 0 )
					return true;
			}

			e.PictCount++;
			if( BasePictFile == null || BasePictFile.Length == 0 ) {
				// The default base is used unchanged, with no "_" added here, so it must already
				// end the way the numbered names need.
				PictFileName = e.DefBasePictFile;
			} else {
				PictFileName = BasePictFile;
				int i;
				for( i = PictFileName.Length - 1; i >= 0; i-- ) {
					if( IsSlash( PictFileName[i] ) || PictFileName[i] == ':' )
						break;

					if( PictFileName[i] == '.')
						PictFileName = PictFileName.Substring(0, i);
				}

				PictFileName+= "_";
			}
			PictFileName += e.PictCount.ToString();

			// HtsFlags bit 512 picks EMF, HtsFlags2 bit 2048 picks BMP and HtsFlags2 bit 1048576
			// picks JPEG, checked in that order. With none of them set, JPEG is tried through
			// TerSavePict2, and PNG is used only when that returns false.
			if( True(e.HtsFlags & 512 ) ) {
				PictFileName+= ".EMF";
				tern.TerSavePict( pict, PictFileName, ImageFormat.Emf );
			}
			else if( True(e.HtsFlags2 & 2048 ) ) {
				PictFileName+= ".BMP";
				tern.TerSavePict( pict, PictFileName, ImageFormat.Bmp );
			}
			else if( True(e.HtsFlags2 & 1048576 ) ) {
				PictFileName+= ".JPG";
				tern.TerSavePict( pict, PictFileName, ImageFormat.Jpeg );
			}
			else {
				string name = PictFileName;
				PictFileName = name + ".JPG";	// try JPEG first
				if( !tern.TerSavePict2( pict, PictFileName, ImageFormat.Jpeg, true ) ) {
					// failed, save as PNG
					PictFileName = name + ".PNG";
					tern.TerSavePict( pict, PictFileName, ImageFormat.Png );
				}

			}

			// The final name, extension included, becomes the picture's link name.
			tern.TerPictLinkName( pict, false, ref PictFileName );

			return true;
		}
		//
		//  Function to insert an horizontal rule
		//	to replace current empty paragraph.
		//
		public bool HtsInsertRule( bool repaint )
		{
			int line;
			int CurLine;
			tc.StrTerField TerFields = default(tc.StrTerField);

			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			CurLine = TerFields.CurLine;
			int dummy;
			int LineFlags;
			if( !tern.TerGetLineInfo( CurLine, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy, out LineFlags, out dummy ) )
				return false;

			if( False(LineFlags & 4 ) )
				return false;

			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, SpaceBefore, SpaceAfter, SpaceBetween, shading;
			int ParaAuxId;
			int ParaFormat;
			int ParaFlags;

			if( !tern.TerGetParaInfo( CurLine, out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
						  out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
				return false;

			SetFlagHdr( ref ParaAuxId, 0 );
			SetFlagListType( ref ParaAuxId, 0 );
			SetFlagListLevel( ref ParaAuxId, 0 );
			SetFlagMisc( ref ParaAuxId, 3 );
			ParaFormat = hc.ResetUintFlag( ref ParaFormat, 16 );

			// Full width with thickness 0 takes the thin branch of SetRuleParam. The 150 spacing
			// after set there is then replaced, because SetParaSpace always overwrites both
			// spacing values.
			SetRuleParam( 100, 0, 1024,
				      ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref ParaFlags );

			SetParaSpace( CurLine, ParaAuxId, out SpaceBefore, out SpaceAfter );

			line = tern.TerCreateParaId( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId, shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );
			tern.SetTerCursorPos( CurLine, 0, false );
			// The cursor is moved to column 0 first, so the line break carrying the new paragraph
			// id is inserted ahead of the line's existing text.
			tern.TerInsertText( "\r\n", 0, line, repaint );

			return true;
		}
		//
		//  Function to update the current horizontal rule.
		//
		public bool HtsEditRule( int width, int thickness, int align, bool repaint)
		{
			int line;
			int CurLine;
			tc.StrTerField TerFields = default(tc.StrTerField);

			//  Get current line number
			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			CurLine = TerFields.CurLine;

			int dummy;
			int LineFlags;
			if( !tern.TerGetLineInfo( CurLine, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy, out LineFlags, out dummy ) )
				return false;

			if( False(LineFlags & 256 ) )
				return false;

			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, SpaceBefore, SpaceAfter, SpaceBetween, shading;
			int ParaAuxId;
			int ParaFormat;
			int ParaFlags;

			if( !tern.TerGetParaInfo( CurLine, out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
						  out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
				return false;

			if( width <= 0 || thickness <= 0 ) {
				//  Query values from user
				if( True(ParaFlags & 16) )
					thickness = 0;
				else {
					// Rules with ParaFlags bit 16 report thickness 0. Otherwise the negative line
					// spacing is converted to points with a minimum of 1.
					thickness = (int)TwipsToPoints( - SpaceBetween );
					if( thickness < 1)
						thickness = 1;
				}
				if( LeftIndent > 0 || RightIndent > 0 ) {
					int DocWinSize = TerFields.TerWinRect.Width;
					// The width percentage is the window width minus both indents in screen units,
					// scaled to 100. An 800-unit window with 200 units of indents gives
					// 600*100/800 = 75.
					width = DocWinSize - TwipsToScrX( LeftIndent + RightIndent );
					width = MulDiv( width, 100, DocWinSize );
					if( width < 0 ) width = 0;
					if( width > 100 ) width = 100;
				}
				else
					width = 100;

				align = 1024;
				if( LeftIndent > 0) {
					if( RightIndent > 0 )
						align = 1;
					else if( RightIndent == 0)
						align = 2;
				}

				e.DlgInt1 = width;
				e.DlgInt2 = thickness;
				e.DlgInt3 = align;

				if( !CallDialogBox( new htsdlg_rule( e ) ) )
					return false;

				width = e.DlgInt1;
				thickness = e.DlgInt2;
				align = e.DlgInt3;
			}

			// Values from either source are clamped to a thickness of 0..50 and a width of 1..100.
			// An alignment with neither bit 1 nor bit 2 set becomes 1024.
			if( thickness < 0) thickness = 0;
			if( thickness > 50) thickness = 50;
			if( width < 1) width = 1;
			if( width > 100) width = 100;
			if( False(align & 3) ) align = 1024;

			SetRuleParam( width, -thickness, align,
				      ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref ParaFlags );

			SetParaSpace( CurLine, ParaAuxId, out SpaceBefore, out SpaceAfter );

			line = tern.TerCreateParaId( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId, shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );
			tern.TerSetParaId( -1, -1, line );
			if( repaint )
				tern.TerRepaint( false );

			return true;
		}
		/// <summary>
		/// Turns a rule width, thickness and alignment into paragraph indents and spacing. A
		/// negative thickness is in points and is converted with PointsToTwips, while a positive
		/// one is used as given. Values above 25 after conversion give a shaded block whose height
		/// is the line spacing. Anything else gives the fixed thin form with SpaceBetween -20 and
		/// SpaceAfter 150. The method always returns true.
		/// </summary>
		internal bool SetRuleParam( int width, int thickness, int align, ref int LeftIndent, ref int RightIndent, ref int FirstIndent,
			       ref int SpaceBefore, ref int SpaceAfter, ref int SpaceBetween, ref int shading, ref int ParaFlags)
		{
			if( thickness < 0 )
				thickness = PointsToTwips( -thickness );
			if( thickness > 25 ) {
				shading = 8000;
				ParaFlags = 32;
				SpaceBefore = 0;
				SpaceBetween = - thickness;
				SpaceAfter = 0;
			}
			else {
				shading = 0;
				ParaFlags = 528;
				SpaceBefore = 0;
				SpaceBetween = -20;
				SpaceAfter = 150;
			}

			tc.StrTerField TerFields = default(tc.StrTerField);
			tern.GetTerFields( ref TerFields );

			int line_width;
			int RightSpace;
			// A non-negative width is a percentage of the window, with the rest split evenly
			// between the indents. Width 60 on a 1000-unit window leaves 400, so each indent is
			// ScrToTwipsX(200). A negative width is a twip length capped at the window width in
			// twips.
			if( width >= 0 ) {
				if( width > 100 )
					width = 100;
				line_width = MulDiv( TerFields.TerWinRect.Width,
						     100 - width, 100 );
				LeftIndent = RightIndent = ScrToTwipsX( line_width/2 );
				FirstIndent = 0;
			}
			else {
				width = -width;
				RightSpace = ScrToTwipsX( TerFields.TerWinRect.Width );
				if( width > RightSpace )
					width = RightSpace;
				LeftIndent = RightIndent = (RightSpace - width)/2;
				FirstIndent = 0;
			}

			// Alignment 1024 moves both indent halves to the right, leaving the left indent at 0,
			// and alignment 2 moves them all to the left. Other values keep the split even.
			if( align == 1024 ) {
				RightIndent += LeftIndent;
				LeftIndent = 0;
			}
			else if( align == 2 ) {
				LeftIndent += RightIndent;
				RightIndent = 0;
			}

			return true;
		}
		//
		//  Function to insert an hypertext link.
		//
		public bool HtsInsertLink( string LinkText, string LinkPict, string LinkHref, string LinkName,
					   bool IsMap, bool repaint)
		{
			// Inserts a text or picture link at the cursor. It refuses table rows, fonts with bits
			// 16448 and field id 14. Empty arguments count as missing, and when both text and
			// picture are missing the link dialog supplies all values.
			tc.StrTerField TerFields = default(tc.StrTerField);
			int EffFont , linehtmlcode, FontInfo = 0;
			int LineNo, pictid = 0, extfont = 0;
			bool EmptyText = false;
			bool TextOnly;
			bool PictOnly;
			string textchars;
			string text = "", pict = "", href = "", name = "";
			Color Color, BkColor;
			Rectangle PictRect = new Rectangle();

			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			LineNo = TerFields.CurLine;
			int misc;
			// can't insert link inside a table row
			if( !tern.TerGetLineInfo( LineNo, out misc, out misc, out misc, out misc, out misc, out misc, out linehtmlcode, out misc ) )
				return false;
			if( True(linehtmlcode & 256 ) )
				return false;

			EffFont = tern.TerGetEffectiveFont();
			tern.TerGetPictInfo( EffFont, ref FontInfo, ref PictRect, ref misc, ref extfont );
			if( True(FontInfo & 16448) || 14 == tern.TerGetFontFieldId( EffFont ) ) {
				MessageBeep(0);
				return false;
			}

			tern.TerGetTextColor( EffFont, out Color, out BkColor );

			if( True(LinkText) && LinkText.Length == 0 ) LinkText = null;
			if( True(LinkPict) && LinkPict.Length == 0 ) LinkPict = null;
			if( False(LinkText) && False(LinkPict))
				EmptyText = true;

			e.DlgString4 = e.DlgString3 = e.DlgString2 = e.DlgString1 = "";

			for(;;) {
				if( EmptyText ) {
					if( !CallDialogBox( new htsdlg_link ( e ) ) )
						return false;
					IsMap = True(e.DlgInt1);
					text = e.DlgString1;
					pict = e.DlgString2;
					href = e.DlgString3;
					name = e.DlgString4;
				}
				else {
					if( True(LinkText))
						text = LinkText;
					if( True(LinkPict))
						pict = LinkPict;
					if( True(LinkHref))
						href = LinkHref;
					if( True(LinkName))
						name = LinkName;
				}

				// Text takes priority, so a picture is loaded only when the text is empty. An
				// invalid picture sends dialog input around the loop again, while direct arguments
				// report an error and return false.
				if( text.Length > 0)
					TextOnly = true;
				else
					TextOnly = false;

				if( !TextOnly) {
					if( 0 == (pictid = InsertHtmlPict( pict, 0 ) ) ) {
						if( EmptyText ) {
							continue;
						}
						PrintError( "Invalid Picture File", 12 );
						return false;
					}

					tern.TerPictLinkName( pictid, false, ref pict );
				}
				break;
			}

			PictOnly = false;
			textchars = "";
			// Builds the link code from the non-empty parts. href "a.htm" with name "x" gives
			// href="a.htm" name="x", and the space is added only when an href came first.
			if( href.Length > 0 ) {
				textchars+= "href=";
				textchars+= '"';
				textchars+= href;
				textchars+= '"';
				PictOnly = true;
			}
			if( name.Length > 0 ) {
				if( PictOnly)
					textchars+= ' ';
				textchars+= "name=";
				textchars+= '"';
				textchars+= name;
				textchars+= '"';
			}

			EffFont = tern.TerInsertHyperlink( text, textchars, pictid, repaint );
			if( EffFont < 0)
				return false;

			return true;
		}
		//
		//  Function to edit the current hypertext link.
		//
		public bool HtsUpdateLink( string LinkHref, string LinkName, bool repaint)
		{
			return HtsUpdateLinkEx( LinkHref, LinkName, null, repaint );
		}
		/// <summary>
		/// Updates the link under the cursor, and returns false when TerGetHypertextEx finds none.
		/// Image-map pictures keep their link data in the map rectangle, and other links in the
		/// hyperlink code.
		/// </summary>
		public bool HtsUpdateLinkEx( string LinkHref, string LinkName, string LinkTarget, bool repaint )
		{
			int ChFormat = 0;
			string MoreText = "", CurTextLink = "";
			tc.StrTerField TerFields = default(tc.StrTerField);
			int EffFont;
			bool NewMore = false;
			bool status = false;
			int Info1 = 0, Info2 = 0;
			string href, name, target;
			Color Color, BkColor;
			Rectangle PictRect = new Rectangle();

			if( !tern.TerGetHypertextEx( ref CurTextLink, ref MoreText, false ) )
				return false;

			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			EffFont = TerFields.font[TerFields.CurCol];
			tern.TerGetPictInfo( EffFont, ref ChFormat, ref PictRect, ref Info1, ref Info2 );

			//  If this is an image map, the map rectangle holds
			//  the current link.
			int MapId = tern.TerGetPictMapId( EffFont );

			tern.TerGetTextColor( EffFont, out Color, out BkColor );

			if( True(LinkHref) && LinkHref.Length == 0 ) LinkHref = null;
			if( True(LinkName) && LinkName.Length == 0 ) LinkName = null;
			if( True(LinkTarget) && LinkTarget.Length == 0 ) LinkTarget = null;

			// With all three arguments empty, the dialog is shown, prefilled from the map
			// rectangle or from HtsGetLinkDataEx.
			if( False(LinkHref)  && False(LinkName) && False(LinkTarget) )
				NewMore = true;

			target = name = href = "";
			e.DlgString3 = e.DlgString4 = "";

			for(;;) {
				if( NewMore) {
					if( MapId > 0 )
						tern.TerGetImageMapRectInfo( MapId, -1, ref e.DlgString4, ref e.DlgString3, ref e.DlgString5, ref Info1, ref Info1, ref Info1, ref Info1 );
					else
						HtsGetLinkDataEx( out e.DlgString3, out e.DlgString4, out e.DlgString5 );
					if( !CallDialogBox( new htsdlg_link_data ( e ) ) )
						return false;
					href = e.DlgString3;
					name = e.DlgString4;
					target = e.DlgString5;
				}
				else {
					if( True(LinkHref))
						href = LinkHref;
					if( True(LinkName))
						name = LinkName;
					if( True(LinkTarget))
						target = LinkTarget;
				}
				break;
			}

			if( MapId > 0 ) {
				status = tern.TerSetMapRectInfo( MapId, -1, name, href, target );
			}
			else {
				bool more = false;

				// e.TempString is shared scratch space. EvHypertext also overwrites it, so it
				// holds only the last code built. With all three values present the code reads
				// href="a" name="b" target="c".
				e.TempString = "";
				if( href.Length > 0 ) {
					e.TempString+= "href=";
					e.TempString+= '"';
					e.TempString+= href;
					e.TempString+= '"';
					more = true;
				}
				if( name.Length > 0 ) {
					if( more)
						e.TempString+= ' ';
					e.TempString+= "name=";
					e.TempString+= '"';
					e.TempString+= name;
					e.TempString+= '"';
				}
				if( target.Length > 0 ) {
					if( more)
						e.TempString+= ' ';
					e.TempString+= "target=";
					e.TempString+= '"';
					e.TempString+= target;
					e.TempString+= '"';
				}

				status = tern.TerUpdateHyperlinkCode( e.TempString );
			}

			return status;
		}
		//
		//  Function to get the current hypertext link parameters
		//  href, name and target.
		//
		public bool HtsGetLinkData(out string LinkHref, out string LinkName)
		{
			string LinkTarget;
			return HtsGetLinkDataEx( out LinkHref, out LinkName, out LinkTarget );
		}
		/// <summary>
		/// All three outputs are empty strings when the cursor is not on a link. Attributes missing
		/// from the link code are left to ExtractHtmlAttrib, and the method still returns true.
		/// </summary>
		public bool HtsGetLinkDataEx(out string LinkHref, out string LinkName, out string LinkTarget)
		{
			string CurTextLink = "";
			string MoreText = "";

			LinkTarget = LinkName = LinkHref = "";

			if( !tern.TerGetHypertextEx( ref CurTextLink, ref MoreText, false ) )
				return false;

			ExtractHtmlAttrib( MoreText, "HREF", out LinkHref );
			ExtractHtmlAttrib( MoreText, "NAME", out LinkName );
			ExtractHtmlAttrib( MoreText, "TARGET", out LinkTarget );
			return true;
		}
		//
		//  Function called when clicking on an hypertext link.
		//
		internal void EvHypertext(object Sender, ref tc.StrHyperlink link)
		{
			// The full code is kept in e.TempString because link.code is an out argument of the
			// first ExtractHtmlAttrib call and is replaced by the HREF value.
			e.TempString = link.code;
			if( !ExtractHtmlAttrib( e.TempString, "HREF", out link.code ) && link.code.Length > 0 )
				return;

			string target;
			if( !ExtractHtmlAttrib( e.TempString, "target", out target ) )
				target = "";

			// A link with no target attribute uses e.DefTarget.
			if( target.Length == 0 )
				target = e.DefTarget;

			// Hex escapes in the href and target are translated unless HtsFlags bit 4194304 is
			// set.
			if( False(e.HtsFlags & 4194304) ) {
				XlateHexChars( ref link.code );
				XlateHexChars( ref target );
			}

			JumpLink( link.code, target );
		}
		//
		//	Process link code.
		//
		internal bool JumpLink( string code, string target)
		{
			tc.StrTerField TerFields = default(tc.StrTerField);
			int CodeLine, CodeOffset, ILFieldId, x, y;
			int Info1 = 0, eff = 0;
			Rectangle r = new Rectangle();
			bool TagInv, Link;
			int misc;
			int[] auxids;
			string LineText;
			string LinkString;
			string data = "";


			// The read-only state decides how a link is handled: a read-only view follows it,
			// while an editable one only reports it.
			TagInv = tern.TerGetReadOnly();
			ILFieldId = -1;
			// ILFieldId is the index of the first '#', or -1 when there is none. A '#' at index 0,
			// or one preceded by the current file name, makes the link point inside this document.
			for( misc=0; misc < code.Length; misc++ )
				if( code[misc] == '#' )
					break;

			if( misc < code.Length )
				ILFieldId = misc;

			Link = false;

			if( ILFieldId == 0)
				Link = true;
			else if( ILFieldId > 0) {
				if( IsSameFile( e.FileName, code.Substring(0, ILFieldId ) ) )
					Link = true;
			}

			// In read-only mode an internal link is announced and the view jumps to the name after
			// the '#'. In edit mode the link is only reported through FireLinkInfo.
			if( Link ) {
				if( TagInv ) {
					e.FireInternalLink( code );
					return HtsPositionName( code.Substring(ILFieldId + 1) );
				}
				e.FireLinkInfo( code );
			}
			else {
				// An external link that names the current file itself does nothing.
				if( string.Compare( e.FileName, code, true ) == 0 && e.FileName.Length > 0 )
					return true;

				tern.GetTerFields( ref TerFields );

				CodeLine = TerFields.CurLine;
				CodeOffset = TerFields.CurCol;
				tern.TerGetLine( CodeLine, out LineText, out auxids );
				x = auxids[CodeOffset];
				tern.TerGetPictInfo( x, ref eff, ref r, ref misc, ref Info1 );

				// On a picture with bit 128, the click position is taken relative to the picture
				// and the window. A mouse at (150, 90) over a picture at (100, 50) in a window at
				// (10, 10) gives 40, 30. Maps (Info1 1) append "?40,30" to the link.
				if( True(eff & 128) ) {
					x = TerFields.MouseX - r.X - TerFields.TerWinRect.X;
					y = TerFields.MouseY - r.Y - TerFields.TerWinRect.Y;
					if( Info1 == 1 ) {
						data = "?" + x.ToString() + "," +  y.ToString();
					}
					else if( Info1 >= 2  ) {
						// Info1 values of 2 or more are form input pictures whose InField index is
						// Info1 - 2, matching HtsInsertPicture. The click point is stored,
						// e.SentField is set for HtsGetFieldData, and the form is sent instead of
						// following a link.
						Info1-= 2;
						e.InField[Info1].x = x;
						e.InField[Info1].y = y;
						e.SentField = Info1;

						return SendFormData( e.InField[Info1].FormId );
					}
				}

				// The final link is e.LinkBase, then the code, then any map coordinates.
				LinkString = e.LinkBase;
				LinkString+= code;
				LinkString+= data;

				eff = TagInv? HTS_LINK : HTS_LINK_INFO;
				if( TagInv )
					e.HtsSetTarget( target );

				// Inside a frame whose name differs from the target, a '#' link to the file shown
				// by the top Htn is handed to that Htn's JumpLink with its own default target.
				if( TagInv && ILFieldId > 0 && e.TopHtn != e && string.Compare( e.FrameName, target, true ) != 0 ) {
					Htn htn = e.TopHtn;
					string link = LinkString;

					htn.HtsSetTarget( "" );
					bool sameFile = IsSameFile( htn.FileName,link.Substring(0, ILFieldId ) );
					if( sameFile )
						return htn.edit.JumpLink( link, htn.DefTarget );
				}

				if( TagInv)
					e.TopHtn.FireLink( LinkString );
				else
					e.TopHtn.FireLinkInfo( LinkString );

				return true;
			}
			return true;
		}
		//
		//  Function to set normal paragraph.
		//
		public bool HtsParaNormal( bool repaint)
		{
			int line;
			int FirstLine, LastLine, ParaAuxId, NewParaId;
			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, SpaceBefore;
			int SpaceAfter, shading, SpaceBetween;
			int ParaFormat, ParaFlags;

			if( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;

			//  Loop for all lines in the selected range
			for( line=FirstLine;  line <= LastLine; line++ ) {
				// Lines are processed one at a time, so each selected line gets a paragraph id of
				// its own even when several lines share one paragraph.
				if( !tern.TerLineSelected( line) )
					continue;

				if( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
							  out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					continue;

				// ignore horizontal rules
				if( GetFlagMisc( ParaAuxId ) == 3 )
					continue;

				SetFlagHdr( ref ParaAuxId, 0 );
				SetFlagListType( ref ParaAuxId, 0 );
				SetFlagListLevel( ref ParaAuxId, 0 );
				SetFlagMisc( ref ParaAuxId, 0 );
				ParaAuxId = hc.ResetUintFlag( ref ParaAuxId, 24576 );
				ParaFormat = hc.ResetUintFlag( ref ParaFormat, 16 );

				tern.TerSetParaAuxId( line, line, ParaAuxId );

				FirstIndent = LeftIndent = 0;
				ParaFlags = hc.ResetUintFlag( ref ParaFlags, 2059 );
				ParaFlags |= 1024;
				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter );

				NewParaId = tern.TerCreateParaId( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2,
								  ParaAuxId, shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );

				tern.TerSetParaId( line, line, NewParaId );
			}

			if( repaint )
				tern.TerRepaint( false );

			return true;
		}
		//
		// Function to configure  paragraph spacing.
		//
		public bool HtsSetParaSpace( bool space, bool repaint )
		{
			tc.StrTerField TerFields = default(tc.StrTerField);

			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			int misc, ParaAuxId;
			tern.TerGetParaInfo( TerFields.CurLine, out misc, out misc, out misc, out misc, out misc, out ParaAuxId, out misc, out misc,
					     out misc, out misc, out misc, out misc );

			// Only paragraphs with aux id 0 accept spacing changes, as ParaSpaceEnabled shows. Any
			// header, list, misc or form bit makes the method return false.
			if( !ParaSpaceEnabled( ParaAuxId ) )
				return false;

			if( space )
				tern.TerSetParaSpacing( e.ParaSpaceBefore, e.ParaSpaceAfter, 0, repaint );
			else
				tern.TerSetParaSpacing( 0, 0, 0, repaint );

			return true;
		}
		//
		//  Function to configure miscelaneous paragraph types.
		//
		public bool HtsSetMiscParaType( int type, bool repaint)
		{
			// Sets misc type 1, 2 or 4 on the selected paragraphs, clearing header and list flags.
			// Any other type returns false at once.
			if ( type != 1 && type != 2 && type != 4 )
				return false;

			int line;
			int FirstLine, LastLine, ParaAuxId;
			int NewParaId;
			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, SpaceBefore, SpaceAfter;
			int ParaFormat, ParaFlags, SpaceBetween, shading;
			int PreParaId;

			if( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;

			/*
			 *  Loop for all lines in the selected range
			 */
			for( line=FirstLine;  line <= LastLine; line++ ) {
				if( !tern.TerLineSelected(line) )
					continue;

				// A failed info read returns false right away. Lines already processed keep their
				// new ids and are not repainted.
				if( !tern.TerGetParaInfo( line,
				    out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
				    out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					return false;

				// The aux id before the change is kept so UpdateLineFont can remove the old class
				// style: types 1, 2 and 4 use HtsFont[9], [8] and [12].
				PreParaId = ParaAuxId;

				// ignore horizontal rules
				if( GetFlagMisc( ParaAuxId ) == 3 )
					continue;

				SetFlagHdr( ref ParaAuxId, 0 );
				SetFlagListType( ref ParaAuxId, 0 );
				SetFlagListLevel( ref ParaAuxId, 0 );
				ParaAuxId = hc.ResetUintFlag( ref ParaAuxId, 24576 );
				SetFlagMisc( ref ParaAuxId, type );

				// Type 4 also sets ParaFormat bit 16, which the other paragraph commands clear.
				if( type == 4 )
					ParaFormat|= 16;
				else
					ParaFormat = hc.ResetUintFlag( ref ParaFormat, 16 );
				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter );

				NewParaId = tern.TerCreateParaId( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId,
								  shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );
				tern.TerSetParaId( line, line, NewParaId );

				UpdateLineFont( line, PreParaId, ParaAuxId );
			}

			if( repaint )
				tern.TerRepaint( false );

			return true;
		}
		//
		//  Function to create or to edit a list.
		//
		public bool HtsSetList( int ListType, int ListLevel, int DtDd, bool repaint )
		{
			return HtsSetListEx( ListType, ListLevel, DtDd, 0, repaint );
		}
		/// <summary>
		/// Applies list type 1, 2 or 5 (or 0, which keeps each line's type) at ListLevel 0..7 to
		/// the selected paragraphs. DtDd 1 or 2 switches type 5 items between their two indent
		/// forms, and nbr 1 or 2 picks the numbering style. The first processed line creates the
		/// list, its level and its bullet id and saves them with its indents, and every later line
		/// reuses them so the whole selection forms one list.
		/// </summary>
		public bool HtsSetListEx( int ListType, int ListLevel, int DtDd, int nbr, bool repaint )
		{
			int FirstLine, LastLine;
			int line;
			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId;
			int shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags;
			int NewParaId;
			int CurType, CurLevel;
			int BulletId;
			bool IsBullet = false;
			int BulletParam1 = 0, LevelIndex = 0, BulletParam2 = 0, ListOrId = 0, BulletParam3 = 0;
			int ListId = 0, OrLevels = 0, OrParam = 0, ListFlags = 0;
			int NumberType = 0;
			string ListText = "";
			int SavedListOrId = 0, SavedListId = 0, SavedBulletId = 0, SavedFirstIndent = 0, SavedLeftIndent = 0;
			bool ListNested = false;
			int dummy;

			// test parameters
			switch(ListType) {
				case 0:
				case 1:
				case 2:
				case 5:
					break;
				default:
					return false;
			}
			if( ListLevel < 0 || ListLevel > 7 )
				return false;
			switch( DtDd ) {
				case 0:
				case 1:
				case 2:
					break;
				default:
					return false;
			}
			// Type 0 with level 0 marks a nested request. Level 0 is then raised to 1, and any nbr
			// other than 1 or 2 becomes 0.
			if( ListType == 0 && ListLevel == 0 )
				ListNested = true;
			if( ListLevel < 1)
				ListLevel = 1;
			if( nbr != 1 && nbr != 2 )
				nbr = 0;

			if( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;
			for( line=FirstLine;  line <= LastLine; line++ ) {
				if( !tern.TerLineSelected(line) )
					continue;

				if( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
							  out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					continue;

				// ignore horizontal rules
				if( GetFlagMisc(ParaAuxId) == 3 )
					continue;

				SetFlagMisc( ref ParaAuxId, 0 );
				ParaFormat = hc.ResetUintFlag( ref ParaFormat, 16 );

				CurType = 0;
				// The current type comes from the line's bullet data when there is any. A bullet
				// is type 2, and a list override uses its level's number type, where 23 means type
				// 2 and anything else type 1. Without an override it is type 1. Lines without
				// bullet data fall back to the aux flags.
				if( tern.TerGetBulletInfo2( 0, line, ref IsBullet, ref BulletParam1, ref LevelIndex, ref BulletParam2, ref ListOrId, ref BulletParam3 ) != 0 ) {
					// found parameters in line/paragraph attributes
					if( IsBullet )
						CurType = 2;
					else if( ListOrId > 0 ) {
						tern.TerGetListOrInfo( ListOrId, ref ListId, ref OrLevels, ref OrParam );
						string ListName;
						tern.TerGetListInfo( ListId, out ListName, out ListFlags, out dummy );
						bool UseList = OrLevels <= LevelIndex;
						if( tern.TerGetListLevelInfo( UseList, UseList? ListId : ListOrId, LevelIndex,
									      ref dummy, ref NumberType, ref dummy, ref ListText, ref dummy, ref dummy ) ) {
							CurType = (NumberType == 23)? 2 : 1;
						}
					}
					else
						CurType = 1;
				}
				if( CurType == 0 )
					CurType = GetFlagListType(ParaAuxId);

				// Type 0 on a list with override levels 0 and list flags 9 takes the line's own
				// type. Lines that are not types 1, 2 or 5 are skipped.
				if( ListType == 0 && OrLevels == 0 && ListFlags == 9 ) {
					if( CurType != 1 && CurType != 2 && CurType != 5 )
						continue;
					ListType = CurType;
				}
				else {
					SetFlagListType( ref ParaAuxId, ListType );
					if( CurType != ListType ) {
						if( ListType == 0 )
							ListType = CurType;
						// A change of type adds bit 8192. Type 5 drops ParaFlags bit 8, while
						// other types get a hanging first indent of -260.
						ParaAuxId|= 8192;
						if( ListType == 5 )
							ParaFlags = hc.ResetUintFlag( ref ParaFlags, 8 );
						else
							FirstIndent = -260;
					}

					if( ListType == 1 || ListType == 2 ) {
						if( SavedListId > 0 ) {
							ListId = SavedListId;
							ListOrId = SavedListOrId;
						}
						else {
							string ListName;
							GetNewListName( 0, out ListName );
							ListId = tern.TerEditList( true, 0, false, ListName, true, 0 );
							ListOrId = tern.TerEditListOr( true, 0, false, ListId, false, 0 );
						}
					}
					if( ListOrId > 0 )
						CurLevel = LevelIndex+1;
					else
						CurLevel = GetFlagListLevel( ParaAuxId );

					if( CurLevel < 1 || CurLevel > 7 )	{
						SetFlagListLevel( ref ParaAuxId, 1 );
						CurLevel = 1;
					}
					// Indents step by 260 per level, and types other than 5 are shifted one step
					// further: level 2 gives 520 for type 5 and 780 otherwise.
					if( ListType == 5 )
						LeftIndent = CurLevel*260;
					else
						LeftIndent = (CurLevel+1)*260;
				}

				if( ListLevel > 0 ) {
					SetFlagListLevel( ref ParaAuxId, ListLevel );
					if( ListType == 5 )
						LeftIndent = ListLevel * 260;
					else {
						LeftIndent = (ListLevel+1) * 260;
						// The level definition is written only for the first line. Bullets use a
						// fixed character per level, in a Symbol font at level 1, with no font at
						// level 2 and in Wingdings from level 3. The font size is
						// -(HtsFont[0].PointSize * 20).
						if( SavedListId == 0 ) {
							//  Add new list level.
							NumberType = 0;
							ListText = "";
							if( ListType == 2 ) {
								string Symbol = "";

								NumberType = 23;

								switch( ListLevel ) {
								case 1:
									Symbol = "Symbol";
									ListText = '\uF0B7'.ToString();
									break;
								case 2:
									ListText = 'o'.ToString();
									break;
								default:
									Symbol = "Wingdings";
									ListText = '\uF0A7'.ToString();
									break;
								}

								int fntCd;

								if( Symbol == "" )
									fntCd = 0;
								else
									fntCd = tern.TerCreateFont3( -1, true, Symbol, - (int)(e.HtsFont[0].PointSize * 20),
												e.HtsFont[0].style ,
												tc.CLR_BLACK, tc.CLR_WHITE, 0, 0, 0, 0, 0, 1 );
								tern.TerEditListLevel( true, ListId, ListLevel-1, 1, NumberType, 0, ListText, fntCd, 0 );
							}
							else if( ListType == 1 ) {
								if( nbr == 1 )
									NumberType = 3;
								else if( nbr == 2 )
									NumberType = 4;
								else
									NumberType = 0;

								// Numbered levels use the text "~n~.", so level 2 gives "~2~.".
								// NumberType 3 or 4 is chosen by nbr, and 0 is used otherwise.
								ListText = "~" + ListLevel.ToString() + "~.";
								tern.TerEditListLevel( true, ListId, ListLevel-1, 1, NumberType, 0, ListText, 0, 0 );
							}
							else {
								tern.TerEditListLevel( true, ListId, ListLevel-1, 1, NumberType, 0, ListText, 0, 0 );
							}
						}
					}
				}

				if( ListType == 5 && DtDd > 0 ) {
					if( DtDd == 1 ) {
						ParaAuxId|= 16384;
						FirstIndent = -260;
					}
					else {
						ParaAuxId = hc.ResetUintFlag( ref ParaAuxId, 16384 );
						FirstIndent = 0;
					}
				}

				// A nested request drops the list override, so the line gets no bullet id. Without
				// an override it takes its level from the previous line's bullet data.
				if( ListNested ) {
					if( ListOrId > 0 ) {
						ListOrId = 0;
					}
					else if( line > 0 ) {
						if( tern.TerGetBulletInfo2( 0, line-1, ref IsBullet, ref BulletParam1, ref LevelIndex, ref BulletParam2, ref ListOrId, ref BulletParam3 ) != 0 )
							ListLevel = LevelIndex + 1;
					}
				}

				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter );

				// A list line gets ParaFlags bit 8 and a bullet id. The id is created once from
				// the override and level, then reused for the rest of the selection.
				if( ListOrId > 0 ) {
					ParaFlags|= 8;
					if( SavedBulletId > 0 )
						BulletId = SavedBulletId;
					else
						BulletId = tern.TerCreateListBulletId( ListOrId, ListLevel-1 );
				}
				else
					BulletId = 0;

				// Later lines copy the first line's indents, so all lines of the list align
				// whatever their own level computed.
				if( SavedListId > 0) {
					FirstIndent = SavedFirstIndent;
					LeftIndent = SavedLeftIndent;
				}

				NewParaId = tern.TerCreateParaIdEx( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2,
								    ParaAuxId, shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags,
								    BulletId, tc.CLR_WHITE );
				tern.TerSetParaId( line, line, NewParaId );

				if( SavedListId == 0) {
					SavedListId = ListId;
					SavedListOrId = ListOrId;
					SavedBulletId = BulletId;
					SavedFirstIndent = FirstIndent;
					SavedLeftIndent = LeftIndent;
				}
			}
			if( repaint )
				tern.TerRepaginate( true );

			return true;
		}
		//
		//  Function to configure header paragraphs.
		//
		public bool HtsSetHeader( int HdrLevel, bool repaint )
		{
			if( HdrLevel < 0  || HdrLevel > 7 )
				return false;

			int line;
			int FirstLine, LastLine;
			int ParaAuxId, NewParaId;
			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, SpaceBefore;
			int SpaceAfter, ParaFormat, ParaFlags;
			int shading;
			int SpaceBetween;
			int PreParaId;

			if( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;

			/*
			 *  Loop for all lines in the selected range
			 */
			for( line=FirstLine;  line <= LastLine; line++ ) {
				if( !tern.TerLineSelected(line) )
					continue;

				if( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
							  out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					return false;

				// ignore horizontal rules
				if( GetFlagMisc( ParaAuxId ) == 3 )
					continue;

				PreParaId = ParaAuxId;

				SetFlagHdr( ref ParaAuxId, HdrLevel );
				SetFlagMisc( ref ParaAuxId, 0 );
				ParaFormat = hc.ResetUintFlag( ref ParaFormat, 16 );
				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter );

				NewParaId = tern.TerCreateParaId( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId,
								  shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );
				tern.TerSetParaId( line, line, NewParaId );

				// UpdateLineFont swaps the old class style for the HtsFont entry of the new level
				// on every character of the line.
				UpdateLineFont( line, PreParaId, ParaAuxId );
			}

			if( repaint )
				tern.TerRepaint( false );

			return true;
		}
		//
		// Function to retrieve paragraph specific information.
		//
		public bool HtsGetParaAttrib(out int HdrLevel, out int ListType, out int ListLevel, out int ParaAuxId, out int MiscType)
		{
			int CurLine;
			tc.StrTerField TerFields = default(tc.StrTerField);
			int LineFormat;
			int prev;

			MiscType = 0;
			ParaAuxId = 0;
			ListLevel = 0;
			ListType = 0;
			HdrLevel = 0;
			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			CurLine = TerFields.CurLine;

			if( !tern.TerGetParaInfo( CurLine, out prev, out prev, out prev, out prev, out prev, out LineFormat, out prev, out prev, out prev, out prev, out prev, out prev ) )
				return false;

			HdrLevel = GetFlagHdr( LineFormat );
			ListType = GetFlagListType( LineFormat );
			ListLevel = GetFlagListLevel( LineFormat );
			ParaAuxId = LineFormat;
			MiscType = GetFlagMisc( LineFormat );
			return true;
		}
		internal bool ParaSpaceEnabled( int ParaAuxId)
		{
			if( ParaAuxId != 0 )
				return false;

			return true;
		}
		internal bool GetParaRange( int LineNo, out int FirstLine, out int LastLine )
		{
			int line;
			int ParaFormat;
			int dummy;
			tc.StrTerField TerFields = default(tc.StrTerField);

			FirstLine=0;
			LastLine=0;

			if( LineNo >= 0 )
				FirstLine = LastLine = LineNo;
			else {
				if( !tern.GetTerFields( ref TerFields ) )
					return false;

				if( TerFields.HilightType == 0)
					FirstLine = LastLine = TerFields.CurLine;
				else {
					if( TerFields.HilightEndRow >= TerFields.HilightBegRow ) {
						FirstLine = TerFields.HilightBegRow;
						LastLine = TerFields.HilightEndRow;
						if( LastLine > FirstLine && TerFields.HilightEndCol == 0 )
							LastLine--;
					} else {
						FirstLine = TerFields.HilightEndRow;
						LastLine = TerFields.HilightBegRow;
					}
				}
			}

			// Scan back up to the paragraph end to detemine FirstLine
			if( FirstLine > 0) {
				for( line = FirstLine - 1; line >= 0; line--) {
					if( !tern.TerGetLineInfo( line, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy, out ParaFormat, out dummy ) )
						return false;

					if( True(ParaFormat & 3) ) {
						break;
					}
				}
				FirstLine = line + 1;
			}

			// Scan forward up to the paragraph end to detemine LastLine
			for( line = LastLine;  ; line++ ) {
				// This forward scan has no end of its own. It stops at a paragraph end or at a
				// failed lookup, which returns false, and that failure is how HtsRtfToHtmlEx stops
				// its walk.
				if( !tern.TerGetLineInfo( line, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy, out ParaFormat, out dummy ) )
					return false;

				if( True(ParaFormat & 3) ) {
					break;
				}
			}
			LastLine = line;

			return true;
		}
		/// <summary>
		/// Returns the first name "HTML-List" plus a counter for which TerGetListId gives -1,
		/// trying counters upward from the one given.
		/// </summary>
		internal bool GetNewListName( int counter, out string name )
		{
			name = "";
			for(;;counter++) {
				name = "HTML-List" + counter.ToString();
				if( tern.TerGetListId( name ) == -1 )
					break;
				counter++;
			}

			return true;
		}
		/// <summary>
		/// Sets or clears aux bit 4096 on the selected paragraphs, the bit that CanInsertField and
		/// HtsSetFormId require.
		/// </summary>
		public bool HtsSetForm(bool IsForm, bool repaint)
		{
			int FirstLine, LastLine;
			int line;
			int ParaAuxId;
			int ParaFormat, ParaFlags;
			int LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, SpaceBefore;
			int SpaceAfter, shading, SpaceBetween, NewParaId;
			bool ty;

			if( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;

			tern.DeselectTerText( false);
			ty = tern.TerGetReadOnly();

			for( line=FirstLine;  line <= LastLine; line++ ) {
				if( !tern.TerLineSelected(line) )
					continue;

				if( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out ParaInfo1, out ParaInfo2,
							  out ParaAuxId, out shading, out ParaFormat, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					return false;

				if( IsForm )
					ParaAuxId|= 4096;
				else
					ParaAuxId = hc.ResetUintFlag( ref ParaAuxId, 4096 );

				// horizontal rules keep their shading
				if( GetFlagMisc(ParaAuxId) != 3 && !ty ) {
					// In editable views, non-rule paragraphs get FORM_SHADING when they are in a
					// form and HtsFlags bit 32 is clear, and no shading otherwise. Read-only views
					// and rules keep their shading.
					if( True(ParaAuxId & 4096) && False(e.HtsFlags & 32) )
						shading = FORM_SHADING;
					else
						shading = 0;
				}
				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter );

				NewParaId = tern.TerCreateParaId( -1 /* create new */, true, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId,
								  shading, ParaFormat, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );

				tern.TerSetParaId( line, line, NewParaId );
			}

			if( repaint )
				tern.TerRepaint( false );

			return true;
		}
		/// <summary>
		/// Inserts a select control and returns its CtlId, or 0 on failure. Without a name the
		/// dialog starts from single select with 4 lines. Line counts are clamped to 1..20, and one
		/// line forces single select.
		/// </summary>
		public int HtsInsertSelectField(string name, bool MultSelect, int NumLines, bool repaint)
		{
			hc.ClsField field;
			hc.ClsHtml html = null;
			hc.ClsHtmlGroup group = null;
			bool status = false;

			if( !CanInsertField( true ) )
				return 0;

			if( False(name) || name.Length == 0) {
				e.DlgInt1 = 0;
				MultSelect = false;
				e.DlgInt2 = NumLines = 4;
				e.DlgString1 = "";
				if( !CallDialogBox( new htsdlg_select_field ( e ) ) )
					return 0;

				MultSelect = True( e.DlgInt1 );
				NumLines = e.DlgInt2;
			}
			else
				e.DlgString1 = name;

			name = e.DlgString1;
			if( NumLines < 1) NumLines = 1;
			if( NumLines > 20) NumLines = 20;
			if( NumLines == 1) MultSelect = false;

			if( !PreInsertField( out html, out group, out field ) )
				return 0;

			field.type = 9;
			field.name = name;
			field.multiple = MultSelect;
			field.size = NumLines;
			// iData is the index of the last item, so -1 means an empty list. The item array is
			// one slot longer than MaxItems, which HtsAddSelectionItem keeps when it grows the
			// array.
			field.iData = -1;
			field.pItem = new hc.ClsSelectItem[51];
			for( int i=0; i < 50; i++)
				field.pItem[i] = new hc.ClsSelectItem();
			field.MaxItems = 50;

			status = ImportHtmlField( group, false, repaint );

			if( status )
				return field.CtlId;

			return 0;
		}
		/// <summary>
		/// Inserts a button-type control and returns its CtlId, or 0. Without a name, the dialog
		/// supplies type, checked state, name and value. A missing value is stored as "".
		/// </summary>
		public int HtsInsertButtonField(string name, int type, bool IsChecked, string value, bool repaint)
		{
			hc.ClsField field;
			hc.ClsHtml html = null;
			hc.ClsHtmlGroup group = null;
			bool status = false;

			if( !CanInsertField( true ) )
				return 0;

			if( False(name) || name.Length == 0) {
				e.DlgInt1 = -1;
				e.DlgInt2 = IsChecked? 1 : 0;
				e.DlgString1 = "";
				e.DlgString2 = "";
				if( !CallDialogBox( new htsdlg_button_field ( e ) ) )
					return 0;

				type = e.DlgInt1;
				IsChecked = True( e.DlgInt2 );
				name = e.DlgString1;
				value = e.DlgString2;
			}
			else {
				e.DlgString1 = name;
				name = e.DlgString1;
				if( True(value)) {
					e.DlgString2 = value;
					value = e.DlgString2;
				}
			}

			if( !PreInsertField( out html, out group, out field ) )
				return 0;

			field.type = type;
			field.name = name;
			if( True(value))
				field.pData = value;
			else
				field.pData = "";
			field.iData = IsChecked? 1 : 0;
			status = ImportHtmlField( group, false, repaint );

			if( status )
				return field.CtlId;

			return 0;

		}
		/// <summary>
		/// Inserts a text control and returns its CtlId, or 0. Without a name, the dialog defaults
		/// are 30 columns, 50 maximum and 2 rows. Fewer than 1 column, or type 4 with fewer than 2
		/// rows, fails before any field record is created.
		/// </summary>
		public int HtsInsertTextField(string name, int type, int NumCols, int MaxCols, int NumRows, string InitText, bool repaint)
		{
			hc.ClsField field;
			hc.ClsHtml html = null;
			hc.ClsHtmlGroup group = null;
			bool status = false;

			if( !CanInsertField( true ) )
				return 0;

			if( False(name) || name.Length == 0) {
				e.DlgInt1 = -1;
				e.DlgInt2 = 30;
				e.DlgInt3 = 50;
				e.DlgInt4 = 2;
				e.DlgString1 = "";
				if( !CallDialogBox( new htsdlg_text_field ( e ) ) )
					return 0;

				type = e.DlgInt1;
				NumCols = e.DlgInt2;
				MaxCols = e.DlgInt3;
				NumRows = e.DlgInt4;
				name = e.DlgString1;
			}
			else {
				e.DlgString1 = name;
				name = e.DlgString1;
			}

			if( NumCols < 1)
				return 0;
			if( type == 4 && NumRows < 2)	// force multiple row text box
				return 0;

			if( !PreInsertField( out html, out group, out field ) )
				return 0;

			field.type = type;
			field.name = name;

			if( True(InitText))
				field.pData = InitText;
			else
				field.pData = "";

			field.size = field.cols = NumCols;
			field.rows = NumRows;
			field.MaxLength = MaxCols;
			status = ImportHtmlField( group, false, repaint );

			if( status )
				return field.CtlId;

			return 0;

		}
		//
		//	Function to initialize field parameters.
		//
		private bool PreInsertField(out hc.ClsHtml html, out hc.ClsHtmlGroup group, out hc.ClsField fld)
		{
			int iCtl;
			tc.StrTerField TerFields = default(tc.StrTerField);

			html = null;
			group = null;
			fld = null;

			tern.GetTerFields( ref TerFields );

			// find form id for new control based on current caret position
			iCtl	= FindFirstFormField( TerFields.CurLine );
			int CurForm;
			if( iCtl < 0 )
				CurForm = 0;
			else
				CurForm = e.InField[iCtl].FormId;

			html = new hc.ClsHtml();
			html.CurForm = CurForm;
			html.group = new hc.ClsHtmlGroup[100];
			for( int i=0; i < 100; i++ )
				html.group[i] = new hc.ClsHtmlGroup();
			group = html.group[0];
			group.html = html;
			group.TextBkColor = Color.White;
			group.html = html;

			if( e.TotalFields >= e.MaxFields )
				ExpandFields();

			fld = e.InField[e.TotalFields] = new hc.ClsField();
			html.CurField = e.TotalFields;
			e.TotalFields++;

			fld.FormId = html.CurForm;
			fld.CtlId = e.NextFieldId;
			e.NextFieldId++;

			return true;
		}
		//
		//  Function to set form Id of current html control.
		//
		public bool HtsSetFormId(int FormId)
		{
			int CurField;
			tc.StrTerField TerFields = default(tc.StrTerField);

			if( e.TotalForms==0) return PrintError( "Form Table Empty!" , 13 );

			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			int ParaAuxId;
			int dummy;
			if( !tern.TerGetParaInfo( TerFields.CurLine, out dummy, out dummy, out dummy, out dummy, out dummy,
						  out ParaAuxId, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy ) )
				return false;
			if( False(ParaAuxId & 4096) ) return false;

			CurField = FindFirstFormField( TerFields.CurLine );
			if( CurField < 0 )
				return PrintError( "Current Form Empty! The e.form must have atleast one field" , 13 );

			if( FormId < 0 ) {
				e.DlgInt1 = e.InField[CurField].FormId;
				CallDialogBox( new htsdlg_set_form ( e ) );
				FormId = e.DlgResult;
				if( FormId < 0) return false;
			}

			e.InField[CurField].FormId = FormId;

			return true;
		}
		//
		//  Function to edit form action/method.
		//
		public int HtsEditFormId( bool NewForm, int id, int method, string action, bool ShowDialog )
		{
			if( ShowDialog ) {
				CallDialogBox( new htsdlg_form_list ( e ) );
				id = e.DlgResult;
				if( id == -1 )
					return -1;
				if( id >=  e.TotalForms ) NewForm = true;
				else NewForm = false;
				if( NewForm && e.TotalForms >= 100 ) return -1;
				e.DlgInt1 = id;
				if( !CallDialogBox( new htsdlg_form_edit ( e ) ) )
					return -1;
				method = e.DlgInt2;
				action = e.DlgString1;
			}

			if( action.Length == 0)
				return -1;

			// Only method 1 is kept, and anything else becomes 0. HtsGetFormInfo reports 0 as GET
			// and other values as POST.
			if( method != 1 )
				method = 0;

			if( NewForm ) {
				if( e.TotalForms >= 100 ) return -1;
				id = e.TotalForms;
				e.TotalForms++;
			}

			e.form[id].method = method;
			e.form[id].action = action;

			return id;
		}
		//
		//	Function to make callback when form is going to be sent.
		//
		internal bool SendFormData( int frm )
		{
			e.FireForm( frm );

			return true;
		}
		//
		//  Function to add a item to a select list.
		//
		public bool HtsAddSelectionItem( int CtlId, string text, string value, bool selected, bool insert )
		{
			int iCtl;
			hc.ClsField fld;
			int ctlcount;

			if( CtlId < 0) {
				// Search by focused control to determine target
				for(iCtl=0; iCtl < e.TotalFields; iCtl++ ) {
					if( e.InField[iCtl].ctl!=null && e.InField[iCtl].ctl.Focused) {
						CtlId	= e.InField[iCtl].CtlId;
						break;
					}
				}
			}
			else {
				// Search by ctl id. to determine target to add an item
				for(iCtl=0; iCtl < e.TotalFields; iCtl++ ) {
					if( e.InField[iCtl].CtlId == CtlId) {
						break;
					}
				}
			}
			if( iCtl == e.TotalFields)
				return false;
			if( e.InField[iCtl].type != 9 )
				return false;

			fld	= e.InField[iCtl];

			if( False(text) || text.Length == 0) {
				selected = false;
				e.DlgInt1 = 0;
				e.DlgInt2 = 1;
				insert = true;
				e.DlgString1 = "";
				e.DlgString2 = "";
				if( !CallDialogBox( new htsdlg_add_sel_item ( e ) ) )
					return false;

				selected = True(e.DlgInt1);
				insert = True(e.DlgInt2);
				value = e.DlgString2;
			}
			else {
				e.DlgString1 = text;
				if( True(value)) {
					e.DlgString2 = value;
					value = e.DlgString2;
				}
			}

			text = e.DlgString1;

			int ItemsCounter = fld.iData + 1;
			ctlcount = ItemsCounter;

			// The item array grows by 50 when full, and existing items are copied across.
			if( ItemsCounter >= fld.MaxItems ) {
				fld.MaxItems+= 50;
				hc.ClsSelectItem[] NewItems = new hc.ClsSelectItem[fld.MaxItems + 1];
				if( fld.pItem != null )
					Array.Copy( fld.pItem, NewItems, Math.Min( fld.pItem.Length, NewItems.Length ) );
				fld.pItem = NewItems;
			}
			hc.ClsSelectItem[] pItem = fld.pItem;

			System.Windows.Forms.ComboBox cb = null;
			System.Windows.Forms.ListBox lb = null;

			if( fld.size == 1)
				cb = (System.Windows.Forms.ComboBox) fld.ctl;
			else
				lb = (System.Windows.Forms.ListBox) fld.ctl;

			// Insert mode places the item at the control's selected index, clamped to the current
			// count. With 3 items and index 1 selected, the new item goes to 1 and items 1 and 2
			// move to 2 and 3. An empty list gives -1, which is clamped to 0.
			if( insert) {
				if( fld.size == 1)
					ctlcount = cb.SelectedIndex;
				else
					ctlcount = lb.SelectedIndex;

				if( ctlcount >= ItemsCounter )
					ctlcount = ItemsCounter - 1;
				if( ctlcount < 0)
					ctlcount = 0;
				if( fld.size == 1)
					cb.Items.Insert( ctlcount, text );
				else
					lb.Items.Insert( ctlcount, text );
				for( iCtl=ItemsCounter-1; iCtl >= ctlcount; iCtl-- )
					pItem[iCtl + 1] = pItem[iCtl];
			}
			else {
				ctlcount = ItemsCounter;
				if( fld.size == 1)
					cb.Items.Add( text );
				else
					lb.Items.Add( text );
			}

			if( selected) {
				if( fld.size == 1)
					cb.SelectedIndex = ctlcount;
				else
					lb.SelectedIndex = ctlcount;
			}

			pItem[ctlcount] = new hc.ClsSelectItem();
			pItem[ctlcount].selected = selected;
			pItem[ctlcount].pText = text;

			if( True(value))
				pItem[ctlcount].pValue = value;

			ItemsCounter++;
			fld.iData = ItemsCounter-1;

			tern.TerSetModify( true );

			return true;
		}
		//
		//  Function to remove the selected items of a select list.
		//
		public bool HtsDelSelectionItem( int CtlId )
		{
			int iCtl, i;
			hc.ClsField fld;
			int ItemsCounter;
			hc.ClsSelectItem[] pItem;

			if( CtlId < 0) {
				// Search by focused control to determine target
				for(iCtl=0; iCtl < e.TotalFields; iCtl++ ) {
					if( e.InField[iCtl].ctl!=null && e.InField[iCtl].ctl.Focused) {
						CtlId	= e.InField[iCtl].CtlId;
						break;
					}
				}
			}
			else {
				// Search by ctl id. to determine target
				for(iCtl=0; iCtl < e.TotalFields; iCtl++ ) {
					if( e.InField[iCtl].CtlId == CtlId) {
						break;
					}
				}
			}

			if( iCtl == e.TotalFields)
				return false;
			if( e.InField[iCtl].type != 9 )
				return false;

			fld	= e.InField[iCtl];

			pItem = fld.pItem;


			ItemsCounter = fld.iData + 1;
			if( ItemsCounter <= 0)
				return false;

			int itemnbr;

			System.Windows.Forms.ComboBox cb = null;
			System.Windows.Forms.ListBox lb = null;

			if( fld.size == 1)
				cb = (System.Windows.Forms.ComboBox) fld.ctl;
			else
				lb = (System.Windows.Forms.ListBox) fld.ctl;

			if( fld.size == 1 || !fld.multiple ) {
				// SINGLE SELECT|MENU
				if( fld.size == 1)
					itemnbr	= cb.SelectedIndex;
				else
					itemnbr	= lb.SelectedIndex;
				if( itemnbr >= 0 && itemnbr < ItemsCounter) {
					if( fld.size == 1)
						cb.Items.RemoveAt( itemnbr );
					else
						lb.Items.RemoveAt( itemnbr );
					for( iCtl=itemnbr; iCtl < ItemsCounter-1; iCtl++ )
						pItem[iCtl] = pItem[iCtl + 1];
					ItemsCounter--;
				}
			}
			else {
				// MULTIPLE SELECT|MENU
				int SelCount	= lb.SelectedIndices.Count;
				// Indices are removed from the last selected to the first, so each removal leaves
				// the positions of the ones still to be removed unchanged.
				for( iCtl = SelCount-1; iCtl >= 0; iCtl-- ) {
					itemnbr	= lb.SelectedIndices[iCtl];
					lb.Items.RemoveAt( itemnbr );
					for( i=itemnbr; i < ItemsCounter-1; i++ )
						pItem[i] = pItem[i+1];
					ItemsCounter--;
				}
			}

			fld.iData = ItemsCounter-1;
			tern.TerSetModify( true );

			return true;
		}
		//
		//  Check if current paragraph can have a field control in it.
		//
		internal bool CanInsertField( bool msg )
		{
			tc.StrTerField TerFields = default(tc.StrTerField);
			int line, font, FontFlags = 0, ParaAuxId;
			int dummy;
			Rectangle rect = new Rectangle();

			if( e.TotalForms == 0) {
				if( e.TotalForms >= e.MaxForms ) ExpandForms();
				e.form[0].method = 0;
				e.form[0].action = "empty";  // fake action to avoid errors
				e.TotalForms++;
			}
			if( !tern.GetTerFields( ref TerFields ) )
				return false;

			line = TerFields.CurLine;

			// can't insert inside a table
			int BlockFmt;
			if( !tern.TerGetLineInfo( line, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy, out BlockFmt, out dummy ) )
				return false;
			if( True(BlockFmt & 256 ) )
				return false;

			// can only insert inside a form
			if( !tern.TerGetParaInfo( line, out dummy, out dummy, out dummy, out dummy, out dummy, out ParaAuxId, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy ) )
				return false;
			if( False(ParaAuxId & 4096) ) {
				if( msg )
					PrintError( "Must be positioned in a Form" , 13 );
				return false;
			}

			// the current position can't be inside a hypertext link
			font	= TerFields.font[TerFields.CurCol] ;
			tern.TerGetPictInfo( font, ref FontFlags, ref rect, ref dummy, ref dummy );
			if( True(FontFlags & 16448)) {
				if( msg )
					COp.Win32.MessageBeep( 0 );
				return false;
			}
			return true;
		}
		//
		//	Function for script to retrieve html form information.
		//
		public int HtsGetFormInfo(int FormNo, out string action, out string method)
		{
			int i;
			int FormCount;

			action = method = "";
			if( FormNo < 0 || FormNo >= e.TotalForms ) return -1;

			action = e.form[FormNo].action;
			if( e.form[FormNo].method == 0)
				method = "GET";
			else
				method = "POST";

			FormCount=0;
			for( i=0; i < e.TotalFields; i++ )
				if( e.InField[i].FormId == FormNo ) FormCount++;
			return FormCount;
		}
		/// <summary>
		/// Reads one field's current value and returns its type, or -1. A negative FormNo reads
		/// e.SentField, the field JumpLink recorded before sending. Otherwise it reads the
		/// FieldNo-th field of that form, and a form with fewer fields falls through to the range
		/// check.
		/// </summary>
		public int HtsGetFieldData(int FormNo, int FieldNo, out string name, out int IntData, out string TextData)
		{
			int i;
			hc.ClsField field;

			name = TextData = "";
			IntData = 0;

			i = 0;

			if( FormNo < 0 )
				i = e.SentField;
			else {
				if( FormNo < 0 || FormNo >= e.TotalForms ) return -1;
				if( FieldNo < 0 || FieldNo >= e.TotalFields ) return -1;

				int count=0;
				for(i=0; i < e.TotalFields; i++ ) {
					if( e.InField[i].FormId == FormNo) {
						if( FieldNo == count)
							break;
						count++;
					}
				}
			}

			System.Windows.Forms.TextBox textbox;
			System.Windows.Forms.RadioButton radiobtn;
			System.Windows.Forms.CheckBox chkbox;

			int nbr;
			int VoiceCount;
			hc.ClsSelectItem[] pItem;
			System.Windows.Forms.ComboBox cb;
			System.Windows.Forms.ListBox.SelectedIndexCollection lbsc;

			if( i < 0 || i >= e.TotalFields ) return -1;

			field = e.InField[i];

			name = field.name;

			// Text types 0, 7 and 4 return the box text. Types 1 and 5 return the checked state
			// plus the stored value, types 6 and 2 only the stored value, and type 8 the clicked
			// "x,y".
			if( field.type == 0 ||
			    field.type == 7 ||
			    field.type == 4 ) {
				textbox	= (System.Windows.Forms.TextBox) field.ctl;
				TextData = textbox.Text;
			}
			else if( field.type == 1 ) {
				radiobtn = (System.Windows.Forms.RadioButton) field.ctl;
				IntData = radiobtn.Checked? 1 : 0;
				if( field.pData != null )
					TextData = field.pData;
			}
			else if( field.type == 5 ) {
				chkbox = (System.Windows.Forms.CheckBox) field.ctl;
				IntData = chkbox.Checked? 1 : 0;
				if( field.pData != null )
					TextData = field.pData;
			}
			else if( field.type == 6 || field.type == 2 ) {
				if( field.pData != null )
					TextData = field.pData;
			}
			else if( field.type == 8 ) {
				TextData = field.x.ToString() + "," + field.y.ToString();
			}
			else if( field.type == 9 ) {
				bool SingleSelect = false;

				pItem = field.pItem;

				if( field.size == 1 )
					SingleSelect = true;

				// Select values prefer an item's value over its text. Multi-select joins the
				// selected items with "|", so values "a" and "b" give "a|b".
				if( SingleSelect ) {
					// SINGLE SELECT|MENU
					cb = (System.Windows.Forms.ComboBox) field.ctl;
					VoiceCount	= cb.SelectedIndex;
					if( VoiceCount != -1) {
						if( pItem[VoiceCount].pValue != null )
							TextData = pItem[VoiceCount].pValue;
						else
							TextData = pItem[VoiceCount].pText;
					}
				}
				else {
					// MULTIPLE SELECT|MENU
					VoiceCount = field.iData + 1;
					lbsc = ((System.Windows.Forms.ListBox)field.ctl).SelectedIndices;
					for( i=0; i < lbsc.Count; i++ ) {
						nbr = lbsc[i];
						if( TextData.Length > 0 )
							TextData = TextData + "|";
						if( pItem[nbr].pValue != null )
							TextData = TextData + pItem[nbr].pValue;
						else
							TextData = TextData + pItem[nbr].pText;
					}
				}
			}

			return field.type;
		}
		//
		//  Script support
		//

		/*
		 *  Function to set table width
		 */
		public bool HtsSetTableWidth( int width, bool repaint)
		{
			// Positive widths are converted from screen units to twips, while 0 and negative
			// values are passed unchanged. Only a successful set is followed by a table adjust, a
			// repagination and setting the modified flag.
			if( width > 0)
				width = ScrToTwipsX( width );

			if( tern.TerSetHtmlTblWidth( -1, width) ) {
				tern.TerAdjustHtmlTable();
				tern.TerRepaginate( repaint );
				tern.TerSetModify( true );
				return true;
			}

			return false;
		}
	}
}
