/*
 * The tests drive a shown control the way a user would, through DoChar and DoKey, mouse-at calls,
 * command and menu ids, the clipboard and the AskSave callback. They then check the text,
 * character formats, caret, scroll origin, status bar or file contents. Show and Type hold the
 * shared setup. ClickedTern reaches the protected mouse handlers so a click can reach the control
 * as if from the window. Positions from CharPos are turned into control coordinates by adding the
 * TextArea offset and taking away TerWinOrgX/TerWinOrgY.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// Editing in the control: keys, clipboard, menu commands, closing, links, read-only (needs an X display).
	public class EditTests
	{
		// A shown form holding the control, with the document of rtf (an empty one when null).
		static Tern Show(Form form, string rtf = null)
		{
			// A null rtf gives a new, empty control; otherwise the text is parsed through the RTF
			// reader's test helper.
			Tern t = rtf == null ? new Tern() : RtfReaderTests.Read(rtf);
			t.Dock = DockStyle.Fill;
			form.Width = 500; form.Height = 400;
			form.Controls.Add(t);
			form.Show();
			t.TerRepaint(false);
			return t;
		}

		/// <summary>
		/// Each character is asserted on its own, so a refused keystroke fails the test at the
		/// character that was refused.
		/// </summary>
		static void Type(Tern t, string s) { foreach (char c in s) Assert.True(t.DoChar(c)); }

		// The control as the window's mouse reaches it.
		class ClickedTern : Tern
		{
			/// <summary>
			/// OnMouseDown and OnMouseUp are protected, so only a subclass can call them; a down
			/// and an up at one point make a single left click.
			/// </summary>
			internal void Click(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
		}

		[Fact]
		public void AClickIntoTheTextTakesTheKeysBackFromTheToolbar()
		{
			using (var form = new Form { Width = 500, Height = 400 })
			{
				var t = new ClickedTern { Dock = DockStyle.Fill, ShowToolBar = true };
				form.Controls.Add(t);
				form.Show();
				Application.DoEvents();
				// StatusStrip derives from ToolStrip, so it is filtered out to get the toolbar.
				// Items[1] is the size box, the same item that shows "18" in the bars test.
				ToolStripItem size = t.Controls.OfType<ToolStrip>().First(b => !(b is StatusStrip)).Items[1];
				((ToolStripComboBox)size).Focus();
				Application.DoEvents();
				Assert.True(((ToolStripComboBox)size).Focused);
				// The click lands 5 pixels inside the text area, clear of the toolbar that held
				// focus.
				t.Click(t.TextArea.X + 5, t.TextArea.Y + 5);
				Application.DoEvents();
				Assert.True(t.Focused);
			}
		}

		[Fact]
		public void SaveWritesTheFormatTheDocumentWasReadIn()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "plain\n");
			using (var form = new Form())
			{
				Tern t = Show(form);
				// Answering Yes makes TerQueryExit save without a prompt.
				t.AskSave = q => DialogResult.Yes;
				Assert.True(t.ReadTerFile(file));
				Type(t, "x");
				Assert.True(t.TerQueryExit());
				// A document read from plain text is saved back as plain text: "x" typed at the
				// start and the line ended with CR LF.
				Assert.Equal("xplain\r\n", File.ReadAllText(file));
				// a .docx is saved as a .docx
				t.TerSetOutputFormat(8);
				Assert.True(t.SaveTerFile(file));
				Assert.True(t.ReadTerFile(file));
				Type(t, "y");
				Assert.True(t.TerQueryExit());
				// A .docx is a zip archive, which starts with the byte 'P', so this shows the save
				// after the re-read kept format 8.
				Assert.Equal((byte)'P', File.ReadAllBytes(file)[0]);
				Assert.True(t.ReadTerFile(file));
				Assert.Equal("yxplain", t.LineText(0));
			}
			File.Delete(file);
		}

		[Fact]
		public void TextTypedAfterAFieldTakesItsLookNotTheField()
		{
			using (var form = new Form())
			{
				Tern t = Show(form, @"{\rtf1 Dear {\field{\*\fldinst MERGEFIELD FirstName}{\fldrslt {\b Name}}},\par}");
				int end = t.LineText(0).IndexOf(',');
				t.SetCaret(0, end, false, false);
				Type(t, " of");
				// In "Dear Name," the comma is at 9. After " of" is typed there, 8 is the field's
				// last character and 10 is the typed 'o'; 9 is the typed space.
				int field = t.text[0].cfmt[end - 1], typed = t.text[0].cfmt[end + 1];
				Assert.NotEqual(0, t.TerFont[field].FieldCode);
				Assert.Equal(0, t.TerFont[typed].FieldCode);
				// The typed text keeps the bold of the field result it follows but carries no
				// field code.
				Assert.True((t.TerFont[typed].style & tc.BOLD) != 0);
				// typed inside the field, it is part of the field
				t.SetCaret(0, end - 2, false, false);
				Type(t, "z");
				// 'z' typed at 7, inside "Name", takes the field's own format id.
				Assert.Equal(field, t.text[0].cfmt[end - 2]);
			}
		}

		[Fact]
		public void BarsFollowTheDocumentAndTheCaret()
		{
			string rtf = @"{\rtf1{\fonttbl{\f0 Times New Roman;}{\f1 Arial;}}\pard\qc\f1\b\fs36 Title\par\pard\ql\f0\b0\fs24 ";
			// Seventy extra lines fill more than one page once page mode is on, which gives the
			// "Page 1/2" below.
			for (int i = 0; i < 70; i++) rtf += @"line\par ";
			string file = Path.GetTempFileName();
			File.WriteAllText(file, rtf + @"last\par}");
			using (var form = new Form())
			{
				Tern t = Show(form);
				t.ShowToolBar = true; t.ShowStatusBar = true; t.PageMode = true;
				Assert.True(t.ReadTerFile(file));
				ToolStrip bar = t.Controls.OfType<ToolStrip>().First(b => !(b is StatusStrip));
				ToolStripItem status = t.Controls.OfType<StatusStrip>().Single().Items[0];
				Assert.Equal("Arial", bar.Items[0].Text);
				// \fs36 counts half-points, so the size box shows 18 for the Arial title under the
				// caret.
				Assert.Equal("18", bar.Items[1].Text);
				Assert.StartsWith("Page 1/2", status.Text);
				// a search moves the caret: the next paint shows where
				string what = "last";
				int end = 0, size;
				// The status text is checked only after Refresh, since the caret move from the
				// search shows up at the next paint.
				Assert.True(t.TerSearchReplace(ref what, null, Tern.SRCH_SEARCH, 0, ref end, out size));
				t.Refresh();
				Assert.StartsWith("Page 2/2", status.Text);
				// text a call adds is paged when it is shown, though the rulers laid it out first
				Assert.True(t.InsertTerText(new string('\n', 50), true));
				t.Refresh();
				Assert.StartsWith("Page 3/3", status.Text);
			}
			File.Delete(file);
		}

		[Fact]
		public void ClickInPageViewPutsTheCaretOnThePageShown()
		{
			using (var form = new Form())
			{
				string rtf = @"{\rtf1";
				for (int i = 0; i < 120; i++) rtf += @"\pard line " + i + @"\par";
				Tern t = Show(form, rtf + "}");
				t.PageMode = true;
				int l = 100;
				Assert.True(t.text[l].page > 0);
				// where the page view shows line 100: the click there lands on it, not on the line at that
				// place of the unpaged view
				Rectangle at = t.CharPos(l, 2);
				t.ScrollTo(0, t.DocToPageView(l, at.X, at.Y).Y - 50);
				Point p = t.DocToPageView(l, at.X, at.Y + at.Height / 2);
				// The click point is the page-view position of column 2 at mid-row, turned into
				// control coordinates.
				t.MouseDownAt(p.X - t.TerWinOrgX + t.TextArea.X, p.Y - t.TerWinOrgY + t.TextArea.Y, 1, false);
				t.MouseUpAt(p.X - t.TerWinOrgX + t.TextArea.X, p.Y - t.TerWinOrgY + t.TextArea.Y);
				Assert.Equal(l, t.CurLine);
				Assert.Equal(2, t.CurCol);
			}
		}

		[Fact]
		public void TypeSplitSelectAndDelete()
		{
			using (var form = new Form())
			{
				Tern t = Show(form);
				Type(t, "abc");
				t.DoKey(Keys.Enter);
				Type(t, "def");
				t.DoKey(Keys.Up);
				// Up from the end of "def" and then End leave the caret after "abc"; two
				// Shift+Left then select "bc".
				t.DoKey(Keys.End);
				t.DoKey(Keys.Shift | Keys.Left);
				t.DoKey(Keys.Shift | Keys.Left);
				Assert.Equal("bc", t.SelText());
				Assert.True(t.DoKey(Keys.Delete));
				Assert.Equal(2, t.TotalLines);
				Assert.Equal("a", t.LineText(0));
				Assert.Equal("def", t.LineText(1));
				var f = new tc.StrTerField();
				t.GetTerFields(ref f);
				// The modified flag has to be set once the deletion changed the text.
				Assert.True(f.modified);
				// Backspace at the second paragraph's start joins the two
				t.SetCaret(1, 0, false, false);
				t.DoKey(Keys.Back);
				Assert.Equal(1, t.TotalLines);
				Assert.Equal("adef", t.LineText(0));
			}
		}

		[Fact]
		public void CopyAndPasteDoubleAWordWithItsFormat()
		{
			using (var form = new Form())
			{
				Tern t = Show(form, @"{\rtf1 hello {\b world}\par}");
				t.SetCaret(0, t.LineEndCol(0), false, false);
				// Ctrl+Shift+Left from the end of the line selects back over the last word,
				// "world".
				t.DoKey(Keys.Control | Keys.Shift | Keys.Left);
				Assert.Equal("world", t.SelText());
				Assert.True(t.TerCommand(629));
				Assert.Contains("world", Clipboard.GetText());
				// Right collapses the selection to its end, so the paste goes in at column 11.
				t.DoKey(Keys.Right);
				Assert.True(t.TerCommand(630));
				Assert.Equal("hello worldworld", t.LineText(0));
				Assert.Equal(1, t.TotalLines);
				// The pasted word takes columns 11 to 15, so column 14 is inside it and must be
				// bold.
				Assert.True((t.TerFont[t.text[0].cfmt[14]].style & tc.BOLD) != 0, "the pasted word keeps its bold");
			}
		}

		[Fact]
		public void MenuCommandsAndAddedItems()
		{
			using (var form = new Form())
			{
				Tern t = Show(form, @"{\rtf1 plain text\par}");
				form.Menu = t.BuildMenu();
				int type = 0, id = 0;
				t.Action += (object s, int ActionType, int ActionId) => { type = ActionType; id = ActionId; };
				// The item is added to the first top-level menu, and clicking it must raise Action
				// with ACTION_MENU and the id 1001 given here.
				t.TerAddMenuItem(form.Menu.MenuItems[0], "test.rtf", 1001);
				form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Last().PerformClick();
				Assert.Equal(tc.ACTION_MENU, type);
				Assert.Equal(1001, id);

				t.SelectTerText(0, 0, 0, 5, false);
				MenuItem bold = form.Menu.MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<MenuItem>()).First(m => m.Text == "&Bold");
				bold.PerformClick();
				Assert.True((t.TerFont[t.text[0].cfmt[0]].style & tc.BOLD) != 0);
				// Columns 0 to 5 cover "plain " in "plain text", so column 6, the 't' of "text",
				// lies outside the selection and stays regular.
				Assert.True((t.TerFont[t.text[0].cfmt[6]].style & tc.BOLD) == 0);
				Assert.True(t.TerMenuSelect2((int)tc.ID.Bold));
				// page mode: the command flips it and the menu state follows
				Assert.True(t.TerMenuEnable2(674));
				Assert.False(t.TerMenuSelect2(674));
				t.TerCommand(674);
				Assert.True(t.TerMenuSelect2(674));
			}
		}

		[Fact]
		public void QueryExitAsksToSaveAChangedDocument()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, @"{\rtf1 saved\par}");
			using (var form = new Form())
			{
				Tern t = Show(form);
				Assert.True(t.ReadTerFile(file));
				int asked = 0;
				DialogResult answer = DialogResult.Cancel;
				t.AskSave = q => { asked++; return answer; };
				// An unchanged document passes without calling AskSave.
				Assert.True(t.TerQueryExit());	// unchanged: nothing asked
				Assert.Equal(0, asked);

				t.SetCaret(0, 0, false, false);
				Type(t, "new ");
				// Cancel keeps the window and leaves the file as it was.
				Assert.False(t.TerQueryExit());	// Cancel keeps the window
				Assert.Equal(1, asked);
				answer = DialogResult.Yes;
				Assert.True(t.TerQueryExit());
				// Yes writes "new " into the file and clears the modified count.
				Assert.Contains("new saved", File.ReadAllText(file));
				Assert.Equal(0, t.TerGetParam((int)tc.Param.modified));

				Type(t, "x");
				answer = DialogResult.No;
				// No lets the window close without writing, so the typed "x" never reaches the
				// file.
				Assert.True(t.TerQueryExit());
				Assert.DoesNotContain("new xsaved", File.ReadAllText(file));
			}
			File.Delete(file);
		}

		[Fact]
		public void ClickOnLinkJumpsToBookmark()
		{
			string body = @"{\rtf1 {\*\bkmkstart top}{\*\bkmkend top}Top\par ";
			for (int i = 0; i < 60; i++) body += @"filler\par ";
			body += @"{\field{\*\fldinst HYPERLINK ""#top""}{\fldrslt go up}}\par}";
			using (var form = new Form())
			{
				Tern t = Show(form, body);
				t.VertScrollBar = true;
				tc.StrHyperlink got = null;
				t.Hypertext += (object s, ref tc.StrHyperlink link) =>
				{
					got = link;
					// as the demo's handler: href="#name" jumps to the bookmark
					string name = link.code.Substring("href=\"#".Length).TrimEnd('"');
					t.TerPosTagEx(1, 0, name, 3, true);
				};
				int line = 61;
				t.SetCaret(line, 0, false, false);	// scrolls the link into view
				Assert.True(t.TerWinOrgY > 0);
				Rectangle r = t.CharPos(line, 2);
				// The point is 2 pixels into column 2 of the link text, at mid-row, turned into
				// control coordinates.
				Point p = new Point(r.X + 2 - t.TerWinOrgX + t.TextArea.X, r.Y + r.Height / 2 - t.TerWinOrgY + t.TextArea.Y);
				t.MouseDownAt(p.X, p.Y, 1, false);
				t.MouseUpAt(p.X, p.Y);
				Assert.NotNull(got);
				Assert.Equal("href=\"#top\"", got.code);
				Assert.Equal("go up", got.text);
				Assert.Equal(0, t.CurLine);
				Assert.Equal(t.text[0].y, t.TerWinOrgY);	// scrolled back to the top
			}
		}

		[Fact]
		public void ReadOnlyStopsChanges()
		{
			using (var form = new Form())
			{
				Tern t = Show(form, @"{\rtf1 fixed\par}");
				// With read-only on, every editing key and Cut or Paste is refused, Copy still
				// works, and the text and modified count stay unchanged.
				t.ReadOnlyMode = true;
				t.SetCaret(0, 2, false, false);
				Assert.False(t.DoChar('x'));
				Assert.False(t.DoKey(Keys.Back));
				Assert.False(t.DoKey(Keys.Enter));
				t.SelectTerText(0, 0, 0, 5, false);
				Assert.True(t.TerCommand((int)tc.ID.Copy));
				Assert.False(t.TerCommand((int)tc.ID.Cut));
				Assert.False(t.TerCommand((int)tc.ID.Paste));
				Assert.Equal("fixed", t.LineText(0));
				Assert.Equal(0, t.TerGetParam((int)tc.Param.modified));
			}
		}

		[Fact]
		public void EditingInACellKeepsTheTable()
		{
			using (var form = new Form())
			{
				Tern t = Show(form, @"{\rtf1 before\par\trowd\cellx2000\cellx4000\pard\intbl one\cell two\cell\row\pard after\par}");
				// The cell's line is found by its text, because the table's line index depends on
				// how the reader split "before".
				int one = Enumerable.Range(0, t.TotalLines).First(l => t.LineText(l) == "one");
				int cid = t.text[one].cid;
				Assert.True(cid > 0);
				t.SetCaret(one, 1, false, false);
				t.DoKey(Keys.Enter);	// splits the cell's paragraph, both halves in the cell
				Assert.Equal("o", t.LineText(one));
				Assert.Equal("ne", t.LineText(one + 1));
				Assert.Equal(cid, t.text[one].cid);
				Assert.Equal(cid, t.text[one + 1].cid);
				// After the split, the cell terminator ends the second half, so both halves stay
				// in the one cell.
				Assert.Equal(t.CellChar, t.text[one + 1].txt[t.text[one + 1].len - 1]);
				// Backspace at the cell's start does not join it to the text before the table
				t.SetCaret(one, 0, false, false);
				// Backspace at the cell's first column is refused, so nothing before the table is
				// joined into the cell.
				Assert.False(t.DoKey(Keys.Back));
				// Delete at the cell's end keeps its terminator
				t.SetCaret(one + 1, 2, false, false);
				Assert.False(t.DoKey(Keys.Delete));
				// Backspace inside the cell joins its two paragraphs again
				t.SetCaret(one + 1, 0, false, false);
				// Backspace at the second half's start is accepted, and the terminator ends the
				// joined paragraph again.
				Assert.True(t.DoKey(Keys.Back));
				Assert.Equal("one", t.LineText(one));
				Assert.Equal(t.CellChar, t.text[one].txt[t.text[one].len - 1]);
				Assert.Equal("two", t.LineText(one + 1));
			}
		}

		[Fact]
		public void BarsTakeTheirRoomAndShowTheCaret()
		{
			using (var form = new Form())
			{
				Tern t = Show(form, @"{\rtf1 first\par second\par}");
				t.ShowToolBar = true; t.ShowRuler = true; t.ShowVertRuler = true; t.ShowStatusBar = true;
				Rectangle area = t.TextArea;
				// The text area has to lie at least 40 pixels down, past the toolbar and ruler, to
				// the right of the vertical ruler, and above the status bar.
				Assert.True(area.Top >= 40 && area.Left > 0 && area.Bottom < t.ClientSize.Height - 10);
				t.SetCaret(1, 3, false, false);
				StatusStrip status = t.Controls.OfType<StatusStrip>().Single();
				Assert.StartsWith("Page 1/1    Line 2    Col 4", status.Items[0].Text);
				// a click in the text area below the bars puts the caret on the line under it
				Rectangle r = t.CharPos(0, 2);
				t.MouseDownAt(r.X + area.X - t.TerWinOrgX + 1, r.Y + area.Y - t.TerWinOrgY + 2, 1, false);
				t.MouseUpAt(r.X + area.X - t.TerWinOrgX + 1, r.Y + area.Y - t.TerWinOrgY + 2);
				Assert.Equal(0, t.CurLine);
				Assert.Equal(2, t.CurCol);
			}
		}
	}
}
