using System;
using System.Windows.Forms;
using tc = CalvoTia.TE.tc;
using hc = CalvoTia.HT.hc;

namespace CalvoTia.HT
{
	internal partial class COut: COp
    {
        // Closes any open font style tags and the flow <span>
        internal bool CloseFontStyles2(hc.ClsHtmlOut html, bool InLinkText, bool CloseFlowSpanTag)
        {
            // Closing tags are written in a fixed order, innermost first: ins, del, sub, sup,
            // strike, u, i, b. Both the 0x08 and 0x00080000 bits map to "strike", so one can give
            // two closing tags.
            if (True(e.StyleTagOpen)) {        // close any open style tags
                if (True(e.StyleTagOpen & 0x40000000) && !WriteHtmlTag(html, "ins", false, false)) return false;
                if (True(e.StyleTagOpen & 0x20000000) && !WriteHtmlTag(html, "del", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00000020) && !WriteHtmlTag(html, "sub", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00000010) && !WriteHtmlTag(html, "sup", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00000008) && !WriteHtmlTag(html, "strike", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00080000) && !WriteHtmlTag(html, "strike", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00000001) && !WriteHtmlTag(html, "u", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00000004) && !WriteHtmlTag(html, "i", false, false)) return false;
                if (True(e.StyleTagOpen & 0X00000002) && !WriteHtmlTag(html, "b", false, false)) return false;
                e.StyleTagOpen = 0;
            }
            // When a span is open, the font flags and the flow span are not reset, because a
            // failed close returns early and only the final else branch clears them.
            if (e.SpanTagOpen && !WriteHtmlTag(html, "span", false, false)) return false;
            else if (e.FontTagOpen && !WriteHtmlTag(html, "font", false, false)) return false;
            else {
                e.FontTagOpen = e.SpanTagOpen = false;
                if (CloseFlowSpanTag) {
                    // The flow span is closed only when the caller asks, so a flow span can stay
                    // open across several style runs.
                    if (e.FlowSpanType != 0 && !WriteHtmlTag(html, "span", false, true)) return false;
                    e.FlowSpanType = 0;
                }
                return true;
            }
        }

