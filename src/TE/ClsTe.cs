/*
 * Holds the named bit flags and small codes that the engine's files share. ClsTe keeps the cell,
 * row, group, line and control flags, and tc keeps the pagination, page-parameter, XML,
 * list-numbering, style-mask, paragraph, font-style and reading constants. Most are single bits
 * that are OR'd into a flags word and tested with &, as CreateTerFont does with the font styles.
 * The rest are consecutive codes or limits. Files that write using static tc; name tc's constants
 * without qualifying them.
 */
using System;

namespace CalvoTia.TE
{
	/// <summary>
	/// The engine's cell, row and flag constants.
	/// </summary>
	internal partial class ClsTe
	{
		// cell width types (RTF \clftsWidth)
		internal const uint A_WFMT_AUTO = 1, A_WFMT_PCT = 2, A_WFMT_DXA = 3;
		// cell borders
		internal const int CB_LEFT = 1, CB_RIGHT = 2, CB_TOP = 4, CB_BOTTOM = 8;
		/// <summary>
		/// Padding sides use the same bit per side as the CB_ border bits (left 1, right 2, top 4,
		/// bottom 8), so a side mask reads the same for both.
		/// </summary>
		internal const int CLPAD_LEFT = 1, CLPAD_RIGHT = 2, CLPAD_TOP = 4, CLPAD_BOT = 8;
		internal const int REGION_CENTER = 0;
		// cell flags (StrCell.flags); 0x1000, 0x2000, 0x4000 and 0x10000 are the vertical
		// alignment and merge bits read from RTF that move from the group to the cell.
		internal const uint CELL_DEFAULT = 0x1, CELL_ADD = 0x2, CELL_FIRSTTEXT = 0x4, CELL_FIXWIDTH = 0x8, CELL_NOWIDTH = 0x10, CELL_HTML = 0x20;
		/// <summary>
		/// These four bits sit above the low cell bits 0x1 to 0x20, so both groups fit in one flags
		/// word.
		/// </summary>
		internal const uint CELL_VALIGN_CENTER = 0x1000, CELL_VALIGN_BOTTOM = 0x2000, CELL_VMERGE_FIRST = 0x4000, CELL_VMERGE = 0x10000;
		// row aux flags (StrTableAux.flags)
		internal const uint CELL_ROW_DEFAULT = 0x1, CELL_INUSE = 0x2, CELL_EMPTY_ROW = 0x4;
		// row flags (StrTableRow.flags)
		internal const uint ROW_HAS_SPLIT = 0x1, ROW_AUXDELETE = 0x2, ROW_HAD_AUXDELETE = 0x4, ROW_NESTED = 0x8, ROW_NO_CELLX = 0x10, ROW_AUTOFIT = 0x20;
		/// <summary>
		/// These continue the row bits of the line above, so all ten ROW_ values are distinct
		/// single bits.
		/// </summary>
		internal const uint ROW_CENTER = 0x40, ROW_RIGHT = 0x80, ROW_HDR = 0x100, ROW_KEEP = 0x200;
		// group flags
		internal const int RG_NESTROW = 0x1, RG_NESTCELL2 = 0x1, RG_DEST_STAR = 0x2;
		internal const int FRAME_IN_TABLE = 0x1000;
		// line flags (StrLine.flags)
		internal const int PF_PARA = 0x1, PF_SECTION = 0x2, PF_PAGE = 0x4, PF_HDR = 0x8, PF_FTR = 0x10, PF_FIRST_HDR = 0x20, PF_FIRST_FTR = 0x40;
		// control flags
		internal const uint TFLAG4_HTML_INPUT = 1048576;
		/// <summary>
		/// TFLAG4_HTML_INPUT's 1048576 is 0x100000 written in decimal.
		/// </summary>
		internal const uint TFLAG7_DISABLE_CELL_SPLIT = 0x100000, TFLAG8_LAWYER_MARKUP = 0x200000, TOPFLAG3_ALWAYS_PARA_BREAK = 0x1;
	}

