/*
 * Turns buffered HTML text and structural marker characters into editor output, tracks paragraph
 * spacing, list bullet styling and table cell state, and builds, sizes and opens HTML frame sets.
 * SendMarker appends a marker to html.OutBuf, temporarily adjusts the current group's spacing and
 * font, and flushes through SendHtmlText. SendHtmlText routes the buffer into a textarea field, a
 * select item or ImportHtmlData, and updates the paragraph and line-break flags that later calls
 * read. For frames, BuildFrameSet turns rows/cols into preallocated child frames, AddFrame fills
 * the next child from each frame element's attributes, CalcFrameSizes lays them out recursively,
 * and CreateFrames and ResizeFrames open and place a child editor per leaf frame. The colour
 * helpers parse CSS colour strings and convert HSL to RGB.
 */
using System.Drawing;
using CalvoTia.TE;

namespace CalvoTia.HT {
    internal partial class CIn : COp{
    /// <summary>
    /// Sends one marker character with spacing and font chosen for the current group, then restores
    /// the group so the adjustments only affect this flush; returns SendHtmlText's result.
    /// </summary>
    internal bool SendMarker(ClsHtml html, char MarkerChar, bool UseParaSpacing) {
    ClsHtmlGroup pGroup;
    int l, cell;
    int oldFontSize = 0;
    int i, j;
    float oldPointSize=0f;
    int oldstyle = 0;
    Color oldColor = tc.CLR_BLACK;
    string oldFontFace = "";
    bool ret;
    ClsHtmlTable tablePtr = GetTablePtr(html);

    // The original spacing is saved in i and j here and written back after the flush, and also
    // when a style sets spacing explicitly.
    l = html.GroupLevel;
    pGroup = html.group[l];
    i = pGroup.SpaceBefore;
    j = pGroup.SpaceAfter;

    cell = GetFlagListType(pGroup.AuxFlags);

    string word;
    int hdr;
    bool SendParaSpacing;
    int miscFlag;
    int height;

    // Top-level list item: paragraph spacing is applied unless the current tag word is one of ol,
    // ul, li, div or td; for example CurWord "LI" lowers to "li", matches, and leaves spacing
    // unchanged.
    if ((cell == 1 || cell == 2) && pGroup.ListLevel == 1) {  // ul or ol
        hdr = pGroup.ListGroupIndex;
        SendParaSpacing = true;
        word = html.CurWord.ToLower();
        if (IsWordInList("ol,ul,li,div,td", word))
            SendParaSpacing = false;
        if (SendParaSpacing) {
            pGroup.SpaceAfter = e.ParaSpaceAfter;
            pGroup.SpaceBefore = e.ParaSpaceBefore;
        }
    } else if (UseParaSpacing && MarkerChar == e.ParaChar && ! html.DivEnding) {
        hdr = GetFlagHdr(pGroup.AuxFlags);
        miscFlag = GetFlagMisc(pGroup.AuxFlags);

        // Inside pre the group's spacing is left exactly as it was.
        if (miscFlag == 2) { // <pre> tag
        }
        else if (html.LineBreak) {
                pGroup.SpaceBefore = pGroup.SpaceAfter = 0;
        }
        else {
            pGroup.SpaceAfter = pGroup.SpaceBefore = 0;

            // For a P tag, spacing starts from zero and one em of the current font is added on
            // each side whose paragraph flag bit is set; at PointSize 12 that is 12 *
            // TwipsPerPoint.
            if (html.CurWord == "P" || html.CurWord == "p") {
                height = GetCurEmHeight(html);
                if (True(pGroup.ParaFlags & 131072))
                    pGroup.SpaceBefore += height;
                if (True(pGroup.ParaFlags & 262144))
                    pGroup.SpaceAfter += height;
                }

            // Header groups add half the default paragraph spacing on each side; a ParaSpaceBefore
            // of 240 adds 120.
            if (hdr > 0) {   // header level
                pGroup.SpaceBefore += e.ParaSpaceBefore / 2;
                pGroup.SpaceAfter += e.ParaSpaceAfter / 2;
                }
            // NoAutoSpaceAfter clears both the space-after flag bit and the computed space after.
            if (pGroup.NoAutoSpaceAfter) {
                pGroup.ParaFlags = ResetUintFlag(ref pGroup.ParaFlags, 262144);
                pGroup.SpaceAfter = 0;
                }
            // This check runs after all additions, so a cell always ends with zero spacing here.
            if (tablePtr.InCell) {  // don't space in a cell
                pGroup.SpaceBefore = pGroup.SpaceAfter = 0;
                }
            }
        }
    else if (tablePtr.InCell) {  // don't space in a cell
        pGroup.SpaceBefore = pGroup.SpaceAfter = 0;
        }

    // Small bullets in a type 2 list get a minimum space before that grows as the bullet shrinks
    // below 12 points; BltSize 9 gives (int)(3 * TwipsPerPoint), and a larger existing SpaceBefore
    // is kept.
    if (cell == 2 && html.BltSize > 0f && html.BltSize < 12.0f) {
        int marg2;
        marg2 = (int)((12.0f - html.BltSize) * TwipsPerPoint);
        if (pGroup.SpaceBefore < marg2)
            pGroup.SpaceBefore = marg2;
        }
        
    // When the group or its style set this property explicitly, the saved original value replaces
    // whatever was computed above.
    if (True(pGroup.StyPropUsed & 1048576) || True(pGroup.GrpStyPropUsed & 1048576)) {
        pGroup.SpaceBefore = i;
        ResetUintFlag(ref pGroup.ParaFlags, 131072);
        }
    if (True(pGroup.StyPropUsed & 2097152) || True(pGroup.GrpStyPropUsed & 2097152)) {
        pGroup.SpaceAfter = j;
        ResetUintFlag(ref pGroup.ParaFlags, 262144);
        }

    // DivEnding is cleared on every marker, so it only suppresses spacing for the first paragraph
    // marker after it was set.
    html.DivEnding = false;
    // Marker 19 leaves the cell and marks the table as in a row; marker 18 clears InRow.
    if (MarkerChar == 19) {
        GetTablePtr(html).InCell = false;
        tablePtr.InRow = true;
    }
    if (MarkerChar == 18) 
        GetTablePtr(html).InRow = false;

    if (MarkerChar == e.ParaChar)
        pGroup.ParaEnded = true;
    // For list items the marker is sent in the bullet's colour, point size, style and face; the
    // text values are saved first and restored after the flush.
    if (cell == 2 || cell == 1) {
        oldColor = pGroup.TextColor;
        oldFontSize = pGroup.FontSize;
        oldPointSize = pGroup.PointSize;
        oldstyle = pGroup.style;
        oldFontFace = pGroup.FontFace;

        pGroup.TextColor = pGroup.BulletColor;

        pGroup.PointSize = html.BltSize;

        pGroup.style = html.BltStyle;
        // The face is only replaced when a non-empty bullet face is set, otherwise the text face
        // is kept.
        if (True(html.BltFontFace) && html.BltFontFace.Length > 0)
            pGroup.FontFace = html.BltFontFace;
        }

    // The marker is appended to any pending text, so both are flushed together with the adjusted
    // group settings.
    html.OutBuf += MarkerChar;
    html.OutBufLen++;


    ret = SendHtmlText(html);
    if (MarkerChar == 21)
        html.ParaTextFound = false;

    pGroup.SpaceBefore = i;
    pGroup.SpaceAfter = j;

    if (cell == 2 || cell == 1) {
        pGroup.TextColor = oldColor;
        pGroup.FontSize = oldFontSize;
        pGroup.PointSize = oldPointSize;
        pGroup.style = oldstyle;
        pGroup.FontFace = oldFontFace;
    }

    html.LastBreakDeleted = false;

    // When the group's style asks for it, a form feed is sent as its own flush after the marker
    // and the style bit is cleared so it is emitted once.
    if (True(pGroup.StyPropUsed & 67108864)) {
        html.OutBuf += '\x0c';   // form feed char
        html.OutBufLen++;
        SendHtmlText(html);
        ResetUintFlag(ref pGroup.StyPropUsed, 67108864);
    }

    return ret;
    }
    // ***************************************************************************
    internal int GetCurEmHeight(ClsHtml html) {
    int l;
    int height;
    ClsHtmlGroup[] lpGroup;

    lpGroup = html.group;
    l = html.GroupLevel;
    height = (int)(lpGroup[l].PointSize * TwipsPerPoint);
    if (height == 0) {
        l = lpGroup[l].FontSize;
        if (l < 0 || l >= 7)
            l = 0;

        height = FontSize[l] * 20;
        }
    return height;
    }

