using System;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	// The control calls the demo makes: search and replace, named fields, licence keys.
	public class DemoCallsTests
	{
		const string Head = @"{\rtf1\ansi\deff0{\fonttbl{\f0\froman Times New Roman;}}";

		[Fact]
		public void NewListsTakeTheDefaultListFormat()
		{
			Tern t = RtfReaderTests.Read(Head + @"one\par two\par}");
			Assert.True(t.TerSetDefListFormat(0, tc.NUMBER_UPPER_ROMAN, "~1~)"));
			Assert.False(t.TerSetDefListFormat(1, tc.NUMBER_BULLET, new string((char)1, 1)));    // no bullet installed yet
			Assert.True(t.SelectTerText(0, 0, 1, 2, false));
			Assert.True(t.TerCommand((int)tc.ID.List));
			Assert.Equal("I)", t.BulletText(0));
			Assert.Equal("II)", t.BulletText(1));
			Assert.True(t.TerMenuSelect2((int)tc.ID.List));
		}

		[Fact]
		public void SearchMatchesCaseWholeWordsAndGoesBackward()
		{
			Tern t = RtfReaderTests.Read(Head + @"Cat concat cat CAT\par}");
			string s = "cat";
			int end = 0, size;
			// case and whole word: "Cat" and "concat" are passed over
			Assert.True(t.TerSearchReplace(ref s, "", Tern.SRCH_SEARCH | Tern.SRCH_CASE | Tern.SRCH_WORD, 0, ref end, out size));
			Assert.Equal(11, t.TerGetParam(20));      // the selection begins at column 11
			Assert.Equal(3, size);
			// backward from the end without case: the last one, "CAT"
			Assert.True(t.TerSearchReplace(ref s, "", Tern.SRCH_SEARCH | Tern.SRCH_WORD | Tern.SRCH_BACKWARD, 18, ref end, out size));
			Assert.Equal(15, t.TerGetParam(20));
			// before column 4 there is no whole word "cat" in that case
			Assert.False(t.TerSearchReplace(ref s, "", Tern.SRCH_SEARCH | Tern.SRCH_CASE | Tern.SRCH_WORD | Tern.SRCH_BACKWARD, 4, ref end, out size));
		}

		[Fact]
		public void ReplaceAllCountsAndMovesTheRangeEnd()
		{
			Tern t = RtfReaderTests.Read(Head + @"cat concat Cat cat\par}");
			string s = "cat";
			int end = 14, size;     // the range ends after "Cat": the last "cat" stays
			Assert.True(t.TerSearchReplace(ref s, "tiger", Tern.SRCH_REPLACE | Tern.SRCH_WORD, 0, ref end, out size));
			Assert.Equal(2, size);
			Assert.Equal("tiger concat tiger cat", t.LineText(0));
			Assert.Equal(18, end);
			// retrieve hands the range's text back
			end = 5;
			Assert.True(t.TerSearchReplace(ref s, "", Tern.SRCH_RETRIEVE, 0, ref end, out size));
			Assert.Equal("tiger", s);
		}

		[Fact]
		public void LocateFieldFindsNamedFieldsAndGoesRound()
		{
			Tern t = RtfReaderTests.Read(Head + @"A {\field{\*\fldinst MERGEFIELD 0001}{\fldrslt x}} B {\field{\*\fldinst MERGEFIELD 0002}{\fldrslt y}} C {\field{\*\fldinst MERGEFIELD 0001}{\fldrslt z}}\par}");
			int pos, y = 0;
			Assert.True(t.TerLocateField(Tern.LOC_FIRST, "0001", false, false));
			t.GetTerCursorPos(out pos, ref y);
			Assert.Equal(2, pos);
			Assert.True(t.TerLocateField(Tern.LOC_NEXT, "0001", false, false));
			t.GetTerCursorPos(out pos, ref y);
			Assert.Equal(10, pos);
			Assert.True(t.TerLocateField(Tern.LOC_NEXT, "0001", false, false));      // round to the first
			t.GetTerCursorPos(out pos, ref y);
			Assert.Equal(2, pos);
			Assert.False(t.TerLocateField(Tern.LOC_FIRST, "0003", false, false));
		}

		[Fact]
		public void SelectionEndingAtTheLastLinesLengthRunsToTheEnd()
		{
			// Test3's last chunk: the selection ends on the last line (TerGetParam(1) - 1), at its length
			Tern t = RtfReaderTests.Read(Head + @"one\par two\par three\par}");
			int lines = t.TerGetParam(1);
			Assert.True(t.SelectTerText(1, 0, lines - 1, t.TerGetLineParam(lines - 1, 3), false));
			string rtf = t.TerGetRtfSel();
			Assert.Contains("two", rtf);
			Assert.Contains("three", rtf);
			Assert.DoesNotContain("one", rtf);
			Assert.False(t.SelectTerText(lines, 0, lines + 2, 0, false));     // nothing begins past the end
		}

		[Fact]
		public void LicenceKeysAreRefused()
		{
			Assert.False(Tern.TerSetLicenseKey("ANY-KEY"));
			Assert.False(Tern.TerWrsSetLicenseKey(null));
		}
	}
}
