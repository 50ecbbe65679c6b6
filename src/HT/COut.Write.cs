/*
 * Converts the editor's document, read through the `tern` accessors, into HTML text that goes
 * either to a file or to an in-memory buffer returned in HtmlText. Output 2 first prompts for a
 * name, and choosing RTF there saves RTF instead. The method writes the prolog and the html, head
 * and title elements, then either a frameset or the body. The body is written by an outer loop
 * with one iteration per pass: the main text, then footnotes if any were found, then the recorded
 * footer range. Within a pass each line's heading, list, quote, table, form and frame state is
 * compared with the previous written line to close and open elements, and then its characters are
 * written with font changes. Open-tag state is kept in `e` and output state in `h`.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using hc = CalvoTia.HT.hc;
using tc = CalvoTia.TE.tc;

namespace CalvoTia.HT
{
	internal partial class COut : COp
	{
		/// <summary>
		/// Returns false on cancel, an empty file name, a file error, a failed field fetch or a
		/// failed write. WriteSelection limits output to the highlighted block only when
		/// HilightType is 2.
		/// </summary>
		public bool HtsWrite(int output, string OutFile, out string HtmlText, bool WriteSelection)
		{
			tc.StrTerField fields = new tc.StrTerField();
			int fileType;
			bool topframe;
			bool silentMode = false;
			string str = "";
			HtmlText = "";

			// Nothing is written unless DrawEval succeeds; on failure the output file is not even
			// created.
			if (!DrawEval()) return false;
			// A reference comparison: only when `e` is the top object is the wait cursor shown and
			// later restored.
			topframe = ((object)e == (object)e.TopHtn);

			// Bit 512 of the returned flag word means silent mode, which only suppresses the wait
			// cursor.
			if (True(tern.TerSetFlags(true, 0) & 512)) silentMode = true;
			// With bit 32768 of the sixth flag word set, bullets are converted to text before
			// export, so later bullet lookups see that converted text.
			if (True(tern.TerSetFlags6(true, 0) & 32768)) tern.TerBulletToText(true, true);
			if (output == 2)
			{
				// A name for which HtsIsHttpFile returns true is dropped, so GetFileName starts
				// with an empty name.
				if (e.HtsIsHttpFile(OutFile)) OutFile = "";
				// The return value is the chosen filter: 0 is cancel, 2 is the second entry (RTF),
				// anything else is handled as HTML.
				fileType = GetFileName(false, ref OutFile, "htm",
					"HTML Format(*.HTM)|*.HTM|Rich Text Format(*.RTF)|*.RTF|");
				if (fileType == 0) return false;  //cancel
				// The RTF choice is saved by SaveTerFile alone, before any of the HTML state below
				// is touched.
				if (fileType == 2)
				{
					tern.TerSetOutputFormat(2);
					return tern.SaveTerFile(OutFile);
				}
				// From here a name chosen in the dialog is written exactly like output 0.
				output = 0;	//htm
			}

			StreamWriter oFile = null;
			if (output == 0)
			{
				OutFile = OutFile.Trim();
				// A name made only of blanks is trimmed to empty and fails here.
				if (OutFile.Length == 0) return false;
				try
				{
					// Any existing file is deleted and a new writer opened without append; an
					// exception from either step returns false. Bit 134217728 of the eighth flag
					// word selects UTF-16 instead of UTF-8.
					if (File.Exists(OutFile)) File.Delete(OutFile);
					oFile = new StreamWriter(OutFile, false,
						True(tern.TerSetFlags8(true, 0) & 134217728) ?
						System.Text.Encoding.Unicode : Encoding.UTF8);
				}
				catch (Exception)
				{
					return false;
				}
			}

			#region Initialize State

			// Per-write counters and the div-instead-of-p mode start fresh for each call.
			e.PictCount = 0;
			e.DivForPara = false;

			// HtsFlags bit 8192 makes linkStyle 0, so OR-ing it into the font flags later adds
			// nothing, and LinkColor is not applied to anchor text.
			bool fNoSpan = (True(e.HtsFlags & 8192) ? true : false);
			int linkStyle;
			if (fNoSpan) linkStyle = 0; else linkStyle = e.LinkStyle;

			bool useAnchors = True(tern.TerSetFlags4(true, 0) & 128);
			// The first call fills the general fields; the second reloads the line-dependent
			// fields for the last line, so LineLen, and with it lastCol, belongs to that line.
			if (!tern.GetTerFields(ref fields)) return false;
			if (!tern.GetTerFieldsAlt(ref fields, fields.TotalLines-1)) return false;

			// lastLine is one past the last real line. The line loop runs through ln == lastLine,
			// and that final iteration only closes open elements before breaking.
			int firstLine = 0, lastLine = fields.TotalLines, firstCol = 0, lastCol = fields.LineLen;
			if (WriteSelection && fields.HilightType == 2)
			{
				firstLine = fields.HilightBegRow;
				lastLine = fields.HilightEndRow+1;
				firstCol = fields.HilightBegCol;
				lastCol = fields.HilightEndCol;
			}

			// For file output h writes through oFile; otherwise characters collect in h.buf, which
			// starts at 100 chars and index 0 and is copied into HtmlText at the end.
			hc.ClsHtmlOut h = new hc.ClsHtmlOut();
			h.output = output;
			if (h.output == 0) h.oFile = oFile; else
			{
				h.BufLen = 100;
				h.buf = new char[h.BufLen];
				h.BufIndex = 0;
				h.oFile = null;
			}
			// CharSetIdx starts at -1, and the eighth flag word is cached in h for the writing
			// helpers.
			h.CharSetIdx = -1;
			h.TerFlags8 = tern.TerSetFlags8(true, 0);

			int j;
			// Only nesting level 0 of the table flags is reset here; deeper levels are cleared the
			// first time the line loop enters them.
			e.OpenCellIsHdr[0] = e.RowOpen[0] = e.CellOpen[0] = false;
			e.SpanTagOpen = e.FontTagOpen = false;
			e.FlowSpanType = 0;
			// List-item flags are kept for levels 0 through 8.
			for (j = 0; j < 9; j++) e.LiOpen[j] = false;
			e.StyleTagOpen = 0;

			// The old cursor is saved so both exits at the end can put it back.
			Cursor cursor = null;
			if (topframe && !silentMode)
			{
				cursor = tern.Cursor;
				tern.Cursor = Cursors.WaitCursor;
			}

			#endregion Initialize State

			// IgnoreActiveWnd is forced on for the whole write and set back to prevActive on both
			// the success path and the failure path.
			bool prevActive = e.IgnoreActiveWnd;
			e.IgnoreActiveWnd = true;
			// HtsFlags bit 8388608 suppresses the prolog and the html element. With bit 33554432,
			// HtsFlags2 bit 1 chooses an XHTML 1.0 Transitional doctype, otherwise an xml
			// declaration.
			if (!True(e.HtsFlags & 8388608))
			{
				if (True(e.HtsFlags & 33554432))
				{
					if (True(e.HtsFlags2 & 1))
					{
						// A one-character string holding a double quote, used to wrap the public
						// identifier and the DTD location.
						string s2 = new string('"', 1);
						str = "<!DOCTYPE html PUBLIC " + s2 +
							"-//W3C//DTD XHTML 1.0 Transitional//EN" + s2;
						WriteHtmlText(h, str); FlushHtmlLine(h);
						str = "          " + s2 +
							"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd" +
							s2 + ">";
						WriteHtmlText(h, str); FlushHtmlLine(h);
					}
					else
					{
						WriteHtmlText(h, "<?xml "); WriteHtmlAttrib(h, "version", "1.0");
						WriteHtmlText(h, " ?>"); FlushHtmlLine(h);
					}
				}
			}
			if (!True(e.HtsFlags & 8388608))
			{
				// The namespace and language attributes go on html only in the XHTML case;
				// otherwise a bare html tag is written.
				if (True(e.HtsFlags & 33554432) && True(e.HtsFlags2 & 1))
				{
					WriteHtmlText(h, "<html "); WriteHtmlAttrib(h, "xmlns",
						"http://www.w3.org/1999/xhtml");
					WriteHtmlAttrib(h, "xml:lang", "en");
					WriteHtmlAttrib(h, "lang", "en");
					WriteHtmlText(h, ">"); FlushHtmlLine(h);
				}
				else WriteHtmlTag(h, "html", true, true);
			}
			// j stops at the first tag entry of type 3 or 5, or equals TotalTags when there is
			// none.
			for (j = 0; j < e.TotalTags; j++) if (e.TagTbl[j].type == 3 ||
				e.TagTbl[j].type == 5) break;
			// HtsFlags bit 32768 omits the whole head, title and meta included.
			if (!True(e.HtsFlags & 32768))
			{
				WriteHtmlTag(h, "head", true, true);
				WriteHtmlTag(h, "title", true, false);

				// Although a found tag passes the outer test, title text is written only when
				// DocTitle is not empty, so otherwise the title element stays empty.
				if (e.DocTitle.Length > 0 || j < e.TotalTags)
				{
					if (e.DocTitle.Length > 0)
						WriteHtmlText(h, e.DocTitle);
				}
				WriteHtmlTag(h, "title", false, true);

				WriteHtmlMeta(h);

				WriteHtmlTag(h, "head", false, true);
			}
			// A document with frames gets a frameset instead of a body, and the closing body tag
			// is skipped at the end.
			if (e.frame.TotalFrames > 0)
			{
				WriteHtmlFrameSet(h, e.frame);
			}
			else
			{
				#region Do the <body> Tag

				bool ok = true;
				int width;
				// HtsFlags bit 65536 omits both the opening body tag here and the closing one at
				// the end; the body content is still written.
				if (!True(e.HtsFlags & 65536))
				{
					// The background picture name is resolved only in RTF-to-HTML mode. If the
					// link name comes back empty, SetPictFileName assigns one and the name is read
					// again.
					if (e.InRtfToHtml)
					{
						int bkPictId = tern.TerGetBkPictId();
						if (bkPictId > 0)
						{
							if (tern.TerPictLinkName(bkPictId, true, ref e.BkndPictFile))
							{
								if (e.BkndPictFile.Length == 0)
								{
									SetPictFileName(bkPictId, "");
									tern.TerPictLinkName(bkPictId, true, ref e.BkndPictFile);
								}
							}
						}
					}
					// Parameter 26 fills the window background color; only a non-white color is
					// stored and emitted as bgcolor.
					Color color = hc.CLR_WHITE;
					tern.TerGetParam(26, ref color);

					if (!IsSameColor(color, hc.CLR_WHITE))
					{
						e.BkColorSet = true;
						e.CurWinBkColor = color;
					}

					// A positive negative-indent gets 60 added before conversion to pixels.
					// Example: 300 twips becomes 360, which TwipsToScrX turns into the margin-left
					// value.
					h.NegIndent = tern.TerHtmlNegativeIndent();
					if (h.NegIndent > 0) h.NegIndent += 60;

					string CssHead = "";
					GetDocCounterStyles(h, out CssHead);
					// With nothing to add, a bare body tag is written. Otherwise each attribute is
					// added while ok holds, so the first failed write stops the rest and also
					// skips the body loop below.
					if (CssHead.Length == 0 && e.BkndPictFile.Length == 0 && !e.BkColorSet &&
						!e.TextColorSet && h.NegIndent == 0)
					{
						WriteHtmlTag(h, "body", true, true);
					}
					else
					{
						string style = "";
						ok = OpenHtmlTag(h, "body");
						if (ok && h.NegIndent > 0)
						{
							width = TwipsToScrX(h.NegIndent);
							str = width.ToString();
							style += "margin-left: " + str + "px;";
						}
						if (ok && e.BkndPictFile.Length > 0)
							ok = WriteHtmlAttrib(h, "background", e.BkndPictFile);
						if (ok && e.BkColorSet)
						{
							ColorToString(e.CurWinBkColor, out str);
							ok = WriteHtmlAttrib(h, "bgcolor", str);
						}
						if (ok && e.TextColorSet)
						{
							ColorToString(e.CurTextColor, out str);
							ok = WriteHtmlAttrib(h, "text", str);
						}
						// Counter styles from the document go into the style attribute unless
						// HtsFlags3 bit 32 is set.
						if (ok && CssHead.Length > 0 && False(e.HtsFlags3 & 32))
							style += CssHead;
						if (ok && style.Length > 0)
							ok = WriteHtmlAttrib(h, "style", style);
						if (ok) ok = CloseHtmlTag(h, true);
					}
				}
				#endregion //Do the <body> Tag

				#region output body

				tc.StrTerField field = new tc.StrTerField();
				// These arrays are indexed by table nesting level, so up to 50 levels; listStack
				// holds 10 entries.
				int[] cellIds = new int[50];
				int[] rowIds = new int[50];
				int[] prevCellIds = new int[50];
				int[] prevRowIds = new int[50];
				string[] listStack = new string[10];
				int dummy = 0, temp = 0, rowFlags = 0;
				int hdrLevel = 0, listType = 0, listLevel = 0, miscType = 0, listItem = 0, listTerm = 0;
				int prevHdrLevel = 0, prevListType = 0, prevListLevel = 0, prevMiscType = 0;
				int bulletId = 0, prevBulletId = 0, listOr = 0, prevListOr = 0;
				int frameId = 0, prevFrameId = 0, paraAuxId = 0;
				int paraTextId = 0, prevParaTextId = 0;
				int tblLevel = 0, prevTblLevel = 0;
				int quoteLevel = 0, prevQuoteLevel = 0;
				int fontSize = 0, prevFontSize = 0, twipsSize = 0, prevTwipsSize = 0;
				int fontFlags = 0, prevFontFlags = 0, flow = 0, prevFlow = 0;
				int pictAttr = 0, prevPictAttr = 0;
				int fieldId = 0, prevFieldId = 0;
				int charSet = 0, prevCharSet = 0;
				int fmt = 0, prevFmt = 0;
				// pass is 0 for the main text and is incremented for the footnote pass and for the
				// footer pass. Header, footer and page-break handling happen only in pass 0.
				int formId = 0, pass = 0, storyChars = 0;
				// Set during pass 0 when a footer is found; -1 means no footer, so no footer pass
				// follows.
				int footerFirstLine = -1, footerLastLine = -1;
				Color textColor = tc.CLR_BLACK, prevTextColor = tc.CLR_BLACK;
				Color bkColor = tc.CLR_WHITE, prevBkColor = tc.CLR_WHITE;
				string fontFace = "", prevFontFace = "", fontName = "";
				string fieldCode = "", prevFieldCode = "";
				string tagName = "", tagText = "";
				char ch = '\0', prevCh = '\0', nextCh = '\0';
				char[] lineText = null;
				int[] lineFmt = null;
				Rectangle pictRect = new Rectangle();
				bool doPara = true, doBreak = false, inBlock = false;
				bool linkTagOpen = false, anchorOpen = false, skipField = false;
				bool pageBreak = false, hasForm = false, prevHasForm = false;
				bool newRow = false, centerTable = false;
				bool wroteBlock = false, didOpenHdr = false;
				bool headerStarted = false, inHeader = false;
				bool inFooter = false, footerEnded = false, footerPass = false, footerWritten = false;
				bool hasFootnotes = false, footnotePass = false, footnotesDone = false;
				bool saveNoCrLf = true;

				// Each iteration is one pass over firstLine..lastLine. The loop ends by break when
				// no footer pass is due, or when a write fails.
				while (ok)
				{
					// Per-pass reset, so every pass starts with no heading, list, table, form or
					// font context carried over.
					field = new tc.StrTerField();
					frameId = listOr = bulletId = listTerm = listItem = paraAuxId = miscType = listLevel = listType = hdrLevel = 0;
					prevFrameId = prevListOr = prevBulletId = 0;
					pictAttr = 0;
					rowIds[0] = cellIds[0] = prevRowIds[0] = prevCellIds[0] = 0;
					tblLevel = 0;
					hasForm = false;
					doPara = true;
					inBlock = false;
					doBreak = false;
					e.ParaOpened = false;
					prevFontFlags = 0;
					prevFlow = 0;
					prevParaTextId = 0;
					charSet = prevCharSet = e.DocWinCharSet;
					prevTextColor = textColor = tc.CLR_BLACK;
					prevBkColor = bkColor = tc.CLR_WHITE;
					fontSize = prevFontSize = 0;
					twipsSize = prevTwipsSize = 0;
					quoteLevel = 0;
					headerStarted = false;
					inHeader = false;
					footerEnded = false;
					h.ParaIsEmpty = true;
					pageBreak = false;
					fontFace = "";
					prevFontFace = "";
					// With HtsFlags bit 1, prevFmt is -1, so the first character's format always
					// counts as changed and its font is read. Otherwise a first character with
					// format 0 reuses the default values.
					prevFmt = True(e.HtsFlags & 1) ? -1 : 0;

					// Picture attributes for the starting format; in RTF-to-HTML mode they stay 0,
					// as they do for every character below.
					if (!e.InRtfToHtml) tern.TerGetPictInfo(prevFmt, ref dummy, ref pictRect, ref dummy, ref prevPictAttr);
					else prevPictAttr = 0;

					// Loop through each line
					int ln;
					for (ln = firstLine; ln <= lastLine; ln++)
					{
						// A line with flag 4 is not written. It sets pageBreak, which is written
						// before the next line that produces output.
						if (tern.TerLineInfoFlags(ln, 4))
						{
							pageBreak = true;
							continue;
						}

						int lineFlags;
						// The footnote pass keeps only lines whose line parameter 1 has bit 65536
						// set.
						if (footnotePass)
						{
							lineFlags = tern.TerGetLineParam(ln, 1);
							if (False(lineFlags & 65536)) continue;
						}

						// A line whose parameter 14 is 0 is written only when flag 52 is set or
						// its line parameter 1 has any of the bits in 14585856.
						if (tern.TerGetLineParam(ln, 14) == 0)
						{
							bool hiddenLine = !tern.TerLineInfoFlags(ln, 52);
							if (hiddenLine)
							{
								lineFlags = tern.TerGetLineParam(ln, 1);
								if (True(lineFlags & 14585856)) hiddenLine = false;
							}
							if (hiddenLine) continue;
						}
						// HtsFlags2 bit 65536 drops lines that TerIsDeletedLine reports, and the
						// same bit drops characters with font parameter 16 further down.
						if (ln < lastLine && True(e.HtsFlags2 & 65536))
							if (tern.TerIsDeletedLine(ln))
								continue;

						// Check for hidden para
						if (ln < lastLine)
						{
							// A paragraph with bit 524288 in parameter 8 is skipped when line
							// parameter 3 is 1.
							temp = tern.TerGetParaParam(ln, false, 8);
							if (False(temp & -999999) && True(temp & 524288))
								if (tern.TerGetLineParam(ln, 3) == 1)
									continue;
						}

						h.line = ln;
						// Lines skipped above never reach this snapshot, so the prev values always
						// describe the last line that was actually processed.
						prevHdrLevel = hdrLevel;
						prevListType = listType;
						prevBulletId = bulletId;
						prevListOr = listOr;
						prevFrameId = frameId;
						prevParaTextId = paraTextId;
						prevListLevel = listLevel;
						prevMiscType = miscType;
						prevHasForm = hasForm;
						prevTblLevel = tblLevel;

						for (j = 0; j <= prevTblLevel; j++)
						{
							prevCellIds[j] = cellIds[j];
							prevRowIds[j] = rowIds[j];
						}

						// The closing iteration gets an empty field, which leaves it no text, no
						// cell and no paragraph flags.
						if (ln < lastLine)
						{
							tern.GetTerFieldsAlt(ref field, ln);
							field.CurLine = ln;
						}
						else field = new tc.StrTerField();

						paraTextId = tern.TerGetParaParam(ln, false, 1);

						if (ln < lastLine) tblLevel = tern.TerGetTableLevel(ln);
						else tblLevel = 0;
						// Entering a deeper nesting level clears ids and open flags for the new
						// levels, so values left by an earlier table at that depth are not
						// compared.
						for (j = prevTblLevel + 1; j <= tblLevel; j++)
						{
							cellIds[j] = rowIds[j] = prevCellIds[j] = prevRowIds[j] = 0;
							e.CellOpen[j] = e.RowOpen[j] = e.OpenCellIsHdr[j] = false;
						}
						bool rowEndLine = ln > 0 && tern.TerLineInfoFlags(ln, 32);

						// Page header and footer
						if (pass == 0)
						{
							// In pass 0, header paragraphs (ParaFlags 4096) are dropped until a
							// one-character line equal to page parameter 11 starts the header. The
							// header then runs until a one-character line holding one of these
							// codes. Header paragraphs after that first header are all dropped.
							if (inHeader && field.LineLen == 1 && (field.text[0] == 25 || field.text[0] == 17 ||
								field.text[0] == 2 || field.text[0] == 7)) inHeader = false;
							if (True(field.ParaFlags & 4096) && !headerStarted && !inHeader)
							{
								int hdrChar = tern.TerGetPageParam(0, 11);
								if (field.LineLen == 1 && field.text[0] == hdrChar) headerStarted = inHeader = true;
								else continue;
							}
							if (True(field.ParaFlags & 4096) && headerStarted && !inHeader) continue;
							// Footnotes are detected during pass 0 from bit 65536 of line
							// parameter 1, which later decides whether a footnote pass runs.
							if (!hasFootnotes)
							{
								lineFlags = tern.TerGetLineParam(ln, 1);
								if (True(lineFlags & 65536)) hasFootnotes = true;
							}
						}
						// Footer paragraphs (ParaFlags 8192) are not written in pass 0. The first
						// one that starts with page parameter 12 records footerFirstLine, the rest
						// of the range only extends footerLastLine, and later footer sections are
						// dropped. Later passes skip this block, so the footer range is then
						// written normally.
						if (True(field.ParaFlags & 8192) && pass == 0)
						{
							if (footerEnded) continue;
							if (footerFirstLine == -1)
							{
								int ftrChar = tern.TerGetPageParam(0, 12);
								if (field.LineLen == 1 && field.text[0] == ftrChar)
								{
									footerFirstLine = ln;
									inFooter = true;
								}
								else continue;
							}
							else if (field.LineLen == 1 && (field.text[0] == 26 || field.text[0] == 16 ||
								field.text[0] == 3 || field.text[0] == 8))
							{
								inFooter = false;
								footerLastLine = ln;
								footerEnded = true;
							}
						}
						// A paragraph without the footer flag also ends the footer range.
						if (inFooter && !True(field.ParaFlags & 8192))
						{
							inFooter = false;
							footerEnded = true;
						}
						if (inFooter)
						{
							footerLastLine = ln;
							continue;
						}

						// One-character marker lines inside header or footer paragraphs are never
						// written, in any pass.
						if (True(field.ParaFlags & 12288) && field.LineLen == 1)
						{
							char firstChar = field.text[0];
							if (firstChar == 17 || firstChar == 25 || firstChar == 16 || firstChar == 26) continue;
							if (firstChar == 2 || firstChar == 7 || firstChar == 3 || firstChar == 8) continue;
						}

						frameId = tern.TerGetLineParam(ln, 7);
						// A frame id of 9999, the closing iteration or HtsFlags2 bit 8192 means no
						// frame. A frame with flag 256 is ignored. With HtsFlags2 bit 1073741824,
						// a frame with flag 128, type 202 or none of the bits in 896 causes the
						// whole line to be skipped.
						if (frameId == 9999 || ln == lastLine || True(e.HtsFlags2 & 8192)) frameId = 0;
						if (frameId > 0)
						{
							int frameFlags = tern.TerGetFrameParam(frameId, 12);
							int frameType = tern.TerGetFrameParam(frameId, 11);
							if (frameFlags != 9999 && True(frameFlags & 256)) frameId = 0;
							else if (True(frameFlags & 128) || frameType == 202 || False(frameFlags & 896))
							{
								if (True(e.HtsFlags2 & 1073741824))
								{
									frameId = 0;
									continue;
								}
							}
						}

						// In RTF-to-HTML mode the paragraph aux id is ignored unless bit 1048576
						// of the fourth flag word is set. The heading level falls back to
						// paragraph parameter 9 and is capped at 6.
						paraAuxId = (e.InRtfToHtml && False(tern.TerSetFlags4(true, 0) & 1048576)) ?
							0 : field.ParaAuxId;
						hdrLevel = GetFlagHdr(paraAuxId);
						if (hdrLevel == 0) hdrLevel = tern.TerGetParaParam(ln, false, 9);
						if (hdrLevel > 6) hdrLevel = 6;
						if (rowEndLine) hdrLevel = 0;
						listLevel = GetFlagListLevel(paraAuxId);
						listType = GetFlagListType(paraAuxId);
						// HtsFlags bit 16777216 restricts output to list types 1 and 2 and misc
						// types 1, 3 and 4, and drops definition terms.
						if (True(e.HtsFlags & 16777216) && listType != 2 && listType != 1)
							listType = 0;
						miscType = GetFlagMisc(paraAuxId);
						if (True(e.HtsFlags & 16777216) && miscType != 4 && miscType != 3 && miscType != 1)
							miscType = 0;
						if (e.InRtfToHtml)
						{
							// In RTF-to-HTML mode a one-character line with code 21 and ParaFlags
							// 48 is treated as misc type 3, which is written as a horizontal rule
							// below.
							if (field.LineLen == 1 && field.text[0] == 21 && True(field.ParaFlags & 48))
								miscType = 3;
						}
						// listItem and listTerm keep the masked bit values 8192 and 16384 rather
						// than 0 or 1, and are tested with True().
						listItem = paraAuxId & 8192;
						listTerm = paraAuxId & 16384;
						if (True(e.HtsFlags & 16777216)) listTerm = 0;
						// A real bullet overrides the aux-id list data: it clears the heading and
						// takes type 2 for a simple bullet or 1 otherwise, plus the bullet's level
						// and list order. A flagged paragraph without a bullet id becomes a
						// level-0 item only when its first indent is at most 0.
						if (!rowEndLine && ln < lastLine)
						{
							bool simpleBullet = false;
							int bulletLevel = 0, bulletFlags = 0;
							if (False(field.ParaFlags & 8)) bulletId = 0;
							else tern.TerGetBulletInfo2(0, ln, ref simpleBullet, ref dummy, ref bulletLevel,
								ref dummy, ref bulletId, ref bulletFlags);
							if (bulletId > 0)
							{
								hdrLevel = 0;
								listType = simpleBullet ? 2 : 1;
								listLevel = bulletLevel;
								tern.TerGetListOrInfo(bulletId, ref listOr, ref dummy, ref dummy);
								listItem = 8192;
							}
							else if (True(field.ParaFlags & 8) && field.ParaFirstIndent <= 0 &&
								False(bulletFlags & 1))
							{
								listType = simpleBullet ? 2 : 1;
								listLevel = 0;
								listItem = 8192;
							}
						}
						if (rowEndLine) listItem = listLevel = listType = 0;

						// A list level without a list type is cleared both locally and inside
						// paraAuxId.
						if (listType == 0 && listLevel > 0)
						{
							listLevel = 0;
							SetFlagListLevel(ref paraAuxId, 0);
						}
						hasForm = True(paraAuxId & 4096);

						// ColCount is cleared for the current level on every line and is refilled
						// only when a new table's column spans are computed.
						cellIds[tblLevel] = field.ParaCellId;
						rowIds[tblLevel] = 0;
						newRow = false;
						h.table[tblLevel].ColCount = 0;
						if (cellIds[tblLevel] > 0)
						{
							tern.TerGetCellInfo(cellIds[tblLevel], ref rowIds[tblLevel],
								ref dummy, ref dummy, ref dummy, ref dummy, ref dummy,
								ref dummy, ref dummy, ref dummy);

							// Only a row change at the same nesting level is checked. newRow is
							// set when there was no earlier row, when row flag 32768 is present,
							// or when TerDifTableRows reports different rows. newRow closes the
							// table below, so a differing row starts a new table.
							if (rowIds[tblLevel] != prevRowIds[tblLevel] && tblLevel == prevTblLevel)
							{
								tern.TerGetRowInfo(-cellIds[tblLevel],
									ref dummy, ref dummy, ref dummy, ref dummy, ref dummy, ref dummy,
									ref rowFlags, ref dummy, ref dummy);
								newRow = prevRowIds[tblLevel] == 0 || True(rowFlags & 32768);
								if (newRow || prevRowIds[tblLevel] == 0)
								{
									tern.TerSetHtmlColSpan2(rowIds[tblLevel],
										ref h.table[tblLevel].ColCount,
										ref h.table[tblLevel].ColWidth);
								}
								if (!newRow && prevRowIds[tblLevel] > 0 &&
									tern.TerDifTableRows(rowIds[tblLevel], prevRowIds[tblLevel])) newRow = true;
							}
						}

						// Example: a left indent of 2.5 times QUOTE_INDENT gives quote level 2;
						// any indent below one step still gives level 1.
						quoteLevel = field.ParaLeftIndent / QUOTE_INDENT;
						if (quoteLevel < 1) quoteLevel = 1;

						// All close decisions are made before anything is written. They are then
						// applied from the inside out: anchor and fonts, paragraph, heading,
						// address, blockquote, pre, list item, list, cell, row, table, form and
						// frame. Opening then runs the other way.
						bool closeTable = false, closeRow = false, closeCell = false, formStart = false;
						bool closeList = false, closeItem = false, closeHdr = false;
						if (!prevHasForm && hasForm) formStart = true;
						// A table closes when this level had a row and now has none, a new row
						// begins, or nesting went back up.
						if (prevRowIds[tblLevel] > 0 &&
							(rowIds[tblLevel] == 0 || newRow || tblLevel < prevTblLevel))
							closeTable = true;
						// Row and cell ends come from flags 32 and 16 on the previous line, not on
						// this one.
						if (ln > 0 && tern.TerLineInfoFlags(ln-1, 32)) closeRow = true;
						if (ln > 0 && tern.TerLineInfoFlags(ln-1, 16)) closeCell = true;
						// A list closes on a change of type and bullet, a form start, a cell or
						// row end, a new row, a changed list order, a changed bullet at the same
						// level, or a change of frame or text id.
						if (prevListType > 0 &&
							((listType != prevListType && bulletId != prevBulletId) ||
							formStart || closeCell || newRow || closeRow || listOr != prevListOr ||
							(listLevel == prevListLevel && bulletId != prevBulletId) ||
							frameId != prevFrameId || paraTextId != prevParaTextId))
							closeList = true;
						// An item closes when a new paragraph starts another item of the same type
						// and level, or when its list closes.
						if ((doPara && True(listType) && True(listItem) && listType == prevListType &&
							listLevel == prevListLevel) || closeList) closeItem = true;
						if ((prevHdrLevel != hdrLevel && hdrLevel > 0) || (doPara && prevHdrLevel > 0) ||
							formStart || closeCell || closeItem) closeHdr = true;
						bool closeMisc = closeHdr;
						// A paragraph closes on a new paragraph, on entering a table, or when its
						// list item closes.
						bool closePara = e.ParaOpened && (doPara ||
							(prevRowIds[tblLevel] == 0 && rowIds[tblLevel] > 0) || closeItem);

						// Close any open <p>
						if (closePara || closeItem || closeCell)
						{
							if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
							if (anchorOpen)
							{
								if (!WriteHtmlTag(h, "a", false, false)) { ok = false; break; }
								anchorOpen = false;
							}
						}
						if (closePara)
						{
							// An empty paragraph gets a non-breaking space so that the p element
							// isn't empty. In div mode a blank line is written instead before the
							// div is closed.
							if (h.ParaIsEmpty && !e.DivForPara)
							{
								if (!WriteHtmlText(h, "&nbsp;")) { ok = false; break; }
								h.ParaIsEmpty = false;
							}
							CloseFontStyles(h, false);
							if (!e.DivForPara && !WriteHtmlTag(h, "p", false, true)) { ok = false; break; }
							if (e.DivForPara)
							{
								WriteBlankLine(h);
								if (!WriteHtmlTag(h, "div", false, true)) { ok = false; break; }
							}
							CloseDevWrapper(h);
							e.ParaOpened = false;
							inBlock = false;
							e.DivForPara = false;
							h.ParaIsEmpty = true;
						}
						// After a rule line the next line always starts a new paragraph.
						if (prevMiscType == 3) doPara = true;
						if (prevHdrLevel != hdrLevel || closeHdr)
						{
							// A new level of 0 with false closes the previous heading only; a new
							// one is opened further down if needed.
							if (!WriteHtmlHdr(h, prevHdrLevel, 0, field.ParaFlags, false)) { ok = false; break; }
							prevHdrLevel = 0;
							h.TagFontId = 0;
							inBlock = true;
						}

						if (prevMiscType == 2 && (miscType != 2 || closeMisc))
						{
							if (!WriteHtmlTag(h, "address", false, true)) { ok = false; break; }
							prevMiscType = 0;
							h.TagFontId = 0;
							inBlock = true;
						}
						// When the quote level drops, one blockquote is closed per level. Example:
						// 3 to 1 closes two.
						if (prevMiscType == 1 && miscType == 1 && quoteLevel < prevQuoteLevel)
						{
							while (prevQuoteLevel > quoteLevel)
							{
								if (!WriteHtmlTag(h, "blockquote", false, true)) { ok = false; break; }
								prevQuoteLevel--;
							}
							if (!ok) break;
						}

						// Leaving quote text closes every remaining level.
						if (prevMiscType == 1 && (miscType != 1 || closeMisc))
						{
							while (prevQuoteLevel > 0)
							{
								if (!WriteHtmlTag(h, "blockquote", false, true)) { ok = false; break; }
								prevQuoteLevel--;
							}
							if (!ok) break;
							prevMiscType = 0;
							h.TagFontId = 0;
							inBlock = true;
						}
						if (prevMiscType == 4 && (miscType != 4 || closeMisc))
						{
							// A paragraph end inside <pre> leaves its font tags open; close them first.
							if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
							if (!WriteHtmlTag(h, "pre", false, true)) { ok = false; break; }
							h.InPreformat = false;
							prevMiscType = 0;
							h.TagFontId = 0;
							inBlock = true;
						}

						// Close any terminating list items
						if (closeItem)
						{
							if (e.LiOpen[prevListLevel] && !EndHtmlLi(h, prevListLevel)) { ok = false; break; }
						}

						// resetList is set when frame, row, cell, bullet or text id changed, when
						// the level fell by more than one (3 to 1), or when type or order changed
						// at the same or a lower level. The new list is then zeroed so EndHtmlList
						// closes everything, and restored afterwards with prev values at 0 so it
						// is opened fresh below.
						if (True(prevListType) && (doPara || closeList))
						{
							int oldListLevel = listLevel, oldListType = listType, oldListItem = listItem;
							bool resetList = !(frameId == prevFrameId && !newRow && !closeCell &&
								bulletId == prevBulletId && paraTextId == prevParaTextId) ||
								listLevel + 1 < prevListLevel;
							if (!resetList)
							{
								if ((listType != prevListType || prevListOr != listOr) &&
									listLevel <= prevListLevel) resetList = true;
							}
							if (resetList) listItem = listType = listLevel = 0;
							if (!EndHtmlList(h, prevListType, listType, prevListLevel, listLevel,
								listStack, prevListOr, listOr, prevBulletId, bulletId)) { ok = false; break; }
							if (resetList)
							{
								listLevel = oldListLevel;
								listType = oldListType;
								listItem = oldListItem;
								prevListType = prevListLevel = 0;
							}
							if (listType == 0)
							{
								doPara = true;
								inBlock = false;
							}
							else inBlock = true;
						}

						// Close any terminating table items
						if (closeCell)
						{
							if (!EndHtmlCell(h, prevTblLevel)) { ok = false; break; }
							e.CellOpen[prevTblLevel] = false;
						}
						if (closeRow)
						{
							if (!WriteHtmlTag(h, "tr", false, true)) { ok = false; break; }
							e.RowOpen[prevTblLevel] = false;
							// A header row's thead is closed together with its row, and
							// IndentLevel is decreased to undo the increase made when it opened.
							if (e.THeadOpen[prevTblLevel])
							{
								h.IndentLevel--;
								WriteHtmlTag(h, "thead", false, true);
								e.THeadOpen[prevTblLevel] = false;
							}
							h.table[prevTblLevel].InFirstRow = false;
						}
						// At the top level, closing a table also closes the center wrapper, and
						// closes the indent div when the next line is outside any table.
						// IgnoreText is cleared.
						if (closeTable)
						{
							if (!EndHtmlTable(h, prevTblLevel)) { ok = false; break; }
							if (prevTblLevel == 0)
							{
								if (centerTable && !WriteHtmlTag(h, "center", false, true)) { ok = false; break; }
								if (tblLevel == prevTblLevel && rowIds[tblLevel] == 0)
								{
									if (h.TableIndent != 0)
									{
										WriteHtmlTag(h, "div", false, true);
										h.TableIndent = 0;
									}
								}
							}
							prevRowIds[prevTblLevel] = 0;
							h.IgnoreText = false;
							if (!newRow)
							{
								doPara = true;
								inBlock = false;
							}
						}

						// Close the form after its last paragraph
						if (prevHasForm && !hasForm)
						{
							for (j = 0; j < e.TotalFields; j++)
							{
								if (e.InField[j].FormId == formId && e.InField[j].type == 6)
									if (!WriteHtmlControl(h, j, null, true)) { ok = false; break; }
							}
							if (!ok) break;
							FlushHtmlLine(h);
							if (!WriteHtmlTag(h, "form", false, true)) { ok = false; break; }
							doPara = true;
							inBlock = true;
						}
						if (prevFrameId != frameId && prevFrameId > 0)
						{
							if (!WriteHtmlTag(h, "div", false, true)) { ok = false; break; }
						}
						// A page break is written only in pass 0: XHTML mode uses a self-closed p
						// with the page-break style, otherwise a br with clear='all'. In either
						// case the flag is consumed.
						if (pageBreak)
						{
							if (pass == 0)
							{
								if (True(e.HtsFlags & 33554432))
									WriteHtmlTag(h, "p style='page-break-before:always' /", true, true);
								else
									WriteHtmlTag(h, "br clear='all' style='page-break-before:always' /", true, true);
							}
							h.ParaIsEmpty = false;
							pageBreak = false;
						}

						// The first line of every pass starts a new paragraph.
						if (ln == firstLine) doPara = true;

						wroteBlock = didOpenHdr = false;
						if (frameId != prevFrameId && frameId > 0)
						{
							if (!BeginHtmlFID(h, ln, frameId)) { ok = false; break; }
						}
						if (!prevHasForm && hasForm)
						{
							if (!BeginHtmlForm(h, ln, lastLine, out formId, field.pfmt)) { ok = false; break; }
							wroteBlock = true;
						}

						// After the parent tables are opened, the prev ids at the new level take
						// the current values, so the table, row and cell blocks below don't open
						// them a second time.
						if (tblLevel > prevTblLevel)
						{
							if (!BeginHtmlParentTables(h, ln, prevTblLevel, tblLevel,
								rowIds, cellIds, ref centerTable)) { ok = false; break; }
							prevRowIds[tblLevel] = rowIds[tblLevel];
							prevCellIds[tblLevel] = cellIds[tblLevel];
							prevTblLevel = tblLevel;
						}

						//BEGIN_TABLE:
						if (prevRowIds[tblLevel] == 0 && rowIds[tblLevel] > 0)
						{
							if (!BeginHtmlTable(h, cellIds[tblLevel], ref centerTable, tblLevel)) { ok = false; break; }
							wroteBlock = true;
						}

						//TABLE_ROW:
						if (prevRowIds[tblLevel] != rowIds[tblLevel] && rowIds[tblLevel] > 0)
						{
							if (e.ParaOpened) TerminatePara(h);
							if (e.CellOpen[prevTblLevel] &&
								!WriteHtmlTag(h, e.OpenCellIsHdr[prevTblLevel] ? "th" : "td", false, false)) { ok = false; break; }

							if (e.RowOpen[prevTblLevel])
							{
								if (!WriteHtmlTag(h, "tr", false, true)) { ok = false; break; }
								if (e.THeadOpen[prevTblLevel])
								{
									h.IndentLevel--;
									WriteHtmlTag(h, "thead", false, true);
									e.THeadOpen[prevTblLevel] = false;
								}
								h.table[prevTblLevel].InFirstRow = false;
							}

							e.RowOpen[prevTblLevel] = e.CellOpen[prevTblLevel] = false;

							if (rowIds[tblLevel] > 0)
							{
								tern.TerGetRowParam(4, rowIds[tblLevel], ref temp);
								if (True(temp & 4))
								{
									WriteHtmlTag(h, "thead", true, true);
									e.THeadOpen[tblLevel] = true;
									h.IndentLevel++;
								}
							}

							if (!WriteHtmlTag(h, "tr", true, true)) { ok = false; break; }
							e.RowOpen[tblLevel] = true;
							wroteBlock = true;
						}

						//TABLE_CELL:
						if (prevCellIds[tblLevel] != cellIds[tblLevel] && cellIds[tblLevel] > 0)
						{
							bool cellPara = true;
							if (listType > 0 || miscType > 0 || hdrLevel > 0) cellPara = false;
							if (!BeginHtmlCell(h, ln, cellIds[tblLevel], false,
								ref field, field.ParaFlags, ref inBlock, tblLevel, cellPara)) { ok = false; break; }
							wroteBlock = true;
							if (True(h.TagParaStyles))
								field.ParaFlags = hc.ResetUintFlag(ref field.ParaFlags, h.TagParaStyles);
							h.TagParaStyles = 0;
						}

						// LIST
						if ((doPara || doBreak || prevListType == 0 || prevListOr != listOr) && listType > 0)
						{
							bool didOpenList;
							if (!BeginHtmlList(h, prevListType, listType, prevListLevel, listLevel,
								listStack, out didOpenList, ln, prevListOr, listOr, prevBulletId,
								bulletId, ref field)) { ok = false; break; }
							if (didOpenList)
							{
								wroteBlock = true;
								inBlock = true;
							}
						}
						// LIST-ITEM
						if ((doPara || doBreak || prevListType == 0) && True(listType) && True(listItem))
						{
							string[] sArray = new string[] { "", "li", "dt", "dd" };
							int liType = 0;
							if (e.LiOpen[listLevel] && !EndHtmlLi(h, listLevel)) { ok = false; break; }
							if (listType == 5)
							{
								if (True(listTerm)) liType = 2;
								else liType = 3;
							}
							else liType = 1;
							FlushHtmlLine(h);
							if (liType == 1)
							{
								BeginHtmlLi(h, ln, listLevel, ref field);
								e.LiOpen[listLevel] = true;
							}
							else
							{
								if (!WriteHtmlTag(h, sArray[liType], true, false)) { ok = false; break; }
							}
							wroteBlock = true;
						}

						// TagFontId indexes HtsFont: 8 for address, 9 for blockquote, 12 for pre
						// and the level number for headings. The same slots give the element's
						// style and colors below.
						if (prevMiscType != 2 && miscType == 2)
						{
							if (!WriteHtmlTag(h, "address", true, false)) { ok = false; break; }
							wroteBlock = true;
							h.TagFontId = 8;
						}
						// Going deeper in quotes opens one blockquote per extra level.
						if (prevMiscType == 1 && miscType == 1 && quoteLevel > prevQuoteLevel)
						{
							while (prevQuoteLevel < quoteLevel)
							{
								if (!WriteHtmlTag(h, "blockquote", true, false)) { ok = false; break; }
								prevQuoteLevel++;
							}
							if (!ok) break;
						}
						// Entering quote text opens levels from 0 up to quoteLevel.
						if (prevMiscType != 1 && miscType == 1)
						{
							prevQuoteLevel = 0;
							while (prevQuoteLevel < quoteLevel)
							{
								if (!WriteHtmlTag(h, "blockquote", true, false)) { ok = false; break; }
								prevQuoteLevel++;
							}
							if (!ok) break;
							wroteBlock = true;
							h.TagFontId = 9;
						}
						if (prevMiscType != 4 && miscType == 4)
						{
							if (!WriteHtmlTag(h, "pre", true, false)) { ok = false; break; }
							h.InPreformat = true;
							wroteBlock = true;
							h.TagFontId = 12;
						}

						if (prevHdrLevel != hdrLevel && hdrLevel > 0)
						{
							if (!WriteHtmlHdr(h, prevHdrLevel, hdrLevel, field.ParaFlags, true)) { ok = false; break; }
							wroteBlock = didOpenHdr = true;
							h.TagFontId = hdrLevel;
						}

						// The closing iteration stops here, after every element has been closed
						// and before any text is read.
						if (ln == lastLine) break;

						// A ruler line becomes a horizontal line
						bool isRuler = miscType == 3;
						// A one-character line with ParaFlags 48 and line info flags 512 and 1024
						// is also a rule. So is a frame with flag 256 whose two offsets are each
						// below 60. Example: offsets 30 and -45 count; 80 does not.
						if (!isRuler && True(field.ParaFlags & 48) && !rowEndLine && field.LineLen == 1)
						{
							int lineInfoFlags;
							tern.TerGetLineInfo(ln, out dummy, out dummy, out dummy,
								out dummy, out dummy, out dummy, out lineInfoFlags, out dummy);
							if (True(lineInfoFlags & 512) && True(lineInfoFlags & 1024)) isRuler = true;
						}

						if (!isRuler && field.ParaFrameId > 0)
						{
							int frameFlags = tern.TerGetFrameParam(field.ParaFrameId, 12);
							int frameX = tern.TerGetFrameParam(field.ParaFrameId, 8);
							int frameY = tern.TerGetFrameParam(field.ParaFrameId, 19);
							int maxOffset = 60;
							isRuler = frameFlags != 9999 && True(frameFlags & 256) &&
								Math.Abs(frameX) < maxOffset &&
								Math.Abs(frameY) < maxOffset;
						}

						if (isRuler)
						{
							if (!WriteHtmlRuler(h, field.ParaFlags, field.ParaLeftIndent,
								field.ParaRightIndent, field.ParaSpaceBetween, field.TerWinRect.Width,
								field.pfmt, field, 0)) { ok = false; break; }
							// A rule line opens no paragraph and its characters are not written.
							doPara = false;
							inBlock = true;
						}
						else
						{
							if (doPara && !rowEndLine)
							{
								// A line holding only the line-break code 15 opens a paragraph
								// only when HtsFlags bit 8 is clear and the paragraph has no space
								// after or between.
								bool isLineBreak = field.LineLen == 1 && field.text[0] == 15;
								bool noSpacing = !True(e.HtsFlags & 8) &&
									field.ParaSpaceAfter == 0 && field.ParaSpaceBetween == 0;
								if (!isLineBreak || noSpacing)
								{
									// A paragraph opens when ParaFlags has any of the bits in 2051
									// and no heading was just opened, or whenever no block is
									// open.
									bool openPara = True(field.ParaFlags & 2051) && !didOpenHdr;
									if (!inBlock) openPara = true;
									if (openPara)
									{
										if (!OpenHtmlPara(h, ref field)) { ok = false; break; }
										e.ParaOpened = true;
									}
									inBlock = true;
								}
							}
							// Baseline style and colors come from the element's HtsFont slot: 0 by
							// default, the heading level, or 8, 9 or 12. Definition terms also get
							// style bit 2.
							h.TagCharStyles = 0;
							if (listType == 5 && True(listTerm))
								h.TagCharStyles |= 2;
							if (hdrLevel > 0 && hdrLevel <= 7)
								h.TagCharStyles |= e.HtsFont[hdrLevel].style;
							if (miscType == 2) h.TagCharStyles |= e.HtsFont[8].style;
							if (miscType == 1) h.TagCharStyles |= e.HtsFont[9].style;
							if (miscType == 4) h.TagCharStyles |= e.HtsFont[12].style;

							h.TagTextColor = e.HtsFont[0].TextColor;
							h.TagTextBkColor = e.HtsFont[0].TextBkColor;
							if (hdrLevel > 0 && hdrLevel <= 7)
							{
								h.TagTextColor = e.HtsFont[hdrLevel].TextColor;
								h.TagTextBkColor = e.HtsFont[hdrLevel].TextBkColor;
							}
							if (miscType == 2) h.TagTextColor = e.HtsFont[8].TextColor;
							if (miscType == 1) h.TagTextColor = e.HtsFont[9].TextColor;
							if (miscType == 4) h.TagTextColor = e.HtsFont[12].TextColor;

							string lineStr;
							tern.TerGetLine(ln, out lineStr, out lineFmt);
							lineText = lineStr.ToCharArray();
							int col, endCol;
							// Only the first line starts at firstCol, and only line lastLine-1
							// stops at lastCol.
							if (ln == firstLine) col = firstCol; else col = 0;
							if (ln == lastLine - 1) endCol = lastCol;
							else endCol = field.LineLen;
							// At the start of a paragraph or break, prev colors take the element's
							// own colors, so the first character is compared against them rather
							// than against black on white.
							if (doPara || doBreak)
							{
								if (h.TagTextColor != tc.CLR_BLACK) prevTextColor = h.TagTextColor;
								if (h.TagTextBkColor != tc.CLR_WHITE) prevBkColor = h.TagTextBkColor;
							}
							ch = '\0';
							doPara = doBreak = false;
							skipField = false;
							// NoCrLfOnFlush is forced on for the character loop and restored after
							// it.
							saveNoCrLf = h.NoCrLfOnFlush;
							h.NoCrLfOnFlush = true;

							// Loop through each char in line.
							for (; col < endCol; col++)
							{
								if (lineText[col] == 0) continue;

								// Code 20 becomes ParaChar unless the preceding character already
								// is one, so it then ends the paragraph below. At column 0, or
								// after a ParaChar, it stays 20 and is skipped. If the next line's
								// section has bit 1 of parameter 1, a page break and a new
								// paragraph follow.
								if (lineText[col] == 20)
								{
									if (col > 0 && lineText[col-1] != e.ParaChar) lineText[col] = e.ParaChar;
									if (ln + 1 < field.TotalLines)
									{
										int sectId = tern.TerGetLineParam(ln + 1, 19);
										temp = tern.TerGetSectParam(sectId, 1);
										if (True(temp & 1))
										{
											pageBreak = true;
											doPara = true;
										}
									}
								}
								prevCh = ch;
								ch = h.CurChar = lineText[col];
								fmt = lineFmt[col];
								nextCh = (col + 1 < endCol) ? lineText[col + 1] : '\0';

								// WriteStory sees every character's format and returns the updated
								// story count; a final call with format 0 follows the pass.
								storyChars = WriteStory(h, fmt, storyChars);

								// The text of an htmlspan tag at this position is written
								// unchanged, ahead of the character.
								if (tern.TerGetTagEx(ln, col, 0, ref tagName, ref tagText, ref dummy, ref dummy) != 0)
								{
									if (strcmpi(tagName, "htmlspan") == 0 && tagText.Length > 0)
										WriteHtmlText(h, tagText);
								}
								// These codes count as content, so the paragraph isn't treated as
								// empty, but they are never written.
								if (ch == 18 || ch == 22 || ch == 20 || ch == 12 || ch == 17 || ch == 16)
								{
									h.ParaIsEmpty = false;
									continue;
								}

								int fontStyle;
								// Font parameter 21 bit 2048 marks footnote text. The main pass
								// skips it, the footnote pass keeps only it, and a br is written
								// wherever footnote text follows non-footnote text on the line.
								if (hasFootnotes)
								{
									fontStyle = tern.TerGetFontParam(fmt, 21);
									if (footnotePass && False(fontStyle & 2048)) continue;
									if (!footnotePass && True(fontStyle & 2048)) continue;

									if (footnotePass && col > 0)
									{
										fontStyle = tern.TerGetFontParam(lineFmt[col-1], 21);
										if (False(fontStyle & 2048))
										{
											if (!WriteHtmlTag(h, "br /", true, true)) { ok = false; break; }
										}
									}
								}

								// skip field text
								if (fmt != prevFmt || skipField)
								{
									int fieldType = tern.TerGetFontFieldId(fmt);
									skipField = false;
									if (fieldType == 6 || fieldType == 15)
										skipField = true;
									if (True(e.HtsFlags2 & 16777216) && fieldType == 2)
									{
										col = ConvertInputField(h, ln, col, fmt);
										continue;
									}
								}

								if (skipField) continue;

								// For an unchanged format the previous values are reused. Inside
								// an open anchor the link bits are added, and the link color
								// unless fNoSpan.
								if (fmt == prevFmt)
								{
									fontFace = prevFontFace;
									fontFlags = prevFontFlags;
									flow = prevFlow;
									fontSize = prevFontSize;
									twipsSize = prevTwipsSize;
									textColor = prevTextColor;
									bkColor = prevBkColor;
									charSet = prevCharSet;
									fieldId = prevFieldId;
									fieldCode = prevFieldCode;
									if (anchorOpen && fmt != 0)
									{
										fontFlags |= 16384 | linkStyle;
										if (!fNoSpan) textColor = e.LinkColor;
									}
								}
								else
								{
									int offset = tern.TerGetPictOffset(fmt);

									tern.GetFontInfo2(fmt, ref fontFace, ref twipsSize, ref fontFlags);

									// Except for pictures, a positive offset adds flag 16 and a
									// negative one adds flag 32, and the previous size is kept.
									if (!True(fontFlags & 128))
									{
										if (offset > 0) fontFlags |= 16;
										if (offset < 0) fontFlags |= 32;
										if (offset != 0) twipsSize = prevTwipsSize;
									}
									// Font parameters 16 and 15 add the high flags 536870912 and
									// 1073741824 and clear bits 8 and 1.
									if (tern.TerGetFontParam(fmt, 16) > 0)
									{
										fontFlags |= 536870912;
										hc.ResetUintFlag(ref fontFlags, 8);
									}
									if (tern.TerGetFontParam(fmt, 15) > 0)
									{
										fontFlags |= 1073741824;
										hc.ResetUintFlag(ref fontFlags, 1);
									}
									fieldId = tern.TerGetFontFieldId(fmt);
									tern.TerGetFontFieldCode(fmt, ref fieldCode);

									// Example: 240 twips gives 12 points for PointSizeToSize.
									// Outside RTF-to-HTML an aux size id is preferred when it is
									// non-zero.
									if (e.InRtfToHtml) fontSize = PointSizeToSize(twipsSize / 20, hdrLevel);
									else
									{
										fontSize = tern.TerGetFontAux1Id(fmt);
										if (fontSize == 0) fontSize = PointSizeToSize(twipsSize / 20, hdrLevel);
									}
									tern.TerGetTextColor(fmt, out textColor, out bkColor);
									// A white background falls back to font parameter 27.
									if (IsSameColor(bkColor, tc.CLR_WHITE)) tern.TerGetFontParam(fmt, 27, ref bkColor);
									charSet = tern.TerGetFontParam(fmt, 2);
									flow = tern.TerGetFontParam(fmt, 25);
								}
								h.CurFlow = flow;
								h.PrevFlow = prevFlow;

								// Empty paragraphs that only separate paragraphs of the same format
								bool spurious = false;
								// A lone paragraph mark between non-bullet lines is spurious when
								// the next line has the same paragraph format, or a paragraph is
								// open, and is in the same cell. It is written as a line break
								// that closes the paragraph. Div mode allows this only with
								// HtsFlags3 bit 4.
								if (ch == e.ParaChar && field.LineLen == 1 &&
									!LineIsBullet(ln) && !LineIsBullet(ln + 1) &&
									ln + 1 < field.TotalLines && (!e.DivForPara ||
									True(e.HtsFlags3 & 4)))
								{
									int nextPfmt, nextCell;
									tern.TerGetLineInfo(ln + 1, out nextPfmt, out nextCell, out dummy, out dummy,
										out dummy, out dummy, out dummy, out dummy);
									if ((field.pfmt == nextPfmt || e.ParaOpened) &&
										field.ParaCellId == nextCell) spurious = true;
								}

								// Line break
								if (ch == 15 || spurious)
								{
									// Inside pre, code 15 becomes CR LF, and a space is added when
									// h.TextLen is 0.
									if (miscType == 4)
									{
										// The control keeps a break inside its text line: the preformatted line ends here.
										if (ch == 15 && (!PutHtmlChar(h, '\r') || !PutHtmlChar(h, '\n'))) { ok = false; break; }
										if (h.TextLen == 0 && !PutHtmlChar(h, ' ')) { ok = false; break; }
									}
									else
									{
										// Outside pre, an open link tag and anchor are closed
										// before the font update and the br.
										if (linkTagOpen && !CloseHtmlTag(h, false)) { ok = false; break; }
										if (anchorOpen)
										{
											if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
											if (!WriteHtmlTag(h, "a", false, false)) { ok = false; break; }
											if (!fNoSpan) prevPictAttr = -1;
										}
										linkTagOpen = anchorOpen = false;

										if (!WriteHtmlFont(h, ref prevPictAttr, pictAttr, ref prevTextColor, textColor,
											ref prevBkColor, bkColor, ref prevFontSize, fontSize, ref prevTwipsSize,
											twipsSize, ref prevFontFace, fontFace, ref prevFontFlags,
											fontFlags, anchorOpen, false, fmt)) { ok = false; break; }

										if (!WriteHtmlTag(h, "br /", true, true)) { ok = false; break; }
										h.ParaIsEmpty = false;
									}

									if (spurious && !LineIsBullet(ln + 1))
									{
										if (e.ParaOpened)
										{
											if (h.ParaIsEmpty && !WriteHtmlText(h, "&nbsp;")) { ok = false; break; }
											CloseFontStyles(h, false);
											if (!e.DivForPara && !WriteHtmlTag(h, "p",
												false, true)) { ok = false; break; }
											if (e.DivForPara && !WriteHtmlTag(h, "div",
												false, true)) { ok = false; break; }
											CloseDevWrapper(h);
										}
										doPara = true;
										inBlock = false;
										e.ParaOpened = false;
										h.ParaIsEmpty = true;
									}
									// These updates are needed here because the continue skips the
									// ones at the end of the loop body.
									prevFontFace = fontFace;
									prevFontFlags = fontFlags;
									prevFlow = flow;
									prevFontSize = fontSize;
									prevTwipsSize = twipsSize;
									prevTextColor = textColor;
									prevBkColor = bkColor;
									prevCharSet = charSet;
									prevPictAttr = pictAttr;
									prevFmt = fmt;
									prevFieldId = fieldId;
									prevFieldCode = fieldCode;
									continue;
								}

								// End of paragraph or line
								if (ch == e.ParaChar || ch == 19)
								{
									// For a paragraph mark inside a link tag, font style 64 keeps
									// the tag open and skips the mark; otherwise the tag closes
									// and the anchor starts. With an open anchor and style 16384,
									// a p is written and the anchor stays open.
									if (ch == e.ParaChar)
									{
										tern.GetFontInfo(fmt, out fontName, out dummy, out fontStyle);
										if (linkTagOpen)
										{
											if (!True(fontStyle & 64))
											{
												if (!CloseHtmlTag(h, false)) { ok = false; break; }
												linkTagOpen = false;
												anchorOpen = true;
											}
											else continue;
										}
										else if (anchorOpen)
										{
											if (True(fontStyle & 16384))
											{
												if (!WriteHtmlTag(h, "p", true, true)) { ok = false; break; }
												continue;
											}
										}
									}
									if (ch == e.ParaChar) doPara = true;
									else doBreak = true;
									if (ch == e.ParaChar) inBlock = false;
									if (linkTagOpen && !CloseHtmlTag(h, false)) { ok = false; break; }
									if (anchorOpen)
									{
										if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
										if (!WriteHtmlTag(h, "a", false, false)) { ok = false; break; }
									}
									linkTagOpen = anchorOpen = false;
									if (True(e.HtsFlags2 & 64) || True(e.HtsFlags3 & 2))
										WriteFlashBreak(h);

									// Leaving the character loop here means nothing after a
									// paragraph or line mark on this line is written.
									break;
								}

								// In anchor mode, characters with flag 64 are not written.
								if (useAnchors && True(fontFlags & 64)) continue;

								if (fmt == prevFmt) pictAttr = prevPictAttr;
								else tern.TerGetPictInfo(fmt, ref dummy, ref pictRect, ref dummy, ref pictAttr);

								if (e.InRtfToHtml) pictAttr = 0;

								// The tags <img ...> and </a> cannot interweave due to XML syntax.
								if (anchorOpen)
								{
									bool closeAnchor = false;
									if (prevFieldId == 14)
									{
										if (string.Compare(prevFieldCode, fieldCode, true) != 0) closeAnchor = true;
										else if (fieldId == 0) closeAnchor = true;
									}
									else if (pictAttr < 20 && !True(fontFlags & 16512)) closeAnchor = true;
									if (closeAnchor)
									{
										if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
										prevPictAttr = 0;
										h.ForceFontTag = true;
										if (!WriteHtmlTag(h, "a", false, false)) { ok = false; break; }
										anchorOpen = false;
									}
								}

								// Hypertext whose text is the link
								if (!linkTagOpen && True(fontFlags & 64) && !useAnchors &&
									True(e.HtsFlags2 & 32))
								{
									if (!True(fontFlags & 128))
									{
										if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
									}
									if (!OpenHtmlTag(h, "a")) { ok = false; break; }
									if (!WriteHtmlText(h, " ")) { ok = false; break; }
									linkTagOpen = true;
								}

								// Link field
								if (!anchorOpen && !linkTagOpen && fieldId == 14)
								{
									string attrib = "";
									if (!CloseFontStyles(h, anchorOpen)) { ok = false; break; }
									if (!OpenHtmlTag(h, "a")) { ok = false; break; }
									if (!WriteHtmlText(h, " ")) { ok = false; break; }
									e.TempString = fieldCode.ToUpper();
									bool hasAttr = (e.TempString.IndexOf("HREF=") == 0
										|| e.TempString.IndexOf(NAME_PREFIX) == 0);
									if (!hasAttr)
										hasAttr = e.TempString.IndexOf(" HREF=") >= 0 ||
											e.TempString.IndexOf(" NAME=") >= 0;

									if (!hasAttr && !WriteHtmlText(h, "href=")) { ok = false; break; }
									if ((fieldCode.Length > 0 && fieldCode[0] == '"') || hasAttr)
									{
										// Extra quoting applies only when no attribute is present
										// and the XHTML flag is set.
										bool quoteIt = !hasAttr && True(e.HtsFlags & 33554432);
										attrib = fieldCode;
										if (!WriteHtmlTagContent(h, attrib, quoteIt, true)) { ok = false; break; }
									}
									else
									{
										attrib += '"';
										if (!WriteHtmlText(h, attrib)) { ok = false; break; }
										h.NoXlateSpace = true;
										if (!WriteHtmlText2(h, fieldCode, true)) { ok = false; break; }
										h.NoXlateSpace = false;
										attrib = "";
										attrib += '"';
										if (!WriteHtmlText(h, attrib)) { ok = false; break; }
									}
									if (!CloseHtmlTag(h, false)) { ok = false; break; }
									anchorOpen = true;
								}

								// End of the link text
								if (linkTagOpen && !True(fontFlags & 64))
								{
									if (!CloseHtmlTag(h, false)) { ok = false; break; }
									linkTagOpen = false;
									anchorOpen = true;
								}
								// In anchor mode, WriteHtmlAnchor opens an anchor for link-styled
								// text and anchorOpen is set only when it reports success.
								if (useAnchors && True(fontFlags & (e.LinkStyle | 16384)) && !anchorOpen)
								{
									if (WriteHtmlAnchor(h, ln, col)) anchorOpen = true;
								}
								// Inside an anchor the link bits are removed so they are not also
								// written as font styles.
								if (anchorOpen) fontFlags = hc.ResetUintFlag(ref fontFlags, linkStyle | 16384);

								if (linkTagOpen || (anchorOpen && !fNoSpan)) prevTextColor = textColor = h.TagTextColor;

								// Picture or control
								if (True(fontFlags & 128) && !linkTagOpen)
								{
									// For a picture or control all font state is cleared; in
									// restricted mode the font tags are closed first. A
									// non-negative control id goes to WriteHtmlControl, anything
									// else to WriteHtmlPict, and a two-character line drawn as a
									// rule ends the line.
									int controlId = tern.TerGetControlId(fmt);
									fontFace = "";
									fontFlags = 0;
									flow = 0;
									fontSize = 0;
									twipsSize = 0;
									textColor = tc.CLR_BLACK;
									bkColor = tc.CLR_WHITE;
									charSet = e.DocWinCharSet;
									if (True(e.HtsFlags & 16777216) &&
										!WriteHtmlFont(h, ref prevPictAttr, pictAttr, ref prevTextColor, textColor,
										ref prevBkColor, bkColor, ref prevFontSize, fontSize, ref prevTwipsSize,
										twipsSize, ref prevFontFace, fontFace,
										ref prevFontFlags, fontFlags, anchorOpen, false, fmt)) { ok = false; break; }

									if (controlId >= 0 && !WriteHtmlControl(h, controlId,
										tern.TerXlateControl(fmt), false)) { ok = false; break; }

									if (controlId < 0)
									{
										bool usedRuler = false;
										if (!WriteHtmlPict(h, fmt, field, out usedRuler)) { ok = false; break; }
										if (usedRuler && field.LineLen == 2) break;
									}

									h.table[tblLevel].CellIsEmpty = false;
									h.ParaIsEmpty = false;
									fontFace = "";
									pictAttr = 0;
									// fmt -1 makes the next character's format always count as
									// changed, so its font is read again.
									fmt = -1;
									fontSize = twipsSize = 0;
									textColor = tc.CLR_BLACK;
									bkColor = tc.CLR_WHITE;

									//Prevent next OutText from opening font tag
									prevFontFlags = fontFlags;
									prevFontSize = fontSize;
									prevTwipsSize = twipsSize;
									prevTextColor = textColor;
									prevBkColor = bkColor;
									prevPictAttr = pictAttr;
									prevFontFace = fontFace;
								}
								else
								{
									bool writeChar = true;
									// The same flag that drops deleted lines suppresses characters
									// with font parameter 16.
									if (True(e.HtsFlags2 & 65536) && tern.TerGetFontParam(fmt, 16) > 0)
										writeChar = false;
									if (writeChar)
									{
										if (!linkTagOpen)
										{
											// Inside an anchor a zero pictAttr becomes 20, the
											// value that keeps the anchor open at the check above.
											if (anchorOpen && pictAttr == 0) pictAttr = 20;

											//Open new font tagscope only if char-attribs have changed
											if (!WriteHtmlFont(h, ref prevPictAttr, pictAttr, ref prevTextColor, textColor,
												ref prevBkColor, bkColor, ref prevFontSize, fontSize, ref prevTwipsSize,
												twipsSize, ref prevFontFace, fontFace, ref prevFontFlags,
												fontFlags, anchorOpen, false, fmt)) { ok = false; break; }
										}

										// Output the char.  Do translation if necessary.
										if (!h.IgnoreText)
										{
											// Flag 65536 uppercases only ASCII letters; 'q'
											// becomes 'Q' and accented letters stay as they are.
											if (True(fontFlags & 65536) &&
												(ch >= 'a' && ch <= 'z')) ch = (char)(ch - 'a' + 'A');

											// Link-tag characters are written raw. All others go
											// through PutHtmlXlateChar with their neighbours and
											// charset. A failure here returns false directly.
											if (linkTagOpen && !PutHtmlChar(h, ch)) return false;

											if (!linkTagOpen && !PutHtmlXlateChar(h, ch,
												prevCh, nextCh, charSet,
												ln, col)) return false;

											h.table[tblLevel].CellIsEmpty = false;
											h.ParaIsEmpty = false;
										}
										prevFontFlags = fontFlags;
										prevFontSize = fontSize;
										prevTwipsSize = twipsSize;
										prevTextColor = textColor;
										prevBkColor = bkColor;
										prevPictAttr = pictAttr;
										prevFontFace = fontFace;
									}
								}
								prevFlow = flow;
								prevCharSet = charSet;
								prevFmt = fmt;
								prevFieldId = fieldId;
								prevFieldCode = fieldCode;
							}
							if (!ok) break;

							// Preformatted lines are flushed after every line. After a paragraph,
							// break or page break, WriteHtmlFont runs with the final flag set
							// against the element's colors, and all character state returns to
							// defaults.
							h.NoCrLfOnFlush = saveNoCrLf;
							if (h.InPreformat) FlushHtmlLine(h);
							else if (doPara || doBreak || pageBreak)
							{
								if (!WriteHtmlFont(h, ref pictAttr, 0, ref textColor,
									h.TagTextColor, ref bkColor, h.TagTextBkColor,
									ref fontSize, 0, ref prevTwipsSize, 0,
									ref fontFace, "", ref fontFlags, 0, anchorOpen,
									true, fmt)) { ok = false; break; }
								prevFontFace = "";
								fontFace = "";
								prevPictAttr = pictAttr = 0;
								prevFontFlags = fontFlags = 0;
								prevFlow = flow = 0;
								prevTextColor = textColor = tc.CLR_BLACK;
								prevBkColor = bkColor = tc.CLR_WHITE;
								prevFontSize = fontSize = 0;
								prevCharSet = charSet = e.DocWinCharSet;
								prevTwipsSize = twipsSize = 0;
								fmt = 0;
								prevFmt = True(e.HtsFlags & 1) ? -1 : 0;
								fieldId = prevFieldId = 0;
								fieldCode = prevFieldCode = "";
							}
							else if (ch == ' ')
							{
								// A line ending in a space is flushed with HtsFlags2 bit 16384
								// added when bit 33554432 is set, and the flags are restored
								// afterwards.
								int saveFlags2 = e.HtsFlags2;
								if (True(e.HtsFlags2 & 33554432))
									e.HtsFlags2 |= 16384;
								FlushHtmlLine(h);
								e.HtsFlags2 = saveFlags2;
							}
						}
					} // End, Loop through each line;
					if (!ok) break;

					// End of a pass: the anchor, span, font and flow-span tags and any open
					// paragraph are closed, so the next pass starts from clean state.
					if (anchorOpen && !WriteHtmlTag(h, "a", false, false)) { ok = false; break; }
					anchorOpen = false;

					if (e.SpanTagOpen && !WriteHtmlTag(h, "span", false, false)) return false;
					e.SpanTagOpen = false;
					if (e.FontTagOpen && !WriteHtmlTag(h, "font", false, false)) return false;
					e.FontTagOpen = false;
					if (e.FlowSpanType != 0 && !WriteHtmlTag(h, "span", false, false)) return false;
					e.FlowSpanType = 0;

					if (e.ParaOpened)
					{
						if (h.ParaIsEmpty && !WriteHtmlText(h, "&nbsp;")) { ok = false; break; }
						CloseFontStyles(h, false);
						if (!e.DivForPara && !WriteHtmlTag(h, "p", false, true)) { ok = false; break; }
						if (e.DivForPara && !WriteHtmlTag(h, "div", false, true)) { ok = false; break; }
						CloseDevWrapper(h);
					}

					// Format 0 passed to WriteStory ends the current story count.
					storyChars = WriteStory(h, 0, storyChars);

					// After the footnote pass a separator is written only when a footer pass
					// follows.
					if (footnotePass && !footnotesDone)
					{
						footnotesDone = true;
						footnotePass = false;
						if (footerFirstLine >= 0)
						{
							if (!WriteHtmlTag(h, e.DivForPara ? "div" : "p", true, false)) { ok = false; break; }
							if (!WriteHtmlText(h, "-------------------------")) { ok = false; break; }
							if (!WriteHtmlTag(h, e.DivForPara ? "div" : "p", false, true)) { ok = false; break; }
						}
					}
					// Order of passes: main text, then a separator and the footnote pass over the
					// same range, then the footer. Example: a document with footnotes and a footer
					// runs passes 0, 1 and 2.
					if (hasFootnotes && !footnotesDone)
					{
						if (!WriteHtmlTag(h, e.DivForPara ? "div" : "p", true, false)) { ok = false; break; }
						if (!WriteHtmlText(h, "-------------------------")) { ok = false; break; }
						if (!WriteHtmlTag(h, e.DivForPara ? "div" : "p", false, true)) { ok = false; break; }
						footnotePass = true;
						pass++;
					}
					else
					{
						if (footerPass)
						{
							footerWritten = true;
							footerPass = false;
						}

						//No more work
						if (footerFirstLine < 0 || footerWritten) break;

						// The footer pass covers footerFirstLine through footerLastLine with both
						// column limits at 0.
						firstLine = footerFirstLine;
						lastLine = footerLastLine + 1;
						firstCol = lastCol = 0;
						pass++;
						inFooter = false;
						footerPass = true;
					}
				}
				// On failure the file is closed, the cursor and IgnoreActiveWnd are restored, and
				// false is returned.
				if (!ok)
				{
					if (oFile != null) oFile.Close();
					if (topframe && cursor != null) tern.Cursor = cursor;
					e.IgnoreActiveWnd = prevActive;
					return false;
				}
				#endregion//output body
			}

			FlushHtmlLine(h);
			// The closing body tag mirrors the earlier conditions: no frames and HtsFlags bit
			// 65536 clear.
			if (e.frame.TotalFrames == 0 && !True(e.HtsFlags & 65536))
				WriteHtmlTag(h, "body", false, true);
			if (!True(e.HtsFlags & 8388608)) WriteHtmlTag(h, "html", false, true);

			// A file is closed and its name stored in e.FileName; buffered output is copied from
			// index 0 up to BufIndex into HtmlText.
			if (output == 0)
			{
				oFile.Close();
				e.FileName = OutFile;
			}
			else
			{
				HtmlText = new string(h.buf, 0, h.BufIndex);
			}

			if (topframe && cursor != null) tern.Cursor = cursor;
			e.IgnoreActiveWnd = prevActive;
			// Writing to a file saves the document under that name, so its modified flag is cleared.
			if (output == 0) tern.TerSetModify(false);
			return true;
		} // End, body of HtsWrite()
	}
}