        // Converts an inline or floating picture. Returns FALSE if error, TRUE if OK
        //   pict     (i) Id of the picture
        //   pField   (i) Structure with current paragraph info
        //   IsRuler  (o) Set to TRUE if picture is actually a background ruler
        internal bool WriteHtmlPict(hc.ClsHtmlOut html, int pict, tc.StrTerField pField, out bool IsRuler)
        {
            int i, IntAlign = 0, VertAlign = 0, PictFrameType = 0;
            int ZoomFactor;
            string LinkName = "", AltName;
            bool inputType = false;
            IsRuler = false;
            System.Drawing.Rectangle r = new System.Drawing.Rectangle();
            int LeftSide, RightSide;
            string tmpstr;
            string value;

            int FontId = tern.TerGetFontParam(pict, 9);
            if (FontId > 0) {
                // The pict is an OLE object, an inplace edit field, or a form input button
                // First find out the type
                int type = tern.TerGetFrameParam(FontId, (int)tc.Frame.FrameType);
                // Frames with bit 0x80 produce no output at all.
                if (True(type & 0x00000080))
                    return true;
                // 9999 is excluded before the bit test, so that value never counts as a ruler.
                if (type != 9999 && True(type & 0x00000100)) {
                    IsRuler = true;
                    return WriteHtmlRuler(html, pField.ParaFlags, pField.ParaLeftIndent,
                                pField.ParaRightIndent, pField.ParaSpaceBetween,
                                pField.TerWinRect.Right - pField.TerWinRect.Left,
                                pField.pfmt, pField, FontId);
                }
                int FormCtlType = tern.TerGetFrameParam(FontId, (int)tc.Frame.FormCtlType);
                // Only form control type 75 goes on to be written as a picture; other framed
                // objects are skipped with success.
                if (FormCtlType != 75)      // not a form input button
                    return true;
            }

            // Get picture info
            tern.TerGetPictInfo(pict, ref IntAlign, ref r, ref VertAlign, ref PictFrameType);
            LeftSide = tern.TerGetPictFrame(pict);
            RightSide = tern.TerGetPictOffset(pict);
            // if the image was zoomed, apply proper scaling to get normalized width and height
            ZoomFactor = tern.TerSetZoom((int)tc.Zoom.GetScale);

            // Get the pictures alternate text
            AltName = "";
            // The alt text can come back null, so it is reset to an empty string before its Length
            // is read.
            tern.TerPictAltInfo(pict, true, ref AltName);
            if (AltName == null) AltName = "";

            // Frame types 2 and above become an input of type image, which never gets an image map
            // or the align attributes below.
            if (PictFrameType >= 2) {
                // If frametype is 2 or 3 then picture is an input button
                inputType = true;
                // and we need to start an input tag
                if (!OpenHtmlTag(html, "input"))
                    return false;
                if (!WriteHtmlAttrib(html, "type", "image"))
                    return false;
            } else {
                tmpstr = "";
                // Picture not an inputType, so get the picture's mapid
                int nArea = 0;
                int mapid = tern.TerGetPictMapId(pict);
                if (mapid > 0) {
                    // the picture is an image map
                    // Flush any pending HTML so that the map follows the previous output
                    FlushHtmlLine(html);
                    // Get the maps name, and the number of areas for this map
                    if (!tern.TerGetImageMapInfo(mapid, ref tmpstr, ref nArea))
                        return false;
                    // Write the start of the map tag including the name
                    if (!OpenHtmlTag(html, "map"))
                        return false;
                    if (!WriteHtmlAttrib(html, "name", tmpstr))
                        return false;
                    if (!CloseHtmlTag(html, true))
                        return false;
                    // Area tags are indented one level inside the map and the level is put back
                    // before the closing map tag.
                    html.IndentLevel++;
                    int n;
                    int rectR = 0, rectL = 0, rectB = 0, rectT = 0;
                    string areaMap = "", areaUrl = "", areaTarget = "";
                    // Write the area tags for this map
                    for (n = 0; n < nArea; n++) {
                        // A failed area lookup ends the list quietly, keeping the areas already
                        // written, unlike a failed tag write, which aborts.
                        if (!tern.TerGetImageMapRectInfo(mapid, n, ref areaMap, ref areaUrl, ref areaTarget, ref rectL, ref rectT, ref rectR, ref rectB))
                            break;

                        if (!OpenHtmlTag(html, "area"))
                            return false;

                        if (!WriteHtmlAttrib(html, "alt", areaMap)) return false;

                        if (areaUrl.Length > 0 && !WriteHtmlAttrib(html, "href", areaUrl))
                            return false;

                        if (areaTarget.Length > 0 && !WriteHtmlAttrib(html, "target", areaTarget))
                            return false;

                        // The coords value is left, top, right, bottom; for example 10, 20, 110,
                        // 70 gives "10, 20, 110, 70".
                        e.TempString = rectL.ToString() + ", ";
                        e.TempString += rectT.ToString() + ", ";
                        e.TempString += rectR.ToString() + ", ";
                        e.TempString += rectB.ToString();
                        if (!WriteHtmlAttrib(html, "coords", e.TempString)) return false;
                        if (!CloseHtmlTag(html, true))
                            return false;
                    }
                    html.IndentLevel--;
                    if (!WriteHtmlTag(html, "map", false, true))
                        return false;
                }
                // Start writing the HTML tag
                if (!OpenHtmlTag(html, "img")) return false;
                if (mapid > 0 && !WriteHtmlAttrib(html, "usemap", tmpstr))
                    return false;
            }
            // Get the full link name for this picture
            if (!tern.TerPictLinkName(pict, true, ref LinkName))
                return false;

            // An empty link, or flag 0x20000000, makes the picture be saved to its own file, whose
            // name then becomes the link.
            if (LinkName.Length == 0 || True(e.HtsFlags2 & 0x20000000)) {
                // Passing TRUE to TerPictLinkName returns the full filename
                // If an unlinked picture name we just ask for the name
                // that the picture was loaded with.
                string SaveFileName = LinkName;
                SetPictFileName(pict, "");
                if (!tern.TerPictLinkName(pict, true, ref LinkName))
                    return false;
                // This call writes into the local copy, so LinkName keeps the full name given by
                // the call above.
                tern.TerPictLinkName(pict, false, ref SaveFileName);
                // A bare file name with no slash, backslash or colon gets the source tag folder
                // put in front of it.
                if (e.SrcTagDir.Length > 0 && LinkName.IndexOf("\\") < 0 && LinkName.IndexOf("/") < 0 && LinkName.IndexOf(":") < 0)
                    LinkName = e.SrcTagDir + SlashStr(e.SrcTagDir) + LinkName;
            }
            // Flag 0x10000000 embeds the bytes as base64 instead of writing a src link.
            if (True(e.HtsFlags2 & 0x10000000)) {
                WriteHtmlImageData(html, pict, LinkName);
            } else {
                // Prefix a path with a drive letter with "file://"
                if (False(e.HtsFlags2 & 0x00080000) && LinkName.Length >= 2 && LinkName[1] == ':') LinkName = "file://" + LinkName;

                // Flag 0x04 keeps only the part after the last backslash or colon; when neither is
                // found, i ends at -1 and becomes 0, keeping the whole name.
                if (True(e.HtsFlags & 0x00000004)) {
                    // If requested, strip off all but last entry on image references
                    int j = LinkName.Length;
                    for (i = j - 1; i >= 0; i--) {
                        if (LinkName[i] == '\\' || LinkName[i] == ':') break;
                    }
                    i = i + 1;
                } else {
                    i = 0;
                }

                // Write the image file link name to the "src" HTML attribute
                LinkName = LinkName.Substring(i);
                // Fire optional event, passing back LinkName
                e.FireSavePicture(ref LinkName);
                // The name is written after the save event, so a handler can change the src value.
                if (!WriteHtmlAttrib(html, "src", LinkName)) return false;
            }
            // *** Write attributes for the picture
            // If not an input button, write normal attributes
            if (!inputType) {
                // WRITE image map flag
                if (PictFrameType == 1 && !WriteHtmlAttrib(html, "ismap", "1")) return false;
                // WRITE align
                if (LeftSide == (int)tc.PictFrame.Left && !WriteHtmlAttrib(html, "align", "left")) return false;
                if (LeftSide == (int)tc.PictFrame.Right && !WriteHtmlAttrib(html, "align", "right")) return false;
                if (LeftSide == (int)tc.PictFrame.Center && !WriteHtmlAttrib(html, "align", "left")) return false;

                // WRITE valign
                if ((VertAlign == (int)tc.PictVert.Middle || RightSide != 0) && !WriteHtmlAttrib(html, "align", "middle")) return false;
                else if (VertAlign == (int)tc.PictVert.Top && !WriteHtmlAttrib(html, "align", "top")) return false;
            }
            // WRITE width, height and border attributes
            if (!inputType || !True(e.HtsFlags & 0x01000000)) {

                // Width and height are scaled back to 100 percent zoom; for example a width of 300
                // at zoom 150 gives 300 * 100 / 150 = 200.
                value = MulDiv(r.Width, 100, ZoomFactor).ToString();
                if (!WriteHtmlAttrib(html, "width", value))
                    return false;

                value = MulDiv(r.Height, 100, ZoomFactor).ToString();
                if (!WriteHtmlAttrib(html, "height", value))
                    return false;

                // A border of 0 is written unless flag 0x00800000 is set.
                if (False(e.HtsFlags2 & 0x00800000) && !WriteHtmlAttrib(html, "border", "0"))
                    return false;
            }
            // Write the "usemap" attribute if this image was in a map
            for (i = 0; i < e.TotalTags; i++) {
                // Tag type 4 ties this picture id to a map name from the tag table.
                if (e.TagTbl[i].type == 4 && e.TagTbl[i].id == pict) {
                    break;
                }
            }
            if (i < e.TotalTags && !WriteHtmlAttrib(html, "usemap", e.TagTbl[i].data1))
                return false;

            // Now write the user tag name "alt", and close the image tag
            if (!WriteHtmlAttrib(html, "alt", (AltName.Length > 0) ? AltName : "graphic")) return false;
            if (!CloseHtmlTag2(html, false, true)) return false;
            return true;
        }

