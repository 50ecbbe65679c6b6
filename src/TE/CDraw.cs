/*
 * Draws one frame-anchored drawing object onto a Graphics surface for the screen, printing or
 * print preview. DrawRectObject first finds the target rectangle, either from the shared frame
 * tables in e or from explicit coordinates, and works out a fill color from the paragraph frame's
 * fill pattern. It then picks a drawing branch by shape type. Each shape branch builds geometry
 * from the rectangle and the frame's adjustment values, then passes it to helpers such as
 * OurPolygon, OurEllipse, OurArc and DrawShadowLine, or traces a path through Win32 path calls or
 * a GraphicsPath. Frames that match no shape case get a filled rectangle, an optional picture fill
 * and four edge lines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {
        // mode: 1 - outline; 2 - fill path (no outline); 3 - fill and outline
        internal bool DrawRectObject(Graphics gr, int FrameNo, int ParaFID, int x, int y, int width, int height, int mode)
        {
            // Several of these locals are reused for unrelated purposes in different branches: k
            // is a percent index, a diameter doubling, a cap width and a loop counter; pwidth
            // holds a point count.
            int TextFId, linew, pwidth;
            int k;
            RECT dRect = new RECT();
            Color ForeColor, BackColor;
            Pen pen;
            int ShapeType;
            int BoxFId;

            // With a frame number, the frame table drives everything: the ParaFID argument is
            // overwritten and x, y, width and height are ignored. With a negative FrameNo the
            // caller must supply both ParaFID and the rectangle.
            if (FrameNo >= 0)
            {
                ParaFID = e.frame[FrameNo].ParaFrameId;
                // Empty frames draw nothing but still report success. The method returns true on
                // every path, so callers cannot tell a skipped frame from a drawn one.
                if (e.frame[FrameNo].empty) return true;

                // check if it's a visible graphics, or a textbox with shape
                if (False(e.ParaFrame[ParaFID].flags & 512) && !IsShapedTextBox(ParaFID)) return true;

                // Only a pict index inside 1..TotalFonts-1 is used to reach TerFont; 0 or an
                // out-of-range value leaves the font table untouched.
                TextFId = e.ParaFrame[ParaFID].pict;
                if (TextFId > 0 && TextFId < e.TotalFonts && e.TerFont[TextFId].PictType == 11)
                {
                    // Stores the frame position relative to the window origin and remembers which
                    // frame displayed it. For example, frame x 1500 with TerWinOrgX 300 gives
                    // PictX 1200.
                    e.TerFont[TextFId].PictX = e.frame[FrameNo].x - e.TerWinOrgX;
                    e.TerFont[TextFId].PictY = e.frame[FrameNo].y - e.TerWinOrgY;
                    e.TerFont[TextFId].DispFrame = FrameNo;
                }
                
                // The default rectangle is the frame's own box, in the frame's coordinates with no
                // margin added.
                dRect.left = e.frame[FrameNo].x;
                dRect.right = dRect.left + e.frame[FrameNo].width;
                dRect.top = e.frame[FrameNo].y;
                dRect.bottom = dRect.top + e.frame[FrameNo].height;

                // if textbox with shape, get rect from shape frame
                if (IsShapedTextBox(ParaFID))
                {
                    // The box frame replaces the rectangle only when BoxFrame is positive and bit
                    // 2 of its flags1 is set; otherwise the frame box from above stays in use.
                    BoxFId = e.frame[FrameNo].BoxFrame;
                    if (BoxFId > 0 && True(e.frame[BoxFId].flags1 & 2))
                    {
                        dRect.left = e.frame[BoxFId].x;
                        // When printing, the box frame rectangle is shifted by the printer
                        // margins. The plain frame rectangle set above gets no such shift.
                        if (e.InPrinting) dRect.left += e.PrtLeftMargin;
                        dRect.right = dRect.left + e.frame[BoxFId].width;
                        dRect.top = e.frame[BoxFId].y;
                        if (e.InPrinting) dRect.top += e.PrtTopMargin;
                        dRect.bottom = dRect.top + e.frame[BoxFId].height;
                    }
                }
            }
            else
            {
                // Without a frame, the rectangle comes straight from the arguments, and the pict
                // index is still read so TextFId is always assigned.
                TextFId = e.ParaFrame[ParaFID].pict;
                dRect.left = x;
                dRect.right = dRect.left + width;
                dRect.top = y;
                dRect.bottom = dRect.top + height;
            }
              
            // A zero-width or zero-height rectangle is widened by one unit so that later width and
            // height arithmetic and drawing calls see a nonzero extent. For example, left = right
            // = 40 becomes right = 41.
            if (dRect.right == dRect.left) dRect.right++;
            if (dRect.bottom == dRect.top) dRect.bottom++;

            // CurFmtId is reset here and not restored. The current colors are saved so that only
            // the TextSegmentExists call below sees the temporary values.
            e.CurFmtId = 0;
            ForeColor = e.CurForeColor;
            BackColor = e.CurBackColor;

            // The temporary white foreground and frame background are in effect only for
            // TextSegmentExists, which is skipped while printing or previewing. The caller's
            // colors are put back right after.
            e.CurForeColor = tc.CLR_WHITE;
            e.CurBackColor = e.ParaFrame[ParaFID].BackColor;
            if (!e.InPrinting && !e.InPrintPreview)
                TextSegmentExists(dRect.left, dRect.top, dRect);

            e.CurForeColor = ForeColor;
            e.CurBackColor = BackColor;

            // The fill color starts as the frame's BackColor and may be darkened below; both the
            // shape branches and the plain rectangle branch use it.
            Color fillColor = e.ParaFrame[ParaFID].BackColor;

            // Fill patterns 2 to 13 map onto the percent table and darken each channel by that
            // percent. For example, FillPattern 8 gives index 6, which is 50 percent, so an R of
            // 200 becomes 100. Patterns 0, 1 and values above 13 keep the color unchanged.
            if (e.ParaFrame[ParaFID].FillPattern >= 2 && e.ParaFrame[ParaFID].FillPattern <= 13)
            {
                int[] percent = { 5, 10, 20, 25, 30, 40, 50, 60, 70, 75, 80, 90 };
                k = e.ParaFrame[ParaFID].FillPattern - 2;
                int p = percent[k];
                int r1 = fillColor.R * (100 - p) / 100;
                int g1 = fillColor.G * (100 - p) / 100;
                int b1 = fillColor.B * (100 - p) / 100;
                fillColor = ToColor(r1, g1, b1);
            }

            // A shaped text box is drawn with its OrigShapeType rather than the current ShapeType.
            ShapeType = e.ParaFrame[ParaFID].ShapeType;
            if (IsShapedTextBox(ParaFID)) ShapeType = e.ParaFrame[ParaFID].OrigShapeType;

            // Only shapes passing this test go to the shape branches; all others go to the plain
            // rectangle drawing further down. Types 3, 123, 2, 176, 110, 62, 133 and 130 are not
            // listed here, so their branches run only when IsShapedTextBox(-ShapeType) accepts
            // them. Type 1 without points falls to the rectangle.
            if (IsShapedTextBox(-ShapeType) ||
                ShapeType == 85 ||
                ShapeType == 86 ||
                ShapeType == 121 ||
                ShapeType == 93 ||
                ShapeType == 136 ||
                (ShapeType == 1 && e.ParaFrame[ParaFID].PointCount > 0 && e.ParaFrame[ParaFID].pPoint != null))
            {
                // Filling needs both a nonzero fill pattern and a mode that includes filling (2 or
                // 3). Mode 1 never fills, even with a pattern set.
                bool fill = ((e.ParaFrame[ParaFID].FillPattern > 0) && (mode == 2 || mode == 3));
                // Polygon marks the free-form point list case, whose branch is tested only after
                // every numbered shape type.
                bool Polygon = ((ShapeType == 1) && (e.ParaFrame[ParaFID].PointCount > 0) && (e.ParaFrame[ParaFID].pPoint != null));

                // The stored line width is in twips. It is converted to printer units when
                // printing and to screen pixels otherwise.
                if (e.InPrinting)
                    linew = TwipsToUnitX(e.ParaFrame[ParaFID].LineWdth);
                else	
                    linew = TwipsToScrX(e.ParaFrame[ParaFID].LineWdth);

                // In preview, the width is raised to the equivalent of one screen pixel so thin
                // lines do not vanish when scaled down.
                if (e.InPrintPreview && linew < ScrToUnitX(1)) linew = ScrToUnitX(1);

                DashStyle ds = DashStyle.Solid;
                // Flag bit 2048 switches to a dotted line and forces width 1, overriding the
                // converted width.
                if (True(e.ParaFrame[ParaFID].flags & 2048))
                {
                    ds = DashStyle.Dot;
                    linew = 1;
                }
                // A pen is created only when flag bit 1024 is set and the mode includes outlining.
                // In fill-only mode, or with the bit clear, pen stays null for all helpers below.
                if (True(e.ParaFrame[ParaFID].flags & 1024) && (mode == 1 || mode == 3))
                {
                    pen = new Pen(e.ParaFrame[ParaFID].LineColor, linew);
                    pen.DashStyle = ds;
                    
                }
                else pen = null;

                // Shape 3 is a single ellipse inscribed in the rectangle.
                if (ShapeType == 3)
                    OurEllipse(gr, fill, fillColor, pen,
                           dRect);
                else if (ShapeType == 123)
                {
                    // Shape 123 draws the inscribed ellipse and then two crossing diagonals
                    // through its centre.
                    OurEllipse(gr, fill, fillColor, pen,
                           dRect);

                    // sdx and sdy are the half-axes divided by the square root of 2, so the
                    // diagonal ends land near the ellipse at 45 degrees. For example, a 200 by 100
                    // rectangle gives half-axes 100 and 50, and so sdx 70 and sdy 35.
                    int cx, cy, sdx, sdy;
                    cx = (dRect.right - dRect.left) / 2;
                    cy = (dRect.bottom - dRect.top) / 2;
                    sdx = (int)((float)cx / Math.Sqrt(2.0));
                    sdy = (int)((float)cy / Math.Sqrt(2.0));
                    // The centre offsets are turned into absolute coordinates only after sdx and
                    // sdy were derived from the half-sizes.
                    cx += dRect.left;
                    cy += dRect.top;

                    DrawShadowLine(gr, cx - sdx, cy - sdy, cx + sdx, cy + sdy, pen, null);
                    DrawShadowLine(gr, cx + sdx, cy - sdy, cx - sdx, cy + sdy, pen, null);
                }
                else if (ShapeType == 2 ||
                         ShapeType == 176)
                {
                    // By default the corner radius is a quarter of the shorter side. For example,
                    // a 400 by 200 rectangle gives 200 / 4 = 50.
                    int adj;
                    adj = dRect.right - dRect.left;
                    if (dRect.bottom - dRect.top < adj) adj = dRect.bottom - dRect.top;
                    adj /= 4;
                    // A positive AdjVal1 replaces the default radius. It is in twips and is
                    // converted with the same print-or-screen rule as the line width.
                    if (e.ParaFrame[ParaFID].AdjVal1 > 0)
                    {
                        adj = e.ParaFrame[ParaFID].AdjVal1;
                        if (e.InPrinting)
                            adj = TwipsToUnitX(e.ParaFrame[ParaFID].AdjVal1);
                        else
                            adj = TwipsToScrX(e.ParaFrame[ParaFID].AdjVal1);
                    }
                    // Shape 176 ignores both values above and always uses a seventh of the shorter
                    // side. For example, 400 by 200 gives 28. This overwrites the width and height
                    // parameters, which are not read again afterwards.
                    if (ShapeType == 176)
                    {
                        width = dRect.right - dRect.left;
                        height = dRect.bottom - dRect.top;
                        if (width < height) adj = width / 7;
                        else adj = height / 7;
                    }
                    OurRoundRect(gr, fill, fillColor, pen,
                            dRect, adj, adj);
                }
                else if (ShapeType == 85 ||
                    ShapeType == 86)
                {
                    int adj, diam;
                    // Shape 85 puts the straight segment on the left and shape 86 on the right. A
                    // nonzero rotation of any angle swaps the two.
                    bool xchange = (ShapeType == 85);
                    RECT arcRect;
                    adj = dRect.right - dRect.left;
                    // The corner diameter comes from AdjVal1 in twips, with 180 twips used when it
                    // is zero.
                    diam = e.ParaFrame[ParaFID].AdjVal1;
                    if (diam == 0) diam = 180;

                    if (e.InPrinting)
                        diam = TwipsToUnitX(diam);
                    else
                        diam = TwipsToScrX(diam);

                    // The diameter is capped at half the height so the top and bottom arcs cannot
                    // overlap. For example, a height of 100 with a converted diameter of 60
                    // becomes 50, and the straight segment then shrinks to zero length.
                    if (2 * diam > dRect.bottom - dRect.top) diam = (dRect.bottom - dRect.top) / 2;
                    k = diam * 2;
                    if (e.ParaFrame[ParaFID].rotation != 0) xchange = !xchange;
                    if (xchange)
                    {
                        // The arc ellipse extends a full rectangle width past the right edge, so
                        // it is twice as wide as dRect and only its left half falls inside. The
                        // upper arc ends on the left edge at top + diam, where the vertical line
                        // starts, and the lower arc picks up at bottom - diam.
                        arcRect = dRect;
                        arcRect.right = dRect.right + adj;
                        arcRect.bottom = arcRect.top + k;
                        OurArc(gr, pen, arcRect, dRect.right, dRect.top, dRect.left, dRect.top + diam);
                        DrawShadowLine(gr, dRect.left, dRect.top + diam, dRect.left, dRect.bottom - diam, pen, null);
                        arcRect.top = dRect.bottom - k;
                        arcRect.bottom = dRect.bottom;
                        OurArc(gr, pen, arcRect, dRect.left, dRect.bottom - diam, dRect.right, dRect.bottom);
                    }
                    else
                    {
                        // Mirror of the branch above: the ellipse extends a full width past the
                        // left edge, the arcs curve towards the right edge, and the vertical
                        // segment runs along the right side.
                        arcRect = dRect;
                        arcRect.left = dRect.left - adj;
                        arcRect.bottom = arcRect.top + k;
                        OurArc(gr, pen, arcRect, dRect.right, dRect.top + diam, dRect.left, dRect.top);
                        DrawShadowLine(gr, dRect.right, dRect.top + diam, dRect.right, dRect.bottom - diam, pen, null);
                        arcRect.top = dRect.bottom - k;
                        arcRect.bottom = dRect.bottom;
                        OurArc(gr, pen, arcRect, dRect.left, dRect.bottom, dRect.right, dRect.bottom - diam);
                    }
                }
                else if (ShapeType == 121)
                {
                    // Shape 121 is a rectangle with its top-left corner cut, from 18 percent along
                    // the top to 22 percent down the left side. For example, with left = top = 0,
                    // a 100 by 50 rectangle gives (18,0), (100,0), (100,50), (0,50), (0,11) and
                    // back to (18,0).
                    Point[] points = new Point[6];
                    points[0].X = points[5].X = dRect.left + ((dRect.right - dRect.left) * 18) / 100;
                    points[0].Y = points[5].Y = dRect.top;
                    points[1].X = dRect.right;
                    points[1].Y = dRect.top;
                    points[2].X = dRect.right;
                    points[2].Y = dRect.bottom;
                    points[3].X = dRect.left;
                    points[3].Y = dRect.bottom;
                    points[4].X = dRect.left;
                    points[4].Y = dRect.top + ((dRect.bottom - dRect.top) * 22) / 100;
                    OurPolygon(gr, fill, fillColor, pen, points);
                }
                else if (ShapeType == 110)
                {
                    // Shape 110 is a diamond through the midpoints of the four edges. The fifth
                    // point repeats the first to close it.
                    Point[] points = new Point[5];
                    points[0].X = points[4].X = dRect.left + ((dRect.right - dRect.left) / 2);
                    points[0].Y = points[4].Y = dRect.top;
                    points[1].X = dRect.right;
                    points[1].Y = dRect.top + ((dRect.bottom - dRect.top) / 2);
                    points[2].X = dRect.left + ((dRect.right - dRect.left) / 2);
                    points[2].Y = dRect.bottom;
                    points[3].X = dRect.left;
                    points[3].Y = dRect.top + ((dRect.bottom - dRect.top) / 2);
                    OurPolygon(gr, fill, fillColor, pen, points);
                }
                else if (ShapeType == 93)
                {
                    width = dRect.right - dRect.left;
                    height = dRect.bottom - dRect.top;
                    // Shape 93 splits the width into 35ths, with at least one unit. For example, a
                    // width of 350 gives unit 10, gap 10, stripe 20, head 80 and body
                    // 350-10-20-20-80 = 220, so the pieces add up exactly to the width.
                    int unit = (width / 35 > 0) ? width / 35 : 1;
                    int gap = unit;
                    int stripe = unit * 2;
                    int head = stripe * 4;
                    int body = width - unit - 2 * gap - stripe - head;
                    // The stripes and the arrow shaft are half the rectangle's height and centred
                    // vertically.
                    int bodyHeight = height * 50 / 100;
                    int bodyTop = dRect.top + (height - bodyHeight) / 2;
                    int bodyBottom = bodyTop + bodyHeight;

                    // narrow stripe
                    Point[] points = new Point[5];
                    // The x parameter is reused as a running left edge across the three pieces,
                    // starting with a one-unit-wide stripe.
                    x = dRect.left;
                    points[0] = new Point(x, bodyTop);
                    points[1] = new Point(points[0].X + unit, points[0].Y);
                    points[2] = new Point(points[1].X, bodyBottom);
                    points[3] = new Point(points[0].X, points[2].Y);
                    points[4] = new Point(points[0].X, points[0].Y);
                    OurPolygon(gr, fill, fillColor, pen, points);

                    // wide stripe
                    points = new Point[5];
                    // The second stripe is two units wide and starts one gap after the narrow one.
                    x += unit + gap;
                    points[0] = new Point(x, bodyTop);
                    points[1] = new Point(points[0].X + stripe, points[0].Y);
                    points[2] = new Point(points[1].X, bodyBottom);
                    points[3] = new Point(points[0].X, points[2].Y);
                    points[4] = new Point(points[0].X, points[0].Y);
                    OurPolygon(gr, fill, fillColor, pen, points);

                    // arrow
                    points = new Point[8];
                    // The arrow shaft starts after another gap. Its head rises from the shaft top
                    // by the same margin that centres the shaft, reaching the rectangle's top, and
                    // its tip sits head units to the right at mid-height.
                    x += stripe + gap;
                    points[0] = new Point(x, bodyTop);
                    points[1] = new Point(points[0].X + body, points[0].Y);
                    points[2] = new Point(points[1].X, points[0].Y - (height - bodyHeight) / 2);
                    points[3] = new Point(points[2].X + head, points[2].Y + height / 2);
                    points[4] = new Point(points[2].X, points[2].Y + height);
                    points[5] = new Point(points[4].X, points[1].Y + bodyHeight);
                    points[6] = new Point(points[0].X, points[5].Y);
                    points[7] = new Point(x, points[0].Y);
                    OurPolygon(gr, fill, fillColor, pen, points);
                }
                else if (ShapeType == 62)
                {
                    int tipX, tipY;
                    int baseX1 = 0, baseX2 = 0, baseY1 = 0, baseY2 = 0;
                    // The adjustment values are scaled against 22000, so AdjVal1 = 11000 puts the
                    // tip at the horizontal middle and values outside 0..22000 put it outside the
                    // rectangle. The offsets and base size are percentages of the side the wedge
                    // attaches to.
                    int adjD = 22000;
                    width = dRect.right - dRect.left;
                    height = dRect.bottom - dRect.top;
                    int rx = width / 12;
                    int ry = height / 12;
                    int secondHalfOffset = 10;
                    int firstHalfOffset = 15;
                    int baseSize = 25;
                    bool wedge = false;
                    bool usePaths = false;
                    IntPtr hDC1 = IntPtr.Zero;
                    GraphicsPath gp = null;
                    Point curPoint;

                    // Both corner radii shrink to the smaller of the two, and both become 0 if
                    // either is 0. For example, 240 by 120 gives rx 20 and ry 10, so both become
                    // 10.
                    if (rx == 0 || ry == 0) rx = ry = 0;
                    if (rx < ry) ry = rx;
                    else rx = ry;

                    // The tip coordinates are relative to the rectangle's top-left corner.
                    tipX = dRect.left + MulDiv(width, e.ParaFrame[ParaFID].AdjVal1, adjD);
                    tipY = dRect.top + MulDiv(height, e.ParaFrame[ParaFID].AdjVal2, adjD);

                    // pointer above, left half
                    if (!wedge && tipY <= dRect.top && tipX <= dRect.left + width / 2)
                    {
                        if (tipX >= dRect.left) wedge = true;
                        else if ((dRect.top - tipY) / (dRect.left - tipX) >= height / width) wedge = true;
                        if (wedge)
                        {
                            // On the top edge, the left-half base runs from 15 to 40 percent of
                            // the width. For example, a width of 200 gives left+30 to left+80.
                            baseY1 = baseY2 = dRect.top;
                            baseX1 = dRect.left + MulDiv(width, firstHalfOffset, 100);
                            baseX2 = baseX1 + MulDiv(width, baseSize, 100);
                        }
                    }
                    // pointer above, right half
                    if (!wedge && tipY <= dRect.top && tipX >= dRect.left + width / 2)
                    {
                        if (tipX <= dRect.left + width) wedge = true;
                        else if ((dRect.top - tipY) / (tipX - (dRect.left + width)) >= height / width) wedge = true;
                        if (wedge)
                        {
                            baseY1 = baseY2 = dRect.top;
                            // The right-half base starts 10 percent past the middle and is 25
                            // percent wide. For example, a width of 200 gives left+120 to
                            // left+170.
                            baseX1 = dRect.left + width / 2 + MulDiv(width, secondHalfOffset, 100);
                            baseX2 = baseX1 + MulDiv(width, baseSize, 100);
                        }
                    }
                    // pointer below, left half
                    if (!wedge && tipY >= dRect.top + height && tipX <= dRect.left + width / 2)
                    {
                        if (tipX >= dRect.left) wedge = true;
                        else if ((tipY - (dRect.top + height)) / (dRect.left - tipX) >= height / width) wedge = true;
                        if (wedge)
                        {
                            baseY1 = baseY2 = dRect.top + height;
                            baseX1 = dRect.left + MulDiv(width, firstHalfOffset, 100);
                            baseX2 = baseX1 + MulDiv(width, baseSize, 100);
                        }
                    }
                    // pointer below, right half
                    if (!wedge && tipY >= dRect.top + height && tipX >= dRect.left + width / 2)
                    {
                        if (tipX <= dRect.left + width) wedge = true;
                        else if ((tipY - (dRect.top + height)) / (tipX - (dRect.left + width)) >= height / width) wedge = true;
                        if (wedge)
                        {
                            baseY1 = baseY2 = dRect.top + height;
                            baseX1 = dRect.left + width / 2 + MulDiv(width, secondHalfOffset, 100);
                            baseX2 = baseX1 + MulDiv(width, baseSize, 100);
                        }
                    }
                    // pointer left, upper half
                    if (!wedge && tipX <= dRect.left && tipY <= dRect.top + height / 2)
                    {
                        // A tip to the left always gets a wedge on the left edge, in its upper or
                        // lower part depending on the tip's height.
                        wedge = true;
                        baseX1 = baseX2 = dRect.left;
                        baseY1 = dRect.top + MulDiv(height, firstHalfOffset, 100);
                        baseY2 = baseY1 + MulDiv(height, baseSize, 100);
                    }
                    // pointer left, lower half
                    if (!wedge && tipX <= dRect.left && tipY >= dRect.top + height / 2)
                    {
                        wedge = true;
                        baseX1 = baseX2 = dRect.left;
                        baseY1 = dRect.top + height / 2 + MulDiv(height, secondHalfOffset, 100);
                        baseY2 = baseY1 + MulDiv(height, baseSize, 100);
                    }
                    // pointer right, upper half
                    if (!wedge && tipX >= dRect.left + width && tipY <= dRect.top + height / 2)
                    {
                        wedge = true;
                        baseX1 = baseX2 = dRect.left + width;
                        baseY1 = dRect.top + MulDiv(height, firstHalfOffset, 100);
                        baseY2 = baseY1 + MulDiv(height, baseSize, 100);
                    }
                    // pointer right, lower half
                    if (!wedge && tipX >= dRect.left + width && tipY >= dRect.top + height / 2)
                    {
                        wedge = true;
                        baseX1 = baseX2 = dRect.left + width;
                        baseY1 = dRect.top + height / 2 + MulDiv(height, secondHalfOffset, 100);
                        baseY2 = baseY1 + MulDiv(height, baseSize, 100);
                    }

                    // opGr records that a device context was obtained here, so it is released at
                    // the end of the branch.
                    bool opGr = false;

                    // When an operation device context is open, the outline is built as a GDI path
                    // on it. Otherwise a GraphicsPath is built and drawn through gr.
                    if (OpDCIsOpen(gr))
                    {
                        hDC1 = GetOpDC(gr);
                        if (!usePaths) opGr = true;
                        usePaths = true;
                    }

                    if (usePaths)
                        Win32.BeginPath(hDC1);
                    else
                        gp = new GraphicsPath();

                    // The outline starts just right of the top-left corner and runs
                    // counter-clockwise: down the left side, right along the bottom, up the right
                    // side and left along the top.
                    if (usePaths)
                        Win32.MoveToEx(hDC1, dRect.left + rx, dRect.top, IntPtr.Zero);
                    else
                        curPoint = new Point(dRect.left + rx, dRect.top);

                    // top-left corner
                    if (usePaths)
                    {
                        Win32.ArcTo(hDC1, dRect.left, dRect.top, dRect.left + 2 * rx, dRect.top + 2 * ry,
                            dRect.left + rx, dRect.top, dRect.left, dRect.top + ry);
                        Win32.LineTo(hDC1, dRect.left, dRect.top + ry);
                    }
                    else
                        gp.AddArc(new Rectangle(dRect.left, dRect.top, 2 * rx, 2 * ry), 270.0f, -90.0f);
                    // curPoint tracks where the GraphicsPath currently ends, so that each
                    // following AddLine starts exactly there. It is reset after each corner and
                    // after each wedge.
                    curPoint = new Point(dRect.left, dRect.top + ry);

                    // left side
                    if (wedge && dRect.left == baseX1)
                    {
                        if (usePaths)
                        {
                            Win32.LineTo(hDC1, dRect.left, baseY1);
                            Win32.LineTo(hDC1, tipX, tipY);
                            Win32.LineTo(hDC1, baseX2, baseY2);
                        }
                        else
                        {
                            gp.AddLine(new Point(dRect.left, dRect.top + ry), new Point(dRect.left, baseY1));
                            gp.AddLine(new Point(dRect.left, baseY1), new Point(tipX, tipY));
                            gp.AddLine(new Point(tipX, tipY), new Point(baseX2, baseY2));
                            curPoint = new Point(baseX2, baseY2);
                        }
                    }

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.left, dRect.bottom - ry);
                    else
                        gp.AddLine(curPoint, new Point(dRect.left, dRect.bottom - ry));

                    // bottom-left corner
                    if (usePaths)
                    {
                        Win32.ArcTo(hDC1, dRect.left, dRect.bottom - 2 * ry, dRect.left + 2 * rx, dRect.bottom,
                            dRect.left, dRect.bottom - ry, dRect.left + rx, dRect.bottom);
                        Win32.LineTo(hDC1, dRect.left + rx, dRect.bottom);
                    }
                    else
                        gp.AddArc(new Rectangle(dRect.left, dRect.bottom - 2 * ry, 2 * rx, 2 * ry), 180.0f, -90.0f);
                    curPoint = new Point(dRect.left + rx, dRect.bottom);

                    // bottom side
                    if (wedge && dRect.top + height == baseY1)
                    {
                        if (usePaths)
                        {
                            Win32.LineTo(hDC1, baseX1, dRect.top + height);
                            Win32.LineTo(hDC1, tipX, tipY);
                            Win32.LineTo(hDC1, baseX2, baseY2);
                        }
                        else
                        {
                            gp.AddLine(new Point(dRect.left + rx, dRect.bottom), new Point(baseX1, dRect.top + height));
                            gp.AddLine(new Point(baseX1, dRect.top + height), new Point(tipX, tipY));
                            gp.AddLine(new Point(tipX, tipY), new Point(baseX2, baseY2));
                            curPoint = new Point(baseX2, baseY2);
                        }
                    }

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.right - rx, dRect.bottom);
                    else
                        gp.AddLine(curPoint, new Point(dRect.right - rx, dRect.bottom));

                    // bottom-right corner
                    if (usePaths)
                    {
                        Win32.ArcTo(hDC1, dRect.right - 2 * rx, dRect.bottom - 2 * ry, dRect.right, dRect.bottom,
                            dRect.right - rx, dRect.bottom, dRect.right, dRect.bottom - ry);
                        Win32.LineTo(hDC1, dRect.right, dRect.bottom - ry);
                    }
                    else
                        gp.AddArc(new Rectangle(dRect.right - 2 * rx, dRect.bottom - 2 * ry, 2 * rx, 2 * ry), 90.0f, -90.0f);
                    curPoint = new Point(dRect.right, dRect.bottom - ry);

                    // right side
                    if (wedge && dRect.left + width == baseX1)
                    {
                        if (usePaths)
                        {
                            Win32.LineTo(hDC1, dRect.left + width, baseY2);
                            Win32.LineTo(hDC1, tipX, tipY);
                            Win32.LineTo(hDC1, baseX1, baseY1);
                        }
                        else
                        {
                            gp.AddLine(new Point(dRect.right, dRect.bottom - ry), new Point(dRect.left + width, baseY2));
                            gp.AddLine(new Point(dRect.left + width, baseY2), new Point(tipX, tipY));
                            gp.AddLine(new Point(tipX, tipY), new Point(baseX1, baseY1));
                            curPoint = new Point(baseX1, baseY1);
                        }
                    }

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.right, dRect.top + ry);
                    else
                        gp.AddLine(curPoint, new Point(dRect.right, dRect.top + ry));

                    // top-right corner
                    if (usePaths)
                    {
                        Win32.ArcTo(hDC1, dRect.right - 2 * rx, dRect.top, dRect.right, dRect.top + 2 * ry,
                            dRect.right, dRect.top + ry, dRect.right - rx, dRect.top);
                        Win32.LineTo(hDC1, dRect.right - rx, dRect.top);
                    }
                    else
                        gp.AddArc(new Rectangle(dRect.right - 2 * rx, dRect.top, 2 * rx, 2 * ry), 0.0f, -90.0f);
                    curPoint = new Point(dRect.right - rx, dRect.top);

                    // top side
                    if (wedge && dRect.top == baseY1)
                    {
                        if (usePaths)
                        {
                            Win32.LineTo(hDC1, baseX2, dRect.top);
                            Win32.LineTo(hDC1, tipX, tipY);
                            Win32.LineTo(hDC1, baseX1, baseY1);
                        }
                        else
                        {
                            gp.AddLine(new Point(dRect.right - rx, dRect.top), new Point(baseX2, dRect.top));
                            gp.AddLine(new Point(baseX2, dRect.top), new Point(tipX, tipY));
                            gp.AddLine(new Point(tipX, tipY), new Point(baseX1, baseY1));
                            curPoint = new Point(baseX1, baseY1);
                        }
                    }

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.left + rx, dRect.top);
                    else
                        gp.AddLine(curPoint, new Point(dRect.left + rx, dRect.top));

                    // The figure is closed here, so the fill below covers the wedge and the
                    // rounded corners as one region.
                    if (usePaths)
                        Win32.EndPath(hDC1);
                    else
                        gp.CloseFigure();

                    // The GDI path is stroked or filled by mode, using whatever pen and brush are
                    // currently selected in that device context. The GraphicsPath route uses the
                    // fill flag, fillColor and the pen built above.
                    if (usePaths)
                    {
                        if (mode == 3)
                            Win32.StrokeAndFillPath(hDC1);
                        else if (mode == 2)
                            Win32.FillPath(hDC1);
                        else
                            Win32.StrokePath(hDC1);
                    }
                    else
                    {
                        if (fill)
                        {
                            // The brush is created per call and disposed straight after filling.
                            SolidBrush bkgBr = new SolidBrush(fillColor);
                            gr.FillPath(bkgBr, gp);
                            bkgBr.Dispose();
                        }
                        if (pen != null)
                            gr.DrawPath(pen, gp);
                    }

                    // The device context is released only if this branch acquired it.
                    if (opGr) ReleaseOpDC(gr);
                }
                else if (ShapeType == 133)
                {
                    // Shape 133 has half-ellipse caps of width k, the smaller of half the height
                    // and a sixth of the width. For example, 600 by 200 gives k = 100.
                    width = dRect.right - dRect.left;
                    height = dRect.bottom - dRect.top;
                    k = height / 2;
                    if (k > width / 6) k = width / 6;
                    bool usePaths = false;
                    IntPtr hDC1 = IntPtr.Zero;

                    GraphicsPath gp = null;
                    Point startPoint;
                    Rectangle arcRect;
                    bool opGr = false;

                    if (OpDCIsOpen(gr))
                    {
                        hDC1 = GetOpDC(gr);
                        if (!usePaths) opGr = true;
                        usePaths = true;
                    }

                    if (usePaths)
                        Win32.BeginPath(hDC1);
                    else
                        gp = new GraphicsPath();

                    if (usePaths) 
                        Win32.MoveToEx(hDC1, dRect.left + k, dRect.top, IntPtr.Zero);
                    else
                        startPoint = new Point(dRect.left + k, dRect.top);

                    if (usePaths)
                    {
                        // The left cap is the left half of an ellipse 2k wide and the full height
                        // tall. In GraphicsPath terms it sweeps from 270 degrees through 180 to
                        // 90, which is top to bottom through the left.
                        Win32.ArcTo(hDC1, dRect.left, dRect.top, dRect.left + 2 * k, dRect.bottom,
                            dRect.left + k, dRect.top, dRect.left + k, dRect.bottom);
                        Win32.LineTo(hDC1, dRect.left + k, dRect.bottom);
                    }
                    else
                    {
                        arcRect = new Rectangle(dRect.left, dRect.top, 2 * k, dRect.bottom - dRect.top);
                        gp.AddArc(arcRect, 270.0f, -180.0f);
                    }

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.right - k, dRect.bottom);
                    else
                        gp.AddLine(new Point(dRect.left + k, dRect.bottom), new Point(dRect.right - k, dRect.bottom));

                    if (usePaths)
                    {
                        // The right cap sweeps from 90 degrees back through 0 to 270, which is
                        // bottom to top through the right, closing the outer side of the shape.
                        Win32.ArcTo(hDC1, dRect.right - 2 * k, dRect.top, dRect.right, dRect.bottom,
                            dRect.right - k, dRect.bottom, dRect.right - k, dRect.top);
                        Win32.LineTo(hDC1, dRect.right - k, dRect.top);
                    }
                    else
                    {
                        arcRect = new Rectangle(dRect.right - 2 * k, dRect.top, 2 * k, dRect.bottom - dRect.top);
                        gp.AddArc(arcRect, 90.0f, -180.0f);
                    }

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.left + k, dRect.top);
                    else
                        gp.AddLine(new Point(dRect.right - k, dRect.top), new Point(dRect.left + k, dRect.top));

                    if (usePaths)
                        Win32.EndPath(hDC1);
                    else
                        gp.CloseFigure();

                    if (usePaths)
                    {
                        if (mode == 3)
                            Win32.StrokeAndFillPath(hDC1);
                        else if (mode == 2)
                            Win32.FillPath(hDC1);
                        else
                            Win32.StrokePath(hDC1);
                    }
                    else
                    {
                        if (fill)
                        {
                            SolidBrush bkgBr = new SolidBrush(fillColor);
                            gr.FillPath(bkgBr, gp);
                            bkgBr.Dispose();
                        }
                        if (pen != null)
                            gr.DrawPath(pen, gp);
                    }

                    // In outline modes, the inner half of the right-hand ellipse is drawn
                    // afterwards, from the bottom through its left back to the top, so the right
                    // end shows a full ellipse outline. In the GDI route, Arc runs
                    // counter-clockwise by default from its top start point to its bottom end
                    // point.
                    if (mode == 1 || mode == 3)
                    {
                        if (usePaths)
                            Win32.Arc(hDC1, dRect.right - 2 * k, dRect.top, dRect.right, dRect.bottom,
                                dRect.right - k, dRect.top, dRect.right - k, dRect.bottom);
                        else if (pen != null)
                            gr.DrawArc(pen, new Rectangle(dRect.right - 2 * k, dRect.top, 2 * k, dRect.bottom - dRect.top), 90.0f, 180.0f);
                    }

                    if (opGr) ReleaseOpDC(gr);
                }
                else if (ShapeType == 130)
                {
                    // Shape 130 uses the same left cap as 133, with k fixed at a sixth of the
                    // width. The right end curves inward instead of outward.
                    width = dRect.right - dRect.left;
                    height = dRect.bottom - dRect.top;
                    k = width / 6;
                    int a = 0;
                    bool usePaths = false;
                    IntPtr hDC1 = IntPtr.Zero;

                    GraphicsPath gp = null;
                    Point startPoint;
                    bool opGr = false;

                    if (OpDCIsOpen(gr))
                    {
                        hDC1 = GetOpDC(gr);
                        if (!usePaths) opGr = true;
                        usePaths = true;
                    }

                    if (usePaths)
                        Win32.BeginPath(hDC1);
                    else
                        gp = new GraphicsPath();

                    if (usePaths)
                        Win32.MoveToEx(hDC1, dRect.left + k, dRect.top, IntPtr.Zero);
                    else
                        startPoint = new Point(dRect.left + k, dRect.top);

                    if (usePaths)
                    {
                        Win32.ArcTo(hDC1, dRect.left, dRect.top, dRect.left + 2 * k, dRect.bottom,
                            dRect.left + k, dRect.top, dRect.left + k, dRect.bottom);
                        Win32.LineTo(hDC1, dRect.left + k, dRect.bottom);
                    }
                    else
                    {
                        gp.AddArc(new Rectangle(dRect.left, dRect.top, 2 * k, dRect.bottom - dRect.top), 270.0f, -180.0f);
                    }
                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.right - k, dRect.bottom);
                    else
                        gp.AddLine(new Point(dRect.left + k, dRect.bottom), new Point(dRect.right - k, dRect.bottom));

                    if (usePaths)
                    {
                        // Arc direction is switched to clockwise only for this arc. The previous
                        // direction is kept in a and restored at once, so later GDI arcs on the
                        // shared context are unaffected.
                        a = Win32.SetArcDirection(hDC1, AD_CLOCKWISE);
                        Win32.ArcTo(hDC1, dRect.right - k, dRect.top, dRect.right + k, dRect.bottom,
                            dRect.right, dRect.bottom, dRect.right, dRect.top);
                        Win32.SetArcDirection(hDC1, a);
                        Win32.LineTo(hDC1, dRect.right, dRect.top);
                    }
                    else
                        gp.AddArc(new Rectangle(dRect.right - k, dRect.top, 2 * k, dRect.bottom - dRect.top), 90.0f, 180.0f);

                    if (usePaths)
                        Win32.LineTo(hDC1, dRect.left + k, dRect.top);
                    else
                        gp.AddLine(new Point(dRect.right, dRect.top), new Point(dRect.left + k, dRect.top));

                    if (usePaths)
                        Win32.EndPath(hDC1);
                    else
                        gp.CloseFigure();

                    if (usePaths)
                    {
                        if (mode == 3)
                            Win32.StrokeAndFillPath(hDC1);
                        else if (mode == 2)
                            Win32.FillPath(hDC1);
                        else
                            Win32.StrokePath(hDC1);
                    }
                    else
                    {
                        if (fill)
                        {
                            SolidBrush bkgBr = new SolidBrush(fillColor);
                            gr.FillPath(bkgBr, gp);
                            bkgBr.Dispose();
                        }
                        if (pen != null)
                            gr.DrawPath(pen, gp);
                    }

                    if (opGr) ReleaseOpDC(gr);
                }
                else if (Polygon)
                {
                    // Each stored point is an offset in twips from the rectangle's top-left
                    // corner, converted separately on each axis with the print-or-screen rule.
                    Point[] points = null;
                    pwidth = e.ParaFrame[ParaFID].PointCount;
                    points = new Point[pwidth];
                    for (k = 0; k < pwidth; k++)
                    {
                        if (e.InPrinting)
                        {
                            points[k].X = dRect.left + TwipsToUnitX(e.ParaFrame[ParaFID].pPoint[k].X);
                            points[k].Y = dRect.top + TwipsToUnitY(e.ParaFrame[ParaFID].pPoint[k].Y);
                        }
                        else
                        {
                            points[k].X = dRect.left + TwipsToScrX(e.ParaFrame[ParaFID].pPoint[k].X);
                            points[k].Y = dRect.top + TwipsToScrY(e.ParaFrame[ParaFID].pPoint[k].Y);
                        }
                    }

                    // The line flag is read here independently of mode, but pen is still null in
                    // fill-only mode.
                    bool drawLine = True(e.ParaFrame[ParaFID].flags & 1024);
                    // DrawUserDrawing is first called with false. Only when it returns true is it
                    // called again with true, and the built-in polygon and line drawing is then
                    // skipped.
                    bool customShape = DrawUserDrawing(gr, points, pwidth, ParaFID, fill, fillColor, drawLine, pen, false);

                    if (customShape) DrawUserDrawing(gr, points, pwidth, ParaFID, fill, fillColor, drawLine, pen, true);
                    else
                    {
                        // A filled shape, or one whose last point equals its first, is drawn as a
                        // polygon. Otherwise consecutive points are joined by separate segments,
                        // so 3 open points give 2 lines.
                        if (fill || (points[0].X == points[pwidth - 1].X && points[0].Y == points[pwidth - 1].Y))
                            OurPolygon(gr, fill, fillColor, drawLine ? pen : null, points);
                        else
                            for (k = 0; k < pwidth - 1; k++)
                                DrawShadowLine(gr, points[k].X, points[k].Y, points[k + 1].X, points[k + 1].Y, pen, null);
                    }

                }
                else if (ShapeType == 136)
                {
                    int TextWidth, TextRot;
                    string s;
                    // Shape 136 draws the frame's text with a world transform. The font comes from
                    // the printer table when printing and the screen table otherwise.
                    int fnt = e.ParaFrame[ParaFID].TextFontId;
                    s = e.ParaFrame[ParaFID].text;
                    k = s.Length;
                    SIZE size;
                    // The text's natural width is measured with the same font handle that is later
                    // selected for drawing.
                    GetTextExtentPoint(gr, e.InPrinting ? e.PrtFont[fnt].hFont : e.TerFont[fnt].hFont, s, k, out size);
                    
                    TextWidth = size.cx;

                    int op = FindOpGr(gr);
                    IntPtr hDC1 = GetOpDC(op);
                    // SaveDC captures the context state. RestoreDC later undoes the world
                    // transform and graphics mode set below, in addition to the explicit font and
                    // color restores.
                    int State = Win32.SaveDC(hDC1);

                    TextRot = e.ParaFrame[ParaFID].TextRotation;
                    float a = (float)(TextRot * Math.PI / 180.0);
                    // k1 stretches the text horizontally to fill the rectangle's width. For
                    // example, a 300-wide rectangle and 150-wide text give 2. MakeXFORM receives
                    // the text's natural centre, the rectangle's centre, scales k1 and 1, and the
                    // rotation in radians.
                    float k1 = (float)(dRect.right - dRect.left) / (float)TextWidth;
                    float cx = dRect.left + (TextWidth / 2f);
                    float cy = dRect.top + (dRect.bottom - dRect.top) / 2f;
                    float cx1 = dRect.left + (dRect.right - dRect.left) / 2f;
                    float cy1 = dRect.top + (dRect.bottom - dRect.top) / 2f;
                    XFORM tempMx = MakeXFORM(cx, cy, cx1, cy1, k1, 1, a);

                    // SetWorldTransform has effect only in the advanced graphics mode, so the mode
                    // is set first.
                    Win32.SetGraphicsMode(hDC1, Win32.GM_ADVANCED);
                    Win32.SetWorldTransform(hDC1, ref tempMx);

                    IntPtr hfontOld = Win32.SelectObject(hDC1, e.InPrinting ? e.PrtFont[fnt].hFont : e.TerFont[fnt].hFont);
                    SetBkMode(gr, 1); // TRANSPARENT
                    int oldColor = Win32.SetTextColor(hDC1, ToColorRef(e.TerFont[fnt].TextColor));
                    Win32.ExtTextOut(hDC1, dRect.left, dRect.top, 2, IntPtr.Zero, s.ToCharArray(), s.Length, IntPtr.Zero);

                    // The previous font and text color are reselected before restoring the saved
                    // state.
                    Win32.SelectObject(hDC1, hfontOld);
                    Win32.SetTextColor(hDC1, oldColor);
                    Win32.RestoreDC(hDC1, State);

                    // The device context obtained from FindOpGr is released.
                    ReleaseOpDC(gr);
                }
                else 
                {
                    // This fallback draws a right-pointing block arrow. The adjustment values
                    // default to 16500 and 5500 out of 22000, which is 75 and 25 percent. For
                    // example, 400 by 200 gives dx 300 and dy 50: a shaft from top+50 to bottom-50
                    // ending at left+300, and a head whose tip is at the right edge at mid-height.
                    Point[] points = new Point[8];
                    int adjD = 22000;
                    int adjVal1 = (e.ParaFrame[ParaFID].AdjVal1 == 0) ? 16500 : e.ParaFrame[ParaFID].AdjVal1;
                    int adjVal2 = (e.ParaFrame[ParaFID].AdjVal2 == 0) ? 5500 : e.ParaFrame[ParaFID].AdjVal2;

                    int dx = MulDiv(dRect.right - dRect.left, adjVal1, adjD);
                    int dy = MulDiv(dRect.bottom - dRect.top, adjVal2, adjD);
                    points[0].X = points[7].X = dRect.left;
                    points[0].Y = points[7].Y = dRect.top + dy;
                    points[1].X = points[0].X + dx;
                    points[1].Y = points[0].Y;
                    points[2].X = points[1].X;
                    points[2].Y = dRect.top;
                    points[3].X = dRect.right;
                    points[3].Y = dRect.top + ((dRect.bottom - dRect.top) / 2);
                    points[4].X = points[1].X;
                    points[4].Y = dRect.bottom;
                    points[5].X = points[0].X + dx;
                    points[5].Y = dRect.bottom - dy;
                    points[6].X = dRect.left;
                    points[6].Y = dRect.bottom - dy;
                    OurPolygon(gr, fill, fillColor, pen, points);
                }
                // The shared pen built before the shape branches is disposed once here, after
                // whichever branch ran.
                if (pen != null) pen.Dispose();
            }
            else
            {

                // The fill is skipped when no pattern is set or when the fill color equals the
                // page color.
                if (e.ParaFrame[ParaFID].FillPattern > 0 && fillColor != PageColor())
                {
                    // The fill starts one unit inside the top and left edges.
                    RECT r = dRect;
                    r.top++;
                    r.left++;
                    // A stored opacity of 0 means none. Otherwise the value minus 1 is used,
                    // capped at 255. For example, FillOpacity 129 gives 128, and 300 is capped to
                    // 255.
                    if (e.ParaFrame[ParaFID].FillOpacity > 0)
                    {
                        int curr_opacity = e.ParaFrame[ParaFID].FillOpacity - 1;
                        if (curr_opacity > 255) curr_opacity = 255;
                        OurFillRectangleOpacity(gr, r, fillColor, curr_opacity);
                    }
                    else
                        OurFillRectangle(gr, fillColor, r);
                }

                // When flag bit 8388608 is set and a picture is assigned, the picture is drawn
                // over the whole rectangle after any color fill.
                if (True(e.ParaFrame[ParaFID].flags & 8388608) && e.ParaFrame[ParaFID].FillPict > 0)
                {
                    PictOut(gr,
                            dRect.left,
                            dRect.top,
                            dRect.right - dRect.left,
                            dRect.bottom - dRect.top,
                            e.ParaFrame[ParaFID].FillPict,
                            1,
                            -1,
                            true);
                }

                // The border is drawn only when a line width is stored and flag bit 1024 is set.
                if (e.ParaFrame[ParaFID].LineWdth > 0 && True(e.ParaFrame[ParaFID].flags & 1024))
                {

                    if (e.InPrinting)
                        linew = TwipsToUnitX(e.ParaFrame[ParaFID].LineWdth);
                    else
                        linew = TwipsToScrX(e.ParaFrame[ParaFID].LineWdth);
                    if (e.InPrintPreview && linew < ScrToUnitX(1)) linew = ScrToUnitX(1);
                    // After conversion and the preview minimum, the width is forced to at least 1,
                    // so the linew > 0 checks below are met.
                    if (!(linew > 0)) linew = 1;

                    // With opacity set, the border is drawn in one call using the same minus-1 and
                    // cap-255 rule as the fill, and the dotted-line flag is not applied.
                    if (e.ParaFrame[ParaFID].LineOpacity > 0)
                    {

                        int curr_opacity = e.ParaFrame[ParaFID].LineOpacity - 1;
                        if (curr_opacity > 255) curr_opacity = 255;
                        OurDrawRectangleOpacity(gr, dRect, e.ParaFrame[ParaFID].LineColor, linew, curr_opacity);
                    }
                    else
                    {
                        // The vertical edges use the width converted on the X axis.
                        if (linew > 0)
                        {
                            DashStyle ds = DashStyle.Solid;
                            if (True(e.ParaFrame[ParaFID].flags & 2048))
                            {
                                ds = DashStyle.Dot;
                                linew = 1;
                            }
                            pen = new Pen(e.ParaFrame[ParaFID].LineColor, linew);
                            pen.DashStyle = ds;
                            DrawShadowLine(gr, dRect.left, dRect.top, dRect.left, dRect.bottom, pen, null);
                            DrawShadowLine(gr, dRect.right, dRect.top, dRect.right, dRect.bottom, pen, null);
                            pen.Dispose();
                        }
                        // The horizontal edges use the width converted on the Y axis, because the
                        // two axes may convert twips differently. Each pair of edges gets its own
                        // pen, disposed after use.
                        if (e.InPrinting)
                            linew = TwipsToUnitY(e.ParaFrame[ParaFID].LineWdth);
                        else
                            linew = TwipsToScrY(e.ParaFrame[ParaFID].LineWdth);
                        if (e.InPrintPreview && linew < ScrToUnitY(1)) linew = ScrToUnitY(1);
                        if (!(linew > 0)) linew = 1;
                        if (linew > 0)
                        {

                            DashStyle ds = DashStyle.Solid;
                            if (True(e.ParaFrame[ParaFID].flags & 2048))
                            {
                                ds = DashStyle.Dot;
                                linew = 1;
                            }
                            pen = new Pen(e.ParaFrame[ParaFID].LineColor, linew);
                            pen.DashStyle = ds;
                            DrawShadowLine(gr, dRect.left, dRect.top, dRect.right, dRect.top, pen, null);
                            DrawShadowLine(gr, dRect.left, dRect.bottom, dRect.right, dRect.bottom, pen, null);
                            pen.Dispose();
                        }
                    }
                }
            }

            // Success is reported no matter which branch ran or whether anything was drawn.
            return true;
        }

    }
}