    // ***************************************************************************
    internal bool SendHtmlText(ClsHtml html) {
    bool ret = true;
    int l,curForm;
    int BufStart;
    ClsHtmlGroup[] lpGroup;
    string str;
    char lastChar;
    ClsField fld = new ClsField();
    bool InTextArea = false;
    bool InSelect = false;

    BufStart = html.GroupLevel;
    lpGroup = html.group;

    // An ignored group discards the buffer, but id links below are still sent.
    if (lpGroup[BufStart].IgnoreText) {
        html.OutBufLen = 0;
        html.OutBuf = "";
        }
    // SendingIdLink guards against re-entry while the id tags are appended.
    if (! html.SendingIdLink) {
        html.SendingIdLink = true;
        SendIdLinks(html, BufStart);
        html.SendingIdLink = false;
    }

    // An empty buffer ends the call here as success, after id links have been sent.
    if (html.OutBufLen == 0)
        return true;

    // The first text in a table cell needs a cell id unless bit 2 of html.flags is set; failure
    // aborts the flush.
    if (html.InTable && ! True(html.flags & 2) && GetTablePtr(html).CellId == 0) {
        if (! SetCellId(html))
            return false;
        }
    // With an active form field, text goes to a textarea's value or, when a select has a current
    // item index of 0 or more, to that item.
    if (html.CurForm >= 0 && html.CurField >= 0) {
        fld = e.InField[html.CurField];
        curForm = (int)fld.type;
        if (curForm == (int)FormTypes.FORM_TYPE_TEXTAREA)	
            InTextArea = true;
        else if (curForm == (int)FormTypes.FORM_TYPE_SELECT && fld.iData >= 0)	
                InSelect = true;
        }

    // Only body text, or head text outside the title, is written; other text is dropped or, in the
    // title, kept in the buffer.
    if (html.InBody || (html.InHead && ! html.InTitle)) {
        if (InTextArea) {
            str = (string)fld.pData;
            int len;
            len = str.Length;

            // MaxLength is raised with 100 spare when the new text would not fit; 50 existing
            // chars plus 10 buffered against a MaxLength of 55 gives 160.
            if (! (len + html.OutBufLen < (int)fld.MaxLength)) {
                fld.MaxLength = len + html.OutBufLen + 100;
                }
            str += html.OutBuf;
            len = str.Length;
            // Only a trailing paragraph marker is turned into CRLF; markers inside the buffer stay
            // as they are.
            if (len > 0 && str[len - 1] == e.ParaChar) {
                str = str.Substring(0, len - 1);
                str += "\r\n";
                }
            fld.pData = str;
            html.ParaEnded = false;
            }
        else if (InSelect) {
            ClsSelectItem item = fld.pItem[fld.iData];
            item.pText += html.OutBuf;
            html.ParaEnded = false;
            }
        else {
            int curSize = html.OutBufLen;
            // Pending paragraph flags are ORed into the group only for this import and removed
            // afterwards; inside a table bit 1 is left out.
            int li = html.SetParaFlags;
            if (html.InTable)
                li = ResetUintFlag(ref li, 1);
            if (True(html.SetParaFlags))
                lpGroup[BufStart].ParaFlags |= li;

            ret = ImportHtmlData(4, lpGroup[BufStart], lpGroup[BufStart], html.OutBuf);
            if (True(html.SetParaFlags))
                lpGroup[BufStart].ParaFlags = ResetUintFlag(ref lpGroup[BufStart].ParaFlags, li);

            lastChar = html.OutBuf[html.OutBuf.Length - 1];
            // A paragraph counts as ended when the last character is the paragraph marker, 19, 18
            // or form feed 12.
            if (lastChar == e.ParaChar || lastChar == 19 || lastChar == 18 || lastChar == 12) {
                html.ParaEnded = true;
                }
            else
                html.ParaEnded = false;

            if (lastChar == 15)
                html.LineBreak = true;
            else
                html.LineBreak = false;

            // NonSpaceTextWritten is true only when the last character is ordinary text, not a
            // break, paragraph end, form feed or space.
            if (html.LineBreak || html.ParaEnded || lastChar == 12 || lastChar == ' ')
                html.NonSpaceTextWritten = false;
            else
                html.NonSpaceTextWritten = true;

            int level;
            // The enclosing block group is marked as having text unless the buffer was a single
            // break or paragraph-ending character; "\x0f" alone has size 1 and sets LineBreak, so
            // nothing is marked.
            if (curSize > 1 || (! html.LineBreak && ! html.ParaEnded && lastChar != 12)) {
                level = GetOuterGroup(html, html.GroupLevel);
                lpGroup[level].TextAftObject = true;
                }
            SetFlagTextAftNestedBlockTag(html, BufStart, true);

            // ResetParaFlags is applied once, at the first paragraph end, to both the pending
            // flags and the group, then zeroed.
            if (html.ParaEnded && True(html.ResetParaFlags)) {
                html.SetParaFlags = ResetUintFlag(ref html.SetParaFlags, html.ResetParaFlags);
                lpGroup[BufStart].ParaFlags = ResetUintFlag(ref lpGroup[BufStart].ParaFlags, html.ResetParaFlags);
                html.ResetParaFlags = 0;
                }        
            }
        }
    // Title text stays in OutBuf so it keeps accumulating across calls; everything else is cleared
    // after each flush.
    if (! html.InTitle) {
        html.OutBuf = "";
        html.OutBufLen = 0;
        }

    // if end of para then reset FirstIndent in all lists groups

    if (html.ParaEnded && lpGroup[BufStart].ListCounter > 0) {
        // FirstIndent is zeroed from the list's group index up to the current level; if that index
        // is above the current level, the loop does nothing.
        l = lpGroup[BufStart].ListGroupIndex;
        int i;

        for (i = l; (i <= BufStart); i++)
            lpGroup[i].FirstIndent = 0;
        }

    return ret;
    }
    // ***************************************************************************
    internal bool SendIdLinks(ClsHtml html, int CurGroup) {
    int i;
    ClsHtmlGroup[] lpGroups = html.group;
    for (i = 0; i <= CurGroup; i++) {
        if (! lpGroups[i].SentIdLink) {
            if (lpGroups[i].EleId != null && lpGroups[i].EleId.Length > 0) {
                tern.TerAppendTag(1, lpGroups[i].EleId, "", 0);
                }
            lpGroups[i].SentIdLink = true;
            }
        }
    return true;
    }
    // ***************************************************************************
    internal bool SetFlagTextAftNestedBlockTag(ClsHtml html, int CurGroup, bool set) {
    int i;
    i = CurGroup;
    while (i > 0) {
        if (IsWordInList("p,div,table,td,th,li,ul,ol,address,pre", html.group[i].ControlWord))
            break;
        i--;
        }
    if (i < 0)
        i = 0;
    html.group[i].TextAftNestedBlockTag = set;
    return true;
    }
    // ***************************************************************************
    internal int GetOuterGroup(ClsHtml html, int StartGroup) {
    int i;
    i = StartGroup;
    while (i > 0) {
        if (IsWordInList("p,div,td,th,li,ul,ol,address,pre", html.group[i].ControlWord))
            break;
        i--;
        }
    if (i < 0)
        i = 0;
    return i;
    }
    // ***************************************************************************
    internal bool IsWordInList(string WordList, string word) {
    string str;
    str = "," + WordList + ",";
    str = str.ToLower();
    string s2;
    s2 = "," + word + ",";
    s2 = s2.ToLower();
    if (str.Length < s2.Length)
        return false;
    return (str.IndexOf(s2) >= 0);
    }
    // ***************************************************************************
    internal bool SetCharStyle(ClsHtml html,int style) {
    int StartGroup = html.GroupLevel;
    ClsHtmlGroup[] lpGroup = html.group;
    if (html.GroupBegin) {
        PushFontStack(html);
        if (html.GroupLevel > 0)
            html.GroupLevel--;
        StartGroup = html.GroupLevel;
        lpGroup[StartGroup].style |= style;
        lpGroup[StartGroup].IgnoredLevels++;
        }
    else {
        PopFontStack(html);
        if (lpGroup[StartGroup].IgnoredLevels > 0)
            lpGroup[StartGroup].IgnoredLevels--;
        }
    return true;    
    }
    // ***************************************************************************

