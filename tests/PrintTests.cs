/*
 * Tests merge printing, page-by-page printing, print preview and page metafiles on a three-page
 * RTF document. WriteDoc puts the document in a temporary file and Print builds the print request
 * that points at it. Each test hands that request to Tern.TerMergePrint by reference, then reads
 * the merged text back through Tern.MergeCopy, or measures the drawn pixels with Ink. The
 * request's StartPos and NextPos carry the position from one page's call to the next.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// Merge printing, print preview and page metafiles.
	public class PrintTests
	{
		// Three pages (page breaks), each with a «CompanyName» merge field; page two also an «Other» one.
		internal const string ThreePages = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}\fs28" +
			@"\pard Page one for {\field{\*\fldinst MERGEFIELD CompanyName}{\fldrslt \'abCompanyName\'bb}} ends here.\par\page" +
			@"\pard Page two, dear {\field{\*\fldinst MERGEFIELD Other}{\fldrslt \'abOther\'bb}} of {\field{\*\fldinst MERGEFIELD CompanyName}{\fldrslt \'abCompanyName\'bb}}.\par\page" +
			@"\pard Page three {\v hidden words} for {\field{\*\fldinst MERGEFIELD CompanyName}{\fldrslt \'abCompanyName\'bb}}.\par}";

		static string WriteDoc()
		{
			// A fresh temporary file per test, so each test can delete its own copy at the end.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, ThreePages, System.Text.Encoding.GetEncoding(1252));
			return file;
		}

		static tc.StrPrint Print(string file, Graphics gr)
		{
			// MergeFields and MergeData are parallel lists split by '|': CompanyName gets "Example
			// Company, Inc." and FirstName gets "John". FirstName never occurs in the document,
			// and Other is not listed.
			return new tc.StrPrint
			{
				InputType = 'F', file = file, gr = gr, IsPrinter = false, rect = new Rectangle(10, 10, 150, 200),
				MergeFields = "CompanyName|FirstName", MergeData = "Example Company, Inc.|John"
			};
		}

		static string CopyText()
		{
			var sb = new System.Text.StringBuilder();
			// The merged copy of the document is left in the static Tern.MergeCopy. Its lines are
			// joined with '\n' so that Contains can match whole sentences.
			for (int l = 0; l < Tern.MergeCopy.TotalLines; l++) sb.Append(Tern.MergeCopy.LineText(l)).Append('\n');
			return sb.ToString();
		}

		// The box holding the pixels darker than the background, empty when none.
		static Rectangle Ink(Bitmap bmp)
		{
			// The bounds start inverted, so the first dark pixel sets all four of them. x1 stays
			// -1 only when no pixel has red below 100. Gray (128) and white (255) are both above
			// that threshold, so only text counts. FromLTRB takes exclusive edges, hence the +1: a
			// single dark pixel at (5,7) gives Rectangle(5,7,1,1).
			int x0 = bmp.Width, y0 = bmp.Height, x1 = -1, y1 = -1;
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					if (bmp.GetPixel(x, y).R < 100) { x0 = System.Math.Min(x0, x); y0 = System.Math.Min(y0, y); x1 = System.Math.Max(x1, x); y1 = System.Math.Max(y1, y); }
			return x1 < 0 ? Rectangle.Empty : Rectangle.FromLTRB(x0, y0, x1 + 1, y1 + 1);
		}

		[Fact]
		public void MergePrintOntoAGraphicsFillsTheFieldsAndDrawsThePage()
		{
			string file = WriteDoc();
			using (var bmp = new Bitmap(700, 900))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Gray);
				tc.StrPrint pr = Print(file, g);
				Assert.True(Tern.TerMergePrint(ref pr));
				string merged = CopyText();
				Assert.Contains("Page one for Example Company, Inc. ends here.", merged);
				Assert.DoesNotContain("\u00abCompanyName\u00bb", merged);
				Assert.Contains("\u00abOther\u00bb", merged);		// neither listed nor answered: kept
				Assert.True(pr.NextPos > 0);
				// the first page in the rectangle: 10 mm from the corner, 150 by 200 mm
				var r = new Rectangle(38, 38, 567, 756);
				Rectangle ink = Ink(bmp);
				Assert.True(r.Contains(ink) && ink.Width > 200, "text inside the rectangle: " + ink);
				// Just inside the bottom-right corner the pixel is the white page, and just
				// outside it is the gray background.
				Assert.True(bmp.GetPixel(r.Right - 3, r.Bottom - 3).R == 255 && bmp.GetPixel(r.Right + 3, r.Bottom + 3).R < 255, "the page fills the rectangle");
			}
			File.Delete(file);
		}

		[Fact]
		public void StartPosAndNextPosGoThroughThePages()
		{
			string file = WriteDoc();
			using (var bmp = new Bitmap(100, 100))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				tc.StrPrint pr = Print(file, g);
				var next = new System.Collections.Generic.List<int>();
				do
				{
					Assert.True(Tern.TerMergePrint(ref pr));
					next.Add(pr.NextPos);
					pr.StartPos = pr.NextPos;
				} while (pr.NextPos != 0 && next.Count < 10);
				Assert.Equal(3, next.Count);
				// next holds the start of page two, the start of page three, and then 0.
				Assert.True(next[0] > 0 && next[1] > next[0]);
				// a negative StartPos counts the pages printed
				pr.StartPos = -1;
				Assert.True(Tern.TerMergePrint(ref pr));
				Assert.Equal(next[1], pr.NextPos);
				pr.StartPos = -3;
				// Only three pages exist, so skipping three leaves nothing to print.
				Assert.False(Tern.TerMergePrint(ref pr));
				Assert.Equal(0, pr.NextPos);
			}
			File.Delete(file);
		}

		[Fact]
		public void FieldsNotListedAreAskedThroughMergeDataAndHiddenTextPrintsOnRequest()
		{
			string file = WriteDoc();
			using (var form = new Form())
			using (var bmp = new Bitmap(100, 100))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				var app = new Tern();
				// The handler answers only "Other" and returns false with null for any other name.
				app.MergeData += (object sender, string name, out string data) => { data = name == "Other" ? "Reader" : null; return data != null; };
				form.Controls.Add(app);
				tc.StrPrint pr = Print(file, g);
				pr.parent = form;
				pr.PrintHiddenText = true;
				Assert.True(Tern.TerMergePrint(ref pr));
				// The doubled period comes from the company name's own final period followed by
				// the sentence's period.
				Assert.Contains("Page two, dear Reader of Example Company, Inc..", CopyText());
				Tern t = Tern.MergeCopy;
				int last = t.TotalLines - 1, col = t.LineText(last).IndexOf("hidden");
				// With PrintHiddenText set, the hidden words stay in the merged copy with the
				// HIDDEN style bit cleared.
				Assert.Equal(0, t.TerFont[t.text[last].cfmt[col]].style & tc.HIDDEN);
			}
			File.Delete(file);
		}

		[Fact]
		public void PrintingPageByPageThroughAPrintDocument()
		{
			string file = WriteDoc();
			tc.StrPrint pr = Print(file, null);
			pr.IsPrinter = true;
			pr.FullPage = true;
			pr.rect = new Rectangle(0, 0, -12240, -15840);
			int count = 0;
			var pd = new PrintDocument { PrintController = new PreviewPrintController() };
			pd.PrintPage += (s, ev) =>
			{
				pr.gr = ev.Graphics;
				Assert.True(Tern.TerMergePrint(ref pr));
				ev.HasMorePages = pr.NextPos != 0;
				// The first page prints from StartPos 0. After it, count becomes 1 and StartPos -1
				// skips one printed page; after the second page, -2 skips two. The third page's
				// NextPos of 0 ends the job.
				if (ev.HasMorePages) pr.StartPos = -++count;
			};
			pd.Print();
			PreviewPageInfo[] pages = ((PreviewPrintController)pd.PrintController).GetPreviewPageInfo();
			Assert.Equal(3, pages.Length);
			Assert.False(Ink(new Bitmap(pages[2].Image)).IsEmpty, "text on the last page");
			File.Delete(file);
		}

		[Fact]
		public void PreviewDrawsThePageScaledIntoTheRectangle()
		{
			Tern t = RtfReaderTests.Read(ThreePages);
			t.PageMode = true;
			// 306 by 396 at 36 dots per inch is 8.5 by 11 inches.
			var r = new Rectangle(40, 30, 306, 396);		// the page at 36 dots per inch
			using (var bmp = new Bitmap(400, 460))
			using (var direct = new Bitmap(400, 460))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Gray);
					// Page index 1 is the second page. The result is compared with DrawPage
					// drawing the same page into a second bitmap.
					Assert.True(t.TerPrintPreview(g, r, 1, true));
					Assert.Equal(GraphicsUnit.Display, g.PageUnit);
				}
				using (Graphics g = Graphics.FromImage(direct))
				{
					g.Clear(Color.Gray);
					t.DrawPage(g, 1, r, true);
				}
				Rectangle ink = Ink(bmp), want = Ink(direct);
				Assert.True(r.Contains(ink) && ink.Width > 50, "page two's text inside: " + ink);
				// Preview and direct drawing may differ by a few pixels, so width may differ by up
				// to 4 and the top by up to 3.
				Assert.True(System.Math.Abs(ink.Width - want.Width) <= 4 && System.Math.Abs(ink.Top - want.Top) <= 3, ink + " drawn as the screen draws it: " + want);
				Assert.Equal(255, bmp.GetPixel(r.Right - 2, r.Bottom - 2).R);
				Assert.Equal(Color.Gray.ToArgb(), bmp.GetPixel(r.Right + 2, r.Bottom + 2).ToArgb());
			}
			// Page indexes run 0 to 2, so index 3 has no page.
			Assert.False(t.TerPrintPreview(Graphics.FromImage(new Bitmap(10, 10)), r, 3, true));
			using (var mf = t.TerPageMetafile(0))
				Assert.Equal(new Size(2550, 3300), mf.Size);
		}
	}
}
