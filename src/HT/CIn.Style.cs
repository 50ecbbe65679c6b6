using System;
using System.Collections.Generic;
using System.Drawing;

namespace CalvoTia.HT
{
	/// <summary>
	/// The reader's style sheet: loading the rules of &lt;style&gt; blocks into e.HtsStyle, matching
	/// their selectors against the open elements and applying the matching rules; inline block
	/// styles; script text.
	/// </summary>
	internal partial class CIn : COp
	{
		/// <summary>
		/// Reads the rules in e.pStyleBuf into the style table: "sel, sel { props }" rules, @media
		/// blocks (through DoMediaScript), comments and other @ rules skipped. Each selector gives
		/// one entry: selector holds its last compound ("p.note#x"), parent its ancestors nearest
		/// last, separated by ';', a child combinator as a '>' after the ancestor's name.
		/// </summary>
		internal bool LoadStyle(ClsHtml html)
		{
			string buf = e.pStyleBuf;
			if (string.IsNullOrEmpty(buf)) return true;
			e.pStyleBuf = null;
			buf = StripComments(buf).Replace("<!--", " ").Replace("-->", " ");
			int len = buf.Length, i = 0;
			while (i < len)
			{
				while (i < len && (char.IsWhiteSpace(buf[i]) || buf[i] == '}' || buf[i] == ';')) i++;
				if (i >= len) break;
				if (buf[i] == '@')
				{
					if (string.Compare(buf, i, "@media", 0, 6, true) == 0)
					{
						int end = DoMediaScript(html, buf, i, len);
						if (end < 0) end = SkipBlock(buf, i);
						i = end + 1;
					}
					else i = SkipBlock(buf, i) + 1;
					continue;
				}
				int open = buf.IndexOf('{', i);
				if (open < 0) break;
				int close = buf.IndexOf('}', open);
				if (close < 0) close = len;
				string sels = buf.Substring(i, open - i), props = buf.Substring(open + 1, close - open - 1);
				foreach (string sel in sels.Split(','))
					if (sel.Trim().Length > 0) AddStyle(html, sel.Trim(), props);
				i = close + 1;
			}
			return true;
		}

		static string StripComments(string s)
		{
			int i;
			while ((i = s.IndexOf("/*")) >= 0)
			{
				int j = s.IndexOf("*/", i + 2);
				s = s.Substring(0, i) + " " + (j < 0 ? "" : s.Substring(j + 2));
			}
			return s;
		}

		// The index of the '}' closing the block that starts after i (or of the ';' ending a
		// block-less @ rule).
		static int SkipBlock(string buf, int i)
		{
			int open = buf.IndexOf('{', i), semi = buf.IndexOf(';', i);
			if (open < 0 || (semi >= 0 && semi < open)) return semi < 0 ? buf.Length : semi;
			int depth = 0;
			for (int k = open; k < buf.Length; k++)
			{
				if (buf[k] == '{') depth++;
				else if (buf[k] == '}' && --depth == 0) return k;
			}
			return buf.Length;
		}

		// Adds one rule for one selector.
		bool AddStyle(ClsHtml html, string sel, string props)
		{
			// Split into compounds and combinators: "div > p.a b" gives div, >, p.a, b.
			var parts = new List<string>();
			string cur = "";
			int bracket = 0;
			foreach (char c in sel)
			{
				if (c == '[') bracket++;
				else if (c == ']') bracket--;
				if (bracket == 0 && (char.IsWhiteSpace(c) || c == '>' || c == '+' || c == '~'))
				{
					if (cur.Length > 0) parts.Add(cur);
					cur = "";
					if (c != ' ' && !char.IsWhiteSpace(c)) parts.Add(c.ToString());
				}
				else cur += c;
			}
			if (cur.Length > 0) parts.Add(cur);
			if (parts.Count == 0) return false;
			string last = parts[parts.Count - 1];
			if (last == ">" || last == "+" || last == "~") return false;
			string parent = "";
			for (int k = 0; k < parts.Count - 1; k++)
			{
				string p = parts[k];
				if (p == ">" || p == "+" || p == "~") continue;
				bool child = k + 1 < parts.Count && parts[k + 1] == ">";
				parent += (parent.Length > 0 ? ";" : "") + p + (child ? ">" : "");
			}
			ClsHtsStyle sty;
			GetStyleProps(html, props, props.Length, out sty);
			sty.selector = last;
			sty.parent = parent;
			sty.Prop = props.Trim();
			sty.EleClass = SelectorPart(last, '.', true);
			int n = e.TotalStyles;
			if (n >= e.HtsStyle.Length) e.HtsStyle = ReAlloc(e.HtsStyle, n + 20);
			e.HtsStyle[n] = sty;
			e.TotalStyles++;
			ExtractClassAttrib(html, n);
			return true;
		}

