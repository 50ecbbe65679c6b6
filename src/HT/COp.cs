/*
 * Gives the add-on's reader, writer, editing and misc classes a common base with the add-on
 * instance, its editor control, shared constants, colour and unit conversions and one-line
 * forwarders. A derived class calls a helper such as SizeToPointSize or PrintError unqualified,
 * and the forwarder passes it to the matching object reached through e (cin, cout, edit or misc),
 * or to e itself for HtsInit and HtsRead. The forwarders read those members only when called, so
 * they must be set on the Htn before any helper is used. The editor control is read from the Htn
 * once, in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// Base of the add-on's classes (CIn, COut, CEdit, CMisc): the add-on instance (e), its editor
	/// control (tern), the constants and the helpers they call unqualified.
	/// </summary>
	internal partial class COp : hc
	{
		/// <summary>
		/// The add-on instance whose state the helpers read and change; every forwarder below goes
		/// through it.
		/// </summary>
		internal Htn e;
		/// <summary>
		/// Copied from htn.tern when this object is built; a control assigned to the Htn later is
		/// not seen here.
		/// </summary>
		internal Tern tern;

		internal COp(Htn htn)
		{
			e = htn;
			tern = htn.tern;
		}

		/// <summary>
		/// Inside COp and its derived classes the name Win32 resolves to this nested class, which
		/// MessageBeep calls.
		/// </summary>
		internal class Win32 : CalvoTia.Win32 { }

		// Controls placed inside other controls (frame children inside their parent).
		internal static class dif
		{
			internal static bool SetParent(Control child, Control parent)
			{
				// A null child changes nothing and reports false; a null parent detaches the child
				// from its current parent.
				if (child == null) return false;
				child.Parent = parent;
				return true;
			}
		}

		// Reader flags (ClsHtml.flags): inside <script>, inside <style>.
		internal const int HTML_SCRIPT = 4, HTML_STYLE = 8;
		// Add-on flags (Htn.HtsFlags, HtsFlags2, HtsFlags3).
		internal const int F_STRIP_WHITE_SPACE = 0x1000000, HtsFlags_HTML_DONT_EMIT_STYLE = 0x10000000, F2_REPORT_BROWSER = 0x100000, HTF3_BYPASS_UTF8 = 0x100;
		// Characters: the break marker a line end stands for inside a word (resolved to a space),
		// the no-break space, quotes and the unicode punctuation mapped to the document's own.
		internal const char US = (char)21, NSP = (char)160, NBSP = (char)160, UC_CR = '\r', UC_LF = '\n', DBL_QUOTE = '"', Sgl_Quote = '\'';
		/// <summary>
		/// Several names share one value: Uhq and Lhq are both U+2018, Urhq and Rhq U+2019, Ulhq
		/// and Lhq2 U+201C, and Ulrhq and Rhq2 U+201D.
		/// </summary>
		internal const char Asc = '\u2010', HY = '-', Uhq = '\u2018', Lhq = '\u2018', Urhq = '\u2019', Rhq = '\u2019', Ulhq = '\u201C', Lhq2 = '\u201C', Ulrhq = '\u201D', Rhq2 = '\u201D';
		/// <summary>
		/// TwipsPerPoint is the factor PointsToTwips and TwipsToPoints use.
		/// </summary>
		internal const int ISC_BIG5 = 136, FW_REGULAR = 400, TwipsPerPoint = 20;
		internal const int FIRST_FIELD_ID = 2000, FORM_SHADING = 1000, HUE_CIRCLE = 360, QUOTE_INDENT = 520, NOT_AVAIL = -1, MAX_TAG_LEVELS = 2000;
		internal const int HT_TEXTAREA = (int)FormTypes.FORM_TYPE_TEXTAREA;
		internal const int HTS_LINK = 1, HTS_LINK_INFO = 2;
		internal const string NAME_PREFIX = "NAME=";
		// Rule alignment (high word of a rule's ParaAux1Id).
		internal const int CENTER = 1, RIGHT = 2, LEFT = 1024;
		// Editor constants the add-on passes to the control: frame parameters, drawing object
		// flags and paragraph flags.
		internal const int FP_WIDTH = (int)tc.Frame.Width, FP_HPOS = (int)tc.Frame.XPos, FP_MARGIN = (int)tc.Frame.Margin, FP_BORDERCOLOR = (int)tc.Frame.LineColor;
		/// <summary>
		/// The ruler flag is the editor's own frame flag value, so a value the add-on sets is one
		/// the editor can read.
		/// </summary>
		internal const int DOB_ALIGN_CENTER = 0x8, DOB_ALIGN_RIGHT = 0x4, DOB_HTMLRULER = tc.PFRAME_HTML_RULER;
		internal const int PF_BULLET = tc.PARA_BULLET, PF_NOSHADING = 0x800000;

		// Frame set flags (ClsFrame.flags).
		internal static class FrameFlags
		{
			/// <summary>
			/// Single bits, so one flags value can combine them: a vertical set sized by percent is
			/// VERT | COLBYPERCENT = 6.
			/// </summary>
			internal const int HORZ = 1, VERT = 2, COLBYPERCENT = 4, COLBYREL = 8, NoResize = 16, FrameBorder = 32;
		}

		/// <summary>
		/// Unpacks a COLORREF with red in the low byte, then green, then blue; alpha is forced to
		/// 255 and bits above 23 are ignored. For example, 0x0000FF gives pure red. ToColorRef
		/// packs it back and drops alpha.
		/// </summary>
		internal static Color ToColor(int colorref) { return Color.FromArgb(255, colorref & 255, (colorref >> 8) & 255, (colorref >> 16) & 255); }
		internal static int ToColorRef(Color c) { return c.R | (c.G << 8) | (c.B << 16); }
		/// <summary>
		/// These hide the inherited names and pass straight to the hc versions, so derived classes
		/// can call them on this object.
		/// </summary>
		internal new bool IsSameColor(Color a, Color b) { return hc.IsSameColor(a, b); }
		internal new int MulDiv(int a, int b, int c) { return hc.MulDiv(a, b, c); }
		/// <summary>
		/// Shifting and then masking gives bits 16 to 31 as a non-negative value, so -1 gives
		/// 65535, not -1.
		/// </summary>
		internal static int HIWORD(int val) { return (val >> 16) & 0xFFFF; }
		/// <summary>
		/// 12 points gives 240 twips. TwipsToPoints divides in float, so 250 twips gives 12.5
		/// points, not 12.
		/// </summary>
		internal static int PointsToTwips(int points) { return points * TwipsPerPoint; }
		internal static float TwipsToPoints(int twips) { return twips / (float)TwipsPerPoint; }
		internal static float CmToInches(float cm) { return cm / 2.54f; }
		internal T[] ReAlloc<T>(T[] array, int size)
		{
			// Array.Resize builds a new array when the size changes and keeps the entries that
			// fit. Growing appends default entries, shrinking drops the tail, and a null array
			// gives a fresh one. The caller must store the returned array, as AddStyle does with
			// e.HtsStyle.
			Array.Resize(ref array, size);
			return array;
		}
		internal static bool MessageBeep(int type) { return Win32.MessageBeep(type); }

		// Screen units: pixels at the control's resolution.
		internal int TwipsToScrX(int twips) { return MulDiv(twips, e.ScrResX, 1440); }
		/// <summary>
		/// 1440 twips make an inch; at ScrResY 96, 720 twips gives 48 pixels.
		/// </summary>
		internal int TwipsToScrY(int twips) { return MulDiv(twips, e.ScrResY, 1440); }
		/// <summary>
		/// The inverse of TwipsToScrX: at ScrResX 96, 48 pixels gives 720 twips.
		/// </summary>
		internal int ScrToTwipsX(int x) { return MulDiv(x, 1440, e.ScrResX); }
		internal int ScrToTwipsY(int y) { return MulDiv(y, 1440, e.ScrResY); }

		// A window message; PeekMessage hands the control's pending input events to WinForms,
		// after which none is left waiting.
		internal struct MSG { public IntPtr hwnd; public int message; public IntPtr wParam, lParam; public int time; public Point pt; }
		internal bool PeekMessage(out MSG msg, IntPtr hWnd, int MsgMin, int MsgMax, int remove)
		{
			// Only hwnd is filled; the other fields keep their defaults, and MsgMin and MsgMax are
			// not used.
			msg = new MSG { hwnd = hWnd };
			// Bit 1 of remove lets WinForms process the pending events. Because the result is
			// always false, a loop that waits on it ends after one pass.
			if ((remove & 1) != 0) Application.DoEvents();
			return false;
		}

		// Ends the interim state HtsInit set up for a conversion.
		internal bool TernClosing()
		{
			// Clears bit 16 of HtsFlags and releases the HTML being built.
			e.InRtfToHtml = false;
			hc.ResetUintFlag(ref e.HtsFlags, 16);
			e.HtmlPtr = null;
			return true;
		}

		// Resets the add-on's document state; a conversion (RTF to HTML) runs with the add-on's
		// own defaults whatever the arguments say about the caller.
		internal bool HtsInit(bool NewWindow, string ClassSuffix, string WinPath, object ScriptObject, int flags)
		{
			// The whole reset happens in Htn.HtsInit; this only makes the call reachable from
			// derived classes.
			return e.HtsInit(NewWindow, ClassSuffix, WinPath, ScriptObject, flags);
		}

		internal bool HtsRead(int input, string file, string data, string key) { return e.HtsRead(input, file, data, key); }

		// Helpers of CIn, COut, CEdit and CMisc that the other classes call unqualified.
		internal bool CalcFrameSizes(ClsFrame FrameSet) { return this.e.cin.CalcFrameSizes(FrameSet); }
		/// <summary>
		/// Each forwarder in this group keeps its target's signature and result, so a change to a
		/// target's signature must be repeated here.
		/// </summary>
		internal bool CallDialogBox(Form dlg) { return this.e.misc.CallDialogBox(dlg); }
		internal bool DrawEval() { return this.e.misc.DrawEval(); }
		internal bool ExpandFields() { return this.e.cin.ExpandFields(); }
		internal bool ExpandForms() { return this.e.cin.ExpandForms(); }
		internal bool ExtractHtmlAttrib(string args, string locate, out string OutText) { return this.e.cin.ExtractHtmlAttrib(args, locate, out OutText); }
		internal int FindFirstFormField(int BeginLine) { return this.e.cout.FindFirstFormField(BeginLine); }
		internal int GetFileLength(string FlName) { return this.e.misc.GetFileLength(FlName); }
		internal int GetFileName(bool open, ref string file, string DefExt, string filter) { return this.e.cout.GetFileName(open, ref file, DefExt, filter); }
		internal int GetFlagHdr(int flag) { return this.e.misc.GetFlagHdr(flag); }
		internal int GetFlagListLevel(int flag) { return this.e.misc.GetFlagListLevel(flag); }
		internal int GetFlagListType(int flag) { return this.e.misc.GetFlagListType(flag); }
		internal int GetFlagMisc(int flag) { return this.e.misc.GetFlagMisc(flag); }
		internal int GetLangCode(string id) { return this.e.misc.GetLangCode(id); }
		internal bool GetNewListName(int counter, out string name) { return this.e.edit.GetNewListName(counter, out name); }
		internal int HexStrToDec(string str, int len) { return this.e.misc.HexStrToDec(str, len); }
		internal bool ImportHtmlField(hc.ClsHtmlGroup group, bool InHtmlRead, bool repaint) { return this.e.cin.ImportHtmlField(group, InHtmlRead, repaint); }
		internal int InsertHtmlPict(string pFile, int align) { return this.e.cin.InsertHtmlPict(pFile, align); }
		internal bool IsSameFile(string path1, string path2) { return this.e.misc.IsSameFile(path1, path2); }
		internal bool IsSlash(char chr) { return this.e.misc.IsSlash(chr); }
		internal bool IsThaiChar(char UChar) { return this.e.misc.IsThaiChar(UChar); }
		internal bool LineIsBullet(int line) { return this.e.cout.LineIsBullet(line); }
		internal bool MakeHttpPath(string FileBase, string file, out string path) { return this.e.misc.MakeHttpPath(FileBase, file, out path); }
		internal int PointSizeToSize(float PointSize, int font) { return this.e.misc.PointSizeToSize(PointSize, font); }
		internal bool PrintError(string desc, int code) { return this.e.misc.PrintError(desc, code); }
		internal bool ResizeFrames(ClsFrame FrameSet) { return this.e.cin.ResizeFrames(FrameSet); }
		internal int RetrieveFont(int font, int style, Color TextColor, Color TextBkColor, bool InAnchor, int size, float PointSize, string FontFace, int CurCharSet, int expand) { return this.e.misc.RetrieveFont(font, style, TextColor, TextBkColor, InAnchor, size, PointSize, FontFace, CurCharSet, expand); }
		internal int RetrieveFont2(int font, int style, Color TextColor, Color TextBkColor, bool InAnchor, int size, float PointSize, string FontFace, int CurCharSet, int expand, bool NoBold) { return this.e.misc.RetrieveFont2(font, style, TextColor, TextBkColor, InAnchor, size, PointSize, FontFace, CurCharSet, expand, NoBold); }
		internal int SaveTag(int type, int id, string data1) { return this.e.misc.SaveTag(type, id, data1); }
		internal bool SendFormData(int frm) { return this.e.edit.SendFormData(frm); }
		internal bool SetFlagHdr(ref int flag, int value) { return this.e.misc.SetFlagHdr(ref flag, value); }
		internal bool SetFlagListLevel(ref int flag, int value) { return this.e.misc.SetFlagListLevel(ref flag, value); }
		internal bool SetFlagListType(ref int flag, int value) { return this.e.misc.SetFlagListType(ref flag, value); }
		internal bool SetFlagMisc(ref int flag, int value) { return this.e.misc.SetFlagMisc(ref flag, value); }
		internal bool SetFrameParent(Htn e, Htn PrntHtn) { return this.e.misc.SetFrameParent(e, PrntHtn); }
		internal bool SetFrameTop(Htn e, Htn TopHtn) { return this.e.misc.SetFrameTop(e, TopHtn); }
		internal bool SetPictFileName(int pict, string BasePictFile) { return this.e.edit.SetPictFileName(pict, BasePictFile); }
		internal bool SetRuleParam(int width, int thickness, int align, ref int LeftIndent, ref int RightIndent, ref int FirstIndent, ref int SpaceBefore, ref int SpaceAfter, ref int SpaceBetween, ref int shading, ref Flags ParaFlags)
		{
			// The target takes a plain int, so the Flags value is converted to int and back around
			// the call.
			int flags = ParaFlags;
			bool ok = this.e.edit.SetRuleParam(width, thickness, align, ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref flags);
			// Written back even when the target reports failure, so any change it made to the
			// flags still reaches the caller.
			ParaFlags = flags;
			return ok;
		}
		internal bool SetTopHtn(Htn e, Htn TopPtr) { return this.e.misc.SetTopHtn(e, TopPtr); }
		/// <summary>
		/// Returns whatever button result e.misc.ShowMessage gives.
		/// </summary>
		internal DialogResult ShowMessage(string msg1, string msg2, MessageBoxButtons buttons) { return this.e.misc.ShowMessage(msg1, msg2, buttons); }
		internal float SizeToPointSize(int size, float PointSize, int font) { return this.e.misc.SizeToPointSize(size, PointSize, font); }
		internal string SlashStr(string path) { return this.e.misc.SlashStr(path); }
		internal double ToDouble(string txt) { return this.e.misc.ToDouble(txt); }
		internal int ToInt(string txt) { return this.e.misc.ToInt(txt); }
		internal bool XlateHexChars(ref string str) { return this.e.misc.XlateHexChars(ref str); }
	}
}
