using System;
using System.Drawing;

namespace CalvoTia.TE
{
	/// <summary>
	/// Public types of the text, font, paragraph and list calls: the field block GetTerFields
	/// fills, the parameter numbers of the Ter...Param calls, and their flag values.
	/// </summary>
	public partial class tc
	{
		// The editor's state at one line: cursor, the line's text and fonts, its paragraph, the selection.
		public struct StrTerField
		{
			public int CurLine, CurCol, TotalLines, LineLen, TotalFonts, TotalPfmts, TotalPages, CurPage;
			public char[] text;                 // the line's characters, its terminator included
			public int[] font;                  // the font id of each character
			public int pfmt, ParaFlags, ParaLeftIndent, ParaRightIndent, ParaFirstIndent;
			public int ParaSpaceBefore, ParaSpaceAfter, ParaSpaceBetween, ParaCellId, ParaFrameId, ParaAuxId;
			public int HilightType, HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol;
			public int MouseX, MouseY;          // the last mouse position, client pixels
			public Rectangle TerWinRect;        // the text window, client pixels
			public bool modified;
			public Color LinkColor;
			public int LinkStyle;
		}

		// TerGetParam
		public enum Param
		{
			TotalLines = 1, TotalFonts = 2, TotalPfmts = 3, TotalSects = 4, TotalPages = 5, CurPage = 6, TotalCells = 7, TotalTableRows = 8,
			TotalLists = 10, TotalListOr = 11, TotalStyles = 12, TotalParaFrames = 13, modified = 14, ReadOnly = 15, CurLine = 16, CurCol = 17,
			HilightType = 18, HilightBegRow = 19, HilightBegCol = 20, HilightEndRow = 21, HilightEndCol = 22, LastLine = 23, zoom = 24, OutputFormat = 25,
			BkColor = 26, ResX = 27, ResY = 28, ShowHiddenText = 70
		}

		// TerGetLineParam: 9999 answers a line that does not exist or a value the line does not have.
		public enum Line
		{
			flags = 1, ParaInfo = 2, length = 3, ListNumber = 4, font = 5, CellId = 6, FrameId = 7, pfmt = 8, ListOrId = 9, ListLevel = 10,
			page = 11, ModelFlags = 12, y = 13, height = 14, BulletChar = 15, BulletText = 16, x = 17, width = 18, section = 19, TextIndent = 20,
			AirTabFid = 21, ListId = 22
		}

		// TerGetFontParam
		public enum FontParam
		{
			TwipsSize = 1, CharSet = 2, PictWidth = 3, PictHeight = 4, TextColor = 5, BkColor = 6, expand = 7, offset = 8, Field = 9, FieldId = 10,
			type = 11, lang = 12, Aux1Id = 13, AuxId = 14, caps = 15, SmallCaps = 16, CharStyle = 17, ParaStyle = 18, height = 19, BaseHeight = 20,
			style = 21, TextAngle = 22, UlineColor = 23, FieldCode = 24, flow = 25, StoryId = 26, StyleBkColor = 27
		}

		// TerSetZoom: GetScale answers the current zoom percentage without changing it.
		public enum Zoom { GetScale = 0, PageWidth = -1, WholePage = -2 }

		// Character attributes for TerLocateStyle: the style bits of StrFont.style.
		public enum Attrib
		{
			Bold = BOLD, Italic = ITALIC, Uline = ULINE, Strike = STRIKE, UlineD = ULINED, Hidden = HIDDEN, SupScr = SUPSCR, SubScr = SUBSCR, Pict = PICT,
			Caps = CAPS, SmallCaps = SCAPS, Boxed = BOXED, HtmlControl = HTML_CONTROL
		}
		// a character that stands for a form control of the HTML add-on (also found by its font's ObjectType)
		public const int HTML_CONTROL = 0x1000;

		// TerGetLineInfo's and TerGetLineParam(line, 1)'s line flags
		public const int LFLAG_PARA = 0x1, LFLAG_CELL = 0x2, LFLAG_PARA_FIRST = 0x4, LFLAG_SECT = 0x8, LFLAG_PAGE = 0x10, LFLAG_HDR = 0x20, LFLAG_FTR = 0x40;
		public const int LFLAG_PICT = 0x80, LFLAG_RULE = 0x100, LFLAG_BOX_TOP = 0x200, LFLAG_BOX_BOT = 0x400, LFLAG_ROW = 0x800, LFLAG_FRAME = 0x1000, LFLAG_LIST = 0x2000, LFLAG_TABLE = 0x4000;
		// TerLineInfoFlags: what the line ends with
		public const int INFO_PARA = 0x1, INFO_SECT = 0x2, INFO_PAGE = 0x4, INFO_EMPTY = 0x8, INFO_CELL = 0x10, INFO_ROW = 0x20;
		// TerGetLineParam(line, 2): the paragraph's kind
		public const int PINFO_LIST = 0x1, PINFO_SHADED = 0x2, PINFO_BOX = 0x4, PINFO_BKCOLOR = 0x8, PINFO_FRAME = 0x10, PINFO_FLOW = 0x20, PINFO_DIV = 0x40;
		// The "no value" answer of TerGetParaParam.
		public const int PARAM_NONE = -999999;

		// Field ids (StrFont.FieldId)
		public const int FIELD_INPUT = 2, FIELD_HLINK = 14;
		// the number text a reader put in front of a list paragraph: a field whose text the HTML
		// add-on does not write (it writes the list itself)
		internal const int FIELD_LIST_TEXT = 15;

		// The list number types of the list calls (the RTF \levelnfc numbers).

		// A block (HTML div) that paragraphs belong to: TerNewDivId2, TerSetParaIdDiv.
		public class StrDiv
		{
			public int ParentId, height, LeftMargin, RightMargin, flags;
			public bool OverflowHidden;
			public Color BkColor = CLR_WHITE;
		}

		// A comment (story) that characters belong to: StrFont.StoryId.
		public class StrStory { public string UserName = "", comment = "", date = "", id = "", initials = ""; }
	}
}
