/*
 * Reads table rows, table cells, single special characters and Unicode characters from an RTF
 * stream into the table and text arrays. BeginRtfTable may first end a pending line with a
 * paragraph character and sets the group's table level, then calls SetRtfRowDefault, which reuses
 * or allocates the current row slot and clears the group's per-cell attributes. CreateRtfCell runs
 * at each cell boundary: it starts a row through BeginRtfTable when none is current, finds or
 * allocates a cell, moves the group's pending cell attributes into it, and derives its x position
 * and width from rtf.IntParam and rtf.PrevCellX. SendRtfSpecChar and DoRtfUnicodeChar push
 * rtf.OutBuf through SendRtfText around each character, temporarily swapping the group's character
 * sets or high typeface, with CharLang and the glyph helpers deciding where those flushes happen.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace CalvoTia.TE
{
	using static tc;

	internal partial class CRtfr : COp
	{
		/// <summary>
		/// Prepares the current table row to receive row-default settings; every return shown is
		/// true, including when the load is canceled or aborted, in which case table state is left
		/// untouched.
		/// </summary>
		internal bool SetRtfRowDefault(ClsRtf rtf, StrRtfGroup[] group, int CurGroup)
		{
			if (True(rtf.flags & (ClsRtf.RTF_CANCELED | ClsRtf.RTF_ABORT))) return true;

			int row;               // current or extra table row
			int nextRow;
			int prevCell;
			bool decr_row_pending;
			int x;
			bool morecells;
			int curlevel, parentlevel;

			// When inserting at an existing cell outside a column paste, a starting cell at the
			// same level as the current parent cell (or level 0 with no current cell) means the
			// row is not nested, so the current row and cell are dropped and the group leaves
			// table mode.
			if (rtf.InitialCell > 0 && !rtf.PastingColumn)
			{
				curlevel = e.cell[rtf.InitialCell].level;
				parentlevel = (e.RtfCurCellId > 0 ? e.cell[e.RtfCurCellId].level : 0);
				if (curlevel == parentlevel)
				{
					e.RtfCurRowId = e.RtfCurCellId = 0;
					group[CurGroup].InTable = false;
				}
			}

			// A row left open earlier is deleted first, and OpenRowId is cleared so CreateRtfCell
			// cannot resume it.
			if (rtf.OpenRowId > 0) DeleteRtfRow(rtf, rtf.OpenRowId);
			rtf.OpenRowId = 0;

			// CELL_ROW_DEFAULT is set at the end of this method, so this branch runs when the same
			// row receives row defaults again: its cells are kept, only the group's cell
			// attributes and the row's padding are reset, and the row is marked in use.
			if (True(e.TableAux[e.RtfCurRowId].flags & ClsTe.CELL_ROW_DEFAULT))                                 // Table row default
			{
				// Skips leading cells flagged CELL_DEFAULT; x stops on the first non-default cell,
				// or on 0 or a negative link when the chain runs out.
				for (x = e.TableRow[e.RtfCurRowId].FirstCell; x > 0 && True(e.cell[x].flags & ClsTe.CELL_DEFAULT); x = e.cell[x].NextCell) ;
				// RtfLastCellX becomes the cell just before that first non-default cell, or 0 when
				// it is first or absent, so CreateRtfCell's next lookup (FirstCell or NextCell of
				// RtfLastCellX) lands on it.
				if (x <= 0 || e.cell[x].PrevCell <= 0) e.RtfLastCellX = 0; else e.RtfLastCellX = e.cell[x].PrevCell;

				// Border entries 0 to 20 are cleared; CreateRtfCell reads entries 4 to 7 as the
				// cell's left, right, top and bottom borders.
				for (x = 0; x < 21; x++)                             // Reset cell attributes
				{
					group[CurGroup].BorderWidth[x] = 0;
					group[CurGroup].BorderColor[x] = CLR_AUTO;
				}
				group[CurGroup].CellShading = 0;
				group[CurGroup].CellPatBC = CLR_WHITE;
				group[CurGroup].CellPatFC = Color.Black;
				group[CurGroup].CellColSpan = 1;
				group[CurGroup].TextAngle = 0;
				group[CurGroup].CellBorderType = ClsTe.REGION_CENTER;
				group[CurGroup].ClLeftPad = group[CurGroup].ClTopPad = group[CurGroup].ClRightPad = group[CurGroup].ClBotPad = -1;
				group[CurGroup].ClPadFlags = 0;

				// CELL_INUSE makes CreateRtfCell walk this row's existing cells instead of
				// allocating new ones.
				e.TableAux[e.RtfCurRowId].flags |= ClsTe.CELL_INUSE;                            // Use default row values for next cells

				e.TableRow[e.RtfCurRowId].CellMargin = 0;
				e.TableRow[e.RtfCurRowId].AddedIndent = 0;
				e.TableRow[e.RtfCurRowId].LeftPad = e.TableRow[e.RtfCurRowId].TopPad = e.TableRow[e.RtfCurRowId].RightPad = e.TableRow[e.RtfCurRowId].BotPad = -1;

				return true;
			}

			row = e.RtfCurRowId;

			// An existing current row is reused: an empty row keeps its cells and is marked in
			// use, while other rows lose every non-default cell.
			if (row > 0)                                          // Start new table row
			{
				decr_row_pending = false;
				if (True(e.TableAux[row].flags & ClsTe.CELL_EMPTY_ROW))
				{
					e.TableAux[row].flags |= ClsTe.CELL_INUSE;
				}
				else
				{
					x = e.TableRow[row].FirstCell;
					while (x > 0)
					{
						// NextCell of x is read after RemoveCell(x), so the walk depends on the
						// removed cell still holding its forward link.
						if (False(e.cell[x].flags & ClsTe.CELL_DEFAULT))
							RemoveCell(x);
						x = e.cell[x].NextCell;
					}
				}

				// With no cells left, the slot is rebuilt from fresh structures; the previous and
				// next row links are saved first (prevCell holds the previous row here) and
				// restored so the row chain stays linked.
				if (!(e.TableRow[row].FirstCell > 0))
				{
					// Reset the row

					prevCell = e.TableRow[row].PrevRow;
					nextRow = e.TableRow[row].NextRow;
					e.TableRow[row] = new StrTableRow();
					e.TableRow[row].init();
					e.TableAux[row] = new StrTableAux();
					e.TableRow[row].InUse = true;
					e.TableRow[row].PrevRow = prevCell;
					e.TableRow[row].NextRow = nextRow;
					e.TableRow[row].flags = ResetUintFlag(ref e.TableRow[row].flags, ClsTe.ROW_HAS_SPLIT);

					e.TableRow[row].CellMargin = 0;
					e.TableRow[row].AddedIndent = 0;
					e.TableRow[row].LeftPad = e.TableRow[row].TopPad = e.TableRow[row].RightPad = e.TableRow[row].BotPad = -1;
					e.TableAux[row].RowBand = -2;
				}

				// During a column paste into an existing cell the row's minimum height is kept; in
				// every other case it is cleared for the new row definition.
				decr_row_pending = (rtf.InitialCell > 0 && rtf.PastingColumn);

				if (!decr_row_pending)
					e.TableRow[row].MinHeight = 0;
			}
			else if ((row = GetTableRowSlot()) > 0)                                // Start new table row
			{
				e.TableRow[row].InUse = true;
				prevCell = e.RtfCurRowId;
				e.RtfCurRowId = row;
				if (prevCell > 0)
				{
					e.TableRow[prevCell].NextRow = row;
					e.TableRow[row].PrevRow = prevCell;
				}
				else e.TableRow[row].PrevRow = -1;
				e.TableRow[row].FirstCell = -1;
				e.TableRow[row].NextRow = -1;

				e.TableRow[row].CellMargin = 0;
				e.TableRow[row].AddedIndent = 0;
				e.TableRow[row].LeftPad = e.TableRow[row].TopPad = e.TableRow[row].RightPad = e.TableRow[row].BotPad = -1;
				e.TableAux[row].RowBand = -2;
				group[CurGroup].RowBand = -2;

				// A pending delete-table-row request is consumed here; the new row is flagged
				// ROW_AUXDELETE only outside undo, when there is no initial cell or the table is
				// embedded, and when the lawyer-markup flag is off.
				if (True(rtf.flags1 & ClsRtf.RTF_DELETE_TABLE_ROW))
				{
					bool auxRow = ((rtf.InitialCell == 0 || rtf.EmbedTable) && False(e.TerFlags8 & ClsTe.TFLAG8_LAWYER_MARKUP));
					if (!e.InUndo && auxRow) e.TableRow[row].flags |= ClsTe.ROW_AUXDELETE;
					ResetUintFlag(ref rtf.flags1, ClsRtf.RTF_DELETE_TABLE_ROW);
				}
			}

			if (True(e.TerFlags7 & ClsTe.TFLAG7_DISABLE_CELL_SPLIT))
				e.TableRow[row].flow = 2;

			// For a column paste with a start column on a row that has ROW_HAS_SPLIT, RtfLastCellX
			// is walked forward by column spans so new cells follow the cells left of the paste
			// column; with InitTblCol 3 and single-span cells, col goes 3, 2, 1 and RtfLastCellX
			// stops on the third cell.
			morecells = (rtf.PastingColumn && rtf.InitTblCol >= 0 && True(e.TableRow[row].flags & ClsTe.ROW_HAS_SPLIT));
			// RtfCurCellId is cleared unless the row is an empty row, so CreateRtfCell records the
			// first cell it builds as the current cell.
			if (False(e.TableAux[row].flags & ClsTe.CELL_EMPTY_ROW)) e.RtfCurCellId = 0;
			e.RtfLastCellX = 0;
			if (morecells)
			{
				int col = rtf.InitTblCol;
				if (col > 0)
				{
					e.RtfLastCellX = e.TableRow[row].FirstCell;
					while (col > 1 && e.cell[e.RtfLastCellX].NextCell > 0)
					{
						col -= e.cell[e.RtfLastCellX].ColSpan;
						e.RtfLastCellX = e.cell[e.RtfLastCellX].NextCell;
					}
				}
			}

			// Same per-cell reset as the branch above, plus the table indent and row space-before
			// values held in the group.
			for (x = 0; x < 21; x++)                                 // Reset cell attributes
			{
				group[CurGroup].BorderWidth[x] = 0;
				group[CurGroup].BorderColor[x] = CLR_AUTO;
			}
			group[CurGroup].CellShading = 0;
			group[CurGroup].CellPatBC = CLR_WHITE;
			group[CurGroup].CellPatFC = Color.Black;
			group[CurGroup].CellColSpan = 1;
			group[CurGroup].TextAngle = 0;
			group[CurGroup].CellBorderType = ClsTe.REGION_CENTER;
			group[CurGroup].ClLeftPad = group[CurGroup].ClTopPad = group[CurGroup].ClRightPad = group[CurGroup].ClBotPad = -1;
			group[CurGroup].ClPadFlags = 0;
			group[CurGroup].TblInd = 0;
			group[CurGroup].TblIndType = 0;
			group[CurGroup].RowSpaceBef = 0;
			group[CurGroup].RowSpaceBefType = 0;
			// Setting CELL_ROW_DEFAULT is what sends a repeated call for this row into the early
			// branch; TableRead stops BeginRtfTable from suspending a later column paste.
			e.TableAux[e.RtfCurRowId].flags |= ClsTe.CELL_ROW_DEFAULT;                      // Table row default
			rtf.TableRead = true;
			return true;
		}

		/// <summary>
		/// Starts a table row from RTF; ResultCode is RC_ANCHOR when sending the inserted paragraph
		/// break fails and RC_TABLE when SetRtfRowDefault fails, while a suspended column paste
		/// returns false with ResultCode left at 0.
		/// </summary>
		internal bool BeginRtfTable(ClsRtf rtf, StrRtfGroup[] group, int CurGroup, out int ResultCode)
		{
			ResultCode = 0;
			if (True(group[CurGroup].FrmFlags & ClsTe.FRAME_IN_TABLE)) rtf.TableInFrame = true;
			group[CurGroup].RowColStyle = -1;
			// A paragraph character is inserted only when no cell is current, the input format is
			// at least FMT_RTFR but not FMT_JRTFR, no field is being read, and the previous line
			// has text outside any cell and ends in neither a paragraph nor a section break.
			if (e.RtfInput >= FMT_RTFR && e.RtfInput != FMT_JRTFR && False(rtf.flags1 & ClsRtf.RTF_IN_Field) &&
				 e.RtfCurCellId == 0 && e.CurLine > 0 && e.text[e.CurLine - 1].len > 0 && e.text[e.CurLine - 1].cid == 0 &&
				 False(e.text[e.CurLine - 1].flags & (ClsTe.PF_PARA | ClsTe.PF_SECTION)))
			{
				rtf.OutBuf += new string(e.ParaChar, 1);
				rtf.OutBufLen++;
				e.TerOpFlags3 |= ClsTe.TOPFLAG3_ALWAYS_PARA_BREAK;
				if (!SendRtfText(rtf))
				{
					ResultCode = RC_ANCHOR;
					return false;
				}
			}

			// A column paste needs table data first; if text was read before any table, reading is
			// suspended with a beep.
			if (rtf.PastingColumn && rtf.SomeTextRead && False(rtf.TableRead))
			{
				rtf.SuspendReading = true;
				MessageBeep(0);
				return false;
			}
			// Without a nest-row marker the level comes from RtfInitLevel, one deeper only for an
			// embedded table; for example, RtfInitLevel 1 gives level 1, or 2 when embedded.
			// SetRtfTblLevel runs only when the reader's level differs, and bit 128 of flags1
			// suppresses this adjustment and the next one.
			if (False(group[CurGroup].gflags & ClsTe.RG_NESTROW) && False(rtf.flags1 & 128))
			{
				group[CurGroup].level = e.RtfInitLevel + 1;
				if (!rtf.EmbedTable) group[CurGroup].level--;
				if (rtf.CurTblLevel != group[CurGroup].level) SetRtfTblLevel(rtf, CurGroup, group[CurGroup].level, rtf.CurTblLevel);
			}

			// A nested-cell marker keeps the group's own level and only brings rtf.CurTblLevel in
			// line with it.
			if (True(group[CurGroup].gflags2 & ClsTe.RG_NESTCELL2) && False(rtf.flags1 & 128))
			{
				if (rtf.CurTblLevel != group[CurGroup].level) SetRtfTblLevel(rtf, CurGroup, group[CurGroup].level, rtf.CurTblLevel);
			}

			if (!SetRtfRowDefault(rtf, group, CurGroup)) // Table row default
			{
				ResultCode = RC_TABLE;
				return false;
			}

			rtf.SkipSpaces = true;
			return true;
		}

		/// <summary>
		/// Finishes one cell from the attributes gathered in the group; it returns true even when
		/// cell slots run out (the load is then marked canceled), and returns PrintError's result
		/// when no row could be started.
		/// </summary>
		internal bool CreateRtfCell(ClsRtf rtf, StrRtfGroup[] group, int CurGroup)
		{
			int cell;
			int i;
			int lastwidth = 0;
			int lastFixWidth = 0;
			int origWidth, origFixWidth;
			int x;
			int ResultCode;
			bool newcell = false;

			// An auto width type is kept only on a row already flagged ROW_NO_CELLX; otherwise
			// both width fields are zeroed before being captured.
			if (group[CurGroup].clftsWidth == (int)ClsTe.A_WFMT_AUTO)
			{
				if (e.RtfCurRowId <= 0 || False(e.TableRow[e.RtfCurRowId].flags & ClsTe.ROW_NO_CELLX))
				{
					group[CurGroup].clftsWidth = 0;
					group[CurGroup].clwWidth = 0;
				}
			}
			// The pending width and width type are captured and cleared at once, so they apply to
			// this cell only, even when the method returns early below.
			lastwidth = origWidth = group[CurGroup].clwWidth;
			lastFixWidth = origFixWidth = group[CurGroup].clftsWidth;
			group[CurGroup].clwWidth = 0;
			group[CurGroup].clftsWidth = 0;

			if (True(rtf.flags & (ClsRtf.RTF_CANCELED | ClsRtf.RTF_ABORT))) return true;

			// With no current row, a row left open is resumed together with its current and last
			// cell; otherwise a new row is started.
			if (e.RtfCurRowId == 0)
			{
				if (rtf.OpenRowId > 0)
				{
					e.RtfCurRowId = rtf.OpenRowId;
					e.RtfCurCellId = rtf.OpenCellId;
					e.RtfLastCellX = rtf.OpenLastCellX;
				}
				else
				{
					if (!BeginRtfTable(rtf, group, CurGroup, out ResultCode)) return PrintError(ERR_TABLE, null);
				}
			}

			// Find an aux cell or create a cell

			cell = -1;
			// Cells are reused only on rows marked CELL_INUSE: the candidate is the first cell or
			// the one after RtfLastCellX, and a default cell found there is rejected so a new cell
			// is allocated instead.
			if (True(e.TableAux[e.RtfCurRowId].flags & ClsTe.CELL_INUSE))
			{
				if (e.RtfLastCellX == 0) cell = e.TableRow[e.RtfCurRowId].FirstCell;
				else
				{
					cell = e.cell[e.RtfLastCellX].NextCell;
					if (cell > 0 && True(e.cell[cell].flags & ClsTe.CELL_DEFAULT)) cell = -1;             // User cant use default cells
				}
			}

			if (!(cell > 0))
			{
				if (!((cell = GetCellSlot(false)) > 0))
				{
					PrintError(ERR_MAXCELL1, null);
					rtf.flags |= ClsRtf.RTF_CANCELED;
					return true;
				}
				newcell = true;
				e.cell[cell].InUse = true;

				e.cell[cell].row = e.RtfCurRowId;
				e.cell[cell].LastLine = e.cell[cell].FirstLine = -1;

				// Level defaults to one below the reader's table level; XML loads take the parent
				// cell and level from the group, other loads take the parent from the current cell
				// of the enclosing level.
				e.cell[cell].level = rtf.CurTblLevel - 1;
				int parentCell = 0;
				if (rtf.InXml)
				{
					e.cell[cell].ParentCell = parentCell = group[CurGroup].ParentCell;
					e.cell[cell].level = group[CurGroup].CellLevel;
				}
				else if (rtf.CurTblLevel > 0) e.cell[cell].ParentCell = parentCell = rtf.TblLevel[rtf.CurTblLevel - 1].CurCellId;
				if (e.HtmlMode) e.cell[cell].flags |= ClsTe.CELL_HTML;
				// Having a parent cell flags the parent's row as containing a nested table.
				if (parentCell > 0)
				{
					int iparentrow = e.cell[parentCell].row;
					e.TableRow[iparentrow].flags |= ClsTe.ROW_NESTED;
				}
				e.cell[cell].NextCell = e.cell[cell].PrevCell = -1;
			}

			// Cell margin is the largest of the row's cell margin and the group's top (6) and
			// bottom (7) border widths; for example, row margin 100 with borders 120 and 80 gives
			// 120.
			i = e.TableRow[e.RtfCurRowId].CellMargin;
			i = Math.Max(i, group[CurGroup].BorderWidth[6]);
			i = Math.Max(i, group[CurGroup].BorderWidth[7]);
			e.cell[cell].margin = i;

			// Each padding side comes from the cell keyword when its CLPAD flag is set, else from
			// the row when the row value is not negative, else -1.
			if (True(group[CurGroup].ClPadFlags & ClsTe.CLPAD_LEFT)) e.cell[cell].LeftPad = group[CurGroup].ClLeftPad;
			else if (e.TableRow[e.RtfCurRowId].LeftPad >= 0) e.cell[cell].LeftPad = e.TableRow[e.RtfCurRowId].LeftPad;
			else e.cell[cell].LeftPad = -1;

			if (True(group[CurGroup].ClPadFlags & ClsTe.CLPAD_RIGHT)) e.cell[cell].RightPad = group[CurGroup].ClRightPad;
			else if (e.TableRow[e.RtfCurRowId].RightPad >= 0) e.cell[cell].RightPad = e.TableRow[e.RtfCurRowId].RightPad;
			else e.cell[cell].RightPad = -1;

			if (True(group[CurGroup].ClPadFlags & ClsTe.CLPAD_TOP)) e.cell[cell].TopPad = group[CurGroup].ClTopPad;
			else if (e.TableRow[e.RtfCurRowId].TopPad >= 0) e.cell[cell].TopPad = e.TableRow[e.RtfCurRowId].TopPad;
			else e.cell[cell].TopPad = -1;

			if (True(group[CurGroup].ClPadFlags & ClsTe.CLPAD_BOT)) e.cell[cell].BotPad = group[CurGroup].ClBotPad;
			else if (e.TableRow[e.RtfCurRowId].BotPad >= 0) e.cell[cell].BotPad = e.TableRow[e.RtfCurRowId].BotPad;
			else e.cell[cell].BotPad = -1;

			// Group border entries 4 to 7 map to cell sides 0 to 3; a side's width is copied only
			// when non-zero while colors are always copied, and the group entries are then cleared
			// for the next cell.
			e.cell[cell].border = 0;
			if (True(group[CurGroup].BorderWidth[4])) e.cell[cell].border |= ClsTe.CB_LEFT;         // Set cell attributes
			if (True(group[CurGroup].BorderWidth[5])) e.cell[cell].border |= ClsTe.CB_RIGHT;
			if (True(group[CurGroup].BorderWidth[6])) e.cell[cell].border |= ClsTe.CB_TOP;
			if (True(group[CurGroup].BorderWidth[7])) e.cell[cell].border |= ClsTe.CB_BOTTOM;
			if (True(e.cell[cell].border & ClsTe.CB_LEFT)) e.cell[cell].BorderWidth[0] = group[CurGroup].BorderWidth[4];
			if (True(e.cell[cell].border & ClsTe.CB_RIGHT)) e.cell[cell].BorderWidth[1] = group[CurGroup].BorderWidth[5];
			if (True(e.cell[cell].border & ClsTe.CB_TOP)) e.cell[cell].BorderWidth[2] = group[CurGroup].BorderWidth[6];
			if (True(e.cell[cell].border & ClsTe.CB_BOTTOM)) e.cell[cell].BorderWidth[3] = group[CurGroup].BorderWidth[7];
			e.cell[cell].BorderColor[0] = group[CurGroup].BorderColor[4];
			e.cell[cell].BorderColor[1] = group[CurGroup].BorderColor[5];
			e.cell[cell].BorderColor[2] = group[CurGroup].BorderColor[6];
			e.cell[cell].BorderColor[3] = group[CurGroup].BorderColor[7];
			for (i = 0; i < 4; i++)                                // Clean the cell attributes
			{
				group[CurGroup].BorderWidth[4 + i] = 0;
				group[CurGroup].BorderColor[4 + i] = CLR_AUTO;
			}

			e.cell[cell].shading = group[CurGroup].CellShading;
			e.cell[cell].BackColor = group[CurGroup].CellPatBC;
			// A shaded cell with a non-black pattern color gets pattern and background blended
			// into BackColor by GetShadedColor, with shading then set to 0 so only the combined
			// color remains.
			if (group[CurGroup].CellShading > 0 && group[CurGroup].CellPatFC != Color.Black) // Black is default, so send it to cell.BackColor
			{
				int shading = group[CurGroup].CellShading;
				Color pattern = group[CurGroup].CellPatFC;
				Color background = group[CurGroup].CellPatBC;
				e.cell[cell].BackColor = GetShadedColor(pattern, background, shading);
				e.cell[cell].shading = 0;
			}
			// A span of 0 or less leaves the cell's existing ColSpan in place.
			if (group[CurGroup].CellColSpan > 0) e.cell[cell].ColSpan = group[CurGroup].CellColSpan;
			e.cell[cell].TextAngle = group[CurGroup].TextAngle;
			group[CurGroup].CellShading = 0;
			group[CurGroup].CellPatBC = CLR_WHITE;
			group[CurGroup].CellPatFC = Color.Black;
			group[CurGroup].CellColSpan = 1;
			group[CurGroup].TextAngle = 0;
			group[CurGroup].CellBorderType = ClsTe.REGION_CENTER;
			group[CurGroup].CellMargin = 0;
			group[CurGroup].ClLeftPad = group[CurGroup].ClTopPad = group[CurGroup].ClRightPad = group[CurGroup].ClBotPad = -1;
			group[CurGroup].ClPadFlags = 0;

			// The bits of this mask move from the group's CellFlags to the cell: cleared on the
			// cell, copied from the group, then cleared on the group.
			uint sections_needed_for_this_cell = 0x00017000;

			e.cell[cell].flags = ResetUintFlag(ref e.cell[cell].flags, sections_needed_for_this_cell);
			e.cell[cell].flags |= group[CurGroup].CellFlags & sections_needed_for_this_cell;
			group[CurGroup].CellFlags = ResetUintFlag(ref group[CurGroup].CellFlags, sections_needed_for_this_cell);

			if (e.RtfCurCellId == 0) e.RtfCurCellId = cell;

			// Only newly allocated cells are linked into the row, after RtfLastCellX; reused cells
			// are already in the chain.
			if (newcell)
			{
				InsertCell(cell, e.RtfLastCellX, e.RtfCurRowId, 'A');
			}

			// Cells are placed left to right: x is the previous cell's right edge, or the row
			// indent for the first cell; a previous cell at 1440 with width 2000 puts this one at
			// 3440.
			if (e.RtfLastCellX > 0) x = e.cell[e.RtfLastCellX].x + e.cell[e.RtfLastCellX].width; // Specify cell x location
			else x = e.TableRow[e.RtfCurRowId].indent;
			e.cell[cell].x = x;

			int totalwidth;
			// rtf.IntParam serves as the cell's right boundary, and 0 flags the row as having no
			// boundaries; on a split row the width is measured from the previous boundary in
			// rtf.PrevCellX rather than from x.
			totalwidth = rtf.IntParam;

			if (rtf.IntParam == 0)
				e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_NO_CELLX;

			if (True(e.TableRow[e.RtfCurRowId].flags & ClsTe.ROW_HAS_SPLIT))
				e.cell[cell].width = totalwidth - rtf.PrevCellX;
			else
				e.cell[cell].width = totalwidth - x;

			// XWidth is the width implied by the source boundaries alone. When the width is at
			// most twice the margin plus 60 and no width type was given, XWidth is used, and if
			// still that small it becomes margin*2+61 unless a first-paragraph flag is pending;
			// margin 100 and a 200 gap give 261.
			if (!rtf.InXml)
			{
				// Compute all widths for non XML loads.      

				if (e.cell[cell].PrevCell <= 0) e.CellAux[cell].XWidth = e.cell[cell].width;
				else e.CellAux[cell].XWidth = totalwidth - rtf.OrigPrevCellX;

				if (e.cell[cell].width <= e.cell[cell].margin * 2 + 60 && lastFixWidth == 0)
				{
					e.cell[cell].width = e.CellAux[cell].XWidth;
					if (e.cell[cell].width <= e.cell[cell].margin * 2 + 60 && False(rtf.flags & ClsRtf.RTF_PARAINCELL))
						e.cell[cell].width = e.cell[cell].margin * 2 + 60 + 1;
				}
			}
			// OrigPrevCellX keeps the raw boundary for the next cell's XWidth, while PrevCellX,
			// set below, may differ.
			rtf.OrigPrevCellX = totalwidth;

			// On an autofit row that has boundaries, an explicit DXA width is dropped so the
			// boundary-derived width stands.
			bool autofit = (True(e.TableRow[e.RtfCurRowId].flags & ClsTe.ROW_AUTOFIT) && False(e.TableRow[e.RtfCurRowId].flags & ClsTe.ROW_NO_CELLX) && lastFixWidth == (int)ClsTe.A_WFMT_DXA && e.cell[cell].width > 0);
			if (autofit)
			{
				lastwidth = 0;
				lastFixWidth = 0;
			}

			// CellAux keeps the width and type as read, before the autofit and auto adjustments.
			e.CellAux[cell].clwWidth = origWidth;
			e.CellAux[cell].clftsWidth = origFixWidth;

			// Auto width types, or a boundary-less row without a row fixed width, mark the cell as
			// having no fixed width and raise it to at least margin*2+60.
			if (lastFixWidth == (int)ClsTe.A_WFMT_AUTO || (True(e.TableRow[e.RtfCurRowId].flags & ClsTe.ROW_NO_CELLX) && e.TableRow[e.RtfCurRowId].FixWidth == 0))      // Fixed width
			{
				e.cell[cell].flags |= ClsTe.CELL_FIXWIDTH | ClsTe.CELL_NOWIDTH;


				if (!(e.cell[cell].width > e.cell[cell].margin * 2 + 60)) e.cell[cell].width = e.cell[cell].margin * 2 + 60;
			}
			else if (lastwidth > 0 && (lastFixWidth == (int)ClsTe.A_WFMT_DXA || (lastFixWidth == (int)ClsTe.A_WFMT_PCT && rtf.InXml)))    // got a valid clftsWidth, clwWidth
			{
				e.cell[cell].width = lastwidth;
				if (!(lastwidth > e.cell[cell].margin * 2))
				{
					e.cell[cell].margin = (lastwidth - 40) / 2;
					if (e.cell[cell].margin < 0) e.cell[cell].margin = 0;
				}

				totalwidth += lastwidth - rtf.IntParam;
			}

			// A DXA width still wins over a computed width left at twice the margin or less.
			if (e.cell[cell].width <= e.cell[cell].margin * 2 && lastwidth > 0 && lastFixWidth == (int)ClsTe.A_WFMT_DXA && lastwidth > e.cell[cell].width) e.cell[cell].width = lastwidth;

			// FixWidth is 0 for auto. For XML percent it is stored negative as lastwidth/50 (5000
			// gives -100) and the row switches to boundary-less layout. Otherwise it holds the DXA
			// width as read, or else the computed width.
			if (lastFixWidth == (int)ClsTe.A_WFMT_AUTO) e.cell[cell].FixWidth = 0;
			else if (rtf.InXml && (lastFixWidth == (int)ClsTe.A_WFMT_PCT))
			{
				e.cell[cell].FixWidth = -(lastwidth / 50);
				e.TableRow[e.RtfCurRowId].flags |= ClsTe.ROW_NO_CELLX | 0x800000;
				ResetUintFlag(ref e.cell[cell].flags, ClsTe.CELL_FIXWIDTH | ClsTe.CELL_NOWIDTH);
			}
			else
			{
				if (lastFixWidth == (int)ClsTe.A_WFMT_DXA) e.cell[cell].FixWidth = e.CellAux[cell].clwWidth;
				else e.cell[cell].FixWidth = e.cell[cell].width;
				ResetUintFlag(ref e.cell[cell].flags, ClsTe.CELL_FIXWIDTH | ClsTe.CELL_NOWIDTH);
			}

			// Rows without cell boundaries request a table reformat.
			if (True(e.TableRow[e.RtfCurRowId].flags & ClsTe.ROW_NO_CELLX)) e.ReformatTable = true;

			// PrevCellX and RtfLastCellX carry this cell's boundary and id into the next
			// CreateRtfCell call.
			rtf.PrevCellX = totalwidth;
			e.RtfLastCellX = cell;

			// A pending first-paragraph-in-cell flag is consumed by this cell; any other cell has
			// CELL_FIRSTTEXT cleared, because a reused cell may still carry it.
			if (True(rtf.flags & ClsRtf.RTF_PARAINCELL)) // Set first paragraph in a cell
			{
				e.cell[cell].flags |= ClsTe.CELL_FIRSTTEXT;
				rtf.flags = ResetUintFlag(ref rtf.flags, ClsRtf.RTF_PARAINCELL);
			}
			else ResetUintFlag(ref e.cell[cell].flags, ClsTe.CELL_FIRSTTEXT);

			// A paste between table cells marks the cell CELL_ADD, consumes the request, and
			// clears ROW_AUXDELETE on this row and ROW_HAD_AUXDELETE on the previous row.
			if (True(rtf.flags1 & ClsRtf.RTF_UPDATE_PASTE)) // Text pasted between table cells
			{
				e.cell[cell].flags |= ClsTe.CELL_ADD;
				rtf.flags1 = ResetUintFlag(ref rtf.flags1, ClsRtf.RTF_UPDATE_PASTE);

				if (e.RtfCurRowId > 0)
				{
					int prevrow = e.TableRow[e.RtfCurRowId].PrevRow;
					ResetUintFlag(ref e.TableRow[e.RtfCurRowId].flags, ClsTe.ROW_AUXDELETE);
					if (prevrow > 0) ResetUintFlag(ref e.TableRow[prevrow].flags, ClsTe.ROW_HAD_AUXDELETE);
				}
			}
			else ResetUintFlag(ref e.cell[cell].flags, ClsTe.CELL_ADD);

			return true;
		}

		/// <summary>
		/// Sends one character on its own under the given character set: pending text is flushed
		/// first, the group's three charset fields hold CharSet only for that send and are then
		/// restored, and the result is always true.
		/// </summary>
		internal bool SendRtfSpecChar(ClsRtf rtf, char chr, int CharSet)
		{
			StrRtfGroup[] group = rtf.group;
			int CurGroup = rtf.GroupLevel;
			int calledWithCharset = 0;
			int oldcharset = 0;
			int oldhighcharset = 0;

			if (rtf.OutBufLen > 0) SendRtfText(rtf);                        // Make sure all previous text is printed

			calledWithCharset = group[CurGroup].CharSet;
			oldcharset = group[CurGroup].CharSetDB;
			oldhighcharset = group[CurGroup].CharSetHi;
			group[CurGroup].CharSet = CharSet;
			group[CurGroup].CharSetDB = CharSet;
			group[CurGroup].CharSetHi = CharSet;
			rtf.OutBuf += new string(chr, 1);

			rtf.OutBufLen++;
			SendRtfText(rtf);

			group[CurGroup].CharSet = calledWithCharset;
			group[CurGroup].CharSetDB = oldcharset;
			group[CurGroup].CharSetHi = oldhighcharset;
			return true;
		}

		/// <summary>
		/// Buffers the character from a Unicode keyword, flushing OutBuf wherever the script group
		/// or font handling changes, and sets IgnoreCount from UcIgnoreCount before returning true.
		/// </summary>
		internal bool DoRtfUnicodeChar(ClsRtf rtf, int CurGroup)
		{
			StrRtfGroup[] group = rtf.group;
			char uchr = (char)(rtf.IntParam);            // Character in unicode
			bool glyphTest = false;
			int savedCharSetHi = 0;
			string savedTypefaceHi = "";
			int savedCharType = g_CHARTEST_HIGH;

			// Pending text is flushed only when it did not come from earlier Unicode keywords, so
			// consecutive Unicode characters can be sent together.
			if (!rtf.OutBufHasUnicode) SendRtfText(rtf);                    // Make sure all previous text is printed

			if (uchr == 8194) uchr = ' ';
			if (uchr == 8203) uchr = '\u0004';
			if (uchr == 8209) uchr = '\u0017';
			if (uchr == 65288) uchr = '(';
			if (uchr == 65289) uchr = ')';

			// Characters outside the punctuation list force a flush when CharLang puts them in a
			// different group than the first buffered character; a Hebrew letter after buffered
			// Arabic gives groups 4 and 3 and flushes.
			if (rtf.OutBuf != null && rtf.OutBuf.Length > 0)
			{
				string punct = " ,.;+-<>[]{}'/\\@~`#$%^&*():?";
				if (punct.IndexOf(uchr) < 0)
				{
					char prevval = rtf.OutBuf[0];
					if (CharLang(prevval) != CharLang(uchr)) SendRtfText(rtf);
				}
			}

			// Under the four listed group charsets, characters in 0x2000 to 0x206F go through the
			// glyph test after earlier text is flushed; under any other charset only the one
			// listed code point does.
			if (group[CurGroup].CharSet == 136 ||
				group[CurGroup].CharSet == 134 ||
				group[CurGroup].CharSet == 129 ||
				group[CurGroup].CharSet == 128)
			{
				if (uchr >= 0x2000 && uchr <= 0x206F)     // general punctuation
				{
					if (rtf.OutBufLen > 0) SendRtfText(rtf);                  // Make sure all previous text is printed
					glyphTest = true;
				}
			}
			else if (uchr == 12539)
				glyphTest = true;

			rtf.OutBuf += new string(uchr, 1);
			rtf.OutBufLen++;
			rtf.OutBufHasUnicode = true;
			// The glyph test sends the buffer with a high typeface able to draw the character: the
			// current one if FontHasGlyph accepts it, else the named math font, else what
			// FontForGlyph picks; high typeface, charset and char type are restored afterwards.
			if (glyphTest)
			{
				savedCharSetHi = group[CurGroup].CharSetHi;

				savedTypefaceHi = group[CurGroup].TypeFaceHi;
				savedCharType = group[CurGroup].CharType;
				group[CurGroup].TypeFaceHi = "";

				if (FontHasGlyph(savedTypefaceHi, uchr))
					group[CurGroup].TypeFaceHi = savedTypefaceHi;
				else if (FontHasGlyph("Cambria Math", uchr))
					group[CurGroup].TypeFaceHi = "Cambria Math";
				else
					group[CurGroup].TypeFaceHi = FontForGlyph(uchr, "");

				group[CurGroup].CharSetHi = 0;
				group[CurGroup].CharType = g_CHARTEST_HIGH;
				SendRtfText(rtf);
				group[CurGroup].TypeFaceHi = savedTypefaceHi;        // Reset high byte char set
				group[CurGroup].CharSetHi = savedCharSetHi;
				group[CurGroup].CharType = savedCharType;
			}

			group[CurGroup].IgnoreCount = group[CurGroup].UcIgnoreCount;  // In case the unicode is missing the \uc prefix
			return true;
		}

		/// <summary>
		/// Maps a character to a script group number by UTF-16 range, 0 when outside every listed
		/// range; tests run in order, so 0x0D82 and 0x0D83, which fall in both the Malayalam and
		/// Sinhala ranges, return 9.
		/// </summary>
		private int CharLang(char chr)
		{
			ushort val = (ushort)chr;
			if (val >= 0x2E00 && val <= 0x9FAF) return 1;            // CJK
			if (val >= 0xAC00 && val <= 0xD7AF) return 2;            // Hangul
			if (val >= 0x0600 && val <= 0x06FF) return 3;            // Arabic
			if (val >= 0x0590 && val <= 0x05FF) return 4;            // Hebrew
			if (val >= 0x0900 && val <= 0x097F) return 5;            // Devanagari
			if (val >= 0x0B80 && val <= 0x0BFF) return 6;            // Tamil
			if (val >= 0x0C82 && val <= 0x0CEF) return 7;            // Kannada
			if (val >= 0x0C01 && val <= 0x0C6F) return 8;            // Telugu
			if (val >= 0x0D02 && val <= 0x0D83) return 9;            // Malayalam
			if (val >= 0x0D82 && val <= 0x0DF4) return 10;           // Sinhala
			if (val >= 0x0981 && val <= 0x09FB) return 11;           // Bengali
			if (val >= 0x0A81 && val <= 0x0AF1) return 12;           // Gujarati
			if (val >= 0x0A01 && val <= 0x0A75) return 13;           // Gurmukhi
			if (val >= 0x0B01 && val <= 0x0B77) return 14;           // Oriya
			if (val >= 0x0E01 && val <= 0x0E3A) return 15;           // Thai
			if (val >= 0x0E3F && val <= 0x0E5B) return 16;           // Thai symbols
			if (val >= 0x1780 && val <= 0x17FF) return 17;           // Khmer
			if (val >= 0x0E80 && val <= 0x0EFF) return 18;           // Lao
			if (val >= 0x0400 && val <= 0x04FF) return 19;           // Cyrillic
			if (val >= 0x1700 && val <= 0x171F) return 20;           // Tagalog
			if (val >= 0x1E00 && val <= 0x1EFF) return 21;           // Vietnamese
			if (val >= 0x0530 && val <= 0x0580) return 22;           // Armenian
			return 0;
		}

		/// <summary>
		/// Returns false when GetCharSet reports the typeface missing; otherwise builds a font
		/// entry for it from font 0's size, style and colors, selects it into the operation DC for
		/// the glyph lookup, then restores the old font and releases the DC before comparing the
		/// result with UNIFORM.
		/// </summary>
		private bool HasGlyph(string typeface, char uchr)           // Is this glyph for this character in the ttf tables of the system font file
		{
			bool fontFound = false;
			GetCharSet(e.TerGr, typeface, ref fontFound);
			if (!fontFound) return false;

			int lR = 0;
			byte[] onekana = new byte[2];
			lR = GetNewFont(e.TerGr, lR, typeface, e.TerFont[lR].TwipsSize, e.TerFont[lR].style, e.TerFont[lR].TextColor, CLR_WHITE,
				e.TerFont[lR].UlineColor, 0, 0, 0, 1, 0, 0, 0, 0, null, 0, onekana[0], 0, e.TerFont[lR].TextAngle);

			IntPtr hDC = GetOpDC(e.TerGr);
			IntPtr OldFont = Win32.SelectObject(hDC, e.TerFont[lR].hFont);
			ushort result = GetGlyphIndex(hDC, (ushort)uchr);
			Win32.SelectObject(hDC, OldFont);
			ReleaseOpDC(e.TerGr);
			return (result != (ushort)UNIFORM);
		}

		/// <summary>
		/// Looks up one character's glyph index through GetGlyphIndices; the output is preset to
		/// UNIFORM, so a call that throws returns UNIFORM.
		/// </summary>
		private ushort GetGlyphIndex(IntPtr hDC, ushort chr)
		{
			var glyphind = new ushort[1];
			var charcode = new ushort[1];
			charcode[0] = chr;
			glyphind[0] = UNIFORM;

			try
			{
				Win32.GetGlyphIndices(hDC, charcode, 1, glyphind, 1);
			}
			catch (Exception)
			{
				return glyphind[0];
			}
			return glyphind[0];
		}
	}
}
