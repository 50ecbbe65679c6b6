using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CalvoTia.TE
{
	/// <summary>
	/// The drawing helpers CDraw.DrawRectObject calls: lines, arcs, ellipses, polygons and
	/// rectangles on the Graphics it is given, pictures, text measuring and the world transform.
	/// Shape types are the drawing-object numbers of RTF \shp (shapeType): 1 rectangle (a polygon
	/// when it has points), 2 round rectangle, 3 ellipse, 202 text box; a shaped text box is a 202
	/// whose OrigShapeType is one of the shapes below.
	/// </summary>
	internal partial class CDraw : COp
	{
		internal const int SHPTYPE_TEXT_BOX = 202;

		// A shaped text box when ParaFID is a frame; with a negative argument, whether the shape type
		// -ParaFID is one a text box can take (the shapes DrawRectObject draws other than rectangles).
		internal bool IsShapedTextBox(int ParaFID)
		{
			int type;
			if (ParaFID < 0) type = -ParaFID;
			else
			{
				if (ParaFID == 0 || ParaFID >= e.TotalParaFrames || e.ParaFrame[ParaFID] == null) return false;
				if (e.ParaFrame[ParaFID].ShapeType != SHPTYPE_TEXT_BOX) return false;
				type = e.ParaFrame[ParaFID].OrigShapeType;
			}
			switch (type)
			{
				case 2: case 3: case 13: case 62: case 85: case 86: case 93: case 110:
				case 121: case 123: case 130: case 133: case 176:
					return true;
			}
			return false;
		}

		// Whether a device context is open over this Graphics (see COp.GetOpDC).
		internal bool OpDCIsOpen(Graphics gr)
		{
			int op = e.OpGr.IndexOf(gr);
			return op >= 0 && e.OpDC[op] != IntPtr.Zero;
		}

		// Screen pixels to the units of the current device (printer units while printing).
		internal int ScrToUnitX(int x) { return TwipsToUnitX(ScrToTwipsX(x)); }
		internal int ScrToUnitY(int y) { return TwipsToUnitY(ScrToTwipsY(y)); }

		// The page background colour, as a plain ARGB value so it compares equal to any colour of
		// the same value.
		internal Color PageColor()
		{
			Color c = e.PageBkColor;
			return Color.FromArgb(c.ToArgb());
		}

		// A line with the pen; with a shadow pen, a second line one pen width below (or right of,
		// for a steep line) the first. A null pen draws nothing.
		internal bool DrawShadowLine(Graphics gr, int x1, int y1, int x2, int y2, Pen pen, Pen ShadowPen)
		{
			if (pen == null) return false;
			gr.DrawLine(pen, x1, y1, x2, y2);
			if (ShadowPen != null)
			{
				int off = Math.Max(1, (int)Math.Round(pen.Width));
				if (Math.Abs(x2 - x1) >= Math.Abs(y2 - y1)) gr.DrawLine(ShadowPen, x1, y1 + off, x2, y2 + off);
				else gr.DrawLine(ShadowPen, x1 + off, y1, x2 + off, y2);
			}
			return true;
		}

		// GDI Arc: the arc of the ellipse in r, counter-clockwise on screen from the radial through
		// (x1,y1) to the one through (x2,y2); equal ends give the whole ellipse.
		internal bool OurArc(Graphics gr, Pen pen, RECT r, int x1, int y1, int x2, int y2)
		{
			if (pen == null || r.right == r.left || r.bottom == r.top) return false;
			RectangleF box = RectangleF.FromLTRB(Math.Min(r.left, r.right), Math.Min(r.top, r.bottom), Math.Max(r.left, r.right), Math.Max(r.top, r.bottom));
			float cx = box.X + box.Width / 2, cy = box.Y + box.Height / 2;
			// GDI+ angles grow clockwise on screen, so GDI's counter-clockwise is a negative sweep
			float start = (float)(Math.Atan2(y1 - cy, x1 - cx) * 180 / Math.PI);
			float sweep = (float)(Math.Atan2(y2 - cy, x2 - cx) * 180 / Math.PI) - start;
			while (sweep >= 0) sweep -= 360;
			gr.DrawArc(pen, box, start, sweep);
			return true;
		}

		static Rectangle ToRectangle(RECT r) { return Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom); }

		// Fills (when fill) and outlines (when pen is given) the ellipse in r.
		internal bool OurEllipse(Graphics gr, bool fill, Color FillColor, Pen pen, RECT r)
		{
			Rectangle rect = ToRectangle(r);
			if (fill)
				using (SolidBrush br = new SolidBrush(FillColor)) gr.FillEllipse(br, rect);
			if (pen != null) gr.DrawEllipse(pen, rect);
			return true;
		}

		// A rectangle with corners rounded by radii rx, ry (at most half the sides).
		internal bool OurRoundRect(Graphics gr, bool fill, Color FillColor, Pen pen, RECT r, int rx, int ry)
		{
			Rectangle rect = ToRectangle(r);
			rx = Math.Min(Math.Max(rx, 0), rect.Width / 2);
			ry = Math.Min(Math.Max(ry, 0), rect.Height / 2);
			using (GraphicsPath gp = new GraphicsPath())
			{
				if (rx == 0 || ry == 0) gp.AddRectangle(rect);
				else
				{
					gp.AddArc(rect.Left, rect.Top, 2 * rx, 2 * ry, 180, 90);
					gp.AddArc(rect.Right - 2 * rx, rect.Top, 2 * rx, 2 * ry, 270, 90);
					gp.AddArc(rect.Right - 2 * rx, rect.Bottom - 2 * ry, 2 * rx, 2 * ry, 0, 90);
					gp.AddArc(rect.Left, rect.Bottom - 2 * ry, 2 * rx, 2 * ry, 90, 90);
					gp.CloseFigure();
				}
				if (fill)
					using (SolidBrush br = new SolidBrush(FillColor)) gr.FillPath(br, gp);
				if (pen != null) gr.DrawPath(pen, gp);
			}
			return true;
		}

		// Fills (when fill) and outlines (when pen is given) the polygon; the outline is closed.
		internal bool OurPolygon(Graphics gr, bool fill, Color FillColor, Pen pen, Point[] points)
		{
			if (points == null || points.Length < 2) return false;
			if (fill)
				using (SolidBrush br = new SolidBrush(FillColor)) gr.FillPolygon(br, points);
			if (pen != null) gr.DrawPolygon(pen, points);
			return true;
		}

		internal bool OurFillRectangle(Graphics gr, Color color, RECT r)
		{
			using (SolidBrush br = new SolidBrush(color)) gr.FillRectangle(br, ToRectangle(r));
			return true;
		}

		// opacity 0 (transparent) to 255 (opaque)
		internal bool OurFillRectangleOpacity(Graphics gr, RECT r, Color color, int opacity)
		{
			return OurFillRectangle(gr, Color.FromArgb(Math.Min(Math.Max(opacity, 0), 255), color), r);
		}

		// The outline of r, linew wide, at opacity 0 (transparent) to 255 (opaque).
		internal bool OurDrawRectangleOpacity(Graphics gr, RECT r, Color color, int linew, int opacity)
		{
			using (Pen pen = new Pen(Color.FromArgb(Math.Min(Math.Max(opacity, 0), 255), color), Math.Max(linew, 1)))
				gr.DrawRectangle(pen, ToRectangle(r));
			return true;
		}

		// Draws picture slot PictId into the rectangle: page 'page' (from 1) of a multi-page
		// picture; stretched to the rectangle, or else tiled at the picture's own size. A DispFrame
		// of 0 or more is recorded, with the position, as where the picture shows on screen.
		internal bool PictOut(Graphics gr, int x, int y, int width, int height, int PictId, int page, int DispFrame, bool stretch)
		{
			if (PictId <= 0 || PictId >= e.TotalFonts || e.TerFont[PictId] == null) return false;
			StrFont f = e.TerFont[PictId];
			if (f.PictType == 0 || f.pict == null || width <= 0 || height <= 0) return false;
			if (DispFrame >= 0)
			{
				f.PictX = x - e.TerWinOrgX;
				f.PictY = y - e.TerWinOrgY;
				f.DispFrame = DispFrame;
			}
			Image img = f.pict;
			if (page > 1 && img.FrameDimensionsList.Length > 0)
			{
				FrameDimension dim = new FrameDimension(img.FrameDimensionsList[0]);
				if (page <= img.GetFrameCount(dim)) img.SelectActiveFrame(dim, page - 1);
			}
			Rectangle rect = new Rectangle(x, y, width, height);
			if (stretch) gr.DrawImage(img, rect);
			else
			{
				int pw = f.PictWidth > 0 ? (e.InPrinting ? TwipsToUnitX(f.PictWidth) : TwipsToScrX(f.PictWidth)) : img.Width;
				int ph = f.PictHeight > 0 ? (e.InPrinting ? TwipsToUnitY(f.PictHeight) : TwipsToScrY(f.PictHeight)) : img.Height;
				pw = Math.Max(pw, 1); ph = Math.Max(ph, 1);
				Region clip = gr.Clip;
				gr.SetClip(rect, CombineMode.Intersect);
				for (int ty = y; ty < y + height; ty += ph)
					for (int tx = x; tx < x + width; tx += pw) gr.DrawImage(img, tx, ty, pw, ph);
				gr.Clip = clip;
			}
			return true;
		}

		// Width and height of the first count characters of s in the font of handle hFont, in the
		// units of gr.
		internal bool GetTextExtentPoint(Graphics gr, IntPtr hFont, string s, int count, out SIZE size)
		{
			size = new SIZE();
			Font font = Win32.GetObject(hFont) as Font;
			if (font == null || s == null) return false;
			count = Math.Max(0, Math.Min(count, s.Length));
			size.cy = (int)Math.Ceiling(font.GetHeight(gr));
			if (count == 0) return true;
			// measured as the Win32 stand-in's ExtTextOut draws
			using (StringFormat sf = (StringFormat)StringFormat.GenericTypographic.Clone())
			{
				sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
				size.cx = (int)Math.Ceiling(gr.MeasureString(s.Substring(0, count), font, PointF.Empty, sf).Width);
			}
			return true;
		}

		// The world transform that moves (cx,cy) to the origin, scales by (kx,ky), rotates by a
		// radians (clockwise on screen, y pointing down) and moves the origin to (cx1,cy1).
		// GDI maps x' = x*eM11 + y*eM21 + eDx, y' = x*eM12 + y*eM22 + eDy.
		internal XFORM MakeXFORM(float cx, float cy, float cx1, float cy1, float kx, float ky, float a)
		{
			float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
			XFORM x = new XFORM();
			x.eM11 = kx * cos;
			x.eM12 = kx * sin;
			x.eM21 = -ky * sin;
			x.eM22 = ky * cos;
			x.eDx = cx1 - cx * x.eM11 - cy * x.eM21;
			x.eDy = cy1 - cx * x.eM12 - cy * x.eM22;
			return x;
		}

		// GDI background mode (1 transparent, 2 opaque) of the device context open over gr; the
		// previous mode is returned, 0 when no DC is open. The mode belongs to the DC, so it ends
		// with it (modes of DCs since released are dropped here).
		internal int SetBkMode(Graphics gr, int mode)
		{
			int op = e.OpGr.IndexOf(gr);
			if (op < 0 || e.OpDC[op] == IntPtr.Zero || (mode != 1 && mode != 2)) return 0;
			foreach (IntPtr h in new List<IntPtr>(e.DCBkMode.Keys))
				if (!e.OpDC.Contains(h)) e.DCBkMode.Remove(h);
			int old;
			if (!e.DCBkMode.TryGetValue(e.OpDC[op], out old)) old = 2;
			e.DCBkMode[e.OpDC[op]] = mode;
			return old;
		}

		// The screen's record of painted segments: whether the segment at (x,y) covering rect was
		// already painted with the current format and colours (e.CurFmtId, CurForeColor,
		// CurBackColor). When not, it is recorded as painted now, replacing what was there.
		internal bool TextSegmentExists(int x, int y, RECT rect)
		{
			long key = ((long)x << 32) | (uint)y;
			Tern.StrTextSeg seg;
			if (e.TextSeg.TryGetValue(key, out seg) && seg.FmtId == e.CurFmtId && seg.rect.Equals(rect)
				&& IsSameColor(seg.ForeColor, e.CurForeColor) && IsSameColor(seg.BackColor, e.CurBackColor)) return true;
			e.TextSeg[key] = new Tern.StrTextSeg { FmtId = e.CurFmtId, rect = rect, ForeColor = e.CurForeColor, BackColor = e.CurBackColor };
			return false;
		}

		// A polygon drawing the application draws itself through the Tern.UserDrawing event: with
		// draw false the handler only answers whether it takes this shape, with draw true it draws.
		internal bool DrawUserDrawing(Graphics gr, Point[] points, int count, int ParaFID, bool fill, Color FillColor, bool DrawLine, Pen pen, bool draw)
		{
			Tern.EventUserDrawing handler = e.UserDrawingHandler;
			if (handler == null) return false;
			return handler(e, gr, points, count, ParaFID, fill, FillColor, DrawLine, pen, draw);
		}
	}

	public partial class Tern
	{
		// The page's background colour (PageColor).
		internal Color PageBkColor = tc.CLR_WHITE;

		// Background modes of the open device contexts (CDraw.SetBkMode).
		internal Dictionary<IntPtr, int> DCBkMode = new Dictionary<IntPtr, int>();

		// Segments painted on the screen, by position (CDraw.TextSegmentExists).
		internal class StrTextSeg { public int FmtId; public tc.RECT rect; public Color ForeColor, BackColor; }
		internal Dictionary<long, StrTextSeg> TextSeg = new Dictionary<long, StrTextSeg>();

		// Lets the application draw a polygon drawing object itself: called first with draw false,
		// where returning true claims the shape, then with draw true to draw it on gr.
		public delegate bool EventUserDrawing(object sender, Graphics gr, Point[] points, int count, int ParaFID, bool fill, Color FillColor, bool DrawLine, Pen pen, bool draw);
		internal EventUserDrawing UserDrawingHandler;
		public event EventUserDrawing UserDrawing { add { UserDrawingHandler += value; } remove { UserDrawingHandler -= value; } }
	}
}
