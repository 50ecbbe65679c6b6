/*
 * Translates one HTML token into editor state and output. For a tag, ProcessHtmlControl matches
 * its name and, for its begin or end, updates the per-level formatting records in group, the
 * parser state in html and document-wide settings on e. It also calls into tern to build tables,
 * lists, rules, forms, image maps and margins. Text is gathered in html.OutBuf and pushed out
 * through SendHtmlText before structural changes. Handled tags leave through SkipRest1, which may
 * restore the group level inside a div group. Plain words go to the script or style buffers or are
 * appended to OutBuf.
 */
using System;
using System.IO;
using CalvoTia.TE;
using hc = CalvoTia.HT.hc;

namespace CalvoTia.HT
{
    using tcc = CalvoTia.TE.tc;
    using tern = CalvoTia.TE.Tern;

    internal partial class CIn : COp
    {
        // returns
        // TERRPT_ABORT: 1,
        // TERRPT_ERROR: 2,
        internal int ProcessHtmlControl(hc.ClsHtml html, hc.ClsHtmlGroup[] group, hc.StrStackFont[] StackFont)
        {
            // Filled by GetTerFields only in the hr width branch, where the width of its
            // TerWinRect is read.
            tcc.StrTerField tfld = default(tcc.StrTerField);
            // unused receives out and ref results of GetFinalIndent and ExtractHtmlIndent that are
            // not needed here. pct, declared next, is the flag SizeToTwips sets for a percentage;
            // margin-left and margin-bottom read it back to scale the value against html.WinWidth.
            int i, l, StartLevel, StartDivGroup, unused = 0;
            bool pct = false;

            int outer, TagId, LangCode, PictId, BufLen, start, len;
            string tags, attr, BkPictFile, StyleAttr, alt, href, target, PictFile, BkStr, BorderStr;
            string SaveWord, SaveCtrlWord, marker, ListName;
            bool DoStyle, found, CharSetFound, UseSheet, IsTempFile, PageBreak;
            int LeftMargin, RightMargin, TopMargin, BotMargin, HdrMargin, FtrMargin;
            int AreaLeft, AreaTop, AreaRight, AreaBottom;
            char[] buf;
            hc.ClsHtmlTable OuterTable, table;
            bool NoBorder, HasSpacing, HasBorder, BorderSet, ColorLater, WidthFound, ColorFound;
            int ListGroup, SavePropUsed, border, MaxWidth, PageWidth, PageHeight, TextWidth, RelWidth, BorderWidth, SideWidth;
            System.Drawing.Color BorderColor, CellColor, RuleColor;
            int indent, height, margin;
            bool WordWrap, HtmlRule;
            int RuleHeight, RuleType, RuleAlign, RuleWidth, WinWidth, RuleId, CellId, RuleFlags, HdrLevel, delta;
            hc.ClsHtmlGroup grp, FontGroup;
            bool SaveTextFound, UseFace;
            int SaveStyle;
            hc.ClsForm form;
            hc.ClsField field;
            hc.ClsSelectItem item;
            int ListType, BulletChar, RightIndent, MarkerWidth, LevelIdx, CounterCount, SkipCount;
            bool NestedList, AddSpace, HasBullet, TypeSet;
            int NewCharSet, CurCharSet;
            bool CharSetChanged;
            char LastChar;

            // l is the working level and is re-read after branches that lower GroupLevel.
            // StartLevel keeps the entry level for the div correction at SkipRest1, and
            // StartDivGroup keeps the div group recorded on that level.
            l = StartLevel = html.GroupLevel;

            // if we are an arbitrary group (not group 0), then
            // save the div level

            StartDivGroup = group[l].DivGroup;

            // certain conditions broke the PrevDivEnded flag

            if (html.IsControlWord)
            {
                // PrevDivEnded survives only an end div tag; a begin tag, any other end tag or a
                // plain word clears it. For example, </div> keeps it, while <div> or </p> resets
                // it.
                if (html.GroupBegin)
                    html.PrevDivEnded = false;
                else if (strcmpi(html.CurWord, "div") != 0)
                    html.PrevDivEnded = false;
            }
            else html.PrevDivEnded = false;

            // Each tag branch below ends with a goto, so only one handler runs per call; a tag
            // that matches none of them reaches the unknown-tag handling at the end.
            if (html.IsControlWord)
            {
                // While a title is open, every tag other than title jumps straight to LoopDone, so
                // markup inside the title changes no state.
                if (html.InTitle)
                {
                    if (!OurCmp(html.CurWord, "title"))
                        goto LoopDone;
                }

                // p, br, ssprebr and div push the buffered words out before any of the state
                // changes below are applied to the level.
                if (
                       string.Compare(html.CurWord, "p", true) == 0
                    || string.Compare(html.CurWord, "br", true) == 0
                    || string.Compare(html.CurWord, "ssprebr", true) == 0
                    || string.Compare(html.CurWord, "div", true) == 0
                    )
                {
                    // The flush happens only inside head or body; a SendHtmlText failure returns 1
                    // through LoopErrExit.
                    if ((html.InBody || html.InHead) && !SendHtmlText(html))
                        goto LoopErrExit;
                }

                group[l].OrigPointSize = group[l].PointSize;

                // ControlWord remembers which tag opened this level; the anchor branch swaps it to
                // alink for one call and restores it.
                if (html.GroupBegin)
                    group[l].ControlWord = html.CurWord;

                // For table, div and hr at a nested level, the enclosing group decides whether an
                // owed paragraph must be closed first; GetOuterGroup is given l - 1, which is why
                // l > 0 is required.
                if (IsWordInList("table,div,hr", html.CurWord) && l > 0)
                {
                    outer = GetOuterGroup(html, l - 1);
                    if (html.GroupBegin)
                    {
                        // ParaAftObject set without TextAftObject means a paragraph was owed after
                        // an object and no text followed. ParaEnded is forced false so
                        // TerminatePrevLine has a line to end, then both flags are cleared. End
                        // tags just clear both flags.
                        if (group[outer].ParaAftObject && !group[outer].TextAftObject)
                        {
                            html.ParaEnded = false;
                            if (!TerminatePrevLine(html, false))
                                goto LoopErrExit;
                            group[outer].TextAftObject = group[outer].ParaAftObject = false;
                        }
                    }
                    else group[outer].ParaAftObject = group[outer].TextAftObject = false;
                }

                if (html.GroupBegin)
                {
                    // List tags and em are left out here: the list branches call SetStyleInfo
                    // themselves after terminating the previous line, and em goes through
                    // SetCharStyle3.
                    tags = "ol,ul,li,menu,dl,dir,em";
                    DoStyle = !IsWordInList(tags, html.CurWord);
                    if (DoStyle)
                    {
                        // SetStyleInfo runs before GetHtmlCounters, the same order the li branch
                        // uses.
                        SetStyleInfo(html, l);
                        GetHtmlCounters(html);
                    }
                }

                // A begin head tag sets InHead and clears InBody; an end tag does the reverse.
                // OutBuf is emptied both times, so text gathered in the head never reaches the
                // document.
                if (OurCmp(html.CurWord, "head"))
                {
                    html.InBody = html.GroupEnd;
                    html.InHead = html.GroupBegin;
                    // Emptying OutBuf together with OutBufLen keeps the two in step; the word loop
                    // relies on OutBufLen to find the last character.
                    html.OutBuf = "";
                    html.OutBufLen = 0;
                    goto SkipRest1;
                }

                // title is acted on only inside head. The begin tag clears OutBuf and sets
                // InTitle; words then collect in OutBuf until the end tag, where that buffer
                // becomes the document title.
                if (OurCmp(html.CurWord, "title"))
                {
                    if (html.InHead)
                    {
                        if (html.GroupEnd)
                        {
                            // Only the top-level instance, where e equals e.TopHtn, raises
                            // FireFileTitle; DocTitle is set at every level.
                            if (ReferenceEquals(e, e.TopHtn))
                                e.FireFileTitle(html.OutBuf);

                            e.DocTitle = html.OutBuf;

                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }

                        // Clearing the buffer after reading it keeps the title text out of the
                        // body output.
                        html.OutBuf = "";
                        html.OutBufLen = 0;
                        // InTitle follows GroupBegin and InBody follows GroupEnd, so </title>
                        // leaves InBody true while InHead is still set.
                        html.InTitle = html.GroupBegin;
                        if (html.GroupEnd)
                            html.InTitle = false;
                        html.InBody = html.GroupEnd;
                    }

                    // A title outside head falls through here without any change.
                    goto SkipRest1;
                }

                // The HREF value of base becomes e.LinkBase, is reported through FireDocBase and
                // is stored with TerSetRtfDocInfo under id 10.
                if (OurCmp(html.CurWord, "base") && html.GroupBegin)
                {
                    found = ExtractHtmlAttrib(html.CtrlArgs, "HREF", out e.TempString);
                    if (found)
                    {
                        e.FireDocBase(e.TempString);
                        e.LinkBase = e.TempString;
                        tern.TerSetRtfDocInfo(10, e.TempString);
                    }

                    // base has no end handling, so its level is given back at once; basefont,
                    // link, br, page, area, col, option and img follow the same pattern.
                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // basefont sets e.BaseFontSize, the base that a font size of "+n" or "-n" is added
                // to further down.
                if (OurCmp(html.CurWord, "basefont") && html.GroupBegin)
                {
                    ExtractHtmlAttrib(html.CtrlArgs, "size", out e.TempString);
                    e.BaseFontSize = ToInt(e.TempString);

                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // A DOCTYPE sets html.inherit, which makes a table keep the surrounding point
                // size, colors and expand instead of resetting them at its begin tag.
                if (OurCmp(html.CurWord, "!DOCTYPE") && html.GroupBegin)
                {
                    html.inherit = true;
                    html.HasDocType = true;
                    goto SkipRest1;
                }

                // The encoding is rewritten as charset=<value> so SetCharSet gets the same form as
                // a meta content string; encoding="utf-8" becomes "charset=utf-8".
                if (OurCmp(html.CurWord, "?xml") && html.GroupBegin)
                {	/* check for character set attribute */
                    if (ExtractHtmlAttrib(html.CtrlArgs, "encoding", out e.TempString))
                    {
                        attr = "charset=" + e.TempString;
                        SetCharSet(html, attr);
                        // Setting both NewCharSet and CurCharSet to the new document charset keeps
                        // the word loop from seeing a change and flushing.
                        html.NewCharSet = html.CurCharSet = e.DocWinCharSet;
                    }
                    goto SkipRest1;
                }

                // meta: an http-equiv or name attribute is saved with SaveTag under kind 1 or 2,
                // and its content is stored in TagTbl and handed to SetCharSet.
                if (OurCmp(html.CurWord, "meta") && html.GroupBegin)
                {
                    TagId = -1;
                    CharSetFound = false;

                    // check for character set attribute

                    if (ExtractHtmlAttrib(html.CtrlArgs, "http-equiv", out e.TempString))
                    {
                        // SaveTag returns the table index used below; TagId stays -1 when neither
                        // attribute is present, which skips the content step.
                        TagId = SaveTag(3, 1, e.TempString);
                    }
                    else if (ExtractHtmlAttrib(html.CtrlArgs, "name", out e.TempString))
                    {
                        TagId = SaveTag(3, 2, e.TempString);
                    }

                    // Once content is stored, CharSetFound is true whatever the content holds, so
                    // the separate charset attribute is then not read.
                    if (TagId >= 0 && ExtractHtmlAttrib(html.CtrlArgs, "content", out e.TempString))
                    {
                        e.TagTbl[TagId].data2 = e.TempString;
                        SetCharSet(html, e.TagTbl[TagId].data2);
                        html.NewCharSet = html.CurCharSet = e.DocWinCharSet;
                        CharSetFound = true;
                    }

                    if (!CharSetFound && ExtractHtmlAttrib(html.CtrlArgs, "charset", out e.TempString))
                    {
                        // For a bare charset attribute the whole CtrlArgs text is passed, which
                        // contains the charset=... pair.
                        SetCharSet(html, html.CtrlArgs);
                        html.NewCharSet = html.CurCharSet = e.DocWinCharSet;
                    }

                    // UserTagId and UserTagData together register a user tag through
                    // HtsSetUserTag; TagId is reused for the parsed id.
                    if (ExtractHtmlAttrib(html.CtrlArgs, "UserTagId", out e.TempString))
                    {
                        TagId = ToInt(e.TempString);

                        if (ExtractHtmlAttrib(html.CtrlArgs, "UserTagData", out e.TempString))
                        {
                            e.HtsSetUserTag(TagId, e.TempString);
                        }
                    }

                    goto SkipRest1;
                }

                // The html begin tag sets the base paragraph flow and default language on level l;
                // its end tag changes nothing but the jump.
                if (OurCmp(html.CurWord, "html"))
                {
                    if (html.GroupBegin)
                    {
                        // dir=rtl sets only ParaFlow to 2; dir=ltr sets both ParaFlow and CharFlow
                        // to 1; other values leave them. Without dir, a non-zero flow from the
                        // style rules is used.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "dir", out e.TempString))
                        {
                            if (strcmpi(e.TempString, "rtl") == 0)
                            {
                                group[l].ParaFlow = 2;
                            }
                            else if (strcmpi(e.TempString, "ltr") == 0)
                            {
                                group[l].ParaFlow = 1;
                                group[l].CharFlow = 1;
                            }

                            if (strcmpi(html.CurWord, "div") == 0)
                                group[l].DivRtl = group[l].ParaFlow;
                        }
                        else if (group[l].sty.flow != 0)
                        {
                            group[l].ParaFlow = group[l].sty.flow;

                            if (strcmpi(html.CurWord, "div") == 0)
                                group[l].DivRtl = group[l].ParaFlow;
                        }

                        // Flow 2 also ORs in ParaFlags bit 2, the bit this method sets for right
                        // alignment.
                        if (group[l].ParaFlow == 2)
                        {
                            group[l].ParaFlags |= 2;
                        }

                        // GetLangCode results of zero or less are ignored; a positive code becomes
                        // both the editor default language and the level's lang.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "lang", out e.TempString))
                        {
                            LangCode = GetLangCode(e.TempString);

                            if (LangCode > 0)
                            {
                                tern.TerSetDefLang(LangCode);
                                group[l].lang = LangCode;
                            }
                        }
                    }
                    goto SkipRest1;
                }

                // If body text is already open, the pending paragraph is closed and flushed; a
                // begin body tag then reads page background, text color, direction, fonts and
                // optional margins.
                if (OurCmp(html.CurWord, "body"))
                {
                    if (html.InBody)
                    {
                        // A ParaChar is appended when the paragraph is still open, and also when a
                        // paragraph field id is pending even though it ended.
                        if (!html.ParaEnded || group[l].ParaFID > 0)
                        {
                            html.OutBuf += e.ParaChar;
                            html.OutBufLen++;
                        }

                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        // With a field id left from the last output, ParaFID is cleared and one
                        // more ParaChar goes out through SendMarker.
                        if (html.LastFID > 0)
                        {
                            group[l].ParaFID = 0;

                            if (!SendMarker(html, e.ParaChar, true)) // send final para
                                goto LoopErrExit;
                        }
                    }

                    // Everything from here to the end of the block runs only for the begin tag.
                    if (html.GroupBegin)
                    {
                        // The BACKGROUND picture is inserted with InsertHtmlPict; only an id above
                        // zero is installed as page background and remembered in e.BkndPictFile.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "BACKGROUND", out BkPictFile))
                        {
                            e.FireBkPict();

                            PictId = InsertHtmlPict(BkPictFile, 0);
                            if (PictId > 0)
                            {
                                tern.TerSetBkPictId(PictId, 2, false);
                                e.BkndPictFile = BkPictFile;
                            }
                        }

                        // bgcolor on the tag wins over a style background (StyPropUsed bit 512).
                        // Either one sets e.BkColorSet, which the table branch later uses as a
                        // fallback cell color.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out e.TempString))
                        {
                            e.NewWinBkColor = ExtractColor(e.TempString);
                            e.BkColorSet = true;
                        }
                        else if (True(group[l].StyPropUsed & 512))
                        {
                            e.NewWinBkColor = group[l].StyBkColor;
                            e.BkColorSet = true;
                        }

                        if (e.BkColorSet)
                            tern.TerSetPageBkColor(e.NewWinBkColor);

                        // The text attribute wins over a style color (bit 256); the result becomes
                        // e.CurTextColor with TextColorSet.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "text", out e.TempString))
                        {
                            e.CurTextColor = ExtractColor(e.TempString);
                            e.TextColorSet = true;
                        }
                        else if (True(group[l].StyPropUsed & 256))
                        {
                            e.CurTextColor = group[l].StyColor;
                            e.TextColorSet = true;
                        }

                        // Same dir handling as for the html tag, applied to the body level.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "dir", out e.TempString))
                        {
                            if (strcmpi(e.TempString, "rtl") == 0)
                            {
                                group[l].ParaFlow = 2;
                            }
                            else if (strcmpi(e.TempString, "ltr") == 0)
                            {
                                group[l].ParaFlow = 1;
                                group[l].CharFlow = 1;
                            }

                            if (strcmpi(html.CurWord, "div") == 0)
                                group[l].DivRtl = group[l].ParaFlow;
                        }
                        else if (group[l].sty.flow != 0)
                        {
                            group[l].ParaFlow = group[l].sty.flow;

                            if (strcmpi(html.CurWord, "div") == 0)
                                group[l].DivRtl = group[l].ParaFlow;
                        }

                        if (group[l].ParaFlow == 2)
                        {
                            group[l].ParaFlags |= 2;
                        }

                        // After ReadFontStyles, the body's face, size, point size, style, colors
                        // and expand are written to every level below l, so the outer levels carry
                        // the same font settings.
                        ReadFontStyles(html);

                        for (i = 0; i < l; i++)
                        {
                            html.group[i].FontFace = html.group[l].FontFace;
                            html.group[i].FontSize = html.group[l].FontSize;
                            html.group[i].PointSize = html.group[l].PointSize;
                            html.group[i].style = html.group[l].style;
                            html.group[i].TextColor = html.group[l].TextColor;
                            html.group[i].TextBkColor = html.group[l].TextBkColor;
                            html.group[i].expand = html.group[l].expand;
                        }

                        // With HtsFlags2 bit 2, body margin and padding style values are added to
                        // the page margins.
                        if (True(e.HtsFlags2 & 2))
                        {
                            /* getmarginex() is correct here */

                            if (True(group[l].StyPropUsed & 3) || True(group[l].StyProp2Used & 768))
                            {
                                // Left adds LeftIndent (StyPropUsed 1) and PaddingLeft
                                // (StyProp2Used 256); right adds RightIndent (2) and PaddingRight
                                // (512). For example 1440 + 720 + 240 gives a left margin of 2400.
                                // Top and bottom are passed as -1.
                                tern.TerGetMarginEx(-2, out LeftMargin, out RightMargin, out TopMargin, out BotMargin, out HdrMargin, out FtrMargin);

                                if (True(group[l].StyPropUsed & 1))
                                    LeftMargin += group[l].sty.LeftIndent;
                                if (True(group[l].StyProp2Used & 256))
                                    LeftMargin += group[l].sty.PaddingLeft;

                                if (True(group[l].StyPropUsed & 2))
                                    RightMargin += group[l].sty.RightIndent;
                                if (True(group[l].StyProp2Used & 512))
                                    RightMargin += group[l].sty.PaddingRight;

                                tern.TerSetMargin(LeftMargin, RightMargin, -1, -1, false);
                            }
                        }

                        // From here words count as body text, and the state starts as if a
                        // paragraph had just ended.
                        html.InBody = true;
                        html.ParaEnded = true;
                    } // if group begin

                    // Only the end body tag lowers the level; the begin tag keeps its level.
                    if (html.GroupEnd && html.GroupLevel > 0)
                        html.GroupLevel--;
                    goto SkipRest1;
                } // if body

                // UsfList bit 16 is set for any script tag handled here. Flags bit 4 routes the
                // following words to BuildScript in the word part of this method, ahead of the
                // OutBuf path.
                if (OurCmp(html.CurWord, "script"))
                {
                    e.UsfList |= 16;

                    if (html.GroupBegin)
                    {
                        html.flags |= 4;
                        html.IgnoreText = true;
                        html.IgnoreScript = true;

                        // IgnoreScript is cleared only for LANGUAGE JavaScript or JScript; any
                        // other or missing language keeps the script ignored and sets e.ScriptLang
                        // to 0.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "LANGUAGE", out attr))
                        {
                            if (OurCmp(attr, "JavaScript") || OurCmp(attr, "JScript"))
                                html.IgnoreScript = false;
                        }

                        if (html.IgnoreScript)
                            e.ScriptLang = 0;
                    }
                    else
                    {
                        // The end tag clears bit 4, gives the level back and lets text through
                        // again.
                        hc.ResetUintFlag(ref html.flags, 4);

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        html.IgnoreText = false;
                    }
                    goto SkipRest1;
                }

                // Flags bit 8 sends the following words to BuildStyleBuf. media="print" adds bit
                // 16, and the end tag loads the collected style only without it, so print-only
                // style blocks are dropped.
                if (OurCmp(html.CurWord, "style"))
                {
                    if (html.GroupBegin)
                    {
                        html.flags |= 8;
                        html.IgnoreText = true;

                        if (ExtractHtmlAttrib(html.CtrlArgs, "media", out attr))
                        {
                            if (strcmpi(attr, "print") == 0)
                                html.flags |= 16;
                        }
                    }
                    else
                    {
                        if (False(html.flags & 16))
                            LoadStyle(html);

                        // 24 clears bits 8 and 16 in one call.
                        hc.ResetUintFlag(ref html.flags, 24);

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        html.IgnoreText = false;
                    }

                    goto SkipRest1;
                }

                // "<link rel=stylesheet href=common.css type=text/css>\n"

                if (OurCmp(html.CurWord, "link"))
                {
                    // Only a stylesheet link with href and without media="print" is loaded: the
                    // file is read into memory and fed to LoadStyle.
                    if (html.GroupBegin)
                    {
                        UseSheet = true;

                        if (ExtractHtmlAttrib(html.CtrlArgs, "media", out attr))
                        {
                            if (strcmpi(attr, "print") == 0)
                                UseSheet = false;
                        }

                        if (UseSheet && ExtractHtmlAttrib(html.CtrlArgs, "rel", out attr))
                        {
                            if (strcmpi(attr, "stylesheet") == 0)
                            {
                                if (ExtractHtmlAttrib(html.CtrlArgs, "href", out attr))
                                {
                                    BufLen = 0;
                                    buf = null;

                                    IsTempFile = false;

                                    if (attr.IndexOf("file://") == 0)
                                        attr = attr.Substring(7);

                                    // When LocatePicture reports IsTempFile, that file is deleted
                                    // right after TerFileToMem has read it; buf stays null if the
                                    // path was not located.
                                    if (LocatePicture(ref attr, out IsTempFile))
                                        buf = tern.TerFileToMem(attr, ref BufLen);

                                    if (IsTempFile)
                                        File.Delete(attr);

                                    if (buf != null)
                                    {
                                        // Newlines, carriage returns and tabs become spaces before
                                        // the text is placed in e.pStyleBuf, so LoadStyle parses
                                        // it as one line.
                                        for (i = 0; i < BufLen; i++)
                                        {
                                            if (buf[i] == '\n' || buf[i] == '\r' || buf[i] == '\t')
                                                buf[i] = ' ';
                                        }

                                        e.pStyleBuf = new string(buf, 0, BufLen);
                                        LoadStyle(html);
                                    }
                                }
                            }
                        }

                        // link has no end processing; its level is given back at the begin tag.
                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    } // if group begin

                    goto SkipRest1;
                } // if link

                // if we are neither in the header nor in the body, do nothing

                if (!html.InBody && !html.InHead)
                {
                    // Tags outside both head and body are ignored: a begin tag gives its level
                    // back and control leaves through LoopDone, bypassing the div correction.
                    if (html.GroupBegin && html.GroupLevel > 0)
                        html.GroupLevel--;
                    goto LoopDone;
                }

                // p, div and footer are handled by BeginHtmlDiv and EndHtmlDiv; the two checks are
                // independent of each other.
                if (OurCmp(html.CurWord, "p") || OurCmp(html.CurWord, "div") || OurCmp(html.CurWord, "footer"))
                {
                    if (html.GroupBegin)
                        BeginHtmlDiv(html, l);
                    if (html.GroupEnd)
                        EndHtmlDiv(html, l);

                    goto SkipRest1;
                }

                if ((OurCmp(html.CurWord, "br") || OurCmp(html.CurWord, "br/") || OurCmp(html.CurWord, "ssprebr")) && html.GroupBegin)
                {
                    PageBreak = false;

                    // The ParaFlags bits in 65776 are cleared first, the same reset the table,
                    // heading and list branches apply.
                    hc.ResetUintFlag(ref group[l].ParaFlags, 65776);

                    if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                    {
                        // page-break-before and page-break-after are treated alike: with the value
                        // always, the form feed is sent at the br's position.
                        if (ExtractSpanStyleAttrib(StyleAttr, "page-break-before", out e.TempString) || ExtractSpanStyleAttrib(StyleAttr, "page-break-after", out e.TempString))
                        {
                            if (string.Compare(e.TempString, "always", true) == 0)
                            {
                                if (!SendMarker(html, '\f', true))
                                    goto LoopErrExit;
                                PageBreak = true;
                            }
                        }
                    }

                    // A br carrying a clear attribute sends no marker at all.
                    if (!PageBreak && !ExtractHtmlAttrib(html.CtrlArgs, "clear", out e.TempString))
                    {
                        if (!SendMarker(html, '\u000F', true))
                            goto LoopErrExit;

                        // For ssprebr LineBreak is reset afterwards, so the DelLastBreak calls at
                        // table begin and cell end, which act only while LineBreak is set, leave
                        // this break in place.
                        if (OurCmp(html.CurWord, "ssprebr"))
                            html.LineBreak = false;
                    }

                    // br never gets an end tag here, so its level goes back immediately.
                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // A page begin tag outside tables sends a form feed; inside a table nothing is
                // emitted.
                if (OurCmp(html.CurWord, "page"))
                {
                    if (html.GroupBegin)
                    {
                        if (!html.InTable && !SendMarker(html, '\f', true))
                            goto LoopErrExit;

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // The map begin tag creates an image map from its name and keeps the id in MapId;
                // the end tag resets MapId to 0 so later area tags are skipped.
                if (OurCmp(html.CurWord, "map"))
                {
                    if (html.GroupBegin)
                    {
                        if (ExtractHtmlAttrib(html.CtrlArgs, "name", out e.TempString))
                        {
                            html.MapId = tern.TerCreateImageMap(e.TempString);
                        }
                    }
                    else
                    {
                        html.MapId = 0;

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }
                    goto SkipRest1;
                }

                // <area shape=rect coords="{x}, {x}, {x}, {x}" href="{url}"> 

                if (OurCmp(html.CurWord, "area"))
                {
                    // area is only used while a map is open; coords is read as up to four
                    // comma-separated integers for left, top, right and bottom.
                    if (html.MapId > 0)
                    {
                        AreaLeft = 0; AreaTop = 0; AreaRight = 0; AreaBottom = 0;

                        if (ExtractHtmlAttrib(html.CtrlArgs, "coords", out e.TempString))
                        {
                            // Each pass scans to the next comma or the end and converts the piece
                            // with ToInt. "10,20,30,40" gives 10, 20, 30 and 40; "5,6" gives left
                            // 5 and top 6, leaving right and bottom at 0.
                            start = 0; len = e.TempString.Length;
                            for (i = start; i < e.TempString.Length; i++)
                                if (e.TempString[i] == ',')
                                    break;

                            AreaLeft = ToInt(e.TempString.Substring(start, i - start));
                            start = i + 1;

                            len = e.TempString.Length;
                            // The start < len checks stop parsing once the string is used up, so
                            // missing values keep their 0.
                            if (start < len)
                            {
                                for (i = start; i < len; i++)
                                    if (e.TempString[i] == ',')
                                        break;

                                    AreaTop = ToInt(e.TempString.Substring(start, i - start));
                                start = i + 1;
                            }
                            len = e.TempString.Length;
                            if (start < len)
                            {
                                for (i = start; i < len; i++)
                                    if (e.TempString[i] == ',')
                                        break;

                                    AreaRight = ToInt(e.TempString.Substring(start, i - start));
                                start = i + 1;
                            }
                            len = e.TempString.Length;
                            if (start < len)
                            {
                                for (i = start; i < len; i++)
                                    if (e.TempString[i] == ',')
                                        break;

                                    AreaBottom = ToInt(e.TempString.Substring(start, i - start));
                                start = i + 1;
                            }
                        }

                        // alt, href and target are passed on as ExtractHtmlAttrib returns them,
                        // found or not.
                        ExtractHtmlAttrib(html.CtrlArgs, "alt", out alt);
                        ExtractHtmlAttrib(html.CtrlArgs, "href", out href);
                        ExtractHtmlAttrib(html.CtrlArgs, "target", out target);

                        tern.TerAddImageMapRect(html.MapId, alt, href, target, AreaLeft, AreaTop, AreaRight, AreaBottom);
                    }

                    // The level is given back whether or not a map was open.
                    if (html.GroupLevel > 0)
                        html.GroupLevel--;
                    goto SkipRest1;
                }

                // we are just ignoring the rest if in a framesite

                if (OurCmp(html.CurWord, "frameset"))
                {
                    // frameset ends the current line on both tags; the begin tag builds the frame
                    // set from level l.
                    if (!TerminatePrevLine(html, true))
                        goto LoopErrExit;

                    if (html.GroupBegin)
                        BuildFrameSet(html, group[l]);
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // frame adds one frame and gives its level back at once.
                if (OurCmp(html.CurWord, "frame"))
                {
                    if (html.GroupBegin)
                        AddFrame(html, group[l]);
                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // noframes sets IgnoreText on the group record, not on html, at its begin tag.
                if (OurCmp(html.CurWord, "noframes"))
                {
                    if (html.GroupBegin)
                        group[l].IgnoreText = true;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "table"))
                {
                    // The end tag finishes the table through TerminateTable; everything else here
                    // is begin handling.
                    if (html.GroupEnd)
                        TerminateTable(html);
                    else
                    {
                        OuterTable = null;
                        NoBorder = false;
                        HasSpacing = false;
                        HasBorder = false;

                        // A table inside a list item first closes the list paragraph with
                        // TerminatePrevLine2 and drops ListId, so the table is not part of the
                        // list. With no text after the list's last item, ParaEnded is forced false
                        // so that call has a line to end.
                        if (group[l].ListId > 0)
                        {
                            ListGroup = group[l].ListGroupIndex;
                            if (!group[ListGroup].ListTextWritten)
                            {
                                html.ParaEnded = false;
                            }

                            if (!TerminatePrevLine2(html, false, true))
                                goto LoopErrExit;

                            group[l].ListId = 0;
                        }

                        if (!html.ParaEnded)
                        {
                            SavePropUsed = group[l].StyPropUsed;

                            if (html.LineBreak)
                                DelLastBreak(html, '\u000F');

                            group[l].SpaceAfter = 0;
                            group[l].StyPropUsed |= 2097152;

                            if (!TerminatePrevLine(html, true))
                                goto LoopErrExit;

                            // Only StyPropUsed is restored; the zeroed SpaceAfter stays, and the
                            // spacing is reset for the table further down anyway.
                            group[l].StyPropUsed = SavePropUsed;
                        }

                        // OuterTable is fetched before TableLevel changes, so it is the table of
                        // the current level when this one is nested.
                        if (html.InTable)
                            OuterTable = GetTablePtr(html);

                        // A table begun while InTable is set raises TableLevel; otherwise the
                        // level is 0. The fiftieth table in a nesting chain reaches 49.
                        if (html.InTable)
                            html.TableLevel++;
                        else html.TableLevel = 0;

                        // From level 49 on, UsfList bit 2 is set and the table is not built; only
                        // a bgcolor is applied to the current cell.
                        if (!(html.TableLevel < 49))
                            e.UsfList |= 2; // nested tables

                        if (html.TableLevel < 49)
                        {
                            // The table record's layout fields are reset to defaults here, before
                            // any attribute is read.
                            table = GetTablePtr(html);

                            html.InTable = true;
                            html.TableFound = true;
                            // IgnoreText stays true between the table tag and its first cell, so
                            // stray text there is dropped.
                            html.IgnoreText = true;

                            table.RowSpan = 1;
                            table.ColSpan = 1;
                            table.CellId = 0;
                            table.NewRow = true;
                            table.InCell = false;
                            table.TotalCols = 0;
                            table.CurCol = 0;
                            table.TableAlign = 0;
                            table.rtl = false;

                            table.tbl.CellWidth = 0;
                            table.RowHeight = 0;
                            table.height = 0;

                            table.RowCount = 0;
                            table.tbl.CellLeftWidth = table.tbl.CellRightWidth = table.tbl.CellTopWidth = table.tbl.CellBotWidth = 0;
                            table.TableBorderWidth = 0;
                            table.SaveCaption = false;
                            table.pCapFirst = table.pCapLast = null;
                            // CellMargin stays -1 unless cellpadding or cellspacing sets it.
                            table.tbl.CellMargin = -1;
                            // White is the default cell color; an explicit white attribute is
                            // stored as CLR_WHITE_FORCE to stay apart from it.
                            table.tbl.CellBackColor = hc.CLR_WHITE;
                            table.tbl.CellAlign = 0;
                            table.RowIndent = group[l].LeftIndent;
                            table.tbl.OrigCellSpacing = table.tbl.cellspacing = 0;
                            table.tbl.cellpadding = 0;
                            // 4096 is the same value tr ORs in for vertical-align middle.
                            table.tbl.CellVertAlign = 4096;
                            table.tbl.WrapOnChar = false;
                            table.StyId = group[l].StyId;

                            table.TotalGrpCols = 0;
                            table.col = null;

                            table.TblPictId = 0;
                            table.rules = 0;
                            table.tframe = 0;

                            table.LayoutFixed = false;

                            // RowIndent is replaced by the final indent of the enclosing level l -
                            // 1, overwriting the LeftIndent value set above.
                            table.RowIndent = GetFinalIndent(html, l - 1, out unused, out unused);

                            // Style bit 64, which display:none and the hidden attribute set
                            // elsewhere, is saved in HiddenTblRow before style is zeroed and then
                            // set again, so a hidden table stays hidden.
                            if (True(group[l].style & 64))
                                group[l].HiddenTblRow = true;

                            // font, style and FontSize are zeroed so table text starts from the
                            // defaults, not from the surrounding text.
                            group[l].font = group[l].style = group[l].FontSize = 0;

                            if (group[l].HiddenTblRow)
                            {
                                group[l].style |= 64;
                            }

                            // Without a DOCTYPE the point size, text and background colors and
                            // expand are reset too; with one, they carry in from the surrounding
                            // level.
                            if (!html.inherit)
                            {
                                group[l].PointSize = 0F;
                                group[l].TextColor = hc.CLR_BLACK;
                                group[l].ParaBkColor = group[l].TextBkColor = hc.CLR_WHITE;
                                group[l].expand = 0;
                            }

                            group[l].LeftIndent = group[l].FirstIndent = group[l].RightIndent =
                            group[l].SpaceBefore = group[l].SpaceAfter = group[l].SpaceBetween = 0;

                            // Indents, spacing, the 65776 flags, borders, DivBox and list type are
                            // cleared so that SetStyleInfo then applies only the table's own style
                            // rules to level l.
                            hc.ResetUintFlag(ref group[l].ParaFlags, 65776);

                            table.TableBorderWidth = 0;

                            group[l].ParaBorderWidth = 0;
                            group[l].DivBox = false;
                            SetFlagListType(ref group[l].AuxFlags, 0);

                            SetStyleInfo(html, l);

                            // BORDER="0" turns borders off; any other value gives each cell side
                            // width 15 and, for values above 1, an outer width of
                            // ScrToTwipsY(border). border="1" thus keeps TableBorderWidth at 0
                            // with 15-wide cell borders.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "BORDER", out e.TempString))
                            {
                                if (strcmpi(e.TempString, "0") == 0)
                                    NoBorder = true; // borders off
                                else
                                {
                                    border = ToInt(e.TempString);
                                    table.tbl.CellLeftWidth = table.tbl.CellRightWidth = table.tbl.CellTopWidth = table.tbl.CellBotWidth = 15; // default border weight
                                    if (border > 1)
                                        table.TableBorderWidth = ScrToTwipsY(border);
                                    HasBorder = true;
                                }
                            }

                            // RULES and FRAME are read only when borders were not switched off.
                            if (!NoBorder)
                            {
                                // new attribute to rule horzontal, vertical, or both ...
                                if (ExtractHtmlAttrib(html.CtrlArgs, "RULES", out e.TempString))
                                {
                                    // RULES all, rows and cols give 1, 2 and 3; any other value
                                    // gives 0.
                                    if (OurCmp(e.TempString, "all"))
                                        table.rules = 1;
                                    else if (OurCmp(e.TempString, "rows"))
                                        table.rules = 2;
                                    else if (OurCmp(e.TempString, "cols"))
                                        table.rules = 3;
                                    else table.rules = 0;
                                }

                                // FRAME values combine by OR; VOID replaces whatever was set with
                                // 16.
                                if (ExtractHtmlAttrib(html.CtrlArgs, "FRAME", out e.TempString))
                                {
                                    if (strcmpi(e.TempString, "above") == 0)
                                        table.tframe |= 1; // top
                                    else if (strcmpi(e.TempString, "below") == 0)
                                        table.tframe |= 2; // bottom
                                    else if (strcmpi(e.TempString, "lhs") == 0)
                                        table.tframe |= 4; // left
                                    else if (strcmpi(e.TempString, "rhs") == 0)
                                        table.tframe |= 8; // right
                                    else if (strcmpi(e.TempString, "hsides") == 0)
                                        table.tframe |= 3; // top and bottom
                                    else if (strcmpi(e.TempString, "vsides") == 0)
                                        table.tframe |= 12; // left and right
                                    else if (strcmpi(e.TempString, "box") == 0)
                                        table.tframe |= 15; // outline
                                    else if (strcmpi(e.TempString, "border") == 0)
                                        table.tframe |= 15; // outline
                                    else if (strcmpi(e.TempString, "VOID") == 0)
                                        table.tframe = 16; // none
                                }
                            }

                            // WIDTH attribute first, then a style width (StyPropUsed bit 131072),
                            // else 0. A percentage comes back negative, as the max-width code
                            // relies on.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "WIDTH", out e.TempString))
                            {
                                table.TableWidth = SizeToTwips(e.TempString, true, true, ref pct);
                            }
                            else if (True(group[l].StyPropUsed & 131072))
                            {
                                table.TableWidth = group[l].width;
                            }
                            else table.TableWidth = 0;

                            // ALIGN values OR in one bit each: center and middle 1, right 2,
                            // justify 2048, left 1024. Without ALIGN the table takes center or
                            // right from the level's ParaFlags.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "center"))
                                    table.TableAlign |= 1;
                                if (OurCmp(e.TempString, "middle"))
                                    table.TableAlign |= 1;
                                if (OurCmp(e.TempString, "right"))
                                    table.TableAlign |= 2;
                                if (OurCmp(e.TempString, "justify"))
                                    table.TableAlign |= 2048;
                                if (OurCmp(e.TempString, "left"))
                                    table.TableAlign |= 1024;
                            }
                            else
                            {
                                if (True(group[l].ParaFlags & 1))
                                    table.TableAlign |= 1;
                                else if (True(group[l].ParaFlags & 2))
                                    table.TableAlign |= 2;
                            }

                            // dir=rtl marks the table and swaps left and right, but only when
                            // TableAlign is exactly 1024 or 2; align="left" with dir="rtl" turns
                            // 1024 into 2.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "dir", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "rtl"))
                                {
                                    table.rtl = true;
                                    if (table.TableAlign == 1024) table.TableAlign = 2;
                                    else if (table.TableAlign == 2) table.TableAlign = 1024;
                                }
                            }

                            group[l].FirstIndent = 0;

                            // Font 9 is set by blockquote, which also adds QUOTE_INDENT to
                            // LeftIndent. A table directly inside it moves that indent into
                            // RowIndent and clears the blockquote state on the level.
                            if (group[l].font == 9)
                            {
                                table.RowIndent += QUOTE_INDENT;
                                group[l].font = 0;
                                SetFlagMisc(ref group[l].AuxFlags, 0);
                                group[l].LeftIndent = 0;
                            }

                            // cellpadding keeps the raw value in cellpadding and the twips value
                            // in CellMargin.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "cellpadding", out e.TempString))
                            {
                                table.tbl.cellpadding = table.tbl.CellMargin = ToInt(e.TempString);
                                table.tbl.CellMargin = ScrToTwipsX(table.tbl.CellMargin);
                            }

                            // cellspacing 0 turns off Border3D and a positive value marks
                            // HasSpacing.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "cellspacing", out e.TempString))
                            {
                                table.cell.OrigCellSpacing = table.tbl.cellspacing = ToInt(e.TempString);

                                if (table.tbl.cellspacing == 0)
                                    table.tbl.Border3D = false;

                                if (table.tbl.cellspacing > 0)
                                    HasSpacing = true;

                                // Without cellpadding, spacing is used as padding instead:
                                // cellspacing="4" alone gives cellpadding 4, CellMargin
                                // ScrToTwipsX(4) and cellspacing 0, while HasSpacing stays true.
                                if (table.tbl.cellpadding == 0 && table.tbl.cellspacing != 0)
                                {
                                    table.tbl.cellpadding = table.tbl.CellMargin = ToInt(e.TempString);
                                    table.tbl.CellMargin = ScrToTwipsX(table.tbl.CellMargin);
                                    table.tbl.cellspacing = 0;
                                }
                            }

                            // With BORDER="0", spacing left over (only when cellpadding was also
                            // given) is folded into padding: cellpadding 3 and cellspacing 2 give
                            // cellpadding 5, top and bottom padding 2, and spacing 0.
                            if (NoBorder && table.tbl.cellspacing > 0)
                            {
                                table.tbl.cellpadding += table.tbl.cellspacing;
                                table.tbl.CellPaddingBot = table.tbl.CellPaddingTop = table.tbl.cellspacing;
                                table.tbl.CellMargin = ScrToTwipsX(table.tbl.cellpadding);
                                table.tbl.cellspacing = 0;
                            }

                            // Cell background precedence: bgcolor attribute, style background (bit
                            // 512), the outer table's cell color, a non-white div background, the
                            // page background when set, else the div background.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out e.TempString))
                            {
                                table.tbl.CellBackColor = ExtractColor(e.TempString);

                                if (IsSameColor(table.tbl.CellBackColor, tcc.CLR_WHITE))
                                    table.tbl.CellBackColor = tcc.CLR_WHITE_FORCE;
                            }
                            else if (True(group[l].StyPropUsed & 512))
                            {
                                // A style background color is taken as is, without the
                                // white-to-CLR_WHITE_FORCE step the attribute gets.
                                table.tbl.CellBackColor = group[l].StyBkColor;
                            }
                            else if (OuterTable != null)
                                table.tbl.CellBackColor = OuterTable.cell.CellBackColor;
                            else if (group[l].DivBkColor != hc.CLR_WHITE)
                                table.tbl.CellBackColor = group[l].DivBkColor;
                            else if (e.BkColorSet)
                                table.tbl.CellBackColor = e.NewWinBkColor;
                            else table.tbl.CellBackColor = group[l].DivBkColor;

                            // background or background-image inserts a picture whose id is kept in
                            // TblPictId.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "background", out e.TempString) || ExtractHtmlAttrib(html.CtrlArgs, "background-image", out e.TempString))
                            {
                                PictFile = e.TempString;
                                table.TblPictId = InsertHtmlPict(PictFile, 0);
                            }

                            // bordercolor colors all four cell sides and the table border; without
                            // it the table border color is CLR_AUTO.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "bordercolor", out e.TempString))
                            {
                                table.TableBorderColor = ExtractColor(e.TempString);
                                table.tbl.CellLeftColor = table.TableBorderColor;
                                table.tbl.CellRightColor = table.TableBorderColor;
                                table.tbl.CellTopColor = table.TableBorderColor;
                                table.tbl.CellBotColor = table.TableBorderColor;
                            }
                            else table.TableBorderColor = hc.CLR_AUTO;

                            // Inline style on the table. BorderSet starts true only when BORDER
                            // gave an outer width; if nothing in the style sets it, the border is
                            // cleared further down.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                            {
                                BorderSet = table.TableBorderWidth > 0;

                                // A non-transparent background-color replaces the cell color;
                                // ParaBkColor then takes the cell color either way.
                                if (ExtractSpanStyleAttrib(StyleAttr, "background-color", out BkStr))
                                {
                                    if (strcmpi(BkStr, "transparent") != 0)
                                        table.tbl.CellBackColor = ExtractColor(BkStr);

                                    if (IsSameColor(table.tbl.CellBackColor, tcc.CLR_WHITE))
                                        table.tbl.CellBackColor = tcc.CLR_WHITE_FORCE;

                                    group[l].ParaBkColor = table.tbl.CellBackColor;
                                }

                                // The background shorthand is ignored when background-color
                                // appears after it. "background:red; background-color:blue" gives
                                // index 0 against 16, so blue stands. Otherwise only the first
                                // word is used, and values with transparent or url are skipped.
                                if (ExtractSpanStyleAttrib(StyleAttr, "background", out BkStr))
                                {
                                    ColorLater = StyleAttr.LastIndexOf("background:") < StyleAttr.LastIndexOf("background-color:");
                                    if (!ColorLater)
                                    {
                                        if (BkStr.IndexOf("transparent") < 0 && BkStr.IndexOf("url") < 0)
                                        {
                                            // Cutting at the first space turns "#ccc none" into
                                            // "#ccc" before ExtractColor.
                                            if ((start = BkStr.IndexOf(' ')) > 0)
                                                BkStr = BkStr.Substring(0, start);
                                            table.tbl.CellBackColor = ExtractColor(BkStr);
                                        }

                                        if (IsSameColor(table.tbl.CellBackColor, tcc.CLR_WHITE))
                                            table.tbl.CellBackColor = tcc.CLR_WHITE_FORCE;
                                    }
                                }

                                // A style width overrides the WIDTH attribute.
                                if (ExtractSpanStyleAttrib(StyleAttr, "width", out e.TempString))
                                {
                                    table.TableWidth = SizeToTwips(e.TempString, true, true, ref pct);
                                }

                                // max-width applies to top-level tables only. No width or a larger
                                // width becomes the maximum; a percentage is first turned into
                                // twips against the text width.
                                if (ExtractSpanStyleAttrib(StyleAttr, "max-width", out e.TempString))
                                {
                                    MaxWidth = SizeToTwips(e.TempString, true, true, ref pct);
                                    if (MaxWidth > 0 && html.TableLevel == 0)
                                    {
                                        PageWidth = 0;
                                        PageHeight = 0;
                                        TextWidth = 0;

                                        tern.TerGetPageOrientEx(0, out PageWidth, out PageHeight);

                                        // TextWidth is the page width minus section values 15 and
                                        // 16.
                                        TextWidth = PageWidth - tern.TerGetSectParam(0, 15) - tern.TerGetSectParam(0, 16);

                                        if (table.TableWidth == 0)
                                            table.TableWidth = MaxWidth;
                                        else if (table.TableWidth > MaxWidth)
                                            table.TableWidth = MaxWidth;
                                        else if (table.TableWidth < 0)
                                        {
                                            // TextWidth 9360 with width 80% (stored as -80) gives
                                            // 7488; with max-width 5000 the table width becomes
                                            // 5000 twips.
                                            RelWidth = MulDiv(TextWidth, -table.TableWidth, 100);
                                            if (RelWidth > MaxWidth)
                                                table.TableWidth = MaxWidth;
                                        }
                                    }
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "table-layout", out e.TempString))
                                {
                                    if (strcmpi(e.TempString, "fixed") == 0)
                                        table.LayoutFixed = true;
                                }

                                // border-width sets the outer width directly but does not set
                                // BorderSet by itself.
                                if (ExtractSpanStyleAttrib(StyleAttr, "border-width", out e.TempString))
                                {
                                    table.TableBorderWidth = SizeToTwips(e.TempString, true, true, ref pct);
                                }

                                // The side color properties each overwrite the single
                                // TableBorderColor, so the last present in the order top, bottom,
                                // left, right, border-color wins.
                                if (ExtractSpanStyleAttrib(StyleAttr, "border-top-color", out e.TempString))
                                {
                                    table.TableBorderColor = ExtractColor(e.TempString);
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "border-bottom-color", out e.TempString))
                                {
                                    table.TableBorderColor = ExtractColor(e.TempString);
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "border-left-color", out e.TempString))
                                {
                                    table.TableBorderColor = ExtractColor(e.TempString);
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "border-right-color", out e.TempString))
                                {
                                    table.TableBorderColor = ExtractColor(e.TempString);
                                }

                                // border-color: currentColor maps to black.
                                if (ExtractSpanStyleAttrib(StyleAttr, "border-color", out e.TempString))
                                {
                                    if (strcmpi(e.TempString, "currentColor") == 0)
                                        table.TableBorderColor = tcc.CLR_BLACK;
                                    else table.TableBorderColor = ExtractColor(e.TempString);
                                }

                                // Any border-style other than none counts as a set border.
                                if (ExtractSpanStyleAttrib(StyleAttr, "border-style", out e.TempString))
                                {
                                    if (strcmpi(e.TempString, "none") != 0)
                                        BorderSet = true;
                                }

                                // The border shorthand is parsed by GetStyBorder; a found width
                                // sets the outer width and BorderSet, a found color the border
                                // color.
                                if (ExtractSpanStyleAttrib(StyleAttr, "border", out e.TempString))
                                {
                                    WidthFound = false;
                                    ColorFound = false;

                                    BorderStr = e.TempString;
                                    GetStyBorder(html, BorderStr, out WidthFound, out BorderWidth, out ColorFound, out BorderColor);

                                    if (WidthFound)
                                    {
                                        table.TableBorderWidth = BorderWidth;
                                        BorderSet = true;
                                    }

                                    if (ColorFound)
                                        table.TableBorderColor = BorderColor;
                                }

                                // The side shorthands are parsed the same way and, in the order
                                // top, bottom, left, right, overwrite the one width and color;
                                // border-top 1px with border-right 3px leaves the right side's
                                // width.
                                if (ExtractSpanStyleAttrib(StyleAttr, "border-top", out e.TempString))
                                {
                                    attr = e.TempString;
                                    GetStyBorder(html, attr, out WidthFound, out SideWidth, out ColorFound, out BorderColor);
                                    if (WidthFound)
                                    {
                                        table.TableBorderWidth = SideWidth;
                                        BorderSet = true;
                                    }

                                    if (ColorFound)
                                        table.TableBorderColor = BorderColor;
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "border-bottom", out e.TempString))
                                {
                                    attr = e.TempString;
                                    GetStyBorder(html, attr, out WidthFound, out SideWidth, out ColorFound, out BorderColor);
                                    if (WidthFound)
                                    {
                                        table.TableBorderWidth = SideWidth;
                                        BorderSet = true;
                                    }

                                    if (ColorFound)
                                        table.TableBorderColor = BorderColor;
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "border-left", out e.TempString))
                                {
                                    attr = e.TempString;
                                    GetStyBorder(html, attr, out WidthFound, out SideWidth, out ColorFound, out BorderColor);
                                    if (WidthFound)
                                    {
                                        table.TableBorderWidth = SideWidth;
                                        BorderSet = true;
                                    }

                                    if (ColorFound)
                                        table.TableBorderColor = BorderColor;
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "border-right", out e.TempString))
                                {
                                    attr = e.TempString;
                                    GetStyBorder(html, attr, out WidthFound, out SideWidth, out ColorFound, out BorderColor);
                                    if (WidthFound)
                                    {
                                        table.TableBorderWidth = SideWidth;
                                        BorderSet = true;
                                    }

                                    if (ColorFound)
                                        table.TableBorderColor = BorderColor;
                                }

                                // Any outer border width turns off 3D borders and cell spacing and
                                // clears HasSpacing, so the spacing border rule after this block
                                // does not apply.
                                if (table.TableBorderWidth > 0)
                                {
                                    table.tbl.Border3D = false;
                                    table.tbl.cellspacing = 0;
                                    HasSpacing = false;
                                }

                                // text-align sets exactly one CellAlign bit: right 2, center 1,
                                // justify 2048, anything else left 1024.
                                if (ExtractSpanStyleAttrib(StyleAttr, "text-align", out e.TempString))
                                {
                                    table.tbl.CellAlign = 0;

                                    if (OurCmp(e.TempString, "right"))
                                    {
                                        table.tbl.CellAlign |= 2;
                                    }
                                    else if (OurCmp(e.TempString, "center"))
                                    {
                                        table.tbl.CellAlign |= 1;
                                    }
                                    else if (OurCmp(e.TempString, "justify"))
                                    {
                                        table.tbl.CellAlign |= 2048;
                                    }
                                    else table.tbl.CellAlign |= 1024;
                                }

                                // A percentage margin-left comes back negative and is scaled by
                                // the window width.
                                if (ExtractSpanStyleAttrib(StyleAttr, "margin-left", out e.TempString))
                                {
                                    pct = false;
                                    indent = SizeToTwips(e.TempString, true, true, ref pct);
                                    if (pct)
                                    {
                                        // WinWidth 800 and 10% (stored as -10) give 800 * 10 / 100
                                        // = 80, converted with ScrToTwipsX and added to RowIndent.
                                        indent = html.WinWidth * -indent / 100;
                                        indent = ScrToTwipsX(indent);
                                    }

                                    table.RowIndent += indent;
                                }

                                // height and min-height are used only as absolute values;
                                // min-height is read second and wins when both exist.
                                if (ExtractSpanStyleAttrib(StyleAttr, "height", out e.TempString))
                                {
                                    pct = false;
                                    height = SizeToTwips(e.TempString, true, true, ref pct);
                                    if (!pct)
                                        table.height = height;
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "min-height", out e.TempString))
                                {
                                    pct = false;
                                    height = SizeToTwips(e.TempString, true, true, ref pct);
                                    if (!pct)
                                        table.height = height;
                                }

                                // When neither BORDER nor any border style set a border, width
                                // becomes 0 and color black, replacing a bordercolor value; this
                                // runs only when a style attribute exists.
                                if (!BorderSet)
                                {
                                    table.TableBorderWidth = 0;
                                    table.TableBorderColor = hc.CLR_BLACK;
                                }

                                // margin-bottom uses the same percentage scaling and is kept in
                                // SaveBotMargin.
                                if (ExtractSpanStyleAttrib(StyleAttr, "margin-bottom", out e.TempString))
                                {
                                    pct = false;
                                    margin = SizeToTwips(e.TempString, true, true, ref pct);
                                    if (pct)
                                    {
                                        margin = html.WinWidth * -margin / 100;
                                        margin = ScrToTwipsX(margin);
                                    }

                                    // Negative margins are clamped to 0.
                                    if (margin < 0)
                                        margin = 0;

                                    table.SaveBotMargin = margin;
                                }
                            }