    internal bool SetCharStyle2(ClsHtml html) {
    // Same as SetCharStyle3 without loading style info.
    return SetCharStyle3(html, false);
    }
    // ***************************************************************************
    internal bool SetCharStyle3(ClsHtml html, bool GetStyleInfo) {
    int StartGroup = html.GroupLevel;
    ClsHtmlGroup[] lpGroup = html.group;
    if (html.GroupBegin) {
        int i;
        i = lpGroup[StartGroup].style;
        if (html.GroupLevel > 0)
            html.GroupLevel--;
        StartGroup = html.GroupLevel;
        PushFontStack(html);
        if (GetStyleInfo) 
            SetStyleInfo(html, StartGroup);
        lpGroup[StartGroup].style |= i;   // text inside of strong & em tags will be bold & italic
        lpGroup[StartGroup].IgnoredLevels++;
        }
    else {
        PopFontStack(html);
        if (lpGroup[StartGroup].IgnoredLevels > 0)
            lpGroup[StartGroup].IgnoredLevels--;
        }
    return true;    
    }
    // ***************************************************************************
    internal bool BuildFrameSet(ClsHtml html, ClsHtmlGroup pGroup) {
    string attrib, colsAttrib, str;

    attrib = colsAttrib = str = "";

    int i, j;
    int CommaRows = 0;
    int CommaCols = 0;
    string Sizes;

    ClsFrame frameSet;
    ClsFrame master;
    ClsFrame child;

    if (pGroup.FrameSet != null) {
        master = pGroup.FrameSet;
        if (master.TotalFrames + 1 > master.MaxFrames) {
            if (master.MaxFrames == 0)
                master.child = new ClsFrame[master.TotalFrames+1];
            else
                master.child = ReAlloc(master.child, master.TotalFrames+1);
            master.child[master.TotalFrames] = new ClsFrame().init();
            child = master.child[master.TotalFrames];
            master.TotalFrames++;
            master.MaxFrames = master.TotalFrames;
            }
        else {
            child = master.child[master.TotalFrames];
            master.TotalFrames++;
            }
        child.parent = master;
        frameSet = child;
        }
    else {
        if (e.frame.MaxFrames == 0) {
            frameSet = e.frame;
            }
        else {
            e.UsfList |= 4;
            return true;   // canNOT have 2 FrameSets in one html doc
            }
        }
    pGroup.FrameSet = frameSet;
    frameSet.IsFrameSet = true;

    // count number of commas in rows
    if (ExtractHtmlAttrib(html.CtrlArgs, "rows", out attrib)) {
        for (i = 0; i < attrib.Length; i++)
            if (attrib[i] == ',')
                CommaRows++; 
        CommaRows++;
        }
    if (ExtractHtmlAttrib(html.CtrlArgs, "cols", out colsAttrib)) {
        for (i = 0; i < colsAttrib.Length; i++)
            if (colsAttrib[i] == ',')
                CommaCols++; 
        CommaCols++;
        }

    // The list with more entries sets the direction; ties, including both attributes missing, use
    // cols.
    if (CommaRows > CommaCols) {
        Sizes = attrib;
        frameSet.flags |= 2;  // child frames are arranged vertically
        }
    else {
        Sizes = colsAttrib;
        frameSet.flags |= 4;  // child frames are arranged horizontally
        }

    str = "";
    // Looping to Sizes.Length closes the last entry, so an empty list still makes one child. Each
    // entry becomes a child; "20%" gives size 20 with flag 16, "2*" size 2 with flag 8, "100" size
    // 100. MaxFrames counts them while TotalFrames stays 0 for AddFrame to fill.
    for (i = 0; i <= Sizes.Length; i++) {
        if (i == Sizes.Length || Sizes[i] == ',') {
            str = str.Trim();
            frameSet.MaxFrames++;
            if (frameSet.MaxFrames == 1)
                frameSet.child = new ClsFrame[frameSet.MaxFrames];
            else
                frameSet.child = ReAlloc(frameSet.child, frameSet.MaxFrames);
            frameSet.child[frameSet.MaxFrames - 1] = new ClsFrame().init();
            child = frameSet.child[frameSet.MaxFrames - 1];

            child.parent = frameSet;
            child.width = frameSet.width;
            child.height = frameSet.height;
            j = str.Length;
            if (j > 0 && str[j-1] == '%') {
                child.flags |= 16;
                str = str.Substring(0,j - 1);
                }
            else if (j > 0 && str[j - 1] == '*') {
                child.flags |= 8;
                str = str.Substring(0,j - 1);
                }
            child.size = ToInt(str);
            str = "";
            }
        else {
            str += Sizes[i];
            }
        }

    // The border flag is on by default; frameborder is checked first, border only when it is
    // absent, and "no" or "0" turns it off.
    frameSet.flags |= 1;
    if (ExtractHtmlAttrib(html.CtrlArgs, "frameborder", out attrib)) {
        if (OurCmp(attrib, "no") || OurCmp(attrib, "0"))
            ResetUintFlag(ref frameSet.flags, 1);
        }
    else if (ExtractHtmlAttrib(html.CtrlArgs, "border", out attrib)) {
        if (OurCmp(attrib, "no") || OurCmp(attrib, "0"))
            ResetUintFlag(ref frameSet.flags, 1);
        }

    return true;
    }
    // ***************************************************************************
    internal bool AddFrame(ClsHtml html, ClsHtmlGroup pGroup) {

    string attrib = "";

    if (pGroup.FrameSet == null) 
        pGroup.FrameSet = e.frame;

    ClsFrame master = pGroup.FrameSet;
    // When all slots are used the array grows by one; otherwise the child preallocated by
    // BuildFrameSet is reused, keeping its size and flags.
    if (master.TotalFrames + 1 > master.MaxFrames) {
        if (master.MaxFrames == 0)
            master.child = new ClsFrame[master.TotalFrames + 1];
        else
            master.child = ReAlloc(master.child, master.TotalFrames + 1);
        }
    ClsFrame child = master.child[master.TotalFrames];
    master.TotalFrames++;
    // Only a slot beyond the preallocated count gets a new frame object.
    if (master.TotalFrames > master.MaxFrames) {
        master.MaxFrames = master.TotalFrames;
        child = master.child[master.TotalFrames - 1] = new ClsFrame().init();
        child.parent = master;
        }

    if (! ExtractHtmlAttrib(html.CtrlArgs, "name", out attrib))
        attrib = "";
    child.name = attrib;
    NormalizeName(ref child.name);

    if (! ExtractHtmlAttrib(html.CtrlArgs, "src", out attrib))
        attrib = "";
    child.src = attrib;

    if (! ExtractHtmlAttrib(html.CtrlArgs, "target", out attrib))
        attrib = "";
    child.target = attrib;

    // noresize sets flag 32 just by being present; scrolling "no" or "0" sets flag 64, which
    // CreateFrames reads.
    if (ExtractHtmlAttrib(html.CtrlArgs, "noresize", out attrib)) {
        child.flags |= 32;
        }

    if (ExtractHtmlAttrib(html.CtrlArgs, "scrolling", out attrib)) {
        if (OurCmp(attrib, "no") || OurCmp(attrib, "0"))
            child.flags |= 64;
        }

    return true;
    }
    // ***************************************************************************
    internal bool CalcFrameSizes(ClsFrame FrameSet) {
    int i, l, n;
    int X_total = 0;
    int Pcnt_total = 0;
    int Star_total = 0;
    int size, total;
    ClsFrame child;
    bool isHorz;
    int toCalcbyPercnt, temp;
    int indent = 0;


    if (FrameSet.TotalFrames == 0 || ! FrameSet.IsFrameSet)
        return true;

    if (True(FrameSet.flags & 1)) {
        indent = 0;
        }
    for (i = 0; i < FrameSet.TotalFrames; i++) {
        child = FrameSet.child[i];
        if (True(child.flags & 8)) {
            // A star entry with size 0 counts as one share.
            if (child.size == 0)
                child.size = 1;
            Star_total += child.size;
            }
        else if (True(child.flags & 16)) {
            Pcnt_total += child.size;
            }
        else
            X_total += child.size;
        child.width = FrameSet.width;
        child.height = FrameSet.height;
        }
    // Without star frames, percentages are rescaled to total 100: 30% and 30% sum to 60 and each
    // becomes MulDiv(30,100,60), 50.
    if (Star_total == 0 && Pcnt_total != 100 && Pcnt_total != 0) {  // adjust when not 100%
                                                                    // ignore when zero
        for (i = 0; i < FrameSet.TotalFrames; i++) {
            child = FrameSet.child[i];
            if (True(child.flags & 16))
                child.size = MulDiv(child.size,100,Pcnt_total);
            }
        }
    isHorz = True(FrameSet.flags & 2);
    if (isHorz)
        total = FrameSet.height;
    else
        total = FrameSet.width;
    // Fixed frames take their size plus 4 when the border flag is set, capped at the space left;
    // width 1000 with a fixed 100 leaves 896.
    for (i = 0; i < FrameSet.TotalFrames; i++) {
        child = FrameSet.child[i];
        if (! True(child.flags & (8 + 16))) {
            size = child.size + indent;
            if (True(FrameSet.flags & 1))
                size += 4;

            if (size > total)
                size = total;
            if (isHorz)
                child.height = size;
            else
                child.width = size;
            total -= size;
            }
        }

    // now allocate space for %

    toCalcbyPercnt = total;
    for (i = 0; i < FrameSet.TotalFrames; i++) {
        child = FrameSet.child[i];
        if (True(child.flags & 16)) {
            size = MulDiv(toCalcbyPercnt, child.size, 100);
            if (size > total)
                size = total;
            if (isHorz)
                child.height = size;
            else
                child.width = size;
            total -= size;
            }
        }

    // now allocate space for *

    if (Star_total > 0) {
        // Star frames share the rest by integer division; 448 split across shares 1 and 2 gives
        // 149 and 298, leaving 1 unassigned.
        temp = total / Star_total;
        for (i = 0; i < FrameSet.TotalFrames; i++) {
            child = FrameSet.child[i];
            if (True(child.flags & 8)) {
                size = temp * child.size;
                if (size > total)
                    size = total;
                if (isHorz)
                    child.height = size;
                else
                    child.width = size;
                total -= size;
                }
            }
        }
    // Children are placed end to end from the parent's origin along the chosen axis; the other
    // dimension was copied from the parent in the first pass.
    l = FrameSet.x;
    n = FrameSet.y;
    for (i = 0; i < FrameSet.TotalFrames; i++) {
        child = FrameSet.child[i];
        child.x = l;
        child.y = n;
        if (isHorz)
            n += child.height;
        else
            l += child.width;
        if (child.IsFrameSet)
            CalcFrameSizes(child);
        }

    return true;
    }
    // ***************************************************************************
    internal bool NormalizeName(ref string name) {
    int i;
    System.Text.StringBuilder builder = new System.Text.StringBuilder(name);

    for (i = 0; i < builder.Length; i++) {
        if (builder[i] == ' ')
            builder[i] = '_';
        if (builder[i] == '-')
            builder[i] = '_';
        }
    name = builder.ToString();
    return true;
    }
    // ***************************************************************************
    internal bool ResizeFrames(ClsFrame FrameSet) {

    int i;
    int indent = 0;

    if (True(FrameSet.flags & 1)) {
        indent = 0;
        }
    for (i = 0; i < FrameSet.TotalFrames; i++) {
        ClsFrame child = FrameSet.child[i];

        if (child == null) {
            continue;
            }
        else if (child.IsFrameSet)
            ResizeFrames(child);
        else {
            if (child.htn != null) {
                child.htn.tern.Location = new Point(child.x, child.y);
                child.htn.tern.Size = new Size(child.width - indent, child.height - indent);
                }
            }
        }
    return true;
    }
// ***************************************************************************

