using System;
using System.IO;
using System.Text;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Files in and out.
	/// </summary>
	public partial class Tern
	{
		/// <summary>
		/// Reads a file into the control: RTF, or plain text for any other file. Returns false when
		/// the file cannot be read.
		/// </summary>
		public bool ReadTerFile(string file)
		{
			byte[] data;
			try { data = File.ReadAllBytes(file); }
			catch (Exception) { LastError = ERR_NO_FILE; return false; }
			if (RefuseDocFile(data)) return false;
			bool ok;
			if ((TerFlags4 & ClsTe.TFLAG4_HTML_INPUT) != 0)
			{
				// HTML goes through the HTML add-on, which builds the document with the control's calls;
				// the frame windows of an earlier frame set go first
				if (HtmlAddOn != null) HtmlAddOn.HtsClearWindow();
				InitDocument();
				ok = Html().HtsReadFromTer(true, file, null, null);
				InputFormat = 4;
				if (!ok) InitDocument();
				modified = false;
				DocumentChanged();
			}
			else ok = ReadTerBytes(data);
			if (ok) DocName = file;
			return ok;
		}

		internal bool ReadTerBytes(byte[] data)
		{
			string s = Encoding.GetEncoding(1252).GetString(data);
			InitDocument();
			TotalLines = 0;
			bool ok;
			if (data.Length > 1 && data[0] == 'P' && data[1] == 'K') { ok = xml.ReadDocx(data); InputFormat = 8; }
			else if (s.TrimStart().StartsWith("{\\rtf")) ok = rtfr.ReadRtf(s);
			else { ok = ReadPlainText(DecodeText(data)); InputFormat = 1; }
			if (!ok) InitDocument();
			modified = false;
			DocumentChanged();
			return ok;
		}

		// Text in UTF-8 (with or without its mark), UTF-16 with its mark, or the ANSI code page.
		static string DecodeText(byte[] data)
		{
			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) return Encoding.Unicode.GetString(data, 2, data.Length - 2);
			if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
			try { return new UTF8Encoding(false, true).GetString(data).TrimStart('\uFEFF'); }
			catch (DecoderFallbackException) { return Encoding.GetEncoding(1252).GetString(data); }
		}

		// Plain text: a paragraph a line, in font 0.
		bool ReadPlainText(string s)
		{
			string[] lines = s.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			int count = lines.Length;
			if (count > 1 && lines[count - 1].Length == 0) count--;
			for (int i = 0; i < count; i++)
			{
				char[] txt = (lines[i] + ParaChar).ToCharArray();
				int l = AppendLine(txt, new int[txt.Length], 0, 0);
				text[l].flags |= ClsTe.PF_PARA;
			}
			if (TotalLines == 0) AppendLine(new char[] { ParaChar }, new int[1], 0, 0);
			return true;
		}

		/// <summary>
		/// Sets the format SaveTerFile and GetTerBuffer write: 1 plain text, 2 RTF, 4 HTML, 8 .docx
		/// (SaveTerFile only: a .docx is bytes, GetTerBuffer has no text for it).
		/// </summary>
		public bool TerSetOutputFormat(int format)
		{
			OutputFormat = format;
			return true;
		}

		/// <summary>
		/// Writes the document to a file in the output format.
		/// </summary>
		public bool SaveTerFile(string file)
		{
			if (OutputFormat == 4)
			{
				// HTML (and its pictures beside it) is written by the HTML add-on. It names the
				// pictures after the file it is given and links them by those names, so it writes
				// in the file's folder: the links then hold the names alone.
				string html, cwd = Environment.CurrentDirectory;
				bool ok;
				try
				{
					string full = Path.GetFullPath(file);
					Environment.CurrentDirectory = Path.GetDirectoryName(full);
					ok = Html().HtsSaveFromTer(true, Path.GetFileName(full), out html, null);
				}
				catch (Exception) { ok = false; }
				finally { Environment.CurrentDirectory = cwd; }
				if (!ok) return false;
				DocName = file;
				modified = false;
				return true;
			}
			byte[] data = GetTerBytes();
			if (data == null) return false;
			if (!TerMemToFileBytes(file, data)) return false;
			DocName = file;
			modified = false;
			return true;
		}

		byte[] GetTerBytes()
		{
			if (OutputFormat == 8) return xmlw.WriteDocx();
			string s = GetTerBuffer();
			return s == null ? null : Encoding.GetEncoding(OutputFormat == 1 ? 65001 : 1252).GetBytes(s);
		}

		/// <summary>
		/// The whole document as text in the output format.
		/// </summary>
		public string GetTerBuffer()
		{
			if (OutputFormat == 2) return rtfw.WriteRtf(0, 0, TotalLines - 1, -1);
			if (OutputFormat == 1) return PlainText(0, 0, TotalLines - 1, int.MaxValue);
			if (OutputFormat == 4)
			{
				string html;
				return Html().HtsSaveFromTer(false, null, out html, null) ? html : null;
			}
			return null;
		}

		/// <summary>
		/// The selected text as RTF; null when nothing is selected.
		/// </summary>
		public string TerGetRtfSel()
		{
			if (HilightType == 0) return null;
			return rtfw.WriteRtf(HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol);
		}

		/// <summary>
		/// Selects the text from (BegLine, BegCol) to before (EndLine, EndCol).
		/// </summary>
		public bool SelectTerText(int BegLine, int BegCol, int EndLine, int EndCol, bool repaint)
		{
			if (BegLine < 0 || EndLine >= TotalLines || BegLine > EndLine) return false;
			HilightType = 2;
			HilightBegRow = BegLine; HilightBegCol = Math.Max(0, Math.Min(BegCol, text[BegLine].len));
			HilightEndRow = EndLine; HilightEndCol = Math.Max(0, Math.Min(EndCol, text[EndLine].len));
			if (repaint) Invalidate();
			return true;
		}

		public bool TerMemToFileBytes(string file, byte[] data)
		{
			try { File.WriteAllBytes(file, data); return true; }
			catch (Exception) { LastError = ERR_NO_FILE; return false; }
		}

		/// <summary>
		/// A file's bytes; BufLen gets their count. Null when the file cannot be read.
		/// </summary>
		public byte[] TerFileToMemBytes(string file, ref int BufLen)
		{
			try { byte[] b = File.ReadAllBytes(file); BufLen = b.Length; return b; }
			catch (Exception) { BufLen = 0; return null; }
		}

		/// <summary>
		/// A file's text, a character a byte; BufLen gets its length.
		/// </summary>
		public char[] TerFileToMem(string file, ref int BufLen)
		{
			byte[] b = TerFileToMemBytes(file, ref BufLen);
			return b == null ? null : Encoding.GetEncoding(28591).GetChars(b);
		}

		// The HTML add-on bound to this control, made on first use.
		CalvoTia.HT.Htn HtmlAddOn;
		internal CalvoTia.HT.Htn Html()
		{
			if (HtmlAddOn == null) HtmlAddOn = new CalvoTia.HT.Htn(this);
			return HtmlAddOn;
		}

		// After the document changed as a whole: lay it out again and show it.
		internal void DocumentChanged()
		{
			// text appended last may have left the last line open; the document ends with a body paragraph
			int last = TotalLines - 1;
			if (last >= 0 && IsOpenLine(last))
			{
				int font = text[last].len > 0 ? text[last].cfmt[text[last].len - 1] : 0;
				InsertChar(last, text[last].len, text[last].cid > 0 ? CellChar : ParaChar, font);
				text[last].flags |= ClsTe.PF_PARA;
			}
			if (last >= 0 && (text[last].cid != 0 || text[last].fid != 0)) AppendLine(new char[] { ParaChar }, new int[1], 0, 0);
			CurLine = CurCol = 0;
			TerRepaginate(true);
		}
	}
}
