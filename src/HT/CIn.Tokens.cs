/*
 * Turns the raw HTML character stream into words, control tags and decoded text, and parses a few
 * CSS values: border shorthands, list-style types and @media blocks. GetHtmlWord is the main
 * reader. It pulls characters with GetHtmlChar, hands each '<' that opens a tag to
 * ExtractHtmlControl, and decodes entities and UTF-8 before storing the result in html.CurWord.
 * Both readers return characters they did not consume with PushHtmlChar, so the next call starts
 * at the right place. ReadUTF8 and ConvertUTF8 report the high half of a surrogate pair through
 * e.SurrogateChar, which the caller must read straight after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

namespace CalvoTia.HT {
    
    /// <summary>
    /// COp: HTML Html; 본문 변환 작업 수행 함수
    /// </summary>
    internal partial class CIn : COp {
        /// <summary>
        /// Adds the same amount, 255 * percent / 100, to each of the red, green and blue channels
        /// and keeps alpha unchanged. Each channel stops at 255.
        /// </summary>
        Color LightenColor(Color clr, int percent) {
            uint r = clr.R;
            uint g = clr.G;
            uint b = clr.B;
            uint a = clr.A;
            // Example: percent 20 gives p = 51, so (100, 200, 230) becomes (151, 251, 255) after
            // the channels are capped.
            uint p = (uint)(255 * percent / 100);

            if (percent < 0) percent = 0; else if (percent > 100) percent = 100;
            r += p;
            g += p;
            b += p;
            if (r > 255) r = 255;
            if (g > 255) g = 255;
            if (b > 255) b = 255;
                        
            return Color.FromArgb((int)a, (int)r, (int)g, (int)b);
        }

        /// <summary>
        /// Maps a CSS list-style-type keyword to a bullet code and a numbering code. Matching
        /// ignores case and surrounding spaces. An unknown keyword keeps the defaults (bullet 1,
        /// numbering 0), and the method always returns true. Example: "lower-roman" gives pListType
        /// 2 and leaves pBltChar at 1.
        /// </summary>
        internal bool GetListStyleType(ClsHtml html, string str, out int pBltChar, out int pListType) {
            str = str.Trim();
            pListType = 0; pBltChar = 1;
            // "none" sets both outputs to 255, which is distinct from every other code produced
            // here.
            if (strcmpi(str, "none") == 0) pBltChar = pListType = 255;
            else if (strcmpi(str, "circle") == 0) pBltChar = 'o';
            else if (strcmpi(str, "disk") == 0) pBltChar = 1;
            else if (strcmpi(str, "square") == 0) pBltChar = 3;
            else if (strcmpi(str, "decimal") == 0) pListType = 0;
            else if (strcmpi(str, "decimal-leading-zero") == 0) pListType = 22;
            else if (strcmpi(str, "lower-alpha") == 0) pListType = 4;
            else if (strcmpi(str, "lower-greek") == 0) pListType = 4;
            else if (strcmpi(str, "lower-latin") == 0) pListType = 4;
            else if (strcmpi(str, "lower-roman") == 0) pListType = 2;
            else if (strcmpi(str, "upper-alpha") == 0) pListType = 3;
            else if (strcmpi(str, "upper-latin") == 0) pListType = 3;
            else if (strcmpi(str, "upper-roman") == 0) pListType = 1;
            return true;
        }

        /// <summary>
        /// Returns true for any border style except "none", "hidden" and "dotted" (compared without
        /// case), so an empty or unknown style counts as drawing a border.
        /// </summary>
        internal bool BorderSet(ClsHtml html, string str) {
            if (strcmpi(str, "none") != 0 && strcmpi(str, "hidden") != 0 && strcmpi(str, "dotted") != 0) return true;
            return false;
        }

        /// <summary>
        /// Parses a CSS border shorthand such as "1px solid red". Tokens are read left to right,
        /// and each one is classed as a width, "none", "solid", "transparent" or a color. A default
        /// width is filled in afterwards, and "none" or "transparent" cancels the width. The method
        /// always returns true, and the out values are its only result.
        /// </summary>
        internal bool GetStyBorder(ClsHtml html, string StyleStr, out bool WidthUsed, out int pWidth, out bool ColorUsed, out Color pColor) {
            int idx, Count;
            bool IsNum;
            bool noborder = false, solid = false, transparent = false, WidthFound = false;
            Color c;
            char[] delim;
            string[] list;
            string addstr;
            bool UsedRGB3, UsedRGB;

            // Every output starts unset: no width or color used, width 0 and color black. An empty
            // or blank string returns with these values.
            ColorUsed = WidthUsed = WidthFound;
            pWidth = 0; pColor = CLR_BLACK;
            delim = new char[] { ' ', ',' };
            // Spaces and commas both split the string. For example, "rgb(1, 2, 3)" becomes the
            // three tokens "rgb(1", "2" and "3)", which the color branch joins back together.
            list = StyleStr.Split(delim, StringSplitOptions.RemoveEmptyEntries);
            Count = list.Length;
            if (Count == 0) return true;

            idx = 0;
            while (idx < Count) {
                if (list[idx] == null || list[idx].Length == 0) {
                    idx++; continue;
                }

                IsNum = false;
                // A token counts as a width if it starts with a digit or '.', or if it is one of
                // the keywords thin, medium or thick.
                if (list[idx][0] >= '0' && list[idx][0] <= '9') IsNum = true;
                else if (list[idx][0] == '.') IsNum = true;
                else if (strcmpi(list[idx], "thin") == 0) IsNum = true;
                else if (strcmpi(list[idx], "medium") == 0) IsNum = true;
                else if (strcmpi(list[idx], "thick") == 0) IsNum = true;
                if (IsNum) {
                    // Once "none" has been seen, any width that follows is ignored. A width seen
                    // before "none" is cleared by it.
                    if (!noborder) {
                        WidthUsed = true;
                        pWidth = GetStyBorderWidth(html, list[idx]);
                    }
                } else if (strcmpi(list[idx], "none") == 0) {
                    noborder = true; WidthUsed = false; pWidth = 0;
                } else if (strcmpi(list[idx], "solid") == 0)
                    solid = true;
                else if (list[idx].IndexOf("transparent") >= 0) {
                    transparent = true;
                } else { // Color
                    addstr = list[idx];
                    // An "rgb(" token takes the next two tokens with it when they exist. For
                    // example, "rgb(1", "2" and "3)" become "rgb(1,2,3)" before ExtractColor2
                    // runs.
                    if (list[idx].ToLower().IndexOf("rgb(") == 0 && idx + 2 < Count) {
                        UsedRGB3 = true;
                        addstr += "," + list[idx + 1] + "," + list[idx + 2];
                    }
                    else UsedRGB3 = false;

                    c = ExtractColor2(addstr, out UsedRGB);
                    // The two extra tokens are skipped only when ExtractColor2 accepts the color.
                    // Otherwise they are read again as separate tokens.
                    if (UsedRGB) {
                        ColorUsed = true; pColor = c;
                        if (UsedRGB3) idx += 2;
                    }
                }
                idx++;
            }

            // A color or "solid" with no explicit width gets 40, the same value that
            // GetStyBorderWidth gives for "medium".
            if (!WidthUsed && (ColorUsed || solid)) { /* Default border width */
                WidthUsed = true; pWidth = 40;
            }

            // This runs last, so "none" or a "transparent" token anywhere in the list removes the
            // width, even if a width or color was found.
            if (noborder || transparent) { /* No border for "none" or "transparent" */
                WidthUsed = false;
                pWidth = 0;
            }

            return true;
        }

        /// <summary>
        /// The keywords thin, medium and thick map to 20, 40 and 60. Any other value is converted
        /// with SizeToTwips, and its percent flag is dropped.
        /// </summary>
        internal int GetStyBorderWidth(ClsHtml html, string width) {
            bool IsPercent = false;

            if (strcmpi(width, "thin") == 0) return 20;
            else if (strcmpi(width, "medium") == 0) return 40;
            else if (strcmpi(width, "thick") == 0) return 60;

            return SizeToTwips(width, true, true, ref IsPercent);

        }

        /// <summary>
        /// Appends style text to e.pStyleBuf and creates the buffer on first use. Null or empty
        /// text is ignored, and the method always returns true.
        /// </summary>
        internal bool BuildStyleBuf(ClsHtml html, string pStyText) {
            int len;

            if (pStyText == null || (len = pStyText.Length) == 0) return true;
            if (e.pStyleBuf == null) e.pStyleBuf = "";
            e.pStyleBuf += pStyText;
            return true;
        }

        internal int DoMediaScript(ClsHtml html, string CurStyleBuf, int idx, int len) {
            int tIdx = idx;
            // Skips six characters from idx, which puts the scan after the at-rule keyword.
            int i = tIdx + 6, j;
            string TokenStr = "";
            string media = ",", style;
            char[] srcbuf = null;
            int braceCount = 1;
            bool Including = false;
            string bak;

            tIdx = i;
            // Media names are gathered into a comma-wrapped list until the "{" token or the end of
            // input. For example, "screen, print {" gives ",screen,print,", and the wrapping
            // commas let the lookups below match whole names only.
            while (true) {
                tIdx = GetNextToken(out TokenStr, CurStyleBuf, tIdx, len);
                if (TokenStr == "" || TokenStr == "{")
                    break;
                media = media + TokenStr + ",";
            }

            if (media == ",") return -1;

            // start-of-loop char: '{'
            // end-of-loop char: '}'
            srcbuf = new char[len];
            // The opening '{' has already been consumed by GetNextToken, so the brace count starts
            // at 1. Nested rules raise and lower it, and the scan stops at the '}' that brings it
            // back to 0. That '}' is not copied.
            j = tIdx;
            for (; tIdx < len; tIdx++) {
                if (CurStyleBuf[tIdx] == '{') braceCount++;
                else if (CurStyleBuf[tIdx] == '}') braceCount--;

                if (braceCount == 0) break;
                srcbuf[tIdx - j] = CurStyleBuf[tIdx];
            }

            if (tIdx - j == 0) style = "";
            else style = new string(srcbuf, 0, tIdx - j);

            // Report-browser mode selects "print" blocks, and every other mode selects "screen"
            // blocks.
            if (True(e.HtsFlags2 & F2_REPORT_BROWSER)) { /* include print */
                if (media.IndexOf(",print,") >= 0)
                    Including = true;
            } else { /* include screen */
                if (media.IndexOf(",screen,") >= 0)
                    Including = true;
            }

            if (Including) {
                // LoadStyle reads from e.pStyleBuf, so the block body is swapped in for the load
                // and the outer buffer is put back afterwards. The caller's buffer is therefore
                // unchanged when this returns.
                bak = e.pStyleBuf;
                e.pStyleBuf = style;
                LoadStyle(html);
                e.pStyleBuf = bak;
            }

            return tIdx;
        }

        /// <summary>
        /// Reads one token from buf starting at idx and returns the index just after it. Tab, CR,
        /// LF, space and comma separate tokens and are skipped before a token begins. Each '{' or
        /// '}' forms a token of its own. At the end of input the token is empty.
        /// </summary>
        int GetNextToken(out string TokenStr, string buf, int idx, int len) {
            int tIdx;
            int j=0;
            bool found = false;
            char[] srcbuf = new char[len];
            TokenStr = "";

            tIdx = idx;
            while (tIdx < len) {
                if (buf[tIdx] == '\t' || buf[tIdx] == '\n' || buf[tIdx] == '\r' ||
                    buf[tIdx] == ' ' || buf[tIdx] == ',') {
                    if (found) break;
                } else {
                    // A brace ends any token already started. A character that directly follows a
                    // brace ends the brace token, so "{a" gives "{" and then "a".
                    if (buf[tIdx] == '{' || buf[tIdx] == '}') {
                        if (found) break;
                    } else if (tIdx > 0 && (buf[tIdx - 1] == '{' || buf[tIdx - 1] == '}')) break;

                    found = true;
                    srcbuf[j] = buf[tIdx]; j++;
                }
                tIdx++;
            }

            TokenStr = new string(srcbuf, 0, j);
            return tIdx;
        }

        /// <summary>
        /// Read from Html until a word is found and load into html.CurWord
        /// </summary>
        /// <returns>true if a word was read, false at end of input or on error</returns>
        internal bool GetHtmlWord(ClsHtml html) {
            char CurChar = (char)0; /* Last Character */
            char CurChar2 = (char)0; /* Last last character */
            int idx;
            int InpBufSize = 300;
            char[] InpBuf = new char[InpBufSize + 1];
            int i, j, GroupLevel, len;
            bool IsCTLword = false;
            bool rVal = false;
            bool AppendSpace;
            bool preformatLine = false;
            bool InForm = false;
            ClsHtmlGroup[] group;
            bool IsCrDetected = false;
            bool IsAmpDetected = false;
            StringBuilder sb = new StringBuilder();

            // AppendSpace remembers whether the previous word was a control tag. preformatLine is
            // cleared when output is already pending, so a line break inside preformatted text is
            // not swallowed after text has been written.
            AppendSpace = html.IsControlWord;
            preformatLine = html.LineBreak;
            if (html.OutBufLen > 0) preformatLine = false;

            // Each pass through this loop tries to build one word. A pass that produces nothing
            // worth returning (a collapsed space or a comment) loops again, until the stream ends.
            while (true) {
                if (html.eof) break;

                // Per-word flags are reset so that a plain text word never carries over the group
                // or control flags of a previous tag.
                html.SubEntry = html.GroupEnd = html.GroupBegin = false;
                html.IsControlWord = false;
                html.NewCharSet = e.DocWinCharSet;
                GroupLevel = html.GroupLevel;
                group = html.group;

                html.CurWord = html.CtrlArgs = "";
                sb = new StringBuilder();
                html.WordLen = 0;
                idx = 0;

                while (GetHtmlChar(html)) {
                    // The buffer keeps about 20 spare slots, because one pass can write two
                    // characters (a surrogate pair) and the terminator.
                    if (idx + 20 > InpBufSize) {
                        InpBufSize += 100;
                        InpBuf = ReAlloc(InpBuf, InpBufSize);
                    }

                    CurChar2 = CurChar;
                    CurChar = html.CurChar;
                    // Control characters other than CR, LF and tab are dropped. The zero width
                    // joiner is dropped too.
                    if (CurChar < ' ' && CurChar != '\n' && CurChar != '\r' && CurChar != '\t')
                        continue; /* ignore control characters */
                    if (CurChar == 0x200d) /* ZWJ */
                        continue;
                    // A '<' is treated as a tag only at the start of a word and only when followed
                    // by '/', '!', '?' or a letter. Inside script or style content, any following
                    // character is accepted here, and the close-tag check below decides.
                    if (CurChar == '<') { /* check for opening control */
                        if (idx == 0) {
                            if (GetHtmlChar(html)) {
                                // Line breaks after '<' are skipped to find the first significant
                                // character, which is then pushed back so that ExtractHtmlControl
                                // reads it.
                                while (html.CurChar == '\r' || html.CurChar == '\n')
                                    if (!GetHtmlChar(html)) break;
                                PushHtmlChar(html);
                                if (html.CurChar == '/' || html.CurChar == '!' || True(html.flags & (HTML_SCRIPT | HTML_STYLE)) ||
                                             (html.CurChar >= 'a' && html.CurChar <= 'z') || (html.CurChar >= 'A' && html.CurChar <= 'Z') ||
                                                    html.CurChar == '?') {
                                    IsCTLword = true;
                                    // Inside script or style content, only the matching close tag
                                    // ("/script" or "/style", compared without case) counts as a
                                    // tag. Any other '<' stays as text.
                                    if (True(html.flags & (HTML_SCRIPT | HTML_STYLE))) {
                                        string ChkCloseTag = "";
                                        string tagName;
                                        int l;
                                        if (True(html.flags & HTML_SCRIPT))
                                            tagName = "/script";
                                        else
                                            tagName = "/style";
                                        l = tagName.Length;

                                        for (i = 0; i < l; i++) {
                                            if (!GetHtmlChar(html)) {
                                                break;
                                            }
                                            ChkCloseTag = ChkCloseTag + html.CurChar;
                                        }

                                        // The looked-ahead characters are pushed back in reverse
                                        // order, so the stream reads exactly as it did before the
                                        // check.
                                        while (i > 0) {
                                            i--;
                                            html.CurChar = ChkCloseTag[i];
                                            PushHtmlChar(html);
                                        }

                                        if (string.Compare(ChkCloseTag, tagName, true) != 0)
                                            IsCTLword = false;
                                    }
                                    if (IsCTLword) {
                                        // A failed extraction, or a tag that produced a name, is
                                        // returned to the caller. A comment returns with WordLen
                                        // 0, so reading continues with the next word.
                                        bool ok = ExtractHtmlControl(html, null);
                                        if (!ok || html.WordLen > 0) {
                                            return ok;
                                        }
                                        continue;
                                    }
                                }
                            }
                        } else {
                            // A '<' in the middle of a word ends the word and is pushed back, so
                            // that the next call starts with the tag. In script or style content
                            // the partial line is returned as it is.
                            PushHtmlChar(html);
                            if (True(html.flags & (HTML_SCRIPT | HTML_STYLE)) && (idx > 0)) {
                                html.CurWord = sb.ToString();
                                return true;
                            }
                            break;
                        }
                    }
                    if (False(html.flags & (HTML_SCRIPT | HTML_STYLE))) {
                        // An '&' starts a new word so that an entity stays in a word of its own,
                        // and a ';' closes that word. This is what lets the decode pass below find
                        // the whole entity within one word.
                        if (CurChar == '&') {
                            if (idx == 0) IsAmpDetected = true;
                            else { PushHtmlChar(html); break; }
                        } else if (CurChar == ';' && IsAmpDetected) {
                            InpBuf[idx] = CurChar; idx++;
                            break;
                        }
                    }

                    // Script content is returned one line at a time, including the LF, without
                    // entity decoding or UTF-8 handling.
                    if (True(html.flags & HTML_SCRIPT)) {
                        sb.Append(CurChar);
                        idx++;
                        if (CurChar == '\n') {
                            html.CurWord = sb.ToString();
                            return true;
                        }
                        continue;
                    } else if (True(html.flags & HTML_STYLE)) {
                        sb.Append(CurChar);
                        idx++;
                        if (CurChar == '\n') {
                            // Style content is also returned one line at a time. A CRLF ending is
                            // removed and a single space takes its place, so joined lines remain
                            // valid CSS.
                            if (idx - 1 > 0 && sb[idx - 2] == 13) {
                                idx -= 2;
                                sb.Remove(idx, 2);
                            }
                            sb.Append(' ');
                            idx++;

                            html.CurWord = sb.ToString();
                            return true;
                        }
                        continue;
                    } else {
                        // In preformatted groups a CR is dropped, and an LF right after a pending
                        // line break is swallowed. Any other LF becomes the "ssprebr" control,
                        // either at once or, if the word already has text, on the next call.
                        if (CurChar == '\n' || CurChar == '\r') {
                            IsCrDetected = true;
                            if (html.CurForm >= 0 && html.CurField >= 0 && e.InField[html.CurField].type == HT_TEXTAREA) InForm = true;
                            if (group[GroupLevel].InPreFormat) {
                                if (CurChar == '\r') {
                                    continue; /* just ignore '\r' in preformat */

                                }
                                if (preformatLine) {
                                    html.LineBreak = preformatLine = false;
                                    continue;
                                }
                                if (idx == 0) {
                                    return ExtractHtmlControl(html, "ssprebr");
                                } else {
                                    PushHtmlChar(html);
                                    break;
                                }
                            } else if (!InForm) {
                                // Outside a textarea, a leading line break is dropped until text
                                // has been written, a line break after a space is dropped, and any
                                // other line break is replaced by US with DelDblSpace set.
                                if (idx == 0 && !html.NonSpaceTextWritten) continue;
                                if (CurChar2 == ' ') continue;
                                CurChar = US;
                                html.DelDblSpace = true;
                            }
                        }
                        if (CurChar == '\t') CurChar = ' ';

                        // Remaining control characters become spaces, except for line breaks kept
                        // inside a textarea.
                        if (!(IsCrDetected && InForm) && CurChar <= 0x001a)
                            CurChar = ' ';
                        // For UTF-8 input, a byte of 192 or more starts a multibyte sequence. When
                        // ReadUTF8 reports a surrogate, the high half is stored before the low
                        // half and both are counted.
                        if (html.IsUTF8 && CurChar >= 192) {
                            InpBuf[idx] = ReadUTF8(html, CurChar);
                            if (e.SurrogateChar != 0) {
                                InpBuf[idx + 1] = InpBuf[idx];
                                InpBuf[idx] = (char)e.SurrogateChar;
                                idx++;
                            }
                        }
                        else if (e.UseCharMapU) InpBuf[idx] = e.DocCharMapU[CurChar];
                        else InpBuf[idx] = CurChar;

                        idx++;
                        preformatLine = false;

                        /* allow for one word for each word processing... */
                        if (CurChar == 0x20 && !InForm)
                            break;
                    }
                } // == End of GetHtmlChar(~) == //

                // A word is ended by a space, an entity boundary, a tag or the end of input.
                // Reaching the end of input with nothing collected returns false.
                if (html.eof && idx == 0) {
                    html.CurWord = sb.ToString();
                    return false;
                } else {
                    InpBuf[idx] = (char)0;
                    if (IsCrDetected) AppendSpace = false;
                    // Where spaces are preserved and no preformat or strip flag applies, a lone
                    // space becomes NSP. A space that follows an NSP also becomes NSP, so runs of
                    // spaces survive as NSP runs.
                    if (group[GroupLevel].PreserveSpaces &&
                        False(group[GroupLevel].InPreFormat) && False(e.HtsFlags & F_STRIP_WHITE_SPACE)) {
                        if (idx == 1 && InpBuf[idx - 1] == ' ') /* single space */
                            InpBuf[idx - 1] = NSP;
                        else if (idx > 1 && InpBuf[idx - 1] == ' ' && InpBuf[idx - 2] == NSP)
                            InpBuf[idx - 1] = NSP;
                    } else {
                        // Spaces collapse unless the strip flag or the group's NoCollapseSpaces
                        // asks otherwise. Inside a table, that exemption holds only within a cell.
                        bool noCollapse = True(e.HtsFlags & F_STRIP_WHITE_SPACE);
                        if (group[GroupLevel].NoCollapseSpaces)
                            noCollapse = true;
                        if (noCollapse && html.InTable) {
                            var tptr = GetTablePtr(html);
                            if (!tptr.InCell) noCollapse = false;
                        }

                        // A word that is a single space is dropped when the previous word already
                        // ended with a space (and the previous word was not a tag), or when a
                        // paragraph or line has just ended with no output pending.
                        if (idx == 1 && InpBuf[idx - 1] == ' ' && !group[GroupLevel].InPreFormat && !noCollapse) {
                            len = html.PrevWord.Length;
                            if (!AppendSpace && len > 0 && html.PrevWord[len - 1] == ' ')
                                continue;

                            if (html.OutBufLen == 0 && (html.ParaEnded || html.LineBreak))
                                continue;
                        }
                    }

                    // Second pass: decodes entities and maps characters from InpBuf into CurWord.
                    // j trails i because each entity shrinks to one or two characters.
                    html.CurWord = sb.ToString();
                    char[] CurWord = new char[idx + 1];
                    i = j = 0;
                    while (i < idx) {
                        if (InpBuf[i] == '&') {
                            bool specialAmp = false; // Special ampersand in text/link ('&amp ' ~ something wrong)
                            int k;
                            for (k = i + 1; k < idx; k++) if (InpBuf[k] == 59 /* ; */ ) { break; }
                            // An entity with no ';' is accepted only when the whole unit is
                            // exactly &amp, &lt, &gt or &nbsp (optionally followed by one space).
                            // Adding the ';' lets the decoder below handle it.
                            if (k == idx) { // EntityName does not have ';' - this is in 'message' property
                                // Only a word that is exactly one of these four entity names is
                                // completed here. With a trailing space, specialAmp later writes
                                // that space back after the decoded character.
                                string tmp = new string(InpBuf, 0, idx);
                                if (strcmpi(tmp, "&amp") == 0 || strcmpi(tmp, "&lt") == 0 || strcmpi(tmp, "&gt") == 0 || strcmpi(tmp, "&nbsp") == 0) {
                                    InpBuf[k] = ';'; idx++; InpBuf[idx] = '\x0';
                                } else if (strcmpi(tmp, "&amp ") == 0 || strcmpi(tmp, "&lt ") == 0 || strcmpi(tmp, "&gt ") == 0 || strcmpi(tmp, "&nbsp ") == 0) {
                                    tmp = tmp.Substring(0, idx - 1);
                                    tmp = tmp + ';';
                                    k = idx-1;
                                    specialAmp = true;
                                }
                            }
                            // The entity name is taken between '&' and ';' with any US characters
                            // removed. Named entities are checked first, then the SpecWordToAnsi
                            // table, then numeric references.
                            if (k < idx && k > i + 1) {
                                // skip US control(21,0x15) characters in the entity name
                                int j1 = 0, l;
                                char[] buf = new char[k + 1];
                                for (l = i + 1; l < k; l++) {
                                    if (InpBuf[l] == US) continue;
                                    buf[j1] = InpBuf[l]; j1++;
                                }
                                string TmpStr = new string(buf, 0, j1);
                                if (OurCmp(TmpStr, "amp")) CurWord[j] = '&';
                                else if (OurCmp(TmpStr, "lt")) CurWord[j] = '<';
                                else if (OurCmp(TmpStr, "gt")) CurWord[j] = '>';
                                else if (OurCmp(TmpStr, "quot")) CurWord[j] = '"';
                                else if (OurCmp(TmpStr, "apos")) CurWord[j] = '\'';
                                else if (OurCmp(TmpStr, "nbsp")) CurWord[j] = NSP; 
                                else if (OurCmp(TmpStr, "pound")) CurWord[j] = '£';
                                else if (SpecWordToAnsi(html, TmpStr, j, ref CurWord)) /* try special words */
                                    html.NewCharSet = 0;
                                else if (TmpStr[0] == '#') {
                                    // A reference written as "#x" or "#X" is read as hex, and any
                                    // other '#' reference is read as decimal.
                                    e.TempString = TmpStr.Substring(1);
                                    char nch = ' ';
                                    uint n;

                                    if (e.TempString.Length > 0 && 
                                        (e.TempString[0] == 'x' || e.TempString[0] == 'X')) {
                                        string tstr = e.TempString.Substring(1);
                                        n = (uint)HexStrToDec(tstr, tstr.Length);
                                    } else n = (uint)ToInt(e.TempString);

                                    uint  a, b, c;
                                    // Code points above U+FFFF are split into a UTF-16 pair.
                                    // Example: &#x1F600; gives n = 0x1F600, then 0xF600 after
                                    // subtracting 0x10000, which yields 0xD83D and 0xDE00.
                                    if (n >> 16 > 0) {
                                        c = 0x3ff;
                                        n -= 0x10000;
                                        a = 0xD800 | ((n >> 10) & c);
                                        b = 0xDC00 | (n & c);
                                        CurWord[j] = (char)a;
                                        j++;
                                        nch = (char)b;
                                    } else nch = (char)n;

                                    // A decoded CR or LF becomes a space unless the current form
                                    // field is a textarea. Other control characters become spaces,
                                    // except 28.
                                    AppendSpace = false;
                                    if (nch == UC_LF || nch == UC_CR) {
                                        if (html.CurForm >= 0 && html.CurField >= 0 && e.InField[html.CurField].type == HT_TEXTAREA) AppendSpace = true;
                                        if (!AppendSpace) nch = ' ';
                                    } else if (nch < ' ' && nch != 28) nch = ' ';

                                    if (nch == NBSP) CurWord[j] = NSP; /* No-break space is set same as NSP */
                                    else CurWord[j] = nch;

                                    // Decrementing j cancels the j++ at the bottom of the loop, so
                                    // a decoded zero width joiner takes up no output slot.
                                    if (CurWord[j] == 0x200d) /* ZWJ */
                                        j--; /* ignore */
                                    else html.NewCharSet = 0;
                                } else {
                                    // Anything that is not a known entity is kept literally. Only
                                    // the '&' is copied here, and the name that follows is copied
                                    // as ordinary characters.
                                    CurWord[j] = InpBuf[i];
                                    i++; j++;
                                    continue;
                                }
                                if (specialAmp) { j++; CurWord[j] = ' '; }
                                // This moves i onto the ';', so the shared i++ below continues
                                // after the whole entity.
                                i += (k - (i + 1)) + 1; // Skip entity name set
                            } else CurWord[j] = InpBuf[i];
                        } else {
                            CurChar = InpBuf[i];
                            // US is dropped at the start of the word or after a space, and
                            // otherwise becomes a space, so a line break joins words with a single
                            // space.
                            if (CurChar == US) {
                                if (j == 0 || CurWord[j - 1] == ' ') { i++; continue; } // Ignore support
                                else CurChar = ' ';
                            }
                            // These character substitutions apply only on non-Asian systems with a
                            // document character set below ISC_BIG5.
                            if (!e.IsAsianSys && e.DocWinCharSet < ISC_BIG5) {
                                if (CurChar == Asc) CurChar = HY; /* Hyphen(-,srt) */
                                else if (CurChar == Uhq) CurChar = Lhq;
                                else if (CurChar == Urhq) CurChar = Rhq;
                                else if (CurChar == Ulhq) CurChar = Lhq2;
                                else if (CurChar == Ulrhq) CurChar = Rhq2;
                            }
                            CurWord[j] = CurChar;
                        }
                        i++; j++;
                    }
                    // The decoded word replaces the raw text set earlier. It is also stored as
                    // PrevWord, which the space-collapsing test reads on the next call.
                    html.CurWord = new string(CurWord, 0, j);

                    html.WordLen = j;
                    html.PrevWord = html.CurWord;
                    return true;
                }
            } // == End of while-loop == // 

            return rVal;
        }


        /// <summary>
        /// Decodes entities in a whole string such as a form field value, replacing text in place
        /// and always returning true. It follows GetHtmlWord's decode pass but has no &amp;apos; or
        /// &amp;pound;, no hex references, and no handling of entities without a ';'.
        /// </summary>
        internal bool XlateInputValue(ClsHtml html, ref string text) {
            int len;
            int i, j, k;
            string src = text;

            len = src.Length;

            string TmpStr;
            char CurChar;
            char[] CurWord = new char[len + 1];

            i = j = 0;
            while (i < len) {
                if (src[i] == '&') {
                    for (k = i + 1; k < len; k++) if (src[k] == 59) { break; }
                    if (k < len) {
                        int j1 = 0, l, Count = 0;
                        char[] buf = new char[k + 1];

                        for (l = i + 1; l < k; l++) {
                            Count++;
                            if (src[l] == US) continue;
                            buf[j1] = src[l]; j1++;
                        }
                        TmpStr = new string(buf, 0, j1);

                        if (OurCmp(TmpStr, "amp")) CurWord[j] = '&';
                        else if (OurCmp(TmpStr, "lt")) CurWord[j] = '<';
                        else if (OurCmp(TmpStr, "gt")) CurWord[j] = '>';
                        else if (OurCmp(TmpStr, "quot")) CurWord[j] = '"';
                        else if (OurCmp(TmpStr, "nbsp")) CurWord[j] = NSP;
                        else if (SpecWordToAnsi(html, TmpStr, j, ref CurWord)) /* try special words */
                            html.NewCharSet = 0;
                        else if (TmpStr.Length > 0 && TmpStr[0] == '#') {
                            e.TempString = TmpStr.Substring(1);
                            char nch = (char)ToInt(e.TempString);
                            if (nch < ' ') nch = ' ';
                            if (nch == NBSP) CurWord[j] = NSP; /* No-break space is set same as NSP */
                            else CurWord[j] = nch;

                            html.NewCharSet = 0;
                        } else {
                            CurWord[j] = src[i];
                            i++; j++;
                            continue;
                        }
                        // Count includes any US characters that were skipped, so i lands on the
                        // ';'. For example, in "a&amp;b" i goes from 1 to 5, and then i++ moves it
                        // past the ';' to 'b'.
                        i = i + Count + 1;
                    } else CurWord[j] = src[i];
                } else {
                    CurChar = src[i];
                    if (CurChar == US) {
                        if (j == 0 || CurWord[j - 1] == ' ') { i++; continue; }
                        else CurChar = ' ';
                    }
                    if (!e.IsAsianSys && e.DocWinCharSet < ISC_BIG5) {
                        if (CurChar == Asc) CurChar = HY;
                    }
                    CurWord[j] = CurChar;
                }
                i++; j++;
            }
            text = new string(CurWord, 0, j);

            return true;
        }

        /// <summary>
        /// Check if word is one of the special words - (each by using a 4-bytes word comparison)
        /// </summary>
        /// <returns>
        /// true: found (and translated into ansi in pChar)
        /// false: not found
        /// </returns>
        internal bool SpecWordToAnsi(ClsHtml html, string SpecWord, int idx, ref char[] CurWord) {
            // Linear search with exact, case-sensitive string equality. The first match writes its
            // value into CurWord[idx].
            int i;

            for (i = 0; i < TotalSpcWords; i++) {
                if (SpcWord[i] == SpecWord) {
                    CurWord[idx] = (char)SpcVal[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// HTML Control String 추출
        /// 사용자는 '<'에 의해 open되어 있으므로 '>'를 찾는다.
        /// Return VALUE: true(OK), false (FAIL)
        /// ===================================================
        /// Extract an HTML Control string
        /// ==============================
        /// We are "called" when a '<' has already been read, so
        /// we will mostly be looking for the '>' that will complete an
        /// HTML control string.
        ///
        /// The exceptions are <! -- HTML comments -- >, whose start
        /// also is known.  (We could depend on this being the case, also.
        /// but don't, because it's not a requirement in all SGMLs.)
        /// </summary>
        /// <returns>
        /// true: OK
        /// false: FAIL
        /// </returns>
        internal bool ExtractHtmlControl(ClsHtml html, string CtrlWord) {
            char CurChar = (char)0; /* Last read */
            char CurChar2 = (char)0; /* Last last read */
            char CurChar3 = (char)0; /* Last last last read */
            char DelimChar = DBL_QUOTE;
            bool IsArgBuf = false;
            bool IsComment = false, isParam = false;
            bool IsCommentEnd;
            int CurPos;
            int CurBufSize = 300, ArgBufSize = 300;
            char[] CurBuf = new char[CurBufSize + 1];
            char[] ArgBuf = new char[ArgBufSize + 1];
            bool IsEqualSign = false;
            byte[] bPtr = null;
            int bPos = 0, bSize = 0;
            string ColName = "";
            char DelimChar2 = Sgl_Quote;
            bool IsSglQuote = false, IsDblQuote = false;

            CurPos = 0;

            html.CtrlArgs = html.CurWord = "";
            html.IsControlWord = true;
            // A supplied CtrlWord produces a synthetic tag with no arguments and without reading
            // the stream, as GetHtmlWord does with "ssprebr".
            if (CtrlWord != null && CtrlWord.Length > 0) {
                html.CurWord = CtrlWord;
                CurPos = CtrlWord.Length;
            } else {
                // Base64 data from the previous tag is cleared, so pBase64 only ever describes the
                // tag just read.
                html.pBase64 = null; bPtr = null; html.Base64Len = 0;
                while (GetHtmlChar(html)) {
                    if (!IsArgBuf && CurPos + 20 > CurBufSize) {
                        CurBufSize = CurPos + 100;
                        CurBuf = ReAlloc(CurBuf, CurBufSize + 1);
                    }
                    if (IsArgBuf && CurPos + 20 > ArgBufSize) {
                        ArgBufSize = CurPos + 100;
                        ArgBuf = ReAlloc(ArgBuf, ArgBufSize + 1);
                    }

                    CurChar3 = CurChar2;
                    CurChar2 = CurChar;
                    CurChar = html.CurChar;

                    // After ";base64," the payload characters are stored as bytes instead of
                    // argument text, and whitespace is skipped. A double quote, single quote or
                    // comma ends the capture, and that character is then processed normally. The
                    // buffer grows by a quarter when full.
                    if (IsEqualSign) {
                        if (CurChar == '"' || CurChar == '\'' || CurChar == ',') IsEqualSign = false;
                        else if (!(CurChar == '\r' || CurChar == '\n' || CurChar == ' ')) {
                            if (bPos + 1 >= bSize) {
                                bSize = bSize + (bSize / 4);
                                bPtr = ReAlloc(bPtr, bSize + 10);
                            }
                            bPtr[bPos] = (byte)CurChar;
                            bPos++;
                            continue;
                        }
                    }

                    // A '<' outside quotes and comments ends the tag early and is pushed back for
                    // the next read.
                    if (!IsComment && !IsDblQuote && !IsSglQuote && CurChar == '<') {
                        PushHtmlChar(html);
                        break;
                    }

                    // Inside a comment, only a '>' preceded by "--" ends it. The whole comment is
                    // then discarded with WordLen 0 and IsControlWord false, which GetHtmlWord
                    // takes as "read on".
                    if (CurChar == '>') {
                        IsCommentEnd = CurChar2 == '-' && CurChar3 == '-';
                        if (IsCommentEnd) {
                            if (IsComment) {
                                html.CtrlArgs = html.CurWord = "";
                                html.WordLen = 0;
                                html.IsControlWord = false;
                                return true;
                            }
                        } else if (!IsComment) {
                            break;
                        }
                    }

                    // Double and single quotes are tracked separately, and neither opens while the
                    // other is open. Closing a quote clears ColName so that the next attribute
                    // name starts fresh.
                    if (CurChar == DelimChar && !IsDblQuote && !IsSglQuote) IsDblQuote = true;
                    else if (CurChar == DelimChar && IsDblQuote) {
                        IsDblQuote = false; // (Closed)
                        ColName = "";
                    }
                    if (CurChar == DelimChar2 && !IsDblQuote && !IsSglQuote) IsSglQuote = true;
                    else if (CurChar == DelimChar2 && IsSglQuote) {
                        IsSglQuote = false; // (Closed)
                        ColName = "";
                    }

                    // Line breaks before the tag name are skipped. Elsewhere they become a space,
                    // or are dropped after a space or inside quotes. Inside a quoted img alt value
                    // they are kept: for <img alt="a\nb">, ColName is "alt" and the LF is stored.
                    if (CurChar == '\r' || CurChar == '\n') {
                        if (CurPos == 0) continue; // ignore 1st
                        isParam = false;
                        if ((IsDblQuote || IsSglQuote) && IsArgBuf && strcmpi(html.CurWord, "img") == 0)
                            isParam = (strcmpi(ColName, "alt") == 0);
                        if (!isParam) {
                            if (CurChar2 == ' ' || IsDblQuote || IsSglQuote) continue;
                            CurChar = ' '; // convert (\r|\n -> ' ')
                        }
                    }
                    if (CurChar == '\t') CurChar = ' '; // convert (\t -> ' ')

                    // The first space outside a comment ends the tag name. Everything after it
                    // goes to ArgBuf, and CurPos restarts at 0 for the arguments.
                    if (CurChar == ' ' && !IsArgBuf && !IsComment) {
                        html.CurWord = new string(CurBuf, 0, CurPos);
                        html.WordLen = CurPos;
                        CurPos = 0;
                        IsArgBuf = true;
                    } else {
                        if (!IsComment && (CurChar > 0x001a || (isParam && (CurChar == '\r' || CurChar == '\n')))) {
                            if (IsArgBuf) ArgBuf[CurPos] = CurChar;
                            else CurBuf[CurPos] = CurChar;

                            CurPos++; // Saving into InpBuf
                        }

                        // ColName collects the unquoted characters of the current argument,
                        // leaving out spaces, '=' and double quotes. For src="x" it holds "src"
                        // until the quote closes.
                        if (IsArgBuf && !IsDblQuote && !IsSglQuote && CurChar != ' ' && CurChar != DelimChar && CurChar != '=' && CurChar > 0x001a) {
                            ColName += new string(CurChar, 1);
                        }

                        /* Assume base64 encoded image */
                        if (CurChar == ',' && IsArgBuf && !IsComment && bPtr == null && !IsEqualSign && CurPos > 8) {
                            // The last eight stored argument characters are compared with
                            // ";base64," when a comma arrives. A match switches on byte capture
                            // for the data that follows.
                            string colstr = ";base64,";
                            int l = colstr.Length;
                            string colstr2 = new string(ArgBuf, CurPos - l, l);
                            if (strcmpi(colstr2, colstr) == 0) {
                                bSize = 1000;
                                bPtr = new byte[bSize + 10];
                                bPos = 0;

                                IsEqualSign = true;
                            }
                        }

                        // A tag name that begins "!--" switches to comment mode, in which nothing
                        // more is stored until the closing "-->".
                        if (!IsComment && CurPos == 3) {
                            if (CurBuf[0] == '!' && CurBuf[1] == '-' && CurBuf[2] == '-')
                                IsComment = true; //-- beginning of comment
                        }
                    }

                } // === End of outer while-loop === //

                html.pBase64 = bPtr;
                html.Base64Len = bPos;

                if (IsArgBuf)
                    html.CtrlArgs = new string(ArgBuf, 0, CurPos);
                else {
                    html.CurWord = new string(CurBuf, 0, CurPos);
                    html.WordLen = CurPos;
                }
            }

            html.CurWord.Trim();
            html.CtrlArgs.Trim();
            // A leading '/' marks a closing tag, and the slash is removed from the name. Any other
            // tag opens a group.
            if (html.CurWord[0] == '/') {
                html.GroupEnd = true;
                html.CurWord = html.CurWord.Substring(1);
            } else html.GroupBegin = true;

            //push'n'pop - begin
            if (html.GroupBegin) {
                // A trailing '/' on the arguments, or on the name when there are none, marks a
                // self-closing tag that both opens and closes.
                if (IsArgBuf) {
                    CurPos = html.CtrlArgs.Length;
                    if (CurPos > 0 && html.CtrlArgs[CurPos - 1] == '/') {
                        html.GroupEnd = true; 
                        CurPos--;
                        html.CtrlArgs = html.CtrlArgs.Substring(0, CurPos);
                    }
                } else {
                    CurPos = html.CurWord.Length;
                    if (CurPos > 0 && html.CurWord[CurPos - 1] == '/') {
                        html.GroupEnd = true;
                        CurPos--;
                        html.CurWord = html.CurWord.Substring(0, CurPos);
                    }
                }
            }

            // An opening tag first calls SendHtmlText, and a false result fails the whole
            // extraction. Only after that is the new group pushed.
            if (html.GroupBegin) {
                if (!SendHtmlText(html)) return false;
                PushHtmlGroup(html);
            } else if (html.GroupEnd) {
                // Closing ul or ol while an li is still open runs a synthetic li close tag through
                // ProcessHtmlControl first.
                if (html.group[html.GroupLevel].LiIsOpen && (strcmpi(html.CurWord, "ul") == 0 || strcmpi(html.CurWord, "ol") == 0)) {
                    SetFakeTag(html, "li", false);
                    ProcessHtmlControl(html, html.group, html.StackFont);
                    ResetFakeTag(html);
                }
                // Closing dl closes any open dd and dt elements first.
                if (strcmpi(html.CurWord, "dl") == 0) {
                    CloseElement(html, "dd", "", false);
                    CloseElement(html, "dt", "", false);
                }
            }
            //push'n'pop - end

            html.group[html.GroupLevel].ControlCount++;
            return true;
        }

        /// <summary>
        /// Read extended UTF-8 char
        /// </summary>
        /// <param name="CurChar">First character extracted</param>
        /// <returns>Extended UTF8 character</returns>
        char ReadUTF8(ClsHtml html, char CurChar) {
            // Decodes one multibyte UTF-8 sequence whose lead byte has already been read. The
            // continuation bytes are read raw. A code point above 0xFFFF returns the low surrogate
            // and leaves the high one in e.SurrogateChar.
            uint[] OffsetsFromUTF8 = { 0x00000000, 0x00003080U, 0x000E2080U,
                                0x03C82080U, 0xFA082080U, 0x82082080U };
            char nch;
            uint ch = 0;
            int i, len;
            e.SurrogateChar = 0;

            // Unicode input, the bypass flag, or a byte outside 0xC0–0xFF returns the character
            // unchanged, with SurrogateChar already cleared.
            if (html.IsUnicodeString) return CurChar;
            if (True(e.HtsFlags3 & HTF3_BYPASS_UTF8)) return CurChar;

            nch = CurChar;
            if (nch < 0xc0 || nch > 0xff)
                return nch;

            // The lead byte sets how many continuation bytes follow: one below 0xE0, two below
            // 0xF0, and three otherwise.
            if (nch < 0xE0) { len = 1; }
            else if (nch < 0xF0) { len = 2; }
            else { len = 3; }

            ch = (uint)nch;
            // If the stream ends partway through, the lead byte is returned as it was and the
            // bytes already read are lost.
            for (i = 0; i < len; i++) {
                ch <<= 6;
                if (!GetHtmlCharRaw(html)) return CurChar;
                ch += (uint)html.CurChar;
            }

            // The subtraction removes the marker bits that the shift-and-add loop built up. For
            // example, bytes C3 A9 give 0x30C0 + 0xA9 = 0x3169, minus 0x3080 = 0xE9.
            ch -= OffsetsFromUTF8[len];

            /* https://en.wikipedia.org/wiki/UTF-16 */
            if (ch > 0xFFFF) {
                e.SurrogateChar = ((ch - 0x10000) / 0x400) + 0xD800;
                ch = ((ch - 0x10000) % 0x400) + 0xDC00;
            }

            return (char) ch;
        }

        /// <summary>
        /// String version of ReadUTF8. It decodes every multibyte UTF-8 sequence in InStr and
        /// writes surrogate pairs high half first. It returns true if at least one sequence was
        /// decoded, and false with OutStr equal to InStr for Unicode input. e.SurrogateChar keeps
        /// the value from the last sequence.
        /// </summary>
        bool ConvertUTF8(ClsHtml html, string InStr, out string OutStr) {
            uint[] OffsetsFromUTF8 = { 0x00000000, 0x00003080U, 0x000E2080U,
                                0x03C82080U, 0xFA082080U, 0x82082080U };
            char nch;
            uint ch = 0;
            int i, k, len, l;
            bool rVal = false;
            OutStr = InStr;

            if (html.IsUnicodeString) return false;

            l = InStr.Length;
            char[] OutBuf = new char[l+1];

            len = 0;
            i = 0;

            while (i < l) {
                nch = InStr[i];
                // Characters outside 0xC0–0xFF are copied unchanged.
                if (nch < 0xc0 || nch > 0xff) {
                    OutBuf[len] = nch; len++;
                    i++;
                    continue;
                }

                if (nch < 0xE0) { k = 1; }
                else if (nch < 0xF0) { k = 2; }
                else { k = 3; }

                ch = (uint)nch;

                int j;
                // Each pass adds the next character and moves i forward, so after the loop i sits
                // on the last continuation byte and the i++ at the bottom moves past it.
                for (j = 0; j < k; j++, i++) {
                    if (!(i < l)) break;
                    ch <<= 6;
                    if (i + 1 < l) ch += (uint)InStr[i + 1];
                }
                // A sequence cut off at the end of the string ends the loop, and its partial bytes
                // are left out of OutStr.
                if (!(i < l)) break;
                ch -= OffsetsFromUTF8[k];

                /* https://en.wikipedia.org/wiki/UTF-16 */
                if (ch > 0xFFFF) {
                    // Example: U+10000 gives a high half of 0xD800 and a low half of 0xDC00.
                    e.SurrogateChar = ((ch - 0x10000) / 0x400) + 0xD800;
                    ch = ((ch - 0x10000) % 0x400) + 0xDC00;
                } else e.SurrogateChar = 0;
                if (e.SurrogateChar != 0) {
                    OutBuf[len] = (char)e.SurrogateChar;
                    len++;
                }

                OutBuf[len] = (char) ch; len++;
                rVal = true; // Changed

                i++;
            }

            OutStr = new string(OutBuf, 0, len);
            return rVal;
        }
    }
}