		// The parts of a compound selector that start with lead ('.' classes, '#' id, ':' pseudo
		// classes), space separated; with attrib, an attribute part "[x=y]" is kept after them.
		static string SelectorPart(string sel, char lead, bool attrib)
		{
			string res = "", attr = "";
			int i = 0;
			while (i < sel.Length)
			{
				char c = sel[i];
				if (c == '[')
				{
					int j = sel.IndexOf(']', i);
					if (j < 0) j = sel.Length - 1;
					attr = sel.Substring(i, j - i + 1);
					i = j + 1;
					continue;
				}
				int k = i + 1;
				while (k < sel.Length && ".#:[".IndexOf(sel[k]) < 0) k++;
				if (c == lead) res += (res.Length > 0 ? " " : "") + sel.Substring(i + 1, k - i - 1);
				i = k;
			}
			return attrib && attr.Length > 0 ? res + attr : res;
		}

		/// <summary>
		/// Whether the element part of selector (before any '.', '#', '[' or ':') names EleName;
		/// '*' or no element matches any. Pseudo classes: first-child matches the first child of its
		/// parent, link and visited any element; the others (hover, focus...) never apply to a
		/// document read. A match adds 1 to maxcnt.
		/// </summary>
		internal bool MatchElement(ClsHtml html, string selector, string EleName, int sty, string CtrlArgs, ref int maxcnt, ClsHtmlGroup[] group, int CurGroup)
		{
			int end = 0;
			while (end < selector.Length && ".#:[".IndexOf(selector[end]) < 0) end++;
			string ele = selector.Substring(0, end);
			foreach (string pseudo in SelectorPart(selector, ':', false).Split(' '))
			{
				if (pseudo.Length == 0 || OurCmp(pseudo, "link") || OurCmp(pseudo, "visited")) continue;
				if (OurCmp(pseudo, "first-child") && CurGroup > 0 && group[CurGroup - 1].ChildNum == 1) continue;
				return false;
			}
			if (ele.Length == 0 || ele == "*") return true;
			if (strcmpi(ele, EleName) != 0) return false;
			maxcnt += 1;
			return true;
		}

		/// <summary>
		/// Whether every class in selector is among EleClass's space separated classes, and the
		/// rule's attribute condition ([name] or [name=value]) holds for the tag's arguments. Each
		/// class matched adds 10 to maxcnt.
		/// </summary>
		internal bool MatchClasses(string selector, string EleClass, int sty, string CtrlArgs, ref int maxcnt)
		{
			string classes = SelectorPart(selector, '.', false);
			if (classes.Length > 0)
			{
				var have = (EleClass ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string c in classes.Split(' '))
				{
					if (Array.FindIndex(have, h => string.Compare(h, c, StringComparison.OrdinalIgnoreCase) == 0) < 0) return false;
					maxcnt += 10;
				}
			}
			if (sty >= 0 && e.HtsStyle[sty].ClassAttribName.Length > 0)
			{
				string val;
				if (CtrlArgs == null || !ExtractHtmlAttrib(CtrlArgs, e.HtsStyle[sty].ClassAttribName, out val)) return false;
				string want = e.HtsStyle[sty].ClassAttribVal ?? "";
				if (want.Length > 0 && string.Compare(val, want, true) != 0) return false;
				maxcnt += 10;
			}
			return true;
		}

		/// <summary>
		/// Whether the id in selector ('#id') is the element's id; no id in the selector matches
		/// any element. A match adds 100 to maxcnt.
		/// </summary>
		internal bool MatchIds(string selector, string EleId, ref int maxcnt)
		{
			string id = SelectorPart(selector, '#', false);
			if (id.Length == 0) return true;
			if (string.Compare(id, EleId ?? "", StringComparison.OrdinalIgnoreCase) != 0) return false;
			maxcnt += 100;
			return true;
		}

