/*
 * Declares the editor's shared colour values, flag helpers and the record classes its document
 * model is built from: lines, character formats (which double as pictures), paragraphs, tabs,
 * table cells and rows, frames, sections, pages, styles and lists. It also holds the state of an
 * RTF or XML read: one StrRtfGroup per open group and a ClsRtf for the whole read. Many records
 * carry an InUse flag, and several have Copy or init methods. The copies are MemberwiseClone, so
 * only the arrays and objects each Copy clones by hand are separate from the original.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace CalvoTia.TE
{
	/// <summary>
	/// Public constants, enums and structures of the editor, and the document model's record types.
	/// </summary>
	public partial class tc
	{
		public const int CLR_AUTO_VAL = 0x7F7F7F7F;
		public static readonly Color CLR_AUTO = Color.FromArgb(0x7F, 0x7F, 0x7F, 0x7E);
		public static readonly Color CLR_WHITE = Color.FromArgb(255, 255, 255, 255);
		public static readonly Color CLR_BLACK = Color.FromArgb(255, 0, 0, 0);
		/// <summary>
		/// Differs from CLR_WHITE only in alpha (254 against 255), so it draws as white but does
		/// not equal CLR_WHITE in a Color comparison.
		/// </summary>
		public static readonly Color CLR_WHITE_FORCE = Color.FromArgb(254, 255, 255, 255);
		public static bool DebugMode;

		/// <summary>
		/// Clears the mask's bits in place and returns the result; for example flags 0x7 with mask
		/// 0x2 becomes 0x5.
		/// </summary>
		public static uint ResetUintFlag(ref uint flags, uint mask) { flags &= ~mask; return flags; }
		/// <summary>
		/// The uint mask is inverted before the cast, so a high-bit mask such as 0x80000000 clears
		/// only the sign bit of the int.
		/// </summary>
		public static int ResetUintFlag(ref int flags, uint mask) { flags &= (int)~mask; return flags; }
		public static int ResetUintFlag(ref int flags, int mask) { flags &= ~mask; return flags; }

		public struct RECT { public int left, top, right, bottom; }
		public struct SIZE { public int cx, cy; }
		/// <summary>
		/// The matrix Win32.SetWorldTransform takes: eM11 to eM22 are the linear part and eDx, eDy
		/// the offset; a zero determinant makes that call fail.
		/// </summary>
		public struct XFORM { public float eM11, eM12, eM21, eM22, eDx, eDy; }

		// One line of text: its characters, their font ids, paragraph id, cell and frame ids.
		public class StrLine
		{
			/// <summary>
			/// Both arrays start empty rather than null, so code can take their Length before the
			/// line gets any text.
			/// </summary>
			public char[] txt = new char[0];
			public int[] cfmt = new int[0];
			public ushort[] tag;
			public int len, pfmt, cid, fid, page, flags, FirstLine;
			public int y, height, ascent, x, width, column;
		}

		// A character format: font face, size and style, colours; a picture is a font with PictType set.
		public class StrFont
		{
			public bool InUse;
			public string TypeFace = "";
			public int TwipsSize, style, TextAngle, expand, offset, CharSet, lang, FieldId, AuxId, CharStyle, ParaStyle, FieldCode;
			public Color TextColor = Color.Black, TextBkColor = Color.White, UlineColor = CLR_AUTO;
			public IntPtr hFont;
			public Font font;
			public int height, BaseHeight, ExtLead;
			// picture
			public int PictType, PictX, PictY, PictWidth, PictHeight, DispFrame, ImageMapId, ObjectType;
			public Image pict;
			public byte[] PictData;
			public string LinkFile, AltText;
			public int[] CharWidth;
			public int Aux1Id, flow, StoryId;       // caller's id, text direction, comment id
			public int FrameId, PictFlags, PictAlign, PictAux, WidthPct, HeightPct, CtlIndex;
			/// <summary>
			/// Shallow copy: hFont, font, pict, PictData and CharWidth are the same objects in the
			/// copy, so changing a copied array also changes the original's.
			/// </summary>
			public StrFont Copy() { return (StrFont)MemberwiseClone(); }
		}

		public class StrPrtFont { public IntPtr hFont; public Font font; public int height, BaseHeight; }

		// A paragraph format.
		public class StrPara
		{
			public bool InUse;
			public int LeftIndent, RightIndent, FirstIndent, SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing;
			public int flags, pflags, shading, TabId, StyId, BltId, flow, border, AuxId, OutlineLevel, ListLvl, ListOrId, ParaFrameId;
			public Color BkColor = CLR_WHITE, BorderColor = CLR_AUTO;
			public int Aux1Id, width, height, BorderSpace, BorderWidth, PadLeft, PadRight, PadTop, PadBot, DivId;
			public bool DivBox;
			/// <summary>
			/// Every field is a value type or a Color, so the clone is a complete, independent
			/// copy.
			/// </summary>
			public StrPara Copy() { return (StrPara)MemberwiseClone(); }
		}

		public class StrTab
		{
			public bool InUse;
			public int count;
			/// <summary>
			/// Each array is sized once from MAX_TABS when the tab set is created.
			/// </summary>
			public int[] pos = new int[MAX_TABS], type = new int[MAX_TABS], flags = new int[MAX_TABS];
			public char[] leader = new char[MAX_TABS];
			/// <summary>
			/// The four arrays are cloned so that editing a copied tab set leaves the original's
			/// stops untouched.
			/// </summary>
			public StrTab Copy() { var t = (StrTab)MemberwiseClone(); t.pos = (int[])pos.Clone(); t.type = (int[])type.Clone(); t.flags = (int[])flags.Clone(); t.leader = (char[])leader.Clone(); return t; }
		}
		public const int MAX_TABS = 20;

		public class StrCell
		{
			public bool InUse;
			/// <summary>
			/// ColSpan and RowSpan start at 1, a cell that covers only itself.
			/// </summary>
			public int row, x, width, FixWidth, margin, LeftPad, RightPad, TopPad, BotPad, border, shading, ColSpan = 1, RowSpan = 1, TextAngle;
			public int level, ParentCell, NextCell, PrevCell, FirstLine, LastLine, cid, AuxId;
			public uint flags;
			public int[] BorderWidth = new int[4];
			/// <summary>
			/// The array initializer runs for each new cell, so no two cells share a colour array.
			/// </summary>
			public Color[] BorderColor = { CLR_AUTO, CLR_AUTO, CLR_AUTO, CLR_AUTO };
			public Color BackColor = CLR_WHITE;
			public int PictId;      // background picture (font id)
		}
		public class StrCellAux
		{
			public int XWidth, clwWidth, clftsWidth, height, CurCellHeight, CurCellHeightPage, CurHeightPg, CurPgColHeight, CurPgHeight;
			public int FirstPage, FirstPageHt, LastPage, LastPageHt, LastSpannedCell, MinHeightWithBotPad, SpanningCell, y;
			public uint flags;
			public int NestedRowHeightNotYetAdded;
		}
		public class StrTableRow
		{
			public bool InUse;
			public int FirstCell, NextRow, PrevRow, indent, CellMargin, AddedIndent, LeftPad, RightPad, TopPad, BotPad, MinHeight, MinPictHeight, FixWidth, height, flow, border, y;
			public uint flags;
			public int CellSpacing, PictId;     // HTML cell spacing (twips), table background picture
			/// <summary>
			/// Sets the row links and the pads to -1 and returns the same object, so a new row can
			/// be made and reset in one expression.
			/// </summary>
			public StrTableRow init() { FirstCell = NextRow = PrevRow = -1; LeftPad = RightPad = TopPad = BotPad = -1; return this; }
		}
		public class StrTableAux
		{
			public uint flags;
			public int RowBand, BotRowHt, TopRowHt, ColNo, CurPgHeight, EndPageColHeight, EndPgHeight, FirstPage, FirstPageHt, MinEndY, PageNo;
			public int PageColHeight;
		}

		// A paragraph frame: a text box, a positioned picture or a drawing object.
		public class StrParaFrame
		{
			public bool InUse;
			public int x, y, width, height, flags, ShapeType, OrigShapeType, LineWdth, FillPattern, FillPict, pict, TextFontId, TextRotation, rotation, CellId;
			public int AdjVal1, AdjVal2, FillOpacity, LineOpacity, PointCount, ZOrder, DistFromText, LineType;
			public Color BackColor = CLR_WHITE, LineColor = Color.Black;
			public Point[] pPoint;
			public string text = "";
			public int ParentFrame, TopPad, BotPad, flags2, FillBk;
		}
		public class StrFrame
		{
			public int x, y, width, height, ParaFrameId, FirstLine, LastLine, flags, flags1, BoxFrame;
			public bool empty;
		}

		public class StrSect
		{
			public bool InUse;
			// margins and paper size in inches
			public double LeftMargin = 1.25, RightMargin = 1.25, TopMargin = 1, BotMargin = 1, HdrMargin = 0.5, FtrMargin = 0.5;
			public double PprWidth = 8.5, PprHeight = 11;
			public PaperKind PprKind = PaperKind.Letter;
			public int FirstPageNo = 1, columns = 1, ColumnSpace = 720, flags, orient;
			public bool IsPortrait = true;
			public int hdr, ftr, FirstLine, LastLine;
		}
		public class StrSect1 { public double PgWidth, PgHeight; public int HiddenX, HiddenY; }

		public class StrPageInfo
		{
			/// <summary>
			/// The table header's line range starts at -1 on both ends.
			/// </summary>
			public int FirstLine, LastLine, TopSect, DispNbr, flags, BodyHt, BodyTextHt, TblHdrHt, TblHdrFirstLine = -1, TblHdrLastLine = -1;
			public StrHdrFtr hdr, ftr;
		}
		/// <summary>
		/// A struct: assigning a page's hdr or ftr copies the three values, and changing the copy
		/// leaves the page unchanged.
		/// </summary>
		public struct StrHdrFtr { public int FirstLine, LastLine, height; }

		public class StrStyleId
		{
			public bool InUse;
			public string name = "", TypeFace = "", TypeFaceCs = "", TypeFaceDB = "", TypeFaceHi = "";
			public int type, next, basedon, CharMask, StyleMask, style, TwipsSize, expand, offset, CharScaleX = 100, lang;
			public Color TextColor = CLR_AUTO, TextBkColor = CLR_AUTO, UlineColor = CLR_AUTO, ParaBkColor = CLR_WHITE, ParaBorderColor = CLR_AUTO;
			public int ParaMask, ParaMask2, LeftIndentTwips, RightIndentTwips, FirstIndentTwips, SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing;
			public int ParaFlags, pflags, shading, ParaFlow, OutlineLevel, RtfLs, RtfSID, lvl, TabId, FrmFlags, FrmFlags2;
			public int x, y, width, height, DistFromTextLeft, DistFromTextRight, DistFromTextTop, DistFromTextBot, ZOrder;
		}

		public class StrCharTag { public int line, col, next, type; public string name = "", AuxText = ""; }

		public class StrListLevel
		{
			// text[0] holds the length of the number text; a character below 9 stands for that level's number
			public int start = 1, NumType, flags, FontId, CharAft, indent, FirstIndent;
			public int align;      // number alignment: 0 left, 1 centre, 2 right
			/// <summary>
			/// Fixed at 50 characters, with element 0 used as the length per the comment above.
			/// </summary>
			public char[] text = new char[50];
			/// <summary>
			/// Resets only start, text, NumType, flags and CharAft; FontId, indent, FirstIndent and
			/// align keep their values.
			/// </summary>
			public StrListLevel init() { start = 1; text = new char[50]; NumType = 0; flags = 0; CharAft = 0; return this; }
			/// <summary>
			/// The text array is cloned, so editing a copied level's number text leaves the source
			/// level unchanged.
			/// </summary>
			public StrListLevel Copy() { var l = (StrListLevel)MemberwiseClone(); l.text = (char[])text.Clone(); return l; }
		}
		/// <summary>
		/// Sets the length of every level array that NewLevels builds.
		/// </summary>
		public const int MAX_LIST_LEVELS = 9;
		public class StrList
		{
			public bool InUse;
			public int id, TmplId, flags, LevelCount;
			public string name = "", StyleName = "", ListStyleName = "";
			public StrListLevel[] level = NewLevels();
			/// <summary>
			/// Gives the list a fresh set of level objects instead of clearing the old ones, so any
			/// earlier Copy keeps its own levels.
			/// </summary>
			public StrList init() { InUse = false; id = TmplId = flags = 0; LevelCount = 0; name = StyleName = ListStyleName = ""; level = NewLevels(); return this; }
			public StrList Copy() { var l = (StrList)MemberwiseClone(); l.level = CopyLevels(level); return l; }
		}
		public class StrListOr
		{
			public bool InUse;
			public int ListIdx, RtfLs, LevelCount;
			public StrListLevel[] level = NewLevels();
			public StrListOr init() { InUse = false; ListIdx = RtfLs = LevelCount = 0; level = NewLevels(); return this; }
			public StrListOr Copy() { var l = (StrListOr)MemberwiseClone(); l.level = CopyLevels(level); return l; }
		}
		static StrListLevel[] NewLevels() { var a = new StrListLevel[MAX_LIST_LEVELS]; for (int i = 0; i < a.Length; i++) a[i] = new StrListLevel(); return a; }
		/// <summary>
		/// Keeps the source's length and copies each level deeply; a null slot stays null rather
		/// than failing.
		/// </summary>
		static StrListLevel[] CopyLevels(StrListLevel[] src) { var a = new StrListLevel[src.Length]; for (int i = 0; i < a.Length; i++) a[i] = src[i] == null ? null : src[i].Copy(); return a; }

		public struct StrXmlRels { public string ResId, target, StoreItemId; public bool external, CustomXML; }
		public class StrThemeFont { public string TypeFace = "", TypeFaceCS = "", TypeFaceEA = ""; }
		public class StrTblLevel { public int CurRowId, CurCellId, RowCellId, LastCellX, PrevCellX, OrigPrevCellX; }
		public class StrParaFrameInfo { public int x, y, width, height, DistFromTextLeft, DistFromTextRight, DistFromTextTop, DistFromTextBot, ZOrder; public StrParaFrameInfo Copy() { return (StrParaFrameInfo)MemberwiseClone(); } }

		// The state of one RTF (or XML) group: the formats in force inside braces.
		public class StrRtfGroup
		{
			public int gflags, gflags2, IgnoreCount, UcIgnoreCount = 1, level, InTableLevel;
			public bool InTable;
			// character
			public string TypeFace = "", TypeFaceCs = "", TypeFaceDB = "", TypeFaceHi = "";
			public int FontNo = -1, PointSize2 = 24, style, StyleMask, CharMask, CharSet, CharSetDB, CharSetHi, CharType, expand, offset, CharScaleX = 100, lang;
			public Color TextColor = CLR_AUTO, TextBkColor = CLR_AUTO, UlineColor = CLR_AUTO;
			public int CharStyle, FieldId;
			// paragraph
			public int LeftIndent, RightIndent, FirstIndent, SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing, ParShading, flow, OutlineLevel, RtfLs, ListLvl, RtfSID_cur;
			public int flags, pflags, ParaMask, ParaMask2, FrmFlags, FrmFlags2, XmgFlags, XmgFlags3, ParaStyle;
			public Color ParaBkColor = CLR_WHITE, ParaBorderColor = CLR_AUTO;
			public StrTab tab = new StrTab();
			public StrParaFrameInfo ParaFrameInfo = new StrParaFrameInfo();
			/// <summary>
			/// Starts as an empty array, not null.
			/// </summary>
			public int[] RtfSID = new int[0];
			public int MaxRtfSID;
			// table
			public int[] BorderWidth = new int[21];
			/// <summary>
			/// Filled with CLR_AUTO by NewColors; a plain new Color[] would hold Color.Empty
			/// instead.
			/// </summary>
			public Color[] BorderColor = NewColors(21);
			public int CellBorderType, CellColSpan = 1, CellMargin, CellShading, TextAngle, CellLevel, ParentCell, RowBand, RowColStyle = -1;
			/// <summary>
			/// The four cell pads start at -1, apart from the zero defaults around them.
			/// </summary>
			public int ClLeftPad = -1, ClTopPad = -1, ClRightPad = -1, ClBotPad = -1, ClPadFlags, clftsWidth, clwWidth, TblInd, TblIndType, RowSpaceBef, RowSpaceBefType;
			public uint CellFlags;
			public Color CellPatBC = CLR_WHITE, CellPatFC = Color.Black;
			// reader state: destination, field, colour table entry, stylesheet entry, picture, tabs, borders
			public int dest, StyleNo, PictType, picw, pich, picwgoal, pichgoal, picscalex = 100, picscaley = 100, TabType, BorderSide, TableDepth = 1, ColorR, ColorG, ColorB;
			public bool DestOwner, FieldResult, StyleIsChar, ColorSet, keepn, ListText;
			public int ListPart;          // 1 list, 2 list level, 3 list override
			public string FieldCode = "";
			public char TabLeader;
			public System.Text.StringBuilder SavedText;
			/// <summary>
			/// Deep-copies tab, BorderWidth, BorderColor and ParaFrameInfo so that a nested group's
			/// changes leave the outer group's state intact; RtfSID and SavedText stay shared with
			/// the copy.
			/// </summary>
			public StrRtfGroup Copy()
			{
				var g = (StrRtfGroup)MemberwiseClone();
				g.tab = tab.Copy(); g.BorderWidth = (int[])BorderWidth.Clone(); g.BorderColor = (Color[])BorderColor.Clone();
				g.ParaFrameInfo = ParaFrameInfo.Copy();
				return g;
			}
		}
		/// <summary>
		/// Builds an array of n entries, each set to CLR_AUTO.
		/// </summary>
		static Color[] NewColors(int n) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = CLR_AUTO; return a; }

		// The state of one RTF or XML read.
		public class ClsRtf
		{
			public const uint RTF_CANCELED = 1, RTF_ABORT = 2, RTF_PARAINCELL = 4;
			/// <summary>
			/// This set reuses the values 1, 2 and 4 of the line above, so a bit's meaning depends
			/// on which flag field it is tested in.
			/// </summary>
			public const uint RTF_DELETE_TABLE_ROW = 1, RTF_IN_Field = 2, RTF_UPDATE_PASTE = 4;
			public uint flags, flags1;
			public StrRtfGroup[] group;
			public int GroupLevel, IntParam, CurTblLevel, InitialCell, InitTblCol, OpenRowId, OpenCellId, OpenLastCellX, PrevCellX, OrigPrevCellX;
			public bool EmbedTable, InXml, PastingColumn, SkipSpaces, SomeTextRead, SuspendReading, TableInFrame, TableRead, OutBufHasUnicode, ListRead, HasParam;
			public string OutBuf = "";
			public int OutBufLen;
			public StrTblLevel[] TblLevel;
			// input
			public int InputType, XmFile;
			public string XmlInFile;
			public byte[] XmlBuf;
			/// <summary>
			/// The input text and the index reached in it.
			/// </summary>
			public string text; public int pos;
			public string word; public int ParamLen;
			// xml
			public int CurListLevel, MaxXmlRels, TotalXmlRels;
			public StrList RtfList = new StrList();
			public StrListOr RtfListOr = new StrListOr();
			public StrListLevel pListLevel = new StrListLevel();
			public StrThemeFont MajorFont = new StrThemeFont(), MinorFont = new StrThemeFont();
			public StrXmlRels[] rels;
			/// <summary>
			/// Only group[0] is created; the other slots stay null until they are assigned, and
			/// groups must be at least 1 or the first assignment fails.
			/// </summary>
			public ClsRtf(int groups, int levels)
			{
				group = new StrRtfGroup[groups]; group[0] = new StrRtfGroup();
				// Unlike the groups, every table level entry is created at once.
				TblLevel = new StrTblLevel[levels]; for (int i = 0; i < levels; i++) TblLevel[i] = new StrTblLevel();
			}
		}

		public class StrHyperlink { public string code = "", text = ""; public bool used; }

		public struct StrPrint
		{
			public int InputType, StartPos, NextPos;
			public string file, MergeFields, MergeData;
			public bool IsPrinter, FullPage, OnePage, PrintHiddenText, PrintMarginArea;
			public Graphics gr;
			public Rectangle rect;
			public System.Windows.Forms.IWin32Window parent;
		}
	}
}
