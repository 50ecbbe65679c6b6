using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Printing: merge printing (a document with its merge fields filled, a page at a time into
	/// a rectangle on the printer or on a screen Graphics), print preview and page metafiles. A
	/// page prints through DrawPage, laid out by its section's page size.
	/// </summary>
	public partial class Tern
	{
		// The document that merge printing last made (read, merged, laid out to the print area) and
		// what it was made from: printing it page by page, one call a page, reads it once.
		internal static Tern MergeCopy;
		static string MergeKey;
		bool PreviewLayout;		// TerSetPrintPreview laid the document out by pages (the control shows it wrapped to its window)

		/// <summary>
		/// Merge printing. Prints the document pr names (InputType 'F': the file pr.file; else
		/// pr.file holds the document's text), its merge fields filled: a field named in
		/// pr.MergeFields takes the value at the same place in pr.MergeData (both |-separated),
		/// another one the value a MergeData handler of the application's controls gives. The
		/// document is laid out on pages of the size of pr.rect (millimetres; twips when its width
		/// or height is negative): with FullPage the rectangle is the whole sheet (the printer's
		/// paper when TerMergePrint prints on its own) and the text keeps the page margins; else it
		/// is the text area, the margins kept only with PrintMarginArea. PrintMarginArea prints
		/// the header and footer, PrintHiddenText the hidden text.
		/// With IsPrinter and no pr.gr it prints on the default printer from StartPos to the end
		/// (one page with OnePage); with pr.gr (a printer's page or a screen Graphics) it draws the
		/// one page that StartPos begins. StartPos is a character position (the page holding it),
		/// or minus the count of pages already printed. NextPos gets the character position of
		/// the page after the last one printed, 0 when no text is left. False when nothing printed.
		/// </summary>
		public static bool TerMergePrint(ref StrPrint pr)
		{
			pr.NextPos = 0;
			if (pr.IsPrinter && pr.gr == null) return PrintMergeDoc(ref pr);
			if (pr.gr == null) return false;
			Rectangle dest = TwipsRect(pr.rect);
			if (dest.Width <= 0 || dest.Height <= 0) return false;
			Tern t = MergeDoc(ref pr, dest.Size);
			if (t == null) return false;
			int p = t.StartPage(pr.StartPos);
			if (p >= t.TotalPages) return false;
			t.PrintPageTo(pr.gr, p, dest, pr.IsPrinter);
			pr.NextPos = p + 1 < t.TotalPages ? t.PagePos(p + 1) : 0;
			return true;
		}

		// Merge printing on the default printer through a PrintDocument of its own.
		static bool PrintMergeDoc(ref StrPrint pr)
		{
			using (var pd = new PrintDocument())
			{
				if (!pd.PrinterSettings.IsValid) return false;
				pd.DocumentName = pr.InputType == 'F' ? Path.GetFileName(pr.file) : "Merge print";
				// the paper in hundredths of an inch (Mono's PageSettings.Bounds leaves the margins out)
				PageSettings ps = pd.DefaultPageSettings;
				int pw = ps.PaperSize.Width, ph = ps.PaperSize.Height;
				if (ps.Landscape) { int t0 = pw; pw = ph; ph = t0; }
				Rectangle dest = pr.FullPage ? new Rectangle(0, 0, pw * 1440 / 100, ph * 1440 / 100) : TwipsRect(pr.rect);
				if (dest.Width <= 0 || dest.Height <= 0) return false;
				Tern t = MergeDoc(ref pr, dest.Size);
				if (t == null) return false;
				int p = t.StartPage(pr.StartPos);
				if (p >= t.TotalPages) return false;
				bool one = pr.OnePage;
				pd.PrintPage += (s, ev) =>
				{
					t.PrintPageTo(ev.Graphics, p++, dest, true);
					ev.HasMorePages = !one && p < t.TotalPages;
				};
				try { pd.Print(); }
				catch (Exception) { return false; }
				pr.NextPos = p < t.TotalPages ? t.PagePos(p) : 0;
				return true;
			}
		}

		// The print rectangle in twips: given in millimetres, or in twips when its width or height is negative.
		static Rectangle TwipsRect(Rectangle r)
		{
			if (r.Width < 0 || r.Height < 0) return new Rectangle(r.X, r.Y, Math.Abs(r.Width), Math.Abs(r.Height));
			Func<int, int> tw = mm => (int)Math.Round(mm * 1440 / 25.4);
			return new Rectangle(tw(r.X), tw(r.Y), tw(r.Width), tw(r.Height));
		}

		// The document to merge print, laid out on pages of size (twips): made again only when what
		// it comes from changed since the last call.
		static Tern MergeDoc(ref StrPrint pr, Size size)
		{
			bool file = pr.InputType == 'F';
			if (file && (string.IsNullOrEmpty(pr.file) || !File.Exists(pr.file))) return null;
			string key = string.Join("|", pr.InputType, pr.file, file ? File.GetLastWriteTimeUtc(pr.file).Ticks : 0, pr.MergeFields, pr.MergeData,
				pr.FullPage, pr.PrintMarginArea, pr.PrintHiddenText, size.Width, size.Height);
			if (MergeCopy != null && key == MergeKey) return MergeCopy;
			var t = new Tern();
			t.TerArg.PageMode = true;
			string s = pr.file ?? "";
			bool ok = file ? t.ReadTerFile(pr.file) : t.ReadTerBytes((s.StartsWith("{\\rtf") ? Encoding.GetEncoding(1252) : Encoding.UTF8).GetBytes(s));
			if (!ok) { t.Dispose(); return null; }
			List<Tern> askers = AppTerns(pr.parent);
			t.MergeValues(Split(pr.MergeFields), Split(pr.MergeData), name =>
			{
				string v;
				foreach (Tern a in askers) if (a.OnMergeData(name, out v)) return v;
				return null;
			});
			if (pr.PrintHiddenText)
				for (int i = 0; i < t.TotalFonts; i++) if (t.TerFont[i] != null) t.TerFont[i].style &= ~HIDDEN;
			t.FitPrintArea(size, pr.FullPage || pr.PrintMarginArea, pr.PrintMarginArea);
			if (MergeCopy != null) MergeCopy.Dispose();
			MergeCopy = t;
			MergeKey = key;
			return t;
		}

		// Raises MergeData: the value of the merge field 'name', false when no handler gives one.
		internal bool OnMergeData(string name, out string data)
		{
			data = null;
			if (MergeData == null) return false;
			foreach (EventMergeData h in MergeData.GetInvocationList())
				if (h(this, name, out data)) return true;
			data = null;
			return false;
		}

		static string[] Split(string s) { return string.IsNullOrEmpty(s) ? new string[0] : s.Split('|'); }

		// The application's controls that may answer MergeData: those in the print's parent window,
		// then those on the open forms.
		static List<Tern> AppTerns(IWin32Window parent)
		{
			var list = new List<Tern>();
			Action<Control> walk = null;
			walk = c =>
			{
				var t = c as Tern;
				if (t != null && !list.Contains(t)) list.Add(t);
				foreach (Control k in c.Controls) walk(k);
			};
			if (parent is Control) walk((Control)parent);
			var forms = new List<Form>();
			foreach (Form f in Application.OpenForms) forms.Add(f);
			foreach (Form f in forms) walk(f);
			return list;
		}

		/// <summary>
		/// Fills the merge fields (MERGEFIELD name): the field's text becomes the value in data at
		/// the place of its name in names (names compared without case), else the one 'ask' gives
		/// (null: the field keeps its text). Returns the count of fields filled.
		/// </summary>
		internal int MergeValues(string[] names, string[] data, Func<string, string> ask)
		{
			int n = 0;
			var asked = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int l = 0; l < TotalLines; l++)
				for (int c = 0; c < text[l].len; c++)
				{
					int code = CharField(l, c), bl, bc, el, ec;
					if (code <= 0 || code >= FieldCodes.Count || !FieldCodes[code].TrimStart().StartsWith("MERGEFIELD", StringComparison.OrdinalIgnoreCase)) continue;
					string name = FieldName(FieldCodes[code]), value = null;
					int i = Array.FindIndex(names, s => string.Equals(s.Trim(), name, StringComparison.OrdinalIgnoreCase));
					if (i >= 0) value = i < data.Length ? data[i] : "";
					else if (!asked.TryGetValue(name, out value)) asked[name] = value = ask(name);
					FieldRun(l, c, out bl, out bc, out el, out ec);
					if (value == null) { l = el; c = ec - 1; continue; }
					int font = text[bl].cfmt[bc];
					HilightType = 1; HilightBegRow = bl; HilightBegCol = bc; HilightEndRow = el; HilightEndCol = ec;
					DeleteSelection();
					int line = bl, col = bc;
					InsertTextAt(ref line, ref col, value, font);
					l = line; c = col - 1;		// on after the value
					n++;
				}
			if (n > 0) TextChanged(false);
			return n;
		}

		// Lays the document out on pages of size (twips): the section margins kept or none, the
		// header and footer lines left out when they do not print.
		void FitPrintArea(Size size, bool margins, bool HdrFtr)
		{
			if (!HdrFtr)
				for (int l = TotalLines - 1; l >= 0; l--)
				{
					if ((text[l].flags & HF_LINE_FLAGS) == 0) continue;
					DeleteLines(l, 1);
					for (int t = 1; t < TotalCharTags; t++) if (CharTag[t].line > l) CharTag[t].line--;
				}
			for (int s = 0; s < TotalSects; s++)
			{
				StrSect sc = TerSect[s];
				sc.PprWidth = size.Width / 1440.0;
				sc.PprHeight = size.Height / 1440.0;
				sc.PprKind = PaperKind.Custom;
				sc.IsPortrait = true;
				sc.orient = 0;
				if (!margins) sc.LeftMargin = sc.RightMargin = sc.TopMargin = sc.BotMargin = 0;
			}
			CurLine = CurCol = 0;
			TerRepaginate(false);
		}

		// The page that StartPos begins: minus a count of pages, or a character position.
		int StartPage(int StartPos)
		{
			if (StartPos < 0) return -StartPos;
			int l = 0, pos = 0;
			for (; l < TotalLines - 1 && pos + text[l].len <= StartPos; l++) pos += text[l].len;
			int p = 0;
			for (int k = 1; k < TotalPages; k++) if (PageInfo[k].FirstLine <= l) p = k;
			return p;
		}

		// The character position where page p's text begins.
		int PagePos(int p)
		{
			int pos = 0;
			for (int l = 0; l < PageInfo[p].FirstLine && l < TotalLines; l++) pos += text[l].len;
			return pos;
		}

		// Prints page p into dest (twips from the device's top left corner); on a printer less its
		// hidden margin, as the device draws from its printable area.
		void PrintPageTo(Graphics g, int p, Rectangle dest, bool printer)
		{
			GraphicsState st = g.Save();
			InPrinting = true;
			try
			{
				int hx, hy;
				if (printer && TerGetPrinterHiddenXY(g, out hx, out hy) && g.DpiX > 0 && g.DpiY > 0)
					dest.Offset(-(int)(hx * 1440 / g.DpiX), -(int)(hy * 1440 / g.DpiY));
				g.ResetTransform();
				DrawPageUnits(g, p, dest, 1440, true);
			}
			finally
			{
				InPrinting = false;
				g.Restore(st);
			}
		}

		static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// Draws page p into dest, given in the Graphics' world units of which upi make an inch,
		/// in device pixels: the world unit becomes a layout pixel, and each font, for the time of
		/// the drawing, takes the size that covers as many pixels as the layout measured. Mono's
		/// printer Graphics (libgdiplus) places text where it places lines only in point units,
		/// and there draws a font of n points n * 96 / 72 points high, the size in layout pixels:
		/// on it the page is drawn in points with the fonts as they are.
		/// </summary>
		internal void DrawPageUnits(Graphics g, int p, Rectangle dest, float upi, bool printing)
		{
			if (LayoutStale()) TerRepaginate(false);
			bool points = OnMono && g.DpiX != ResX;
			float ux = points ? 72 : g.DpiX, uy = points ? 72 : g.DpiY;
			GraphicsState st = g.Save();
			var fonts = new List<KeyValuePair<int, Font>>();
			try
			{
				g.PageUnit = points ? GraphicsUnit.Point : GraphicsUnit.Pixel;
				g.PageScale = 1;
				g.ScaleTransform(ux / upi, uy / upi, MatrixOrder.Append);
				for (int i = 0; i < TotalFonts && !points && uy != ResY; i++)
				{
					StrFont f = TerFont[i];
					if (f == null || f.font == null || f.PictType != 0) continue;
					fonts.Add(new KeyValuePair<int, Font>(i, f.font));
					f.font = new Font(f.font.FontFamily, f.font.SizeInPoints * ResY / uy, f.font.Style, GraphicsUnit.Point);
				}
				DrawPage(g, p, dest, printing);
			}
			finally
			{
				foreach (var kv in fonts) { TerFont[kv.Key].font.Dispose(); TerFont[kv.Key].font = kv.Value; }
				g.Restore(st);
			}
		}

		// How many of the Graphics' page units make an inch. Display is a hundredth of an inch on
		// a printer (a Graphics whose resolution is not the screen's), a pixel on the screen.
		float UnitsPerInch(Graphics g)
		{
			float u;
			switch (g.PageUnit)
			{
				case GraphicsUnit.Point: u = 72; break;
				case GraphicsUnit.Inch: u = 1; break;
				case GraphicsUnit.Document: u = 300; break;
				case GraphicsUnit.Millimeter: u = 25.4f; break;
				case GraphicsUnit.Display: u = g.DpiX != ResX ? 100 : g.DpiX; break;
				default: u = g.DpiX; break;
			}
			return u / (g.PageScale > 0 ? g.PageScale : 1);
		}

		/// <summary>
		/// Print preview: draws a page (-1: the page of the cursor) scaled into rect, given in the
		/// Graphics' units, on the screen or on a printer's page. AsPrinted leaves out what only
		/// the screen shows (frame outlines). False for a page that does not exist.
		/// </summary>
		public bool TerPrintPreview(Graphics gr, Rectangle rect, int page, bool AsPrinted)
		{
			if (gr == null || rect.Width <= 0 || rect.Height <= 0) return false;
			bool own = !InPrintPreview;
			if (own) TerSetPrintPreview(true);
			try
			{
				int disp;
				if (page < 0) TerGetPagePos(out page, out disp);
				if (page >= TotalPages) return false;
				DrawPageUnits(gr, page, rect, UnitsPerInch(gr), AsPrinted);
				return true;
			}
			finally
			{
				if (own) TerSetPrintPreview(false);
			}
		}

		/// <summary>
		/// The printer's hidden margin (the part of the paper it cannot print, where its drawing
		/// begins) in pixels of gr: from the default printer's hard margins. Mono's CUPS printing
		/// draws from the paper's corner and has none. False without a printer.
		/// </summary>
		public bool TerGetPrinterHiddenXY(Graphics gr, out int x, out int y)
		{
			x = y = 0;
			if (gr == null) return false;
			var ps = new PrinterSettings();
			if (!ps.IsValid) return false;
			PageSettings pg = ps.DefaultPageSettings;
			x = (int)(pg.HardMarginX * gr.DpiX / 100);
			y = (int)(pg.HardMarginY * gr.DpiY / 100);
			for (int s = 0; s < TotalSects; s++) if (TerSect1[s] != null) { TerSect1[s].HiddenX = x; TerSect1[s].HiddenY = y; }
			return true;
		}

		/// <summary>
		/// Print preview mode on or off. While it is on the document stays laid out by its pages
		/// (a control in normal view otherwise wraps the text to its window), so that calls that
		/// draw page after page (TerPrintPreview, TerPageMetafile) share one pagination; turning
		/// it off lays the text out for the window again.
		/// </summary>
		public bool TerSetPrintPreview(bool on)
		{
			if (on == InPrintPreview) return true;
			InPrintPreview = on;
			if (on)
			{
				PreviewLayout = !TerArg.PageMode;
				if (PreviewLayout) TerArg.PageMode = true;
				if (PreviewLayout || LayoutStale() || TotalPages <= 0) TerRepaginate(false);
			}
			else if (PreviewLayout)
			{
				PreviewLayout = false;
				TerArg.PageMode = false;
				TerRepaginate(true);
			}
			return true;
		}

		/// <summary>
		/// The page (-1: the page of the cursor) recorded into a metafile the page's size at 300
		/// dots per inch, for preview. Under Mono the metafile stays empty: libgdiplus records
		/// nothing into a metafile. Null for a page that does not exist.
		/// </summary>
		public Metafile TerPageMetafile(int page) { return PageMetafile(page, false); }

		/// <summary>
		/// The page recorded into a metafile for the PDF add-on: as TerPageMetafile, drawn as
		/// printed, with GDI records beside the GDI+ ones. Blank under Mono (see TerPageMetafile).
		/// </summary>
		public Metafile TerPageMetafilePdf(int page) { return PageMetafile(page, true); }

		// Without print preview mode on, each metafile turns it on and off around the page.
		Metafile PageMetafile(int page, bool pdf)
		{
			bool own = !InPrintPreview;
			if (own) TerSetPrintPreview(true);
			try
			{
				int disp, w, h;
				if (page < 0) TerGetPagePos(out page, out disp);
				if (page >= TotalPages) return null;
				TerGetPageOrientEx(page, out w, out h);
				var r = new Rectangle(0, 0, COp.MulDiv(w, 300, 1440), COp.MulDiv(h, 300, 1440));
				Metafile mf;
				using (var b = new Bitmap(1, 1))
				{
					b.SetResolution(300, 300);
					using (Graphics rg = Graphics.FromImage(b))
					{
						IntPtr dc = rg.GetHdc();
						try { mf = new Metafile(dc, r, MetafileFrameUnit.Pixel, pdf ? EmfType.EmfPlusDual : EmfType.EmfPlusOnly, "Page " + (page + 1)); }
						finally { rg.ReleaseHdc(dc); }
					}
				}
				InPrinting = pdf;
				try
				{
					using (Graphics g = Graphics.FromImage(mf)) DrawPageUnits(g, page, r, 300, true);
				}
				finally { InPrinting = false; }
				return mf;
			}
			finally
			{
				if (own) TerSetPrintPreview(false);
			}
		}
	}
}
