/*
 * Each test shows the control in a real Form, paints it into a Bitmap with DrawToBitmap, and
 * checks pixels or positions against where the control says a character lies. Document coordinates
 * from CharPos are turned into control coordinates by adding the TextArea offset and taking away
 * the scroll origin TerWinOrgX/TerWinOrgY; in page mode they first go through DocToPageView. The
 * checks cover blank spaces in a scaled page, an embedded label's position, and a centred title, a
 * picture, cell borders and vertical scrolling.
 */
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// The control shows what it read: text, table borders and pictures, scrolled by its bars.
	public class DisplayTests
	{
		[Fact]
		public void FittedViewKeepsTheSpacesBetweenWords()
		{
			using (var form = new Form { Width = 500, Height = 600 })
			{
				Tern t = RtfReaderTests.Read(@"{\rtf1 underlined and underlined and documented paragraphs and bookmarks and underlined\par}");
				t.Dock = DockStyle.Fill;
				form.Controls.Add(t);
				form.Show();
				// The page view and the fitted scaling are both switched on after the form is
				// shown, so every position below has to be mapped through DocToPageView rather
				// than read straight from CharPos.
				t.PageMode = true;
				t.FittedView = true;
				var bmp = new Bitmap(t.Width, t.Height);
				t.DrawToBitmap(bmp, new Rectangle(0, 0, t.Width, t.Height));
				// the middle of each space, where the scaled page shows it, is blank
				for (int i = 0; i < t.text[0].len; i++)
				{
					Rectangle a = t.CharPos(0, i), b = t.CharPos(0, i + 1);
					// A space whose next character wraps onto another row is skipped, because then
					// b.X does not belong to the same row and the midpoint would be meaningless.
					if (t.text[0].txt[i] != ' ' || b.Y != a.Y) continue;	// a space between words of one row
					// The sampled column is the middle of the space: for a.X = 100 and b.X = 110
					// it is document x 105. The column is walked from the row's top down to its
					// bottom, and a red channel above 128 counts as blank.
					Point top = t.DocToPageView(0, (a.X + b.X) / 2, a.Y), bottom = t.DocToPageView(0, a.X, a.Bottom);
					for (int y = top.Y; y < bottom.Y; y++) Assert.True(bmp.GetPixel(top.X, y).R > 128, "space at " + i);
				}
			}
		}

		[Fact]
		public void EmbeddedControlStandsWhereItsCharacterIsPainted()
		{
			using (var form = new Form { Width = 500, Height = 400 })
			{
				Tern t = RtfReaderTests.Read(@"{\rtf1\pard\qc Centred title\par\pard text\par}");
				t.Dock = DockStyle.Fill;
				t.ShowToolBar = true; t.ShowRuler = true; t.ShowVertRuler = true;
				form.Controls.Add(t);
				form.Show();
				var label = new Label { Text = "Test label", Width = 80, Height = 15 };
				t.SetCaret(0, 0, false, false);
				t.TerInsertControl(label, "label", 0, 1, true);
				t.Refresh();
				Rectangle at = t.CharPos(0, 0);
				// The expected left edge is the character's document x, moved by the text area's x
				// offset and less the horizontal scroll origin.
				Assert.Equal(at.X + t.TextArea.X - t.TerWinOrgX, label.Left);
				Assert.True(label.Top >= t.TextArea.Y + at.Y && label.Bottom <= t.TextArea.Y + at.Bottom, "in its row");
			}
		}

		[Fact]
		public void ShowsCentredTextTableBordersAndPicture()
		{
			var red = new Bitmap(20, 10);
			using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
			var ms = new System.IO.MemoryStream();
			red.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			// BitConverter.ToString gives the bytes as dash-separated upper-case hex, and taking
			// out the dashes leaves the plain hex run that the \pict group takes as its data.
			string hex = System.BitConverter.ToString(ms.ToArray()).Replace("-", "");
			string body = @"\pard\qc\b Centre\par\pard\ql\b0 {\pict\pngblip\picwgoal600\pichgoal300 " + hex + @"}\par" +
				@"\trowd\clbrdrt\brdrs\brdrw15\clbrdrl\brdrs\brdrw15\clbrdrb\brdrs\brdrw15\clbrdrr\brdrs\brdrw15\cellx3000\pard\intbl cell\cell\row";
			// The 80 extra paragraphs make the document taller than the 400-pixel form, so the
			// vertical bar has something to scroll.
			for (int i = 0; i < 80; i++) body += @"\pard line\par";
			using (var form = new Form { Width = 500, Height = 400 })
			{
				var t = new Tern { Dock = DockStyle.Fill, WordWrap = true, VertScrollBar = true };
				form.Controls.Add(t);
				form.Show();
				string file = System.IO.Path.GetTempFileName();
				System.IO.File.WriteAllText(file, @"{\rtf1" + body + "}");
				Assert.True(t.ReadTerFile(file));
				var bmp = new Bitmap(t.Width, t.Height);
				t.DrawToBitmap(bmp, new Rectangle(0, 0, t.Width, t.Height));
				// redAt is the first bitmap row with a strongly red pixel. darkLeft is the
				// leftmost dark pixel within the first line's height. borderRows counts rows that
				// are dark across much of the width.
				int redAt = -1, darkLeft = t.Width, borderRows = 0;
				for (int y = 0; y < bmp.Height; y++)
				{
					int dark = 0;
					// The rightmost 20 pixel columns of the bitmap are left out of both counts.
					for (int x = 0; x < bmp.Width - 20; x++)
					{
						Color c = bmp.GetPixel(x, y);
						if (c.R > 200 && c.G < 60 && c.B < 60 && redAt < 0) redAt = y;
						if (c.R < 80 && c.G < 80 && c.B < 80) { dark++; if (y < t.text[0].height) darkLeft = System.Math.Min(darkLeft, x); }
					}
					// More than 150 dark pixels in one row counts as a drawn border line. A row of
					// text glyphs seldom reaches that, while a border across a 3000-twip cell
					// comes to about 200 pixels at 96 DPI.
					if (dark > 150) borderRows++;
				}
				Assert.True(redAt > 0, "picture drawn");
				// A title whose ink starts past a quarter of the width is taken as centred, not
				// left aligned.
				Assert.True(darkLeft > t.Width / 4, "title centred");
				Assert.True(borderRows >= 2, "cell borders drawn");
				// the vertical bar scrolls the view
				int before = t.TerWinOrgY;
				// TerWinOrgY is taken before the scroll; it has to grow once the view is scrolled
				// 200 down.
				t.ScrollTo(0, 200);
				Assert.True(t.TerWinOrgY > before);
				form.Close();
			}
		}
	}
}
