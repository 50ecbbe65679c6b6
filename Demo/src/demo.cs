using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using CalvoTia;
using CalvoTia.TE;
using CalvoTia.PD;
using System.IO;
using Demo;
using System.Runtime.InteropServices;

namespace Demo {
    public class Demo : System.Windows.Forms.Form
    {
        internal const int MAX_CTLS = 10;
        internal struct StrCtl {
            internal bool InUse;                  // control is open
            internal int x, y, width, height;     // position and width
            internal bool WordWrap;               // TerWordWrap
            internal bool PageMode;               // TerPageMode
            internal bool PrintViewMode;          // TerPrintViewMode
            internal bool FittedView;             // TerFittedView
            internal bool ShowRuler;              // TerShowRuler
            internal bool ShowVRuler;             // TerShowVRuler
            internal bool ShowStatusBar;          // TerStatusBar
            internal bool ShowToolBar;            // TerToolBar
            internal bool VertScrollBar;          // TerVertScrollBar
            internal bool HorzScrollBar;          // TerHorzScrollBar
            internal bool ShowMenu;               // display form's menu
            internal bool BorderMargin;           // TerBorderMargin
            internal bool ReadOnlyMode;           // TerFlags6(true, 33554432);
            internal Form form;                   // form handle
            internal Tern toc;                    // control handle
            internal string file;                 // file being edited
        }
        internal StrCtl[] ctl = new StrCtl[MAX_CTLS];
        internal int CurCtl;                      // slot in ctl being displayed, -1 if none
        internal int PageCount;                   // TerPaginate - total pages in formatted text
        internal Tern CurToc;                     // control used by PreviewPrintPage
        internal int ObjId;
        internal int fid1;
        internal int fid2;
        internal int FrameId = 0;
        internal byte[] TempBytes = null;
        internal string TempStr = null;

        public const int IDM_OPEN         = 1;
        public const int IDM_CLOSE        = 2;
        public const int IDM_OTHER        = 3;
        public const int IDM_PAGE_MODE    = 4;
        public const int IDM_FITTED_VIEW  = 5;
        public const int IDM_FIELD        = 6;
        public const int IDM_SEARCH       = 7;
        public const int IDM_SHOW_FRAMES  = 8;
        public const int IDM_PREVIEW_SCR  = 9;
        public const int IDM_PREVIEW_PRT  = 10;
        public const int IDM_PRINT        = 11;
        public const int IDM_DEBUG        = 12;
        public const int IDM_SAVE_PDF     = 13;
        public const int IDM_TEST1        = 14;
        public const int IDM_TEST2        = 15;
        public const int IDM_TEST3        = 16;
        public const int IDM_TEST4        = 17;
        public const int IDM_TEST5        = 18;
        public const int IDM_TEST6        = 19;
        public const int IDM_TEST7        = 20;
        public const int IDM_TEST8        = 21;
        public const int IDM_TEST9        = 22;
        public const int IDM_TEST10       = 23;
        public const int IDM_SAVE_HTML    = 24;
        public const int IDM_EMBED_CONTROL= 25;
        public const int IDM_READ_HTML    = 26;
        public const int IDM_USE_TWIPS    = 27;
        public const int IDM_USE_DOC      = 28;
        public const int IDM_WRITE_DOC    = 29;
        public const int IDM_SAVE_DOCX    = 30;
        public const int IDM_SAVE_RTF     = 31;

		private System.ComponentModel.Container components = null;

        internal DmoPrint DlgPrint = null; 
        internal tc.StrPrint print = new tc.StrPrint();
        ///////////////////////////////////////////////////////////////////////
        // Demo constructor 
        ///////////////////////////////////////////////////////////////////////
        public Demo()
        {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            Menu = BuildMenu();
            for (int i = 0; i < MAX_CTLS; i++)
            {
                ctl[i] = new StrCtl();
                ctl[i].x = 30;                        // default position of window
                ctl[i].y = 50;
                ctl[i].width = 650;                   // and width
                ctl[i].height = 900 ;
                ctl[i].PageMode = ctl[i].PrintViewMode = ctl[i].WordWrap = true;
                ctl[i].ShowRuler = ctl[i].ShowVRuler = ctl[i].ShowStatusBar = ctl[i].ShowToolBar = true;
                ctl[i].ShowMenu = true;
                ctl[i].VertScrollBar = ctl[i].HorzScrollBar = true;
                ctl[i].BorderMargin = true;
                ctl[i].file = "demo.rtf";             // default file
            }
		}

        ///////////////////////////////////////////////////////////////////////
        // Clean up any resources being used
        ///////////////////////////////////////////////////////////////////////
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            //
            // Demo
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(472, 273);
            this.Name = "Demo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "TE Developer's Kit";
            Load += new System.EventHandler(Demo_Load);

        }
                
        [STAThread]
        static void Main()
        {
            string LicenseKey;
            string[] Args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < Args.Length; i++)
            {
                LicenseKey = Args[i];
                if (LicenseKey.StartsWith("/key:"))
                    Tern.TerSetLicenseKey(LicenseKey.Substring(5));
            }