		/// <summary>
		/// Applies a matching rule to the group: the properties it sets are marked in StyPropUsed
		/// and StyProp2Used and copied to group.sty, where the tag handlers read them; the
		/// character properties (face, size, styles, colours) go to the group at once. TopMatch is
		/// false for a rule less specific than one applied before: it then changes only what the
		/// earlier rules left unset.
		/// </summary>
		internal bool ApplyStyle(ClsHtml html, ClsHtmlGroup group, ClsHtsStyle s, bool TopMatch)
		{
			int used = TopMatch ? s.PropUsed : s.PropUsed & ~group.StyPropUsed;
			int used2 = TopMatch ? s.Prop2Used : s.Prop2Used & ~group.StyProp2Used;
			ClsHtsStyle d = group.sty;
			if (True(used & hc.CTS_TYPEFACE)) { d.TypeFace = s.TypeFace; group.FontFace = s.TypeFace; }
			if (True(used & hc.CTS_TWIPSIZE)) { d.TwipsSize = s.TwipsSize; group.PointSize = s.TwipsSize / 20f; group.FontSize = 0; }
			int[,] styles = { { hc.CTS_BOLD, hc.fsBOLD, 2 }, { hc.CTS_ITALIC, hc.fsITALIC, 4 }, { hc.CTS_UNDERLINE, hc.fsUNDERLINE, 1 } };
			for (int k = 0; k < styles.GetLength(0); k++)
			{
				if (False(used & styles[k, 0])) continue;
				if (True(s.FontStyles & styles[k, 1])) group.style |= styles[k, 2];
				else hc.ResetUintFlag(ref group.style, styles[k, 2]);
			}
			if (True(used & (hc.CTS_BOLD | hc.CTS_ITALIC | hc.CTS_UNDERLINE | hc.CTS_STRIKEOUT | hc.CTS_SMCAPS | hc.CTS_ALLCAPS | hc.CTS_HIDDEN)))
				d.FontStyles = s.FontStyles;
			if (True(used & hc.CTS_HIDDEN) && True(s.FontStyles & hc.fsHIDDEN)) group.style |= 0x4000;
			if (True(used & hc.CTS_COLOR)) { d.color = s.color; group.StyColor = s.color; group.TextColor = s.color; }
			if (True(used & hc.CTS_BKCOLOR)) { d.BkColor = s.BkColor; group.StyBkColor = s.BkColor; }
			if (True(used & hc.CTS_EXPAND)) { d.expand = s.expand; group.expand = s.expand; }
			if (True(used & hc.CTS_VALIGN)) d.valign = s.valign;
			if (True(used & hc.CTS_INDENT)) d.LeftIndent = s.LeftIndent;
			if (True(used & hc.CTS_RINDENT)) d.RightIndent = s.RightIndent;
			if (True(used & hc.CTS_IINDENT)) d.InitIndent = s.InitIndent;
			if (True(used & hc.CTS_PARAFLAGS))
			{
				d.ParaFlags = s.ParaFlags;
				group.ParaFlags = (group.ParaFlags & ~0xC03) | (s.ParaFlags & 0xC03);
			}
			if (True(used & hc.CTS_WIDTH)) { d.width = s.width; group.width = s.width; }
			if (True(used & hc.CTS_HEIGHT)) { d.height = s.height; group.height = s.height; }
			if (True(used & hc.CTS_SPACEBEFORE)) d.SpaceBefore = s.SpaceBefore;
			if (True(used & hc.CTS_SPACEAFTER)) d.SpaceAfter = s.SpaceAfter;
			if (True(used & hc.CTS_BORDERWIDTH)) d.BorderWidth = s.BorderWidth;
			if (True(used & hc.CTS_BORDERCOLOR)) d.BorderColor = s.BorderColor;
			if (True(used2 & hc.CTS2_BRDRTOP)) d.BrdrTopWidth = s.BrdrTopWidth;
			if (True(used2 & hc.CTS2_BRDRTOPCLR)) d.BrdrTopColor = s.BrdrTopColor;
			if (True(used2 & hc.CTS2_BRDRBOT)) d.BrdrBotWidth = s.BrdrBotWidth;
			if (True(used2 & hc.CTS2_BRDRBOTCLR)) d.BrdrBotColor = s.BrdrBotColor;
			if (True(used2 & hc.CTS2_BRDRLEFT)) d.BrdrLeftWidth = s.BrdrLeftWidth;
			if (True(used2 & hc.CTS2_BRDRLEFTCLR)) d.BrdrLeftColor = s.BrdrLeftColor;
			if (True(used2 & hc.CTS2_BRDRRIGHT)) d.BrdrRightWidth = s.BrdrRightWidth;
			if (True(used2 & hc.CTS2_BRDRRIGHTCLR)) d.BrdrRightColor = s.BrdrRightColor;
			if (True(used2 & hc.CTS2_PADDINGLEFT)) d.PaddingLeft = s.PaddingLeft;
			if (True(used2 & hc.CTS2_PADDINGRIGHT)) d.PaddingRight = s.PaddingRight;
			if (True(used2 & hc.CTS2_PADDINGTOP)) d.PaddingTop = s.PaddingTop;
			if (True(used2 & hc.CTS2_PADDINGBOT)) d.PaddingBot = s.PaddingBot;
			if (True(used2 & hc.CTS2_DISPLAY)) d.display = s.display;
			if (True(used2 & hc.CTS2_BLT)) { d.BltChar = s.BltChar; d.ListType = s.ListType; }
			if (True(used2 & hc.CTS2_TEXTINDENT)) d.TextIndent = s.TextIndent;
			if (True(used2 & hc.CTS2_MINHT)) d.MinHeight = s.MinHeight;
			if (True(used2 & hc.CTS2_POSITION)) d.position = s.position;
			if (True(used2 & hc.CTS2_BRDRCOLL)) d.BorderCollapse = s.BorderCollapse;
			if (True(used2 & hc.CTS2_MARGINLEFT)) d.MarginLeft = s.MarginLeft;
			if (True(used2 & hc.CTS2_FLOAT)) d.FloatType = s.FloatType;
			if (True(used2 & hc.CTS2_MARKERCONTENT)) d.MarkerContent = s.MarkerContent;
			if (True(used2 & hc.CTS2_RESETCOUNTERS)) d.ResetCounters = s.ResetCounters;
			if (True(used2 & hc.CTS2_SETCOUNTERS)) d.SetCounters = s.SetCounters;
			if (True(used2 & hc.CTS2_INCCOUNTERS)) d.IncCounters = s.IncCounters;
			if (s.flow != 0) d.flow = s.flow;
			d.EmUsed |= s.EmUsed; d.Em2Used |= s.Em2Used;
			group.StyPropUsed |= used;
			group.StyProp2Used |= used2;
			group.GrpStyPropUsed |= used;
			group.GrpStyProp2Used |= used2;
			return true;
		}

