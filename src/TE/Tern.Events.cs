using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The control's events (hyperlinks, added menu items, merge data), the jump to a bookmark and
	/// the question asked before the window closes.
	/// </summary>
	public partial class Tern
	{
		public delegate void EventHypertext(object sender, ref StrHyperlink link);
		public delegate void EventAction(object sender, int ActionType, int ActionId);
		public delegate bool EventMergeData(object sender, string name, out string data);
		public delegate void EventTsfNewText(object sender, string text, bool PhraseBegin);
		public delegate void EventTsfPhraseEnded(object sender);

		/// <summary>A hyperlink was clicked: its code (href="...") and its text.</summary>
		public event EventHypertext Hypertext;
		/// <summary>A menu item added by TerAddMenuItem was chosen: ActionType ACTION_MENU, ActionId the item's id.</summary>
		public event EventAction Action;
		/// <summary>Asks the value of a merge field (MERGEFIELD name): true when data holds it.</summary>
		// (no field merging is done in this part yet: declared for the demo's handler)
		public event EventMergeData MergeData;
		// The two events below report Windows text-services input, which Mono does not have: never raised.
		public event EventTsfNewText TsfNewText;
		public event EventTsfPhraseEnded TsfPhraseEnded;

		// Asks whether to save the changed document (Yes, No, Cancel); tests replace it.
		internal Func<string, DialogResult> AskSave;

		internal void RaiseAction(int type, int id)
		{
			if (Action != null) Action(this, type, id);
		}

		// The hyperlink under character (line, col): the run of characters of one HYPERLINK field
		// (or of a link the HTML add-on inserted). False when the character is not in a link.
		internal bool LinkAt(int line, int col, out StrHyperlink link)
		{
			link = null;
			int bl, bc, el, ec;
			if (!ValidLine(line) || col < 0 || col >= text[line].len || !FieldRun(line, col, out bl, out bc, out el, out ec)) return false;
			StrFont f = TerFont[text[line].cfmt[col]];
			string code = FieldCodes[f.FieldCode].Trim();
			bool field = code.StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase);
			if (!field && f.FieldId != FIELD_HLINK) return false;
			var sb = new System.Text.StringBuilder();
			for (int l = bl; l <= el; l++)
				for (int i = l == bl ? bc : 0; i < (l == el ? ec : text[l].len); i++)
					if (!IsLineEnd(text[l].txt[i])) sb.Append(text[l].txt[i]);
			link = new StrHyperlink { code = field ? LinkHref(code) : code, text = sb.ToString() };
			return true;
		}

		// A HYPERLINK field's code as an HTML link attribute: HYPERLINK "url" gives href="url",
		// HYPERLINK \l "name" (a place in this document) gives href="#name".
		internal static string LinkHref(string code)
		{
			string url = "", place = "";
			int i = "HYPERLINK".Length;
			while (i < code.Length)
			{
				if (char.IsWhiteSpace(code[i])) { i++; continue; }
				string word = NextFieldWord(code, ref i);
				if (word == "\\l") place = NextFieldWord(code, ref i);
				else if (word.StartsWith("\\")) { if (word == "\\o" || word == "\\t") NextFieldWord(code, ref i); }
				else if (url.Length == 0) url = word;
			}
			if (place.Length > 0) url += "#" + place;
			return "href=\"" + url + "\"";
		}

		// A field code in the RTF form: a link the HTML add-on made keeps its attributes (href="url"),
		// which become HYPERLINK "url" (HYPERLINK \l "name" for "#name").
		internal string FieldCodeText(int code)
		{
			string s = code > 0 && code < FieldCodes.Count ? FieldCodes[code] : "";
			int i = s.IndexOf("href=", StringComparison.OrdinalIgnoreCase);
			if (i < 0 || s.TrimStart().StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase)) return s;
			i += 5;
			string url = NextFieldWord(s, ref i);
			return url.StartsWith("#") ? "HYPERLINK \\l \"" + url.Substring(1) + "\"" : "HYPERLINK \"" + url + "\"";
		}

		// The next word of a field code from i: a quoted string (without its quotes) or a run up to a space.
		static string NextFieldWord(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			if (i >= s.Length) return "";
			int b = i;
			if (s[i] == '"')
			{
				int e = s.IndexOf('"', i + 1);
				if (e < 0) e = s.Length;
				i = Math.Min(e + 1, s.Length);
				return s.Substring(b + 1, e - b - 1);
			}
			while (i < s.Length && !char.IsWhiteSpace(s[i])) i++;
			return s.Substring(b, i - b);
		}

		// A click on a link raises Hypertext; returns true when there was a link.
		internal bool ClickLink(int line, int col, Point at)
		{
			StrHyperlink link;
			int pict = text[line].cfmt[col], map = IsPictChar(text[line], col) ? TerGetPictMapId(pict) : 0;
			if (map > 0)
			{
				if (LayoutStale()) FormatLines();
				// a picture's image map: the area under the click becomes the current one and is followed
				RectangleF r = PictRect(line, col);
				int a = HitImageMap(pict, (int)(at.X - r.X), (int)(at.Y - r.Y));
				if (a < 0) return false;
				StrMapRect m = ImageMaps[map].rects[a];
				link = new StrHyperlink { code = "href=\"" + m.href + "\"" + (m.target.Length > 0 ? " target=\"" + m.target + "\"" : ""), text = m.alt };
			}
			else if (!LinkAt(line, col, out link)) return false;
			if (Hypertext != null) Hypertext(this, ref link);
			return true;
		}

		/// <summary>
		/// Finds a bookmark (tag) of 'type' (0: any) by its id (TagId above 0) or else by its name,
		/// and goes to it: flags 1 puts the cursor there, 2 scrolls its line to the window's top
		/// (3 both). False when there is no such tag.
		/// </summary>
		public bool TerPosTagEx(int type, int TagId, string name, int flags, bool repaint)
		{
			int id = 0;
			if (TagId > 0) { if (TagId < TotalCharTags && CharTag[TagId] != null) id = TagId; }
			else if (!string.IsNullOrEmpty(name))
			{
				// the tag must still sit on its character: tags whose text was deleted are skipped
				for (int t = 1; t < TotalCharTags && id == 0; t++)
				{
					StrCharTag ct = CharTag[t];
					if (ct == null || ct.name != name || (type != 0 && ct.type != type) || !TagPlaced(t)) continue;
					id = t;
				}
			}
			if (id == 0 || !ValidLine(CharTag[id].line)) return false;
			int line = CharTag[id].line, col = Math.Min(CharTag[id].col, LineEndCol(line));
			if ((flags & 1) != 0)
			{
				HilightType = 0;
				CurLine = line; CurCol = col; CurFmtId = 0;
				CaretMoved();
			}
			if ((flags & 2) != 0)
			{
				if (LayoutStale()) FormatLines();
				TerWinOrgY = text[line].y;
				UpdateScrollBars();
			}
			if (repaint) Invalidate();
			return true;
		}

		// A tag is still in the text when the chain at its line and column holds it.
		bool TagPlaced(int id)
		{
			StrCharTag ct = CharTag[id];
			if (!ValidLine(ct.line)) return false;
			ushort[] tags = text[ct.line].tag;
			if (tags == null || ct.col < 0 || ct.col >= tags.Length) return false;
			for (int t = tags[ct.col], k = 0; t > 0 && t < TotalCharTags && k < TotalCharTags; t = CharTag[t].next, k++) if (t == id) return true;
			return false;
		}

		/// <summary>
		/// Called before the window closes: when the document was changed, asks whether to save
		/// it. Yes saves it to its file (asking for one when it has none), No discards the
		/// changes; false (Cancel, or a save that failed) keeps the window open.
		/// </summary>
		public bool TerQueryExit()
		{
			if (!modified || TerArg.ReadOnly) return true;
			string name = DocName.Length > 0 ? System.IO.Path.GetFileName(DocName) : "the document";
			string question = "Save the changes to " + name + "?";
			DialogResult answer = AskSave != null ? AskSave(question) : MessageBox.Show(FindForm(), question, "Save", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			if (answer == DialogResult.Cancel) return false;
			if (answer == DialogResult.No) { modified = false; return true; }
			return SaveDocument(false);
		}

		// Saves to the document's file, or to one the user chooses (always when SaveAs).
		internal bool SaveDocument(bool SaveAs)
		{
			string file = DocName;
			if (SaveAs || file.Length == 0)
			{
				using (var dlg = new SaveFileDialog { Filter = "RTF files (*.rtf)|*.rtf|All files (*.*)|*.*", FileName = file })
				{
					if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return false;
					file = dlg.FileName;
				}
			}
			TerSetOutputFormat(InputFormat);
			return SaveTerFile(file);
		}
	}
}
