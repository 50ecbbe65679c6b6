using System;
using System.Drawing;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The RTF reader's headers, footers and frames. A header or footer is read into lines flagged
	/// PF_HDR / PF_FTR (PF_FIRST_HDR / PF_FIRST_FTR besides for \headerf / \footerf) between two
	/// one-character marker lines. A shape (\shp) becomes a ParaFrame: a text box's text is read
	/// into lines carrying its frame id, a drawing object gets one empty line with it; a paragraph
	/// positioned with \pos... is a frame holding its lines. The lines of a frame come before the
	/// paragraph that anchors it: a paragraph being read when one begins goes on after it.
	/// </summary>
	internal partial class CRtfr
	{
		const int DEST_SHP = 20, DEST_SN = 21, DEST_SV = 22;
		const int SUB_HDR = 1, SUB_SHP = 2, SUB_SHPTXT = 3;
		// \pos frame flags (StrRtfGroup.FrmFlags): positioned; x from the page; y from the page; y from the paragraph
		const int FRM_SET = 0x1, FRM_PGX = 0x2, FRM_PGY = 0x4, FRM_PARAY = 0x8;

		// By group level: the frame id and header/footer flags that the lines read get, the
		// header, shape or shape text that a group opened, the open paragraph it set aside.
		int[] GrpFid = new int[MAX_RTF_GROUPS], GrpHf = new int[MAX_RTF_GROUPS], GrpSub = new int[MAX_RTF_GROUPS];
		StrLine[] HeldLine = new StrLine[MAX_RTF_GROUPS];
		// the shape being read: its frame, box (twips), horizontal base (1 page), vertical base (1 page, 2 margin), fill, line, text
		int ShpFid, ShpLeft, ShpTop, ShpRight, ShpBottom, ShpBx, ShpBy;
		bool ShpFilled, ShpLine, ShpText;
		string ShpName = "";

		// A group begins: it reads into the same header or frame as the one around it.
		void BeginSubGroup(int cg)
		{
			GrpFid[cg] = cg > 0 ? GrpFid[cg - 1] : 0;
			GrpHf[cg] = cg > 0 ? GrpHf[cg - 1] : 0;
			GrpSub[cg] = 0;
			HeldLine[cg] = null;
		}

		// Header, footer, shape and \pos control words.
		void DoShapeWord(ClsRtf rtf, string word)
		{
			int cg = rtf.GroupLevel, p = rtf.IntParam;
			StrRtfGroup g = rtf.group[cg];
			switch (word)
			{
				case "header": case "headerr": BeginHdrFtr(rtf, ClsTe.PF_HDR, HDR_CHAR); return;
				case "footer": case "footerr": BeginHdrFtr(rtf, ClsTe.PF_FTR, FTR_CHAR); return;
				// first-page ones count when the section has a title page
				case "headerf": if (True(e.TerSect[CurSect()].flags & 1)) BeginHdrFtr(rtf, ClsTe.PF_FIRST_HDR | ClsTe.PF_HDR, HDR_CHAR); else SetDest(rtf, DEST_SKIP); return;
				case "footerf": if (True(e.TerSect[CurSect()].flags & 1)) BeginHdrFtr(rtf, ClsTe.PF_FIRST_FTR | ClsTe.PF_FTR, FTR_CHAR); else SetDest(rtf, DEST_SKIP); return;
				case "headerl": case "footerl": case "shprslt": case "shpgrp": SetDest(rtf, DEST_SKIP); return;
				case "chpgn":
					{	// the page number: a PAGE field
						SendRtfText(rtf);
						bool fr = g.FieldResult; string fc = g.FieldCode;
						g.FieldResult = true; g.FieldCode = "PAGE";
						SendRtfChar(rtf, '1');
						SendRtfText(rtf);
						g.FieldResult = fr; g.FieldCode = fc;
						return;
					}
				case "shp":
					// shapes in shapes and in table cells are left out
					if (g.dest != DEST_TEXT || ShpFid > 0 || g.InTable || rtf.CurTblLevel > 0) { SetDest(rtf, DEST_SKIP); return; }
					HoldOpenLine(rtf);
					SetDest(rtf, DEST_SHP);
					GrpSub[cg] = SUB_SHP;
					ShpFid = e.GetParaFrameSlot();
					ShpLeft = ShpTop = ShpRight = ShpBottom = ShpBx = ShpBy = 0;
					ShpFilled = ShpLine = true; ShpText = false;
					StrParaFrame pf = e.ParaFrame[ShpFid];
					pf.ShapeType = pf.OrigShapeType = 1; pf.LineWdth = 15; pf.ZOrder = ShpFid;	// RTF's defaults: a rectangle, white, a 0.75 point black line
					return;
				case "shpinst": g.gflags2 &= ~ClsTe.RG_DEST_STAR; return;	// a known destination: its other words are not an unknown one's
				case "sp": return;
				case "sn": if (g.dest == DEST_SHP) SetDest(rtf, DEST_SN); return;
				case "sv": if (g.dest == DEST_SHP) SetDest(rtf, DEST_SV); return;
				case "shptxt":
					if (g.dest != DEST_SHP) { SetDest(rtf, DEST_SKIP); return; }
					SetDest(rtf, DEST_TEXT);
					GrpFid[cg] = ShpFid; GrpSub[cg] = SUB_SHPTXT; ShpText = true;
					return;
				case "shpleft": ShpLeft = p; return;
				case "shptop": ShpTop = p; return;
				case "shpright": ShpRight = p; return;
				case "shpbottom": ShpBottom = p; return;
				case "shpbxpage": ShpBx = 1; return;
				case "shpbxmargin": case "shpbxcolumn": ShpBx = 0; return;
				case "shpbypage": ShpBy = 1; return;
				case "shpbymargin": ShpBy = 2; return;
				case "shpbypara": ShpBy = 0; return;
				case "shpz": if (ShpFid > 0) e.ParaFrame[ShpFid].ZOrder = p; return;

				// a paragraph positioned on the page is a frame
				case "posx": g.ParaFrameInfo.x = p; g.FrmFlags |= FRM_SET; return;
				case "posy": g.ParaFrameInfo.y = p; g.FrmFlags |= FRM_SET; return;
				case "absw": g.ParaFrameInfo.width = p; g.FrmFlags |= FRM_SET; return;
				case "absh": g.ParaFrameInfo.height = p; g.FrmFlags |= FRM_SET; return;
				case "phpg": g.FrmFlags |= FRM_PGX; return;
				case "phmrg": case "phcol": g.FrmFlags &= ~FRM_PGX; return;
				case "pvpg": g.FrmFlags = (g.FrmFlags & ~FRM_PARAY) | FRM_PGY; return;
				case "pvmrg": g.FrmFlags &= ~(FRM_PGY | FRM_PARAY); return;
				case "pvpara": g.FrmFlags = (g.FrmFlags & ~FRM_PGY) | FRM_PARAY; return;
			}
		}

		void BeginHdrFtr(ClsRtf rtf, int flags, char mark)
		{
			int cg = rtf.GroupLevel;
			if (rtf.group[cg].dest != DEST_TEXT || GrpHf[cg] != 0 || GrpFid[cg] != 0) { SetDest(rtf, DEST_SKIP); return; }
			HoldOpenLine(rtf);
			GrpHf[cg] = flags;
			GrpSub[cg] = SUB_HDR;
			rtf.group[cg].InTable = false;
			MarkLine(cg, mark);
		}

		// A one-character line that opens or closes a header or footer.
		void MarkLine(int cg, char mark)
		{
			int l = e.AppendLine(new char[] { mark }, new int[] { LastFont() }, HdrFtrPara(cg), 0);
			e.text[l].flags |= GrpHf[cg] | ClsTe.PF_PARA;
		}

		// The paragraph of a line added inside a header or footer: a plain one with its PARA_HDR or PARA_FTR flag.
		int HdrFtrPara(int cg)
		{
			return GrpHf[cg] == 0 ? 0 : e.GetParaId(new StrPara { flags = True(GrpHf[cg] & ClsTe.PF_HDR) ? PARA_HDR : PARA_FTR });
		}

		// The frame id and header/footer flags of a line read in the group (a new \pos frame when the
		// paragraph is positioned and the line before is not in a frame placed the same way).
		int LineFid(ClsRtf rtf, StrRtfGroup g, int last, int cid)
		{
			int cg = rtf.GroupLevel;
			if (GrpFid[cg] > 0) return GrpFid[cg];
			if (False(g.FrmFlags & FRM_SET) || cid != 0 || GrpHf[cg] != 0) return 0;
			StrParaFrameInfo fi = g.ParaFrameInfo;
			StrSect s = e.TerSect[CurSect()];
			int x = fi.x - (True(g.FrmFlags & FRM_PGX) ? Twips(s.LeftMargin) : 0);
			int y = fi.y + (False(g.FrmFlags & (FRM_PGY | FRM_PARAY)) ? Twips(s.TopMargin) : 0);
			int flags = False(g.FrmFlags & FRM_PARAY) ? PFRAME_ABSOLUTE : 0;
			if (last >= 0 && e.text[last].fid > 0)
			{
				StrParaFrame o = e.ParaFrame[e.text[last].fid];
				if (o.ShapeType == 0 && o.x == x && o.y == y && o.width == fi.width && o.height == fi.height && o.flags == flags) return e.text[last].fid;
			}
			int fid = e.GetParaFrameSlot();
			StrParaFrame pf = e.ParaFrame[fid];
			pf.x = x; pf.y = y; pf.width = fi.width; pf.height = fi.height; pf.flags = flags; pf.ZOrder = fid;
			return fid;
		}

		internal int LineHdrFtr(ClsRtf rtf) { return GrpHf[rtf.GroupLevel]; }


		// A paragraph being read when a header or shape begins is set aside, and goes on after it.
		void HoldOpenLine(ClsRtf rtf)
		{
			SendRtfText(rtf);
			int last = e.TotalLines - 1;
			if (last < 0 || True(e.text[last].flags & ClsTe.PF_PARA)) return;
			HeldLine[rtf.GroupLevel] = e.text[last];
			e.text[last] = null;
			e.TotalLines--;
		}

		void RestoreHeldLine(int cg)
		{
			StrLine h = HeldLine[cg];
			if (h == null) return;
			HeldLine[cg] = null;
			e.InsertLines(e.TotalLines, 1);
			int l = e.TotalLines - 1;
			e.text[l] = h;
			for (int i = 0; h.tag != null && i < h.len && i < h.tag.Length; i++)
				for (int t = h.tag[i], k = 0; t != 0 && k < e.TotalCharTags; t = e.CharTag[t].next, k++) e.CharTag[t].line = l;
			e.CurLine = e.TotalLines;
		}

		// The last line read, when still open, ends its paragraph.
		void CloseOpenLine(ClsRtf rtf)
		{
			int last = e.TotalLines - 1;
			if (last < 0 || True(e.text[last].flags & ClsTe.PF_PARA)) return;
			AppendToLine(last, e.text[last].cid == 0 ? e.ParaChar : e.CellChar, LastFont());
			e.text[last].flags |= ClsTe.PF_PARA;
			e.text[last].pfmt = RtfParaId(rtf.group[rtf.GroupLevel], LineHdrFtr(rtf));
		}

		// A group ends (its text sent): a header, shape or shape text that it opened is closed.
		void EndSubGroup(ClsRtf rtf, StrRtfGroup g)
		{
			int cg = rtf.GroupLevel;
			int kind = GrpSub[cg];
			if (kind == 0) return;
			GrpSub[cg] = 0;
			CloseOpenLine(rtf);
			if (kind == SUB_SHPTXT) return;
			if (kind == SUB_HDR) MarkLine(cg, True(GrpHf[cg] & (ClsTe.PF_HDR | ClsTe.PF_FIRST_HDR)) ? HDR_END_CHAR : FTR_END_CHAR);
			else EndShape(cg);
			RestoreHeldLine(cg);
		}

		void ShapeProp(int dest, string v)
		{
			if (dest == DEST_SN) { ShpName = v; return; }
			if (ShpFid <= 0) return;
			StrParaFrame pf = e.ParaFrame[ShpFid];
			int n = ToInt(v);
			switch (ShpName)
			{
				case "shapeType": pf.ShapeType = pf.OrigShapeType = n; break;
				case "fillColor": pf.BackColor = ToColor(n); break;
				case "lineColor": pf.LineColor = ToColor(n); break;
				case "lineWidth": pf.LineWdth = n / 635; break;			// EMUs to twips
				case "fFilled": ShpFilled = n != 0; break;
				case "fLine": ShpLine = n != 0; break;
				case "lineDashing": if (n != 0) pf.flags |= 2048; else pf.flags &= ~2048; break;
				case "fFlipH": if (n != 0) pf.flags2 |= PFRAME2_FLIP_H; break;
				case "fFlipV": if (n != 0) pf.flags2 |= PFRAME2_FLIP_V; break;
			}
		}

		// The shape's frame: its box from the margin (x) and from its paragraph or the page (y);
		// flag 512 marks what DrawRectObject draws, 1024 a line around it. A text box is ShapeType
		// 202 with the shape it has as OrigShapeType.
		void EndShape(int cg)
		{
			int fid = ShpFid;
			ShpFid = 0;
			StrParaFrame pf = e.ParaFrame[fid];
			StrSect s = e.TerSect[CurSect()];
			pf.x = ShpLeft - (ShpBx == 1 ? Twips(s.LeftMargin) : 0);
			pf.y = ShpTop + (ShpBy == 2 ? Twips(s.TopMargin) : 0);
			if (ShpBy != 0) pf.flags |= PFRAME_ABSOLUTE;
			pf.width = Math.Max(0, ShpRight - ShpLeft);
			pf.height = Math.Max(0, ShpBottom - ShpTop);
			pf.FillPattern = ShpFilled ? 1 : 0;
			if (ShpLine) pf.flags |= 1024;
			if (ShpText)
			{
				pf.ShapeType = CDraw.SHPTYPE_TEXT_BOX;
				if (!e.draw.IsShapedTextBox(fid) && (ShpFilled || ShpLine)) pf.flags |= 512;
			}
			else pf.flags |= 512;
			if (e.TotalLines == 0 || e.text[e.TotalLines - 1].fid != fid)
			{
				int l = e.AppendLine(new char[] { e.ParaChar }, new int[] { LastFont() }, HdrFtrPara(cg), 0);
				e.text[l].fid = fid;
				e.text[l].flags |= ClsTe.PF_PARA | GrpHf[cg];
			}
		}
	}
}