                            // Without a BORDER width but with positive cellspacing and a non-white
                            // cell color, cells get 15-wide borders in the cell color, so a gray
                            // table with cellspacing="2" shows gray borders.
                            if (!HasBorder && HasSpacing && table.tbl.CellBackColor != tcc.CLR_WHITE && table.tbl.CellBackColor != tcc.CLR_WHITE_FORCE)
                            {
                                table.tbl.CellLeftWidth = table.tbl.CellRightWidth = table.tbl.CellTopWidth = table.tbl.CellBotWidth = 15;
                                table.TableBorderColor = table.tbl.CellBackColor;
                            }

                            // Font styles are read once per table begin, after all table settings.
                            ReadFontStyles(html);

                            // Cell, row and the three section records all start from the
                            // table-level tbl settings.
                            table.cell = table.row = table.thead = table.tfoot = table.tbody = table.tbl;
                        }
                        else
                        {
                            // Beyond the nesting limit only bgcolor is honored, applied to the
                            // current cell through TerSetCellInfo when a cell exists.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out e.TempString))
                            {
                                CellColor = ExtractColor(e.TempString);
                                table = GetTablePtr(html);
                                if (table.CellId > 0)
                                    tern.TerSetCellInfo(table.CellId, CellColor, -1);
                            }
                        }
                    }

                    goto SkipRest1;
                }

                // The colgroup begin tag allocates a fresh array of 1001 column entries and resets
                // the count; the end tag gives the level back.
                if (OurCmp(html.CurWord, "colgroup") && html.InTable)
                {
                    if (html.TableLevel < 49)
                    {
                        table = GetTablePtr(html);

                        if (html.GroupBegin)
                        {
                            table.col = new hc.StrHtmlCell[1001];
                            table.TotalGrpCols = 0;
                        }
                        else
                        {
                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }
                    }

                    goto SkipRest1;
                }

                // Each accepted col starts from tbl, and GetCellProps applies the tag's own
                // attributes.
                if (OurCmp(html.CurWord, "col") && html.InTable)
                {
                    if (html.TableLevel < 49)
                    {
                        table = GetTablePtr(html);

                        if (html.GroupBegin)
                        {
                            // TotalGrpCols + 1 < 1000 caps the count at 999: at 998 one more is
                            // added, at 999 none is.
                            if (table.TotalGrpCols + 1 < 1000)
                            {
                                start = table.TotalGrpCols;
                                table.TotalGrpCols++;

                                // A col outside a colgroup creates a 1000-entry array itself.
                                if (table.col == null)
                                    table.col = new hc.StrHtmlCell[1000];

                                table.col[start] = table.tbl;
                                GetCellProps(html, ref table.col[start]);
                            }

                            // col has no end handling, so its level is given back at the begin
                            // tag, also when the cap was hit.
                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }
                    }
                    else if (html.GroupBegin && html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // The thead begin tag builds the section defaults from tbl plus its attributes and
                // marks the level InTHead, so tr picks table.thead as its row defaults.
                if (OurCmp(html.CurWord, "thead") && html.InTable)
                {
                    if (html.TableLevel < 49)
                    {
                        table = GetTablePtr(html);

                        if (html.GroupBegin)
                        {
                            table.thead = table.tbl;
                            group[l].InTHead = true;
                            GetCellProps(html, ref table.thead);
                            ReadFontStyles(html);
                            table.cell = table.row = table.thead;
                        }
                        else
                        {
                            // At the end tag l is re-read from GroupLevel before the section's
                            // cell range is examined.
                            l = html.GroupLevel;

                            // When a first and last cell were recorded for the section,
                            // ApplyRowsOutlineBorder outlines that range.
                            if (group[l].FirstCell != 0 && group[l].LastCell != 0)
                            {
                                ApplyRowsOutlineBorder(html, l, group[l].FirstCell, group[l].LastCell);
                            }

                            // The section, row and cell revert to the table defaults.
                            table.cell = table.row = table.thead = table.tbl;

                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }
                    }

                    goto SkipRest1;
                }

                // tfoot follows the same steps as thead, for table.tfoot and InTFoot.
                if (OurCmp(html.CurWord, "tfoot") && html.InTable)
                {
                    if (html.TableLevel < 49)
                    {
                        table = GetTablePtr(html);

                        if (html.GroupBegin)
                        {
                            table.tfoot = table.tbl;
                            group[l].InTFoot = true;
                            GetCellProps(html, ref table.tfoot);
                            ReadFontStyles(html);
                            table.cell = table.row = table.tfoot;
                        }
                        else
                        {
                            l = html.GroupLevel;

                            if (group[l].FirstCell != 0 && group[l].LastCell != 0)
                            {
                                ApplyRowsOutlineBorder(html, l, group[l].FirstCell, group[l].LastCell);
                            }

                            table.cell = table.row = table.tfoot = table.tbl;

                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }
                    }

                    goto SkipRest1;
                }

                // tbody begins the same way; at its end only the outline border is applied, and
                // table.tbody and table.row keep their values.
                if (OurCmp(html.CurWord, "tbody") && html.InTable)
                {
                    if (html.TableLevel < 49)
                    {
                        table = GetTablePtr(html);

                        if (html.GroupBegin)
                        {
                            table.tbody = table.tbl;
                            group[l].InTBody = true;
                            GetCellProps(html, ref table.tbody);
                            ReadFontStyles(html);
                            table.cell = table.row = table.tbody;
                        }
                        else
                        {
                            l = html.GroupLevel;
                            if (group[l].FirstCell != 0 && group[l].LastCell != 0)
                            {
                                ApplyRowsOutlineBorder(html, l, group[l].FirstCell, group[l].LastCell);
                            }
                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }
                    }

                    goto SkipRest1;
                }

                // tr rows are only built below the nesting limit.
                if (OurCmp(html.CurWord, "tr") && html.InTable)
                {
                    if (html.TableLevel < 49)
                    {
                        table = GetTablePtr(html);

                        if (html.GroupBegin)
                        {
                            // RowCount counts each tr begin handled here, including one that
                            // closes a previous row.
                            table.RowCount++;

                            // A row still open is closed through CloseTableRow before anything
                            // else.
                            if (table.RowOpened)
                                CloseTableRow(html);

                            if (table.CellId > 0)
                            {
                                if (table.InCell)
                                {
                                    if (html.ParaEnded)
                                        DelLastBreak(html, e.ParaChar);

                                    if (!SendMarker(html, '\u0013', true))
                                        goto LoopErrExit;

                                    if (html.GroupLevel > 0)
                                        html.GroupLevel--;
                                }

                                if (table.InRow && !SendMarker(html, '\u0012', true))
                                    goto LoopErrExit;
                            }

                            // New row state: the column counter and row height restart.
                            table.NewRow = true;
                            table.InRow = true;
                            table.RowOpened = true;
                            table.CurCol = 0;
                            table.RowHeight = 0;

                            // Row defaults come from the section the level is in; if several
                            // section flags are set, tbody is checked last and wins.
                            if (group[l].InTHead) table.row = table.thead;
                            if (group[l].InTFoot) table.row = table.tfoot;
                            if (group[l].InTBody) table.row = table.tbody;

                            // GetCellProps applies the tr's own attributes on top of the section
                            // defaults.
                            GetCellProps(html, ref table.row);

                            if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                            {
                                // vertical-align top sets 0, while middle and bottom OR 4096 and
                                // 8192 into the row's value.
                                if (ExtractSpanStyleAttrib(StyleAttr, "vertical-align", out e.TempString))
                                {
                                    if (OurCmp(e.TempString, "top")) table.row.CellVertAlign = 0;
                                    else if (OurCmp(e.TempString, "middle")) table.row.CellVertAlign |= 4096;
                                    else if (OurCmp(e.TempString, "bottom")) table.row.CellVertAlign |= 8192;
                                }

                                // display:none or visibility:hidden set style bit 64 and
                                // HiddenTblRow on the level.
                                if (ExtractSpanStyleAttrib(StyleAttr, "display", out e.TempString))
                                {
                                    if (OurCmp(e.TempString, "none"))
                                    {
                                        group[l].style |= 64;
                                        group[l].HiddenTblRow = true;
                                    }
                                }

                                if (ExtractSpanStyleAttrib(StyleAttr, "visibility", out e.TempString))
                                {
                                    if (OurCmp(e.TempString, "hidden"))
                                    {
                                        group[l].style |= 64;
                                        group[l].HiddenTblRow = true;
                                    }
                                }
                            }

                            // A style color (bit 256) becomes the row's text color before font
                            // styles are read.
                            if (True(group[l].StyPropUsed & 256))
                            {
                                group[l].TextColor = group[l].StyColor;
                            }

                            ReadFontStyles(html);

                            // Text between the tr and its first cell is ignored; table.cell takes
                            // the row settings as its defaults.
                            html.IgnoreText = true;

                            table.cell = table.row;
                        }
                        else        // end group
                        {
                            // tr end closes the row and returns row and cell to the table
                            // defaults.
                            CloseTableRow(html);

                            table.row = table.cell = table.tbl;

                            if (html.GroupLevel > 0)
                                html.GroupLevel--;
                        }
                    }
                    else
                    {
                        // Past the nesting limit, tr only ends the line at its end tag and gives
                        // the level back at its begin. IgnoreText follows GroupEnd: text after
                        // <tr> is kept, text after </tr> dropped.
                        if (html.GroupEnd && !TerminatePrevLine(html, false))
                            goto LoopErrExit;
                        if (html.GroupBegin && html.GroupLevel > 0)
                            html.GroupLevel--;

                        html.IgnoreText = html.GroupEnd;
                    }

                    goto SkipRest1;
                }

                // td and th are handled alike; outside a table the begin tag just gives its level
                // back.
                if (OurCmp(html.CurWord, "td") || OurCmp(html.CurWord, "th"))
                {
                    if (html.InTable)
                    {
                        if (html.TableLevel < 49)
                        {
                            if (html.GroupBegin)
                            {
                                table = GetTablePtr(html);

                                // StartGroup records this level, then CreateCell builds the cell.
                                group[l].StartGroup = l;

                                CreateCell(html);

                                // Padding, margins and indents are zeroed so outer indents do not
                                // apply inside the cell.
                                group[l].PaddingLeft = group[l].MarginLeft = 0;
                                group[l].PaddingRight = group[l].MarginRight = 0;

                                group[l].LeftIndent = group[l].FirstIndent = group[l].RightIndent = 0;

                                // When html.OrigCurWord is ul or ol, the method calls itself with
                                // CurWord set to that word so the list begins inside the new cell,
                                // then restores CurWord. The nested call uses the same group array
                                // and the current level.
                                if (strcmpi(html.OrigCurWord, "ul") == 0 || strcmpi(html.OrigCurWord, "ol") == 0)
                                {
                                    SaveWord = html.CurWord;
                                    html.CurWord = html.OrigCurWord;

                                    ProcessHtmlControl(html, group, StackFont);

                                    html.CurWord = SaveWord;
                                }
                            }
                            else        // end group
                            {
                                table = GetTablePtr(html);

                                // td end clears the field state first.
                                html.FieldId = 0;
                                html.FieldCode = "";

                                if (table.InCell)
                                {
                                    if (html.ParaEnded)
                                        DelLastBreak(html, e.ParaChar);
                                    else if (html.LineBreak)
                                        DelLastBreak(html, '\u000F');

                                    if (!SendMarker(html, '\u0013', true))
                                        goto LoopErrExit;
                                }

                                // The cell settings revert to the row's, ready for the next cell.
                                table.cell = table.row;	// restore to row level

                                if (html.GroupLevel > 0)
                                    html.GroupLevel--;
                            }
                        }
                        else        // nested table: stop adding info to the <td> tag, and ignore the text
                        {
                            // Past the nesting limit, the end of a cell adds a space and flushes,
                            // so <td>a</td><td>b</td> puts a space between a and b.
                            if (html.GroupEnd)
                            {
                                html.OutBuf += ' ';
                                html.OutBufLen++;

                                if (!SendHtmlText(html))
                                    goto LoopErrExit;
                            }

                            if (html.GroupBegin && html.GroupLevel > 0)
                                html.GroupLevel--;

                            // IgnoreText follows GroupEnd here as well, so text between cells is
                            // dropped and text inside them kept.
                            html.IgnoreText = html.GroupEnd;
                        }
                    }
                    else if (html.GroupBegin && html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // caption is used only below the nesting limit.
                if (OurCmp(html.CurWord, "caption") && html.InTable && html.TableLevel < 49)
                {
                    if (html.GroupBegin)
                    {
                        // With a style attribute the caption's font styles are read; without one,
                        // ParaFlags bit 1 and style bit 2 are set.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            ReadFontStyles(html);
                        }
                        else
                        {
                            group[l].ParaFlags |= 1;
                            group[l].style |= 2;
                        }

                        // html.flags bit 2 marks an open caption until the end tag clears it.
                        html.flags |= 2;

                        // ALIGN=bottom sets SaveCaption on the table.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out e.TempString))
                        {
                            if (OurCmp(e.TempString, "bottom"))
                                GetTablePtr(html).SaveCaption = true;
                        }

                        // IgnoreText is lifted so the caption text, otherwise blocked inside the
                        // table, is kept.
                        html.IgnoreText = false;
                    }
                    else
                    {
                        // Caption end: the caption line is terminated, bit 2 and SaveCaption are
                        // cleared and table text is ignored again.
                        if (!TerminatePrevLine(html, true))
                            goto LoopErrExit;

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        hc.ResetUintFlag(ref html.flags, 2);
                        GetTablePtr(html).SaveCaption = false;

                        html.IgnoreText = true;
                    }

                    goto SkipRest1;
                }

                // center ends the open line on both tags.
                if (OurCmp(html.CurWord, "center"))
                {
                    if (html.GroupBegin)
                    {
                        if (!TerminatePrevLine(html, true))
                            goto LoopErrExit;

                        // Bit 1 is requested through SetParaFlags; InCenterTag is what the heading
                        // branch checks to keep headings centered.
                        html.SetParaFlags |= 1;
                        group[l].InCenterTag = true;
                    }
                    else
                    {
                        if (!TerminatePrevLine(html, true))
                            goto LoopErrExit;

                        // On the end tag bit 1 goes into ResetParaFlags and the level is given
                        // back.
                        html.ResetParaFlags |= 1;
                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        // l is re-read so the clearing below hits the outer level.
                        l = html.GroupLevel;

                        // If the paragraph already ended, bit 1 is also cleared on the outer level
                        // and in SetParaFlags, the assignment taking ResetUintFlag's result.
                        if (html.ParaEnded)
                        {
                            group[l].ParaFlags = hc.ResetUintFlag(ref group[l].ParaFlags, 1);
                            html.SetParaFlags = hc.ResetUintFlag(ref html.SetParaFlags, 1);
                        }
                    }

                    goto SkipRest1;
                }

                // pre ends the current line on both tags.
                if (OurCmp(html.CurWord, "pre"))
                {
                    if (!TerminatePrevLine(html, true))
                        goto LoopErrExit;

                    // InPreFormat follows GroupBegin, so the end tag clears it.
                    group[l].InPreFormat = html.GroupBegin;

                    if (html.GroupBegin)
                    {
                        WordWrap = false;

                        StyleAttr = "";
                        attr = "";

                        // Font 12 is selected; an unavailable face is replaced with the typeface
                        // of e.HtsFont[12]. The font tag branch checks for this font 12 on the
                        // level.
                        group[l].font = 12;

                        if (!tern.TerIsAvailableFont(group[l].FontFace))
                            group[l].FontFace = e.HtsFont[12].typeface;

                        // Only word-wrap: break-word lets the text wrap.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            if (ExtractSpanStyleAttrib(StyleAttr, "word-wrap", out attr))
                            {
                                if (strcmpi(attr, "break-word") == 0)
                                    WordWrap = true;
                            }
                        }

                        // Without it ParaFlags1 bit 16 is set.
                        if (!WordWrap)
                            group[l].ParaFlags1 |= 16;

                        SetFlagMisc(ref group[l].AuxFlags, 4);

                        // ReadFontStyles2 is used here in place of ReadFontStyles, with true as
                        // its second argument.
                        ReadFontStyles2(html, true);
                    }
                    else if (html.GroupEnd)
                    {
                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // hr builds either a rule object through TerCreateHtmlRule or a paragraph styled
                // by SetRuleParam. Defaults are width 100 percent, align 1 (center) and black.
                if ((OurCmp(html.CurWord, "hr") || OurCmp(html.CurWord, "hr/")) && html.GroupBegin)
                {
                    RuleWidth = 100;
                    RuleType = 0;
                    RuleAlign = 1;
                    RuleColor = tcc.CLR_BLACK;

                    HtmlRule = true;

                    grp = group[l];

                    // Bit 64 of TerSetFlags6(true, 0) selects the paragraph-style rule.
                    if (True(tern.TerSetFlags6(true, 0) & 64))
                        HtmlRule = false;

                    // An open paragraph is ended first.
                    if (!html.ParaEnded)
                    {
                        SavePropUsed = grp.StyPropUsed;

                        // For the paragraph-style rule, SpaceAfter becomes 120 and StyPropUsed bit
                        // 2097152 is on only during TerminatePrevLine.
                        if (!HtmlRule)
                        {
                            grp.StyPropUsed |= 2097152;
                            grp.SpaceAfter = 120;
                        }

                        if (!TerminatePrevLine(html, true))
                            goto LoopErrExit;

                        grp.StyPropUsed = SavePropUsed;
                    }

                    // size gives RuleHeight in twips; without it the height is 0.
                    if (ExtractHtmlAttrib(html.CtrlArgs, "size", out e.TempString))
                    {
                        RuleHeight = SizeToTwips(e.TempString, true, false, ref pct);
                    }
                    else RuleHeight = 0;

                    // Width encoding while the rule is set up: positive is a percent, negative an
                    // absolute size.
                    if (ExtractHtmlAttrib(html.CtrlArgs, "width", out e.TempString))
                    {
                        len = e.TempString.Length;
                        tern.GetTerFields(ref tfld);

                        // A percent is clamped to 0..100, so width="50%" gives 50 and "150%" gives
                        // 100.
                        if (len > 0 && e.TempString[len - 1] == '%')
                        {
                            e.TempString = e.TempString.Substring(0, len - 1);
                            RuleWidth = ToInt(e.TempString);
                            if (RuleWidth < 0) RuleWidth = 0;
                            if (RuleWidth > 100) RuleWidth = 100;
                        }
                        else
                        {
                            // An absolute width is clamped at 0 and then negated, so width="200"
                            // gives minus the twips value SizeToTwips returns.
                            RuleWidth = SizeToTwips(e.TempString, false, false, ref pct);
                            WinWidth = ScrToTwipsX(tfld.TerWinRect.Width);

                            if (RuleWidth < 0)
                                RuleWidth = 0;

                            RuleWidth = -RuleWidth;
                        }
                    }

                    // align left gives 1024 and right 2; anything else keeps center.
                    if (ExtractHtmlAttrib(html.CtrlArgs, "align", out e.TempString))
                    {
                        if (OurCmp(e.TempString, "left")) RuleAlign = 1024;
                        else if (OurCmp(e.TempString, "right")) RuleAlign = 2;
                    }

                    // Style height and width override the attributes.
                    if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                    {
                        if (ExtractSpanStyleAttrib(StyleAttr, "height", out attr))
                        {
                            RuleHeight = SizeToTwips(attr, true, true, ref pct);
                        }
                        if (ExtractSpanStyleAttrib(StyleAttr, "width", out attr))
                        {
                            // Style width uses the same encoding: a percent comes back negative
                            // from SizeToTwips and is negated to positive, so 50% gives -50 and
                            // then 50.
                            RuleWidth = -SizeToTwips(attr, true, true, ref pct);
                        }
                        // background-color, background and color each set the rule color plus the
                        // level's paragraph background and border color; the last one present
                        // wins.
                        if (ExtractSpanStyleAttrib(StyleAttr, "background-color", out BkStr))
                        {
                            if (strcmpi(BkStr, "transparent") != 0)
                                RuleColor = grp.ParaBkColor = grp.ParaBorderColor = ExtractColor(BkStr);
                        }

                        if (ExtractSpanStyleAttrib(StyleAttr, "background", out BkStr))
                        {
                            if (BkStr.IndexOf("transparent") < 0 && BkStr.IndexOf("url") < 0)
                                RuleColor = grp.ParaBkColor = grp.ParaBorderColor = ExtractColor(BkStr);
                        }

                        if (ExtractSpanStyleAttrib(StyleAttr, "color", out BkStr))
                        {
                            if (strcmpi(BkStr, "transparent") != 0 && BkStr.IndexOf("url") < 0)
                                RuleColor = grp.ParaBkColor = grp.ParaBorderColor = ExtractColor(BkStr);
                        }
                    }

                    if (HtmlRule)
                    {
                        RuleId = 0;
                        CellId = 0;
                        RuleFlags = 0;

                        // RuleWidth is negated again for TerCreateHtmlRule, so there a negative
                        // value is a percent and a positive one twips; 50% becomes -50.
                        RuleWidth = -RuleWidth;

                        // In a table the current cell id is read by TableLevel; a rule inside a
                        // cell adds flag 16777216.
                        if (html.InTable)
                            CellId = html.table[html.TableLevel].CellId;

                        if (CellId > 0)
                            RuleFlags |= 16777216;

                        // Center adds flag 8 and right adds 4; left adds nothing.
                        if (True(RuleAlign & 1))
                            RuleFlags |= 8;
                        else if (True(RuleAlign & 2))
                            RuleFlags |= 4;

                        RuleId = tern.TerCreateHtmlRule(RuleType, RuleWidth, RuleHeight, RuleColor, RuleFlags);

                        // Paragraph flags in 395267 and the paragraph colors are reset.
                        hc.ResetUintFlag(ref grp.ParaFlags, 395267);

                        grp.ParaBkColor = grp.ParaBorderColor = hc.CLR_WHITE;
                        grp.OverrideFontId = RuleId;

                        html.OutBuf += '\u0018';
                        html.OutBufLen++;

                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        grp.OverrideFontId = 0;
                    }
                    else
                    {
                        // SetRuleParam writes the rule's indents, spacing, shading and flags onto
                        // the level.
                        SetRuleParam(RuleWidth, RuleHeight, RuleAlign, ref grp.LeftIndent, ref grp.RightIndent, ref grp.FirstIndent,
                                    ref grp.SpaceBefore, ref grp.SpaceAfter, ref grp.SpaceBetween, ref grp.shading,
                                    ref grp.ParaFlags);

                        // A non-black border color drops the shading and border space.
                        if (grp.ParaBorderColor != tcc.CLR_BLACK)
                        {
                            grp.shading = 0;
                            grp.ParaBorderSpace = 0;
                        }

                        // Misc flag 3 marks the paragraph as a rule, and ParaAux1Id starts from 0.
                        SetFlagMisc(ref group[l].AuxFlags, 3);
                        grp.ParaAux1Id = 0;

                        // ParaAux1Id packs the width in its low part, a percent as is or an
                        // absolute width through TwipsToScrX.
                        if (RuleWidth >= 0)
                            grp.ParaAux1Id |= RuleWidth;
                        else grp.ParaAux1Id |= TwipsToScrX(RuleWidth);

                        // Center or right is shifted left by 16; 50% centered gives 50 | 65536 =
                        // 65586.
                        if (RuleAlign == 1 || RuleAlign == 2)
                            grp.ParaAux1Id |= (RuleAlign << 16);
                    }

                    // Both rule styles end with a ParaChar flush and give the level back.
                    html.OutBuf += e.ParaChar;
                    html.OutBufLen++;

                    if (!SendHtmlText(html))
                        goto LoopErrExit;

                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    // The outer group's object flags are cleared, so a table or div after the rule
                    // owes no paragraph.
                    outer = GetOuterGroup(html, html.GroupLevel);

                    group[outer].TextAftObject = group[outer].ParaAftObject = false;

                    goto SkipRest1;
                } // hr

                // h1 to h7 restyle the paragraph on level l.
                if (OurCmp(html.CurWord, "h1")
                    || OurCmp(html.CurWord, "h2")
                    || OurCmp(html.CurWord, "h3")
                    || OurCmp(html.CurWord, "h4")
                    || OurCmp(html.CurWord, "h5")
                    || OurCmp(html.CurWord, "h6")
                    || OurCmp(html.CurWord, "h7"))
                {
                    // The level is the digit after h, so "h3" gives 3; the clamp keeps it within
                    // 0..7.
                    HdrLevel = html.CurWord[1] - '0';
                    if (HdrLevel <= 0)
                        HdrLevel = 0;
                    if (HdrLevel > 7)
                        HdrLevel = 7;

                    // The previous line ends before the heading state is applied.
                    if (!TerminatePrevLine(html, true))
                        goto LoopErrExit;

                    // Default STYLE props for this type of HTML tag
                    hc.ResetUintFlag(ref group[l].ParaFlags, 65776);
                    // style is zeroed, then ParaFlags keeps only 3075, the alignment bits 1, 2,
                    // 1024 and 2048.
                    group[l].style = 0;

                    group[l].ParaFlags &= 3075;

                    // Inside a center tag the alignment becomes center alone.
                    if (group[l].InCenterTag)
                    {
                        group[l].ParaFlags = hc.ResetUintFlag(ref group[l].ParaFlags, 3075);
                        group[l].ParaFlags |= 1;
                    }

                    // If INLINE STYLE props from STYLE tag or inline style
                    SetStyleInfo(html, l);
                    // SetStyleInfo runs before the tag's ALIGN and style attributes, so those
                    // override style rules.
                    SetFlagHdr(ref group[l].AuxFlags, HdrLevel);

                    if (html.GroupBegin)
                    {
                        // The font index equals the heading level, 1 through 7.
                        if (HdrLevel == 1) group[l].font = 1;
                        else if (HdrLevel == 2) group[l].font = 2;
                        else if (HdrLevel == 3) group[l].font = 3;
                        else if (HdrLevel == 4) group[l].font = 4;
                        else if (HdrLevel == 5) group[l].font = 5;
                        else if (HdrLevel == 6) group[l].font = 6;
                        else if (HdrLevel == 7) group[l].font = 7;

                        // HTML ATTRIB OVERIDES
                        if (ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out e.TempString))
                        {
                            // ALIGN replaces the alignment bits: right 2, center or middle 1,
                            // justify 2048, anything else left 1024.
                            l = html.GroupLevel;
                            group[l].ParaFlags = hc.ResetUintFlag(ref group[l].ParaFlags, 3075);

                            if (OurCmp(e.TempString, "right"))
                            {
                                group[l].ParaFlags |= 2;
                            }
                            else if (OurCmp(e.TempString, "center")) group[l].ParaFlags |= 1;
                            else if (OurCmp(e.TempString, "middle")) group[l].ParaFlags |= 1;
                            else if (OurCmp(e.TempString, "justify")) group[l].ParaFlags |= 2048;
                            else group[l].ParaFlags |= 1024;
                        }

                        // HTML STYLE OVERRIDES
                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            // Inline style indents go into the level; text-align then ORs its bit
                            // in without clearing an ALIGN bit first.
                            ExtractHtmlIndent(html, StyleAttr, ref group[l].LeftIndent, ref group[l].RightIndent, ref group[l].FirstIndent, ref unused);

                            if (ExtractSpanStyleAttrib(StyleAttr, "text-align", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "right"))
                                {
                                    group[l].ParaFlags |= 2;
                                }
                                else if (OurCmp(e.TempString, "center")) group[l].ParaFlags |= 1;
                                else if (OurCmp(e.TempString, "justify")) group[l].ParaFlags |= 2048;
                                else group[l].ParaFlags |= 1024;
                            }
                        }

                        ReadFontStyles(html);
                    }
                    else
                    {
                        // in a group and we encounter the end of the tag.
                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        // After the level is given back, the outer level's alignment bits are
                        // cleared.
                        l = html.GroupLevel;
                        group[l].ParaFlags = hc.ResetUintFlag(ref group[l].ParaFlags, 3075);
                    }

                    goto SkipRest1;
                }

                // a: anchors carry names and links as fields on the text between their tags.
                if (OurCmp(html.CurWord, "a"))
                {
                    if (html.GroupBegin)
                    {
                        len = html.CtrlArgs.Length;

                        // Pending text is flushed so it does not fall inside the new anchor.
                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        // An anchor still open on this level is closed first.
                        if (group[l].InAnchor)
                        {
                            if (!html.AnchorTextFound)
                            {
                                html.OutBuf += '\u001C';
                                html.OutBufLen++;
                                if (!SendHtmlText(html))
                                    goto LoopErrExit;
                            }

                            // The open anchor's element count and group level are given back, and
                            // l follows.
                            if (html.EleLevel[0] > 0)
                                html.EleLevel[0]--;
                            if (html.GroupLevel > 0)
                                html.GroupLevel--;

                            l = html.GroupLevel;
                        }

                        // name adds a tag with TerAppendTag(1, ...).
                        if (ExtractHtmlAttrib(html.CtrlArgs, "name", out e.TempString))
                        {
                            tern.TerAppendTag(1, e.TempString, "", 0);

                            // FieldId 14 takes the tag's arguments as field code, with &amp;
                            // turned into &.
                            html.FieldId = 14;
                            html.FieldCode = html.CtrlArgs;
                            html.FieldCode = html.FieldCode.Replace("&amp;", "&");
                        }

                        // href is reported through FireLinkUrl after XlateHexChars, which is
                        // skipped when HtsFlags bit 4194304 is set.
                        found = ExtractHtmlAttrib(html.CtrlArgs, "HREF", out e.TempString);
                        if (found)
                        {
                            if (!True(e.HtsFlags & 4194304))
                                XlateHexChars(ref e.TempString);

                            e.FireLinkUrl(e.TempString);

                            SaveWord = html.CurWord;
                            SaveCtrlWord = group[l].ControlWord;

                            // CurWord and ControlWord are set to alink for one SetStyleInfo call
                            // so link style rules apply, then restored.
                            html.CurWord = "alink";
                            group[l].ControlWord = "alink";

                            SetStyleInfo(html, l);

                            html.CurWord = SaveWord;
                            group[l].ControlWord = SaveCtrlWord;

                            // Without a style color the link color is used.
                            if (False(group[l].StyPropUsed & 256))
                                group[l].TextColor = e.LinkColor;

                            // Style bit 16384 plus e.LinkStyle mark the link text; FieldId 14
                            // carries the arguments as for name.
                            group[l].style |= 16384 | e.LinkStyle;
                            group[l].InLinkAnchor = true;

                            html.FieldId = 14;
                            html.FieldCode = html.CtrlArgs;
                            html.FieldCode = html.FieldCode.Replace("&amp;", "&");
                        }

                        ReadFontStyles(html);

                        if (group[l].sty.position == 1 && l > 0 && group[l - 1].sty.position == 2)
                        {
                            group[l].ParaFlags |= 2;
                        }

                        group[l].InAnchor = true;
                        // AnchorTextFound starts false; EleLevel[0] counts open anchors and gates
                        // the end tag.
                        html.AnchorTextFound = false;
                        html.EleLevel[0]++;
                    }

                    // The end tag acts only while an anchor is open and the level is above 0, so
                    // an unmatched </a> does nothing.
                    if (html.GroupEnd && html.EleLevel[0] > 0 && html.GroupLevel > 0)
                    {
                        if (!html.AnchorTextFound)
                        {
                            // insert a phony anchor char to make TE interpret it as a pure
                            // hyperlink, and not a user-entered field

                            SaveTextFound = html.ParaTextFound;
                            // Style bit 64 is set only while the placeholder is flushed.
                            SaveStyle = group[l].style;

                            group[l].style |= 64;

                            html.OutBuf += '\u001C';
                            html.OutBufLen++;
                            if (!SendHtmlText(html))
                                goto LoopErrExit;

                            // ParaTextFound and style are restored so the placeholder does not
                            // count as paragraph text.
                            html.ParaTextFound = SaveTextFound;
                            group[l].style = SaveStyle;
                        }

                        if (group[l].sty.position == 1 && l > 0 && group[l - 1].sty.position == 2)
                        {
                            html.OutBuf += '\u0015';
                            html.OutBufLen++;
                            if (!SendHtmlText(html))
                                goto LoopErrExit;
                        }

                        // CanDescend decides whether the level is given back; the anchor count and
                        // field state are reset either way.
                        if (CanDescend(html))
                            html.GroupLevel--;
                        html.EleLevel[0]--;

                        html.FieldId = 0;
                        html.FieldCode = "";
                    }

                    goto SkipRest1;
                } //link

                // ssfield marks text as a page number or page count field.
                if (OurCmp(html.CurWord, "ssfield"))
                {
                    if (html.GroupBegin)
                    {
                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        html.FieldId = 0;
                        html.FieldCode = "";

                        // name PageNo gives FieldId 1 and PageCount gives 5; any other name leaves
                        // 0.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "name", out e.TempString))
                        {
                            if (strcmpi(e.TempString, "PageNo") == 0)
                                html.FieldId = 1;
                            else if (strcmpi(e.TempString, "PageCount") == 0)
                                html.FieldId = 5;
                        }

                        // code is read only for a recognized name.
                        if (html.FieldId > 0)
                        {
                            if (ExtractHtmlAttrib(html.CtrlArgs, "code", out e.TempString))
                            {
                                html.FieldCode = e.TempString;
                            }
                        }
                    }
                    else		// end group
                    {
                        // The end tag flushes the text gathered inside while FieldId and FieldCode
                        // are still set, and only then clears them.
                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        html.FieldId = 0;
                        html.FieldCode = "";
                    }

                    goto SkipRest1;
                }

                // font writes its attributes to the record at the current GroupLevel.
                if (OurCmp(html.CurWord, "font"))
                {
                    FontGroup = group[html.GroupLevel];

                    if (html.GroupBegin)
                    {
                        // PushFontStack here pairs with PopFontStack at the end tag.
                        PushFontStack(html);

                        SetStyleInfo(html, html.GroupLevel);

                        // A color attribute beats a style color (bit 256).
                        if (ExtractHtmlAttrib(html.CtrlArgs, "color", out e.TempString))
                        {
                            FontGroup.TextColor = ExtractColor(e.TempString);
                        }
                        else if (True(FontGroup.StyPropUsed & 256))
                            FontGroup.TextColor = FontGroup.StyColor;

                        // face keeps the first name before a comma, so "Arial, sans-serif" gives
                        // Arial.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "face", out e.TempString))
                        {
                            UseFace = true;
                            start = e.TempString.IndexOf(",");

                            if (start > 0)
                                e.TempString = e.TempString.Substring(0, start);

                            // When the level's font is 12, the index pre sets, a face that is not
                            // available is ignored.
                            if (group[l].font == 12)
                            {
                                if (!tern.TerIsAvailableFont(e.TempString))
                                    UseFace = false;
                            }

                            if (UseFace)
                                FontGroup.FontFace = e.TempString;
                        }

                        // size with a sign is relative to e.BaseFontSize; without a sign it is
                        // stored as 100 plus the value.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "size", out e.TempString))
                        {
                            if (e.TempString.Length > 0 && (e.TempString[0] == '-' || e.TempString[0] == '+'))
                            {
                                delta = ToInt(e.TempString.Substring(1));

                                if (e.TempString[0] == '-')
                                    delta = -delta;

                                // Base 3 with "+2" gives 5.
                                FontGroup.FontSize = e.BaseFontSize + delta;

                                // A result below 1 from a non-zero delta is raised to 1, so base 3
                                // with "-5" gives 1.
                                if (FontGroup.FontSize < 1 && Math.Abs(delta) > 0)
                                    FontGroup.FontSize = 1;
                            }
                            else
                            {
                                // "4" gives 104, and "0" or a negative value gives 101.
                                FontGroup.FontSize = 100 + ToInt(e.TempString);
                                if (!(FontGroup.FontSize > 100))
                                    FontGroup.FontSize = 101;
                            }
                            // PointSize is cleared whenever size was read.
                            FontGroup.PointSize = 0F;
                        }

                        ReadFontStyles(html);
                    }
                    else
                    {
                        // A font end tag pops the font stack; the level is given back only when
                        // CanDescend allows.
                        PopFontStack(html);
                        if (html.GroupLevel > 0 && CanDescend(html))
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // span can change height, display, direction and font on its level.
                if (OurCmp(html.CurWord, "span"))
                {
                    FontGroup = group[html.GroupLevel];

                    if (html.GroupBegin)
                    {
                        height = 0;
                        group[l].IsBlock = false;

                        // A positive style height goes to the parent level's ParaHeight.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            if (ExtractSpanStyleAttrib(StyleAttr, "height", out attr))
                            {
                                height = SizeToTwips(attr, true, true, ref pct);
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "display", out attr))
                            {
                                if (strcmpi(attr, "block") == 0)
                                {
                                    if (!html.ParaEnded)
                                        SendMarker(html, '\u000F', false);
                                    group[l].IsBlock = true;
                                }
                                else if (strcmpi(attr, "none") == 0)
                                {
                                    // display:none sets style bit 64.
                                    group[l].style |= 64;
                                }
                            }
                        }

                        if (height > 0 && l > 0)
                            group[l - 1].ParaHeight = height;

                        // dir rtl or ltr sets CharFlow 2 or 1; without dir, CharFlow returns to 0
                        // unless the paragraph flow is 2.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "dir", out e.TempString))
                        {
                            if (OurCmp(e.TempString, "rtl"))
                                group[l].CharFlow = 2;
                            else if (OurCmp(e.TempString, "ltr"))
                                group[l].CharFlow = 1;
                        }
                        else if (group[l].ParaFlow != 2)
                            group[l].CharFlow = 0;

                        // The font stack push, style rules and font styles follow the attribute
                        // reads, in that order.
                        PushFontStack(html);
                        SetStyleInfo(html, html.GroupLevel);
                        ReadFontStyles(html);
                    }

                    if (html.GroupEnd)
                    {
                        // A block span sends another break at its end when the paragraph is still
                        // open.
                        if (group[l].IsBlock)
                        {
                            if (!html.ParaEnded)
                                SendMarker(html, '\u000F', false);
                        }

                        // The font stack is popped on every span end, as with font.
                        PopFontStack(html);
                        if (html.GroupLevel > 0 && CanDescend(html))
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // form is skipped while e.InRtfToHtml. The begin tag ends the line and adds a new
                // form at index TotalForms.
                if (OurCmp(html.CurWord, "form") && !e.InRtfToHtml)
                {
                    if (html.GroupBegin)
                    {
                        if (!TerminatePrevLine(html, true))
                            goto LoopErrExit;

                        // ExpandForms is called when TotalForms has reached MaxForms.
                        if (!(e.TotalForms < e.MaxForms))
                            ExpandForms();

                        // CurForm stays set until the form end tag, so fields in between attach to
                        // this form.
                        html.CurForm = e.TotalForms;

                        e.TotalForms++;
                        e.form[html.CurForm] = new hc.ClsForm().init();
                        form = e.form[html.CurForm];

                        // METHOD GET gives 0 and any other value 1.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "METHOD", out e.TempString))
                        {
                            if (OurCmp(e.TempString, "GET"))
                                form.method = 0;
                            else
                                form.method = 1;
                        }

                        if (ExtractHtmlAttrib(html.CtrlArgs, "ACTION", out e.TempString))
                        {
                            form.action = e.TempString;
                        }

                        // An empty NAME leaves the name null.
                        form.name = null;
                        if (ExtractHtmlAttrib(html.CtrlArgs, "NAME", out e.TempString))
                        {
                            if (e.TempString.Length > 0)
                            {
                                form.name = e.TempString;
                            }
                        }

                        group[l].AuxFlags |= 4096;
                    }
                    else	// end group
                    {
                        // Form end: the form index goes to ParaAux1Id.
                        if (html.CurForm >= 0)
                        {
                            group[l].ParaAux1Id = html.CurForm;

                            // If the paragraph had ended but the form holds a field other than
                            // type 6 (HIDDEN), ParaEnded is set false so TerminatePrevLine has a
                            // line to end.
                            if (html.ParaEnded)
                            {
                                // The scan stops at the first such field; i equal to TotalFields
                                // means none was found.
                                for (i = 0; i < e.TotalFields; i++)
                                {
                                    if (e.InField[i].FormId != html.CurForm)
                                        continue;
                                    if (e.InField[i].type == 6)
                                        continue;
                                    break;
                                } // for

                                if (i < e.TotalFields)
                                    html.ParaEnded = false;
                            }
                        }

                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        if (!TerminatePrevLine(html, true))
                            goto LoopErrExit;

                        // With a script object present the form is added to it.
                        if (e.ScriptObject != 0)
                            AddFormToScript(html.CurForm);

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        // CurForm and CurField return to -1 after the form.
                        html.CurForm = -1;
                        html.CurField = -1;
                    }

                    goto SkipRest1;
                }

                // input is handled at its begin tag only.
                if (OurCmp(html.CurWord, "input") && html.GroupBegin)
                {
                    // With no current form, the first default form is used, or one is created and
                    // marked IsDefForm.
                    if (html.CurForm < 0)
                    {
                        for (i = 0; i < e.TotalForms; i++)
                        {
                            if (e.form[i].IsDefForm)
                                break;
                        }

                        if (i < e.TotalForms)
                            html.CurForm = i;
                        else
                        {
                            if (!(e.TotalForms < e.MaxForms))
                                ExpandForms();

                            html.CurForm = e.TotalForms;

                            e.TotalForms++;
                            e.form[html.CurForm] = new hc.ClsForm().init();
                            form = e.form[html.CurForm];
                            form.name = null;
                            form.IsDefForm = true;
                        }
                    }

                    // ExpandFields is called when full; the field is built only if TotalFields is
                    // below MaxFields afterwards.
                    if (!(e.TotalFields < e.MaxFields))
                        ExpandFields();

                    field = e.InField[e.TotalFields];

                    if (e.TotalFields < e.MaxFields)
                    {
                        html.CurField = e.TotalFields;
                        e.TotalFields++;

                        e.InField[html.CurField] = new hc.ClsField().init();
                        field = e.InField[html.CurField];
                        field.FormId = html.CurForm;
                        // CtlId comes from the global e.NextFieldId and FieldNo from the form's
                        // own counter; both advance by one.
                        field.CtlId = e.NextFieldId;
                        field.FieldNo = e.form[html.CurForm].FieldCount;
                        e.form[html.CurForm].FieldCount++;
                        e.NextFieldId++;

                        // TYPE maps to field types: TEXT 0, RADIO 1, BUTTON and SUBMIT 2, RESET 3,
                        // CHECKBOX 5, HIDDEN 6, PASSWORD 7, IMAGE 8; other values keep what init
                        // set.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "TYPE", out e.TempString))
                        {
                            if (OurCmp(e.TempString, "TEXT")) field.type = 0;
                            else if (OurCmp(e.TempString, "CHECKBOX")) field.type = 5;
                            else if (OurCmp(e.TempString, "RADIO")) field.type = 1;
                            else if (OurCmp(e.TempString, "BUTTON")) field.type = 2;
                            else if (OurCmp(e.TempString, "SUBMIT")) field.type = 2;
                            else if (OurCmp(e.TempString, "RESET")) field.type = 3;
                            else if (OurCmp(e.TempString, "HIDDEN")) field.type = 6;
                            else if (OurCmp(e.TempString, "PASSWORD")) field.type = 7;
                            else if (OurCmp(e.TempString, "IMAGE")) field.type = 8;
                        }

                        if (ExtractHtmlAttrib(html.CtrlArgs, "NAME", out e.TempString))
                        {
                            field.name = e.TempString;
                        }

                        // VALUE passes through XlateInputValue before being stored in pData.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "VALUE", out e.TempString))
                        {
                            attr = e.TempString;

                            XlateInputValue(html, ref attr);

                            field.pData = attr;
                        }

                        // SIZE defaults to 40 and MAXLENGTH to 0.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "SIZE", out e.TempString))
                        {
                            field.size = ToInt(e.TempString);
                        }
                        else field.size = 40;

                        if (ExtractHtmlAttrib(html.CtrlArgs, "MAXLENGTH", out e.TempString))
                        {
                            field.MaxLength = ToInt(e.TempString);
                        }
                        else field.MaxLength = 0;

                        // CHECKED sets iData 1 unless its value is no or false.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "CHECKED", out e.TempString))
                        {
                            if (strcmpi(e.TempString, "no") != 0 && strcmpi(e.TempString, "false") != 0)
                                field.iData = 1;
                        }

                        /* onclick, onselect, ondblclick, onfocus, onblur, onkey*, onmouse* */

                        if (ExtractHtmlAttrib(html.CtrlArgs, "ONCLICK", out e.TempString))
                        {
                            field.OnClick = e.TempString;
                        }

                        if (ExtractHtmlAttrib(html.CtrlArgs, "ONCHANGE", out e.TempString))
                        {
                            field.OnChange = e.TempString;
                        }

                        // Hidden fields neither flush text nor reopen the paragraph.
                        if (field.type != 6 && !SendHtmlText(html))
                            goto LoopErrExit;

                        // The alignment bits in 3075 are cleared; a style text-align sets one
                        // again.
                        hc.ResetUintFlag(ref group[l].ParaFlags, 3075);

                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                            if (ExtractSpanStyleAttrib(StyleAttr, "text-align", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "right"))
                                {
                                    group[l].ParaFlags |= 2;
                                }
                                else if (OurCmp(e.TempString, "center")) group[l].ParaFlags |= 1;
                                else if (OurCmp(e.TempString, "justify")) group[l].ParaFlags |= 2048;
                                else group[l].ParaFlags |= 1024;
                            }

                        // ImportHtmlData with kind 6 places the field; failure returns 2 through
                        // LoopErrExit1.
                        if (!ImportHtmlData(6, group[l], group[l], null))
                            goto LoopErrExit1;

                        if (field.type != 6)
                            html.ParaEnded = false;

                        html.CurField = -1;
                    }

                    // A default form is current only for one field: CurForm goes back to -1 so the
                    // next field searches again.
                    if (e.form[html.CurForm].IsDefForm)
                        html.CurForm = -1;

                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // textarea uses the same form lookup as input.
                if (OurCmp(html.CurWord, "textarea") && !e.InRtfToHtml)
                {
                    if (html.GroupBegin)
                    {
                        // InnerObjectLevel records this level on the group before anything else
                        // changes.
                        group[l].InnerObjectLevel = l;

                        if (!SendHtmlText(html))
                            goto LoopErrExit;

                        if (html.CurForm < 0)
                        {
                            for (i = 0; i < e.TotalForms; i++)
                            {
                                if (e.form[i].IsDefForm)
                                    break;
                            }

                            if (i < e.TotalForms)
                                html.CurForm = i;
                            else
                            {
                                if (!(e.TotalForms < e.MaxForms))
                                    ExpandForms();

                                html.CurForm = e.TotalForms;

                                e.TotalForms++;
                                e.form[html.CurForm] = new hc.ClsForm().init();
                                form = e.form[html.CurForm];
                                form.name = null;
                                form.IsDefForm = true;
                            }
                        }

                        if (!(e.TotalFields < e.MaxFields))
                            ExpandFields();

                        field = e.InField[e.TotalFields];

                        if (e.TotalFields < e.MaxFields)
                        {
                            html.CurField = e.TotalFields;
                            e.TotalFields++;

                            e.InField[html.CurField] = new hc.ClsField().init();
                            field = e.InField[html.CurField];
                            field.FormId = html.CurForm;
                            field.CtlId = e.NextFieldId;

                            // The field is type 4.
                            field.type = 4;
                            e.NextFieldId++;

                            if (ExtractHtmlAttrib(html.CtrlArgs, "NAME", out e.TempString))
                            {
                                field.name = e.TempString;
                            }

                            // ROWS defaults to 3 and COLS to 40.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "ROWS", out e.TempString))
                            {
                                field.rows = ToInt(e.TempString);
                            }
                            else field.rows = 3;

                            if (ExtractHtmlAttrib(html.CtrlArgs, "COLS", out e.TempString))
                            {
                                field.cols = ToInt(e.TempString);
                            }
                            else field.cols = 40;

                            // MaxLength is rows times cols plus one, 3 * 40 + 1 = 121 by default.
                            field.MaxLength = (field.rows * field.cols) + 1;
                            field.pData = "";

                            /* onclick, onselect, ondblclick, onfocus, onblur, onkey*, onmouse* */

                            if (ExtractHtmlAttrib(html.CtrlArgs, "ONCLICK", out e.TempString))
                            {
                                field.OnClick = e.TempString;
                            }

                            if (ExtractHtmlAttrib(html.CtrlArgs, "ONCHANGE", out e.TempString))
                            {
                                field.OnChange = e.TempString;
                            }
                        }

                        group[l].CopyCtrlArgs = html.CtrlArgs;

                        // CtrlArgs is kept on level l for the end tag, then PushHtmlGroup runs.
                        PushHtmlGroup(html);

                        // The local group is re-read from html.group, the array the push left
                        // there.
                        group = html.group;
                        group[html.GroupLevel].InnerObjectLevel = html.GroupLevel;
                    }
                    else
                    {
                        // The end tag with a form flushes the gathered text first.
                        if (html.CurForm >= 0)
                        {
                            if (!SendHtmlText(html))
                                goto LoopErrExit;

                            // The level is given back and l re-read before CtrlArgs is restored
                            // from that level; the level is lowered once more further down, twice
                            // in all.
                            if (html.GroupLevel > 0)
                                html.GroupLevel--;

                            l = html.GroupLevel;

                            html.CtrlArgs = group[l].CopyCtrlArgs;

                            if (!ImportHtmlData(6, group[l], group[l], null))
                                goto LoopErrExit1;

                            // The field is placed and then resized through AdjustTextBoxHeight
                            // while CurField still points to it.
                            AdjustTextBoxHeight(html, e.InField[html.CurField]);

                            html.CurField = -1;
                        }

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // select uses the same form lookup as input.
                if (OurCmp(html.CurWord, "select") && !e.InRtfToHtml)
                {
                    if (html.GroupBegin)
                    {
                        if (html.CurForm < 0)
                        {
                            for (i = 0; i < e.TotalForms; i++)
                            {
                                if (e.form[i].IsDefForm)
                                    break;
                            }

                            if (i < e.TotalForms) html.CurForm = i;
                            else
                            {
                                if (!(e.TotalForms < e.MaxForms))
                                    ExpandForms();

                                html.CurForm = e.TotalForms;

                                e.TotalForms++;
                                e.form[html.CurForm] = new hc.ClsForm().init();
                                form = e.form[html.CurForm];
                                form.name = null;
                                form.IsDefForm = true;
                            }
                        }

                        if (!(e.TotalFields < e.MaxFields))
                            ExpandFields();

                        field = e.InField[e.TotalFields];
                        // The pending text is flushed only when there is room for the field.
                        if (e.TotalFields < e.MaxFields)
                        {
                            if (!SendHtmlText(html))
                                goto LoopErrExit;

                            html.CurField = e.TotalFields;
                            e.TotalFields++;

                            e.InField[html.CurField] = new hc.ClsField().init();
                            field = e.InField[html.CurField];
                            field.FormId = html.CurForm;
                            field.CtlId = e.NextFieldId;
                            // The field is type 9, and iData -1 is the index of the last option
                            // before any exist.
                            field.type = 9;
                            field.iData = -1;
                            e.NextFieldId++;

                            // Room for 50 items, with 51 slots allocated.
                            field.pItem = new hc.ClsSelectItem[51];
                            field.MaxItems = 50;

                            if (ExtractHtmlAttrib(html.CtrlArgs, "NAME", out e.TempString))
                            {
                                field.name = e.TempString;
                            }

                            if (ExtractHtmlAttrib(html.CtrlArgs, "MULTIPLE", out e.TempString))
                            {
                                field.multiple = true;
                            }

                            // SIZE defaults to 5 for MULTIPLE and 1 otherwise.
                            if (ExtractHtmlAttrib(html.CtrlArgs, "SIZE", out e.TempString))
                            {
                                field.size = ToInt(e.TempString);
                            }
                            else
                            {
                                if (field.multiple)
                                    field.size = 5;
                                else
                                    field.size = 1;
                            }

                            /* onclick, onselect, ondblclick, onfocus, onblur, onkey*, onmouse* */

                            if (ExtractHtmlAttrib(html.CtrlArgs, "ONCLICK", out e.TempString))
                            {
                                field.OnClick = e.TempString;
                            }

                            if (ExtractHtmlAttrib(html.CtrlArgs, "ONCHANGE", out e.TempString))
                            {
                                field.OnChange = e.TempString;
                            }
                        }
                    }
                    else
                    {
                        // The select end tag places the field with ImportHtmlData and clears
                        // CurField.
                        if (html.CurForm >= 0)
                        {
                            if (!SendHtmlText(html))
                                goto LoopErrExit;

                            if (!ImportHtmlData(6, group[l], group[l], null))
                                goto LoopErrExit1;

                            html.CurField = -1;
                        }

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // option is added only while a form and a field are current.
                if (OurCmp(html.CurWord, "option") && html.GroupBegin && !e.InRtfToHtml)
                {
                    if (html.CurForm >= 0 && html.CurField >= 0)
                    {
                        if (!(e.TotalFields < e.MaxFields))
                            ExpandFields();

                        field = e.InField[html.CurField];
                        if (e.TotalFields < e.MaxFields)
                        {
                            if (!SendHtmlText(html))
                                goto LoopErrExit;

                            // iData becomes the new option's index.
                            field.iData++;

                            // At the limit the list grows by 50: iData 50 with MaxItems 50 raises
                            // it to 100 and the array to 101.
                            if (!(field.iData < field.MaxItems))
                            {
                                field.MaxItems += 50;
                                field.pItem = ReAlloc(field.pItem, field.MaxItems + 1);
                            }

                            // Each option starts with empty text, takes SELECTED as a flag and
                            // value as pValue.
                            item = field.pItem[field.iData] = new hc.ClsSelectItem().init();
                            item.pText = "";

                            if (ExtractHtmlAttrib(html.CtrlArgs, "SELECTED", out e.TempString))
                            {
                                item.selected = true;
                            }

                            if (ExtractHtmlAttrib(html.CtrlArgs, "value", out e.TempString))
                            {
                                item.pValue = e.TempString;
                            }
                        }
                    }
                    if (html.GroupLevel > 0)
                        html.GroupLevel--;
                    goto SkipRest1;
                }

                // img is placed by ImportHtmlData kind 5; failure returns 2.
                if (OurCmp(html.CurWord, "img") && html.GroupBegin)
                {
                    if (!ImportHtmlData(5, group[l], group[l], null))
                        goto LoopErrExit1;

                    if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    // The text-after-block flag is set using l from before the level was given
                    // back.
                    SetFlagTextAftNestedBlockTag(html, l, true);

                    goto SkipRest1;
                }

                // ol, ul, menu, dl and dir. The begin tag ends the previous line, sets list type,
                // numbering or bullet, and creates editor list entries for ol and ul; the end tag
                // closes the last item's paragraph.
                if (OurCmp(html.CurWord, "ol")
                    || OurCmp(html.CurWord, "ul")
                    || OurCmp(html.CurWord, "menu")
                    || OurCmp(html.CurWord, "dl")
                    || OurCmp(html.CurWord, "dir"))
                {
                    if (html.GroupBegin)
                    {
                        pct = false;
                        HasBullet = false;
                        BulletChar = 0;

                        // ol and ul start with no open item.
                        if (strcmpi(html.CurWord, "ol") == 0 || strcmpi(html.CurWord, "ul") == 0)
                            group[l].LiIsOpen = false;

                        // A level that already carries a list type counts as a nested list.
                        NestedList = (l > 0 && group[l].ListType > 0);

                        hc.ResetUintFlag(ref group[l].ParaFlags, 65776);

                        // Only top lists get extra space before them.
                        AddSpace = !NestedList;

                        // margin-top: 0 removes that space for top lists too.
                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            if (ExtractSpanStyleAttrib(StyleAttr, "margin-top", out attr))
                            {
                                margin = SizeToTwips(attr, true, true, ref pct);
                                if (margin == 0)
                                    AddSpace = false;
                            }
                        }

                        // TerminatePrevLine2 ends the line before the list formatting is applied.
                        if (!TerminatePrevLine2(html, AddSpace, true))
                            goto LoopErrExit;

                        hc.ResetUintFlag(ref group[l].ParaFlags, 393216);

                        // ol and ul start with SpaceBefore 240.
                        if (strcmpi(html.CurWord, "ol") == 0 || strcmpi(html.CurWord, "ul") == 0)
                            group[l].SpaceBefore = 240;

                        SetStyleInfo(html, l);

                        // ListType: ol 1, ul 2, menu 3, dir 4, dl 5; the matching list type flag
                        // goes into AuxFlags.
                        if (OurCmp(html.CurWord, "ol")) ListType = 1;
                        else if (OurCmp(html.CurWord, "ul")) ListType = 2;
                        else if (OurCmp(html.CurWord, "menu")) ListType = 3;
                        else if (OurCmp(html.CurWord, "dl")) ListType = 5;
                        else ListType = 4;

                        if (ListType == 1)
                            SetFlagListType(ref group[l].AuxFlags, 1);
                        else if (ListType == 2)
                            SetFlagListType(ref group[l].AuxFlags, 2);
                        else if (ListType == 3)
                            SetFlagListType(ref group[l].AuxFlags, 3);
                        else if (ListType == 5)
                            SetFlagListType(ref group[l].AuxFlags, 5);
                        else if (ListType == 4)
                            SetFlagListType(ref group[l].AuxFlags, 4);

                        // A style bullet character (StyProp2Used bit 8192) is used first.
                        if (True(group[l].StyProp2Used & 8192))
                        {
                            BulletChar = group[l].sty.BltChar;
                            HasBullet = true;
                        }
                        else
                        {
                            // Otherwise numbering defaults to 0 for ol and 23 for the other list
                            // tags.
                            group[l].ListNumType = (ListType == 1) ? 0 : 23;

                            if (True(group[l].StyProp2Used & 8192))
                            {
                                if (ListType == 2)
                                {
                                    BulletChar = group[l].sty.BltChar;
                                    HasBullet = true;
                                }
                                else if (ListType == 1) group[l].ListNumType = group[l].sty.ListType;
                            }
                            else if (ListType == 1 && ExtractHtmlAttrib(html.CtrlArgs, "type", out attr))
                            {
                                // The ol type attribute is compared case-sensitively: A 3, a 4, I
                                // 1, i 2.
                                if (attr == "A") group[l].ListNumType = 3;
                                else if (attr == "a") group[l].ListNumType = 4;
                                else if (attr == "I") group[l].ListNumType = 1;
                                else if (attr == "i") group[l].ListNumType = 2;
                            }
                            else if (ListType == 2 && ExtractHtmlAttrib(html.CtrlArgs, "type", out attr))
                            {
                                // The ul type attribute gives disc 1, circle 111 or square 3;
                                // other values clear HasBullet again.
                                HasBullet = true;

                                if (strcmpi(attr, "disc") == 0) BulletChar = 1;
                                else if (strcmpi(attr, "circle") == 0) BulletChar = 111;
                                else if (strcmpi(attr, "square") == 0) BulletChar = 3;
                                else HasBullet = false;
                            }
                        }

                        group[l].ListStart = 1;

                        // start is read only for ol; ListStart defaults to 1.
                        if (ListType == 1 && ExtractHtmlAttrib(html.CtrlArgs, "start", out attr))
                        {
                            group[l].ListStart = ToInt(attr);
                        }

                        if (ExtractHtmlAttrib(html.CtrlArgs, "hidden", out e.TempString))
                        {
                            group[l].style |= 64;
                        }

                        // Bullet color, size, style and face start from the level's text settings.
                        html.BltColor = group[l].TextColor;
                        html.BltSize = SizeToPointSize(group[l].FontSize, group[l].PointSize, 0);
                        html.BltStyle = group[l].style;
                        html.BltFontFace = group[l].FontFace;

                        // A style font face, point size and color override them.
                        if (True(group[l].StyPropUsed & 128))
                            html.BltFontFace = group[l].FontFace;
                        if (True(group[l].StyPropUsed & 64))
                            html.BltSize = group[l].PointSize;
                        if (True(group[l].StyPropUsed & 256))
                            group[l].BulletColor = group[l].StyColor;

                        // The bits in 16640 of GrpStyProp2Used are cleared before the list's own
                        // style is read.
                        hc.ResetUintFlag(ref group[l].GrpStyProp2Used, 16640);

                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            // list-style-type is read in two passes. The first sets the numbering
                            // type and makes the list ordered, or for none sets 255 and makes it a
                            // bullet list.
                            if (ExtractSpanStyleAttrib(StyleAttr, "list-style-type", out e.TempString))
                            {
                                if (strcmpi(e.TempString, "lower-roman") == 0)
                                {
                                    group[l].ListNumType = 2;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "upper-roman") == 0)
                                {
                                    group[l].ListNumType = 1;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "lower-alpha") == 0)
                                {
                                    group[l].ListNumType = 4;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "upper-alpha") == 0)
                                {
                                    group[l].ListNumType = 3;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "lower-latin") == 0)
                                {
                                    group[l].ListNumType = 4;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "upper-latin") == 0)
                                {
                                    group[l].ListNumType = 3;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "decimal-leading-zero") == 0)
                                {
                                    group[l].ListNumType = 22;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "decimal") == 0)
                                {
                                    group[l].ListNumType = 0;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "none") == 0)
                                {
                                    group[l].ListNumType = 255;
                                    ListType = 2;
                                }
                                else if (ListType == 1) group[l].ListNumType = 0;

                                // The second pass picks a bullet: disc 1, circle 9675, square 3,
                                // else 1 for bullet lists. "lower-roman" gives type 2 and no
                                // bullet; "none" gives 255 and bullet 1, whose marker is later
                                // emptied.
                                if (strcmpi(e.TempString, "disc") == 0)
                                {
                                    BulletChar = 1;
                                    ListType = 2;
                                    HasBullet = true;
                                }
                                else if (strcmpi(e.TempString, "circle") == 0)
                                {
                                    BulletChar = 9675;
                                    ListType = 2;
                                    HasBullet = true;
                                }
                                else if (strcmpi(e.TempString, "square") == 0)
                                {
                                    BulletChar = 3;
                                    ListType = 2;
                                    HasBullet = true;
                                }
                                else if (ListType == 2)
                                {
                                    BulletChar = 1;
                                    HasBullet = true;
                                }
                            }

                            // Block info and indents come from the same style text.
                            ExtractHtmlBlockInfo(html, StyleAttr);
                            ExtractHtmlIndent(html, StyleAttr, ref group[l].LeftIndent, ref group[l].RightIndent, ref group[l].FirstIndent, ref unused);

                            if (ExtractSpanStyleAttrib(StyleAttr, "text-align", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "right"))
                                {
                                    group[l].ParaFlags |= 2;
                                }
                                else if (OurCmp(e.TempString, "center")) group[l].ParaFlags |= 1;
                                else if (OurCmp(e.TempString, "justify")) group[l].ParaFlags |= 2048;
                                else group[l].ParaFlags |= 1024;
                            }

                            ReadFontStyles(html);

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-family", out e.TempString))
                            {
                                html.BltFontFace = e.TempString;
                            }

                            // Bullet font-size is used only with a pt suffix.
                            if (ExtractSpanStyleAttrib(StyleAttr, "font-size", out e.TempString))
                            {
                                len = e.TempString.Length;

                                // "12pt" gives 12, while "12px" is ignored.
                                if (len > 1 && OurCmp(e.TempString.Substring(len - 2), "pt"))
                                {
                                    e.TempString = e.TempString.Substring(0, len - 2);
                                    html.BltSize = ToInt(e.TempString);
                                }
                            }

                            // italic, bold and font-decoration underline add bits 4, 2 and 1 to
                            // the bullet style.
                            if (ExtractSpanStyleAttrib(StyleAttr, "font-style", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "italic"))
                                    html.BltStyle |= 4;
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-weight", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "bold"))
                                    html.BltStyle |= 2;
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-decoration", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "underline"))
                                    html.BltStyle |= 1;
                            }

                            // A style color sets the bullet color.
                            if (ExtractSpanStyleAttrib(StyleAttr, "color", out e.TempString))
                            {
                                group[l].BulletColor = ExtractColor(e.TempString);
                            }
                        }

                        group[l].ListType = ListType;
                        // The counter starts at 1.
                        group[l].ListCounter = 1;
                        // ListGroupIndex lets li and the list end find this level.
                        group[l].ListGroupIndex = html.GroupLevel;

                        // menu uses font 10, dir font 11, the rest font 0.
                        if (ListType == 3)
                            group[l].font = 10;
                        else if (ListType == 4)
                            group[l].font = 11;
                        else
                            group[l].font = 0;

                        // ol and ul raise the ListLevel this level holds by one, capped at 7.
                        if (ListType == 1 || ListType == 2)
                        {
                            group[l].ListLevel++;

                            if (group[l].ListLevel > 7)
                                group[l].ListLevel = 7;
                        }

                        // Editor list entries are made for ul, and for ol unless IsTEList.
                        if ((ListType == 1 && !html.IsTEList)
                            || ListType == 2)
                        {
                            // A new list is created at level 1 or when the level has no list id.
                            if (group[l].ListLevel == 1 || group[l].ListId <= 0)
                            {
                                html.ListCount++;
                                GetNewListName(html.ListCount, out ListName);
                                // ListCount numbers the generated list names.
                                group[l].ListId = tern.TerEditList(true, 0, false, ListName, true, 0);
                            }

                            group[l].ListOrId = tern.TerEditListOr(true, 0, false, group[l].ListId, true, 0);

                            // An override is created every time, whether or not the list is new.
                            marker = "";

                            // An ordered marker is "~<level>~.", so level 2 gives "~2~.".
                            if (ListType == 1)
                                marker = "~" + group[l].ListLevel.ToString() + "~.";
                            else
                            {
                                if (!HasBullet)
                                {
                                    // Bullets not set earlier depend on level: 1 at level 1, 9675
                                    // at level 2, 3 deeper.
                                    switch (group[l].ListLevel)
                                    {
                                        case 1: BulletChar = 1;
                                            break;
                                        case 2: BulletChar = 9675;
                                            break;
                                        default: BulletChar = 3;
                                            break;
                                    }

                                    // HtsFlags bit 2048 forces bullet 1.
                                    if (True(e.HtsFlags & 2048))
                                        BulletChar = 1;
                                }

                                // A bullet of 255 becomes 32.
                                if (BulletChar == 255) BulletChar = 32;

                                marker = new string((char)BulletChar, 1);
                            }

                            // Numbering type 255 (list-style none) empties the marker.
                            if (group[l].ListNumType == 255)
                                marker = "";

                            // The marker is set for level ListLevel - 1 with the start, numbering
                            // type and the constant 145.
                            tern.TerEditListLevel(false, group[l].ListOrId, group[l].ListLevel - 1, group[l].ListStart, group[l].ListNumType, 0, marker, 0, 145);

                            /* copy all levels of the same type of unordered list */

                            if (ListType == 2)
                            {
                                // For bullet lists the same marker is written to all seven levels.
                                for (i = 1; i <= 7; i++)
                                {
                                    if (i == group[l].ListLevel)
                                        continue;

                                    tern.TerEditListLevel(false, group[l].ListOrId, i - 1, group[l].ListStart, group[l].ListNumType, 0, marker, 0, 145);
                                }
                            }
                        } // TE/HTML unordered list

                        group[l].ListTextWritten = true;
                        // The list counts as written, so its end does not force ParaEnded false;
                        // the level flag is stored.
                        SetFlagListLevel(ref group[l].AuxFlags, group[l].ListLevel);

                        // ol and ul get padding ScrToTwipsX(40) unless padding-left came from
                        // style, as StyProp2Used or GrpStyProp2Used bit 256.
                        if (ListType == 2 || ListType == 1)
                        {
                            if (False(group[l].StyProp2Used & 256))
                                if (False(group[l].GrpStyProp2Used & 256))
                                    group[l].PaddingLeft = ScrToTwipsX(40);
                        }
                    }
                    else
                    {
                        // List end: if no text followed the last item, ParaFlags 524288 is set,
                        // unless bit 8 is, and ParaEnded is forced false.
                        ListGroup = group[l].ListGroupIndex;

                        if (!group[ListGroup].ListTextWritten)
                        {
                            if (False(group[l].ParaFlags & 8))
                                group[l].ParaFlags |= 524288;

                            html.ParaEnded = false;
                        }

                        // TerminatePrevLine2 closes the last item, and 524288 is cleared right
                        // after.
                        if (!TerminatePrevLine2(html, false, true))
                            goto LoopErrExit;

                        hc.ResetUintFlag(ref group[l].ParaFlags, 524288);

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;

                        // l is re-read after the level is given back.
                        l = html.GroupLevel;

                        ListGroup = group[l].ListGroupIndex;
                        // The new level's list group is marked written when its index is within
                        // 0..l.
                        if (ListGroup >= 0 && ListGroup <= l)
                            group[ListGroup].ListTextWritten = true;
                    }

                    goto SkipRest1;
                } // lists

                // li begin closes the previous item, resets spacing and style, reads bullet and
                // marker settings and sets the hanging indent.
                if (OurCmp(html.CurWord, "li"))
                {
                    if (html.GroupBegin)
                    {
                        // BulletChar 255 means no bullet chosen yet.
                        HasBullet = false;
                        BulletChar = 255;
                        // MarkerWidth 270 is the default marker width in twips, the unit the pt
                        // times 20 conversions below produce.
                        MarkerWidth = 270;

                        TypeSet = false;

                        ListGroup = group[l].ListGroupIndex;
                        ListType = group[l].ListType;

                        // After the first item, an item with no text is still closed by forcing
                        // ParaEnded false and setting 524288.
                        if (!group[ListGroup].ListTextWritten && group[ListGroup].ListCounter > 1)
                        {
                            if (False(group[l].ParaFlags & 8))
                                group[l].ParaFlags |= 524288;

                            html.ParaEnded = false;
                        }

                        // The previous item ends before the new item's state is set.
                        if (!TerminatePrevLine2(html, false, true))
                            goto LoopErrExit;

                        hc.ResetUintFlag(ref group[l].ParaFlags, 524288);

                        // SpaceBefore is kept only for the first item of a level-1 list;
                        // SpaceAfter and SpaceBetween are always 0.
                        if (group[ListGroup].ListCounter > 1 || group[l].ListLevel > 1)
                            group[l].SpaceBefore = 0;
                        group[l].SpaceAfter = 0;

                        group[l].SpaceBetween = 0;

                        /* DON'T INHERIT props from level */
                        group[l].style = group[l].style & 64;
                        // Only style bit 64 survives from the list; SetStyleInfo and
                        // GetHtmlCounters then run for the item.
                        SetStyleInfo(html, l);
                        GetHtmlCounters(html);

                        if (ExtractHtmlAttrib(html.CtrlArgs, "hidden", out e.TempString))
                        {
                            group[l].style |= 64;
                        }

                        group[l].AuxFlags |= 8192;
                        // The item's bullet is black unless a style color applies.
                        group[l].BulletColor = tcc.CLR_BLACK;

                        // Bit 8 goes into both SetParaFlags and ResetParaFlags; the 524288 checks
                        // test ParaFlags bit 8.
                        html.SetParaFlags |= 8;
                        html.ResetParaFlags |= 8;

                        // Bullet settings start from the item's text settings, as for the list.
                        html.BltColor = group[l].TextColor;
                        html.BltSize = SizeToPointSize(group[l].FontSize, group[l].PointSize, 0);
                        html.BltStyle = group[l].style;
                        html.BltFontFace = group[l].FontFace;

                        if (True(group[l].StyPropUsed & 128))
                            html.BltFontFace = group[l].FontFace;
                        if (True(group[l].StyPropUsed & 64))
                            html.BltSize = group[l].PointSize;
                        if (True(group[l].StyPropUsed & 256))
                            group[l].BulletColor = group[l].StyColor;

                        // A list with numbering 255 is handled as a bullet list.
                        if (group[l].ListNumType == 255) ListType = 2;

                        // RightIndent holds the item's own right indent from its style, 0 by
                        // default.
                        RightIndent = 0;

                        // Same bit reset as at the list begin.
                        hc.ResetUintFlag(ref group[l].GrpStyProp2Used, 16640);

                        if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
                        {
                            if (ExtractSpanStyleAttrib(StyleAttr, "list-style-type", out e.TempString))
                            {
                                // TypeSet records that the item names its own list-style-type; the
                                // mapping matches the list begin.
                                TypeSet = true;

                                if (strcmpi(e.TempString, "lower-roman") == 0)
                                {
                                    group[l].ListNumType = 2;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "upper-roman") == 0)
                                {
                                    group[l].ListNumType = 1;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "lower-alpha") == 0)
                                {
                                    group[l].ListNumType = 4;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "upper-alpha") == 0)
                                {
                                    group[l].ListNumType = 3;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "lower-latin") == 0)
                                {
                                    group[l].ListNumType = 4;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "upper-latin") == 0)
                                {
                                    group[l].ListNumType = 3;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "decimal-leading-zero") == 0)
                                {
                                    group[l].ListNumType = 22;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "decimal") == 0)
                                {
                                    group[l].ListNumType = 0;
                                    ListType = 1;
                                }
                                else if (strcmpi(e.TempString, "none") == 0)
                                {
                                    group[l].ListNumType = 255;
                                    ListType = 2;
                                }
                                else if (ListType == 1) group[l].ListNumType = 0;

                                if (strcmpi(e.TempString, "disc") == 0)
                                {
                                    BulletChar = 1;
                                    ListType = 2;
                                    HasBullet = true;
                                }
                                else if (strcmpi(e.TempString, "circle") == 0)
                                {
                                    BulletChar = 9675;
                                    ListType = 2;
                                    HasBullet = true;
                                }
                                else if (strcmpi(e.TempString, "square") == 0)
                                {
                                    BulletChar = 3;
                                    ListType = 2;
                                    HasBullet = true;
                                }
                                else if (ListType == 2)
                                {
                                    BulletChar = 1;
                                    HasBullet = true;
                                }
                            }

                            ExtractHtmlBlockInfo(html, StyleAttr);
                            // Only the right indent is taken from the item's style; the first
                            // indent is computed from padding and MarkerWidth.
                            ExtractHtmlIndent(html, StyleAttr, ref unused, ref RightIndent, ref unused, ref unused);

                            if (ExtractSpanStyleAttrib(StyleAttr, "text-align", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "right"))
                                {
                                    group[l].ParaFlags |= 2;
                                }
                                else if (OurCmp(e.TempString, "center")) group[l].ParaFlags |= 1;
                                else if (OurCmp(e.TempString, "justify")) group[l].ParaFlags |= 2048;
                                else group[l].ParaFlags |= 1024;
                            }

                            ReadFontStyles(html);

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-family", out e.TempString))
                            {
                                html.BltFontFace = e.TempString;
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-size", out e.TempString))
                            {
                                // A pt font-size sets the bullet size and MarkerWidth to size * 20
                                // + 120.
                                len = e.TempString.Length;

                                if (len > 1 && OurCmp(e.TempString.Substring(len - 2), "pt"))
                                {
                                    e.TempString = e.TempString.Substring(0, len - 2);
                                    html.BltSize = ToInt(e.TempString);
                                    // 12pt gives 240 + 120 = 360.
                                    MarkerWidth = (int)(html.BltSize * 20.0F);
                                    MarkerWidth = MarkerWidth + 120;
                                }
                            }

                            // sslist-text-width in pt sets MarkerWidth to pt * 20 and, read after
                            // font-size, overrides it; 18pt gives 360.
                            if (ExtractSpanStyleAttrib(StyleAttr, "sslist-text-width", out e.TempString))
                            {
                                len = e.TempString.Length;

                                if (len > 1 && OurCmp(e.TempString.Substring(len - 2), "pt"))
                                {
                                    e.TempString = e.TempString.Substring(0, len - 2);
                                    MarkerWidth = ToInt(e.TempString) * 20;
                                }
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-style", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "italic"))
                                    html.BltStyle |= 4;
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-weight", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "bold"))
                                    html.BltStyle |= 2;
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "font-decoration", out e.TempString))
                            {
                                if (OurCmp(e.TempString, "underline"))
                                    html.BltStyle |= 1;
                            }

                            if (ExtractSpanStyleAttrib(StyleAttr, "color", out e.TempString))
                            {
                                group[l].BulletColor = ExtractColor(e.TempString);
                            }
                        }

                        // The marker is rebuilt only when the item set a list type or a style
                        // bullet exists; otherwise the list's marker stands.
                        if (TypeSet || True(group[l].StyProp2Used & 8192))
                        {
                            marker = "";

                            if (ListType == 1)
                                marker = "~" + group[l].ListLevel.ToString() + "~.";
                            else
                            {
                                // A style bullet fills in first, then the level defaults.
                                if (!HasBullet && True(group[l].StyProp2Used & 8192))
                                {
                                    BulletChar = group[l].sty.BltChar;
                                    HasBullet = true;
                                }

                                // Level defaults match the list begin: 1, 9675, then 3; HtsFlags
                                // bit 2048 forces 1.
                                if (!HasBullet)
                                {
                                    switch (group[l].ListLevel)
                                    {
                                        case 1: BulletChar = 1;
                                            break;
                                        case 2: BulletChar = 9675;
                                            break;
                                        default: BulletChar = 3;
                                            break;
                                    }

                                    if (True(e.HtsFlags & 2048))
                                        BulletChar = 1;
                                }

                                // 255 becomes 32, so the bullet cannot be 255 at the next check
                                // and every bullet marker sets ListNumType 23.
                                if (BulletChar == 255) BulletChar = 32;
                                marker = new string((char)BulletChar, 1);

                                if (BulletChar != 255)
                                    group[l].ListNumType = 23;
                            }

                            if (group[l].ListNumType == 255)
                                marker = "";

                            // The level marker is rewritten for bullets, and for ordered lists
                            // unless IsTEList.
                            if (ListType == 2 || !html.IsTEList)
                            {
                                tern.TerEditListLevel(false,
                                    group[l].ListOrId,
                                    group[l].ListLevel - 1,
                                    group[l].ListStart,
                                    group[l].ListNumType,
                                    0,
                                    marker,
                                    0,
                                    145
                                    );
                            }
                        } // marker

                        // Ordered items use CreateTEList when IsTEList; otherwise a style marker
                        // content (StyProp2Used bit 2097152) is applied.
                        if (ListType == 1)
                        {
                            if (html.IsTEList)
                                CreateTEList(html);
                            else if (True(group[l].StyProp2Used & 2097152))
                            {
                                // SkipCount equals ListLevel minus the counters in the content,
                                // floored at 0.
                                LevelIdx = group[l].ListLevel - 1;
                                CounterCount = CountContentCounters(html, group[l].sty.MarkerContent);
                                // Level 3 with two counters gives 1; with four counters, -1
                                // becomes 0.
                                SkipCount = LevelIdx + 1 - CounterCount;
                                if (SkipCount < 0) SkipCount = 0;

                                ApplyMarkerContent(html, group[l].sty.MarkerContent, true, SkipCount);
                            }
                        }

                        if (ListType > 0)
                        {
                            // In an RTL locale an unset flow becomes 1.
                            if (html.InRtlLocale && group[l].ParaFlow == 0)
                                group[l].ParaFlow = 1;

                            group[l].RightIndent = RightIndent;

                            // The counter advances and ListTextWritten turns false, so the next
                            // item or the list end can tell whether text followed.
                            group[ListGroup].ListCounter++;
                            group[ListGroup].ListTextWritten = false;

                            // The first line hangs by padding plus marker width: PaddingLeft 600
                            // and MarkerWidth 270 give -870.
                            group[l].FirstIndent = -(group[l].PaddingLeft + MarkerWidth);

                            group[l].LiIsOpen = true;
                        }

                        group[html.GroupLevel].ParaAftObject = group[html.GroupLevel].TextAftObject = false;

                        // An li outside any list (ListType 0) calls SetOpenList(html, 2, false).
                        if (ListType == 0)
                            SetOpenList(html, 2, false);

                        // ParaEnded is left true at the item's start.
                        html.ParaEnded = true;
                    }
                    else
                    {
                        // li end marks no item open.
                        group[l].LiIsOpen = false;

                        ListGroup = group[l].ListGroupIndex;
                        ListType = group[l].ListType;

                        // The same forced close as at the begin tag applies to an item without
                        // text.
                        if (!group[ListGroup].ListTextWritten && group[ListGroup].ListCounter > 1)
                        {
                            if (False(group[l].ParaFlags & 8))
                                group[l].ParaFlags |= 524288;

                            html.ParaEnded = false;
                        }

                        if (!TerminatePrevLine2(html, false, true))
                            goto LoopErrExit;

                        // DescendGroup(html, "li") lowers the level instead of a plain decrement.
                        DescendGroup(html, "li");
                    }

                    goto SkipRest1;
                }

                // dt and dd end the current line at both tags.
                if (OurCmp(html.CurWord, "dt"))
                {
                    if (html.GroupBegin)
                    {
                        ListGroup = group[l].ListGroupIndex;
                        ListType = group[l].ListType;
                        // The end tag also gives the level back.
                        if (!TerminatePrevLine(html, false))
                            goto LoopErrExit;
                    }
                    if (html.GroupEnd)
                    {
                        if (!TerminatePrevLine(html, false))
                            goto LoopErrExit;

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "dd"))
                {
                    if (html.GroupBegin)
                    {
                        ListGroup = group[l].ListGroupIndex;
                        ListType = group[l].ListType;
                        if (!TerminatePrevLine(html, false))
                            goto LoopErrExit;
                    }

                    if (html.GroupEnd)
                    {
                        if (!TerminatePrevLine(html, false))
                            goto LoopErrExit;

                        if (html.GroupLevel > 0)
                            html.GroupLevel--;
                    }

                    goto SkipRest1;
                }

                // Character style tags: em uses SetCharStyle3; u, ins, i and b use SetCharStyle2,
                // which takes no style value; strong and dfn pass 2, cite 4, strike, s and del 8,
                // sup 16, sub 32.
                if (OurCmp(html.CurWord, "em"))
                {
                    SetCharStyle3(html, true);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "u") || OurCmp(html.CurWord, "ins"))
                {
                    SetCharStyle2(html);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "strong"))
                {
                    SetCharStyle(html, 2);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "i"))
                {
                    SetCharStyle2(html);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "b"))
                {
                    SetCharStyle2(html);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "sup"))
                {
                    SetCharStyle(html, 16);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "sub"))
                {
                    SetCharStyle(html, 32);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "strike") || OurCmp(html.CurWord, "s") || OurCmp(html.CurWord, "del"))
                {
                    SetCharStyle(html, 8);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "cite"))
                {
                    SetCharStyle(html, 4);
                    goto SkipRest1;
                }

                // tt, code, var, kbd, samp and hv set font indexes 19, 13, 14, 15, 16 and 18 at
                // the begin tag; the end tag only gives the level back.
                if (OurCmp(html.CurWord, "tt"))
                {
                    if (html.GroupBegin)
                        group[l].font = 19;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "dfn"))
                {
                    SetCharStyle(html, 2);
                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "code"))
                {
                    if (html.GroupBegin)
                        group[l].font = 13;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "var"))
                {
                    if (html.GroupBegin)
                        group[l].font = 14;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "kbd"))
                {
                    if (html.GroupBegin)
                        group[l].font = 15;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "samp"))
                {
                    if (html.GroupBegin)
                        group[l].font = 16;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                if (OurCmp(html.CurWord, "hv"))
                {
                    if (html.GroupBegin)
                        group[l].font = 18;
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // blockquote ends the line on both tags.
                if (OurCmp(html.CurWord, "blockquote"))
                {
                    if (!TerminatePrevLine(html, true))
                        goto LoopErrExit;

                    if (html.GroupBegin)
                    {
                        // The begin tag selects font 9, marks StyPropUsed bit 1 and adds
                        // QUOTE_INDENT, which a directly nested table moves into its row indent.
                        group[l].font = 9;
                        group[l].StyPropUsed |= 1;
                        group[l].LeftIndent += QUOTE_INDENT;

                        // A style background (bit 512) goes to the div and paragraph background,
                        // with a white text background.
                        if (True(group[l].StyPropUsed & 512))
                        {
                            group[l].DivBkColor = group[l].ParaBkColor = group[l].StyBkColor;
                            group[l].TextBkColor = hc.CLR_WHITE;
                        }

                        // GetEleStyleProps and misc flag 1 follow the indent.
                        GetEleStyleProps(html);

                        SetFlagMisc(ref group[l].AuxFlags, 1);
                    }
                    else if (html.GroupLevel > 0)
                        html.GroupLevel--;

                    goto SkipRest1;
                }

                // address ends the line; the begin tag selects font 8 and misc flag 2.
                if (OurCmp(html.CurWord, "address"))
                {
                    if (!TerminatePrevLine(html, true))
                        goto LoopErrExit;

                    if (html.GroupBegin)
                    {
                        group[l].font = 8;

                        SetFlagMisc(ref group[l].AuxFlags, 2);
                    }
                    else if (html.GroupLevel > 0) html.GroupLevel--;

                    goto SkipRest1;
                }

                // 11/6 -- everything unprocesse is now ignored to help cope
                // with poorly formed documents.

                if (html.GroupBegin && html.GroupLevel > 0)
                {
                    // Unknown begin tags give their level back when it is above 0, so they do not
                    // nest levels.
                    html.GroupLevel--;
                    l = html.GroupLevel;

                    // IgnoredLevels on the paragraph's group counts these skipped tags.
                    group[html.ParaGroupLevel].IgnoredLevels++;
                }

                // An unknown end tag subtracts one without touching GroupLevel.
                if (html.GroupEnd)
                    group[html.ParaGroupLevel].IgnoredLevels--;

            // Div correction example: started at level 5 in div group 2, a </span> that drops to
            // level 4 in group 1 puts the level back to 5.
            SkipRest1:

                if (html.GroupEnd && StartDivGroup > 0 && html.GroupLevel < StartLevel)
                {
                    // The check needs an end tag, a start inside a div group, and a level now
                    // below the start.
                    if (group[html.GroupLevel].DivGroup != StartDivGroup)
                    {
                        if (strcmpi(html.CurWord, "div") != 0)
                        {
                            // if the group level that we started at was a 'div' group
                            // correct it to account for the unclosed tags that are inside the
                            // tag group.

                            html.GroupLevel = StartLevel;
                        }
                    }
                }

                // Every tag leaves here; the word handling below is only for plain words.
                goto LoopDone;
            } // if control word

            ///////////////////////////
            // PROCESS NON CTRL-WORDS

            if (True(html.flags & 4))
            {
                // Words inside script go to BuildScript unless its language was not JavaScript or
                // JScript.
                if (!html.IgnoreScript)
                    BuildScript(html.CurWord, false);
            }
            else if (True(html.flags & 8))
            {
                // Words inside style go to BuildStyleBuf unless HtsFlags bit 67108864 is set.
                if (!True(e.HtsFlags & 67108864))
                    BuildStyleBuf(html, html.CurWord);
            }
            else if (html.WordLen > 0 && !html.IgnoreText)
            {
                // Other words are buffered when non-empty and text is not ignored.
                NewCharSet = html.NewCharSet;
                CurCharSet = html.CurCharSet;
                LastChar = '\0';

                // Clearing LineBreak means a break that text followed is not removed by the later
                // DelLastBreak calls.
                html.LineBreak = false;

                // A differing NewCharSet forces a flush, so each SendHtmlText call holds one
                // character set.
                CharSetChanged = !(NewCharSet == CurCharSet);

                if (html.OutBufLen > 0)
                    LastChar = html.OutBuf[html.OutBufLen - 1];

                // With DelDblSpace, a trailing space or character 14 followed by a word starting
                // with one of them loses the trailing one: "abc " plus " def" gives "abc def".
                if (html.DelDblSpace && (LastChar == ' ' || LastChar == 14))
                {
                    if (html.CurWord[0] == ' ' || html.CurWord[0] == 14)
                    {
                        html.OutBufLen--;

                        if (html.OutBuf.Length > 0)
                            html.OutBuf = html.OutBuf.Substring(0, html.OutBuf.Length - 1);
                    }

                    // The flag is cleared after a single check.
                    html.DelDblSpace = false;
                }

                // Inside head or body the buffer is flushed before a word that would take it past
                // 80 characters: 75 + 8 = 83 flushes first.
                if ((html.OutBufLen + html.WordLen > 80 || CharSetChanged) && (html.InBody || html.InHead))
                {
                    if (!SendHtmlText(html))
                        goto LoopErrExit;
                }

                // The word is appended after any flush, so it starts the next buffer.
                html.OutBuf += html.CurWord;
                html.OutBufLen += html.WordLen;
                // CurCharSet catches up with NewCharSet after the word is added, so the next word
                // compares against it.
                html.CurCharSet = html.NewCharSet;
            }

        // Normal exit returns 0, also for ignored tags and words.
        LoopDone:

            return (0);

        // Returns 1 when sending text or markers or ending a line failed.
        LoopErrExit:
            return (1);

        // Returns 2 when ImportHtmlData failed for an input, textarea, select or img.
        LoopErrExit1:
            return (2);
        } // ProcessHtmlControl
    }
}
