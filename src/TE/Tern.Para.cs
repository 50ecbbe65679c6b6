using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using static CalvoTia.TE.COp;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Paragraphs and lists: the field block, paragraph formats and their values, list, override
	/// and level editing, bullets and numbers, blocks (divs), and the style search.
	/// </summary>
	public partial class Tern
	{
		internal int NextParaAux1Id;
		internal System.Collections.Generic.List<StrDiv> divs = new System.Collections.Generic.List<StrDiv> { new StrDiv() };

		// --- the field block ---

		/// <summary>The editor's state at the cursor line.</summary>
		public bool GetTerFields(ref StrTerField f) { return GetTerFieldsAlt(ref f, CurLine); }

		/// <summary>
		/// The editor's state with 'line' standing for the cursor line (the cursor column kept
		/// within it). A paragraph in a list has the bullet flag (PARA_BULLET) in ParaFlags.
		/// </summary>
		public bool GetTerFieldsAlt(ref StrTerField f, int line)
		{
			if (!ValidLine(line)) return false;
			StrLine ln = text[line];
			StrPara p = PfmtId[ln.pfmt];
			f.CurLine = line; f.CurCol = line == CurLine ? Math.Min(CurCol, ln.len - 1) : 0;
			if (f.CurCol < 0) f.CurCol = 0;
			f.TotalLines = TotalLines; f.LineLen = ln.len; f.TotalFonts = TotalFonts; f.TotalPfmts = TotalPfmts; f.TotalPages = TotalPages; f.CurPage = CurPage;
			f.text = new char[ln.len]; Array.Copy(ln.txt, f.text, ln.len);
			f.font = new int[ln.len]; Array.Copy(ln.cfmt, f.font, ln.len);
			f.pfmt = ln.pfmt; f.ParaFlags = p.flags | (p.ListOrId > 0 || p.BltId > 0 ? PARA_BULLET : 0); f.ParaLeftIndent = p.LeftIndent; f.ParaRightIndent = p.RightIndent; f.ParaFirstIndent = p.FirstIndent;
			f.ParaSpaceBefore = p.SpaceBefore; f.ParaSpaceAfter = p.SpaceAfter; f.ParaSpaceBetween = p.SpaceBetween;
			f.ParaCellId = ln.cid; f.ParaFrameId = ln.fid != 0 ? ln.fid : p.ParaFrameId; f.ParaAuxId = p.AuxId;
			f.HilightType = HilightType; f.HilightBegRow = HilightBegRow; f.HilightBegCol = HilightBegCol; f.HilightEndRow = HilightEndRow; f.HilightEndCol = HilightEndCol;
			Point m = IsHandleCreated ? PointToClient(Control.MousePosition) : Point.Empty;
			f.MouseX = m.X; f.MouseY = m.Y;
			f.TerWinRect = new Rectangle(0, 0, ViewWidth, ViewHeight);
			f.modified = modified;
			f.LinkColor = LinkColor; f.LinkStyle = LinkStyle;
			return true;
		}

		/// <summary>
		/// Writes the field block back: the cursor, the selection, the modified state and the link
		/// colour and style; the fonts are made again from their slots.
		/// </summary>
		public bool SetTerFields(StrTerField f)
		{
			if (ValidLine(f.CurLine)) { CurLine = f.CurLine; CurCol = Math.Max(0, Math.Min(f.CurCol, LineEndCol(f.CurLine))); }
			HilightType = f.HilightType; HilightBegRow = f.HilightBegRow; HilightBegCol = f.HilightBegCol; HilightEndRow = f.HilightEndRow; HilightEndCol = f.HilightEndCol;
			if (HilightType != 0 && (!ValidLine(HilightBegRow) || !ValidLine(HilightEndRow))) HilightType = 0;
			modified = f.modified;
			LinkColor = f.LinkColor; LinkStyle = f.LinkStyle;
			for (int i = 0; i < TotalFonts; i++) if (TerFont[i] != null && TerFont[i].InUse && TerFont[i].PictType == 0) CreateTerFont(i);
			FormatLines();
			Invalidate();
			return true;
		}

		// --- paragraph formats ---

		internal bool ValidPara(int p) { return p >= 0 && p < TotalPfmts && PfmtId[p] != null; }

		// Stores p as paragraph id ParaId (when a valid id), else as a shared or a new slot.
		internal int StorePara(int ParaId, bool shared, StrPara p)
		{
			if (NextParaAux1Id != 0) { p.Aux1Id = NextParaAux1Id; NextParaAux1Id = 0; }
			if (ParaId > 0 && ValidPara(ParaId)) { p.InUse = true; PfmtId[ParaId] = p; return ParaId; }
			if (shared) return GetParaId(p);
			if (TotalPfmts >= PfmtId.Length) Array.Resize(ref PfmtId, TotalPfmts * 2);
			p.InUse = true;
			PfmtId[TotalPfmts] = p;
			return TotalPfmts++;
		}

		/// <summary>
		/// Makes a paragraph id (ParaId -1: a new or shared one, else that slot changed) from the
		/// indents and spacing (twips), tab id (ParaInfo1), style id (ParaInfo2), aux id, shading,
		/// format flags (ParaFormat) and paragraph flags.
		/// </summary>
		public int TerCreateParaId(int ParaId, bool shared, int LeftIndent, int RightIndent, int FirstIndent, int ParaInfo1, int ParaInfo2, int ParaAuxId,
			int shading, int ParaFormat, int SpaceBefore, int SpaceAfter, int SpaceBetween, int ParaFlags)
		{
			return TerCreateParaIdEx(ParaId, shared, LeftIndent, RightIndent, FirstIndent, ParaInfo1, ParaInfo2, ParaAuxId, shading, ParaFormat,
				SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags, 0, CLR_WHITE);
		}

		/// <summary>
		/// TerCreateParaId with the list (or bullet) of paragraph BulletId (made by
		/// TerCreateListBulletId, 0 none) and a background colour.
		/// </summary>
		public int TerCreateParaIdEx(int ParaId, bool shared, int LeftIndent, int RightIndent, int FirstIndent, int ParaInfo1, int ParaInfo2, int ParaAuxId,
			int shading, int ParaFormat, int SpaceBefore, int SpaceAfter, int SpaceBetween, int ParaFlags, int BulletId, Color BkColor)
		{
			var p = new StrPara
			{
				LeftIndent = LeftIndent, RightIndent = RightIndent, FirstIndent = FirstIndent, TabId = ParaInfo1 > 0 && ParaInfo1 < TotalTabs ? ParaInfo1 : 0,
				StyId = ParaInfo2 > 0 && ParaInfo2 < TotalSID ? ParaInfo2 : 0, AuxId = ParaAuxId, shading = shading, pflags = ParaFormat,
				SpaceBefore = SpaceBefore, SpaceAfter = SpaceAfter, SpaceBetween = SpaceBetween, flags = ParaFlags, BkColor = BkColor
			};
			if (BulletId > 0 && ValidPara(BulletId))
			{
				StrPara b = PfmtId[BulletId];
				p.ListOrId = b.ListOrId; p.ListLvl = b.ListLvl; p.BltId = b.BltId;
			}
			return StorePara(ParaId, shared, p);
		}

		// The paragraph id like ParaId but changed by 'change'.
		internal int DerivePara(int ParaId, Action<StrPara> change)
		{
			if (!ValidPara(ParaId)) ParaId = 0;
			StrPara p = PfmtId[ParaId].Copy();
			p.InUse = false;
			change(p);
			return StorePara(-1, true, p);
		}

		public int TerSetParaIdWidthHeight(int ParaId, int width, int height) { return DerivePara(ParaId, p => { p.width = width; p.height = height; }); }
		public int TerSetParaIdTextFlow(int ParaId, int flow) { return DerivePara(ParaId, p => p.flow = flow); }
		public int TerSetParaIdBorderColor(int ParaId, Color color, int space) { return DerivePara(ParaId, p => { p.BorderColor = color; p.BorderSpace = space; }); }
		public int TerSetParaIdBorderWidth(int ParaId, int width) { return DerivePara(ParaId, p => p.BorderWidth = width); }
		public int TerSetParaIdDiv(int ParaId, int DivId, bool DivBox) { return DerivePara(ParaId, p => { p.DivId = DivId; p.DivBox = DivBox; }); }

		/// <summary>The paragraph id like ParaId with this padding inside its border (twips).</summary>
		public int TerSetParaIdBorderSpace(int ParaId, int left, int right, int top, int bottom)
		{
			return DerivePara(ParaId, p => { p.PadLeft = left; p.PadRight = right; p.PadTop = top; p.PadBot = bottom; });
		}

		/// <summary>
		/// A new block (div) inside block ParentId: its height in twips (negative: content beyond it
		/// is hidden), margins, background and flags. Returns its id.
		/// </summary>
		public int TerNewDivId2(int ParentId, int height, int LeftMargin, int RightMargin, Color BkColor, int flags)
		{
			divs.Add(new StrDiv
			{
				ParentId = ParentId > 0 && ParentId < divs.Count ? ParentId : 0, height = Math.Abs(height), OverflowHidden = height < 0,
				LeftMargin = LeftMargin, RightMargin = RightMargin, BkColor = BkColor, flags = flags
			});
			return divs.Count - 1;
		}

		// The lines from..to, where -1 stands for the selected lines or the cursor line.
		internal bool ParaRange(ref int first, ref int last)
		{
			if (first < 0 || last < 0)
			{
				if (HilightType != 0) { first = Math.Min(HilightBegRow, HilightEndRow); last = Math.Max(HilightBegRow, HilightEndRow); }
				else first = last = CurLine;
			}
			if (first > last) { int t = first; first = last; last = t; }
			return ValidLine(first) && ValidLine(last);
		}

		/// <summary>Gives lines first..last (-1: the selection or cursor line) paragraph id ParaId.</summary>
		public bool TerSetParaId(int first, int last, int ParaId)
		{
			if (!ValidPara(ParaId) || !ParaRange(ref first, ref last)) return false;
			for (int l = first; l <= last; l++) text[l].pfmt = ParaId;
			modified = true;
			return true;
		}

		/// <summary>Gives the paragraphs of lines first..last the aux id AuxId.</summary>
		public bool TerSetParaAuxId(int first, int last, int AuxId)
		{
			if (!ParaRange(ref first, ref last)) return false;
			for (int l = first; l <= last; l++) text[l].pfmt = DerivePara(text[l].pfmt, p => p.AuxId = AuxId);
			modified = true;
			return true;
		}

		/// <summary>The Aux1Id the next paragraph id made gets.</summary>
		public bool TerSetNextParaAux1Id(int id) { NextParaAux1Id = id; return true; }

		/// <summary>A paragraph id's Aux1Id.</summary>
		public int TerGetParaAux1Id(int ParaId) { return ValidPara(ParaId) ? PfmtId[ParaId].Aux1Id : 0; }

		/// <summary>
		/// Sets the spacing (twips) of the selected paragraphs, or the cursor's; it replaces any
		/// automatic spacing before and after.
		/// </summary>
		public bool TerSetParaSpacing(int SpaceBefore, int SpaceAfter, int SpaceBetween, bool repaint)
		{
			int first = -1, last = -1;
			if (!ParaRange(ref first, ref last)) return false;
			for (int l = first; l <= last; l++) text[l].pfmt = DerivePara(text[l].pfmt, p => { p.SpaceBefore = SpaceBefore; p.SpaceAfter = SpaceAfter; p.SpaceBetween = SpaceBetween; p.flags &= ~(RTE_SPACE_BEFORE | RTE_SPACE_AFTER); });
			TextChanged(repaint);
			return true;
		}

		/// <summary>The paragraph values of a line.</summary>
		public bool TerGetParaInfo(int line, out int LeftIndent, out int RightIndent, out int FirstIndent, out int ParaInfo1, out int ParaInfo2, out int ParaAuxId,
			out int shading, out int ParaFormat, out int SpaceBefore, out int SpaceAfter, out int SpaceBetween, out int ParaFlags)
		{
			LeftIndent = RightIndent = FirstIndent = ParaInfo1 = ParaInfo2 = ParaAuxId = shading = ParaFormat = SpaceBefore = SpaceAfter = SpaceBetween = ParaFlags = 0;
			if (!ValidLine(line)) return false;
			StrPara p = PfmtId[text[line].pfmt];
			LeftIndent = p.LeftIndent; RightIndent = p.RightIndent; FirstIndent = p.FirstIndent; ParaInfo1 = p.TabId; ParaInfo2 = p.StyId; ParaAuxId = p.AuxId;
			shading = p.shading; ParaFormat = p.pflags; SpaceBefore = p.SpaceBefore; SpaceAfter = p.SpaceAfter; SpaceBetween = p.SpaceBetween; ParaFlags = p.flags;
			return true;
		}

		// The paragraph of a line, or of paragraph id -line (or line when IsParaId).
		StrPara ParaOf(int line, bool IsParaId)
		{
			if (IsParaId) return ValidPara(line) ? PfmtId[line] : null;
			if (line < 0) return ValidPara(-line) ? PfmtId[-line] : null;
			return ValidLine(line) ? PfmtId[text[line].pfmt] : null;
		}

		/// <summary>
		/// One value of a line's paragraph (a negative line, or IsParaId, gives a paragraph id):
		/// 1 text flow, 4 space before, 5 space after, 6 fixed line spacing, 7 line spacing percent,
		/// 8 flags, 9 outline level; tc.PARAM_NONE when the paragraph does not set it.
		/// </summary>
		public int TerGetParaParam(int line, bool IsParaId, int type)
		{
			StrPara p = ParaOf(line, IsParaId);
			if (p == null) return PARAM_NONE;
			int val;
			switch (type)
			{
				case 1: val = p.flow; break;
				case 2: return p.BorderWidth != 0 ? p.BorderWidth : PARAM_NONE;
				case 3: return p.shading != 0 ? p.shading : PARAM_NONE;
				case 4: val = p.SpaceBefore; break;
				case 5: val = p.SpaceAfter; break;
				case 6: val = p.SpaceBetween; break;
				case 7: val = p.LineSpacing; break;
				case 8: return p.flags;
				case 9: return p.OutlineLevel;
				case 10: return p.LeftIndent;
				case 11: return p.RightIndent;
				case 12: return p.FirstIndent;
				case 13: return p.ListOrId;
				case 14: return p.ListLvl;
				case 15: return p.AuxId;
				case 16: return p.StyId;
				case 17: return p.TabId;
				case 18: return p.pflags;
				case 19: return p.ParaFrameId;
				case 20: return p.Aux1Id;
				case 21: return p.width;
				case 22: return p.height;
				case 23: return p.DivId;
				default: return PARAM_NONE;
			}
			return val != 0 ? val : PARAM_NONE;
		}

		/// <summary>A colour of a line's paragraph: 2 its border colour, 3 its background.</summary>
		public bool TerGetParaParam(int line, bool IsParaId, int type, out Color color)
		{
			color = CLR_WHITE;
			StrPara p = ParaOf(line, IsParaId);
			if (p == null) return false;
			if (type == 2) { color = IsSameColor(p.BorderColor, CLR_AUTO) ? Color.Black : p.BorderColor; return true; }
			if (type == 3) { color = p.BkColor; return true; }
			return false;
		}

		/// <summary>The most negative left edge (left plus first indent, twips) of any paragraph; 0 when none is negative.</summary>
		public int TerHtmlNegativeIndent()
		{
			int min = 0;
			for (int l = 0; l < TotalLines; l++)
			{
				StrPara p = PfmtId[text[l].pfmt];
				min = Math.Min(min, Math.Min(p.LeftIndent, p.LeftIndent + p.FirstIndent));
			}
			return min;
		}

		// --- lists ---

		internal bool ValidList(int id) { return id > 0 && id < TotalLists && list[id] != null && list[id].InUse; }
		internal bool ValidListOr(int id) { return id > 0 && id < TotalListOr && ListOr[id] != null && ListOr[id].InUse; }

		// The RTF number types of the list calls and the model's NUMBER_ types.
		static readonly int[,] NumTypes = {
			{ NUMBER_ARABIC, NUMBER_ARABIC }, { NUMBER_UPPER_ROMAN, NUMBER_UPPER_ROMAN }, { NUMBER_LOWER_ROMAN, NUMBER_LOWER_ROMAN }, { NUMBER_UPPER_LETTER, NUMBER_UPPER_LETTER },
			{ NUMBER_LOWER_LETTER, NUMBER_LOWER_LETTER }, { NUMBER_ORD, NUMBER_ORD }, { NUMBER_CARDTEXT, NUMBER_CARDTEXT }, { NUMBER_ORDTEXT, NUMBER_ORDTEXT },
			{ NUMBER_KANJI, NUMBER_KANJI }, { NUMBER_KANJI_DIG, NUMBER_KANJI_DIG }, { NUMBER_ARABIC_DB, NUMBER_ARABIC_DB }, { NUMBER_BULLET, NUMBER_BULLET }, { NUMBER_NONE, NUMBER_NONE } };
		static int ToModelNumType(int t) { for (int i = 0; i < NumTypes.GetLength(0); i++) if (NumTypes[i, 0] == t) return NumTypes[i, 1]; return NUMBER_ARABIC; }
		static int ToListNumType(int t) { for (int i = 0; i < NumTypes.GetLength(0); i++) if (NumTypes[i, 1] == t) return NumTypes[i, 0]; return NUMBER_ARABIC; }

		// Level text of the list calls ("~n~" or "%n" stands for level n's number) and the model's (text[0] the length, a char below 9 a level index).
		static char[] ToModelLevelText(string s)
		{
			var t = new char[50];
			int k = 1;
			for (int i = 0; s != null && i < s.Length && k < t.Length; i++)
			{
				int n = 0, j = i + 1;
				if (s[i] == '~' || s[i] == '%') { while (j < s.Length && char.IsDigit(s[j])) n = n * 10 + s[j++] - '0'; }
				if (n > 0 && (s[i] == '%' || (j < s.Length && s[j] == '~'))) { t[k++] = (char)Math.Min(n - 1, 8); i = s[i] == '~' ? j : j - 1; }
				else if (s[i] < 9) t[k++] = s[i] == 3 ? '\uF0A7' : '\u2022';     // a bullet code (3 a square), which the model's text would take for a level's number
				else t[k++] = s[i];
			}
			t[0] = (char)(k - 1);
			return t;
		}
		static string ToListLevelText(char[] t)
		{
			var sb = new StringBuilder();
			for (int i = 1; i <= t[0] && i < t.Length; i++) { if (t[i] < 9) sb.Append('~').Append((int)t[i] + 1).Append('~'); else sb.Append(t[i]); }
			return sb.ToString();
		}

		// The level definition in force for an override's level: the override's own, else its list's.
		internal StrListLevel ListLevelOf(int ListOrId, int lvl)
		{
			if (!ValidListOr(ListOrId) || lvl < 0 || lvl >= MAX_LIST_LEVELS) return null;
			StrListOr o = ListOr[ListOrId];
			if (lvl < o.LevelCount && o.level[lvl] != null) return o.level[lvl];
			return ValidList(o.ListIdx) ? list[o.ListIdx].level[lvl] : null;
		}

		// The level of the list calls: of list id (IsList) or of override id, made when missing.
		StrListLevel EditLevel(bool IsList, int id, int lvl)
		{
			if (lvl < 0 || lvl >= MAX_LIST_LEVELS) return null;
			if (IsList)
			{
				if (!ValidList(id)) return null;
				StrList ls = list[id];
				if (ls.LevelCount <= lvl) ls.LevelCount = lvl + 1;
				return ls.level[lvl] ?? (ls.level[lvl] = new StrListLevel());
			}
			if (!ValidListOr(id)) return null;
			StrListOr o = ListOr[id];
			while (o.LevelCount <= lvl)
			{
				// the override takes its list's levels up to this one
				StrListLevel from = ValidList(o.ListIdx) ? list[o.ListIdx].level[o.LevelCount] : null;
				o.level[o.LevelCount] = from != null ? from.Copy() : new StrListLevel();
				o.LevelCount++;
			}
			return o.level[lvl];
		}

		/// <summary>
		/// Makes a new list named name (insert true) with one level or nine (MultiLevel), or changes
		/// list ListId's name and flags; delete removes list ListId. Returns the list id, -1 on failure.
		/// </summary>
		public int TerEditList(bool insert, int ListId, bool delete, string name, bool MultiLevel, int flags)
		{
			if (insert)
			{
				if (TotalLists >= list.Length) Array.Resize(ref list, TotalLists * 2);
				var ls = new StrList { InUse = true, name = name ?? "", flags = flags, LevelCount = MultiLevel ? MAX_LIST_LEVELS : 1 };
				ListId = TotalLists++;
				ls.id = ListId;
				for (int i = 0; i < MAX_LIST_LEVELS; i++)
				{
					// defaults: numbered "1." levels indented a quarter inch a level, the number hanging
					StrListLevel lv = ls.level[i];
					lv.NumType = NUMBER_ARABIC; lv.text = ToModelLevelText("~" + (i + 1) + "~."); lv.indent = 360 * (i + 1); lv.FirstIndent = -360;
				}
				list[ListId] = ls;
				return ListId;
			}
			if (!ValidList(ListId)) return -1;
			if (delete) { list[ListId].InUse = false; return ListId; }
			if (name != null) list[ListId].name = name;
			list[ListId].flags = flags;
			if (MultiLevel) list[ListId].LevelCount = MAX_LIST_LEVELS;
			return ListId;
		}

		/// <summary>
		/// Makes a new override (insert true) of list ListId, or points override id at list ListId;
		/// delete removes override id. restart gives the override numbering of its own rather than
		/// continuing its list's. Returns the override id, -1 on failure.
		/// </summary>
		public int TerEditListOr(bool insert, int id, bool delete, int ListId, bool restart, int flags)
		{
			if (insert)
			{
				if (!ValidList(ListId)) return -1;
				if (TotalListOr >= ListOr.Length) Array.Resize(ref ListOr, TotalListOr * 2);
				id = TotalListOr++;
				ListOr[id] = new StrListOr { InUse = true, ListIdx = ListId, RtfLs = restart ? id : -id };
				return id;
			}
			if (!ValidListOr(id)) return -1;
			if (delete) { ListOr[id].InUse = false; return id; }
			if (ValidList(ListId)) ListOr[id].ListIdx = ListId;
			ListOr[id].RtfLs = restart ? id : -id;
			return id;
		}

		/// <summary>
		/// Sets a level (0..8) of list id (IsList) or of override id: start number, number type
		/// (tc.LIST_...), alignment, text ("~n~" for level n's number), bullet font and flags.
		/// </summary>
		public bool TerEditListLevel(bool IsList, int id, int level, int start, int NumType, int align, string LevelText, int FontId, int flags)
		{
			StrListLevel lv = EditLevel(IsList, id, level);
			if (lv == null) return false;
			lv.start = start; lv.NumType = ToModelNumType(NumType); lv.align = align; lv.flags = flags;
			lv.FontId = ValidFont(FontId) ? FontId : 0;
			if (LevelText != null) lv.text = ToModelLevelText(LevelText);
			modified = true;
			return true;
		}

		/// <summary>The values of a level of list id (IsList) or of override id, as TerEditListLevel takes them.</summary>
		public bool TerGetListLevelInfo(bool IsList, int id, int level, ref int start, ref int NumType, ref int align, ref string LevelText, ref int FontId, ref int flags)
		{
			StrListLevel lv = IsList ? (ValidList(id) && level >= 0 && level < MAX_LIST_LEVELS ? list[id].level[level] : null) : ListLevelOf(id, level);
			if (lv == null) return false;
			start = lv.start; NumType = ToListNumType(lv.NumType); align = lv.align; LevelText = ToListLevelText(lv.text); FontId = lv.FontId; flags = lv.flags;
			return true;
		}

		/// <summary>A list's name, flags and level count.</summary>
		public bool TerGetListInfo(int ListId, out string name, out int flags, out int LevelCount)
		{
			name = ""; flags = LevelCount = 0;
			if (!ValidList(ListId)) return false;
			name = list[ListId].name; flags = list[ListId].flags; LevelCount = list[ListId].LevelCount;
			return true;
		}

		/// <summary>An override's list, the count of levels it defines itself, and its RTF \ls number.</summary>
		public bool TerGetListOrInfo(int ListOrId, ref int ListId, ref int LevelCount, ref int RtfLs)
		{
			if (!ValidListOr(ListOrId)) return false;
			ListId = ListOr[ListOrId].ListIdx; LevelCount = ListOr[ListOrId].LevelCount; RtfLs = ListOr[ListOrId].RtfLs;
			return true;
		}

		/// <summary>The id of the list named name, -1 when there is none.</summary>
		public int TerGetListId(string name)
		{
			for (int i = 1; i < TotalLists; i++) if (ValidList(i) && string.Compare(list[i].name, name, StringComparison.OrdinalIgnoreCase) == 0) return i;
			return -1;
		}

		/// <summary>
		/// True when override ListOrId defines level 'level' itself. NumType and LevelText get the
		/// number type and text of the level in force (the override's or its list's).
		/// </summary>
		public bool TerUsesListOrForFormatting(int ListOrId, int level, ref int NumType, ref string LevelText)
		{
			StrListLevel lv = ListLevelOf(ListOrId, level);
			if (lv != null) { NumType = ToListNumType(lv.NumType); LevelText = ToListLevelText(lv.text); }
			else if (LevelText == null) LevelText = "";
			return lv != null && level < ListOr[ListOrId].LevelCount && ListOr[ListOrId].level[level] != null;
		}

		/// <summary>A paragraph id in override ListOrId at level (0..8): use it with TerCreateParaIdEx.</summary>
		public int TerCreateListBulletId(int ListOrId, int level) { return TerCreateListBulletId2(ListOrId, level, -1); }

		/// <summary>TerCreateListBulletId with bullet character 'bullet' (-1: the level's own).</summary>
		public int TerCreateListBulletId2(int ListOrId, int level, int bullet)
		{
			if (!ValidListOr(ListOrId)) return 0;
			StrListLevel lv = ListLevelOf(ListOrId, level);
			var p = new StrPara { ListOrId = ListOrId, ListLvl = Math.Max(0, Math.Min(level, MAX_LIST_LEVELS - 1)), BltId = bullet > 0 ? bullet : 0 };
			if (lv != null) { p.LeftIndent = lv.indent; p.FirstIndent = lv.FirstIndent; }
			return StorePara(-1, true, p);
		}

		// Does a line's paragraph show a bullet rather than a number?
		internal bool IsBulletLevel(int line)
		{
			StrPara p = PfmtId[text[line].pfmt];
			if (p.BltId > 0) return true;
			StrListLevel lv = ListLevelOf(p.ListOrId, p.ListLvl);
			return lv != null && lv.NumType == NUMBER_BULLET;
		}

		// Two overrides number together when they are the same, or both continue the same list.
		bool SameNumbering(int or1, int or2)
		{
			if (or1 == or2) return true;
			if (!ValidListOr(or1) || !ValidListOr(or2)) return false;
			return ListOr[or1].ListIdx == ListOr[or2].ListIdx && ListOr[or1].RtfLs < 0 && ListOr[or2].RtfLs < 0;
		}

		// The number of line's item at 'level': the level's start plus the items of that level
		// before it, counted back to an item of a lower level (which restarts the count).
		internal int ListNumber(int line, int level = -1)
		{
			StrPara p = PfmtId[text[line].pfmt];
			if (level < 0) level = p.ListLvl;
			StrListLevel lv = ListLevelOf(p.ListOrId, level);
			int count = 0;
			for (int l = line - (level == p.ListLvl ? 1 : 0); l >= 0; l--)
			{
				if ((LineFlags(l) & LFLAG_PARA_FIRST) == 0) continue;
				StrPara q = PfmtId[text[l].pfmt];
				if (q.ListOrId <= 0 || !SameNumbering(q.ListOrId, p.ListOrId)) continue;
				if (q.ListLvl < level) break;
				if (q.ListLvl == level) count++;
			}
			if (level != p.ListLvl) count = Math.Max(count, 1) - 1;    // a parent level counts its own item once
			return (lv != null ? lv.start : 1) + count;
		}

		// A number in a list number type.
		internal static string FormatListNumber(int n, int NumType)
		{
			switch (NumType)
			{
				case NUMBER_NONE: case NUMBER_BULLET: return "";
				case NUMBER_ARABIC_DB: return n.ToString("00");
				case NUMBER_UPPER_ROMAN: return Roman(n);
				case NUMBER_LOWER_ROMAN: return Roman(n).ToLowerInvariant();
				case NUMBER_UPPER_LETTER: return Letters(n);
				case NUMBER_LOWER_LETTER: return Letters(n).ToLowerInvariant();
				case NUMBER_ORD: return n + (n % 100 / 10 == 1 ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th");
				default: return n.ToString();
			}
		}
		static string Roman(int n)
		{
			if (n <= 0 || n >= 4000) return n.ToString();
			string[] r = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			int[] v = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			var sb = new StringBuilder();
			for (int i = 0; i < v.Length; i++) while (n >= v[i]) { sb.Append(r[i]); n -= v[i]; }
			return sb.ToString();
		}
		static string Letters(int n)
		{
			if (n <= 0) return n.ToString();
			return new string((char)('A' + (n - 1) % 26), (n - 1) / 26 + 1);
		}

		// The bullet or number text of a line's list item ("" outside lists).
		internal string BulletText(int line)
		{
			StrPara p = PfmtId[text[line].pfmt];
			if (p.BltId > 0) return ((char)p.BltId).ToString();
			StrListLevel lv = ListLevelOf(p.ListOrId, p.ListLvl);
			if (lv == null) return "";
			var sb = new StringBuilder();
			for (int i = 1; i <= lv.text[0] && i < lv.text.Length; i++)
			{
				char c = lv.text[i];
				if (c >= 9) { sb.Append(c); continue; }
				StrListLevel nl = ListLevelOf(p.ListOrId, c);
				sb.Append(FormatListNumber(ListNumber(line, c), nl != null ? nl.NumType : NUMBER_ARABIC));
			}
			if (sb.Length == 0 && lv.NumType == NUMBER_BULLET) sb.Append('\u2022');
			return sb.ToString();
		}

		/// <summary>
		/// A line's bullet: IsBullet, the start number, its level (0..8), its number type (0 digits,
		/// 1 A, 2 a, 3 I, 4 i) and override id. Returns 1 for a list paragraph, else 0. ParaId above
		/// 0 asks about that paragraph id instead of the line's.
		/// </summary>
		public int TerGetBulletInfo(int ParaId, int line, ref bool IsBullet, ref int start, ref int level, ref int NumType, ref int ListOrId)
		{
			StrPara p = ParaId > 0 ? (ValidPara(ParaId) ? PfmtId[ParaId] : null) : (ValidLine(line) ? PfmtId[text[line].pfmt] : null);
			if (p == null || (p.ListOrId <= 0 && p.BltId <= 0)) return 0;
			StrListLevel lv = ListLevelOf(p.ListOrId, p.ListLvl);
			IsBullet = p.BltId > 0 || lv == null || lv.NumType == NUMBER_BULLET;
			start = lv != null ? lv.start : 1; level = p.ListLvl; ListOrId = p.ListOrId;
			int t = lv != null ? lv.NumType : NUMBER_BULLET;
			NumType = t == NUMBER_UPPER_LETTER ? 1 : t == NUMBER_LOWER_LETTER ? 2 : t == NUMBER_UPPER_ROMAN ? 3 : t == NUMBER_LOWER_ROMAN ? 4 : 0;
			return 1;
		}

		/// <summary>
		/// A line's bullet: IsBullet, start number, level (0..8), number type (tc.LIST_...),
		/// override id and level flags. Returns 1 for a list paragraph, else 0.
		/// </summary>
		public int TerGetBulletInfo2(int ParaId, int line, ref bool IsBullet, ref int start, ref int level, ref int NumType, ref int ListOrId, ref int flags)
		{
			int dummy = 0;
			if (TerGetBulletInfo(ParaId, line, ref IsBullet, ref start, ref level, ref dummy, ref ListOrId) == 0) return 0;
			StrListLevel lv = ListLevelOf(ListOrId, level);
			NumType = lv != null ? ToListNumType(lv.NumType) : NUMBER_BULLET;
			flags = lv != null ? lv.flags : 0;
			return 1;
		}

		/// <summary>
		/// The first line of the list run 'line' is in: going back over items of override ListOrId
		/// at levels FromLevel..ToLevel (and deeper ones). start gets that level's start number.
		/// </summary>
		public int TerGetListFirstLine(int line, int ListOrId, int FromLevel, int ToLevel, ref int start)
		{
			if (!ValidLine(line)) return -1;
			int first = line;
			for (int l = line - 1; l >= 0; l--)
			{
				StrPara q = PfmtId[text[l].pfmt];
				if (q.ListOrId <= 0 || !SameNumbering(q.ListOrId, ListOrId) || q.ListLvl < FromLevel) break;
				if (q.ListLvl <= ToLevel) first = l;
			}
			StrListLevel lv = ListLevelOf(ListOrId, FromLevel);
			start = lv != null ? lv.start : 1;
			return first;
		}

		/// <summary>
		/// Turns list numbers and bullets into text: each list paragraph gets its number (or bullet)
		/// and a tab in front, and leaves its list.
		/// </summary>
		public bool TerBulletToText(bool all, bool repaint)
		{
			int first = 0, last = TotalLines - 1;
			if (!all && !ParaRange(ref first, ref last)) return false;
			// the numbers are worked out before any paragraph leaves its list
			var bullets = new string[last - first + 1];
			for (int l = first; l <= last; l++)
				if ((LineFlags(l) & LFLAG_PARA_FIRST) != 0 && (PfmtId[text[l].pfmt].ListOrId > 0 || PfmtId[text[l].pfmt].BltId > 0)) bullets[l - first] = BulletText(l);
			for (int l = first; l <= last; l++)
			{
				StrPara p = PfmtId[text[l].pfmt];
				if (p.ListOrId <= 0 && p.BltId <= 0) continue;
				string b = bullets[l - first];
				if (HasListText(l))
				{
					// the reader's number text is there already: it becomes plain text
					for (int i = 0; i < text[l].len && TerFont[text[l].cfmt[i]].FieldId == FIELD_LIST_TEXT; i++)
						text[l].cfmt[i] = DeriveFont(text[l].cfmt[i], f => f.FieldId = 0);
				}
				else if (!string.IsNullOrEmpty(b))
				{
					StrListLevel lv = ListLevelOf(p.ListOrId, p.ListLvl);
					int font = lv != null && ValidFont(lv.FontId) && lv.FontId > 0 ? lv.FontId : text[l].cfmt[0];
					int ln = l, col = 0;
					InsertTextAt(ref ln, ref col, b + "\t", font);
				}
				text[l].pfmt = DerivePara(text[l].pfmt, q => { q.ListOrId = 0; q.ListLvl = 0; q.BltId = 0; });
			}
			TextChanged(repaint);
			return true;
		}

		// Does line l begin with number text a reader put there (FIELD_LIST_TEXT)?
		internal bool HasListText(int l)
		{
			StrLine ln = text[l];
			return ln.len > 0 && ValidFont(ln.cfmt[0]) && TerFont[ln.cfmt[0]].FieldId == FIELD_LIST_TEXT;
		}

		// --- style search ---

		// Does the font carry any of the style bits?
		bool HasStyle(int font, int style)
		{
			StrFont f = TerFont[font];
			return (f.style & style) != 0 || ((style & HTML_CONTROL) != 0 && f.ObjectType != 0);
		}

		/// <summary>
		/// Finds, from (line, col) on, the first character in a font with any of the style bits;
		/// line and col get its place and len the length of the run on its line.
		/// </summary>
		public bool TerLocateStyle(int style, ref int line, ref int col, ref int len)
		{
			for (int l = Math.Max(line, 0); l < TotalLines; l++)
				for (int i = l == line ? Math.Max(col, 0) : 0; i < text[l].len; i++)
				{
					if (!HasStyle(text[l].cfmt[i], style)) continue;
					int e = i;
					while (e < text[l].len && HasStyle(text[l].cfmt[e], style)) e++;
					line = l; col = i; len = e - i;
					return true;
				}
			return false;
		}

		/// <summary>
		/// From (line, col), moves forward (or back) to the first character that has (StyleOn) or
		/// lacks the style bits: forward, line and col end on it; back, they end after it.
		/// </summary>
		public bool TerLocateStyleChar(int style, bool StyleOn, ref int line, ref int col, bool forward)
		{
			if (!ValidLine(line)) return false;
			if (forward)
			{
				for (int l = line; l < TotalLines; l++)
					for (int i = l == line ? Math.Max(col, 0) : 0; i < text[l].len; i++)
						if (HasStyle(text[l].cfmt[i], style) == StyleOn) { line = l; col = i; return true; }
				line = TotalLines - 1; col = text[line].len;      // the run goes on to the end
				return !StyleOn;
			}
			for (int l = line; l >= 0; l--)
				for (int i = l == line ? Math.Min(col, text[l].len) - 1 : text[l].len - 1; i >= 0; i--)
					if (HasStyle(text[l].cfmt[i], style) == StyleOn) { line = l; col = i + 1; return true; }
			line = 0; col = 0;
			return !StyleOn;
		}
	}
}
