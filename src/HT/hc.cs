/*
 * Holds what the HTML reader and writer share: lookup tables that pair HTML names with numbers by
 * index (character sets, named entities, font sizes), bit constants for paragraph and style
 * properties, small conversion and comparison helpers, and the mutable records for one read
 * (ClsHtml with its ClsHtmlGroup and ClsHtmlTable entries) and one write (ClsHtmlOut with its
 * ClsHtmlOutTable slots). Static fields belong to the type, so every reader and writer in the
 * process sees the same values. The record classes pre-allocate their fixed-size arrays when they
 * are created. Several records offer init or Copy, which reset an instance in place or duplicate
 * it with its own copies of the mutable parts.
 */
using System;
using System.Drawing;
using System.IO;

namespace CalvoTia.HT
{
	/// <summary>
	/// The HTML add-on's common class: constants, state shared by every add-on instance (licence,
	/// download cache, font size table) and the record types of the reader and the writer.
	/// </summary>
	internal partial class hc
	{
		/// <summary>
		/// Taken from CalvoTia.TE.tc rather than defined again, so these defaults hold the same
		/// values as the editor's colours.
		/// </summary>
		internal static readonly Color CLR_AUTO = CalvoTia.TE.tc.CLR_AUTO, CLR_WHITE = CalvoTia.TE.tc.CLR_WHITE, CLR_BLACK = CalvoTia.TE.tc.CLR_BLACK;
		/// <summary>
		/// A mutable static, unlike the readonly colours above, so a change here reaches every
		/// later read or write in the process.
		/// </summary>
		internal static Color DefBkColor = Color.White;

		// Licence: no key is ever accepted, so the add-on runs in its evaluation mode.
		internal static bool eval = true, expired;
		internal static int EvalCounter, LicenseYYMM;
		/// <summary>
		/// Readonly and static, so every instance that locks on it locks on the same object.
		/// </summary>
		internal static readonly object CommonLock = new object();
		internal static bool InNetCore;

		// HTML <font size=1..7> in points.
		internal static int[] FontSize = { 8, 10, 12, 14, 18, 24, 36 };

		// Files fetched from the web: url and the local copy.
		internal struct StrCache { public string url, name; }
		/// <summary>
		/// Starts as an empty array rather than null, so its Length can be read before anything has
		/// been cached.
		/// </summary>
		internal static StrCache[] cache = new StrCache[0];
		internal static int TotalCache, MaxCache;

		// Character sets: the HTML name and the Windows character set it stands for.
		internal static string[] HtmlCharSet = { "iso-8859-1", "windows-1252", "us-ascii", "utf-8", "shift_jis", "x-sjis", "euc-jp", "iso-2022-jp", "euc-kr", "ks_c_5601-1987",
			"gb2312", "gbk", "big5", "iso-8859-2", "windows-1250", "iso-8859-5", "windows-1251", "koi8-r", "iso-8859-7", "windows-1253", "iso-8859-9", "windows-1254",
			"iso-8859-8", "windows-1255", "iso-8859-6", "windows-1256", "iso-8859-4", "windows-1257", "windows-874", "tis-620", "windows-1258" };
		/// <summary>
		/// Parallel to HtmlCharSet: the name at index i maps to the number at index i, so both
		/// arrays must keep the same order and length. Several names map to the same number.
		/// </summary>
		internal static int[] WinCharSet = { 0, 0, 0, 1, 128, 128, 128, 128, 129, 129, 134, 134, 136, 238, 238, 204, 204, 204, 161, 161, 162, 162, 177, 177, 178, 178, 186, 186, 222, 222, 163 };
		/// <summary>
		/// Static field initialisers run in textual order, so HtmlCharSet is already set when this
		/// length is taken.
		/// </summary>
		internal static int TotalCharSets = HtmlCharSet.Length;

