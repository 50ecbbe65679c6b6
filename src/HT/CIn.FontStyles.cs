namespace CalvoTia.HT
{
    using System.Drawing;
    using CalvoTia.TE;

    internal partial class CIn : COp
    {
        private void GetEleStyleProps(hc.ClsHtml html)
        {
            string tempString;
            hc.ClsHtmlGroup[] group = html.group;
            bool bkColorFound = false;
            int padTop = 0;
            int padBottom = 0;
            int padLeft = 0;
            int padRight = 0;
            int height = 0;
            bool parent = false;
            int curLevel = html.GroupLevel;
            int divGroup = group[curLevel].DivGroup;
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "style", out tempString))
            {
                int indentInfo = 0;
                this.ExtractHtmlBlockInfo(html, tempString);
                this.ExtractHtmlIndent(html, tempString, ref group[curLevel].LeftIndent, ref group[curLevel].RightIndent, ref group[curLevel].FirstIndent, ref indentInfo);
                // A non-zero first-line indent only applies at a paragraph start. A pending line
                // break is therefore turned into a paragraph break first.
                if ((group[curLevel].FirstIndent != 0) && html.LineBreak)
                {
                    this.LineBreakToPara(html);
                }
                // Padding captured earlier for inline elements is added to the block's indents and
                // spacing. This happens only once, here, after ExtractHtmlIndent has set the base
                // values.
                if (group[curLevel].InlinePadLeft > 0)
                {
                    group[curLevel].LeftIndent += group[curLevel].InlinePadLeft;
                }
                if (group[curLevel].InlinePadRight > 0)
                {
                    group[curLevel].RightIndent += group[curLevel].InlinePadRight;
                }
                if (group[curLevel].InlinePadTop > 0)
                {
                    group[curLevel].SpaceBefore += group[curLevel].InlinePadTop;
                }
                if (group[curLevel].InlinePadBot > 0)
                {
                    group[curLevel].SpaceAfter += group[curLevel].InlinePadBot;
                }
                if (this.ExtractSpanStyleAttrib(tempString, "text-align", out e.TempString))
                {
                    // Clears every alignment bit (0x003 and 0xC00) before setting exactly one, so
                    // an inherited alignment never combines with the new one. Any value other than
                    // right, center or justify falls back to 0x400.
                    hc.ResetUintFlag(ref group[curLevel].ParaFlags, 0xc03);
                    if (this.OurCmp(e.TempString, "right"))
                    {
                        group[curLevel].ParaFlags |= 2;
                    }
                    else if (this.OurCmp(e.TempString, "center"))
                    {
                        group[curLevel].ParaFlags |= 1;
                    }
                    else if (this.OurCmp(e.TempString, "justify"))
                    {
                        group[curLevel].ParaFlags |= 0x800;
                    }
                    else
                    {
                        group[curLevel].ParaFlags |= 0x400;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "line-height", out e.TempString))
                {
                    group[curLevel].SpaceBetween = this.SizeToTwips(e.TempString, true, true, ref parent);
                    // A negative result from SizeToTwips here carries a percentage. It is scaled
                    // against 240 twips (single spacing at 12pt), so "150%" gives MulDiv(240, 150,
                    // 100) = 360.
                    if (group[curLevel].SpaceBetween < 0)
                    {
                        int percent = -group[curLevel].SpaceBetween;
                        group[curLevel].SpaceBetween = this.MulDiv(240, percent, 100);
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "background", out e.TempString))
                {
                    // The shorthand may hold an image or "transparent". Only a plain color is
                    // taken, and in that case the background-color property is not consulted.
                    if ((e.TempString.IndexOf("transparent") < 0) && (e.TempString.IndexOf("url") < 0))
                    {
                        group[curLevel].ParaBkColor = this.ExtractColor(e.TempString);
                        bkColorFound = true;
                    }
                }
                else if (this.ExtractSpanStyleAttrib(tempString, "background-color", out e.TempString) && (((strcmpi(e.TempString, "transparent") != 0) && (strcmpi(e.TempString, "inherit") != 0)) && (e.TempString.IndexOf("url") < 0)))
                {
                    group[curLevel].ParaBkColor = this.ExtractColor(e.TempString);
                    bkColorFound = true;
                }
                // A div keeps its own copy of the background so it can be used for the whole
                // block, not just one paragraph.
                if (bkColorFound && (strcmpi(html.CurWord, "div") == 0))
                {
                    group[curLevel].DivBkColor = group[curLevel].ParaBkColor;
                }
                // Padding and height are read into locals only. They do not change the group
                // state.
                if (this.ExtractSpanStyleAttrib(tempString, "padding-top", out e.TempString))
                {
                    padTop = this.SizeToTwips(e.TempString, true, true, ref parent);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "padding-bottom", out e.TempString))
                {
                    padBottom = this.SizeToTwips(e.TempString, true, true, ref parent);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "padding-left", out e.TempString))
                {
                    padLeft = this.SizeToTwips(e.TempString, true, true, ref parent);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "padding-right", out e.TempString))
                {
                    padRight = this.SizeToTwips(e.TempString, true, true, ref parent);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "visibility", out e.TempString))
                {
                    if (this.OurCmp(e.TempString, "hidden"))
                    {
                        group[curLevel].StyleVisibility = 2;
                    }
                    else if (this.OurCmp(e.TempString, "visible"))
                    {
                        group[curLevel].StyleVisibility = 1;
                    }
                    else if (this.OurCmp(e.TempString, "inherit"))
                    {
                        group[curLevel].StyleVisibility = 3;
                    }
                    else
                    {
                        group[curLevel].StyleVisibility = 0;
                    }
                    // StyleVisibility codes: 0 means not recognized, 1 visible, 2 hidden, 3
                    // inherit. Bit 0x40 in style is the hidden-text flag, which display:none and
                    // the hidden attribute also set.
                    if (group[curLevel].StyleVisibility == 2)
                    {
                        group[curLevel].style |= 0x40;
                    }
                    else if (group[curLevel].StyleVisibility == 1)
                    {
                        hc.ResetUintFlag(ref group[curLevel].style, 0x40);
                    }
                    else if (group[curLevel].StyleVisibility == 3)
                    {
                        // For visibility:inherit, walk outward through the enclosing groups,
                        // skipping levels that are themselves "inherit". The first hidden or
                        // visible ancestor decides the 0x40 hidden bit. If the first decided level
                        // is 0 (unrecognized), the loop stops and the bit is left unchanged. If no
                        // decided ancestor is found, the bit is also left unchanged.
                        int index = curLevel - 1;
                        while (index >= 0)
                        {
                            if (group[index].StyleVisibility == 3)
                            {
                                index--;
                                continue;
                            }
                            if (group[index].StyleVisibility == 2)
                            {
                                group[curLevel].style |= 0x40;
                            }
                            else if (group[index].StyleVisibility == 1)
                            {
                                hc.ResetUintFlag(ref group[curLevel].style, 0x40);
                            }
                            break;
                        }
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "display", out e.TempString))
                {
                    if (this.OurCmp(e.TempString, "none"))
                    {
                        group[curLevel].style |= 0x40;
                    }
                    else if (this.OurCmp(e.TempString, "inline"))
                    {
                        group[curLevel].InlineDiv = true;
                    }
                }
                // Checks page-break-before first; page-break-after is read only if "before" is
                // absent. Either one with "always" emits a form-feed page break. If sending fails,
                // the remaining properties are not processed.
                if (this.ExtractSpanStyleAttrib(tempString, "page-break-before", out e.TempString) || this.ExtractSpanStyleAttrib(tempString, "page-break-after", out e.TempString))
                {
                    if (string.Compare(e.TempString, "always", true) == 0)
                    {
                        if (!this.SendMarker(html, '\f', true))
                        {
                            return;
                        }
                    }
                }
                // white-space pre and pre-wrap turn on preformatted mode for the paragraph. The
                // nowrap value is handled only for fonts, in ReadFontStyles2.
                if (this.ExtractSpanStyleAttrib(tempString, "white-space", out e.TempString) && ((strcmpi(e.TempString, "pre") == 0) || (strcmpi(e.TempString, "pre-wrap") == 0)))
                {
                    group[curLevel].ParaFlags1 |= 0x10;
                    this.SetFlagMisc(ref group[curLevel].AuxFlags, 4);
                    group[curLevel].InPreFormat = true;
                }
                if (this.ExtractSpanStyleAttrib(tempString, "height", out e.TempString))
                {
                    // A height on a paragraph becomes its paragraph height. On other elements the
                    // value is only read.
                    if (this.OurCmp(html.CurWord, "p"))
                    {
                        group[curLevel].ParaHeight = this.SizeToTwips(e.TempString, true, true, ref parent);
                    }
                    else
                    {
                        height = this.SizeToTwips(e.TempString, true, true, ref parent);
                    }
                }
            }
        }

        internal bool ReadFontStyles(hc.ClsHtml html)
        {
            return this.ReadFontStyles2(html, false);
        }

        /// <summary>
        /// Applies inline CSS font properties of the current tag to the current group: color,
        /// background, family, size, decoration, weight, style, vertical-align, transform, the font
        /// shorthand and white-space. The hidden and lang attributes are read even when there is no
        /// style. The method always returns true. When UseOnlyAvailableFont is true, a face from
        /// the font shorthand is taken only if the system has it installed.
        /// </summary>
        internal bool ReadFontStyles2(hc.ClsHtml html, bool UseOnlyAvailableFont)
        {
            string tempString;
            hc.ClsHtmlGroup group = html.group[html.GroupLevel];
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "style", out tempString))
            {
                int pos;
                int length;
                string tagName;
                if (this.ExtractSpanStyleAttrib(tempString, "color", out e.TempString))
                {
                    group.TextColor = this.ExtractColor(e.TempString);
                }
                else if (True(group.StyPropUsed & 0x100))
                {
                    group.TextColor = group.StyColor;
                }
                // Text background color is applied only to span and font tags. Block elements get
                // their background through paragraph shading in GetEleStyleProps.
                if ((strcmpi(html.CurWord, "span") == 0) || (strcmpi(html.CurWord, "font") == 0))
                {
                    if (this.ExtractSpanStyleAttrib(tempString, "background", out e.TempString))
                    {
                        if ((e.TempString.IndexOf("transparent") < 0) && (e.TempString.IndexOf("url") < 0))
                        {
                            group.TextBkColor = this.ExtractColor(e.TempString);
                        }
                    }
                    else if (this.ExtractSpanStyleAttrib(tempString, "background-color", out e.TempString))
                    {
                        if ((strcmpi(e.TempString, "transparent") != 0) && (strcmpi(e.TempString, "inherit") != 0))
                        {
                            group.TextBkColor = this.ExtractColor(e.TempString);
                        }
                    }
                    else if (True(group.StyPropUsed & 0x200))
                    {
                        group.TextBkColor = group.StyBkColor;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "font-family", out e.TempString))
                {
                    // For a family list, the first name is kept if it is supported, or if
                    // HtsFlags3 bit 8 allows any name. Otherwise generic matches map to arial or
                    // Times New Roman, checked in this order. "sans-serif" must be tested before
                    // "serif" because it contains "serif". A single name with no comma is used as
                    // it stands, quotes included.
                    int index = e.TempString.IndexOf(",");
                    if (index >= 0)
                    {
                        pos = e.TempString.IndexOf(",");
                        tagName = e.TempString.Substring(0, pos).Trim();
                        if (True(e.HtsFlags3 & 8) || this.IsSupportedFont(tagName))
                        {
                            e.TempString = tagName;
                        }
                        else if ((e.TempString.IndexOf("arial") >= 0) || (e.TempString.IndexOf("helvetica") >= 0))
                        {
                            e.TempString = "arial";
                        }
                        else if (e.TempString.IndexOf("sans-serif") >= 0)
                        {
                            e.TempString = "arial";
                        }
                        else if (e.TempString.IndexOf("serif") >= 0)
                        {
                            e.TempString = "Times New Roman";
                        }
                        else
                        {
                            e.TempString = tagName;
                        }
                    }
                    // Face names are capped at 31 characters.
                    if (e.TempString.Length > 0x1f)
                    {
                        e.TempString = e.TempString.Substring(0, 0x1f);
                    }
                    // "inherit" leaves the face unchanged, so the parent's face carries through.
                    if (strcmpi(e.TempString, "inherit") != 0)
                    {
                        group.FontFace = e.TempString;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "font-size", out e.TempString)) // font-size:"10pt"/"12px"/"1.2em"/"100%"/"x-small"/"x-large"/"xx-large"
                {
                    length = e.TempString.Length;
                    // The length > 2 check keeps the two-character suffix test from running on too
                    // short a string, and stops a bare "pt" from being parsed as an empty number.
                    if ((length > 2) && this.OurCmp(e.TempString.Substring(length - 2), "pt"))
                    {
                        e.TempString = e.TempString.Substring(0, length - 2);
                        group.PointSize = (float)this.ToDouble(e.TempString);
                        group.FontSize = 0;
                    }
                    else if ((length > 2) && this.OurCmp(e.TempString.Substring(length - 2), "px"))
                    {
                        e.TempString = e.TempString.Substring(0, length - 2);
                        // Converts CSS pixels to points through the screen's vertical DPI:
                        // MulDiv(px, 144, ScrResY) gives half-points, and the final /2 turns them
                        // into points. At 96 DPI, 16px gives 16*144/96 = 24, then 12pt. Integer
                        // division drops fractions, so 15px gives 22, then 11pt.
                        group.PointSize = this.MulDiv(this.ToInt(e.TempString), 0x90, e.ScrResY) / 2;
                        group.FontSize = 0;
                    }
                    else if ((length > 2) && this.OurCmp(e.TempString.Substring(length - 2), "em"))
                    {
                        // em is relative to the parent group's size. When there is no parent, or
                        // its size is unset (0), the document default HtsFont[0] is used. The
                        // result is truncated to whole points, so 1.2em of 11pt gives 13.
                        float pointSize;
                        if (html.GroupLevel > 0)
                        {
                            pointSize = html.group[html.GroupLevel - 1].PointSize;
                        }
                        else
                        {
                            pointSize = 0f;
                        }
                        if (pointSize == 0f)
                        {
                            pointSize = e.HtsFont[0].PointSize;
                        }
                        e.TempString = e.TempString.Substring(0, length - 2);
                        group.PointSize = (int)(pointSize * this.ToDouble(e.TempString));
                        group.FontSize = 0;
                    }
                    else if ((length > 0) && this.OurCmp(e.TempString.Substring(length - 1), "%"))
                    {
                        float baseSize;
                        int percent;
                        if (html.group[0].PointSize > 0f)
                        {
                            baseSize = html.group[0].PointSize;
                        }
                        else
                        {
                            baseSize = e.HtsFont[0].PointSize;
                        }
                        e.TempString = e.TempString.Substring(0, length - 1);
                        percent = this.ToInt(e.TempString);
                        group.PointSize = (baseSize * percent) / 100f;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "xx-large"))
                    {
                        group.PointSize = e.HtsFont[0].PointSize + 10f;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "x-large"))
                    {
                        group.PointSize = e.HtsFont[0].PointSize + 7f;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "large"))
                    {
                        // "large" is a fixed 14pt. The other keywords are offsets from the
                        // document default size.
                        group.PointSize = 14f;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "medium"))
                    {
                        group.PointSize = e.HtsFont[0].PointSize;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "small"))
                    {
                        group.PointSize = e.HtsFont[0].PointSize - 2f;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "x-small"))
                    {
                        group.PointSize = e.HtsFont[0].PointSize - 3f;
                        group.FontSize = 0;
                    }
                    else if (this.OurCmp(e.TempString, "xx-small"))
                    {
                        group.PointSize = e.HtsFont[0].PointSize - 4f;
                    }
                    // Clearing FontSize means the explicit PointSize takes precedence over any
                    // HTML size 1-7. It is applied even when no keyword matched.
                    group.FontSize = 0;
                }
                if (this.ExtractSpanStyleAttrib(tempString, "text-decoration", out e.TempString))
                {
                    if (e.TempString.IndexOf("underline") >= 0)
                    {
                        group.style |= 1;
                    }
                    if (e.TempString.IndexOf("line-through") >= 0)
                    {
                        group.style |= 8;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "font-weight", out e.TempString))
                {
                    if (e.TempString.IndexOf("bold") >= 0)
                    {
                        group.style |= 2;
                    }
                    else if (strcmpi(e.TempString, "normal") == 0)
                    {
                        hc.ResetUintFlag(ref group.style, 2);
                        group.NoBold = true;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "font-style", out e.TempString))
                {
                    if (e.TempString.IndexOf("italic") >= 0)
                    {
                        group.style |= 4;
                    }
                }
                // "super" is tested first. A value containing both "super" and "sub" sets
                // superscript only.
                if (this.ExtractSpanStyleAttrib(tempString, "vertical-align", out e.TempString))
                {
                    if (e.TempString.IndexOf("super") >= 0)
                    {
                        group.style |= 0x10;
                    }
                    else if (e.TempString.IndexOf("sub") >= 0)
                    {
                        group.style |= 0x20;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "text-transform", out e.TempString))
                {
                    if (e.TempString.IndexOf("uppercase") >= 0)
                    {
                        group.style |= 0x10000;
                    }
                    else
                    {
                        hc.ResetUintFlag(ref group.style, 0x10000);
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "font", out e.TempString))
                {
                    if (e.TempString.IndexOf("underline") >= 0)
                    {
                        group.style |= 1;
                    }
                    if (e.TempString.IndexOf("line-through") >= 0)
                    {
                        group.style |= 8;
                    }
                    if (e.TempString.IndexOf("bold") >= 0)
                    {
                        group.style |= 2;
                    }
                    if (e.TempString.IndexOf("italic") >= 0)
                    {
                        group.style |= 4;
                    }
                    if (e.TempString.IndexOf("super") >= 0)
                    {
                        group.style |= 0x10;
                    }
                    else if (e.TempString.IndexOf("sub") >= 0)
                    {
                        group.style |= 0x20;
                    }
                    // Reads the number directly before the first "pt" by scanning backward over
                    // digits and dots. In "bold 12pt Arial", the scan stops at the space and gives
                    // 12. Any fraction is truncated.
                    if (e.TempString.IndexOf("pt") >= 0)
                    {
                        tagName = e.TempString;
                        pos = tagName.IndexOf("pt");
                        tagName = tagName.Substring(0, pos);
                        length = tagName.Length;
                        if (length > 0)
                        {
                            for (pos = length - 1; pos >= 0; pos--)
                            {
                                if (((tagName[pos] < '0') || (tagName[pos] > '9')) && (tagName[pos] != '.'))
                                {
                                    break;
                                }
                            }
                            tagName = tagName.Substring(pos + 1);
                            group.PointSize = (int)this.ToDouble(tagName);
                        }
                    }
                    else if (e.TempString.IndexOf("x-large") >= 0)
                    {
                        group.PointSize = e.HtsFont[0].PointSize + 10f;
                    }
                    else if (e.TempString.IndexOf("large") >= 0)
                    {
                        group.PointSize = e.HtsFont[0].PointSize + 4f;
                    }
                    else if (e.TempString.IndexOf("small") >= 0)
                    {
                        group.PointSize = e.HtsFont[0].PointSize - 2f;
                    }
                    group.FontSize = 0;
                    // The face in the font shorthand is taken from the first quoted name, using
                    // double quotes first and then single quotes.
                    char upperQuote = '"';
                    pos = e.TempString.IndexOf(upperQuote);
                    if (pos < 0)
                    {
                        upperQuote = '\'';
                        pos = e.TempString.IndexOf(upperQuote);
                    }
                    if (pos >= 0)
                    {
                        pos++;
                        tagName = e.TempString.Substring(pos);
                        pos = tagName.IndexOf(upperQuote);
                        tagName = tagName.Substring(0, pos);
                        if (tagName.Length > 0x1f)
                        {
                            tagName = tagName.Substring(0, 0x1f);
                        }
                        // Font 12 forces an availability check, so an uninstalled face is not
                        // assigned.
                        if (group.font == 12)
                        {
                            UseOnlyAvailableFont = true;
                        }
                        if (!UseOnlyAvailableFont || tern.TerIsAvailableFont(tagName))
                        {
                            group.FontFace = tagName;
                        }
                    }
                }
                // A visible bottom border on an inline span or font is shown as an underline.
                if (this.ExtractSpanStyleAttrib(tempString, "border-bottom", out e.TempString) && ((strcmpi(html.CurWord, "font") == 0) || (strcmpi(html.CurWord, "span") == 0)))
                {
                    int borderWidth = this.ExtractBorderWidth(html, e.TempString);
                    if (borderWidth > 0)
                    {
                        group.style |= 1;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "white-space", out e.TempString))
                {
                    if ((strcmpi(e.TempString, "pre") == 0) || (strcmpi(e.TempString, "nowrap") == 0))
                    {
                        group.PreserveSpaces = true;
                    }
                    else if (strcmpi(e.TempString, "pre-wrap") == 0)
                    {
                        group.NoCollapseSpaces = true;
                    }
                }
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "hidden", out e.TempString))
            {
                group.style |= 0x40;
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "lang", out e.TempString))
            {
                group.lang = this.GetLangCode(e.TempString);
            }
            return true;
        }

        /// <summary>
        /// Grows the field list. The first call creates 200 entries, and each later call adds 50.
        /// The array always has MaxFields + 1 slots, each initialized, so index MaxFields is valid.
        /// Only the new slots are created, and existing entries are carried over by ReAlloc.
        /// </summary>
        internal bool ExpandFields()
        {
            int i;
            if (e.MaxFields == 0)
            {
                e.MaxFields = 200;
                e.InField = new hc.ClsField[e.MaxFields + 1];
                i = 0;
                while (i < (e.MaxFields + 1))
                {
                    e.InField[i] = new hc.ClsField().init();
                    i++;
                }
            }
            else
            {
                int maxFields = e.MaxFields;
                e.MaxFields += 50;
                e.InField = this.ReAlloc(e.InField, e.MaxFields + 1);
                for (i = maxFields; i < (e.MaxFields + 1); i++)
                {
                    e.InField[i] = new hc.ClsField().init();
                }
            }
            return true;
        }

        /// <summary>
        /// Grows the form list in the same way as ExpandFields: 100 entries at first, then 50 more
        /// on each later call, always MaxForms + 1 initialized slots.
        /// </summary>
        internal bool ExpandForms()
        {
            int i;
            if (e.MaxForms == 0)
            {
                e.MaxForms = 100;
                e.form = new hc.ClsForm[e.MaxForms + 1];
                i = 0;
                while (i < (e.MaxForms + 1))
                {
                    e.form[i] = new hc.ClsForm().init();
                    i++;
                }
            }
            else
            {
                int maxForms = e.MaxForms;
                e.MaxForms += 50;
                e.form = this.ReAlloc(e.form, e.MaxForms + 1);
                for (i = maxForms; i < (e.MaxForms + 1); i++)
                {
                    e.form[i] = new hc.ClsForm().init();
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the current group's font state and its level on the font stack. The stack holds
        /// 100 entries. Beyond that the counter still rises but nothing is stored, so pushes and
        /// pops stay balanced.
        /// </summary>
        internal bool PushFontStack(hc.ClsHtml html)
        {
            int lastStackFont;
            hc.ClsHtmlGroup group;
            hc.StrStackFont[] stackFont = html.StackFont;
            group = html.group[html.GroupLevel];
            html.LastStackFont++;
            lastStackFont = html.LastStackFont;
            if ((lastStackFont >= 0) && (lastStackFont < 100))
            {
                stackFont[lastStackFont].FontFace = group.FontFace;
                stackFont[lastStackFont].FontSize = group.FontSize;
                stackFont[lastStackFont].PointSize = group.PointSize;
                stackFont[lastStackFont].TextColor = group.TextColor;
                stackFont[lastStackFont].TextBkColor = group.TextBkColor;
                stackFont[lastStackFont].style = group.style;
                stackFont[lastStackFont].GroupLevel = html.GroupLevel;
            }
            return true;
        }

        /// <summary>
        /// Restores the top saved font state to every group from the saved level up to the current
        /// level. This way intermediate groups opened since the push also lose the font. The level
        /// is clamped to 0..GroupLevel. An empty stack (-1) does nothing.
        /// </summary>
        internal bool PopFontStack(hc.ClsHtml html)
        {
            int i;
            int fromLevel;
            int toLevel;
            hc.ClsHtmlGroup group;
            hc.StrStackFont[] stackFont = html.StackFont;
            if (html.LastStackFont < 0)
            {
                return true;
            }
            int lastStackFont = html.LastStackFont;
            if ((lastStackFont >= 0) && (lastStackFont < 100))
            {
                toLevel = html.GroupLevel;
                fromLevel = stackFont[lastStackFont].GroupLevel;
                if (fromLevel < 0)
                {
                    fromLevel = 0;
                }
                if (fromLevel > toLevel)
                {
                    fromLevel = toLevel;
                }
                for (i = fromLevel; i <= toLevel; i++)
                {
                    group = html.group[i];
                    group.FontFace = stackFont[lastStackFont].FontFace;
                    group.FontSize = stackFont[lastStackFont].FontSize;
                    group.PointSize = stackFont[lastStackFont].PointSize;
                    group.TextColor = stackFont[lastStackFont].TextColor;
                    group.TextBkColor = stackFont[lastStackFont].TextBkColor;
                    group.style = stackFont[lastStackFont].style;
                }
            }
            html.LastStackFont--;
            return true;
        }

        /// <summary>
        /// Turns a block element such as a div into a one-cell table, so its background, borders,
        /// width and padding can be shown. It nests under an open table by raising TableLevel.
        /// Otherwise it starts at level 0. The group's font and indents are reset, so the cell
        /// starts from defaults plus the element's own styles. It returns false only if SetCellId
        /// fails.
        /// </summary>
        internal bool BeginTableForDiv(hc.ClsHtml html)
        {
            hc.ClsHtmlTable outerTable = null;
            hc.ClsHtmlTable table;
            string tempString;
            int curLevel = html.GroupLevel;
            hc.ClsHtmlGroup[] group = html.group;
            bool fValue = false;
            // The outer table must be read before TableLevel changes, so the new cell can inherit
            // that table's cell background.
            if (html.InTable)
            {
                outerTable = this.GetTablePtr(html);
            }
            if (html.InTable)
            {
                html.TableLevel++;
            }
            else
            {
                html.TableLevel = 0;
            }
            table = this.GetTablePtr(html);
            html.InTable = true;
            html.TableFound = true;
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
            table.tbl.CellBotWidth = table.tbl.CellTopWidth = table.tbl.CellRightWidth = table.tbl.CellLeftWidth = table.TableBorderWidth = 0;
            table.SaveCaption = false;
            table.pCapFirst = table.pCapLast = null;
            table.tbl.CellMargin = -1;
            table.tbl.CellBackColor = tc.CLR_WHITE;
            table.tbl.CellAlign = 0;
            table.RowIndent = group[curLevel].LeftIndent;
            table.tbl.OrigCellSpacing = 0;
            table.tbl.cellspacing = 0;
            table.tbl.cellpadding = 0;
            table.tbl.CellVertAlign = 0;
            table.StyId = group[curLevel].StyId;
            table.TotalGrpCols = 0;
            table.col = null;
            table.TblPictId = 0;
            table.rules = 0;
            table.tframe = 0;
            table.LayoutFixed = false;
            group[curLevel].font = 0;
            group[curLevel].style = 0;
            group[curLevel].FontFace = "";
            group[curLevel].FontSize = 0;
            group[curLevel].PointSize = 0f;
            group[curLevel].TextColor = tc.CLR_BLACK;
            group[curLevel].expand = 0;
            group[curLevel].FirstIndent = group[curLevel].RightIndent = group[curLevel].LeftIndent = 0;
            hc.ResetUintFlag(ref group[curLevel].ParaFlags, 0x100f0);
            this.SetStyleInfo(html, curLevel);
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "WIDTH", out e.TempString))
            {
                table.TableWidth = this.SizeToTwips(e.TempString, true, true, ref fValue);
            }
            else if (True(group[curLevel].StyPropUsed & 0x20000))
            {
                table.TableWidth = group[curLevel].width;
            }
            else
            {
                table.TableWidth = 0;
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "height", out e.TempString))
            {
                table.RowHeight = this.SizeToTwips(e.TempString, true, true, ref fValue);
            }
            else if (True(group[curLevel].StyPropUsed & 0x40000))
            {
                table.RowHeight = group[curLevel].height;
            }
            else
            {
                table.RowHeight = 0;
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "dir", out e.TempString))
            {
                if (strcmpi(e.TempString, "rtl") == 0)
                {
                    group[curLevel].ParaFlow = 2;
                }
            }
            else if (group[curLevel].sty.flow == 2)
            {
                group[curLevel].ParaFlow = 2;
            }
            group[curLevel].FirstIndent = 0;
            // Font 9 is replaced by a fixed row indent of 0x208 twips, and the group's own indent
            // is dropped. This keeps the indent from being applied twice.
            if (group[curLevel].font == 9)
            {
                table.RowIndent = 0x208;
                group[curLevel].font = 0;
                this.SetFlagMisc(ref group[curLevel].AuxFlags, 0);
                group[curLevel].LeftIndent = 0;
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out e.TempString))
            {
                table.tbl.CellBackColor = this.ExtractColor(e.TempString);
                // Plain white is swapped for a "forced white" value, so an explicit white
                // background survives and is not treated as no color.
                if (table.tbl.CellBackColor == hc.CLR_WHITE)
                {
                    table.tbl.CellBackColor = tc.CLR_WHITE_FORCE;
                }
            }
            else if (True(group[curLevel].StyPropUsed & 0x200))
            {
                table.tbl.CellBackColor = group[curLevel].StyBkColor;
            }
            else if (outerTable != null)
            {
                table.tbl.CellBackColor = outerTable.cell.CellBackColor;
            }
            else if (e.BkColorSet)
            {
                table.tbl.CellBackColor = e.NewWinBkColor;
            }
            else
            {
                table.tbl.CellBackColor = tc.CLR_WHITE;
            }
            // A background image attribute takes precedence. Without one, a style sheet background
            // (bit 0x200) again overrides the bgcolor chosen above.
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "background", out e.TempString) || this.ExtractHtmlAttrib(html.CtrlArgs, "background-image", out e.TempString))
            {
                string picname = e.TempString;
                table.TblPictId = this.InsertHtmlPict(picname, 0);
            }
            else if (True(group[curLevel].StyPropUsed & 0x200))
            {
                table.tbl.CellBackColor = group[curLevel].StyBkColor;
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "bordercolor", out e.TempString))
            {
                table.TableBorderColor = this.ExtractColor(e.TempString);
                table.tbl.CellLeftColor = table.TableBorderColor;
                table.tbl.CellRightColor = table.TableBorderColor;
                table.tbl.CellTopColor = table.TableBorderColor;
                table.tbl.CellBotColor = table.TableBorderColor;
            }
            else
            {
                table.TableBorderColor = hc.CLR_AUTO;
            }
            if (this.ExtractHtmlAttrib(html.CtrlArgs, "style", out tempString))
            {
                int spacePos;
                int width;
                string tempString2;
                Color borderColor;
                if (this.ExtractSpanStyleAttrib(tempString, "background-color", out tempString2))
                {
                    if (strcmpi(tempString2, "transparent") != 0)
                    {
                        table.tbl.CellBackColor = this.ExtractColor(tempString2);
                    }
                    if (this.IsSameColor(table.tbl.CellBackColor, tc.CLR_WHITE))
                    {
                        table.tbl.CellBackColor = tc.CLR_WHITE_FORCE;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "background", out tempString2))
                {
                    if ((tempString2.IndexOf("transparent") < 0) && (tempString2.IndexOf("url") < 0))
                    {
                        // Only the first word of the shorthand is read as a color. For example,
                        // "#ff0 no-repeat" gives "#ff0".
                        if ((spacePos = tempString2.IndexOf(' ')) > 0)
                        {
                            tempString2 = tempString2.Substring(0, spacePos);
                        }
                        table.tbl.CellBackColor = this.ExtractColor(tempString2);
                    }
                    if (this.IsSameColor(table.tbl.CellBackColor, tc.CLR_WHITE))
                    {
                        table.tbl.CellBackColor = tc.CLR_WHITE_FORCE;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "float", out e.TempString) && (strcmpi(e.TempString, "right") == 0))
                {
                    table.TableAlign = 2;
                }
                if (this.ExtractSpanStyleAttrib(tempString, "width", out e.TempString))
                {
                    table.TableWidth = this.SizeToTwips(e.TempString, true, true, ref fValue);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "height", out e.TempString))
                {
                    table.RowHeight = this.SizeToTwips(e.TempString, true, true, ref fValue);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "border-width", out e.TempString))
                {
                    table.TableBorderWidth = this.SizeToTwips(e.TempString, true, true, ref fValue);
                }
                // The side-specific border colors overwrite each other in a fixed order. The last
                // one present wins, and "border-color", then "border", come after them.
                if (this.ExtractSpanStyleAttrib(tempString, "border-top-color", out e.TempString))
                {
                    table.TableBorderColor = this.ExtractColor(e.TempString);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "border-bottom-color", out e.TempString))
                {
                    table.TableBorderColor = this.ExtractColor(e.TempString);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "border-left-color", out e.TempString))
                {
                    table.TableBorderColor = this.ExtractColor(e.TempString);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "border-right-color", out e.TempString))
                {
                    table.TableBorderColor = this.ExtractColor(e.TempString);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "border-color", out e.TempString))
                {
                    table.TableBorderColor = this.ExtractColor(e.TempString);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "border", out e.TempString))
                {
                    bool hasWidth;
                    bool hasColor;
                    string tempString3;
                    hasWidth = hasColor = false;
                    tempString3 = e.TempString;
                    this.GetStyBorder(html, tempString3, out hasWidth, out width, out hasColor, out borderColor);
                    if (hasWidth)
                    {
                        table.TableBorderWidth = width;
                    }
                    if (hasColor)
                    {
                        table.TableBorderColor = borderColor;
                    }
                }
                if (this.ExtractSpanStyleAttrib(tempString, "text-align", out e.TempString))
                {
                    table.tbl.CellAlign = 0;
                    if (strcmpi(e.TempString, "right") == 0)
                    {
                        table.tbl.CellAlign |= 2;
                    }
                    else if (strcmpi(e.TempString, "center") == 0)
                    {
                        table.tbl.CellAlign |= 1;
                    }
                    else if (strcmpi(e.TempString, "justify") == 0)
                    {
                        table.tbl.CellAlign |= 0x800;
                    }
                    else
                    {
                        table.tbl.CellAlign |= 0x400;
                    }
                }
                // Top and bottom padding are stored in screen units. Left and right padding stay
                // in twips.
                if (this.ExtractSpanStyleAttrib(tempString, "padding-top", out e.TempString))
                {
                    width = this.SizeToTwips(e.TempString, true, true, ref fValue);
                    table.tbl.CellPaddingTop = this.TwipsToScrY(width);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "padding-bottom", out e.TempString))
                {
                    width = this.SizeToTwips(e.TempString, true, true, ref fValue);
                    table.tbl.CellPaddingBot = this.TwipsToScrY(width);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "padding-left", out e.TempString))
                {
                    table.tbl.CellPaddingLeft = this.SizeToTwips(e.TempString, true, true, ref fValue);
                }
                if (this.ExtractSpanStyleAttrib(tempString, "padding-right", out e.TempString))
                {
                    table.tbl.CellPaddingRight = this.SizeToTwips(e.TempString, true, true, ref fValue);
                }
            }
            // Font styles are read after the font reset above, so the element's own font overrides
            // the defaults.
            this.ReadFontStyles(html);
            // The row, header, footer and body formats all share the table's one cell format
            // object.
            table.cell = table.row = table.thead = table.tfoot = table.tbody = table.tbl;
            table.cell.CellWidth = table.TableWidth;
            if (!this.SetCellId(html))
            {
                return false;
            }
            group[curLevel].DivToTable = true;
            return true;
        }

        internal bool IsSupportedFont(string typeface)
        {
            if (strcmpi(typeface, "arial") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "arial black") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "arial narrow") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "times new roman") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "courier new") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "Calibri") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "david") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "simsun") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "wingdings") == 0)
            {
                return true;
            }
            if (strcmpi(typeface, "webdings") == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes a table opened by BeginTableForDiv. It ends the cell and the row, then frees the
        /// level. InTable is cleared only when the outermost level closes. Levels of 0x31 (49) or
        /// more were never built, so only the level count is adjusted.
        /// </summary>
        internal bool TerminateTableForDiv(hc.ClsHtml html) {
            if (!html.InTable) {
                return true;
            }
            if (html.TableLevel < 0x31) {
                hc.ClsHtmlTable pTable = this.GetTablePtr(html);
                this.DelLastBreak(html, e.ParaChar);
                if (!this.SendMarker(html, '\x0013', true)) {
                    return false;
                }
                if (!this.SendMarker(html, '\x0012', true)) {
                    return false;
                }
                this.FreeTableLevel(html);
                pTable.CellId = 0;
                pTable.SaveCaption = false;
                if (html.TableLevel == 0) {
                    html.InTable = false;
                }
                html.IgnoreText = false;
            }
            if (html.TableLevel > 0) {
                html.TableLevel--;
            }
            return true;
        }

        /// <summary>
        /// Saves the open table levels and starts a fresh, empty table context. This allows a
        /// nested context to be parsed without affecting the outer tables. The stack holds 0x31
        /// entries. Above that, only the count changes, so PopTableStack stays balanced.
        /// </summary>
        internal bool PushTableStack(hc.ClsHtml html) {
            int i;
            int tableStackCount = html.TableStackCount;
            if (!(html.TableStackCount < 0x31)) {
                html.TableStackCount++;
                return true;
            }
            if (tableStackCount < 0) {
                tableStackCount = 0;
            }
            html.TableStack[tableStackCount].table = new hc.ClsHtmlTable[html.TableLevel + 2];
            for (i = 0; i <= html.TableLevel; i++) {
                html.TableStack[tableStackCount].table[i] = html.table[i];
            }
            html.TableStack[tableStackCount].InTable = html.InTable;
            html.TableStack[tableStackCount].TableLevel = html.TableLevel;
            html.TableStackCount++;
            // All table slots get new objects, so the saved references stay untouched by the
            // nested context.
            for (i = 0; i < 0x31; i++) {
                html.table[i] = new hc.ClsHtmlTable();
            }
            html.InTable = false;
            html.TableLevel = 0;
            return true;
        }

        /// <summary>
        /// Frees any tables still open in the nested context, then restores the tables saved by the
        /// matching PushTableStack. A count above 0x31 means that push stored nothing, so only the
        /// count is lowered.
        /// </summary>
        internal bool PopTableStack(hc.ClsHtml html) {
            int i;
            int stackIndex = html.TableStackCount - 1;
            if (html.TableStackCount > 0x31) {
                html.TableStackCount--;
                return true;
            }
            if (html.InTable) {
                for (i = 0; i <= html.TableLevel; i++) {
                    this.FreeTableLevel(html);
                    if (html.TableLevel > 0) {
                        html.TableLevel--;
                    }
                }
            }
            if (stackIndex < 0) {
                stackIndex = 0;
            }
            html.InTable = html.TableStack[stackIndex].InTable;
            html.TableLevel = html.TableStack[stackIndex].TableLevel;
            for (i = 0; i <= html.TableLevel; i++) {
                html.table[i] = html.TableStack[stackIndex].table[i];
            }
            html.TableStackCount--;
            return true;
        }

        /// <summary>
        /// Counts counter(...) references in a CSS content value, ignoring text inside
        /// double-quoted literals. Example: '"Ch " counter(a) "." counter(b, lower-alpha)' gives 2.
        /// An empty string gives 0. Only '"' is treated as a quote, so single-quoted literals are
        /// scanned as plain text.
        /// </summary>
        internal int CountContentCounters(hc.ClsHtml html, string content) {
            int curLevel = html.GroupLevel;
            hc.ClsHtmlGroup[] group = html.group;
            bool inCounter = false;
            bool inQuote = false;
            bool skipToParen = false;
            int length = content.Length;
            int count = 0;
            char quote = '"';
            for (int i = 0; i < length; i++) {
                char ch = content[i];
                // Spaces outside a quoted literal are ignored entirely. Spaces inside quotes are
                // kept, so the closing quote is still found.
                if ((ch == ' ') && !inQuote) {
                    continue;
                }
                // Inside counter(...), either a comma or a closing parenthesis ends the counter
                // name and counts it once. After a comma, the remaining arguments up to ')' are
                // skipped, so a style argument like counter(x, upper-roman) is not counted a
                // second time.
                if (inCounter) {
                    if ((ch == ',') || (ch == ')')) {
                        count++;
                        inCounter = false;
                        if (ch == ',') {
                            skipToParen = true;
                        }
                    }
                    continue;
                }
                if (skipToParen) {
                    if (ch == ')') {
                        skipToParen = false;
                    }
                    continue;
                }
                if (inQuote) {
                    if (ch == quote) {
                        inQuote = false;
                    }
                    continue;
                }
                // Matches "counter(" only when it starts exactly at i. Skipping 7 more characters
                // puts the loop just past the opening parenthesis after the increment. A
                // "counters(" call is not matched here, because its 's' breaks the match.
                if (content.IndexOf("counter(", i) == i) {
                    i += 7;
                    inCounter = true;
                    continue;
                }
                if (ch == quote) {
                    inQuote = true;
                }
            }
            return count;
        }
    }
}
