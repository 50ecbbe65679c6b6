/*
 * Turns list paragraphs and character formatting into HTML for the `COut` writer. List items are
 * opened in one of two ways. One writes inline indent, numbering and font CSS, recording per-level
 * indent, font and div flags in `html`. The other names CSS counters and `::marker` rules with
 * `Ctr…`/`Id…` strings built from the list id, override id and level. `e.LiOpen` and the
 * `html.ListLi…` arrays carry state from these calls into `EndHtmlLi` and `WriteHtmlFont`.
 * `WriteHtmlFont` compares the previous and current run formatting, closes open phrase, font, span
 * and style tags from the inside out, then reopens what the current run needs in the opposite
 * order.
 */
using System;
using System.Drawing;
#pragma warning disable 168
#pragma warning disable 162

namespace CalvoTia.HT {
internal partial class COut: CalvoTia.HT.COp
   {

/// <summary>
/// Writes an opening `li` tag for list level `ListLevel`, and after it a `div` when the line has
/// space after. The inline style carries margins, the numbering type, font and color taken from the
/// line and its paragraph field. It records this level's left indent and font and div use in
/// `html`, so deeper levels and `EndHtmlLi` can rely on them. It returns false as soon as a tag
/// write fails, leaving later state unset.
/// </summary>
internal bool BeginHtmlLiNoCounters (hc.ClsHtmlOut html, int line,
									 int ListLevel, ref CalvoTia.TE.tc.StrTerField pCurFld)
{
 int LiTextColor;

 System.Drawing.Color IndentCellBkgnd, rColor = CalvoTia.TE.tc.CLR_BLACK;
 
 string pStr, pStr2;
 string FontBuf = "";
 int LiTwipsSize = 0;
 int LiStyle = 0;
 int scratch = 0;
 int Temp = 0;
 int space_after;
 int LiHangingIndent;
 int SpaceBefore;
 int li;
 int dummy = 0;
 bool IsBullet = false;
 
 char NumType = '1';

 bool UsesPrevFont;

 // A value of 9999 skips the font lookup, leaving `FontBuf` empty, size and style zero and the
 // color black.
 LiTextColor = tern.TerGetLineParam (line, 5);
 if (LiTextColor != 9999)
    {
	 tern.GetFontInfo2 (LiTextColor, ref FontBuf, ref LiTwipsSize, ref LiStyle);
     // The text color is read only when none of the bits in mask 16576 are set in `LiStyle`;
     // otherwise `rColor` stays black.
     if (!hc.True (LiStyle & 16576))
        {
         tern.TerGetTextColor (LiTextColor, out rColor, out IndentCellBkgnd);
        }
    }

 // For list type 1 the fourth value from the bullet info chooses the numbering letter: 1 gives
 // 'A', 2 gives 'a', 3 gives 'I', 4 gives 'i', and anything else keeps '1'.
 if (html.ListType[ListLevel] == 1)
    {
     if (hc.True (tern.TerGetBulletInfo (0,line,ref IsBullet,ref dummy,ref dummy,ref scratch,ref dummy)))
		 if (scratch == 1)
			 NumType = 'A';
		 else if (scratch == 2)
			 NumType = 'a';
		 else if (scratch == 3)
			 NumType = 'I';
		 else if (scratch == 4)
			 NumType = 'i';
	}

	// The margin is relative to the parent level's recorded indent. For example, `ParaLeftIndent`
	// 1440 with a parent at 720 leaves 720 twips, written below as 720*72/1440 = 36pt.
	scratch = pCurFld.ParaLeftIndent;

	if ((ListLevel > 0) && html.ListLeftIndent[ListLevel-1] != NOT_AVAIL)
		scratch -= html.ListLeftIndent[ListLevel-1];

	// The test always reads the parent slot, so the loop either stops at once or subtracts 60
	// twips `ListLevel` times. For example, level 2 with no recorded parent indent loses 120
	// twips; at level 0 the loop does not run.
	for (li = ListLevel; li > 0; li--)
	 {
		if (html.ListLeftIndent[ListLevel-1] != NOT_AVAIL)
			break;

		scratch -= 60;	// 1/24 of an inch for each level
	 }

	 // A hanging first indent is negative, so for example `ParaFirstIndent` -630 gives 630-270 =
	 // 360 twips of padding, written as 18pt.
	 LiHangingIndent = -pCurFld.ParaFirstIndent - 270;

	 // Stored so the next deeper level can compute its margin relative to this one.
	 html.ListLeftIndent[ListLevel] = pCurFld.ParaLeftIndent;

	 // When the parent `li` wrote font declarations, this item restates every font property,
	 // normal values included, so the parent's styling is not inherited. The flag for this level
	 // starts false and is set by each declaration added below.
	 UsesPrevFont = (ListLevel > 0) ? html.ListLiUsesFont[ListLevel-1] : false;
	 html.ListLiUsesFont[ListLevel] = false;

	 if (!OpenHtmlTag (html, "li")) return false;

	 pStr = "";

	 // The `type` attribute and `list-style-type` are written only when the numbering letter
	 // differs from the one stored for this level. A plain '1' produces the attribute but no
	 // `list-style-type`.
	 if (html.ListType[ListLevel] == 1)
		 if (html.ListNumType[ListLevel] != NumType)
			{
			 pStr2 = new string (NumType, 1);
             WriteHtmlAttrib (html, "type", pStr2);

			if (NumType == 'A') pStr += "list-style-type: upper-alpha; ";
		     else if (NumType == 'a') pStr += "list-style-type: lower-alpha; ";
		     else if (NumType == 'I') pStr += "list-style-type: upper-roman; ";
		     else if (NumType == 'i') pStr += "list-style-type: lower-roman; ";
			}

	 // Flag 524288 suppresses all box metrics. `Temp` stays 0, so `text-indent` is always written
	 // as 0pt.
	 if (!hc.True (e.HtsFlags & 524288))
		 {
		 pStr += "margin-left: " + hc.MulDiv (scratch,72,1440).ToString() + "pt; ";
		 pStr += "margin-right: " + hc.MulDiv (pCurFld.ParaRightIndent,72,1440).ToString() + "pt; ";
			pStr += "padding-left: " + hc.MulDiv(LiHangingIndent,72,1440).ToString() + "pt; ";
			 pStr += "text-indent: " + hc.MulDiv(Temp,72,1440).ToString() + "pt; ";
			 }

		 // A font family is written only when flags 131072 and 4096 are both clear, a font name
		 // was found, and it is not Symbol or Wingdings (compared without case).
		 if (hc.False (e.HtsFlags & 131072) && hc.False (e.HtsFlags & 4096) && FontBuf != "")
		     if (hc.strcmpi (FontBuf, "Symbol") != 0 && hc.strcmpi (FontBuf, "Wingdings") != 0)
				{
	 			 pStr += "font-family: " + FontBuf + ";  ";
				 html.ListLiUsesFont[ListLevel] = true;
				}

		 // The size is skipped only when the item is 240 twips, matches the default font's point
		 // size, and the parent used no font. For example, 220 twips is written as 11 points.
		 if (LiTwipsSize != 0)
			 if (LiTwipsSize / 20 != e.HtsFont[0].PointSize || UsesPrevFont || LiTwipsSize != 240)
		     { //Set default font size for this list

			 pStr += "font-size: " + hc.FloatToStr (LiTwipsSize/20f,1) + "pt;  ";
			 html.ListLiUsesFont[ListLevel] = true;
		     }

	 // Bits 2, 4 and 1 of `LiStyle` produce bold, italic and underline. Each property is also
	 // written as "normal" when the parent used a font, to override the inherited value.
	 if (hc.True (LiStyle & 2) || UsesPrevFont != false)
		{
		 pStr += (hc.True (LiStyle & 2))?"font-weight: bold;  ":"font-weight: normal;  ";
         html.ListLiUsesFont[ListLevel] = true;
		}

	 if (hc.True(LiStyle & 4) || UsesPrevFont != false)
		{
     	 pStr += (hc.True(LiStyle & 4))?"font-style: italic;  ":"font-style: normal;  ";
         html.ListLiUsesFont[ListLevel] = true;
		}

	 if (hc.True(LiStyle & 1) || UsesPrevFont != false)
		{
         pStr += (hc.True(LiStyle & 1))?"font-decoration: underline;  ":"font-decoration: normal;  ";
         html.ListLiUsesFont[ListLevel] = true;
		}

	 // Black is the default and is written only when the parent's font declarations must be
	 // overridden.
	 if (!hc.IsSameColor (rColor,CalvoTia.TE.tc.CLR_BLACK) || UsesPrevFont != false)
		 {
	     hc.ColorToString (rColor,out pStr2);
         pStr += "color: " + pStr2 + ";  ";
		 html.ListLiUsesFont[ListLevel] = true;
		 }

	 // Flag 262144 suppresses every style attribute in these methods; an empty style string is
	 // never written.
	 if (hc.False (e.HtsFlags & 262144) && pStr.Length > 0)
     if (!WriteHtmlAttrib (html, "style", pStr))
         return (false);

 	 if (!CloseHtmlTag (html,false))
         return (false);

     // Cleared here and set only when a `div` is actually opened, so `EndHtmlLi` closes exactly
     // the tags that were written.
     html.ListLiUsesDiv[ListLevel] = false;

     // The value -999999 means no space before is set and is treated as 0.
     if ((SpaceBefore = tern.TerGetParaParam (line,false,4)) == -999999)
         SpaceBefore =0;

	 space_after = tern.TerLineSpaceAfter (line);

     // The `div` depends only on space after; space before alone opens nothing. For example, space
     // before 120 and space after 240 give margin-top 6pt and margin-bottom 12pt.
     if (space_after > 0)
	    {
         if (!OpenHtmlTag (html,"div"))
             return (false);

		 // The div style starts empty, so the li declarations are not repeated on the div.
		 pStr = "";
		 pStr += "margin-top: " + hc.MulDiv(SpaceBefore,72,1440).ToString() + "pt; ";
		 pStr += "margin-bottom: " + hc.MulDiv(space_after,72,1440).ToString() + "pt; ";

     if (hc.False (e.HtsFlags & 262144))
     if (pStr.Length > 0)
     if (!WriteHtmlAttrib (html, "style", pStr))
         return (false);

	 if (!CloseHtmlTag (html,false))
         return (false);

         html.ListLiUsesDiv[ListLevel] = true;
		}

 return (true);
}




/// <summary>
/// Opens an `li` whose number comes from CSS counters rather than the browser list. For "ol",
/// compared without case, the `::marker` style block for this list is written first, before the
/// tag. Counter declarations are then added with `ForStepperLi` true, so only the list's first line
/// resets its counter. Setting `e.LiOpen` lets `EndHtmlLi` close the item.
/// </summary>
private bool BeginStepperLi (hc.ClsHtmlOut html, string ListType, int line,
							 int CurListId, int CurListOrId, int CurListLevel, CalvoTia.TE.tc.StrTerField CurFld)
{
 string style = "";
 string LevelText = null;
 int scratch = 0;
 bool ListOrUsed;
 
			// Only the returned flag is used; it decides whether the override id takes part in
			// counter names.
			ListOrUsed = tern.TerUsesListOrForFormatting(CurListOrId,CurListLevel,
							ref scratch,ref LevelText);
 
			if (hc.strcmpi (ListType,"ol") == 0)
				 WriteListMarkerStyle (html,0,CurListId,CurListOrId,CurListLevel,line,CurFld);

	 if (!OpenHtmlTag (html,"li"))
	 	return (false);

    if (hc.strcmpi (ListType,"ol") == 0)
		GetCounterStyles (html,line,ListOrUsed,CurListId,CurListOrId,CurListLevel,
							ref style,true);


	// With flag 262144 set, no style attribute is written, so the counter declarations gathered
	// above are dropped.
	if (hc.False (e.HtsFlags & 262144))
	  {
		style += "list-style-type: none;";
	 if (!WriteHtmlAttrib (html,"style",style))
	     return (false);
	  }

	 if (!CloseHtmlTag (html,true))
	 	return (false);

	 // Set only after the tag closed successfully; a failed write leaves the level marked closed.
	 e.LiOpen[CurListLevel] = true;
	 return (true);
}


/// <summary>
/// Builds one `counter-reset` declaration naming every counter used by numbered, non-bullet
/// entries, for all levels from 0 to each entry's own level. Names already present are skipped by a
/// substring search. For example, list 3, override 5, level 1 with the override in use adds
/// Ctr3Or5Lvl0, Ctr3Or0Lvl0, Ctr3Or5Lvl1 and Ctr3Or0Lvl1. When no entry qualifies, `style` ends up
/// empty. The method always returns true.
/// </summary>
private bool GetDocCounterStyles (hc.ClsHtmlOut html, out string style)
{
 int ListOrId = 0;
 int ListId = 0;
 int ListLevel = 0;
 int lvl;
 int numParagraphs;
 int scratch = 0;
 int dummy = 0;
 string LevelText = null;
 string pStr, pStr2;
 int i;
 bool IsBullet = false;
 bool ItemsAdded = false;
 bool lUseListOrId = false;


 style = "counter-reset: ";
 // The count returned by `TerGetParam(1)` bounds the scan; each index is passed to
 // `TerGetBulletInfo2`, and entries it rejects are skipped.
 numParagraphs = tern.TerGetParam (1);

	 for (i = 0; i < numParagraphs; i++)
		{
		if (tern.TerGetBulletInfo2 (0,i,ref IsBullet,ref dummy,ref ListLevel,ref dummy,
										ref ListOrId,ref dummy) < 0)
				continue;

			if (ListOrId <= 0 || IsBullet)
				continue;

			tern.TerGetListOrInfo (ListOrId,ref ListId,ref dummy,ref dummy);
			lUseListOrId = tern.TerUsesListOrForFormatting (ListOrId,ListLevel,ref scratch,ref LevelText);

			for (lvl = 0;lvl <= ListLevel;lvl++)
          {
			GetListCounter (html,lUseListOrId,ListId,ListOrId,lvl,out pStr);

			if (style.IndexOf (pStr) < 0)
				{
			 	style = style + pStr;
			 	style = style + " ";
			 	ItemsAdded = true;
				}

			// When the override is in use, the base counter with override 0 is reset as well,
			// since `GetCounterStyles` also touches base counters in that case.
			if (lUseListOrId == true)
                {
				GetListCounter (html,lUseListOrId,ListId,0,lvl,out pStr2);

				if (style.IndexOf (pStr2) < 0)
					{
			 		style = style + pStr2;
			 		style = style + " ";
			 		ItemsAdded = true;
					}
				}

         	}//for lvl count
		}//for num paras

	if (ItemsAdded)
		style = style + "; ";
	else style = "";

	return (true);
}//GetDocCounterStyles

/// <summary>
/// Writes an `id` attribute on the tag being built, matching the `#id::marker` selector from
/// `WriteListMarkerStyle`. It returns the counter declarations in `styles` for the caller to write.
/// For bullets, entries without an override id, or a failed lookup, it returns false with nothing
/// written and `styles` empty.
/// </summary>
private bool WriteHtmlLiCssId (hc.ClsHtmlOut html, int line,out string styles)
{
 int lLevel = 0;
 int IndentOrId = 0;
 int ListId = 0;
 int scratch = 0;
 int dummy = 0;
 string LevelText = null;
 string pStr;

 char ch;
 int num;
 int i, count;
 bool IsBullet = false;
 bool lUseListOrId = false;
 bool ParaNumSet = false;

 styles = "";

		if (tern.TerGetBulletInfo2 (0,line,ref IsBullet,ref dummy,ref lLevel,ref dummy,
								ref IndentOrId,ref dummy) < 0)
			return false;

		if (IndentOrId <= 0 || IsBullet)
			return false;

		tern.TerGetListOrInfo (IndentOrId,ref ListId,ref dummy,ref dummy);

		lUseListOrId = tern.TerUsesListOrForFormatting (IndentOrId,lLevel,
                ref scratch ,ref LevelText);

		GetListStyleId (html,lUseListOrId,ListId,IndentOrId,lLevel,out pStr);

 		if (!WriteHtmlAttrib (html,"id",pStr))
     	return (false);

		// Level references in `LevelText` are '~' followed by a digit character; subtracting 49
		// gives the zero-based level, so "~1" means level 0.
		count = LevelText.Length;

 	for (i = 0; i < count; i++)
		{

        ch = LevelText[i];

		if (ch == '~')
			{
            i++;
            num = LevelText[i]-49;

			// Each reference to the entry's own level appends counter declarations.
			if (num == lLevel)
					{
      				GetCounterStyles (html,line,lUseListOrId,ListId,IndentOrId,lLevel,
							ref styles,false);
					ParaNumSet = true;
					}

	       // This step and the loop's own increment move past the digit and the character after
	       // it.
	       i++;
			}//counterSet

		}//for parse list level text

			// When the level text never refers to the entry's own level, declarations are still
			// appended once.
			if (ParaNumSet == false)
      				GetCounterStyles (html,line,lUseListOrId,ListId,IndentOrId,lLevel,
							ref styles,false);

			return true;
}


/// <summary>
/// Appends counter declarations for one list level to `styles`. The list's first line at this level
/// gets `counter-set` to `Location`; later lines get `counter-increment`, unless `ForStepperLi` is
/// set, in which case they get nothing here. When the override counter is in use, the related
/// counters for override indexes below `TerGetParam(11)` are updated alongside it. For example, a
/// first line with counter Ctr3Or0Lvl0 and `Location` 1 appends "counter-set: Ctr3Or0Lvl0 1 ; ".
/// The method always returns true.
/// </summary>
private bool GetCounterStyles (hc.ClsHtmlOut html, int line, bool ListOrUsed,
								int CurListId,int CurListOrId, int CurListLevel,
								ref string styles, bool ForStepperLi)
{
 string pStr,pStr2,s;
 int Location = 0;
 int first_line;
 int i;
 int cnt;
 int OrListId = 0;
 int dummy = 0;
 bool ListOrUsed2;

	ListOrUsed2 = GetListCounter (html,ListOrUsed,CurListId,CurListOrId,CurListLevel,
									out pStr);

     if (!ListOrUsed2)
		GetListCounter (html,ListOrUsed,CurListId,0,CurListLevel,out pStr2);

	// `Location` is filled by this call and becomes the `counter-set` value.
	first_line = tern.TerGetListFirstLine (line,CurListOrId,CurListLevel,CurListLevel,
						ref Location);

				if (first_line == line)
					{
 						s = string.Format ("counter-set: {0} {1} ", pStr, Location);
 			
 						styles = styles + s;

  						if (!ListOrUsed2)
							{

							cnt = tern.TerGetParam (11);

							for (i = 0;i < cnt;i++)
							{
								// The current override's counter was already written at the head
								// of the declaration.
								if (i == CurListOrId)
									continue;

								tern.TerGetListOrInfo(CurListOrId,ref OrListId,
														ref dummy,ref dummy);
								if (i != 0 && OrListId != CurListId)
									continue;

     								GetListCounter (html,ListOrUsed,CurListId,i,
											CurListLevel,out pStr);

 							s = string.Format ("{0} {1} ", pStr, Location);
 							styles = styles + s;
							}
							}

						styles = styles + "; ";

					}
				else if (!ForStepperLi)
					{

				if (ListOrUsed2)
					{
 						s = string.Format ("counter-increment: {0}; ", pStr);
 						styles = styles + s;
					}
				else 
					{
					styles = styles + "counter-increment: ";
					cnt = tern.TerGetParam (11);

					for (i = 0;i < cnt;i++)
						{

						tern.TerGetListOrInfo(CurListOrId,ref OrListId,
												ref dummy,ref dummy);
						if (i != 0 && OrListId != CurListId)
							continue;

						GetListCounter (html,ListOrUsed,CurListId,i,CurListLevel,out pStr);

						styles = styles+ pStr;
						styles = styles + " ";
						}
					styles = styles + "; ";
					}


					}

return (true);
}

/// <summary>
/// Writes a `&lt;style&gt;` block setting `::marker` content for this list style id, built from the
/// level text. Literal characters become quoted strings, and each "~digit" token becomes
/// `counter(name, type)` for the level it names. Ids already listed in `e.ListStyleIds` return at
/// once, so each block is written a single time.
/// </summary>
private bool WriteListMarkerStyle (hc.ClsHtmlOut html, int CurListType, int CurListId,
				int CurListOrId, int CurListLevel, int LineNo, CalvoTia.TE.tc.StrTerField CurFld)
{
 string NumStr = "";
 int li,j;
 int lvl;
 int Len;
 int NumType = 0;
 int scratch = 0, scratch2 = 0;
 bool ListOrUsed;
 string out_str = "";
 string ListStyleId;
 string LevelText = null;
 string LevelInfo = null;
 string counter, ListStyleType;
 string s;
 char ch;

			ListOrUsed = tern.TerUsesListOrForFormatting (CurListOrId, CurListLevel,
							ref NumType,ref LevelText);

			GetListStyleId (html,ListOrUsed,CurListId,CurListOrId,CurListLevel,
						out ListStyleId);

			// `ListStyleIds` is a comma-joined record of ids already written; it is searched as a
			// plain substring.
			if (e.ListStyleIds.IndexOf (ListStyleId) >= 0)
				return (true);

		     out_str = "\r\n<style>#" + ListStyleId + "::marker {content: ";
		     Len = LevelText.Length;
		     li = j = 0;

		     for (; li < Len; li++)
			   {
		        ch = LevelText[li];

		        // Pending literal text is closed into a quoted string before the counter, so the
		        // order of text and numbers is kept. Each token uses three characters: the '~',
		        // the digit and the character after the digit.
		        if (ch == '~')
		          {
		           if (j > 0)
		             {
		              out_str += "\"";
		              out_str += NumStr;
		              out_str += "\" ";
		              NumStr = "";
		              j = 0;
		             }

		           li++;
		           lvl = LevelText[li] - 49;
		           li++;

		           // Level information comes from the override when it is in use, otherwise from
		           // the list. `NumType` is reused here to hold the numbering type of the
		           // referenced level.
		           tern.TerGetListLevelInfo (!ListOrUsed, ListOrUsed ? CurListOrId : CurListId, lvl,
		                       ref scratch, ref NumType, ref scratch2, ref LevelInfo, ref scratch2, ref scratch2);

		           GetListCounter (html,ListOrUsed,CurListId,CurListOrId,lvl,out counter);
		           RtfNumToHtmlNum (NumType,out ListStyleType);

		           // Type 255 maps to an empty style name, so a quoted space is written instead of
		           // a counter.
		           if (ListStyleType.Length > 0)
		             {
		              out_str += "counter(";
		              out_str += counter;
		              out_str += ", ";
		              out_str += ListStyleType;
		              out_str += ") ";
		             }
		           else out_str += "\" \"";
		          }
		        else if (ch < 128)
		          {
		           NumStr = NumStr + ch;
		           j++;
		          }
		        else
		          {
		           // Characters at or above 128 are written as numeric character references, for
		           // example "&#8226;". j then holds the buffer length, so any non-zero value
		           // marks pending text.
		           s = string.Format ("&#{0};", (int)ch);
		           NumStr += s;
		           j = NumStr.Length;
		          }
			   }

		     if (j > 0)
		       {
		        out_str += "\"";
		        out_str += NumStr;
		        out_str += "\" ";
		       }

		     // An empty level text gives a single quoted space, so the marker is blank.
		     if (Len == 0)
		        out_str += "\" \"";

		     out_str += ";}</style>";

		     WriteHtmlText (html,out_str);
		     FlushHtmlLine (html);

		    e.ListStyleIds += ",";
			e.ListStyleIds += ListStyleId;
		    return true;
}


/// <summary>
/// Maps a numeric numbering type to a CSS `list-style-type` name. 255 gives an empty string, which
/// callers treat as no counter, and any unlisted value, 0 included, gives "decimal". The method
/// always returns true.
/// </summary>
private bool RtfNumToHtmlNum (int NumType, out string OutStr)
{
 OutStr = "";
        if (NumType == 1)
            OutStr = "upper-roman";
        else if (NumType == 2)
            OutStr = "lower-roman";
        else if (NumType == 3)
            OutStr = "upper-alpha";
        else if (NumType == 4)
            OutStr = "lower-alpha";
        else if (NumType == 11)
            OutStr = "japanese-informal";
        else if (NumType == 16)
            OutStr = "japanese-informal";
        else if (NumType == 17)
            OutStr = "japanese-informal";
        else if (NumType == 24)
            OutStr = "korean-hanja-informal";
        else if (NumType >= 26 && NumType <= 29)
            OutStr = "simp-chinese-informal";
        else if (NumType >= 30 && NumType <= 35)
            OutStr = "trad-chinese-informal";
        else if (NumType >= 37 && NumType <= 40)
            OutStr = "simp-chinese-informal";
        else if (NumType == 45)
            OutStr = "hebrew";
        else if (NumType == 22)
            OutStr = "decimal-leading-zero";
        else if (NumType == 23)
            OutStr = "disc";
        else if (NumType == 255)
            OutStr = "";
        else
            OutStr = "decimal";

	return (true);

}


/// <summary>
/// Produces ids such as "Id3Or5Lvl1". When the override is not in use its part is forced to 0, for
/// example "Id3Or0Lvl1".
/// </summary>
private bool GetListStyleId (hc.ClsHtmlOut html, bool ListOrUsed, int ListId, int ListOrId,
								int ListLevel, out string StyleId)
{
	if (!ListOrUsed) ListOrId = 0;

    StyleId = string.Format ("Id{0}Or{1}Lvl{2}", ListId, ListOrId, ListLevel);
	return (true);
}

/// <summary>
/// Uses the same pattern as the style id with a "Ctr" prefix. It returns true when the override
/// part ends up 0, meaning this is the list's base counter; callers treat false as a sign that
/// sibling counters must be handled too.
/// </summary>
private bool GetListCounter (hc.ClsHtmlOut html, bool ListOrUsed, int ListId, int ListOrId,
								int ListLevel, out string counter)
{

	if (!ListOrUsed) ListOrId = 0;

    counter = string.Format ("Ctr{0}Or{1}Lvl{2}", ListId, ListOrId, ListLevel);

	return (ListOrId == 0);
}

/// <summary>
/// Closes an open list item at `ListLevel`: span, font, flow span and `div` first, then the `li`
/// itself. Each tag flag is cleared whether or not its tag was open. A failed write returns false,
/// leaving the later flags still set.
/// </summary>
internal bool EndHtmlLi (hc.ClsHtmlOut html, int ListLevel)
{
  if (e.LiOpen[ListLevel] == false)
  	return (true);

             // Cleared so `WriteHtmlFont` does not force a font reset span for text after this
             // item.
             html. ListLiUsesFont[ListLevel] = false;

     if (e.SpanTagOpen)
         if (!WriteHtmlTag (html,"span",false,false))
             return (false);

         e.SpanTagOpen = false;

     if (e.FontTagOpen)
         if (!WriteHtmlTag (html,"font",false,false))
             return (false);

         e.FontTagOpen = false;

     if (e.FlowSpanType != 0)
         if (!WriteHtmlTag (html,"span",false,false))
             return (false);

         e.FlowSpanType = 0;

     if (html.ListLiUsesDiv[ListLevel])
         if (!WriteHtmlTag (html,"div",false,false))
             return (false);

         html.ListLiUsesDiv[ListLevel] = false;

     if (!WriteHtmlTag (html,"li",false,true))
	 	 return (false);

     e.LiOpen[ListLevel] = false;

	 return (true);
}


internal bool WriteBlankLine (hc.ClsHtmlOut html)
{
 int lln = html.line;
 int HowManyCrLfEmpty;
 int TlpPrev, InsertedFrom;

 if (lln < 1)
     return (true);

 HowManyCrLfEmpty = tern.TerGetLineParam (lln-1,3);
 TlpPrev = tern.TerGetLineParam (lln-1,1);

 InsertedFrom = tern.TerGetLineParam (lln-1,9);

 if (HowManyCrLfEmpty == 1 && hc.True (TlpPrev & 1))
    {
     // With `lln` 1 or 2 there is no earlier line to read, and the test below also needs `lln >
     // 2`, so those lines take the `&nbsp;` branch.
     if (lln > 2)
         TlpPrev = tern.TerGetLineParam (lln-2,1);

		if (lln > 2 && hc.True (TlpPrev & 128))
			{
			if (!WriteHtmlTag (html,"p",true,false))
				return (false);
			if (!WriteHtmlTag (html,"p",false,true))
				return (false);
			}
 
 		else if (e.DivForPara == false)
	         if (!WriteHtmlText (html,"&nbsp;"))
    	     	return (false);
    }
 else
 if (HowManyCrLfEmpty > 1 && hc.True (TlpPrev & 1))
    {
         if (e.DivForPara)
         if (html.ParaIsEmpty)
             WriteHtmlText (html,"&nbsp;");
    }

return (true);
}

/// <summary>
/// CR LF is put straight into the text buffer after the `br/` tag, so the flush ends the output
/// line at the break.
/// </summary>
internal bool WriteFlashBreak (hc.ClsHtmlOut html)
{
  if (!WriteHtmlTag (html,"br/",true,false))
    return (false);

  html.text[html.TextLen] = '\r';
  html.TextLen++;
  html.text[html.TextLen] = '\n';
  html.TextLen++;

  FlushHtmlLine (html);
  html.ParaIsEmpty = false;
  return (true);
}

/// <summary>
/// Brings the open HTML tags from the previous run's formatting to the current run's. It works out
/// four kinds of change: font id (phrase tags such as `code` or `tt`), font attributes (`font`
/// tag), CSS (`span`) and character style (`b`, `i`, `u` and so on). Open tags are closed innermost
/// first, then reopened outermost first. With `ParaEnding` it only closes. At the end the ref
/// parameters get back their starting values, except `PrevTypeface`, which takes `CurTypeface`.
/// </summary>
internal bool WriteHtmlFont (hc.ClsHtmlOut html,
                           ref int pPrevFontId, int CurFontId,
                           ref System.Drawing.Color pPrevColor, System.Drawing.Color CurColor,
                           ref System.Drawing.Color pPrevBkColor, System.Drawing.Color CurBkColor,
                           ref int pPrevSize, int CurSize,
						   ref int pPrevTwipsSize, int CurTwipsSize,
						   ref string PrevTypeface, string CurTypeface,
                           ref int pPrevStyle, int CurStyle, bool InLinkText, bool ParaEnding, int CurTerFontId)
{
 bool fid_chg = false;
 bool clr_chg = false;
 bool sty_chg = false;
 bool crt_chg = false;
 int i;
 int PrevFontId = pPrevFontId;
 int PrevStyle = pPrevStyle;
 System.Drawing.Color PrevColor = pPrevColor;
 System.Drawing.Color PrevBkColor = pPrevBkColor;
 int PrevSize = pPrevSize;
 int PrevTwipsSize = pPrevTwipsSize;
 bool ListFontReset = false;
 bool fTypefaceChanged = false;
 bool fClrChanged = false;
 int curr_direction;
 int prev_direction;
 bool prev_hidden;
 bool cur_hidden;
 bool HiddenShown;
 int LineLevel;

 string pStr, pStr2;

 // Bit 64 marks hidden text; when `TerGetParam(70)` returns 1, both runs are treated as visible
 // and no `display:none` is written.
 prev_hidden = hc.True (PrevStyle & 64);
 cur_hidden = hc.True (CurStyle & 64);
 HiddenShown = tern.TerGetParam (70) == 1;
 if (HiddenShown)
     prev_hidden = cur_hidden = false;

 fid_chg = !(PrevFontId == CurFontId);
 // The font tag changes when font id, color or size differ, or when the typefaces differ ignoring
 // case; "Arial" and "arial" count as equal.
 clr_chg = !(!fid_chg && !(PrevColor != CurColor) && (PrevSize == CurSize)) ||
		   String.Compare (PrevTypeface, CurTypeface, true) != 0;

 // A forced font tag happens once and the request is cleared. Background is compared against
 // white, and white is what `pPrevBkColor` gets back.
 if (html.ForceFontTag)
  {
   fid_chg = clr_chg = true;
   PrevBkColor = CalvoTia.TE.tc.CLR_WHITE;
  }
 html.ForceFontTag = false;

 // With flag 131072, font tag changes are dropped, and typeface and color changes are tracked
 // instead so that they feed the span.
 if (hc.True (e.HtsFlags & 131072))
 {
     clr_chg = false;

     if (hc.strcmpi (CurTypeface, PrevTypeface) != 0 && CurTypeface.Length > 0)
		fTypefaceChanged = true;

	 // A run with character code 183 in Symbol, with bit 131072 of `TerFlags8` set, does not count
	 // as a typeface change.
	 if (fTypefaceChanged && html.CurChar == 183 &&
			hc.strcmpi (CurTypeface, "symbol") == 0 &&
			hc.True (html.TerFlags8 & 131072))
		fTypefaceChanged = false;

	fClrChanged = !hc.IsSameColor (CurColor,PrevColor);
 }

 sty_chg = clr_chg || !(PrevStyle == CurStyle);

 if (hc.True (e.HtsFlags & 262144))
     sty_chg = false;

 // Flow 0 is treated as 1; a value of 2 produces `dir="rtl"` below, anything else "ltr".
 curr_direction = (html.CurFlow == 0) ? 1 : html.CurFlow;
 prev_direction = (html.PrevFlow == 0) ? 1 : html.PrevFlow;

 crt_chg = (clr_chg || fTypefaceChanged || fClrChanged || PrevTwipsSize != CurTwipsSize ||
			 PrevBkColor != CurBkColor || curr_direction != prev_direction ||
			  cur_hidden != prev_hidden) &&
			  		hc.False (e.HtsFlags & 4096);

 LineLevel = html.ListLevel;

 // When the open `li` at this level wrote font CSS and no font tag is open, a span restating every
 // font property is forced. The flag is then cleared, so this happens once per item.
 if (e.LiOpen[LineLevel] && html.ListLiUsesFont[LineLevel])
     if (!e.FontTagOpen)
	 {
		if (hc.False (e.HtsFlags & 4096))
		 {
		  crt_chg = true;
		  ListFontReset = true;
		 }
		 html.ListLiUsesFont[LineLevel] = false;
     }

 if (fid_chg || clr_chg || sty_chg || crt_chg)
 {
 // Any change closes all open style tags, in the reverse of the order they are opened, and forces
 // them to be reopened after the new font and span tags.
 if (hc.True(e.StyleTagOpen))
 {
	 if (hc.True(e.StyleTagOpen & 1073741824))
		 if (!WriteHtmlTag (html,"ins",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 536870912))
		 if (!WriteHtmlTag (html,"del",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 32))
		if (!WriteHtmlTag (html,"sub",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 16))
		if (!WriteHtmlTag (html,"sup",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 8))
		if (!WriteHtmlTag (html,"strike",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 524288))
		if (!WriteHtmlTag (html,"strike",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 1))
		if (!WriteHtmlTag (html,"u",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 4))
		if (!WriteHtmlTag (html,"i",false,false))
			return (false);

	 if (hc.True(e.StyleTagOpen & 2))
		if (!WriteHtmlTag (html,"b",false,false))
			return (false);

	 e.StyleTagOpen = 0;

	 sty_chg = true;
 }

if (crt_chg)
{
     if (e.SpanTagOpen)
		{
         if (!WriteHtmlTag (html, "span",false,false))
	     	return (false);
		}

     e.SpanTagOpen = false;

	  if (hc.True (e.HtsFlags & 131072))
         fTypefaceChanged = true;
}

 if (clr_chg)
 {
		if (e.SpanTagOpen)
         if (!WriteHtmlTag(html,"span",false,false))
     		return (false);

		if (e.FontTagOpen)
		 if (!WriteHtmlTag(html,"font",false,false))
     		return (false);

		// A span closed only because the font tag had to close still reads as open here, so
		// `crt_chg` is set to reopen it.
		if (e.SpanTagOpen)
			crt_chg = true;

		e.SpanTagOpen = e.FontTagOpen = false;
 }               

 if (fid_chg)
  {
     if (PrevFontId == 13)
         if (!WriteHtmlTag (html,"code", false,false))
             return (false);

     if (PrevFontId == 15)
         if (!WriteHtmlTag (html,"kbd", false,false))
             return (false);

     if (PrevFontId == 16)
         if (!WriteHtmlTag (html,"samp", false,false))
             return (false);

     if (PrevFontId == 14)
         if (!WriteHtmlTag (html,"var", false,false))
             return (false);

	 if (PrevFontId == 18)
		 if (!WriteHtmlTag (html,"hv", false,false))
             return (false);

	 if (PrevFontId == 19)
		 if (!WriteHtmlTag (html,"tt", false,false))
             return (false);
  }

 // At paragraph end nothing is opened, and the ref parameters, `PrevTypeface` included, are left
 // unchanged.
 if (ParaEnding)
  	 return (true);

 if (fid_chg)
  {
     if (CurFontId == 13)
         if (!WriteHtmlTag(html,"code",true,false))
             return (false);

     if (CurFontId == 15)
         if (!WriteHtmlTag(html,"kbd",true,false))
             return (false);

     if (CurFontId == 16)
         if (!WriteHtmlTag(html,"samp",true,false))
             return (false);

     if (CurFontId == 14)
         if (!WriteHtmlTag(html,"var",true,false))
             return (false);

	 if (CurFontId == 18)
		  if (!WriteHtmlTag(html,"hv",true,false))
             	 return (false);

	 if (CurFontId == 19)
		  if (!WriteHtmlTag(html,"tt",true,false))
             	 return (false);
  }

	// With flag 2 and a tag font id, font, span and style changes are not written.
	if (hc.True (e.HtsFlags & 2) && html.TagFontId > 0)
		sty_chg = crt_chg = clr_chg = false;

     // An explicit size, a background change or a list font reset also needs a span, unless flag
     // 4096 disables spans.
     if (!crt_chg && (ListFontReset || CurTwipsSize > 0 || CurBkColor != PrevBkColor))
	 if (hc.False (e.HtsFlags & 4096))
		crt_chg = true;

// The close steps run again because `crt_chg` may have just been set, and a span still open from
// earlier text must close before a new one opens.
if (crt_chg)
{
     if (e.SpanTagOpen)
		{
         if (!WriteHtmlTag (html, "span",false,false))
	     	return (false);
		}

     e.SpanTagOpen = false;

	  if (hc.True (e.HtsFlags & 131072))
         fTypefaceChanged = true;
}

 if (clr_chg)
 {
		if (e.SpanTagOpen)
         if (!WriteHtmlTag(html,"span",false,false))
     		return (false);

		if (e.FontTagOpen)
		 if (!WriteHtmlTag(html,"font",false,false))
     		return (false);

		e.SpanTagOpen = e.FontTagOpen = false;
 }

 if (clr_chg)
 {
	 bool TypefaceChg = false;
	 bool ColorChg = false;
	 bool SizeChg = false;
	 string DefTypeface;

	 // Typeface is compared against the default: empty with flag 1, the default font otherwise, or
	 // the tag's own font under flag 2.
	 if (hc.True (e.HtsFlags & 1))
		 DefTypeface = "";
	 else DefTypeface = e.HtsFont[0].typeface;

	 if (hc.True (e.HtsFlags & 2) && html.TagFontId > 0)
		 DefTypeface = e.HtsFont[html.TagFontId].typeface;

	 if (String.Compare (CurTypeface, DefTypeface, true) != 0 && CurTypeface.Length > 0)
		 TypefaceChg = true;

	 if (TypefaceChg && html.CurChar == 183 &&
			hc.strcmpi (CurTypeface, "symbol") == 0 &&
			hc.True (html.TerFlags8 & 131072))
		 TypefaceChg = false;

	 ColorChg = CurColor != html.TagTextColor;

	 // Black text under an automatic tag color counts as unchanged.
	 if (hc.IsSameColor (CurColor, CalvoTia.TE.tc.CLR_BLACK) &&
			hc.IsSameColor (html.TagTextColor, CalvoTia.TE.tc.CLR_AUTO))
		 ColorChg = false;

	 // Flags 2097152 and 1048576 force the color or size attribute even when it equals the default
	 // font's value.
	 if (hc.True (e.HtsFlags & 2097152) && CurColor == e.HtsFont[0].TextColor)
		 ColorChg = true;

	 SizeChg = CurSize > 0;

	 if (hc.True (e.HtsFlags & 1048576) && CurTwipsSize == e.HtsFont[0].PointSize * 20f)
		 SizeChg = true;

	 // When `EleLevel[1]` is above zero, typeface and size are always written, and color too
	 // outside link text.
	 if (html.EleLevel[1] > 0)
		{
		 TypefaceChg = SizeChg = true;
		 if (!InLinkText)
			 ColorChg = true;
		}

	 if (ColorChg || SizeChg || TypefaceChg)
		{
		 if (!OpenHtmlTag (html,"font"))
			 return (false);

		 e.FontTagOpen = true;

		 if (TypefaceChg && CurTypeface != null && CurTypeface.Length > 0)
			{
			 string UniTypeface = "";
			 bool HasWideChar = false;
			 int CharSet;

			 // For character sets above 2 the typeface is converted to Unicode. If any converted
			 // character is above 255, the face is written as raw tag content instead of through
			 // `WriteHtmlAttrib`.
			 CharSet = tern.TerGetFontParam (CurTerFontId, 2);

			 if (CharSet > 2)
				{
				 UniTypeface = tern.TerStrToUnicode (CurTypeface, CharSet);

				 for (i = 0; i < UniTypeface.Length; i++)
					 if (UniTypeface[i] > 255)
						 HasWideChar = true;

				 if (UniTypeface == "")
					 HasWideChar = false;
				}

			 if (HasWideChar)
				{
				 pStr = " face=\"" + UniTypeface + "\"";
				 WriteHtmlTagContent (html, pStr, false);
				}
			 else if (!WriteHtmlAttrib (html,"face",CurTypeface))
				 return (false);
			}

		 if (ColorChg)
			{
			 hc.ColorToString (CurColor,out pStr);
			 if (!WriteHtmlAttrib (html,"color",pStr))
				 return (false);
			}

		 if (SizeChg)
			{
			 int HtmlSize;

			 if (e.InRtfToHtml)
				 HtmlSize = PointSizeToSize (CurTwipsSize / 20, 0);
			 else HtmlSize = CurSize;

			 // Sizes above 100 are absolute, for example 105 gives "5". Others are clamped to 1..7
			 // and written relative to `BaseFontSize`: with base 3, a size of 4 gives "+1", 2
			 // gives "-1" and 3 gives "+0".
			 if (hc.True (e.HtsFlags2 & 64))
				{
				 pStr = HtmlSize.ToString ();
				}
			 else if (HtmlSize > 100)
				{
				 HtmlSize -= 100;
				 if (HtmlSize > 7) HtmlSize = 7;
				 if (HtmlSize < 1) HtmlSize = 1;
				 pStr = HtmlSize.ToString ();
				}
			 else
				{
				 if (HtmlSize > 7) HtmlSize = 7;
				 if (HtmlSize < 1) HtmlSize = 1;
				 HtmlSize -= e.BaseFontSize;
				 pStr = (HtmlSize < 0) ? "-" : "+";
				 pStr += Math.Abs (HtmlSize).ToString ();
				}

			 if (!WriteHtmlAttrib (html,"size",pStr))
				 return (false);
			}

		 if (!CloseHtmlTag (html,!crt_chg))
			 return (false);
		}
 }

		// A span is opened only for these reasons, so a typeface change alone with no explicit
		// size opens none.
		if (crt_chg && (ListFontReset || CurTwipsSize > 0 || CurBkColor != PrevBkColor ||
						cur_hidden != prev_hidden))
		 {
		   bool UseBkColor;

	       pStr = "";

		   // On a direction change the pending line is flushed with `NoCrLfOnFlush` off, so the
		   // new direction starts on a fresh line; `fid_chg`, no longer needed, holds the saved
		   // setting.
		   if (curr_direction != prev_direction)
			{
             fid_chg = html.NoCrLfOnFlush;
		         html.NoCrLfOnFlush = false;
              FlushHtmlLine (html);
              html.NoCrLfOnFlush = fid_chg;
			}

	       if (!OpenHtmlTag (html,"span"))
	           return (false);

	       e.SpanTagOpen = true;

		   if (!WriteHtmlAttrib (html,"dir",(curr_direction == 2)?"rtl":"ltr"))
				return false;

		   // An explicit twips size wins; a list reset without one restates the default font's
		   // point size.
		   if (CurTwipsSize > 0 || ListFontReset)
			{
		   if (CurTwipsSize > 0) //only set size if set
				pStr = pStr + "font-size:" + hc.FloatToStr (CurTwipsSize/20f,1) + "pt; ";
		   else pStr = pStr + "font-size:" + e.HtsFont[0].PointSize.ToString() + "pt; ";
			}

		   // Background is written when it changed or is not white, but never when it equals the
		   // tag's own background.
		   UseBkColor = CurBkColor != PrevBkColor || CurBkColor != CalvoTia.TE.tc.CLR_WHITE;

		   if (UseBkColor && CurBkColor == html.TagTextBkColor)
			   UseBkColor = false;

			if (UseBkColor)
				{
				hc.ColorToString (CurBkColor,out pStr2);
				pStr = pStr + ";background:" + pStr2 + "; ";
				}
           
			if (fClrChanged || fTypefaceChanged || ListFontReset)
			    {
				if (CurTypeface.Length > 0)
					pStr = pStr + "font-family:" + CurTypeface + "; ";
				else pStr = pStr + "font-family:" + e.HtsFont[0].typeface + "; ";

			hc.ColorToString (CurColor,out pStr2);
            pStr = pStr + "color:" + pStr2 + "; ";
	 	        }

            // Restates weight, style and decoration so that the list item's declarations no longer
            // apply to this text.
            if (ListFontReset)
            {
			  	pStr = pStr + "font-weight:" + (hc.True (CurStyle & 2) ? "Bold" : "Normal") + "; ";
       		  	pStr = pStr + "font-style:" + (hc.True (CurStyle & 4) ? "Italic" : "Normal") + "; ";
       		  	pStr = pStr + "font-decoration:" + (hc.True (CurStyle & 1) ? "Underline" : "Normal") + "; ";
			}

            if (hc.True (CurStyle & 256))
			{
     		   pStr += "text-decoration-line: underline; text-decoration-style: double; ";
			}

            if (cur_hidden)
			{
     		   pStr += "display:none; ";
			}

	   if (hc.False (e.HtsFlags & 262144))
        if (pStr.Length > 0)
        if (!WriteHtmlAttrib (html,"style",pStr))
        	return (false);

	   if (!CloseHtmlTag (html,false))
		return (false);
	 }

 if (sty_chg)
 {
 			// Under flag 2, `CurStyle` is replaced by `hc.ResetUintFlag` applied with the tag's
 			// character styles before tags are chosen.
 			if (hc.True (e.HtsFlags & 2))
				CurStyle = hc.ResetUintFlag (ref CurStyle, html.TagCharStyles);

     		if (hc.True (CurStyle & 2))
		         if (!WriteHtmlTag (html,"b",true,false))
             		return (false);

     		if (hc.True (CurStyle & 4))
		         if (!WriteHtmlTag (html,"i",true,false))
             		return (false);

     		if (hc.True (CurStyle & 1))
		         if (!WriteHtmlTag (html,"u",true,false))
             		return (false);

     		if (hc.True (CurStyle & 8))
		         if (!WriteHtmlTag (html,"strike",true,false))
             		return (false);

     		if (hc.True (CurStyle & 524288))
		         if (!WriteHtmlTag (html,"strike",true,false))
             		return (false);

     		if (hc.True (CurStyle & 16))
		         if (!WriteHtmlTag (html,"sup",true,false))
             		return (false);

     		if (hc.True (CurStyle & 32))
		         if (!WriteHtmlTag (html,"sub",true,false))
             		return (false);

     		if (hc.True (CurStyle & 536870912))
		         if (!WriteHtmlTag (html,"del",true,false))
             		return (false);

     		if (hc.True (CurStyle & 1073741824))
		         if (!WriteHtmlTag (html,"ins",true,false))
             		return (false);

  		// Records the style bits in use, so the next call closes tags by testing the same bits.
  		e.StyleTagOpen = CurStyle;
 }
 }

    pPrevFontId = PrevFontId;
    pPrevStyle = PrevStyle;
    pPrevColor = PrevColor;
    pPrevBkColor = PrevBkColor;
    pPrevSize = PrevSize;
    pPrevTwipsSize = PrevTwipsSize;
     PrevTypeface = CurTypeface;
    return (true);
}

/// <summary>
/// Passes the call on to `CloseFontStyles2` with true as the third argument.
/// </summary>
internal bool CloseFontStyles (hc.ClsHtmlOut html, bool InLinkText)
{
 return (CloseFontStyles2 (html, InLinkText, true));
}

}
}
