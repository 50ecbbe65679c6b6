/*
 * Serializes the editor's document into HTML text, one character or tag at a time. Ruler, meta,
 * frameset, heading and comment-marker writers build on OpenHtmlTag, WriteHtmlAttrib and
 * CloseHtmlTag2 or WriteHtmlTag. Those funnel through WriteHtmlText and PutHtmlXlateChar into
 * PutHtmlChar, which fills the ClsHtmlOut line buffer. FlushHtmlLine then moves that buffer to the
 * output file or to a growable in-memory buffer. The ClsHtmlOut flags WritingTag, InPreformat,
 * NoCrLfOnFlush, CheckFlush and NoXlateSpace are shared state: callers that change them restore
 * them, so line breaks never fall inside a tag, an entity or preformatted text.
 */
namespace CalvoTia.HT {
using System;

using System.Drawing;
using System.Windows.Forms;

using TE;
using ClsHtmlOut=hc.ClsHtmlOut;
using ClsFrame=hc.ClsFrame;
using StrTerField=TE.tc.StrTerField;

internal partial class COut: COp {
 /// <summary>
 /// Writes a paragraph ruler as an hr element with size, width, align and color attributes. A
 /// drawing-object frame flagged DOB_HTMLRULER supplies these values; otherwise the paragraph's aux
 /// id supplies them. Returns false as soon as any write fails.
 /// </summary>
 internal bool WriteHtmlRuler(ClsHtmlOut html, int ParaFlags, int LeftIndent,
                int RightIndent, int SpaceBetween, int WinWidth, int CurPara,
                StrTerField pField, int ParaFID) {
        int cbParaFrameWidth=0, iParaVPosition=0,
                 iParaFrameFlags=0, iParaHPos=0,
                 lines=0, VLevel=60;
        Color iParaFillColor=default(Color), iParaBorderColor=default(Color);
        Color clrColor;
        string backColor;
        bool bVLine=false;
        string pHorzPos;
        int  iParaAux1Id=0,len;

        // Flushes pending text so the hr element starts on its own output line.
        FlushHtmlLine(html);
        // A zero frame id means the caller gave none, so the paragraph's own frame id from the
        // field data is used.
        if(ParaFID==0)
                ParaFID=pField.ParaFrameId;
        if(ParaFID>0) {
                tern.TerGetDrawObjectInfo(ParaFID,ref iParaHPos,ref iParaVPosition,
                        ref iParaFrameFlags,ref iParaFillColor,ref iParaBorderColor,ref lines);
                // The frame counts as a vertical-line ruler only if its position is not the 9999
                // marker, its magnitude is under 600 (10*VLevel) and its margin is under 60.
                if(True(iParaFrameFlags & DOB_HTMLRULER)){
                        // get vertical line parameters
                        cbParaFrameWidth=
                                tern.TerGetFrameParam(ParaFID,FP_WIDTH);
                        iParaHPos=tern.TerGetFrameParam(ParaFID,FP_HPOS);
                        // The frame margin doubles as the rule thickness in twips, converted to
                        // points further down.
                        lines=tern.TerGetFrameParam(ParaFID,FP_MARGIN);
                                // get verical spacing
                        bVLine=iParaHPos!=9999 && Math.Abs(iParaHPos)<10*VLevel &&
                              Math.Abs(lines)<VLevel;
                }
        }
        // The width sign picks the unit: negative iParaHPos is later written as an absolute
        // number, positive as a percentage.
        if(bVLine) { // its a vertical line
                // A positive frame width is in twips; negating its screen conversion marks it as
                // an absolute width.
                if(cbParaFrameWidth>0)
                        iParaHPos=-TwipsToScrX(cbParaFrameWidth);
                else if(cbParaFrameWidth<0){
                        // A negative frame width holds tenths of a percent in magnitude. For
                        // example, -5 becomes 50, which is written later as width="50%".
                        cbParaFrameWidth=-cbParaFrameWidth*10;
                        // 100% or more is reset to 0, so no width attribute is written and the
                        // rule keeps its default full width.
                        if(cbParaFrameWidth>=100) cbParaFrameWidth=0; // just percent
                        iParaHPos=cbParaFrameWidth;
                }
        }
        else {
                        // Without a ruler frame, the paragraph aux id carries the width in its low
                        // 16 bits and the alignment in its high word (read further down).
                        iParaAux1Id=tern.TerGetParaAux1Id(CurPara);
                        iParaHPos=iParaAux1Id & 0xFFFF;
        }

        // With zero width, a vertical-line ruler or an unshaded paragraph needs no attributes, so
        // a bare <hr/> is written and flushed.
        if((bVLine || True(ParaFlags & PF_NOSHADING)) && iParaHPos==0)
                        return WriteHtmlTag(html,"hr/",true,true); // empty and flush

        if(!OpenHtmlTag(html,"hr")) return false;

        // PF_NOSHADING suppresses the size attribute. Otherwise the thickness comes from the frame
        // margin or from the negated paragraph spacing.
        if(True(ParaFlags & PF_NOSHADING)) lines=0;
        else{
                if(bVLine)
                        lines=(int)TwipsToPoints(lines);
                else
                        lines=(int)TwipsToPoints(-SpaceBetween);
                // Only a positive thickness is emitted. For example, 40 twips converts to 2,
                // giving size="2pt".
                if(lines>0){
                        pHorzPos=lines.ToString();
                        pHorzPos+="pt";
                        if(!WriteHtmlAttrib(html,"size",pHorzPos)) return false;
                }
        }


        // Zero width writes no width attribute.
        if(True(iParaHPos)) {
                if(iParaHPos<0)
                        pHorzPos=((-iParaHPos).ToString());
                else {
                        // Percent widths are clamped. For example, 150 becomes width="100%".
                        if(iParaHPos>100) iParaHPos=100;
                        pHorzPos=(iParaHPos).ToString();
                        pHorzPos+="%";
                }
                if(!WriteHtmlAttrib(html,"width",pHorzPos)) return false;
        }
        // set up alignment

        int val=0;

        // Vertical-line rulers take alignment from frame flags, and left is the fallback value 0.
        // Other rulers use the high word of the aux id.
        if(bVLine) { // vertical line
                val=0;
                if(True(iParaFrameFlags & DOB_ALIGN_CENTER)) val=CENTER;
                else if(True(iParaFrameFlags & DOB_ALIGN_RIGHT)) val=RIGHT;
        }
        else val=HIWORD(iParaAux1Id);

        // Values other than CENTER, LEFT or RIGHT write no align attribute.
        if(val==CENTER){
                if(!WriteHtmlAttrib(html,"align","center")) return false;
        }
        else if(val==LEFT){
                if(!WriteHtmlAttrib(html,"align","left")) return false;
        }
        else if(val==RIGHT){
                if(!WriteHtmlAttrib(html,"align","right")) return false;
        }
        //
        if(bVLine) { // style
                // The style attribute carries only a non-black border color, so a black rule gets
                // no style.
                pHorzPos="";
                clrColor=tern.TerGetFrameParamClr(ParaFID,FP_BORDERCOLOR);
                if(clrColor!=TE.tc.CLR_BLACK) {
                        pHorzPos+="color: ";
                        ColorToString(clrColor,out backColor);
                        pHorzPos+=backColor;
                        pHorzPos+="; ";
                }
                // The style is skipped when the document flags forbid style emission or when no
                // color text was built.
                if(False(e.HtsFlags& HtsFlags_HTML_DONT_EMIT_STYLE) &&
                        (len=pHorzPos.Length)>0 &&
                        !WriteHtmlAttrib(html,"style",pHorzPos)
                        ) return false;
        }

        // Ends the tag as empty ("/>") and flushes the line unless in preformatted text.
        if(!CloseHtmlTag2(html,true,true)) return false; // terminator and flush
        return true;
 }
 /// <summary>
 /// Writes meta elements: first the charset and style-type pair when HtsFlags2 bit 1 is set, then
 /// user entries of types 3 and 5 from the tag table. The writes in the charset block are not
 /// checked, so only failures in the table loop return false.
 /// </summary>
 internal bool WriteHtmlMeta(ClsHtmlOut html) {
        int    i,type;
        string str;

        // The charset comes from the hc.HtmlCharSet table when CharSetIdx is set, otherwise utf-8
        // is written.
        if(True(e.HtsFlags2 & 1)){ // char set
                OpenHtmlTag(html,"meta");
                WriteHtmlAttrib(html,"http-equiv","content-type");
                // A negative CharSetIdx is forced to entry 0 when this HtsFlags bit is set, which
                // also changes the content written below.
                if(html.CharSetIdx<0 && True(e.HtsFlags & 1073741824))
                        html.CharSetIdx=0;

                if(!(html.CharSetIdx<0)) {
                        str="text/html;charset=" + hc.HtmlCharSet[html.CharSetIdx];
                        WriteHtmlAttrib(html,"content",str);
                }
                else WriteHtmlAttrib(html,"content","text/html;charset=utf-8");
                CloseHtmlTag2(html,true,true); // empty and flush
                OpenHtmlTag(html,"meta");
                WriteHtmlAttrib(html,"http-equiv","Content-Style-Type");
                WriteHtmlAttrib(html,"content","text/css");
                CloseHtmlTag2(html,true,true); // empty and flush
        }

        // Only table entries of type 3 and type 5 produce output here; all other types are
        // skipped.
        for(i=0;i<e.TotalTags;i++){
                type=e.TagTbl[i].type;
                if(type!=3 && type!=5)
                        continue;
                // These two entries would duplicate the meta elements already written above, so
                // they are skipped when that block ran.
                if(True(e.HtsFlags2 & 1) && e.TagTbl[i].data1=="content-type")
                        continue; // we already wrote it as charset
                if(True(e.HtsFlags2 & 1) && e.TagTbl[i].data1=="Content-Style-Type")
                        continue; // we already wrote it

                // Each user meta element begins on a fresh output line.
                if(!FlushHtmlLine(html)) return false;

                if(!OpenHtmlTag(html,"meta")) return false;
                // For type 3, an id of 1 writes data1 as http-equiv and an id of 2 writes it as
                // name. Other ids write only the content attribute.
                if(type==3){ // meta tag
                        if(e.TagTbl[i].id==1 && !WriteHtmlAttrib(html,"http-equiv",e.TagTbl[i].data1)) return false;
                        if(e.TagTbl[i].id==2 && !WriteHtmlAttrib(html,"name",e.TagTbl[i].data1)) return false;
                        if(True(e.TagTbl[i].data2) && !WriteHtmlAttrib(html,"content",e.TagTbl[i].data2)) return false;
                }
                else if(type==5) { // div tag
                        // A type 5 entry with empty data1 still produces an empty <meta/>, just
                        // without attributes.
                        if(True(e.TagTbl[i].data1)&& e.TagTbl[i].data1.Length>0) {
                                str=e.TagTbl[i].id.ToString();
                                if(!WriteHtmlAttrib(html,"UserTagId",str)) return false;
                                if(!WriteHtmlAttrib(html,"UserTagData",e.TagTbl[i].data1)) return false;
                        }
                }
                if(!CloseHtmlTag2(html,true,true)) return false; //  empty and flush
        }
        return true;

 }
 /// <summary>
 /// Writes a frameset element, its frame children and, recursively, nested framesets, then the
 /// closing tag. A child that has its own Htn object may also be saved to that object's file.
 /// </summary>
 internal bool WriteHtmlFrameSet(ClsHtmlOut html, ClsFrame FrameSet) {
        string cols="";
        string attPtr;
        int k,j;
        ClsFrame child;
        string pStr;
        Htn htn;
        StrTerField field=new StrTerField();
        // An empty frameset writes nothing and counts as success.
        if(FrameSet.TotalFrames==0) return true;

        // Builds the comma-separated size list. For example, children of 30 percent, relative size
        // 1 and fixed 200 give "30%, *, 200".
        for(k=0;k<FrameSet.TotalFrames;k++){
                if(k>0)
                        cols+=", ";
                child=FrameSet.child[k];
                j=cols.Length;
                if(True(child.flags & FrameFlags.COLBYPERCENT)){
                        cols+=(child.size).ToString();
                        cols+='%';
                }
                else if(True(child.flags & FrameFlags.COLBYREL)) {
                        // A relative size of 1 or less is written as a bare "*", and larger values
                        // as "2*", "3*" and so on.
                        if(child.size>1)
                                cols+=child.size.ToString();
                        cols+='*';
                }
                else {
                        cols+=child.size.ToString();
                }
        }
        if(!OpenHtmlTag(html,"frameset")) return false;
        // The same size list goes to rows for HORZ framesets and to cols for VERT framesets. If
        // neither flag is set, no size attribute is written.
        if(True(FrameSet.flags & FrameFlags.HORZ) && !WriteHtmlAttrib(html,"rows",cols)) return false;
        if(True(FrameSet.flags & FrameFlags.VERT) && !WriteHtmlAttrib(html,"cols",cols)) return false;
        attPtr=True(FrameSet.flags & FrameFlags.FrameBorder)? "yes":"no";
        if(!WriteHtmlAttrib(html,"frameborder",attPtr)) return false;
        if(!CloseHtmlTag(html,true)) return false;

        // A second pass writes the children in the same order as the size list, so each size lines
        // up with its frame.
        for(k=0;k<FrameSet.TotalFrames;k++){
                child=FrameSet.child[k];
                // The nested call's return value is not checked, so a failure inside a
                // sub-frameset does not stop this loop.
                if(child.IsFrameSet)
                        WriteHtmlFrameSet(html,child); // sub-frame set
                else {
                        if(!OpenHtmlTag(html,"frame")) return false;
                        // name, src, target and noresize are each written only when present or
                        // set.
                        if(True(child.name) &&
                           !WriteHtmlAttrib(html,"name",child.name)) return false;
                        if(True(child.src) &&
                           !WriteHtmlAttrib(html,"src",child.src)) return false;
                         if(True(child.target) &&
                           child.target.Length>0 &&
                           !WriteHtmlAttrib(html,"target",child.target)) return false;
                        if(True(child.flags & FrameFlags.NoResize) &&
                           !WriteHtmlAttrib(html,"noresize","1")) return false;
                         if(!CloseHtmlTag(html,true)) return false;

                        // write down the child now if its not an item to be written to file
                        if(child.htn!=null) {
                                htn=child.htn;
                                // The child's own document is written to its FileName only when it
                                // holds nested frames or its text was modified. Otherwise the
                                // existing file is left untouched.
                                if(htn.frame.TotalFrames>0 ||
                                   (htn.tern.GetTerFields(ref field) && field.modified)
                                ){
// save it if its the child is a frame set (sub-frame) or edited text
                                htn.HtsWrite(0,htn.FileName,out pStr,false);
                                }
                        }
                }
        }
        // The closing tag is flushed so the next output starts on a new line.
        WriteHtmlTag(html,"frameset",false,true); // </FRAMESET>
        return true;
 }
 /// <summary>
 /// Switches heading levels between paragraphs. It is called with begin false to close the previous
 /// hN and with begin true to open the current one, and level 0 means no heading.
 /// </summary>
 internal bool WriteHtmlHdr(ClsHtmlOut html, int PrevHdrLevel,
        int CurHdrLevel, int ParaFlags, bool begin) {
        // Identical levels need no tags, so a run of same-level paragraphs stays in one heading
        // element.
        if(PrevHdrLevel==CurHdrLevel) return true;
        string hstr;

        if(PrevHdrLevel>0 && !begin){ // end tag
                hstr="h" + PrevHdrLevel.ToString();
                WriteHtmlTag(html,hstr,false,true); // false==end tag, true=flush record
        }
        if(CurHdrLevel>0 && begin){ // start tag
                if(!FlushHtmlLine(html)) return false;
                hstr="h" + CurHdrLevel.ToString();
                // ParaFlags bits 1, 2 and 2048 map to center, right and justify alignment. When
                // none is set, a plain <hN> is written.
                if(True(ParaFlags &(1 | 2 | 2048))){
                        if(!OpenHtmlTag(html,hstr)) return false;
                        if(True(ParaFlags & 1) &&
                           !WriteHtmlAttrib(html,"align","center")) return false;
                        if(True(ParaFlags & 2) &&
                           !WriteHtmlAttrib(html,"align","right")) return false;
                        if(True(ParaFlags & 2048) &&
                           !WriteHtmlAttrib(html,"align","justify")) return false;
                        // The opening tag is not flushed, so the heading text follows it on the
                        // same output line.
                        if(!CloseHtmlTag(html,false)) return false; // false means dont flush
                }
                else WriteHtmlTag(html,hstr,true,false);
        }
        return true;
 }
 /// <summary>
 /// Appends " name" or " name=value" to the tag being opened. A null value writes a bare attribute
 /// name. Returns false on the first failed write.
 /// </summary>
 internal bool WriteHtmlAttrib(ClsHtmlOut html, string str1, string str2) {
        int k,len;
        string pStr;
        char quote='"',alt_quote='\'';

        if(!WriteHtmlText(html," ")) return false;
        if(!WriteHtmlText(html,str1)) return false; // html attrib
        if(str2==null) return true; // simple attrib

        if(!WriteHtmlText(html,"=")) return false; // html attrib
        len=str2.Length;
        // Double quotes enclose the value by default.
        char enclose_quote=quote;
        // The value is enclosed in single quotes if it contains a double quote. When attribute
        // characters are translated, the double quote becomes &quot;, so double quotes are always
        // kept.
        if(!html.XlateAttribChar){
                for(k=0;k<len;k++){
                        if(str2[k]==quote){
                                enclose_quote=alt_quote;
                                break;
                        }
                }
        }

        for(k=0;k<len;k++){
                if(str2[k]<'0' || str2[k]>'9') {
                        break; // some char is no a number
                }
        }

        k=0;
        // object params be encosed in ".
        html.WritingTag=true;

        // When XlateAttribChar is set, the value goes through entity translation, so characters
        // such as '<' and '&' are escaped.
        bool att_char=html.XlateAttribChar;

        if(k==len && len>0) { // ">" - enclose in quote for form elements. No Good.
                if(!WriteHtmlText2(html,str2,att_char)) return false;
        }
        else{
                // The chosen quote character is written on both sides of the value.
                pStr=new string(enclose_quote,1);
                if(!WriteHtmlText(html,pStr)) return false; // "
                if(!WriteHtmlText2(html,str2,att_char)) return false; // +str+
                if(!WriteHtmlText(html,pStr)) return false; // "
        }
        // WritingTag stays true because the tag is still open. CloseHtmlTag2 clears it.
        html.WritingTag=true;
        return true;
 }
 /// <summary>
 /// Writes a complete &lt;tag&gt; or &lt;/tag&gt;. The font element nesting depth is tracked in
 /// EleLevel[1].
 /// </summary>
 internal bool WriteHtmlTag(ClsHtmlOut html, string tag, bool begin, bool flush) {
        bool res=true;
        int itag=-1;
        // The match ignores case, so "FONT" and "font" are counted alike.
        if(string.Compare(tag,"font",true)==0) itag=1;
        if(itag>=0) {
                if(begin) html.EleLevel[itag]++;else html.EleLevel[itag]--;
        }
        string otag="<";
        if(!begin) otag+="/";
        otag+=tag;
        otag+=">";
        // Only opening tags may first flush a line already longer than 130 characters. A closing
        // tag stays next to the content it closes.
        if(begin) FlushLongLine(html);
        html.WritingTag=true;
        res=WriteHtmlText(html,otag);
        html.WritingTag=false;
        // Flushing inside preformatted text would add line breaks that the browser displays, so it
        // is skipped there.
        if(flush) if(!html.InPreformat)FlushHtmlLine(html);
        return res;
 }
 /// <summary>
 /// Writes "&lt;tag" and leaves WritingTag set so no line break falls inside the tag. It must be
 /// followed by WriteHtmlAttrib calls and then CloseHtmlTag or CloseHtmlTag2.
 /// </summary>
 internal bool OpenHtmlTag(ClsHtmlOut html, string tag) {
        bool res=true;
        int itag=-1;
        if(string.Compare(tag,"font",true)==0) itag=1;
        // Only opening a font element increments the counter. The matching decrement happens when
        // WriteHtmlTag writes </font>.
        if(itag>=0)html.EleLevel[itag]++;

        string otag="<";
        otag+=tag;
        FlushLongLine(html);

        html.WritingTag=true;
        res=WriteHtmlText(html,otag);
        return res;
 }
 internal bool CloseHtmlTag(ClsHtmlOut html, bool flush) {
        return CloseHtmlTag2(html,flush,false);
 }
 /// <summary>
 /// Ends an open tag with "&gt;" or, for an empty element, "/&gt;". It clears WritingTag and
 /// optionally flushes the line.
 /// </summary>
 internal bool CloseHtmlTag2(ClsHtmlOut html, bool flush, bool EmptyTag) {
        bool res=true;
        string otag="";
        if(EmptyTag) otag="/";
        otag+=">";

        html.WritingTag=true;
        res=WriteHtmlText(html,otag);
        html.WritingTag=false;
        if(flush) if(!html.InPreformat) FlushHtmlLine(html);
        return res;
 }
 /// <summary>
 /// Writes tag content without the OnlyQuoted cut-off.
 /// </summary>
 internal bool WriteHtmlTagContent(ClsHtmlOut html, string text,
        bool enclose) {
        return WriteHtmlTagContent(html,text,enclose,false);
 }
 /// <summary>
 /// Copies text into a tag, escaping only the parts inside double quotes and passing entity-like
 /// "&amp;...;" sequences through. With enclose, the text's own quotes are dropped and the whole
 /// text is quoted and escaped. With OnlyQuoted, output stops at the end of the first quoted run.
 /// </summary>
 internal bool WriteHtmlTagContent(ClsHtmlOut html, string text,
        bool enclose, bool OnlyQuoted
 ) {
        int k,len;
        char cch;
        bool start_quote=false;
        bool strip;
        bool in_quote=false;

        len=text.Length;
        if(len==0) return true;
        // NoXlateSpace stops PutHtmlXlateChar from turning spaces into &nbsp; while this content
        // is written. It is reset at the end, but not on the early failure returns.
        html.NoXlateSpace=true;
        if(enclose) {
                PutHtmlChar(html,'"');
                start_quote=true;
        }
        // start_quote flips on each double quote, marking characters that are escaped. With
        // enclose it starts true and stays true, because quotes are skipped before the flip.
        for(k=0;k<len;k++) {
                cch=text[k];
                // Stops at the closing quote of the first quoted run. For example, a "b" c with
                // OnlyQuoted and no enclose writes a "b" and drops the rest.
                if(in_quote && cch=='"' && OnlyQuoted){
                        if(!enclose && start_quote) {
                                PutHtmlChar(html,cch);
                                start_quote=false;
                        }
                        break; // no more
                }
                if(cch=='"') in_quote=!in_quote;
                if(cch=='"' && enclose) {
                        continue; // just skip it
                }

                // Characters outside quotes are copied as-is, and so are the quote characters
                // themselves.
                strip=start_quote && !(cch=='"');
                if(strip && cch=='&'){
                // When a '&' has a ';' 3 to 6 characters later, it is treated as an existing
                // entity and copied unescaped. For example, in "&amp;" the ';' is at k+4.
                if(k+3<len && text[k+3]==';') strip=false;
                else if(k+4<len && text[k+4]==';') strip=false;
                else if(k+5<len && text[k+5]==';') strip=false;
                else if(k+6<len && text[k+6]==';') strip=false;
                }

                // Characters inside quotes go through entity translation, so '<' becomes &lt;.
                if(strip) {
                        if(!PutHtmlXlateChar(html,cch,'\0','\0',0,0,0)) return false;
                }
                if(!strip) {
                        if(!PutHtmlChar(html,cch)) return false;
                }
                if(cch=='"') start_quote=!start_quote;
        }
        // The closing quote of an enclosed value is written even though the text's own quotes were
        // skipped.
        if(enclose) PutHtmlChar(html,'"');
        html.NoXlateSpace=false;
        return true;
 }
 internal bool WriteHtmlText(ClsHtmlOut html, string text) {
        return WriteHtmlText2(html,text,false);
 }
 /// <summary>
 /// Writes each character either through entity translation (xlate true) or raw into the line
 /// buffer. Empty text writes nothing and succeeds.
 /// </summary>
 internal bool WriteHtmlText2(ClsHtmlOut html, string text, bool xlate) {
        int k,len;
        char cch;

        len=text.Length;
        if(len==0) return true;


        for(k=0;k<len;k++) {
                cch=text[k];
                if(xlate)if(!PutHtmlXlateChar(html,cch,'\0','\0',0,0,0)) return false;
                if(!xlate)if(!PutHtmlChar(html,cch)) return false;
        }
        return true;
 }
 /// <summary>
 /// Converts one document character into HTML output: an entity, a non-breaking space, a numeric
 /// reference, a tab placeholder or the raw character. NextChar decides whether a space is kept;
 /// LineNo and col are used only for tabs. Returns false when a write fails.
 /// </summary>
 internal bool PutHtmlXlateChar(ClsHtmlOut html, char CurChar, char PrevChar,
        char NextChar, int CurCharSet, int LineNo, int col

 ){
        // CheckFlush lets the first character written for this input break the line once the
        // buffer passes 250 characters, even without a trailing space. PutHtmlChar clears it after
        // one character.
        html.CheckFlush=true;
        // Control code U+0006 is written as the soft hyphen U+00AD.
        if(CurChar=='\u0006')
                CurChar='\u00AD';

        // Markup-significant characters always become entities. The apostrophe and degree sign are
        // escaped only under the listed flags.
        if(CurChar=='<')
                return WriteHtmlText(html,"&lt;");
        else if(CurChar=='>')
                return WriteHtmlText(html,"&gt;");
        else if(CurChar=='&')
                return WriteHtmlText(html,"&amp;");
        else if(CurChar=='"')
                return WriteHtmlText(html,"&quot;");
        else if(CurChar=='\u0017')
                return WriteHtmlText(html,"&#8209;");
       else if(CurChar=='\'' && True(e.HtsFlags2 & 256))
               return WriteHtmlText(html,"&#39;");
       else if(CurChar=='\u00B0' && False(e.HtsFlags & 33554432))
               return WriteHtmlText(html,"&deg;");

       // A space becomes a non-breaking space when followed by a space or tab, or when it would
       // start an empty paragraph, because browsers would collapse it. Char U+000E always does.
       // NoXlateSpace keeps plain spaces, and XlateAttribChar overrides only the empty-paragraph
       // case.
       bool xlate_space=CurChar!='\u000E' && (CurChar!=' ' || NextChar!=' ' && NextChar!='\t' || html.NoXlateSpace);
       if(xlate_space)
               xlate_space=!(CurChar==' ' && html.ParaIsEmpty && !html.NoXlateSpace) || html.XlateAttribChar;
       if(!xlate_space) {
                        // NoCrLfOnFlush is forced while the entity is written, so a flush in the
                        // middle adds no CRLF that would become visible whitespace. The previous
                        // value is restored afterwards.
                        bool save=html.NoCrLfOnFlush;
                        bool rc;
                        html.NoCrLfOnFlush=true;
                        if(True(e.HtsFlags & 33554432))
                                rc=WriteHtmlText(html,"&#160;");
                        else
                          rc=WriteHtmlText(html,"&nbsp;"); // including space in the middle will cause line break
                          html.NoCrLfOnFlush=save;
                        return rc;
       }
       // For characters at or above 128, the code first marks some as directly writable under
       // HtsFlags bit 33554432, remaps private-use symbol codes, then picks a named entity, the
       // raw character or a numeric reference.
       if(CurChar>=128) { // symbol set characters
               bool html5_vis=false;
               string pStr2="";
               UInt16 w=(UInt16)CurChar;

               if(True(e.HtsFlags & 33554432)) {
                       if(w==147 || w==148 || w==145 || w==146 || w==150 || w==151 || w==133 ||
                          w>=160 && w<=255)html5_vis=true;
               }

               // Unless TerFlags8 bit 134217728 is set, symbol-font codes in the F000 to F0FF
               // range drop the F000 offset. For example, 0xF041 becomes 0x41 and 0xF0B7 becomes
               // 183. A few codes are mapped individually.
               if(False(html.TerFlags8 & 134217728)) {
                           if(w==0xF0A7) w=167;
                           else if(w==0xF0D8) w=216;
                           else if(w==0xF076) w=118;
                           else if(w==0xF0B7) w=183;
                           else if(w==9679) w=183;
                           else if(w==0xF0FC) w=252;
                           else if(w==0xF071) w=113;
                           else if(w>0xF000 && w<0xF0FF)w-=0xF000;
               }
               // The named-entity table hc.SpcVal/hc.SpcWord is searched only when neither the
               // 1073741824 flag nor the directly-writable marker applies, and remapping was not
               // turned off.
               if(!(True(e.HtsFlags & 1073741824) || html5_vis)&& False(html.TerFlags8 & 134217728))
                {
                        if(!html5_vis) { // html 4
                                int k;
                                for(k=0;k<hc.TotalSpcWords;k++)
                                        if(hc.SpcVal[k]==w) break;
                                if(k<hc.TotalSpcWords)
                                        pStr2="&" + hc.SpcWord[k] + ";";
                        }
                }
                // Under TerFlags8 bit 131072, a middle dot in character set 2 is written as
                // &bull;.
                if(CurChar=='\u00B7' &&  CurCharSet==2 && True(html.TerFlags8 & 131072))
                        pStr2="&bull;";
                else if(pStr2.Length==0 && True(e.HtsFlags & 1073741824) && w>=128 && w<=255) {// true unicode
                        pStr2=new string((char)w,1);
                }
                // Fallback: the raw character when TerFlags8 bit 134217728 is set, otherwise a
                // numeric reference of the possibly remapped code. For example, 0xF076 with no
                // entity gives &#118;.
                if(pStr2.Length==0 && (html5_vis || CurChar>=128)) {
                        if(True(html.TerFlags8 & 134217728))
                                        pStr2=new string(CurChar,1);
                       else pStr2="&#"+(w).ToString()+";";
                }
                if(pStr2.Length>0) {
                               bool save=html.NoCrLfOnFlush;
                               bool rc;
                               html.NoCrLfOnFlush=true;
                               rc=WriteHtmlText(html,pStr2);
                               html.NoCrLfOnFlush=save;
                               return rc;
                }
        }
       // A tab either becomes an inline-block span as wide as the tab, or, when HtsFlags3 bit 16
       // is set, a run of non-breaking spaces.
       if(CurChar=='\t') {
                if(False(e.HtsFlags3 & 16)) {
                        // The width comes back in twips. Dividing by 20 gives points, so 720 twips
                        // gives a 36pt span.
                        int width=tern.TerTabWidth(LineNo,col);
                        // use placeholder inbetween tab stops
                       float points=(width)*72f/1440f;
                       // The span holds one &#160; at 1pt font size, so its width comes from the
                       // style rather than from the text.
                       OpenHtmlTag(html,"span"); //<span>
                       string pStr2="display:inline-block; font-size:1pt; width:"+
                                        string.Format("{0}pt;",FloatToStr(points));
                        WriteHtmlAttrib(html,"style",pStr2);
                        CloseHtmlTag(html,false); // no flush

                        WriteHtmlText(html,"&#160;");
                        WriteHtmlTag(html,"span",false,false);
                }
                else {
                        int k,count;
                        bool save;
                        // TerTab2Spaces gives the number of spaces that fill this tab. With a
                        // count of 0, nothing is written.
                        count=tern.TerTab2Spaces(LineNo,col);
                        // write spaces
                        save=html.NoCrLfOnFlush;
                        html.NoCrLfOnFlush=true;
                        for(k=0;k<count;k++) {
                                if(True(e.HtsFlags & 33554432))
                                        WriteHtmlText(html,"&#160;");
                                else
                                        WriteHtmlText(html,"&nbsp;"); // including space in the middle will cause line break
                        }
                        html.NoCrLfOnFlush=save;
                }
               // The tab is fully handled, so the raw tab character is never written.
               return true; // no additional char
       }

        // Plain characters go straight to the buffer without the forced-break check.
        html.CheckFlush=false;
        return PutHtmlChar(html,CurChar);
 }