		/// <summary>
		/// The block properties of an inline style: margin-top and margin-bottom (space before and
		/// after), padding, a border around the paragraph, its background and its size.
		/// </summary>
		internal bool ExtractHtmlBlockInfo(ClsHtml html, string style)
		{
			if (string.IsNullOrEmpty(style)) return true;
			ClsHtmlGroup g = html.group[html.GroupLevel];
			bool pct = false;
			string val;
			int[] box;
			if (ExtractSpanStyleAttrib(style, "margin", out val) && (box = BoxValues(val, false)) != null)
			{
				g.InlineMargTop = box[0]; g.InlineMargBot = box[2];
				g.SpaceBefore = Math.Max(0, box[0]); g.SpaceAfter = Math.Max(0, box[2]);
			}
			if (ExtractSpanStyleAttrib(style, "margin-top", out val)) g.SpaceBefore = Math.Max(0, g.InlineMargTop = SizeToTwips(val, false, false, ref pct));
			if (ExtractSpanStyleAttrib(style, "margin-bottom", out val)) g.SpaceAfter = Math.Max(0, g.InlineMargBot = SizeToTwips(val, false, false, ref pct));
			if (ExtractSpanStyleAttrib(style, "padding", out val) && (box = BoxValues(val, true)) != null)
			{
				g.InlinePadTop = box[0]; g.InlinePadRight = box[1]; g.InlinePadBot = box[2]; g.InlinePadLeft = box[3];
			}
			if (ExtractSpanStyleAttrib(style, "padding-top", out val)) g.InlinePadTop = SizeToTwips(val, false, false, ref pct);
			if (ExtractSpanStyleAttrib(style, "padding-bottom", out val)) g.InlinePadBot = SizeToTwips(val, false, false, ref pct);
			if (ExtractSpanStyleAttrib(style, "padding-left", out val)) g.InlinePadLeft = SizeToTwips(val, true, false, ref pct);
			if (ExtractSpanStyleAttrib(style, "padding-right", out val)) g.InlinePadRight = SizeToTwips(val, true, false, ref pct);
			if (ExtractSpanStyleAttrib(style, "border", out val))
			{
				if (val.IndexOf("none") >= 0 || val.Trim() == "0") g.ParaBorderWidth = 0;
				else
				{
					int w = 0; bool IsColor;
					foreach (string part in val.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (char.IsDigit(part[0]) || part[0] == '.') w = SizeToTwips(part, false, false, ref pct);
						else if (OurCmp(part, "thin")) w = 15;
						else if (OurCmp(part, "medium")) w = 45;
						else if (OurCmp(part, "thick")) w = 75;
						else
						{
							Color c = ExtractColor2(part, out IsColor);
							if (IsColor) g.ParaBorderColor = c;
						}
					}
					if (w == 0) w = 15;
					g.ParaBorderWidth = w;
				}
			}
			if (ExtractSpanStyleAttrib(style, "background-color", out val) || ExtractSpanStyleAttrib(style, "background", out val))
			{
				bool IsColor;
				Color c = ExtractColor2(val.Split(' ')[0], out IsColor);
				if (IsColor && html.CurWord != "span" && html.CurWord != "font") g.ParaBkColor = c;
			}
			if (ExtractSpanStyleAttrib(style, "width", out val) && val.IndexOf('%') < 0 && !OurCmp(val, "auto")) g.ParaWidth = SizeToTwips(val, true, false, ref pct);
			if (ExtractSpanStyleAttrib(style, "height", out val) && val.IndexOf('%') < 0 && !OurCmp(val, "auto")) g.ParaHeight = SizeToTwips(val, false, false, ref pct);
			return true;
		}

