// Stand-in for the Windows gdi32 and user32 calls the project makes (paths, arcs, text out, glyph
// indices, SendMessage, FindWindow, MessageBeep...), which have no library under Mono: done here over
// System.Drawing and WinForms. A DC handle wraps the Graphics the engine handed out (GetDC); fonts,
// pens and brushes are .NET objects in a handle table (AddObject). Called members only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CalvoTia
{
    // Not static: the HTML add-on's base class nests "internal class Win32 : CalvoTia.Win32 {}".
    internal class Win32
    {
        internal const int GM_COMPATIBLE = 1, GM_ADVANCED = 2, AD_COUNTERCLOCKWISE = 1, AD_CLOCKWISE = 2;
        internal const int GGI_MARK_NONEXISTING_GLYPHS = 1, GDI_ERROR = -1, CLR_INVALID = -1;

        // ---- handle table: fonts, pens, brushes and device contexts
        static readonly object sync = new object();
        static readonly Dictionary<IntPtr, object> table = new Dictionary<IntPtr, object>();
        static long lastHandle = 0x1000;

        internal static IntPtr AddObject(object o)
        {
            IntPtr h;
            lock (sync) table[h = new IntPtr(++lastHandle)] = o;
            return h;
        }

        internal static object GetObject(IntPtr h)
        {
            object o;
            lock (sync) return table.TryGetValue(h, out o) ? o : null;
        }

        // Drops the handle. The object stays its maker's to dispose (the engine keeps the Font
        // beside hFont); stock objects stay, as in GDI.
        internal static void DeleteObject(IntPtr h)
        {
            if (h == stockPen || h == stockBrush || h == stockFont) return;
            lock (sync) table.Remove(h);
        }

        // What a new GDI DC has selected: a black 1 pixel pen, a white brush, the system font.
        static readonly IntPtr stockPen = AddObject(new Pen(Color.Black, 1));
        static readonly IntPtr stockBrush = AddObject(new SolidBrush(Color.White));
        static readonly IntPtr stockFont = AddObject(SystemFonts.DefaultFont);

        class DC
        {
            internal Graphics g;
            internal GraphicsState gs;          // Graphics state at GetDC, or at SaveDC in a saved copy
            internal Matrix baseTransform;      // Graphics transform at GetDC: page to device
            internal PointF pos;
            internal IntPtr font = stockFont, pen = stockPen, brush = stockBrush;
            internal int textColor, arcDir = AD_COUNTERCLOCKWISE, mode = GM_COMPATIBLE;
            internal GraphicsPath path;         // the path of BeginPath, open until EndPath
            internal bool pathOpen;
            internal List<DC> saved = new List<DC>();
            internal Bitmap bmp;                // memory DCs only
            internal DC Copy() { return (DC)MemberwiseClone(); }
        }

        static DC Dc(IntPtr hdc) { return GetObject(hdc) as DC; }
        static T Swap<T>(ref T field, T value) { T old = field; field = value; return old; }
        static Pen SelPen(DC dc) { return GetObject(dc.pen) as Pen ?? (Pen)GetObject(stockPen); }
        static Brush SelBrush(DC dc) { return GetObject(dc.brush) as Brush ?? (Brush)GetObject(stockBrush); }
        static Font SelFont(DC dc) { return GetObject(dc.font) as Font ?? (Font)GetObject(stockFont); }

        // ---- device contexts
        // Wraps a Graphics as a device context; ReleaseDC leaves the Graphics as it was here.
        internal static IntPtr GetDC(Graphics g)
        {
            return g == null ? IntPtr.Zero : AddObject(new DC { g = g, baseTransform = g.Transform, gs = g.Save() });
        }

        internal static void ReleaseDC(IntPtr hdc)
        {
            DC dc = Dc(hdc);
            if (dc == null || dc.bmp != null) return;
            lock (sync) table.Remove(hdc);
            dc.path?.Dispose();
            dc.baseTransform.Dispose();
            try { dc.g.Restore(dc.gs); }
            catch (ArgumentException) { }       // the Graphics was disposed first: nothing to restore
        }

        // A memory DC on a 1x1 bitmap; its handle is one Graphics.FromHdc accepts.
        internal static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
            DC dc = new DC { bmp = new Bitmap(1, 1) };
            dc.g = Graphics.FromImage(dc.bmp);
            IntPtr h = dc.g.GetHdc();
            lock (sync) table[h] = dc;
            return h;
        }

        internal static bool DeleteDC(IntPtr hdc)
        {
            DC dc = Dc(hdc);
            if (dc == null) return false;
            if (dc.bmp == null) { ReleaseDC(hdc); return true; }
            lock (sync) table.Remove(hdc);
            dc.g.ReleaseHdc(hdc);
            dc.g.Dispose();
            dc.bmp.Dispose();
            return true;
        }

        internal static int SaveDC(IntPtr hdc)
        {
            DC dc = Dc(hdc);
            if (dc == null) return 0;
            DC s = dc.Copy();
            s.gs = dc.g.Save();
            dc.saved.Add(s);
            return dc.saved.Count;
        }

        // A positive number restores that saved state, a negative one counts back from the last.
        internal static bool RestoreDC(IntPtr hdc, int nSavedDC)
        {
            DC dc = Dc(hdc);
            if (dc == null) return false;
            int level = nSavedDC < 0 ? dc.saved.Count + 1 + nSavedDC : nSavedDC;
            if (level < 1 || level > dc.saved.Count) return false;
            DC s = dc.saved[level - 1];
            dc.saved.RemoveRange(level - 1, dc.saved.Count - level + 1);
            dc.g.Restore(s.gs);
            dc.pos = s.pos; dc.font = s.font; dc.pen = s.pen; dc.brush = s.brush;
            dc.textColor = s.textColor; dc.arcDir = s.arcDir; dc.mode = s.mode;
            return true;
        }

        // Selects a Font, Pen or Brush handle and returns the one of that kind it replaces.
        internal static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
        {
            DC dc = Dc(hdc);
            object o = GetObject(obj);
            if (dc == null || o == null) return IntPtr.Zero;
            if (o is Font) return Swap(ref dc.font, obj);
            if (o is Pen) return Swap(ref dc.pen, obj);
            return o is Brush ? Swap(ref dc.brush, obj) : IntPtr.Zero;
        }

        internal static int SetGraphicsMode(IntPtr hdc, int mode)
        {
            DC dc = Dc(hdc);
            return dc == null || (mode != GM_COMPATIBLE && mode != GM_ADVANCED) ? 0 : Swap(ref dc.mode, mode);
        }

        // The world transform goes before the Graphics' own transform (taken at GetDC). As in GDI
        // it needs GM_ADVANCED and fails for a singular or non-finite matrix.
        internal static bool SetWorldTransform(IntPtr hdc, ref CalvoTia.TE.tc.XFORM x)
        {
            DC dc = Dc(hdc);
            float det = x.eM11 * x.eM22 - x.eM12 * x.eM21, d = x.eDx + x.eDy;
            if (dc == null || dc.mode != GM_ADVANCED || det == 0 || float.IsNaN(det * d) || float.IsInfinity(det * d)) return false;
            using (Matrix m = new Matrix(x.eM11, x.eM12, x.eM21, x.eM22, x.eDx, x.eDy))
            {
                m.Multiply(dc.baseTransform, MatrixOrder.Append);
                dc.g.Transform = m;
            }
            return true;
        }

        // ---- lines, arcs and paths: while a path is open (BeginPath..EndPath) MoveToEx, LineTo,
        // ArcTo and Arc add to it instead of drawing.
        internal static bool MoveToEx(IntPtr hdc, int x, int y, IntPtr lpPoint)
        {
            DC dc = Dc(hdc);
            if (dc == null) return false;
            if (lpPoint != IntPtr.Zero) Marshal.StructureToPtr(Point.Round(dc.pos), lpPoint, false);
            dc.pos = new PointF(x, y);
            if (dc.pathOpen) dc.path.StartFigure();
            return true;
        }

        internal static bool LineTo(IntPtr hdc, int x, int y)
        {
            DC dc = Dc(hdc);
            if (dc != null) Line(dc, new PointF(x, y));
            return dc != null;
        }

        static void Line(DC dc, PointF p)
        {
            if (dc.pathOpen) dc.path.AddLine(dc.pos, p);
            else dc.g.DrawLine(SelPen(dc), dc.pos, p);
            dc.pos = p;
        }

        internal static int SetArcDirection(IntPtr hdc, int dir)
        {
            DC dc = Dc(hdc);
            return dc == null || (dir != AD_COUNTERCLOCKWISE && dir != AD_CLOCKWISE) ? 0 : Swap(ref dc.arcDir, dir);
        }

        // ArcTo: a line from the current point to the arc start, the arc, and the arc end becomes
        // the current point. Arc: the arc alone; the current point stays.
        internal static bool ArcTo(IntPtr hdc, int left, int top, int right, int bottom, int xr1, int yr1, int xr2, int yr2)
            { return DoArc(hdc, left, top, right, bottom, xr1, yr1, xr2, yr2, true); }
        internal static bool Arc(IntPtr hdc, int left, int top, int right, int bottom, int xr1, int yr1, int xr2, int yr2)
            { return DoArc(hdc, left, top, right, bottom, xr1, yr1, xr2, yr2, false); }

        // The arc of the box's ellipse runs from where the radial through (x1,y1) meets it to
        // where the one through (x2,y2) does, in the DC's direction; equal ends make a whole ellipse.
        static bool DoArc(IntPtr hdc, int l, int t, int r, int b, int x1, int y1, int x2, int y2, bool join)
        {
            DC dc = Dc(hdc);
            if (dc == null) return false;
            RectangleF box = RectangleF.FromLTRB(Math.Min(l, r), Math.Min(t, b), Math.Max(l, r), Math.Max(t, b));
            float cx = box.X + box.Width / 2, cy = box.Y + box.Height / 2;
            // Atan2 on y-down coordinates gives angles growing clockwise on screen, as GDI+ measures
            // them; GDI's default, counter-clockwise on screen, is then a negative sweep.
            float start = (float)(Math.Atan2(y1 - cy, x1 - cx) * 180 / Math.PI);
            float sweep = (float)(Math.Atan2(y2 - cy, x2 - cx) * 180 / Math.PI) - start;
            while (dc.arcDir == AD_CLOCKWISE && sweep <= 0) sweep += 360;
            while (dc.arcDir != AD_CLOCKWISE && sweep >= 0) sweep -= 360;
            if (join) Line(dc, OnEllipse(box, start));
            if (box.Width > 0 && box.Height > 0)
            {
                // in a path, Arc's figure stands apart: the current point does not join it
                if (!dc.pathOpen) dc.g.DrawArc(SelPen(dc), box, start, sweep);
                else if (join) dc.path.AddArc(box, start, sweep);
                else { dc.path.StartFigure(); dc.path.AddArc(box, start, sweep); dc.path.StartFigure(); }
            }
            if (join) dc.pos = OnEllipse(box, start + sweep);
            return true;
        }

        // The point of the box's ellipse at an angle (degrees, clockwise on screen).
        static PointF OnEllipse(RectangleF box, float deg)
        {
            double a = box.Width / 2.0, b = box.Height / 2.0, th = deg * Math.PI / 180;
            double c = Math.Cos(th), s = Math.Sin(th), d = Math.Sqrt(b * c * b * c + a * s * a * s);
            double k = d == 0 ? 0 : a * b / d;
            return new PointF((float)(box.X + a + k * c), (float)(box.Y + b + k * s));
        }

        internal static bool BeginPath(IntPtr hdc)
        {
            DC dc = Dc(hdc);
            if (dc == null) return false;
            dc.path?.Dispose();
            dc.path = new GraphicsPath();
            return dc.pathOpen = true;
        }

        internal static bool EndPath(IntPtr hdc)
        {
            DC dc = Dc(hdc);
            if (dc == null || !dc.pathOpen) return false;
            dc.pathOpen = false;
            return true;
        }

        internal static bool StrokePath(IntPtr hdc) { return RenderPath(hdc, false, true); }
        internal static bool FillPath(IntPtr hdc) { return RenderPath(hdc, true, false); }
        internal static bool StrokeAndFillPath(IntPtr hdc) { return RenderPath(hdc, true, true); }
        // Filling closes open figures first, as in GDI; stroking alone draws them as they are.
        // The path is used up.
        static bool RenderPath(IntPtr hdc, bool fill, bool stroke)
        {
            DC dc = Dc(hdc);
            if (dc == null || dc.path == null || dc.pathOpen) return false;
            if (fill) { dc.path.CloseAllFigures(); dc.g.FillPath(SelBrush(dc), dc.path); }
            if (stroke) dc.g.DrawPath(SelPen(dc), dc.path);
            dc.path.Dispose();
            dc.path = null;
            return true;
        }

        // ---- text
        // COLORREF in and out: 0x00BBGGRR.
        internal static int SetTextColor(IntPtr hdc, int color)
        {
            DC dc = Dc(hdc);
            return dc == null ? CLR_INVALID : Swap(ref dc.textColor, color & 0xFFFFFF);
        }

        // The selected font in the text colour, top-left at x,y (TA_TOP | TA_LEFT), transparent; no
        // caller passes a rectangle or spacings. libgdiplus stretches glyphs but not their advances
        // under a stretching or shearing transform, so the text then goes through a GraphicsPath.
        internal static bool ExtTextOut(IntPtr hdc, int x, int y, int options, IntPtr lprect, char[] text, int count, IntPtr lpDx)
        {
            DC dc = Dc(hdc);
            if (dc == null || text == null) return false;
            string s = new string(text, 0, Math.Max(0, Math.Min(count, text.Length)));
            Font font = SelFont(dc);
            int c = dc.textColor;
            float[] m;
            using (Matrix t = dc.g.Transform) m = t.Elements;
            using (SolidBrush br = new SolidBrush(Color.FromArgb(c & 0xFF, (c >> 8) & 0xFF, (c >> 16) & 0xFF)))
            using (StringFormat sf = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                if (Math.Abs(m[0] - m[3]) < 1e-4 && Math.Abs(m[1] + m[2]) < 1e-4)
                    dc.g.DrawString(s, font, br, x, y, sf);
                else
                    using (GraphicsPath p = new GraphicsPath())
                    {
                        FontFamily ff = font.FontFamily;     // the em size in the Graphics' page units
                        p.AddString(s, ff, (int)font.Style, font.GetHeight(dc.g) * ff.GetEmHeight(font.Style) / ff.GetLineSpacing(font.Style), new PointF(x, y), sf);
                        SmoothingMode sm = dc.g.SmoothingMode;
                        dc.g.SmoothingMode = SmoothingMode.AntiAlias;
                        dc.g.FillPath(br, p);
                        dc.g.SmoothingMode = sm;
                    }
            }
            return true;
        }

        // A glyph is there when the selected font's family is installed (System.Drawing put no other
        // in its place) and covers the character. The index given is the character code, not the
        // font's glyph number; a missing one is 0xFFFF with GGI_MARK_NONEXISTING_GLYPHS, else 0.
        internal static int GetGlyphIndices(IntPtr hdc, ushort[] chars, int count, ushort[] glyphs, int flags)
        {
            DC dc = Dc(hdc);
            if (dc == null || chars == null || glyphs == null) return GDI_ERROR;
            Font font = SelFont(dc);
            string family = font.FontFamily.Name;
            bool installed = string.Equals(family, font.OriginalFontName ?? family, StringComparison.OrdinalIgnoreCase);
            int n = Math.Max(0, Math.Min(count, Math.Min(chars.Length, glyphs.Length)));
            ushort missing = (ushort)((flags & GGI_MARK_NONEXISTING_GLYPHS) != 0 ? 0xFFFF : 0);
            for (int i = 0; i < n; i++)
                glyphs[i] = installed && Covers(family, chars[i]) ? chars[i] : missing;
            return n;
        }

        static readonly Dictionary<string, bool> coverage = new Dictionary<string, bool>();
        // Asks fontconfig, where System.Drawing's fonts come from under Mono, whether the family
        // has the character; without fontconfig an assigned code point counts as covered.
        static bool Covers(string family, ushort ch)
        {
            string key = family + "\n" + ch;
            bool has;
            lock (sync) if (coverage.TryGetValue(key, out has)) return has;
            try { has = FcCovers(family, ch); }
            catch (DllNotFoundException)
            {
                has = !char.IsSurrogate((char)ch) && CharUnicodeInfo.GetUnicodeCategory((char)ch) != UnicodeCategory.OtherNotAssigned;
            }
            lock (sync) coverage[key] = has;
            return has;
        }

        const string Fc = "libfontconfig.so.1";
        [DllImport(Fc)] static extern IntPtr FcNameParse(byte[] name);
        [DllImport(Fc)] static extern IntPtr FcObjectSetCreate();
        [DllImport(Fc)] static extern IntPtr FcFontList(IntPtr config, IntPtr pattern, IntPtr objectSet);
        [DllImport(Fc)] static extern void FcFontSetDestroy(IntPtr fontSet);
        [DllImport(Fc)] static extern void FcObjectSetDestroy(IntPtr objectSet);
        [DllImport(Fc)] static extern void FcPatternDestroy(IntPtr pattern);

        // Lists the fonts matching "family:charset=hex" (as fc-list does); any means covered.
        static bool FcCovers(string family, ushort ch)
        {
            string name = Regex.Replace(family, @"[\\:,=-]", @"\$0") + ":charset=" + ((int)ch).ToString("x") + "\0";
            IntPtr pat = FcNameParse(Encoding.UTF8.GetBytes(name));
            if (pat == IntPtr.Zero) return false;
            IntPtr os = FcObjectSetCreate();
            IntPtr set = FcFontList(IntPtr.Zero, pat, os);
            int fonts = set == IntPtr.Zero ? 0 : Marshal.ReadInt32(set);     // FcFontSet.nfont
            if (set != IntPtr.Zero) FcFontSetDestroy(set);
            FcObjectSetDestroy(os);
            FcPatternDestroy(pat);
            return fonts > 0;
        }

        // ---- windows: the one caller writes to a debug viewer's window (class "DBWin"); this host
        // runs none and Mono reaches no other program's windows: none is found, nothing receives.
        internal static IntPtr FindWindow(string lpClassName, string lpWindowName) { return IntPtr.Zero; }
        internal static IntPtr GetWindow(IntPtr hWnd, int uCmd) { return IntPtr.Zero; }
        internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) { return IntPtr.Zero; }
        internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam) { return IntPtr.Zero; }

        internal static bool MessageBeep(int uType)
        {
            System.Media.SystemSounds.Beep.Play();      // ALSA may say on stderr that there is no sound card
            return true;
        }
    }
}