        // pict     Id of the picture
        internal bool WriteHtmlImageData(hc.ClsHtmlOut html, int pict, string name) {
            string fileType = "";
            int i, length;
            int nBytes = 0;
            byte[] binByte;
            char[] outChar = null;
            string tmpstr = "";

            name.ToUpper();
            length = name.Length;
            //find filetype which is extension name
            for (i = length - 1; i >= 0; i--) {
                if (name[i] == '.') break;
            }
            // The extension is taken only if the last dot comes after index 0 and no more than
            // four characters from the end; for example "a.jpeg" gives ".jpeg".
            if (i > 0 && (i + 4) >= length)
                fileType = name.Substring(i);

            //is it binary data ?
            if ((fileType.IndexOf("/") >= 0) || (fileType.IndexOf("(") >= 0) || (fileType.IndexOf(")") >= 0) || (fileType.IndexOf("|") >= 0)) return false;
            // Without an extension there is no image type for the data URI, so nothing is written.
            if (fileType.Length < 1)
                return false;  //no filetype, cannot veryfy valid image
            //get file content  
            binByte = tern.TerFileToMemBytes(name, ref nBytes);
            // write data to outfile
            outChar = EncodeBase64(html, binByte);
            // A null byte array gives no encoded output, and the picture is then written without a
            // src.
            if (outChar == null)
                return false;
            WriteHtmlText(html, " src=");
            PutHtmlChar(html, '"');
            WriteHtmlText(html, "data:image/");
            // The MIME subtype is the extension without its dot, so ".png" gives "data:image/png".
            WriteHtmlText(html, fileType.Substring(1));
            WriteHtmlText(html, ";base64,");
            int len = outChar.Length;
            //Tweak to flush lines of payload
            for (i = 0; i < len; i++) {
                // The data URI is broken into lines of 72 characters; tag writing and the no-CR/LF
                // flag are switched off only for the flush and then put back, so the caller's tag
                // state is kept.
                if ((i > 0) && (i % 72 == 0)){
                    bool tmpw = html.WritingTag;
                    bool tmpn = html.NoCrLfOnFlush;
                    html.WritingTag = false;
                    html.NoCrLfOnFlush = false;
                    FlushHtmlLine(html);
                    html.WritingTag = tmpw;
                    html.NoCrLfOnFlush = tmpn;
                }
                PutHtmlChar(html,outChar[i]);
            }
            PutHtmlChar(html, '"');
            PutHtmlChar(html, ' ');
            // When the picture has no link name, its file is taken to be temporary and is deleted
            // once it has been embedded.
            if (tern.TerPictLinkName(pict, true, ref tmpstr)) {
                if (tmpstr == null || tmpstr.Length == 0)
                    System.IO.File.Delete(name);
            }
            return true;
        }

        internal Char[] EncodeBase64(hc.ClsHtmlOut html, byte[] InBytes){
            // A null input returns null, which callers treat as a failure.
            if (InBytes == null) return null;
            String s = System.Convert.ToBase64String(InBytes);
            return s.ToCharArray();
        }

