/*
 * Turns one inline CSS declaration string into a fresh style record. GetStyleProps trims the input
 * and then asks ExtractSpanStyleAttrib for each known property name in a fixed order. It converts
 * each value found into twips, flag bits, colours or raw strings on pStyle. Most assignments also
 * set a bit in PropUsed or Prop2Used, and EmUsed or Em2Used for em lengths, so later code can tell
 * an explicit value from a default. Properties are handled in code order, not in the order they
 * appear in the string, so "margin-top" always overrides "margin" and "padding-left" always
 * overrides "padding". Every lookup writes into the shared scratch string e.TempString, and each
 * block reads it before the next lookup replaces it.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Security.Principal;
using tc = CalvoTia.TE.tc;

namespace CalvoTia.HT {
	internal partial class CIn : COp {

		/// <summary>
		/// Builds a new style from the first PropLen characters of pProp. html supplies WinWidth
		/// for percentage lengths and has HasAltTags set when a table display value is seen. The
		/// method returns true whenever it completes.
		/// </summary>
		internal bool GetStyleProps(hc.ClsHtml html, string pProp, int PropLen, out hc.ClsHtsStyle pStyle) {
			// Carries the percent flag back from each SizeToTwips call. When it is set, the
			// returned value is negative. For example, -50 with WinWidth 800 gives 800 * 50 / 100
			// = 400 screen units, which ScrToTwipsX then converts.
			bool HasPercent = false; 
			int i; 
			bool Width = false; 
			
			// Starts from a new record, so the values saved later for restoring are this record's
			// initial values, not inherited ones.
			pStyle = new hc.ClsHtsStyle();
			// property is passed in with an additional length parameter
			pProp = pProp.Substring(0, PropLen);
			pProp = pProp.Trim();
			// After trimming, the length is taken again, so the following Substring keeps the
			// whole trimmed string.
			PropLen = pProp.Length;  // stick within limits
			pProp = pProp.Substring(0, PropLen);

			string TrialStr; int PropCount, HugeFont; bool ExtractedWeight, ExtractedSize, ExtractedStyle
				, ExtractedTypeFace, ExtractedVariant, GotDecrease; 
			int PropUsed;
			int FontStyles;
			string NormalTypeFace;
			// Each named size step multiplies or divides the medium size by this factor.
			float FactorStepDown = 1.25f;

			// Handles the "font" shorthand word by word. Style, variant and weight words must come
			// before the size, and the size must come before the face. A word out of that order
			// sets GotDecrease, which stops the loop and reverts the changes.
			if (ExtractSpanStyleAttrib(pProp, "font", out e.TempString)) {
				PropCount = 0; string[] pParts;
				// Medium size in twips, at 20 twips per point. If FontSize[3] held 13, medium
				// would be 240 twips.
				HugeFont = (hc.FontSize[3] - 1) * 20; // normal size
				FactorStepDown = 1.25f; 
				// Snapshot of the fields the shorthand may change, restored at the end if the
				// shorthand turns out incomplete or out of order.
				FontStyles = pStyle.FontStyles; 
				PropUsed = pStyle.PropUsed; 
				ExtractedWeight = ExtractedSize = ExtractedStyle = ExtractedTypeFace = ExtractedVariant = false; GotDecrease = false; 
				NormalTypeFace = pStyle.TypeFace; 

				// Splitting on single spaces gives empty parts for repeated spaces. The length
				// check below skips them.
				pParts = e.TempString.Split(' '); PropCount = pParts.Length;
				for (int PartIdx = 0; PartIdx < PropCount; PartIdx++) {
					if (GotDecrease) break; 
					string PropWord; 
					PropWord = pParts[PartIdx];
					if (PropWord.Length > 0) {
						// Repeated "normal" words fill the slots in turn. The first clears italic,
						// the second clears small-caps and the third clears bold. A fourth, or any
						// "normal" after the size or face, aborts.
						if (strcmpi(PropWord, "normal") == 0) { 	
							if (!ExtractedSize && !ExtractedTypeFace) {
								if (!ExtractedStyle) {
									ExtractedStyle = true; 
									hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsITALIC);  
									pStyle.PropUsed |= hc.CTS_ITALIC; 
								} else if (!ExtractedVariant) {
									ExtractedVariant = true; 
									hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsSMCAPS);  
									pStyle.PropUsed |= hc.CTS_SMCAPS; 
								} else if (!ExtractedWeight) {
									ExtractedWeight = true; 
									hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsBOLD);  
									pStyle.PropUsed |= hc.CTS_BOLD; 
								} else GotDecrease = true;
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "bold") == 0) {
							// Bold also marks style and variant as taken, so a later italic or
							// small-caps word aborts the shorthand.
							if (!ExtractedWeight && !ExtractedSize && !ExtractedTypeFace) {
								ExtractedStyle = ExtractedVariant = true; 
								pStyle.FontStyles |= hc.fsBOLD; 
								pStyle.PropUsed |= hc.CTS_BOLD; 
								ExtractedWeight = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "small-caps") == 0) {
							// Small-caps marks style as taken, so italic may only come first.
							if (!ExtractedVariant && !ExtractedWeight && !ExtractedSize && !ExtractedTypeFace) {
								ExtractedStyle = true; 
								pStyle.FontStyles |= hc.fsSMCAPS; 
								pStyle.PropUsed |= hc.CTS_SMCAPS; 
								ExtractedVariant = true; 
							} else GotDecrease = true; 
						} else if ((strcmpi(PropWord, "italic") == 0 || strcmpi(PropWord, "oblique") == 0)) {
							// Italic or oblique is accepted only as the very first font word.
							if (!ExtractedStyle && !ExtractedVariant && !ExtractedWeight && !ExtractedSize && !ExtractedTypeFace) {
								pStyle.FontStyles |= hc.fsITALIC; 
								pStyle.PropUsed |= hc.CTS_ITALIC; 
								ExtractedStyle = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "xx-small") == 0) {
							if (!ExtractedTypeFace) {
								// With medium at 240 twips, xx-small gives 240 / 1.25 / 1.25 /
								// 1.25 = 122.88, truncated to 122. Size words are accepted any
								// time before the face, so a second size word simply overwrites
								// the first.
								pStyle.TwipsSize = (int)(HugeFont / FactorStepDown / FactorStepDown / FactorStepDown); 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "x-small") == 0) {
							if (!ExtractedTypeFace) {
								// With medium at 240, x-small is 153.6, truncated to 153.
								pStyle.TwipsSize = (int)(HugeFont / FactorStepDown / FactorStepDown); 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "small") == 0) {
							if (!ExtractedTypeFace) {
								// With medium at 240, small is 192.
								pStyle.TwipsSize = (int)(HugeFont / FactorStepDown); 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "medium") == 0) {
							if (!ExtractedTypeFace) {
								pStyle.TwipsSize = HugeFont; 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "large") == 0) {
							if (!ExtractedTypeFace) {
								// With medium at 240, large is 300, x-large 375 and xx-large
								// 468.75, truncated to 468.
								pStyle.TwipsSize = (int)(HugeFont * FactorStepDown);  
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "x-large") == 0) {
							if (!ExtractedTypeFace) {
								pStyle.TwipsSize = (int)(HugeFont * FactorStepDown * FactorStepDown); 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else if (strcmpi(PropWord, "xx-large") == 0) {
							if (!ExtractedTypeFace) {
								pStyle.TwipsSize = (int)(HugeFont * FactorStepDown * FactorStepDown * FactorStepDown); 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
								ExtractedSize = true; 
							} else GotDecrease = true; 
						} else { // first go for the old Type stuff 
							bool FacePreceded;

							FacePreceded = false;
							// the HTML 3.2 way 
							bool IsAllNumeric = true; int LenBuff; 
							LenBuff = PropWord.Length; 
							// Only checks digits, so "700" counts as a number but "7.5" does not.
							for (i = 0; i < LenBuff; i++) if (PropWord[i] < '0' || PropWord[i] > '9') IsAllNumeric = false; 
							// A numeric weight marks style and variant as taken. Only values above
							// FW_REGULAR set bold and skip to the next word. A lower number falls
							// through to the size checks below.
							if (IsAllNumeric && !ExtractedWeight) {
								int Fw; Fw = ToInt(PropWord); 
								if (!ExtractedStyle && !ExtractedVariant) 
									ExtractedStyle = ExtractedVariant = true; 
								if (Fw > FW_REGULAR) {
									pStyle.FontStyles |= hc.fsBOLD; 
									pStyle.PropUsed |= hc.CTS_BOLD; 
									ExtractedWeight = true; 
									continue;  // done with this bit 
								}
							}
							
							// A word that starts with a digit or a dot is treated as a size, and
							// any "/line-height" part is cut off. For example, "12pt/14pt" becomes
							// "12pt".
							if (PropWord.Length > 0 && PropWord[0] == '.' || PropWord[0] >= '0' && PropWord[0] <= '9') FacePreceded = true; 
							if (FacePreceded) {
								for (i = 0; i < LenBuff; i++) if (PropWord[i] == '/') break; 
								if (i < LenBuff) {
									PropWord = PropWord.Substring(0, i);
									LenBuff = PropWord.Length;
								}
							}

							// Points become twips at 20 per point. For example, "12pt" gives 240.
							if (LenBuff - 2 >= 0 && OurCmp(PropWord.Substring(LenBuff - 2), "pt")) { // it's in points units
								if (!ExtractedTypeFace) {
									PropWord = PropWord.Substring(0, LenBuff - 2);
									pStyle.TwipsSize = ToInt(PropWord) * 20; 
									pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
									ExtractedSize = true; 
								} else GotDecrease = true; 
							} else if (LenBuff - 2 >= 0 && OurCmp(PropWord.Substring(LenBuff - 2), "em")) { // it's in em units
								if (!ExtractedTypeFace) {
									PropWord = PropWord.Substring(0, LenBuff - 2);
									// Em sizes are taken against 240 twips. For example, "1.5em"
									// gives 360, and EmUsed records that the value came from em
									// units.
									pStyle.TwipsSize = (int)(240.0 * ToDouble(PropWord));
									pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
									pStyle.EmUsed |= hc.CTS_TWIPSIZE; 
									ExtractedSize = true; 
								} else GotDecrease = true; 
							} else if (LenBuff - 2 >= 0 && OurCmp(PropWord.Substring(LenBuff - 2), "px")) { // it's in pixel units
								if (!ExtractedTypeFace) {
									int px; 
									PropWord = PropWord.Substring(0, LenBuff - 2);
									px = ToInt(PropWord);
									pStyle.TwipsSize = ScrToTwipsY(px); 
									pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
									ExtractedSize = true; 
								} else GotDecrease = true; 
							} else if (LenBuff - 1 >= 0 && OurCmp(PropWord.Substring(LenBuff - 1), "%")) { // it's in percent
								if (!ExtractedTypeFace) {
									PropWord = PropWord.Substring(0, LenBuff - 1);
									pStyle.TwipsSize = -ToInt(PropWord); 
									pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
									ExtractedSize = true; 
								} else GotDecrease = true; 
							} else if (ExtractedSize && !ExtractedTypeFace) { // if we have a size it has to be the face
								LenBuff = PropWord.Length; 
								for (i = 0; i < LenBuff; i++) if (PropWord[i] == ',') break; // pull at the comma
								if (i > 31) i = 31; 
								PropWord = PropWord.Substring(0, i);
								pStyle.TypeFace = PropWord; 
								pStyle.PropUsed |= hc.CTS_TYPEFACE; 
								ExtractedTypeFace = true; 
							}
						} // else do nothing
					}
				}
				// The shorthand is kept only if it ended with both a size and a face and nothing
				// out of order. Otherwise the style flags, PropUsed and face revert. TwipsSize
				// keeps any value written, but its CTS_TWIPSIZE bit goes with the restored
				// PropUsed.
				if (GotDecrease || !ExtractedSize || !ExtractedTypeFace) { 
					// if we were screwing around with the features restore them
					pStyle.FontStyles = FontStyles; 
					pStyle.PropUsed = PropUsed; 
					pStyle.TypeFace = NormalTypeFace; 
				} else {
					// After a complete shorthand, weight and style that were not named are
					// explicitly cleared and flagged. Small-caps is not cleared this way.
					if (!ExtractedWeight) { 	// if bolding hasn't been set yet it needs to be turned off to negate inheritance;
						hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsBOLD); 
						pStyle.PropUsed |= hc.CTS_BOLD; 
					}
					if (!ExtractedStyle) {
						hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsITALIC); 
						pStyle.PropUsed |= hc.CTS_ITALIC; 
					}
				}
			}
			// Keeps only the first family, up to the first comma, capped at 33 characters. For
			// example, "Verdana, sans-serif" becomes "Verdana".
			if (ExtractSpanStyleAttrib(pProp, "font-family", out e.TempString)) {
				int TrialLen = e.TempString.Length;
				for (i = 0; i < TrialLen && e.TempString[i] != ','; i++) ; // pull at the comma
				if (i > 33) i = 33;
				e.TempString = e.TempString.Substring(0, i);

				if (e.TempString.IndexOf(",") < 0)
					;
				else {
					if (e.TempString.IndexOf("arial") >= 0 || e.TempString.IndexOf("helvetica") >= 0) e.TempString = "arial"; 
					else if (e.TempString.IndexOf("sans-serif") >= 0) e.TempString = "arial"; 
					else if (e.TempString.IndexOf("serif") >= 0) e.TempString = "Times New Roman"; 
				}
				
				pStyle.TypeFace = e.TempString; 
				pStyle.PropUsed |= hc.CTS_TYPEFACE;
			}
			// Any value other than italic or oblique, including "normal" or an unknown word,
			// explicitly clears italic.
			if (ExtractSpanStyleAttrib(pProp, "font-style", out e.TempString)) {
				if (OurCmp(e.TempString, "italic") || OurCmp(e.TempString, "oblique")) {
					pStyle.FontStyles |= hc.fsITALIC; 
					pStyle.PropUsed |= hc.CTS_ITALIC; 
				} else {
					hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsITALIC); 
					pStyle.PropUsed |= hc.CTS_ITALIC; 
				}
			}
			// Bold, bolder, 600, 700 and 800 set bold, and normal clears it. Any other value, such
			// as "900" or "lighter", leaves the flags untouched.
			if (ExtractSpanStyleAttrib(pProp, "font-weight", out e.TempString)) {
				if (OurCmp(e.TempString, "bold") || OurCmp(e.TempString, "bolder") 
					|| OurCmp(e.TempString, "600") || OurCmp(e.TempString, "700") 
					|| OurCmp(e.TempString, "800")) {
						pStyle.FontStyles |= hc.fsBOLD; 
						pStyle.PropUsed |= hc.CTS_BOLD;
				} else if (OurCmp(e.TempString, "normal")) {
					hc.ResetUintFlag(ref pStyle.FontStyles, hc.fsBOLD); 
					pStyle.PropUsed |= hc.CTS_BOLD;
				}
			}
			// Uses the same 1.25 ladder around medium as the shorthand does, without any ordering
			// rules.
			if (ExtractSpanStyleAttrib(pProp, "font-size", out e.TempString)) {
				double fStepDown;
				HugeFont = (hc.FontSize[3] - 1) * 20; // normal size
				fStepDown = 1.25;
				if (OurCmp(e.TempString, "xx-small")) {
					pStyle.TwipsSize = (int)(HugeFont / fStepDown / fStepDown / fStepDown); 
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else if (OurCmp(e.TempString, "x-small")) {
					pStyle.TwipsSize = (int)(HugeFont / fStepDown / fStepDown); 
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else if (OurCmp(e.TempString, "small")) {
					pStyle.TwipsSize = (int)(HugeFont / fStepDown); 
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else if (OurCmp(e.TempString, "medium")) {
					pStyle.TwipsSize = HugeFont; 
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else if (OurCmp(e.TempString, "large")) {
					pStyle.TwipsSize = (int)(HugeFont * fStepDown);
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else if (OurCmp(e.TempString, "x-large")) {
					pStyle.TwipsSize = (int)(HugeFont * fStepDown * fStepDown);
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else if (OurCmp(e.TempString, "xx-large")) {
					pStyle.TwipsSize = (int)(HugeFont * fStepDown * fStepDown * fStepDown); 
					pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
				} else {
					// Unit suffixes are checked in the order pt, em, px, then %, each with the
					// same conversion as in the shorthand.
					i = e.TempString.Length;
					if (i - 2 >= 0 && OurCmp(e.TempString.Substring(i - 2), "pt")) {
						e.TempString = e.TempString.Substring(0, i - 2);
						pStyle.TwipsSize = ToInt(e.TempString) * 20;
						pStyle.PropUsed |= hc.CTS_TWIPSIZE;
					} else if (i - 2 >= 0 && OurCmp(e.TempString.Substring(i - 2), "em")) {
						e.TempString = e.TempString.Substring(0, i - 2);
						pStyle.TwipsSize = (int)(240.0 * ToDouble(e.TempString)); 
						pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
						pStyle.EmUsed |= hc.CTS_TWIPSIZE;
					} else if (i - 2 >= 0 && OurCmp(e.TempString.Substring(i - 2), "px")) {
						e.TempString = e.TempString.Substring(0, i - 2);
						int px; 
						px = ToInt(e.TempString);
						pStyle.TwipsSize = ScrToTwipsY(px); 
						pStyle.PropUsed |= hc.CTS_TWIPSIZE;
					} else if (i - 1 >= 0 && OurCmp(e.TempString.Substring(i - 1), "%")) {
						e.TempString = e.TempString.Substring(0, i - 1);
						pStyle.TwipsSize = -ToInt(e.TempString); 
						pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
					} else {
							// A bare number is taken as points. For example, "12" gives 240 twips.
							// Results of zero or below set nothing.
							int px; px = ToInt(e.TempString); // primitive
							if (px > 0) {
								pStyle.TwipsSize = ToInt(e.TempString) * 20; 
								pStyle.PropUsed |= hc.CTS_TWIPSIZE; 
							}
					}
				}
			}
			// Letter spacing goes into expand, in twips.
			if (ExtractSpanStyleAttrib(pProp, "letter-spacing", out e.TempString)) {
				e.TempString = e.TempString.Trim(); 
				i = e.TempString.Length;
				if (i - 2 >= 0 && OurCmp(e.TempString.Substring(i - 2), "pt")) {
					e.TempString = e.TempString.Substring(0, i - 2);
					pStyle.expand = ToInt(e.TempString) * 20; 
					pStyle.PropUsed |= hc.CTS_EXPAND; 
				} else if (i - 2 >= 0 && OurCmp(e.TempString.Substring(i - 2), "px")) {
					e.TempString = e.TempString.Substring(0, i - 2);
					int px; 
					px = ToInt(e.TempString); 
					pStyle.expand = ScrToTwipsY(px); 
					pStyle.PropUsed |= hc.CTS_EXPAND; 
				} else if (i - 2 >= 0 && OurCmp(e.TempString.Substring(i - 2), "em")) {
					e.TempString = e.TempString.Substring(0, i - 2);
					double em; int Sz; 
					em = ToDouble(e.TempString);
					// Em spacing scales this style's own size when one is set, using Math.Abs so a
					// stored negative percentage counts as positive. Otherwise it uses the first
					// font's point size times 20. For example, 0.1em with a 240-twip size gives
					// 24.
					if (True(pStyle.PropUsed & hc.CTS_TWIPSIZE)) Sz = Math.Abs(pStyle.TwipsSize); 
					else Sz = (int)(e.HtsFont[0].PointSize * 20);
					pStyle.expand = (int)(Sz * em); 
					pStyle.PropUsed |= hc.CTS_EXPAND; 
				} else {
						int px; px = ToInt(e.TempString); // primitive
						if (px > 0) {
							pStyle.expand = ToInt(e.TempString) * 20; 
							pStyle.PropUsed |= hc.CTS_EXPAND; 
						}
				}
			}
			// Only small-caps is acted on. "normal" does not clear an inherited small-caps.
			if (ExtractSpanStyleAttrib(pProp, "font-variant", out e.TempString)) {
				if (OurCmp(e.TempString, "small-caps")) {
					pStyle.FontStyles |= hc.fsSMCAPS; 
					pStyle.PropUsed |= hc.CTS_SMCAPS; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "text-decoration", out e.TempString)) {
				// Uses prefix matches, so "underline line-through" sets only underline, and
				// "line-through" is caught only when it comes first.
				if (e.TempString.StartsWith("underline")) {
					// risky if we catch overline
					pStyle.FontStyles |= hc.fsUNDERLINE; 
					pStyle.PropUsed |= hc.CTS_UNDERLINE; 
				}
				if (e.TempString.StartsWith("line-through")) {
					pStyle.FontStyles |= hc.fsSTRIKE; 
					pStyle.PropUsed |= hc.CTS_STRIKEOUT; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "visibility", out e.TempString)) {
				// note this is cheating
				if (OurCmp(e.TempString, "hidden")) {
					// Hidden text is carried as a font style bit, so it travels with the character
					// formatting.
					pStyle.FontStyles |= hc.fsHIDDEN; // cheating again -- it's really a special style 
					pStyle.PropUsed |= hc.CTS_HIDDEN; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "display", out e.TempString)) {
				// The display bit is set for every value, including ones not recognised below.
				// Table, table-row and table-cell map to 1, 2 and 3, and "none" hides the text.
				pStyle.Prop2Used |= hc.CTS2_DISPLAY;
				if (OurCmp(e.TempString, "table"))
					pStyle.display = 1; 
				else if (OurCmp(e.TempString, "table-row")) pStyle.display = 2; 
				else if (OurCmp(e.TempString, "table-cell")) pStyle.display = 3; 
				else if (OurCmp(e.TempString, "none")) {
					// note this is cheating
					pStyle.FontStyles |= hc.fsHIDDEN; // cheating again; really a special case 
					pStyle.PropUsed |= hc.CTS_HIDDEN; 
				}
				// Any table display value tells the document that it has alternate table markup to
				// handle.
				if (pStyle.display == 1 || pStyle.display == 2 || pStyle.display == 3)
					html.HasAltTags = true;
			}
			if (ExtractSpanStyleAttrib(pProp, "position", out e.TempString)) {
				pStyle.Prop2Used |= hc.CTS2_POSITION;
				// 1 means absolute, 2 means relative, and any other value resets to 0 while still
				// setting the position bit.
				if (OurCmp(e.TempString, "absolute")) pStyle.position = 1; 
				else if (OurCmp(e.TempString, "relative")) pStyle.position = 2; 
				else pStyle.position = 0; 
			}
			if (ExtractSpanStyleAttrib(pProp, "float", out e.TempString)) {
				pStyle.Prop2Used |= hc.CTS2_FLOAT;
				// 1 means left, 2 means right, and anything else means 0, with the float bit
				// always set.
				if (OurCmp(e.TempString, "left")) pStyle.FloatType = 1; 
				else if (OurCmp(e.TempString, "right")) pStyle.FloatType = 2; 
				else pStyle.FloatType = 0; 
			}
			if (ExtractSpanStyleAttrib(pProp, "direction", out e.TempString)) {
				// 2 means rtl and 1 means ltr. No usage bit is set, and other values leave flow
				// unchanged.
				if (OurCmp(e.TempString, "rtl")) pStyle.flow = 2; 
				else if (OurCmp(e.TempString, "ltr")) pStyle.flow = 1; 
			}

			// Margin parts are read in top, right, bottom, left order. Nothing is set unless the
			// first part is non-empty.
			if (ExtractSpanStyleAttrib(pProp, "margin", out e.TempString)) {
				string Left, Right, Top, Bottom; string[] pOtherParts;
				Left = ""; Right = ""; Top = ""; Bottom = "";
				
				pOtherParts = e.TempString.Split(' '); PropCount = pOtherParts.Length;
				if (PropCount > 0) Top = pOtherParts[0];
				if (PropCount > 1) Right = pOtherParts[1];
				if (PropCount > 2) Bottom = pOtherParts[2];
				if (PropCount > 3) Left = pOtherParts[3];

				if (Top.Length > 0) {
					int Val;
					Val = SizeToTwips(Top, true, true, ref HasPercent); 
					if (HasPercent) { 
						Val = html.WinWidth * (-Val) / 100; 
						Val = ScrToTwipsX(Val);
					}
					// A computed zero is stored as 1 twip, so an explicit zero margin never ends
					// up as 0 in the shorthand.
					if (Val == 0) Val = 1;
					pStyle.SpaceBefore = Val; 
					pStyle.PropUsed |= hc.CTS_SPACEBEFORE;

					// A single value is copied to all four sides. With two or three values, the
					// missing sides stay empty and are skipped. For example, "5pt 10pt" sets only
					// top and right.
					if (Right.Length == 0 && Bottom.Length == 0 && Left.Length == 0) Right = Bottom = Left = Top; 

					if (Bottom.Length > 0) {
						Val = SizeToTwips(Bottom, true, true, ref HasPercent); 
						if (HasPercent) { 
							Val = html.WinWidth * (-Val) / 100; 
							Val = ScrToTwipsX(Val);
						}
						if (Val == 0) Val = 1;
						pStyle.SpaceAfter = Val; 
						pStyle.PropUsed |= hc.CTS_SPACEAFTER;
					}
					if (Left.Length > 0) {
						Val = SizeToTwips(Left, true, true, ref HasPercent); 
						if (HasPercent) { 
							Val = html.WinWidth * (-Val) / 100; 
							Val = ScrToTwipsX(Val);
						}
						if (Val == 0) Val = 1;
						// The left margin is written both as the paragraph left indent and as
						// MarginLeft.
						pStyle.LeftIndent = Val; 
						pStyle.PropUsed |= hc.CTS_INDENT; 
						pStyle.MarginLeft = Val; 
						pStyle.Prop2Used |= hc.CTS2_MARGINLEFT;
					}
					if (Right.Length > 0) {
						Val = SizeToTwips(Right, true, true, ref HasPercent); 
						if (HasPercent) { 
							Val = html.WinWidth * (-Val) / 100; 
							Val = ScrToTwipsX(Val);
						}
						if (Val == 0) Val = 1;
						pStyle.RightIndent = Val; 
						pStyle.PropUsed |= hc.CTS_RINDENT; 
					}
				}
			}

			// added for IE6
			if (ExtractSpanStyleAttrib(pProp, "min-height", out e.TempString)) {
				bool WasEmUsed; int Val; 
				// SizeToTwips2 also reports whether em units were used, which is recorded in
				// Em2Used for later rescaling.
				Val = SizeToTwips2(e.TempString, true, true, ref HasPercent, true, out WasEmUsed); 
				if (HasPercent) { 
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				pStyle.MinHeight = Val; 
				pStyle.Prop2Used |= hc.CTS2_MINHT;
				if (WasEmUsed) pStyle.Em2Used |= hc.CTS2_MINHT; 
			}

			// Overrides the shorthand's left side and sets both LeftIndent and MarginLeft. An em
			// value is flagged in both usage sets.
			if (ExtractSpanStyleAttrib(pProp, "margin-left", out e.TempString)) { 
				bool WasEmUsed; int Val; 
				Val = SizeToTwips2(e.TempString, true, true, ref HasPercent, true, out WasEmUsed);
				if (HasPercent) { 
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				pStyle.LeftIndent = Val; 
				pStyle.PropUsed |= hc.CTS_INDENT; 
				if (WasEmUsed) pStyle.EmUsed |= hc.CTS_INDENT;
				pStyle.MarginLeft = Val; 
				pStyle.Prop2Used |= hc.CTS2_MARGINLEFT; 
				if (WasEmUsed) pStyle.Em2Used |= hc.CTS2_MARGINLEFT;
			}
			if (ExtractSpanStyleAttrib(pProp, "padding-left", out e.TempString)) { 
				bool WasEmUsed; int Val; 
				Val = SizeToTwips2(e.TempString, true, true, ref HasPercent, true, out WasEmUsed);
				if (HasPercent) { 
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				// Padding adds onto a left indent already set, so margin-left then padding-left
				// combine. For example, 200 and 100 twips give a LeftIndent of 300.
				if (True(pStyle.PropUsed & hc.CTS_INDENT)) pStyle.LeftIndent += Val; 
				else pStyle.LeftIndent = Val; 
				pStyle.PropUsed |= hc.CTS_INDENT; 
				if (WasEmUsed) pStyle.EmUsed |= hc.CTS_INDENT; 
				// PaddingLeft is written here and written again by the later padding-left block,
				// which stores the plain SizeToTwips result.
				pStyle.PaddingLeft = Val; 
				pStyle.Prop2Used |= hc.CTS2_PADDINGLEFT; 
				if (WasEmUsed) pStyle.Em2Used |= hc.CTS2_PADDINGLEFT;
			}
			// The single-side margins replace the shorthand values. Unlike the shorthand, a
			// computed zero stays 0 here.
			if (ExtractSpanStyleAttrib(pProp, "margin-right", out e.TempString)) { 
				int Val;
				Val = SizeToTwips(e.TempString, true, true, ref HasPercent);
				if (HasPercent) { 
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				pStyle.RightIndent = Val; 
				pStyle.PropUsed |= hc.CTS_RINDENT;
			}
			if (ExtractSpanStyleAttrib(pProp, "margin-top", out e.TempString)) { 
				int Val;
				Val = SizeToTwips(e.TempString, true, true, ref HasPercent); 
				if (HasPercent) {
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				pStyle.SpaceBefore = Val; 
				pStyle.PropUsed |= hc.CTS_SPACEBEFORE;
			}
			if (ExtractSpanStyleAttrib(pProp, "margin-bottom", out e.TempString)) { 
				int Val;
				Val = SizeToTwips(e.TempString, true, true, ref HasPercent); 
				if (HasPercent) {
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				pStyle.SpaceAfter = Val; 
				pStyle.PropUsed |= hc.CTS_SPACEAFTER;
			}
			if (ExtractSpanStyleAttrib(pProp, "color", out e.TempString)) {
				// Each colour block overwrites any colour already set.
				pStyle.color = ExtractColor(e.TempString); 
				pStyle.PropUsed |= hc.CTS_COLOR;
			}
			if (ExtractSpanStyleAttrib(pProp, "background", out e.TempString)) {
				// Skipped when the value mentions "transparent" anywhere or is exactly "none".
				// ExtractColor2 reports whether any colour was found in the mixed background
				// value.
				if (e.TempString.IndexOf("transparent") < 0	// this is rather an iffy check
					&& strcmpi(e.TempString, "none") != 0) {	// this might not be a true check
					bool GotColor; Color tColor; tColor = ExtractColor2(e.TempString, out GotColor);
					if (GotColor) {
						pStyle.BkColor = tColor; 
						// White is stored as CLR_WHITE_FORCE rather than CLR_WHITE, here and in
						// background-color below.
						if (IsSameColor(pStyle.BkColor, tc.CLR_WHITE)) pStyle.BkColor = tc.CLR_WHITE_FORCE; 
						pStyle.PropUsed |= hc.CTS_BKCOLOR;
					}
				}
			}
			// Runs after "background", so an explicit background-color wins.
			if (ExtractSpanStyleAttrib(pProp, "background-color", out e.TempString)) {
				if (strcmpi(e.TempString, "transparent") != 0) {
					pStyle.BkColor = ExtractColor(e.TempString);
					if (IsSameColor(pStyle.BkColor, tc.CLR_WHITE)) pStyle.BkColor = tc.CLR_WHITE_FORCE;
					pStyle.PropUsed |= hc.CTS_BKCOLOR; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "vertical-align", out e.TempString)) {
				// Valign is reset first, so unknown words leave VALIGN_NONE without the CTS_VALIGN
				// bit.
				pStyle.valign = hc.VALIGN_NONE;
				if (OurCmp(e.TempString, "baseline")) {
					pStyle.valign = hc.VALIGN_BASE; 
					pStyle.PropUsed |= hc.CTS_VALIGN; 
				}
				else if (OurCmp(e.TempString, "top")) { 
					pStyle.valign = hc.VALIGN_TOP; 
					pStyle.PropUsed |= hc.CTS_VALIGN; 
				}
				else if (OurCmp(e.TempString, "bottom")) { 
					pStyle.valign = hc.VALIGN_BOTTOM; 
					pStyle.PropUsed |= hc.CTS_VALIGN; 
				}
				else if (OurCmp(e.TempString, "middle")) { 
					pStyle.valign = hc.VALIGN_MIDDLE; 
					pStyle.PropUsed |= hc.CTS_VALIGN; 
				}
				else if (OurCmp(e.TempString, "super")) { 
					// Super and sub change FontStyles instead of valign, and leave valign at
					// VALIGN_NONE.
					pStyle.FontStyles |= hc.fsSUPER; 
					pStyle.PropUsed |= 8192; 
				}
				else if (OurCmp(e.TempString, "sub")) { 
					pStyle.FontStyles |= hc.fsSUB;
					pStyle.PropUsed |= 16384; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "text-transform", out e.TempString)) {
				// Capitalize is treated the same as uppercase, as all caps.
				if (OurCmp(e.TempString, "capitalize") || OurCmp(e.TempString, "uppercase")) {
					pStyle.FontStyles |= hc.fsALLCAPS; 
					pStyle.PropUsed |= hc.CTS_ALLCAPS; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "text-align", out e.TempString)) {
				e.TempString = e.TempString.Trim();
				// Alignment is ORed into ParaFlags, and any unrecognised value counts as left.
				if (OurCmp(e.TempString, "right")) pStyle.ParaFlags |= hc.PARA_RIGHT;
				else if (OurCmp(e.TempString,"center")) pStyle.ParaFlags |= hc.PARA_CENTER; 
				else if (OurCmp(e.TempString, "justify")) pStyle.ParaFlags |= hc.PARA_FULL; 
				else pStyle.ParaFlags |= hc.PARA_LEFT;
				pStyle.PropUsed |= hc.CTS_PARAFLAGS;
			}
			if (ExtractSpanStyleAttrib(pProp, "text-indent", out e.TempString)) {
				int Val;
				Val = SizeToTwips(e.TempString, true, true, ref HasPercent);
				if (HasPercent) { 
					Val = html.WinWidth * (-Val) / 100; 
					Val = ScrToTwipsX(Val);
				}
				// The indent is written to both InitIndent and TextIndent with their two usage
				// bits.
				pStyle.InitIndent = Val;
				pStyle.PropUsed |= hc.CTS_IINDENT; 
				pStyle.TextIndent = Val;
				pStyle.Prop2Used |= hc.CTS2_TEXTINDENT;
			}
			if (ExtractSpanStyleAttrib(pProp, "width", out e.TempString)) {
				// Width and height store the raw SizeToTwips result, without the WinWidth
				// percentage conversion used elsewhere.
				pStyle.width = SizeToTwips(e.TempString, true, true, ref Width);
				pStyle.PropUsed |= hc.CTS_WIDTH;
			}
			if (ExtractSpanStyleAttrib(pProp, "height", out e.TempString)) {
				pStyle.height = SizeToTwips(e.TempString, true, true, ref Width);
				pStyle.PropUsed |= hc.CTS_HEIGHT;
			}
			if (ExtractSpanStyleAttrib(pProp, "padding", out e.TempString)) {
				string[] pTopic; 
				// Padding parts go to the sides in CSS order. One value sets all four sides. A
				// second value resets left and right, a third sets bottom and a fourth sets left.
				// For example, "1pt 2pt" gives top and bottom 1pt, left and right 2pt. Parts after
				// the fourth are converted but not stored.
				pTopic = e.TempString.Split(' '); PropCount = pTopic.Length;
				if (pTopic.Length > 0) {
					for (i = 0; i < PropCount; i++) {
						int PaddingToUse;
						PaddingToUse = SizeToTwips(pTopic[i], true, true, ref HasPercent);
						if (HasPercent) { 
							PaddingToUse = html.WinWidth * (-PaddingToUse) / 100; 
							PaddingToUse = ScrToTwipsX(PaddingToUse);
						} // inherit from left if there
						if (i == 0) { pStyle.PaddingLeft = pStyle.PaddingRight = pStyle.PaddingTop = pStyle.PaddingBot = PaddingToUse; 
							pStyle.Prop2Used |= hc.CTS2_PADDINGLEFT | hc.CTS2_PADDINGRIGHT | hc.CTS2_PADDINGTOP | hc.CTS2_PADDINGBOT; 
						} else if (i == 1) { 	// inherit from top if there
							pStyle.PaddingRight = pStyle.PaddingLeft = PaddingToUse; 
							pStyle.Prop2Used |= hc.CTS2_PADDINGRIGHT | hc.CTS2_PADDINGLEFT; 
						} else if (i == 2) { 	// inherit diagonal
							pStyle.PaddingBot = PaddingToUse; 
							pStyle.Prop2Used |= hc.CTS2_PADDINGBOT;
						} else if (i == 3) { 	// inherit to left
							pStyle.PaddingLeft = PaddingToUse; 
							pStyle.Prop2Used |= hc.CTS2_PADDINGLEFT; 
						}
					}
				}
			}
			// The single-side paddings run after the shorthand and override the matching side.
			if (ExtractSpanStyleAttrib(pProp, "padding-left", out e.TempString)) {
				pStyle.PaddingLeft = SizeToTwips(e.TempString, true, true, ref Width); pStyle.Prop2Used |= hc.CTS2_PADDINGLEFT;
			}
			if (ExtractSpanStyleAttrib(pProp, "padding-right", out e.TempString)) {
				pStyle.PaddingRight = SizeToTwips(e.TempString, true, true, ref Width); pStyle.Prop2Used |= hc.CTS2_PADDINGRIGHT;
			}
			if (ExtractSpanStyleAttrib(pProp, "padding-top", out e.TempString)) {
				pStyle.PaddingTop = SizeToTwips(e.TempString, true, true, ref Width); pStyle.Prop2Used |= hc.CTS2_PADDINGTOP;
			}
			if (ExtractSpanStyleAttrib(pProp, "padding-bottom", out e.TempString)) {
				pStyle.PaddingBot = SizeToTwips(e.TempString, true, true, ref Width); pStyle.Prop2Used |= hc.CTS2_PADDINGBOT;
			}
			if (ExtractSpanStyleAttrib(pProp, "border-width", out e.TempString)) {
				// Border width is stored without percentage conversion.
				pStyle.BorderWidth = SizeToTwips(e.TempString, true, true, ref Width); 
				pStyle.PropUsed |= hc.CTS_BORDERWIDTH;
			}
			if (ExtractSpanStyleAttrib(pProp, "border-color", out e.TempString)) {
				// A transparent border colour is ignored, keeping any earlier colour.
				if (strcmpi(e.TempString, "transparent") != 0) { 
					pStyle.BorderColor = ExtractColor(e.TempString); 
					pStyle.PropUsed |= hc.CTS_BORDERCOLOR;
				}
			}

			// added for Word
			if (ExtractSpanStyleAttrib(pProp, "border-collapse", out e.TempString)) {
				// Any value other than "collapse" explicitly sets BorderCollapse to false.
				if (strcmpi(e.TempString, "collapse") == 0) {
					pStyle.BorderCollapse = true; 
					pStyle.Prop2Used |= hc.CTS2_BRDRCOLL;
				} else {
					pStyle.BorderCollapse = false; 
					pStyle.Prop2Used |= hc.CTS2_BRDRCOLL;
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "border", out e.TempString)) {
				string buffer; bool HasBorderWidth, HasBorderColor; int BrdrWidth; Color BrdrColor;
				buffer = e.TempString; 
				// GetStyBorder splits the shorthand into a width and a colour, each with a found
				// flag.
				GetStyBorder(html, buffer, out HasBorderWidth, out BrdrWidth, out HasBorderColor, out BrdrColor);
				// A missing or non-positive width sets the zero-border bit instead of BorderWidth.
				if (HasBorderWidth && BrdrWidth > 0) { 
					pStyle.BorderWidth = BrdrWidth; 
					pStyle.PropUsed |= hc.CTS_BORDERWIDTH;
				} else pStyle.Prop2Used |= hc.CTS2_ZBRDR;
				if (HasBorderColor) { 
					pStyle.BorderColor = BrdrColor; 
					pStyle.PropUsed |= hc.CTS_BORDERCOLOR; 
				}
				// Only the exact value "none" forces the width to 0. Text around it, such as "none
				// red", does not.
				if (strcmpi(e.TempString, "none") == 0) { 
					pStyle.BorderWidth = 0; 
					pStyle.Prop2Used |= hc.CTS2_ZBRDR; 
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "border-top", out e.TempString)) {
				string buffer; bool HasBorderWidth, HasBorderColor; int BrdrWidth; Color BrdrColor;
				buffer = e.TempString; GetStyBorder(html, buffer, out HasBorderWidth, out BrdrWidth, out HasBorderColor, out BrdrColor);
				// For single sides, "none" anywhere in the value zeroes that side.
				if (buffer.IndexOf("none") >= 0) { 
					pStyle.BrdrTopWidth = 0; 
					pStyle.Prop2Used |= hc.CTS2_BRDRTOP;
				} else if (HasBorderWidth) { 
					pStyle.BrdrTopWidth = BrdrWidth; 
					pStyle.Prop2Used |= hc.CTS2_BRDRTOP;
				}
				if (HasBorderColor) { 
					pStyle.BrdrTopColor = BrdrColor; 
					pStyle.Prop2Used |= hc.CTS2_BRDRTOPCLR;
				}
				// Dotted comes after the none and width checks, so it overrides them with width 1
				// and a lightened colour, starting from black when no colour was given.
				if (buffer.IndexOf("dotted") >= 0) { 
					// dotted is drawn as a thin light line
					pStyle.BrdrTopWidth = 1; 
					if (HasBorderColor) pStyle.BrdrTopColor = LightenColor(pStyle.BrdrTopColor, 90);
					else pStyle.BrdrTopColor = LightenColor(Color.Black, 90);
					pStyle.Prop2Used |= hc.CTS2_BRDRTOPCLR;
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "border-bottom", out e.TempString)) {
				string buffer; bool HasBorderWidth, HasBorderColor; int BrdrWidth; Color BrdrColor;
				buffer = e.TempString; GetStyBorder(html, buffer, out HasBorderWidth, out BrdrWidth, out HasBorderColor, out BrdrColor);
				// Same rules as border-top, applied to the bottom side.
				if (buffer.IndexOf("none") >= 0) { 
					pStyle.BrdrBotWidth = 0; 
					pStyle.Prop2Used |= hc.CTS2_BRDRBOT;
				} else if (HasBorderWidth) { 
					pStyle.BrdrBotWidth = BrdrWidth; 
					pStyle.Prop2Used |= hc.CTS2_BRDRBOT;
				}
				if (HasBorderColor) { 
					pStyle.BrdrBotColor = BrdrColor; 
					pStyle.Prop2Used |= hc.CTS2_BRDRBOTCLR;
				}
				if (buffer.IndexOf("dotted") >= 0) { 
					// dotted is drawn as a thin light line
					pStyle.BrdrBotWidth = 1; 
					if (HasBorderColor) pStyle.BrdrBotColor = LightenColor(pStyle.BrdrBotColor, 90);
					else pStyle.BrdrBotColor = LightenColor(Color.Black, 90);
					pStyle.Prop2Used |= hc.CTS2_BRDRBOTCLR;
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "border-left", out e.TempString)) {
				string buffer; bool HasBorderWidth, HasBorderColor; int BrdrWidth; Color BrdrColor;
				buffer = e.TempString; GetStyBorder(html, buffer, out HasBorderWidth, out BrdrWidth, out HasBorderColor, out BrdrColor);
				// Same rules as border-top, applied to the left side.
				if (buffer.IndexOf("none") >= 0) { 
					pStyle.BrdrLeftWidth = 0; 
					pStyle.Prop2Used |= hc.CTS2_BRDRLEFT;
				} else if (HasBorderWidth) { 
					pStyle.BrdrLeftWidth = BrdrWidth; 
					pStyle.Prop2Used |= hc.CTS2_BRDRLEFT;
				}
				if (HasBorderColor) { 
					pStyle.BrdrLeftColor = BrdrColor; 
					pStyle.Prop2Used |= hc.CTS2_BRDRLEFTCLR;
				}
				if (buffer.IndexOf("dotted") >= 0) { 
					// dotted is drawn as a thin light line
					pStyle.BrdrLeftWidth = 1; 
					if (HasBorderColor) pStyle.BrdrLeftColor = LightenColor(pStyle.BrdrLeftColor, 90);
					else pStyle.BrdrLeftColor = LightenColor(Color.Black, 90);
					pStyle.Prop2Used |= hc.CTS2_BRDRLEFTCLR;
				}
			}
			if (ExtractSpanStyleAttrib(pProp, "border-right", out e.TempString)) {
				string buffer; bool HasBorderWidth, HasBorderColor; int BrdrWidth; Color BrdrColor;
				buffer = e.TempString; GetStyBorder(html, buffer, out HasBorderWidth, out BrdrWidth, out HasBorderColor, out BrdrColor);
				// Same rules as border-top, applied to the right side.
				if (buffer.IndexOf("none") >= 0) { 
					pStyle.BrdrRightWidth = 0; 
					pStyle.Prop2Used |= hc.CTS2_BRDRRIGHT;
				} else if (HasBorderWidth) { 
					pStyle.BrdrRightWidth = BrdrWidth; 
					pStyle.Prop2Used |= hc.CTS2_BRDRRIGHT;
				}
				if (HasBorderColor) { 
					pStyle.BrdrRightColor = BrdrColor; 
					pStyle.Prop2Used |= hc.CTS2_BRDRRIGHTCLR;
				}
				if (buffer.IndexOf("dotted") >= 0) { 
					// dotted is drawn as a thin light line
					pStyle.BrdrRightWidth = 1; 
					if (HasBorderColor) pStyle.BrdrRightColor = LightenColor(pStyle.BrdrRightColor, 90);
					else pStyle.BrdrRightColor = LightenColor(Color.Black, 90);
					pStyle.Prop2Used |= hc.CTS2_BRDRRIGHTCLR;
				}
			}

			if (ExtractSpanStyleAttrib(pProp, "border-style", out e.TempString)) {
				int Items; bool sp, pr_2;
				Items = 0;
				// Saves which widths were set, then clears those bits. Each side's bit comes back
				// only if BorderSet accepts the style word for that side.
				sp = True(pStyle.PropUsed & hc.CTS_BORDERWIDTH);
				pr_2 = True(pStyle.Prop2Used & (hc.CTS2_BRDRTOP | hc.CTS2_BRDRBOT | hc.CTS2_BRDRLEFT | hc.CTS2_BRDRRIGHT));
				hc.ResetUintFlag(ref pStyle.PropUsed, hc.CTS_BORDERWIDTH);
				hc.ResetUintFlag(ref pStyle.Prop2Used, hc.CTS2_BRDRTOP | hc.CTS2_BRDRBOT | hc.CTS2_BRDRLEFT | hc.CTS2_BRDRRIGHT);
				// When only the general width was given, it and the general colour are copied to
				// all four sides so per-side styles have values to use.
				if (sp && !pr_2) {
					pStyle.BrdrRightWidth = pStyle.BrdrLeftWidth = pStyle.BrdrBotWidth = pStyle.BrdrTopWidth = pStyle.BorderWidth; 
					pStyle.BrdrRightColor = pStyle.BrdrLeftColor = pStyle.BrdrBotColor = pStyle.BrdrTopColor = pStyle.BorderColor; 
					pr_2 = true; 
				}
				
				string[] pTopic;
				pTopic = e.TempString.Split(' '); Items = pTopic.Length; 
				// One word applies to every side, and the general width bit is also restored. With
				// two to four words, only the per-side bits are restored. A list of more than four
				// words leaves all width bits cleared.
				if (Items == 1) {
					if (BorderSet(html, pTopic[0])) {
						if (sp) pStyle.PropUsed |= hc.CTS_BORDERWIDTH;  
						if (pr_2) pStyle.Prop2Used |= hc.CTS2_BRDRTOP | hc.CTS2_BRDRBOT | hc.CTS2_BRDRLEFT | hc.CTS2_BRDRRIGHT;
					}
				} else if (Items == 2) { 
					if (BorderSet(html, pTopic[0])) pStyle.Prop2Used |= hc.CTS2_BRDRTOP | hc.CTS2_BRDRBOT;
					if (BorderSet(html, pTopic[1])) pStyle.Prop2Used |= hc.CTS2_BRDRLEFT | hc.CTS2_BRDRRIGHT;
				} else if (Items == 3) { 
					if (BorderSet(html, pTopic[0])) pStyle.Prop2Used |= hc.CTS2_BRDRTOP;
					if (BorderSet(html, pTopic[1])) pStyle.Prop2Used |= hc.CTS2_BRDRLEFT | hc.CTS2_BRDRRIGHT;
					if (BorderSet(html, pTopic[2])) pStyle.Prop2Used |= hc.CTS2_BRDRBOT;
				} else if (Items == 4) { 
					if (BorderSet(html, pTopic[0])) pStyle.Prop2Used |= hc.CTS2_BRDRTOP;
					if (BorderSet(html, pTopic[1])) pStyle.Prop2Used |= hc.CTS2_BRDRRIGHT;
					if (BorderSet(html, pTopic[2])) pStyle.Prop2Used |= hc.CTS2_BRDRBOT;
					if (BorderSet(html, pTopic[3])) pStyle.Prop2Used |= hc.CTS2_BRDRLEFT;
				}
			}

			if (ExtractSpanStyleAttrib(pProp, "page-break-before", out e.TempString)) { 
				// Prefix match, so any value starting with "always" requests the break.
				if (e.TempString.StartsWith("always")) pStyle.PropUsed |= hc.CTS_PGBKB;
			}
			if (ExtractSpanStyleAttrib(pProp, "page-break-after", out e.TempString)) { 
				if (e.TempString.StartsWith("always")) pStyle.PropUsed |= hc.CTS_PGBKA;
			}

			// pick up the normal list type
			if (ExtractSpanStyleAttrib(pProp, "list-style-type", out TrialStr)) {
				// List-style runs after list-style-type, so it wins when both are found.
				GetListStyleType(html, TrialStr, out pStyle.BltChar, out pStyle.ListType); 
				pStyle.Prop2Used |= hc.CTS2_BLT; 
			}
			if (ExtractSpanStyleAttrib(pProp, "list-style", out TrialStr)) {
				GetListStyleType(html, TrialStr, out pStyle.BltChar, out pStyle.ListType); 
				pStyle.Prop2Used |= hc.CTS2_BLT; 
			}

			if (ExtractSpanStyleAttrib(pProp, "counter-reset", out TrialStr)) {
				// Counter and content values are stored as raw strings. Their parsing happens
				// later in the program.
				pStyle.ResetCounters = TrialStr;
				pStyle.Prop2Used |= hc.CTS2_RESETCOUNTERS;
			}
			if (ExtractSpanStyleAttrib(pProp, "counter-set", out TrialStr)) {
				pStyle.SetCounters = TrialStr;
				pStyle.Prop2Used |= hc.CTS2_SETCOUNTERS;
			}
			if (ExtractSpanStyleAttrib(pProp, "counter-increment", out TrialStr)) {
				pStyle.IncCounters = TrialStr;
				pStyle.Prop2Used |= hc.CTS2_INCCOUNTERS;
			}
			if (ExtractSpanStyleAttrib(pProp, "content", out TrialStr)) {
				pStyle.MarkerContent = TrialStr;
				pStyle.Prop2Used |= hc.CTS2_MARKERCONTENT;
			}

			// Unrecognised or malformed properties never cause a false result.
			return true; 
		}
	}
}