 /// <summary>
 /// Appends one raw character to the line buffer. It breaks the line first when this is allowed and
 /// the line is long, and grows the buffer when it is nearly full.
 /// </summary>
 internal bool PutHtmlChar(ClsHtmlOut html, char CurChar) {

        // Control codes U+001C and U+0005 are dropped from the output.
        if(CurChar=='\u001C')
                return true;
        if(CurChar=='\u0005') return true; // control char - ignore


        // Outside tags and preformatted text, a line over 100 characters breaks after a trailing
        // space, or unconditionally past 250 when CheckFlush is set. TextLen is at least 100 here,
        // so reading text[TextLen-1] stays in range.
        if(!html.InPreformat){
// break only at the first space even if there more these are escape sequences
                if(!html.WritingTag && html.TextLen+1>100 &&(html.text[html.TextLen-1]==' ' ||
                                html.CheckFlush && html.TextLen>250)
                )
                        if(!FlushHtmlLine(html)) return false;
                // Backslashes and ampersands get earlier break points (290 and 280), so the escape
                // they start is not split by the hard 300 limit below.
                if(CurChar=='\\' && html.TextLen+1>290)
                        if(!FlushHtmlLine(html)) return false;
                if(CurChar=='&' && html.TextLen+1>280)
                        if(!FlushHtmlLine(html)) return false;
        }
        // Past 300 characters the line is flushed even inside tags or preformatted text. CRLF is
        // suppressed so no whitespace is added to the content.
        if(html.TextLen+1>300) { //character escape may take more space that current buffer overflow
                bool zero=html.NoCrLfOnFlush;
                html.NoCrLfOnFlush=true;
                if(!FlushHtmlLine(html)) return false;
                html.NoCrLfOnFlush=zero;
        }
        // Keeps at least 10 free slots, which also cover the CRLF that FlushHtmlLine appends. For
        // example, TextLen 95 with MaxTextLen 100 grows the capacity to 195.
        if(html.TextLen+10>html.MaxTextLen) {
                html.MaxTextLen=html.TextLen+100; // dynamic output html char buffer
                if(html.text==null)
                        html.text=new char[html.MaxTextLen+1];
                else html.text=(char[])ReAlloc(html.text,html.MaxTextLen);
        }
        // Clearing CheckFlush means only the first character of an entity can trigger the
        // 250-character break.
        html.text[html.TextLen]=CurChar;
        html.TextLen++;
        html.CheckFlush=false;

        return true;
 }
 /// <summary>
 /// Breaks a line longer than 130 characters before a new tag is opened, but not inside a tag or
 /// preformatted text.
 /// </summary>
 internal bool FlushLongLine(ClsHtmlOut html) {
        if(!html.InPreformat){
                if(!html.WritingTag && html.TextLen>130)
                        if(!FlushHtmlLine(html)) return false;
        }
        return true;
 }
 /// <summary>
 /// Moves the buffered line to the output file or to the in-memory buffer and empties the line
 /// buffer. An empty line writes nothing. File write errors are reported through PrintError.
 /// </summary>
 internal bool FlushHtmlLine(ClsHtmlOut html) {
        string s;
        int k;
        // Indentation depends on the previous flush. When that flush added no CRLF, this text
        // continues the same physical line and must not be indented.
        bool noindent=!html.NoIndent;

        if(html.TextLen==0) return true;
        html.NoIndent=false;
        // No CRLF is added while a tag is open, in preformatted text, when NoCrLfOnFlush is set or
        // under the listed HtsFlags2 bits. That flush marks the next line as unindented.
        if(html.NoCrLfOnFlush || html.WritingTag || html.InPreformat || True(e.HtsFlags2 & 16448))
                html.NoIndent=true;
        else{
                // The slack kept by PutHtmlChar guarantees room for these two characters.
                html.text[html.TextLen]='\r'; html.TextLen++;
                html.text[html.TextLen]='\n'; html.TextLen++;
        }

        s="";
        // Indentation is four spaces per IndentLevel. For example, level 2 writes 8 spaces.
        if(noindent && html.IndentLevel>0) { // pretty print
                for(k=0;k<(html.IndentLevel*4);k++)
                        s += ' '; // indent spaces
        }
        if(html.oFile!=null) {
                try {
                        html.oFile.Write(s);
                        html.oFile.Write(html.text,0,html.TextLen);
                }
                catch(Exception) {return PrintError("Write Error (FlushHtmlLine)",5);}
        }
        else{
                int len=s.Length;
                // The memory buffer grows by a quarter, or to the exact size needed if that is
                // larger. For example, BufLen 400, BufIndex 390, TextLen 20 and indent 8 need 418,
                // so BufLen becomes 500.
                if(html.BufIndex+html.TextLen+len>html.BufLen) {
                        html.BufLen=html.BufLen+html.BufLen/4;
                        if(html.BufLen<html.BufIndex+html.TextLen+len) html.BufLen=html.BufIndex+html.TextLen+len; // very out sized the buffer
                        html.buf=(char[])ReAlloc(html.buf,html.BufLen);
                }
                for(k=0;k<len;k++,html.BufIndex++)
                        html.buf[html.BufIndex]=s[k];
                for(k=0;k<html.TextLen;k++,html.BufIndex++)
                        html.buf[html.BufIndex]=html.text[k];
        }

        // Resetting TextLen empties the line buffer for the next line.
        html.TextLen=0;
        return true;
 }
 ///////// no html stuff
 internal int GetFileName(bool open, ref string file, string DefExt,
        string filter) {
        // Shows an open or save dialog and returns the chosen 1-based filter index, with the path
        // stored in file. Returns 0 when the user cancels.
        int repLen=0;
        MSG msg;
        int len=filter.Length;
        // A trailing '|' is removed from the filter string before the dialog uses it.
        if(len>0 && filter[len-1]=='|') filter=filter.Substring(0,len-1); // more elements? too bad !

        if(open) {
                OpenFileDialog ofd=new OpenFileDialog();
                ofd.DefaultExt=DefExt;
                ofd.FileName=file;
                ofd.Filter=filter;
                // Filter index 1 selects the first filter when a filter exists, and 0 is used when
                // there is none.
                ofd.FilterIndex=filter.Length>0?1:0;
                ofd.RestoreDirectory=true;
                ofd.ShowHelp =true;
                if(ofd.ShowDialog()==DialogResult.OK)
                {
                        file=ofd.FileName;
                        repLen=ofd.FilterIndex;
                }
        }
        else { // save
                SaveFileDialog sfd=new SaveFileDialog();
                sfd.DefaultExt=DefExt;
                sfd.FileName=file;
                sfd.Filter=filter;
                sfd.FilterIndex=filter.Length>0?1:0;
                sfd.RestoreDirectory=true;
                sfd.ShowHelp =true;
                if(sfd.ShowDialog()==DialogResult.OK)
                {
                        file=sfd.FileName;
                        repLen=sfd.FilterIndex;
                }
        }
        // Focus goes back to the editor after the dialog closes.
        tern.Focus();
        // The loop body is empty: it keeps calling PeekMessage until it returns false, draining
        // queued messages in that range so none reaches the editor after the dialog.
        if(tern.UseWindow)
        do { // clear up any mouse messages
        } while(PeekMessage(out msg,tern.Handle,0x200,0x20A,3));

 return repLen;
 }

