/*
 * Tests reading RTF, and plain text, into the Tern document model. Read writes the RTF to a
 * temporary file, loads it through ReadTerFile, and returns the control. The other test classes
 * call Read and reuse ListTable and PngPict as well. Each test then looks inside the model: each
 * line's text, the per-character format indexes into TerFont, the paragraph index into PfmtId, and
 * the cell and row tables reached from a line's cid.
 */
using System;
using System.Drawing;
using System.IO;
using CalvoTia.TE;
using Xunit;

// WinForms under Mono takes one thread: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvoTia.Tests
{
	// Reading RTF into the control's document model (needs an X display: .ci/run starts Xvfb).
	public class RtfReaderTests
	{
		internal static Tern Read(string rtf)
		{
			// ReadTerFile takes a file path, so the RTF string goes through a temporary file that
			// is deleted once it is read.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, rtf, System.Text.Encoding.GetEncoding(1252));
			var tern = new Tern();
			Assert.True(tern.ReadTerFile(file));
			File.Delete(file);
			return tern;
		}

		static string Text(Tern t, int line) { return t.LineText(line); }
		/// <summary>
		/// cfmt holds one format index per character column of the line, and TerFont maps it to the
		/// font record.
		/// </summary>
		static tc.StrFont Font(Tern t, int line, int col) { return t.TerFont[t.text[line].cfmt[col]]; }

		/// <summary>
		/// Font 0 is Times New Roman and font 1 is Arial. Color 0 is empty (the default); color 1
		/// is red and color 2 is gray 200.
		/// </summary>
		const string Head = @"{\rtf1\ansi\deff0{\fonttbl{\f0\froman Times New Roman;}{\f1\fswiss{\*\panose 020b0604}Arial;}}{\colortbl;\red255\green0\blue0;\red200\green200\blue200;}";

		[Fact]
		public void FormatsFontsAndParagraphs()
		{
			Tern t = Read(Head + @"\pard\qc\li720\sb240\f1\fs32 Title\par\pard\plain plain \b bold\b0  \i it\i0  \cf1 red\par}");
			Assert.Equal("Title", Text(t, 0));
			Assert.Equal("Arial", Font(t, 0, 0).TypeFace);
			// \fs32 counts half-points: 16 points, which is 320 twips.
			Assert.Equal(320, Font(t, 0, 0).TwipsSize);
			tc.StrPara p = t.PfmtId[t.text[0].pfmt];
			Assert.Equal(tc.RTE_CENTER_JUSTIFIED, p.flags & tc.RTE_CENTER_JUSTIFIED);
			Assert.Equal(720, p.LeftIndent);
			Assert.Equal(240, p.SpaceBefore);
			Assert.Equal("plain bold it red", Text(t, 1));
			Assert.Equal(0, t.PfmtId[t.text[1].pfmt].flags);
			Assert.Equal("Times New Roman", Font(t, 1, 0).TypeFace);
			// In "plain bold it red" column 6 is the b of "bold", column 11 the i of "it" and
			// column 14 the r of "red".
			Assert.Equal(tc.BOLD, Font(t, 1, 6).style);
			Assert.Equal(tc.ITALIC, Font(t, 1, 11).style);
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), Font(t, 1, 14).TextColor.ToArgb());
		}

		[Fact]
		public void TableRowsAndCellsComeFromTheTableFunctions()
		{
			Tern t = Read(Head + @"\trowd\trhdr\clbrdrt\brdrs\brdrw20\clcbpat2\clshdng10000\cellx2000\cellx5000\pard\intbl A1\cell B1\cell\row" +
				@"\trowd\cellx2000\cellx5000\pard\intbl A2\cell B2\cell\row\pard\intbl A3\cell B3\cell\row\pard after\par}");
			int a1 = t.text[0].cid, b1 = t.text[1].cid;
			Assert.Equal("A1", Text(t, 0));
			Assert.Equal(t.cell[a1].NextCell, b1);
			Assert.Equal(2000, t.cell[a1].width);
			// \cellx gives each cell's right edge, so B1 spans 5000 - 2000 = 3000.
			Assert.Equal(3000, t.cell[b1].width);
			Assert.Equal(20, t.cell[a1].BorderWidth[2]);
			Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), t.cell[a1].BackColor.ToArgb());
			int row1 = t.cell[a1].row;
			Assert.True((t.TableRow[row1].flags & tc.THDR_ROW) != 0);
			// three rows linked in order; the third repeats the second's cells
			int row2 = t.TableRow[row1].NextRow, row3 = t.TableRow[row2].NextRow;
			// The third row has no \trowd of its own, so it keeps the second row's cell
			// definitions.
			Assert.Equal(-1, t.TableRow[row3].NextRow);
			Assert.Equal(row3, t.cell[t.text[6].cid].row);
			Assert.Equal(3000, t.cell[t.text[7].cid].width);
			Assert.Equal(t.RowChar, t.text[8].txt[0]);
			Assert.Equal("after", Text(t, 9));
			// A cid of 0 marks a line outside any table.
			Assert.Equal(0, t.text[9].cid);
		}

		[Fact]
		public void NestedTableCellsKeepTheirParent()
		{
			Tern t = Read(Head + @"\trowd\cellx4000\cellx8000\pard\intbl outer\par\pard\intbl\itap2 in1\nestcell in2\nestcell" +
				@"{\*\nesttableprops\trowd\cellx1000\cellx3000\nestrow}{\nonesttables\par}\pard\intbl\itap1 tail\cell next\cell\row\pard end\par}");
			int outer = t.text[0].cid, in1 = t.text[1].cid, in2 = t.text[2].cid;
			Assert.Equal(0, t.cell[outer].level);
			Assert.Equal(1, t.cell[in1].level);
			Assert.Equal(outer, t.cell[in1].ParentCell);
			// The nested \cellx edges 1000 and 3000 give in2 a width of 2000.
			Assert.Equal(2000, t.cell[in2].width);
			Assert.Equal("tail", Text(t, 4));
			// After the nested table ends, "tail" goes back into the outer cell.
			Assert.Equal(outer, t.text[4].cid);
			Assert.Equal("end", Text(t, t.TotalLines - 1));
		}

		[Fact]
		public void VerticallyMergedCellsSpanRows()
		{
			Tern t = Read(Head + @"\trowd\clvmgf\cellx2000\cellx4000\pard\intbl top text that wraps over several lines in its narrow cell\cell a\cell\row" +
				@"\trowd\clvmrg\cellx2000\cellx4000\pard\intbl\cell b\cell\row\trowd\cellx2000\cellx4000\pard\intbl c\cell d\cell\row\pard end\par}");
			int top = t.text[0].cid, merged = t.text[3].cid, below = t.text[6].cid;
			Assert.Equal(2, t.cell[top].RowSpan);
			Assert.True((t.cell[merged].flags & tc.CELL_MERGED_LEFT) != 0);
			Assert.True((t.cell[below].flags & tc.CELL_MERGED_LEFT) == 0);
			// the spanning cell reaches down over the merged one; the next row starts below its text
			Assert.Equal(t.CellRect[below].Top, t.CellRect[top].Bottom);
			Assert.True(t.text[0].y + t.text[0].height <= t.CellRect[top].Bottom);
		}

		[Fact]
		public void UnicodeAndSpecialCharacters()
		{
			Tern t = Read(Head + @"caf\'e9 \u8364? \emdash\tab\~x{\*\unknown skipped}\par}");
			Assert.Equal("café € —\t\u00a0x", Text(t, 0));
		}

		internal static string PngPict(int w, int h)
		{
			var ms = new MemoryStream();
			// An 8 by 4 bitmap saved as PNG bytes, then written as hex without separators.
			// picwgoal and pichgoal carry the requested w and h apart from the pixel size.
			new Bitmap(8, 4).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			return @"{\*\shppict{\pict\pngblip\picwgoal" + w + @"\pichgoal" + h + " " + BitConverter.ToString(ms.ToArray()).Replace("-", "") + "}}";
		}

		/// <summary>
		/// Override \ls1 maps to list 5, whose level 0 is arabic numbering indented 720.
		/// </summary>
		internal const string ListTable = @"{\*\listtable{\list\listtemplateid7{\listlevel\levelnfc0\levelstartat1{\leveltext\'02\'00.;}{\levelnumbers\'01;}\fi-360\li720}\listid5}}" +
			@"{\*\listoverridetable{\listoverride\listid5\listoverridecount0\ls1}}";

		[Fact]
		public void NumberedListParagraphsKeepTheirListAndNumberText()
		{
			Tern t = Read(Head + ListTable + @"\pard\ls1\ilvl0 {\listtext 1.\tab}one\par\pard plain\par}");
			tc.StrPara p = t.PfmtId[t.text[0].pfmt];
			Assert.True(p.ListOrId > 0);
			tc.StrListLevel lev = t.ListOr[p.ListOrId].level[0];
			Assert.Equal(tc.NUMBER_ARABIC, lev.NumType);
			Assert.Equal(720, lev.indent);
			Assert.Equal(new[] { (char)2, (char)0, '.' }, new[] { lev.text[0], lev.text[1], lev.text[2] });
			// The \listtext number stays in the line's text and is marked as a list-text field.
			Assert.Equal("1.\tone", Text(t, 0));
			Assert.Equal(tc.FIELD_LIST_TEXT, Font(t, 0, 0).FieldId);
			Assert.Equal(0, t.PfmtId[t.text[1].pfmt].ListOrId);
		}

		[Fact]
		public void PngPictureBecomesAPictureSlot()
		{
			Tern t = Read(Head + @"x" + PngPict(600, 300) + @"{\nonshppict{\pict\wmetafile8 00}}\par}");
			// Only the \shppict picture becomes a character; the \nonshppict alternative adds
			// nothing.
			Assert.Equal("x" + Tern.PICT_CHAR, Text(t, 0));
			tc.StrFont f = Font(t, 0, 1);
			Assert.NotEqual(0, f.PictType);
			// Width 8 is the bitmap's pixel width, while PictWidth keeps the 600 from \picwgoal.
			Assert.Equal(8, f.pict.Width);
			Assert.Equal(600, f.PictWidth);
		}

		[Fact]
		public void SectionsSetPageSizeAndMargins()
		{
			Tern t = Read(Head + @"\paperw11906\paperh16838\margl720 one\sect\sectd\pgwsxn15840\pghsxn12240 two\par}");
			Assert.Equal(2, t.TotalSects);
			// Page widths are stored in inches: 11906 twips divided by 1440, and \margl720 is half
			// an inch.
			Assert.Equal(11906 / 1440.0, t.TerSect[0].PprWidth, 3);
			Assert.Equal(0.5, t.TerSect[0].LeftMargin, 3);
			Assert.Equal(11, t.TerSect[1].PprWidth, 3);
			Assert.True((t.text[0].flags & ClsTe.PF_SECTION) != 0);
		}

		[Fact]
		public void EveryHeaderAndFooterLineCarriesItsFlag()
		{
			Tern t = Read(Head + @"{\header\pard head\par}{\footer\pard foot\par}\pard body\par}");
			int hf = 0;
			for (int l = 0; l < t.TotalLines; l++)
			{
				if ((t.text[l].flags & (ClsTe.PF_HDR | ClsTe.PF_FTR)) == 0) continue;
				hf++;
				Assert.True((t.TerGetParaParam(l, false, 8) & 12288) != 0, "line " + l);	// PARA_HDR or PARA_FTR, as the demo's BreakByPages reads them
			}
			// Header and footer each give three flagged lines: an opening mark, the text line and
			// a closing mark.
			Assert.Equal(6, hf);	// the mark lines that open and close each too
		}

		[Fact]
		public void OtherFilesReadAsTextAndMissingFilesFail()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "first\nsecond\n");
			var t = new Tern();
			Assert.True(t.ReadTerFile(file));
			// The trailing newline adds no third line.
			Assert.Equal(2, t.TotalLines);
			Assert.Equal("second", t.LineText(1));
			File.Delete(file);
			// The same call fails once the file is gone.
			Assert.False(t.ReadTerFile(file));
		}
	}
}
