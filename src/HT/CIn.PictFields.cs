/*
 * Turns HTML image references and form fields into embedded pictures and Windows Forms controls,
 * and parses HTML attribute and CSS size strings. InsertHtmlPict cleans up a `url(...)` reference
 * and resolves it through LocatePicture before inserting it with tern. LocatePicture either
 * downloads a remote image to a per-thread temporary file or resolves a relative path against
 * RelativeFolder, the document's folder or ProjectDir. ImportHtmlField builds a control for the
 * current form field from its type code, sizes it with ExtractSpanStyleAttrib and SizeToTwips,
 * inserts it, fills it through InitControl and appends its object marker. The button and radio
 * handlers reset or submit a form and keep same-named radio buttons exclusive. ExtractHtmlAttrib2
 * caches the last parsed argument string in the Attr* fields, so repeated lookups on one tag skip
 * reparsing.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace CalvoTia.HT
{
    partial class CIn : COp
    {
        /// <summary>
        /// Inserts one picture and returns its id, or 0 when nothing was inserted; align is passed
        /// to TerInsertPictureFile, and a nonzero align also sets its second argument to true.
        /// </summary>
        internal int InsertHtmlPict(string pFile, int align)
        {

            int res = 7;
            int len;
            int pict = 0;
            string fileName;
            Boolean IsTempFile = false;

            fileName = pFile;
            fileName = fileName.Trim();
            len = fileName.Length;
            // Strips a CSS wrapper, e.g. "url(img/a.png)" has length 14 and Substring(4, 9) leaves
            // "img/a.png"; a leading "./" is then dropped as well.
            if (fileName.StartsWith("url(") && fileName.EndsWith(")"))
                fileName = fileName.Substring(4, len - 4 - 1);
            len = fileName.Length;
            if (fileName.StartsWith("./"))
                fileName = fileName.Substring(2);

            // FirePicture takes the name by reference, so it may replace it before lookup; a
            // result of 7 cancels the insertion.
            res = e.FirePicture(ref fileName);
            if (res == 7) return 0;

	        // Resolution through LocatePicture happens when FirePicture returned 0 or when either
	        // the picture or the current document is an http address; any other result uses
	        // fileName exactly as FirePicture left it.
	        if (res == 0 || e.HtsIsHttpFile(fileName) || e.HtsIsHttpFile(e.FileName)) {

	            if (!LocatePicture(ref fileName, out IsTempFile)) {
					// When the picture cannot be located, the placeholder picture is tried
					// instead, and only if that fails too is 0 returned.
					fileName = tern.TerGetPlaceHolderPict();
					if (!LocatePicture(ref fileName, out IsTempFile))
					    return 0;
	            }

            }

            // A downloaded temporary file is deleted after the insert call in both outcomes, so
            // the download never outlives this method.
            if ((pict = tern.TerInsertPictureFile(fileName, ((align == 0) ? false : true), align, false)) == 0) {
                if (IsTempFile) File.Delete(fileName);
                return 0;
            }
            if (IsTempFile) File.Delete(fileName);

	        return pict;
        }

        /// <summary>
        /// Rewrites path to a file that exists locally and returns true, or returns false;
        /// IsTempFile is true only when path now names a downloaded file that the caller must
        /// delete.
        /// </summary>
        internal bool LocatePicture(ref string path, out bool IsTempFile)
        {
            string dir;
            string ext = "";
            string filename;
            int i, len;
            // The thread's hash code goes into temporary names, so different threads get different
            // files while repeated downloads on one thread reuse and overwrite the same name per
            // extension.
            int tid = Thread.CurrentThread.GetHashCode();

            IsTempFile = false;

            dir = path;
            dir.ToUpper();
            len = dir.Length;
            // Finds the last '.'; the extension is kept only when it is at most four characters
            // including the dot, e.g. "a/b.png" gives ".png", while "x.jpeg" (dot at 1, 1+4 < 6)
            // gives no extension.
            for (i = len - 1; i >= 0; i--) {
                if (dir[i] == '.') 
                    break;
            }
            if (i > 0 && i + 4 >= len) 
                ext = dir.Substring(i);
            // A dot that belongs to a directory or URL part yields a suffix such as ".com/x",
            // which is replaced by ".unk" so it cannot spoil the temporary file name.
            if (ext.IndexOf('/') >= 0 || ext.IndexOf('(') >= 0 || ext.IndexOf(')') >= 0 || ext.IndexOf('|') >= 0)
                ext = ".unk";

	        // A remote picture is downloaded to a temporary name, e.g. ProjectDir "C:\proj",
	        // thread hash 12 and ".png" give "C:\proj\hts_tmp12.png".
	        if (e.HtsIsHttpFile(path)) {
              if (e.ProjectDir.Length > 0)
                filename = e.ProjectDir + @"\hts_";
              else {
                filename = "";
                // When strcmpi reports DefBasePictFile equal to "HTS_", the name is prefixed with
                // ".\" so the temporary file is placed in the current directory.
                if (0 == strcmpi (e.DefBasePictFile, "HTS_"))
                    filename += @".\";
                filename += e.DefBasePictFile;
              }
              filename += "tmp";
              filename += tid.ToString();
	          filename += ext;
              if (!e.HtsInternetGet(path, filename, true))
                return false;
              else {
				path = filename;
				IsTempFile = true;
                return true;
              }
		    }
            else {
                dir = path;
                // A "//LOCALHOST/" prefix is removed, so "//LOCALHOST/img/a.gif" becomes
                // "img/a.gif" and is treated as a local path from here on.
                if (dir.IndexOf("//LOCALHOST") == 0) {
                    dir = path;
                    path = dir.Substring("//LOCALHOST/".Length);
                }

                // When the document itself was loaded over http, a non-local picture path is
                // relative to it: MakeHttpPath joins the two into a URL in dir, which is then
                // downloaded like a remote picture.
                if (e.HtsIsHttpFile(e.FileName) && !e.HtsIsLocalFile(path)) {
                    MakeHttpPath(e.FileName, path, out dir);
                    if (e.ProjectDir.Length > 0)
                        filename = e.ProjectDir + @"\hts_";
                    else {
                        filename = "";
                        if (0 == strcmpi (e.DefBasePictFile, "HTS_"))
                            filename += @".\";
                        filename += e.DefBasePictFile;
                    }
                    filename += "tmp";
                    filename += tid.ToString();
	                filename += ext;
			        if (!e.HtsInternetGet(dir, filename, true)) 
				        return false;
				    path = filename;
					IsTempFile = true;
			        return true;
                }

                // dir receives the directory part of path; an empty result means path is a bare
                // file name.
                tern.TerGetDir(path, ref dir);
                if (dir.Length > 0) {
                    bool found = false;
                    len = dir.Length;
                    // The picture's own directory is kept only when it is absolute: it has a drive
                    // colon, a "//" scheme or a UNC "\\" prefix, or is rooted on this host ("/").
                    // Otherwise it is resolved below.
                    for (i = len - 1; i >= 0; i--) {
                        if (dir[i] == ':') found = true;
                        if (dir[i] == '/' && i >0 && dir[i - 1] == '/') found = true;
                        if (found) break;
                    }
                    // A UNC "\\server" prefix also counts as absolute even without a colon or
                    // "//".
                    if (!found && len >= 2 && dir[0] == '\\' && dir[1] == '\\') found = true;
                    // A relative directory is cleared so that the block below resolves the whole
                    // path against a base folder.
                    if (!found && !Path.IsPathRooted(dir)) dir = "";
                }

                // Base folders are tried in order: RelativeFolder, then the document's own folder,
                // then ProjectDir; if all are empty the path stays relative to the current
                // directory.
                if (dir.Length == 0 && path.Length > 0) {
    	            tern.TerGetDir(e.FileName, ref dir);
                    bool pathGetContainsSlash;

                    if (e.RelativeFolder != null && e.RelativeFolder.Length > 0) {
                        // When path already begins with a slash it is joined directly; otherwise
                        // SlashStr supplies what goes between RelativeFolder and path.
                        pathGetContainsSlash = IsSlash(path[0]);                        
                        if (pathGetContainsSlash)
                            path = e.RelativeFolder + path;
                        else
                            path = e.RelativeFolder + SlashStr(e.RelativeFolder) + path;

                        // RelativeFolder may itself be a URL, in which case the joined path is
                        // downloaded to a temporary file instead of being checked on disk.
                        if (e.HtsIsHttpFile(path)) {
                            if (e.ProjectDir.Length > 0)
                                filename = e.ProjectDir + @"\hts_";
                            else {
                                filename = "";
                                if (0 == strcmpi (e.DefBasePictFile, "HTS_"))
                                    filename += @".\";
                                filename += e.DefBasePictFile;
                            }
                            filename += "tmp";
                            filename += tid.ToString();
                            filename += ext;
                            if (!e.HtsInternetGet(path, filename, true))
                                return false;
                            path = filename;
				            IsTempFile = true;
			                return true;
                        }
                    }
                    else if (dir.Length > 0) {
                        // The document's folder from TerGetDir is used directly as a prefix of
                        // path.
                        dir += path;
                        path = dir;
                    }
                    else if (e.ProjectDir.Length > 0) {
                        pathGetContainsSlash = IsSlash(path[0]);
                        if (pathGetContainsSlash)
                            path = e.ProjectDir + path;
                        else
                            path = e.ProjectDir + SlashStr(e.ProjectDir) + path;
                    }
                }

                // Local and resolved paths are accepted only if the file exists; IsTempFile stays
                // false for them.
                if (!File.Exists(path))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Replaces an existing picture with the one in PictFile and keeps its type, alignment,
        /// hyperlink and size; returns false if any step fails. PictType is not read by this
        /// method.
        /// </summary>
        public bool HtsSetPicture(int pict, int PictType, string PictFile)
        {
            int type = 0, hlink = 0, align = 0;
            Rectangle rect = new Rectangle();
            int i;
            int oldPict = pict;

            // The old picture's properties are read first so that they can be applied to the new
            // picture, which gets a new id.
            if (!tern.TerGetPictInfo(pict, ref type, ref rect, ref align, ref hlink))
                return false;
            if (!tern.TerSetFontId(pict))
                return false;
            // The new picture is inserted with the old alignment; pict now holds the new id while
            // oldPict keeps the one that the tag table refers to.
            if ((pict = tern.TerInsertPictureFile(PictFile, false, align, false)) == 0)
                return false;

            // Looks for a type-2 tag entry of the old picture; its int1 and int2 hold the size to
            // restore.
            for (i = 0; i < e.TotalTags; i++) {
                if (e.TagTbl[i].type == 2 && e.TagTbl[i].id == oldPict) 
                    break;
            }
            if (i < e.TotalTags) {
                int xscale = e.TagTbl[i].int1;
                int yscale = e.TagTbl[i].int2;
                // A negative stored size falls back to the old picture's rectangle, e.g. int1 = -1
                // with rect.Width = 120 gives width 120.
                if (xscale < 0) xscale = rect.Width;
                if (yscale < 0) yscale = rect.Height;
                tern.TerSetPictSize (pict, xscale, yscale);
            }
            // Type, alignment and hyperlink are restored last, and then the view is repainted.
            tern.TerSetPictInfo (pict, type, align, hlink);
            tern.TerRepaint (false);
            
            return true;
        }

        internal bool AnimatePict(int pict, hc.StrAnim anim, int align)
        {
            return true;
        }

        /// <summary>
        /// Creates and inserts the control for the field at html.CurField, chosen by fld.type.
        /// Returns false only when an insertion fails; an unknown type or no current field returns
        /// true with nothing inserted.
        /// </summary>
        internal bool ImportHtmlField(hc.ClsHtmlGroup group, bool InHtmlRead, bool repaint)
        {
            hc.ClsHtml html;
            hc.ClsField fld;
            int i;
            int pict = 0;
            int width = -1;
            int height = -1;
            string pStyle = "";
            string pDistanceBasedStyleAttrib;
            BorderStyle bstyle = BorderStyle.Fixed3D;
            Boolean IsPercentage = false;

            html = group.html;
            if (html.CurField < 0) 
                return true;
            fld = e.InField[html.CurField];
            // Without a style attribute, bstyle stays Fixed3D and the size overrides stay at -1.
            if (ExtractHtmlAttrib(html.CtrlArgs, "style", out pStyle)) {
                int topBorderSize, leftBorderSize;
                Boolean topBorder, bottomBorder;
                System.Drawing.Color borderColor;
                // Both sizes start at 20, so a style without border properties ends up with equal
                // sizes and therefore FixedSingle.
                topBorderSize = 20;
                leftBorderSize = 20;

                if (ExtractSpanStyleAttrib(pStyle, "width", out pDistanceBasedStyleAttrib)) {
                    // The CSS width goes to twips and then to screen units; a percentage comes
                    // back negative from SizeToTwips, so it fails the later width > 0 check and is
                    // ignored.
                    width = SizeToTwips(pDistanceBasedStyleAttrib, true, true, ref IsPercentage);
                    width= TwipsToScrX(width);
                }
                if (ExtractSpanStyleAttrib(pStyle, "height", out pDistanceBasedStyleAttrib)) {
                    height = SizeToTwips(pDistanceBasedStyleAttrib, true, true, ref IsPercentage);
                    height = TwipsToScrX(height);
                }
                if (ExtractSpanStyleAttrib(pStyle, "border-top", out pDistanceBasedStyleAttrib)) {
                    // GetStyBorder reports in topBorder whether a border is present; when none is,
                    // the size is forced to 0.
                    GetStyBorder(html, pDistanceBasedStyleAttrib, out topBorder, out topBorderSize, out bottomBorder, out borderColor);
                    if (topBorder) 
                        topBorderSize = topBorderSize;
                    else topBorderSize = 0;
                }
                if (ExtractSpanStyleAttrib(pStyle, "border-left", out pDistanceBasedStyleAttrib)) {
                    GetStyBorder(html, pDistanceBasedStyleAttrib, out topBorder, out leftBorderSize, out bottomBorder, out borderColor);
                    if (topBorder) 
                        leftBorderSize = leftBorderSize;
                    else leftBorderSize = 0;
                }
                // Maps border sizes to a style, e.g. top 0 and left 0 give None, 20 and 20 give
                // FixedSingle, 20 and 0 give Fixed3D.
                if (topBorderSize == 0 && leftBorderSize == 0)
                    bstyle = BorderStyle.None;
                else if (topBorderSize == leftBorderSize)
                    bstyle = BorderStyle.FixedSingle;
                else
                    bstyle = BorderStyle.Fixed3D;
            }

            // Type 0 is a single-line text box.
            if (fld.type == 0) {
                System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox(); 
                fld.CtlName = "TextBox";
                fld.ctl = txt;
                // StyPropUsed bit 131072 marks a group width and bit 262144 a group height;
                // without them the size is estimated from character metrics, e.g. size 20 gives 23
                // character widths, and the style attribute's width or height overrides both.
                if (True(group.StyPropUsed & 131072)) 
                    txt.Width = TwipsToScrX(group.sty.width);
                else
                    txt.Width = e.SysCharWidth * (fld.size + 3);
                if (width > 0)
                    txt.Width = width;
                // ParaFlags bit 1 centres the text and bit 2 right-aligns it; otherwise the
                // default alignment is kept.
                if (True(group.ParaFlags & 1))
                    txt.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                else if (True(group.ParaFlags & 2))
                    txt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
                if (True(group.StyPropUsed & 262144)) 
                    txt.Height = TwipsToScrY(group.sty.height);
                else
                    txt.Height = e.SysCharHeight * 7 / 4;
                if (height > 0)
                    txt.Height = height;
                // TerInsertControl returns 0 on failure, and the method then gives up before the
                // control is initialised.
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return false;
                }

                if (fld.MaxLength > 0)
                    txt.MaxLength = fld.MaxLength;
                txt.BorderStyle = bstyle;
                InitControl (fld);
            }
            else if (fld.type == 1) {
                // Keeps one checked button per name within the form: when both the new field and
                // an earlier same-named radio field are set in iData, the earlier one is cleared
                // and its button unchecked, so the last checked in the markup wins.
                for (i = 0; i < e.TotalFields-1; i++) {
                    if (e.InField[i].FormId != html.CurForm)
	                    continue;
                    if (e.InField[i].type == 1 && OurCmp (e.InField[i].name, fld.name)) {
                        if (True(fld.iData) && True(e.InField[i].iData)) {
                            e.InField[i].iData = 0;
                            RadioButton orBtn;
                            orBtn = (RadioButton)e.InField[i].ctl;
                            orBtn.Checked = True(e.InField[i].iData);
                        }
                        
                    }
                    
                }
                fld.CtlName = "RadioButton";
                System.Windows.Forms.RadioButton btn = new RadioButton(); 
                fld.ctl = btn;
                btn.Width = e.SysCharHeight;
                btn.Height = e.SysCharHeight;
                // AutoCheck is off, so checking is done only by the two handlers attached below.
                btn.AutoCheck = false;
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return false;
                }
                InitControl (fld);
                btn.Click += new System.EventHandler(this.RadioButtonClick);
                btn.CheckedChanged += new System.EventHandler(this.RadioButtonCheckedChanged);
            }
            else if (fld.type == 5) {
                System.Windows.Forms.CheckBox chk = new System.Windows.Forms.CheckBox(); 
                fld.CtlName = "CheckBox";
                fld.ctl = chk;
                chk.Width = e.SysCharHeight;
                chk.Height = e.SysCharHeight;
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return false;
                }
                InitControl (fld);
            }
            else if (fld.type == 2 || fld.type == 3) {
                // Button width is the label length plus three characters, e.g. the default
                // "Submit" gives 9 character widths and "Reset" gives 8.
                int slen = 4;
                System.Windows.Forms.Button btn = new System.Windows.Forms.Button(); 
                fld.ctl = btn;
                fld.CtlName = "Button";
                if (True (fld.pData)) slen = 3 + fld.pData.Length;
                else if (fld.type == 2) slen = 3 + "Submit".Length;
                else if (fld.type == 3) slen = 3 + "Reset".Length;
                btn.Width = e.SysCharWidth * slen;
                btn.Height = e.SysCharHeight * 7 / 4;
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return false;
                }
                InitControl (fld);
                btn.Click += new System.EventHandler(this.ButtonClick);
            }
            else if (fld.type == 4) {
                // Type 4 is a multiline text area sized by cols and rows, e.g. rows 4 gives 5
                // character heights.
                System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox(); 
                fld.CtlName = "TextBox";
                fld.ctl = txt;
                if (True(group.StyPropUsed & 131072)) 
                    txt.Width = TwipsToScrX(group.sty.width);
                else
                    txt.Width = e.SysCharWidth * (fld.cols + 3);
                if (width > 0)
                    txt.Width = width;
                if (True(group.StyPropUsed & 262144))
                    txt.Height = TwipsToScrY(group.sty.height);
                else
                    txt.Height = (e.SysCharHeight * (fld.rows + 1));
                if (height > 0)
                    txt.Height = height;
                // InitControl may make a text area taller to fit its lines, so the height is
                // remembered and the picture is resized when it changed.
                int origHeight = txt.Height;                
                txt.Multiline = true;
                if ((pict = tern.TerInsertControl (txt, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return false;
                }
                txt.BorderStyle = bstyle;
                InitControl (fld);
                if (txt.Height != origHeight) {
	              tern.TerSetPictSize (pict, txt.Width, txt.Height);
                }
            }
            else if (fld.type == 7) {
                // Type 7 is a password box; unlike type 0 it ignores group and style sizes.
                System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox(); 
                fld.CtlName = "TextBox";
                fld.ctl = txt;
                txt.Width = e.SysCharWidth * (fld.size + 3);
                txt.Height = e.SysCharHeight * 7 / 4;
                txt.PasswordChar  = '*';
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return false;
                }
                if (fld.MaxLength > 0)
                    txt.MaxLength = fld.MaxLength;
                txt.BorderStyle = bstyle;
                InitControl (fld);
            }
            else if (fld.type == 8) {
                // Type 8 is inserted as an image by ImportHtmlPict, which places it itself, so it
                // is excluded from the marker step below.
                group.InLinkAnchor = true;
                if (!ImportHtmlPict(group))
                    return false;
            }
            else if (fld.type == 9) {
                pict = CreateListBox(group);
            }
            else {
                return true;
            }
            // The field keeps the id of the inserted object.
            fld.pict = pict;

            if (fld.type != 8) {
                string objectBuf = new string('\u0018', 1); 
                int fid = 0;
                // Inside a table the object goes into the current cell, whose id is used as fid;
                // outside it fid is 0.
                if (html.InTable) fid = (int)html.table[html.TableLevel].CellId;
                // Group style bit 64 is applied through TerSetFontStyle, whose return value
                // replaces pict for the insertion.
                if (True(group.style & 64)) 
	                pict = tern.TerSetFontStyle (pict, 64, true);

	            // While reading HTML, the marker is appended with the current group's paragraph,
	            // cell and frame settings; otherwise TerInsertObjectId inserts it and repaint
	            // decides on a redraw.
	            if (InHtmlRead)
                    tern.TerAppendTextEx2 (objectBuf, pict, -1, fid, html.group[html.GroupLevel].ParaFID, html.group[html.GroupLevel].InsertBefCell, html.group[html.GroupLevel].InsertBefFrame, false);
	            else
                    tern.TerInsertObjectId (pict, repaint);
            }
            return true;
        }

        /// <summary>
        /// AutoCheck is off, so a click must set Checked itself; clicking a checked button leaves
        /// it checked, and CheckedChanged then clears its group.
        /// </summary>
        internal void RadioButtonClick(Object sender, EventArgs ev)
        {
            RadioButton rb;
            rb = (RadioButton) sender;
            rb.Checked = true;
        }

        /// <summary>
        /// Finds the field that owns the clicked button and runs its form action.
        /// </summary>
        internal void ButtonClick(Object sender, EventArgs ev)
        {
            Button btn;
            int i;
            hc.ClsField fld;

            btn = (Button) sender;
            for (i = 0; i < e.TotalFields; i++) {
                if (e.InField[i].ctl == (Control) sender)
                    break;
            }
            // A control that belongs to no field is ignored.
            if (i == e.TotalFields) return;

            fld = e.InField[i];
            // Reset (type 3) re-runs InitControl on every other field of the same form, which
            // restores each one's value from pData and iData; reset buttons themselves are
            // skipped.
            if (fld.type == 3) {
                for (i = 0; i < e.TotalFields; i++) {
                    if (e.InField[i].FormId != fld.FormId) continue;
                    if (e.InField[i].type == 3) continue;
                    InitControl (e.InField[i]);
                }
            }
            else if (fld.type == 2) {
                // Submit (type 2) records the index of the sending field in SentField before
                // SendFormData posts the form.
                e.SentField = i;
                SendFormData (fld.FormId);
            }
            
        }

        /// <summary>
        /// Unchecks every other radio button (type 1) with the same name as the newly checked one;
        /// FormId is not compared, so same-named groups in different forms also affect each other.
        /// </summary>
        internal void RadioButtonCheckedChanged(Object sender, EventArgs ev)
        {
            RadioButton rb;
            int i;
            string rbName;

            rb = (RadioButton) sender;
            // Returning early on uncheck also ends the chain of events raised when the loop below
            // clears other buttons.
            if (!rb.Checked) 
                return;

            for (i = 0; i < e.TotalFields; i++) {
                if (e.InField[i].ctl == (Control) sender)
                    break;
            }
            if (i == e.TotalFields) return;

            rbName = e.InField[i].name;

            for (i = 0; i < e.TotalFields; i++) {
                if (e.InField[i].ctl == (Control) sender) continue;
                if (e.InField[i].name != rbName || e.InField[i].type != 1) continue;
                rb = (RadioButton) e.InField[i].ctl;
                rb.Checked = false;
            }
        }

        /// <summary>
        /// Builds a combo box or list box for a select field, fills it and returns the inserted
        /// object id, or 0 if insertion fails.
        /// </summary>
        internal int CreateListBox(hc.ClsHtmlGroup group)
        {
            hc.ClsHtml html;
            hc.ClsField fld;
            hc.ClsSelectItem[] items;
            int cnt, i;
            int pict = 0;
            UInt32 maxWidth = 0;
            int width, height, itemHeight;
            int rc;
            Boolean IsDropDown = true;

            System.Windows.Forms.ComboBox cmb = null;
            System.Windows.Forms.ListBox lbx = null;

            html = group.html;
            fld = e.InField[html.CurField];
            items = fld.pItem;
            
            // iData is used as the last item index, so -1 gives zero items.
            cnt = fld.iData+1;
            if (fld.size > 1) IsDropDown = false;

            for (i = 0; i < cnt; i++) {
                if (True (items[i].pText) && items[i].pText.Length > maxWidth)
                    maxWidth = (uint) items[i].pText.Length;
            }
            // Width is based on the longest item text, clamped to 3..60 characters, with 15 used
            // when there are no items; e.g. a longest item "Blue" gives 3, which is raised to 3,
            // and a width of 6 character widths.
            if (cnt == 0) maxWidth = 15;
            if (maxWidth < 3) maxWidth = 3;
            if (maxWidth > 60) maxWidth = 60;

            width = e.SysCharWidth * ((int) maxWidth + 3);

            // A size of 1 or less gives a drop-down combo box; a larger size gives a list box
            // showing size + 2 rows.
            if (IsDropDown) {
                cmb = new System.Windows.Forms.ComboBox();
                fld.ctl = cmb;
                fld.CtlName = "ComboBox";
                cmb.Width = width;
                cmb.Height = e.SysCharHeight * 8;
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return 0;
                }
                itemHeight = e.SysCharHeight * 5 / 4;
                cmb.ItemHeight = itemHeight;
                // Only the picture height is set here, to one item plus 5; the -1 width is passed
                // as given.
                tern.TerSetPictSize (pict, -1, itemHeight+5);

            }
            else {
                lbx = new System.Windows.Forms.ListBox();
                fld.ctl = lbx;
                fld.CtlName = "ListBox";
                lbx.Width = width;
                lbx.Height = e.SysCharHeight * (fld.size + 2);
                if (fld.multiple)
                    lbx.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
                if ((pict = tern.TerInsertControl (fld.ctl, fld.CtlName, 1, fld.CtlId, false)) == 0) {
                    return 0;
                }
                tern.TerSetPictSize (pict, lbx.Width, lbx.Height);
            }

            // Items are added after insertion, and InitControl then sets the initial selection.
            for (i = 0; i < cnt; i++) {
                if (IsDropDown) rc = cmb.Items.Add (items[i].pText);
                else rc = lbx.Items.Add (items[i].pText);
            }

            InitControl (fld);
            return pict;

        }

        
        
        /// <summary>
        /// Sets a field's control to its initial state from pData, iData and item flags. It is
        /// called when the control is created and again by reset. Always returns true.
        /// </summary>
        internal bool InitControl(hc.ClsField fld)
        {

            if (fld.type == 0 || fld.type == 4 || fld.type == 7) {
                int idealfont = 10;
                System.Windows.Forms.TextBox txt = (System.Windows.Forms.TextBox) fld.ctl;
                if (True(fld.pData))
                {
                    string data = fld.pData;
					// Only the carriage return of a leading CR LF pair is removed, e.g. "\r\nabc"
					// becomes "\nabc".
					if (data.Length >= 2 && data[0] == '\r' && data[1] == '\n')
					{
						data = data.Substring(1);
					}
                    txt.Text = data;
                }
                else
                    txt.Text = "";
                if (fld.type == 4) {
                    System.Drawing.Font font;
                    // The font object is disposed together with the text box. The text box keeps using
                    // the font for layout.
                    font = new Font ("Courier New", idealfont);
                    txt.Font = font;
                    txt.Disposed += delegate { font.Dispose(); };

                    string[] lines;
                    int nLines;
                    int iReqdHeight;
                    lines = txt.Lines;
                    nLines = lines.Length;
                    // Each line is allowed 13 points (260 twips); e.g. 5 lines need 5 times
                    // TwipsToScrX(260), capped at 8 * ScrResY, and the box only grows.
                    iReqdHeight = nLines * TwipsToScrX ((idealfont + 3) * 20);
                    if (iReqdHeight > (8 * e.ScrResY))
                        iReqdHeight = 8 * e.ScrResY;
                    if (iReqdHeight > txt.Height) {
                       txt.Height = iReqdHeight;
                    }
                }
            }
            else if (fld.type == 1) {
                System.Windows.Forms.RadioButton rb = (System.Windows.Forms.RadioButton) (fld.ctl);
                rb.Text = fld.pData;
                rb.Checked = True (fld.iData);
            }
            else if (fld.type == 5) {
                System.Windows.Forms.CheckBox cb = (System.Windows.Forms.CheckBox) fld.ctl;
                cb.Text = fld.pData;
                cb.Checked = True (fld.iData);
            }
            else if (fld.type == 2) {
                System.Windows.Forms.Button btn = (System.Windows.Forms.Button) fld.ctl;
                if (True(fld.pData))
                    btn.Text = fld.pData;
                else
                    btn.Text = "Submit";
            }
            else if (fld.type == 3) {
                System.Windows.Forms.Button btn = (System.Windows.Forms.Button) fld.ctl;
                if (True(fld.pData))
                    btn.Text = fld.pData;
                else
                    btn.Text = "Reset";
            }
            else if (fld.type == 9) {
                int i;
                hc.ClsSelectItem[] items;
                items = fld.pItem;
                int cnt = fld.iData+1;
                Boolean IsDropDown = true;
                Boolean found = false;
                if (fld.size > 1) IsDropDown = false;
                // A drop-down selects the first item marked selected, or item 0 if none is marked.
                if (IsDropDown) {
                    System.Windows.Forms.ComboBox cmb = (System.Windows.Forms.ComboBox) fld.ctl;
                    for (i = 0; i < cnt; i++) {
                        if (items[i].selected) {
                            cmb.SelectedIndex = i;
                            found = true;
                            break;
                        }
                    }
                    if (!found && cnt > 0) cmb.SelectedIndex = 0;
                }
                else {
                    System.Windows.Forms.ListBox lbx = (System.Windows.Forms.ListBox) fld.ctl;
                    // A multi-select list is cleared first and then every marked item is selected;
                    // a single-select list ends on the last marked item, because each assignment
                    // replaces the previous one.
                    if (fld.multiple) {
                        for (i = 0; i < cnt; i++) lbx.SetSelected (i, false);
                    }
                    for (i = 0; i < cnt; i++) {
                        if (items[i].selected) {        
                            if (fld.multiple) lbx.SetSelected (i, true);
                            else lbx.SelectedIndex = i;
                            found = true;
                        }
                    }
                    // With no marked item, the first item is selected so the list never starts
                    // empty when it has items.
                    if (!found && cnt > 0) {
                        if (fld.multiple) lbx.SetSelected (0, true);
                        else lbx.SelectedIndex = 0;
                    }
                }
            }
    	    return true;
        }

        /// <summary>
        /// Grows a multiline text box and its picture so that every line fits when wrapped. It
        /// returns false when HtsFlags2 bit 1024 is clear or the box is not multiline, and true
        /// otherwise, even if the height is unchanged.
        /// </summary>
        internal bool AdjustTextBoxHeight (hc.ClsHtml html, hc.ClsField fld)
        {
            System.Windows.Forms.TextBox txt = (System.Windows.Forms.TextBox) fld.ctl;
            int origWidth;
			origWidth = txt.Width;
            int origHeight = txt.Height;

            if (False(e.HtsFlags2 & 1024) || !txt.Multiline)
                return false;

			Graphics g; 
            System.Drawing.Font myFont;
            SizeF size;
            size = new System.Drawing.SizeF();

            int wid, dimHeight;
            int reqdHeight = 0;
            // A memory DC compatible with the screen gives a Graphics for text measurement without
            // drawing anything.
            IntPtr myhdc = Win32.CreateCompatibleDC(IntPtr.Zero); 

			g = Graphics.FromHdc(myhdc);

            myFont = new System.Drawing.Font(txt.Font, txt.Font.Style);

            // Half a line height is kept back for margins; if the box is narrower than that, one
            // font height is used as the width instead.
            int usewid = origWidth - myFont.Height / 2;
            if (!(usewid > 0))
                usewid = myFont.Height;

            string[] lines;
            lines = txt.Lines;
            for (int i = 0; i < lines.Length; i++) {            
                size = g.MeasureString(lines[i], myFont);
                // Wrapped rows are measured width / usable width + 1, truncated, e.g. 450 / 200 +
                // 1 = 3.25 gives 3 rows; an empty line still counts as one row.
                wid = (int) (size.Width / usewid + 1);
                if (size.Height < myFont.Height) size.Height = myFont.Height;
                reqdHeight += (int ) (wid * size.Height);
            }
            // A quarter line of padding is added, and the box is only ever made taller.
            reqdHeight += myFont.Height / 4;

			if (reqdHeight > origHeight) {
                txt.Height = reqdHeight;
                tern.TerSetPictSize (fld.pict, txt.Width, txt.Height);
            }
            // The Graphics is released before the DC it draws on is deleted.
            myFont.Dispose();
            g.Dispose();
            Win32.DeleteDC(myhdc);

            return true;
        } // AdjustTextBoxHeight


        /// <summary>
        /// Same as SizeToTwips2 with em and ex resolved against the current font size; the em flag
        /// is discarded.
        /// </summary>
        internal int SizeToTwips (string size, Boolean horz, Boolean HandlePercentage, ref Boolean pIsPercentage)
        {
            bool tmp;
            return SizeToTwips2(size, horz, HandlePercentage, ref pIsPercentage, true, out tmp);
        }

        /// <summary>
        /// Converts a CSS or HTML length to twips (20 per point): "12pt" gives 240 and "1in" gives
        /// 1440, a percentage is returned as its negated value, and a bare number or "px" is taken
        /// as screen units. Returns 0 when the string holds no number; the parsed token is kept in
        /// e.TempString1, which is overwritten.
        /// </summary>
        internal int SizeToTwips2 (string size, Boolean horz, Boolean HandlePercentage, ref Boolean pIsPercentage, Boolean ResolveEm, out Boolean pIsEm)
        {

            int i, start, end, len;
            int width, val;
            string tmp = null;
            hc.ClsHtml html = e.HtmlPtr;

            pIsPercentage = false;
            pIsEm = false;


    	    len = size.Length;
	        // Leading text up to the first digit, dot or sign is skipped, so a sign stays in the
	        // token.
	        for (i = 0; i < len; i++) {
	            if (size[i] >= '0' && size[i] <= '9') break;
	            if (size[i] == '.') break;
                if (size[i] == '-' || size[i] == '+') break;
	        }
    	    if (i == len) return (0);
	        start = i;

    	    // The token ends at the first space, e.g. "2pt solid red" gives "2pt".
    	    for (; i < len; i++)  {
	            if (size[i] == ' ') break;
	        }
    	    end = i;
	        e.TempString1 = size.Substring(start, end - start);
            e.TempString1.ToUpper();
            // A decimal comma is accepted, e.g. "1,5pt" becomes "1.5pt".
            e.TempString1 = e.TempString1.Replace(',','.');
            len = e.TempString1.Length;

            // With HandlePercentage set, "50%" returns -50 and raises pIsPercentage; values below
            // 1 become 1, so the result is always negative.
            if (len > 1 && e.TempString1[len - 1] == '%' && HandlePercentage) {
                e.TempString1 = e.TempString1.Substring(0, len - 1);
                val = ToInt(e.TempString1);
                if (val < 1)
                    val = 1;
                pIsPercentage = true;
                return -val;
    	    }
    	    // Only tokens longer than two characters can carry a unit; shorter ones such as "12"
    	    // are pixels.
    	    if (len > 2) {
    	        if (len >= 2) tmp = e.TempString1.Substring(len-2);
                else tmp = "";

    	        if (OurCmp(tmp, "pt")) {
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    width = (int) (ToDouble (e.TempString1) * 20.0);
    	        }
                else if (OurCmp (tmp, "pi")) {
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    // Picas are read as whole numbers, 12 points each, e.g. "2pi" gives 480.
                    width =  ToInt (e.TempString1) * 12 * 20;
    	        }
                else if (OurCmp (tmp, "in")) {
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    width =  (int) (ToDouble (e.TempString1) * 1440.0);
    	        }
                else if (OurCmp (tmp, "mm")) {
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    // Millimetres use 1440 / 25.4, e.g. "10mm" gives 566; centimetres work the
                    // same way, so "2.54cm" gives 1440.
                    width =  (int) (ToDouble (e.TempString1)*  14400.0 / 254.0);
    	        }
                else if (OurCmp (tmp, "cm")) {
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    width= (int) (ToDouble (e.TempString1) * 1440.0 * 100.0 / 254.0);
    	        }
                else if (OurCmp (tmp, "em") || OurCmp (tmp, "ex")) {
                    Boolean isEx = OurCmp (tmp, "ex");
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    // With ResolveEm, em uses the current group's point size, or the first HtsFont
                    // size when that is 0, e.g. 2em at 10pt gives 400; otherwise 12pt is assumed
                    // and pIsEm is raised.
                    if (ResolveEm) {
                        float size1 = (html != null) ? html.group[html.GroupLevel].PointSize : 0;
                        if (size1 == 0) size1 = e.HtsFont[0].PointSize;
                        width = (int) (size1 * 20 * ToDouble (e.TempString1));
                    }
                    else {
                        width = (int) (ToDouble (e.TempString1) * 12.0 * 20.0);
                        pIsEm = true;
                    }
                    // An ex is taken as a quarter of an em, e.g. 2ex at 10pt gives 100.
                    if (isEx) 
                        width /= 4;
    	        }
                else if (OurCmp (tmp, "px")) {
                    e.TempString1 = e.TempString1.Substring(0, len - 2);
                    val =  ToInt (e.TempString1);
                    if (horz) 
                        width = ScrToTwipsX (val);
                    else 
                        width = ScrToTwipsY (val);
    	        }
    	        else {
                    // An unknown suffix keeps only the leading numeric part as screen units, e.g.
                    // "50%" with HandlePercentage off gives 50.
                    len = e.TempString1.Length;
    		        for (i = 0; i < len; i++) {
    		            if ((e.TempString1[i] < '0' || e.TempString1[i] > '9') &&
					        e.TempString1[i] != '.' && e.TempString1[i] != ',') break;
    		        }
                    if (i > 0 && i<len) e.TempString1 = e.TempString1.Substring(0, i);
                    val =  ToInt (e.TempString1);
                    if (horz) 
    		            width = ScrToTwipsX (val);
	                else  
                        width = ScrToTwipsY (val);
    	        }              
	        }
    	    else {
                val =  ToInt (e.TempString1);
    	        if (horz) 
                    width = ScrToTwipsX (val);
    	        else  
                    width = ScrToTwipsY (val);
    	    }
            return width;
        }

        /// <summary>
        /// Reads one property from an inline CSS string, where ':' assigns and ';' separates;
        /// returns false when the property is missing or empty.
        /// </summary>
        internal bool ExtractSpanStyleAttrib(string args, string locate, out string OutText)
        {
            Boolean good = false;

            // Entity-encoded quotes are removed before parsing, so font names wrapped in &quot;
            // read as plain words.
            if (args.IndexOf ("&quot;") >= 0) {
                args = args.Replace ("&quot;", "");
            }

            good = ExtractHtmlAttrib2(args, locate, out OutText, ':', ';');
            // Empty values count as missing, which also keeps OutText[0] below in range.
            if (good && OutText.Length == 0) good = false;
            // Quotes are not parsed in ';' mode, so a value such as "'Arial'" is unwrapped here to
            // "Arial".
            if (good && OutText[0] == '\'') {
                int len = OutText.Length;
                if (len > 1 && OutText[len - 1] == '\'')
                    OutText = OutText.Substring(1, len-2);
            }
            return good;
        }

        /// <summary>
        /// Reads an HTML tag attribute: '=' assigns, and with no delimiter an unquoted value ends
        /// at the next space.
        /// </summary>
        internal bool ExtractHtmlAttrib (string args, string locate, out string OutText) 
        {
            return ExtractHtmlAttrib2(args, locate, out OutText, '=', (char) 0);
        }

        /// <summary>
        /// Finds locate in args and returns its value. A fresh args string is split fully into the
        /// AttrString and AttrValue cache, so later lookups with the same string and separators
        /// only compare names, case-insensitively.
        /// </summary>
        internal bool ExtractHtmlAttrib2 (string args, string locate, out string OutText, char AssignChar, char delim) 
        {
            string words;
            string word = "";
            Boolean found = false;

            OutText = "";
            if (args == null) args = "";
            // The cache is used when args is equal by value to the last parsed string and both
            // separators match.
            if (args == AttrArgs && AttrAssignChar == AssignChar && AttrDelim == delim && AttrCount < 30) {
                for (int i = 0; i < AttrCount; i++) {
                    if (string.Compare(locate, AttrString[i], true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
                        OutText = AttrValue[i];
                        if (locate == "style")
                            OutText = OutText.ToLower();
                        return true;
                    }
                }
                return false;
            }
            // The cache is reset before parsing, so it always describes the most recent args.
            AttrArgs = args;
            AttrAssignChar = AssignChar;
            AttrDelim = delim;
            AttrCount = 0;

            int len;
            int pos = 0;
            while ((len = ExtractNextPair (args.Substring(pos), out words, out OutText, AssignChar, delim)) > 0) {
                // At most 29 pairs are cached; later pairs are still checked against locate.
                if (AttrCount+1 < 30) {
                    AttrString[AttrCount] = words;
                    AttrValue[AttrCount] = OutText;
                    AttrCount++;
                }

                // The first pair with a matching name wins; later duplicates are cached but not
                // returned.
                if (found == false && OurCmp (words, locate)) {
                    word = OutText;
                    found = true;
                }
                pos += len;
            }
            if (found) {
                OutText = word;
                // A style value is lower-cased on both paths, so callers compare CSS in lower
                // case.
                if (locate == "style")
                    OutText = OutText.ToLower();
               // An attribute present with an empty value returns false on this path.
               return (OutText.Length > 0);
            }
            OutText = "";
            return false;
        }

        // Returns zero if nothing could be found, else the number of chars consumed.
        internal int ExtractNextPair (string str, out string CurWord, out string value, char AssignChar, char delim)
        {
            // Parses one name/value pair from the start of str. The name ends at AssignChar, '='
            // or a space; a quoted value is read up to its closing quote unless delim is ';', and
            // an unquoted value ends at delim, or at a space when delim is '\0'.
            int pos = 0;
            int len;
            int start, wordLen;
            char wdelim = '"';
            char wdelim2 = '\'';
            char wordDelim = (char) 0;
            bool WordDelimChar = false;
            bool DelimFound = false;

            CurWord = value = "";
            len = str.Length;
            if (len == 0) return 0;
            while (pos < len && (str[pos] == ' ' || str[pos] == ';' || str[pos]=='\t' || str[pos] == 255)) pos++;
            // A string made only of skip characters yields no pair.
            if (pos == len) return 0;
            start = pos;
            while (pos < len && str[pos] != AssignChar && str[pos] != '=' && str[pos]!=' ')
                pos++;
            wordLen = pos - start;
            CurWord = str.Substring(start, wordLen);

            // A name with nothing after it is returned with an empty value, and the consumed
            // length still moves the caller on.
            if (pos == len) return (pos);

            while (pos < len && str[pos] == ' ') pos++;
            if (pos == len) return (pos);
	        // A name that is not followed by an assign character, e.g. a bare "checked", is
	        // returned with an empty value.
	        if (str[pos] != AssignChar && str[pos] != '=') return (pos);
	        else 
                pos++;
            while (pos < len && str[pos] == ' ') pos++;
            if (pos == len) return (pos);
	        // In CSS mode (';') quotes are kept as part of the value, so a quoted value runs up to
	        // the ';'.
	        if (str[pos] == wdelim || str[pos] == wdelim2) {
		        if (delim != ';') {
		            WordDelimChar = true;
		            wordDelim = str[pos];
	                pos++;
		        }
	        }

	        start= pos;
	        // Outside quotes wordDelim is '\0', so the scan also stops at a NUL character.
	        while (pos < len && str[pos] != wordDelim) {
		        if (!WordDelimChar) {
		            if (delim == '\0' && str[pos] == ' ') {
			            break;
		            }
            		if (str[pos] == delim) {
			            DelimFound = true;
			            break;
		            }
		        }
                pos++;
            }
            wordLen = pos - start;
            value = str.Substring(start, wordLen);

            // The closing quote and one trailing delimiter are consumed, so the next call starts
            // at the following pair.
            if (pos < len && str[pos] == wordDelim) pos++;
            if (pos < len && delim != '\0' && str[pos] == delim) {
		        pos++;
		        DelimFound = true;
	        }

            // In CSS mode, any text left before the next ';' is skipped, so stray characters
            // cannot start a new pair.
            if (!DelimFound && delim != '\0' && delim == ';') {
		        for (; pos < len; pos++) {
		            if (str[pos] == delim) {
			            pos++;
			            break;
		            }
		        }
	        }
	        // E.g. in "width=\"100\" height=20" the first call returns name "width", value "100"
	        // and 11, the index just after the closing quote.
	        return (pos);            
        }

        /// <summary>
        /// Returns the border width that GetStyBorder reads from a border description, or 0 when it
        /// finds no border.
        /// </summary>
        internal int ExtractBorderWidth (hc.ClsHtml html, string BorderWidth) 
        {
            bool found = false, bottomBorder;
            int width;
            Color pen;
            string tmp = BorderWidth;

            GetStyBorder (html, tmp, out found, out width, out bottomBorder, out pen);
            if (found)
                return width;
            return 0;
        }
    }
}
