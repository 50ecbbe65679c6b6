/*
 * Reads a zip package of WordprocessingML parts into the editor's model by driving the RTF
 * reader's group stack and its text, table and row calls. The parts are read in a fixed order:
 * relationships, styles (resolved through their basedOn chains once all are read), numbering, and
 * then the document part. Because each handler call sees a single element, state is shared through
 * fields: the In* flags route child elements to the right handler, and SkipDepth drops whole
 * subtrees. DefGroup keeps the root group's formats after the styles part, and each paragraph
 * starts from them. Tbls is a stack of open tables whose cells are created lazily, once their
 * width and span are known.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace CalvoTia.TE
{
	/// <summary>
	/// Reads a .docx package: relationships, theme, styles, numbering and the document part. The
	/// parts are walked with an XmlReader; each element is handed to a Do* handler once at its begin
	/// and once at its end, with its name and attributes kept in CurEle/CurAttrs for XmlAttrib. Text
	/// goes to the document through the RTF reader's SendRtfText, tables through its BeginRtfTable
	/// and CreateRtfCell.
	/// </summary>
	internal partial class CXml : COp
	{
		/// <summary>
		/// The reader's NamespaceURI is compared with these URIs in XName, so main-namespace and
		/// relationship names get fixed "w:" and "r:" prefixes whatever prefix the file declares.
		/// </summary>
		const string W_NS = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
		const string R_NS = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

		/// <summary>
		/// begin is true for a start tag and for text, and false for an end tag; WalkXml always
		/// passes ele.Length as EleLen.
		/// </summary>
		delegate bool XmlHandler(ClsRtf rtf, bool begin, string ele, int EleLen);

		// the element being handed to a handler
		string CurEle = "", CurText = "";
		/// <summary>
		/// Replaced for every element; XmlAttrib and XmlAttribQ read the attributes from here, so
		/// they only see the element currently handed to the handler.
		/// </summary>
		List<KeyValuePair<string, string>> CurAttrs = new List<KeyValuePair<string, string>>();

		// the package
		ZipArchive Package;
		/// <summary>
		/// The byte array that Package was opened from; GetPart reopens the archive when it is
		/// given a different buffer.
		/// </summary>
		byte[] PackageData;

		// numId to ListOr slot; list counters by ListOr slot
		Dictionary<int, int> XlateLs = new Dictionary<int, int>();
		/// <summary>
		/// For each ListOr slot, one counter per level; 0 means that level has not been numbered
		/// yet since it was last reset.
		/// </summary>
		Dictionary<int, int[]> ListCounters = new Dictionary<int, int[]>();

		// styles: styleId to the document's style index; RtfSID maps that index to a StyleId slot
		Dictionary<string, int> StyleIndex = new Dictionary<string, int>();
		/// <summary>
		/// Indexed by the order in which w:style elements are read: StyleSlots holds each style's
		/// StyleId slot, and StyleBase holds its basedOn id (null when it has none).
		/// </summary>
		List<int> StyleSlots = new List<int>();
		List<string> StyleBase = new List<string>();
		/// <summary>
		/// The document index of the default paragraph style, or -1 while none has been found.
		/// </summary>
		int DefParaStyle = -1;
		/// <summary>
		/// The w:style being read: filled at its begin tag and by w:name and w:basedOn, then taken
		/// by EndXmlStyle.
		/// </summary>
		string StyName, StyId, StyBasedOn;
		int StyType;
		bool StyDefault;
		/// <summary>
		/// A copy of the root group after the styles part, which holds the document defaults;
		/// BeginXmlPara starts each paragraph from it.
		/// </summary>
		StrRtfGroup DefGroup;

		// document walk state
		int SkipDepth;
		/// <summary>
		/// Each flag is set at its element's begin and cleared at its end, and tells DoXmlDoc or
		/// DoXmlStyles which handler its children belong to.
		/// </summary>
		bool InPPr, InRPr, InParaRPr, InT, InSectPr, InTblPr, InTcPr, InTrPr, InDrawing, InThemeMajor, InThemeMinor, InCellMar;
		/// <summary>
		/// ParaStarted: BeginXmlParaText has already run for this paragraph; StyleApplied: a
		/// paragraph style was applied; PendingSect: a sectPr was seen inside the paragraph's pPr.
		/// </summary>
		bool ParaStarted, StyleApplied, PendingSect;
		string BlipId;
		/// <summary>
		/// PictCx and PictCy are the picture size in twips taken from wp:extent, with 0 meaning it
		/// was not given.
		/// </summary>
		int PictCx, PictCy, BorderSide;

		// one open table: its depth, grid, default borders, and the row and cell being read
		class XmlTbl
		{
			/// <summary>
			/// col is the next grid column; x is the right edge reached so far in twips, starting
			/// at the row's indent; CurCell is the last created cell's id; span and cw come from
			/// tcPr; CellGroup is the group level at which the cell began.
			/// </summary>
			public int depth, indent, col, x, CurCell, span, cw, CellGroup, margin = 108;      // margin: the cells' left/right margin, 108 unless tblCellMar says
			public bool center, CellPending;
			public List<int> grid = new List<int>();
			/// <summary>
			/// Widths in twips, indexed as BorderSideIndex returns them.
			/// </summary>
			public int[] border = new int[6];         // top, left, bottom, right, insideH, insideV
			public Color[] BorderColor = { CLR_AUTO, CLR_AUTO, CLR_AUTO, CLR_AUTO, CLR_AUTO, CLR_AUTO };
		}
		/// <summary>
		/// Open tables, with the innermost last; its count is the current nesting depth.
		/// </summary>
		List<XmlTbl> Tbls = new List<XmlTbl>();

		/// <summary>
		/// Reads a .docx file (a zip package) into the (emptied) model. Returns false when the data
		/// is not a word-processing package.
		/// </summary>
		internal bool ReadDocx(byte[] data)
		{
			// A buffer that cannot be opened as a zip archive returns false before the model is
			// touched.
			try
			{
				Package = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
				PackageData = data;
			}
			catch (Exception) { return false; }
			// A package without the document part is not taken as a word-processing package.
			byte[] doc = GetPart(data, "word/document.xml");
			if (doc == null) return false;

			ClsRtf rtf = new ClsRtf(MAX_RTF_GROUPS, MAX_TBL_LEVELS);
			rtf.InXml = true; rtf.XmlBuf = data; rtf.InputType = FMT_XML; rtf.XmlInFile = "";
			// Tables filled by an earlier read are cleared so that its list ids and style ids do
			// not leak into this one.
			XlateLs.Clear(); ListCounters.Clear(); StyleIndex.Clear(); StyleSlots.Clear(); StyleBase.Clear(); Tbls.Clear();
			DefParaStyle = -1; SkipDepth = 0;
			e.RtfInput = FMT_XML;
			e.RtfInitLevel = 1;
			e.RtfCurRowId = e.RtfCurCellId = e.RtfLastCellX = 0;
			e.CurLine = e.TotalLines;
			// This first snapshot is the one in use when the package has no styles part.
			DefGroup = rtf.group[0].Copy();

			try
			{
				byte[] part;
				// Relationships come first so that hyperlinks and pictures can resolve their ids,
				// and styles come before the document so that StyleIndex is filled by the time
				// w:pStyle is read.
				if ((part = GetPart(data, "word/_rels/document.xml.rels")) != null)
				{
					rtf.XmFile = XMFILE_RELS;
					WalkXml(rtf, part, DoXmlRels, false);
				}
				if ((part = GetPart(data, "word/styles.xml")) != null)
				{
					rtf.XmFile = XMFILE_STYLES;
					WalkXml(rtf, part, DoXmlStyles, false);
					// Styles are resolved only after all of them are read, because a basedOn can
					// name a style that appears later in the part.
					ResolveXmlStyles(rtf);
				}
				// The root group now holds the document defaults read from w:docDefaults.
				DefGroup = rtf.group[0].Copy();
				if ((part = GetPart(data, "word/numbering.xml")) != null)
				{
					rtf.XmFile = XMFILE_NUMBERING;
					// The numbering walk opens and closes groups of its own, so the group level
					// and the root group are reset before the document walk begins.
					rtf.GroupLevel = 0;
					WalkXml(rtf, part, DoXmlListTable, false);
					rtf.ListRead = true;
				}
				rtf.GroupLevel = 0;
				// The document walk starts from the defaults as they were before the numbering
				// part changed the root group.
				rtf.group[0] = DefGroup.Copy();
				rtf.XmFile = XMFILE_DOC;
				WalkXml(rtf, doc, DoXmlDoc, true);
			}
			catch (XmlException ex) { PrintError(ERR_RTF, ex.Message); return false; }

			rtf.GroupLevel = 0;
			// Text still buffered when the walk ends is sent, a row left open is deleted, and so
			// is a current row that never got a cell.
			e.rtfr.SendRtfText(rtf);
			if (rtf.OpenRowId > 0) e.rtfr.DeleteRtfRow(rtf, rtf.OpenRowId);
			if (e.RtfCurRowId > 0 && e.TableRow[e.RtfCurRowId].FirstCell <= 0) e.rtfr.DeleteRtfRow(rtf, e.RtfCurRowId);
			e.rtfr.EndRtfDocument();
			// The archive is let go so the package bytes are no longer held after the read.
			Package = null; PackageData = null;
			return true;
		}

		// The bytes of a part of the package, or null when it has none.
		byte[] GetPart(byte[] buf, string name)
		{
			// A null buffer or null part name, for example a picture relationship that was not
			// found, gives null.
			if (buf == null || name == null) return null;
			// The archive is reused when the buffer is the one it was opened from; otherwise the
			// buffer is opened afresh.
			if (PackageData != buf || Package == null)
			{
				try { Package = new ZipArchive(new MemoryStream(buf), ZipArchiveMode.Read); PackageData = buf; }
				catch (Exception) { return null; }
			}
			// Names are normalised to the package's form: "\word\media\image1.png" or
			// "/word/media/image1.png" both become "word/media/image1.png".
			name = name.Replace('\\', '/').TrimStart('/');
			ZipArchiveEntry entry = Package.GetEntry(name);
			// When the exact name is not found, entries are searched again ignoring case, and the
			// first match is taken.
			if (entry == null)
				foreach (ZipArchiveEntry z in Package.Entries)
					if (strcmpi(z.FullName, name) == 0) { entry = z; break; }
			if (entry == null) return null;
			// The whole entry is read into memory.
			using (Stream s = entry.Open())
			{
				var ms = new MemoryStream();
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}

		// Element and attribute names: the main and relationship namespaces always get the w: and
		// r: prefixes; others keep the prefix the file gives them.
		static string XName(XmlReader r)
		{
			// For example, an element written as "x:p" in the main namespace is handed on as
			// "w:p", while "a:latin" keeps the "a:" prefix the file uses.
			if (r.NamespaceURI == W_NS) return "w:" + r.LocalName;
			if (r.NamespaceURI == R_NS) return "r:" + r.LocalName;
			return r.Name;
		}

		// Walks a part, calling h for each element's begin and end; text is handed as "#text" (in
		// CurText) only when wantText is set.
		bool WalkXml(ClsRtf rtf, byte[] data, XmlHandler h, bool wantText)
		{
			// DTDs are ignored, and comments and processing instructions are never handed on.
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreComments = true, IgnoreProcessingInstructions = true };
			var attrs = new Stack<List<KeyValuePair<string, string>>>();
			var names = new Stack<string>();
			using (XmlReader r = XmlReader.Create(new MemoryStream(data), settings))
			{
				while (r.Read())
				{
					switch (r.NodeType)
					{
						case XmlNodeType.Element:
							{
								string name = XName(r);
								var list = new List<KeyValuePair<string, string>>();
								// The reader gives no EndElement for an empty element, so the
								// handler gets its begin and end calls at once and nothing is
								// pushed on the stacks.
								bool empty = r.IsEmptyElement;
								if (r.MoveToFirstAttribute())
								{
									// Namespace declarations are not kept as attributes.
									do { if (r.Prefix != "xmlns" && r.Name != "xmlns") list.Add(new KeyValuePair<string, string>(XName(r), r.Value)); }
									while (r.MoveToNextAttribute());
									// This moves the reader back to the element so that the next
									// Read continues after it.
									r.MoveToElement();
								}
								CurEle = name; CurAttrs = list;
								h(rtf, true, name, name.Length);
								if (empty) { CurEle = name; CurAttrs = list; h(rtf, false, name, name.Length); }
								else { attrs.Push(list); names.Push(name); }
								break;
							}
						case XmlNodeType.EndElement:
							// The end call sees the same name and attributes as its begin call
							// did, because they are taken from the stacks.
							CurEle = names.Pop(); CurAttrs = attrs.Pop();
							h(rtf, false, CurEle, CurEle.Length);
							break;
						// Whitespace-only nodes are handed on too, so a w:t holding only spaces
						// keeps them; DoXmlDoc only uses text inside w:t.
						case XmlNodeType.Text: case XmlNodeType.CDATA: case XmlNodeType.Whitespace: case XmlNodeType.SignificantWhitespace:
							if (!wantText) break;
							CurText = r.Value;
							h(rtf, true, "#text", 5);
							break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Parses another part of the package (the theme) with the handler for rtf.XmFile. Returns
		/// false when the package has no such part.
		/// </summary>
		bool ProcessXmlInnerFile(ClsRtf rtf, int InputType, string XmlInFile, byte[] XmlBuf, string file, bool inner)
		{
			// Parses a further part with the handler chosen by rtf.XmFile; InputType and XmlInFile
			// are not read here.
			byte[] data = GetPart(XmlBuf, file);
			if (data == null) return false;
			// the outer walk's element state is kept across the inner walk
			string ele = CurEle; var attrs = CurAttrs;
			int level = rtf.GroupLevel;
			XmlHandler h;
			switch (rtf.XmFile)
			{
				// The theme's major and minor flags are cleared before walking so that no state is
				// left over from an earlier theme read.
				case XMFILE_THEME: h = DoXmlTheme; InThemeMajor = InThemeMinor = false; break;
				case XMFILE_STYLES: h = DoXmlStyles; break;
				case XMFILE_NUMBERING: h = DoXmlListTable; break;
				case XMFILE_RELS: h = DoXmlRels; break;
				default: h = DoXmlDoc; break;
			}
			bool ok = WalkXml(rtf, data, h, rtf.XmFile == XMFILE_DOC);
			// The group level is put back only when inner is set; otherwise whatever level the
			// inner walk ended at stays.
			if (inner) rtf.GroupLevel = level;
			CurEle = ele; CurAttrs = attrs;
			return ok;
		}

		/// <summary>
		/// Reads one attribute of an element in another part: the first element named element whose
		/// attribute attrib is present. prefix/ns name the namespace the caller's names use.
		/// </summary>
		bool GetXmlFileItemAttrib(ClsRtf rtf, int InputType, string XmlInFile, byte[] XmlBuf, string file, string prefix, string ns, string element, string attrib, out string value)
		{
			// Scans the part for elements named element; the first such element that carries
			// attrib gives the value, and elements of that name without it are passed over.
			value = null;
			byte[] data = GetPart(XmlBuf, file);
			if (data == null) return false;
			try
			{
				using (XmlReader r = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
				{
					while (r.Read())
					{
						if (r.NodeType != XmlNodeType.Element) continue;
						// Names in namespace ns get the caller's prefix, and others keep the
						// file's own qualified name.
						string name = r.NamespaceURI == ns ? prefix + ":" + r.LocalName : r.Name;
						if (name != element) continue;
						if (r.MoveToFirstAttribute())
							do
							{
								string an = r.NamespaceURI == ns ? prefix + ":" + r.LocalName : r.Name;
								if (an == attrib) { value = r.Value; return true; }
							} while (r.MoveToNextAttribute());
					}
				}
			}
			catch (XmlException) { }
			return false;
		}

		// The current element's attribute w:name (or an unprefixed name).
		bool XmlAttrib(ClsRtf rtf, string name, out string val)
		{
			// The "w:" qualified name is tried first and then the bare one; for example, either
			// "w:val" or "val" is found.
			if (XmlAttribQ(rtf, "w:" + name, out val)) return true;
			return XmlAttribQ(rtf, name, out val);
		}

		// The current element's attribute by its qualified name.
		bool XmlAttribQ(ClsRtf rtf, string qname, out string val)
		{
			foreach (var a in CurAttrs)
				if (a.Key == qname) { val = a.Value; return true; }
			// On a miss val is "", never null, so callers can compare it directly.
			val = "";
			return false;
		}

		// An on/off property: on when w:val is absent or is not 0/false/off/none.
		bool XmlAttribVal(ClsRtf rtf)
		{
			string ss;
			// <w:b/> turns bold on, and <w:b w:val="0"/> or w:val="false" turns it off.
			if (!XmlAttrib(rtf, "val", out ss)) return true;
			return !(ss == "0" || strcmpi(ss, "false") == 0 || strcmpi(ss, "off") == 0 || strcmpi(ss, "none") == 0);
		}

		static bool XmlCmp(string ele, int EleLen, string name)
		{
			// Matches only when the lengths are equal and the characters compare equal ordinally.
			return ele != null && EleLen == name.Length && string.CompareOrdinal(ele, 0, name, 0, EleLen) == 0;
		}

		static int HexToDec(string s)
		{
			int val;
			// Parses hexadecimal after trimming; "F0A7" gives 0xF0A7, and anything unparsable
			// gives 0.
			if (s != null && int.TryParse(s.Trim(), System.Globalization.NumberStyles.HexNumber, null, out val)) return val;
			return 0;
		}

		// An RRGGBB colour value; "auto" and unreadable values give CLR_AUTO.
		static Color XmlColor(string s)
		{
			int v;
			// Exactly six hex digits are needed: "FF0000" gives red 255, green 0, blue 0, while
			// "auto" (four characters) gives CLR_AUTO.
			if (s == null || s.Length != 6 || !int.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out v)) return CLR_AUTO;
			return ToColor((v >> 16) & 255, (v >> 8) & 255, v & 255);
		}

		static Color HighlightColor(string s)
		{
			switch (s)
			{
				case "yellow": return ToColor(255, 255, 0);
				case "green": return ToColor(0, 255, 0);
				case "cyan": return ToColor(0, 255, 255);
				case "magenta": return ToColor(255, 0, 255);
				case "blue": return ToColor(0, 0, 255);
				case "red": return ToColor(255, 0, 0);
				case "darkBlue": return ToColor(0, 0, 128);
				case "darkCyan": return ToColor(0, 128, 128);
				case "darkGreen": return ToColor(0, 128, 0);
				case "darkMagenta": return ToColor(128, 0, 128);
				case "darkRed": return ToColor(128, 0, 0);
				case "darkYellow": return ToColor(128, 128, 0);
				case "darkGray": return ToColor(128, 128, 128);
				case "lightGray": return ToColor(192, 192, 192);
				case "black": return ToColor(0, 0, 0);
				case "white": return ToColor(255, 255, 255);
			}
			// A highlight name not in the list gives CLR_AUTO.
			return CLR_AUTO;
		}

		StrRtfGroup GetRtfGroup(ClsRtf rtf) { return rtf.group[rtf.GroupLevel]; }

		// A style property is taken when the style sets it and the group has not set it before.
		static bool ApplyAddParaProp(int StyleMask, int GroupMask, int bit) { return (StyleMask & bit) != 0 && (GroupMask & bit) == 0; }

		// Pops groups left open by an unbalanced part until the current group is outside flag.
		bool CheckXmlGroupEnd(ClsRtf rtf, int flag, int unused, string name)
		{
			// Pops every group carrying the flag, never going below the root, and always returns
			// true.
			while (rtf.GroupLevel > 0 && True(rtf.group[rtf.GroupLevel].XmgFlags & flag))
			{
				OurPrintf("xml: unclosed group in ", name);
				rtf.GroupLevel--;
			}
			return true;
		}

		bool PushXmlGroup(ClsRtf rtf)
		{
			// At the group limit nothing is pushed and false is returned; otherwise the new group
			// starts as a copy of its parent.
			if (rtf.GroupLevel + 1 >= MAX_RTF_GROUPS) return false;
			rtf.GroupLevel++;
			rtf.group[rtf.GroupLevel] = rtf.group[rtf.GroupLevel - 1].Copy();
			return true;
		}

		/// <summary>
		/// The root group is never popped.
		/// </summary>
		void PopXmlGroup(ClsRtf rtf) { if (rtf.GroupLevel > 0) rtf.GroupLevel--; }

		// The run properties of the current group start plain (a list level's rPr).
		bool InitXmlRunProps(ClsRtf rtf)
		{
			// The style bits, font faces, colours, expansion and offset are cleared along with
			// their masks; PointSize2 is left as it is.
			StrRtfGroup g = GetRtfGroup(rtf);
			g.style = g.StyleMask = g.CharMask = 0;
			g.TypeFace = g.TypeFaceCs = g.TypeFaceDB = g.TypeFaceHi = "";
			g.TextColor = g.TextBkColor = g.UlineColor = CLR_AUTO;
			g.expand = g.offset = 0;
			return true;
		}

		// Lists: slots, the numId translation and comparison.
		internal int GetListSlot()
		{
			int i;
			// Reuses the first free slot from 1 on, so slot 0 is never handed out; otherwise the
			// array grows, doubling with at least 4 entries.
			for (i = 1; i < e.TotalLists; i++) if (e.list[i] == null || !e.list[i].InUse) return i;
			if (e.TotalLists >= e.list.Length) Array.Resize(ref e.list, Math.Max(4, e.TotalLists * 2));
			e.list[e.TotalLists] = new StrList();
			return e.TotalLists++;
		}

		internal int GetListOrSlot()
		{
			int i;
			for (i = 1; i < e.TotalListOr; i++) if (e.ListOr[i] == null || !e.ListOr[i].InUse) return i;
			if (e.TotalListOr >= e.ListOr.Length) Array.Resize(ref e.ListOr, Math.Max(4, e.TotalListOr * 2));
			e.ListOr[e.TotalListOr] = new StrListOr();
			return e.TotalListOr++;
		}

		bool FreeListOr(int i)
		{
			// Out-of-range slots and slot 0 give false.
			if (i <= 0 || i >= e.TotalListOr) return false;
			e.ListOr[i] = new StrListOr().init();
			// Every numId mapped to the freed slot is dropped; the keys are copied first because a
			// dictionary cannot be changed while it is being enumerated.
			foreach (var k in new List<int>(XlateLs.Keys)) if (XlateLs[k] == i) XlateLs.Remove(k);
			return true;
		}

		bool SetXlateLs(ClsRtf rtf, int RtfLs, int slot)
		{
			// A numId mapped again takes the later slot.
			XlateLs[RtfLs] = slot;
			return true;
		}

		static bool IsSameListOr(StrListOr a, StrListOr b)
		{
			// Two overrides match when they use the same list, have the same level count, and
			// their levels agree on start, number type, flags, following character and text; a
			// level missing on both sides counts as equal.
			if (a.ListIdx != b.ListIdx || a.LevelCount != b.LevelCount) return false;
			for (int i = 0; i < a.LevelCount; i++)
			{
				StrListLevel x = a.level != null && i < a.level.Length ? a.level[i] : null, y = b.level != null && i < b.level.Length ? b.level[i] : null;
				if (x == null || y == null) { if (x != y) return false; continue; }
				if (x.start != y.start || x.NumType != y.NumType || x.flags != y.flags || x.CharAft != y.CharAft || new string(x.text) != new string(y.text)) return false;
			}
			return true;
		}

		// The level definition a paragraph of list numId, level lvl uses: the num's override when it
		// has one for that level, else the abstract list's.
		StrListLevel XmlListLevel(int numId, int lvl, out int orIdx, out int start)
		{
			// An unknown numId, or one mapped outside the ListOr table, gives orIdx 0, start 1 and
			// no level.
			start = 1;
			if (!XlateLs.TryGetValue(numId, out orIdx) || orIdx <= 0 || orIdx >= e.TotalListOr) { orIdx = 0; return null; }
			StrListOr or = e.ListOr[orIdx];
			StrListLevel lev = null;
			// The level definition always comes from the abstract list; the override can only
			// change where numbering starts.
			if (or.ListIdx > 0 && or.ListIdx < e.TotalLists && e.list[or.ListIdx].level != null && lvl < e.list[or.ListIdx].level.Length)
				lev = e.list[or.ListIdx].level[lvl];
			if (lev != null) start = lev.start;
			// The override's start counts only when flag bit 1 is set on its level; for example,
			// abstract start 1 with such an override start 5 gives start 5.
			if (or.level != null && lvl < or.LevelCount && lvl < or.level.Length && or.level[lvl] != null && True(or.level[lvl].flags & 1))
				start = or.level[lvl].start;
			return lev;
		}

		// The list level's indents go to the group where it has not set them.
		bool AddXmlListParaPropsToGroup(ClsRtf rtf, int RtfLs, int lvl)
		{
			StrRtfGroup g = GetRtfGroup(rtf);
			int orIdx, start;
			StrListLevel lev = XmlListLevel(RtfLs, lvl, out orIdx, out start);
			// A level without indents changes nothing and returns false.
			if (lev == null || (lev.indent == 0 && lev.FirstIndent == 0)) return false;
			// Each indent is taken only when the paragraph has not set its own, and its mask bit
			// is then set.
			if (False(g.ParaMask & PMASK_LEFT_INDENT)) { g.LeftIndent = lev.indent; g.ParaMask |= PMASK_LEFT_INDENT; }
			if (False(g.ParaMask & PMASK_FIRST_INDENT)) { g.FirstIndent = lev.FirstIndent; g.ParaMask |= PMASK_FIRST_INDENT; }
			return true;
		}

		// The number text of a list paragraph, counting on from the paragraphs before it.
		string XmlListText(int numId, int lvl)
		{
			int orIdx, start;
			// A level outside the table is treated as level 0.
			if (lvl < 0 || lvl >= MAX_LIST_LEVELS) lvl = 0;
			StrListLevel lev = XmlListLevel(numId, lvl, out orIdx, out start);
			if (lev == null) return "";
			int[] count;
			// Counters for a list are created the first time one of its paragraphs is numbered.
			if (!ListCounters.TryGetValue(orIdx, out count)) ListCounters[orIdx] = count = new int[MAX_LIST_LEVELS];
			// The first paragraph at a level takes the start value and later ones add 1; with
			// start 1 they read 1, 2, 3.
			count[lvl] = count[lvl] == 0 ? start : count[lvl] + 1;
			// For example, after 1.1 and 1.2 a new level-0 paragraph clears level 1, so the next
			// level-1 paragraph starts again at its start value.
			for (int i = lvl + 1; i < MAX_LIST_LEVELS; i++) count[i] = 0;     // deeper levels start again
			// text[0] holds the length of the level text; a NUMBER_NONE level with empty text gets
			// no number text at all.
			if (lev.NumType == NUMBER_NONE && lev.text[0] == 0) return "";
			var sb = new StringBuilder();
			// The length is bounded by the array, so a length character larger than the text that
			// follows reads no further.
			int len = Math.Min((int)lev.text[0], lev.text.Length - 1);
			for (int k = 1; k <= len; k++)
			{
				char c = lev.text[k];
				// Characters below 9 stand for the number of that level; all others are copied as
				// they are.
				if (c < 9)
				{
					int ol; int os;
					StrListLevel o = XmlListLevel(numId, c, out ol, out os);
					// Levels up to the current one use their counter, but never less than their
					// start, so a level not yet counted shows its start; deeper levels show their
					// start. For example, text "\0.\1." at level 1 with counters 2 and 3 gives
					// "2.3.".
					int n = c <= lvl ? Math.Max(count[c], os) : os;
					// Level flag 0x0008 forces arabic numbers for every placeholder; a placeholder
					// whose level is undefined is also arabic.
					int type = o == null || True(lev.flags & 0x0008) ? NUMBER_ARABIC : o.NumType;
					sb.Append(Tern.FormatListNumber(n, type));
				}
				else sb.Append(SymbolChar(c));
			}
			// A bullet level with no text gets a plain bullet character.
			if (lev.NumType == NUMBER_BULLET && sb.Length == 0) sb.Append('\u2022');
			// Unless CharAft is 2, a space separates the number text from the paragraph's text.
			if (sb.Length > 0 && lev.CharAft != 2) sb.Append(' ');
			return sb.ToString();
		}

		// Symbol-font bullets (private-use characters) shown with a character any font has.
		static char SymbolChar(char c)
		{
			// Only characters from F000 to F0FF are replaced, chosen by their low byte; any low
			// byte not listed becomes a plain bullet.
			if (c < 0xF000 || c > 0xF0FF) return c;
			switch (c & 0xFF)
			{
				case 0xA7: return '\u25AA';
				case 0x6F: return 'o';
				case 0xD8: return '\u27A2';
				case 0xFC: return '\u2713';
				case 0x76: return '\u2756';
				case 0x71: return '\u25A1';
				default: return '\u2022';
			}
		}

		/// <summary>
		/// Run properties (children of w:rPr) into the current group; the end of a list level's rPr
		/// keeps its font in the level and closes the group DoXmlListLevel opened.
		/// </summary>
		bool DoXmlCharFmt(ClsRtf rtf, bool begin, string ele, int EleLen)
		{
			StrRtfGroup g = GetRtfGroup(rtf);
			string ss;
			if (!begin)
			{
				// Only the end of an rPr inside a group flagged GF_TABLE_STYLE does anything: such
				// a group was opened for that rPr and is closed here.
				if (XmlCmp(ele, EleLen, "w:rPr") && True(g.XmgFlags & GF_TABLE_STYLE))
				{
					if (True(g.XmgFlags & GF_ANUM_LEVEL))
						rtf.pListLevel.FontId = True(g.CharMask & CMASK_FONT) ? e.GetFontId(g.TypeFace, g.PointSize2 * 10, g.style, Color.Black, CLR_WHITE) : 0;
					PopXmlGroup(rtf);
					CheckXmlGroupEnd(rtf, GF_TABLE_STYLE, 0, "rPr");
				}
				return true;
			}
			if (XmlCmp(ele, EleLen, "w:rFonts"))
			{
				string tf = null, theme;
				// The ascii face is preferred to hAnsi for the main face.
				if (XmlAttrib(rtf, "ascii", out ss)) tf = ss;
				else if (XmlAttrib(rtf, "hAnsi", out ss)) tf = ss;
				// A theme font is resolved by SetXmlThemeFont, starting from the explicit face or,
				// failing that, the group's current one; an empty result keeps tf as it was.
				if (XmlAttrib(rtf, "asciiTheme", out theme) || XmlAttrib(rtf, "hAnsiTheme", out theme))
				{
					string t = tf ?? g.TypeFace;
					SetXmlThemeFont(rtf, ref t, theme, CMASK_FONT);
					if (!string.IsNullOrEmpty(t)) tf = t;
				}
				if (!string.IsNullOrEmpty(tf)) { g.TypeFace = tf; g.CharMask |= CMASK_FONT; }
				// The hAnsi, east Asian and complex-script faces are kept separately, each with
				// its own mask bit, and only when non-empty.
				if (XmlAttrib(rtf, "hAnsi", out ss) && ss.Length > 0) { g.TypeFaceHi = ss; g.CharMask |= CMASK_FONT_HI; }
				if (XmlAttrib(rtf, "eastAsia", out ss) && ss.Length > 0) { g.TypeFaceDB = ss; g.CharMask |= CMASK_FONT_DB; }
				if (XmlAttrib(rtf, "cs", out ss) && ss.Length > 0) { g.TypeFaceCs = ss; g.CharMask |= CMASK_FONT_CS; }
			}
			else if (XmlCmp(ele, EleLen, "w:sz"))
			{
				// w:sz is in half points and stays so in PointSize2; EndXmlStyle multiplies it by
				// 10, so sz 24 gives 240 twips, which is 12 points. Zero or negative values are
				// ignored.
				if (XmlAttrib(rtf, "val", out ss) && ToInt(ss) > 0) { g.PointSize2 = ToInt(ss); g.CharMask |= CMASK_FSIZE; }
			}
			else if (XmlCmp(ele, EleLen, "w:b")) SetXmlStyle(g, BOLD, XmlAttribVal(rtf));
			else if (XmlCmp(ele, EleLen, "w:i")) SetXmlStyle(g, ITALIC, XmlAttribVal(rtf));
			else if (XmlCmp(ele, EleLen, "w:strike") || XmlCmp(ele, EleLen, "w:dstrike")) SetXmlStyle(g, STRIKE, XmlAttribVal(rtf));
			else if (XmlCmp(ele, EleLen, "w:caps")) SetXmlStyle(g, CAPS, XmlAttribVal(rtf));
			else if (XmlCmp(ele, EleLen, "w:smallCaps")) SetXmlStyle(g, SCAPS, XmlAttribVal(rtf));
			else if (XmlCmp(ele, EleLen, "w:vanish")) SetXmlStyle(g, HIDDEN, XmlAttribVal(rtf));
			else if (XmlCmp(ele, EleLen, "w:u"))
			{
				XmlAttrib(rtf, "val", out ss);
				// Both underline kinds are cleared first, so a style's double underline does not
				// combine with a run's single one; "none" leaves both off but still marks them
				// set, and a missing val gives a single underline.
				SetXmlStyle(g, ULINE | ULINED, false);
				if (strcmpi(ss, "none") != 0) SetXmlStyle(g, strcmpi(ss, "double") == 0 ? ULINED : ULINE, true);
				if (XmlAttrib(rtf, "color", out ss) && ss != "auto") { g.UlineColor = XmlColor(ss); g.CharMask |= CMASK_ULCOLOR; }
			}
			else if (XmlCmp(ele, EleLen, "w:vertAlign"))
			{
				XmlAttrib(rtf, "val", out ss);
				// Both positions are cleared first, so any other val, such as "baseline", leaves
				// the text on the baseline with the mask set.
				SetXmlStyle(g, SUPSCR | SUBSCR, false);
				if (ss == "superscript") SetXmlStyle(g, SUPSCR, true);
				else if (ss == "subscript") SetXmlStyle(g, SUBSCR, true);
			}
			else if (XmlCmp(ele, EleLen, "w:color"))
			{
				if (XmlAttrib(rtf, "val", out ss)) { g.TextColor = XmlColor(ss); g.CharMask |= CMASK_FCOLOR; }
			}
			else if (XmlCmp(ele, EleLen, "w:highlight"))
			{
				if (XmlAttrib(rtf, "val", out ss)) { g.TextBkColor = HighlightColor(ss); g.CharMask |= CMASK_BCOLOR; }
			}
			else if (XmlCmp(ele, EleLen, "w:shd"))
			{
				// Only a shading fill that is not "auto" sets the text background.
				if (XmlAttrib(rtf, "fill", out ss) && ss != "auto") { g.TextBkColor = XmlColor(ss); g.CharMask |= CMASK_BCOLOR; }
			}
			else if (XmlCmp(ele, EleLen, "w:spacing"))
			{
				if (XmlAttrib(rtf, "val", out ss)) { g.expand = ToInt(ss); g.CharMask |= CMASK_EXPAND; }
			}
			else if (XmlCmp(ele, EleLen, "w:position"))
			{
				// The w:position value is multiplied by 10; for example, 6 gives 60.
				if (XmlAttrib(rtf, "val", out ss)) { g.offset = ToInt(ss) * 10; g.CharMask |= CMASK_OFFSET; }
			}
			return true;
		}

		static void SetXmlStyle(StrRtfGroup g, int bits, bool on)
		{
			// The mask bit is set even when the style is switched off, so an explicit off
			// overrides an on inherited from a style or a base.
			if (on) g.style |= bits; else g.style &= ~bits;
			g.StyleMask |= bits;
		}

		/// <summary>
		/// Paragraph properties (children of w:pPr) into the current group; inside a list level
		/// (XmgFlags3 bit 1) the indents go to the level, and the end of its pPr ends the routing.
		/// </summary>
		bool DoXmlParaFmt(ClsRtf rtf, bool begin, string ele, int EleLen)
		{
			StrRtfGroup g = GetRtfGroup(rtf);
			string ss;
			// Bit 1 of XmgFlags3 marks a list level's pPr, which DoXmlListLevel routes here.
			bool inLevel = True(g.XmgFlags3 & 1);
			if (!begin)
			{
				// The level routing ends with the pPr, but only in a group flagged GF_STYLE.
				if (XmlCmp(ele, EleLen, "w:pPr") && True(g.XmgFlags & GF_STYLE))
				{
					g.XmgFlags &= ~GF_STYLE;
					g.XmgFlags3 &= ~1;
				}
				return true;
			}
			if (XmlCmp(ele, EleLen, "w:ind"))
			{
				int left = 0, first = 0;
				// left or start gives the left indent; hanging gives a negative first-line indent,
				// so hanging 360 becomes -360, and firstLine is used only when there is no
				// hanging.
				bool hasLeft = XmlAttrib(rtf, "left", out ss) || XmlAttrib(rtf, "start", out ss);
				if (hasLeft) left = ToInt(ss);
				bool hasFirst = false;
				if (XmlAttrib(rtf, "hanging", out ss)) { first = -ToInt(ss); hasFirst = true; }
				else if (XmlAttrib(rtf, "firstLine", out ss)) { first = ToInt(ss); hasFirst = true; }
				// Inside a list level the indents go to rtf.pListLevel and the group is left
				// alone.
				if (inLevel)
				{
					if (hasLeft) rtf.pListLevel.indent = left;
					if (hasFirst) rtf.pListLevel.FirstIndent = first;
					return true;
				}
				if (hasLeft) { g.LeftIndent = left; g.ParaMask |= PMASK_LEFT_INDENT; }
				if (hasFirst) { g.FirstIndent = first; g.ParaMask |= PMASK_FIRST_INDENT; }
				if (XmlAttrib(rtf, "right", out ss) || XmlAttrib(rtf, "end", out ss)) { g.RightIndent = ToInt(ss); g.ParaMask |= PMASK_RIGHT_INDENT; }
			}
			else if (inLevel) return true;                   // the rest of a level's pPr is not kept
			else if (XmlCmp(ele, EleLen, "w:jc"))
			{
				XmlAttrib(rtf, "val", out ss);
				// All justification bits are cleared first; "left", "start" or any unknown val
				// leaves none of them set but still marks alignment as set.
				tc.ResetUintFlag(ref g.flags, (uint)(RTE_LEFT_JUSTIFIED | RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED));
				if (ss == "center") g.flags |= RTE_CENTER_JUSTIFIED;
				else if (ss == "right" || ss == "end") g.flags |= RTE_RIGHT_JUSTIFIED;
				else if (ss == "both" || ss == "distribute") g.flags |= RTE_JUSTIFIED;
				g.ParaMask |= PMASK_ALIGNMENT;
			}
			else if (XmlCmp(ele, EleLen, "w:spacing"))
			{
				if (XmlAttrib(rtf, "before", out ss)) { g.SpaceBefore = ToInt(ss); g.ParaMask |= PMASK_SPACE_BEFORE; }
				if (XmlAttrib(rtf, "after", out ss)) { g.SpaceAfter = ToInt(ss); g.ParaMask |= PMASK_SPACE_AFTER; }
				if (XmlAttrib(rtf, "line", out ss))
				{
					// as RTF's \sl and \slmult: a multiple of 240 when auto, at least or (negative) exactly otherwise
					int line = ToInt(ss);
					string rule;
					XmlAttrib(rtf, "lineRule", out rule);
					if (rule == "exact") { g.SpaceBetween = -line; g.LineSpacing = 0; }
					else if (rule == "atLeast") { g.SpaceBetween = line; g.LineSpacing = 0; }
					else if (line == 240) { g.SpaceBetween = 0; g.LineSpacing = 0; }
					else { g.SpaceBetween = line; g.LineSpacing = 1; }
					g.ParaMask |= PMASK_SPACE_BETWEEN | PMASK_SPACE_LINE;
				}
			}
			else if (XmlCmp(ele, EleLen, "w:tab"))
			{
				XmlAttrib(rtf, "val", out ss);
				string pos;
				// A "clear" tab, a tab without a position, or one beyond MAX_TABS adds nothing.
				if (ss == "clear" || !XmlAttrib(rtf, "pos", out pos) || g.tab.count >= MAX_TABS) return true;
				string leader;
				XmlAttrib(rtf, "leader", out leader);
				// The first tab this paragraph sets starts a new set, dropping inherited tabs;
				// later ones are added to a copy of the set.
				if ((g.ParaMask & PMASK_TABS) == 0) g.tab = new StrTab();
				else g.tab = g.tab.Copy();
				int n = g.tab.count++;
				g.tab.pos[n] = ToInt(pos);
				// center gives 1, right or end 2, decimal 3, and anything else 0; the leader
				// becomes '.', '-' or '_', or 0 for none.
				g.tab.type[n] = ss == "center" ? 1 : ss == "right" || ss == "end" ? 2 : ss == "decimal" ? 3 : 0;
				g.tab.leader[n] = leader == "dot" ? '.' : leader == "hyphen" ? '-' : leader == "underscore" ? '_' : (char)0;
				g.ParaMask |= PMASK_TABS;
			}
			else if (XmlCmp(ele, EleLen, "w:keepNext")) { if (XmlAttribVal(rtf)) g.flags |= PARA_KEEP_NEXT; else g.flags &= ~PARA_KEEP_NEXT; g.ParaMask |= PMASK_KEEPWNEXT; }
			else if (XmlCmp(ele, EleLen, "w:keepLines")) { if (XmlAttribVal(rtf)) g.flags |= PARA_KEEP; else g.flags &= ~PARA_KEEP; g.ParaMask |= 32; }
			else if (XmlCmp(ele, EleLen, "w:pageBreakBefore")) { if (XmlAttribVal(rtf)) g.flags |= PARA_PAGE_BREAK_BEFORE; else g.flags &= ~PARA_PAGE_BREAK_BEFORE; g.ParaMask |= 16; }
			else if (XmlCmp(ele, EleLen, "w:shd"))
			{
				if (XmlAttrib(rtf, "fill", out ss) && ss != "auto") { g.ParaBkColor = XmlColor(ss); g.ParaMask |= PMASK_BCOLOR; }
			}
			else if (XmlCmp(ele, EleLen, "w:ilvl"))
			{
				// The level is clamped to 0 through MAX_LIST_LEVELS - 1.
				if (XmlAttrib(rtf, "val", out ss)) { g.ListLvl = Math.Max(0, Math.Min(MAX_LIST_LEVELS - 1, ToInt(ss))); g.ParaMask |= PMASK_LIST_LEVEL; }
			}
			else if (XmlCmp(ele, EleLen, "w:numId"))
			{
				if (XmlAttrib(rtf, "val", out ss)) { g.RtfLs = ToInt(ss); g.ParaMask |= PMASK_LIST_NUM; }
			}
			else if (XmlCmp(ele, EleLen, "w:outlineLvl"))
			{
				if (XmlAttrib(rtf, "val", out ss)) { g.OutlineLevel = ToInt(ss); g.ParaMask |= PMASK_OUTLINE_LEVEL; }
			}
			else if (XmlCmp(ele, EleLen, "w:bidi"))
			{
				// bidi can only turn right-to-left on; an off value leaves the flag as it was.
				if (XmlAttribVal(rtf)) g.flags |= RTE_RIGHTTOLEFT;
			}
			else if (XmlCmp(ele, EleLen, "w:pStyle") && rtf.XmFile == XMFILE_DOC)
			{
				int idx;
				if (XmlAttrib(rtf, "val", out ss) && StyleIndex.TryGetValue(ss, out idx)) ApplyXmlParaStyle(rtf, idx);
			}
			return true;
		}

		// A paragraph style by the document's index: its properties where the paragraph has not set them.
		void ApplyXmlParaStyle(ClsRtf rtf, int idx)
		{
			// StyleApplied is set even when the index is out of range, so BeginXmlParaText will
			// not apply the default style afterwards.
			StyleApplied = true;
			if (idx < 0 || idx >= StyleSlots.Count) return;
			AddXmlParaStyleProp(rtf, idx);
			GetRtfGroup(rtf).ParaStyle = StyleSlots[idx];
		}

		/// <summary>
		/// The theme part: the major and minor fonts' latin, east Asian and complex-script faces.
		/// </summary>
		bool DoXmlTheme(ClsRtf rtf, bool begin, string ele, int EleLen)
		{
			// XName keeps the file's own prefix for these DrawingML names, so "a:majorFont" and
			// the ones below match only when the theme uses the "a" prefix.
			if (XmlCmp(ele, EleLen, "a:majorFont")) { InThemeMajor = begin; return true; }
			if (XmlCmp(ele, EleLen, "a:minorFont")) { InThemeMinor = begin; return true; }
			if (!begin || !(InThemeMajor || InThemeMinor)) return true;
			StrThemeFont f = InThemeMajor ? rtf.MajorFont : rtf.MinorFont;
			string ss;
			// The typeface attribute is unprefixed and is read by its exact name.
			if (!XmlAttribQ(rtf, "typeface", out ss)) return true;
			if (XmlCmp(ele, EleLen, "a:latin")) f.TypeFace = ss;
			else if (XmlCmp(ele, EleLen, "a:ea")) f.TypeFaceEA = ss;
			else if (XmlCmp(ele, EleLen, "a:cs")) f.TypeFaceCS = ss;
			return true;
		}

		/// <summary>
		/// The styles part: document defaults into the root group, each w:style into a StyleId slot
		/// (the default paragraph style into slot 0).
		/// </summary>
		bool DoXmlStyles(ClsRtf rtf, bool begin, string ele, int EleLen)
		{
			string ss;
			// Inside a skipped subtree only the nesting is counted.
			if (SkipDepth > 0) { if (begin) SkipDepth++; else SkipDepth--; return true; }
			if (XmlCmp(ele, EleLen, "w:pPr")) { InPPr = begin; return true; }
			if (XmlCmp(ele, EleLen, "w:rPr")) { InRPr = begin; return true; }
			// Table-related properties and latent styles are skipped whole.
			if (begin && (XmlCmp(ele, EleLen, "w:tblPr") || XmlCmp(ele, EleLen, "w:trPr") || XmlCmp(ele, EleLen, "w:tcPr") || XmlCmp(ele, EleLen, "w:tblStylePr") || XmlCmp(ele, EleLen, "w:latentStyles")))
			{
				SkipDepth = 1;
				return true;
			}
			// InRPr is checked before InPPr, so run properties nested in a style's pPr go to the
			// character format.
			if (InRPr) return DoXmlCharFmt(rtf, begin, ele, EleLen);
			if (InPPr) return DoXmlParaFmt(rtf, begin, ele, EleLen);
			if (XmlCmp(ele, EleLen, "w:docDefaults") && !begin)
			{
				StrRtfGroup g = rtf.group[0];
				// The defaults' values stay in the root group, but their masks are cleared, so
				// they become the starting format rather than properties marked as set by a style.
				g.CharMask = g.StyleMask = g.ParaMask = g.ParaMask2 = 0;
			}
			else if (XmlCmp(ele, EleLen, "w:style"))
			{
				if (begin)
				{
					// Each style is read in its own group, copied from the root group so that it
					// starts from the document defaults; with its masks cleared, only what the
					// style itself sets is marked.
					PushXmlGroup(rtf);
					StrRtfGroup g = GetRtfGroup(rtf);
					g.CharMask = g.StyleMask = g.ParaMask = g.ParaMask2 = 0;
					XmlAttrib(rtf, "type", out ss);
					// Paragraph styles are 0, character 1, table 2, numbering 3; an unknown type
					// counts as a paragraph style.
					StyType = ss == "character" ? 1 : ss == "table" ? 2 : ss == "numbering" ? 3 : 0;
					XmlAttrib(rtf, "styleId", out StyId);
					// a paragraph style marked default, or else the one named Normal, is the document's default
					StyDefault = XmlAttrib(rtf, "default", out ss) && (ss == "1" || ss == "true") || (StyType == 0 && StyId == "Normal");
					StyName = StyId; StyBasedOn = null;
				}
				else
				{
					// EndXmlStyle reads the style's group before it is popped.
					EndXmlStyle(rtf);
					PopXmlGroup(rtf);
				}
			}
			else if (begin && XmlCmp(ele, EleLen, "w:name")) { if (XmlAttrib(rtf, "val", out ss)) StyName = ss; }
			else if (begin && XmlCmp(ele, EleLen, "w:basedOn")) { if (XmlAttrib(rtf, "val", out ss)) StyBasedOn = ss; }
			return true;
		}

		void EndXmlStyle(ClsRtf rtf)
		{
			StrRtfGroup g = GetRtfGroup(rtf);
			var s = new StrStyleId { InUse = true, name = StyName ?? "", type = StyType };
			s.TypeFace = g.TypeFace; s.TypeFaceCs = g.TypeFaceCs; s.TypeFaceDB = g.TypeFaceDB; s.TypeFaceHi = g.TypeFaceHi;
			// PointSize2 is in half points, so TwipsSize is ten times it.
			s.CharMask = g.CharMask; s.StyleMask = g.StyleMask; s.style = g.style; s.TwipsSize = g.PointSize2 * 10;
			s.TextColor = g.TextColor; s.TextBkColor = g.TextBkColor; s.UlineColor = g.UlineColor; s.expand = g.expand; s.offset = g.offset;
			s.ParaMask = g.ParaMask; s.ParaMask2 = g.ParaMask2;
			s.LeftIndentTwips = g.LeftIndent; s.RightIndentTwips = g.RightIndent; s.FirstIndentTwips = g.FirstIndent;
			s.SpaceBefore = g.SpaceBefore; s.SpaceAfter = g.SpaceAfter; s.SpaceBetween = g.SpaceBetween; s.LineSpacing = g.LineSpacing;
			s.ParaFlags = g.flags; s.pflags = g.pflags; s.ParaBkColor = g.ParaBkColor; s.OutlineLevel = g.OutlineLevel; s.RtfLs = g.RtfLs; s.lvl = g.ListLvl;
			// Only a style that set tabs gets a tab id; otherwise it is 0.
			s.TabId = True(g.ParaMask & PMASK_TABS) ? e.GetTabId(g.tab) : 0;
			int slot;
			// The first default paragraph style goes to slot 0, replacing what was there; every
			// other style, including a later default, gets a new slot at the end.
			if (StyDefault && StyType == 0 && DefParaStyle < 0) slot = 0;
			else
			{
				if (e.TotalSID >= e.StyleId.Length) Array.Resize(ref e.StyleId, e.TotalSID * 2);
				slot = e.TotalSID++;
			}
			// RtfSID holds the style's document index, which is the index into StyleSlots.
			s.RtfSID = StyleSlots.Count;
			e.StyleId[slot] = s;
			if (StyDefault && StyType == 0 && DefParaStyle < 0) DefParaStyle = StyleSlots.Count;
			// A style without an id still takes an index, but no element can refer to it.
			if (!string.IsNullOrEmpty(StyId)) StyleIndex[StyId] = StyleSlots.Count;
			StyleSlots.Add(slot);
			StyleBase.Add(StyBasedOn);
		}

		// Each style takes from the style it is based on what it does not set itself; the root
		// group gets the index to slot table that AddXmlParaStyleProp reads.
		void ResolveXmlStyles(ClsRtf rtf)
		{
			// done keeps each style from being resolved twice; together with the depth limit of
			// 20, it also ends a basedOn cycle.
			var done = new bool[StyleSlots.Count];
			for (int i = 0; i < StyleSlots.Count; i++) ResolveXmlStyle(i, done, 0);
			// The root group receives the index-to-slot table, so every group copied from it can
			// map document indexes to slots.
			rtf.group[0].RtfSID = StyleSlots.ToArray();
			rtf.group[0].MaxRtfSID = StyleSlots.Count;
		}

		void ResolveXmlStyle(int i, bool[] done, int depth)
		{
			if (done[i] || depth > 20) return;
			done[i] = true;
			int b;
			// A style with no base, an unknown base or itself as base keeps only what it set.
			if (StyleBase[i] == null || !StyleIndex.TryGetValue(StyleBase[i], out b) || b == i) return;
			// The base is resolved first, so a chain inherits all the way down: with A based on B
			// and B based on C, B takes C's properties and A then takes B's, which include C's.
			ResolveXmlStyle(b, done, depth + 1);
			StrStyleId s = e.StyleId[StyleSlots[i]], p = e.StyleId[StyleSlots[b]];
			s.basedon = StyleSlots[b];
			// cm holds the bits that the base sets and the style does not.
			int cm = p.CharMask & ~s.CharMask;
			if (True(cm & CMASK_FONT)) s.TypeFace = p.TypeFace;
			if (True(cm & CMASK_FONT_CS)) s.TypeFaceCs = p.TypeFaceCs;
			if (True(cm & CMASK_FONT_DB)) s.TypeFaceDB = p.TypeFaceDB;
			if (True(cm & CMASK_FONT_HI)) s.TypeFaceHi = p.TypeFaceHi;
			if (True(cm & CMASK_FSIZE)) s.TwipsSize = p.TwipsSize;
			if (True(cm & CMASK_FCOLOR)) s.TextColor = p.TextColor;
			if (True(cm & CMASK_BCOLOR)) s.TextBkColor = p.TextBkColor;
			if (True(cm & CMASK_EXPAND)) s.expand = p.expand;
			if (True(cm & CMASK_OFFSET)) s.offset = p.offset;
			s.CharMask |= p.CharMask;
			// Style bits are taken from the base where the style has no mask of its own; a base
			// with bold on and a style that only sets italic gives both.
			s.style |= p.style & p.StyleMask & ~s.StyleMask;
			s.StyleMask |= p.StyleMask;
			int pm = p.ParaMask & ~s.ParaMask;
			if (True(pm & PMASK_LEFT_INDENT)) s.LeftIndentTwips = p.LeftIndentTwips;
			if (True(pm & PMASK_RIGHT_INDENT)) s.RightIndentTwips = p.RightIndentTwips;
			if (True(pm & PMASK_FIRST_INDENT)) s.FirstIndentTwips = p.FirstIndentTwips;
			// Only the justification bits are OR'ed in; other ParaFlags bits are not inherited by
			// this line.
			if (True(pm & PMASK_ALIGNMENT)) s.ParaFlags |= p.ParaFlags & (RTE_LEFT_JUSTIFIED | RTE_CENTER_JUSTIFIED | RTE_RIGHT_JUSTIFIED | RTE_JUSTIFIED);
			if (True(pm & PMASK_KEEPWNEXT)) s.ParaFlags |= p.ParaFlags & PARA_KEEP_NEXT;
			if (True(pm & PMASK_SPACE_BEFORE)) s.SpaceBefore = p.SpaceBefore;
			if (True(pm & PMASK_SPACE_AFTER)) s.SpaceAfter = p.SpaceAfter;
			if (True(pm & PMASK_SPACE_BETWEEN)) s.SpaceBetween = p.SpaceBetween;
			if (True(pm & PMASK_SPACE_LINE)) s.LineSpacing = p.LineSpacing;
			if (True(pm & PMASK_BCOLOR)) s.ParaBkColor = p.ParaBkColor;
			if (True(pm & PMASK_OUTLINE_LEVEL)) s.OutlineLevel = p.OutlineLevel;
			if (True(pm & PMASK_LIST_NUM)) s.RtfLs = p.RtfLs;
			if (True(pm & PMASK_LIST_LEVEL)) s.lvl = p.lvl;
			if (True(pm & PMASK_TABS)) s.TabId = p.TabId;
			// The masks are merged, so styles based on this one inherit through it.
			s.ParaMask |= p.ParaMask;
		}

		/// <summary>
		/// The document part: paragraphs, runs, text, tables, pictures and section properties.
		/// </summary>
		bool DoXmlDoc(ClsRtf rtf, bool begin, string ele, int EleLen)
		{
			string ss;
			if (XmlCmp(ele, EleLen, "#text"))
			{
				// Text is kept only inside w:t, outside skipped subtrees and outside the paragraph
				// mark's rPr; it is buffered in OutBuf until the next SendRtfText.
				if (SkipDepth == 0 && InT && !InParaRPr) { rtf.OutBuf += CurText; rtf.OutBufLen += CurText.Length; }
				return true;
			}
			if (SkipDepth > 0) { if (begin) SkipDepth++; else SkipDepth--; return true; }
			// Skipped whole: alternate-content fallbacks, deletions, content-control properties,
			// the old properties of tracked changes, text-box content, field instructions, deleted
			// text and cell margins.
			if (begin && (XmlCmp(ele, EleLen, "mc:Fallback") || XmlCmp(ele, EleLen, "w:del") || XmlCmp(ele, EleLen, "w:sdtPr") || XmlCmp(ele, EleLen, "w:sdtEndPr")
				|| XmlCmp(ele, EleLen, "w:rPrChange") || XmlCmp(ele, EleLen, "w:pPrChange") || XmlCmp(ele, EleLen, "w:tblPrChange") || XmlCmp(ele, EleLen, "w:tcPrChange")
				|| XmlCmp(ele, EleLen, "w:txbxContent") || XmlCmp(ele, EleLen, "w:instrText") || XmlCmp(ele, EleLen, "w:delText")
				|| XmlCmp(ele, EleLen, "w:tcMar")))
			{
				SkipDepth = 1;
				return true;
			}
			StrRtfGroup g = GetRtfGroup(rtf);

			// pictures
			if (XmlCmp(ele, EleLen, "w:drawing") || XmlCmp(ele, EleLen, "w:pict") || XmlCmp(ele, EleLen, "w:object"))
			{
				// The picture's id and size are collected from its children and used at its end
				// tag.
				if (begin) { InDrawing = true; BlipId = null; PictCx = PictCy = 0; }
				else { InDrawing = false; AddXmlPicture(rtf); }
				return true;
			}
			if (InDrawing)
			{
				if (!begin) return true;
				// Inside a picture only begin tags are read; the first blip or imagedata id found
				// is the one kept.
				if (XmlCmp(ele, EleLen, "wp:extent"))
				{
					// EMU to twips: 914400 an inch, 1440 twips an inch
					if (XmlAttribQ(rtf, "cx", out ss)) PictCx = (int)(long.Parse("0" + ss.Trim()) / 635);
					if (XmlAttribQ(rtf, "cy", out ss)) PictCy = (int)(long.Parse("0" + ss.Trim()) / 635);
				}
				else if (XmlCmp(ele, EleLen, "a:blip") && BlipId == null) XmlAttribQ(rtf, "r:embed", out BlipId);
				else if (XmlCmp(ele, EleLen, "v:imagedata") && BlipId == null) XmlAttribQ(rtf, "r:id", out BlipId);
				return true;
			}

			// sections
			if (XmlCmp(ele, EleLen, "w:sectPr"))
			{
				InSectPr = begin;
				// A sectPr inside pPr ends its section at this paragraph; a body-level sectPr only
				// sets the last section's properties.
				if (begin && InPPr) PendingSect = true;
				return true;
			}
			if (InSectPr)
			{
				if (begin) DoXmlSect(rtf, ele, EleLen);
				return true;
			}

			// tables
			if (XmlCmp(ele, EleLen, "w:tbl")) return begin ? BeginXmlTable(rtf) : EndXmlTable(rtf);
			if (XmlCmp(ele, EleLen, "w:tr")) return begin ? BeginXmlRow(rtf) : EndXmlRow(rtf);
			if (XmlCmp(ele, EleLen, "w:tc")) return begin ? BeginXmlCell(rtf) : EndXmlCell(rtf);
			if (XmlCmp(ele, EleLen, "w:tblPr")) { InTblPr = begin; return true; }
			if (XmlCmp(ele, EleLen, "w:trPr")) { InTrPr = begin; return true; }
			// The end of tcPr creates the cell, since its span and width are known by then.
			if (XmlCmp(ele, EleLen, "w:tcPr")) { InTcPr = begin; if (!begin) CreateXmlCell(rtf); return true; }
			if (XmlCmp(ele, EleLen, "w:tblCellMar")) { InCellMar = begin; return true; }
			if (InCellMar)
			{
				// the table's left cell margin (the RTF reader's \trgaph)
				if (begin && InTblPr && Tbls.Count > 0 && (XmlCmp(ele, EleLen, "w:left") || XmlCmp(ele, EleLen, "w:start")) && XmlAttrib(rtf, "w", out ss)) Tbls[Tbls.Count - 1].margin = ToInt(ss);
				return true;
			}
			if (InTblPr || InTcPr || InTrPr)
			{
				if (begin) DoXmlTableProp(rtf, ele, EleLen);
				return true;
			}
			// Grid columns are added to the innermost table in order, and their widths later give
			// each cell's width.
			if (begin && XmlCmp(ele, EleLen, "w:gridCol") && Tbls.Count > 0)
			{
				if (XmlAttrib(rtf, "w", out ss)) Tbls[Tbls.Count - 1].grid.Add(ToInt(ss));
				return true;
			}

			// paragraphs
			if (XmlCmp(ele, EleLen, "w:p")) return begin ? BeginXmlPara(rtf) : EndXmlPara(rtf);
			if (XmlCmp(ele, EleLen, "w:pPr"))
			{
				InPPr = begin;
				// The end of pPr starts the paragraph's text, since its style and list are known
				// by then.
				if (!begin) BeginXmlParaText(rtf);
				return true;
			}
			if (InPPr)
			{
				if (XmlCmp(ele, EleLen, "w:rPr")) { InParaRPr = begin; return true; }
				// Anything in the paragraph mark's run properties is ignored.
				if (InParaRPr) return true;                          // the paragraph mark's format is not kept
				return DoXmlParaFmt(rtf, begin, ele, EleLen);
			}

			// a bookmark names the character that follows it
			if (XmlCmp(ele, EleLen, "w:bookmarkStart"))
			{
				// Bookmarks whose names begin with "_" are left out; buffered text is sent first
				// so the bookmark lands at the current position.
				if (begin && XmlAttrib(rtf, "name", out ss) && !ss.StartsWith("_")) { e.rtfr.SendRtfText(rtf); e.rtfr.AddBookmark(ss); }
				return true;
			}

			// a hyperlink: its runs are the result of a HYPERLINK field to its URL and/or anchor
			if (XmlCmp(ele, EleLen, "w:hyperlink"))
			{
				// The hyperlink's text is a field result in a group of its own; because
				// PushXmlGroup copies the parent, its runs inherit FieldResult and FieldCode.
				BeginXmlParaText(rtf);
				e.rtfr.SendRtfText(rtf);
				// Text is sent before the pop, so it still carries the field.
				if (!begin) { PopXmlGroup(rtf); return true; }
				PushXmlGroup(rtf);
				string url = "", anchor;
				if (XmlAttribQ(rtf, "r:id", out ss))
					for (int i = 0; i < rtf.TotalXmlRels; i++) if (rtf.rels[i].ResId == ss) { url = rtf.rels[i].target; break; }
				// An anchor is appended after "#"; with no relationship id, anchor "sec2" gives
				// the code HYPERLINK "#sec2".
				if (XmlAttrib(rtf, "anchor", out anchor) && anchor.Length > 0) url += "#" + anchor;
				// Without a URL or anchor the group is still pushed, but it carries no field.
				if (url.Length > 0) { g = GetRtfGroup(rtf); g.FieldResult = true; g.FieldCode = "HYPERLINK \"" + url + "\""; }
				return true;
			}

			// runs
			if (XmlCmp(ele, EleLen, "w:r"))
			{
				if (begin)
				{
					// Each run gets its own group, and the text before it is sent first, so format
					// changes fall at run edges.
					BeginXmlParaText(rtf);
					e.rtfr.SendRtfText(rtf);
					PushXmlGroup(rtf);
				}
				else
				{
					e.rtfr.SendRtfText(rtf);
					PopXmlGroup(rtf);
				}
				return true;
			}
			if (XmlCmp(ele, EleLen, "w:rPr")) { InRPr = begin; return true; }
			if (InRPr)
			{
				if (begin && XmlCmp(ele, EleLen, "w:rStyle"))
				{
					int idx;
					if (XmlAttrib(rtf, "val", out ss) && StyleIndex.TryGetValue(ss, out idx))
					{
						// a character style is taken over the paragraph style's character format
						g.CharMask = g.StyleMask = 0;
						AddXmlParaStyleProp(rtf, idx);
					}
					return true;
				}
				return DoXmlCharFmt(rtf, begin, ele, EleLen);
			}
			if (XmlCmp(ele, EleLen, "w:t")) { InT = begin; return true; }
			if (!begin) return true;
			// Tabs, non-breaking hyphens (U+2011), symbols and breaks go into the text buffer as
			// single characters.
			if (XmlCmp(ele, EleLen, "w:tab")) AddXmlChar(rtf, '\t');
			else if (XmlCmp(ele, EleLen, "w:noBreakHyphen")) AddXmlChar(rtf, (char)8209);
			else if (XmlCmp(ele, EleLen, "w:sym"))
			{
				// The symbol's hex code passes through SymbolChar, so private-use symbol codes
				// become characters any font has.
				if (XmlAttrib(rtf, "char", out ss)) AddXmlChar(rtf, SymbolChar((char)HexToDec(ss)));
			}
			else if (XmlCmp(ele, EleLen, "w:br") || XmlCmp(ele, EleLen, "w:cr"))
			{
				// a page break ends the paragraph as the RTF reader's \page does; a line break is its \line
				XmlAttrib(rtf, "type", out ss);
				// Column breaks are dropped.
				if (ss == "column") return true;
				if (ss != "page") AddXmlChar(rtf, e.LineChar);
				else
				{
					AddXmlChar(rtf, e.ParaChar);
					e.rtfr.SendRtfText(rtf);
					// The paragraph character is sent at once so that the page flag lands on the
					// line it ends.
					if (e.TotalLines > 0) e.text[e.TotalLines - 1].flags |= ClsTe.PF_PAGE;
				}
			}
			return true;
		}

		void AddXmlChar(ClsRtf rtf, char c)
		{
			// Paragraph setup runs first, so a list number precedes the first character.
			BeginXmlParaText(rtf);
			rtf.OutBuf += c; rtf.OutBufLen++;
		}

		// The page size and margins of the section being read (the last one so far).
		void DoXmlSect(ClsRtf rtf, string ele, int EleLen)
		{
			string ss;
			// The properties always go to the last section slot, which is the section being read.
			StrSect s = e.TerSect[e.TotalSects - 1];
			if (XmlCmp(ele, EleLen, "w:pgSz"))
			{
				// Twips are stored as inches: w 12240 gives 8.5.
				if (XmlAttrib(rtf, "w", out ss)) s.PprWidth = ToInt(ss) / 1440.0;
				if (XmlAttrib(rtf, "h", out ss)) s.PprHeight = ToInt(ss) / 1440.0;
				s.IsPortrait = !(XmlAttrib(rtf, "orient", out ss) && ss == "landscape");
			}
			else if (XmlCmp(ele, EleLen, "w:pgMar"))
			{
				// Top and bottom margins are taken as absolute values, while left, right, header
				// and footer margins are taken as given.
				if (XmlAttrib(rtf, "top", out ss)) s.TopMargin = Math.Abs(ToInt(ss)) / 1440.0;
				if (XmlAttrib(rtf, "bottom", out ss)) s.BotMargin = Math.Abs(ToInt(ss)) / 1440.0;
				if (XmlAttrib(rtf, "left", out ss)) s.LeftMargin = ToInt(ss) / 1440.0;
				if (XmlAttrib(rtf, "right", out ss)) s.RightMargin = ToInt(ss) / 1440.0;
				if (XmlAttrib(rtf, "header", out ss)) s.HdrMargin = ToInt(ss) / 1440.0;
				if (XmlAttrib(rtf, "footer", out ss)) s.FtrMargin = ToInt(ss) / 1440.0;
			}
			else if (XmlCmp(ele, EleLen, "w:cols"))
			{
				// The column count is never less than 1.
				if (XmlAttrib(rtf, "num", out ss)) s.columns = Math.Max(1, ToInt(ss));
				if (XmlAttrib(rtf, "space", out ss)) s.ColumnSpace = ToInt(ss);
			}
			else if (XmlCmp(ele, EleLen, "w:titlePg")) { if (XmlAttribVal(rtf)) s.flags |= 1; }
			else if (XmlCmp(ele, EleLen, "w:pgNumType")) { if (XmlAttrib(rtf, "start", out ss)) s.FirstPageNo = ToInt(ss); }
		}

		// A paragraph starts in the document's default formats, in the table it sits in.
		bool BeginXmlPara(ClsRtf rtf)
		{
			// The previous paragraph's text is sent, and a cell still pending is created, because
			// a paragraph is the cell's first content.
			e.rtfr.SendRtfText(rtf);
			if (Tbls.Count > 0) CreateXmlCell(rtf);
			PushXmlGroup(rtf);
			StrRtfGroup g = GetRtfGroup(rtf), d = DefGroup;
			// The paragraph's formats come from the document defaults rather than from its parent
			// group, which may be a row or cell group, so nothing carries over from the paragraph
			// before.
			g.LeftIndent = d.LeftIndent; g.RightIndent = d.RightIndent; g.FirstIndent = d.FirstIndent;
			g.SpaceBefore = d.SpaceBefore; g.SpaceAfter = d.SpaceAfter; g.SpaceBetween = d.SpaceBetween; g.LineSpacing = d.LineSpacing;
			g.flags = d.flags; g.pflags = d.pflags; g.ParShading = d.ParShading; g.ParaBkColor = d.ParaBkColor; g.ParaBorderColor = d.ParaBorderColor;
			g.tab = d.tab.Copy(); g.OutlineLevel = 0; g.RtfLs = 0; g.ListLvl = 0; g.ParaStyle = 0;
			g.TypeFace = d.TypeFace; g.TypeFaceCs = d.TypeFaceCs; g.TypeFaceDB = d.TypeFaceDB; g.TypeFaceHi = d.TypeFaceHi;
			g.PointSize2 = d.PointSize2; g.style = d.style; g.TextColor = d.TextColor; g.TextBkColor = d.TextBkColor; g.expand = d.expand; g.offset = d.offset;
			g.CharMask = g.StyleMask = g.ParaMask = g.ParaMask2 = 0;
			g.InTable = Tbls.Count > 0;
			// TableDepth is at least 1 even outside a table, where InTable is false.
			g.TableDepth = Math.Max(1, Tbls.Count);
			// Both are reset for each paragraph.
			ParaStarted = StyleApplied = false;
			return true;
		}

		// Before the first text of a paragraph: the default style when it named none, the list's
		// indents and its number text.
		void BeginXmlParaText(ClsRtf rtf)
		{
			// Runs once per paragraph, and never while its pPr is still being read.
			if (ParaStarted || InPPr) return;
			ParaStarted = true;
			// The default paragraph style applies only when no pStyle was applied.
			if (!StyleApplied && DefParaStyle >= 0) ApplyXmlParaStyle(rtf, DefParaStyle);
			StrRtfGroup g = GetRtfGroup(rtf);
			if (g.RtfLs <= 0) return;
			AddXmlListParaPropsToGroup(rtf, g.RtfLs, g.ListLvl);
			string num = XmlListText(g.RtfLs, g.ListLvl);
			if (num.Length == 0) return;
			// The number text is sent as a chunk of its own, so it ends up as the last characters
			// of the last line.
			e.rtfr.SendRtfText(rtf);
			rtf.OutBuf += num; rtf.OutBufLen += num.Length;
			e.rtfr.SendRtfText(rtf);
			// the number text is marked so that the .docx writer leaves it out
			StrLine ln = e.text[e.TotalLines - 1];
			// Only the last num.Length characters are marked, or the whole line when it is
			// shorter.
			for (int i = Math.Max(0, ln.len - num.Length); i < ln.len; i++)
			{
				// Each character gets a copy of its font with FIELD_LIST_TEXT set, under a new
				// font id.
				StrFont f = e.TerFont[ln.cfmt[i]].Copy();
				f.FieldId = FIELD_LIST_TEXT;
				ln.cfmt[i] = e.GetFontId(f);
			}
		}

		bool EndXmlPara(ClsRtf rtf)
		{
			// This lets an empty paragraph still get its style and number.
			BeginXmlParaText(rtf);
			StrRtfGroup g = GetRtfGroup(rtf);
			e.rtfr.SendRtfText(rtf);
			// The paragraph character ends the paragraph's last line.
			rtf.OutBuf += e.ParaChar; rtf.OutBufLen++;
			e.rtfr.SendRtfText(rtf);
			int last = e.TotalLines - 1;
			int orIdx, start;
			// For a known list, the format of the paragraph's last line is replaced by a copy that
			// names the ListOr slot and level.
			if (last >= 0 && g.RtfLs > 0 && XmlListLevel(g.RtfLs, g.ListLvl, out orIdx, out start) != null)
			{
				// the paragraph's format names its list and level
				StrPara p = e.PfmtId[e.text[last].pfmt].Copy();
				p.ListOrId = orIdx; p.ListLvl = g.ListLvl;
				e.text[last].pfmt = e.GetParaId(p);
			}
			if (PendingSect && last >= 0)
			{
				// a paragraph holding section properties ends its section
				PendingSect = false;
				// The sectPr's properties were written into the current section, which ends here;
				// the new section copies its page setup until a later sectPr changes it.
				e.text[last].flags |= ClsTe.PF_SECTION;
				StrSect a = e.TerSect[e.TotalSects - 1];
				StrSect b = e.TerSect[e.GetSectSlot()];
				b.PprWidth = a.PprWidth; b.PprHeight = a.PprHeight; b.LeftMargin = a.LeftMargin; b.RightMargin = a.RightMargin;
				b.TopMargin = a.TopMargin; b.BotMargin = a.BotMargin; b.HdrMargin = a.HdrMargin; b.FtrMargin = a.FtrMargin; b.IsPortrait = a.IsPortrait;
			}
			PopXmlGroup(rtf);
			return true;
		}

		// A picture: the image part its relationship names, as one picture character.
		void AddXmlPicture(ClsRtf rtf)
		{
			// Without a relationship id or a relationship table, no picture is added; external
			// relationships are passed over.
			if (BlipId == null || rtf.rels == null) return;
			string target = null;
			for (int i = 0; i < rtf.TotalXmlRels; i++) if (rtf.rels[i].ResId == BlipId && !rtf.rels[i].external) { target = rtf.rels[i].target; break; }
			byte[] bytes = GetPart(rtf.XmlBuf, target);
			if (bytes == null) return;
			Image img;
			// Image data that Image.FromStream cannot read is left out.
			try { img = Image.FromStream(new MemoryStream(bytes)); }
			catch (Exception) { return; }         // data no image reader takes is left out
			// Without an extent, the size comes from the pixels at 96 per inch: 96 pixels give
			// 1440 twips.
			int w = PictCx > 0 ? PictCx : img.Width * 1440 / 96;
			int h = PictCy > 0 ? PictCy : img.Height * 1440 / 96;
			int id = e.AddPicture(img, bytes, w, h);
			BeginXmlParaText(rtf);
			e.rtfr.SendRtfText(rtf);
			// The picture becomes a single PICT_CHAR carrying the id from AddPicture.
			e.rtfr.AddToLine(rtf, Tern.PICT_CHAR, id);
		}

		// Tables: a w:tbl opens a table one level deeper; its properties give the row indent and
		// the borders its cells take unless they set their own.
		bool BeginXmlTable(ClsRtf rtf)
		{
			e.rtfr.SendRtfText(rtf);
			// A table nested in a cell first creates the outer cell if it is still pending.
			if (Tbls.Count > 0) CreateXmlCell(rtf);
			Tbls.Add(new XmlTbl { depth = Tbls.Count + 1 });
			return true;
		}

		bool EndXmlTable(ClsRtf rtf)
		{
			e.rtfr.SendRtfText(rtf);
			// Only the innermost table is popped; rows and cells were already ended by their own
			// elements.
			if (Tbls.Count > 0) Tbls.RemoveAt(Tbls.Count - 1);
			return true;
		}

		bool BeginXmlRow(ClsRtf rtf)
		{
			// A row outside any table is ignored.
			if (Tbls.Count == 0) return true;
			XmlTbl t = Tbls[Tbls.Count - 1];
			e.rtfr.SendRtfText(rtf);
			PushXmlGroup(rtf);
			StrRtfGroup g = GetRtfGroup(rtf);
			g.InTable = true;
			g.TableDepth = t.depth;
			g.CellLevel = t.depth - 1;
			// A nested row records the outer table's current cell as its parent.
			g.ParentCell = t.depth > 1 ? Tbls[Tbls.Count - 2].CurCell : 0;
			g.gflags &= ~ClsTe.RG_NESTROW;
			if (t.depth > 1)
			{
				// a nested row: the reader moves to its level first, as RTF's \nesttableprops does
				g.gflags |= ClsTe.RG_NESTROW;
				g.level = t.depth;
				e.rtfr.SetRtfTblLevel(rtf, rtf.GroupLevel, t.depth, rtf.CurTblLevel);
			}
			int rc;
			// The indent, cell margin and centring come from the table's properties, read before
			// the first row.
			e.rtfr.BeginRtfTable(rtf, rtf.group, rtf.GroupLevel, out rc);
			if (e.RtfCurRowId > 0)
			{
				e.TableRow[e.RtfCurRowId].indent = t.indent;
				e.TableRow[e.RtfCurRowId].CellMargin = t.margin;
				if (t.center) e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_CENTER;
			}
			// Each row starts at grid column 0, at the table's indent.
			t.col = 0; t.x = t.indent; t.CurCell = 0; t.CellPending = false;
			return true;
		}

		bool EndXmlRow(ClsRtf rtf)
		{
			if (Tbls.Count == 0) return true;
			XmlTbl t = Tbls[Tbls.Count - 1];
			e.rtfr.SendRtfText(rtf);
			// The reader's table level is set back first, since a nested table in the row may have
			// moved it.
			if (rtf.CurTblLevel != t.depth) e.rtfr.SetRtfTblLevel(rtf, rtf.GroupLevel, t.depth, rtf.CurTblLevel);
			e.rtfr.EndRtfRow(rtf);
			PopXmlGroup(rtf);
			return true;
		}

		bool BeginXmlCell(ClsRtf rtf)
		{
			if (Tbls.Count == 0) return true;
			XmlTbl t = Tbls[Tbls.Count - 1];
			e.rtfr.SendRtfText(rtf);
			PushXmlGroup(rtf);
			StrRtfGroup g = GetRtfGroup(rtf);
			// the table's borders: outer ones on the table's edges, inside ones between cells
			g.BorderWidth[4] = t.col == 0 ? t.border[1] : t.border[5]; g.BorderColor[4] = t.col == 0 ? t.BorderColor[1] : t.BorderColor[5];
			// Each side takes the wider of the outer and inside border, and the outer colour when
			// the outer width is above 0; for example, top 10 with insideH 5 gives 10 in the top
			// colour.
			g.BorderWidth[5] = Math.Max(t.border[3], t.border[5]); g.BorderColor[5] = t.border[3] > 0 ? t.BorderColor[3] : t.BorderColor[5];
			g.BorderWidth[6] = Math.Max(t.border[0], t.border[4]); g.BorderColor[6] = t.border[0] > 0 ? t.BorderColor[0] : t.BorderColor[4];
			g.BorderWidth[7] = Math.Max(t.border[2], t.border[4]); g.BorderColor[7] = t.border[2] > 0 ? t.BorderColor[2] : t.BorderColor[4];
			// The cell stays pending until the end of tcPr or its first content; its span and
			// width are reset here.
			t.CellPending = true; t.span = 1; t.cw = 0; t.CellGroup = rtf.GroupLevel;
			return true;
		}

		// The cell is created once its properties are read (or at its first content): its right
		// boundary is the sum of the grid columns it spans, or its own width.
		void CreateXmlCell(ClsRtf rtf)
		{
			if (Tbls.Count == 0) return;
			XmlTbl t = Tbls[Tbls.Count - 1];
			if (!t.CellPending) return;
			t.CellPending = false;
			int width = 0;
			// The width is the sum of the grid columns the cell spans: grid 2000, 3000, 1500 with
			// col 1 and span 2 gives 4500.
			for (int i = t.col; i < t.col + t.span && i < t.grid.Count; i++) width += t.grid[i];
			// Without grid columns the cell's own tcW is used, and 1440 when neither is given.
			if (width <= 0) width = t.cw > 0 ? t.cw : 1440;
			// The cell's own group is used, unless the group level has since fallen below it.
			int cg = Math.Min(t.CellGroup, rtf.GroupLevel);
			StrRtfGroup g = rtf.group[cg];
			if (rtf.CurTblLevel != t.depth) e.rtfr.SetRtfTblLevel(rtf, cg, t.depth, rtf.CurTblLevel);
			g.CellColSpan = t.span;
			g.clwWidth = width; g.clftsWidth = (int)ClsTe.A_WFMT_DXA;
			// The right boundary is passed in IntParam, like RTF's \cellx: with indent 0, widths
			// 2000 and 4500 give boundaries 2000 and 6500.
			rtf.IntParam = t.x + width;
			e.rtfr.CreateRtfCell(rtf, rtf.group, cg);
			t.x += width;
			t.col += t.span;
			// CurCell is taken from RtfLastCellX, which CreateRtfCell has set, and is recorded as
			// the current cell at the current table level.
			t.CurCell = e.RtfLastCellX;
			rtf.TblLevel[rtf.CurTblLevel].CurCellId = t.CurCell;
		}

		// The cell's last paragraph ends with the cell character.
		bool EndXmlCell(ClsRtf rtf)
		{
			if (Tbls.Count == 0) return true;
			XmlTbl t = Tbls[Tbls.Count - 1];
			// A cell with neither tcPr nor content is created here.
			CreateXmlCell(rtf);
			e.rtfr.SendRtfText(rtf);
			if (rtf.CurTblLevel != t.depth) e.rtfr.SetRtfTblLevel(rtf, rtf.GroupLevel, t.depth, rtf.CurTblLevel);
			int last = e.TotalLines - 1;
			StrRtfGroup g = GetRtfGroup(rtf);
			// When the cell's last line ends with a paragraph character, that character becomes
			// the cell character; otherwise, as in an empty cell or one ending in a nested table,
			// a cell character is sent as a line of its own.
			if (last >= 0 && e.text[last].cid == t.CurCell && e.text[last].len > 0 && e.text[last].txt[e.text[last].len - 1] == e.ParaChar)
				e.text[last].txt[e.text[last].len - 1] = e.CellChar;
			else
			{
				g.InTable = true; g.TableDepth = t.depth;
				rtf.TblLevel[rtf.CurTblLevel].CurCellId = t.CurCell;
				rtf.OutBuf += e.CellChar; rtf.OutBufLen++;
				e.rtfr.SendRtfText(rtf);
			}
			PopXmlGroup(rtf);
			return true;
		}

		// Children of w:tblPr, w:trPr and w:tcPr.
		void DoXmlTableProp(ClsRtf rtf, string ele, int EleLen)
		{
			if (Tbls.Count == 0) return;
			XmlTbl t = Tbls[Tbls.Count - 1];
			StrRtfGroup g = GetRtfGroup(rtf);
			string ss;
			// Border elements under tblPr, trPr or tcPr; the ones under tblCellMar were handled
			// before this point, so cell margins never arrive here.
			int side = BorderSideIndex(ele);
			if (side >= 0)
			{
				// border widths are in eighths of a point: 8 = 20 twips
				int w = 0;
				// Width from sz in eighths of a point, 20 twips a point: sz 4 gives 10, sz 1 gives
				// 2, and a border without sz gives 10; nil, none or a missing val gives 0.
				if (XmlAttrib(rtf, "val", out ss) && ss != "nil" && ss != "none")
					w = XmlAttrib(rtf, "sz", out ss) ? Math.Max(1, ToInt(ss) * 20 / 8) : 10;
				Color c = XmlAttrib(rtf, "color", out ss) ? XmlColor(ss) : CLR_AUTO;
				// Table borders are stored for the cells to take; a cell's own outer sides
				// override its group's slots, and inside borders in tcPr are ignored.
				if (InTblPr) { t.border[side] = w; t.BorderColor[side] = c; }
				else if (InTcPr && side < 4)
				{
					int k = side == 0 ? 6 : side == 1 ? 4 : side == 2 ? 7 : 5;
					g.BorderWidth[k] = w; g.BorderColor[k] = c;
				}
				return;
			}
			if (InTblPr)
			{
				if (XmlCmp(ele, EleLen, "w:tblInd")) { if (XmlAttrib(rtf, "w", out ss)) t.indent = ToInt(ss); }
				else if (XmlCmp(ele, EleLen, "w:jc")) t.center = XmlAttrib(rtf, "val", out ss) && ss == "center";
			}
			else if (InTrPr)
			{
				int row = e.RtfCurRowId;
				if (row <= 0) return;
				if (XmlCmp(ele, EleLen, "w:trHeight") && XmlAttrib(rtf, "val", out ss))
				{
					string rule;
					// With hRule "exact" the height is stored as a negative number; otherwise it
					// is taken as given.
					e.TableRow[row].MinHeight = XmlAttrib(rtf, "hRule", out rule) && rule == "exact" ? -ToInt(ss) : ToInt(ss);
				}
				else if (XmlCmp(ele, EleLen, "w:tblHeader")) { if (XmlAttribVal(rtf)) e.TableRow[row].flags |= THDR_ROW; }
				else if (XmlCmp(ele, EleLen, "w:cantSplit")) { if (XmlAttribVal(rtf)) e.TableRow[row].flags |= ClsTe.ROW_KEEP; }
				else if (XmlCmp(ele, EleLen, "w:jc") && XmlAttrib(rtf, "val", out ss) && ss == "center") e.TableRow[row].flags |= ClsTe.ROW_CENTER;
			}
			else if (InTcPr)
			{
				if (XmlCmp(ele, EleLen, "w:tcW"))
				{
					string type;
					XmlAttrib(rtf, "type", out type);
					// Only a width in twips (dxa, or no type) is kept; other types such as pct are
					// ignored.
					if (XmlAttrib(rtf, "w", out ss) && (type == "dxa" || type == "")) t.cw = ToInt(ss);
				}
				else if (XmlCmp(ele, EleLen, "w:gridSpan")) { if (XmlAttrib(rtf, "val", out ss)) t.span = Math.Max(1, ToInt(ss)); }
				else if (XmlCmp(ele, EleLen, "w:vMerge"))
					g.CellFlags |= XmlAttrib(rtf, "val", out ss) && ss == "restart" ? ClsTe.CELL_VMERGE_FIRST : ClsTe.CELL_VMERGE;
				else if (XmlCmp(ele, EleLen, "w:vAlign"))
				{
					XmlAttrib(rtf, "val", out ss);
					if (ss == "center") g.CellFlags |= ClsTe.CELL_VALIGN_CENTER;
					else if (ss == "bottom") g.CellFlags |= ClsTe.CELL_VALIGN_BOTTOM;
				}
				else if (XmlCmp(ele, EleLen, "w:shd"))
				{
					if (XmlAttrib(rtf, "fill", out ss) && ss != "auto") g.CellPatBC = XmlColor(ss);
				}
			}
		}

		// top, left, bottom, right, insideH, insideV
		static int BorderSideIndex(string ele)
		{
			// Maps a border element's name to the index used by XmlTbl.border: top 0, left or
			// start 1, bottom 2, right or end 3, insideH 4, insideV 5, and -1 for anything else.
			switch (ele)
			{
				case "w:top": return 0;
				case "w:left": case "w:start": return 1;
				case "w:bottom": return 2;
				case "w:right": case "w:end": return 3;
				case "w:insideH": return 4;
				case "w:insideV": return 5;
			}
			return -1;
		}
	}
}
