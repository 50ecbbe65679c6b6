using System.IO;
using System.IO.Compression;
using System.Text;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// Reading .docx through CXml's handlers.
	public class DocxReaderTests
	{
		const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";

		static Tern ReadDocx(string body, string numbering)
		{
			string file = Path.GetTempFileName();
			using (var zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create))
			{
				void Part(string name, string xml) { using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(xml); }
				Part("[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>");
				Part("word/_rels/document.xml.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
					"<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering\" Target=\"numbering.xml\"/></Relationships>");
				Part("word/numbering.xml", "<?xml version=\"1.0\"?><w:numbering " + W + ">" + numbering + "</w:numbering>");
				Part("word/document.xml", "<?xml version=\"1.0\"?><w:document " + W + "><w:body>" + body + "</w:body></w:document>");
			}
			var t = new Tern();
			Assert.True(t.ReadTerFile(file));
			File.Delete(file);
			return t;
		}

		[Fact]
		public void ParagraphsRunsListsAndTables()
		{
			string numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%1.\"/></w:lvl></w:abstractNum>" +
				"<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>";
			string item = "<w:p><w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr></w:pPr><w:r><w:t>item</w:t></w:r></w:p>";
			string body = "<w:p><w:pPr><w:jc w:val=\"center\"/></w:pPr><w:r><w:rPr><w:b/><w:rFonts w:ascii=\"Arial\"/><w:sz w:val=\"32\"/></w:rPr><w:t>Title</w:t></w:r></w:p>" +
				item + item +
				"<w:tbl><w:tblGrid><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"3000\"/></w:tblGrid><w:tr><w:tc><w:p><w:r><w:t>a</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>b</w:t></w:r></w:p></w:tc></w:tr></w:tbl>" +
				"<w:p><w:r><w:t xml:space=\"preserve\">end </w:t></w:r></w:p>";
			Tern t = ReadDocx(body, numbering);
			Assert.Equal("Title", t.LineText(0));
			tc.StrFont f = t.TerFont[t.text[0].cfmt[0]];
			Assert.Equal("Arial", f.TypeFace);
			Assert.Equal(320, f.TwipsSize);
			Assert.Equal(tc.BOLD, f.style & tc.BOLD);
			Assert.Equal(tc.RTE_CENTER_JUSTIFIED, t.PfmtId[t.text[0].pfmt].flags & tc.RTE_CENTER_JUSTIFIED);
			Assert.StartsWith("1.", t.LineText(1));
			Assert.StartsWith("2.", t.LineText(2));
			Assert.EndsWith("item", t.LineText(2));
			int a = t.text[3].cid;
			Assert.Equal("a", t.LineText(3));
			Assert.Equal(2000, t.cell[a].width);
			Assert.Equal(3000, t.cell[t.cell[a].NextCell].width);
			Assert.Equal("end ", t.LineText(t.TotalLines - 1));
		}

		[Fact]
		public void LevelOverrideRestartsTheLevelItNames()
		{
			string numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%1.\"/></w:lvl>" +
				"<w:lvl w:ilvl=\"1\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%2.\"/></w:lvl></w:abstractNum>" +
				"<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/><w:lvlOverride w:ilvl=\"1\"><w:startOverride w:val=\"5\"/></w:lvlOverride></w:num>";
			string item = "<w:p><w:pPr><w:numPr><w:ilvl w:val=\"{0}\"/><w:numId w:val=\"1\"/></w:numPr></w:pPr><w:r><w:t>item</w:t></w:r></w:p>";
			Tern t = ReadDocx(string.Format(item, 0) + string.Format(item, 1), numbering);
			Assert.StartsWith("1.", t.LineText(0));
			Assert.StartsWith("5.", t.LineText(1));
		}
	}
}