        // Converts an input field
        internal int ConvertInputField(hc.ClsHtmlOut html, int line, int col, int CurFmt)
        {
            string ctlstr = "";
            string tempstr = "";
            int length, n;
            // Each function that writes an input returns col, unchanged, on a failed write, so the
            // caller does not skip any text.
            int FontId = tern.TerGetFontParam(CurFmt, (int)tc.FontParam.Field);
            int size = 0, MaxLength = 0, StartIndex = 0, EndIndex = 0, start_n = 0;
            bool Selection = false;
            tern.TerGetInputFieldInfo(FontId, ref ctlstr, ref size, ref Selection);

            // First create the tag
            if (!OpenHtmlTag(html, "input")) return col;

            // Write the name attrib, ignoring the embedded "FORMTEXT" stuff
            ctlstr = ctlstr.Trim();
            // A trailing " FORMTEXT" is dropped; for example "Name FORMTEXT" gives the name
            // "Name".
            if (ctlstr.EndsWith(" FORMTEXT")) {
                length = ctlstr.Length - " FORMTEXT".Length;
                ctlstr = ctlstr.Substring(0, length);
            }

            if (ctlstr.Length > 0 && !WriteHtmlAttrib(html, "name", ctlstr))
                return col;
            // Write the "text" type
            if (!WriteHtmlAttrib(html, "type", "text"))
                return col;

            // Write the maxsize if available
            tern.TerGetTextFieldInfo(FontId, ref tempstr, ref MaxLength, ref start_n, ref ctlstr, ref StartIndex, ref EndIndex);
            tempstr = MaxLength.ToString();
            if (MaxLength > 0 && !WriteHtmlAttrib(html, "maxlength", tempstr))
                return col;

            // Write the text in the field
            char[] lineChars;
            int[] fontIds;
            length = tern.TerGetLine(line, out tempstr, out fontIds);
            lineChars = tempstr.ToCharArray();

            // Look for containing field tags
            for (n = col; n < length; n++) {
                // Characters are read from col up to the first one whose font does not belong to
                // field id 2; that run becomes the value.
                int nFontId = fontIds[n];
                int fieldId = tern.TerGetFontFieldId(nFontId);
                if (fieldId != 2)
                    break;
            }

            size = n - col;
            if (size > 0) {
                tempstr = new string(lineChars, col, size);
                WriteHtmlAttrib(html, "value", tempstr);
            }

            tern.TerTextPosToPix(2, line, col, out StartIndex, out n);
            tern.TerTextPosToPix(2, line, col + size, out EndIndex, out n);
            start_n = EndIndex - StartIndex;
            // The pixel width is turned into a size in characters, taking two character widths per
            // unit; for example 160 px with a width of 8 gives 10.
            tempstr = (start_n / e.SysCharWidth / 2).ToString();

            if (start_n > 0 && !WriteHtmlAttrib(html, "size", tempstr))
                return col;

            if (!CloseHtmlTag2(html, true, true))
                return col;

            // Move the column past the text we just wrote
            return col + size - 1;
        }

        // Writes a form field as an HTML input, textarea or select tag
        internal bool WriteHtmlControl(hc.ClsHtmlOut html, int CtlId, Control ctl, bool HtmlCtlId)
        {
            bool Selection = false;
            int i;
            int nFontId = 0, type = 0;
            string value = "";
            hc.ClsField fld;

            // With HtmlCtlId set, CtlId is used as an index straight into InField; otherwise it is
            // looked up by control id.
            if (HtmlCtlId)
                fld = e.InField[CtlId];
            else {
                for (i = 0; i < e.TotalFields; i++) {
                    if (e.InField[i].CtlId == CtlId)
                        break;
                }
                if (i == e.TotalFields) {
                    // If not a normal input field, create one from the controls
                    if ((nFontId = tern.TerXlateControlId(CtlId)) == -1)
                        return true;   // must be a control without rtf control template, so ignore
                    if (!tern.TerGetInputFieldInfo(nFontId, ref value, ref type, ref Selection)) {
                        // Unknown controls in the range from 1000 up to but not including
                        // 9999 are written as text boxes named "Ctl:" followed by the id.
                        if (CtlId >= 1000 && CtlId < 9999) {
                            type = 2;      // text box
                            value = "Ctl:" + CtlId.ToString();
                        } else return true;  //some other control we don't know about;
                    }
                    // Only types 2, 3 and 4 go on; other field types are skipped with success.
                    switch (type) {
                        case 3:            // check box
                        case 4:            // list box
                            break;
                        default:
                            if (type != 2)
                                return true;
                            break;
                    }

                    // These field objects are built for this call only and are never added to
                    // InField.
                    if (type == 3) {
                        // Create a check box field struct, but don't add it to the list
                        fld = new hc.ClsField();
                        fld.type = (int)tc.FormCtl.Checkbox;
                        fld.name = value;
                        fld.ctl = tern.TerXlateControl(nFontId);
                    } else if (type == 2) {
                        // Create a textbox field struct, but don't add it to the list
                        fld = new hc.ClsField();
                        fld.type = (int)tc.FormCtl.Text;
                        fld.name = value;
                        fld.ctl = tern.TerXlateControl(nFontId);
                        fld.size = fld.ctl.Text.Length;
                    } else { // list box
                        // List boxes taken from the document text are written from the combo box
                        // string instead of from a control.
                        return WriteRtfCtlSelect(html, nFontId, value);
                    }
                } else fld = e.InField[i];
            }
            // Write a multi-line text field as a <textarea> tag, not an <input> tag
            if (fld.type == 4)
                return WriteHtmlCtlTextarea(html, fld);

            // Write a list field as a <select> tag, not an <input> tag
            if (fld.type == 9)
                return WriteHtmlCtlSelect(html, fld);

            // Otherwise write the appropriate kind of <input> tag
            if (!OpenHtmlTag(html, "input")) return false;

            if (!False(fld.name) && fld.name.Length > 0 && !WriteHtmlAttrib(html, "name", fld.name)) return false;

            if (fld.type == (int)tc.FormCtl.Text) WriteHtmlCtlText(html, fld, "text");
            else if (fld.type == (int)tc.FormCtl.Password) WriteHtmlCtlText(html, fld, "password");
            else if (fld.type == (int)tc.FormCtl.Radio) WriteHtmlCtlButton(html, fld, "radio");
            else if (fld.type == (int)tc.FormCtl.Checkbox) WriteHtmlCtlButton(html, fld, "checkbox");
            else if (fld.type == (int)tc.FormCtl.Reset) WriteHtmlCtlButton(html, fld, "reset");
            else if (fld.type == (int)tc.FormCtl.Submit) WriteHtmlCtlButton(html, fld, "submit");
            else if (fld.type == (int)tc.FormCtl.Hidden) {
                if (!WriteHtmlAttrib(html, "type", "hidden")) return false;
                // A hidden field carries its value in pData rather than in the control's text.
                if (!False(fld.pData) && !WriteHtmlAttrib(html, "value", fld.pData))
                    return false;
            }

            if (!CloseHtmlTag2(html, true, true)) return false;
            return true;
        }

