// Stand-in for the PDF add-on CalvoTia.PD.Pdn (another product, not part of this project): the
// calls the demo makes (Save PDF), done over the PDFsharp package. Each page is a metafile that
// the editor recorded (Tern.TerPageMetafilePdf); it is played into a bitmap at the resolution
// given and the bitmap fills the PDF page. libgdiplus records nothing into a metafile, so under
// Mono the pages come out blank (white) for that reason alone.

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace CalvoTia.PD
{
	/// <summary>
	/// Writes a PDF file page by page: PdcStartDoc, then for each page PdcStartPage, the page's
	/// metafiles through PdcDrawMetafile and PdcEndPage, then PdcEndDoc.
	/// </summary>
	public class Pdn
	{
		PdfDocument doc;
		PdfPage page;
		XGraphics gfx;
		string file;
		int PageWidth, PageHeight;		// the current page's size in twips

		/// <summary>The add-on's licence key; the stand-in keeps it and writes the same file with any.</summary>
		public string LicenseKey { get; set; }

		/// <summary>The author written into the document's information.</summary>
		public string Author { get; set; }

		/// <summary>Starts the document that PdcEndDoc writes to 'file'. False without a file name.</summary>
		public bool PdcStartDoc(string file)
		{
			if (string.IsNullOrEmpty(file)) return false;
			this.file = file;
			doc = new PdfDocument();
			if (!string.IsNullOrEmpty(Author)) doc.Info.Author = Author;
			doc.Info.Creator = "CalvoTia.PD";
			return true;
		}

		/// <summary>Starts a page of width by height twips (an open page is ended first).</summary>
		public bool PdcStartPage(int width, int height)
		{
			if (doc == null || width <= 0 || height <= 0) return false;
			if (page != null) PdcEndPage();
			PageWidth = width;
			PageHeight = height;
			page = doc.AddPage();
			page.Width = XUnit.FromPoint(width / 20.0);
			page.Height = XUnit.FromPoint(height / 20.0);
			gfx = XGraphics.FromPdfPage(page);
			return true;
		}

		/// <summary>
		/// Draws a page's metafile over the whole page: it is played into a bitmap of the page's
		/// size at xres by yres dots per inch, and the bitmap is placed on the page.
		/// </summary>
		public bool PdcDrawMetafile(Metafile mf, int xres, int yres)
		{
			if (gfx == null || mf == null || xres <= 0 || yres <= 0) return false;
			int w = Math.Max(1, (int)((long)PageWidth * xres / 1440)), h = Math.Max(1, (int)((long)PageHeight * yres / 1440));
			using (var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
			{
				bmp.SetResolution(xres, yres);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.White);
					g.DrawImage(mf, new Rectangle(0, 0, w, h));
				}
				var ms = new MemoryStream();
				bmp.Save(ms, ImageFormat.Png);
				ms.Position = 0;
				using (XImage img = XImage.FromStream(ms))
					gfx.DrawImage(img, 0, 0, page.Width.Point, page.Height.Point);
			}
			return true;
		}

		/// <summary>Ends the current page.</summary>
		public bool PdcEndPage()
		{
			if (page == null) return false;
			gfx.Dispose();
			gfx = null;
			page = null;
			return true;
		}

		/// <summary>Ends the document and writes its file; a document without pages gets one blank page.</summary>
		public bool PdcEndDoc()
		{
			if (doc == null) return false;
			if (page != null) PdcEndPage();
			if (doc.PageCount == 0) doc.AddPage();
			doc.Save(file);
			doc.Close();
			doc = null;
			return true;
		}
	}
}
