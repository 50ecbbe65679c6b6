/*
 * Tests that RTF saved by SaveTerFile reads back into an equal model. One test reads a document
 * with a style, a list, a hyperlink, a table and a picture, saves it, and reads the saved file
 * back. It then compares the two models line by line and character by character. The other test
 * checks that the selection exported with TerGetRtfSel holds only the selected text.
 */
using System.IO;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// Writing RTF: what the reader took in reads back the same.
	public class RtfWriterTests
	{
		[Fact]
		public void SavedRtfReadsBackWithTheSameTextFormatsAndTable()
		{
			Tern t = RtfReaderTests.Read(@"{\rtf1{\fonttbl{\f0 Times New Roman;}{\f1 Arial;}}{\colortbl;\red0\green128\blue0;}{\stylesheet{\s1\qc\f1\fs32\b heading 1;}}" + RtfReaderTests.ListTable + @"\pard\s1\qc\f1\b Head\par" +
				@"\pard\li360 caf\'e9 \cf1 green {\field{\*\fldinst HYPERLINK ""#top""}{\fldrslt link}}\par\trowd\cellx2000\cellx4000\pard\intbl a\cell b\cell\row" +
				@"\pard\ls1\ilvl0 {\listtext 1.\tab}one\par\pard\ls1\ilvl0 {\listtext 2.\tab}two\par\pard end " + RtfReaderTests.PngPict(600, 300) + @"\par}");
			string file = Path.GetTempFileName();
			t.TerSetOutputFormat(2);
			Assert.True(t.SaveTerFile(file));
			var back = new Tern();
			Assert.True(back.ReadTerFile(file));
			File.Delete(file);
			Assert.Equal(t.TotalLines, back.TotalLines);
			for (int l = 0; l < t.TotalLines; l++)
			{
				Assert.Equal(t.LineText(l), back.LineText(l));
				Assert.Equal(t.PfmtId[t.text[l].pfmt].flags, back.PfmtId[back.text[l].pfmt].flags);
				Assert.Equal(t.PfmtId[t.text[l].pfmt].LeftIndent, back.PfmtId[back.text[l].pfmt].LeftIndent);
				Assert.Equal(t.text[l].cid == 0, back.text[l].cid == 0);
				Assert.Equal(t.PfmtId[t.text[l].pfmt].ListOrId > 0, back.PfmtId[back.text[l].pfmt].ListOrId > 0);
				// Each line's last character is left out of the format comparison.
				for (int c = 0; c < t.text[l].len - 1; c++)
				{
					tc.StrFont a = t.TerFont[t.text[l].cfmt[c]], b = back.TerFont[back.text[l].cfmt[c]];
					Assert.Equal(a.TypeFace, b.TypeFace);
					Assert.Equal(a.style, b.style);
					Assert.Equal(a.TextColor.ToArgb(), b.TextColor.ToArgb());
					// Field codes are compared by their strings, not by index, because each
					// document keeps its own FieldCodes table.
					Assert.Equal(t.FieldCodes[a.FieldCode], back.FieldCodes[b.FieldCode]);
					Assert.Equal(a.PictWidth, b.PictWidth);
				}
			}
			Assert.Equal(2000, back.cell[back.text[3].cid].width);
			tc.StrStyleId st = back.StyleId[back.PfmtId[back.text[0].pfmt].StyId];
			Assert.Equal("heading 1", st.name);
			// The paragraph style s1 must survive with its Arial face, 16 points as 320 twips,
			// bold and outline level 1.
			Assert.Equal(new object[] { "Arial", 320, tc.BOLD, 1 }, new object[] { st.TypeFace, st.TwipsSize, st.style, st.OutlineLevel });
		}

		[Fact]
		public void SelectionAsRtfHoldsOnlyTheSelectedText()
		{
			Tern t = RtfReaderTests.Read(@"{\rtf1 one\par two\par three\par}");
			// Nothing is selected yet, so there is no RTF to return.
			Assert.Null(t.TerGetRtfSel());
			Assert.True(t.SelectTerText(0, 1, 1, 2, false));
			Tern part = RtfReaderTests.Read(t.TerGetRtfSel());
			Assert.Equal("ne", part.LineText(0));
			Assert.Equal("tw", part.LineText(1));
		}
	}
}
