/*
 * Writes HTML output: it ends paragraphs, turns a styled text run into an anchor tag, opens and
 * closes nested list elements and their items, and formats colours as hex strings. List state is
 * kept per nesting level in html's ListType, ListId, ListLeftIndent, ListLiUsesFont and
 * ListNumType arrays and in the caller's ListTypeStack. BeginHtmlList fills these for each level
 * it opens, and EndHtmlList reads them back when it closes levels. The flags in e track which
 * inline span, font, paragraph and li tags are still open, and these methods reset them as they
 * close those tags. A failed write usually ends a method with false and leaves the tags already
 * written in place. When bit 32 of e.HtsFlags3 is set, list and item output goes to the NoCounters
 * variants instead.
 */
using System;
using System.Drawing;
using Microsoft.Win32;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	internal partial class COut : COp
	{
		internal bool TerminatePara(hc.ClsHtmlOut html)
		{
			// An empty paragraph gets a non-breaking space so the browser does not collapse the p
			// element to zero height. Div paragraphs are left empty.
			if (html.ParaIsEmpty && !e.DivForPara && !this.WriteHtmlText(html, "&nbsp;")) return false;

			// Inline font tags are closed before the block end tag so the tags nest properly.
			this.CloseFontStyles(html, false);
			this.WriteHtmlTag(html, e.DivForPara ? "div" : "p", false, true);
			this.CloseDevWrapper(html);
			// Resets the shared paragraph state so the next paragraph starts as a p, not opened
			// and empty.
			e.DivForPara = false;
			e.ParaOpened = false;
			html.ParaIsEmpty = true;
			return true;
		}

		internal bool CloseDevWrapper(hc.ClsHtmlOut html)
		{
			// The wrapper flag makes this idempotent: a second call writes nothing and still
			// returns true.
			if (html.HasDevWrapper)
			{
				this.WriteHtmlTag(html, "div", false, true);
				html.HasDevWrapper = false;
			}
			return true;
		}

		internal bool WriteHtmlAnchor(hc.ClsHtmlOut html, int StartLine, int StartCol)
		{
			int LineLen = 0;
			int EndLine, EndCol;
			string LineText;
			string TempStr = "";
			int[] LineParams = null;
			int nLine, StartPos, EndPos;
			bool NeedHrefTag, NeedHtml;

			// Finds the run of style 64 from the given position, updating StartLine and StartCol
			// by reference. The returned length is not used, since LineLen is reassigned per line
			// below.
			if (!tern.TerLocateStyle(64, ref StartLine, ref StartCol, ref LineLen)) return false;
			EndLine = StartLine;
			EndCol = StartCol;
			// EndLine and EndCol start at the run's start and are moved to where the style ends.
			// Failure aborts before any anchor text is written.
			if (!tern.TerLocateStyleChar(64, false, ref EndLine, ref EndCol, true)) return false;
			if (!this.OpenHtmlTag(html, "a")) return false;
			// The leading space separates the tag name from the attribute text that follows.
			if (!WriteHtmlText(html, " ")) return false;
			NeedHrefTag = NeedHtml = false;
			for (nLine = StartLine; nLine <= EndLine; nLine++)
			{
				LineLen = tern.TerGetLine(nLine, out LineText, out LineParams);
				// Only the first line starts at StartCol and only the last stops at EndCol. Middle
				// lines are copied whole.
				StartPos = (nLine == StartLine ? StartCol : 0);
				EndPos = (nLine == EndLine ? EndCol : LineLen);
				LineText = LineText.Substring(0, EndPos);
				// The href test runs only on the first line and is case-insensitive because the
				// text is upper-cased first, so "page.Html" and "HREF=" in any case both match.
				if (nLine == StartLine)
				{
					TempStr = LineText.Substring(StartPos);
					TempStr = TempStr.ToUpper();
					if (TempStr.IndexOf(".HTM") >= 0) NeedHtml = true;

					// When the run is only a target name, the href attribute and its opening quote
					// are written here and closed after the loop. For example, the run "intro"
					// becomes href="intro.htm", while "intro.html" stays href="intro.html".
					if (TempStr.IndexOf("HREF=") < 0)
					{
						TempStr = "href=";
						TempStr = TempStr + (char)34;
						if (!WriteHtmlText(html, TempStr)) return false;
						NeedHrefTag = true;
					}
				}
				if (!WriteHtmlText(html, LineText.Substring(StartPos))) return false;
			}
			if (NeedHrefTag)
			{
				// The .htm extension is appended only when the first line had no ".HTM". Either
				// way a closing quote (char 34) ends the attribute.
				if (!NeedHtml)
					TempStr = ".htm";
				else
					TempStr = "";
				TempStr = TempStr + (char)34;
				if (!this.WriteHtmlText(html, TempStr)) return false;
			}
			if (!this.CloseHtmlTag(html, false)) return false;

			return true;
		}

		internal bool BeginHtmlList(hc.ClsHtmlOut html, int PrevListType, int CurListType, int PrevListLevel, int CurListLevel,
			string[] ListTypeStack, out bool NewList, int LineNo, int PrevListId, int CurListId, int PrevListOrId, int CurListOrId,
			ref tc.StrTerField CurFld)
		{
			int i, StartVal, LineFlags, ParaFlow, Type, Dummy;
			int iOrder, iStart, NextLine, NextListId, NextLevel;
			int BulletChar, iMod3;
			string TypeStr;
			string[] List = { "", "ol", "ul", "menu", "dir", "dl" };
			bool lUseOrder, Skip;
			bool lWithParaStart, lWithParaEnd;
			string sBuf, BulletText;

			StartVal = 1;
			Type = 0;
			Dummy = 0;
			TypeStr = null;
			lUseOrder = false;
			Skip = false;

			// With bit 32 of HtsFlags3 set, the variant that opens intermediate li tags itself and
			// emits no marker styles is used instead.
			if (True(e.HtsFlags3 & 32))
			{
				return this.BeginHtmlListNoCounters(html, PrevListType, CurListType, PrevListLevel, CurListLevel, ListTypeStack,
					out NewList, LineNo, PrevListId, CurListId, PrevListOrId, CurListOrId, ref CurFld);
			}
			// Start a new list

			NewList = false;
			// Pending line text is written out first so the list tags land after it in the output.
			this.FlushHtmlLine(html);
			LineFlags = tern.TerGetLineParam(CurFld.CurLine, 1);
			ParaFlow = tern.TerGetParaParam(CurFld.CurLine, false, 1);

			// Switching to or from type 5 (dl in List) resets the previous level to 0. A level-0
			// switch then takes the equal-level branch, and a deeper target takes the nesting
			// branch.
			if ((PrevListType == 5 || CurListType == 5) &&
				(PrevListType != CurListType)) PrevListLevel = 0;
			// List maps CurListType 1 to 5 onto tag names, so CurListType must be between 0 and 5
			// or this index throws.
			if (strcmpi(List[CurListType], "ol") == 0)
			{
				if (True(tern.TerGetBulletInfo(0, LineNo, ref Skip, ref StartVal, ref Dummy, ref Type, ref Dummy)))
				{
					if (Type == 1) TypeStr = "A";
					else if (Type == 2) TypeStr = "a";
					else if (Type == 3) TypeStr = "I";
					else if (Type == 4) TypeStr = "i";
					// A line's own order value wins only when it is at least the bullet start. For
					// example, StartVal 1 and iOrder 5 give 5, while iOrder 0 keeps 1.
					iOrder = tern.TerGetLineParam(LineNo, 4);
					if (iOrder != 9999 && iOrder >= StartVal)
						StartVal = iOrder;

					if (True(e.HtsFlags & 33554432) && StartVal < 0)
						StartVal = 1;

					// Explicit ordering is needed only when the list deviates from plain decimal
					// numbering starting at 1, or when the line or paragraph flags below request
					// it.
					if (TypeStr != null || StartVal != 1) lUseOrder = true;
				}
				if (!lUseOrder)
				{
					if (True(LineFlags & 1536) || True(CurFld.ParaFlags & 192))
						lUseOrder = true;
				}
			}
			lWithParaStart = lWithParaEnd = true;
			if (CurListLevel > PrevListLevel)
			{
				// Inline span, font and flow-span tags are closed and their flags cleared so the
				// new list element is not nested inside them.
				if (e.SpanTagOpen && !this.WriteHtmlTag(html, "span", false, true)) return false;
				e.SpanTagOpen = false;
				if (e.FontTagOpen && !this.WriteHtmlTag(html, "font", false, true)) return false;
				e.FontTagOpen = false;
				if (e.FlowSpanType != 0 && !this.WriteHtmlTag(html, "span", false, false)) return false;
				e.FlowSpanType = 0;
				// A previous non-list paragraph (no id, not ol or ul) counts as no open list, so
				// opening starts at level 0.
				if (PrevListId == 0 && PrevListType != 1 && PrevListType != 2)
					PrevListLevel = -1;

				// A previous ol or ul is torn down completely, closing any open li and then the
				// list tag from its deepest level to level 0. All levels up to CurListLevel are
				// then reopened below. For example, a ul at level 0 followed by a level-1 line
				// reopens ul at levels 0 and 1.
				if (PrevListLevel >= 0 && (PrevListType == 1 || PrevListType == 2))
				{
					for (i = PrevListLevel; i >= 0; i--)
					{
						if (e.LiOpen[i])
							this.WriteHtmlTag(html, "li", false, true);
						this.WriteHtmlTag(html, ListTypeStack[i], false, true);
					}
					PrevListLevel = -1;
					html.ListLeftIndent[0] = 0;
				}
				// Opening starts just above the deepest level still open, or at 0 when there was
				// no list.
				if (PrevListType == 0) i = 0; else i = PrevListLevel + 1;
				for (; i <= CurListLevel; i++)
				{
					if (lUseOrder || lWithParaStart || lWithParaEnd || CurListType == 2 || ParaFlow == 2)
					{
						if (strcmpi(List[CurListType], "ol") == 0)
							this.WriteListMarkerStyle(html, CurListType, CurListId, CurListOrId, CurListLevel, LineNo, CurFld);
						if (!this.OpenHtmlTag(html, List[CurListType])) return false;
						if (TypeStr != null && !WriteHtmlAttrib(html, "type", TypeStr)) return false;
						if (ParaFlow == 2 && !this.WriteHtmlAttrib(html, "dir", "rtl")) return false;

						// An intermediate level borrows its start number from the first following
						// list line at that level. The scan stops at the first line whose list id
						// is 0 or 9999, and a line value of 9999 falls back to StartVal. Otherwise
						// the line's value is used minus one, so a value of 3 gives start="2".
						iStart = StartVal;
						if (i < CurListLevel)
						{
							NextLine = LineNo + 1;
							while (true)
							{
								NextListId = tern.TerGetLineParam(NextLine, 9);
								if (NextListId == 0 || NextListId == 9999) break;
								NextLevel = tern.TerGetLineParam(NextLine, 10);
								if (NextLevel == i)
								{
									iStart = tern.TerGetLineParam(NextLine, 4);
									if (iStart == 9999) iStart = StartVal;
									else iStart--;
									if (True(e.HtsFlags & 33554432) && iStart < 0) iStart = 1;
									break;
								}
								NextLine++;
							}
							sBuf = iStart.ToString();
						}
						else sBuf = StartVal.ToString();
						// start is written only for values other than 0 and 1. A value of 0
						// instead turns the marker off through the style below.
						if (iStart != 0 && iStart != 1 && !this.WriteHtmlAttrib(html, "start", sBuf)) return false;

						sBuf = "";
						if (iStart == 0)
							sBuf += "list-style-type: none; ";
						// Margins are zeroed so the list adds no spacing of its own. Item indent
						// and spacing are written on each li by BeginHtmlLi.
						if (lWithParaStart || i < CurListLevel)
							sBuf += "margin-top: 0mm; ";
						if (lWithParaEnd)
							sBuf += "margin-bottom: 0mm; ";
						sBuf += "margin-left: 0mm; padding-left: 0pt;";
						BulletText = tern.TerGetLineParamStr(LineNo, 16);
						// A line with no bullet text shows no marker at all.
						if (BulletText == null || BulletText.Length == 0)
							sBuf += "list-style-type: none; ";
						else if (CurListType == 2)
						{
							BulletChar = tern.TerGetLineParam(LineNo, 15);
							// A bullet character of 9999 cycles by level: level 0 disc, 1 circle,
							// 2 square, 3 disc again, so level 4 gets circle. Three specific
							// character values map to circle or square, and any other value gets
							// disc.
							if (BulletChar == 9999)
							{
								iMod3 = i % 3;
								if (iMod3 == 0) sBuf += "list-style-type: disc; ";
								if (iMod3 == 1) sBuf += "list-style-type: circle; ";
								if (iMod3 == 2) sBuf += "list-style-type: square; ";
							}
							else if (BulletChar == 111) sBuf += "list-style-type: circle; ";
							else if (BulletChar == 61607) sBuf += "list-style-type: square; ";
							else if (BulletChar == 167) sBuf += "list-style-type: square; ";
							else sBuf += "list-style-type: disc; ";
						}
						else if (TypeStr != null)
						{
							if (TypeStr == "A") sBuf += "list-style-type: upper-alpha; ";
							else if (TypeStr == "a") sBuf += "list-style-type: lower-alpha; ";
							else if (TypeStr == "I") sBuf += "list-style-type: upper-roman; ";
							else if (TypeStr == "i") sBuf += "list-style-type: lower-roman; ";
						}
						this.WriteBorder(ref sBuf, LineFlags, CurFld);
						// Style attributes are written only when bit 262144 of HtsFlags is clear
						// and something was collected.
						if (False(e.HtsFlags & 262144) && sBuf.Length > 0 && !WriteHtmlAttrib(html, "style", sBuf)) return false;
						if (!this.CloseHtmlTag(html, true)) return false;
					}
					else
					{
						if (strcmpi(List[CurListType], "ol") == 0)
							this.WriteListMarkerStyle(html, CurListType, CurListId, CurListOrId, CurListLevel, LineNo, CurFld);
						if (!this.WriteHtmlTag(html, List[CurListType], true, true)) return false;
					}
					// Per-level state that EndHtmlList and the li writers read back. Level 0
					// starts with NOT_AVAIL as left indent, and deeper levels inherit the parent's
					// value until BeginHtmlLi records the paragraph indent.
					ListTypeStack[i] = List[CurListType];
					html.ListType[i] = CurListType;
					html.ListId[i] = CurListId;
					if (i == 0)
						html.ListLeftIndent[i] = NOT_AVAIL;
					else html.ListLeftIndent[i] = html.ListLeftIndent[i - 1];
					html.ListLiUsesFont[i] = false;
					// The stored numbering character is the first letter of the type (A, a, I, i)
					// or '1' for decimal.
					html.ListNumType[i] = TypeStr != null ? TypeStr[0] : '1';

					if (i < CurListLevel)
						this.BeginStepperLi(html, List[CurListType], LineNo, CurListId, CurListOrId, i, CurFld);
				}
				NewList = true;
			}
			else if ((CurListType != PrevListType || CurListId != PrevListId || CurListOrId != PrevListOrId) &&
				CurListLevel >= PrevListLevel)
			{
				// This branch runs only at the same level, because deeper levels took the branch
				// above. It pairs with EndHtmlList, which closes the previous list at that level
				// on the same type, id or OrId differences, so exactly one new list is opened
				// here.
				if (e.SpanTagOpen && !this.WriteHtmlTag(html, "span", false, true)) return false;
				e.SpanTagOpen = false;
				if (e.FontTagOpen && !this.WriteHtmlTag(html, "font", false, true)) return false;
				e.FontTagOpen = false;
				if (e.FlowSpanType != 0 && !this.WriteHtmlTag(html, "span", false, false)) return false;
				e.FlowSpanType = 0;
				if (lUseOrder || lWithParaStart || lWithParaEnd || ParaFlow == 2)
				{
					if (strcmpi(List[CurListType], "ol") == 0)
						this.WriteListMarkerStyle(html, CurListType, CurListId, CurListOrId, CurListLevel, LineNo, CurFld);
					if (!this.OpenHtmlTag(html, List[CurListType])) return false;
					if (lUseOrder)
					{
						if (True(TypeStr) && !WriteHtmlAttrib(html, "type", TypeStr)) return false;
						sBuf = StartVal.ToString();
						// Unlike the nested branch, type and start are written only when explicit
						// ordering was decided above, and start is skipped only for 1.
						if (StartVal != 1 && !WriteHtmlAttrib(html, "start", sBuf)) return false;
					}
					if (ParaFlow == 2 && !this.WriteHtmlAttrib(html, "dir", "rtl")) return false;

					sBuf = "";
					if (lWithParaStart)
						sBuf += "margin-top: 0mm; ";
					if (lWithParaEnd)
						sBuf += "margin-bottom: 0mm; ";
					sBuf += "margin-left: 0mm; padding-left: 0pt;";
					BulletText = tern.TerGetLineParamStr(LineNo, 16);
					// Here only an empty bullet text removes the marker. A null text falls through
					// to the bullet-character or numbering rules.
					if (BulletText != null && BulletText.Length == 0)
						sBuf += "list-style-type: none; ";
					else if (CurListType == 2)
					{
						BulletChar = tern.TerGetLineParam(LineNo, 15);
						if (BulletChar == 9999)
						{
							// The disc, circle, square cycle uses the current level, since only
							// one list is opened.
							iMod3 = CurListLevel % 3;
							if (iMod3 == 0) sBuf += "list-style-type: disc; ";
							if (iMod3 == 1) sBuf += "list-style-type: circle; ";
							if (iMod3 == 2) sBuf += "list-style-type: square; ";
						}
						else if (BulletChar == 111) sBuf += "list-style-type: circle; ";
						else if (BulletChar == 61607) sBuf += "list-style-type: square; ";
						else if (BulletChar == 167) sBuf += "list-style-type: square; ";
						else sBuf += "list-style-type: disc; ";
					}
					else if (lUseOrder && TypeStr != null)
					{
						if (TypeStr == "A") sBuf += "list-style-type: upper-alpha; ";
						else if (TypeStr == "a") sBuf += "list-style-type: lower-alpha; ";
						else if (TypeStr == "I") sBuf += "list-style-type: upper-roman; ";
						else if (TypeStr == "i") sBuf += "list-style-type: lower-roman; ";
					}
					this.WriteBorder(ref sBuf, LineFlags, CurFld);
					if (False(e.HtsFlags & 262144) && sBuf.Length > 0 && !WriteHtmlAttrib(html, "style", sBuf)) return false;
					if (!this.CloseHtmlTag(html, true)) return false;
				}
				else
				{
					if (strcmpi(List[CurListType], "ol") == 0)
						this.WriteListMarkerStyle(html, CurListType, CurListId, CurListOrId, CurListLevel, LineNo, CurFld);
					if (!this.WriteHtmlTag(html, List[CurListType], true, true)) return false;
				}
				ListTypeStack[CurListLevel] = List[CurListType];
				html.ListType[CurListLevel] = CurListType;
				html.ListId[CurListLevel] = CurListId;
				// The left indent is reset to NOT_AVAIL rather than inherited, because the new
				// list replaces a sibling list at this level.
				html.ListLeftIndent[CurListLevel] = NOT_AVAIL;
				html.ListLiUsesFont[CurListLevel] = false;
				html.ListNumType[CurListLevel] = TypeStr != null ? TypeStr[0] : '1';
				NewList = true;
			}
			// The stored level is updated even when neither branch opened anything, for example
			// when the level drops.
			html.ListLevel = CurListLevel;
			return true;
		}

		internal bool BeginHtmlListNoCounters(hc.ClsHtmlOut html, int PrevListType, int CurListType, int PrevListLevel, int CurListLevel,
			string[] ListTypeStack, out bool NewList, int LineNo, int PrevListId, int CurListId, int PrevListOrId, int CurListOrId,
			ref tc.StrTerField CurFld)
		{
			int i, StartVal, LineFlags, ParaFlow, Type, Dummy;
			int iOrder, iStart, NextLine, NextListId, NextLevel;
			int BulletChar, iMod3;
			string TypeStr;
			string[] List = { "", "ol", "ul", "menu", "dir", "dl" };
			bool lUseOrder, Skip;
			bool lWithParaStart, lWithParaEnd;
			string sBuf, BulletText;

			StartVal = 1;
			Type = 0;
			Dummy = 0;
			TypeStr = null;
			lUseOrder = false;
			Skip = false;
			// Start a new list

			NewList = false;
			this.FlushHtmlLine(html);
			LineFlags = tern.TerGetLineParam(CurFld.CurLine, 1);
			ParaFlow = tern.TerGetParaParam(CurFld.CurLine, false, 1);

			if ((PrevListType == 5 || CurListType == 5) &&
				(PrevListType != CurListType)) PrevListLevel = 0;
			if (strcmpi(List[CurListType], "ol") == 0)
			{
				if (True(tern.TerGetBulletInfo(0, LineNo, ref Skip, ref StartVal, ref Dummy, ref Type, ref Dummy)))
				{
					if (Type == 1) TypeStr = "A";
					else if (Type == 2) TypeStr = "a";
					else if (Type == 3) TypeStr = "I";
					else if (Type == 4) TypeStr = "i";
					iOrder = tern.TerGetLineParam(LineNo, 4);
					if (iOrder != 9999 && iOrder >= StartVal)
						StartVal = iOrder;

					if (True(e.HtsFlags & 33554432) && StartVal < 0)
						StartVal = 1;

					if (TypeStr != null || StartVal != 1) lUseOrder = true;
				}
				if (!lUseOrder)
				{
					if (True(LineFlags & 1536) || True(CurFld.ParaFlags & 192))
						lUseOrder = true;
				}
			}
			lWithParaStart = lWithParaEnd = true;
			if (CurListLevel > PrevListLevel)
			{
				if (e.SpanTagOpen && !this.WriteHtmlTag(html, "span", false, true)) return false;
				e.SpanTagOpen = false;
				if (e.FontTagOpen && !this.WriteHtmlTag(html, "font", false, true)) return false;
				e.FontTagOpen = false;
				if (e.FlowSpanType != 0 && !this.WriteHtmlTag(html, "span", false, false)) return false;
				e.FlowSpanType = 0;
				if (PrevListId == 0 && PrevListType != 1 && PrevListType != 2)
					PrevListLevel = -1;

				// Unlike the counters version, the open list stack is torn down only when the OrId
				// changes. Otherwise the deeper list is nested inside the still-open ones.
				if (PrevListLevel >= 0 &&
					CurListOrId != PrevListOrId && (PrevListType == 1 || PrevListType == 2))
				{
					for (i = PrevListLevel; i >= 0; i--)
					{
						if (e.LiOpen[i])
							this.WriteHtmlTag(html, "li", false, true);
						this.WriteHtmlTag(html, ListTypeStack[i], false, true);
					}
					PrevListLevel = -1;
					html.ListLeftIndent[0] = 0;
				}
				if (PrevListType == 0) i = 0; else i = PrevListLevel + 1;
				for (; i <= CurListLevel; i++)
				{
					// Same attribute and style rules as BeginHtmlList, but no marker styles are
					// written for ordered lists.
					if (lUseOrder || lWithParaStart || lWithParaEnd || CurListType == 2 || ParaFlow == 2)
					{
						if (!this.OpenHtmlTag(html, List[CurListType])) return false;
						if (TypeStr != null && !WriteHtmlAttrib(html, "type", TypeStr)) return false;
						if (ParaFlow == 2 && !this.WriteHtmlAttrib(html, "dir", "rtl")) return false;

						iStart = StartVal;
						if (i < CurListLevel)
						{
							NextLine = LineNo + 1;
							while (true)
							{
								NextListId = tern.TerGetLineParam(NextLine, 9);
								if (NextListId == 0 || NextListId == 9999) break;
								NextLevel = tern.TerGetLineParam(NextLine, 10);
								if (NextLevel == i)
								{
									iStart = tern.TerGetLineParam(NextLine, 4);
									if (iStart == 9999) iStart = StartVal;
									else iStart--;
									if (True(e.HtsFlags & 33554432) && iStart < 0) iStart = 1;
									break;
								}
								NextLine++;
							}
							sBuf = iStart.ToString();
						}
						else sBuf = StartVal.ToString();
						if (iStart != 0 && iStart != 1 && !this.WriteHtmlAttrib(html, "start", sBuf)) return false;

						sBuf = "";
						if (iStart == 0)
							sBuf += "list-style-type: none; ";
						if (lWithParaStart || i < CurListLevel)
							sBuf += "margin-top: 0mm; ";
						if (lWithParaEnd)
							sBuf += "margin-bottom: 0mm; ";
						sBuf += "margin-left: 0mm; padding-left: 0pt;";
						BulletText = tern.TerGetLineParamStr(LineNo, 16);
						if (BulletText == null || BulletText.Length == 0)
							sBuf += "list-style-type: none; ";
						else if (CurListType == 2)
						{
							BulletChar = tern.TerGetLineParam(LineNo, 15);
							if (BulletChar == 9999)
							{
								iMod3 = i % 3;
								if (iMod3 == 0) sBuf += "list-style-type: disc; ";
								if (iMod3 == 1) sBuf += "list-style-type: circle; ";
								if (iMod3 == 2) sBuf += "list-style-type: square; ";
							}
							else if (BulletChar == 111) sBuf += "list-style-type: circle; ";
							else if (BulletChar == 61607) sBuf += "list-style-type: square; ";
							else if (BulletChar == 167) sBuf += "list-style-type: square; ";
							else sBuf += "list-style-type: disc; ";
						}
						else if (TypeStr != null)
						{
							if (TypeStr == "A") sBuf += "list-style-type: upper-alpha; ";
							else if (TypeStr == "a") sBuf += "list-style-type: lower-alpha; ";
							else if (TypeStr == "I") sBuf += "list-style-type: upper-roman; ";
							else if (TypeStr == "i") sBuf += "list-style-type: lower-roman; ";
						}
						this.WriteBorder(ref sBuf, LineFlags, CurFld);
						if (False(e.HtsFlags & 262144) && sBuf.Length > 0 && !WriteHtmlAttrib(html, "style", sBuf)) return false;
						if (!this.CloseHtmlTag(html, true)) return false;
					}
					else if (!this.WriteHtmlTag(html, List[CurListType], true, true)) return false;
					ListTypeStack[i] = List[CurListType];
					html.ListType[i] = CurListType;
					html.ListId[i] = CurListId;
					if (i == 0)
						html.ListLeftIndent[i] = NOT_AVAIL;
					else html.ListLeftIndent[i] = html.ListLeftIndent[i - 1];
					html.ListLiUsesFont[i] = false;
					html.ListNumType[i] = TypeStr != null ? TypeStr[0] : '1';

					// Counters are off and item indent: Open <li> here, not below.
					if (i < CurListLevel)
					{
						if (!this.OpenHtmlTag(html, "li")) return false;
						if (False(e.HtsFlags & 262144) &&
							!this.WriteHtmlAttrib(html, "style", "list-style-type: none;")) return false;
						if (!this.CloseHtmlTag(html, true)) return false;
						// LiOpen marks the placeholder item so EndHtmlList and the deeper-level
						// teardown close it later.
						e.LiOpen[i] = true;
					}
				}
				NewList = true;
			}
			else if ((CurListType != PrevListType || CurListId != PrevListId || CurListOrId != PrevListOrId) &&
				CurListLevel >= PrevListLevel)
			{
				// Equal-level list change, handled exactly as in BeginHtmlList apart from the
				// missing marker styles.
				if (e.SpanTagOpen && !this.WriteHtmlTag(html, "span", false, true)) return false;
				e.SpanTagOpen = false;
				if (e.FontTagOpen && !this.WriteHtmlTag(html, "font", false, true)) return false;
				e.FontTagOpen = false;
				if (e.FlowSpanType != 0 && !this.WriteHtmlTag(html, "span", false, false)) return false;
				e.FlowSpanType = 0;
				if (lUseOrder || lWithParaStart || lWithParaEnd || ParaFlow == 2)
				{
					if (!this.OpenHtmlTag(html, List[CurListType])) return false;
					if (lUseOrder)
					{
						if (True(TypeStr) && !WriteHtmlAttrib(html, "type", TypeStr)) return false;
						sBuf = StartVal.ToString();
						if (StartVal != 1 && !WriteHtmlAttrib(html, "start", sBuf)) return false;
					}
					if (ParaFlow == 2 && !this.WriteHtmlAttrib(html, "dir", "rtl")) return false;

					sBuf = "";
					if (lWithParaStart)
						sBuf += "margin-top: 0mm; ";
					if (lWithParaEnd)
						sBuf += "margin-bottom: 0mm; ";
					sBuf += "margin-left: 0mm; padding-left: 0pt;";
					BulletText = tern.TerGetLineParamStr(LineNo, 16);
					if (BulletText != null && BulletText.Length == 0)
						sBuf += "list-style-type: none; ";
					else if (CurListType == 2)
					{
						BulletChar = tern.TerGetLineParam(LineNo, 15);
						if (BulletChar == 9999)
						{
							iMod3 = CurListLevel % 3;
							if (iMod3 == 0) sBuf += "list-style-type: disc; ";
							if (iMod3 == 1) sBuf += "list-style-type: circle; ";
							if (iMod3 == 2) sBuf += "list-style-type: square; ";
						}
						else if (BulletChar == 111) sBuf += "list-style-type: circle; ";
						else if (BulletChar == 61607) sBuf += "list-style-type: square; ";
						else if (BulletChar == 167) sBuf += "list-style-type: square; ";
						else sBuf += "list-style-type: disc; ";
					}
					else if (lUseOrder && TypeStr != null)
					{
						if (TypeStr == "A") sBuf += "list-style-type: upper-alpha; ";
						else if (TypeStr == "a") sBuf += "list-style-type: lower-alpha; ";
						else if (TypeStr == "I") sBuf += "list-style-type: upper-roman; ";
						else if (TypeStr == "i") sBuf += "list-style-type: lower-roman; ";
					}
					this.WriteBorder(ref sBuf, LineFlags, CurFld);
					if (False(e.HtsFlags & 262144) && sBuf.Length > 0 && !WriteHtmlAttrib(html, "style", sBuf)) return false;
					if (!this.CloseHtmlTag(html, true)) return false;
				}
				else if (!this.WriteHtmlTag(html, List[CurListType], true, true)) return false;
				ListTypeStack[CurListLevel] = List[CurListType];
				html.ListType[CurListLevel] = CurListType;
				html.ListId[CurListLevel] = CurListId;
				html.ListLeftIndent[CurListLevel] = NOT_AVAIL;
				html.ListLiUsesFont[CurListLevel] = false;
				html.ListNumType[CurListLevel] = TypeStr != null ? TypeStr[0] : '1';
				NewList = true;
			}
			html.ListLevel = CurListLevel;
			return true;
		}

		internal bool EndHtmlList(hc.ClsHtmlOut html, int PrevListType, int CurListType, int PrevListLevel,
			int CurListLevel, string[] ListTypeStack, int PrevListId, int CurListId, int PrevListOrId, int CurListOrId)
		{
			int i;

			// Pending line text is written before any end tags so it stays inside the list being
			// closed.
			this.FlushHtmlLine(html);
			// Mirrors the type-5 rule in BeginHtmlList, here by forcing the target level to 0.
			if ((PrevListType == 5 || CurListType == 5) &&
				(PrevListType != CurListType)) CurListLevel = 0;
			if (CurListLevel < PrevListLevel)
			{
				// Closes every level deeper than the target, innermost first: the font flag is
				// cleared, an open li is ended, then the list tag is closed. From level 2 down to
				// 0, levels 2 and 1 are closed and i ends at 0.
				for (i = PrevListLevel; i > CurListLevel; i--)
				{
					html.ListLiUsesFont[i] = false;
					if (e.LiOpen[i] && !this.EndHtmlLi(html, i)) return false;
					if (!this.WriteHtmlTag(html, ListTypeStack[i], false, true)) return false;
				}
				PrevListLevel = i;
				// The comparison below is made against the list still open at the target level,
				// read back from the per-level state.
				PrevListType = html.ListType[i];
				PrevListId = html.ListId[i];
			}
			// At the remaining level, a change of type, id or OrId closes that list too, so
			// BeginHtmlList can open the replacement at the same level.
			if ((CurListType != PrevListType || CurListId != PrevListId || PrevListOrId != CurListOrId) &&
				CurListLevel <= PrevListLevel)
			{
				html.ListLiUsesFont[PrevListLevel] = false;
				if (e.LiOpen[PrevListLevel] && !this.EndHtmlLi(html, PrevListLevel)) return false;
				if (!this.WriteHtmlTag(html, ListTypeStack[PrevListLevel], false, true)) return false;
			}
			html.ListLevel = CurListLevel;
			return true;
		}

		internal string ColorToString(System.Drawing.Color CurColor, out string pString)
		{
			int B, G, R;
			int Value;
			string TempStr;

			// The three bytes of the colour reference are read from bits 16 to 23, 8 to 15 and 0
			// to 7, then reassembled in reverse byte order. A reference of 0x00123456 thus yields
			// "#563412".
			R = (ToColorRef(CurColor) & 0x00FF0000) >> 16;
			G = (ToColorRef(CurColor) & 0x0000FF00) >> 8;
			B = (ToColorRef(CurColor) & 0x000000FF);

			Value = (B << 16) + (G << 8) + R;
			// "x6" pads to six lower-case hex digits, so small values keep their leading zeros,
			// for example "#0000ff".
			TempStr = Value.ToString("x6");
			TempStr = "#" + TempStr;

			pString = TempStr;
			return pString;
		}

		internal bool BeginHtmlLi(hc.ClsHtmlOut html, int line, int ListLevel, ref tc.StrTerField pCurFld)
		{
			int FontId, TextIndent;
			System.Drawing.Color Color = tc.CLR_BLACK;
			int AttrVals = 0;
			string Buffer1;
			string TempStr2 = "";
			int iPointSize = 0;
			int ParaSpaceBefore = 0;
			int ParaSpaceAfter = 0;
			int Inc;
			int HangingValue = 0;
			System.Drawing.Color BkColor;
			string TempStr;
			string CssID = "";
			bool OldListLiUsesFont = false;
			int START_INDENT_PERCENTAGE = 100;
			int LeftIndent = 0;
			int LineHeight, LineFlags;
			int FixedLineSpace = 0;

			// With bit 32 of HtsFlags3 set, item output goes to the variant used by the
			// no-counters lists.
			if (True(e.HtsFlags3 & 32))
				return this.BeginHtmlLiNoCounters(html, line, ListLevel, ref pCurFld);

			// A font id of 9999 skips the font lookup and leaves the size at 0, the name empty and
			// the colour black.
			FontId = tern.TerGetLineParam(line, 5);

			if (FontId != 9999)
			{
				tern.GetFontInfo2(FontId, ref TempStr2, ref iPointSize, ref AttrVals);
				// The text colour is fetched only when none of the bits in 16576 are set in the
				// attributes. Otherwise black is kept.
				if (!True(AttrVals & 16576))
				{
					tern.TerGetTextColor(FontId, out Color, out BkColor);
				}
			}

			// The marker width comes from line parameter 20, or from the point size when that is
			// 9999, plus 120 in either case.
			if ((TextIndent = tern.TerGetLineParam(line, 20)) == 9999) TextIndent = iPointSize;
			TextIndent += 120;

			// LeftIndent becomes left plus first indent plus marker width, and the hanging part is
			// the negated first indent minus the marker width. Example: left 720, first -360 and
			// marker 360 give LeftIndent 720 and hanging 0. The minimum rule below then makes them
			// 660 and 60, written as margin-left 33pt and padding-left 3pt.
			LeftIndent = pCurFld.ParaLeftIndent;
			LeftIndent -= -pCurFld.ParaFirstIndent;
			HangingValue = -pCurFld.ParaFirstIndent - TextIndent;

			LeftIndent += TextIndent;

			// A negative left-plus-first sum would put the marker left of zero. The indent is
			// lifted to the marker width and the hanging part shrinks by the same amount.
			if (LeftIndent < TextIndent)
			{
				Inc = TextIndent - LeftIndent;
				LeftIndent = TextIndent;
				HangingValue -= Inc;
			}
			if (pCurFld.ParaFirstIndent <= 0)
			{
				if (HangingValue < 60)		// This is to set a minimum on the indent so that
				{							//   it doesn't fall way to the left.
					Inc = 60 - HangingValue;
					LeftIndent -= Inc;
					HangingValue = 60;
					if (LeftIndent < TextIndent) LeftIndent = TextIndent;
				}
			}
			else
			{
				// A positive first indent can yield a negative hanging value, which is clamped to
				// 0 because padding cannot be negative.
				if (HangingValue < 0) HangingValue = 0;
			}
			html.ListLeftIndent[ListLevel] = pCurFld.ParaLeftIndent;

			// When the parent level's li wrote font styles, every font property is written
			// explicitly here, normal values included, so this item does not inherit the parent's
			// settings.
			OldListLiUsesFont = (ListLevel > 0 ? html.ListLiUsesFont[ListLevel - 1] : false);
			html.ListLiUsesFont[ListLevel] = false;

			if (!this.OpenHtmlTag(html, "li")) return false;

			if (html.ListType[ListLevel] == 1)
				WriteHtmlLiCssId(html, line, out CssID);
			else CssID = "";

			Buffer1 = "";
			Buffer1 += CssID;
			if (!True(e.HtsFlags & 524288))
			{
				// MulDiv by 72/1440 divides by 20, so an indent of 720 is written as 36pt.
				Buffer1 += "margin-left: " + MulDiv(LeftIndent, 72, 1440) + "pt; ";
				Buffer1 += "margin-right: " + MulDiv(pCurFld.ParaRightIndent, 72, 1440) + "pt; ";
				Buffer1 += "padding-left: " + MulDiv(HangingValue, 72, 1440) + "pt; ";
				Buffer1 += "text-indent: " + MulDiv((0), 72, 1440) + "pt; ";
				Buffer1 += "sslist-text-width: " + MulDiv(TextIndent, 72, 1440) + "pt; ";
			}
			if (False(e.HtsFlags & 131072) && False(e.HtsFlags & 4096) && TempStr2 != "")
			{
				// Symbol and Wingdings are never written as the item's font family.
				if (strcmpi(TempStr2, "Symbol") != 0 &&
					strcmpi(TempStr2, "Wingdings") != 0)
				{
					Buffer1 += "font-family: " + TempStr2 + ";  ";
					html.ListLiUsesFont[ListLevel] = true;
				}
			}
			// The size is skipped only when it is 240 (12pt), matches the base font size and the
			// parent wrote no font. For example, 230 is written as 11.5pt.
			if (iPointSize != 0 && ((iPointSize / 20) != e.HtsFont[0].PointSize || OldListLiUsesFont || iPointSize != 240))
			{
				Buffer1 += "font-size: " + FloatToStr(iPointSize / 20f, 1) + "pt;  ";
				html.ListLiUsesFont[ListLevel] = true;
			}
			if (True(AttrVals & 2) || OldListLiUsesFont)
			{
				Buffer1 += True(AttrVals & 2) ? "font-weight: bold;  " : "font-weight: normal;  ";
				html.ListLiUsesFont[ListLevel] = true;
			}
			if (True(AttrVals & 4) || OldListLiUsesFont)
			{
				Buffer1 += True(AttrVals & 4) ? "font-style: italic;  " : "font-style: normal;  ";
				html.ListLiUsesFont[ListLevel] = true;
			}
			if (True(AttrVals & 1) || OldListLiUsesFont)
			{
				Buffer1 += True(AttrVals & 1) ? "font-decoration: underline;  " : "font-decoration: normal;  ";
				html.ListLiUsesFont[ListLevel] = true;
			}
			// Colour is written when it is not black, or to override an inherited parent colour
			// with the value fetched above.
			if (!IsSameColor(Color, tc.CLR_BLACK) || OldListLiUsesFont)
			{
				// Color is NOT Black
				ColorToString(Color, out TempStr);
				Buffer1 += "color: " + TempStr + ";  ";
				html.ListLiUsesFont[ListLevel] = true;
			}

			// A line-height percentage other than 100 is written as is. A result of -999999 counts
			// as 100, so the computed height below is used.
			if ((START_INDENT_PERCENTAGE = tern.TerGetParaParam(line, false, 7)) == -999999)
				START_INDENT_PERCENTAGE = 100;
			if (START_INDENT_PERCENTAGE != 100)
			{
				Buffer1 += "line-height: " + START_INDENT_PERCENTAGE + "%; ";
			}
			else
			{
				LineHeight = tern.TerGetLineParam(line, 14);
				LineFlags = tern.TerGetLineParam(line, 1);
				ParaSpaceAfter = tern.TerLineSpaceAfter(line);
				if ((ParaSpaceBefore = tern.TerGetParaParam(line, false, 4)) == -999999)
					ParaSpaceBefore = 0;
				// The space before is subtracted from the line height. The space after is
				// subtracted too when bit 1 of the line flags is set. Integer division by 20 then
				// gives points, so 300 becomes 15pt.
				LineHeight -= ParaSpaceBefore;
				if (True(LineFlags & 1))
					LineHeight -= ParaSpaceAfter;
				if (LineHeight > 0)
				{
					if ((FixedLineSpace = tern.TerGetParaParam(line, false, 6)) == -999999)
						FixedLineSpace = 0;
					// line-height is written only for fixed spacing, while min-height is written
					// for any positive height.
					if (FixedLineSpace != 0)
						Buffer1 += "line-height: " + (LineHeight / 20) + "pt; ";
					Buffer1 += "min-height: " + (LineHeight / 20) + "pt; ";
				}
			}
			// The else branch also runs after a successful style write, so the tag is closed
			// unless that write failed.
			if (False(e.HtsFlags & 262144) && Buffer1.Length > 0 && !WriteHtmlAttrib(html, "style", Buffer1)) return false;
			else if (!CloseHtmlTag(html, false)) return false;

			// Reset for every item, then set when a spacing div is opened inside this li.
			html.ListLiUsesDiv[ListLevel] = false;

			// If we have space after the paragraph, make a <div> tag to take care of it.
			if ((ParaSpaceBefore = tern.TerGetParaParam(line, false, 4)) == -999999)
				ParaSpaceBefore = 0;
			ParaSpaceAfter = tern.TerLineSpaceAfter(line);
			// Paragraph spacing is carried by a div inside the li, but only when there is space
			// after. Space before alone opens no div.
			if (ParaSpaceAfter > 0)
			{
				if (!OpenHtmlTag(html, "div")) return false;

				Buffer1 = "margin-top: " + MulDiv(ParaSpaceBefore, 72, 1440) + "pt; ";
				Buffer1 += "margin-bottom: " + MulDiv(ParaSpaceAfter, 72, 1440) + "pt; ";
				if (False(e.HtsFlags & 262144) && Buffer1.Length > 0 && !WriteHtmlAttrib(html, "style", Buffer1)) return false;
				if (!CloseHtmlTag(html, false)) return false;
				html.ListLiUsesDiv[ListLevel] = true;
			}
			return true;
		}
	}
}