 /// <summary>
 /// Writes comment-marker tags when the character format changes. Stories present in the previous
 /// format but not the current one are ended, then stories new to the current format are begun.
 /// Returns CurFmt so the caller can pass it back as PrevFmt next time.
 /// </summary>
 internal int  WriteStory(ClsHtmlOut html, int CurFmt, int PrevFmt) {
        int MAX_STORIES=500;
        int[] Stories=new int[MAX_STORIES];
        int k;
        int total=0;
        // Equal formats, or formats with the same story set, need no markers.
        if(CurFmt==PrevFmt) return CurFmt;
        if(tern.TerIsSameStoryFont(CurFmt,PrevFmt)) return CurFmt; // use the same story

        //compare the two bitmaps ignoring matching areas
        total=tern.TerGetAddlStories(PrevFmt,CurFmt,Stories,MAX_STORIES);
        // End markers are written before begin markers, so a story that ends closes before a new
        // one opens at the same point. Up to 500 ids are handled per call.
        if(total>0) { // end story bitmaps
                for(k=0;k<total;k++)
                        WriteOneStory(html,Stories[k],false);
        }
        total=tern.TerGetAddlStories(CurFmt,PrevFmt,Stories,MAX_STORIES);
        if(total>0) { // begin story bitmaps
                for(k=0;k<total;k++)
                        WriteOneStory(html,Stories[k],true);
        }
        return CurFmt;
 }
 /// <summary>
 /// Writes a &lt;?CommentStart ... ?&gt; or &lt;?CommentEnd ... ?&gt; marker with user, id and,
 /// when known, datetime attributes. Only a start marker carries the comment text. Write results
 /// are not checked after the tag is opened.
 /// </summary>
 internal bool WriteOneStory(ClsHtmlOut html, int id, bool begin) {
        string pComments,pUserName,pDate,pID;
        // XlateAttribChar is saved, forced on so the values are escaped, and restored after the
        // attributes are written.
        bool xlate=html.XlateAttribChar;
        if(!OpenHtmlTag(html,begin?"?CommentStart":"?CommentEnd")) return false;

        pComments=tern.TerGetStoryParam(id,3);
        pUserName=tern.TerGetStoryParam(id,1);
        pDate=tern.TerGetStoryParam(id,4);
        pID=tern.TerGetStoryParam(id,5);

        html.XlateAttribChar=true;
        WriteHtmlAttrib(html,"user",pUserName);
        WriteHtmlAttrib(html,"id",pID);
        // A null or empty date, or one containing "19800000", writes no datetime attribute.
        if(pDate!=null && pDate!="" && pDate.IndexOf("19800000")<0)
                WriteHtmlAttrib(html,"datetime",pDate);
        if(begin) WriteHtmlAttrib(html,"comment",pComments);
        html.XlateAttribChar=xlate;

        // The " ?" written before the closing ">" matches the "<?" that opened the marker.
        WriteHtmlText(html," ?");
        CloseHtmlTag(html,true);
        return true;
 }
 /// <summary>
 /// Reports whether a line belongs to a bulleted paragraph with a hanging indent. Negative line
 /// numbers and numbers past TotalLines return false.
 /// </summary>
 internal bool LineIsBullet(int line) {
        StrTerField field=new StrTerField();
        if(line<0) return false;
        tern.GetTerFields(ref field);
        if(line>=field.TotalLines) return false; // invalied line number
        // A failed lookup of the line's paragraph data also returns false.
        if(!tern.GetTerFieldsAlt(ref field,line)) return false;
        // Both the PF_BULLET flag and a negative first-line indent are needed, so a bullet flag
        // without a hanging indent counts as not bulleted.
        if(True(field.ParaFlags & PF_BULLET) && field.ParaFirstIndent<0) return true;
        return false;
 }


}
}
