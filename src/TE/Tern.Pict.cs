using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Pictures, image maps, rules, shapes and frames, embedded controls and form fields, the page
	/// background and external fonts.
	/// A picture or object is one Tern.PICT_CHAR whose font slot has PictType set: 1 an image,
	/// CONTROL_PICT a WinForms control (StrFont.CtlIndex), OBJ_PICT the anchor of a rule or shape
	/// (StrFont.FrameId is its ParaFrame).
	/// </summary>
	public partial class Tern
	{
		// An image map: its name and areas; CurRect is the area the calls with index -1 read and set.
		internal class StrMapRect { public string alt = "", href = "", target = ""; public Rectangle rect; }
		internal class StrImageMap { public string name = ""; public List<StrMapRect> rects = new List<StrMapRect>(); public int CurRect = -1; }
		internal List<StrImageMap> ImageMaps = new List<StrImageMap> { null };     // id 0 unused

		// An embedded control: the control, its name, type and the id the caller gave; font is its picture slot.
		internal class StrControl { public Control ctl; public string name = ""; public int type, CtlId, font; }
		internal List<StrControl> Ctls = new List<StrControl>();

		internal int BkPictId, BkPictFlags;
		internal PrivateFontCollection ExtFonts;
		bool CtlPaintHooked;

		// ---- helpers ----

		bool IsPict(int font) { return font > 0 && font < TotalFonts && TerFont[font] != null && TerFont[font].PictType != 0; }
		bool IsFont(int font) { return font >= 0 && font < TotalFonts && TerFont[font] != null; }
		bool IsFrame(int fid) { return fid > 0 && fid < TotalParaFrames && ParaFrame[fid] != null && ParaFrame[fid].InUse; }
		int PixToTwipsX(int x) { return (int)Math.Round(x * 1440.0 / ResX); }
		int PixToTwipsY(int y) { return (int)Math.Round(y * 1440.0 / ResY); }
		int TwipsToPixX(int t) { return (int)Math.Round(t * (double)ResX / 1440); }
		int TwipsToPixY(int t) { return (int)Math.Round(t * (double)ResY / 1440); }

		// The size of an image in twips, from its own resolution.
		static void ImageTwips(Image img, out int w, out int h)
		{
			float rx = img.HorizontalResolution > 1 ? img.HorizontalResolution : 96, ry = img.VerticalResolution > 1 ? img.VerticalResolution : 96;
			w = (int)Math.Round(img.Width * 1440 / rx); h = (int)Math.Round(img.Height * 1440 / ry);
		}

		// The ParaFrame that floats a picture, 0 when the picture is inline.
		int PictFloatFrame(int pict)
		{
			for (int i = 1; i < TotalParaFrames; i++) if (ParaFrame[i] != null && ParaFrame[i].InUse && ParaFrame[i].pict == pict && (ParaFrame[i].flags & PFRAME_PICT) != 0) return i;
			return 0;
		}

		// A new object slot (rule or shape anchor) owning the frame.
		int NewObjectFont(int frame, int WidthTwips, int HeightTwips)
		{
			var f = new StrFont { PictType = OBJ_PICT, style = PICT, FrameId = frame, PictWidth = WidthTwips, PictHeight = HeightTwips, PictFlags = PICTF_PICT };
			int font = GetFontId(f);
			ParaFrame[frame].pict = font;
			return font;
		}

		// ---- pictures ----

		/// <summary>A picture slot for an image (not yet in the text); align is a tc.PictVert value.</summary>
		public int TerPictFromImage(Image img, int align, bool embed, string LinkFile)
		{
			if (img == null) return 0;
			int w, h;
			ImageTwips(img, out w, out h);
			byte[] data = null;
			try { using (var ms = new MemoryStream()) { img.Save(ms, img.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : img.RawFormat); data = ms.ToArray(); } }
			catch (Exception) { }
			int pict = AddPicture(img, data, w, h);
			TerFont[pict].PictAlign = align; TerFont[pict].PictFlags = PICTF_PICT;
			TerFont[pict].LinkFile = embed || LinkFile == null ? "" : LinkFile;
			return pict;
		}

		/// <summary>
		/// Reads a picture file into a picture slot; embed keeps no link to the file. The slot is put at
		/// the cursor when insert is set. Returns the picture id, 0 when the file is no picture.
		/// </summary>
		public int TerInsertPictureFile(string file, bool embed, int align, bool insert)
		{
			byte[] data;
			Image img;
			try { data = File.ReadAllBytes(file); img = Image.FromStream(new MemoryStream(data)); }
			catch (Exception) { LastError = ERR_NO_FILE; return 0; }
			int w, h;
			ImageTwips(img, out w, out h);
			int pict = AddPicture(img, data, w, h);
			TerFont[pict].PictAlign = align; TerFont[pict].PictFlags = PICTF_PICT;
			TerFont[pict].LinkFile = embed ? "" : file;
			if (insert) TerInsertObjectId(pict, true);
			return pict;
		}

		/// <summary>Puts a picture, control or object at the cursor.</summary>
		public bool TerInsertObjectId(int pict, bool repaint)
		{
			if (!IsPict(pict)) return false;
			if (CurLine < 0 || CurLine >= TotalLines) { CurLine = TotalLines - 1; CurCol = 0; }
			InsertChar(CurLine, CurCol, PICT_CHAR, pict);
			modified = true;
			CurCol++;
			if (TerFont[pict].CtlIndex > 0) ShowControls();
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>Inserts every page of a multi-page TIFF (the file, or data when file is null) as a picture in its own paragraph after the cursor's. Returns the number of pages.</summary>
		public int TerInsertTiffPicts(string file, byte[] data, bool repaint)
		{
			Image img;
			try
			{
				if (data == null) data = File.ReadAllBytes(file);
				img = Image.FromStream(new MemoryStream(data));
			}
			catch (Exception) { LastError = ERR_NO_FILE; return 0; }
			int pages = 1;
			try { pages = img.GetFrameCount(FrameDimension.Page); } catch (Exception) { }
			if (CurLine < 0 || CurLine >= TotalLines) CurLine = TotalLines - 1;
			// after the cursor's paragraph; before it when it ends a cell, outside the row after a row end
			StrLine cur = text[CurLine];
			char last = cur.len > 0 ? cur.txt[cur.len - 1] : ParaChar;
			int at = last == CellChar ? CurLine : CurLine + 1, pfmt = cur.pfmt, cid = cur.cid;
			if (last == RowChar) cid = cid > 0 ? cell[cid].ParentCell : 0;
			InsertLines(at, pages);
			for (int p = 0; p < pages; p++)
			{
				if (pages > 1) img.SelectActiveFrame(FrameDimension.Page, p);
				var page = new Bitmap(img);
				page.SetResolution(img.HorizontalResolution > 1 ? img.HorizontalResolution : 96, img.VerticalResolution > 1 ? img.VerticalResolution : 96);
				int w, h;
				ImageTwips(page, out w, out h);
				int pict = AddPicture(page, null, w, h);
				TerFont[pict].PictFlags = PICTF_PICT;
				TerFont[pict].LinkFile = file ?? "";
				text[at + p] = new StrLine { txt = new[] { PICT_CHAR, ParaChar }, cfmt = new[] { pict, 0 }, len = 2, pfmt = pfmt, cid = cid, flags = ClsTe.PF_PARA };
			}
			CurLine = at + pages - 1; CurCol = 1;
			modified = true;
			if (repaint) Invalidate();
			return pages;
		}

		/// <summary>Picture flags (PICTF_...), align (tc.PictVert) and link type (1 image map, 2 + n an input image of form field n).</summary>
		public bool TerSetPictInfo(int pict, int flags, int align, int LinkType)
		{
			if (!IsPict(pict)) return false;
			StrFont f = TerFont[pict];
			f.PictFlags = flags | PICTF_PICT; f.PictAlign = align; f.PictAux = LinkType;
			return true;
		}

		/// <summary>
		/// Reads a character format as a picture: flags (128 a picture, 16384 in a hyperlink), the
		/// picture's rectangle in pixels (position from the last paint), align and link type. For a
		/// text format the add-on reads flags as its style bits and LinkType as its font slot (the
		/// AuxId it gave TerCreateFont3: HtsSetFont and the writer find a slot's fonts by it).
		/// </summary>
		public bool TerGetPictInfo(int font, ref int flags, ref Rectangle rect, ref int align, ref int LinkType)
		{
			if (!IsFont(font)) return false;
			StrFont f = TerFont[font];
			flags = f.PictType != 0 ? f.PictFlags | PICTF_PICT : FontStyleBits(f);
			if (f.FieldCode > 0 && f.FieldCode < FieldCodes.Count && FieldCodes[f.FieldCode].TrimStart().StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase)) flags |= PICTF_LINK;
			rect = f.PictType != 0 ? new Rectangle(f.PictX, f.PictY, TwipsToPixX(f.PictWidth), TwipsToPixY(f.PictHeight)) : new Rectangle();
			align = f.PictAlign; LinkType = f.PictType != 0 ? f.PictAux : f.AuxId;
			return true;
		}

		/// <summary>Picture size in pixels (controls are resized too); a size of 0 or less keeps the other side's proportion, or for a control that side.</summary>
		public bool TerSetPictSize(int pict, int width, int height)
		{
			if (!IsPict(pict)) return false;
			StrFont f = TerFont[pict];
			int w = width > 0 ? PixToTwipsX(width) : 0, h = height > 0 ? PixToTwipsY(height) : 0;
			if (w == 0 && h == 0) return false;
			if (f.CtlIndex > 0)
			{
				if (w == 0) w = f.PictWidth;
				if (h == 0) h = f.PictHeight;
				Control ctl = Ctls[f.CtlIndex - 1].ctl;
				if (ctl != null) ctl.Size = new Size(TwipsToPixX(w), TwipsToPixY(h));
			}
			else
			{
				if (w == 0) w = f.PictHeight > 0 ? MulDivT(f.PictWidth, h, f.PictHeight) : h;
				if (h == 0) h = f.PictWidth > 0 ? MulDivT(f.PictHeight, w, f.PictWidth) : w;
			}
			f.PictWidth = w; f.PictHeight = h;
			int frame = PictFloatFrame(pict);
			if (frame > 0) { ParaFrame[frame].width = w; ParaFrame[frame].height = h; }
			modified = true;
			return true;
		}

		/// <summary>
		/// Picture size in percent of the text width (the current cell's when InTable) and height; with
		/// one side given the other keeps the picture's proportion.
		/// </summary>
		public bool TerSetPictPctSize(int pict, int WidthPct, int HeightPct, bool InTable, bool repaint)
		{
			if (!IsPict(pict) || (WidthPct <= 0 && HeightPct <= 0)) return false;
			StrFont f = TerFont[pict];
			int avail = TextWidthTwips(0);
			int c = TotalLines > 0 ? text[InTable && CurLine < TotalLines && text[CurLine].cid > 0 ? CurLine : TotalLines - 1].cid : 0;
			if (InTable && c > 0 && c < TotalCells) avail = Math.Max(144, cell[c].width - Math.Max(0, cell[c].LeftPad) - Math.Max(0, cell[c].RightPad));
			StrSect s = TerSect[0];
			int availH = Math.Max(1440, COp.Twips(s.PprHeight - s.TopMargin - s.BotMargin));
			int w = WidthPct > 0 ? MulDivT(avail, WidthPct, 100) : 0, h = HeightPct > 0 ? MulDivT(availH, HeightPct, 100) : 0;
			if (w == 0) w = f.PictHeight > 0 ? MulDivT(f.PictWidth, h, f.PictHeight) : h;
			if (h == 0) h = f.PictWidth > 0 ? MulDivT(f.PictHeight, w, f.PictWidth) : w;
			f.PictWidth = w; f.PictHeight = h; f.WidthPct = WidthPct; f.HeightPct = HeightPct;
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>Raise (twips) of a character format; a picture's vertical offset.</summary>
		public int TerGetPictOffset(int font)
		{
			return IsFont(font) ? TerFont[font].offset : 0;
		}

		/// <summary>Reads (get) or sets the file a picture links to ("" an embedded picture).</summary>
		public bool TerPictLinkName(int pict, bool get, ref string name)
		{
			if (!IsPict(pict)) return false;
			if (get) name = TerFont[pict].LinkFile ?? "";
			else TerFont[pict].LinkFile = name ?? "";
			return true;
		}

		/// <summary>Reads (get) or sets the alternate text of a picture.</summary>
		public bool TerPictAltInfo(int pict, bool get, ref string alt)
		{
			if (!IsPict(pict)) return false;
			if (get) alt = TerFont[pict].AltText ?? "";
			else TerFont[pict].AltText = alt ?? "";
			return true;
		}

		public bool TerSavePict(int pict, string file, ImageFormat format)
		{
			return TerSavePict2(pict, file, format, false);
		}

		/// <summary>Saves a picture to a file; with NoLoss set a JPEG save is refused for a picture with transparency.</summary>
		public bool TerSavePict2(int pict, string file, ImageFormat format, bool NoLoss)
		{
			if (!IsPict(pict) || TerFont[pict].pict == null) return false;
			Image img = TerFont[pict].pict;
			if (NoLoss && format.Guid == ImageFormat.Jpeg.Guid && Image.IsAlphaPixelFormat(img.PixelFormat)) return false;
			try
			{
				if (format.Guid == ImageFormat.Emf.Guid && !(img is Metafile)) return false;   // no encoder makes a metafile from a bitmap
				img.Save(file, format);
			}
			catch (Exception) { return false; }
			return File.Exists(file);
		}

		/// <summary>
		/// The file of a placeholder picture (a framed cross) shown for a picture that cannot be found;
		/// it is written to the temporary folder on first use.
		/// </summary>
		public string TerGetPlaceHolderPict()
		{
			string file = Path.Combine(Path.GetTempPath(), "ter_placeholder.png");
			if (File.Exists(file)) return file;
			try
			{
				using (var bmp = new Bitmap(32, 32))
				using (var g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.White);
					g.DrawRectangle(Pens.Gray, 0, 0, 31, 31);
					g.DrawLine(Pens.Red, 6, 6, 25, 25); g.DrawLine(Pens.Red, 25, 6, 6, 25);
					bmp.Save(file, ImageFormat.Png);
				}
			}
			catch (Exception) { return ""; }
			return file;
		}

		// ---- floating pictures and frames ----

		/// <summary>Floats a picture (tc.PictFrame: 1 left, 2 right, 3 centre; 0 back inline). Returns its frame id.</summary>
		public int TerSetPictFrame(int pict, int type, bool repaint)
		{
			return TerSetPictFrame2(pict, type, 0, 0, repaint);
		}

		/// <summary>Floats a picture at x, y (twips from its paragraph). Returns its frame id.</summary>
		public int TerSetPictFrame2(int pict, int type, int x, int y, bool repaint)
		{
			if (!IsPict(pict)) return 0;
			int frame = PictFloatFrame(pict);
			if (type == (int)PictFrame.None)
			{
				if (frame > 0) ParaFrame[frame].InUse = false;
				return 0;
			}
			if (frame == 0) frame = GetParaFrameSlot();
			StrParaFrame pf = ParaFrame[frame];
			pf.pict = pict; pf.x = x; pf.y = y; pf.width = TerFont[pict].PictWidth; pf.height = TerFont[pict].PictHeight;
			pf.flags = PFRAME_PICT | (type == (int)PictFrame.Left ? PFRAME_FLOAT_LEFT : type == (int)PictFrame.Right ? PFRAME_FLOAT_RIGHT : PFRAME_CENTER);
			if (repaint) Invalidate();
			return frame;
		}

		/// <summary>How a picture floats (tc.PictFrame).</summary>
		public int TerGetPictFrame(int pict)
		{
			int frame = PictFloatFrame(pict);
			if (frame == 0) return (int)PictFrame.None;
			int f = ParaFrame[frame].flags;
			return (f & PFRAME_FLOAT_LEFT) != 0 ? (int)PictFrame.Left : (f & PFRAME_FLOAT_RIGHT) != 0 ? (int)PictFrame.Right : (int)PictFrame.Center;
		}

		/// <summary>
		/// A horizontal rule: an object whose frame holds the rule. width: negative a percent of the
		/// text width, positive twips; height its thickness (twips); flags 8 centre, 4 right, 16777216 in a cell.
		/// Returns the object's font id.
		/// </summary>
		public int TerCreateHtmlRule(int type, int width, int height, Color color, int flags)
		{
			int frame = GetParaFrameSlot();
			StrParaFrame pf = ParaFrame[frame];
			int avail = TextWidthTwips(0);
			int twips = width < 0 ? MulDivT(avail, -width, 100) : width > 0 ? width : avail;
			pf.flags = flags | PFRAME_HTML_RULER;
			pf.ShapeType = type;
			pf.x = width < 0 ? -width : width;                     // the percent, or the width in twips
			pf.width = width < 0 ? -Math.Max(1, -width / 10) : width;  // negative: a percent rule
			pf.height = Math.Max(height, 0);
			pf.DistFromText = Math.Max(height, 0);
			pf.LineColor = color; pf.BackColor = color; pf.FillBk = 1;
			return NewObjectFont(frame, twips, Math.Max(height, 15));
		}

		/// <summary>
		/// A shape (a text box: ShapeType 202 a rectangle) at x, y (twips), in ParentFID when nested.
		/// Flags are frame flags (PFRAME_...), flags2 the second set. NewParaFID gets the frame that the
		/// text of the box goes to. Returns the anchor object's font id, put at the cursor when insert is set.
		/// </summary>
		public int TerCreateShape(int ShapeType, int x, int y, int width, int height, int ParentFID, int BorderWidth, Color BorderColor,
			int flags, int flags2, bool insert, ref int NewParaFID, bool repaint)
		{
			int frame = GetParaFrameSlot();
			StrParaFrame pf = ParaFrame[frame];
			pf.ShapeType = pf.OrigShapeType = ShapeType;
			pf.x = x; pf.y = y; pf.width = width; pf.height = height;
			pf.LineWdth = BorderWidth; pf.LineColor = BorderColor;
			pf.flags = flags; pf.flags2 = flags2;
			if (BorderWidth > 0) pf.flags |= PFRAME_BORDER;
			if (IsFrame(ParentFID)) { pf.ParentFrame = ParentFID; pf.flags |= PFRAME_NESTED; }
			pf.ZOrder = frame;
			NewParaFID = frame;
			int font = NewObjectFont(frame, Math.Max(width, 0), Math.Max(height, 0));
			if (insert) TerInsertObjectId(font, false);
			if (repaint) Invalidate();
			return font;
		}

		// Frame parameters: see tc.Frame.
		public int TerGetFrameParam(int fid, int type)
		{
			if (!IsFrame(fid)) return 9999;
			StrParaFrame pf = ParaFrame[fid];
			bool abs = (pf.flags & PFRAME_ABSOLUTE) != 0;
			switch ((Frame)type)
			{
				case Frame.XPos: return pf.x;
				case Frame.YPos: return pf.y;
				case Frame.Width: return pf.width;
				case Frame.FillBk: return pf.FillBk;
				case Frame.Height: return pf.height;
				case Frame.PageMode: return (pf.flags & PFRAME_PICT) != 0 ? 0 : abs ? 1 : 2;
				case Frame.Href: return abs ? 5 : 0;
				case Frame.ShapeType: return pf.ShapeType;
				case Frame.LineWidth: return pf.LineWdth;
				case Frame.ZOrder: return pf.ZOrder;
				case Frame.Pict: return pf.pict;
				case Frame.FrameType: return pf.flags;
				case Frame.FormCtlType:
					if (IsPict(pf.pict) && TerFont[pf.pict].CtlIndex > 0) return Ctls[TerFont[pf.pict].CtlIndex - 1].type;
					return IsPict(pf.pict) && TerFont[pf.pict].PictAux >= 2 ? (int)FormCtl.Button : -1;
				case Frame.Flags2: return pf.flags2;
				case Frame.ParentFrame: return pf.ParentFrame;
				case Frame.Margin: return pf.DistFromText;
				case Frame.TopPad: return pf.TopPad;
				case Frame.BotPad: return pf.BotPad;
			}
			return 9999;
		}

		public Color TerGetFrameParamClr(int fid, int type)
		{
			if (!IsFrame(fid)) return CLR_AUTO;
			return type == (int)Frame.BackColor ? ParaFrame[fid].BackColor : ParaFrame[fid].LineColor;
		}

		public bool TerSetFrameParam(int fid, int type, int val)
		{
			if (!IsFrame(fid)) return false;
			StrParaFrame pf = ParaFrame[fid];
			switch ((Frame)type)
			{
				case Frame.XPos: pf.x = val; break;
				case Frame.YPos: pf.y = val; break;
				case Frame.Width: pf.width = val; break;
				case Frame.FillBk: pf.FillBk = val; break;
				case Frame.Height: pf.height = val; break;
				case Frame.ShapeType: pf.ShapeType = val; break;
				case Frame.LineWidth: pf.LineWdth = val; break;
				case Frame.ZOrder: pf.ZOrder = val; break;
				case Frame.FrameType: pf.flags = val; break;
				case Frame.Flags2: pf.flags2 = val; break;
				case Frame.ParentFrame: pf.ParentFrame = IsFrame(val) ? val : 0; if (pf.ParentFrame > 0) pf.flags |= PFRAME_NESTED; break;
				case Frame.Margin: pf.DistFromText = val; break;
				case Frame.TopPad: pf.TopPad = val; break;
				case Frame.BotPad: pf.BotPad = val; break;
				default: return false;
			}
			modified = true;
			return true;
		}

		/// <summary>
		/// A drawing object's frame: width and height (twips), its line width when it has a border
		/// (PFRAME_BORDER) or else its frame flags, fill and line colour, and its frame flags.
		/// </summary>
		public bool TerGetDrawObjectInfo(int fid, ref int width, ref int height, ref int style, ref Color fill, ref Color line, ref int flags)
		{
			if (!IsFrame(fid)) return false;
			StrParaFrame pf = ParaFrame[fid];
			width = pf.width; height = pf.height;
			style = (pf.flags & PFRAME_BORDER) != 0 ? pf.LineWdth : pf.flags;
			fill = pf.FillBk != 0 || (pf.flags & PFRAME_HTML_RULER) != 0 ? pf.BackColor : CLR_WHITE;
			line = pf.LineColor;
			flags = pf.flags;
			return true;
		}

		// ---- image maps ----

		/// <summary>A new image map; returns its id (an existing map of that name is emptied and reused).</summary>
		public int TerCreateImageMap(string name)
		{
			int id = TerImageMapNameToId(name);
			if (id > 0) { ImageMaps[id].rects.Clear(); ImageMaps[id].CurRect = -1; return id; }
			ImageMaps.Add(new StrImageMap { name = name ?? "" });
			return ImageMaps.Count - 1;
		}

		public int TerImageMapNameToId(string name)
		{
			for (int i = 1; i < ImageMaps.Count; i++) if (string.Equals(ImageMaps[i].name, name, StringComparison.OrdinalIgnoreCase)) return i;
			return 0;
		}

		public bool TerAddImageMapRect(int MapId, string alt, string href, string target, int left, int top, int right, int bottom)
		{
			if (MapId <= 0 || MapId >= ImageMaps.Count) return false;
			StrImageMap m = ImageMaps[MapId];
			m.rects.Add(new StrMapRect { alt = alt ?? "", href = href ?? "", target = target ?? "", rect = Rectangle.FromLTRB(left, top, right, bottom) });
			m.CurRect = m.rects.Count - 1;
			return true;
		}

		public bool TerGetImageMapInfo(int MapId, ref string name, ref int count)
		{
			if (MapId <= 0 || MapId >= ImageMaps.Count) return false;
			name = ImageMaps[MapId].name; count = ImageMaps[MapId].rects.Count;
			return true;
		}

		/// <summary>An area of a map: n counts from 0, -1 is the current area (the last added or hit).</summary>
		public bool TerGetImageMapRectInfo(int MapId, int n, ref string alt, ref string href, ref string target, ref int left, ref int top, ref int right, ref int bottom)
		{
			StrMapRect r = MapRect(MapId, n);
			if (r == null) return false;
			alt = r.alt; href = r.href; target = r.target;
			left = r.rect.Left; top = r.rect.Top; right = r.rect.Right; bottom = r.rect.Bottom;
			return true;
		}

		public bool TerSetMapRectInfo(int MapId, int n, string alt, string href, string target)
		{
			StrMapRect r = MapRect(MapId, n);
			if (r == null) return false;
			if (alt != null) r.alt = alt;
			if (href != null) r.href = href;
			if (target != null) r.target = target;
			modified = true;
			return true;
		}

		StrMapRect MapRect(int MapId, int n)
		{
			if (MapId <= 0 || MapId >= ImageMaps.Count) return null;
			StrImageMap m = ImageMaps[MapId];
			if (n < 0) n = m.CurRect;
			return n >= 0 && n < m.rects.Count ? m.rects[n] : null;
		}

		// The area of a picture's map under a point (pixels from the picture's corner); it becomes the current area.
		internal int HitImageMap(int pict, int x, int y)
		{
			int id = TerGetPictMapId(pict);
			if (id <= 0) return -1;
			StrImageMap m = ImageMaps[id];
			for (int i = 0; i < m.rects.Count; i++) if (m.rects[i].rect.Contains(x, y)) return m.CurRect = i;
			return -1;
		}

		public int TerGetPictMapId(int pict)
		{
			return IsPict(pict) && TerFont[pict].ImageMapId < ImageMaps.Count ? TerFont[pict].ImageMapId : 0;
		}

		public bool TerSetPictMapId(int pict, int MapId)
		{
			if (!IsPict(pict) || MapId < 0 || MapId >= ImageMaps.Count) return false;
			TerFont[pict].ImageMapId = MapId;
			return true;
		}

		// ---- page background ----

		/// <summary>The background picture of the pages (0: none); flags 2 tiles it.</summary>
		public bool TerSetBkPictId(int pict, int flags, bool repaint)
		{
			if (pict != 0 && !IsPict(pict)) return false;
			BkPictId = pict; BkPictFlags = flags;
			modified = true;
			if (repaint) Invalidate();
			return true;
		}

		public int TerGetBkPictId() { return BkPictId; }

		public bool TerSetPageBkColor(Color color)
		{
			PageBkColor = color;      // painted by CDraw (PageColor)
			modified = true;
			Invalidate();
			return true;
		}

		// ---- embedded controls and form fields ----

		/// <summary>
		/// Puts a WinForms control in the text as an object: the control becomes a child of the editor,
		/// shown where its character is laid out. type is the add-on's field type (tc.FormCtl), CtlId the
		/// caller's id. The object is put at the cursor when insert is set. Returns its font id.
		/// </summary>
		public int TerInsertControl(Control ctl, string name, int type, int CtlId, bool insert)
		{
			if (ctl == null) return 0;
			var c = new StrControl { ctl = ctl, name = name ?? "", type = type, CtlId = CtlId };
			Ctls.Add(c);
			var f = new StrFont { PictType = CONTROL_PICT, style = PICT, PictFlags = PICTF_PICT, CtlIndex = Ctls.Count, PictWidth = PixToTwipsX(ctl.Width), PictHeight = PixToTwipsY(ctl.Height) };
			c.font = GetFontId(f);
			ctl.Visible = false;
			Controls.Add(ctl);
			if (!CtlPaintHooked) { Paint += (s, ev) => ShowControls(); CtlPaintHooked = true; }
			if (insert) TerInsertObjectId(c.font, true);
			return c.font;
		}

		// Moves each embedded control to where its character is laid out; controls no longer in the text are hidden.
		internal void ShowControls()
		{
			if (Ctls.Count == 0) return;
			if (!TerArg.PageMode && LayoutStale()) FormatLines();
			var seen = new bool[Ctls.Count];
			for (int l = 0; l < TotalLines; l++)
			{
				StrLine ln = text[l];
				for (int i = 0; i < ln.len; i++)
				{
					if (ln.txt[i] != PICT_CHAR || !IsPict(ln.cfmt[i])) continue;
					int k = TerFont[ln.cfmt[i]].CtlIndex - 1;
					if (k < 0 || k >= Ctls.Count || Ctls[k].ctl == null) continue;
					int x, top;
					Control ctl = Ctls[k].ctl;
					Point vp;
					if (TerArg.PageMode)
					{	// where the page view last painted the character
						if (!CtlViewPos.TryGetValue(k, out vp)) continue;
						x = vp.X; top = vp.Y - ctl.Height;
					}
					else
					{	// on the character's baseline where painting places it: past the rulers and toolbar, less the scroll position
						Rectangle cp = CharPos(l, i);
						x = cp.X + AreaLeft - TerWinOrgX; top = cp.Y + lay[l].RowAscent[RowOf(l, i)] + AreaTop - TerWinOrgY - ctl.Height;
					}
					if (ctl.Left != x || ctl.Top != top) ctl.Location = new Point(x, top);
					ctl.Visible = true;
					seen[k] = true;
				}
			}
			for (int k = 0; k < Ctls.Count; k++) if (!seen[k] && Ctls[k].ctl != null) Ctls[k].ctl.Visible = false;
		}

		/// <summary>The caller's id of an embedded control's format, -1 when the format is no control.</summary>
		public int TerGetControlId(int font)
		{
			if (!IsPict(font) || TerFont[font].CtlIndex <= 0) return -1;
			return Ctls[TerFont[font].CtlIndex - 1].CtlId;
		}

		public Control TerXlateControl(int font)
		{
			if (!IsPict(font) || TerFont[font].CtlIndex <= 0) return null;
			return Ctls[TerFont[font].CtlIndex - 1].ctl;
		}

		/// <summary>The font id of the control with the caller's id, -1 when none.</summary>
		public int TerXlateControlId(int CtlId)
		{
			foreach (StrControl c in Ctls) if (c.CtlId == CtlId && c.font > 0) return c.font;
			return -1;
		}

		/// <summary>
		/// A form field (an embedded control): its name, type (2 a text box, 3 a check box, 4 a list or
		/// combo box) and whether it is checked or has a selection. Other controls (a radio button too:
		/// the HTML writer takes type 3 for a CheckBox) answer false.
		/// </summary>
		public bool TerGetInputFieldInfo(int font, ref string name, ref int type, ref bool selected)
		{
			Control ctl = TerXlateControl(font);
			if (ctl == null) return false;
			StrControl c = Ctls[TerFont[font].CtlIndex - 1];
			name = c.name.Length > 0 ? c.name : ctl.Name;
			if (ctl is CheckBox) { type = 3; selected = ((CheckBox)ctl).Checked; }
			else if (ctl is ComboBox) { type = 4; selected = ((ComboBox)ctl).SelectedIndex >= 0; }
			else if (ctl is ListBox) { type = 4; selected = ((ListBox)ctl).SelectedIndex >= 0; }
			else if (ctl is TextBoxBase) { type = 2; selected = ((TextBoxBase)ctl).SelectionLength > 0; }
			else return false;
			return true;
		}

		/// <summary>A text form field: name, maximum length, password flag, text and the selection (start, end).</summary>
		public bool TerGetTextFieldInfo(int font, ref string name, ref int MaxLength, ref int password, ref string value, ref int SelStart, ref int SelEnd)
		{
			var tb = TerXlateControl(font) as TextBoxBase;
			if (tb == null) return false;
			StrControl c = Ctls[TerFont[font].CtlIndex - 1];
			name = c.name.Length > 0 ? c.name : tb.Name;
			MaxLength = tb.MaxLength == 32767 ? 0 : tb.MaxLength;
			password = tb is TextBox && ((TextBox)tb).PasswordChar != '\0' ? 1 : 0;
			value = tb.Text;
			SelStart = tb.SelectionStart; SelEnd = tb.SelectionStart + tb.SelectionLength;
			return true;
		}

		/// <summary>The items of a list or combo box joined by '|'; returns the selected index (-1: none or no list).</summary>
		public int TerGetComboboxInfo(int font, ref string items)
		{
			Control ctl = TerXlateControl(font);
			IList<object> list = null;
			int sel = -1;
			if (ctl is ComboBox) { var cb = (ComboBox)ctl; list = new List<object>(); foreach (object o in cb.Items) list.Add(o); sel = cb.SelectedIndex; }
			else if (ctl is ListBox) { var lb = (ListBox)ctl; list = new List<object>(); foreach (object o in lb.Items) list.Add(o); sel = lb.SelectedIndex; }
			if (list == null) return -1;
			var sb = new System.Text.StringBuilder();
			foreach (object o in list) sb.Append(Convert.ToString(o)).Append('|');
			items = sb.ToString();
			return sel;
		}

		// ---- positions ----

		/// <summary>
		/// The pixel position of a text position from the layout: type 2 from the document's top left,
		/// other types in the window (less the scroll).
		/// </summary>
		public bool TerTextPosToPix(int type, int line, int col, out int x, out int y)
		{
			x = y = 0;
			if (line < 0 || line >= TotalLines) return false;
			StrLine ln = text[line];
			x = ln.x; y = ln.y;
			if (col > ln.len) col = ln.len;
			using (var bmp = new Bitmap(1, 1))
			using (var g = Graphics.FromImage(bmp))
			{
				g.PageUnit = GraphicsUnit.Pixel;
				var fmt = StringFormat.GenericTypographic;
				for (int i = 0; i < col; i++)
				{
					int f = ln.cfmt[i];
					if (!IsFont(f)) continue;
					if (TerFont[f].PictType != 0) { x += TwipsToPixX(TerFont[f].PictWidth); continue; }
					if (IsLineEnd(ln.txt[i]) || TerFont[f].font == null) continue;
					int j = i;
					while (j < col && ln.cfmt[j] == f && !IsLineEnd(ln.txt[j])) j++;
					string s = new string(ln.txt, i, j - i).Replace('\t', ' ');
					x += (int)Math.Round(g.MeasureString(s, TerFont[f].font, PointF.Empty, fmt).Width * ResX / g.DpiX);
					i = j - 1;
				}
			}
			if (type != 2) { x -= TerWinOrgX; y -= TerWinOrgY; }
			return true;
		}

		// ---- external fonts ----

		/// <summary>
		/// Loads a font file (TrueType or OpenType) so that the face 'name' can be used in the document.
		/// Fails when the file is missing or holds no font.
		/// </summary>
		public bool TerLoadExtFont(string name, string file, bool repaint)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file)) { LastError = ERR_NO_FILE; return false; }
			if (ExtFonts == null) ExtFonts = new PrivateFontCollection();
			int before = ExtFonts.Families.Length;
			try { ExtFonts.AddFontFile(file); }
			catch (Exception) { return false; }
			FontFamily ff = ExtFontFamily(name);
			if (ff == null && ExtFonts.Families.Length == before) return false;
			// fonts already in use with this face take the loaded family
			if (ff != null)
				for (int i = 0; i < TotalFonts; i++)
				{
					StrFont f = TerFont[i];
					if (f == null || f.PictType != 0 || !string.Equals(f.TypeFace, name, StringComparison.OrdinalIgnoreCase) || f.font == null) continue;
					FontStyle fs = f.font.Style;
					if (!ff.IsStyleAvailable(fs)) fs = FontStyle.Regular;
					f.font = new Font(ff, f.font.SizeInPoints, fs, GraphicsUnit.Point);
					Win32.DeleteObject(f.hFont);
					f.hFont = Win32.AddObject(f.font);
					if (PrtFont[i] != null) { PrtFont[i].font = f.font; PrtFont[i].hFont = f.hFont; }
				}
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>The family of a loaded external font of that face, null when none is loaded.</summary>
		internal FontFamily ExtFontFamily(string face)
		{
			if (ExtFonts == null || string.IsNullOrEmpty(face)) return null;
			foreach (FontFamily ff in ExtFonts.Families) if (string.Equals(ff.Name, face, StringComparison.OrdinalIgnoreCase)) return ff;
			return null;
		}
	}
}