        internal bool WriteHtmlCtlButton(hc.ClsHtmlOut html, hc.ClsField fld, string type)
        {
            if (!WriteHtmlAttrib(html, "type", type)) return false;
            if (fld.type == (int)tc.FormCtl.Radio &&
                !WriteHtmlAttrib(html, "value", fld.pData)) return false;
            if (fld.type == (int)tc.FormCtl.Submit || fld.type == (int)tc.FormCtl.Reset) {
                string value;
                // Submit and reset fields are expected to hold a Button; any other control type
                // throws here.
                Button tctl = (Button)fld.ctl;
                value = tctl.Text;
                if (value.Length > 0 && !WriteHtmlAttrib(html, "value", value))
                    return false;
            }
            if (fld.type == (int)tc.FormCtl.Radio || fld.type == (int)tc.FormCtl.Checkbox) {
                bool Checked = false;
                // The cast depends on the type: radio fields must hold a RadioButton and check
                // boxes a CheckBox.
                if (fld.type == (int)tc.FormCtl.Radio)
                    Checked = ((RadioButton)fld.ctl).Checked;
                else
                    Checked = ((CheckBox)fld.ctl).Checked;
                if (Checked) {
                    if (!WriteHtmlAttrib(html, "checked", "checked")) return false;
                }
            }
            return true;
        }

        internal bool WriteHtmlCtlText(hc.ClsHtmlOut html, hc.ClsField fld, string type)
        {
            if (!WriteHtmlAttrib(html, "type", type)) return false;
            string value = fld.size.ToString();
            // Size is always written, even when it is 0, while maxlength is written only when it
            // is positive.
            if (!WriteHtmlAttrib(html, "size", value)) return false;
            value = fld.MaxLength.ToString();
            if (fld.MaxLength > 0 && !WriteHtmlAttrib(html, "maxlength", value))
                return false;
            value = fld.ctl.Text;
            if (value.Length > 0 && !WriteHtmlAttrib(html, "value", value))
                return false;
            return true;
        }

        internal bool WriteHtmlCtlTextarea(hc.ClsHtmlOut html, hc.ClsField fld)
        {
            if (!OpenHtmlTag(html, "textarea")) return false;
            if (!WriteHtmlAttrib(html, "name", fld.name)) return false;
            string value = fld.rows.ToString();
            if (!WriteHtmlAttrib(html, "rows", value)) return false;
            value = fld.cols.ToString();
            if (!WriteHtmlAttrib(html, "cols", value)) return false;
            if (!CloseHtmlTag(html, true)) return false;
            int i, strlen;
            string text = fld.ctl.Text;
            strlen = text.Length;
            for (i = 0; i < strlen; i++) {
                // CR and LF are written as character references with the no-CR/LF flag on, so that
                // a flush cannot add or drop line breaks inside the text.
                if (text[i] == '\r' || text[i] == '\n') {
                    value = "&#" + ((int)text[i]).ToString() + ";";
                    bool tnc = html.NoCrLfOnFlush;
                    html.NoCrLfOnFlush = true;
                    WriteHtmlText(html, value);
                    html.NoCrLfOnFlush = tnc;
                } else if (!PutHtmlChar(html, text[i]))
                    return false;
            }
            // The text is flushed before the closing tag, so that it does not run into the tag.
            if (!FlushHtmlLine(html)) return false;
            WriteHtmlTag(html, "textarea", false, true);
            return true;
        }

