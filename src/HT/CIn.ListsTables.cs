/*
 * Converts HTML list and CSS counter markup into the editor's lists and list overrides, and closes
 * HTML table cells, rows and tables into the editor's table markers. CreateTEList finds or creates
 * a list for the current group and then hands the group's marker content to ApplyMarkerContent.
 * ApplyMarkerContent parses counter() calls and quoted text, and drives ApplyListFormat, which
 * reads a list level and writes it back with only the supplied values changed. GetHtmlCounters,
 * ApplyCounterProp and ApplyCounterVal keep per-group counter arrays, and CounterSetAt reads them.
 * CreateCell, CloseTableRow and TerminateTable send cell-end (0x13) and row-end (0x12) markers and
 * pop the group stack. Most methods read html.GroupLevel when they start, so a push or pop changes
 * what they act on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CalvoTia.HT;
using CalvoTia.TE;

namespace CalvoTia.HT {
	internal partial class CIn : COp {

    /// <summary>
    /// Takes the list name from "id", or else from "class"; a class name is never treated as a
    /// span-style name. Returns false when there is neither. For a span-style name, the last
    /// character is the level digit. For example, id "AB12Or0Lvl2" with html.IsTEList set gives
    /// IsNumeric false, an ancestor key "AB12Or0Lvl", a base name "AB12" and ListLevel 3.
    /// </summary>
    internal bool CreateTEList(hc.ClsHtml html) {
      int j; // index to HtmlListId
      int k;
      int GroupLevel = html.GroupLevel; // Current stack level
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      string st;
      string ListName;
      bool IsNumeric = true;
      bool FirstTime = false;
      bool IsSpan = true;
      if (!ExtractHtmlAttrib(html.CtrlArgs, "id", out ListName)) {
        if (!ExtractHtmlAttrib(html.CtrlArgs, "class", out ListName))
          return false;
        IsSpan = false;
      }
      if (!html.IsTEList)
        IsSpan = false;
      // A span-style name containing "Or0Lvl" marks a non-numeric override.
      if (IsSpan && ListName.IndexOf("Or0Lvl") >= 0)
        IsNumeric = false;
      st = ListName;
      int n = st.Length;
      // The level digit is dropped so that the sibling levels of one list share a single lookup
      // key.
      if (IsSpan && n > 0)
        st = st.Substring(0, n - 1); // Remove level to find same ancestor list
      for (j = 0; j < html.TotalLists; j++)
        if (strcmpi(html.HtmlListId[j], st) == 0)
          break;
      // An exact key match reuses both the list and its override, and FirstTime stays false, so
      // nothing new is stored.
      if (j < html.TotalLists) { // Use previously created list
        grp[GroupLevel].ListId = html.TEListId[j]; // Use same ListId
        grp[GroupLevel].ListOrId = html.TEListOrId[j];
      } else { // Create new list
        st = ListName;
        n = st.Length;
        if (IsSpan) {
          // The first two characters are always kept, followed by any run of digits after them.
          // This gives the base style name that all lists of one family share.
          for (k = 2; k < n && st[k] >= '0' && st[k] <= '9'; k++);
          st = st.Substring(0, k); // Use base style name
        } else {
          // Separators in a class name become 'X' so the name can serve as a list name.
          st = st.Replace(".", "X");
          st = st.Replace(" ", "X");
          st = st.Replace(",", "X");
        }
        // A prefix match finds an earlier list of the same family. Its ListId is reused, but a
        // fresh override is made for this key.
        for (j = 0; j < html.TotalLists; j++)
          if (html.HtmlListId[j].IndexOf(st) == 0)
            break;
        if (j < html.TotalLists) { // Use previously created list
          grp[GroupLevel].ListId = html.TEListId[j]; // Use same ListId
          grp[GroupLevel].ListOrId = tern.TerEditListOr(true, 0, false, grp[GroupLevel].ListId, IsNumeric, 0);
          FirstTime = true;
        } else { // Create a new List for this set of list styles
          grp[GroupLevel].ListId = tern.TerEditList(true, 0, false, st, true, 0);
          grp[GroupLevel].ListOrId = tern.TerEditListOr(true, 0, false, grp[GroupLevel].ListId, IsNumeric, 0);
          FirstTime = true;
        }
      }
      // The table holds at most 200 keys. Beyond that, lists are still created, but a later
      // identical name creates another list instead of reusing this one.
      if (FirstTime && html.TotalLists < 200) { // Store both ordinary and OR ListId by HtmlListId
        j = html.TotalLists;
        html.TotalLists++;
        st = ListName;
        n = st.Length;
        if (IsSpan)
          st = st.Substring(0, n - 1); // Store without level for later finding of ancestor
        html.HtmlListId[j] = st;
        html.TEListId[j] = grp[GroupLevel].ListId; // Ordinary ListId
        html.TEListOrId[j] = grp[GroupLevel].ListOrId;
      }
      // A span-style name sets the level from its last digit ('2' gives ListLevel 3). For other
      // names the group's existing ListLevel is kept.
      if (IsSpan) {
        n = ListName.Length;
        j = ListName[n - 1] - '0';
        grp[GroupLevel].ListLevel = j + 1;
      } else
        j = grp[GroupLevel].ListLevel - 1;

      // Marker content from the style sheet rewrites the level text and number formats of the list
      // just chosen.
      if (True(grp[GroupLevel].StyProp2Used & (uint)hc.PropFlag2.FstPrName)) {
        int AddedLevels = ApplyMarkerContent(html, grp[GroupLevel].sty.MarkerContent, IsNumeric, 0);
      }
      return true;
    } // End of function CreateTEList

    /// <summary>
    /// Scans the content one character at a time in four modes: inside counter(, inside its
    /// number-style argument, inside a quoted string, or outside. It builds the level text from the
    /// quoted literals plus a "~N~" placeholder for each counter, where N is the 1-based level. For
    /// example, `counter(c1) "."` with IsTEList set gives "~2~." and applies it at ListLevel-1.
    /// Returns the number of counter() calls closed, counting both ',' and ')'.
    /// </summary>
    internal int ApplyMarkerContent(hc.ClsHtml html, string content, bool OverrideHasLevels, int StartLevel) {
      int GroupLevel = html.GroupLevel; // Current stack level
      int len;
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      string retv = "";
      string si = "";
      string ss;
      string ls = "";
      string ps = "";
      int i; // Content position
      int n; // content length
      int j;
      int candidate = 0; // Level to be modified
      int list_number = 0; // Number specified in function 'counter()'
      int LevelCount = 0;
      char ch;
      bool InFunction = false;
      bool InString = false;
      bool InNumber = false;
      char strDelim = '"';
      n = content.Length;
      for (i = 0; i < n; i++) {
        ch = content[i];
        // Spaces outside quotes are skipped, so "counter( c1 )" reads the same as "counter(c1)".
        if (ch == ' ' && !InString)
          continue;
        if (InFunction) {
          if (ch == ',' || ch == ')') {
            LevelCount++;
            // An empty counter name still counts toward the return value but produces no
            // placeholder.
            if (si.Length > 0) {
              // For ordinary HTML, the counters take consecutive levels from StartLevel. For
              // editor-produced lists, the last digit of the counter name is the level.
              if (!html.IsTEList) {
                candidate = StartLevel;
                StartLevel++;
              } else { // Use level specified by the last digit of the counter name
                len = si.Length;
                candidate = si[len - 1] - '0';
              }
              ss = string.Format("~{0}~", candidate + 1);
              retv += ss;
              // A result of -999 makes ApplyListFormat keep the level's current start value.
              j = CounterSetAt(html, si); // Returns -999 or the value the counter was set to
              // Without a style argument, the number type passed is 0. With one, the format is
              // applied when the argument closes, further down.
              if (ch == ')')
                ApplyListFormat(html, candidate, 0, j, "no-change", OverrideHasLevels);
            }
            InFunction = false;
            list_number = 0;
            if (ch == ',') {
              InNumber = true;
              ps = "";
            }
            if (ch == ')')
              si = ps = "";
          } else
            si += ch;
          continue;
        }
        if (InNumber) { // Number style argument
          if (ch == ')') {
            // The style name is mapped to the editor's number type, and the level gets the
            // counter's recorded start value.
            list_number = HtmlNumToRtfNum(ps);
            j = CounterSetAt(html, si);
            ApplyListFormat(html, candidate, list_number, j, "no-change", OverrideHasLevels);
            InNumber = false;
            ps = "";
          } else
            ps += ch;
          continue;
        }
        if (InString) {
          if (ch == strDelim) {
            retv += ls;
            InString = false;
            ls = "";
          }
          // The closing quote is also appended to ls, but ls is cleared again when the next string
          // opens, so it never reaches retv.
          ls += ch;
          continue;
        }
        // After i += 7, the loop's i++ steps past the '(' onto the first character of the
        // argument.
        if (content.IndexOf("counter(", i) == i) { // counter() function found
          i += 7; // Skip counter( to argument
          InFunction = true;
          si = ps = "";
          continue;
        }
        if (ch == strDelim) {
          InString = true;
          ls = "";
        }
      } // end of for loop
      retv = retv.Trim();
      // An empty text sets number type 255. Otherwise -1 keeps the level's current type, and -999
      // keeps its start value.
      ApplyListFormat(html, grp[GroupLevel].ListLevel - 1, retv.Length == 0 ? 255 : -1, -999, retv, OverrideHasLevels);
      return LevelCount;
    } // end of function ApplyMarkerContent

    /// <summary>
    /// Does a case-insensitive lookup in the current group's counters. It returns the value
    /// recorded by counter-reset or counter-set, or -999 when the counter is unknown or was last
    /// incremented.
    /// </summary>
    internal int CounterSetAt(hc.ClsHtml html, string counter) {
      int i;
      int GroupLevel = html.GroupLevel; // Current stack level
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      int ss = -999;
      for (i = 0; i < grp[GroupLevel].TotalCounters; i++)
        if (strcmpi(grp[GroupLevel].counter[i], counter) == 0)
          break;
      if (i >= grp[GroupLevel].TotalCounters)
        return ss;
      ss = grp[GroupLevel].CtrSetVal[i];
      return ss;
    } // end of function CounterSetAt

    /// <summary>
    /// With OverrideHasLevels set, the level of the list override (ListOrId) is edited; otherwise
    /// the level of the list itself. The level is read first so that sentinel arguments keep their
    /// current values: -999 keeps StartAt, -1 keeps NumType, and "no-change" keeps the text.
    /// </summary>
    internal bool ApplyListFormat(hc.ClsHtml html, int CurLevel, int InNumType, int InStartAt, string InListText, bool OverrideHasLevels) {
      int GroupLevel = html.GroupLevel; // Current stack level
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      bool IsList = !OverrideHasLevels;
      int lid = IsList ? grp[GroupLevel].ListId : grp[GroupLevel].ListOrId;
      string OldListText = null;
      int StartAt = 0;
      int NumType = 0;
      int Align = 0;
      int First = 0;
      int Gap = 0;
      tern.TerGetListLevelInfo(IsList, lid, CurLevel, ref StartAt, ref NumType, ref Align, ref OldListText, ref First, ref Gap);
      // When the level leaves type 23, the type that "disc" maps to, for a different explicit
      // type, First is reset to 0.
      if (NumType == 23 && InNumType != -1 && InNumType != 23)
        First = 0;
      tern.TerEditListLevel(IsList, lid, CurLevel, InStartAt == -999 ? StartAt : InStartAt,
        InNumType == -1 ? NumType : InNumType, 0, InListText == "no-change" ? OldListText : InListText,
        First, 145);
      return true;
    } // end of function ApplyListFormat

    /// <summary>
    /// Clears the per-counter set markers, then applies counter-reset, counter-set and
    /// counter-increment, in that order. Each comes from the inline style, or else from the group's
    /// style sheet entry. Returns false when there is no "style" attribute, but the style sheet
    /// counters are still applied.
    /// </summary>
    internal bool GetHtmlCounters(hc.ClsHtml html) {
      int i;
      int GroupLevel = html.GroupLevel; // Current stack level
      int StyId;
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      // Clears the set markers of the current group before the three properties are applied again.
      for (i = 0; i < grp[GroupLevel].TotalCounters; i++)
        grp[GroupLevel].CtrSetGroup[i] = 0;

      StyId = grp[GroupLevel].StyId;
      string str;
      bool HasStyle = ExtractHtmlAttrib(html.CtrlArgs, "style", out str);
      string ss = null;

      // The type codes 1, 2 and 4 mean reset, set and increment in ApplyCounterVal. Each property
      // is taken from the inline style if present, otherwise from the style sheet.
      if (HasStyle && ExtractSpanStyleAttrib(str, "counter-reset", out ss))
        ApplyCounterProp(html, ss, 1);
      else if (True(grp[GroupLevel].StyProp2Used & (uint)hc.PropFlag2.ResetCtrs))
        ApplyCounterProp(html, grp[GroupLevel].sty.ResetCounters, 1);
      if (HasStyle && ExtractSpanStyleAttrib(str, "counter-set", out ss))
        ApplyCounterProp(html, ss, 2);
      else if (True(grp[GroupLevel].StyProp2Used & (uint)hc.PropFlag2.SetCtrs))
        ApplyCounterProp(html, grp[GroupLevel].sty.SetCounters, 2);
      if (HasStyle && ExtractSpanStyleAttrib(str, "counter-increment", out ss))
        ApplyCounterProp(html, ss, 4);
      else if (True(grp[GroupLevel].StyProp2Used & (uint)hc.PropFlag2.IncCtrs))
        ApplyCounterProp(html, grp[GroupLevel].sty.IncCounters, 4);
      return HasStyle;
    } // end of function get counters from reset, increment, set

    /// <summary>
    /// Splits a value such as "a 2 b" into name and number pairs. The extra step at i == j flushes
    /// the last token. A name with no number gets 1 for increment and 0 otherwise. Tracing "a 2 b"
    /// with type 4 gives a += 2 and then b += 1. A number with no name before it is ignored. A sign
    /// is accepted only as the first character, so "-3" counts as a number.
    /// </summary>
    internal bool ApplyCounterProp(hc.ClsHtml html, string attrib, int type) {
      int i, j;
      int GroupLevel = html.GroupLevel; // Current stack level
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      int lvl = GroupLevel - 1;
      int val;
      string pr;
      string se = "";
      char ch;
      bool IsNum = true;
      if (lvl < 0)
        lvl = 0;
      if (attrib == null || attrib.Length == 0) // string is null if attribute does not exist
        return true;
      j = attrib.Length;
      pr = "";
      IsNum = true;
      for (i = 0; i <= j; i++) {
        ch = i < j ? attrib[i] : '\x0';
        if (ch == ' ' || i == j) {
          // Runs of spaces produce empty tokens, which are skipped.
          if (se.Length == 0 && ch == ' ') // To handle spaces between name and value
            continue;
          if (pr.Length == 0 && se.Length > 0 && IsNum) // Value seen with no counter name
            continue;
          if (pr.Length > 0 && se.Length > 0 && IsNum) { // number following name
            val = ToInt(se);
            ApplyCounterVal(html, pr, val, type);
            pr = "";
          } else {
            // A pending name followed by another name takes the default value before the new name
            // is held.
            if (pr.Length > 0) { // default of 1 or 0
              if (type == 4) // counter_increment
                val = 1;
              else
                val = 0;
              ApplyCounterVal(html, pr, val, type);
              pr = "";
            }
            if (!IsNum) {
              pr = se;
              if (i == j && pr.Length > 0) {
                if (type == 4) // counter_increment
                  val = 1;
                else
                  val = 0;
                ApplyCounterVal(html, pr, val, type);
              }
            }
          }
          se = "";
          IsNum = true;
          continue;
        }
        se += ch;
        if (ch < '0' || ch > '9') {
          bool IsSign = false;
          if (se.Length == 1 && (ch == '-' || ch == '+'))
            IsSign = true;
          if (!IsSign)
            IsNum = false;
        }
      } // end for loop

      return true;
    } // end of function ApplyCounterProp

    /// <summary>
    /// Counters live on the parent group (GroupLevel-1, at least 0). A name starting with "ctr"
    /// that also contains "or" and "lvl" switches the document to editor-list mode, which changes
    /// how CreateTEList and ApplyMarkerContent derive levels. Returns false only when the parent
    /// already holds 200 counters.
    /// </summary>
    internal bool ApplyCounterVal(hc.ClsHtml html, string counter, int val, int type) {
      int i;
      int GroupLevel = html.GroupLevel; // Current stack level
      int DescGroup;
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      int lvl = GroupLevel - 1;
      bool NewCounter = false;
      if (lvl < 0)
        lvl = 0;
      if (!html.IsTEList && counter.IndexOf("ctr") == 0 && counter.IndexOf("or") > 0 && counter.IndexOf("lvl") > 0)
        html.IsTEList = true;
      for (i = 0; i < grp[lvl].TotalCounters; i++)
        if (strcmpi(grp[lvl].counter[i], counter) == 0)
          break;
      // An unknown name takes the next free slot and starts at 0, with no set value.
      if (i == grp[lvl].TotalCounters) {
        if (grp[lvl].TotalCounters >= 200)
          return false;
        grp[lvl].TotalCounters++;
        NewCounter = true;
      }
      if (NewCounter) { // new counter defined at this level
        grp[lvl].counter[i] = counter;
        grp[lvl].CtrGroup[i] = lvl;
        grp[lvl].CtrVal[i] = 0;
        grp[lvl].CtrSetVal[i] = -999;
      }
      // A reset makes this parent group the counter's scope, from which later changes are copied
      // down.
      if (type == 1) // reset - this counter name is defined at this level
        grp[lvl].CtrGroup[i] = lvl;
      DescGroup = grp[lvl].CtrGroup[i]; // Level it was first instantiated at
      // An increment adds to the value held at the scope group. For example, a value of 2 with an
      // increment of 1 becomes 3.
      if (type == 4) // counter_increment
        val = grp[DescGroup].CtrVal[i] + val;
      // The name, count, scope and value are copied at the same index i into every group from the
      // scope down to the current one. This keeps the index of a counter the same across those
      // groups. An increment clears the set value to -999, so CounterSetAt then reports no start
      // override.
      for (int g = DescGroup; g <= GroupLevel; g++) { // Transfers value down to children
        grp[g].counter[i] = grp[DescGroup].counter[i];
        grp[g].TotalCounters = grp[DescGroup].TotalCounters;
        grp[g].CtrGroup[i] = grp[DescGroup].CtrGroup[i];
        grp[g].CtrVal[i] = val; // Descendant inherits reference counter value
        if (type == 1 || type == 2) // counter_set or counter_reset
          grp[g].CtrSetVal[i] = val;
        else
          grp[g].CtrSetVal[i] = -999;
      }
      return true;
    } // end of function 'ApplyCounterVal'

    /// <summary>
    /// Matches list-style names case-insensitively, except "japanese" and "chinese", which are
    /// case-sensitive substring tests. Order matters: "trad-chinese-informal" is tested before the
    /// general "chinese" test. Any unknown name gives 0.
    /// </summary>
    internal int HtmlNumToRtfNum(string HtmlNum) {
      if (strcmpi(HtmlNum, "upper-roman") == 0)
        return 1;
      if (strcmpi(HtmlNum, "lower-roman") == 0)
        return 2;
      if (strcmpi(HtmlNum, "upper-alpha") == 0)
        return 3;
      if (strcmpi(HtmlNum, "lower-alpha") == 0)
        return 4;
      if (HtmlNum.IndexOf("japanese") >= 0)
        return 16;
      if (strcmpi(HtmlNum, "korean-hanja-informal") == 0)
        return 24;
      if (strcmpi(HtmlNum, "trad-chinese-informal") == 0)
        return 30;
      if (HtmlNum.IndexOf("chinese") >= 0)
        return 26;
      if (strcmpi(HtmlNum, "hebrew") == 0)
        return 45;
      if (strcmpi(HtmlNum, "decimal-leading-zero") == 0)
        return 22;
      if (strcmpi(HtmlNum, "disc") == 0)
        return 23;
      return 0;
    } // end of function HtmlNumToRtfNum

    /// <summary>
    /// Searches down from the current level to level 1 for a group opened by the element ele, and
    /// pops to just below it. If none is found, one level is popped. Level 0 is never popped. For
    /// example, with 1 "ul", 2 "li" and 3 "b", closing "li" at level 3 leaves GroupLevel at 1.
    /// </summary>
    internal bool DescendGroup(hc.ClsHtml html, string ele) {
      int i = html.GroupLevel; // Current stack level
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      for (; i > 0; i--)
        if (strcmpi(grp[i].ControlWord, ele) == 0)
          break;
      if (i > 0)
        html.GroupLevel = i - 1;
      else if (html.GroupLevel > 0)
        html.GroupLevel--;
      return true;
    } // end of function DescendGroup 

    /// <summary>
    /// Returns false when the current level is at or below the DivGroup recorded for it.
    /// </summary>
    internal bool CanDescend(hc.ClsHtml html) {
      int GroupLevel = html.GroupLevel; // Current stack level
      if (GroupLevel <= html.group[GroupLevel].DivGroup) // MUST not pop stack below the start of a table cell
        return false;
      return true;
    } // end of function CanDescend

    /// <summary>
    /// Does nothing outside a table, or at table levels of 49 and above. Otherwise it drops the
    /// caption list and the column-group defaults of the current table.
    /// </summary>
    internal bool FreeTableLevel(hc.ClsHtml html) {
      if (!html.InTable)
        return true;
      if (html.TableLevel < 49) {
        hc.ClsHtmlTable tbl = GetTablePtr(html);
        tbl.pCapFirst = tbl.pCapLast = null;
        tbl.TotalGrpCols = 0;
        tbl.col = null;
      }
      return true;
    } // end of function FreeTableLevel

    /// <summary>
    /// Closes any open row, then any open cell and row, then finishes the editor table and applies
    /// its outline border. The order of choice is the table's border attribute, then the style's
    /// overall border, then the style's per-side borders, where -1 leaves a side unchanged.
    /// </summary>
    internal bool TerminateTable(hc.ClsHtml html) {
      if (!html.InTable)
        return true;
      if (html.TableLevel < 49) {
        hc.ClsCaption cap;
        hc.ClsCaption prv;
        int n;
        hc.ClsHtmlTable tbl = GetTablePtr(html);
        if (tbl.RowOpened)
          CloseTableRow(html);
        if (tbl.CellId > 0) {
          // A trailing paragraph break is removed before the end-of-cell marker. The cell's group
          // is then popped.
          if (tbl.InCell) {
            if (html.ParaEnded)
              DelLastBreak(html, e.ParaChar);
            if (!SendMarker(html, (char)0x13, true))
              return false;
            if (html.GroupLevel > 0)
              html.GroupLevel--;
          }
          if (tbl.InRow && !SendMarker(html, (char)0x12, true))
            return false;
        }
        tern.TerEquateHtmlTable(tbl.CellId, tbl.TotalCols);
        n = tbl.StyId;
        int BrdrWidth;
        Color BrdrColor;
        int TopWidth, BotWidth, LeftWidth, RightWidth;
        if (tbl.TableBorderWidth > 0) {
          tern.TerTableOutlineBorder(tbl.CellId, tbl.TableBorderWidth, tbl.TableBorderColor, false);
        } else if (n >= 0 && True(e.HtsStyle[n].PropUsed & (uint)hc.PropFlag1.Border)) {
          BrdrWidth = e.HtsStyle[n].BorderWidth;
          BrdrColor = True(e.HtsStyle[n].PropUsed & (uint)hc.PropFlag1.BorderColor) ? e.HtsStyle[n].BorderColor : hc.CLR_BLACK;
          tern.TerTableOutlineBorder(tbl.CellId, BrdrWidth, BrdrColor, false);
        } else if (n >= 0 && True(e.HtsStyle[n].Prop2Used & ((uint)hc.PropFlag2.TopBorder | (uint)hc.PropFlag2.BotBorder |
            (uint)hc.PropFlag2.LftBorder | (uint)hc.PropFlag2.RgtBorder))) {
          TopWidth = BotWidth = LeftWidth = RightWidth = -1;
          if (True(e.HtsStyle[n].Prop2Used & (uint)hc.PropFlag2.TopBorder)) TopWidth = e.HtsStyle[n].BrdrTopWidth;
          if (True(e.HtsStyle[n].Prop2Used & (uint)hc.PropFlag2.BotBorder)) BotWidth = e.HtsStyle[n].BrdrBotWidth;
          if (True(e.HtsStyle[n].Prop2Used & (uint)hc.PropFlag2.LftBorder)) LeftWidth = e.HtsStyle[n].BrdrLeftWidth;
          if (True(e.HtsStyle[n].Prop2Used & (uint)hc.PropFlag2.RgtBorder)) RightWidth = e.HtsStyle[n].BrdrRightWidth;
          tern.TerTableOutlineBorder2(tbl.CellId, TopWidth, e.HtsStyle[n].BrdrTopColor, BotWidth, e.HtsStyle[n].BrdrBotColor,
                        LeftWidth, e.HtsStyle[n].BrdrLeftColor, RightWidth, e.HtsStyle[n].BrdrRightColor, false);
        }
        // The frame attribute is applied after the border. Value 16 zeroes all four sides.
        // Otherwise only the first clear bit among 1, 2, 4 and 8 zeroes its side (top, bottom,
        // left, right), drawn in white. For example, tframe 14 zeroes only the top.
        if (tbl.tframe != 0) { // Apply the frame attribute of the table
          TopWidth = BotWidth = LeftWidth = RightWidth = -1;
          if (tbl.tframe == 16) { // void
            RightWidth = LeftWidth = BotWidth = TopWidth = 0;
          } else if (False(tbl.tframe & 1))
            TopWidth = 0;
          else if (False(tbl.tframe & 2))
            BotWidth = 0;
          else if (False(tbl.tframe & 4))
            LeftWidth = 0;
          else if (False(tbl.tframe & 8))
            RightWidth = 0;
          if (TopWidth != -1 || BotWidth != -1 || LeftWidth != -1 || RightWidth != -1)
            tern.TerTableOutlineBorder2(tbl.CellId, TopWidth, hc.CLR_WHITE, BotWidth, hc.CLR_WHITE,
                          LeftWidth, hc.CLR_WHITE, RightWidth, hc.CLR_WHITE, false);
        }

        // The table height is split evenly over the rows, so 300 over 3 rows gives 100 each.
        if (tbl.height > 0 && tbl.RowCount > 0)
          tern.TerRowHeightHtml(tbl.CellId, tbl.height / tbl.RowCount);
        for (cap = tbl.pCapFirst; cap != null; cap = prv) { // Append the captions
          tern.TerAppendTextEx2(cap.pText, cap.FontId, cap.ParaId, 0,
            html.group[html.GroupLevel].ParaFID, html.group[html.GroupLevel].InsertBefCell, html.group[html.GroupLevel].InsertBefFrame, false);
          prv = cap.pNext;
        }

        // The bottom margin is read before the table level is freed.
        int SaveBotMargin = tbl.SaveBotMargin;
        FreeTableLevel(html);

        tbl.CellId = 0;
        tbl.SaveCaption = false;
        if (html.TableLevel == 0)
          html.InTable = false;
        html.IgnoreText = false;
        // For the outermost table only, one paragraph is emitted with SpaceBetween -(margin+20),
        // so a margin of 100 gives -120, and with no space before or after. The group's spacing
        // and flags are then restored, so only that paragraph is affected.
        if (SaveBotMargin > 0 && html.TableLevel == 0) { // Only for main table
          int snb = html.group[html.GroupLevel].SpaceBetween;
          int sb = html.group[html.GroupLevel].SpaceBefore;
          int sa = html.group[html.GroupLevel].SpaceAfter;
          int pf = html.group[html.GroupLevel].ParaFlags;
          html.group[html.GroupLevel].SpaceBetween = -(SaveBotMargin + 20);
          html.group[html.GroupLevel].SpaceBefore = 0;
          html.group[html.GroupLevel].SpaceAfter = 0;
          hc.ResetUintFlag(ref html.group[html.GroupLevel].ParaFlags, (uint)hc.ParaFlag.MaskSpace);
          html.OutBuf += e.ParaChar;
          html.OutBufLen++;
          SendHtmlText(html);
          html.group[html.GroupLevel].SpaceBetween = snb;
          html.group[html.GroupLevel].SpaceBefore = sb;
          html.group[html.GroupLevel].SpaceAfter = sa;
          html.group[html.GroupLevel].ParaFlags = pf;
        }
      }

      // Pops both the table level and the group level, including at nesting depths where the table
      // data was not touched.
      if (html.TableLevel > 0)
        html.TableLevel--;
      if (html.GroupLevel > 0)
        html.GroupLevel--;
      SetFlagTextAftNestedBlockTag(html, html.GroupLevel, false);
      return true;
    } // end of function TerminateTable

    /// <summary>
    /// A row with no cell yet gets an empty cell first. CtrlArgs is cleared so that the row tag's
    /// attributes are not read as cell attributes.
    /// </summary>
    internal bool CloseTableRow(hc.ClsHtml html) {
      int GroupLevel = html.GroupLevel; // Current stack level
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      hc.ClsHtmlTable tbl = GetTablePtr(html);
      if (tbl.NewRow) {
        html.CtrlArgs = "";
        CreateCell(html);
      }
      if (!tbl.NewRow && tbl.CellId > 0 && tbl.InCell) {
        if (html.ParaEnded)
          DelLastBreak(html, e.ParaChar);
        if (!SendMarker(html, (char)0x13, true))
          return false;
        if (html.GroupLevel > 0)
          html.GroupLevel--;
      }
      // Column-span filler cells are created before the row ends. IgnoreText then drops any text
      // that appears between rows.
      CreateColSpanCells(html);
      hc.ResetUintFlag(ref grp[GroupLevel].ParaFlags1, (uint)hc.ParaFlag1.NoWrap);
      html.IgnoreText = true;
      tbl.RowOpened = false;
      if (tbl.CellId > 0) { // Terminate <TR> right here
        if (tbl.InCell) {
          if (html.ParaEnded)
            DelLastBreak(html, e.ParaChar);
          SendMarker(html, (char)0x13, true); // Implicit end of cell
          if (html.GroupLevel > 0)
            html.GroupLevel--;
        }
        if (tbl.InRow)
          SendMarker(html, (char)0x12, true); // End of row
      }

      // GroupLevel is read again because the cell close above may have popped a level.
      GroupLevel = html.GroupLevel; // Current stack level
      ApplyRowsOutlineBorder(html, GroupLevel, tbl.CellId, tbl.CellId);
      return true;
    } // end of function CloseTableRow

    /// <summary>
    /// Applies the group's border style around the rows that run from FirstCell to LastCell; the
    /// cell ids are passed negated. The parent group keeps a running range: its FirstCell is set
    /// only while it is 0, and its LastCell moves forward with each call.
    /// </summary>
    internal bool ApplyRowsOutlineBorder(hc.ClsHtml html, int CurGroup, int FirstCell, int LastCell) {
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      if (True(grp[CurGroup].StyPropUsed & (uint)hc.PropFlag1.Border)) {
        int BrdrWidth = grp[CurGroup].sty.BorderWidth;
        Color BrdrColor = True(grp[CurGroup].StyPropUsed & (uint)hc.PropFlag1.BorderColor) ? grp[CurGroup].sty.BorderColor : hc.CLR_BLACK;
        tern.TerRowsOutlineBorder(-FirstCell, -LastCell, BrdrWidth, BrdrColor, false);
      } else if (True(grp[CurGroup].StyProp2Used & (uint)(hc.PropFlag2.RgtBorder | hc.PropFlag2.LftBorder |
                                    hc.PropFlag2.TopBorder | hc.PropFlag2.BotBorder))) {
        int TopWidth = -1, BotWidth = -1, LeftWidth = -1, RightWidth = -1;
        if (True(grp[CurGroup].StyProp2Used & (uint)hc.PropFlag2.TopBorder)) TopWidth = grp[CurGroup].sty.BrdrTopWidth;
        if (True(grp[CurGroup].StyProp2Used & (uint)hc.PropFlag2.BotBorder)) BotWidth = grp[CurGroup].sty.BrdrBotWidth;
        if (True(grp[CurGroup].StyProp2Used & (uint)hc.PropFlag2.LftBorder)) LeftWidth = grp[CurGroup].sty.BrdrLeftWidth;
        if (True(grp[CurGroup].StyProp2Used & (uint)hc.PropFlag2.RgtBorder)) RightWidth = grp[CurGroup].sty.BrdrRightWidth;
        tern.TerRowsOutlineBorder2(-FirstCell, -LastCell, TopWidth, grp[CurGroup].sty.BrdrTopColor, BotWidth,
                      grp[CurGroup].sty.BrdrBotColor, LeftWidth, grp[CurGroup].sty.BrdrLeftColor,
                      RightWidth, grp[CurGroup].sty.BrdrRightColor, false);
      }
      if (CurGroup > 0) {
        if (grp[CurGroup - 1].FirstCell == 0)
          grp[CurGroup - 1].FirstCell = FirstCell;
        grp[CurGroup - 1].LastCell = LastCell;
      }
      return true;
    } // end of function ApplyRowsOutlineBorder

    /// <summary>
    /// A previous cell with no &lt;/td&gt; is closed first, and then column-span fillers are
    /// created.
    /// </summary>
    internal bool CreateCell(hc.ClsHtml html) {
      int GroupLevel = html.GroupLevel; // Current stack level
      int oldw = 0;
      int i;
      hc.ClsHtmlGroup[] grp = html.group; // groups stack
      hc.ClsHtmlTable tbl = GetTablePtr(html);
      if (!tbl.NewRow && tbl.InCell) { // No </td> given
        if (html.ParaEnded)
          DelLastBreak(html, e.ParaChar);
        if (!SendMarker(html, (char)0x13, true))
          return false;
        if (html.GroupLevel > 0)
          html.GroupLevel--;
      }
      CreateColSpanCells(html);
      // The defaults come from the column group when one covers this column. A white back color
      // there keeps the previous cell's color. A white back color or a zero alignment is then
      // filled from the thead, tfoot or tbody settings.
      if (tbl.CurCol < tbl.TotalGrpCols && tbl.col != null) { // Get defaults from any column group
        Color oldBackColor = tbl.cell.CellBackColor;
        tbl.cell = tbl.col[tbl.CurCol];
        if (tbl.cell.CellBackColor == tc.CLR_WHITE) // Not specified in col group properties
          tbl.cell.CellBackColor = oldBackColor;
        oldw = tbl.cell.CellWidth;
        if (grp[GroupLevel].InTHead) {
          if (IsSameColor(tbl.cell.CellBackColor, hc.CLR_WHITE))
            tbl.cell.CellBackColor = tbl.thead.CellBackColor;
          if (tbl.cell.CellAlign == 0)
            tbl.cell.CellAlign = tbl.thead.CellAlign;
        }
        if (grp[GroupLevel].InTFoot) {
          if (IsSameColor(tbl.cell.CellBackColor, hc.CLR_WHITE))
            tbl.cell.CellBackColor = tbl.tfoot.CellBackColor;
          if (tbl.cell.CellAlign == 0)
            tbl.cell.CellAlign = tbl.thead.CellAlign;
        }
        if (grp[GroupLevel].InTBody) {
          if (IsSameColor(tbl.cell.CellBackColor, hc.CLR_WHITE))
            tbl.cell.CellBackColor = tbl.tbody.CellBackColor;
          if (tbl.cell.CellAlign == 0)
            tbl.cell.CellAlign = tbl.tbody.CellAlign;
        }
      } else
        tbl.cell = tbl.row;

      // ROWSPAN is at least 1, and is stored per column as the number of rows still to cover
      // (RowSpan-1).
      if (ExtractHtmlAttrib(html.CtrlArgs, "ROWSPAN", out e.TempString)) {
        tbl.RowSpan = ToInt(e.TempString);
        if (tbl.RowSpan < 1)
          tbl.RowSpan = 1;
      } else
        tbl.RowSpan = 1;
      tbl.TblRowSpan[tbl.CurCol] = tbl.RowSpan - 1;

      // COLSPAN is capped so that CurCol+ColSpan stays below 1000. For example, CurCol 995 with
      // COLSPAN 10 gives 4. The minimum is 1.
      if (ExtractHtmlAttrib(html.CtrlArgs, "COLSPAN", out e.TempString)) { // Eliminate very large columns
        tbl.ColSpan = ToInt(e.TempString);
        if ((tbl.CurCol + tbl.ColSpan) >= 1000)
          tbl.ColSpan = 999 - tbl.CurCol;
        if (tbl.ColSpan < 1)
          tbl.ColSpan = 1;
      } else
        tbl.ColSpan = 1;

      tbl.TblColSpan[tbl.CurCol] = tbl.ColSpan;
      // The columns covered by the span get 0 spans, which marks them as empty cells.
      for (i = 1; i < tbl.ColSpan; i++) {
        tbl.TblColSpan[tbl.CurCol + i] = tbl.TblRowSpan[tbl.CurCol + i] = 0; // Signal empty cells
      }
      if (ExtractHtmlAttrib(html.CtrlArgs, "NOWRAP", out e.TempString)) {
        grp[GroupLevel].ParaFlags1 |= (uint)hc.ParaFlag1.NoWrap;
        tbl.cell.NoWrap = true;
      } else {
        hc.ResetUintFlag(ref grp[GroupLevel].ParaFlags1, (uint)hc.ParaFlag1.NoWrap);
        tbl.cell.NoWrap = false;
      }

      GetCellProps(html, ref tbl.cell);
      // NOWRAP is kept only when the document has a DOCTYPE, or when it has none and the cell
      // width is 0.
      if (tbl.cell.NoWrap) {
        bool IsMono = html.HasDocType;
        if (!html.HasDocType && tbl.cell.CellWidth == 0)
          IsMono = true;
        if (!IsMono) {
          hc.ResetUintFlag(ref grp[GroupLevel].ParaFlags1, (uint)hc.ParaFlag1.NoWrap);
          tbl.cell.NoWrap = false;
        }
      }
      // A width from the column group overrides the width parsed from the cell.
      if (oldw != 0)
        tbl.cell.CellWidth = oldw;
      if (!SetCellId(html))
        return false;
      if (tbl.RowSpan > 1)
        tbl.TblRowSpanWidth[tbl.CurCol] = tbl.cell.CellWidth;
      if (ExtractHtmlAttrib(html.CtrlArgs, "qfn", out e.TempString))
        SaveTag(1, tbl.CellId, e.TempString);
          // The column pointer moves past the whole span, and TotalCols records the widest row
          // seen.
          tbl.CurCol += tbl.ColSpan;
      if (tbl.CurCol > tbl.TotalCols) // Calc the array size to allocate
        tbl.TotalCols = tbl.CurCol;
      GroupLevel = html.GroupLevel; // Current stack level
      grp[GroupLevel].ParaFlags = hc.ResetUintFlag(ref grp[GroupLevel].ParaFlags, (uint)hc.ParaFlag.MaskAlign);
      // The paragraph alignment comes from the cell alignment if set. Otherwise a "th" cell is
      // centered. An explicit ALIGN attribute is used only when the cell has no alignment.
      if ((int)tbl.cell.CellAlign != 0)
        grp[GroupLevel].ParaFlags |= tbl.cell.CellAlign;
      else if (OurCmp(html.CurWord, "th"))
        grp[GroupLevel].ParaFlags |= (int)hc.ParaFlag.Center; // Heading cells are centered by default
      if ((int)tbl.cell.CellAlign != 0) {
        grp[GroupLevel].ParaFlags = hc.ResetUintFlag(ref grp[GroupLevel].ParaFlags, (uint)hc.ParaFlag.MaskAlign);
        grp[GroupLevel].ParaFlags |= tbl.cell.CellAlign;
      } else if (ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out e.TempString)) {
        grp[GroupLevel].ParaFlags = hc.ResetUintFlag(ref grp[GroupLevel].ParaFlags, (uint)hc.ParaFlag.MaskAlign);
        if (OurCmp(e.TempString, "center"))
          grp[GroupLevel].ParaFlags |= (uint)hc.ParaFlag.Center;
        if (OurCmp(e.TempString, "middle"))
          grp[GroupLevel].ParaFlags |= (uint)hc.ParaFlag.Center;
        if (OurCmp(e.TempString, "right"))
          grp[GroupLevel].ParaFlags |= (uint)hc.ParaFlag.Right;
        if (OurCmp(e.TempString, "justify"))
          grp[GroupLevel].ParaFlags |= (uint)hc.ParaFlag.Justify;
        if (OurCmp(e.TempString, "left"))
          grp[GroupLevel].ParaFlags |= (uint)hc.ParaFlag.Left;
      }
      // IgnoreText is cleared so that the text after the cell tag is kept.
      tbl.InCell = true;
      html.IgnoreText = false;
      return true;
    } // end of function CreateCell

  }
}
