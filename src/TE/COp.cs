using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Base of the engine classes: the control they work on (e) and the helpers several of them call.
	/// </summary>
	internal partial class COp : tc
	{
		internal Tern e;

		internal static bool True(int val) { return val != 0; }
		internal static bool True(uint val) { return val != 0; }
		internal static bool True(long val) { return val != 0; }
		internal static bool True(bool val) { return val; }
		internal static bool False(int val) { return val == 0; }
		internal static bool False(uint val) { return val == 0; }
		internal static bool False(long val) { return val == 0; }
		internal static bool False(bool val) { return !val; }

		internal static int MulDiv(int a, int b, int c)
		{
			if (c == 0) return -1;
			return (int)Math.Round((double)a * b / c, MidpointRounding.AwayFromZero);
		}

		internal static Color ToColor(int r, int g, int b) { return Color.FromArgb(255, r & 255, g & 255, b & 255); }
		internal static Color ToColor(int colorref) { return Color.FromArgb(255, colorref & 255, (colorref >> 8) & 255, (colorref >> 16) & 255); }
		internal static int ToColorRef(Color c) { return c.R | (c.G << 8) | (c.B << 16); }
		internal static bool IsSameColor(Color a, Color b) { return a.ToArgb() == b.ToArgb(); }

		// Units: the layout works in screen pixels (ResX, ResY dots an inch); twips are 1/1440 inch.
		internal int TwipsToScrX(int twips) { return MulDiv(twips, e.ResX, 1440); }
		internal int TwipsToScrY(int twips) { return MulDiv(twips, e.ResY, 1440); }
		internal int ScrToTwipsX(int x) { return MulDiv(x, 1440, e.ResX); }
		internal int ScrToTwipsY(int y) { return MulDiv(y, 1440, e.ResY); }
		internal int TwipsToUnitX(int twips) { return TwipsToScrX(twips); }
		internal int TwipsToUnitY(int twips) { return TwipsToScrY(twips); }

		internal static int Twips(double inches) { return (int)Math.Round(inches * 1440); }

		internal static int strcmpi(string a, string b) { return string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase); }

		// Leading integer of a string, 0 when it has none.
		internal static int ToInt(string s)
		{
			if (s == null) return 0;
			s = s.Trim();
			int i = 0, sign = 1; long val = 0;
			if (i < s.Length && (s[i] == '-' || s[i] == '+')) { if (s[i] == '-') sign = -1; i++; }
			for (; i < s.Length && s[i] >= '0' && s[i] <= '9'; i++) val = Math.Min(val * 10 + (s[i] - '0'), int.MaxValue);
			return (int)(sign * val);
		}

		// Replaces %xx escapes by their characters.
		internal static bool XlateHexChars(ref string s)
		{
			if (s == null || s.IndexOf('%') < 0) return true;
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				int hex;
				if (s[i] == '%' && i + 2 < s.Length && int.TryParse(s.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out hex)) { sb.Append((char)hex); i += 2; }
				else sb.Append(s[i]);
			}
			s = sb.ToString();
			return true;
		}

		internal static T[] ReAlloc<T>(T[] array, int size)
		{
			Array.Resize(ref array, size);
			return array;
		}

		internal static bool MessageBeep(int type) { return Win32.MessageBeep(type); }

		internal static bool DbPrintf(params object[] args) { return OurPrintf(args); }

		// Debug output: written to the console when tc.DebugMode is set.
		internal static bool OurPrintf(params object[] args)
		{
			if (!DebugMode) return true;
			Console.WriteLine(string.Join("", Array.ConvertAll(args, a => Convert.ToString(a))));
			return true;
		}

		internal bool PrintError(int code, string detail)
		{
			string msg;
			switch (code)
			{
				case ERR_TABLE: msg = "Error creating a table"; break;
				case ERR_MAXCELL1: msg = "Too many table cells"; break;
				case ERR_NO_FILE: msg = "File not found"; break;
				default: msg = "Error reading the document"; break;
			}
			if (detail != null) msg += ": " + detail;
			e.LastError = code;
			OurPrintf(msg);
			return false;
		}

		// Device contexts over the Graphics objects the engine draws on.
		// e.OpGr lists the Graphics a DC was asked for; a DC stays open until each GetOpDC is released.
		internal int FindOpGr(Graphics gr)
		{
			int op = e.OpGr.IndexOf(gr);
			if (op < 0) { e.OpGr.Add(gr); e.OpDC.Add(IntPtr.Zero); e.OpDCCount.Add(0); op = e.OpGr.Count - 1; }
			return op;
		}

		internal IntPtr GetOpDC(Graphics gr) { return GetOpDC(FindOpGr(gr)); }

		internal IntPtr GetOpDC(int op)
		{
			if (e.OpDC[op] == IntPtr.Zero) e.OpDC[op] = Win32.GetDC(e.OpGr[op]);
			e.OpDCCount[op]++;
			return e.OpDC[op];
		}

		internal void ReleaseOpDC(Graphics gr)
		{
			int op = e.OpGr.IndexOf(gr);
			if (op < 0 || e.OpDC[op] == IntPtr.Zero) return;
			if (--e.OpDCCount[op] > 0) return;
			Win32.ReleaseDC(e.OpDC[op]);
			e.OpGr.RemoveAt(op); e.OpDC.RemoveAt(op); e.OpDCCount.RemoveAt(op);
		}
	}
}