		// Named character entities and their code points.
		internal static string[] SpcWord = { "nbsp", "iexcl", "cent", "pound", "curren", "yen", "brvbar", "sect", "uml", "copy", "ordf", "laquo", "not", "shy", "reg", "macr",
			"deg", "plusmn", "sup2", "sup3", "acute", "micro", "para", "middot", "cedil", "sup1", "ordm", "raquo", "frac14", "frac12", "frac34", "iquest",
			"Agrave", "Aacute", "Acirc", "Atilde", "Auml", "Aring", "AElig", "Ccedil", "Egrave", "Eacute", "Ecirc", "Euml", "Igrave", "Iacute", "Icirc", "Iuml",
			"ETH", "Ntilde", "Ograve", "Oacute", "Ocirc", "Otilde", "Ouml", "times", "Oslash", "Ugrave", "Uacute", "Ucirc", "Uuml", "Yacute", "THORN", "szlig",
			"agrave", "aacute", "acirc", "atilde", "auml", "aring", "aelig", "ccedil", "egrave", "eacute", "ecirc", "euml", "igrave", "iacute", "icirc", "iuml",
			"eth", "ntilde", "ograve", "oacute", "ocirc", "otilde", "ouml", "divide", "oslash", "ugrave", "uacute", "ucirc", "uuml", "yacute", "thorn", "yuml",
			"OElig", "oelig", "Scaron", "scaron", "Yuml", "fnof", "circ", "tilde", "ensp", "emsp", "thinsp", "zwnj", "zwj", "lrm", "rlm", "ndash", "mdash",
			"lsquo", "rsquo", "sbquo", "ldquo", "rdquo", "bdquo", "dagger", "Dagger", "bull", "hellip", "permil", "prime", "Prime", "lsaquo", "rsaquo", "oline",
			"frasl", "euro", "trade", "larr", "uarr", "rarr", "darr", "harr", "minus", "le", "ge", "ne", "infin", "asymp", "equiv", "sum", "prod", "radic",
			"alpha", "beta", "gamma", "delta", "epsilon", "pi", "sigma", "mu", "omega", "loz", "spades", "clubs", "hearts", "diams" };
		/// <summary>
		/// Parallel to SpcWord by index: "nbsp" at index 0 pairs with 160, and "euro" pairs with
		/// 8364. Both arrays have 161 entries.
		/// </summary>
		internal static int[] SpcVal = { 160, 161, 162, 163, 164, 165, 166, 167, 168, 169, 170, 171, 172, 173, 174, 175,
			176, 177, 178, 179, 180, 181, 182, 183, 184, 185, 186, 187, 188, 189, 190, 191,
			192, 193, 194, 195, 196, 197, 198, 199, 200, 201, 202, 203, 204, 205, 206, 207,
			208, 209, 210, 211, 212, 213, 214, 215, 216, 217, 218, 219, 220, 221, 222, 223,
			224, 225, 226, 227, 228, 229, 230, 231, 232, 233, 234, 235, 236, 237, 238, 239,
			240, 241, 242, 243, 244, 245, 246, 247, 248, 249, 250, 251, 252, 253, 254, 255,
			338, 339, 352, 353, 376, 402, 710, 732, 8194, 8195, 8201, 8204, 8205, 8206, 8207, 8211, 8212,
			8216, 8217, 8218, 8220, 8221, 8222, 8224, 8225, 8226, 8230, 8240, 8242, 8243, 8249, 8250, 8254,
			8260, 8364, 8482, 8592, 8593, 8594, 8595, 8596, 8722, 8804, 8805, 8800, 8734, 8776, 8801, 8721, 8719, 8730,
			945, 946, 947, 948, 949, 960, 963, 956, 969, 9674, 9824, 9827, 9829, 9830 };
		/// <summary>
		/// Taken from SpcWord alone, so a lookup bounded by it stays inside SpcVal only while the
		/// two arrays have the same length.
		/// </summary>
		internal static int TotalSpcWords = SpcWord.Length;

		// Paragraph alignment bits (the editor's paragraph flags).
		internal const int PARA_CENTER = 1, PARA_RIGHT = 2, PARA_LEFT = 1024, PARA_FULL = 2048;
		/// <summary>
		/// MaskAlign is the four alignment bits together, 1 | 2 | 1024 | 2048 = 3075, so masking it
		/// off clears any alignment. Center, Right, Left and Justify hold the same values as
		/// PARA_CENTER, PARA_RIGHT, PARA_LEFT and PARA_FULL.
		/// </summary>
		internal enum ParaFlag : uint { Center = 1, Right = 2, Left = 1024, Justify = 2048, MaskAlign = 3075, MaskSpace = 0x60000 }
		internal enum ParaFlag1 : uint { NoWrap = 8 }

		// Vertical alignment of a style.
		internal const int VALIGN_NONE = 0, VALIGN_TOP = 1, VALIGN_MIDDLE = 2, VALIGN_BOTTOM = 3, VALIGN_BASE = 4;

