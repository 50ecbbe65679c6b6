using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// HTML through the control: SaveTerFile with output format 4 and ReadTerFile with the HTML
	// flag (TerFlags4 1048576), both going through the HTML add-on (needs an X display).
	public class HtmlTests : IDisposable
	{
		const uint HtmlInput = 1048576;

		// The add-on's evaluation notice comes up every sixth call; this timer closes it.
		readonly Timer closer = new Timer { Interval = 100 };
		readonly string dir = Path.Combine(Path.GetTempPath(), "htmltests_" + Guid.NewGuid().ToString("N"));

		public HtmlTests()
		{
			Directory.CreateDirectory(dir);
			closer.Tick += (s, a) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Evaluation Message").ToList()) f.Close();
			};
			closer.Start();
		}

		public void Dispose()
		{
			closer.Dispose();
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		const string Doc = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}{\f1 Arial;}}
{\*\listtable{\list\listtemplateid7{\listlevel\levelnfc23\levelstartat1{\leveltext\'01\u8226 ?;}{\levelnumbers;}\fi-360\li720}\listid5}}{\*\listoverridetable{\listoverride\listid5\listoverridecount0\ls1}}
\pard\outlinelevel0\b\f1\fs36 {\*\bkmkstart top}Heading\par
\pard\plain\f0\fs24 Text with a {\field{\*\fldinst HYPERLINK \\l ""top""}{\fldrslt link}} here.\par
\pard\ls1\ilvl0\fi-360\li720 {\listtext \u8226 ?\tab}Apple\par\pard\ls1\ilvl0\fi-360\li720 {\listtext \u8226 ?\tab}Pear\par
\pard\trowd\clbrdrt\brdrs\brdrw10\clbrdrl\brdrs\brdrw10\clbrdrb\brdrs\brdrw10\clbrdrr\brdrs\brdrw10\cellx3000\clbrdrt\brdrs\brdrw10\clbrdrl\brdrs\brdrw10\clbrdrb\brdrs\brdrw10\clbrdrr\brdrs\brdrw10\cellx6000\pard\intbl A\cell B\cell\row
\pard Picture: {\pict\pngblip\picwgoal600\pichgoal300 89504e470d0a1a0a0000000d49484452000000280000001408020000007024e8ec0000002349444154789c636060f83f4068d4e2518b472d1eb578d4e2518b472d1eb578c4580c0043e01d0e19fb195a0000000049454e44ae426082}\par}";

		string SaveHtml(Tern t, string name)
		{
			string file = Path.Combine(dir, name);
			t.TerSetOutputFormat(4);
			Assert.True(t.SaveTerFile(file));
			return file;
		}

		static Tern ReadHtml(string file)
		{
			var t = new Tern();
			t.TerSetFlags4(true, HtmlInput);
			Assert.True(t.ReadTerFile(file));
			return t;
		}

		static int Count(string s, string part) { return Regex.Matches(s, Regex.Escape(part)).Count; }

		int LineOf(Tern t, string text)
		{
			for (int l = 0; l < t.TotalLines; l++) if (t.LineText(l) == text) return l;
			return -1;
		}

		[Fact]
		public void RtfDocumentSavedAsHtmlAndReadBackKeepsItsStructure()
		{
			string file = SaveHtml(RtfReaderTests.Read(Doc), "doc.htm");
			string html = File.ReadAllText(file);
			Assert.Contains("<b>Heading</b>", html);
			Assert.Contains("<h1>", html);
			// the list is a list, its number text is not written as text
			Assert.Equal(1, Count(html, "<ul"));
			Assert.Equal(2, Count(html, "<li"));
			Assert.DoesNotContain("&bull;", html);
			Assert.Equal(1, Count(html, "<table"));
			Assert.Equal(2, Count(html, "<td"));
			Assert.DoesNotContain("#7f7f7e", html);     // automatic cell borders are black
			Assert.Contains("border: solid #000000 1px", html);
			Assert.Contains("<a href=\"#top\"", html);
			// the picture is saved beside the file, linked by its name
			Match img = Regex.Match(html, "<img src=\"(doc_[^\"/]+)\"");
			Assert.True(img.Success, html);
			Assert.True(File.Exists(Path.Combine(dir, img.Groups[1].Value)));

			Tern t = ReadHtml(file);
			int a = LineOf(t, "A"), b = LineOf(t, "B");
			Assert.True(a >= 0 && b >= 0, string.Join("|", Enumerable.Range(0, t.TotalLines).Select(t.LineText)));
			Assert.True(t.text[a].cid > 0 && t.text[b].cid > 0 && t.text[a].cid != t.text[b].cid);
			foreach (string item in new[] { "Apple", "Pear" })
			{
				int l = LineOf(t, item);
				Assert.True(l >= 0);
				var f = new tc.StrTerField();
				t.GetTerFieldsAlt(ref f, l);
				Assert.True((f.ParaFlags & tc.PARA_BULLET) != 0);
			}
			int link = LineOf(t, "Text with a link here.");
			tc.StrFont lf = t.TerFont[t.text[link].cfmt["Text with a ".Length]];
			Assert.Equal(tc.FIELD_HLINK, lf.FieldId);
			Assert.Contains("top", t.FieldCodes[lf.FieldCode]);
			int pl = LineOf(t, "Picture: " + Tern.PICT_CHAR);
			Assert.True(pl >= 0);
			tc.StrFont pf = t.TerFont[t.text[pl].cfmt["Picture: ".Length]];
			Assert.True(pf.PictType != 0 && pf.pict != null);
		}

		[Fact]
		public void ClickOnAnImageMapAreaFollowsItsLink()
		{
			string png = Path.Combine(dir, "map.png");
			using (var b = new Bitmap(100, 50)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			string file = Path.Combine(dir, "map.htm");
			File.WriteAllText(file, "<html><body><map name=\"m\"><area shape=\"rect\" coords=\"0,0,50,50\" href=\"left.htm\">" +
				"<area shape=\"rect\" coords=\"50,0,100,50\" href=\"right.htm\"></map><p><img src=\"map.png\" usemap=\"#m\"></p></body></html>");
			Tern t = ReadHtml(file);
			using (var form = new Form())
			{
				form.Controls.Add(t);
				form.Show();
				t.TerRepaint(false);
				int l = 0, c = -1;
				for (; l < t.TotalLines && c < 0; l++) for (int i = 0; i < t.text[l].len; i++) if (t.IsPictChar(t.text[l], i)) { c = i; break; }
				l--;
				string code = null;
				t.Hypertext += (object sender, ref tc.StrHyperlink link) => code = link.code;
				RectangleF r = t.PictRect(l, c);
				Assert.True(t.ClickLink(l, c, new Point((int)r.X + (int)(r.Width * 3 / 4), (int)r.Y + 5)));
				Assert.Contains("right.htm", code);
				Assert.True(t.ClickLink(l, c, new Point((int)r.X + 5, (int)r.Y + 5)));
				Assert.Contains("left.htm", code);
			}
		}

		[Fact]
		public void RuleReadFromHtmlIsWrittenAsARule()
		{
			string file = Path.Combine(dir, "rule.htm");
			File.WriteAllText(file, "<html><body><p>before</p><hr><p>after</p></body></html>");
			Tern t = ReadHtml(file);
			string html = File.ReadAllText(SaveHtml(t, "rule_out.htm"));
			Assert.Contains("<hr", html);
			Assert.DoesNotContain("<img", html);
		}

		[Fact]
		public void TitleReadFromHtmlIsWrittenBack()
		{
			string file = Path.Combine(dir, "title.htm");
			File.WriteAllText(file, "<html><head><title>Harness Page</title></head><body><p>Main Title</p></body></html>");
			Assert.Contains("<title>Harness Page</title>", File.ReadAllText(SaveHtml(ReadHtml(file), "title_out.htm")));
		}

		[Fact]
		public void StyleRuleColoursTheParagraphsOfItsClass()
		{
			string file = Path.Combine(dir, "style.htm");
			File.WriteAllText(file, "<html><head><style>p.note {color: red}</style></head><body><p class=\"note\">x</p><p>y</p><p style=\"color: rgb(-20, 128, 0)\">z</p></body></html>");
			Tern t = ReadHtml(file);
			Color x = t.TerFont[t.text[LineOf(t, "x")].cfmt[0]].TextColor, y = t.TerFont[t.text[LineOf(t, "y")].cfmt[0]].TextColor;
			Assert.Equal(Color.Red.ToArgb(), x.ToArgb());
			Assert.NotEqual(Color.Red.ToArgb(), y.ToArgb());
			// a channel below 0 counts as 0
			Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), t.TerFont[t.text[LineOf(t, "z")].cfmt[0]].TextColor.ToArgb());
		}

		[Fact]
		public void DivInsideAFrameIsARowAsHighAsItsStyleSheetSays()
		{
			string file = Path.Combine(dir, "div.htm");
			File.WriteAllText(file, "<html><head><style>div.box {height: 1in; width: 2in}</style></head><body>" +
				"<div style=\"float: left; width: 3in\"><div class=\"box\">inner</div></div></body></html>");
			Tern t = ReadHtml(file);
			Assert.Equal(1440, t.TableRow[t.cell[t.text[LineOf(t, "inner")].cid].row].MinHeight);
		}

		[Fact]
		public void ListParagraphsShowTheirBulletOrNumberUnlessTheyHoldItAsText()
		{
			string file = Path.Combine(dir, "list.htm");
			File.WriteAllText(file, "<html><body><ul><li>Apple</li><li>Pear</li></ul><ol><li>One</li><li>Two</li></ol></body></html>");
			Tern t = ReadHtml(file);
			t.FormatLines();
			int apple = LineOf(t, "Apple"), two = LineOf(t, "Two");
			Assert.Equal("\u2022", t.lay[apple].bullet);
			Assert.Equal("2.", t.lay[two].bullet);
			// the text starts right of the bullet
			Assert.True(t.lay[apple].cx[0] > t.lay[apple].BulletX);

			// a list read from RTF holds its bullet as text: nothing more is drawn
			Tern r = RtfReaderTests.Read(Doc);
			r.FormatLines();
			int l = Enumerable.Range(0, r.TotalLines).First(k => r.LineText(k).EndsWith("Apple"));
			Assert.Null(r.lay[l].bullet);
		}

		[Fact]
		public void BulletToTextKeepsTheNumberTextAReaderPutThere()
		{
			Tern t = RtfReaderTests.Read(Doc);
			Assert.True(t.TerBulletToText(true, false));
			int l = Enumerable.Range(0, t.TotalLines).First(k => t.LineText(k).EndsWith("Apple"));
			Assert.Equal("\u2022\tApple", t.LineText(l));
			Assert.Equal(0, t.PfmtId[t.text[l].pfmt].ListOrId);
			Assert.Equal(0, t.TerFont[t.text[l].cfmt[0]].FieldId);
		}
	}
}
