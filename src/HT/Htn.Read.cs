using System;
using System.IO;
using System.Text;

namespace CalvoTia.HT
{
	/// <summary>
	/// The reader's main loop: HTML from a file or a string into the control.
	/// </summary>
	public partial class Htn
	{
		/// <summary>
		/// Reads HTML into the control: input 0 reads the file 'file' (a local path or an http
		/// address; a '#name' after it positions the text at that anchor), input 1 the text in
		/// 'data'. key is a licence key (none is accepted). Returns false when the input cannot be
		/// read or the reader fails.
		/// </summary>
		public bool HtsRead(int input, string file, string data, string key)
		{
			if (!string.IsNullOrEmpty(key)) HtsSetLicenseKey(key);
			if (!misc.DrawEval()) return false;

			string dest = null, TempFile = null;
			Stream stream;
			hc.ClsHtml html = NewHtml();
			if (input == 0)
			{
				if (string.IsNullOrEmpty(file)) return misc.PrintError("No file to read.", 6);
				int hash = file.IndexOf('#');
				if (hash > 0 && !File.Exists(file)) { dest = file.Substring(hash + 1); file = file.Substring(0, hash); }
				string path = file;
				if (HtsIsHttpFile(file))
				{
					TempFile = Path.GetTempFileName();
					if (!HtsInternetGet(file, TempFile, true)) { File.Delete(TempFile); return misc.PrintError("Can not download: " + file, 6); }
					path = TempFile;
				}
				byte[] bytes;
				try { bytes = File.ReadAllBytes(path); }
				catch (Exception) { return misc.PrintError("File not found: " + file, 6); }
				finally { if (TempFile != null) File.Delete(TempFile); }
				FileName = file;
				// Pictures fetched for a page read over HTTP keep the default base: a URL names no local file.
				if (!HtsIsHttpFile(file)) DefBasePictFile = file;
				// The tag pre-scan reads its own copy of the input.
				stream = new MemoryStream(bytes);
				html.buf = Encoding.GetEncoding(28591).GetString(bytes).ToCharArray();
				html.IsUTF8 = IsUtf8(bytes);
			}
			else
			{
				// A string is read as UTF-16 text; its characters are already decoded.
				data = data ?? "";
				var ms = new MemoryStream();
				ms.WriteByte(0xFF); ms.WriteByte(0xFE);
				byte[] b = Encoding.Unicode.GetBytes(data);
				ms.Write(b, 0, b.Length);
				ms.Position = 0;
				stream = ms;
				html.buf = data.ToCharArray();
				html.IsUnicodeString = true;
			}
			html.BufLen = html.buf.Length;
			html.hFile = stream;
			html.dest = dest;

			bool ok = ReadHtml(html);
			// The page's title is the document's: the writer takes the control's title before its own.
			if (ok) tern.TerSetRtfDocInfo(0, DocTitle);
			stream.Dispose();
			HtmlPtr = null;
			return ok;
		}

		// A new reader state: group 0 holds the document's defaults.
		hc.ClsHtml NewHtml()
		{
			var html = new hc.ClsHtml();
			html.group = new hc.ClsHtmlGroup[MaxHtmlGroups + 1];
			hc.ClsHtmlGroup g = html.group[0] = new hc.ClsHtmlGroup();
			g.html = html;
			g.EleIsOpen = true;
			g.TextColor = CurTextColor;
			g.ListGroupIndex = 0;
			// Text before any <head> or <body> counts as body text; a paragraph is taken as
			// ended so that leading breaks and spaces are dropped.
			html.InBody = true;
			html.ParaEnded = true;
			html.CurCharSet = html.NewCharSet = DocWinCharSet;
			return html;
		}

		// The loop: each word or tag GetHtmlWord reads goes to ProcessHtmlControl; at the end the
		// text still buffered is sent, open tables are closed and the import is finished.
		bool ReadHtml(hc.ClsHtml html)
		{
			HtmlPtr = html;
			hc.ClsHtmlGroup g = html.group[0];
			if (!cin.ImportHtmlData(1, g, g, null)) return false;
			bool ok = true;
			while (ok && cin.GetHtmlWord(html))
			{
				// The text before an end tag still has the formats of the element the tag closes
				// (an opening tag sends it itself, in ExtractHtmlControl).
				// The tag's name as written, for the style sheet's element selectors.
				if (html.IsControlWord) html.OrigCurWord = html.CurWord;
				if (html.IsControlWord && html.GroupEnd && !html.GroupBegin && html.OutBufLen > 0 && !cin.SendHtmlText(html)) { ok = false; break; }
				int rc = cin.ProcessHtmlControl(html, html.group, html.StackFont);
				if (rc != 0) ok = false;
				if (html.GroupLevel < 0) html.GroupLevel = 0;
			}
			if (ok)
			{
				// A document that ends without closing its last paragraph.
				if (html.OutBufLen > 0 && !html.InTitle)
				{
					if (html.OutBuf[html.OutBufLen - 1] != ParaChar) { html.OutBuf += ParaChar; html.OutBufLen++; }
					ok = cin.SendHtmlText(html);
				}
				for (int i = 0; ok && html.InTable && i < 50; i++) ok = cin.TerminateTable(html);
			}
			if (ok) ok = cin.ImportHtmlData(2, html.group[0], html.group[0], null);
			else tern.TerSetFlags3(false, 65536);
			return ok;
		}

		// True when the bytes hold UTF-8 sequences and nothing that is not UTF-8.
		static bool IsUtf8(byte[] b)
		{
			int len = b.Length, multi = 0;
			for (int i = 0; i < len; i++)
			{
				int c = b[i], n;
				if (c < 0x80) continue;
				if (c >= 0xC2 && c <= 0xDF) n = 1;
				else if (c >= 0xE0 && c <= 0xEF) n = 2;
				else if (c >= 0xF0 && c <= 0xF4) n = 3;
				else return false;
				if (i + n >= len) return false;
				for (int k = 1; k <= n; k++) if ((b[i + k] & 0xC0) != 0x80) return false;
				i += n; multi++;
			}
			return multi > 0;
		}
	}
}
