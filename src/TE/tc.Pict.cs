using System;

namespace CalvoTia.TE
{
	/// <summary>
	/// Public enums of the frame, form-control, picture and table-row calls.
	/// </summary>
	public partial class tc
	{
		// TerGetFrameParam/TerSetFrameParam: the numbers the HTML add-on passes as literals
		// (4, 12, 21..24) keep their meaning.
		public enum Frame
		{
			XPos = 1,           // twips from the anchor; for a rule its absolute width
			YPos = 2,
			Width = 3,          // twips; a rule's negative width is a percent / 10
			FillBk = 4,         // 1: the frame is filled with its back colour, 0: transparent
			Height = 5,
			PageMode = 6,       // vertical base: 0 paragraph, 1 page, 2 relative (flows with the text)
			Href = 7,           // horizontal base: 5 absolute on the page, 0 relative to the column
			ShapeType = 8,
			LineWidth = 9,
			ZOrder = 10,
			Pict = 11,          // the object (font id) that anchors the frame
			FrameType = 12,     // the frame flags (PFRAME_...)
			FormCtlType = 13,   // the tc.FormCtl type of a control frame, -1 for others
			Flags2 = 14,
			ParentFrame = 21,   // the frame this one is nested in
			Margin = 22,        // distance from the text; a rule's thickness
			TopPad = 23,
			BotPad = 24,
			LineColor = 25,     // TerGetFrameParamClr
			BackColor = 26,     // TerGetFrameParamClr
		}

		// Frame flags (StrParaFrame.flags, Frame.FrameType)
		public const int PFRAME_FLOAT_RIGHT = 0x4, PFRAME_CENTER = 0x8, PFRAME_ABSOLUTE = 0x20, PFRAME_FLOAT_LEFT = 0x40, PFRAME_NO_OUTPUT = 0x80;
		public const int PFRAME_HTML_RULER = 0x100, PFRAME_BORDER = 0x400, PFRAME_PICT = 0x800, PFRAME_NO_FLOAT = 0x4000, PFRAME_IN_CELL = 0x1000000, PFRAME_NESTED = 0x20000000;

		// HTML form control types (the add-on's field types).
		public enum FormCtl { Text = 0, Radio = 1, Submit = 2, Reset = 3, TextArea = 4, Checkbox = 5, Hidden = 6, Password = 7, Image = 8, Select = 9, Button = 75 }

		// Horizontal placement of a picture (TerSetPictFrame, TerGetPictFrame).
		public enum PictFrame { None = 0, Left = 1, Right = 2, Center = 3 }

		// Vertical alignment of an inline picture (TerSetPictInfo align).
		public enum PictVert { Bottom = 0, Middle = 1, Top = 2 }

		// TerGetRowParam
		public enum RtParam { Indent = 1, MinHeight = 2, TblWidth = 3, NestTblFlg2 = 4, CellSpacing = 5, FirstCell = 6, Height = 7 }

		// Public row flags (TerSetRowFlags, TerGetRowInfo, TerGetRowParam(NestTblFlg2))
		public const int TROW_CENTER = 0x1, TROW_RIGHT = 0x2, TROW_HDR = 0x4, TROW_KEEP = 0x8, TROW_TBL_BEGIN = 0x8000;

		// Picture types (StrFont.PictType): 1 an image, CONTROL_PICT a WinForms control, OBJ_PICT a
		// rule or shape anchor (drawn by its frame).
		public const int CONTROL_PICT = 20, OBJ_PICT = 21;
		// Picture flags (TerGetPictInfo/TerSetPictInfo): 128 a picture, 16384 inside a link.
		public const int PICTF_PICT = 128, PICTF_LINK = 16384;
	}
}
