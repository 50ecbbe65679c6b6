/*
 * Loads HTML or RTF content into the editor held by tern and turns parsed HTML into editor text,
 * paragraphs and pictures. HtsOpenFile, HtsNewFile and HtsReadFromTer are the entry points;
 * reading goes through HtsRead, and ImportHtmlData is called with action 1 before content, 4, 5 or
 * 6 for each text run, picture or field, and 2 after content. Text runs get a font id and a
 * paragraph id before ImportHtmlTextLine appends them to the last line. The DelLast and
 * ConvertLast helpers edit the end of that line and leave LastBreakDeleted, LastPfmt and LineBreak
 * on the shared html state, which later text lines read.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using CalvoTia.TE;

namespace CalvoTia.HT
{
/// <summary>
/// Summary description for CIn.
/// </summary>
	internal partial class CIn: COp
	{
	/// <summary>
	/// Upper bound on attribute name/value pairs; AttrString and AttrValue are allocated with this
	/// many slots up front.
	/// </summary>
	internal const int MaxArgStrings = 30;
	internal String AttrArgs = "";
	internal String[] AttrString = new String[MaxArgStrings];
	internal String[] AttrValue = new String[MaxArgStrings];
	internal char AttrAssignChar = ' ';
	internal char AttrDelim = ' ';
	internal int AttrCount = 0;

	internal CIn(Htn Htn) : base (Htn) {
	}
	
	/// <summary>
	/// Case-insensitive, culture-sensitive comparison; used for HTML attribute and CSS keyword
	/// values such as "MIDDLE" or "none".
	/// </summary>
	internal bool OurCmp (String x, String y)
	{
	return String.Compare (x, y, true) == 0;
	}
	
	/// <summary>
	/// Reads HTML from a file (FromFile true, HtsRead mode 0) or from the data string (mode 1),
	/// with optional license key. Returns HtsRead's result and clears the modified flag only on
	/// success.
	/// </summary>
	public bool HtsReadFromTer (bool FromFile, String InFile, String data, String key)
	{
	bool interim, success;
	tc.StrTerField TerFields = new tc.StrTerField ();
	int LinkStyle = 0;
	Color LinkColor = Color.Blue;
	
	if (key != null && key.Length > 0)
		Htn.HtsSetLicenseKey (key);
	interim = (false);
	
	if (interim) {
		HtsInit (false, null, null, null, 0);
	
		e.HtsSetFlags (true, 16);
		e.InRtfToHtml = (true);
	}
	else {
		// Saves the current link style and color so the editor's own link settings apply only
		// during this read and are restored afterwards.
		LinkStyle = e.LinkStyle;
		LinkColor = e.LinkColor;
	
		tern.GetTerFields (ref TerFields);
		e.LinkStyle = TerFields.LinkStyle;
		// Clears bit 128 of the copied link style before reading.
		hc.ResetUintFlag (ref e.LinkStyle, 128);
		e.LinkColor = TerFields.LinkColor;
	}

	success = HtsRead (FromFile ? 0 : 1, InFile, data, null);
		
	if (interim)
		TernClosing ();
	else {
		// Restores the saved link settings whether or not the read succeeded.
		e.LinkColor = LinkColor;
		e.LinkStyle = LinkStyle;
	}
	
	if (success)
		tern.TerSetModify (false);
	
	return success;
	}


	/// <summary>
	/// Clears the window for a new document, first offering to save unsaved edits. Cancel, or a
	/// failed save after Yes, returns false and leaves the document untouched; No discards the
	/// edits. In view mode no prompt is shown.
	/// </summary>
	public bool HtsNewFile ()
	{
	tc.StrTerField TerFields = new tc.StrTerField();
	DialogResult ok;
	String open_name;
	
    	if(!e.HtsInViewMode())
    	{
    		tern.GetTerFields (ref TerFields);
	   		if(TerFields.modified)
			{
			if(System.Windows.Forms.DialogResult.Cancel
					== (ok = ShowMessage("File Modified. Do You Wish to Save the Modifications?","",
					MessageBoxButtons.YesNoCancel)))
				return false;

			if(ok == DialogResult.Yes)
				{
				if(!e.HtsSave(0,e.FileName,out open_name))
					return false;
				}
			}
		}
		// The file name is cleared before clearing the window, so a later save has no name to
		// reuse.
		e.FileName = "";
		return e.HtsClearWindow();
	}


	/// <summary>
	/// Asks for a file, closes the current one through HtsNewFile (which may prompt to save), then
	/// loads it. Returns false if the dialog is cancelled, the name is over 256 characters, or the
	/// user cancels the save prompt.
	/// </summary>
	public bool HtsOpenFile()
	{
	String open_name = "";
	int list_type;
	
	// GetFileName returns 0 on cancel; otherwise its result is compared with 2 below to pick the
	// RTF branch, which matches the second filter entry.
	if (0 == (list_type = GetFileName (true, ref open_name, "htm",
		"HTML Format(*.HTM)|*.HTM|Rich Text Format(*.RTF)|*.RTF|")))
		return false;
		
	if (open_name.Length > 256)
		return PrintError ("File name too int!", 6);
	
	if (!HtsNewFile ())
		return false;
	
	e.FileName = open_name;
	
	// RTF is read into the editor first and only then converted with HtsRtfToHtmlEx; the
	// conversion is skipped if the read fails.
	if (list_type == 2) {	// rtf file
		bool success;
		e.IsHtmlFile = false;
		success = tern.ReadTerFile (open_name);
		
		if (success)
			success = e.HtsRtfToHtmlEx (open_name, 1);
		return success;
	}
	else
		return HtsRead (0, open_name, "", null);
	}


	/// <summary>
	/// Dispatches parser callbacks. Action 1 prepares the editor before content, 2 finishes after
	/// all content, 4 appends a text run, 5 a picture and 6 a field. Other action values, including
	/// 3, do nothing and return true.
	/// </summary>
	internal bool ImportHtmlData (int action, hc.ClsHtmlGroup CurGroup, 
		hc.ClsHtmlGroup NextGroup, String data)
	{
	hc.ClsHtml html;
	tc.StrTerField TerFields = new tc.StrTerField ();

	switch (action)  {
	case 1:
		html = CurGroup.html;
		tern.TerSetFlags8 (true, 256);

		tern.GetTerFields (ref TerFields);
		// A document of one line holding one character is emptied so imported text does not follow
		// that leftover character.
		if (TerFields.TotalLines == 1 && TerFields.LineLen == 1) {
			tern.TerSetLine (0, "", (int[]) null);
			}

		// set default and black window and text color
		e.NewWinBkColor = e.TextDefBkColor;
		e.BkColorSet = false;
		e.TextColorSet = false;
		// Flag 65536 is set here and cleared at the end of action 2, so it brackets the whole
		// import.
		tern.TerSetFlags3 (true, 65536);
		if (e == e.TopHtn)
			tern.Cursor = Cursors.WaitCursor;
		
		break;
	
	case 2:
		html = CurGroup.html;
		
		e.HtsSetTarget ("");		// turn off target
		if (html.TableFound)
			tern.TerAdjustHtmlTable ();
		
		e.IsHtmlFile = true;
		tern.TerRepaginate (false);
		
		// Scrolls to the named destination once all text exists.
		if (True (html.dest) && html.dest.Length > 0)
			e.HtsPositionName (html.dest);
			
		tern.TerSetModify (false);

		// Default text color is black unless a color was set during import.
		Color color = e.TextColorSet ? e.CurTextColor : Color.Black;
		tern.TerSetDefTextColor (color, false);
		e.CurTextColor = color;
		
		// The page background changes only when a background was set or the new color differs from
		// the current one.
		if (e.BkColorSet || e.NewWinBkColor != e.CurWinBkColor) {
			e.CurWinBkColor = e.NewWinBkColor;
			tern.TerSetPageBkColor (e.CurWinBkColor);
			}

		// complete initial paint so frame and background/foreground color work
		tern.TerRepaint (true);
		
		// Frames are sized and built only after the repaint above, and only when the editor has a
		// window; a framed document is made read-only.
		if (e.frame.TotalFrames > 0  &&  tern.UseWindow) {
			CalcFrameSizes (e.frame);
			CreateFrames (e.frame);
			tern.TerSetReadOnly (true);
			}

		if (e == e.TopHtn)
			tern.Cursor = Cursors.Arrow;

		if (!True (e.HtsFlags & 128))
			tern.TerSetFlags (true, 32768);
		tern.TerSetFlags3 (false, 65536);
	    break;
		
	case 4:
		return ImportHtmlTextLine (CurGroup, data);
		
	case 5:
		return ImportHtmlPict (CurGroup);
		

	case 6:
		return ImportHtmlField (CurGroup, true, false);
	}
	return true;
	}


	/// <summary>
	/// Appends one run of text to the last line. It picks a font id (base font, then field, flow,
	/// language, and finally OverrideFontId if set), builds a paragraph id when any paragraph
	/// property differs from the default, then either stores the text as a table caption or appends
	/// it to the current table cell.
	/// </summary>
	internal bool ImportHtmlTextLine (hc.ClsHtmlGroup group, String text)
	{
	int fid; 
	int font;
	int lastpara = 0;
	int indent;
	int spec_char_found = 0;
	hc.ClsHtml html = group.html;
	bool ReadOnly = tern.TerGetReadOnly();
	
	hc.ClsHtmlTable tbl = GetTablePtr (html);
	float SpecPointSize;
	int group_level = html.GroupLevel;
	
	// A lone space in a list of type 2 set in Symbol or wingdings is dropped.
	if (text.Length == 1 && text[0] == ' ' && group.ListType == 2) {
		if (strcmpi (group.FontFace, "Symbol") == 0 ||
			strcmpi (group.FontFace, "wingdings") == 0)
		return true;
		}
		
	SpecPointSize = group.PointSize;
	
	// For a single character 19 in a table row under 180 high, the point size is capped to
	// RowHeight/20. Example: RowHeight 160 gives 8; a group size of 12 is cut to 8, a size of 0
	// becomes 8.
	if (html.InTable && tbl.RowHeight > 0 && tbl.RowHeight < 180 &&
		text.Length == 1 && text[0] == 19) {
		if (SpecPointSize == 0)
			SpecPointSize = MulDiv (tbl.RowHeight, 1, 20);
		else if (SpecPointSize > tbl.RowHeight /20)
			SpecPointSize = tbl.RowHeight / 20;
		}

	// SetTextCharSet returns a character set number when the text holds characters outside the
	// current set; it is passed to RetrieveFont2.
	spec_char_found = SetTextCharSet (html, text);

	font = group.font;
	// Hidden table rows get style bit 64; ImportHtmlPict skips pictures whose group carries that
	// bit.
	if (group.HiddenTblRow)
		group.style |= 64;
	fid = RetrieveFont2 (font, group.style,group.TextColor,group.TextBkColor,
		group.InAnchor,group.FontSize,
		SpecPointSize, group.FontFace,spec_char_found,group.expand,group.NoBold);

	if (html.FieldId > 0)
		fid = tern.TerGetFieldFont (fid, html.FieldId, html.FieldCode);

	if (group.CharFlow != 0)
		fid = tern.TerGetFlowFont (fid, group.CharFlow);

	if (group.lang > 0)
		fid = tern.TerGetLangFont (fid, group.lang);

	if (group.OverrideFontId > 0)
		fid = group.OverrideFontId;
	
	if (group.InAnchor)
		html.AnchorTextFound = true;
	
	if (!group.InAnchor)
		html.ParaTextFound = true;
		
    // Marks the list group as having written text, whether or not a bullet is created below.
    html.group [group.ListGroupIndex].ListTextWritten = true;
	// Creates a list bullet id for the first text of a list item (AuxFlags 8192). Level 1 uses
	// value 1, level 2 uses 9675 and deeper levels 3; HtsFlags 2048 forces 1. The value is passed
	// only for a bullet font and when not 1, otherwise -1.
	if (group.ListId != 0 && (group.AuxFlags & 8192) != 0) {
		bool BulletFont = group.ListType == 2;
		int spec_bullet = group.ListLevel == 1 ? 1 :
			group.ListLevel == 2 ? 9675 : 3;
		if ((e.HtsFlags & 2048) > 0)
			spec_bullet = 1;
		lastpara = tern.TerCreateListBulletId2 (
			group.ListOrId, group.ListLevel - 1, 
			BulletFont && spec_bullet != 1 ?
			spec_bullet : -1);
	}

	int FirstIndent;
	int RightIndent;
	indent = GetFinalIndent (html, group_level,
		out FirstIndent,
		out RightIndent);
	// Text in font 9 inside a table is pulled 520 to the left, and the result is clamped so the
	// indent is never negative.
	if (group.font == 9 && html.InTable)
		indent -= 520;

	if (indent < 0)
		indent = 0;
		
	int ParaFormatFlags = group.ParaFlags;
	// When the document has an initial alignment and the group sets none of the bits in 2051, the
	// bits in 3075 are cleared and the initial alignment is applied.
	if (e.InitAlign != 0 && (ParaFormatFlags & 2051) == 0) {
		hc.ResetUintFlag (ref ParaFormatFlags, 3075);
		ParaFormatFlags |= e.InitAlign;
		}
	
	// After DelLastBreak removed a paragraph break, the text continues that paragraph by reusing
	// its saved format rather than creating a new one.
	if (html.LastBreakDeleted)
		lastpara = html.LastPfmt;
	else if (group.SpaceBefore != 0 || 
		group.SpaceAfter != 0 ||
		group.SpaceBetween != 0 ||
		FirstIndent != 0 ||
		indent != 0 ||
		RightIndent != 0 ||
		group.shading != 0 ||
		ParaFormatFlags != 0 || html.InTable ||
		group.ParaFlags1 != 0 || group.AuxFlags != 0 || lastpara > 0 ||
		group.ParaAux1Id != 0 ||
		group.ListId != 0 ||
		group.ParaWidth > 0 ||
		group.ParaHeight > 0 ||
		group.ParaFlow != 0 ||
		group.ParaBkColor != tc.CLR_WHITE ||
		group.ParaBorderColor != tc.CLR_BLACK ||
		group.InlinePadLeft != 0 ||
		group.InlinePadRight != 0 ||
		group.InlinePadTop != 0 ||
		group.InlinePadBot != 0 ||
		group.ParaBorderWidth != 0 ||
		group.DivId != 0
		) {
		// ParaAux1Id is consumed here and reset, so it is applied to one paragraph only.
		if (group.ParaAux1Id != 0)
			tern.TerSetNextParaAux1Id (group.ParaAux1Id);
		group.ParaAux1Id = 0;
		// The paragraph id from a bullet (lastpara) is the base, and each later setter returns a
		// new id built on the previous one, so the order of these calls chains every property onto
		// one id.
		lastpara = tern.TerCreateParaIdEx (-1, true, indent, RightIndent,
			FirstIndent, 0, 0, group.AuxFlags, group.shading,
			group.ParaFlags1, group.SpaceBefore,
			group.SpaceAfter, group.SpaceBetween, ParaFormatFlags, lastpara, group.ParaBkColor);
		if (group.ParaWidth > 0 || group.ParaHeight > 0)
			lastpara = tern.TerSetParaIdWidthHeight (lastpara,
				group.ParaWidth, group.ParaHeight);

		if (group.ParaFlow != 0)
			lastpara = tern.TerSetParaIdTextFlow (lastpara, group.ParaFlow);
		
		if (group.ParaBorderColor != hc.CLR_BLACK)
			lastpara = tern.TerSetParaIdBorderColor (lastpara, group.ParaBorderColor, group.ParaBorderSpace);
		lastpara = tern.TerSetParaIdBorderSpace (lastpara, group.InlinePadLeft, group.InlinePadRight,
			group.InlinePadTop, group.InlinePadBot);
		lastpara = tern.TerSetParaIdBorderWidth (lastpara, group.ParaBorderWidth);
		if (group.DivId != 0)
			lastpara = tern.TerSetParaIdDiv (lastpara, group.DivId, group.DivBox);
		}

	// While a table is collecting captions the text is queued on the table's caption list with its
	// font and paragraph ids instead of being appended to the document.
	if (html.InTable && tbl.SaveCaption) {
		hc.ClsCaption MyCaption = new hc.ClsCaption ();
		MyCaption.pText = text;
		MyCaption.FontId = fid;
		MyCaption.ParaId = lastpara;
		MyCaption.pNext = null;
		if (!(tbl.pCapFirst == null))  {
			tbl.pCapLast.pNext = MyCaption;
			tbl.pCapLast = MyCaption;
			}
		else
			tbl.pCapFirst = tbl.pCapLast = MyCaption;
    }
    else {
		int CellId = 0;
		int table_level = html.TableLevel;
		
		// The table level is capped at 48, and when flag 2 is set inside a table the enclosing
		// level's cell is used. A level below 0 leaves CellId at 0.
		if (table_level >= 49)
			table_level = 48;
			
		if ((html.flags & 2) != 0 && html.InTable)
			table_level--;
			
		if (table_level >= 0)
			CellId = html.table [table_level].CellId;

		tern.TerAppendTextEx2 (text, fid, lastpara, CellId,
			group.ParaFID, group.InsertBefCell, group.InsertBefFrame, false);
		
		html.LastFID = group.ParaFID;
		}
	return true;
	}


	/// <summary>
	/// Sums left margin plus left padding over each open group from the current group's StartGroup
	/// up to CurGroup and returns it; right sides accumulate into RightIndent. FirstIndent comes
	/// from the last open group until an "li" group is seen; after that, each inner group subtracts
	/// its left indent. Example: li with FirstIndent -360, then an inner div with left margin 200
	/// gives FirstIndent -560.
	/// </summary>
	internal int GetFinalIndent (hc.ClsHtml html, int CurGroup, out int FirstIndent, out int RightIndent)
	{
	int TotalIndent = 0;
	int fh;
	bool InListItem = false;
	int start_group = html.group [CurGroup].StartGroup;
	
	FirstIndent = 0;
	RightIndent = 0;
    
	for (fh = start_group; fh <= CurGroup; fh++) {
		if (!html.group [fh].EleIsOpen)
			continue;
		
		// paraflow = 2 indicates twister table (margin/padding reversed on
		// right/left for left right positioning)
		bool twister = html.group [fh].ParaFlow == 2;
		// For ParaFlow 2 the left and right margins and paddings are swapped, per the comment
		// above.
		int left = twister ? html.group[fh].MarginRight : html.group[fh].MarginLeft;
		int pad_left = twister ? html.group[fh].PaddingRight : html.group [fh].PaddingLeft;
		int right = twister ? html.group[fh].MarginLeft : html.group[fh].MarginRight;
		int pad_right = twister ? html.group[fh].PaddingLeft : html.group[fh].PaddingRight;

		TotalIndent += left + pad_left;
		RightIndent += right + pad_right;

		if (String.Compare (html.group [fh].ControlWord, "li", true) == 0) {
			FirstIndent = html.group [fh].FirstIndent;
			InListItem = true;
		} else if (InListItem)
			FirstIndent += -(left + pad_left);
		else
			FirstIndent = html.group [fh].FirstIndent;
	}
	return TotalIndent;
	}


	/// <summary>
	/// Removes a trailing space from the last line of the document; an empty document or empty last
	/// line is left alone. Always returns true.
	/// </summary>
	internal bool DelLastSpace (hc.ClsHtml html)
	{
	int n, len;
	string txt;
	int[] attrs = null;

	tc.StrTerField TerFields = new tc.StrTerField ();
	
	tern.GetTerFields (ref TerFields);
	
	int TotalLines = TerFields.TotalLines;
	
	n = TotalLines - 1;
	if (n < 0)
		return true;

	tern. GetTerFieldsAlt (ref TerFields, n);
	len = tern.TerGetLine (n, out txt, out attrs);
	if (len == 0) 
		return true;
	
	// delete last space
	if (txt [len - 1] == 32) {
		txt = txt.Substring (0, len - 1);
		tern.TerSetLine (n, txt, (int[]) null);
	}
	return true;
}


	/// <summary>
	/// Deletes BreakChar if it ends the last line and records that on html, so the next text line
	/// reuses the saved paragraph format. Always returns true.
	/// </summary>
	internal bool DelLastBreak (hc.ClsHtml html, char BreakChar)
	{
	int n, len;
	string txt;
	int[] attrs = null;
	tc.StrTerField TerFields = new tc.StrTerField ();
	hc.ClsHtmlTable HtmlTable;
	
	tern.GetTerFields (ref TerFields);
	int TotalLines = TerFields.TotalLines;
	
	n = TotalLines - 1;
	if (n < 0)
		return true;

	tern. GetTerFieldsAlt (ref TerFields, n);
	
	// For paragraph break 21 inside a table, nothing is deleted unless the last paragraph belongs
	// to the current cell and its ParaSpaceBetween is not negative.
	if (BreakChar == 21 && html.InTable) {
		HtmlTable = GetTablePtr (html);
		if (!(TerFields.ParaCellId == HtmlTable.CellId))
			return true;
		if (TerFields.ParaSpaceBetween < 0)
			return true;
		}
		
	len = tern.TerGetLine (n, out txt, out attrs);
	if (len == 0) 
		return true;
	
	if (txt [len - 1] == BreakChar) {
		txt = txt.Substring (0, len - 1);
		tern.TerSetLine (n, txt, (int[]) null);
		html.LastBreakDeleted = true;
		html.LastPfmt = TerFields.pfmt;
	}
	
	// For BreakChar 15 the pending line-break state is cleared even when no character was deleted.
	if (BreakChar == 15)
		html.LineBreak = false;
	return true;
}


	/// <summary>
	/// Like DelLastBreak but replaces the trailing BreakChar with NewChar, keeping the line's
	/// attributes. If that character's font has style bit 1, the bit is cleared. LastPfmt is saved
	/// but LastBreakDeleted is not set.
	/// </summary>
	internal bool ConvertLastBreak (hc.ClsHtml html, char BreakChar, char NewChar)
	{
	int n, len;
	string txt;
	int[] attrs = null;
	int ft;
	tc.StrTerField TerFields = new tc.StrTerField ();
	hc.ClsHtmlTable HtmlTable;
	
	tern.GetTerFields (ref TerFields);
	
	int TotalLines = TerFields.TotalLines;
	
	n = TotalLines - 1;
	if (n < 0)
		return true;

	tern. GetTerFieldsAlt (ref TerFields, n);
	
	if (BreakChar == 21 && html.InTable) {
		HtmlTable = GetTablePtr (html);
		if (!(TerFields.ParaCellId == HtmlTable.CellId))
			return true;
		if (TerFields.ParaSpaceBetween < 0)
			return true;
		}
		
	len = tern.TerGetLine (n, out txt, out attrs);
	if (len == 0) 
		return true;
	
	if (txt [len - 1] == BreakChar) {
		ft = tern.TerGetFontParam (attrs [len-1], 21);
		char [] tc = txt.ToCharArray();
		tc [len - 1] = NewChar;
		txt = new string (tc);
		
		if ((ft & 1) > 0) 
			attrs [len-1] = tern.TerSetFontStyle (attrs [len-1], 1, false);
		tern.TerSetLine (n, txt, attrs);
		html.LastPfmt = TerFields.pfmt;
	}
	
	if (BreakChar == 15)
		html.LineBreak = false;
	return true;
}


	/// <summary>
	/// Picks the character set number for a text run. When the page is not UTF-8 and declared a
	/// set, that set is used as is. Otherwise the first character above 255 whose range maps to a
	/// set other than CurCharSet decides the result; characters 0x80 to 0xFF reset CurCharSet to 0.
	/// </summary>
	internal int SetTextCharSet (hc.ClsHtml html, String text)
	{
	int len;
	int font = 0;
	int i;
	int c;
	
	if (!html.IsUTF8 && html.CharSetFound)
		return html.CurCharSet;
   
	len = text.Length;
	for (i=0; i<len; i++) {
		c = text [i];
	    if (c > 255) {
	    	font = html.CurCharSet;
	    	
	        // This range test and the chain below are separate: the chain can override the 134
	        // result, and if no chain entry matches, 134 stays.
	        if (c >= 0x2e00 && c <= 0x9faf ||
	            c >= 0xf900 && c < 0xfaff ||
	            c >= 0xfe30 && c < 0xfe4f ||
	            c >= 0xff00  && c < 0xffef ||
	            c >= 0x4e00 && c <= 0xa7ff)
		 		font = 134;
				
            if (c >= 0xac00 && c <= 0xd7af)
                font = 129;
	    	else if (c >= 0x0600 && c <= 0x06ff)
	    		font = 178;
            else if (c >= 0x0750 && c <= 0x076d)	// Arabic Supplement
                font = 178;
            else if (c >= 0x0591 && c <= 0x05c7)
	    		font = 177;
            else if (c >= 0x05d0 && c <= 0x05ea)
                font = 177;
            else if (c >= 0x05f0 && c <= 0x05f4)
                font = 177;
            else if (IsThaiChar ((char) c))
	    		font = 222;
	    	
	    	// Example: with CurCharSet 0, "a" followed by 0x05D0 skips the "a" and returns 177 at
	    	// the second character.
	    	if (font != html.CurCharSet)
	    		return font;
	    }	
	    else if (c >= 0x80 && (html.IsUTF8 || ! html.CharSetFound))
            html.CurCharSet = 0;
	}
	return html.CurCharSet;
	
	}


	/// <summary>
	/// Turns a trailing line break (15) on the last line into a paragraph break (21) and clears the
	/// pending line-break state. Attributes are not passed to TerSetLine.
	/// </summary>
	internal bool LineBreakToPara (hc.ClsHtml html)
	{
	int n, len;
	string txt;
	int[] attrs;
	tc.StrTerField TerFields = new tc.StrTerField ();
	
	tern.GetTerFields (ref TerFields);
	
	n = TerFields.TotalLines - 1;
	if (n < 0)
		return true;

	tern.GetTerFieldsAlt (ref TerFields, n);
	len = tern.TerGetLine (n, out txt, out attrs);
	if (len == 0) 
		return true;
	
	// replace the closing line break by a paragraph break
	if (txt [len - 1] == 15) {
		txt = txt.Substring (0, len - 1) + (char) 21;
		tern.TerSetLine (n, txt, (int[]) null);
	}
	
	html.LineBreak = false;
	return true;
	}


	/// <summary>
	/// Imports an img element: reads alignment, size, map and style attributes, loads the picture
	/// from an embedded Base64 source or a path, applies size limits and frames, then appends it as
	/// one character. If no picture is loaded, the ALT text is written instead, wrapped in field 20
	/// with the source when no field is active.
	/// </summary>
	internal bool ImportHtmlPict (hc.ClsHtmlGroup group)
	{
	hc.ClsHtml html;
	string txt;
	string txIn;
	int fid = 0;
	int align = 0;
	int HorzPos = 0;
	int width = 0, height = 0;
	int WidthPct = 0, HeightPct = 0;
	int MaxWidth = -1, MaxHeight = -1;
	float ratio = 0;
	bool ismap;
	bool PctUsed = false;
	bool FloatLeft = false;
	int TableCellId = 0;
	int MapId = 0;
	int len;
	byte[] fileData = null;
	int fileDataLen = 0;

	// Style bit 64 is set on hidden table rows in ImportHtmlTextLine.
	if ((group.style & 64) != 0)	// CSS attribute
		return true;

	html = group.html;
	html.ParaEnded = false;

	if (html.InTable) 
		TableCellId = html.table [html.TableLevel].CellId;
		
	html.LineBreak = false;

	if (ExtractHtmlAttrib (html.CtrlArgs, "hidden", out e.TempString))
		return true;
		
	// Vertical alignment is 0 bottom, 1 middle, 2 top; LEFT or RIGHT instead sets HorzPos, which
	// is cancelled when the group already has a ParaFID.
	if (ExtractHtmlAttrib (html.CtrlArgs, "ALIGN", out txt)) {
		if (OurCmp (txt, "MIDDLE"))
			align = 1;
		else if (OurCmp (txt, "BOTTOM"))
			align = 0;
		else if (OurCmp (txt, "TOP"))
			align = 2;
		else if (OurCmp (txt, "LEFT"))
			HorzPos = 1;
		else if (OurCmp (txt, "RIGHT"))
			HorzPos = 2;
		
		if (group.ParaFID > 0)
			HorzPos = 0;
		}

	// The size attribute takes priority over the group's CSS width; positive twips are converted
	// to screen units and negative values, which mark percentages, are kept.
	if (ExtractHtmlAttrib (html.CtrlArgs, "WIDTH", out txIn)) {
		width = (SizeToTwips (txIn, true, true, ref PctUsed));
		if (width > 0)
			width = TwipsToScrX (width);
		}
	else if ((group.StyPropUsed & 131072) != 0) {
		width = group.sty.width;
		if (width > 0)
			width = TwipsToScrX (width);
		}
	
	if (ExtractHtmlAttrib (html.CtrlArgs, "HEIGHT", out txIn)) {
		height = (SizeToTwips (txIn, false, true, ref PctUsed));
		if (height > 0)
			height = TwipsToScrX (height);
		}
	else if ((group.StyPropUsed & 262144) != 0) {
		height = group.sty.height;
		if (height > 0)
			height = TwipsToScrX (height);
		}
	
	ismap = ExtractHtmlAttrib (html.CtrlArgs, "ISMAP", out txIn);
	if (ExtractHtmlAttrib (html.CtrlArgs, "usemap", out txIn))
	{
		int om;
		if (txIn.Length > 0) {
			om = 0;
			if (txIn [om] == '#')
				om++;

			MapId = tern.TerImageMapNameToId (txIn.Substring(om));
		}
	}

	if (ExtractHtmlAttrib (html.CtrlArgs, "style", out txIn)) {
		int twidth;
		
		// A CSS width or height that SizeToTwips turns into 0 ends the import with nothing
		// appended, not even ALT text. "auto" and "initial" leave the size unchanged.
		if (ExtractSpanStyleAttrib (txIn, "width", out e.TempString)) {
			if (strcmpi (e.TempString, "auto") != 0 &&
				strcmpi (e.TempString, "initial") != 0) {
				twidth = SizeToTwips (e.TempString, true, true, ref PctUsed);
				if (twidth == 0)
					return true;

				if (twidth > 0)
				width = TwipsToScrX (twidth);
				}
			}
			
		if (ExtractSpanStyleAttrib (txIn, "height", out e.TempString)) {
			if (strcmpi (e.TempString, "auto") != 0 &&
				strcmpi (e.TempString, "initial") != 0) {
				twidth = SizeToTwips (e.TempString, true, true, ref PctUsed);
				if (twidth == 0)
					return true;

				if (twidth > 0)
				height = TwipsToScrY (twidth);
				}
			}
			
		if (ExtractSpanStyleAttrib (txIn, "max-width", out e.TempString)) {
			if (strcmpi (e.TempString, "auto") != 0) {
				twidth = SizeToTwips (e.TempString, true, true, ref PctUsed);
				if (twidth > 0)
				MaxWidth = TwipsToScrX (twidth);
				}
			}
			
		if (ExtractSpanStyleAttrib (txIn, "max-height", out e.TempString)) {
			if (strcmpi (e.TempString, "auto") != 0) {
				twidth = SizeToTwips (e.TempString, true, true, ref PctUsed);
				if (twidth > 0)
				MaxHeight = TwipsToScrY (twidth);
				}
			}

		if (ExtractSpanStyleAttrib (txIn, "display", out e.TempString)) {
			if (OurCmp (e.TempString, "none"))
				return true;
			}
		if (ExtractSpanStyleAttrib (txIn, "float", out e.TempString)) {
			if (OurCmp (e.TempString, "left"))
				FloatLeft = true;
			}
		if (ExtractSpanStyleAttrib (txIn, "vertical-align", out e.TempString)){
			if (OurCmp (e.TempString, "middle"))
				align = 1;
			else if (OurCmp (e.TempString, "top"))
				align = 2;
			}
		}
		
	if (ExtractHtmlAttrib (html.CtrlArgs, "SRC", out txt)) {
		txt = txt.Trim ();
		// An embedded image uses the pending Base64 buffer: numeric entities are decoded first,
		// then Base64. The buffer is cleared so it feeds only one picture.
		if (txt.StartsWith ("data:image") && html.pBase64 != null)
			{
			int outlen = 0;
			byte[] raw = XlateSpecChar (html, html.pBase64, html.Base64Len, out outlen);
			fileData = DecodeBase64 (html, raw, outlen, out fileDataLen);
			html.pBase64 = null;
			html.Base64Len = 0;
			}
		
		if (fileData == null) {
			bool i = true;
			// A source containing "#" is not parsed as a URI; the prefix checks below still strip
			// "file:" forms.
			if (txt.IndexOf ("#") >= 0)
				i = false;
				
			if (i && txt.IndexOf ("file:") == 0) 
				{
				Uri MyUri = new Uri (txt);
				txt = MyUri.LocalPath;
				}
				
			if (txt.Length > 8 &&
				strcmpi (txt.Substring (0, 8), "file:///") == 0)
				txt = txt.Substring (8);
				
			if (txt.Length > 7 &&
				strcmpi (txt.Substring (0, 7), "file://") == 0)
				txt = txt.Substring (7);
				
			if (txt.Length > 5 &&
				strcmpi (txt.Substring (0, 5), "file:") == 0)
				txt = txt.Substring (5);
			
			txt = txt.Trim ();
			
			len = txt.Length;
			
			if (txt.StartsWith ("url(") && txt.EndsWith(")"))
				txt = txt.Substring (4, len-4-1);
			
			txt = txt.Replace("&amp;","&");
			
			// 090613 if current htm file is on web, and new img
			//        is not specified with http or www, prepend 
			//        path of current htm file to img name to get to
			//        right directory
			if (e.LinkBase.Length > 0 &&
				(txt.Length < 2 || txt[1] != ':') &&
				! (txt.StartsWith ("http:") || txt.StartsWith ("https:") || txt.StartsWith ("str:")) &&
				! (txt.StartsWith ("www."))) {
				
				string base_url = txt;
				txt = e.LinkBase;
				len = txt.Length;
				if (len > 0 && txt[len-1] != '/')
					txt += "/";
				if (base_url.Length > 1 && base_url[0] == '/') 
					txt += base_url.Substring (1);
				else if(base_url.Length >= 2 && base_url[0] == '.' && base_url[1] == '/')
					txt += base_url.Substring (2);
				else
					txt += base_url;

				}
				
			// 181013 if server side, add base path to img src
			if (tern.InServer){
				if (e.ProjectDir != null && e.ProjectDir.Length > 0) {
				string pd = e.ProjectDir;
				if (pd.EndsWith("/"))
					pd = pd.Substring (0, pd.Length-1);
				if (txt.StartsWith ("./")) 
					txt = pd + txt.Substring(1);
				else if (txt.StartsWith ("/"))
					txt = pd + txt;
				}}

			len = txt.Length;
			if (txt.StartsWith ("./"))
				txt = txt.Substring (2);
			
			}

		if (fileData != null)
			{
			Image image1 = null;
			// A stream that is not a readable image leaves image1 null, so fid stays 0 and the ALT
			// text is used.
			try	{
				MemoryStream ms = new MemoryStream (fileData);
				image1 = Image.FromStream(ms);
				}
			catch (Exception) {
				}
			if (image1 != null)
				fid = tern.TerPictFromImage (image1, align, true, (string) null);
			}
		else {		
			fid = InsertHtmlPict (txt, align);
			if (fid != 0 && align == 0)
				tern.TerPictLinkName (fid, false, ref txt);
			}
	
		if (fid != 0) {
			int frame, FrameFlags;
			int TagIdx;
			int flags;
			int LinkType;

			if (FloatLeft) {
				frame = tern.TerSetPictFrame2 (fid, 1, 0, 0, false);
				html.ParaEnded = true;
				if (html.InTable) {
					FrameFlags = tern.TerGetFrameParam (frame, 12);
					tern.TerSetFrameParam (frame, 12, FrameFlags | 0x1000000);
					}
				}

			// Sizes are stored in the tag table only when SaveTag returns a valid index.
			if ((width != 0 || height > 0) && (TagIdx = SaveTag (2, fid, "")) >= 0) {
				e.TagTbl [TagIdx].int1 = width;
				e.TagTbl [TagIdx].int2 = height;
				}

			if (ExtractHtmlAttrib (html.CtrlArgs, "USEMAP", out txt)) 
				SaveTag (4, fid, txt);
		
			// Flag 16384 is added for pictures inside a link anchor or carrying ISMAP; a current
			// field of type 8 sets LinkType to 2 plus that field's index.
			flags = 128;
			if (group.InLinkAnchor)
				flags |= 16384;
		
			if (group.InAnchor)
				html.AnchorTextFound = true;

			LinkType = 0;
			if (ismap) {
				LinkType = 1;
				flags |= 16384;
				}
			if (html.CurField >= 0 && e.InField [html.CurField].type == 8)
				LinkType = 2 + html.CurField;

			tern.TerSetPictInfo (fid, flags, align, LinkType);

			// negative sizes are percentages
			if (width < 0) {
				WidthPct = -width;
				width = -1;
				}
			if (height < 0) {
				HeightPct = -height;
				height = -1;
				}

			if (width > 0 || height > 0)
				tern.TerSetPictSize (fid, width, height);

			// For a percentage height in a table, a picture taller than the row is shrunk to the
			// row height.
			if (HeightPct > 0 && html.InTable) {
				hc.ClsHtmlTable tbl = GetTablePtr (html);
				if (tbl.RowHeight > 0) {
					int PictHeight = tern.TerGetFontParam (fid, 4);
					if (PictHeight > tbl.RowHeight) {
						height = TwipsToScrX (tbl.RowHeight);
						tern.TerSetPictSize (fid, width, height);
						}
					}
				}

			if (WidthPct > 0 || HeightPct > 0)
				tern.TerSetPictPctSize (fid, WidthPct, HeightPct, html.InTable, false);

			// Max sizes keep the aspect ratio. Example: 400 by 200 with MaxWidth 300 gives ratio
			// 2, so 300 by 150.
			if (MaxWidth > 0 || MaxHeight > 0) {
				width = tern.TerGetFontParam (fid, 3);
				height = tern.TerGetFontParam (fid, 4);
				width = TwipsToScrX (width);
				height = TwipsToScrY (height);
				if (width > 0 && height > 0) {
					ratio = (float) width / (float) height;
					if (MaxWidth > 0 && width > MaxWidth) {
						width = MaxWidth;
						height = (int) (width / ratio);
						}
					if (MaxHeight > 0 && height > MaxHeight) {
						height = MaxHeight;
						width = (int) (height * ratio);
						}
					tern.TerSetPictSize (fid, width, height);
					}
				}
				
			if (HorzPos != 0) {
				frame = tern.TerSetPictFrame (fid, HorzPos, false);
				if (html.InTable) {
					FrameFlags = tern.TerGetFrameParam (frame, 12);
					tern.TerSetFrameParam (frame, 12, FrameFlags | 0x1000000);
					}
				}

			if (MapId > 0)
				tern.TerSetPictMapId (fid, MapId);

			if (html.FieldId > 0)
				tern.TerGetFieldFont (fid, html.FieldId, html.FieldCode);

			// The picture is placed in the text as a single character 0x18 carrying the picture's
			// font id.
			txt = new string ('\u0018', 1);
			tern.TerAppendTextEx2 (txt, fid, -1, TableCellId,
				group.ParaFID, group.InsertBefCell, group.InsertBefFrame, false);
			html.ParaTextFound = true;

			if (ExtractHtmlAttrib (html.CtrlArgs, "ALT", out txt))
				tern.TerPictAltInfo (fid, false, ref txt);

			e.FirePictId (fid);
			return true;
			}
		}

	// picture not available, show the alternate text
	if (ExtractHtmlAttrib (html.CtrlArgs, "ALT", out txt))
		{
		bool UTF8 = false;
		string txConv = "";
		string txt2 = "";
		string txConv2 = "";
		// Pending text is flushed first so the ALT text starts its own run.
		SendHtmlText (html);
			
		if (html.IsUTF8)
			UTF8 = ConvertUTF8 (html, txt, out txConv);

		if (html.FieldId == 0 &&
			ExtractHtmlAttrib (html.CtrlArgs, "SRC", out txt2)) {
			bool UTF8b = false;
			html.FieldId = 20;
			if (html.IsUTF8) {
				UTF8b = ConvertUTF8 (html, txt2, out txConv2);
				}
						
			if (UTF8b)
				html.FieldCode = txConv2;
			else
				html.FieldCode = txt2;
			}
				
		if (UTF8) {
			html.OutBuf += txConv;
			html.OutBufLen += txConv.Length;
			}
		else {
			html.OutBuf += txt;
			html.OutBufLen += txt.Length;
			}
				
		if (html.FieldId == 20)
			{
			// Flushes the ALT text while field 20 is active, then clears the field so later text
			// is outside it.
			SendHtmlText (html);
			html.FieldId = 0;
			html.FieldCode = "";
			}
		}
    return true;
	}


	/// <summary>
	/// Decodes numeric entities (&amp;#NNN; and &amp;#xHH;) in a byte buffer and leaves other bytes
	/// unchanged. Each decoded value is stored as one byte, keeping only its low 8 bits. An entity
	/// longer than 9 characters is copied unchanged; one cut off at the end of the input is
	/// dropped. OutLen is the number of bytes written.
	/// </summary>
	private byte[] XlateSpecChar (hc.ClsHtml html, byte[] bytes, int len, out int OutLen)
	{
	int i, j, k;
	bool InSpec = false;
	byte[] result = new byte [len];
	char[] spec = new char [10];
	int SpecStart = 0;

	i = j = 0;
	while (i < len) {
		char c = (char) bytes [i];
		if (InSpec) {
			// too long for a numeric entity, copy it unchanged
			if (i - SpecStart > 8) {
				for (k = SpecStart - 2; k <= i; k++)
					result [j++] = bytes [k];
				InSpec = false;
				i++;
				continue;
				}

			if (bytes [i] == ';') {
				// The "&#" pair is skipped, so the collected text starts after it; "x" or "X"
				// selects hexadecimal.
				string num = new string (spec, 0, i - SpecStart);
				if (num.Length > 0 && (num [0] == 'x' || num [0] == 'X')) {
					string hex = num.Substring (1);
					c = (char) HexStrToDec (hex, hex.Length);
					}
				else
					c = (char) ToInt (num);
				result [j++] = (byte) c;
				InSpec = false;
				}
			else
				spec [i - SpecStart] = (char) bytes [i];
			}
		else if (c == '&' && i + 1 < len && bytes [i + 1] == '#') {
			InSpec = true;
			i++;
			SpecStart = i + 1;
			}
		else
			result [j++] = bytes [i];
		i++;
		}

	OutLen = j;
	return result;
	}


	/// <summary>
	/// Decodes Base64: each group of 4 characters gives 3 bytes, and a short last group is padded
	/// with zeros. Bytes outside the alphabet, including '=', read as 0.
	/// </summary>
	private byte[] DecodeBase64 (hc.ClsHtml html, byte[] src, int len, out int pOutLen)
	{
	byte[] result;
	byte[] table = new byte [256];
	int i, n, k;
	int groups;
	int OutLen;
	int c1, c2, c3, c4;

	for (i = 0; i < 26; i++)
		table ['A' + i] = (byte) i;
	for (i = 0; i < 26; i++)
		table ['a' + i] = (byte) (26 + i);
	for (i = 0; i < 10; i++)
		table ['0' + i] = (byte) (52 + i);
	table ['+'] = 62;
	table ['/'] = 63;

	// The output buffer has one extra byte for a terminating zero.
	groups = len / 4;
	if (groups * 4 < len)
		groups++;
	OutLen = groups * 3;
	result = new byte [OutLen + 1];

	for (i = 0; i < groups; i++) {
		n = i * 4;
		c1 = table [src [n]];
		c2 = n + 1 < len ? table [src [n + 1]] : 0;
		c3 = n + 2 < len ? table [src [n + 2]] : 0;
		c4 = n + 3 < len ? table [src [n + 3]] : 0;

		k = i * 3;
		// The byte casts keep only the low 8 bits. Example: "TWFu" gives c1 19, c2 22, c3 5, c4
		// 46, so 76+1=77, (352+1)&255=97 and 64+46=110, the bytes "Man".
		result [k] = (byte) ((c1 << 2) + (c2 >> 4));
		result [k + 1] = (byte) ((c2 << 4) + (c3 >> 2));
		result [k + 2] = (byte) (((c3 & 3) << 6) + c4);
		}

	// drop the bytes of the padding characters
	for (i = len - 1; i > 0 && OutLen > 0; i--) {
		if (src [i] != '=')
			break;
		OutLen--;
		}

	result [OutLen] = 0;
	pOutLen = OutLen;
	return result;
	}
}
}
