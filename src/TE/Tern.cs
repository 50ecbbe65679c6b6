using System;
using System.Drawing;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The word-processing control. This part holds the document model that the engine classes
	/// read through their e. reference, and creates one instance of each engine class.
	/// </summary>
	public partial class Tern : UserControl
	{
		// Text: one entry a line. A line ending in ParaChar ends its paragraph, CellChar a cell,
		// RowChar a table row; LineChar breaks a line inside a paragraph. cfmt holds the TerFont id
		// of each character. The values are the ones the HTML add-on reads and writes.
		internal StrLine[] text = new StrLine[0];
		internal int TotalLines;
		internal char ParaChar = (char)21, CellChar = (char)19, RowChar = (char)18, PageChar = (char)12, SectChar = (char)20, LineChar = (char)15, ColChar = (char)22;

		// Character formats (pictures too), paragraph formats, tabs, styles, lists.
		internal StrFont[] TerFont = new StrFont[0];
		internal int TotalFonts;
		internal StrPrtFont[] PrtFont = new StrPrtFont[0];
		internal StrPara[] PfmtId = new StrPara[0];
		internal int TotalPfmts;
		internal StrTab[] TerTab = new StrTab[0];
		internal int TotalTabs;
		internal StrStyleId[] StyleId = new StrStyleId[0];
		internal int TotalSID;
		internal StrList[] list = new StrList[0];
		internal int TotalLists;
		internal StrListOr[] ListOr = new StrListOr[0];
		internal int TotalListOr;
		internal StrCharTag[] CharTag = new StrCharTag[0];
		internal int TotalCharTags;

		// Tables: cells and rows; slot 0 is never used.
		internal StrCell[] cell = new StrCell[0];
		internal StrCellAux[] CellAux = new StrCellAux[0];
		internal int TotalCells;
		internal StrTableRow[] TableRow = new StrTableRow[0];
		internal StrTableAux[] TableAux = new StrTableAux[0];
		internal int TotalTableRows;

		// Frames and drawing objects, sections, pages.
		internal StrParaFrame[] ParaFrame = new StrParaFrame[0];
		internal int TotalParaFrames;
		internal StrFrame[] frame = new StrFrame[0];
		internal int TotalFrames;
		internal StrSect[] TerSect = new StrSect[0];
		internal StrSect1[] TerSect1 = new StrSect1[0];
		internal int TotalSects;
		internal StrPageInfo[] PageInfo = new StrPageInfo[0];
		internal int TotalPages, CurPage, RepageCol;

		// Editing and reading state.
		internal int CurLine, CurCol, CurFmtId, RtfCurRowId, RtfCurCellId, RtfLastCellX, RtfInitLevel, RtfInput;
		internal bool HtmlMode, InUndo, ReformatTable, InPrinting, InPrintPreview;
		internal uint TerFlags, TerFlags2, TerFlags3, TerFlags4, TerFlags5, TerFlags6, TerFlags7, TerFlags8, TerFlags11, TerOpFlags3;
		internal Color CurForeColor = Color.Black, CurBackColor = Color.White;
		internal int TerWinOrgX, TerWinOrgY, PrtLeftMargin, PrtTopMargin;
		internal Graphics TerGr;
		internal ClsTerArg TerArg = new ClsTerArg();

		// The selection: from (HilightBegRow, HilightBegCol) to before (HilightEndRow, HilightEndCol); HilightType 0 is none.
		internal int HilightType, HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol;
		internal int OutputFormat = 2, InputFormat = 2;	// the format the document was read in (1 text, 2 RTF, 4 HTML, 8 .docx): its own file is saved in it

		internal CDraw draw;
		internal CPage page;
		internal CRtfr rtfr;
		internal CXml xml;
		internal CRtfw rtfw;
		internal CXmlw xmlw;

		// The control's settings that the engine reads.
		internal class ClsTerArg
		{
			public bool PageMode, FittedView, PrintView, WordWrap = true, ReadOnly, ShowToolBar, ShowRuler, ShowVertRuler, ShowStatusBar, BorderMargin;
		}

		public Tern()
		{
			draw = new CDraw { e = this };
			page = new CPage { e = this };
			rtfr = new CRtfr { e = this };
			xml = new CXml { e = this };
			rtfw = new CRtfw { e = this };
			xmlw = new CXmlw { e = this };
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
			BackColor = Color.White;
			InitDocument();
		}

		internal bool TerCreateControl()
		{
			if (!IsHandleCreated) CreateControl();
			return true;
		}
	}
}