        internal bool WriteHtmlCtlSelect(hc.ClsHtmlOut html, hc.ClsField fld)
        {
            string value = "";
            int i, j;
            int SelIndex = 0;
            hc.ClsSelectItem[] ItemArray;
            // iData holds the index of the last item, so the option count is one more; for example
            // 2 gives 3 options.
            int size = fld.iData + 1;
            bool isCombo;
            ComboBox cbox = null;
            ListBox.SelectedIndexCollection lbox = null;

            if (!OpenHtmlTag(html, "select")) return false;
            if (!WriteHtmlAttrib(html, "name", fld.name)) return false;
            if (fld.multiple && !WriteHtmlAttrib(html, "multiple", "multiple")) return false;
            value = fld.size.ToString();
            if (!WriteHtmlAttrib(html, "size", value)) return false;
            if (!CloseHtmlTag(html, true)) return false;
            if (!FlushHtmlLine(html)) return false;
            ItemArray = fld.pItem;
            // A size of 1 means a combo box with a single selected index, while any other size
            // reads a list box's selected indices.
            if (fld.size == 1) isCombo = true;
            else isCombo = false;
            if (isCombo) {
                cbox = (ComboBox)fld.ctl;
                SelIndex = cbox.SelectedIndex;
            } else {
                lbox = ((ListBox)fld.ctl).SelectedIndices;
            }
            for (i = 0; i < size; i++) {
                if (!OpenHtmlTag(html, "option")) return false;
                if (isCombo) {
                    if (i == SelIndex && !WriteHtmlAttrib(html, "selected", "selected"))
                        return false;
                } else {
                    // Each option is checked against every selected index, which makes this loop
                    // O(options x selections).
                    for (j = 0; j < lbox.Count; j++)
                        if (lbox[j] == i) break;
                    if (j < lbox.Count) {
                        if (!WriteHtmlAttrib(html, "selected", "selected"))
                            return false;
                    }
                }
                if (!False(ItemArray[i].pValue) && !WriteHtmlAttrib(html, "value", ItemArray[i].pValue))
                    return false;
                if (!CloseHtmlTag(html, false)) return false;
                if (ItemArray[i].pText.Length > 0 && !WriteHtmlText(html, ItemArray[i].pText))
                    return false;
                WriteHtmlTag(html, "option", false, true);
            }
            WriteHtmlTag(html, "select", false, true);
            return true;
        }

        internal bool WriteRtfCtlSelect(hc.ClsHtmlOut html, int pict, string name)
        {
            int i, start_n, n, length, lineCount = 0;
            int SelIndex = 0;
            string value = "";
            string lineStr = "";
            value = "";
            SelIndex = tern.TerGetComboboxInfo(pict, ref value);
            length = value.Length;
            // Count # of lines in popup list
            for (i = 0; i < length; i++)
                if (value[i] == '|') lineCount++;
            // Items are separated by '|', and a trailing '|' does not add an empty item; for
            // example "a|b|" and "a|b" both give 2 items.
            if (length > 0 && value[length - 1] != '|') lineCount++;
            // If we are to remove clutter, just show the selected item
            if (True(e.HtsFlags2 & 0x00020000)) {
                start_n = 0;
                for (i = 0; i < lineCount; i++) {
                    int lineStart = start_n;
                    for (n = 0; start_n < length && value[start_n] != '|'; n++)
                        start_n++;
                    lineStr = value.Substring(lineStart, start_n - lineStart);
                    if (start_n < length && value[start_n] == '|') start_n++;
                    if (i == SelIndex) {  // Just show this item
                        WriteHtmlText(html, lineStr);
                        return true;
                    }
                }
            }
            // Otherwise show the entire control, with its options
            if (!OpenHtmlTag(html, "select")) return false;
            if (!WriteHtmlAttrib(html, "name", name)) return false;

            // Lists built from the document text are always written with size 1, as a drop-down.
            if (!WriteHtmlAttrib(html, "size", "1")) return false;
            if (!CloseHtmlTag(html, true)) return false;
            if (!FlushHtmlLine(html)) return false;
            start_n = 0;
            for (i = 0; i < lineCount; i++) {
                if (!OpenHtmlTag(html, "option")) return false;
                if (i == SelIndex && !WriteHtmlAttrib(html, "selected", "selected"))
                    return false;
                if (!CloseHtmlTag(html, false)) return false;
                int lineStart = start_n;
                for (n = 0; start_n < length && value[start_n] != '|'; n++)
                    start_n++;
                lineStr = value.Substring(lineStart, start_n - lineStart);
                if (start_n < length && value[start_n] == '|') start_n++;
                if (!WriteHtmlText(html, lineStr)) return false;
                WriteHtmlTag(html, "option", false, true);
            }
            WriteHtmlTag(html, "select", false, true);
            return true;
        }

