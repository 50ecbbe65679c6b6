using System;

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

		// A link was clicked (HtsLink) or pointed at (HtsLinkInfo).
		internal void FireLink(string link) { Fire(HtsLink, link, 0); }
		internal void FireLinkInfo(string link) { Fire(HtsLinkInfo, link, 0); }
		internal void FireLinkUrl(string url) { Fire(HtsLinkUrl, url, 0); }
		internal void FireInternalLink(string name) { Fire(HtsInternalLink, name, 0); }
		internal void FireForm(int FormId) { Fire(HtsForm, SentField >= 0 && SentField < TotalFields ? InField[SentField].name : "", FormId); }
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
