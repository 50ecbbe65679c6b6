using System;
using System.Drawing;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// The HTML add-on bound to one editor control: it reads HTML into the control and writes the
	/// control's text as HTML. It holds the state its reader (CIn), writer (COut), editing API
	/// (CEdit) and helpers (CMisc) share, and hands on their public Hts... methods.
	/// </summary>
	public partial class Htn
	{
		internal Tern tern;
		internal CIn cin;
		internal COut cout;
		internal CEdit edit;
		internal CMisc misc;

		// Frames: the window path used by scripts, the class suffix, the frame set of this window
		// and the windows around it.
		internal string WinPath = "", ClassSuffix = "", FrameName = "", TargetFrame = "", DefTarget = "";
		internal int ScriptObject, ScriptLang, FrameNo;
		internal Htn TopHtn, FrmParentHtn, ActiveHtn, LinkSource;
		internal bool IgnoreActiveWnd;
		internal hc.ClsFrame frame = new hc.ClsFrame().init();

		// The document.
		// DefBasePictFile "HTS_": pictures a write saves go beside the HTML file (its name and "_")
		internal string FileName = "", DocTitle = "", LinkBase = "", DefBasePictFile = "HTS_", BkndPictFile = "", DownloadDir = "", ProjectDir = "", RelativeFolder = "", SrcTagDir = "";
		internal bool IsHtmlFile, InViewMode, InRtfToHtml, InDrawEval;
		internal int HtsFlags, HtsFlags2, HtsFlags3, HtsOpFlags, UsfList, LastError, PictCount, InitAlign;
		internal char ParaChar = (char)21;
		internal int LinkStyle = 1;
		internal Color LinkColor = hc.CLR_BLACK;
		internal Color CurTextColor = hc.CLR_BLACK, CurWinBkColor = hc.CLR_WHITE, NewWinBkColor = hc.CLR_WHITE, TextDefBkColor = hc.CLR_WHITE;
		internal bool BkColorSet, TextColorSet;
		internal int BaseFontSize = 3, ParaSpaceBefore = 120, ParaSpaceAfter = 120;

		// Character sets of the document.
		internal string DocHtmlCharSet = "";
		internal int DocWinCharSet;
		internal bool IsAsianSys, UseCharMap, UseCharMapU;
		internal char[] DocCharMap, DocCharMapU;
		internal uint SurrogateChar;
		internal string[] LangId;
		internal int[] LangCode;
		internal int TotalLangCodes;

		// The reader: its state, groups, style sheet, fonts.
		internal hc.ClsHtml HtmlPtr;
		internal ClsSaveHtml SaveHtml = new ClsSaveHtml();
		internal int MaxHtmlGroups = 100;
		internal string pStyleBuf, ListStyleIds = "", TempString = "", TempString1 = "", ScriptBuf = "";
		internal hc.ClsHtsStyle[] HtsStyle = new hc.ClsHtsStyle[0];
		internal int TotalStyles;
		internal StrHtsFont[] HtsFont = NewFonts();

		// Forms and fields.
		internal hc.ClsForm[] form = new hc.ClsForm[0];
		internal int TotalForms, MaxForms;
		internal hc.ClsField[] InField = new hc.ClsField[0];
		internal int TotalFields, MaxFields, NextFieldId = 1, SentField = -1;
		internal System.Collections.Generic.List<int> ScriptForms = new System.Collections.Generic.List<int>();

		// User and meta tags.
		internal hc.ClsTag[] TagTbl;
		internal int TotalTags, MaxTags;

		// The writer's state.
		internal bool DivForPara, FontTagOpen, SpanTagOpen, ParaOpened;
		internal int FlowSpanType, StyleTagOpen;
		internal bool[] CellOpen = new bool[50], RowOpen = new bool[50], OpenCellIsHdr = new bool[50], THeadOpen = new bool[50], LiOpen = new bool[10];

		// Screen metrics and the values the dialogs hand back.
		internal int ScrResX = 96, ScrResY = 96, SysCharWidth = 8, SysCharHeight = 16;
		internal string DlgString1 = "", DlgString2 = "", DlgString3 = "", DlgString4 = "", DlgString5 = "";
		internal int DlgInt1, DlgInt2, DlgInt3, DlgInt4, DlgResult;
		internal Color DlgColor1 = hc.CLR_BLACK;
		internal bool DlgCancel;

		// The state a fake tag replaces, put back once the fake tag is processed.
		internal class ClsSaveHtml
		{
			internal string CurWord = "", OrigCurWord = "", CtrlArgs = "";
			internal int display, GroupLevel;
			internal bool GroupBegin, GroupEnd, IsControlWord;
		}

		// The base font of each kind of text: 0 normal, 1..7 headings, 8 address, 9 blockquote,
		// 10 and 11 definition terms and data, 12 preformatted, 13 code, 14 var, 15 kbd, 16 samp,
		// 17 small, 18 hv, 19 tt. style: 1 underline, 2 bold, 4 italic.
		internal class StrHtsFont
		{
			internal bool InUse;
			internal string typeface = "Times New Roman";
			internal float PointSize = 12;
			internal int style, FontId;
			internal Color TextColor = hc.CLR_BLACK, TextBkColor = hc.CLR_WHITE;
		}

		static StrHtsFont[] NewFonts()
		{
			var f = new StrHtsFont[20];
			for (int i = 0; i < f.Length; i++) f[i] = new StrHtsFont();
			float[] hdr = { 24, 18, 14, 12, 10, 8, 8 };
			for (int i = 1; i <= 7; i++) { f[i].PointSize = hdr[i - 1]; f[i].style = 2; }
			f[8].style = 4; f[14].style = 4; f[10].style = 2; f[17].PointSize = 10;
			foreach (int i in new[] { 12, 13, 15, 16, 19 }) { f[i].typeface = "Courier New"; f[i].PointSize = 10; }
			f[18].typeface = "Arial";
			return f;
		}

		/// <summary>
		/// Binds a new add-on to the control tern. name is the window's path for scripts, WinPath
		/// the path of the window that holds it, suffix the class suffix of its controls.
		/// </summary>
		public Htn(Tern tern, string name, string WinPath, string suffix, int ScriptObject)
		{
			this.tern = tern;
			this.WinPath = name ?? "";
			ClassSuffix = suffix ?? "";
			this.ScriptObject = ScriptObject;
			TopHtn = FrmParentHtn = ActiveHtn = this;
			cin = new CIn(this);
			cout = new COut(this);
			edit = new CEdit(this);
			misc = new CMisc(this);
			misc.SetLangCodes();
			cin.ExpandForms();
			// Link clicks of the control, and its size for the frames of a frame set.
			tern.Hypertext += OnHypertext;
			tern.Resize += edit.EvResize;
			edit.EvResize(tern, EventArgs.Empty);
			IsAsianSys = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage >= 932 && System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage <= 950;
			if (tern.IsHandleCreated) using (Graphics g = tern.CreateGraphics()) { ScrResX = (int)g.DpiX; ScrResY = (int)g.DpiY; }
			// The default font's average character width: the width of the letters a-z and A-Z over their count, rounded.
			const string letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			SysCharWidth = (System.Windows.Forms.TextRenderer.MeasureText(letters, System.Windows.Forms.Control.DefaultFont).Width + letters.Length / 2) / letters.Length;
			SysCharHeight = System.Windows.Forms.Control.DefaultFont.Height;
		}

		public Htn(Tern tern) : this(tern, "window", "", "", 0) { }

		/// <summary>
		/// The licence key: none is accepted, so the add-on stays in its evaluation mode.
		/// </summary>
		public static bool HtsSetLicenseKey(string key)
		{
			lock (hc.CommonLock) hc.eval = true;
			return false;
		}

		// The window at the top of this window's frame sets.
		internal Htn HtsGetTopWin()
		{
			Htn h = this;
			while (h.FrmParentHtn != null && h.FrmParentHtn != h) h = h.FrmParentHtn;
			return h;
		}

		/// <summary>
		/// Empties the control and the add-on's document state.
		/// </summary>
		public bool HtsClearWindow()
		{
			DisposeFrames(frame);
			frame.init();
			ActiveHtn = this;
			ResetDocument();
			tern.InitDocument();
			tern.DocumentChanged();
			edit.EvResize(tern, EventArgs.Empty);
			return true;
		}

		// Closes the frame windows of a frame set and of the frame sets inside it.
		static void DisposeFrames(hc.ClsFrame set)
		{
			for (int i = 0; i < set.TotalFrames; i++)
			{
				hc.ClsFrame child = set.child[i];
				if (child == null) continue;
				if (child.IsFrameSet) DisposeFrames(child);
				else if (child.htn != null) { DisposeFrames(child.htn.frame); child.htn.tern.Dispose(); child.htn = null; }
			}
		}

		// A click on a link of this window's control: this window becomes the active one of its
		// frame set and the place relative links start from, then the link is followed.
		void OnHypertext(object sender, ref tc.StrHyperlink link)
		{
			Htn top = HtsGetTopWin();
			top.LinkSource = this;
			if (top != this) misc.HtsSetActiveWnd(this);
			edit.EvHypertext(sender, ref link);
		}

		// The per-document state: styles, forms, fields, tags, title and targets.
		internal void ResetDocument()
		{
			HtsStyle = new hc.ClsHtsStyle[0]; TotalStyles = 0; pStyleBuf = null;
			// The form table has its first 100 forms ready: HtsEditFormId adds forms into it.
			form = new hc.ClsForm[0]; TotalForms = MaxForms = 0; cin.ExpandForms();
			InField = new hc.ClsField[0]; TotalFields = MaxFields = 0; NextFieldId = 1; SentField = -1;
			misc.ResetTags();
			DocTitle = LinkBase = BkndPictFile = TargetFrame = ""; ListStyleIds = ""; ScriptBuf = ""; ScriptForms.Clear();
			DocHtmlCharSet = ""; DocWinCharSet = 0; UseCharMap = UseCharMapU = false;
			FrameNo = 0; PictCount = 0; UsfList = 0; IsHtmlFile = false;
			for (int i = 0; i < HtsFont.Length; i++) HtsFont[i].InUse = false;
		}

		// Starts a conversion run: a fresh document state.
		internal bool HtsInit(bool NewWindow, string ClassSuffix, string WinPath, object ScriptObject, int flags)
		{
			if (NewWindow) { this.ClassSuffix = ClassSuffix ?? ""; this.WinPath = WinPath ?? ""; }
			ResetDocument();
			HtsFlags |= flags;
			return true;
		}

		public bool HtsRtfToHtml(string BasePictFile) { return edit.HtsRtfToHtml(BasePictFile); }
		public bool HtsRtfToHtmlEx(string BasePictFile, int flags) { return edit.HtsRtfToHtmlEx(BasePictFile, flags); }
		public bool HtsReformat() { return edit.HtsReformat(); }
		public bool HtsPositionName(string name) { return edit.HtsPositionName(name); }
		public static bool HtsSetFontSizeTbl(int size1, int size2, int size3, int size4, int size5, int size6, int size7) { return CEdit.HtsSetFontSizeTbl(size1, size2, size3, size4, size5, size6, size7); }
		public bool HtsSetFontSize(int size, bool relative, bool repaint) { return edit.HtsSetFontSize(size, relative, repaint); }
		public int HtsGetFontSize(out bool relative) { return edit.HtsGetFontSize(out relative); }
		public bool HtsSetNewTextColor(Color color) { return edit.HtsSetNewTextColor(color); }
		public bool HtsSetNewBkColor(Color color, bool set) { return edit.HtsSetNewBkColor(color, set); }
		public bool HtsSetPictFileBase(string name) { return edit.HtsSetPictFileBase(name); }
		public bool HtsSetBkPict(string PictFile) { return edit.HtsSetBkPict(PictFile); }
		public int HtsInsertPicture(string file, int align, bool IsMap, bool IsInput, bool repaint) { return edit.HtsInsertPicture(file, align, IsMap, IsInput, repaint); }
		public bool HtsInsertRule(bool repaint) { return edit.HtsInsertRule(repaint); }
		public bool HtsEditRule(int width, int thickness, int align, bool repaint) { return edit.HtsEditRule(width, thickness, align, repaint); }
		public bool HtsInsertLink(string LinkText, string LinkPict, string LinkHref, string LinkName, bool IsMap, bool repaint) { return edit.HtsInsertLink(LinkText, LinkPict, LinkHref, LinkName, IsMap, repaint); }
		public bool HtsUpdateLink(string LinkHref, string LinkName, bool repaint) { return edit.HtsUpdateLink(LinkHref, LinkName, repaint); }
		public bool HtsUpdateLinkEx(string LinkHref, string LinkName, string LinkTarget, bool repaint) { return edit.HtsUpdateLinkEx(LinkHref, LinkName, LinkTarget, repaint); }
		public bool HtsGetLinkData(out string LinkHref, out string LinkName) { return edit.HtsGetLinkData(out LinkHref, out LinkName); }
		public bool HtsGetLinkDataEx(out string LinkHref, out string LinkName, out string LinkTarget) { return edit.HtsGetLinkDataEx(out LinkHref, out LinkName, out LinkTarget); }
		public bool HtsParaNormal(bool repaint) { return edit.HtsParaNormal(repaint); }
		public bool HtsSetParaSpace(bool space, bool repaint) { return edit.HtsSetParaSpace(space, repaint); }
		public bool HtsSetMiscParaType(int type, bool repaint) { return edit.HtsSetMiscParaType(type, repaint); }
		public bool HtsSetList(int ListType, int ListLevel, int DtDd, bool repaint) { return edit.HtsSetList(ListType, ListLevel, DtDd, repaint); }
		public bool HtsSetListEx(int ListType, int ListLevel, int DtDd, int nbr, bool repaint) { return edit.HtsSetListEx(ListType, ListLevel, DtDd, nbr, repaint); }
		public bool HtsSetHeader(int HdrLevel, bool repaint) { return edit.HtsSetHeader(HdrLevel, repaint); }
		public bool HtsGetParaAttrib(out int HdrLevel, out int ListType, out int ListLevel, out int ParaAuxId, out int MiscType) { return edit.HtsGetParaAttrib(out HdrLevel, out ListType, out ListLevel, out ParaAuxId, out MiscType); }
		public bool HtsSetForm(bool IsForm, bool repaint) { return edit.HtsSetForm(IsForm, repaint); }
		public int HtsInsertSelectField(string name, bool MultSelect, int NumLines, bool repaint) { return edit.HtsInsertSelectField(name, MultSelect, NumLines, repaint); }
		public int HtsInsertButtonField(string name, int type, bool IsChecked, string value, bool repaint) { return edit.HtsInsertButtonField(name, type, IsChecked, value, repaint); }
		public int HtsInsertTextField(string name, int type, int NumCols, int MaxCols, int NumRows, string InitText, bool repaint) { return edit.HtsInsertTextField(name, type, NumCols, MaxCols, NumRows, InitText, repaint); }
		public bool HtsSetFormId(int FormId) { return edit.HtsSetFormId(FormId); }
		public int HtsEditFormId(bool NewForm, int id, int method, string action, bool ShowDialog) { return edit.HtsEditFormId(NewForm, id, method, action, ShowDialog); }
		public bool HtsAddSelectionItem(int CtlId, string text, string value, bool selected, bool insert) { return edit.HtsAddSelectionItem(CtlId, text, value, selected, insert); }
		public bool HtsDelSelectionItem(int CtlId) { return edit.HtsDelSelectionItem(CtlId); }
		public int HtsGetFormInfo(int FormNo, out string action, out string method) { return edit.HtsGetFormInfo(FormNo, out action, out method); }
		public int HtsGetFieldData(int FormNo, int FieldNo, out string name, out int IntData, out string TextData) { return edit.HtsGetFieldData(FormNo, FieldNo, out name, out IntData, out TextData); }
		public bool HtsSetTableWidth(int width, bool repaint) { return edit.HtsSetTableWidth(width, repaint); }
		public bool HtsSetPicture(int pict, int PictType, string PictFile) { return cin.HtsSetPicture(pict, PictType, PictFile); }
		public bool HtsReadFromTer(bool FromFile, String InFile, String data, String key) { return cin.HtsReadFromTer(FromFile, InFile, data, key); }
		public bool HtsNewFile() { return cin.HtsNewFile(); }
		public bool HtsOpenFile() { return cin.HtsOpenFile(); }
		public static bool HtsSetBkColor(Color color) { return CMisc.HtsSetBkColor(color); }
		public static bool HtsSetInNetCore(bool InCore) { return CMisc.HtsSetInNetCore(InCore); }
		public string HtsGetFileName() { return misc.HtsGetFileName(); }
		public int HtsSetFlags(bool set, int flags) { return misc.HtsSetFlags(set, flags); }
		public int HtsSetFlags2(bool set, int flags) { return misc.HtsSetFlags2(set, flags); }
		public int HtsSetFlags3(bool set, int flags) { return misc.HtsSetFlags3(set, flags); }
		public bool HtsSetFontDlg(int font) { return misc.HtsSetFontDlg(font); }
		public bool HtsSetFont(int font, string typeface, float PointSize, int style, Color TextColor, Color TextBkColor, bool repaint) { return misc.HtsSetFont(font, typeface, PointSize, style, TextColor, TextBkColor, repaint); }
		public bool HtsSetLinkInfo(int style, Color TextColor) { return misc.HtsSetLinkInfo(style, TextColor); }
		public bool HtsSetLinkInfoDlg() { return misc.HtsSetLinkInfoDlg(); }
		public bool HtsInternetGet(string url, string OutFile, bool GetFromCache) { return misc.HtsInternetGet(url, OutFile, GetFromCache); }
		public bool HtsSetDownloadDir(string path) { return misc.HtsSetDownloadDir(path); }
		public bool HtsIsHttpFile(string path) { return misc.HtsIsHttpFile(path); }
		public bool HtsIsLocalFile(string path) { return misc.HtsIsLocalFile(path); }
		public int HtsGetUsfList() { return misc.HtsGetUsfList(); }
		public bool HtsSetDocTitle(string title) { return misc.HtsSetDocTitle(title); }
		public bool HtsSetTarget(string target) { return misc.HtsSetTarget(target); }
		public bool HtsGetTarget(out string target) { return misc.HtsGetTarget(out target); }
		public bool HtsSetFrameName(string name) { return misc.HtsSetFrameName(name); }
		public bool HtsSetDefaultTarget(string target) { return misc.HtsSetDefaultTarget(target); }
		public bool HtsGetCurPath(out string path) { return misc.HtsGetCurPath(out path); }
		public bool HtsGetFrameName(out string name) { return misc.HtsGetFrameName(out name); }
		public bool HtsSetActiveWnd(Htn NewHtn) { return misc.HtsSetActiveWnd(NewHtn); }
		public Htn HtsGetActiveWnd() { return misc.HtsGetActiveWnd(); }
		public Htn HtsGetActiveWnd2(string name) { return misc.HtsGetActiveWnd2(name); }
		public bool HtsInViewMode() { return misc.HtsInViewMode(); }
		public bool HtsModified() { return misc.HtsModified(); }
		public bool HtsSetReadOnly(bool ReadOnly) { return misc.HtsSetReadOnly(ReadOnly); }
		internal bool FrameSetReadOnly(hc.ClsFrame FrameSet, bool ReadOnly) { return misc.FrameSetReadOnly(FrameSet, ReadOnly); }
		public bool HtsSetUserTag(int id, string str) { return misc.HtsSetUserTag(id, str); }
		public bool HtsGetUserTag(int id, out string str) { return misc.HtsGetUserTag(id, out str); }
		public int HtsGetTagData(int type, int id, int start, out int int1, out int int2, out string str1, out string str2) { return misc.HtsGetTagData(type, id, start, out int1, out int2, out str1, out str2); }
		public bool HtsWrite(int output, string OutFile, out string HtmlText, bool WriteSelection) { return cout.HtsWrite(output, OutFile, out HtmlText, WriteSelection); }
		public bool HtsClose(int output, string OutFile, out string HtmlText) { return cout.HtsClose(output, OutFile, out HtmlText); }
		public bool HtsSave(int output, string OutFile, out string HtmlText) { return cout.HtsSave(output, OutFile, out HtmlText); }
		public bool HtsSaveFromTer(bool ToFile, string OutFile, out string buf, string key) { return cout.HtsSaveFromTer(ToFile, OutFile, out buf, key); }
	}
}
