/*
 * Checks pagination, headers and footers, shapes read into frames, and page drawing, using
 * documents built as RTF strings. TableDoc makes a long document whose table repeats a header row.
 * DrawPage renders one page onto an 816 by 1056 bitmap (8.5 by 11 inches at 96 pixels per inch)
 * over a gray background. DarkRows counts pixel rows that hold anything dark. Tests compare page
 * info, frame geometry and pixel samples, and one writes a document to RTF and reads it back.
 */
using System.Drawing;
using System.Text;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// Pages: pagination, headers and footers, frames, and drawing a page.
	public class PageTests
	{
		/// <summary>
		/// Colour table entry 1 is red (255, 0, 0).
		/// </summary>
		const string Head = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}{\colortbl;\red255\green0\blue0;}";

		// Some 5 pages: paragraphs, then a table of 60 rows whose first row is repeated on each page.
		static string TableDoc(string sect)
		{
			// sect goes right after the tables. Every call here passes "".
			var b = new StringBuilder(Head + sect);
			for (int i = 0; i < 40; i++) b.Append(@"\pard para ").Append(i).Append(@"\par");
			// Only row 0 carries \trhdr. Every row is 500 high, so 60 rows of table spread over
			// several pages.
			for (int r = 0; r < 60; r++)
				b.Append(r == 0 ? @"\trowd\trhdr" : @"\trowd").Append(@"\trrh500\clbrdrb\brdrs\brdrw15\cellx3000\cellx6000\pard\intbl ").Append(r == 0 ? "Header" : "R" + r).Append(@"\cell x\cell\row");
			return b.Append(@"\pard after\par}").ToString();
		}

		static Bitmap DrawPage(Tern t, int page)
		{
			var bmp = new Bitmap(816, 1056);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				// Gray is (128, 128, 128). Its red channel is not below 100, so the background
				// never counts as dark.
				g.Clear(Color.Gray);
				t.DrawPage(g, page, new Rectangle(0, 0, bmp.Width, bmp.Height), true);
			}
			return bmp;
		}

		static int DarkRows(Bitmap bmp, int y0, int y1)
		{
			int n = 0;
			for (int y = y0; y < y1; y++)
				for (int x = 0; x < bmp.Width; x++) if (bmp.GetPixel(x, y).R < 100) { n++; break; }
			return n;
		}

		[Fact]
		public void TableRowsPaginateWithTheHeaderRowRepeated()
		{
			Tern t = RtfReaderTests.Read(TableDoc(""));
			Assert.InRange(t.TotalPages, 4, 6);
			int opening = 0;
			for (int p = 1; p < t.TotalPages; p++)
			{
				int first = t.PageInfo[p].FirstLine;
				// Pages whose first line is outside the table (cid 0) are skipped. Only pages that
				// open inside the table must repeat the header row.
				if (t.text[first].cid == 0) continue;
				opening++;
				Assert.True(t.PageInfo[p].TblHdrHt > 0, "header row repeated on page " + p);
				Assert.Equal("Header", t.LineText(t.PageInfo[p].TblHdrFirstLine));
			}
			// At least two pages must open inside the table.
			Assert.True(opening >= 2);
		}

		[Fact]
		public void SmallerPageGivesMorePages()
		{
			Tern t = RtfReaderTests.Read(TableDoc(""));
			// The failure message below calls these two values page counts.
			int big = t.TerGetParam(5);
			Assert.True(t.TerSetSectPageSize(0, System.Drawing.Printing.PaperKind.Custom, 8000, 7000, false));
			int small = t.TerGetParam(5);
			Assert.True(small > big + 2, big + " pages, then " + small);
		}

		[Fact]
		public void HeaderAndFooterShowOnEachPage()
		{
			var b = new StringBuilder(Head + @"\headery400\footery400{\header \pard\qc Top {\field{\*\fldinst PAGE}{\fldrslt 1}}\par}{\footer \pard Bottom\par}");
			for (int i = 0; i < 150; i++) b.Append(@"\pard body ").Append(i).Append(@"\par");
			Tern t = RtfReaderTests.Read(b.Append("}").ToString());
			Assert.True(t.TotalPages >= 3);
			// The header's text sits one line after its first line, and the same holds for the
			// footer.
			Assert.Equal("Top 1", t.LineText(t.PageInfo[0].hdr.FirstLine + 1));
			Assert.Equal("Bottom", t.LineText(t.PageInfo[0].ftr.FirstLine + 1));
			Assert.Equal(tc.HDR_CHAR, (char)t.TerGetPageParam(0, 11));
			Assert.Equal(tc.FTR_CHAR, (char)t.TerGetPageParam(0, 12));
			for (int p = 0; p < t.TotalPages; p++)
			{
				Assert.True(t.PageInfo[p].hdr.FirstLine >= 0 && t.PageInfo[p].ftr.FirstLine >= 0);
				// Every page must start its body with a "body" paragraph, not header or footer
				// text.
				Assert.True(t.LineText(t.PageInfo[p].FirstLine).StartsWith("body"));
			}
			// the last page: the header in the top margin, the footer in the bottom one
			Bitmap bmp = DrawPage(t, t.TotalPages - 1);
			// Rows 20 to 90 lie in the top margin, and rows 966 to 1036 lie in the bottom one.
			Assert.True(DarkRows(bmp, 20, 90) > 5, "header drawn");
			Assert.True(DarkRows(bmp, 1056 - 90, 1056 - 20) > 5, "footer drawn");
			Assert.True(t.TerGetTextHeight() > 150 * 200);
		}

		[Fact]
		public void ShapeIsReadIntoAFrameAndDrawn()
		{
			Tern t = RtfReaderTests.Read(Head + @"\pard before {\shp{\*\shpinst\shpleft1440\shptop720\shpright4320\shpbottom2160\shpbxmargin\shpbypara" +
				@"{\sp{\sn shapeType}{\sv 2}}{\sp{\sn fillColor}{\sv 255}}{\sp{\sn lineColor}{\sv 0}}}} after\par" +
				@"{\shp{\*\shpinst\shpleft0\shptop3000\shpright3000\shpbottom4000{\sp{\sn shapeType}{\sv 202}}{\shptxt \pard In the box\par}}}\pard next\par}");
			int rr = -1, box = -1;
			for (int f = 1; f < t.TotalParaFrames; f++)
				if (t.ParaFrame[f].ShapeType == 2) rr = f; else if (t.ParaFrame[f].ShapeType == CDraw.SHPTYPE_TEXT_BOX) box = f;
			Assert.True(rr > 0 && box > 0);
			tc.StrParaFrame pf = t.ParaFrame[rr];
			// The expected values come from the shape: x 1440 and y 720, width 4320 − 1440 = 2880
			// and height 2160 − 720 = 1440.
			Assert.Equal(new[] { 1440, 720, 2880, 1440 }, new[] { pf.x, pf.y, pf.width, pf.height });
			Assert.Equal(Color.Red.ToArgb(), pf.BackColor.ToArgb());
			Assert.Equal(512 | 1024, pf.flags & (512 | 1024));
			// There are two spaces because "before " and " after" meet where the shape was taken
			// out.
			Assert.Equal("before  after", t.LineText(t.TotalLines - 3));	// the anchor paragraph goes on after the shape
			int boxLine = -1;
			for (int l = 0; l < t.TotalLines; l++) if (t.text[l].fid == box) boxLine = l;
			Assert.Equal("In the box", t.LineText(boxLine));
			// drawn at 1 inch from the left margin (1.25 inch), half an inch below its paragraph (1 inch from the top)
			Bitmap bmp = DrawPage(t, 0);
			// x = 216 + 96 = 312 is 2.25 inches plus one inch into the 2-inch-wide shape. y = 144
			// + 48 = 192 is half an inch down into the 1-inch-tall shape.
			Color c = bmp.GetPixel(96 * 9 / 4 + 96, 96 * 3 / 2 + 48);
			Assert.True(c.R > 200 && c.G < 60 && c.B < 60, "filled rounded rectangle: " + c);
			// The text box starts at 3000 from its anchor. The band of rows 296 to 396 must hold
			// some of its text.
			Assert.True(DarkRows(bmp, 96 + 200, 96 + 300) > 3, "text box text drawn");
			// a callout, a cylinder and a ribbon with neither line nor fill: nothing is drawn
			foreach (int shape in new[] { 62, 133, 130 })
			{
				// Each shape gets a fresh document with fLine and fFilled both 0. Drawing the page
				// must then leave rows 116 to 192 free of dark pixels.
				t = RtfReaderTests.Read(Head + @"\pard{\shp{\*\shpinst\shpleft0\shptop0\shpright2880\shpbottom1440\shpbypara{\sp{\sn shapeType}{\sv " + shape +
					@"}}{\sp{\sn fLine}{\sv 0}}{\sp{\sn fFilled}{\sv 0}}}}x\par}");
				Assert.Equal(0, DarkRows(DrawPage(t, 0), 96 + 20, 96 + 96));
			}
		}

		[Fact]
		public void HeadersAndShapesGoThroughTheWriter()
		{
			Tern t = RtfReaderTests.Read(Head + @"\titlepg{\headerf \pard First\par}{\header \pard Head\par}{\footer \pard Foot\par}" +
				@"\pard{\shp{\*\shpinst\shpleft100\shptop200\shpright1100\shpbottom700\shpbypage{\sp{\sn shapeType}{\sv 3}}{\sp{\sn fFilled}{\sv 0}}}}" +
				@"\pard\phmrg\posx500\pvpara\posy100\absw2000 framed\par\pard body\par}");
			// The document is written to an RTF buffer and read back, so each line can be compared
			// with the original.
			Tern u = RtfReaderTests.Read(t.GetTerBuffer());
			Assert.Equal(t.TotalLines, u.TotalLines);
			for (int l = 0; l < t.TotalLines; l++)
			{
				Assert.Equal(t.LineText(l), u.LineText(l));
				// Only the header and footer bits of each line's flags are compared.
				Assert.Equal(t.text[l].flags & tc.HF_LINE_FLAGS, u.text[l].flags & tc.HF_LINE_FLAGS);
				Assert.Equal(t.text[l].fid > 0, u.text[l].fid > 0);
				// Lines outside frames are done once their text and flags match. Framed lines also
				// compare the frame geometry, flags, shape type and fill pattern.
				if (t.text[l].fid == 0) continue;
				tc.StrParaFrame a = t.ParaFrame[t.text[l].fid], b = u.ParaFrame[u.text[l].fid];
				Assert.Equal(new[] { a.x, a.y, a.width, a.height, a.flags, a.ShapeType, a.FillPattern }, new[] { b.x, b.y, b.width, b.height, b.flags, b.ShapeType, b.FillPattern });
			}
			// The re-read document is repaginated before PageInfo is checked. Because of \titlepg,
			// page 0 must show the first-page header "First".
			u.TerRepaginate(false);
			Assert.Equal("First", u.LineText(u.PageInfo[0].hdr.FirstLine + 1));
		}
	}
}