            Application.Run(new Demo());
        }

        ///////////////////////////////////////////////////////////////////////
        // Respond to a paint background event.
        ///////////////////////////////////////////////////////////////////////
        protected override void OnPaintBackground(PaintEventArgs ev)
        {
            base.OnPaintBackground(ev);
        }

        ///////////////////////////////////////////////////////////////////////
        // Write string to file.   
        // Returns true if successful.
        ///////////////////////////////////////////////////////////////////////
        private bool WriteToFile(string file, string OutData)
        {
            bool ret = false;
            StreamWriter ts = null;
            try
            {
                if ((ts = new StreamWriter(file)) != null)
                {
                    ts.Write(OutData);
                    ts.Close();
                    ret = true;
                }
            }
            catch (Exception) {
            }

            return ret;
        }

        private bool WriteToFileBytes(Tern tern, string file, string text)
        {
            int i;
            int len = text.Length;
            byte[] s = new byte[len];
            for (i = 0; i < len; i++)
                s[i] = (byte)text[i];

            tern.TerMemToFileBytes(file, s);
            return true;
        }

        ///////////////////////////////////////////////////////////////////////
        // Select one of the control forms to use
        ///////////////////////////////////////////////////////////////////////
        internal int SelectControl()
        {
            int i;
            int SelCount = 0;

            CurCtl = -1;
            for (i = 0; i < MAX_CTLS; i++)
            {
                if (ctl[i].InUse && ctl[i].toc != null)
                {
                    CurCtl = i;
                    SelCount++;
                }
            }
            if (SelCount <= 1)      // only one form active
                return CurCtl;

            CurCtl = -1;
            DmoSelect dlg = new DmoSelect(this);
            DialogResult dlgResult = dlg.ShowDialog();
            dlg.Dispose();

            return CurCtl;
        }
    

        internal void DemoTest1(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            tern.OurPrintf("result: ", tern.TerInsertTiffPicts("test_multipage.tif", null, true));
        }

        internal void DemoTest2(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            tern.SelectTerText(139, 34, 144, 0, true);      
            tern.TerSetFlags11(true, 2097152);        
            tern.TerDeleteBlock(true);                      
            tern.TerSetFlags11(false, 2097152);       
            tern.TerRepaginate(true);                       
        }

        internal void BreakByPages(Tern tern, int NumOutFiles)
        {
            int line, glin;
            int g = 0;
            int i;
            bool PosCorrected = false;
            int PagesProcessed = 0;
            string file = "file";
            string LineText;
            int[] LineInfo;
            int npages = tern.TerGetParam(5);
            // Pages per file for each output chunk; with npages 120 and NumOutFiles 3 this gives 1
            // + 40 = 41, but the next line always replaces it with 50.
            int PagesPerFile = 1 + npages / NumOutFiles;
			// Overrides the computed value, so NumOutFiles only matters through the division above
			// and a zero NumOutFiles still throws before this line.
			PagesPerFile = 50;
            // Each pass writes the leading chunk to its own file, deletes that chunk from the
            // document and repaginates, so page numbers restart near zero on the next pass.
            while (true) {
                int TotPages = tern.TerGetParam(5);
                int len = tern.TerGetParam(1);
                bool NoBreak = false;
                tern.OurPrintf("FileNum/NumPages: ", g, TotPages);
                line = 0;
                glin = 0;
                int find = PagesPerFile;
                // When the remaining document is no longer than one chunk, the search is skipped
                // and NoBreak stays false, so the whole rest goes to the last file.
                if (find < TotPages)       
                    while (true) {
                        if (find >= TotPages)
                            break;
                        line = tern.TerGetPageFirstLine(find - 1);
                        // A page whose first line has a nonzero value for line parameter 6 or 7 is
                        // not used as a split point; the break moves one page later instead.
                        if (tern.TerGetLineParam(line, 6) > 0) {
                            find++;
                            continue;
                        }
                        if (tern.TerGetLineParam(line, 7) > 0) {
                            find++;
                            continue;
                        }
                        // The selection ends at the first line of page find, so the chunk holds
                        // pages 0 to find-1 of what remains.
                        line = tern.TerGetPageFirstLine(find);
                        glin = 0;
                        NoBreak = true;
                        tern.OurPrintf("num pages in this file: ", find);
                        break;
                    }
                // No usable split point was found, so the selection runs to the last line and this
                // pass is the final one.
                if (!NoBreak) {
                    line = len - 1;
                    glin = tern.TerGetLine(line, out LineText, out LineInfo);
                    // The final file holds whatever the first count of pages has not yet covered.
                    find = npages - PagesProcessed;
                    PosCorrected = true;
                }
                // The section's first page number is set to the running page count so the written
                // chunk keeps its numbering, and the returned old value is put back right after
                // the RTF is taken.
                int save = tern.TerSetSectFirstPage(0, PagesProcessed + 1, npages);
                tern.SelectTerText(0, 0, line, glin, false);
                string RtfTxt = tern.TerGetRtfSel();
                tern.TerSetSectFirstPage(0, save, 0);
                PagesProcessed += find;
                int len2 = RtfTxt.Length;
                byte[] bytes = new byte[len2];
                // Each char is cut to its low byte, so only text whose characters are all below
                // 256 is written unchanged.
                for (i = 0; i < len2; ++i)
                    bytes[i] = (byte)RtfTxt[i];
                g++;
                tern.TerMemToFileBytes(file + g.ToString() + ".rtf", bytes);
                // The last chunk has been written and nothing is left to delete.
                if (PosCorrected)
                    break;
                int mi = 0;
                // Finds the first line whose paragraph parameter 8 has neither bit of 12288 set;
                // the deletion starts there so that earlier lines with those bits are kept.
                for (i = 0; i < line; i++) {
                    int param = tern.TerGetParaParam(i, false, 8);
                    if ((param & 12288) != 0)
                        continue;
                    mi = i;
                    break;
                }
                // If every line before the split has those bits set, nothing is deleted, and the
                // next pass sees the same document.
                if (mi < line) {
                    tern.SelectTerText(mi, 0, line, glin, false);
                    tern.TerDeleteBlock(true);            
                    tern.TerRepaginate(true);
                }
            }
            // The deletions were only a means of splitting, so the document is marked unchanged.
            tern.TerSetModify(false);
        }

        internal void DemoTest3(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            int g;
            int glin = 0;
            int line = 0;
            int ypos = 0;
            int i;
            int NumPagesPerFile = 3;
            string file = "file";

            tern.ReadTerFile("test.rtf");
            tern.TerRepaginate(true);
            tern.OurPrintf("file count: ", NumPagesPerFile);
 
            int TotPages = tern.TerGetParam(5);
            // Despite its name, NumPagesPerFile also sets the number of files written; it is
            // capped at the page count so no file starts past the last page.
            if (TotPages < NumPagesPerFile)
                NumPagesPerFile = TotPages;

            for (g = 0; g < NumPagesPerFile; g++) {
                // Each file covers three pages: file g takes pages 3g up to 3g+2, so file 1 is
                // pages 0-2 and file 2 is pages 3-5.
                int first = g * 3;
                int end = (g + 1) * 3;
                line = tern.TerGetPageFirstLine(first);
                ypos = 0;
                // The end point is the first line of the next chunk when that page exists;
                // otherwise it is the last line and the value read from its line parameter 3.
                if (end < TotPages) {
                    glin = tern.TerGetPageFirstLine(end);
                    ypos = 0;
                } else {
                    glin = tern.TerGetParam(1) - 1;
                    ypos = tern.TerGetLineParam(glin, 3);
                }
                tern.SelectTerText(line, 0, glin, ypos, false);
                string RtfTxt = tern.TerGetRtfSel();
                int len2 = RtfTxt.Length;
                byte[] bytes = new byte[len2];
                // Characters are cut to their low byte, the same as in BreakByPages.
                for (i = 0; i < len2; ++i)
                    bytes[i] = (byte)RtfTxt[i];
                tern.TerMemToFileBytes(file + (g + 1).ToString() + ".rtf", bytes);
            }
        }

        internal void DemoTest4(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            tern.TerLoadExtFont("Ecliptic BRK", @"l:\fonts\ecliptic.ttf", false);
            tern.TerLoadExtFont("Baroque Script", @"l:\fonts\BaroqueScript.ttf", false);
            tern.TerLoadExtFont("Eager Naturalist", @"l:\fonts\EagerNaturalist.ttf", false);
            tern.TerLoadExtFont("Mail Ray Stuff", @"l:\fonts\mailrays.ttf", false);
            tern.TerLoadExtFont("Pirulen", @"l:\fonts\pirulen.ttf", true);
        }

        internal void DemoTest5(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            tern.TerCreateTable2 (3, 2, true, true);
            tern.TerPosTable (0, 0, 0, 0, false);
            tern.InsertTerText("first cell", false);
            tern.TerPosTable (0, 0, 1, 0, false);
            tern.InsertTerText("second cell", false);
            tern.TerRepaginate(true);
        }

        internal class Win64 
        {
            [DllImport("rpw15.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal extern static int RpsSetLicenseInfo(string LicKey, string LicNum, string company);

            [DllImport("rpw15.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal extern static IntPtr RpsNewSession();

            [DllImport("rpw15.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal extern static bool RpsEndSession(IntPtr id);

            [DllImport("rpw15.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal extern static bool RpsConvertFile(IntPtr id, string RtfFile, string PdfFile);

            [DllImport("rpw15.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal extern static IntPtr RpsConvertBuffer(IntPtr id, string RtfString, Int32 RtfStringLen, out Int32 OutBufLen);

            [DllImport("rpw15.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
            internal extern static bool RpsHandleToStr(byte[] PdfBytes, Int32 PdfBytesLen, IntPtr hMem);
        }


        internal void DemoTest6(Form form, Tern tern)
        {
            // The three strings are placeholders that must be replaced with real values before the
            // conversion runs with a license.
            int err = Win64.RpsSetLicenseInfo("YOUR-LICENSE-KEY", "YOUR-LICENSE-NUMBER", "YOUR-COMPANY");

            IntPtr id = Win64.RpsNewSession();
            String RtfStr = "{\\rtf1 this is a \\b test \\b0 RTF string\\par}";
            int OutBufLen = 0;
            // The length passed is in characters, which matches the ANSI byte count only for
            // single-byte text such as this sample string.
            IntPtr hMem = Win64.RpsConvertBuffer(id, RtfStr, RtfStr.Length, out OutBufLen);
            if (hMem != IntPtr.Zero)
            {
                // The buffer is sized from OutBufLen as reported by the conversion call, and the
                // handle's bytes are copied into it.
                byte[] PdfBytes = new byte[OutBufLen];
                bool ret = Win64.RpsHandleToStr(PdfBytes, OutBufLen, hMem);
            }
            // The session is ended on every path, including when the conversion returns a null
            // handle.
            Win64.RpsEndSession(id);
        }

        internal void DemoTest7(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            tern.TerSetDefListFormat(0, 0, "~1~.");
            tern.TerSetDefListFormat(1, 4, "~2~.");
            tern.TerSetDefListFormat(2, 2, "~3~.");
            // Levels 3 and 4 pass a single control character as the format string instead of a
            // "~n~." pattern.
            tern.TerSetDefListFormat(3, 23, new String((char)0x01, 1));
            tern.TerSetDefListFormat(4, 23, new String((char)0x03, 1));
        }

        internal void DemoTest8(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            ContextMenu cm = new ContextMenu();
            MenuItem item;

            item = new MenuItem();
            item.Text = "first";
            cm.MenuItems.Add(item);

            item = new MenuItem();
            item.Text = "second";
            cm.MenuItems.Add(item);

            tern.ContextMenu = cm;
        }
        internal void DemoTest9 (Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            tern.TerEnableDashes (32, 3, true);
        }
        //Test select frame of a text box including multiple-text box shape
        internal void DemoTest10(Form form, Tern tern)
        {
            if (tern == null) return;      // no editor window is open
            Rectangle r = tern.Bounds;
            int par = tern.TerGetParam(16);
            // A nonzero value means the cursor line belongs to a text-box frame; zero sends the
            // search on to the font at the cursor, which may be a picture object.
            int FrameId = tern.TerGetLineParam(par, 7);
                
            if (FrameId == 0)
            {
                int line = tern.TerGetParam(17);
                int Font = tern.TerGetCurFont(par, line);
                // Font parameter 11 equal to 1 marks a picture, and parameter 9 then holds its
                // frame id, with 0 meaning no frame.
                if (tern.TerGetFontParam(Font, 11) == 1)
                {
                    FrameId = tern.TerGetFontParam(Font, 9);
                    if (FrameId > 0)
                    {
                        tern.OurPrintf("frame id of a non-text-box object: ", FrameId);
                    }
                    else
                    {
                        tern.OurPrintf("frame not selected");
                    }
                }
                else
                {
                    tern.OurPrintf("not a picture");
                }

                
            }
            else
            {
                tern.OurPrintf("frame id of the text-box: ", FrameId);
            }
        }

        //Test add custom bullet defintions.
        private bool AddCustomBullets(Tern tern)
        {
		    tern.TerRemoveAllBullets (false);    // remove all currently installed bullet definitions
		    // Each bullet is given as a character code in the private-use range together with its
		    // symbol font; only the last call passes true.
		    tern.TerAddBullet (0xF0B7, "Symbol", false);
		    tern.TerAddBullet (0xF0A1, "Wingdings", false);
		    tern.TerAddBullet (0xF0A3, "Wingdings 2", false);
		    tern.TerAddBullet (0xF053, "Wingdings 2", false);
	        tern.TerAddBullet (0xF052, "Wingdings 2", true);

		    return true;
	    }

        internal void DemoStressTest(Form form, Tern tern)
        {
        }


        //Test the following:
        //1. TerGetLocatedFieldParam and TerLocateField
        //2. TerSetCurSpecType and TerUnlinkField.
            
        internal void DemoOther2(Form form, Tern tern)
        {
            int prev = 0; 
            int prev_y = 0; 
            int loop, curpos;
            int yCurPos = 0;

            //outter loop to locate field that name is "0002"
            for (loop=0; tern.TerLocateField((loop == 0 ? 0 : 2), "0002", false, false);loop++)
            {
                tern.GetTerCursorPos (out curpos, ref yCurPos);

                // The search wraps around, so finding the same cursor position a second time means
                // every match has been visited.
                if (prev == curpos && prev_y == yCurPos)
                {
                    //traversal back to begining position
                    tern.OurPrintf("loop found");
                    break;
                }

                tern.OurPrintf("0002: ", curpos, yCurPos);

                prev = curpos;                 //record last position
                prev_y = yCurPos;

                //inner loop to locate field that name is "0001"
                for (bool first = true; tern.TerLocateField((first?0:2), "0001", false, false); )
                {
                    tern.GetTerCursorPos(out curpos, ref yCurPos);

                    // prev also holds the last "0002" match, so an inner search that lands back on
                    // it also counts as a completed cycle.
                    if (prev == curpos && prev_y == yCurPos)
                    {
                        //traversal back to begining position
                        tern.OurPrintf("loop found");
                        break;
                    }

                    tern.OurPrintf("   0001: ", curpos, yCurPos);

                    prev = curpos;    //record last position
                    prev_y = yCurPos;

                    first = false;
                }//inter for

                tern.OurPrintf("   no more 0001");        
            }

            tern.OurPrintf("no more 0002");
        }

        ///////////////////////////////////////////////////////////////////////
        // Preview - Screen demo
        ///////////////////////////////////////////////////////////////////////
        internal void DemoPreviewScr(Form form, Tern toc)
        {
            int CurPage, dwidth, dheight, ArrIndex, width, height;
            int LocOffset, newOffset;

            toc.TerGetPagePos(out ArrIndex, out CurPage);
            toc.TerGetPageOrientEx(ArrIndex, out width, out height);
            Rectangle r = ClientRectangle;
            dwidth = r.Width;
            dheight = r.Height;
            // The preview width is scaled so the page keeps its aspect ratio at the full client
            // height; a 12240 by 15840 page in a 400 pixel high area gives 309 pixels.
            newOffset = dheight * width / height;
            LocOffset = (dwidth - newOffset) / 2;
            // A page wider than the window in proportion would give a negative offset; it is
            // clamped so the preview starts at the left edge.
            if (LocOffset < 0)
                LocOffset = 0;
            r = new Rectangle(LocOffset, 0, newOffset, dheight);
            // The Graphics made from the window handle is disposed below; the drawing is not kept,
            // so the next repaint erases it.
            Graphics gr = Graphics.FromHwnd(Handle);
            gr.FillRectangle(Brushes.White, r);
            toc.TerPrintPreview(gr, r, -1, true);
            gr.DrawRectangle(Pens.Black, r);
            gr.Dispose();
        }

        internal void DemoPreviewScr2(Form form, Tern tern)
        {
            int CurPage, ArrIndex, width, height;
            tern.TerGetPagePos(out ArrIndex, out CurPage);
            tern.TerGetPageOrientEx(ArrIndex, out width, out height);
            Rectangle r = ClientRectangle;
            int dwidth = r.Width;
            int dheight = r.Height;
            int newOffset = dheight * width / height;
            int LocOffset = (dwidth - newOffset) / 2;
            if (LocOffset < 0)
                LocOffset = 0;
            r = new Rectangle(LocOffset, 0, newOffset, dheight);
            // The source rectangle converts the page size from twips to 300 dpi pixels: 12240
            // twips times 300 over 1440 gives 2550.
            RectangleF eye = new RectangleF(0, 0, width * 300f / 1440f, height * 300f / 1440f);
            Graphics gr = Graphics.FromHwnd(Handle);
            gr.FillRectangle(Brushes.White, r);
            Metafile mf = tern.TerPageMetafile(ArrIndex);
            gr.DrawImage(mf, r, eye, GraphicsUnit.Pixel);
            gr.DrawRectangle(Pens.Black, r);
            gr.Dispose();
        }

        ///////////////////////////////////////////////////////////////////////
        // Preview - Printer
        ///////////////////////////////////////////////////////////////////////
        internal void DemoPreviewPrt(Form form, Tern toc)
        {
            PrintDocument pw = new PrintDocument();
            pw.PrinterSettings = new PrinterSettings();
            pw.DefaultPageSettings = new PageSettings(pw.PrinterSettings);
            pw.DocumentName = "Test Preview";
            pw.PrintPage += new PrintPageEventHandler(PreviewPrintPage);
            // PreviewPrintPage has no parameter for the control, so it reads the control from this
            // field while Print runs.
            CurToc = toc;                       // save for PreviewPrintPage
            pw.Print();
            pw.Dispose();
        }

        private void PreviewPrintPage(System.Object sender, PrintPageEventArgs ev)
        {
            int width, height, WidthHundredths, HeightHundredths;
            int pos_x, pos_y;
            Graphics gr = ev.Graphics;
            Tern toc = CurToc;
            // Pixel units are needed because the rectangle below is built from DpiX and DpiY.
            gr.PageUnit = GraphicsUnit.Pixel;
            int ArrIndex, CurPage;
            toc.TerGetPagePos(out ArrIndex, out CurPage);
            bool bIsLandscape = toc.TerGetPageOrientEx(ArrIndex, out width, out height);
            if (bIsLandscape)                //landscape
            {
                // Logic units are hundredths of an inch
                WidthHundredths = (int)(width * 100 / 1440);         // convert to hundredths
                HeightHundredths = (int)(height * 100 / 1440);
            }
            else
            {
                // Width and height are swapped for this result of TerGetPageOrientEx; the same
                // flag is negated when Landscape is set below.
                WidthHundredths = (int)(height * 100 / 1440);         // convert to hundredths
                HeightHundredths = (int)(width * 100 / 1440);
            }

            // Try to find a custom paper size having the same dimensions as this document...
            PrinterSettings ps = ev.PageSettings.PrinterSettings;
            bool FoundSize = false;
            // The loop does not stop at a match, so the last matching entry is the one used.
            foreach (PaperSize p in ps.PaperSizes)
            {
                if (p.Width == WidthHundredths && p.Height == HeightHundredths)
                {
                    // The printer has a PaperSize entry this same size...
                    ev.PageSettings.PaperSize = p;
                    FoundSize = true;
                }
            }
            if (!FoundSize) {                       // Printer doesn't have this size...
                // Add a custom size...
                ev.PageSettings.PaperSize = new PaperSize("custom", WidthHundredths, HeightHundredths);
            }

            ev.PageSettings.Landscape = !bIsLandscape;

            Rectangle r = new Rectangle(0, 0, 0, 0);
            toc.TerGetPrinterHiddenXY(gr, out pos_x, out pos_y);
            // Negative printer offsets move the drawing back by the hardware margin, so position
            // 0,0 lands on the paper edge.
            r.X = -pos_x;
            r.Y = -pos_y;
            // Twips become device pixels by multiplying by DPI over 1440; 12240 twips at 600 dpi
            // gives 5100.
            r.Width = (int)(gr.DpiX * width / 1440);      // size is actual size
            r.Height = (int)(gr.DpiY * height / 1440);
            gr.PageUnit = GraphicsUnit.Pixel;
            toc.TerPrintPreview(gr, r, -1, true);

            // This example prints a single page only...
            ev.HasMorePages = false;
        }
        private void CallTerMergePrint()
        {
            PrintDocument pw = null;
            // When the text comes from a file, the input type and file name are set; otherwise
            // print keeps whatever earlier runs left in it.
            if (!DlgPrint.FileInString.Checked)
            {
                print.InputType = 'F';
                print.file = DlgPrint.FileName.Text;
            }

            print.rect = new Rectangle(ToInt(DlgPrint.RectX), ToInt(DlgPrint.RectY), ToInt(DlgPrint.RectWidth), ToInt(DlgPrint.RectHeight));

            if (DlgPrint.SpecPrinter.Checked)
            {
                pw = new PrintDocument();
                pw.DocumentName = "Test of TerMergePrint function";
                pw.PrinterSettings = new PrinterSettings();
                pw.DefaultPageSettings = new PageSettings();
                print.IsPrinter = true;

                print.FullPage = DlgPrint.FullPage.Checked;
                if (print.FullPage)
                {
                    PageSettings ps = pw.DefaultPageSettings;
                    int WidthHundredths = ps.PaperSize.Width;
                    int HeightHundredths = ps.PaperSize.Height;
                    // Hundredths of an inch become twips by multiplying by 1440 over 100; 850
                    // gives 12240. The negative width and height are passed to TerMergePrint as
                    // given.
                    WidthHundredths = WidthHundredths * 1440 / 100; 
                    HeightHundredths = HeightHundredths * 1440 / 100;
                    print.rect = new Rectangle(0, 0, -WidthHundredths, -HeightHundredths); // don't use e.MarginBounds;
                }
                pw.PrintPage += new PrintPageEventHandler(PrintOnePage);
                print.gr = null;
            }
            else if (DlgPrint.SpecScreen.Checked)
            {
                print.IsPrinter = false;
                print.gr = Graphics.FromHwnd(Handle);
                if (DlgPrint.FullPage.Checked)
                {
                    int WidthHundredths = ClientRectangle.Width;
                    int HeightHundredths = ClientRectangle.Height;
                    // Pixels are scaled by 25.4 over DPI; 960 pixels at 96 dpi gives 254.
                    WidthHundredths = (int)(WidthHundredths * 25.4 / print.gr.DpiX);
                    HeightHundredths = (int)(HeightHundredths * 25.4 / print.gr.DpiY);
                    print.rect = new Rectangle(0, 0, WidthHundredths, HeightHundredths); // don't use e.MarginBounds;
                }
            }
            else
            {
                print.gr = null;
                print.IsPrinter = true;
                print.FullPage = DlgPrint.FullPage.Checked;
            }

            // StartPos is read here; in printer mode PrintOnePage later sets it to a negative page
            // count for each following page.
            print.StartPos = DlgPrint.ToInt(DlgPrint.StartPos);
            print.OnePage = DlgPrint.OnePage.Checked;
            print.PrintMarginArea = DlgPrint.PrintMarginArea.Checked;
            print.PrintHiddenText = DlgPrint.PrintHiddenText.Checked;
            // Field names and data are pipe-separated and matched by position, so both lists must
            // have the same number of entries.
            print.MergeFields = "CompanyName|FirstName|LastName|StreetAddress|city|st|zip";
            print.MergeData = "Example Company, Inc.|John|Doe|100 Main Street|Springfield|XX|00000";
            print.parent = this;

            if (DlgPrint.SpecPrinter.Checked)
            {
                // PageCount is reset before printing because PrintOnePage increases it on each
                // page.
                PageCount = 0;
                pw.Print();
            }
            else
            {
                // The screen Graphics was made here, so it is disposed here once the merge print
                // returns.
                Tern.TerMergePrint(ref print);
                if (print.gr != null)
                    print.gr.Dispose();
                print.gr = null;
            }
        }

        private void PrintOnePage(System.Object sender, PrintPageEventArgs ev)
        {
            Graphics gr = ev.Graphics;
            print.gr = ev.Graphics;

            Tern.TerMergePrint(ref print);
            ev.HasMorePages = false;
            // A nonzero NextPos means text is left over, so another page is requested, starting
            // from the page count stored as a negative number.
            if (print.NextPos != 0)
            {
                PageCount++;
                print.StartPos = -PageCount;
                ev.HasMorePages = true;
            }
        }

        internal void DemoPdf(Form form, Tern tern)
        {
            Pdn pdc = new Pdn();
            pdc.LicenseKey = "";
            pdc.Author = "Sample Author";

            int npages = tern.TerGetParam(5);

            pdc.PdcStartDoc("test.pdf");
            // Print preview stays on for the whole loop and is turned off only after the last
            // page.
            tern.TerSetPrintPreview(true);              // prevent Metafile closure by TerPageMetafilePdf
            for (int i = 0; i < npages; i++)
            {
                int w, h;
                tern.TerGetPageOrientEx(i, out w, out h);
                pdc.PdcStartPage(w, h);
                // When a blank page is needed before page i, an empty page of the same size is
                // ended first and a new one is started for the content.
                if (tern.TerPrintBlankPageBefore(i))
                {
                    pdc.PdcEndPage();
                    pdc.PdcStartPage(w, h);
                }
                Metafile mf = tern.TerPageMetafilePdf(i);
                pdc.PdcDrawMetafile(mf, 300, 300);
                mf.Dispose();
                pdc.PdcEndPage();
                // The page count is read again each time because making the metafiles can change
                // the pagination.
                npages = tern.TerGetParam(5);
            }
            tern.TerSetPrintPreview(false);

            pdc.PdcEndDoc();
            Process.Start("test.pdf");
        }




        internal int ToInt(TextBox item)
        {
            return ToInt(item.Text);
        }
 
        internal int ToInt(string txt)
        {
            try
            {
                // Empty or non-numeric text, and values beyond Int32, give 0 instead of an
                // exception.
                return Convert.ToInt32(txt);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        internal bool True(int val)
        {
            if (val != 0)
                return true;

            return false;
        }

		internal void DemoPdfWp(Form form, Tern tern)
        {
        }

        ///////////////////////////////////////////////////////////////////////
        // Something we clicked on the action menu                           // 
        ///////////////////////////////////////////////////////////////////////
        internal void MenuClick(Object sender, EventArgs ev)
        {
            int i, CmdId;
            CmdId = ((OurMenuItem)sender).CmdId;

            if (CmdId == IDM_OPEN)
            {
                for (i = 0; i < MAX_CTLS; i++)
                {
                    // The first free slot is taken; with all MAX_CTLS slots in use the open is
                    // refused.
                    if (!ctl[i].InUse)
                        break;
                }
                if (i == MAX_CTLS)
                {
                    MessageBox.Show("Ran out of open slots!", "Error", MessageBoxButtons.OK);
                    return;
                }
                CurCtl = i;
                DmoOpen dlg = new DmoOpen(this);    // new dmoopen form
                DialogResult button = dlg.ShowDialog();        // show it
                dlg.Dispose();
                if (button == DialogResult.Cancel)
                    return;
                // The open dialog marks the slot as used; if it did not, no editor window is
                // created even after OK.
                if (!ctl[CurCtl].InUse)
                    return;
                DmoTe form = new DmoTe(this);        // new custom form
                form.Show();
            }
            else if (CmdId == IDM_CLOSE)
            {
                // SelectControl returns -1 when nothing is open or when the choice dialog leaves
                // CurCtl at -1, and every branch checks this before indexing ctl.
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    ctl[CurCtl].form.Dispose();
            }
            else if (CmdId == IDM_PAGE_MODE)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    ctl[CurCtl].toc.Command = 674;       // this command will set new state
            }
            else if (CmdId == IDM_FITTED_VIEW)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    ctl[CurCtl].toc.Command = 739;
            }
            else if (CmdId == IDM_FIELD)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    DmoField dlg = new DmoField(this);    // new dmofield form
                    DialogResult button = dlg.ShowDialog();        // show it
                    dlg.Dispose();
                }
            }
            else if (CmdId == IDM_SEARCH)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    DmoSearch dlg = new DmoSearch(this);    // new dmosearch form
                    DialogResult button = dlg.ShowDialog();        // show it
                    dlg.Dispose();
                }
            }
            else if (CmdId == IDM_PRINT)
            {
                if (DlgPrint == null)
                    DlgPrint = new DmoPrint(this);
                DialogResult button = DlgPrint.ShowDialog();
                if (button == DialogResult.OK)
                    CallTerMergePrint();
            }
            else if (CmdId == IDM_SHOW_FRAMES)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    ctl[CurCtl].toc.TerSetFlags3(true, 2097152);     // turn it on
            }
            else if (CmdId == IDM_PREVIEW_SCR) {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoPreviewScr(ctl[CurCtl].form, ctl[CurCtl].toc);
            }
            else if (CmdId == IDM_PREVIEW_PRT)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoPreviewPrt(ctl[CurCtl].form, ctl[CurCtl].toc);
            }
            else if (CmdId == IDM_SAVE_PDF)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoPdf(ctl[CurCtl].form, ctl[CurCtl].toc);
            }
            else if (CmdId == IDM_SAVE_HTML)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    ctl[CurCtl].toc.TerSetOutputFormat(4);
                    ctl[CurCtl].toc.SaveTerFile("new.htm");
                    Process.Start("new.htm");
                }
            }
            else if (CmdId == IDM_SAVE_DOCX)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    ctl[CurCtl].toc.TerSetOutputFormat(8);
                    ctl[CurCtl].toc.SaveTerFile("new.docx");
                    Process.Start("new.docx");
                }
            }
            else if (CmdId == IDM_SAVE_RTF)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    ctl[CurCtl].toc.TerSetOutputFormat(2);
                    ctl[CurCtl].toc.SaveTerFile ("new.rtf");
                    Process.Start("new.rtf");
                }
            }
            else if (CmdId == IDM_READ_HTML) {
                CurCtl = SelectControl();
                if (CurCtl >= 0) {
                    // Flag 1048576 of TerSetFlags4 is set only for the duration of this one read
                    // and then cleared.
                    ctl[CurCtl].toc.TerSetFlags4 (true, 1048576);      
                    ctl[CurCtl].toc.ReadTerFile("test.htm");
                    ctl[CurCtl].toc.TerSetFlags4(false, 1048576);      
                }
            }
            else if (CmdId == IDM_USE_TWIPS)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    ctl[CurCtl].toc.TerSetFlags8 (false, 16384);
                }
            }
            else if (CmdId == IDM_WRITE_DOC)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    ctl[CurCtl].toc.TerSetFlags8(false, 262144);
                }
            }
            else if (CmdId == IDM_USE_DOC)
            {
                /* Replace the following NULL with the license key supplied with this version of the
                   WinRTF DOC Writer Developer's Kit (RPWDEV.EXE).    */
                Tern.TerWrsSetLicenseKey (null);
            }
            else if (CmdId == IDM_EMBED_CONTROL)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                {
                    Tern toc = ctl[CurCtl].toc;
                    Label form = new Label();                  // or check boxes, list boxes, scrolling lists, etc.
                    form.Size = new Size(150, 20);             // or whatever width
                    form.Text = "Test label";
                    toc.TerInsertControl(form, "", 0, 2000, true);
                }
            }
            else if (CmdId == IDM_DEBUG)
                tc.DebugMode = !tc.DebugMode;           // turn it on or off, depending on what it is now
            else if (CmdId == IDM_TEST1)
            {
                // With no open window the test runs with null arguments; tests that need an editor
                // then do nothing.
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                        DemoTest1(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest1(null, null);
            }
            else if (CmdId == IDM_TEST2)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest2(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest2(null, null);
            }
            else if (CmdId == IDM_TEST3)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest3(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest3(null, null);
            }
            else if (CmdId == IDM_TEST4)        // loads external fonts
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest4(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest4(null, null);
            }
            else if (CmdId == IDM_TEST5)        // create table 3 rows and 2 columns
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest5(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest5(null, null);
            }
            else if (CmdId == IDM_TEST6)        // RPS
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest6(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest6(null, null);
            }
            else if (CmdId == IDM_TEST7)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest7(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest7(null, null);
            }
            else if (CmdId == IDM_TEST8)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest8(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest8(null, null);
            }
            else if (CmdId == IDM_TEST9)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest9(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest9(null, null);
            }
            else if (CmdId == IDM_TEST10)
            {
                CurCtl = SelectControl();
                if (CurCtl >= 0)
                    DemoTest10(ctl[CurCtl].form, ctl[CurCtl].toc);
                else
                    DemoTest10(null, null);
            }
            

            // Focus goes back to the editor only if the chosen slot is still in use, since
            // IDM_CLOSE may have just disposed of its form.
            if (CurCtl >= 0 && ctl[CurCtl].InUse)
                ctl[CurCtl].toc.Focus();
        }

        ///////////////////////////////////////////////////////////////////////
        // Something we popup on the action menu                             // 
        ///////////////////////////////////////////////////////////////////////
        internal void SubmenuPopup(Object sender, EventArgs ev)     // popping up any submenu
        {
            OurMenuItem mb = (OurMenuItem)sender;
            Tern toc = null;

            // If a window is active, just use it
            if (CurCtl < 0 || !ctl[CurCtl].InUse)
                CurCtl = SelectControl();

            // Find an open window
            if (CurCtl >= 0)
                toc = ctl[CurCtl].toc;

            // We still might not have found one
            if (toc == null)
                return;

            foreach (MenuItem c in mb.MenuItems)
            {
                // Separators are plain MenuItem objects, so they are skipped before the cast to
                // OurMenuItem.
                if (c.Text == "-") // Ignore separators
                    continue;
                OurMenuItem ourc = (OurMenuItem)c;
                int cmdid = ourc.CmdId;
                if (cmdid == IDM_PAGE_MODE && CurCtl >= 0)
                {
                    ourc.Enabled = toc.TerMenuEnable2(674);
                    ourc.Checked = toc.TerMenuSelect2(674);
                }
                else if (cmdid == IDM_FITTED_VIEW && CurCtl >= 0)
                {
                    ourc.Enabled = toc.TerMenuEnable2(739);
                    ourc.Checked = toc.TerMenuSelect2(739);
                }
                else if (cmdid == IDM_DEBUG)
                {
                    // The Debug Mode item is enabled or disabled by the state of command 739, and
                    // its check mark follows tc.DebugMode.
                    ourc.Enabled = toc.TerMenuEnable2(739);
                    ourc.Checked = tc.DebugMode;
                }
            }

        }

        ///////////////////////////////////////////////////////////////////////
        // Main menu definition                                              // 
        ///////////////////////////////////////////////////////////////////////
        public MainMenu BuildMenu()
        {     
            MainMenu m = new MainMenu();


            AddMenuItem(m.MenuItems, "Open", IDM_OPEN);
            AddMenuItem(m.MenuItems, "Close", IDM_CLOSE);
            OurMenuItem sub1 = AddSubMenu(m.MenuItems, "Other");
            AddMenuItem(sub1.MenuItems, "Page Mode", IDM_PAGE_MODE);
            AddMenuItem(sub1.MenuItems, "Fitted View", IDM_FITTED_VIEW);
            AddMenuItem(sub1.MenuItems, "Print...", IDM_PRINT);
            AddMenuItem(sub1.MenuItems, "Fields...", IDM_FIELD);
            AddMenuItem(sub1.MenuItems, "Search...", IDM_SEARCH);
            AddMenuItem(sub1.MenuItems, "Preview - screen", IDM_PREVIEW_SCR);
            AddMenuItem(sub1.MenuItems, "Preview - printer", IDM_PREVIEW_PRT);
            AddMenuItem(sub1.MenuItems, "Save PDF", IDM_SAVE_PDF);
            AddMenuItem(sub1.MenuItems, "Save HTML", IDM_SAVE_HTML);
            AddMenuItem(sub1.MenuItems, "Save DOCX", IDM_SAVE_DOCX);
            AddMenuItem(sub1.MenuItems, "Save RTF", IDM_SAVE_RTF);
            AddMenuItem(sub1.MenuItems, "Read HTML", IDM_READ_HTML);
            AddMenuItem(sub1.MenuItems, "Embed control", IDM_EMBED_CONTROL);
            AddMenuItem(sub1.MenuItems, "Debug Mode", IDM_DEBUG);
            AddMenuItem(sub1.MenuItems, "Show Frames", IDM_SHOW_FRAMES);
            AddMenuItem(sub1.MenuItems, "Use Twips", IDM_USE_TWIPS);
            AddMenuItem(sub1.MenuItems, "Use DOC", IDM_USE_DOC);
            AddMenuItem(sub1.MenuItems, "Write RTF for DOC", IDM_WRITE_DOC);
            OurMenuItem sub2 = AddSubMenu(sub1.MenuItems, "Other");
            AddMenuItem(sub2.MenuItems, "Test1", IDM_TEST1);
            AddMenuItem(sub2.MenuItems, "Test2", IDM_TEST2);
            AddMenuItem(sub2.MenuItems, "Test3", IDM_TEST3);
            AddMenuItem(sub2.MenuItems, "Test4", IDM_TEST4);
            AddMenuItem(sub2.MenuItems, "Test5", IDM_TEST5);
            AddMenuItem(sub2.MenuItems, "Test6", IDM_TEST6);
            AddMenuItem(sub2.MenuItems, "Test7", IDM_TEST7);
            AddMenuItem(sub2.MenuItems, "Test8", IDM_TEST8);
            AddMenuItem(sub2.MenuItems, "Test9", IDM_TEST9);
            AddMenuItem(sub2.MenuItems, "Test10", IDM_TEST10);


            return (m);
        }

        internal OurMenuItem AddSubMenu(Menu.MenuItemCollection MenuItems, string text)
        {
            OurMenuItem mi = new OurMenuItem();
            mi.Text = text;
            mi.Popup += new EventHandler(SubmenuPopup);
            // Submenu headers are never handled by MenuClick, so 0 is not tested anywhere.
            mi.CmdId = 0;              // never called
            MenuItems.Add(mi);
            return (mi);
        }
    
/*  =====================================================================
   This function adds a single menu item to a menu item. A
   menu item is either an action item or a menu pulldown
   item that contains other menu items.  */
        internal OurMenuItem AddMenuItem(Menu.MenuItemCollection MenuItems, string text, int CmdId, bool ShowShortcut = false, Shortcut shortcut = Shortcut.None)
        {
            OurMenuItem mi = new OurMenuItem();
            mi.Text = text;                         // display text
            mi.Click += new EventHandler(MenuClick);       // if user clicks on this
            mi.CmdId = CmdId;                        // CmdId for this item
            mi.ShowShortcut = ShowShortcut;           // caller can specify
            if (shortcut != Shortcut.None)            // shortcut key
                mi.Shortcut = shortcut;                    // also can do CAplha with OR operator...
            MenuItems.Add(mi);                     // add to the array of existing items
            return mi;
        }

        // If parent is null, nothing is added
        internal void AddSeparator(MenuItem parent)
        {
            // add a separator to this menu
            MenuItem mi = new MenuItem("-");
            if (parent != null)
                parent.MenuItems.Add (mi);
        }

        private void Demo_Load(object sender, EventArgs e)
        {

        }
    }
}