		// Style properties set (ClsHtsStyle.PropUsed and ClsHtmlGroup.StyPropUsed).
		internal const int CTS_INDENT = 0x1, CTS_RINDENT = 0x2, CTS_IINDENT = 0x4, CTS_ITALIC = 0x8, CTS_BOLD = 0x10, CTS_UNDERLINE = 0x20, CTS_TWIPSIZE = 0x40, CTS_TYPEFACE = 0x80;
		internal const int CTS_COLOR = 0x100, CTS_BKCOLOR = 0x200, CTS_STRIKEOUT = 0x400, CTS_ALLCAPS = 0x800, CTS_VALIGN = 0x1000, CTS_SMCAPS = 0x2000, CTS_HIDDEN = 0x4000, CTS_EXPAND = 0x8000;
		internal const int CTS_PARAFLAGS = 0x10000, CTS_WIDTH = 0x20000, CTS_HEIGHT = 0x40000, CTS_SPACEBEFORE = 0x100000, CTS_SPACEAFTER = 0x200000;
		internal const int CTS_BORDERWIDTH = 0x400000, CTS_BORDERCOLOR = 0x800000, CTS_PGBKA = 0x2000000, CTS_PGBKB = 0x4000000;
		/// <summary>
		/// Typed aliases of the two border bits, so they can be passed where a uint flag is
		/// expected, such as to the uint overload of ResetUintFlag.
		/// </summary>
		internal enum PropFlag1 : uint { Border = CTS_BORDERWIDTH, BorderColor = CTS_BORDERCOLOR }

		// Second set (ClsHtsStyle.Prop2Used and ClsHtmlGroup.StyProp2Used).
		internal const int CTS2_BRDRTOP = 0x1, CTS2_BRDRTOPCLR = 0x2, CTS2_BRDRBOT = 0x4, CTS2_BRDRBOTCLR = 0x8, CTS2_BRDRLEFT = 0x10, CTS2_BRDRLEFTCLR = 0x20;
		internal const int CTS2_BRDRRIGHT = 0x40, CTS2_BRDRRIGHTCLR = 0x80, CTS2_PADDINGLEFT = 0x100, CTS2_PADDINGRIGHT = 0x200, CTS2_PADDINGTOP = 0x400, CTS2_PADDINGBOT = 0x800;
		internal const int CTS2_DISPLAY = 0x1000, CTS2_BLT = 0x2000, CTS2_TEXTINDENT = 0x4000, CTS2_MINHT = 0x8000, CTS2_POSITION = 0x10000, CTS2_ZBRDR = 0x20000;
		internal const int CTS2_BRDRCOLL = 0x40000, CTS2_MARGINLEFT = 0x80000, CTS2_RESETCOUNTERS = 0x100000, CTS2_MARKERCONTENT = 0x200000, CTS2_SETCOUNTERS = 0x400000;
		internal const int CTS2_INCCOUNTERS = 0x800000, CTS2_FLOAT = 0x2000000;
		internal enum PropFlag2 : uint
		{
			/// <summary>
			/// Each member is the same bit as the CTS2_ constant it names. Only the border width
			/// bits appear here, not the border colour bits.
			/// </summary>
			TopBorder = CTS2_BRDRTOP, BotBorder = CTS2_BRDRBOT, LftBorder = CTS2_BRDRLEFT, RgtBorder = CTS2_BRDRRIGHT,
			ResetCtrs = CTS2_RESETCOUNTERS, SetCtrs = CTS2_SETCOUNTERS, IncCtrs = CTS2_INCCOUNTERS, FstPrName = CTS2_MARKERCONTENT
		}

		// Font styles of a style sheet entry.
		internal const int fsBOLD = 0x1, fsITALIC = 0x2, fsUNDERLINE = 0x4, fsSTRIKE = 0x8, fsSUPER = 0x10, fsSUB = 0x20, fsSMCAPS = 0x40, fsALLCAPS = 0x80, fsHIDDEN = 0x100;

		/// <summary>
		/// The values rise with severity, from 0 to 2.
		/// </summary>
		internal enum ErrTyp { Warning = 0, Error = 1, Fatal = 2 }

		/// <summary>
		/// C-style truth test: any nonzero number is true.
		/// </summary>
		internal static bool True(int val) { return val != 0; }
		internal static bool True(long val) { return val != 0; }
		/// <summary>
		/// A string counts as true whenever it is not null, so an empty string is true.
		/// </summary>
		internal static bool True(string val) { return val != null; }
		internal static bool False(int val) { return val == 0; }
		internal static bool False(bool val) { return !val; }
		/// <summary>
		/// The mirror of True(string): only null is false, and an empty string is not.
		/// </summary>
		internal static bool False(string val) { return val == null; }

		/// <summary>
		/// Clears the mask bits in place and also returns the result. For example, flags 0x13 with
		/// mask 0x3 becomes 0x10.
		/// </summary>
		internal static int ResetUintFlag(ref int flags, int mask) { flags &= ~mask; return flags; }

		/// <summary>
		/// Does the same clearing on the int form of a Flags value and stores the result back
		/// through the implicit int-to-Flags conversion.
		/// </summary>
		internal static Flags ResetUintFlag(ref Flags flags, int mask) { flags = (int)flags & ~mask; return flags; }
		/// <summary>
		/// The uint mask is complemented as a uint before the cast, so ParaFlag members such as
		/// MaskAlign can be passed directly with a uint cast.
		/// </summary>
		internal static Flags ResetUintFlag(ref Flags flags, uint mask) { flags = (int)flags & (int)~mask; return flags; }