        // Begins a positioned <div> for a floating frame
        internal bool BeginHtmlFID(hc.ClsHtmlOut html, int line, int CurFID)
        {
            int x, y, boxWidth = 0, boxHeight = 0;
            System.Drawing.Color boxBorder = default(System.Drawing.Color), boxFill = default(System.Drawing.Color);
            int pageMode = tern.TerGetFrameParam(CurFID, (int)tc.Frame.PageMode);
            string styleStr = "";
            // A page mode of 9999 is handled as mode 0.
            if (pageMode == 9999)
                pageMode = 0;
            int hRef = tern.TerGetFrameParam(CurFID, (int)tc.Frame.Href);
            int XPos = tern.TerGetFrameParam(CurFID, (int)tc.Frame.XPos);
            int YPos = tern.TerGetFrameParam(CurFID, (int)tc.Frame.YPos);
            int Width = tern.TerGetFrameParam(CurFID, (int)tc.Frame.Width);
            int Height = tern.TerGetFrameParam(CurFID, (int)tc.Frame.Height);
            int boxStyle = 0, LineWeight = 0;
            x = XPos + html.NegIndent;
            y = YPos;
            x = TwipsToScrX(x);
            // The y value is converted with the X conversion here; for mode 2 it is read again and
            // converted with TwipsToScrY.
            y = TwipsToScrX(y);
            Width = TwipsToScrX(Width);
            Height = TwipsToScrX(Height);
            if (pageMode == 2) { //relative positiooning
                y = tern.TerGetFrameParam(CurFID, (int)tc.Frame.YPos);
                if (y != 9999) y = TwipsToScrY(y);
                else pageMode = 0;
            }

            tern.TerGetDrawObjectInfo(CurFID, ref boxWidth, ref boxHeight, ref boxStyle, ref boxFill, ref boxBorder, ref LineWeight);

            // If there is a current para, see if we need to close it
            FlushHtmlLine(html);

            // Open a div tag
            if (!OpenHtmlTag(html, "div"))
                return false;
            styleStr = "";
            //-----------------------------------------
            if (True(LineWeight & 0x400) && boxStyle > 0) {
                styleStr += "border-style: solid; ";
                boxStyle = TwipsToScrY(boxStyle);
                if (boxStyle == 0) boxStyle = 1;
                styleStr += "border-width: " + boxStyle.ToString() + "px; ";
            } else
                styleStr += "border-style: none; ";
            // Mode 2, or any href other than 5, gives relative placement, and only absolute
            // placement writes a top.
            bool relativeFloat = pageMode == 2 || hRef != 5;
            if (relativeFloat)
                styleStr += "position: relative; z-index: 1; ";
            else
                styleStr += "position: absolute; z-index: 1; ";
            styleStr += "left: " + x.ToString() + "px; ";
            if (pageMode != 2)
                styleStr += "top: " + y.ToString() + "px; ";
            styleStr += "width: " + Width.ToString() + "px; ";
            if (relativeFloat) {
                // Make sure the text box doesn't overlap the next line too much
                int RightLine = tern.TerGetParam((int)tc.Param.LastLine);
                int i;
                // When a later line belongs to a different frame before an unframed line is
                // reached, the height is set to 0 so that the box does not push that line down.
                for (i = line + 1; i < RightLine; i++) {
                    int ln_airtabfid = tern.TerGetLineParam(i, (int)tc.Line.AirTabFid);
                    if (ln_airtabfid == 9999 || ln_airtabfid == 0)
                        break;
                    if (ln_airtabfid == CurFID)
                        continue;
                    else if (ln_airtabfid != CurFID) {
                        styleStr += "height: 0px; ";
                        break;
                    }
                }
            }
            // Flag 0x00040000 leaves out the style attribute completely.
            if (False(e.HtsFlags & 0x00040000) && styleStr.Length > 0 && !WriteHtmlAttrib(html, "style", styleStr))
                return false;
            if (!CloseHtmlTag(html, true)) return false;

            return true;
        }

        // Begins an HTML form if the source item is associated with a form
        internal bool BeginHtmlForm(hc.ClsHtmlOut html, int BeginLine, int EndLine, out int CurFormNo, int CurPara)
        {
            int n;
            int FormId = -1;

            CurFormNo = 0;

            // Look for the first form field on the passed line region
            // Determine its associated FormId
            n = FindFirstFormField(BeginLine);
            // The form comes from the first control field; when there is none, the paragraph's aux
            // id is used instead.
            if (n >= 0)
                FormId = e.InField[n].FormId;
            // If no form fields in the current line, see if a formId exists on the LineInfo struct
            // This happens when the start-form-stuff starts and end-form-stuff occurs on a blank 
            // line, making the FindFirstFormField above return no forms.
            else
                FormId = tern.TerGetParaAux1Id(CurPara);

            // See if we need to close the current paragraph (based on para texttype associated with this para)
            FlushHtmlLine(html);

            // An id out of range gives a plain form tag and leaves CurFormNo at 0.
            if (FormId < 0 || FormId >= e.TotalForms) {
                // Form not found, write a plain form tag
                return WriteHtmlTag(html, "form", true, true);
            }

            if (!OpenHtmlTag(html, "form")) return false;
            if (e.form[FormId].method == 0 && !WriteHtmlAttrib(html, "method", "get"))
                return false;
            if (e.form[FormId].method == 1 && !WriteHtmlAttrib(html, "method", "post"))
                return false;
            if (e.form[FormId].action.Length > 0 && !WriteHtmlAttrib(html, "action", e.form[FormId].action))
                return false;
            if (!CloseHtmlTag(html, true)) return false;
            CurFormNo = FormId;
            return true;
        }