    internal bool CreateFrames(ClsFrame FrameSet) {

    string TempStr = default;
    tc.StrTerField TerPaintOld = default;

    int i;

    int indent = 0;

    if (FrameSet.TotalFrames == 0 || ! FrameSet.IsFrameSet)
        return true;

    // A host with more than one line sets UsfList bit 8.
    tern.GetTerFields(ref TerPaintOld);  // a bit of a hack since we don't know where this frame is which contains us
                                         // uncompiled doc can cause us to have a TotalLines > 1
    if (TerPaintOld.TotalLines > 1)
        e.UsfList |= 8;

    if (True(FrameSet.flags & 1)) {
        indent = 0;
        }
    // Numbering restarts only at the root set, so numbers run on through nested sets; every child,
    // nested sets included, uses one number.
    if (FrameSet == e.frame)
        e.FrameNo = 0;
    for (i = 0; i < FrameSet.TotalFrames; i++) {
        ClsFrame child = FrameSet.child[i];

        if (child.IsFrameSet)
            CreateFrames(child);
        else {
            if (child.name.Length > 0) 
                e.FireChildFrameName(child.name);

            // The handler receives src by reference and may replace it before it is resolved.
            if (child.src.Length > 0) 
                e.FireChildFrameFile(ref child.src);

            if (child.src.Length > 0) {
                // A src without a directory part is prefixed with the directory of the current
                // document.
                tern.TerGetDir(child.src, ref TempStr);
                if (TempStr.Length == 0 && child.src.Length > 0) {
                    tern.TerGetDir(e.FileName, ref TempStr);
                    TempStr += child.src;
                    }
                else
                    TempStr = child.src;
                Tern childTern;
                childTern = new Tern();
                childTern.FittedView = true;
                childTern.BorderMargin = true;
                if (e.HtsInViewMode())
                    childTern.ReadOnlyMode = true;
                childTern.Bounds = new Rectangle(child.x, child.y, child.width - indent, child.height - indent);
                childTern.Text = child.name;
                // A vertical scroll bar is added only when scrolling is not disabled and the file
                // is longer than 1000.
                if (! True(child.flags & 64) && True(child.src) && GetFileLength(TempStr) > 1000)
                    childTern.VertScrollBar = true;
                dif.SetParent(childTern, tern);

                string easyName;
                // The frame is named by index within the window path, and the suffix pads the
                // number to width 2, so frame 3 gives " 3".
                easyName = e.WinPath + ".frames[" + e.FrameNo + "]";

                string suffix;
                suffix = e.ClassSuffix + string.Format("{0,2}", e.FrameNo);
                Htn h = child.htn = new Htn(childTern, easyName, e.WinPath, suffix, e.ScriptObject);
                SetFrameTop(h, e.TopHtn);
                // The top document becomes the parent of its own frames; frames created by a
                // nested document get that document as parent.
                SetFrameParent(h, (e == e.TopHtn) ? e.TopHtn : e);

                h.HtsSetFrameName(child.name);
                h.HtsSetDefaultTarget(child.target);

                SetTopHtn(h, e.TopHtn);

                // The new frame is made active before its file is read.
                e.HtsSetActiveWnd(h);

                if (True(child.flags & 64)) {
                    h.HtsSetFlags(true, 128);
                    childTern.TerSetFlags3(true, 128);
                    }
                // Flag 512 is set on the child editor only while HtsRead runs.
                childTern.TerSetFlags(true, 512);

                h.HtsRead(0, TempStr, null, null);
                childTern.TerSetFlags(false, 512);
                }
            }
        e.FrameNo++;
        }

    return true;
    }
    // ***************************************************************************
    internal Color ExtractColor(string str) {
    bool IsColor;
    return ExtractColor2(str, out IsColor);
    }

