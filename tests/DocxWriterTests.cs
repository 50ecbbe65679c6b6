/*
 * Each test builds a document, mostly from RTF, saves it with output format 8, opens the zip to
 * read word/document.xml as text, and reads the saved file into a fresh Tern. It then compares the
 * two: line text, list membership and numbers, cell membership and widths, fonts, pictures,
 * bookmarks, hyperlink field codes, page and line breaks, nested tables and sections. The last
 * test starts from a hand-made .docx instead, to check that list numbers the reader put into the
 * text are not written out as text again.
 */
using System.IO;
using System.IO.Compression;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// Writing .docx (SaveTerFile with output format 8): what the writer puts in, the .docx reader takes back.
	public class DocxWriterTests
	{
		// a 4x2 PNG
		const string Png = "89504e470d0a1a0a0000000d4948445200000004000000020802000000f0caea340000001049444154789c63f8cfc000470cc81c006faa07f980dc00280000000049454e44ae426082";

		/// <summary>
		/// The output format is set to 8 before saving. documentXml gets the raw document part for
		/// string checks, and the file is deleted after the read-back.
		/// </summary>
		static Tern SaveAndRead(Tern t, out string documentXml)
		{
			string file = Path.GetTempFileName();
			t.TerSetOutputFormat(8);
			// The test requires GetTerBuffer to give null once the output format is 8.
			Assert.Null(t.GetTerBuffer());
			Assert.True(t.SaveTerFile(file));
			using (var zip = ZipFile.OpenRead(file))
			using (var r = new StreamReader(zip.GetEntry("word/document.xml").Open())) documentXml = r.ReadToEnd();
			var back = new Tern();
			Assert.True(back.ReadTerFile(file));
			File.Delete(file);
			return back;
		}

		[Fact]
		public void FontsListTableAndPictureReadBack()
		{
			Tern t = RtfReaderTests.Read(@"{\rtf1{\fonttbl{\f0 Times New Roman;}{\f1 Arial;}}\pard\qc\f1\fs32\b Title\par\pard\f0\fs24 one\par two\par three\par" +
				@"\trowd\trgaph108\clbrdrb\brdrs\brdrw10\cellx2000\cellx5000\pard\intbl a1\cell b1\cell\row\trowd\trgaph108\cellx2000\cellx5000\pard\intbl a2\cell b2\cell\row" +
				@"\pard pict {\pict\pngblip\picw4\pich2\picwgoal600\pichgoal300 " + Png + @"}\par}");
			// the RTF reader takes no list table: the paragraphs are put in a list through the list calls
			int list = t.TerEditList(true, 0, false, "n", false, 0), or = t.TerEditListOr(true, 0, false, list, false, 0);
			Assert.True(t.TerSetParaId(1, 3, t.TerCreateListBulletId(or, 0)));
			string xml;
			Tern back = SaveAndRead(t, out xml);
			Assert.Equal(t.TotalLines, back.TotalLines);
			for (int l = 0; l < t.TotalLines; l++)
			{
				bool item = l >= 1 && l <= 3;
				Assert.Equal((item ? l + ". " : "") + t.LineText(l), back.LineText(l));
				Assert.Equal(item, back.TerGetLineParam(l, (int)tc.Line.ListOrId) > 0);
				// Only table membership is compared here, not cell ids, because the two documents
				// number their cells separately.
				Assert.Equal(t.text[l].cid == 0, back.text[l].cid == 0);
				if (t.text[l].cid > 0) Assert.Equal(t.cell[t.text[l].cid].width, back.cell[back.text[l].cid].width);
			}
			Assert.Equal(3, back.TerGetLineParam(3, (int)tc.Line.ListNumber));
			Assert.Equal("Arial", back.TerFont[back.text[0].cfmt[0]].TypeFace);
			// Column 3 of "1. one" is the 'o' of "one", the first character past the "1. " the
			// reader added.
			Assert.Equal("Times New Roman", back.TerFont[back.text[1].cfmt[3]].TypeFace);
			int a1 = back.text[4].cid;
			// The only border set in the RTF is the bottom one, \clbrdrb\brdrw10, and it comes
			// back as 10 at index 3.
			Assert.Equal(10, back.cell[a1].BorderWidth[3]);
			// \cellx2000 and \cellx5000 are right edges, so the second cell's width is 5000 - 2000
			// = 3000.
			Assert.Equal(3000, back.cell[back.cell[a1].NextCell].width);
			// "pict " takes columns 0 to 4, so column 5 holds the picture, whose goal size of 600
			// by 300 twips must survive the trip.
			tc.StrFont pict = back.TerFont[back.text[back.TotalLines - 1].cfmt[5]];
			Assert.NotEqual(0, pict.PictType);
			Assert.Equal(600, pict.PictWidth);
			Assert.Equal(300, pict.PictHeight);
		}

		[Fact]
		public void LinksNestedTablesBreaksAndSections()
		{
			Tern t = RtfReaderTests.Read(@"{\rtf1\pard {\*\bkmkstart top}{\*\bkmkend top}{\field{\*\fldinst HYPERLINK ""http://example.com/a""}{\fldrslt web}} {\field{\*\fldinst HYPERLINK ""#top""}{\fldrslt up}}\page next\line two\par" +
				@"\trowd\cellx3000\cellx6000\pard\intbl outer\par\pard\intbl\itap2 in1\nestcell in2\nestcell{\*\nesttableprops\trowd\cellx1000\cellx2000\nestrow}{\nonesttables\par}\pard\intbl after\cell b\cell\row" +
				@"\pard last\sect\sectd\lndscpsxn\pgwsxn15840\pghsxn12240\pard landscape\par}");
			string xml;
			Tern back = SaveAndRead(t, out xml);
			// The bookmark is checked in the written XML as well as read back, with the id and
			// name the writer gave it.
			Assert.Contains("w:bookmarkStart w:id=\"0\" w:name=\"top\"", xml);
			Assert.Equal("top", back.CharTag[back.text[0].tag[0]].name);
			Assert.Equal("web up", back.LineText(0));
			Assert.Equal("HYPERLINK \"http://example.com/a\"", back.FieldCodes[back.TerFont[back.text[0].cfmt[0]].FieldCode]);
			// In "web up" column 0 belongs to the first link and column 4, the 'u', to the second.
			Assert.Equal("HYPERLINK \"#top\"", back.FieldCodes[back.TerFont[back.text[0].cfmt[4]].FieldCode]);
			// the page break after the first paragraph is taken as a break before the next
			Assert.Equal(tc.PARA_PAGE_BREAK_BEFORE, back.PfmtId[back.text[1].pfmt].flags & tc.PARA_PAGE_BREAK_BEFORE);
			// \line stays inside the paragraph and comes back as the control's LineChar, not as a
			// new line.
			Assert.Equal("next" + back.LineChar + "two", back.LineText(1));
			int l = 0;
			while (back.LineText(l) != "in1") l++;
			// The nested cell is one level down, and its parent is the cell of the line just above
			// it, "outer".
			Assert.Equal(1, back.cell[back.text[l].cid].level);
			Assert.Equal(back.text[l - 1].cid, back.cell[back.text[l].cid].ParentCell);
			while (back.LineText(l) != "after") l++;
			Assert.Equal(0, back.cell[back.text[l].cid].level);
			Assert.Equal(2, back.TotalSects);
			// The second section was given \lndscpsxn and a page 15840 twips wide by 12240 high,
			// so it must not come back as portrait.
			Assert.False(back.TerSect[1].IsPortrait);
			Assert.Equal("landscape", back.LineText(back.TotalLines - 1));
		}

		[Fact]
		public void ListNumberTextTheReaderAddedIsNotWrittenAgain()
		{
			// This package has only the numbering and document parts, with no content-types or
			// relationships part, and ReadTerFile is still expected to read it.
			const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
			string file = Path.GetTempFileName();
			using (var zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create))
			{
				void Part(string name, string x) { using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(x); }
				// Level 0 starts at 4 as upper-case Roman with the text "%1)", so the single item
				// reads "IV)".
				Part("word/numbering.xml", "<w:numbering " + W + "><w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"4\"/><w:numFmt w:val=\"upperRoman\"/><w:lvlText w:val=\"%1)\"/></w:lvl></w:abstractNum>" +
					"<w:num w:numId=\"3\"><w:abstractNumId w:val=\"0\"/></w:num></w:numbering>");
				Part("word/document.xml", "<w:document " + W + "><w:body><w:p><w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"3\"/></w:numPr></w:pPr><w:r><w:t>item</w:t></w:r></w:p></w:body></w:document>");
			}
			var t = new Tern();
			Assert.True(t.ReadTerFile(file));
			File.Delete(file);
			Assert.Equal("IV) item", t.LineText(0));
			string xml;
			Tern back = SaveAndRead(t, out xml);
			// The number is in the line text after reading, but the writer has to leave it out of
			// document.xml; the read-back then makes it again, so it appears once, not twice.
			Assert.DoesNotContain("IV)", xml);
			Assert.Equal("IV) item", back.LineText(0));
		}
	}
}