        // Return the field index of the first formfield on the current line
        internal int FindFirstFormField(int BeginLine)
        {
            int i;
            int FormId = -1;

            int col = 0;
            int length = 0;
            int line = BeginLine;
            int lAttribs, x;
            string t_string = "";
            int[] fontIds;
            // First scan back to the first line of the paragraph group
            while (line >= 0) {
                // The scan moves back while the line keeps bit 0x1000, and then forward one line,
                // so that line is the start of the group.
                if (!tern.TerGetParaInfo(line, out x, out x, out x, out x, out x, out lAttribs, out x, out x, out x, out x, out x, out x)) break;
                // In RTF to HTML mode the attributes are cleared, so the back scan stops on the
                // first line.
                if (e.InRtfToHtml) lAttribs = 0;  /* don't use new para logic b/c we mix elts/table  V2.0 */
                if (!True(lAttribs & 0x1000)) break;
                line--;
            }
            // Then scan down until no more control start tags
            line++;     // bump to tableInfo line
            while (true) {
                if (!tern.TerLocateStyle((int)tc.Attrib.HtmlControl, ref line, ref col, ref length)) { // no more
                    break;
                }

                int fline = tern.TerGetLine(line, out t_string, out fontIds);
                if (fline < 0) break;
                // A control found past the end of the line text ends the search, so fontIds is
                // never read out of range.
                if (col >= fline) break;

                // We've got one, see if it is a control end tag
                int nFontId = fontIds[col];
                FormId = tern.TerGetControlId(nFontId);
                if (FormId >= 0)
                    break;
                // Nope, continue scanning
                col += length;
            }
            if (FormId >= 0) {
                for (i = 0; i < e.TotalFields; i++)
                    if (e.InField[i].CtlId == FormId)
                        return i;
            }

            // -1 means no control on the group's lines matches a field in InField.
            return -1;
        }

        // Ensures parent tables are begun for a given line
        internal bool BeginHtmlParentTables(hc.ClsHtmlOut html, int line, int FromLevel,
                                                int ToLevel, int[] RowId, int[] CellId,
                                                ref bool pCenteredTable)
        {
            int i, curRow = 0, curCell, attribs = 0;
            bool NewRow;
            bool IsLastCell = false;
            int dumInt = 0;

            // If no table on current level, nothing to do
            if (ToLevel < FromLevel) return true;

            // The deepest level is reset so that it always starts a new row and cell for this
            // line.
            RowId[ToLevel] = CellId[ToLevel] = 0;

            // For each level (including the topmost, FromLevel), ensure necs. are begun
            for (i = FromLevel; i <= ToLevel; i++) {
                // See if we are starting a new cell or a new row in this table
                curCell = tern.TerGetLevelCell(i, line);
                tern.TerGetCellInfo(curCell, ref curRow, ref dumInt, ref dumInt, ref dumInt,
                                        ref dumInt, ref dumInt, ref dumInt, ref dumInt, ref dumInt);
                // A row id of 0 at a level means no table is open there, which forces a new table.
                if (RowId[i] == 0)
                    NewRow = true;
                else if (curRow != RowId[i]) {
                    tern.TerGetRowInfo(-curCell, ref dumInt, ref dumInt, ref dumInt, ref dumInt,
                                        ref dumInt, ref dumInt, ref attribs, ref dumInt, ref dumInt);
                    // Bit 0x8000 in the row attributes starts a new table even when only the row
                    // id has changed.
                    NewRow = True(attribs & 0x8000);
                    if (!NewRow) {   // if not rowend, see if text rows differ  V2.0
                        NewRow = tern.TerDifTableRows(curRow, RowId[i]);
                    }
                } else
                    NewRow = false;
                if (NewRow) { // if new table or joined text/nested/table merge...
                    // Close existing cell and row
                    if (RowId[i] > 0 && !EndHtmlTable(html, i)) return false;
                    if (e.ParaOpened)
                        TerminatePara(html);
                    // Start new table
                    if (!BeginHtmlTable(html, curCell, ref pCenteredTable, i)) return false;
                }

                // A new row is started either for a new table or when the row id changes inside
                // the same table.
                if (NewRow || RowId[i] != curRow) {

                    // Get the row flags
                    if (curRow > 0) {

                        tern.TerGetRowParam((int)tc.RtParam.NestTblFlg2, curRow, ref attribs);

                        // Check for header row in nested table row  V2.0
                        if (True(attribs & 4)) {
                            WriteHtmlTag(html, "thead", true, true);
                            e.THeadOpen[i] = true;
                            html.IndentLevel++;
                        }
                    }

                    // Start a new row
                    if (!WriteHtmlTag(html, "tr", true, true))
                        return false;
                    e.RowOpen[i] = true;
                    RowId[i] = curRow;
                }
                // A cell is started only when the cell id changes or a new row has begun, so lines
                // in the same cell do not reopen it.
                if (NewRow || CellId[i] != curCell) {
                    tc.StrTerField dummyField = default(tc.StrTerField);
                    if (!BeginHtmlCell(html, line, curCell, true, ref dummyField, 0, ref IsLastCell, i, true))
                        return false;

                    CellId[i] = curCell;
                }
            }
            return true;
        }
    }
}
