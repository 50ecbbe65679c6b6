/*
 * Builds a .docx package in memory from the editor model e. WriteDocx renders each header and
 * footer part, then the main document, then styles and numbering, through Part, which points the
 * shared XmlWriter x at a fresh stream for each part. The parts are then zipped together with
 * their content types and relationships. Rendering a body or header registers pictures, hyperlinks
 * and bullet lists in rels, media and bullets as it goes, so document.xml must be rendered before
 * numbering.xml and the relationships part, which read those lists. WriteLines walks one kind of
 * line and keeps per-level arrays of open tables, rows and cells in step with each line's cell
 * chain. It hands each paragraph to WritePara, which splits it into runs, fields, bookmarks and
 * pictures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace CalvoTia.TE
{
	using static tc;

	public partial class tc
	{
		// StrFont.FieldId of the number text ("1. ") the .docx reader puts in front of a list
		// paragraph: the writer leaves it out, the list writes it again.
	}

	/// <summary>
	/// The .docx writer: the model as a WordprocessingML package (document, styles, numbering,
	/// headers and footers, pictures, relationships). It writes back what CXml reads.
	/// </summary>
	internal partial class CXmlw : COp
	{
		/// <summary>
		/// Namespace URIs that Ns maps the prefixes w, r, wp, a and pic to; the package parts use
		/// their own defaults through DefNs.
		/// </summary>
		const string W_NS = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
		const string R_NS = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		const string WP_NS = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
		const string A_NS = "http://schemas.openxmlformats.org/drawingml/2006/main";
		const string PIC_NS = "http://schemas.openxmlformats.org/drawingml/2006/picture";
		const string PKG_REL_NS = "http://schemas.openxmlformats.org/package/2006/relationships";
		const string CT_NS = "http://schemas.openxmlformats.org/package/2006/content-types";
		/// <summary>
		/// Base of every relationship type: AddRel stores only the last segment ("styles", "image",
		/// "hyperlink") and the relationships part appends it to this.
		/// </summary>
		const string REL_TYPE = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

		/// <summary>
		/// The writer of the part being built; Part replaces it for every part, so S, A and E
		/// always write into the current one.
		/// </summary>
		XmlWriter x;
		/// <summary>
		/// Only the content-types and package-relationship parts set it; the word parts use
		/// prefixed names throughout.
		/// </summary>
		string DefNs;                                   // the namespace of unprefixed element names
		List<string[]> rels;                            // document relationships: id, type, target, "1" when external
		List<KeyValuePair<string, byte[]>> media;       // word/media parts
		/// <summary>
		/// Lets several pictures of one font share a single media part and relationship.
		/// </summary>
		Dictionary<int, string> PictRel;                // picture font id to its relationship
		/// <summary>
		/// A bullet's index b in this list gives its w:num id TotalListOr + b and its abstractNum
		/// id TotalLists + b.
		/// </summary>
		List<char> bullets;                             // paragraph bullets (StrPara.BltId) written as lists of their own
		/// <summary>
		/// Slot i holds the XML style id of style i, or null for a style that is not in use.
		/// </summary>
		string[] StyleIds;
		/// <summary>
		/// Reset only in WriteDocx, so bookmark ids and drawing ids stay unique across the header,
		/// footer and body parts.
		/// </summary>
		int BookmarkId, DrawingId;
		/// <summary>
		/// Set when a page-break line is followed by a paragraph outside any table; the next
		/// paragraph then gets w:pageBreakBefore.
		/// </summary>
		bool PageBreakPending;

		// the open table structure, a slot for each nesting level
		int[] OpenCell, OpenRow, LastRow, LastCell;
		/// <summary>
		/// OpenCell[k] and OpenRow[k] hold the cell and row open at level k, with 0 for none.
		/// LastRow[k] is the last row closed at that level, used to decide whether a new row
		/// continues the table. LastCell[k] is the last cell written in the open row.
		/// </summary>
		bool[] OpenTbl, NeedPara;                       // NeedPara[k]: container k (0 the body, k>0 a cell of level k-1) ends with a table

		/// <summary>
		/// The document as the bytes of a .docx package.
		/// </summary>
		internal byte[] WriteDocx()
		{
			rels = new List<string[]>();
			media = new List<KeyValuePair<string, byte[]>>();
			PictRel = new Dictionary<int, string>();
			bullets = new List<char>();
			BookmarkId = 0; DrawingId = 0;
			MakeStyleIds();
			// Relationship ids follow the order of AddRel calls, so styles is rId1 and numbering
			// rId2; later ids come from headers, pictures and hyperlinks as they are met.
			AddRel("styles", "styles.xml", false);
			AddRel("numbering", "numbering.xml", false);

			// headers and footers: the lines flagged as such, a part for each kind
			int[] HdrFlags = { ClsTe.PF_HDR, ClsTe.PF_FIRST_HDR, ClsTe.PF_FTR, ClsTe.PF_FIRST_FTR };
			// HdrRefs[k] is the relationship id of kind k, or null when no line has that kind. The
			// order matches WriteSectPr's tags: default header, first header, default footer,
			// first footer.
			var HdrParts = new List<KeyValuePair<string, byte[]>>();
			var HdrRefs = new string[4];
			for (int k = 0; k < 4; k++)
			{
				int flag = HdrFlags[k];
				bool any = false;
				// HdrKind gives each line a single flag, so a line flagged both as first header
				// and header counts only as the first header.
				for (int l = 0; l < e.TotalLines && !any; l++) any = HdrKind(e.text[l].flags) == flag;
				if (!any) continue;
				// k = 0 gives header1.xml, 1 header2.xml, 2 footer1.xml and 3 footer2.xml.
				string name = (k < 2 ? "header" : "footer") + (k % 2 + 1) + ".xml";
				// Part runs the lambda at once, so the captured k and flag still hold this
				// iteration's values when it writes.
				HdrParts.Add(new KeyValuePair<string, byte[]>(name, Part(() =>
				{
					S(k < 2 ? "w:hdr" : "w:ftr"); Namespaces();
					WriteLines(flag);
					E();
				})));
				HdrRefs[k] = AddRel(k < 2 ? "header" : "footer", name, false);
			}

			// The body is rendered after the headers and footers; WriteLines starts again with
			// fresh table state and no pending page break.
			byte[] doc = Part(() =>
			{
				S("w:document"); Namespaces();
				S("w:body");
				int sect = WriteLines(0);
				// sect counts the section breaks written inside paragraphs, and the body's last
				// sectPr describes the section after the last break. For example, 3 sections with
				// 2 breaks give WriteSectPr(2, null). Header references are attached only here and
				// only when no break was written.
				WriteSectPr(Math.Min(sect, e.TotalSects - 1), sect == 0 ? HdrRefs : null);
				E(); E();
			});
			// Numbering comes after the body because WritePPr fills the bullets list that
			// WriteNumbering reads.
			byte[] styles = Part(WriteStyles);
			byte[] numbering = Part(WriteNumbering);

			// leaveOpen is true so ms stays usable after disposing the archive, which writes the
			// zip's central directory; ToArray runs only after that.
			var ms = new MemoryStream();
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			{
				// Default entries map extensions to content types, covering relationships, plain
				// XML and the two image formats WritePicture produces; Override entries name each
				// word part.
				AddEntry(zip, "[Content_Types].xml", Part(() =>
				{
					DefNs = CT_NS;
					S("Types");
					El("Default", "Extension", "rels", "ContentType", "application/vnd.openxmlformats-package.relationships+xml");
					El("Default", "Extension", "xml", "ContentType", "application/xml");
					El("Default", "Extension", "png", "ContentType", "image/png");
					El("Default", "Extension", "jpeg", "ContentType", "image/jpeg");
					const string ml = "application/vnd.openxmlformats-officedocument.wordprocessingml.";
					El("Override", "PartName", "/word/document.xml", "ContentType", ml + "document.main+xml");
					El("Override", "PartName", "/word/styles.xml", "ContentType", ml + "styles+xml");
					El("Override", "PartName", "/word/numbering.xml", "ContentType", ml + "numbering+xml");
					// Header part names begin with "h" and footer names with "f", which picks the
					// content type.
					foreach (var h in HdrParts) El("Override", "PartName", "/word/" + h.Key, "ContentType", ml + (h.Key.StartsWith("h") ? "header+xml" : "footer+xml"));
					E();
				}));
				AddEntry(zip, "_rels/.rels", Part(() =>
				{
					DefNs = PKG_REL_NS;
					S("Relationships");
					El("Relationship", "Id", "rId1", "Type", REL_TYPE + "officeDocument", "Target", "word/document.xml");
					E();
				}));
				AddEntry(zip, "word/document.xml", doc);
				AddEntry(zip, "word/styles.xml", styles);
				AddEntry(zip, "word/numbering.xml", numbering);
				foreach (var h in HdrParts) AddEntry(zip, "word/" + h.Key, h.Value);
				foreach (var m in media) AddEntry(zip, "word/media/" + m.Key, m.Value);
				// Written last, after every AddRel call from the parts above, so it lists all
				// relationships; external ones get TargetMode External.
				AddEntry(zip, "word/_rels/document.xml.rels", Part(() =>
				{
					DefNs = PKG_REL_NS;
					S("Relationships");
					foreach (string[] r in rels)
					{
						S("Relationship"); A("Id", r[0]); A("Type", REL_TYPE + r[1]); A("Target", r[2]);
						if (r[3] == "1") A("TargetMode", "External");
						E();
					}
					E();
				}));
			}
			return ms.ToArray();
		}

		static void AddEntry(ZipArchive zip, string name, byte[] data)
		{
			// Each part is compressed into its own entry; the using closes the entry stream before
			// the next entry is created.
			using (Stream s = zip.CreateEntry(name, CompressionLevel.Optimal).Open()) s.Write(data, 0, data.Length);
		}

		string AddRel(string type, string target, bool external)
		{
			// Ids come from the list's count and entries are never removed, so the third
			// relationship is rId3 and ids do not repeat.
			string id = "rId" + (rels.Count + 1);
			rels.Add(new[] { id, type, target, external ? "1" : "0" });
			return id;
		}

		// One XML part written by 'write'.
		byte[] Part(Action write)
		{
			var ms = new MemoryStream();
			// UTF-8 without a byte order mark; disposing the writer flushes it into ms before
			// ToArray reads the bytes.
			using (x = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				// Writes the XML declaration with standalone="yes".
				x.WriteStartDocument(true);
				write();
			}
			return ms.ToArray();
		}

		static string Ns(string prefix)
		{
			switch (prefix)
			{
				case "w": return W_NS;
				case "r": return R_NS;
				case "wp": return WP_NS;
				case "a": return A_NS;
				case "pic": return PIC_NS;
			}
			return null;
		}

		// Elements and attributes by qualified name ("w:p"); an unprefixed element is in DefNs.
		void S(string qn)
		{
			// "w:p" splits at the colon into prefix w and local name p in W_NS; "Types" has no
			// colon and goes into DefNs.
			int c = qn.IndexOf(':');
			if (c < 0) x.WriteStartElement(qn, DefNs);
			else x.WriteStartElement(qn.Substring(0, c), qn.Substring(c + 1), Ns(qn.Substring(0, c)));
		}

		void A(string qn, object val)
		{
			int c = qn.IndexOf(':');
			// Invariant culture, so numbers and negative values are written without
			// locale-specific separators or signs.
			string v = Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture);
			if (c < 0) x.WriteAttributeString(qn, v);
			else x.WriteAttributeString(qn.Substring(0, c), qn.Substring(c + 1), Ns(qn.Substring(0, c)), v);
		}

		void E() { x.WriteEndElement(); }

		// An element with attribute name, value pairs and no content.
		void El(string qn, params object[] av)
		{
			S(qn);
			// Pairs are read two at a time; an odd trailing argument is ignored.
			for (int i = 0; i + 1 < av.Length; i += 2) A((string)av[i], av[i + 1]);
			E();
		}

		void Namespaces()
		{
			// Declares all five prefixes on the root element so descendants reuse them instead of
			// redeclaring them.
			foreach (string p in new[] { "w", "r", "wp", "a", "pic" }) x.WriteAttributeString("xmlns", p, null, Ns(p));
		}

		/// <summary>
		/// Drops alpha: a colour of red 255, green 0 and blue 128 becomes "FF0080".
		/// </summary>
		static string Hex(Color c) { return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }

		// --- the document's lines ---

		// Writes the lines whose header/footer flags are 'flags' (0: the body); returns the number
		// of section breaks written.
		int WriteLines(int flags)
		{
			// Levels 0 to MAX_TBL_LEVELS each get a slot; NeedPara gets one more because index k+1
			// stands for the cell open at level k.
			int n = MAX_TBL_LEVELS + 1, sect = 0;
			OpenCell = new int[n]; OpenRow = new int[n]; LastRow = new int[n]; LastCell = new int[n];
			OpenTbl = new bool[n]; NeedPara = new bool[n + 1];
			// A pending break does not carry over from one part into the next.
			PageBreakPending = false;
			for (int l = 0; l < e.TotalLines; l++)
			{
				StrLine ln = e.text[l];
				// The body pass (flags 0) skips every header and footer line; each header pass
				// keeps only its own kind.
				if (HdrKind(ln.flags) != flags) continue;
				int[] chain = CellChain(ln.cid);
				// A row-end marker line writes no paragraph of its own.
				if (ln.len > 0 && ln.txt[0] == e.RowChar)
				{
					// a row's end: the row closes, its table stays open for a next row
					if (chain.Length == 0) continue;
					int k = chain.Length - 1;
					// The row's cell path is first opened, with any skipped cells written empty,
					// and deeper levels are closed. The row is closed only if the open row at this
					// level is the marker cell's row; CloseRow pads its remaining cells.
					SyncTables(chain, k);
					CloseLevels(k + 1);
					if (OpenCell[k] != 0) CloseCell(k);
					if (OpenRow[k] == e.cell[chain[k]].row) CloseRow(k);
					continue;
				}
				SyncTables(chain, chain.Length);
				CloseLevels(chain.Length);
				bool BreakBefore = PageBreakPending;
				PageBreakPending = false;
				// Section breaks apply only to body lines outside tables, and at most TotalSects -
				// 1 of them are written, leaving the last section to the body's closing sectPr.
				bool SectEnd = (ln.flags & ClsTe.PF_SECTION) != 0 && flags == 0 && chain.Length == 0 && sect + 1 < e.TotalSects;
				// a page break after the paragraph: a break before the next one, or, as that is not
				// kept in a table, a break at the end of this one when a table follows
				bool PageEnd = false;
				// Looks ahead to the next line of the same kind. Outside a table it takes the
				// break as pageBreakBefore; inside a table this paragraph ends with a page-break
				// run. When no line follows, no break is written.
				if ((ln.flags & ClsTe.PF_PAGE) != 0)
				{
					int next = l + 1;
					while (next < e.TotalLines && HdrKind(e.text[next].flags) != flags) next++;
					if (next < e.TotalLines && e.text[next].cid == 0) PageBreakPending = true;
					else PageEnd = next < e.TotalLines;
				}
				WritePara(l, SectEnd ? sect : -1, BreakBefore, PageEnd);
				// The container that holds this paragraph now ends with a paragraph rather than a
				// table.
				NeedPara[chain.Length] = false;
				if (SectEnd) sect++;
			}
			// Closes any table still open; a body or header ending with a table gets a trailing
			// empty paragraph.
			CloseLevels(0);
			if (NeedPara[0]) El("w:p");
			return sect;
		}

		// A line's header/footer flag, in the order pagination takes them; 0 for the body.
		static int HdrKind(int flags)
		{
			// The first matching flag wins: flags carrying both PF_HDR and PF_FIRST_HDR give
			// PF_FIRST_HDR.
			foreach (int f in new[] { ClsTe.PF_FIRST_HDR, ClsTe.PF_FIRST_FTR, ClsTe.PF_HDR, ClsTe.PF_FTR }) if ((flags & f) != 0) return f;
			return 0;
		}

		// The cells a line sits in, the outermost first.
		int[] CellChain(int cid)
		{
			var chain = new List<int>();
			// Walks ParentCell upward, inserting at the front so the outermost cell comes first; a
			// line in cell 7, inside 4, inside 2, gives [2, 4, 7]. The count bound also ends the
			// walk if parents loop back.
			for (int c = cid; c > 0 && c < e.TotalCells && chain.Count <= MAX_TBL_LEVELS; c = e.cell[c].ParentCell) chain.Insert(0, c);
			// The walk can gather one cell past the limit; this keeps only the outermost
			// MAX_TBL_LEVELS.
			if (chain.Count > MAX_TBL_LEVELS) chain.RemoveRange(MAX_TBL_LEVELS, chain.Count - MAX_TBL_LEVELS);
			return chain.ToArray();
		}

		// Opens tables, rows and cells so that levels 0..n-1 hold the chain's cells.
		void SyncTables(int[] chain, int n)
		{
			for (int k = 0; k < n; k++)
			{
				int c = chain[k], row = e.cell[c].row;
				// The cell at this level is already open, so only deeper levels can need work.
				if (OpenCell[k] == c) continue;
				// A different cell at level k means the deeper levels belong to the old cell, so
				// they close first.
				CloseLevels(k + 1);
				if (OpenCell[k] != 0) CloseCell(k);
				if (OpenRow[k] != row)
				{
					if (OpenRow[k] != 0) CloseRow(k);
					// a row that does not follow the table's last row starts a new table
					if (OpenTbl[k] && !(LastRow[k] > 0 && e.TableRow[LastRow[k]].NextRow == row)) { E(); OpenTbl[k] = false; NeedPara[k] = true; }
					if (!OpenTbl[k]) { BeginTable(row); OpenTbl[k] = true; }
					BeginRow(row);
					OpenRow[k] = row; LastCell[k] = 0;
				}
				// cells of the row that hold no line are written empty
				for (int p = LastCell[k] == 0 ? e.TableRow[row].FirstCell : e.cell[LastCell[k]].NextCell; p > 0 && p != c; p = e.cell[p].NextCell) { BeginCell(p); El("w:p"); E(); LastCell[k] = p; }
				BeginCell(c);
				OpenCell[k] = LastCell[k] = c;
			}
		}

		// Closes the tables of levels k and deeper.
		void CloseLevels(int k)
		{
			// Goes from the innermost level outward so the XML elements close in nesting order.
			for (int j = OpenCell.Length - 1; j >= k; j--)
			{
				if (OpenCell[j] != 0) CloseCell(j);
				if (OpenRow[j] != 0) CloseRow(j);
				if (OpenTbl[j]) { E(); OpenTbl[j] = false; NeedPara[j] = true; }
				// Forgetting the last row keeps a later table at this level from being taken as a
				// continuation of the closed one.
				LastRow[j] = 0;
			}
		}

		void CloseCell(int k)
		{
			if (NeedPara[k + 1]) El("w:p");         // a cell ends with a paragraph
			// The cell's content level is reset for the next cell opened at level k.
			NeedPara[k + 1] = false;
			E();
			OpenCell[k] = 0;
		}

		void CloseRow(int k)
		{
			// Pads the cells after the last one written, or every cell when none was, so each row
			// carries its full set of cells.
			for (int p = LastCell[k] > 0 ? e.cell[LastCell[k]].NextCell : e.TableRow[OpenRow[k]].FirstCell; p > 0; p = e.cell[p].NextCell) { BeginCell(p); El("w:p"); E(); }
			E();
			// Kept for SyncTables's check of whether the next row continues this table.
			LastRow[k] = OpenRow[k];
			OpenRow[k] = 0;
		}

		// The table's columns: every cell boundary of its rows.
		List<int> TableGrid(int row)
		{
			// Cells x=0 width 2000 and x=2000 width 3000 in one row, and x=0 width 5000 in the
			// next, give the boundaries {0, 2000, 5000}; the sorted set removes duplicates.
			var bounds = new SortedSet<int>();
			// The n bound stops the walk if NextRow links loop.
			for (int r = row, n = 0; r > 0 && n < e.TotalTableRows; r = e.TableRow[r].NextRow, n++)
				for (int c = e.TableRow[r].FirstCell; c > 0; c = e.cell[c].NextCell) { bounds.Add(e.cell[c].x); bounds.Add(e.cell[c].x + e.cell[c].width); }
			return new List<int>(bounds);
		}

		/// <summary>
		/// One grid per nesting level, set by BeginTable and read by BeginCell for w:gridSpan; a
		/// new table at a level replaces that level's grid.
		/// </summary>
		List<int>[] grids = new List<int>[MAX_TBL_LEVELS + 1];

		void BeginTable(int row)
		{
			StrTableRow r = e.TableRow[row];
			// The level comes from the row's first cell; a row without cells counts as level 0.
			int level = r.FirstCell > 0 ? Math.Min(e.cell[r.FirstCell].level, MAX_TBL_LEVELS) : 0;
			List<int> grid = grids[level] = TableGrid(row);
			S("w:tbl");
			S("w:tblPr");
			El("w:tblW", "w:w", 0, "w:type", "auto");
			if ((r.flags & ClsTe.ROW_CENTER) != 0) El("w:jc", "w:val", "center");
			else if ((r.flags & ClsTe.ROW_RIGHT) != 0) El("w:jc", "w:val", "right");
			// The indent is written only for outermost tables.
			if (r.indent != 0 && level == 0) El("w:tblInd", "w:w", r.indent, "w:type", "dxa");
			// Fixed layout, so the cells' w:tcW widths are kept as written.
			El("w:tblLayout", "w:type", "fixed");
			S("w:tblCellMar"); El("w:left", "w:w", r.CellMargin, "w:type", "dxa"); El("w:right", "w:w", r.CellMargin, "w:type", "dxa"); E();
			E();
			S("w:tblGrid");
			// Each column's width is the gap between neighbouring boundaries: {0, 2000, 5000}
			// gives columns of 2000 and 3000.
			for (int i = 1; i < grid.Count; i++) El("w:gridCol", "w:w", grid[i] - grid[i - 1]);
			E();
		}

		void BeginRow(int row)
		{
			StrTableRow r = e.TableRow[row];
			S("w:tr");
			S("w:trPr");
			if ((r.flags & ClsTe.ROW_KEEP) != 0) El("w:cantSplit");
			// A negative MinHeight means an exact height: -400 becomes val 400 with rule exact,
			// and 400 becomes atLeast.
			if (r.MinHeight != 0) El("w:trHeight", "w:val", Math.Abs(r.MinHeight), "w:hRule", r.MinHeight < 0 ? "exact" : "atLeast");
			if ((r.flags & THDR_ROW) != 0) El("w:tblHeader");
			E();
		}

		void BeginCell(int c)
		{
			StrCell cl = e.cell[c];
			List<int> grid = grids[Math.Min(cl.level, MAX_TBL_LEVELS)];
			int span = 0;
			// Counts the grid boundaries in (x, x + width]. With grid {0, 2000, 5000}, a cell at
			// x=0 of width 5000 covers 2000 and 5000, so it spans 2 columns.
			if (grid != null) foreach (int b in grid) if (b > cl.x && b <= cl.x + cl.width) span++;
			S("w:tc");
			S("w:tcPr");
			El("w:tcW", "w:w", cl.width, "w:type", "dxa");
			if (span > 1) El("w:gridSpan", "w:val", span);
			if ((cl.flags & ClsTe.CELL_VMERGE_FIRST) != 0) El("w:vMerge", "w:val", "restart");
			else if ((cl.flags & ClsTe.CELL_VMERGE) != 0) El("w:vMerge");
			// borders L, R, T, B in twips; a border's size is in eighths of a point
			int[] order = { 2, 0, 3, 1 };
			string[] side = { "w:left", "w:right", "w:top", "w:bottom" };
			bool any = false;
			foreach (int k in order) any |= cl.BorderWidth[k] > 0;
			if (any)
			{
				S("w:tcBorders");
				foreach (int k in order)
				{
					// Once any side has a border, a side without one is written as nil.
					if (cl.BorderWidth[k] <= 0) { El(side[k], "w:val", "nil"); continue; }
					// Twips to eighths of a point is width * 8 / 20 with a floor of 2: 20 twips (1
					// pt) gives 8, and 3 twips gives 1, raised to 2.
					El(side[k], "w:val", "single", "w:sz", Math.Max(2, cl.BorderWidth[k] * 8 / 20), "w:space", 0, "w:color", IsSameColor(cl.BorderColor[k], CLR_AUTO) ? "auto" : Hex(cl.BorderColor[k]));
				}
				E();
			}
			// White and automatic backgrounds write no shading.
			if (!IsSameColor(cl.BackColor, CLR_WHITE) && !IsSameColor(cl.BackColor, CLR_AUTO)) El("w:shd", "w:val", "clear", "w:color", "auto", "w:fill", Hex(cl.BackColor));
			if ((cl.flags & ClsTe.CELL_VALIGN_CENTER) != 0) El("w:vAlign", "w:val", "center");
			else if ((cl.flags & ClsTe.CELL_VALIGN_BOTTOM) != 0) El("w:vAlign", "w:val", "bottom");
			E();
		}

		// --- paragraphs and runs ---

		void WritePara(int l, int sect, bool BreakBefore, bool PageEnd)
		{
			StrLine ln = e.text[l];
			StrPara p = e.PfmtId[ln.pfmt];
			// Numbering applies only when the override and its list are both valid; otherwise a
			// bullet id, if any, is used in WritePPr.
			bool list = p.ListOrId > 0 && e.ValidListOr(p.ListOrId) && e.ValidList(e.ListOr[p.ListOrId].ListIdx);
			// A final line-end character is not written as text, but the loop below still reaches
			// its index for bookmarks there.
			int end = ln.len > 0 && e.IsLineEnd(ln.txt[ln.len - 1]) ? ln.len - 1 : ln.len;
			S("w:p");
			// The paragraph mark takes the font of the line's last character.
			WritePPr(p, list, ln.len > 0 ? ln.cfmt[ln.len - 1] : 0, sect, BreakBefore);
			int StyleBits = ParaStyleBits(p);
			int field = 0;
			// i runs through end inclusive so bookmarks tagged on the line-end character are
			// written before the loop stops.
			for (int i = 0; i <= end && i < ln.len; i++)
			{
				if (ln.tag != null && i < ln.tag.Length && ln.tag[i] != 0) WriteBookmarks(ln.tag[i]);
				if (i == end) break;
				StrFont f = e.TerFont[ln.cfmt[i]];
				if (p.ListOrId > 0 && f.FieldId == FIELD_LIST_TEXT) continue;     // the reader's number text
				int code = f.FieldCode > 0 && f.FieldCode < e.FieldCodes.Count ? f.FieldCode : 0;
				// A field change closes the old field and opens the new one; going from field 3 to
				// plain text ends field 3, and BeginField(0) writes nothing.
				if (code != field) { EndField(field); BeginField(code); field = code; }
				// A picture character whose font has no picture type falls through and is written
				// as ordinary text.
				if (ln.txt[i] == Tern.PICT_CHAR && f.PictType != 0) { WritePicture(ln.cfmt[i], f, StyleBits); continue; }
				// a run: characters in one font up to a bookmark, a picture or the line's end
				int j = i + 1;
				while (j < end && ln.cfmt[j] == ln.cfmt[i] && (ln.tag == null || j >= ln.tag.Length || ln.tag[j] == 0)) j++;
				// The run stops at a font change, at a tagged position or at end, so each bookmark
				// is written between runs.
				WriteRun(f, StyleBits, ln.txt, i, j);
				// The loop's increment resumes at j, the first character not written.
				i = j - 1;
			}
			EndField(field);
			// The page-break run comes after the text and fields, as the paragraph's last run.
			if (PageEnd) { S("w:r"); El("w:br", "w:type", "page"); E(); }
			E();
		}

		// The style bits the paragraph's style turns on (a run that lacks them turns them off).
		int ParaStyleBits(StrPara p)
		{
			// Slot 0 and out-of-range or empty ids have no style bits.
			if (p.StyId <= 0 || p.StyId >= e.TotalSID || e.StyleId[p.StyId] == null) return 0;
			StrStyleId s = e.StyleId[p.StyId];
			// With a mask only the masked bits count: style BOLD|ITALIC with mask BOLD gives BOLD.
			return s.StyleMask != 0 ? s.style & s.StyleMask : s.style;
		}

		void WritePPr(StrPara p, bool list, int MarkFont, int sect, bool BreakBefore)
		{
			S("w:pPr");
			if (p.StyId > 0 && p.StyId < e.TotalSID && StyleIds[p.StyId] != null) El("w:pStyle", "w:val", StyleIds[p.StyId]);
			if ((p.flags & PARA_KEEP_NEXT) != 0) El("w:keepNext");
			if ((p.flags & PARA_KEEP) != 0) El("w:keepLines");
			if ((p.flags & PARA_PAGE_BREAK_BEFORE) != 0 || BreakBefore) El("w:pageBreakBefore");
			// The level is clamped to 0..MAX_LIST_LEVELS-1, and numId is the ListOr index itself,
			// matching the w:num ids WriteNumbering writes.
			if (list) { S("w:numPr"); El("w:ilvl", "w:val", Math.Max(0, Math.Min(MAX_LIST_LEVELS - 1, p.ListLvl))); El("w:numId", "w:val", p.ListOrId); E(); }
			else if (p.BltId > 0)
			{
				// a bullet paragraph: a one-level list of that bullet, numbered after the document's lists
				int b = bullets.IndexOf((char)p.BltId);
				// A bullet character seen for the first time takes the next index, so the first
				// one gets numId TotalListOr. ListOr ids stop below TotalListOr, so the two ranges
				// do not overlap.
				if (b < 0) { bullets.Add((char)p.BltId); b = bullets.Count - 1; }
				S("w:numPr"); El("w:ilvl", "w:val", 0); El("w:numId", "w:val", e.TotalListOr + b); E();
			}
			if ((p.flags & PARA_BOX) != 0)
			{
				string color = IsSameColor(p.BorderColor, CLR_AUTO) ? "auto" : Hex(p.BorderColor);
				// A box without a width gets 4 eighths, half a point.
				int sz = p.BorderWidth > 0 ? Math.Max(2, p.BorderWidth * 8 / 20) : 4;
				S("w:pBdr");
				// Borders sit 1 pt from the text at top and bottom and 4 pt at the sides.
				if ((p.flags & BOX_TOP) != 0) El("w:top", "w:val", "single", "w:sz", sz, "w:space", 1, "w:color", color);
				if ((p.flags & BOX_LEFT) != 0) El("w:left", "w:val", "single", "w:sz", sz, "w:space", 4, "w:color", color);
				if ((p.flags & BOX_BOT) != 0) El("w:bottom", "w:val", "single", "w:sz", sz, "w:space", 1, "w:color", color);
				if ((p.flags & BOX_RIGHT) != 0) El("w:right", "w:val", "single", "w:sz", sz, "w:space", 4, "w:color", color);
				E();
			}
			if (!IsSameColor(p.BkColor, CLR_WHITE) && !IsSameColor(p.BkColor, CLR_AUTO)) El("w:shd", "w:val", "clear", "w:color", "auto", "w:fill", Hex(p.BkColor));
			if (p.TabId > 0 && p.TabId < e.TotalTabs && e.TerTab[p.TabId].count > 0) WriteTabs(e.TerTab[p.TabId]);
			if ((p.flags & RTE_RIGHTTOLEFT) != 0) El("w:bidi");
			WriteSpacing(p.SpaceBefore, p.SpaceAfter, p.SpaceBetween, p.LineSpacing);
			// List and bullet paragraphs always write indents.
			WriteInd(p.LeftIndent, p.RightIndent, p.FirstIndent, list || p.BltId > 0);
			string jc = Justify(p.flags);
			if (jc != null) El("w:jc", "w:val", jc);
			// A picture font on the paragraph mark is skipped; StyleBits 0 means no explicit offs
			// are written for the mark.
			if (MarkFont > 0 && MarkFont < e.TotalFonts && e.TerFont[MarkFont].PictType == 0) WriteRPr(e.TerFont[MarkFont], 0);
			// A section break goes into this paragraph's pPr and ends the section with this
			// paragraph.
			if (sect >= 0) WriteSectPr(sect, null);
			E();
		}

		void WriteTabs(StrTab t)
		{
			S("w:tabs");
			for (int k = 0; k < t.count && k < MAX_TABS; k++)
			{
				S("w:tab");
				// Type codes 1, 2 and 3 are center, right and decimal; any other value is left.
				A("w:val", t.type[k] == 1 ? "center" : t.type[k] == 2 ? "right" : t.type[k] == 3 ? "decimal" : "left");
				// '.' gives dot and '-' gives hyphen; any other nonzero leader is underscore.
				if (t.leader[k] != 0) A("w:leader", t.leader[k] == '.' ? "dot" : t.leader[k] == '-' ? "hyphen" : "underscore");
				A("w:pos", t.pos[k]);
				E();
			}
			E();
		}

		// Line spacing as the reader takes it: SpaceBetween negative exact, with LineSpacing a
		// multiple of 240, else at least.
		void WriteSpacing(int before, int after, int between, int LineSpacing)
		{
			// With all three at zero, no element is written and the defaults' spacing applies.
			if (before == 0 && after == 0 && between == 0) return;
			S("w:spacing");
			if (before != 0) A("w:before", before);
			if (after != 0) A("w:after", after);
			if (between != 0)
			{
				A("w:line", Math.Abs(between));
				A("w:lineRule", between < 0 ? "exact" : LineSpacing != 0 ? "auto" : "atLeast");
			}
			E();
		}

		// Indents; a list paragraph always gets them, as they override its level's.
		void WriteInd(int left, int right, int first, bool always)
		{
			if (left == 0 && right == 0 && first == 0 && !always) return;
			S("w:ind");
			A("w:left", left);
			if (right != 0) A("w:right", right);
			// A negative first-line indent becomes hanging: -360 is written as hanging 360. With
			// always set and all values zero, left 0 and firstLine 0 are still written.
			if (first < 0) A("w:hanging", -first); else A("w:firstLine", first);
			E();
		}

		static string Justify(int flags)
		{
			// The checks run center, right, justified, and the first flag found wins.
			if ((flags & RTE_CENTER_JUSTIFIED) != 0) return "center";
			if ((flags & RTE_RIGHT_JUSTIFIED) != 0) return "right";
			if ((flags & RTE_JUSTIFIED) != 0) return "both";
			return null;
		}

		// Run properties of a font; StyleBits are the style bits the paragraph style turns on.
		void WriteRPr(StrFont f, int StyleBits)
		{
			S("w:rPr");
			// Only styles of type 1, character styles, are referenced from a run.
			if (f.CharStyle > 0 && f.CharStyle < e.TotalSID && StyleIds[f.CharStyle] != null && e.StyleId[f.CharStyle].type == 1) El("w:rStyle", "w:val", StyleIds[f.CharStyle]);
			if (!string.IsNullOrEmpty(f.TypeFace)) El("w:rFonts", "w:ascii", f.TypeFace, "w:hAnsi", f.TypeFace, "w:cs", f.TypeFace);
			Toggle(f, StyleBits, BOLD, "w:b");
			Toggle(f, StyleBits, ITALIC, "w:i");
			Toggle(f, StyleBits, CAPS, "w:caps");
			Toggle(f, StyleBits, SCAPS, "w:smallCaps");
			Toggle(f, StyleBits, STRIKE, "w:strike");
			Toggle(f, StyleBits, HIDDEN, "w:vanish");
			// Black and automatic text colours write no element and are left to the default.
			if (!IsSameColor(f.TextColor, CLR_AUTO) && f.TextColor.ToArgb() != Color.Black.ToArgb()) El("w:color", "w:val", Hex(f.TextColor));
			if (f.expand != 0) El("w:spacing", "w:val", f.expand);
			// Twips divided by 10 give half-points: an offset of 120 twips becomes position 12,
			// and TwipsSize 240 (12 pt) below becomes sz 24.
			if (f.offset != 0) El("w:position", "w:val", f.offset / 10);
			if (f.TwipsSize > 0) { El("w:sz", "w:val", f.TwipsSize / 10); El("w:szCs", "w:val", f.TwipsSize / 10); }
			if ((f.style & (ULINE | ULINED)) != 0)
			{
				S("w:u"); A("w:val", (f.style & ULINED) != 0 ? "double" : "single");
				if (!IsSameColor(f.UlineColor, CLR_AUTO)) A("w:color", Hex(f.UlineColor));
				E();
			}
			else if ((StyleBits & (ULINE | ULINED)) != 0) El("w:u", "w:val", "none");
			if (!IsSameColor(f.TextBkColor, CLR_WHITE) && !IsSameColor(f.TextBkColor, CLR_AUTO)) El("w:shd", "w:val", "clear", "w:color", "auto", "w:fill", Hex(f.TextBkColor));
			if ((f.style & SUPSCR) != 0) El("w:vertAlign", "w:val", "superscript");
			else if ((f.style & SUBSCR) != 0) El("w:vertAlign", "w:val", "subscript");
			E();
		}

		void Toggle(StrFont f, int StyleBits, int bit, string name)
		{
			// A bit the font lacks is switched off explicitly only when the paragraph style turns
			// it on; otherwise nothing is written.
			if ((f.style & bit) != 0) El(name);
			else if ((StyleBits & bit) != 0) El(name, "w:val", "0");
		}

		void WriteRun(StrFont f, int StyleBits, char[] txt, int from, int to)
		{
			S("w:r");
			WriteRPr(f, StyleBits);
			var sb = new StringBuilder();
			for (int i = from; i < to; i++)
			{
				char c = txt[i];
				// A surrogate pair is kept together as one character.
				if (char.IsHighSurrogate(c) && i + 1 < to && char.IsLowSurrogate(txt[i + 1])) { sb.Append(c).Append(txt[++i]); continue; }
				// Control characters below 32, U+FFFE and U+FFFF, and lone surrogates cannot go
				// into the text.
				if (c >= 32 && c < 0xFFFE && !char.IsSurrogate(c)) { sb.Append(c); continue; }
				// Pending text is written first so text and break elements keep their order.
				Flush(sb);
				if (c == '\t') El("w:tab");
				else if (c == e.LineChar) El("w:br");
				else if (c == e.ColChar) El("w:br", "w:type", "column");
				else if (c == e.PageChar) El("w:br", "w:type", "page");
				// other control characters (field marks) and broken surrogates have no text of their own
			}
			Flush(sb);
			E();
		}

		void Flush(StringBuilder sb)
		{
			if (sb.Length == 0) return;
			S("w:t");
			// xml:space preserve keeps leading, trailing and repeated spaces.
			x.WriteAttributeString("xml", "space", null, "preserve");
			x.WriteString(sb.ToString());
			E();
			// Clears the buffer so the run can go on collecting text after a break.
			sb.Length = 0;
		}

		void WriteBookmarks(int t)
		{
			// Follows the tag chain through next; the n bound stops the walk if the chain loops.
			for (int n = 0; t > 0 && t < e.TotalCharTags && n < e.TotalCharTags; t = e.CharTag[t].next, n++)
			{
				StrCharTag tag = e.CharTag[t];
				// Only tags of type 1 with a name become bookmarks; start and end are written
				// together, marking a point rather than a range.
				if (tag.type != 1 || string.IsNullOrEmpty(tag.name)) continue;
				El("w:bookmarkStart", "w:id", BookmarkId, "w:name", tag.name);
				El("w:bookmarkEnd", "w:id", BookmarkId);
				BookmarkId++;
			}
		}

		// Fields: a HYPERLINK is a w:hyperlink (a relationship for a URL, an anchor for a
		// bookmark); any other field code is a complex field around its result.
		void BeginField(int code)
		{
			if (code == 0) return;
			string url, anchor;
			// A hyperlink's w:hyperlink element stays open so the field's runs nest inside it;
			// EndField closes it.
			if (ParseHyperlink(e.FieldCodeText(code), out url, out anchor))
			{
				S("w:hyperlink");
				// Each hyperlink gets its own external relationship, even for a URL already used.
				if (url.Length > 0) A("r:id", AddRel("hyperlink", url, true));
				if (anchor.Length > 0) A("w:anchor", anchor);
				return;
			}
			// Writes the begin mark, the instruction and the separate mark; the field's own runs
			// follow as its result, and EndField adds the end mark.
			S("w:r"); El("w:fldChar", "w:fldCharType", "begin"); E();
			S("w:r"); S("w:instrText"); x.WriteAttributeString("xml", "space", null, "preserve"); x.WriteString(" " + e.FieldCodeText(code).Trim() + " "); E(); E();
			S("w:r"); El("w:fldChar", "w:fldCharType", "separate"); E();
		}

		void EndField(int code)
		{
			if (code == 0) return;
			string url, anchor;
			// The code is parsed again so the element closed here matches the one BeginField
			// opened for the same code.
			if (ParseHyperlink(e.FieldCodeText(code), out url, out anchor)) { E(); return; }
			S("w:r"); El("w:fldChar", "w:fldCharType", "end"); E();
		}

		// HYPERLINK "url", HYPERLINK "url#anchor", HYPERLINK "#anchor", HYPERLINK \l "anchor";
		// the \o (tooltip) and \t (target) switches' arguments are not part of the link.
		static bool ParseHyperlink(string code, out string url, out string anchor)
		{
			url = anchor = "";
			code = code.Trim();
			// The test ignores case; tokens are read from index 9, just past the keyword's nine
			// letters.
			if (!code.StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase)) return false;
			var tokens = new List<string>();
			for (int i = 9; i < code.Length; i++)
			{
				if (code[i] == ' ') continue;
				int j;
				// A quoted token runs to the closing quote, or to the end when unclosed; an
				// unquoted one runs to the next space.
				if (code[i] == '"') { j = code.IndexOf('"', i + 1); if (j < 0) j = code.Length; tokens.Add(code.Substring(i + 1, j - i - 1)); }
				else { j = code.IndexOf(' ', i); if (j < 0) j = code.Length; tokens.Add(code.Substring(i, j - i)); }
				// The loop's increment then steps past the closing quote or space.
				i = j;
			}
			for (int k = 0; k < tokens.Count; k++)
			{
				string t = tokens[k];
				// \l takes the next token as the anchor; \o and \t skip their argument, and any
				// other two-character switch is dropped. The first remaining token is the URL,
				// with doubled backslashes made single.
				if (t == "\\l" && k + 1 < tokens.Count) anchor = tokens[++k];
				else if ((t == "\\o" || t == "\\t") && k + 1 < tokens.Count) k++;
				else if (t.StartsWith("\\") && t.Length == 2) continue;
				else if (url.Length == 0) url = t.Replace("\\\\", "\\");
			}
			int h = url.IndexOf('#');
			// HYPERLINK "a.htm#top" gives url "a.htm" and anchor "top"; an anchor already given by
			// \l is kept and the # part only trimmed off.
			if (h >= 0) { if (anchor.Length == 0) anchor = url.Substring(h + 1); url = url.Substring(0, h); }
			// A HYPERLINK with neither a target nor an anchor returns false and is written as a
			// complex field.
			return url.Length > 0 || anchor.Length > 0;
		}

		// A picture: an inline drawing of its image part, sized in EMU (635 a twip).
		void WritePicture(int font, StrFont f, int StyleBits)
		{
			string rid;
			// One media part and relationship per picture font id; later uses reuse the id.
			if (!PictRel.TryGetValue(font, out rid))
			{
				byte[] data = f.PictData;
				string ext = null;
				// Data starting with the PNG signature or the JPEG start marker is stored as is;
				// anything else is re-encoded from f.pict as PNG.
				if (data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') ext = "png";
				else if (data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8) ext = "jpeg";
				if (ext == null)
				{
					// Without recognised data or an image, nothing is written for this picture.
					if (f.pict == null) return;
					var ms = new MemoryStream();
					f.pict.Save(ms, ImageFormat.Png);
					data = ms.ToArray(); ext = "png";
				}
				string name = "image" + (media.Count + 1) + "." + ext;
				media.Add(new KeyValuePair<string, byte[]>(name, data));
				PictRel[font] = rid = AddRel("image", "media/" + name, false);
			}
			// Sizes are in twips; without a stored size the image's pixels times 15 are used (1440
			// twips per inch at 96 pixels), so 200 px gives 3000 twips. Without an image it is
			// 1440, one inch.
			int w = f.PictWidth > 0 ? f.PictWidth : f.pict != null ? f.pict.Width * 15 : 1440, h = f.PictHeight > 0 ? f.PictHeight : f.pict != null ? f.pict.Height * 15 : 1440;
			// 3000 twips become 1905000 EMU; long keeps large sizes from overflowing.
			long cx = (long)w * 635, cy = (long)h * 635;
			// Each drawing gets the next id, used for both docPr and cNvPr.
			int id = ++DrawingId;
			S("w:r");
			S("w:drawing");
			S("wp:inline"); A("distT", 0); A("distB", 0); A("distL", 0); A("distR", 0);
			El("wp:extent", "cx", cx, "cy", cy);
			El("wp:effectExtent", "l", 0, "t", 0, "r", 0, "b", 0);
			El("wp:docPr", "id", id, "name", "Picture " + id, "descr", f.AltText ?? "");
			S("wp:cNvGraphicFramePr"); El("a:graphicFrameLocks", "noChangeAspect", 1); E();
			S("a:graphic"); S("a:graphicData"); A("uri", PIC_NS);
			S("pic:pic");
			S("pic:nvPicPr"); El("pic:cNvPr", "id", id, "name", "Picture " + id); El("pic:cNvPicPr"); E();
			S("pic:blipFill"); El("a:blip", "r:embed", rid); S("a:stretch"); El("a:fillRect"); E(); E();
			S("pic:spPr");
			S("a:xfrm"); El("a:off", "x", 0, "y", 0); El("a:ext", "cx", cx, "cy", cy); E();
			S("a:prstGeom"); A("prst", "rect"); El("a:avLst"); E();
			E();
			// Closes spPr, pic:pic, graphicData and graphic, then inline, drawing and the run.
			E(); E(); E();
			E(); E(); E();
		}

		// Page size and margins (twips from the section's inches), headers and footers.
		void WriteSectPr(int s, string[] HdrRefs)
		{
			// A negative section index is taken as section 0.
			StrSect t = e.TerSect[Math.Max(0, s)];
			S("w:sectPr");
			if (HdrRefs != null)
			{
				string[] tags = { "w:headerReference", "w:headerReference", "w:footerReference", "w:footerReference" };
				// Even k are default references and odd k first-page ones, matching HdrRefs'
				// order.
				for (int k = 0; k < 4; k++) if (HdrRefs[k] != null) El(tags[k], "w:type", k % 2 == 0 ? "default" : "first", "r:id", HdrRefs[k]);
			}
			S("w:pgSz"); A("w:w", Twips(t.PprWidth)); A("w:h", Twips(t.PprHeight));
			if (!t.IsPortrait) A("w:orient", "landscape");
			E();
			El("w:pgMar", "w:top", Twips(t.TopMargin), "w:right", Twips(t.RightMargin), "w:bottom", Twips(t.BotMargin), "w:left", Twips(t.LeftMargin),
				"w:header", Twips(t.HdrMargin), "w:footer", Twips(t.FtrMargin), "w:gutter", 0);
			if (t.FirstPageNo != 1) El("w:pgNumType", "w:start", t.FirstPageNo);
			if (t.columns > 1) El("w:cols", "w:num", t.columns, "w:space", t.ColumnSpace);
			// titlePg is set by bit 1 of the section's flags or when a first-page header or footer
			// exists.
			if ((t.flags & 1) != 0 || (HdrRefs != null && (HdrRefs[1] != null || HdrRefs[3] != null))) El("w:titlePg");
			E();
		}


		// --- styles ---

		// Style ids: Normal for slot 0, the name's letters and digits for the others.
		void MakeStyleIds()
		{
			// At least one slot, so slot 0 exists even with no styles.
			StyleIds = new string[Math.Max(1, e.TotalSID)];
			var used = new HashSet<string> { "Normal" };
			StyleIds[0] = "Normal";
			for (int i = 1; i < e.TotalSID; i++)
			{
				if (e.StyleId[i] == null || !e.StyleId[i].InUse) continue;
				var sb = new StringBuilder();
				// "Heading 1" becomes "Heading1", and a name with no letters or digits becomes
				// "Style5" for slot 5. An id already taken gets the slot number appended, so a
				// second "Heading1" in slot 12 becomes "Heading112".
				foreach (char c in e.StyleId[i].name ?? "") if (char.IsLetterOrDigit(c)) sb.Append(c);
				string id = sb.Length > 0 ? sb.ToString() : "Style" + i;
				if (used.Contains(id)) id += i;
				used.Add(id);
				StyleIds[i] = id;
			}
		}

		void WriteStyles()
		{
			S("w:styles"); Namespaces();
			// defaults: font 0, no paragraph spacing, single lines
			StrFont f0 = e.TerFont[0];
			S("w:docDefaults");
			S("w:rPrDefault"); S("w:rPr");
			// Font 0 sets the default face and size; the size is in half-points with a floor of 2.
			El("w:rFonts", "w:ascii", f0.TypeFace, "w:hAnsi", f0.TypeFace, "w:cs", f0.TypeFace);
			El("w:sz", "w:val", Math.Max(2, f0.TwipsSize / 10)); El("w:szCs", "w:val", Math.Max(2, f0.TwipsSize / 10));
			E(); E();
			// No paragraph spacing and single lines, so paragraphs that write no spacing get
			// exactly that.
			S("w:pPrDefault"); S("w:pPr"); El("w:spacing", "w:before", 0, "w:after", 0, "w:line", 240, "w:lineRule", "auto"); E(); E();
			E();
			for (int i = 0; i < e.TotalSID; i++)
			{
				StrStyleId s = e.StyleId[i];
				if (s == null || !s.InUse || StyleIds[i] == null) continue;
				// Slot 0 is always written as the default paragraph style.
				int type = i == 0 ? 0 : s.type;
				S("w:style");
				// Type codes 1, 2 and 3 are character, table and numbering; anything else is
				// paragraph.
				A("w:type", type == 1 ? "character" : type == 2 ? "table" : type == 3 ? "numbering" : "paragraph");
				if (i == 0) A("w:default", 1);
				A("w:styleId", StyleIds[i]);
				El("w:name", "w:val", string.IsNullOrEmpty(s.name) ? StyleIds[i] : s.name);
				// basedOn is written only for another slot with an id and of the same type; slot 0
				// never has one.
				if (i > 0 && s.basedon >= 0 && s.basedon < e.TotalSID && s.basedon != i && StyleIds[s.basedon] != null && e.StyleId[s.basedon].type == s.type) El("w:basedOn", "w:val", StyleIds[s.basedon]);
				if (type == 0) WriteStylePPr(s);
				// Paragraph and character styles get run properties; table and numbering styles
				// get only their name.
				if (type <= 1) WriteStyleRPr(s);
				E();
			}
			E();
		}

		// A style keeps what its masks say it sets; a style without masks (read from RTF) what it has.
		void WriteStylePPr(StrStyleId s)
		{
			int m = s.ParaMask;
			bool all = m == 0;
			S("w:pPr");
			if ((all || (m & PMASK_KEEPWNEXT) != 0) && (s.ParaFlags & PARA_KEEP_NEXT) != 0) El("w:keepNext");
			if ((all || (m & (PMASK_SPACE_BEFORE | PMASK_SPACE_AFTER | PMASK_SPACE_BETWEEN)) != 0)) WriteSpacing(s.SpaceBefore, s.SpaceAfter, s.SpaceBetween, s.LineSpacing);
			if (all || (m & (PMASK_LEFT_INDENT | PMASK_RIGHT_INDENT | PMASK_FIRST_INDENT)) != 0) WriteInd(s.LeftIndentTwips, s.RightIndentTwips, s.FirstIndentTwips, false);
			string jc = Justify(s.ParaFlags);
			if ((all || (m & PMASK_ALIGNMENT) != 0) && jc != null) El("w:jc", "w:val", jc);
			// The outline level is written only when its mask bit is set, even for a style without
			// masks.
			if ((m & PMASK_OUTLINE_LEVEL) != 0) El("w:outlineLvl", "w:val", s.OutlineLevel);
			E();
		}

		void WriteStyleRPr(StrStyleId s)
		{
			int cm = s.CharMask, sm = s.StyleMask;
			// Both masks zero means the style has no masks, so every property it holds is written.
			bool all = cm == 0 && sm == 0;
			S("w:rPr");
			if ((all || (cm & CMASK_FONT) != 0) && !string.IsNullOrEmpty(s.TypeFace)) El("w:rFonts", "w:ascii", s.TypeFace, "w:hAnsi", s.TypeFace, "w:cs", s.TypeFace);
			int[] bits = { BOLD, ITALIC, CAPS, SCAPS, STRIKE, HIDDEN };
			string[] names = { "w:b", "w:i", "w:caps", "w:smallCaps", "w:strike", "w:vanish" };
			for (int k = 0; k < bits.Length; k++)
			{
				// A bit the style lacks is switched off explicitly only when StyleMask covers it.
				if ((s.style & bits[k]) != 0) El(names[k]);
				else if ((sm & bits[k]) != 0) El(names[k], "w:val", "0");
			}
			if ((all || (cm & CMASK_FCOLOR) != 0) && !IsSameColor(s.TextColor, CLR_AUTO)) El("w:color", "w:val", Hex(s.TextColor));
			if ((all || (cm & CMASK_FSIZE) != 0) && s.TwipsSize > 0) { El("w:sz", "w:val", s.TwipsSize / 10); El("w:szCs", "w:val", s.TwipsSize / 10); }
			if ((s.style & (ULINE | ULINED)) != 0) El("w:u", "w:val", (s.style & ULINED) != 0 ? "double" : "single");
			E();
		}

		// --- lists ---

		// Each list is an abstractNum, each override (ListOr) a num; bullet paragraphs' bullets follow.
		void WriteNumbering()
		{
			S("w:numbering"); Namespaces();
			for (int i = 1; i < e.TotalLists; i++)
			{
				if (!e.ValidList(i)) continue;
				StrList ls = e.list[i];
				// The level count is clamped to at least 1 and at most LevelCount, MAX_LIST_LEVELS
				// and the level array's length.
				int count = Math.Max(1, Math.Min(Math.Min(ls.LevelCount, MAX_LIST_LEVELS), ls.level.Length));
				S("w:abstractNum"); A("w:abstractNumId", i);
				El("w:multiLevelType", "w:val", count > 1 ? "multilevel" : "singleLevel");
				if (!string.IsNullOrEmpty(ls.name)) El("w:name", "w:val", ls.name);
				// A missing level is written with a new level's values.
				for (int k = 0; k < count; k++) WriteLevel(ls.level[k] ?? new StrListLevel(), k);
				E();
			}
			for (int b = 0; b < bullets.Count; b++)
			{
				// Each bullet gets one level indented 360 with a hanging 360; text holds its
				// length 1 and then the bullet character.
				var lv = new StrListLevel { NumType = NUMBER_BULLET, indent = 360, FirstIndent = -360 };
				lv.text[0] = (char)1; lv.text[1] = bullets[b];
				// Bullet abstractNum ids follow the list indices, starting at TotalLists.
				S("w:abstractNum"); A("w:abstractNumId", e.TotalLists + b);
				El("w:multiLevelType", "w:val", "singleLevel");
				WriteLevel(lv, 0);
				E();
			}
			for (int i = 1; i < e.TotalListOr; i++)
			{
				if (!e.ValidListOr(i) || !e.ValidList(e.ListOr[i].ListIdx)) continue;
				StrListOr or = e.ListOr[i];
				StrList ls = e.list[or.ListIdx];
				S("w:num"); A("w:numId", i);
				El("w:abstractNumId", "w:val", or.ListIdx);
				// the reader takes overrides in level order, so each level up to the last that differs gets one
				int last = -1;
				// Finds the last level that differs from the list; every level before it also gets
				// an override, even when unchanged.
				for (int k = 0; k < or.LevelCount && k < or.level.Length && k < MAX_LIST_LEVELS; k++) if (LevelDiffers(or.level[k], k < ls.level.Length ? ls.level[k] : null)) last = k;
				for (int k = 0; k <= last; k++)
				{
					StrListLevel o = or.level[k], l = k < ls.level.Length ? ls.level[k] : null;
					S("w:lvlOverride"); A("w:ilvl", k);
					// A start override is written when flag bit 1 is set, when the list has no
					// such level, or when the start differs.
					if (o != null && ((o.flags & 1) != 0 || l == null || o.start != l.start)) El("w:startOverride", "w:val", o.start);
					// The whole level is repeated only when its format, text or indents differ
					// from the list's.
					if (o != null && l != null && (o.NumType != l.NumType || new string(o.text) != new string(l.text) || o.indent != l.indent || o.FirstIndent != l.FirstIndent)) WriteLevel(o, k);
					E();
				}
				E();
			}
			for (int b = 0; b < bullets.Count; b++)
			{
				S("w:num"); A("w:numId", e.TotalListOr + b);
				El("w:abstractNumId", "w:val", e.TotalLists + b);
				E();
			}
			E();
		}

		static bool LevelDiffers(StrListLevel o, StrListLevel l)
		{
			if (o == null) return false;
			// Flag bit 1 or a missing base level counts as differing.
			if (l == null || (o.flags & 1) != 0) return true;
			return o.start != l.start || o.NumType != l.NumType || new string(o.text) != new string(l.text) || o.indent != l.indent || o.FirstIndent != l.FirstIndent;
		}

		// One level: start, number format (the inverse of the reader's numFmt table), text ("%n"
		// for level n's number), suffix, alignment, indents and the bullet's font.
		void WriteLevel(StrListLevel lv, int k)
		{
			S("w:lvl"); A("w:ilvl", k);
			El("w:start", "w:val", lv.start);
			El("w:numFmt", "w:val", NumFmt(lv.NumType));
			if ((lv.flags & 0x20) != 0) El("w:lvlRestart", "w:val", 0);
			if ((lv.flags & 0x08) != 0) El("w:isLgl");
			if (lv.CharAft != 0) El("w:suff", "w:val", lv.CharAft == 1 ? "space" : "nothing");
			var sb = new StringBuilder();
			// text[0] holds the length, clamped to the array. Values below 9 are level
			// placeholders: text {2, 0, '.'} gives "%1.", and a 1 gives "%2".
			int len = Math.Min((int)lv.text[0], lv.text.Length - 1);
			for (int i = 1; i <= len; i++) { char c = lv.text[i]; if (c < 9) sb.Append('%').Append((char)('1' + c)); else sb.Append(c); }
			// A bullet level with no text gets a default bullet character.
			if (sb.Length == 0 && lv.NumType == NUMBER_BULLET) sb.Append('\u2022');
			El("w:lvlText", "w:val", sb.ToString());
			El("w:lvlJc", "w:val", lv.align == 1 ? "center" : lv.align == 2 ? "right" : "left");
			// The level's indents go in its own pPr; WriteInd is called with always set.
			if (lv.indent != 0 || lv.FirstIndent != 0)
			{
				S("w:pPr"); WriteInd(lv.indent, 0, lv.FirstIndent, true); E();
			}
			// The bullet's face comes from the level's font when the font id is valid and has a
			// face.
			if (lv.FontId > 0 && lv.FontId < e.TotalFonts && !string.IsNullOrEmpty(e.TerFont[lv.FontId].TypeFace))
			{
				string face = e.TerFont[lv.FontId].TypeFace;
				S("w:rPr"); El("w:rFonts", "w:ascii", face, "w:hAnsi", face, "w:hint", "default"); E();
			}
			E();
		}

		static string NumFmt(int type)
		{
			switch (type)
			{
				case NUMBER_NONE: return "none";
				case NUMBER_BULLET: return "bullet";
				case NUMBER_UPPER_ROMAN: return "upperRoman";
				case NUMBER_LOWER_ROMAN: return "lowerRoman";
				case NUMBER_UPPER_LETTER: return "upperLetter";
				case NUMBER_LOWER_LETTER: return "lowerLetter";
				case NUMBER_ORD: return "ordinal";
				case NUMBER_CARDTEXT: return "cardinalText";
				case NUMBER_ORDTEXT: return "ordinalText";
				case NUMBER_KANJI: return "japaneseLegal";
				case NUMBER_KANJI_DIG: return "japaneseCounting";
				case NUMBER_ARABIC_DB: return "decimalZero";
			}
			// Any type not listed is written as decimal.
			return "decimal";
		}
	}
}
