using System;
using System.IO;

namespace CalvoTia.HT
{
	/// <summary>
	/// What an add-on event carries: a text (a link, a file, a title), a number (a picture, a
	/// form), and the result the handler hands back.
	/// </summary>
	public class HtsEventArgs : EventArgs
	{
		public string Text;
		public int Id;
		public int Result;
		public HtsEventArgs(string text, int id) { Text = text; Id = id; }
	}

	public delegate void HtsEventHandler(object sender, HtsEventArgs e);

	/// <summary>
	/// The add-on's events: links clicked, pictures and frames being loaded, forms submitted.
	/// </summary>
	public partial class Htn
	{
		public event HtsEventHandler HtsLink, HtsLinkInfo, HtsLinkUrl, HtsInternalLink, HtsForm, HtsBkPict, HtsDocBase, HtsFileTitle;
		public event HtsEventHandler HtsPicture, HtsPictId, HtsSavePicture, HtsChildFrameName, HtsChildFrameFile;

		// Raises ev; the handler may change the text and set a result.
		HtsEventArgs Fire(HtsEventHandler ev, string text, int id)
		{
			var a = new HtsEventArgs(text, id);
			if (ev != null) ev(this, a);
			return a;
		}

		// A link was clicked (HtsLink) or pointed at (HtsLinkInfo). Unless the HtsLink handler
		// sets a result (it followed the link itself), the page is read into the link's target
		// frame (else the active frame of a frame set, else this window) in place of its text.
		internal void FireLink(string link)
		{
			HtsEventArgs a = Fire(HtsLink, link, 0);
			if (a.Result != 0 || string.IsNullOrEmpty(a.Text)) return;
			string path = LinkPath(a.Text, (LinkSource ?? this).FileName);
			Htn w = misc.GetWindowPointer(true);
			w.HtsClearWindow();
			w.HtsRead(0, path, null, null);
		}

		// A link's file: an absolute path or address as it is; a relative one from the directory
		// (or web address) of the document the link is in.
		internal string LinkPath(string link, string doc)
		{
			if (HtsIsHttpFile(link) || Path.IsPathRooted(link) || string.IsNullOrEmpty(doc)) return link;
			string path;
			if (HtsIsHttpFile(doc)) { misc.MakeHttpPath(doc, link, out path); return path; }
			string dir = Path.GetDirectoryName(doc);
			return string.IsNullOrEmpty(dir) ? link : Path.Combine(dir, link);
		}
		internal void FireLinkInfo(string link) { Fire(HtsLinkInfo, link, 0); }
		internal void FireLinkUrl(string url) { Fire(HtsLinkUrl, url, 0); }
		internal void FireInternalLink(string name) { Fire(HtsInternalLink, name, 0); }
		// A form is sent (HtsForm): Id the form, Text its query (HtsGetFormInfo gives its action and method).
		internal void FireForm(int FormId) { Fire(HtsForm, FormQuery(FormId), FormId); }

		// The query a form sends: name=value of each field, joined with '&' and escaped. Check
		// boxes and radio buttons count when checked ("on" without a value), a selection field
		// once for each chosen item, a submit button or input image only when it sent the form
		// (an image as name.x and name.y); reset buttons and plain buttons never.
		internal string FormQuery(int FormId)
		{
			var q = new System.Text.StringBuilder();
			Action<string, string> add = (n, v) => q.Append(q.Length > 0 ? "&" : "").Append(Escape(n)).Append('=').Append(Escape(v));
			for (int i = 0, n = 0; i < TotalFields; i++)
			{
				if (InField[i].FormId != FormId) continue;
				string name, data;
				int checkd, type = edit.HtsGetFieldData(FormId, n++, out name, out checkd, out data);
				if (string.IsNullOrEmpty(name)) continue;
				switch ((hc.FormTypes)type)
				{
					case hc.FormTypes.FORM_TYPE_RESET: case hc.FormTypes.FORM_TYPE_BUTTON: break;
					case hc.FormTypes.FORM_TYPE_RADIO: case hc.FormTypes.FORM_TYPE_CHECKBOX: if (checkd != 0) add(name, data.Length > 0 ? data : "on"); break;
					case hc.FormTypes.FORM_TYPE_SUBMIT: if (i == SentField) add(name, data); break;
					case hc.FormTypes.FORM_TYPE_IMAGE:
						string[] xy = data.Split(',');
						if (i == SentField && xy.Length == 2) { add(name + ".x", xy[0]); add(name + ".y", xy[1]); }
						break;
					case hc.FormTypes.FORM_TYPE_SELECT: if (data.Length > 0) foreach (string v in data.Split('|')) add(name, v); break;
					default: add(name, data); break;
				}
			}
			return q.ToString();
		}

		static string Escape(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
		internal void FireBkPict() { Fire(HtsBkPict, BkndPictFile, 0); }
		internal void FireDocBase(string url) { Fire(HtsDocBase, url, 0); }
		internal void FireFileTitle(string title) { Fire(HtsFileTitle, title, 0); }
		internal void FirePictId(int pict) { Fire(HtsPictId, "", pict); }
		internal void FireChildFrameName(string name) { Fire(HtsChildFrameName, name, FrameNo); }

		// The handler may give another file for the frame.
		internal void FireChildFrameFile(ref string file) { file = Fire(HtsChildFrameFile, file, FrameNo).Text ?? file; }

		// A picture is to be loaded: the handler may give another file; its result 7 skips the
		// picture, any other non-zero result takes the file as given without looking for it.
		internal int FirePicture(ref string file)
		{
			HtsEventArgs a = Fire(HtsPicture, file, 0);
			file = a.Text ?? file;
			return a.Result;
		}

		// A picture is to be saved with the HTML: the handler may give another file name.
		internal void FireSavePicture(ref string file) { file = Fire(HtsSavePicture, file, 0).Text ?? file; }
	}
}