		// The 1 to 4 values of a margin or padding shorthand as top, right, bottom, left in twips;
		// null when there is none.
		int[] BoxValues(string val, bool padding)
		{
			bool pct = false;
			string[] p = val.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (p.Length == 0) return null;
			int[] v = new int[4];
			for (int k = 0; k < 4; k++)
			{
				int src = p.Length == 1 ? 0 : p.Length == 2 ? k % 2 : p.Length == 3 ? (k == 3 ? 1 : k) : k;
				v[k] = OurCmp(p[src], "auto") ? 0 : SizeToTwips(p[src], (k & 1) == 1, false, ref pct);
				if (padding && v[k] < 0) v[k] = 0;
			}
			return v;
		}

		/// <summary>
		/// The indents of an inline style in twips: margin-left (and padding-left) into LeftIndent,
		/// margin-right (and padding-right) into RightIndent, text-indent into FirstIndent. info
		/// gets 1, 2 and 4 for the indents found.
		/// </summary>
		internal bool ExtractHtmlIndent(ClsHtml html, string style, ref int LeftIndent, ref int RightIndent, ref int FirstIndent, ref int info)
		{
			if (string.IsNullOrEmpty(style)) return true;
			bool pct = false;
			string val;
			int[] box;
			info = 0;
			if (ExtractSpanStyleAttrib(style, "margin", out val) && (box = BoxValues(val, false)) != null)
			{
				LeftIndent = box[3]; RightIndent = box[1]; info |= 3;
			}
			if (ExtractSpanStyleAttrib(style, "margin-left", out val)) { LeftIndent = OurCmp(val, "auto") ? 0 : SizeToTwips(val, true, false, ref pct); info |= 1; }
			if (ExtractSpanStyleAttrib(style, "margin-right", out val)) { RightIndent = OurCmp(val, "auto") ? 0 : SizeToTwips(val, true, false, ref pct); info |= 2; }
			if (ExtractSpanStyleAttrib(style, "padding-left", out val)) { LeftIndent += Math.Max(0, SizeToTwips(val, true, false, ref pct)); info |= 1; }
			if (ExtractSpanStyleAttrib(style, "padding-right", out val)) { RightIndent += Math.Max(0, SizeToTwips(val, true, false, ref pct)); info |= 2; }
			if (ExtractSpanStyleAttrib(style, "text-indent", out val)) { FirstIndent = SizeToTwips(val, true, false, ref pct); info |= 4; }
			return true;
		}

		/// <summary>
		/// Collects a line of the document's script (for the host's script object).
		/// </summary>
		internal bool BuildScript(string text, bool NewScript)
		{
			if (NewScript) e.ScriptBuf = "";
			e.ScriptBuf += text;
			return true;
		}

		// Notes a form for the host's script object.
		internal bool AddFormToScript(int FormId)
		{
			if (FormId >= 0 && !e.ScriptForms.Contains(FormId)) e.ScriptForms.Add(FormId);
			return true;
		}
	}
}
