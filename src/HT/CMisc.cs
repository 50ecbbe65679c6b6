/*
 * Collects helper routines for an HTML document object (reached as e) and its editor (tern). They
 * cover resolving frame targets and walking nested framesets, building and restyling editor fonts
 * for font slots 0 to 19, parsing numbers, paths and URLs, a download cache shared across
 * instances under hc.CommonLock, a per-document tag table, a lazily built language-code table,
 * debug output and modal dialogs. Most instance methods read or change fields on e and call into
 * tern. The font methods depend on each other in a set order: RetrieveFont2 creates a slot's base
 * font when the slot is not InUse. HtsSetFont rewrites every editor font derived from a slot, then
 * clears InUse so the base font is rebuilt on the next request.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using CalvoTia.TE;

namespace CalvoTia.HT {
   /// <summary>
   /// A grab bag of operations on a document. Public Hts* methods form the outward API; internal
   /// methods are shared helpers. Besides the Hts* methods, several static members touch the shared
   /// hc state.
   /// </summary>
   internal class CMisc : COp {

      internal CMisc(Htn Htn) : base(Htn) {
      }

   // helper function for Offline Browsing to find frame win
      internal Htn GetWindowPointer(bool CheckTarget) {
         // ActiveHtn starts null so the final fallback test is false unless one of the branches
         // below copies it from the top window.
         Htn TopPtr, TgHtn, ActiveHtn = null;

         // Without a top window, or when the caller does not ask for target checking, the current
         // window is the answer.
         if (e.TopHtn == null || !CheckTarget)
            return e;

         hc.ClsFrame pFrame;
         string TargetFrame;
         // The target name, frame set and active window are always read from the top window:
         // directly when e is the top, otherwise through TopHtn. If that top window has
         // IgnoreActiveWnd set, targeting is skipped and e is returned.
         if (e == e.TopHtn) {
            if (!e.IgnoreActiveWnd) 
               TargetFrame = e.TargetFrame;
            else return e;
            pFrame = e.frame;
            ActiveHtn = e.ActiveHtn;
         }
         else {
            TopPtr = e.TopHtn;
            if (!TopPtr.IgnoreActiveWnd)
               TargetFrame = TopPtr.TargetFrame;
	         else return e;
				pFrame = TopPtr.frame;
				ActiveHtn = TopPtr.ActiveHtn;
         }
         
         // Reserved names are matched case-insensitively before any frame search: "_TOP" resolves
         // like "_top". Any other name is searched depth-first from the top window's frame set.
         if (TargetFrame.Length > 0) {
            if (string.Compare(TargetFrame, "_top", true) == 0)
					TgHtn = e.TopHtn;
            else if (string.Compare(TargetFrame, "_parent", true) == 0)
               TgHtn = e.FrmParentHtn;
            else if (string.Compare(TargetFrame, "_self", true) == 0)
               TgHtn = e;
				else
					TgHtn = LocateFrameWin(e.TopHtn, pFrame, TargetFrame);
				// A null result, from an unknown name or a missing parent, falls through to the
				// fallbacks below rather than being returned.
				if (TgHtn != null)
					return TgHtn;
         }

			// Only the top window redirects to its active child; a child window with no matching
			// target resolves to itself.
			if (e == e.TopHtn && ActiveHtn != null && ActiveHtn != e.TopHtn)
				return ActiveHtn;
         return e;
      }

      internal Htn GetTopWindowPointer() {
         // Returns e when it is the top itself or when no top has been set, so callers always get
         // a non-null window as long as e is non-null.
         if (e == e.TopHtn || e.TopHtn == null)
            return e;
         return e.TopHtn;
      }

      internal bool IsThaiChar(char UChar) {
         // Characters 0x0E3B to 0x0E3E lie between the two ranges and are reported as non-Thai, as
         // is anything outside them.
         if (UChar >= 0x0E01 && UChar <= 0x0e3a) /* TIS 620 char range */
            return true;
         else if (UChar >= 0x0E3F && UChar <= 0x0E5b) /* TIS 620 char range */
            return true;
         else
            return false;
      }

      internal string FloatToStr(float nbr) {
         return FloatToStr(nbr, 2);
      }

      /// <summary>
      /// Formats nbr with up to dec fractional digits by integer arithmetic instead of a format
      /// string. Example, 3.14159 with dec 2: x = 3, fraction × 100 = 14.159, frac = 14, remainder
      /// 0.159 &lt; 0.5 so no round, result "3.14". Values below 1 get no leading zero: 0.25 gives
      /// ".25". Trailing zeros of frac stay: 2.5 gives "2.50".
      /// </summary>
      internal string FloatToStr(float nbr, int dec) {
         int i, len, V, x, frac;
         string s;

         string str = "";
         // The sign is emitted first and the number made positive so that the truncating casts
         // below round toward zero the same way for both signs.
         if (nbr < 0) {
            str += "-";
            nbr = -nbr;
         }

         x = (int) nbr;
         if (dec > 0) {
            nbr = nbr - x; // leave only the fraction part
            V = 1;
            // V = 10^dec, e.g. 100 for dec 2. A large dec overflows int.
            for (i = 0; i < dec; i++)
               V *= 10;
            float n = nbr * V;

            frac = (int) n;
            nbr = n - frac;
            if (nbr >= 0.5)
               frac++; // round
            // Rounding can carry into the integer part. Example, 0.999 with dec 2: n = 99.9, frac
            // = 99, remainder 0.9 rounds it to 100, which equals V, so x becomes 1 and frac 0,
            // giving "1".
            if (frac >= V) {
               x++;
               frac = 0;
            }

            // A zero integer part is not written, which is why values below 1 start with the
            // decimal point.
            if (x > 0) {
               s = x.ToString();
               str += s;
            }

            if (frac > 0) {
               str = str + "."; // add decimal point
               s = frac.ToString();
               len = s.Length;
               // Left-pads the fraction to dec digits: 3.05 with dec 2 gives frac 5, padded to
               // "05", so the result reads "3.05" and not "3.5".
               if (len < dec) {
                  s = new string('0', dec - len) + s;
               }

               str = str + s;
            }
         } 
         else if (x > 0) {
            s = x.ToString();
            str = str + s;
         }

         // A negative value that rounds to nothing leaves only "-", which is dropped so that both
         // it and a plain zero become "0".
         if (str == "-") // (-0.0 => 0.0)
            str = "";
         if (str == "")
            str = "0";

         return str;
      }

      /// <summary>
      /// Picks the separator style already used in path: '/' if any forward slash occurs, else a
      /// backslash, so appended separators match the existing ones.
      /// </summary>
      internal char SlashChar(string path) {
         if (path.IndexOf('/') < 0)
            return '\\';
         else
            return '/';
      }

      internal string SlashStr(string path) {
         char[] chr = new char[1];
         chr[0] = SlashChar(path);
         return new string(chr, 0, 1);
      }

      internal bool IsSlash(char chr) {
         return chr == '/' || chr == '\\';
      }

         /* public API functions for ASP applications */
      public static bool HtsSetBkColor(Color color) {
         // DefBkColor is shared across instances, so it is written under the common lock. Always
         // returns true.
         lock (hc.CommonLock) {
            hc.DefBkColor = color; 
         }
         return true;
      }

      /// <summary>
      /// Returns the previous value so a caller can restore it. hc.InNetCore also selects the log
      /// file location in OurPrintf. Unlike HtsSetBkColor, this write takes no lock.
      /// </summary>
      public static bool HtsSetInNetCore(bool InCore) {
          bool OldVal;
          OldVal = hc.InNetCore;
          hc.InNetCore = InCore;
          return OldVal;
      }

         /* public API functions for Windows applications */       
      internal bool CallDialogBox(Form dlg) {
         // Shows dlg modally, disposes it, and returns focus to the editor. The dialog must not be
         // used after this call, so dialogs return their results through fields on e such as
         // DlgResult, DlgInt1 and DlgColor1.
         bool ret;
         ret = (DialogResult.OK == dlg.ShowDialog());
         dlg.Dispose();
         tern.Focus();
         return ret;
      }

      internal bool StuffListBox(Form form, ListBox box, string text, int val) {
         // Adds one item pairing a display text with an integer value. The form parameter is not
         // used.
         box.Items.Add(new hc.ClsBox(text, val));
         return true;
      }
         
      internal bool CenterDlgBox(Form dlg) {
         int x, y;
         // Centers dlg over the editor in screen coordinates. Example: editor origin at (100, 50),
         // 800 × 600; dialog 400 × 300 gives Left 300 and Top 200. A dialog larger than the editor
         // gets an origin up-left of the editor.
         Point ptStart = tern.PointToScreen(new Point(0, 0));
         x = ptStart.X + (tern.Width - dlg.Width) / 2;
         y = ptStart.Y + (tern.Height - dlg.Height) / 2;
         dlg.Left = x;
         dlg.Top = y;
         return true;
      }

      /* returns -1 on failure. */
      internal int GetFileLength(string FlName) {
         StreamReader fl;
         Stream str;
         int ret = -1;
         try {
            // Any failure to open, such as a missing file or no access, returns -1.
            fl = new StreamReader(FlName);
         } catch (Exception) {
            return ret;
         }

         str = fl.BaseStream;
         // Seeking to the end returns the stream length in bytes. The cast to int limits correct
         // results to files under 2 GB.
         ret = (int) str.Seek(0, SeekOrigin.End); 
			fl.Close();
         return ret;
      }

      public string HtsGetFileName() {
			return e.FileName;
      }

			/* bitwise operands to set/get parameters */
      public int HtsSetFlags(bool set, int flags) {
			// set ORs the bits in. Clearing goes through hc.ResetUintFlag on the field by
			// reference and then stores its return value. The new flag word is returned either
			// way. HtsSetFlags2 and HtsSetFlags3 do the same on the second and third flag words.
			if (set)
				e.HtsFlags |= flags;
			else
				e.HtsFlags = hc.ResetUintFlag(ref e.HtsFlags, flags);
         return e.HtsFlags;
      }

      public int HtsSetFlags2(bool set, int flags) {
			if (set)
				e.HtsFlags2 |= flags;
			else
				e.HtsFlags2 = hc.ResetUintFlag(ref e.HtsFlags2, flags);
         return e.HtsFlags2;
      }

      public int HtsSetFlags3(bool set, int flags) {
			if (set)
				e.HtsFlags3 |= flags;
			else
				e.HtsFlags3 = hc.ResetUintFlag(ref e.HtsFlags3, flags);
         return e.HtsFlags3;
      }

      internal int RetrieveFont(int font, int style, Color TextColor, Color TextBkColor, 
            bool InAnchor, int size, float PointSize, string FontFace, int CurCharSet, int expand) {
         // Same as RetrieveFont2 with NoBold false.
         return RetrieveFont2(font, style, TextColor, TextBkColor, InAnchor, size, PointSize, FontFace, CurCharSet, expand, false);
      } 
         
      /// <summary>
      /// Returns an editor font id for slot font that carries the requested overrides. The slot's
      /// own base font is reused when nothing differs from it. Returns 0 if the base font cannot be
      /// created.
      /// </summary>
      internal int RetrieveFont2(int font, int style, Color TextColor, Color TextBkColor, 
               bool InAnchor, int size, float PointSize, string FontFace, int CurCharSet, int expand, bool NoBold) {
         int Ret, point;
         bool UseDefFace;

         // Lazily creates the slot's base font on first use, or after HtsSetFont clears InUse.
         // Sizes go to TerCreateFont3 negated and in twentieths of a point: 12 pt becomes -240.
         if (!e.HtsFont[font].InUse) {
            int pt = (int) (e.HtsFont[font].PointSize * 20);
            e.HtsFont[font].FontId =  tern.TerCreateFont3(-1, true, e.HtsFont[font].typeface, -pt,
                e.HtsFont[font].style, e.HtsFont[font].TextColor, e.HtsFont[font].TextBkColor, 0, font, 1, 0, 0, e.DocWinCharSet);
            if (e.HtsFont[font].FontId >= 0)
               e.HtsFont[font].InUse = true;
            else
               return 0;
         }
         // A null or empty face means the slot's typeface is used.
         UseDefFace = (FontFace == null || FontFace.Length <= 0);

			// A new font is needed if any of these holds: a requested style bit the slot lacks, a
			// text color other than the slot's (black counts as "not set"), a background other
			// than the slot's (white counts as "not set"), an anchor, a size or point size, a
			// face, a char set other than the document's, or expansion. Otherwise the cached slot
			// font id is returned.
			if ((style & e.HtsFont[font].style) != style || 
				(!IsSameColor(e.HtsFont[font].TextColor, TextColor) && !IsSameColor(TextColor, Color.Black)) ||
				(!IsSameColor(e.HtsFont[font].TextBkColor, TextBkColor) && !IsSameColor(TextBkColor, Color.White)) ||
				(InAnchor || True(size) || PointSize != 0 || !UseDefFace || CurCharSet != e.DocWinCharSet) || 
				True(expand)) {
            // Requested style adds to the slot's style and never removes slot bits, except bit
            // 0x0002 when NoBold is set.
            style |= e.HtsFont[font].style;
            if (NoBold)
					hc.ResetUintFlag(ref style, 0x0002);
				// Encodes the variant in the id stored with the font: font for plain, font + 20
				// for hidden text, font + 40 for anchor text. Hidden takes precedence when both
				// apply. HtsSetFont later matches editor fonts by these three ids.
				Ret = font;
				if (True(style & 0x4000)) // TER_STYLE_HIDDEN
						Ret += 20;
				else if (InAnchor)
					Ret += 40;

            /* the size field, can override the PointSize */
            point = (int) (SizeToPointSize(size, e.HtsFont[font].PointSize, font) * 20);
            if (PointSize != 0)
					point = (int) (PointSize * 20);
            // Black text and white background are again treated as "use the slot's color",
            // consistent with the comparison above.
            return tern.TerCreateFont3(-1, true, (UseDefFace? e.HtsFont[font].typeface : FontFace), -point, style, 
                  IsSameColor(TextColor, Color.Black)? e.HtsFont[font].TextColor : TextColor,
                  IsSameColor(TextBkColor, Color.White)? e.HtsFont[font].TextBkColor : TextBkColor, 0, Ret, 1, 0, expand, CurCharSet);
		} 
         else
				return e.HtsFont[font].FontId;
      }

      /// <summary>
      /// Converts an HTML-style size attribute to points. 0 means none and returns PointSize
      /// unchanged. Values over 100 are absolute sizes, as produced by PointSizeToSize; smaller
      /// values are relative to the base font size.
      /// </summary>
      internal float SizeToPointSize(int size, float PointSize, int font) {
         bool abs;
         abs = false;
         if (size == 0)
            return PointSize;

         // The editor is given the raw size code before any adjustment. HtsSetFont reads it back
         // with TerGetFontAux1Id to rebuild the size when a slot's point size changes.
         tern.TerSetNextFontAux1Id(size);
         if (size > 100) {
            size -= 100;
            abs = true;
         }
         // After removing the 100 offset, sizes are clamped to 1..7 to index the seven-entry
         // hc.FontSize table: 103 gives entry 2, and 9 is treated as 7.
         if (size > 7)
            size = 7;
         if (size < 1)
            size = 1;
         // Absolute codes, and fonts outside slots 1 to 7, take the table size directly. Otherwise
         // the size is shifted by the difference between the table entries for the requested size
         // and for e.BaseFontSize, keeping the slot's own size offset.
         if (abs || font < 1 || font > 7)
            return (float) hc.FontSize[size - 1];
         else
            return PointSize + (float) hc.FontSize[size - 1] - (float) hc.FontSize[e.BaseFontSize];
      }

      // convert Font size to <font size> control attribute
      internal int PointSizeToSize(float PointSize, int font) {
         // In pixel mode the point size is converted using the vertical screen resolution: 12 pt
         // at 96 dpi gives 16. No 100 offset is added here.
         if (True(e.HtsFlags2 & 0x40)) // HTF2_FONT_SIZES_PIXELS
            return (int) (PointSize * (float) e.ScrResY / 72f);
         // Negative slots are treated as slot 0. Ids of 20 and above (hidden or anchor variants)
         // skip the default-size check.
         if (font < 0)
            font = 0;
         if (font < 20) {
            float DefSize = e.HtsFont[font].PointSize;
            // Returning 0 here means no size attribute is needed because the size equals the
            // slot's default. During RTF-to-HTML conversion a size is always produced.
            if (PointSize == DefSize && !e.InRtfToHtml) // put <size> only if necessary
               return 0;
         }
         // Scans from the largest table size down and returns the first entry not larger than
         // PointSize, encoded as 101..107 so SizeToPointSize reads it as absolute. A size below
         // the smallest entry returns 0.
         for (int i = 6; i >= 0; i--)
            if (PointSize >= hc.FontSize[i])
               return 100 + i + 1;
         return 0;
      }

			/* choose a font using win32 user interface dialog box. If font = -1 then let user pick a
			   the font index to set */
      public bool HtsSetFontDlg(int font) {
         // Any id outside 0..19 first asks the user to pick a slot through a dialog that stores
         // the choice in e.DlgResult.
         if (font < 0 || font >= 20) {
            CallDialogBox(new htsdlg_select_font_ele(e));
            font = e.DlgResult;
         }
         // A cancelled slot choice counts as success; only a cancelled font dialog returns false.
         if (font == -1) /* cancel */
            return true;

         // ChooseFont edits the slot's fields in place through ref. On cancel it returns false and
         // leaves them unchanged.
         if (!ChooseFont(ref e.HtsFont[font].typeface, ref e.HtsFont[font].PointSize, ref e.HtsFont[font].style, ref e.HtsFont[font].TextColor))
            return false;
         // Goes through e's HtsSetFont so the editor fonts built from this slot are rebuilt with
         // the new settings and the screen is repainted.
         e.HtsSetFont(font, e.HtsFont[font].typeface, e.HtsFont[font].PointSize, e.HtsFont[font].style, e.HtsFont[font].TextColor, e.HtsFont[font].TextBkColor, true);
         return true;
      }

      /// <summary>
      /// Rebuilds every existing editor font derived from slot font, then stores the new settings
      /// in the slot. Returns false for a slot outside 0..19 or when the editor fields cannot be
      /// read.
      /// </summary>
      public bool HtsSetFont(int font, string typeface, float PointSize, int style, Color TextColor, Color TextBkColor, bool repaint) {
         CalvoTia.TE.tc.StrTerField TerFlds = new CalvoTia.TE.tc.StrTerField();
         int  pictId = 0, PictStyle, PictType = 0, FontSize, i, FontFieldId, fonts;
         int BitOff; // mask that hold the style bits
         string str = null;
         Color clr1, clr2, NewColor;
         Rectangle pRect = new Rectangle();
         int aux1Code = 0;

         if (font < 0 || font >= 20 || !(tern.GetTerFields(ref TerFlds)))
            return false;
         fonts = TerFlds.TotalFonts;
         // BitOff masks out the slot's current style bits. Inherited bits are removed and the new
         // style added, while bits the text added itself are kept. Example: slot style 0x0002
         // becomes 0x0004; an editor font with 0x0003 becomes (0x0003 & ~0x0002) | 0x0004 =
         // 0x0005.
         BitOff = ~e.HtsFont[font].style;
         for (i = 0; i < fonts; i++) {
            // Fonts whose color or picture info cannot be read are skipped, as are those with bit
            // 0x80 in the returned type.
            if (!tern.TerGetTextColor(i, out clr1, out clr2)) 
               continue;
            if (!tern.TerGetPictInfo(i, ref PictType, ref pRect, ref aux1Code, ref pictId)) 
               continue;
            if (True(PictType & 0x80))
					continue;
            // Only the plain, +20 and +40 variants of this slot, as numbered by RetrieveFont2, are
            // touched.
            if (pictId != font  && pictId - 20 != font && pictId - 40 != font)
					continue;
            // Ids 20..39 keep their current style and text color unchanged, so only face, size and
            // background change for them.
            if (pictId >= 20 && pictId < 40) { // hidden, anchors
               PictStyle = PictType;
               NewColor = clr1;
            } 
            else {
               PictStyle = PictType & BitOff;
               PictStyle = style | PictStyle;
               NewColor = TextColor;
            }
            // Recovers the size code recorded when the font was made and converts it against the
            // new point size, in twentieths of a point. A font made without a size code gets the
            // new point size directly.
            FontSize = tern.TerGetFontAux1Id(i);
            FontSize = (int) (20.0 * SizeToPointSize(FontSize, PointSize, font));
            // The field id and code are read before TerCreateFont3 replaces the font at index i,
            // and are put back afterwards when a field was attached.
            FontFieldId = tern.TerGetFontFieldId(i);
            tern.TerGetFontFieldCode(i, ref str);
            tern.TerCreateFont3(i, false, typeface, -FontSize, PictStyle, NewColor, TextBkColor, 
               0, pictId, 1, 0, 0, e.DocWinCharSet);
               if (FontFieldId > 0) 
               tern.TerSetFontField(i, FontFieldId, str); // restore field
         } // next i

         e.HtsFont[font].typeface = typeface;
         e.HtsFont[font].PointSize = PointSize;
         e.HtsFont[font].style = style;
         e.HtsFont[font].TextColor = TextColor;
         e.HtsFont[font].TextBkColor = TextBkColor;
         // Clearing InUse makes the next RetrieveFont2 call create a fresh base font with the new
         // settings.
         e.HtsFont[font].InUse = false;
         if (repaint)
            tern.DeselectTerText(true);
         return true;
      }

      /// <summary>
      /// Applies a new style and color to editor fonts with ids 20..39. Face, size and background
      /// stay, and bit 0x4000 is always added to the style. Fonts that fail to report name, size,
      /// color or picture info, or that have bit 0x80 in their type, are skipped.
      /// </summary>
      public bool HtsSetLinkInfo(int style, Color TextColor) {
			CalvoTia.TE.tc.StrTerField TerFlds = new CalvoTia.TE.tc.StrTerField();
         int  pictId = 0, FontFieldId;
         int fonts, i, type, Size, fontAux1Id = 0;
         string str = null, name;
         Color color, BkColor;
         Rectangle pRect = new Rectangle();

			if (!(tern.GetTerFields(ref TerFlds)))
            return false;
			fonts = TerFlds.TotalFonts;
         for (i = 0; i < fonts; i++) {
            if (!tern.GetFontInfo(i, out name, out Size, out type)) 
               continue;
            if (!tern.TerGetTextColor(i, out color, out BkColor)) 
               continue;
            // The same variable receives both the type and the aux value. Only pictId is used from
            // this call; the type tested below comes from GetFontInfo.
            if (!tern.TerGetPictInfo(i, ref fontAux1Id, ref pRect, ref fontAux1Id, ref pictId)) 
               continue;
            if (True(type & 0x80))
					continue;
				if (pictId < 20)
					continue;
				if (pictId >= 40)
					continue;

            // The attached field is saved and restored around the font rebuild, as in HtsSetFont.
            FontFieldId = tern.TerGetFontFieldId(i);
            tern.TerGetFontFieldCode(i, ref str);

            tern.TerCreateFont3(i, false, name, Size, style | 0x4000, TextColor, BkColor, 
               0, pictId, 1, 0, 0, e.DocWinCharSet);
            if (FontFieldId > 0) 
               tern.TerSetFontField(i, FontFieldId, str);
         } // next i

         // The settings are remembered on e after the existing fonts have been updated.
         e.LinkStyle = style;
			e.LinkColor = TextColor;
			
         // The fields are read again after the font rebuilds and written back, then the text is
         // deselected with repaint.
         if (!(tern.GetTerFields(ref TerFlds)))
            return false;
         /* update fonts */
         tern.SetTerFields(TerFlds);
         tern.DeselectTerText(true);
         return true;
      }

      public bool HtsSetLinkInfoDlg() {
         // A cancelled dialog is not an error and returns true. On OK the style and color the
         // dialog stored on e are applied.
         if (!CallDialogBox(new htsdlg_select_link_attrib(e)))
            return true;
         return HtsSetLinkInfo(e.DlgInt1, e.DlgColor1);
      }

      /// <summary>
      /// Maps the editor style bits to a FontDialog (0x0002 bold, 0x0004 italic, 0x0001 underline,
      /// 0x0008 strikeout), shows it, and maps the choice back into the ref arguments. All other
      /// style bits are dropped.
      /// </summary>
      internal bool ChooseFont(ref string typeface, ref float PointSize, ref int style, ref Color color) {
         FontDialog dlg = new FontDialog();
         Font font;
         FontStyle WinFont = FontStyle.Regular;
         if (True(style & 0x0002))
            WinFont |= FontStyle.Bold;
         if (True(style & 0x0004))
            WinFont |= FontStyle.Italic;
         if (True(style & 0x0001))
            WinFont |= FontStyle.Underline;
         if (True(style & 0x0008))
            WinFont |= FontStyle.Strikeout;

         font = new Font(typeface, PointSize, WinFont);
         dlg.Font = font;
         dlg.Color = color;
         dlg.FontMustExist = true;
         dlg.ShowColor = true;
         if (DialogResult.Cancel == dlg.ShowDialog())
            return false;

         font = dlg.Font;
         // The point size is truncated to a whole number: a chosen 10.5 pt comes back as 10.
         PointSize = (int) font.SizeInPoints;
         style = 0;
         if (font.Bold)
            style |= 0x0002;
         if (font.Italic)
            style |= 0x0004;
         if (font.Underline)
            style |= 0x0001;
         if (font.Strikeout)
            style |= 0x0008;
         typeface = font.Name;
         color = dlg.Color;
         font.Dispose();
         return true;
      }

      internal Color DlgEditColor(Control parent, Color InColor, bool FullOpen) {
         // Shows a color picker starting at InColor. e.DlgCancel is true on return unless the user
         // pressed OK. On cancel InColor itself is returned. Focus goes back to parent either way.
         ColorDialog dlg = new ColorDialog();
         int[] Colors = new int[16];
         e.DlgCancel = true;
         int i, n; 
         float percent;
         // Fills the 16 custom color wells with an even gray ramp. The step is 255 / 16 = 15.9375,
         // so well 0 gets level 15 and well 15 gets 255. Each level is packed into all three color
         // bytes.
         percent = 255.0F / (float) 16;
         for (i = 0; i < 16; i++) {
            n = (byte) ((i + 1) * percent);
            Colors[i] = (n << 16) + (n << 8) + n;
         }
         dlg.Color = InColor;
			// CLR_AUTO is shown to the user as white, since it is no concrete color.
			if (dlg.Color == hc.CLR_AUTO)
				dlg.Color = hc.CLR_WHITE;
         dlg.CustomColors = Colors;
         dlg.AllowFullOpen  = FullOpen;
         bool ret = DialogResult.OK == dlg.ShowDialog();
         parent.Focus();
         if (ret) {
            e.DlgCancel = false;
            return (dlg.Color);
         }

         return InColor;
      }

      internal bool MakeHttpPath(string FileBase, string file, out string path) {
         int i, px, size;
         // A query string is removed and the base ends in "/". The '?' test requires px > 0, so a
         // '?' at position 0 is ignored.
         if ((px = FileBase.IndexOf("?")) > 0) {
            FileBase = FileBase.Substring(0, px);
            if (!FileBase.EndsWith("/"))
               FileBase += "/";
         }

         if (file.StartsWith("/")) {
				/* look for "//" in FileBase which indicates where the web address ends. 
					Otherwise it is a <base href="...xyz1/xyz2/"> tag with an absolute path
					"xyx1/xyz2/" will all get overridden with "href = "/abc/"*/
            for (i = 0; i < FileBase.Length; i++) {
					if (FileBase[i] == '/' && i > 0 &&
						FileBase[i - 1] != ':' && FileBase[i - 1] != '/') { 
                  break;
               }
            }
				if (i < FileBase.Length)
					FileBase = FileBase.Substring(0, i); 
			}

			path = FileBase;  // remove everything after last "/"
         size = path.Length - 1;
         for (i = size; i > 0; i--) {
            if (path[i] == '/')
               break;
         }
         path = path.Substring(0, i);

         if (string.Compare(path, "http:/", true) == 0) // replace "http:/" with original path
            path = FileBase;

         // A file that already starts with "/" gets no extra separator.
         if (!file.StartsWith("/"))
            path += "/";
         path += file;
         return true;
      }

      /// <summary>
      /// Copies url's content to OutFile through a process-wide cache of downloaded temp files.
      /// Returns false without downloading when bit 0x4000 is set in e.HtsFlags, when bit
      /// 0x10000000 is set in the editor's seventh flag word, or when the download fails.
      /// </summary>
      public bool HtsInternetGet(string url, string OutFile, bool GetFromCache) {
         int i, counter;
         string name;
		   // The thread's hash code goes into temp file names, so downloads from different threads
		   // use different names.
		   int id = Thread.CurrentThread.GetHashCode();
         if (True(e.HtsFlags & 0x4000))
            return false;
         if (True(tern.TerSetFlags7(true, 0) & 0x10000000)) 
            return false;
         // The whole lookup, download and copy happen under the common lock, so concurrent callers
         // are serialized, including during network transfer.
         lock (hc.CommonLock) {
            // Matching is case-insensitive on the URL. An entry whose temp file no longer exists
            // is cleared so it cannot match again, and the search goes on.
            for (i = 0; i < hc.TotalCache; i++) {
               if (hc.cache[i].url != null && 
                   string.Compare(hc.cache[i].url, url, true) == 0) {
                     if (!File.Exists(hc.cache[i].name)) {
                        hc.cache[i].url = null;
                     }
                     else {
                        break; // found it.
                     }
               }
            }
            // A miss, or a caller refusing the cache, downloads again. i is either the matched
            // slot or TotalCache, the next free slot, and it becomes part of the temp name, e.g.
            // HTS_<thread>_<i>.tmp in the download directory, or in the project directory if none
            // is set.
            if (i == hc.TotalCache || (!GetFromCache)) {
               name = e.DownloadDir;
               if (name.Length == 0)
                  name = e.ProjectDir;
               if (name.Length > 0 && !name.EndsWith(SlashStr(name)))
                  name += SlashStr(name);
               counter = name.Length;
               name += "HTS_" + id + "_" + i + ".tmp";
               if (!tern.TerInternetGet(url, name))
                  return false;

               // Only a miss records a new entry; when GetFromCache is false for an existing entry
               // the slot keeps its recorded file name. The array grows by 1000 slots at a time.
               if (i == hc.TotalCache) { // create a new one
                  if (hc.TotalCache >= hc.MaxCache) {
                     hc.MaxCache = hc.TotalCache + 1000;
                     hc.cache = ReAlloc(hc.cache, hc.MaxCache);
                  }
                  hc.TotalCache++;
                  hc.cache[i].url = url;
                  hc.cache[i].name = name;
               }
            }
            // Overwrites OutFile if it exists. Copy failures propagate as exceptions.
            File.Copy(hc.cache[i].name, OutFile, true);
         }
         return true;
      }

      internal int ToInt(TextBox item) {
         return ToInt(item.Text);
      }

      internal int ToInt(string txt) {
         bool error;
         return ToInt(txt, out error);
      }

      /// <summary>
      /// Parses an integer after trimming and lower-casing, dropping one trailing "%", then "px",
      /// then "pt". "12px" gives 12. When the integer parse fails, the text is parsed as an
      /// invariant-culture double and rounded half up. "12.6" gives 13 with error true, and
      /// unparsable text gives 0. A null txt throws.
      /// </summary>
      internal int ToInt(string txt, out bool error) {
         int int_value; 
         txt = txt.Trim().ToLower();
         int n = txt.Length;
         if (n >= 1 && txt.EndsWith("%"))
            txt = txt.Substring(0, n - 1);
         n = txt.Length;
         if (n >= 2 && txt.EndsWith("px"))
            txt = txt.Substring(0, n - 2);
         n = txt.Length;
         if (n >= 2 && txt.EndsWith("pt"))
            txt = txt.Substring(0, n - 2);
            
         error = false;
         try {
            int_value = Convert.ToInt32(txt);
         } 
         catch (Exception) {
            error = true;
            double d_value = ToDouble(txt);
            int_value = (int)  (d_value + 0.5);          
         }
         return int_value;
      }
         
      /// <summary>
      /// Validates a dialog text box as an integer ('I') or, for any other type, a double in the
      /// current culture, within the inclusive range. For 'I', text such as "12.6" sets the error
      /// flag even though ToInt rounds it. On failure it shows a message, focuses the box and
      /// returns false.
      /// </summary>
      internal bool CheckDlgValue(Form form, char type, TextBox tb, float BeginRange, float EndRange) {
         bool error = false;
         float value = 0;
         if (type == 'I') {
            value = ToInt(tb.Text, out error);
         } 
         else {
            try {
               value = (float) Convert.ToDouble(tb.Text);
            } catch (Exception) {
               error = true;
            }
         }

         if (!error && !(value < BeginRange || value > EndRange))
				return true;

         /* report error */
         MessageBox.Show("Invalid value or value out of range", "", MessageBoxButtons.OK);
         tb.Focus();
         return false;
      }

      internal double ToDouble(TextBox item, bool DoCmToInches) {
         double val = ToDouble(item.Text, false);
         if (DoCmToInches)
            val = CmToInches((float) val);
         return val;
      }

      internal double ToDouble(TextBox item) {
         return ToDouble(item.Text, false);
      }

      internal double ToDouble(string txt) {
         bool error;
         return ToDouble(txt, out error, true);
      }
         
      internal double ToDouble(string txt, bool neutral) {
         bool error;
         return ToDouble(txt, out error, neutral);
      }

      /// <summary>
      /// Failures in either culture yield 0 with error set, so callers that ignore error cannot
      /// tell "0" from bad text.
      /// </summary>
      internal double ToDouble(string txt, out bool error, bool neutral) {
         double val;
         error = false;
         try {    // important to parse a neutral (Fra, Eng) string 
            // The invariant culture always reads '.' as the decimal point whatever the user's
            // locale: "1.5" is 1.5 even where ',' is the local separator.
            if (neutral) {
               CultureInfo ci = CultureInfo.InvariantCulture;
               NumberFormatInfo InfoNbr = (NumberFormatInfo) ci.GetFormat(typeof(NumberFormatInfo));
               val = double.Parse(txt, InfoNbr);
            }
            else
               val = Convert.ToDouble(txt);
         } catch (Exception) {
            error = true;
            val = 0;
         }
         return val; 
      }

      /// <summary>
      /// Stores path and adds a separator unless it already ends in '/', '\' or ':'. "C:" stays as
      /// is, and "dl/tmp" becomes "dl/tmp/". An empty path stays empty, so HtsInternetGet falls
      /// back to the project directory.
      /// </summary>
      public bool HtsSetDownloadDir(string path) {
		   e.DownloadDir = path;
         int n = path.Length;
         if (n > 0 && !IsSlash(path[n - 1]) && path[n - 1] != ':')
            e.DownloadDir += SlashStr(path); // add slash
			return true;
      }

      /// <summary>
      /// The prefix check is case-sensitive: "HTTP:" is not recognized.
      /// </summary>
      public bool HtsIsHttpFile(string path) {
         if (path.StartsWith("http:"))
            return true;

         if (path.StartsWith("https:"))
            return true;

         return false;
      }     

      /// <summary>
      /// A drive letter pattern at index 1 or any backslash makes a path local. Paths using only
      /// forward slashes, such as URLs, are not.
      /// </summary>
      public bool HtsIsLocalFile(string path) {
         if (path.Length >= 2 && path[1] == ':')
            return true;
         int i, size = path.Length;
			for (i = 0; i < size; i++) {
				if (path[i] == '\\')
					return true;
			}
         return false;
      }       

      /// <summary>
      /// File names are compared case-insensitively. The directories are compared only when both
      /// paths carry one, so "x.htm" matches "C:\a\x.htm".
      /// </summary>
      internal bool IsSameFile(string path1, string path2) {
         string pDir1, pDir2, pFile1, pFile2;
         SplitPath(path1, out pDir1, out pFile1);
         SplitPath(path2, out pDir2, out pFile2);
         if (string.Compare(pFile1, pFile2, true) != 0)
            return false;
         if (pDir1.Length == 0 || pDir2.Length == 0) // no dir specified. ignore 
            return true;
         return string.Compare(pDir1, pDir2, true) == 0;
      }

      /// <summary>
      /// Splits at the last '/', '\' or ':'. The directory keeps the separator: "C:\a\b.htm" gives
      /// "C:\a\" and "b.htm". Without any separator, the whole path is the file name. Always
      /// returns true.
      /// </summary>
      internal bool SplitPath(string path, out string pDir, out string pFile) {
         int i, n;
         pFile = pDir = "";

         n = path.Length;
         for (i = n - 1; i >= 0; i--) {
            if (IsSlash(path[i]) || path[i] == ':')
                break;
         }

         if (i >= 0) {
            pDir = path;
            pDir = path.Substring(0, i + 1);
            pFile = path.Substring(i + 1);
         } 
         else {
            pFile = path;
            pDir = ""; // cur dir
         }
         return true;
      }

		/* convert \r\n into \\n, or back */
      internal bool XlateCrLf(ref string str, bool CrLfToN) { 
			// Both conversions swap two characters for two, so the string length never changes and
			// the char array can be edited in place.
			if (False(str))
				return true;
				
			int i, size;
			char[] txt = str.ToCharArray();
			size = str.Length;
			if (size < 2)
				return true;

			// Both directions are checked at each position. Runs are handled left to right, so
			// "\r\n\r\n" becomes "\\n\\n".
			for (i = 0; i < size - 1; i++) {
            if (CrLfToN && txt[i] == '\r' && txt[i + 1] == '\n') {
               txt[i] = '\\';
               txt[i + 1] = 'n';
            }
            if (!CrLfToN && txt[i] == '\\' && txt[i + 1] == 'n') {
               txt[i] = '\r';
               txt[i + 1] = '\n';
            }
         }
			str = new string(txt);
			return true;
      }

		/* convert %xx into characters */
      internal bool XlateHexChars(ref string str) { 
         int i, counter, size;

			if (False(str))
				return true;

         // The output never grows, since each "%xx" shrinks to one character, so twice the input
         // length is more than enough room.
         char[] txt = new char[str.Length * 2];

         size = str.Length;
         if (size == 0)
            return true;
	
         for (i = counter = 0; i < size; i++, counter++) {
            // A '%' needs two characters after it to be decoded. "%41" uses HexStrToDec, while a
            // '%' in the last two positions is copied as is. Invalid hex digits count as 0, so
            // "%zz" becomes character 0.
            if (i + 2 < size && str[i] == '%') {
               int ch = HexStrToDec(str.Substring(i + 1, 2), 2);
               txt[counter] = (char) ch;
               i += 2; // go beyond %xx
            }
            else
               txt[counter] = str[i];
         }
         txt[counter] = '\0';
			str = new string(txt, 0, counter);
			return true;
      }

      /// <summary>
      /// Reads the first len characters as hex, case-insensitively, from right to left with a
      /// growing place value: "4A" gives 10 + 4 × 16 = 74. Characters that are not hex digits add
      /// nothing but still take a position.
      /// </summary>
      internal int HexStrToDec(string str, int len) {
         int dec = 0, factor = 1;

         str = str.ToUpper();
         for (int i = len - 1; i >= 0; i--) {
            int ch = str[i];
            if (ch >= '0' && ch <= '9')
               dec += factor * (ch - '0');
	         if (ch >= 'A' && ch <= 'F')
	            dec += factor * ((ch - 'A') + 10);
            factor *= 16;
         }
         return dec;
      }

      /* return the usf list */
      public int HtsGetUsfList() {
			return e.UsfList;
      }

      public bool HtsSetDocTitle(string title) {
			// The title and target are kept on the top window, so any frame in the set reads and
			// writes the same value.
			Htn pHtn = GetTopWindowPointer();
			if (True(title))
				pHtn.DocTitle = title;
			else
				pHtn.DocTitle = "";
         return true;
      }

		/* set the Target to top in a Frame */
      internal bool SetFrameTop(Htn e, Htn TopHtn) {
			e.TopHtn = TopHtn;
         return true;
      }

		/* set the Parent to top in a Frame */
      internal bool SetFrameParent(Htn e, Htn PrntHtn) {
			e.FrmParentHtn = PrntHtn;
         return true;
      }

		/* set the Target to top in a Frame & get it */
      public bool HtsSetTarget(string target) {
			Htn pHtn = GetTopWindowPointer();
			if (True(target))
				pHtn.TargetFrame = target;
			else
				pHtn.TargetFrame = "";
         return true;
      }

      public bool HtsGetTarget(out string target) {
			Htn pHtn = GetTopWindowPointer();
			target = pHtn.TargetFrame;
         return true;
      }

      public bool HtsSetFrameName(string name) {
			// A null name is stored as empty text so later name comparisons need no null checks.
			if (name != null)
				e.FrameName = name;
			else
				e.FrameName = "";
         return true;
      }

      public bool HtsSetDefaultTarget(string target) {
			if (True(target))
				e.DefTarget = target;
			else
				e.DefTarget = "";
         return true;
      }

      /// <summary>
      /// Finds the frame entry for htn. If htn is e's frame parent, e's own frame set is returned.
      /// Otherwise e's frame set is searched, and null means no frames or no match.
      /// </summary>
      internal hc.ClsFrame GetFramePtr(Htn htn) {
         Htn pHtn = e.FrmParentHtn;
         if (pHtn == htn)
            return e.frame;
         if (e.frame.TotalFrames == 0)
            return null;
         return GetFramePtrII(e.frame, htn);
      }

      /// <summary>
      /// Depth-first search through nested frame sets for a leaf frame hosting htn. Unlike
      /// LocateFrameWin, it does not descend into documents loaded in leaf frames.
      /// </summary>
      internal hc.ClsFrame GetFramePtrII(hc.ClsFrame FrameSet, Htn htn) {
			if (FrameSet.TotalFrames == 0)
				return null;
         for (int i = 0; i < FrameSet.TotalFrames; i++) {
            hc.ClsFrame Frame = FrameSet.child[i];
            if (Frame.IsFrameSet) {
               hc.ClsFrame pFrame = GetFramePtrII(Frame, htn);
               if (pFrame != null)
                  return pFrame;
            } else if (Frame.htn == htn)
               return Frame;
         }
         return null;
      }

		/* extract the local path of the current file being browsed */
      public bool HtsGetCurPath(out string path) {
         // Returns the directory part of FileName without its trailing separator: "C:\a\b.htm"
         // gives "C:\a". A name with no separator gives "". A separator at index 0 also gives "".
         path = e.FileName;
         int i, size;
         size = path.Length - 1;
         for (i = size; i >= 0; i--) {
					if (IsSlash(path[i]) || path[i] == ':') // on Unix slash is '/', Windows slash is '\' 
                  break;
         }
         if (i >= 0)
            path = path.Substring(0, i);
         else
            path = "";
         return true;
      }

		/* return the frame name of the current window */
      public bool HtsGetFrameName(out string name) {
         // The name always comes from e.FrameName. The frame entry is only written when its name
         // already equals it.
         name = e.FrameName;
         hc.ClsFrame FramePtr = GetFramePtr(e);
         if (FramePtr != null && FramePtr.name == name)
            FramePtr.name = name; // update if possible
         return true;
      }

      /* set the active window in the frame set */
      public bool HtsSetActiveWnd(Htn NewHtn) {
         // The active window, like the title and target, lives on the top window of the frame set.
         Htn TopPtr = GetTopWindowPointer();
         TopPtr.ActiveHtn = NewHtn;
         return true;
      }

      /* return the active window in the frame set */
      public Htn HtsGetActiveWnd() {
         Htn TopPtr = GetTopWindowPointer();
			return TopPtr.ActiveHtn;
      }

      /* return the wnd pointer under name search */
      public Htn HtsGetActiveWnd2(string name) {
         return LocateFrameWin(e, e.frame, name);
      }
      
      /// <summary>
      /// Depth-first, case-insensitive search for a frame named target, beginning with the frame
      /// set given. It descends both nested frame sets and the frame sets of documents loaded in
      /// leaf frames. The first match in child order wins. The e parameter here hides the member of
      /// the same name.
      /// </summary>
      internal Htn LocateFrameWin(Htn e, hc.ClsFrame FrameSet, string target) {
			if (FrameSet.TotalFrames == 0)
				return null;
         for (int i = 0; i < FrameSet.TotalFrames; i++) {
            hc.ClsFrame Frame = FrameSet.child[i];
            if (Frame.IsFrameSet) { // try inner frame set
               Htn pHtn = LocateFrameWin(e, Frame, target);
               if (pHtn != null)
                  return pHtn;
            } 
				else {
               if (string.Compare(Frame.name, target, true) == 0)
                  return Frame.htn; // found it
               if (Frame.htn != null && Frame.htn.frame.TotalFrames > 0) {
                  Htn htn = LocateFrameWin(Frame.htn, Frame.htn.frame, target);
                  if (htn != null)
                     return htn;
               }
            }
         }
         return null;
      }


      /* set the TopHtn of a Frame set after creation */
      internal bool SetTopHtn(Htn e, Htn TopPtr) {
          e.TopHtn = TopPtr;
          return true;
      }

      internal bool IsFrameTop(Htn htn) {
         // True only for the top window of a set that actually has frames; a top window showing a
         // plain page is not a frame top.
         return htn == e.TopHtn && e.frame.TotalFrames > 0;
      }

      public bool HtsInViewMode() {
			return e.InViewMode;
      }

      public bool HtsModified() {
			CalvoTia.TE.tc.StrTerField TerFlds = new CalvoTia.TE.tc.StrTerField();

         // For a frame top, the answer is whether any leaf frame's editor reports a change; the
         // top's own editor is not consulted. Otherwise the editor's modified flag is returned, or
         // false when its fields cannot be read.
         if (IsFrameTop(e)) {
            /* find inner HTML controls recursively */
            return FrameModified(e.frame);
         } else 
			 if (tern.GetTerFields(ref TerFlds))
				 return TerFlds.modified;
			else
				return false;
      }

      internal bool FrameModified(hc.ClsFrame FrameSet) {
			CalvoTia.TE.tc.StrTerField TerFlds = new CalvoTia.TE.tc.StrTerField();

         for (int i = 0; i < FrameSet.TotalFrames; i++) {
            hc.ClsFrame Frame = FrameSet.child[i];
            if (Frame.IsFrameSet) {
               if (FrameModified(Frame))
                  return true;
            } else if (Frame.htn.tern.GetTerFields(ref TerFlds) && TerFlds.modified) {
               return true;
            }
         }
         return false;
      }

      public bool HtsSetReadOnly(bool ReadOnly) {
			e.InViewMode = ReadOnly;
         // A frame top applies the setting to every inner editor but always makes its own editor
         // read-only.
         if (IsFrameTop(e)) { // find inner HTML controls recursively
            FrameSetReadOnly(e.frame, ReadOnly);
            return tern.TerSetReadOnly(true);
         } else
            return tern.TerSetReadOnly(ReadOnly);
      }

      /// <summary>
      /// Leaf frames are set directly. Nested frame sets are handed to the hosting document's
      /// FrameSetReadOnly, and a true result from it stops the loop. Leaf frames alone never
      /// produce true.
      /// </summary>
      public bool FrameSetReadOnly(hc.ClsFrame FrameSet, bool ReadOnly) {
         for (int i = 0; i < FrameSet.TotalFrames; i++) {
            hc.ClsFrame Frame = FrameSet.child[i];
            if (Frame.IsFrameSet) {
               if (Frame.htn.FrameSetReadOnly(Frame, ReadOnly))
                  return true;
            } else Frame.htn.tern.TerSetReadOnly(ReadOnly);
         }
         return false;
      }

      /// <summary>
      /// Paragraph flags pack four 3-bit fields: list level in bits 0-2, list type in bits 3-5,
      /// header in bits 6-8, misc in bits 9-11. Each field holds 0..7.
      /// </summary>
      internal int GetFlagListLevel(int flag) {
         int offset, count;
         offset = 0;
         count = 3;
         return GetParaFlag(flag, offset, count);
      }

      internal int GetFlagListType(int flag) {
         int offset, count;
         offset = 3;
         count = 3;
         return GetParaFlag(flag, offset, count);
      }

      internal int GetFlagHdr(int flag) {
         int offset, count;
         offset = 6;
         count = 3;
         return GetParaFlag(flag, offset, count);
      }

      internal int GetFlagMisc(int flag) {
         int offset, count;
         offset = 9;
         count = 3;
         return GetParaFlag(flag, offset, count);
      }

      internal bool SetFlagListLevel(ref int flag, int value) {
         int offset, count;
         offset = 0;
         count = 3;
         flag = SetParaFlag(flag, offset, count, value);
         return true;
      }
         
      internal bool SetFlagListType(ref int flag, int value) {
         int offset, count;
         offset = 3;
         count = 3;
         flag = SetParaFlag(flag, offset, count, value);
         return true;
      }

      internal bool SetFlagHdr(ref int flag, int value) {
         int offset, count;
         offset = 6;
         count = 3;
         flag = SetParaFlag(flag, offset, count, value);
         return true;
      }
         
      internal bool SetFlagMisc(ref int flag, int value) {
         int offset, count;
         offset = 9;
         count = 3;
         flag = SetParaFlag(flag, offset, count, value);
         return true;
      }

      /// <summary>
      /// Builds a BitCount-wide mask (3 bits give 7), shifts it and the value to BitOffset, clears
      /// the field and ORs the value in. Example, SetFlagHdr with value 5: 5 &lt;&lt; 6 = 320, mask
      /// 448, so bits 6-8 become 101. Higher value bits are cut: 9 at offset 6 stores 1.
      /// </summary>
      internal int SetParaFlag(int flag, int BitOffset, int BitCount, int value) {
         int mask = 1;

         for (int i = 1; i < BitCount; i++) {
            mask = (mask * 2) + 1;
         }
         mask <<= BitOffset;

         value <<= BitOffset;
         value &= mask;

         flag &= ~mask;
         return (flag | value);
      }

      /// <summary>
      /// Reverses SetParaFlag: masks the field and shifts it down, so the result is in
      /// 0..(2^BitCount - 1).
      /// </summary>
      internal int GetParaFlag(int flag, int BitOffset, int BitCount) {
         int mask = 1;
         int val;
         for (int i = 1; i < BitCount; i++) {
            mask = (mask * 2) + 1;
         }
         mask <<= BitOffset;

         val = (flag & mask);
         return val >> BitOffset;
      }

      /// <summary>
      /// Case-insensitive compare returning negative, zero or positive like string.Compare.
      /// </summary>
      internal int strcmpi(string str1, string str2) {
         return string.Compare(str1, str2, true);
      }

      /// <summary>
      /// Joins the arguments with single spaces, writing "null object" for null arguments, and
      /// sends the text to the debug window. DbPrintf, OurPrintf(params) and StcPrintf do the same;
      /// only LogPrintf appends to the log file.
      /// </summary>
      public bool DbPrintf(params object[] msg) {
         string msg2 = "";
         foreach (object msg1 in msg) {
             if (msg2.Length > 0) msg2 += " ";
             if (msg1 != null)
                msg2 += msg1.ToString();
             else
                msg2 += "null object";
         }
         return OurPrintf(msg2, false);
      }

      public bool OurPrintf(params object[] msg) {
         string msg2 = "";
         foreach (object msg1 in msg) {
             if (msg2.Length > 0) msg2 += " ";
             if (msg1 != null)
                msg2 += msg1.ToString();
             else
                msg2 += "null object";
         }
         return OurPrintf(msg2, false);
      }

      public bool LogPrintf(params object[] msg) {
         string msg2 = "";
         foreach (object msg1 in msg) {
             if (msg2.Length > 0) msg2 += " ";
             if (msg1 != null)
                msg2 += msg1.ToString();
             else
                msg2 += "null object";
         }
         return OurPrintf(msg2, true);
      }

      public static bool StcPrintf(params object[] msg) {
         string msg2 = "";
         foreach (object msg1 in msg) {
             if (msg2.Length > 0) msg2 += " ";
             if (msg1 != null)
                msg2 += msg1.ToString();
             else
                msg2 += "null object";
         }
         return OurPrintf(msg2, false);
      }

      /// <summary>
      /// With LogIt, appends one ASCII line "&lt;current time&gt; --&gt; &lt;text&gt;" to a log
      /// file whose location depends on hc.InNetCore, returning false if it cannot be opened.
      /// Otherwise it looks for a top-level window of class "DBWin" and sends the text to its child
      /// window. With no such window it does nothing. It returns true in both cases.
      /// </summary>
      static bool OurPrintf(object msg, bool LogIt) {
         string str1;
         if (!hc.InNetCore) {
            str1 = @"c:\temp\ter.log";
         }
         else {  // inetcore
            str1 = @"d:\home\ter.log";
         }

         string str2;
         IntPtr hWnd;
         string p1 = str1;
         str2 = msg.ToString();

         if (LogIt) {
             StreamWriter sw = null;
             try {
                sw = new StreamWriter(p1, true, Encoding.ASCII);
             } catch (Exception) {return false; }
             DateTime dt = DateTime.Now;
             string str = dt.ToString();
             sw.Write(str);
             sw.Write(" --> ");
             sw.WriteLine(str2);
             sw.Close();
             return true;
         }

         if (IntPtr.Zero != (hWnd = COp.Win32.FindWindow("DBWin", null))) {
            if (IntPtr.Zero != (hWnd = COp.Win32.GetWindow(hWnd, 5))) {
               bool IsNewLine = false;
               {
                  // i ends at the first control character or at the text's end. When that comes
                  // before position 32, the text goes out as is and a line break is sent after it
                  // as a separate message. Otherwise a line break is appended to the text itself.
                  int i;
                  int n = str2.Length;
                  for (i = 0; i < n; i++) {
                     if (str2[i] < ' ')
                        break;
                  }
                  if (i < 32)
                     IsNewLine = true;
               }
               if (!IsNewLine) {
                  str2 += "\r\n"; /* new line */
               }
               // Each piece of text is sent as the same three-message sequence, once for the text
               // and, in the short-line case, once more for the line break.
               COp.Win32.SendMessage(hWnd, 177, (IntPtr) 32767, (IntPtr) 32767);
               COp.Win32.SendMessage(hWnd, 194, (IntPtr) 0, str2);
               COp.Win32.SendMessage(hWnd, 183, (IntPtr) 0, (IntPtr) 0);
               if (IsNewLine) {
                  str2 = "\r\n"; /* new line */
                  COp.Win32.SendMessage(hWnd, 177, (IntPtr) 32767, (IntPtr) 32767);
                  COp.Win32.SendMessage(hWnd, 194, (IntPtr) 0, str2);
                  COp.Win32.SendMessage(hWnd, 183, (IntPtr) 0, (IntPtr) 0);
               }
            }
         }
         return true;
      }

      /// <summary>
      /// Shows the evaluation notice when hc.eval is set. The counter is shared across instances
      /// and the notice appears on every sixth call until hc.expired is set, after which it shows
      /// on each call. The method returns false only when expired, so callers can stop work.
      /// </summary>
      internal bool DrawEval() {
         lock (hc.CommonLock) {
            if (!hc.eval)
               return true;

            // InDrawEval prevents a second notice while the first one's modal box is open on the
            // same document.
            if (e.InDrawEval) /* avoid recursive entry */
                return true;

            if (!hc.expired) {
                hc.EvalCounter++;
                if (hc.EvalCounter < 6)
                    return true;
                hc.EvalCounter = 0;
            }

            string txt;
            e.InDrawEval = true;
            
            string eval_msg = "Evaluation Message";

            txt = "";
            txt += "License key not set! HTML Add-on (v26) is now running in the demo mode.\n\n";
            txt += "Please visit our web site: www.htmladdon-vendor.example to purchase the product.\n";
            txt += "\n";
            txt += "If you have already purchased a license for this product, please set the license \n";
            txt += "using the HtsSetLicenseKey method.  Your license key is available in a \n";
            txt += "distribution file called key.txt.";
            txt += "\n";
            txt += "\n";
            txt += "\n";
            txt += "Thank you.";
            // When a license date is known, the title shows a year built from LicenseYYMM / 100
            // offset by FIRST_FIELD_ID, and the month as the remainder.
            if (hc.expired && hc.LicenseYYMM != 0)
                ShowMessage(txt, "License Expiired on year: " + (FIRST_FIELD_ID + (hc.LicenseYYMM / 100)) + ", month: " + (hc.LicenseYYMM % 100),
                            MessageBoxButtons.OK);
            else
                ShowMessage(txt, hc.expired ? "Evaluation Session Expired!" : eval_msg, MessageBoxButtons.OK);
            e.InDrawEval = false;
         }
         return !hc.expired;
      }

      internal DialogResult ShowMessage(string msg1, string msg2, MessageBoxButtons buttons) {
         // Focus goes back to the editor only if it had it before the box opened.
         bool restore = tern.Focused;
         DialogResult ret = MessageBox.Show(msg1, msg2, buttons);
         if (restore)
            tern.Focus();   
         return ret;
      }

		internal bool PrintError(string desc, int code) {
			// Records code in e.LastError and shows desc. It always returns false so callers can
			// write "return PrintError(...)".
			e.LastError = code;
			ShowMessage(desc, "Error", MessageBoxButtons.OK);
			return false;
		}

		/* set tags that could not be set in the original document. That could happen if 
			the value set by the user does not have a corresponding place in the document */
      public bool HtsSetUserTag(int id, string str) {
         int i;
         for (i = 0; i < e.TotalTags; i++) 
            if (e.TagTbl[i].type == 5 && e.TagTbl[i].id == id) {
					break;
            }
			if (i < e.TotalTags)
            ResetOneTag(i);
     
         if (False(str) || str.Length == 0)
            return true;
     
         return (SaveTag(5, id, str) >= 0);
      }

      public bool HtsGetUserTag(int id, out string str) {
         int int1;
         string str2;
         // Returns true when a tag was found; str is "" when not found.
         int LastFound = HtsGetTagData(5, id, 0, out int1, out int1, out str, out str2);
         return (LastFound >= 0);
      }

      /// <summary>
      /// Searches from start for the first entry with this type and id and returns its index, or
      /// -1. Passing the index plus one as start continues the search. Null data fields come back
      /// as "".
      /// </summary>
      public int HtsGetTagData(int type, int id, int start, out int int1, out int int2, out string str1, out string str2) {
			int i;
         int1 = int2 = 0;
         str1 = str2 = "";
         for (i = start; i < e.TotalTags; i++)
            if (e.TagTbl[i].type == type && e.TagTbl[i].id == id) {
					break;
            }
            if (i == e.TotalTags)
               return -1;

				int1 = e.TagTbl[i].int1;
				int2 = e.TagTbl[i].int2;
				if (True(e.TagTbl[i].data1))
					str1 = e.TagTbl[i].data1;
				else
					str1 = "";

				if (True(e.TagTbl[i].data2))
					str2 = e.TagTbl[i].data2;
				else
					str2 = "";
			return i;
      }

      /// <summary>
      /// Reuses the first cleared slot (type 0) within TotalTags. Otherwise the table grows in
      /// blocks of 50 and the next slot is taken. Returns the slot index, or -1 if no slot was
      /// added. data2 is always reset.
      /// </summary>
      internal int SaveTag(int type, int id, string data1) {
         int i;
         for (i = 0; i < e.TotalTags; i++)
            if (e.TagTbl[i].type == 0)
					break;

         if (i == e.TotalTags) { // need to allocate
             if (e.TotalTags >= e.MaxTags) {
                 // A table that has never been allocated, or was dropped by ResetTags, is created
                 // with 50 empty tag objects.
                 if (e.MaxTags == 0) {
                     e.TagTbl = new hc.ClsTag[50];
                     for (int j = 0; j < 50; j++)
                         e.TagTbl[j] = new hc.ClsTag();
                     e.MaxTags = 50;
                 } else {
                     e.TagTbl = ReAlloc(e.TagTbl, e.MaxTags + 50);
                     e.MaxTags += 50;
                 }
             }
            if (e.MaxTags > e.TotalTags)
               e.TotalTags++;
         }

         if (i == e.TotalTags)
	   return -1;

			e.TagTbl[i].type = type;
			e.TagTbl[i].id = id;
			e.TagTbl[i].data1 = data1;
			e.TagTbl[i].data2 = null;
			return i;
		}

      /// <summary>
      /// Clears each tag and then drops the whole table, so the next SaveTag starts from a fresh
      /// 50-slot array.
      /// </summary>
      internal bool ResetTags() {
			int i;
			for (i = 0; i < e.TotalTags; i++)
            ResetOneTag(i);
			e.TagTbl = null;
			e.TotalTags = e.MaxTags = 0;
			return true;
      }

      internal bool ResetOneTag(int tag) {
			// type 0 marks a free slot that SaveTag may reuse.
			if (e.TagTbl[tag].type == 0)
				return true;
			e.TagTbl[tag].data1 = e.TagTbl[tag].data2 = null;
			e.TagTbl[tag].type = 0;
			return true;
      }

      /* Convert Language code ID to its value */
      internal int GetLangCode(string id) {
         // Builds the table on first use. The match is exact and case-sensitive: "en-US" is found
         // but "en-us" returns 0, the result for unknown ids. For an id listed twice, the first
         // entry's code is returned.
         int i;
         if (e.LangCode == null)
            SetLangCodes();
			i = Array.IndexOf<string>(e.LangId, id, 0, e.TotalLangCodes);
			if (i < 0)
            return 0;
			return e.LangCode[i];
      }

      /* Initializes the language code table */
      internal void SetLangCodes() {
			// counter is the index of the last filled entry. It starts at -1 so the first
			// increment writes index 0, and the final count is counter + 1.
			int counter = -1;

			// Runs only once per document; a table already built is kept.
			if (e.LangCode != null)
            return;
         // Fixed capacity of 500 entries. Adding entries beyond that would throw.
         e.LangCode = new int[500];
         e.LangId = new string[500];

         counter++; e.LangCode[counter] = 0x0401; e.LangId[counter] = "ar-SA";
         counter++; e.LangCode[counter] = 0x0402; e.LangId[counter] = "bg-BG";
         counter++; e.LangCode[counter] = 0x0403; e.LangId[counter] = "ca-ES";
         counter++; e.LangCode[counter] = 0x0404; e.LangId[counter] = "zh-TW";
         counter++; e.LangCode[counter] = 0x0405; e.LangId[counter] = "cs-CZ";
         counter++; e.LangCode[counter] = 0x0406; e.LangId[counter] = "da-DK";
         counter++; e.LangCode[counter] = 0x0407; e.LangId[counter] = "de-DE";
         counter++; e.LangCode[counter] = 0x0408; e.LangId[counter] = "el-GR";
         counter++; e.LangCode[counter] = 0x0409; e.LangId[counter] = "en-US";
         counter++; e.LangCode[counter] = 0x040a; e.LangId[counter] = "es-ES";
         counter++; e.LangCode[counter] = 0x040b; e.LangId[counter] = "fi-FI";
         counter++; e.LangCode[counter] = 0x040c; e.LangId[counter] = "fr-FR";
         counter++; e.LangCode[counter] = 0x040d; e.LangId[counter] = "he-IL";
         counter++; e.LangCode[counter] = 0x040e; e.LangId[counter] = "hu-HU";
         counter++; e.LangCode[counter] = 0x040f; e.LangId[counter] = "is-IS";
         counter++; e.LangCode[counter] = 0x0410; e.LangId[counter] = "it-IT";
         counter++; e.LangCode[counter] = 0x0411; e.LangId[counter] = "ja-JP";
         counter++; e.LangCode[counter] = 0x0412; e.LangId[counter] = "ko-KR";
         counter++; e.LangCode[counter] = 0x0413; e.LangId[counter] = "nl-NL";
         counter++; e.LangCode[counter] = 0x0414; e.LangId[counter] = "nb-NO";
         counter++; e.LangCode[counter] = 0x0415; e.LangId[counter] = "pl-PL";
         counter++; e.LangCode[counter] = 0x0416; e.LangId[counter] = "pt-BR";
         counter++; e.LangCode[counter] = 0x0417; e.LangId[counter] = "rm-CH";
         counter++; e.LangCode[counter] = 0x0418; e.LangId[counter] = "ro-RO";
         counter++; e.LangCode[counter] = 0x0419; e.LangId[counter] = "ru-RU";
         counter++; e.LangCode[counter] = 0x041a; e.LangId[counter] = "hr-HR";
         counter++; e.LangCode[counter] = 0x041b; e.LangId[counter] = "sk-SK";
         counter++; e.LangCode[counter] = 0x041c; e.LangId[counter] = "sq-AL";
         counter++; e.LangCode[counter] = 0x041d; e.LangId[counter] = "sv-SE";
         counter++; e.LangCode[counter] = 0x041e; e.LangId[counter] = "th-TH";
         counter++; e.LangCode[counter] = 0x041f; e.LangId[counter] = "tr-TR";
         counter++; e.LangCode[counter] = 0x0420; e.LangId[counter] = "ur-PK";
         counter++; e.LangCode[counter] = 0x0421; e.LangId[counter] = "id-ID";
         counter++; e.LangCode[counter] = 0x0422; e.LangId[counter] = "uk-UA";
         counter++; e.LangCode[counter] = 0x0423; e.LangId[counter] = "be-BY";
         counter++; e.LangCode[counter] = 0x0424; e.LangId[counter] = "sl-SI";
         counter++; e.LangCode[counter] = 0x0425; e.LangId[counter] = "et-EE";
         counter++; e.LangCode[counter] = 0x0426; e.LangId[counter] = "lv-LV";
         counter++; e.LangCode[counter] = 0x0427; e.LangId[counter] = "lt-LT";
         counter++; e.LangCode[counter] = 0x0428; e.LangId[counter] = "tg-Cyrl-TJ";
         counter++; e.LangCode[counter] = 0x0429; e.LangId[counter] = "fa-IR";
         counter++; e.LangCode[counter] = 0x042a; e.LangId[counter] = "vi-VN";
         counter++; e.LangCode[counter] = 0x042b; e.LangId[counter] = "hy-AM";
         counter++; e.LangCode[counter] = 0x042c; e.LangId[counter] = "az-Latn-AZ";
         counter++; e.LangCode[counter] = 0x042d; e.LangId[counter] = "eu-ES";
         counter++; e.LangCode[counter] = 0x042e; e.LangId[counter] = "wen-DE";
         counter++; e.LangCode[counter] = 0x042f; e.LangId[counter] = "mk-MK";
         counter++; e.LangCode[counter] = 0x0430; e.LangId[counter] = "st-ZA";
         counter++; e.LangCode[counter] = 0x0431; e.LangId[counter] = "ts-ZA";
         counter++; e.LangCode[counter] = 0x0432; e.LangId[counter] = "tn-ZA";
         counter++; e.LangCode[counter] = 0x0433; e.LangId[counter] = "ven-ZA";
         counter++; e.LangCode[counter] = 0x0434; e.LangId[counter] = "xh-ZA";
         counter++; e.LangCode[counter] = 0x0435; e.LangId[counter] = "zu-ZA";
         counter++; e.LangCode[counter] = 0x0436; e.LangId[counter] = "af-ZA";
         counter++; e.LangCode[counter] = 0x0437; e.LangId[counter] = "ka-GE";
         counter++; e.LangCode[counter] = 0x0438; e.LangId[counter] = "fo-FO";
         counter++; e.LangCode[counter] = 0x0439; e.LangId[counter] = "hi-IN";
         counter++; e.LangCode[counter] = 0x043a; e.LangId[counter] = "mt-MT";
         counter++; e.LangCode[counter] = 0x043b; e.LangId[counter] = "se-NO";
         counter++; e.LangCode[counter] = 0x043c; e.LangId[counter] = "gd-GB";
         counter++; e.LangCode[counter] = 0x043d; e.LangId[counter] = "yi";
         counter++; e.LangCode[counter] = 0x043e; e.LangId[counter] = "ms-MY";
         counter++; e.LangCode[counter] = 0x043f; e.LangId[counter] = "kk-KZ";
         counter++; e.LangCode[counter] = 0x0440; e.LangId[counter] = "ky-KG";
         counter++; e.LangCode[counter] = 0x0441; e.LangId[counter] = "sw-KE";
         counter++; e.LangCode[counter] = 0x0442; e.LangId[counter] = "tk-TM";
         counter++; e.LangCode[counter] = 0x0443; e.LangId[counter] = "uz-Latn-UZ";
         counter++; e.LangCode[counter] = 0x0444; e.LangId[counter] = "tt-RU";
         counter++; e.LangCode[counter] = 0x0445; e.LangId[counter] = "bn-IN";
         counter++; e.LangCode[counter] = 0x0446; e.LangId[counter] = "pa-IN";
         counter++; e.LangCode[counter] = 0x0447; e.LangId[counter] = "gu-IN";
         counter++; e.LangCode[counter] = 0x0448; e.LangId[counter] = "or-IN";
         counter++; e.LangCode[counter] = 0x0449; e.LangId[counter] = "ta-IN";
         counter++; e.LangCode[counter] = 0x044a; e.LangId[counter] = "te-IN";
         counter++; e.LangCode[counter] = 0x044b; e.LangId[counter] = "kn-IN";
         counter++; e.LangCode[counter] = 0x044c; e.LangId[counter] = "ml-IN";
         counter++; e.LangCode[counter] = 0x044d; e.LangId[counter] = "as-IN";
         counter++; e.LangCode[counter] = 0x044e; e.LangId[counter] = "mr-IN";
         counter++; e.LangCode[counter] = 0x044f; e.LangId[counter] = "sa-IN";
         counter++; e.LangCode[counter] = 0x0450; e.LangId[counter] = "mn-MN";
         counter++; e.LangCode[counter] = 0x0451; e.LangId[counter] = "bo-CN";
         counter++; e.LangCode[counter] = 0x0452; e.LangId[counter] = "cy-GB";
         counter++; e.LangCode[counter] = 0x0453; e.LangId[counter] = "km-KH";
         counter++; e.LangCode[counter] = 0x0454; e.LangId[counter] = "lo-LA";
         counter++; e.LangCode[counter] = 0x0455; e.LangId[counter] = "my-MM";
         counter++; e.LangCode[counter] = 0x0456; e.LangId[counter] = "gl-ES";
         counter++; e.LangCode[counter] = 0x0457; e.LangId[counter] = "kok-IN";
         counter++; e.LangCode[counter] = 0x0458; e.LangId[counter] = "mni";
         counter++; e.LangCode[counter] = 0x0459; e.LangId[counter] = "sd-IN";
         counter++; e.LangCode[counter] = 0x045a; e.LangId[counter] = "syr-SY";
         counter++; e.LangCode[counter] = 0x045b; e.LangId[counter] = "si-LK";
         counter++; e.LangCode[counter] = 0x045c; e.LangId[counter] = "chr-US";
         counter++; e.LangCode[counter] = 0x045d; e.LangId[counter] = "iu-Cans-CA";
         counter++; e.LangCode[counter] = 0x045e; e.LangId[counter] = "am-ET";
         counter++; e.LangCode[counter] = 0x045f; e.LangId[counter] = "tmz";
         counter++; e.LangCode[counter] = 0x0460; e.LangId[counter] = "ks-Arab-IN";
         counter++; e.LangCode[counter] = 0x0461; e.LangId[counter] = "ne-NP";
         counter++; e.LangCode[counter] = 0x0462; e.LangId[counter] = "fy-NL";
         counter++; e.LangCode[counter] = 0x0463; e.LangId[counter] = "ps-AF";
         counter++; e.LangCode[counter] = 0x0464; e.LangId[counter] = "fil-PH";
         counter++; e.LangCode[counter] = 0x0465; e.LangId[counter] = "dv-MV";
         counter++; e.LangCode[counter] = 0x0466; e.LangId[counter] = "bin-NG";
         counter++; e.LangCode[counter] = 0x0467; e.LangId[counter] = "fuv-NG";
         counter++; e.LangCode[counter] = 0x0468; e.LangId[counter] = "ha-Latn-NG";
         counter++; e.LangCode[counter] = 0x0469; e.LangId[counter] = "ibb-NG";
         counter++; e.LangCode[counter] = 0x046a; e.LangId[counter] = "yo-NG";
         counter++; e.LangCode[counter] = 0x046b; e.LangId[counter] = "quz-BO";
         counter++; e.LangCode[counter] = 0x046c; e.LangId[counter] = "nso-ZA";
         counter++; e.LangCode[counter] = 0x0470; e.LangId[counter] = "ig-NG";
         counter++; e.LangCode[counter] = 0x0471; e.LangId[counter] = "kr-NG";
         counter++; e.LangCode[counter] = 0x0472; e.LangId[counter] = "gaz-ET";
         counter++; e.LangCode[counter] = 0x0473; e.LangId[counter] = "ti-ER";
         counter++; e.LangCode[counter] = 0x0474; e.LangId[counter] = "gn-PY";
         counter++; e.LangCode[counter] = 0x0475; e.LangId[counter] = "haw-US";
         counter++; e.LangCode[counter] = 0x0476; e.LangId[counter] = "la";
         counter++; e.LangCode[counter] = 0x0477; e.LangId[counter] = "so-SO";
         counter++; e.LangCode[counter] = 0x0478; e.LangId[counter] = "ii-CN";
         counter++; e.LangCode[counter] = 0x0479; e.LangId[counter] = "pap-AN";
         counter++; e.LangCode[counter] = 0x0480; e.LangId[counter] = "ug-Arab-CN";
         counter++; e.LangCode[counter] = 0x0481; e.LangId[counter] = "mi-NZ";
         counter++; e.LangCode[counter] = 0x0801; e.LangId[counter] = "ar-IQ";
         counter++; e.LangCode[counter] = 0x0804; e.LangId[counter] = "zh-CN";
         counter++; e.LangCode[counter] = 0x0807; e.LangId[counter] = "de-CH";
         counter++; e.LangCode[counter] = 0x0809; e.LangId[counter] = "en-GB";
         counter++; e.LangCode[counter] = 0x080a; e.LangId[counter] = "es-MX";
         counter++; e.LangCode[counter] = 0x080c; e.LangId[counter] = "fr-BE";
         counter++; e.LangCode[counter] = 0x0810; e.LangId[counter] = "it-CH";
         counter++; e.LangCode[counter] = 0x0813; e.LangId[counter] = "nl-BE";
         counter++; e.LangCode[counter] = 0x0814; e.LangId[counter] = "nn-NO";
         counter++; e.LangCode[counter] = 0x0816; e.LangId[counter] = "pt-PT";
         counter++; e.LangCode[counter] = 0x0818; e.LangId[counter] = "ro-MD";
         counter++; e.LangCode[counter] = 0x0819; e.LangId[counter] = "ru-MD";
         counter++; e.LangCode[counter] = 0x081a; e.LangId[counter] = "sr-Latn-CS";
         counter++; e.LangCode[counter] = 0x081d; e.LangId[counter] = "sv-FI";
         counter++; e.LangCode[counter] = 0x0820; e.LangId[counter] = "ur-IN";
         counter++; e.LangCode[counter] = 0x082c; e.LangId[counter] = "az-Cyrl-AZ";
         counter++; e.LangCode[counter] = 0x083c; e.LangId[counter] = "ga-IE";
         counter++; e.LangCode[counter] = 0x083e; e.LangId[counter] = "ms-BN";
         counter++; e.LangCode[counter] = 0x0843; e.LangId[counter] = "uz-Cyrl-UZ";
         counter++; e.LangCode[counter] = 0x0845; e.LangId[counter] = "bn-BD";
         counter++; e.LangCode[counter] = 0x0846; e.LangId[counter] = "pa-PK";
         counter++; e.LangCode[counter] = 0x0850; e.LangId[counter] = "mn-Mong-CN";
         counter++; e.LangCode[counter] = 0x0851; e.LangId[counter] = "bo-BT";
         counter++; e.LangCode[counter] = 0x0859; e.LangId[counter] = "sd-PK";
         counter++; e.LangCode[counter] = 0x085f; e.LangId[counter] = "tzm-Latn-DZ";
         counter++; e.LangCode[counter] = 0x0860; e.LangId[counter] = "ks-Deva-IN";
         counter++; e.LangCode[counter] = 0x0861; e.LangId[counter] = "ne-IN";
         counter++; e.LangCode[counter] = 0x086b; e.LangId[counter] = "quz-EC";
         counter++; e.LangCode[counter] = 0x0873; e.LangId[counter] = "ti-ET";
         counter++; e.LangCode[counter] = 0x0c01; e.LangId[counter] = "ar-EG";
         counter++; e.LangCode[counter] = 0x0c04; e.LangId[counter] = "zh-HK";
         counter++; e.LangCode[counter] = 0x0c07; e.LangId[counter] = "de-AT";
         counter++; e.LangCode[counter] = 0x0c09; e.LangId[counter] = "en-AU";
         counter++; e.LangCode[counter] = 0x0c0a; e.LangId[counter] = "es-ES";
         counter++; e.LangCode[counter] = 0x0c0c; e.LangId[counter] = "fr-CA";
         counter++; e.LangCode[counter] = 0x0c1a; e.LangId[counter] = "sr-Cyrl-CS";
         counter++; e.LangCode[counter] = 0x0c6b; e.LangId[counter] = "quz-PE";
         counter++; e.LangCode[counter] = 0x1001; e.LangId[counter] = "ar-LY";
         counter++; e.LangCode[counter] = 0x1004; e.LangId[counter] = "zh-SG";
         counter++; e.LangCode[counter] = 0x1007; e.LangId[counter] = "de-LU";
         counter++; e.LangCode[counter] = 0x1009; e.LangId[counter] = "en-CA";
         counter++; e.LangCode[counter] = 0x100a; e.LangId[counter] = "es-GT";
         counter++; e.LangCode[counter] = 0x100c; e.LangId[counter] = "fr-CH";
         counter++; e.LangCode[counter] = 0x101a; e.LangId[counter] = "hr-BA";
         counter++; e.LangCode[counter] = 0x1401; e.LangId[counter] = "ar-DZ";
         counter++; e.LangCode[counter] = 0x1404; e.LangId[counter] = "zh-MO";
         counter++; e.LangCode[counter] = 0x1407; e.LangId[counter] = "de-LI";
         counter++; e.LangCode[counter] = 0x1409; e.LangId[counter] = "en-NZ";
         counter++; e.LangCode[counter] = 0x140a; e.LangId[counter] = "es-CR";
         counter++; e.LangCode[counter] = 0x140c; e.LangId[counter] = "fr-LU";
         counter++; e.LangCode[counter] = 0x141a; e.LangId[counter] = "bs-Latn-BA";
         counter++; e.LangCode[counter] = 0x1801; e.LangId[counter] = "ar-MO";
         counter++; e.LangCode[counter] = 0x1809; e.LangId[counter] = "en-IE";
         counter++; e.LangCode[counter] = 0x180a; e.LangId[counter] = "es-PA";
         counter++; e.LangCode[counter] = 0x180c; e.LangId[counter] = "fr-MC";
         counter++; e.LangCode[counter] = 0x1c01; e.LangId[counter] = "ar-TN";
         counter++; e.LangCode[counter] = 0x1c09; e.LangId[counter] = "en-ZA";
         counter++; e.LangCode[counter] = 0x1c0a; e.LangId[counter] = "es-DO";
         counter++; e.LangCode[counter] = 0x1c0c; e.LangId[counter] = "fr-029";
         counter++; e.LangCode[counter] = 0x2001; e.LangId[counter] = "ar-OM";
         counter++; e.LangCode[counter] = 0x2009; e.LangId[counter] = "en-JM";
         counter++; e.LangCode[counter] = 0x200a; e.LangId[counter] = "es-VE";
         counter++; e.LangCode[counter] = 0x200c; e.LangId[counter] = "fr-RE";
         counter++; e.LangCode[counter] = 0x2401; e.LangId[counter] = "ar-YE";
         counter++; e.LangCode[counter] = 0x2409; e.LangId[counter] = "en-029";
         counter++; e.LangCode[counter] = 0x240a; e.LangId[counter] = "es-CO";
         counter++; e.LangCode[counter] = 0x240c; e.LangId[counter] = "fr-CG";
         counter++; e.LangCode[counter] = 0x2801; e.LangId[counter] = "ar-SY";
         counter++; e.LangCode[counter] = 0x2809; e.LangId[counter] = "en-BZ";
         counter++; e.LangCode[counter] = 0x280a; e.LangId[counter] = "es-PE";
         counter++; e.LangCode[counter] = 0x280c; e.LangId[counter] = "fr-SN";
         counter++; e.LangCode[counter] = 0x2c01; e.LangId[counter] = "ar-JO";
         counter++; e.LangCode[counter] = 0x2c09; e.LangId[counter] = "en-TT";
         counter++; e.LangCode[counter] = 0x2c0a; e.LangId[counter] = "es-AR";
         counter++; e.LangCode[counter] = 0x2c0c; e.LangId[counter] = "fr-CM";
         counter++; e.LangCode[counter] = 0x3001; e.LangId[counter] = "ar-LB";
         counter++; e.LangCode[counter] = 0x3009; e.LangId[counter] = "en-ZW";
         counter++; e.LangCode[counter] = 0x300a; e.LangId[counter] = "es-EC";
         counter++; e.LangCode[counter] = 0x300c; e.LangId[counter] = "fr-CI";
         counter++; e.LangCode[counter] = 0x3401; e.LangId[counter] = "ar-KW";
         counter++; e.LangCode[counter] = 0x3409; e.LangId[counter] = "en-PH";
         counter++; e.LangCode[counter] = 0x340a; e.LangId[counter] = "es-CL";
         counter++; e.LangCode[counter] = 0x340c; e.LangId[counter] = "fr-ML";
         counter++; e.LangCode[counter] = 0x3801; e.LangId[counter] = "ar-AE";
         counter++; e.LangCode[counter] = 0x3809; e.LangId[counter] = "en-ID";
         counter++; e.LangCode[counter] = 0x380a; e.LangId[counter] = "es-UY";
         counter++; e.LangCode[counter] = 0x380c; e.LangId[counter] = "fr-MA";
         counter++; e.LangCode[counter] = 0x3c01; e.LangId[counter] = "ar-BH";
         counter++; e.LangCode[counter] = 0x3c09; e.LangId[counter] = "en-HK";
         counter++; e.LangCode[counter] = 0x3c0a; e.LangId[counter] = "es-PY";
         counter++; e.LangCode[counter] = 0x3c0c; e.LangId[counter] = "fr-HT";
         counter++; e.LangCode[counter] = 0x4001; e.LangId[counter] = "ar-QA";
         counter++; e.LangCode[counter] = 0x4009; e.LangId[counter] = "en-IN";
         counter++; e.LangCode[counter] = 0x400a; e.LangId[counter] = "es-BO";
         counter++; e.LangCode[counter] = 0x4409; e.LangId[counter] = "en-MY";
         counter++; e.LangCode[counter] = 0x440a; e.LangId[counter] = "es-SV";
         counter++; e.LangCode[counter] = 0x4809; e.LangId[counter] = "en-SG";
         counter++; e.LangCode[counter] = 0x480a; e.LangId[counter] = "es-HN";
         counter++; e.LangCode[counter] = 0x4c0a; e.LangId[counter] = "es-NI";
         counter++; e.LangCode[counter] = 0x500a; e.LangId[counter] = "es-PR";
         counter++; e.LangCode[counter] = 0x540a; e.LangId[counter] = "es-US";
         counter++; e.LangCode[counter] = 0xe40a; e.LangId[counter] = "es-419";
         counter++; e.LangCode[counter] = 0xe40c; e.LangId[counter] = "fr-015";
         // Lookups search only the first TotalLangCodes entries, so the unused tail of the
         // 500-entry arrays is ignored.
         e.TotalLangCodes = counter + 1;
     }
   }
}