		// Paragraph flags of a group: read as an int, set from int or uint flag values.
		internal struct Flags
		{
			/// <summary>
			/// The only stored value. The conversions below read and write it, so a Flags can be
			/// used wherever an int is.
			/// </summary>
			int v;
			public static implicit operator int(Flags f) { return f.v; }
			public static implicit operator Flags(int v) { return new Flags { v = v }; }
			/// <summary>
			/// A uint keeps all 32 bits when cast in the default unchecked context, so a value
			/// above int.MaxValue is stored as a negative int.
			/// </summary>
			public static implicit operator Flags(uint v) { return new Flags { v = (int)v }; }
			/// <summary>
			/// Only the low 32 bits of a long are kept.
			/// </summary>
			public static implicit operator Flags(long v) { return new Flags { v = (int)v }; }
			public override string ToString() { return v.ToString(); }
		}

		/// <summary>
		/// Computes a*b/c in double, so the product cannot overflow int before the division.
		/// </summary>
		internal static int MulDiv(int a, int b, int c)
		{
			// A zero divisor returns -1 instead of throwing.
			if (c == 0) return -1;
			// Midpoints round away from zero. MulDiv(5, 3, 2) is 7.5 and gives 8, MulDiv(-5, 3, 2)
			// gives -8, and MulDiv(1440, 12, 72) gives 240.
			return (int)Math.Round((double)a * b / c, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Compares only the ARGB values. Color equality also compares names, so Color.White and
		/// Color.FromArgb(255, 255, 255, 255) are unequal there but equal here.
		/// </summary>
		internal static bool IsSameColor(Color a, Color b) { return a.ToArgb() == b.ToArgb(); }
		/// <summary>
		/// Treats null as an empty string and compares ordinally, ignoring case. The result is
		/// negative, zero or positive, as with string.Compare.
		/// </summary>
		internal static int strcmpi(string a, string b) { return string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase); }

		// nbr with at most dec decimals, the last one rounded half up; a zero integer part is left
		// out (".05") and a zero fraction drops the point.
		internal static string FloatToStr(float nbr) { return FloatToStr(nbr, 2); }
		/// <summary>
		/// For 3.14159 with dec 2, x is 3 and V is 100, so n is 14.159 and frac is 14, giving
		/// "3.14". A nonzero fraction keeps its trailing zero, so 3.5 gives "3.50".
		/// </summary>
		internal static string FloatToStr(float nbr, int dec)
		{
			// The sign goes in first, and the rest of the method works on the absolute value.
			string str = nbr < 0 ? "-" : "";
			if (nbr < 0) nbr = -nbr;
			int x = (int)nbr, V = 1, frac = 0;
			// V becomes 10 to the power dec. A dec of 0 or less leaves V at 1 and skips the
			// fraction unrounded, so 2.7 gives "2".
			for (int i = 0; i < dec; i++) V *= 10;
			if (dec > 0)
			{
				float n = (nbr - x) * V;
				frac = (int)n;
				if (n - frac >= 0.5) frac++;
				// Rounding can carry into the integer part. With 1.996, n is 99.6, so frac rounds
				// up to 100, which equals V; x then becomes 2, frac becomes 0, and the result is
				// "2".
				if (frac >= V) { x++; frac = 0; }
			}
			// A zero integer part is not written, which is why 0.05 comes out as ".05".
			if (x > 0) str += x.ToString();
			// PadLeft puts back the leading zeros of the fraction, so frac 5 with dec 2 is written
			// as ".05".
			if (frac > 0) str += "." + frac.ToString().PadLeft(dec, '0');
			// A value that rounds to nothing, such as -0.001, would leave "-" or "", so it is
			// written as "0" with no sign.
			if (str == "-" || str == "") str = "0";
			return str;
		}

		// A colour as #rrggbb; pString gets the same text.
		internal static string ColorToString(Color c, out string pString)
		{
			// Alpha is dropped and hex digits are lower case, so Color.Red gives "#ff0000".
			pString = string.Format("#{0:x2}{1:x2}{2:x2}", c.R, c.G, c.B);
			return pString;
		}

		// The state of one HTML read.
		internal class ClsHtml
		{
			// input: a file (hFile, read in text[] blocks) or a string (buf)
			internal Stream hFile;
			/// <summary>
			/// A fixed block of 4096 characters for file input, allocated with each read state.
			/// </summary>
			internal char[] text = new char[4096];
			internal int TextLen, TextIndex;
			internal char[] buf;
			internal int BufLen, BufIndex, FilePos;
			internal string LocFile;
			internal bool eof, IsUTF8, IsUnicodeFile, IsUnicodeString, CharSetFound;
			internal char CurChar;
			/// <summary>
			/// Fixed capacity of 512 characters, allocated up front.
			/// </summary>
			internal char[] stack = new char[512];
			internal int StackLen;
			// current word or tag
			internal string CurWord = "", OrigCurWord = "", PrevWord = "", CtrlArgs = "";
			internal int WordLen;
			internal bool IsControlWord, GroupBegin, GroupEnd, SubEntry, IsFakeTag;
			internal int NewCharSet, CurCharSet;
			internal byte[] pBase64;
			internal int Base64Len;
			// groups (one an open element) and the font stack
			internal ClsHtmlGroup[] group;
			internal int GroupLevel, ParaGroupLevel;
			/// <summary>
			/// Room for 100 saved fonts. LastStackFont starts at -1, before the first slot.
			/// </summary>
			internal StrStackFont[] StackFont = new StrStackFont[100];
			internal int LastStackFont = -1;
			internal int[] EleLevel = new int[20];
			// text waiting to be sent
			internal string OutBuf = "";
			internal int OutBufLen;
			internal bool InBody, InHead, InTitle, IgnoreText, IgnoreScript, InParaGroup, InRtlLocale, inherit, HasDocType, HasAltTags;
			internal bool ParaEnded, LineBreak, DelDblSpace, NonSpaceTextWritten = false, ParaTextFound, AnchorTextFound, LastBreakDeleted, DivEnding, PrevDivEnded, SendingIdLink;
			internal int flags, SetParaFlags, ResetParaFlags, LastPfmt, LastFID, LeftMarg, WinWidth, PageBeginY, PageHeight;
			internal string dest;
			// fields
			internal int FieldId, CurForm = -1, CurField = -1, MapId;
			internal string FieldCode = "";
			// tables
			internal bool InTable, TableFound;
			internal int TableLevel, TableStackCount;
			/// <summary>
			/// NewTables fills every one of the 0x31 (49) slots, so any table level can be indexed
			/// without a null check.
			/// </summary>
			internal ClsHtmlTable[] table = NewTables();
			/// <summary>
			/// The same 0x31 size as table. Each entry is a struct, so all slots start with default
			/// fields and a null table array.
			/// </summary>
			internal StrTableStack[] TableStack = new StrTableStack[0x31];
			// lists
			internal Color BltColor = CLR_BLACK;
			internal float BltSize;
			internal int BltStyle;
			internal string BltFontFace = "";
			internal bool IsTEList;
			internal int ListCount, TotalLists;
			/// <summary>
			/// Together with TEListId and TEListOrId, these form three 100-entry arrays indexed by
			/// the same position.
			/// </summary>
			internal string[] HtmlListId = new string[100];
			internal int[] TEListId = new int[100], TEListOrId = new int[100];
			// object tags, and the tag pre-scan
			internal ClsFileTag[] FileTag;
			internal int LastFileTag = -1, MaxFileTags;
			internal ClsSeqFileTag[] SeqFileTag;
			internal int TotalSeqFileTags, MaxSeqFileTags;

			static ClsHtmlTable[] NewTables() { var t = new ClsHtmlTable[0x31]; for (int i = 0; i < t.Length; i++) t[i] = new ClsHtmlTable(); return t; }
		}

		/// <summary>
		/// A struct, so assigning it copies InTable and TableLevel, but table is an array
		/// reference, so the copy still shares the same ClsHtmlTable objects.
		/// </summary>
		internal struct StrTableStack { public ClsHtmlTable[] table; public bool InTable; public int TableLevel; }

		// The formats in force inside one open element.
		internal class ClsHtmlGroup
		{
			/// <summary>
			/// A back reference to the read that owns this group. Copy leaves it shared rather than
			/// duplicated.
			/// </summary>
			internal ClsHtml html;
			internal string ControlWord = "", OrigControlWord = "", EleName = "", OrigEleName = "", EleClass = "", EleId = "", CopyCtrlArgs = "";
			internal int ControlCount, IgnoredLevels, ChildNum, NCount, display, StartGroup, InnerObjectLevel;
			internal bool EleIsOpen, IsBlock, IgnoreText, InPreFormat, PreserveSpaces, NoCollapseSpaces, SentIdLink;
			// character
			internal int font, style, FontSize, expand, lang, CharFlow, OverrideFontId, PictId;
			internal float PointSize, OrigPointSize;
			internal string FontFace = "";
			internal Color TextColor = CLR_BLACK, TextBkColor = CLR_WHITE, StyColor = CLR_BLACK, StyBkColor = CLR_WHITE;
			internal bool InAnchor, InLinkAnchor, NoBold, InCenterTag, HiddenTblRow;
			// paragraph
			internal Flags ParaFlags;
			internal int AuxFlags, ParaAux1Id, ParaFID, ParaFlow, ParaWidth, ParaHeight, ParaBorderWidth, ParaBorderSpace, shading;
			internal Flags ParaFlags1;
			internal int LeftIndent, RightIndent, FirstIndent, InitIndent, SpaceBefore, SpaceAfter, SpaceBetween;
			internal int MarginLeft, MarginRight, PaddingLeft, PaddingRight, InlineMargLeft = -1, InlineMargRight = -1, InlineMargTop = -1, InlineMargBot = -1;
			internal int InlinePadLeft = -1, InlinePadRight = -1, InlinePadTop = -1, InlinePadBot = -1;
			internal Color ParaBkColor = CLR_WHITE, ParaBorderColor = CLR_BLACK;
			internal bool ParaEnded, ParaAftObject, TextAftObject, TextAftNestedBlockTag, HasNestedInlineText, NoAutoSpaceAfter;
			internal int width, height;
			// div
			internal int DivGroup, DivId, DivRtl;
			internal bool DivBox, DivToTable, InlineDiv;
			internal Color DivBkColor = CLR_WHITE;
			internal int StyleVisibility;
			// style sheet
			internal int StyId = -1, StyPropUsed, StyProp2Used, GrpStyPropUsed, GrpStyProp2Used;
			/// <summary>
			/// Each new group gets its own style object, and Copy gives the copy a separate one as
			/// well.
			/// </summary>
			internal ClsHtsStyle sty = new ClsHtsStyle();
			// lists and counters
			internal int ListType, ListLevel, ListId, ListOrId, ListNumType, ListStart, ListCounter, ListGroupIndex;
			internal bool ListTextWritten, LiIsOpen, InOpenList;
			internal Color BulletColor = CLR_BLACK;
			internal int TotalCounters;
			/// <summary>
			/// Five parallel ten-slot arrays: counter, CtrVal, CtrSetVal, CtrGroup and CtrSetGroup.
			/// Copy clones all five.
			/// </summary>
			internal string[] counter = new string[10];
			internal int[] CtrVal = new int[10], CtrSetVal = new int[10], CtrGroup = new int[10], CtrSetGroup = new int[10];
			// tables and frames
			internal int FirstCell, LastCell, InsertBefCell, InsertBefFrame;
			internal bool InTHead, InTBody, InTFoot;
			internal ClsFrame FrameSet;

			internal ClsHtmlGroup Copy()
			{
				// MemberwiseClone copies every field, so value fields such as ParaFlags and the
				// colours are independent, but references such as html and FrameSet stay shared.
				// The lines below replace only the style and the counter arrays.
				var g = (ClsHtmlGroup)MemberwiseClone();
				g.sty = sty.Copy();
				// Without these clones, changing a counter in the copy would also change it in
				// this group.
				g.counter = (string[])counter.Clone(); g.CtrVal = (int[])CtrVal.Clone(); g.CtrSetVal = (int[])CtrSetVal.Clone();
				g.CtrGroup = (int[])CtrGroup.Clone(); g.CtrSetGroup = (int[])CtrSetGroup.Clone();
				return g;
			}
		}

		internal struct StrStackFont
		{
			public string FontFace;
			public int FontSize, style, GroupLevel;
			public float PointSize;
			public Color TextColor, TextBkColor;
		}

		// A style: a style sheet rule (selector, parent, class) or the properties of one element.
		internal class ClsHtsStyle
		{
			internal string selector = "", parent = "", EleClass = "", ClassAttribName = "", ClassAttribVal = "", Prop = "";
			internal int PropUsed, Prop2Used, EmUsed, Em2Used;
			internal string TypeFace = "";
			internal int TwipsSize, FontStyles, expand, valign, flow, display, position, FloatType;
			internal Color color = CLR_BLACK, BkColor = CLR_WHITE, BorderColor = CLR_BLACK;
			internal int LeftIndent, RightIndent, InitIndent, TextIndent, MarginLeft, SpaceBefore, SpaceAfter, ParaFlags, width, height, MinHeight;
			internal int PaddingLeft, PaddingRight, PaddingTop, PaddingBot, BorderWidth;
			internal int BrdrTopWidth, BrdrBotWidth, BrdrLeftWidth, BrdrRightWidth;
			internal Color BrdrTopColor = CLR_BLACK, BrdrBotColor = CLR_BLACK, BrdrLeftColor = CLR_BLACK, BrdrRightColor = CLR_BLACK;
			internal bool BorderCollapse;
			internal int BltChar = 1, ListType;
			internal string MarkerContent = "", ResetCounters = "", SetCounters = "", IncCounters = "";
			/// <summary>
			/// A shallow clone is a full copy here, because every field is a value type or an
			/// immutable string.
			/// </summary>
			internal ClsHtsStyle Copy() { return (ClsHtsStyle)MemberwiseClone(); }
		}

		// An open table of the reader.
		internal class ClsHtmlTable
		{
			/// <summary>
			/// ColSpan and RowSpan start at 1, meaning a single cell.
			/// </summary>
			internal int CellId, CurCol, ColSpan = 1, RowSpan = 1, RowCount, RowHeight, RowIndent, SaveBotMargin, StyId, TableAlign, TableWidth, TableBorderWidth;
			internal int TotalCols, TotalGrpCols, TblPictId, rules, tframe, height;
			internal bool InCell, InRow, NewRow, RowOpened, LayoutFixed, SaveCaption, rtl;
			internal Color TableBorderColor = CLR_BLACK;
			/// <summary>
			/// Three arrays of 1001 entries each, allocated with every table.
			/// </summary>
			internal int[] TblColSpan = new int[1001], TblRowSpan = new int[1001], TblRowSpanWidth = new int[1001];
			// cell formats: of the table, the row group, the row, the current cell; col for <col> entries
			internal StrHtmlCell tbl = new StrHtmlCell(), thead, tbody, tfoot, row, cell;
			/// <summary>
			/// Left null until column formats are assigned.
			/// </summary>
			internal StrHtmlCell[] col;
			/// <summary>
			/// The head and tail of a caption list linked through ClsCaption.pNext.
			/// </summary>
			internal ClsCaption pCapFirst, pCapLast;
			/// <summary>
			/// All five formats start as the same object as tbl, so a write through any one of them
			/// changes all six until that field is given a new StrHtmlCell.
			/// </summary>
			internal ClsHtmlTable() { thead = tbody = tfoot = row = cell = tbl; }
		}

		// The format of a table cell.
		internal class StrHtmlCell
		{
			internal int CellWidth, CellAlign, CellVertAlign, SpanHeight, TextAngle, CellMargin, cellpadding, cellspacing, OrigCellSpacing, PictId;
			internal int CellPaddingLeft, CellPaddingRight, CellPaddingTop, CellPaddingBot;
			internal int CellTopWidth, CellBotWidth, CellLeftWidth, CellRightWidth;
			internal Color CellTopColor = CLR_BLACK, CellBotColor = CLR_BLACK, CellLeftColor = CLR_BLACK, CellRightColor = CLR_BLACK, CellBackColor = CLR_WHITE;
			internal bool Border3D, NoWrap, WrapOnChar, IsHidden;
		}

		/// <summary>
		/// pNext starts null, which ends the list at the newest caption.
		/// </summary>
		internal class ClsCaption { internal string pText; internal int FontId, ParaId; internal ClsCaption pNext; }

		// The state of one HTML write.
		internal class ClsHtmlOut
		{
			internal int output, line, BufIndex, BufLen;
			internal StreamWriter oFile;
			internal char[] buf, text = new char[1000];
			/// <summary>
			/// Matches the 1000-character text buffer above, so the two must change together.
			/// </summary>
			internal int TextLen, MaxTextLen = 1000;
			internal char CurChar;
			internal int CharSetIdx = -1, CurFlow, PrevFlow, ParaFlow, IndentLevel, NegIndent, TableIndent;
			internal bool CheckFlush, ForceFontTag, HasDevWrapper, IgnoreText, InPreformat, IsMixPara, NoCrLfOnFlush, NoIndent, NoXlateSpace;
			internal bool ParaIsEmpty, WritingTableEnclosure, WritingTag, XlateAttribChar;
			internal int[] EleLevel = new int[20];
			internal int ListLevel;
			internal int[] ListLeftIndent = new int[10];
			internal bool[] ListLiUsesDiv = new bool[10], ListLiUsesFont = new bool[10];
			internal int TagCharStyles, TagFontId, TagParaStyles, TerFlags8;
			internal Color TagTextColor = CLR_BLACK, TagTextBkColor = CLR_WHITE;
			internal int[] ListType = new int[10], ListId = new int[10], ListNumType = new int[10];
			/// <summary>
			/// NewTables fills all 50 slots, so no entry is null.
			/// </summary>
			internal ClsHtmlOutTable[] table = NewTables();
			static ClsHtmlOutTable[] NewTables() { var t = new ClsHtmlOutTable[50]; for (int i = 0; i < t.Length; i++) t[i] = new ClsHtmlOutTable(); return t; }
		}

		// A table being written: its columns and the state of its open cell.
		internal class ClsHtmlOutTable
		{
			internal int ColCount, TableAlign, cellpadding, cellpaddingScr, cellspacing;
			/// <summary>
			/// Starts empty rather than null, so ColWidth.Length is 0 for a new table.
			/// </summary>
			internal int[] ColWidth = new int[0];
			internal bool InFirstRow, CellInPara, CellIsEmpty, LayoutFixed;
		}

		// A frame of a frame set; the top one (e.frame) lists the children.
		internal class ClsFrame
		{
			internal string name = "", src = "", target = "";
			internal int x, y, width, height, size, flags;
			internal bool IsFrameSet;
			internal ClsFrame parent;
			/// <summary>
			/// Null until child frames are assigned, and init sets it back to null.
			/// </summary>
			internal ClsFrame[] child;
			internal int TotalFrames, MaxFrames;
			internal Htn htn;
			/// <summary>
			/// Resets every field and returns this, so a new or reused frame can be reset and used
			/// in one expression. The parent and child links are dropped, not followed.
			/// </summary>
			internal ClsFrame init() { name = src = target = ""; x = y = width = height = size = flags = 0; IsFrameSet = false; parent = null; child = null; TotalFrames = MaxFrames = 0; htn = null; return this; }
		}
		internal class ClsForm
		{
			internal string name = "", action = "";
			internal int method, FieldCount;
			internal bool IsDefForm;
			/// <summary>
			/// Uses the same reset-and-return-this pattern as ClsFrame.init.
			/// </summary>
			internal ClsForm init() { name = action = ""; method = FieldCount = 0; IsDefForm = false; return this; }
		}

		// Field types (ClsField.type): the control's form control types, tc.FormCtl.
		internal enum FormTypes { FORM_TYPE_TEXT = 0, FORM_TYPE_RADIO = 1, FORM_TYPE_SUBMIT = 2, FORM_TYPE_RESET = 3, FORM_TYPE_TEXTAREA = 4, FORM_TYPE_CHECKBOX = 5, FORM_TYPE_HIDDEN = 6, FORM_TYPE_PASSWORD = 7, FORM_TYPE_IMAGE = 8, FORM_TYPE_SELECT = 9, FORM_TYPE_BUTTON = 75 }

		// A form field.
		internal class ClsField
		{
			/// <summary>
			/// iData starts at -1, while every other number field starts at 0.
			/// </summary>
			internal int type, FormId, FieldNo, CtlId, pict, size, cols, rows, MaxLength, MaxItems, iData = -1, x, y;
			internal string name = "", CtlName = "", OnClick = "", OnChange = "";
			internal string pData = "";
			internal bool multiple;
			internal ClsSelectItem[] pItem;
			internal System.Windows.Forms.Control ctl;
			/// <summary>
			/// Restores the same values as the field initialisers, including iData at -1, and drops
			/// the items and the control.
			/// </summary>
			internal ClsField init() { type = FormId = FieldNo = CtlId = pict = size = cols = rows = MaxLength = MaxItems = x = y = 0; iData = -1; name = CtlName = OnClick = OnChange = ""; pData = ""; multiple = false; pItem = null; ctl = null; return this; }
		}

		internal class ClsSelectItem
		{
			/// <summary>
			/// pValue starts null while pText starts empty, so an absent value stays distinct from
			/// an empty one.
			/// </summary>
			internal string pText = "", pValue;
			internal bool selected;
			/// <summary>
			/// Resets to the initial state and returns this, with pValue back to null.
			/// </summary>
			internal ClsSelectItem init() { pText = ""; pValue = null; selected = false; return this; }
		}

		// An <object> style tag kept while its contents are read.
		internal class ClsFileTag { internal string OrigTag = ""; internal int display; }

		// One tag of the pre-scan of the whole input.
		internal class ClsSeqFileTag
		{
			internal string OrigTag = "";
			internal bool TagBegin, TagEnd, IsFakeTag;
			internal int level, SiblingNum, SiblingCount, NumFakeTagsAhead;
			/// <summary>
			/// The copy is independent, because every field is a string or a value type.
			/// </summary>
			internal ClsSeqFileTag Copy() { return (ClsSeqFileTag)MemberwiseClone(); }
		}

		// A user or meta tag: its kind (type, 0 free), id, and data.
		internal class ClsTag { internal int type, id, int1, int2; internal string data1, data2; }

		// An entry of a dialog's list box: the text shown and the value it stands for.
		internal class ClsBox
		{
			internal string text; internal int val;
			internal ClsBox(string text, int val) { this.text = text; this.val = val; }
			/// <summary>
			/// Returns text, so a list box that shows items through ToString displays the text
			/// rather than the type name.
			/// </summary>
			public override string ToString() { return text; }
		}

		// Animation of a picture.
		internal class StrAnim { internal int count, delay, loop; internal Image[] frames; }
	}
}
