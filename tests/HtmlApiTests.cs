/*
 * Drives the HTML add-on's editing, form, dialog, frame, link and download calls against a control
 * shown on a real form. Each test builds a Page, which shows the form, attaches the add-on to the
 * control and starts a timer that closes stray windows or passes add-on dialogs to a handler the
 * test sets. Load clears the window and reads an HTML string. Html writes the document back and
 * cuts it to start at the body tag, so the assertions see only body markup. Tests that need files
 * or a web server create them in the temp folder and remove them after the Page is disposed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// The HTML add-on's API on a control shown on a form (needs an X display): editing calls,
	// forms, dialogs, frames and links, downloads.
	public class HtmlApiTests
	{
		// A shown form with a control and its add-on. Its timer closes the add-on's evaluation
		// notice (and any other message box) and hands an open add-on dialog to OnDialog.
		sealed class Page : IDisposable
		{
			/// <summary>
			/// The 800-pixel width matters to the frameset test: two 50% columns give each frame
			/// about 400 pixels, above the 300 that test asserts.
			/// </summary>
			internal readonly Form form = new Form { Width = 800, Height = 600 };
			/// <summary>
			/// Fill docking makes the control take the whole client area, and with it any frames it
			/// opens.
			/// </summary>
			internal readonly Tern t = new Tern { Dock = DockStyle.Fill };
			/// <summary>
			/// Assigned in the constructor, and only after the control is on a form that is already
			/// shown.
			/// </summary>
			internal readonly Htn h;
			/// <summary>
			/// Tests set this before a call that opens a dialog. While it is null, an open add-on
			/// dialog is left alone.
			/// </summary>
			internal Action<HtsDlg> OnDialog;
			/// <summary>
			/// This is the Windows Forms timer, so Tick runs on the UI thread through the message
			/// loop. That loop includes the one a modal dialog runs, which lets OnDialog act while
			/// the add-on call that opened the dialog is still blocked.
			/// </summary>
			readonly Timer closer = new Timer { Interval = 100 };

			internal Page()
			{
				form.Controls.Add(t);
				form.Show();
				h = new Htn(t);
				closer.Tick += (s, a) =>
				{
					// The ToList snapshot is needed because closing a form removes it from
					// Application.OpenForms, and changing that collection while enumerating it
					// would throw.
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
					{
						var d = f as HtsDlg;
						// A dialog is not closed here. It is handed to OnDialog on every tick,
						// every 100 ms, until the handler dismisses it.
						if (d == null) f.Close();
						else if (OnDialog != null) OnDialog(d);
					}
				};
				closer.Start();
			}

			/// <summary>
			/// The first argument 1 goes with an HTML string and no file name. Reads from a file
			/// pass 0 and a path instead.
			/// </summary>
			internal void Load(string html)
			{
				h.HtsClearWindow();
				Assert.True(h.HtsRead(1, null, html, null));
			}

			/// <summary>
			/// The written HTML is cut at the first "&lt;body", matched without regard to case. If
			/// there is no such tag, IndexOf returns -1 and Substring throws
			/// ArgumentOutOfRangeException.
			/// </summary>
			internal string Html()
			{
				string s;
				Assert.True(h.HtsWrite(1, null, out s, false));
				return s.Substring(s.IndexOf("<body", StringComparison.OrdinalIgnoreCase));
			}

			/// <summary>
			/// The timer is disposed first so that no tick runs against a form that is already
			/// gone.
			/// </summary>
			public void Dispose() { closer.Dispose(); form.Dispose(); }
		}

		/// <summary>
		/// Escaping makes the part match literally, and Matches counts non-overlapping hits. For
		/// example, "&lt;li" counts every list item start tag.
		/// </summary>
		static int Count(string s, string part) { return Regex.Matches(s, Regex.Escape(part)).Count; }

		[Fact]
		public void SetListTurnsTwoParagraphsIntoABulletedList()
		{
			using (var p = new Page())
			{
				// Three paragraphs are loaded. The selection below covers only the first two, so
				// "Three" must come after the closing </ul>.
				p.Load("<p>One</p><p>Two</p><p>Three</p>");
				p.t.SelectTerText(0, 0, 1, 3, false);
				Assert.True(p.h.HtsSetList(2, 1, 0, true));
				string html = p.Html();
				Assert.Equal(1, Count(html, "<ul"));
				Assert.Equal(2, Count(html, "<li"));
				Assert.True(html.IndexOf("Three") > html.IndexOf("</ul>"));
				// a numbered list of letters
				p.t.SelectTerText(0, 0, 1, 3, false);
				Assert.True(p.h.HtsSetListEx(1, 1, 0, 1, true));
				Assert.Contains("<ol type=\"A\"", p.Html());
			}
		}

		[Fact]
		public void RuleAndPictureAreInsertedAndWritten()
		{
			// A 40 by 20 bitmap is used, so those dimensions can be checked in the written img
			// tag.
			string png = Path.Combine(Path.GetTempPath(), "htapi_pict.png");
			using (var b = new Bitmap(40, 20)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			using (var p = new Page())
			{
				p.Load("<p>One</p><p>Two</p>");
				// a rule goes in as a paragraph of its own before the cursor's
				p.t.SetTerCursorPos(1, 0, false);
				Assert.True(p.h.HtsInsertRule(true));
				Assert.Equal("Two", p.t.LineText(2));
				p.t.SetTerCursorPos(1, 0, false);
				Assert.True(p.h.HtsEditRule(50, 4, 1, true));
				Assert.Contains("<hr size=\"4pt\"", p.Html());
				// only a rule can be edited
				p.t.SetTerCursorPos(0, 0, false);
				Assert.False(p.h.HtsEditRule(50, 4, 1, true));
				// a picture at the cursor
				p.t.SetTerCursorPos(0, 1, false);
				Assert.True(p.h.HtsInsertPicture(png, 0, false, false, true) > 0);
				// The pattern accepts any folder in front of the file name in src, but requires
				// the bitmap's 40 by 20 size.
				Assert.Matches("O<img src=\"[^\"]*htapi_pict.png\" width=\"40\" height=\"20\"", p.Html());
			}
			File.Delete(png);
		}

		[Fact]
		public void PictureNamedByAFullPathOfThisHostIsInsertedInADocumentReadFromAFile()
		{
			// The document and its picture share one temp folder, and the picture is named by its
			// full path. The test only checks that the insert succeeds.
			string dir = Path.Combine(Path.GetTempPath(), "htapi_abs"), png = Path.Combine(dir, "pic.png"), doc = Path.Combine(dir, "doc.htm");
			Directory.CreateDirectory(dir);
			using (var b = new Bitmap(40, 20)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			File.WriteAllText(doc, "<p>One</p>");
			using (var p = new Page())
			{
				Assert.True(p.h.HtsRead(0, doc, null, null));
				Assert.True(p.h.HtsInsertPicture(png, 0, false, false, true) > 0);
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void HeaderAndParagraphSpacing()
		{
			using (var p = new Page())
			{
				p.Load("<p>One</p><p>Two</p>");
				// a paragraph read from <p> is spaced above and below
				Assert.True(p.t.PfmtId[p.t.text[1].pfmt].SpaceBefore > 0 && p.t.PfmtId[p.t.text[1].pfmt].SpaceAfter > 0);
				p.t.SetTerCursorPos(0, 0, false);
				Assert.True(p.h.HtsSetHeader(2, true));
				// All five out values are read, but only the header level is checked.
				int hdr, type, level, aux, misc;
				Assert.True(p.h.HtsGetParaAttrib(out hdr, out type, out level, out aux, out misc));
				Assert.Equal(2, hdr);
				Assert.Contains("<h2>", p.Html());
				// no space around the second paragraph: its automatic HTML spacing goes too
				p.t.SetTerCursorPos(1, 0, false);
				Assert.True(p.h.HtsSetParaSpace(false, true));
				// The regex runs from a div start through any tags right before "Two". The opening
				// markup of that paragraph must not carry margin-top.
				Assert.DoesNotContain("margin-top", Regex.Match(p.Html(), "<div[^>]*>(<[^>]*>)*Two").Value);
				// an address before preformatted text: the <pre> closes after its font tags
				p.Load("<p>One</p><pre>Two</pre><p>Three</p>");
				p.t.SetTerCursorPos(0, 0, false);
				Assert.True(p.h.HtsSetMiscParaType(2, true));
				string html = p.Html();
				Assert.Contains("<address>", html);
				// The expected order is that the span and font tags close before the </pre>.
				Assert.Contains("Two</span></font></pre>", html);
			}
		}

		[Fact]
		public void LineBreakInPreformattedTextIsWrittenAsALineEnd()
		{
			using (var p = new Page())
			{
				// The pre block holds a bare \n. It must be written back with a CR LF pair.
				p.Load("<pre>line one\nline two</pre>");
				Assert.Contains("line one\r\nline two", p.Html());
			}
		}

		[Fact]
		public void SetFontRestylesOnlyTheFontsOfItsSlot()
		{
			using (var p = new Page())
			{
				p.Load("<h2>Head</h2><p>Two <b>bold</b></p>");
				Assert.True(p.h.HtsSetFont(0, "Arial", 14, 0, Color.Red, Color.White, true));
				string text, face;
				int[] fmt;
				int size, style;
				Color fore, back;
				// the default slot's text takes the face and colour and keeps its bold
				p.t.TerGetLine(1, out text, out fmt);
				p.t.GetFontInfo(fmt[text.IndexOf("bold")], out face, out size, out style);
				p.t.TerGetTextColor(fmt[text.IndexOf("bold")], out fore, out back);
				Assert.Equal("Arial", face);
				// Masking with BOLD checks only that bit, so other style bits the font may have do
				// not matter.
				Assert.Equal(tc.BOLD, style & tc.BOLD);
				Assert.Equal(Color.Red.ToArgb(), fore.ToArgb());
				// the header's slot is left as it was
				p.t.TerGetLine(0, out text, out fmt);
				p.t.GetFontInfo(fmt[0], out face, out size, out style);
				Assert.Equal("Times New Roman", face);
			}
		}

		[Fact]
		public void SetFontWithRepaintLaysTheTextOutAnew()
		{
			using (var p = new Page())
			{
				p.Load("<p>Some words</p>");
				p.t.TerRepaint(false);
				float w = p.t.lay[0].cw[0];
				Assert.True(p.h.HtsSetFont(0, "Arial", 28, 0, Color.Black, Color.White, true));
				Assert.True(p.t.lay[0].cw[0] > w);
			}
		}

		[Fact]
		public void FieldsGoIntoTheWrittenFormAndSubmitSendsTheirQuery()
		{
			using (var p = new Page())
			{
				// "Name " is 5 characters long, so column 5 is the end of the line.
				p.Load("<p>Name </p>");
				p.t.SetTerCursorPos(0, 5, false);
				Assert.True(p.h.HtsSetForm(true, true));
				// The 0 asserted here is the form id. The same id is used by HtsGetFormInfo(0) and
				// expected in the submit event.
				Assert.Equal(0, p.h.HtsEditFormId(true, 0, 1, "/find", false));
				p.t.SetTerCursorPos(0, 5, false);
				// The field type goes in as the int value of the enum member.
				int text = p.h.HtsInsertTextField("who", (int)tc.FormCtl.Text, 20, 40, 1, "Ann Lee", true);
				int sel = p.h.HtsInsertSelectField("color", false, 1, true);
				Assert.True(p.h.HtsAddSelectionItem(sel, "Red", "r", false, false));
				Assert.True(p.h.HtsAddSelectionItem(sel, "Blue", "b", true, false));
				int box = p.h.HtsInsertButtonField("news", (int)tc.FormCtl.Checkbox, false, "yes", true);
				int send = p.h.HtsInsertButtonField("go", (int)tc.FormCtl.Submit, false, "Send", true);
				// Each insert returns a positive value when it succeeds.
				Assert.True(text > 0 && sel > 0 && box > 0 && send > 0);
				string html = p.Html();
				Assert.Contains("<form method=\"post\" action=\"/find\">", html);
				Assert.Contains("<input name=\"who\" type=\"text\" size=\"20\" maxlength=\"40\" value=\"Ann Lee\"/>", html);
				Assert.Contains("<option selected=\"selected\" value=\"b\">Blue</option>", html);
				Assert.Contains("<input name=\"news\" type=\"checkbox\"", html);
				string action, method;
				// The 4 asserted matches the four fields inserted above.
				Assert.Equal(4, p.h.HtsGetFormInfo(0, out action, out method));
				Assert.Equal("POST", method);
				// the submit button sends the form with its own name=value: the unchecked box is left out
				string query = null;
				int form = -1;
				p.h.HtsForm += (s, a) => { query = a.Text; form = a.Id; };
				((Button)p.h.InField[3].ctl).PerformClick();
				Assert.Equal(0, form);
				// The space in "Ann Lee" becomes "+". The select sends the value "b" of its
				// selected item. The unchecked box sends nothing, and the button adds go=Send.
				Assert.Equal("who=Ann+Lee&color=b&go=Send", query);
			}
		}

		[Fact]
		public void SelectionFieldShowsItsLongestItemBesideItsButton()
		{
			using (var p = new Page())
			{
				// "Large" is the selected item and also the longer one. The text field's value
				// holds an ampersand followed directly by a semicolon.
				p.Load("<form><select name=\"sz\"><option>Small</option><option selected>Large</option></select><input name=\"q\" value=\"a&;b\"></form>");
				var cmb = p.t.Controls.OfType<ComboBox>().Single();
				// The width needed is the text width of "Large" plus a vertical scroll bar's
				// width, which is the room given for the drop-down button.
				int need = TextRenderer.MeasureText("Large", cmb.Font).Width + SystemInformation.VerticalScrollBarWidth;
				Assert.True(cmb.Width >= need, cmb.Width + " < " + need);
				// an ampersand with an empty entity name stays as it is
				Assert.Equal("a&;b", p.t.Controls.OfType<TextBox>().Single().Text);
			}
		}

		[Fact]
		public void TextFieldDialogValuesAreReadBack()
		{
			using (var p = new Page())
			{
				p.Load("<p>x</p>");
				p.t.SetTerCursorPos(0, 0, false);
				Assert.True(p.h.HtsSetForm(true, true));
				// no name: the dialog asks for the field
				p.OnDialog = d =>
				{
					// With no name given, the add-on must open the text-field dialog and not some
					// other dialog.
					Assert.IsType<htsdlg_text_field>(d);
					((ComboBox)d.Field("Field type:")).SelectedIndex = 1;        // password
					((NumericUpDown)d.Field("Columns:")).Value = 12;
					((TextBox)d.Field("Field name:")).Text = "pw";
					((Button)d.AcceptButton).PerformClick();
				};
				// A null name and zero arguments leave everything to the dialog. Its answers then
				// show up in the written tag.
				Assert.True(p.h.HtsInsertTextField(null, 0, 0, 0, 0, null, true) > 0);
				Assert.Contains("<input name=\"pw\" type=\"password\" size=\"12\"", p.Html());
				// cancelled: nothing is inserted
				p.OnDialog = d => ((Button)d.CancelButton).PerformClick();
				// When the dialog is cancelled, the insert returns 0.
				Assert.Equal(0, p.h.HtsInsertTextField(null, 0, 0, 0, 0, null, true));
			}
		}

		[Fact]
		public void FramesetOpensBothFramesAndALinkLoadsItsTarget()
		{
			string dir = Path.Combine(Path.GetTempPath(), "htapi_frames");
			Directory.CreateDirectory(dir);
			// Only a.htm holds a link, and that link targets the frame named "right".
			File.WriteAllText(Path.Combine(dir, "a.htm"), "<p>Page A <a href=\"b2.htm\" target=\"right\">go</a></p>");
			File.WriteAllText(Path.Combine(dir, "b.htm"), "<p>Page B</p>");
			File.WriteAllText(Path.Combine(dir, "b2.htm"), "<p>Page B2</p>");
			File.WriteAllText(Path.Combine(dir, "fs.htm"), "<frameset cols=\"50%,50%\"><frame name=\"left\" src=\"a.htm\"><frame name=\"right\" src=\"b.htm\"></frameset>");
			using (var p = new Page())
			{
				p.h.HtsClearWindow();
				Assert.True(p.h.HtsRead(0, Path.Combine(dir, "fs.htm"), null, null));
				// Each frame shows up as a child Tern control of the main one, so there are two.
				Assert.Equal(2, p.t.Controls.OfType<Tern>().Count());
				Htn left = p.h.HtsGetActiveWnd2("left"), right = p.h.HtsGetActiveWnd2("right");
				Assert.Equal("Page A go", left.tern.LineText(0));
				Assert.Equal("Page B", right.tern.LineText(0));
				// The left frame must end at or before the point where the right frame starts. The
				// right frame's width above 300 comes from half of the 800-pixel form.
				Assert.True(left.tern.Right <= right.tern.Left && right.tern.Width > 300);
				// in view mode a click on the link reads its page into the target frame
				string clicked = null;
				p.h.HtsLink += (s, a) => clicked = a.Text;
				Assert.True(p.h.HtsSetReadOnly(true));
				// In "Page A go", column 8 is the "o" of "go" (P=0 … space=6, g=7, o=8), so the
				// click lands on the link.
				Assert.True(left.tern.ClickLink(0, 8, Point.Empty));
				Assert.Equal("b2.htm", clicked);
				Assert.Equal("Page B2", right.tern.LineText(0));
				Assert.Equal("Page A go", left.tern.LineText(0));
				// The click leaves the left frame as the active window, even though the page
				// loaded into the right frame.
				Assert.Same(left, p.h.HtsGetActiveWnd());
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void PageReadOverHttpShowsItsPictureFetchedFromTheServer()
		{
			// Binding to port 0 lets the system pick a free port. The probe is stopped right away
			// so HttpListener can use that port.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			var png = new MemoryStream();
			using (var b = new Bitmap(40, 20)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			var server = new HttpListener();
			server.Prefixes.Add(root);
			server.Start();
			// The thread is a background thread, so it does not keep the test process alive. It
			// serves requests in a loop, and the catch ends it when GetContext throws
			// HttpListenerException.
			new System.Threading.Thread(() =>
			{
				try
				{
					for (;;)
					{
						HttpListenerContext c = server.GetContext();
						// A request for /page.htm gets the HTML. Every other path gets the PNG
						// bytes, which is how the relative webpic.png is served.
						byte[] b = c.Request.Url.AbsolutePath == "/page.htm" ? System.Text.Encoding.UTF8.GetBytes("<p>Web <img src=\"webpic.png\"></p>") : png.ToArray();
						c.Response.OutputStream.Write(b, 0, b.Length);
						c.Response.Close();
					}
				}
				catch (HttpListenerException) { }
			}) { IsBackground = true }.Start();
			using (var p = new Page())
			{
				Assert.True(p.h.HtsRead(0, root + "page.htm", null, null));
				// The 40 by 20 size in the written tag shows the picture was fetched from the
				// server and read.
				Assert.Contains("<img src=\"webpic.png\" width=\"40\" height=\"20\"", p.Html());
			}
			server.Stop();
		}

		[Fact]
		public void InternetGetSavesThePageTheServerReturned()
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			// BeginGetContext is called once, so the server answers one request only. The second
			// download below therefore cannot reach it.
			server.BeginGetContext(ar =>
			{
				HttpListenerContext c = server.EndGetContext(ar);
				byte[] b = System.Text.Encoding.UTF8.GetBytes("<p>From " + c.Request.Url.AbsolutePath + "</p>");
				c.Response.OutputStream.Write(b, 0, b.Length);
				c.Response.Close();
			}, null);
			string dir = Path.Combine(Path.GetTempPath(), "htapi_dl"), file = Path.Combine(dir, "got.htm");
			Directory.CreateDirectory(dir);
			try
			{
				using (var p = new Page())
				{
					string url = "http://127.0.0.1:" + port + "/page.htm";
					// The URL must be recognised as an HTTP address before the download directory
					// is set and the file fetched.
					Assert.True(p.h.HtsIsHttpFile(url));
					Assert.True(p.h.HtsSetDownloadDir(dir));
					Assert.True(p.h.HtsInternetGet(url, file, false));
					Assert.Equal("<p>From /page.htm</p>", File.ReadAllText(file));
					// the cached copy serves the same address again: the server answers only once
					File.Delete(file);
					// This second call passes true. It must still produce the same file after the
					// local copy was deleted, even though the server answers no more requests.
					Assert.True(p.h.HtsInternetGet(url, file, true));
					Assert.Equal("<p>From /page.htm</p>", File.ReadAllText(file));
				}
			}
			finally { server.Stop(); Directory.Delete(dir, true); }
		}
	}
}