	public partial class tc
	{
		// cell flags read by pagination
		internal const uint CELL_MERGED_LEFT = 0x100, CELL_MERGED_RIGHT = 0x200, CELL_OVERFLOW = 0x400, CELL_TOUCHED_START_ADD_PAGE = 0x800, CELL_END_SET = 0x40000;
		/// <summary>
		/// These are separate from the cell flag bits above, and none of the bits 0x100 to 0x800 or
		/// 0x40000 overlaps a ClsTe CELL_ bit.
		/// </summary>
		internal const uint CELL_AUX_END_SET = 0x1, ALLOW_MINHT_ONLY = 0x10;
		internal const uint THDR_ROW = 0x100, TROW_HEIGHT_SET = 0x400, TROW_SAME_ROW_SPAN = 0x800, TROW_ALL_SPANNED_TABLE = 0x1000, TROW_ALL_SPANNED_PGSPAN = 0x2000;
		internal const uint ROW_BEGIN_HT_SET = 0x8, ROW_CELLS_LESS_THAN_TBL_COL = 0x10;
		internal const int EPF_INSIDE_TABLE = 0x1;
		internal const int PAGE_HDR_FTR = 0x1, PGF_PRINT_EVEN_PAGE_BF = 0x2;
		internal const int PFHF_IMAGE = 0x10000, PFHF_MASK_BG = 0x20000;
		/// <summary>
		/// 0x18 is the union of 0x8 and 0x10, the values ClsTe gives PF_HDR and PF_FTR.
		/// </summary>
		internal const int LFLAG_HDRS_FTRS = 0x18, LF_ROW_END = 1;
		/// <summary>
		/// A control character below a space, which PlainText leaves out of copied text.
		/// </summary>
		internal const char FORMULA_CHAR = (char)30;
		// TerGetPageParam types
		public const int PAGE_PAR_FLAGS = 1, PAGE_PAR_FIRST_LINE = 2, PAGE_PAR_LAST_LINE = 3, PAGE_PAR_PAGE_NO = 4, PAGE_PAR_DISP_NO = 5, PAGE_PAR_SECT = 6;
		/// <summary>
		/// The page-parameter types are consecutive codes from 1 through 10.
		/// </summary>
		public const int PAGE_PAR_HEADER = 7, PAGE_PAR_FOOTER = 8, PAGE_PAR_BODY_HEIGHT = 9, PAGE_PAR_BOTTOM_SPACE = 10;
		// xml group flags
		internal const int GF_LISTTABLE = 0x1, GF_ABSTRACT_NUM = 0x2, GF_NUM = 0x4, GF_ANUM_LEVEL = 0x8, GF_LCVL_LEVEL = 0x10, GF_STYLE = 0x20, GF_TABLE_STYLE = 0x40;
		/// <summary>
		/// The next free bit after GF_TABLE_STYLE.
		/// </summary>
		internal const int GF_MAX_LIST_LEVELS = 0x80;
		/// <summary>
		/// Consecutive codes from 0 for the five XML parts that are read.
		/// </summary>
		internal const int XMFILE_DOC = 0, XMFILE_STYLES = 1, XMFILE_NUMBERING = 2, XMFILE_THEME = 3, XMFILE_RELS = 4;
		// list numbering: the RTF \levelnfc numbers, as the HTML add-on reads them
		public const int NUMBER_ARABIC = 0, NUMBER_UPPER_ROMAN = 1, NUMBER_LOWER_ROMAN = 2, NUMBER_UPPER_LETTER = 3, NUMBER_LOWER_LETTER = 4, NUMBER_ORD = 5;
		/// <summary>
		/// The gaps in these numbers keep the \levelnfc values as they are, so a code cannot serve
		/// as a dense array index.
		/// </summary>
		public const int NUMBER_CARDTEXT = 6, NUMBER_ORDTEXT = 7, NUMBER_KANJI = 10, NUMBER_KANJI_DIG = 11, NUMBER_ARABIC_DB = 14, NUMBER_BULLET = 23, NUMBER_NONE = 255;
		// style and paragraph masks
		internal const int CMASK_FONT = 0x1, CMASK_FONT_DB = 0x2, CMASK_FONT_HI = 0x4, CMASK_FONT_CS = 0x8, CMASK_FSIZE = 0x10, CMASK_FCOLOR = 0x20;
		internal const int CMASK_BCOLOR = 0x40, CMASK_ULCOLOR = 0x80, CMASK_EXPAND = 0x100, CMASK_OFFSET = 0x200, CMASK_CHAR_SCALE = 0x400, CMASK_LANG = 0x800;
		/// <summary>
		/// The paragraph mask skips the bits 0x10 and 0x20, and the next line skips 0x20000.
		/// </summary>
		internal const int PMASK_LEFT_INDENT = 0x1, PMASK_RIGHT_INDENT = 0x2, PMASK_FIRST_INDENT = 0x4, PMASK_ALIGNMENT = 0x8, PMASK_BOX = 0x40, PMASK_RTLPARA = 0x80;
		internal const int PMASK_KEEPWNEXT = 0x100, PMASK_SHADING = 0x200, PMASK_FLOW = 0x400, PMASK_SPACE_BEFORE = 0x800, PMASK_SPACE_AFTER = 0x1000, PMASK_SPACE_BETWEEN = 0x2000;
		internal const int PMASK_SPACE_LINE = 0x4000, PMASK_BCOLOR = 0x8000, PMASK_OUTLINE_LEVEL = 0x10000, PMASK_LIST_NUM = 0x40000, PMASK_LIST_LEVEL = 0x80000, PMASK_TABS = 0x100000, PMASK_FRAME = 0x200000;
		// paragraph flags (StrPara.flags), the values the HTML add-on passes and reads
		internal const int RTE_CENTER_JUSTIFIED = 0x1, RTE_RIGHT_JUSTIFIED = 0x2, PARA_BULLET = 0x8, RTE_LEFT_JUSTIFIED = 0x400, RTE_JUSTIFIED = 0x800;
		/// <summary>
		/// PARA_BOX is 0x10 + 0x20 + 0x40 + 0x80 = 0xF0, the four BOX_ side bits together, so
		/// (flags &amp; PARA_BOX) != 0 means at least one side has a border.
		/// </summary>
		internal const int BOX_TOP = 0x10, BOX_BOT = 0x20, BOX_LEFT = 0x40, BOX_RIGHT = 0x80, PARA_BOX = 0xF0, PARA_BOX_DOUBLE = 0x100, PARA_BOX_THICK = 0x200;
		internal const int PARA_HDR = 0x1000, PARA_FTR = 0x2000, PARA_PAGE_BREAK_BEFORE = 0x4000, PARA_KEEP = 0x8000, RTE_SPACE_BEFORE = 0x20000, RTE_SPACE_AFTER = 0x40000;
		internal const int RTE_RIGHTTOLEFT = 0x200000, PARA_KEEP_NEXT = 0x400000;
		// font styles (StrFont.style)
		public const int ULINE = 0x1, BOLD = 0x2, ITALIC = 0x4, STRIKE = 0x8, SUPSCR = 0x10, SUBSCR = 0x20, HIDDEN = 0x40, ULINED = 0x80, BOXED = 0x100, PICT = 0x200;
		/// <summary>
		/// CreateTerFont turns BOLD, ITALIC, ULINE or ULINED, and STRIKE into FontStyle bits, and
		/// it draws SUPSCR or SUBSCR text at two thirds of its size. PICT marks the picture slots
		/// that AddPicture makes.
		/// </summary>
		public const int HLINK = 0x4000, CAPS = 0x10000, SCAPS = 0x20000;
		// reading
		internal const int FMT_TEXT = 1, FMT_RTFR = 2, FMT_JRTFR = 3, FMT_XML = 4;
		internal const int RC_ANCHOR = 1, RC_TABLE = 2;
		/// <summary>
		/// The error codes start at 1.
		/// </summary>
		internal const int ERR_TABLE = 1, ERR_MAXCELL1 = 2, ERR_NO_FILE = 3, ERR_RTF = 4;
		internal const int MAX_RTF_GROUPS = 100, MAX_TBL_LEVELS = 10;
		/// <summary>
		/// A twip is a twentieth of a point, so 1440 twips make 72 points, one inch. A font's
		/// TwipsSize of 240 is a 12 pt font.
		/// </summary>
		internal const int ONE_INCH_TWIPS = 1440;
		/// <summary>
		/// 0xFFFF is the largest ushort value.
		/// </summary>
		internal const ushort UNIFORM = 0xFFFF;
		internal const int g_CHARTEST_HIGH = 2;
		internal const int AD_COUNTERCLOCKWISE = 1, AD_CLOCKWISE = 2;
	}
}