    /// <summary>
    /// Parses a CSS colour and reports through IsColor whether one was found; empty text or text
    /// starting with lowercase "url" returns white with IsColor false.
    /// </summary>
    internal Color ExtractColor2(string str, out bool IsColor) {
    IsColor = false;
    str = str.Trim();
    if (str == "")
        return tc.CLR_WHITE;
    if (str.IndexOf("url") == 0) {
        return tc.CLR_WHITE;     // need to get background picture not the image
        }
    // With a url later in the value, only the text before it is parsed.
    if (str.IndexOf("url") > 0) {
        int i1;

        i1 = str.IndexOf("url");
        str = str.Substring(0, i1);
        }

    IsColor = true;
    if (OurCmp(str, "transparent")) {
        return ToColor(0xFFFFFF); // occurs with body BGCOLOR="transparent" or style="background-color: transparent"
        }

    Color ret;
    try {
        // ColorTranslator.FromHtml handles hex and named colours; anything it rejects goes to
        // OldExtractColor2, which also sets IsColor.
        ret = ColorTranslator.FromHtml(str);
    }
    catch (System.Exception) {
        ret = OldExtractColor2(str, out IsColor);
        }
    return ret;

    }

    /// <summary>
    /// Wraps the hue into 0 up to HUE_CIRCLE, clamps saturation and lightness to 0..100, and passes
    /// fractions on; s of 150 becomes 100.
    /// </summary>
    private Color HslToRgb(int h, int s, int l) {
        while (h >= HUE_CIRCLE) 
            h -= HUE_CIRCLE;
        while (h < 0)
            h += HUE_CIRCLE;
        if (s < 0)
            s = 0;
        else if (s > 100)
            s = 100;
        if (l < 0)
		    l = 0;
        else if (l > 100)
            l = 100;

        return HslToRgb2(h/360f,s/100f,l/100f);
        }
    // *****************************************************************
    private Color HslToRgb2(float h, float s, float l) {

    float rFloat=0f;
    float gFloat=0f;
    float bFloat=0f;

    if (s == 0) {
        rFloat = l;
        gFloat = l;
        bFloat = l;
        }
    else {
        float q, p;
        q = l < 0.5 ? l * (1 + s) : l + s - l * s;
        p = 2 * l - q;
        rFloat = hue2rgb(p, q, h + 1f/3f);
        gFloat = hue2rgb(p, q, h);
        bFloat = hue2rgb(p, q, h - 1f/3f);
        }

    int r, g, b;
	r = (int)(rFloat * 255);
	g = (int)(gFloat * 255);
	b = (int)(bFloat * 255);
    return System.Drawing.Color.FromArgb(r, g, b);
    }
    // *****************************************************************
    private float hue2rgb(float p, float q, float t ) {
        if (t < 0) 
            t += 1f;
        if (t > 1f) 
            t -= 1f;
        if (t < 1f/6f)
            return p + (q - p) * 6 * t;
        if (t < 0.5f)
            return q;

        if (t < 2f/3f)
            return p + (q - p) * (2f/3f - t) * 6f;

		return p;
        }
    }
}
