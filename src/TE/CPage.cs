using System;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace CalvoTia.TE
	{
	internal partial class CPage : COp
	{
		internal bool EndCellOnPage (int l, int PageNo, bool InPartTopRow, bool InPartBotRow, ref int CurCell,
			ref int MinCellHeight, ref int PageColHeight, ref int CurPgHeight, int CellHeight,
			ref bool RowSpanned, int BeginCurPgHeight, int PageAvailHeight, bool debug)
		{
		int i, j, k, CHt, SpanAdj;
		bool NeedToAdjCurPgHeight=false;

		// A cell whose end is already recorded returns at once, so the row and page heights are
		// not added a second time when the same cell is reached again.
		if (True (e.CellAux[CurCell].flags & CELL_AUX_END_SET)) return true;
		k = e.cell[CurCell].row;
		CHt = CellHeight;
		
		if (debug) {DbPrintf ("  ecop, CellHeight; ", CellHeight);}

		if (e.cell[CurCell].RowSpan > 1 || True (e.PfmtId[e.text[l].pfmt].flags & EPF_INSIDE_TABLE))
			{
			// adjust for parafrmaes
			int k1, i1;
			int NextParaBot;
			i1 = 0;
			for (k1=1; k1<e.TotalParaFrames; k1++)
				{
				if (e.ParaFrame[k1].InUse && e.ParaFrame[k1].CellId==CurCell && e.ParaFrame[k1].pict>0 &&
					True (e.ParaFrame[k1].flags & PFHF_IMAGE) && False (e.ParaFrame[k1].flags & PFHF_MASK_BG))
					{
					NextParaBot=TwipsToUnitY (e.ParaFrame[k1].height);
					if (NextParaBot > i1) i1=NextParaBot;
					}
				}
			// Only image paraframes anchored in this cell and not marked as background can make
			// the cell taller; the cell grows to the tallest such image.
			if(i1>CellHeight) CellHeight=i1;
			}
		// A cell with rotated text gets a floor of 720 twips (half an inch) in display units, or
		// one default font height when it is merged or row-spanning, and its height is then capped
		// at that minimum.
		if (e.cell[CurCell].TextAngle != 0)
			{
			if (MinCellHeight < TwipsToUnitY (720))
				{
				MinCellHeight = TwipsToUnitY (720);
				if (True (e.cell[CurCell].flags & CELL_MERGED_LEFT) || e.cell[CurCell].RowSpan > 1)
					MinCellHeight = e.PrtFont[0].height;
				}
			if (CellHeight > MinCellHeight) CellHeight = MinCellHeight;
			}

		// On the first page of a cell all first/last page values start equal; on a continuation
		// page (InPartTopRow) only the last-page values move forward.
		if (!InPartTopRow)
			{
			e.CellAux[CurCell].height = CellHeight;		// We need temporary to find out the biggest cell height and whether this page spanning rows
			e.CellAux[CurCell].FirstPageHt = CellHeight;
			e.CellAux[CurCell].LastPageHt = CellHeight;
			e.CellAux[CurCell].FirstPage = PageNo;
			e.CellAux[CurCell].LastPage = PageNo;
			}
		else
			{
			e.CellAux[CurCell].LastPageHt = CellHeight;
			e.CellAux[CurCell].LastPage = PageNo;
			}

		// The first cell of a row clears the row height and its height-set flag, so each later
		// cell only raises the height by comparison.
		if (!(e.cell[CurCell].PrevCell > 0))
			{
			e.TableRow[k].height = 0;
			tc.ResetUintFlag (ref e.TableAux[k].flags, TROW_HEIGHT_SET);
			}

		if (e.cell[CurCell].NextCell<=0 && e.TableRow[k].MinHeight<0 && e.TableRow[k].height==0 &&
			True (e.TableAux[k].flags & TROW_ALL_SPANNED_TABLE))
			{
			// this condition happen if the row spans next page and has the NEXT_PAGE_LINE condition.
			if (!InPartTopRow && !InPartBotRow)
				{
				int prev_row=0;
				int SpanningCell;
				for (j=e.TableRow[k].FirstCell; j>0; j=e.cell[j].NextCell)
					{
					SpanningCell = e.CellAux[j].SpanningCell;
					if (j == e.TableRow[k].FirstCell) prev_row=e.cell[SpanningCell].row;
					else if (prev_row==0 || prev_row!=e.cell[SpanningCell].row) {prev_row=0; break;}
					}
				if (prev_row==0 || False (e.TableAux[prev_row].flags & TROW_SAME_ROW_SPAN))
					{
					e.TableRow[k].height=TwipsToUnitY(-e.TableRow[k].MinHeight);
					}
				}
			}

		// A negative MinHeight means an exact row height, so the cell's own minimum is dropped and
		// the exact value is applied later.
		if (e.TableRow[k].MinHeight < 0) MinCellHeight = 0;

		// i is the working height this cell adds to its row: the larger of the minimum and the
		// measured height.
		i = MinCellHeight > CellHeight ? MinCellHeight : CellHeight;
		e.CellAux[CurCell].CurCellHeight = i;
		e.CellAux[CurCell].CurCellHeightPage = PageNo;
		// A row that begins on the same page and column as the row above it never ends above that
		// row.
		if (e.TableRow[k].PrevRow > 0)
			{
			int PrevRowAux = e.TableRow[k].PrevRow;
			if (e.TableAux[PrevRowAux].PageNo==PageNo && e.TableAux[PrevRowAux].ColNo==e.RepageCol &&
				e.TableAux[k].EndPgHeight < e.TableAux[PrevRowAux].EndPgHeight)
				{
				e.TableAux[k].EndPgHeight=e.TableAux[PrevRowAux].EndPgHeight;
				}
			}
		if (True (e.cell[CurCell].flags & CELL_MERGED_LEFT))
			{	// merged cell
			if (True (e.TableAux[k].flags & TROW_ALL_SPANNED_TABLE))
				{
				// In a row made only of merged cells, the first cell has already done the height
				// work; the last cell also brings the page height up to where the previous row
				// ended.
				i = 0;		// we did our height calcs on the first cell. No more needed.
				if (!(e.cell[CurCell].NextCell>0))
					{
					int k1, k2;
					k1=e.TableRow[k].PrevRow;
					if (k1>0)
						{
						if (CurPgHeight < e.TableAux[k1].EndPgHeight)
							{
							int PrevCurPgHeight=CurPgHeight;
							CurPgHeight = e.TableAux[k1].EndPgHeight;
							k2=GetRowPageColHeight (k1, PageNo, e.RepageCol);
							// If the page height had to move forward, the previous row's recorded
							// page-column height grows by the same distance so the two stay in
							// step.
							if (k2 < CurPgHeight-PrevCurPgHeight)
								{
								SetRowPageColHeight (k1, PageNo, e.RepageCol, CurPgHeight-PrevCurPgHeight);
								}
							}
						if (PageColHeight<e.TableAux[k1].EndPageColHeight)
							PageColHeight=e.TableAux[k1].EndPageColHeight;
						if (debug) {DbPrintf ("  ecop2, for this last all spanneed row, set to previous row cph:", CurPgHeight);}
						}
					}
				}
			else if (IsLastSpannedCell (CurCell))
				i = GetLastSpannedCellHeight (CurCell, out SpanAdj, PageNo);	// can be negative
			else i=0;
			}
		else if (e.cell[CurCell].RowSpan > 1)
			{
			if (True (e.TableAux[k].flags & TROW_SAME_ROW_SPAN))
				{
				if (!InPartTopRow && !InPartBotRow)
					{
					int k1=TwipsToUnitY (e.CellAux[CurCell].MinHeightWithBotPad);
					if (k1 < 0) i = -k1; else if (k1 > 0 && i < k1) i=k1;
					}
				}
			else if (e.TableRow[k].MinHeight != 0)
				{
				for (j=e.TableRow[k].FirstCell; j>0; j=e.cell[j].NextCell) if (j != CurCell && False(e.cell[j].flags & CELL_MERGED_LEFT)) break;
				if (j < 0) i=Math.Abs (TwipsToUnitY (e.TableRow[k].MinHeight));
				else i=0;
				}
			else i=0;
			// Following condition was added for supporting Word docx spanning directive
			int rs=e.cell[CurCell].RowSpan, m2=e.cell[CurCell].row;
			// This walks RowSpan-1 rows down to the last row the span covers, e.g. RowSpan 3 from
			// row 5 reaches row 7, and records the current page height as that row's lowest end.
			for (; m2>0 && rs>1; m2=e.TableRow[m2].NextRow) rs--;
			if (m2 > 0)
				{
				e.TableAux[m2].MinEndY = CurPgHeight;		// We need this since not all spanned rows gives adjects this value
				if (debug) {DbPrintf ("  ecop3, MinEndY for the spanned row: %d set to: %d", m2, e.TableAux[m2].MinEndY);}
				}
			// End of condition
			tc.ResetUintFlag (ref e.CellAux[CurCell].flags, CELL_TOUCHED_START_ADD_PAGE);
			// When every spanned row above lies on an earlier page, the spanning cell's height
			// counts toward this page's top-row height, and the page height is reset further down.
			if (AllSpannedRowsOnPrevPage (l, PageNo, k))
				{
				e.CellAux[CurCell].flags |= CELL_TOUCHED_START_ADD_PAGE;
				if (e.CellAux[CurCell].CurCellHeightPage == PageNo)
					{
					if (e.CellAux[CurCell].CurCellHeight > e.TableAux[k].TopRowHt)
						{
						e.TableAux[k].TopRowHt = e.CellAux[CurCell].CurCellHeight;
						i = e.CellAux[CurCell].CurCellHeight;
						NeedToAdjCurPgHeight=true;
						if (debug) {DbPrintf ("   ecop4, cur cell height added, trh: %d, tch: %d", e.TableAux[k].TopRowHt, i);}
						}
					}
				}
			if (AllSpannedRowsOnPrevPage2 (l, PageNo, CurCell))
				e.CellAux[CurCell].flags |= CELL_TOUCHED_START_ADD_PAGE;
			}
		else
			{	// not a merged cell
			// A positive row minimum is measured from the cell's top padding, so the padding is
			// added to the minimum.
			j = e.TableRow[k].MinHeight > 0 ? CellTopPad (CurCell) : 0;
			int l1 = TwipsToUnitY (e.CellAux[CurCell].MinHeightWithBotPad+j);
			// On a continuation page the minimum has already been met on the earlier page, so it
			// does not apply again.
			if (InPartTopRow) l1 = 0;
			// A negative minimum is an exact height and replaces i; a positive one only raises it.
			if (l1 < 0) i=-l1;
			else if (l1 > 0 && i < l1) i = l1;

			// following condition is added to avoid the anomaly in a table which starts as second line
			// in the page
			if (e.text[l].fid==0 && l1>0 && e.TableRow[k].MinHeight>0 &&
				e.TableAux[k].CurPgHeight == BeginCurPgHeight && e.TableAux[k].CurPgHeight + i > PageAvailHeight)
				{
				j=e.text[l].pfmt;
				if (False (e.PfmtId[j].flags & PAGE_HDR_FTR))
					{
					i=PageAvailHeight-e.TableAux[k].CurPgHeight;
					if (i < 0) i=0;
					}
				}
			if (debug) {OurPrintf ("    ecop4e, cr: ", k, "mh: ", e.TableRow[k].MinHeight, "tcph: ", e.TableAux[k].CurPgHeight, "rh: ", e.TableRow[k].height, "pah: ", PageAvailHeight);}
			if (e.text[l].fid==0 && e.TableRow[k].MinHeight>0 && e.TableAux[k].CurPgHeight == BeginCurPgHeight && e.TableAux[k].CurPgHeight + e.TableRow[k].height > PageAvailHeight)
				{
				j=e.text[l].pfmt;
				if (False (e.PfmtId[j].flags & PAGE_HDR_FTR))
					{
					e.TableRow[k].height=PageAvailHeight-e.TableAux[k].CurPgHeight;
					if (e.TableRow[k].height < i) e.TableRow[k].height = i;
					}
				}
			}

		if (e.cell[CurCell].RowSpan > 1) RowSpanned = true;

		if (UnitToTwipsY (MinCellHeight) > e.TableRow[k].MinPictHeight)
			e.TableRow[k].MinPictHeight = UnitToTwipsY (MinCellHeight);
		// The top/bottom part heights of a row that crosses pages are collected only from cells
		// that are not merged.
		if (False (e.cell[CurCell].flags & CELL_MERGED_LEFT))
			{
			if (InPartTopRow && e.TableRow[k].MinHeight > 0 && i < TwipsToUnitY (e.TableRow[k].MinHeight))
				{
				// following check is needed to avoid cell is not shown for the last page which has the same height cell
				if (!(TwipsToUnitY (e.TableRow[k].MinHeight) > e.PageInfo[PageNo].BodyHt))
					{
					for (j=e.TableRow[k].FirstCell; j>0; j=e.cell[j].NextCell) if (e.cell[j].RowSpan>1 || True(e.cell[j].flags & CELL_MERGED_LEFT)) break;
					if (!(j>0))		// no cells are ending this row
						{
						i = TwipsToUnitY (e.TableRow[k].MinHeight);
						// The minimum is forced only when no cell in the row spans or is merged,
						// and the row is then held at exactly that height.
						e.TableAux[k].flags |= ALLOW_MINHT_ONLY;		// Otherwise this row may grow and not at min height
						}
					}
				}
			if (InPartTopRow && e.TableAux[k].TopRowHt < i)
				{
				e.TableAux[k].TopRowHt = i;
				// The top part must reach at least down to where a taller spanning row has been
				// recorded to end.
				if (e.TableAux[k].MinEndY - e.TableAux[k].CurPgHeight > e.TableAux[k].TopRowHt)
					{
					e.TableAux[k].TopRowHt=e.TableAux[k].MinEndY - e.TableAux[k].CurPgHeight;
					if (debug) {DbPrintf ("  ecop5, TopRowHt adjusted for the taller spanning row, new TopRowHt: %d, MinEndY: %d, row begin cpg: %d",
						e.TableAux[k].TopRowHt, e.TableAux[k].MinEndY, e.TableAux[k].CurPgHeight);}
					}
				}
			if (InPartBotRow && e.TableAux[k].BotRowHt < i) e.TableAux[k].BotRowHt=i;
			if (InPartBotRow && e.TableAux[k].FirstPage==PageNo && e.TableAux[k].FirstPageHt< i) e.TableAux[k].FirstPageHt = i;
			if (InPartBotRow && e.TableAux[k].FirstPage==PageNo && e.TableAux[k].FirstPageHt< e.CellAux[CurCell].FirstPageHt)
				e.TableAux[k].FirstPageHt = e.CellAux[CurCell].FirstPageHt;
			// After the first cell, the first page's height is at least the row's height.
			if (InPartBotRow && e.cell[CurCell].PrevCell > 0 && e.TableRow[k].height> e.TableAux[k].FirstPageHt)
				e.TableAux[k].FirstPageHt=e.TableRow[k].height;
			if (InPartTopRow && e.TableAux[k].TopRowHt < e.TableRow[k].height && e.TableRow[k].MinHeight != 0 && e.cell[CurCell].RowSpan == 1 && e.TableRow[k].height > i)
				e.TableAux[k].TopRowHt = e.TableRow[k].height;
			// Following condition keeps rows from being added at the page top.
			if (InPartTopRow)
				{
				bool AddSpannedRowsHt = true;
				int k1;
				for (k1=l+1; k1<e.TotalLines; k1++)
					{
					if (e.text[k1].cid == 0 || e.cell[e.text[k1].cid].level < e.cell[CurCell].level) break;
					if (e.cell[e.text[k1].cid].level > e.cell[CurCell].level) continue;
					if (LineInfo (k1, LF_ROW_END) && e.text[k1].page<PageNo) break;
					if (e.text[k1].page<PageNo) continue;
					AddSpannedRowsHt = false;
					break;
					}
				if (AddSpannedRowsHt)
					{
					for (j=e.cell[CurCell].NextCell; j>0; j=e.cell[j].NextCell)
						{
						if (e.CellAux[j].SpanningCell>0)
							{
							int k2=e.CellAux[j].SpanningCell;
							if (e.CellAux[k2].LastSpannedCell==j)
								{
								if (e.CellAux[k2].CurCellHeightPage==PageNo)
									{
									if (e.CellAux[k2].CurCellHeight > e.TableAux[k].TopRowHt)
										{
										e.TableAux[k].TopRowHt=e.CellAux[k2].CurCellHeight;
										}
									}
								}
							}
						}
					}
				}
			}
		// A row with a minimum height that is split across pages starts its height again from its first cell.
		if ((InPartBotRow || InPartTopRow) && e.cell[CurCell].PrevCell <=0 && e.TableRow[k].MinHeight>0) e.TableRow[k].height=0;
		int j1;
		if (True (e.TableAux[k].flags & TROW_ALL_SPANNED_PGSPAN) && True (e.cell[CurCell].flags & CELL_MERGED_LEFT))
			{
			j1=e.CellAux[CurCell].SpanningCell;
			// A merged cell whose spanning cell started on an earlier page and ends on this one
			// adds no height here.
			if (e.CellAux[j1].FirstPage < PageNo && e.CellAux[j1].LastPage == PageNo) i=0;
			}

		if (e.TableRow[k].height < i) e.TableRow[k].height=i;
		e.cell[CurCell].LastLine=l;
		e.CellAux[CurCell].flags |= CELL_END_SET;
		// Find out whether all the cells are completed and update end page height.
		bool UpdateEndPgHeight = false;
		// The row's end height is updated only by a cell that closes the row: a plain cell with no
		// span, or a merged cell that is the last one of its merge.
		if (True (e.cell[CurCell].flags & CELL_MERGED_LEFT))
			{
			if (True (e.cell[CurCell].flags & CELL_MERGED_RIGHT)) UpdateEndPgHeight = true;
			}
		else if (e.cell[CurCell].RowSpan == 1) UpdateEndPgHeight = true;
		if (UpdateEndPgHeight)
			{
			if (e.TableAux[k].EndPgHeight < CurPgHeight) e.TableAux[k].EndPgHeight = CurPgHeight;
			if (e.TableAux[k].EndPageColHeight < PageColHeight) e.TableAux[k].EndPageColHeight = PageColHeight;
			}
		// For a nested table in a table with a row spanning cell, the next page height is adjusted
		// from the table top row, because the previous page overflowed although the page contains
		// enough room.
		if (True (e.cell[CurCell].flags & CELL_MERGED_LEFT))
			{
			if (True (e.cell[CurCell].flags & CELL_MERGED_RIGHT))
				{
				if (e.CellAux[CurCell].CurHeightPg == PageNo)
					{
					j1=e.CellAux[CurCell].SpanningCell;
					if (e.CellAux[j1].CurHeightPg == PageNo)
						{
						int k2=e.CellAux[j1].CurPgHeight, k1=e.CellAux[j1].CurPgColHeight;
						if (e.TableAux[k].EndPgHeight < k2) e.TableAux[k].EndPgHeight = k2;
						if (e.TableAux[k].EndPageColHeight < k1) e.TableAux[k].EndPageColHeight = k1;
						}
					}
				}
			}

		e.CellAux[CurCell].CurPgHeight=CurPgHeight;
		e.CellAux[CurCell].CurPgColHeight=PageColHeight;
		e.CellAux[CurCell].CurHeightPg=PageNo;
		if (debug) {DbPrintf ("   ecop6, tbl ht: ", e.TableRow[k].height, "cth: ", CHt, "cpg: ", CurPgHeight, "iptr: ", InPartTopRow, "ipbr: ", InPartBotRow, "trh: ", e.TableAux[k].TopRowHt);}
		// CHt holds the cell height as passed in, before the paraframe, rotated-text and minimum
		// adjustments, so only the measured text height is taken back off the running page and
		// column heights.
		PageColHeight-=CHt;
		CurPgHeight-=CHt;
		// Fix for regionsheights report incorrected due to emptypara & table in the same row with height
		if (CurPgHeight < e.TableAux[k].CurPgHeight && PageNo==e.TableAux[k].PageNo)
			CurPgHeight=e.TableAux[k].CurPgHeight;
		if (PageColHeight < e.TableAux[k].PageColHeight && PageNo==e.TableAux[k].PageNo)
			PageColHeight=e.TableAux[k].PageColHeight;

		if (InPartTopRow && !LineInfo (l, LF_ROW_END))
			{
			// j is found as the first later line that is not on an earlier page; when such a line
			// exists, the page height may be reset to begin after the row's top part.
			for (j=l+1; j<e.TotalLines; j++) if (!(e.text[j].page < PageNo)) break;
			if (j < e.TotalLines)
				{
				bool needToSwap = e.text[j-1].page<PageNo && LineInfo (j, LF_ROW_END);
				bool IsOverflow = false;
				if (NeedToAdjCurPgHeight) needToSwap = true;
				if (!needToSwap)
					{
					int k1=e.text[j].cid, k2=k1==0?0:e.cell[k1].row;
					int k3=e.cell[CurCell].level;
					// Only a line at the same or a lower nesting level, or a line in another row,
					// sends the row over onto the next page.
					if (k2==0 || e.cell[k1].level<=e.cell[CurCell].level || k!=LevelRow(k3,k2))
						{
						if (!(k==k2)) IsOverflow=needToSwap=true;
						}
					}
				// A spanning cell's text height is not used as a fallback for the top part height.
				if (e.cell[CurCell].RowSpan>1) CHt=0;
				if (debug) {DbPrintf ("   ecop7, updating page height: ", needToSwap);}
				if (needToSwap)
					{
					i = e.TableAux[k].TopRowHt;
					if (i==0) i=CHt;
					CurPgHeight = BeginCurPgHeight + i;
					PageColHeight=i;
					e.TableAux[k].flags |= ROW_BEGIN_HT_SET;
					}
				// The parent cell keeps the top height of the nested row that ran over, to be
				// added to it later.
				if (IsOverflow && e.cell[CurCell].ParentCell>0)
					{
					j1=e.cell[CurCell].ParentCell;
					e.CellAux[j1].NestedRowHeightNotYetAdded=e.TableAux[k].TopRowHt;
					}

				}
			}
		// The end height is carried up through each nesting level, and a row's lowest end
		// (MinEndY) only ever grows.
		for (j=CurCell; j>0; j=e.cell[j].ParentCell)
			{
			int k1=e.cell[j].row;
			int PrevEndY= e.TableAux[k1].MinEndY;		// will need to save and recover if required;
			// Following condition is needed because we are testing final cell on each row
			if (e.cell[j].RowSpan>1) {}		
			// following condition avoids the setting of MinEndY
			// when a cell is merged
			else if (True (e.cell[j].flags & CELL_MERGED_LEFT) && False (e.cell[CurCell].flags & CELL_MERGED_RIGHT) )
				{continue; }
			else
				{
				if (e.TableAux[k1].MinEndY < e.TableAux[k].EndPgHeight) e.TableAux[k1].MinEndY=e.TableAux[k].EndPgHeight;
				// For an exact height row, the lowest end is capped at the row's start plus that
				// exact height, but it never drops below its earlier value.
				if (e.TableRow[k1].MinHeight<0)
					{
					int k2;
					k2=TwipsToUnitY (-e.TableRow[k1].MinHeight);
					if (e.TableAux[k1].MinEndY - e.TableAux[k1].CurPgHeight > k2)
						e.TableAux[k1].MinEndY=k2+e.TableAux[k1].CurPgHeight;
					}
				if (e.TableAux[k1].MinEndY < PrevEndY) e.TableAux[k1].MinEndY=PrevEndY;
				if (debug) {DbPrintf ("  ecop9, row: %d, lvl: %d, min-end-y:  %d, cph: %d", k1, e.cell[j].level, e.TableAux[k1].MinEndY, CurPgHeight);}
				}
			}
		// CurCell is cleared to tell the caller that no cell is open any longer.
		CurCell = 0;
		return true;
		}

	/// <summary>
	/// This returns true when every cell in the row has run over, counting a merged cell as done
	/// when its spanning cell has run over or has already ended; an empty row also returns true.
	/// </summary>
	internal bool AllCellsOverflow (int CurRowId)
		{
		int i, j;
		for (i=e.TableRow[CurRowId].FirstCell; i>0; i=e.cell[i].NextCell)
			{	// check whether all the cells are not failed
			if (False (e.CellAux[i].flags & CELL_OVERFLOW))
				{
				if (True (e.cell[i].flags & CELL_MERGED_LEFT))
					{
					j=e.CellAux[i].SpanningCell;
					if (j > 0)
						{
						if (True (e.CellAux[j].flags & CELL_OVERFLOW)) continue;
						// No need to break since right cell may not be finished
						if (True (e.CellAux[j].flags & CELL_END_SET)) continue;
						}
					}
				break;
				}
			}
		return !(i>0);
		}
	/// <summary>
	/// This sets the row's span flags again from its cells: same span on every cell, all merged,
	/// none plain, and all sharing one spanning cell. It returns whether every cell has the same
	/// span.
	/// </summary>
	internal bool SetSameRowSpan (int CurCell)
		{
		int i;
		int RowId=e.cell[CurCell].row;
		tc.ResetUintFlag (ref e.TableAux[RowId].flags, TROW_SAME_ROW_SPAN+TROW_ALL_SPANNED_TABLE+TROW_ALL_SPANNED_PGSPAN+ROW_CELLS_LESS_THAN_TBL_COL);
		for (i=e.TableRow[RowId].FirstCell; i>0; i=e.cell[i].NextCell)
			{
			if (!(e.cell[i].RowSpan==e.cell[CurCell].RowSpan)) break;
			if (!(True (e.cell[i].flags & CELL_MERGED_LEFT)==True (e.cell[CurCell].flags & CELL_MERGED_LEFT))) break;
			}
		if (!(i>0))
			{
			e.TableAux[RowId].flags |= TROW_SAME_ROW_SPAN;
			}
		for (i=e.TableRow[RowId].FirstCell; i>0; i=e.cell[i].NextCell) if (False (e.cell[i].flags & CELL_MERGED_LEFT)) break;
		if (!(i>0))
			{
			e.TableAux[RowId].flags |= TROW_ALL_SPANNED_TABLE;
			}
		for (i=e.TableRow[RowId].FirstCell; i>0; i=e.cell[i].NextCell)
			{
			if (e.cell[i].RowSpan == 1 && False (e.cell[i].flags & CELL_MERGED_LEFT)) break;
			}
		if (!(i>0))
			{
			e.TableAux[RowId].flags |= TROW_ALL_SPANNED_PGSPAN;
			}
		if (True (e.TableAux[RowId].flags & TROW_ALL_SPANNED_TABLE))
			{
			for (i=e.TableRow[RowId].FirstCell; i>0; i=e.cell[i].NextCell)
				if (!(e.CellAux[i].SpanningCell == e.CellAux[CurCell].SpanningCell)) break;
			if (!(i>0)) e.TableAux[RowId].flags |= ROW_CELLS_LESS_THAN_TBL_COL;	// this check is to avoid 1st condition from being
			}																		//triggered when the column count are not equal for each row
		return True (e.TableAux[RowId].flags & TROW_SAME_ROW_SPAN);
		}

	internal bool RowHasSpannedCells (int CurRowId)
		{
		for (int j=e.TableRow[CurRowId].FirstCell; j>0; j=e.cell[j].NextCell)
			if (True (e.cell[j].flags & CELL_MERGED_LEFT)) return true;
		return false;
		}



	/// <summary>
	/// This points every character tag on the line back to that line. The tag lists end at zero,
	/// and the page number is not used.
	/// </summary>
	internal bool UpdateBookmark (int line, int PageNo)
		{
		if (e.text[line].tag==null) return true;
		ushort [] aTag = e.text[line].tag;
		int k, n;
		int len=e.text[line].len;
		for (k=0; k<len; k++)
			{
			n=aTag[k];
			while (n!=0)
				{
				e.CharTag[n].line=line;
				n=e.CharTag[n].next;
				}
			}
		return true;
		}

	/// <summary>
	/// The repeated header height for a page comes from adding the heights of each distinct header
	/// row found above the page's first line, walking back while the lines remain inside a table.
	/// </summary>
	internal bool CalcTblHdrHt (int PageNo)
		{
		int i, PrevCellRow;
		PrevCellRow=0;
		e.PageInfo[PageNo].TblHdrHt=0;
		e.PageInfo[PageNo].TblHdrFirstLine=e.PageInfo[PageNo].TblHdrLastLine=-1;
		int TblHdrFirstLine, TblHdrLastLine, LastLineRow, FirstLineRow;
		TblHdrFirstLine=TblHdrLastLine=-1;
		LastLineRow=FirstLineRow=-1;
		i=e.PageInfo[PageNo].FirstLine-1;
		if (PageNo==0 || i<0 || e.HtmlMode || e.TerArg.FittedView) return true;
		// The header is only needed when the page opens inside a table, and a line above the page
		// must exist.
		if (e.text[e.PageInfo[PageNo].FirstLine].cid==0) return true;
		int k2 = e.text[i].cid;
		int k3= e.cell[k2].row;
		if (k2==0) return true;
		while (!(i<0))
			{
			k2 = e.text[i].cid;
			if(k2==0)break;
			// Lines in nested tables are mapped to their top-level cell, so that header rows are
			// judged on the outer table.
			if (e.cell[k2].level>0) k2=LevelCell (0, -k2);
			k3= e.cell[k2].row;
			if (True (e.TableRow[k3].flags & THDR_ROW))
				{
				int k4=e.TableRow[k3].PrevRow;		// Header row may not be the top most
				// A header row that sits below a row that is not a header starts a later header
				// block, so the totals gathered so far are thrown away.
				if (k4 > 0 && False (e.TableRow[k4].flags & THDR_ROW))
					{	// Resetting
					LastLineRow=FirstLineRow=-1;
					e.PageInfo[PageNo].TblHdrHt=0;
					PrevCellRow=0;
					i--;
					continue;
					}
				if (LastLineRow==-1) LastLineRow=i;		// LastLinw is 1st row that we see
				FirstLineRow=i;
				if (!(k3==PrevCellRow))
					{
					e.PageInfo[PageNo].TblHdrHt+=e.TableRow[k3].height;
					PrevCellRow=k3;
					}
				}
			i--;
			}
		e.PageInfo[PageNo].TblHdrFirstLine=FirstLineRow;
		e.PageInfo[PageNo].TblHdrLastLine=LastLineRow;
		if (FirstLineRow==-1)
			{
			e.PageInfo[PageNo].TblHdrFirstLine=TblHdrFirstLine;
			e.PageInfo[PageNo].TblHdrLastLine=TblHdrLastLine;
			}
		return true;
		}

	/// <summary>
	/// This is the same header height walk as CalcTblHdrHt, but it begins at line i and returns the
	/// total instead of storing it. HdrOnPrevPage is set when a header line lies on an earlier
	/// page.
	/// </summary>
	internal int CalcTblHdrHtForCol (int PageNo, int i, ref bool HdrOnPrevPage)
		{
		int PrevCellRow=0;
		int tCurPgHeight=0;
		int k;
		// Following code was added for HeaderLastLine value set for a col.
		if (i<0 || i>=e.TotalLines || e.HtmlMode || e.TerArg.FittedView) return 0;
		k=e.text[i].cid;		 
		if (k==0) return 0;
		k= e.cell[k].row;
		HdrOnPrevPage=false;
		while (!(i<0))
			{
			k = e.text[i].cid;
			if(k==0)break;
			if (e.cell[k].level>0) k=LevelCell (0, -k);
			k= e.cell[k].row;
			if (True (e.TableRow[k].flags & THDR_ROW))
				{
				int PrevRow=e.TableRow[k].PrevRow;
				if (e.text[i].page<PageNo) HdrOnPrevPage=true;
				if (PrevRow > 0 && False (e.TableRow[PrevRow].flags & THDR_ROW))
					{
					tCurPgHeight=0;
					PrevCellRow=0;
					i--;
					continue;
					}
				if (!(k==PrevCellRow))
					{
					tCurPgHeight+=e.TableRow[k].height;
					PrevCellRow=k;
					}
				}
			i--;
			}
		return tCurPgHeight;
		}

	/// <summary>
	/// This property returns the PrintBlankPageBefore info of the given number (0-based).
	/// </summary>
	/// <param name="page">Page number.</param>
	/// <returns></returns>
	public bool TerPrintBlankPageBefore (int page)
		{
		if (!e.IsHandleCreated && !e.TerCreateControl ()) return false;
		if (page < 0 || page >= e.TotalPages) return false;
		return True (e.PageInfo[page].flags & PGF_PRINT_EVEN_PAGE_BF);
		}

	/// <summary>
	/// If this property is called after loading the document but before calling *TerRepaginate()* method,
	/// the wrapping width (not width of the client area but smaller) is expanded such that the document fits
	/// exactly on each page (if possible).
	/// The method must be called before initial repaginate.
	/// </summary>
	/// <param name="repaint">Must repaint the pages.</param>
	/// <returns>false if the *repaginate* method was previously called. Otherwise this method is always successful.</returns>
	public bool TerExpandWidthToFit (bool repaint)
		{
		int i, j;
		int Width=0;
		int SectWidth;
		bool Expanded=false;

		if (!e.IsHandleCreated) e.TerCreateControl ();
		// The width needed is the widest table row, which is its indent plus all its cell widths,
		// in twips.
		for (i=0; i< e.TotalTableRows; i++)
			{
			SectWidth=e.TableRow[i].indent;
			for (j=e.TableRow[i].FirstCell; j>0; j=e.cell[j].NextCell) SectWidth+=e.cell[j].width;
			if (Width < SectWidth) Width = SectWidth;
			}
		for (i=0; i<e.TotalSects; i++)
			{
			SectWidth=(int)((e.TerSect1[i].PgWidth-e.TerSect[i].LeftMargin-e.TerSect[i].RightMargin)*ONE_INCH_TWIPS);
			// A section that is too narrow has its paper widened; for landscape the paper height
			// is changed, since the page is turned.
			if (Width > SectWidth)
				{
				double PprWidth=Width/(float)ONE_INCH_TWIPS + e.TerSect[i].LeftMargin + e.TerSect[i].RightMargin;
				if (e.TerSect[i].IsPortrait) e.TerSect[i].PprWidth = PprWidth;
				else e.TerSect[i].PprHeight=PprWidth;
				e.TerSect[i].PprKind = PaperKind.Custom;
				Expanded = true;
				}
			}
		if (Expanded) e.TerRepaginate (repaint);
		return true;
		}

	/// <summary>
	/// Returns *true* if the *PageNo* contains no data (only empty cells are allowed). *false* otherwise.
	/// </summary>
	/// <param name="PageNo">Page number (0-based).</param>
	/// <returns>*true* if the *PageNo* contains no data (only empty cells are allowed). *false* otherwise</returns>
	public bool TerIsBlankPage (int PageNo)
		{
		int i, j;
		if (!e.IsHandleCreated) e.TerCreateControl ();
		// The page is blank when every line on it is empty, holding only spaces and control
		// characters, is not in a frame, and any cell it sits in has no border, no shading and a
		// white background.
		for (i=e.PageInfo[PageNo].FirstLine; i<=e.PageInfo[PageNo].LastLine; i++)
			{
			if (i>=e.TotalLines) continue;
			if (!(e.text[i].page==PageNo)) continue;
			if (e.text[i].fid>0) break;
			if (e.text[i].cid>0)
				{
				int cj=e.text[i].cid;
				if (e.cell[cj].border != 0) break;
				if (e.cell[cj].shading != 0) break;
				if (!IsSameColor (e.cell[cj].BackColor, tc.CLR_WHITE)) break;
				}
			if (!(e.text[i].len < 1))
				{
				char [] c=e.text[i].txt;
				int len=e.text[i].len;
				for (j=0; j< len; j++)
					{
					if ((c[j]==' ' || c[j]<' ') && c[j]!=FORMULA_CHAR) continue; else break;
					}
				if (j < len) break;
				}
			}
		return i>e.PageInfo[PageNo].LastLine;
		}

	/// <summary>
	/// Returns the value of a page parameter given the page number (0-based) nad parameter type (PAGE_PAR_XXX).
	/// Typically used by an application to know a page parameter since these values cannot be seen by the control interface.
	/// </summary>
	/// <param name="PageNo">Page number (0-based)</param>
	/// <param name="type">Type (PAGE_PAR_XXX).</param>
	/// <returns></returns>
	public int TerGetPageParam (int PageNo, int type)
		{	// This can return negative numbers when no body is available.
		if (!e.IsHandleCreated) e.TerCreateControl ();
		// A negative page number means the current page.
		if (PageNo < 0) PageNo = e.CurPage;
		if (type==PAGE_PAR_FLAGS) return e.PageInfo[PageNo].flags;
		else if (type==PAGE_PAR_FIRST_LINE) return e.PageInfo[PageNo].FirstLine;
		else if (type==PAGE_PAR_LAST_LINE) return e.PageInfo[PageNo].LastLine;
		else if (type==PAGE_PAR_PAGE_NO) return PageNo;
		else if (type==PAGE_PAR_DISP_NO) return e.PageInfo[PageNo].DispNbr;
		else if (type==PAGE_PAR_SECT) return e.PageInfo[PageNo].TopSect;
		else
			{
			tc.StrHdrFtr hdrsect, ftrsect;
			int i, k, TopSect;
			if (type==PAGE_PAR_HEADER)
				{
				// The section is looked up from the page's first line number.
				TopSect = e.PageInfo[PageNo].FirstLine;
				RecreateSections ();
				k = GetSection (TopSect);
				if (PageHdrSect (PageNo, out hdrsect) < 0)
					return (int)(e.TerSect[k].TopMargin * ONE_INCH_TWIPS);
				else
					return UnitToTwipsY (hdrsect.height) + (int) (e.TerSect[k].HdrMargin * ONE_INCH_TWIPS);
				}
			else if (type==PAGE_PAR_FOOTER)
				{
				TopSect = e.PageInfo[PageNo].FirstLine;
				RecreateSections ();
				k = GetSection (TopSect);
				if (PageFtrSect (PageNo, out ftrsect) < 0)
					return (int)(e.TerSect[k].BotMargin * ONE_INCH_TWIPS);
				else
					return UnitToTwipsY (ftrsect.height) + (int) (e.TerSect[k].FtrMargin * ONE_INCH_TWIPS);
				}
			else if (type==PAGE_PAR_BODY_HEIGHT) return UnitToTwipsY (e.PageInfo[PageNo].BodyHt);
			else if (type==PAGE_PAR_BOTTOM_SPACE) return UnitToTwipsY (e.PageInfo[PageNo].BodyHt-e.PageInfo[PageNo].BodyTextHt);
			else
				{
				// Types 11 and 12 return the single character of the one-character header or
				// footer marker line found by looking back from the section's first line; 9999 is
				// returned for an unknown type.
				if (type==11)
					{
					if (PageHdrSect (PageNo, out hdrsect) < 0) return 0;
					i=hdrsect.FirstLine;
					for (; !(i<0); i--)
						{
						if (e.text[i].len==1 && True (e.text[i].flags & LFLAG_HDRS_FTRS)) return e.text[i].txt[0];
						}
					}
				else if (type==12)
					{
					if (PageFtrSect (PageNo, out hdrsect) < 0) return 0;
					i=hdrsect.FirstLine;
					for (; !(i<0); i--)
						{
						if (e.text[i].len==1 && True (e.text[i].flags & LFLAG_HDRS_FTRS)) return e.text[i].txt[0];
						}
					}
				return 9999;
				}
			}
		}

	/// <summary>
	/// This property returns the page number of the given paragraph (line) number (0-based).
	/// </summary>
	/// <param name="LineNo">Paragaraph number.</param>
	/// <returns></returns>
	public int TerPageFromLine (int LineNo)
		{
		if (!e.IsHandleCreated) e.TerCreateControl ();
		return PageFromLine (LineNo, -1);
		}
	}//class CPage
	}//namespace
