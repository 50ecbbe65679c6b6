//-------------------------------------------------------------------
//	ide\cs\demo\DmoSearch.cs - search/replace dialog
//-------------------------------------------------------------------

using System;
using System.Windows.Forms;
using System.Drawing;
using CalvoTia.TE;

namespace Demo
{
	/// <summary>
	/// Dialog that runs one search-and-replace call on the text control that is current in the
	/// parent when the form loads. Load resets the saved state and pushes it into the controls
	/// through InitSearchDlg. OK reads the controls back into fields and packs the check and radio
	/// boxes into one bit mask. It then calls TerSearchReplace, shows its boolean result and
	/// refreshes the controls from fields the call may have changed. The dialog stays open after
	/// each OK, so calls can be repeated until Cancel.
	/// </summary>
	internal class DmoSearch : Form
	{
		public DmoSearch(Demo parent)
		{
			// Kept so Load can pick the parent's current control.
			dm = parent;
			InitializeComponent();
		}
		protected override void Dispose(bool disposing )
		{
			if (disposing) if (components != null) components.Dispose();
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			OK = new System.Windows.Forms.Button();
			grp = new System.Windows.Forms.GroupBox();
			Cancel = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			Search = new System.Windows.Forms.TextBox();
			Replace = new System.Windows.Forms.TextBox();
			groupBox2 = new System.Windows.Forms.GroupBox();
			FlagSearch = new System.Windows.Forms.RadioButton();
			FlagReplace = new System.Windows.Forms.RadioButton();
			FlagRetrieve = new System.Windows.Forms.RadioButton();
			groupBox3 = new System.Windows.Forms.GroupBox();
			FlagCase = new System.Windows.Forms.CheckBox();
			FlagWholeWord = new System.Windows.Forms.CheckBox();
			FlagScroll = new System.Windows.Forms.CheckBox();
			FlagSkipHidden = new System.Windows.Forms.CheckBox();
			FlagBackward = new System.Windows.Forms.CheckBox();
			groupBox4 = new System.Windows.Forms.GroupBox();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			PosCur = new System.Windows.Forms.TextBox();
			PosEnd = new System.Windows.Forms.TextBox();
			label5 = new System.Windows.Forms.Label();
			SearchSize = new System.Windows.Forms.TextBox();
			Result = new System.Windows.Forms.TextBox();
			label6 = new System.Windows.Forms.Label();
			grp.SuspendLayout();
			groupBox2.SuspendLayout();
			groupBox3.SuspendLayout();
			groupBox4.SuspendLayout();
			SuspendLayout();
			// 
			// OK
			// 
			OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			OK.Location = new System.Drawing.Point(160, 272);
			OK.Name = "OK";
			OK.Size = new System.Drawing.Size(80, 24);
			OK.TabIndex = 4;
			OK.Text = "OK";
			OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// grp
			// 
			grp.Controls.AddRange(new System.Windows.Forms.Control[] {
            label6,
            Result,
            SearchSize,
            label5,
            groupBox4,
            groupBox3,
            groupBox2,
            Replace,
            Search,
            label2,
            label1});
			grp.Location = new System.Drawing.Point(8, 0);
			grp.Name = "grp";
			grp.Size = new System.Drawing.Size(320, 264);
			grp.TabIndex = 6;
			grp.TabStop = false;
			// 
			// Cancel
			// 
			Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Cancel.Location = new System.Drawing.Point(248, 272);
			Cancel.Name = "Cancel";
			Cancel.Size = new System.Drawing.Size(80, 24);
			Cancel.TabIndex = 7;
			Cancel.Text = "Cancel";
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(8, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(56, 16);
			label1.TabIndex = 0;
			label1.Text = "Search";
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(8, 40);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(56, 16);
			label2.TabIndex = 1;
			label2.Text = "Replace";
			// 
			// Search
			// 
			Search.Location = new System.Drawing.Point(64, 16);
			Search.Name = "Search";
			Search.Size = new System.Drawing.Size(248, 20);
			Search.TabIndex = 2;
			Search.Text = "";
			// 
			// Replace
			// 
			Replace.Location = new System.Drawing.Point(64, 40);
			Replace.Name = "Replace";
			Replace.Size = new System.Drawing.Size(248, 20);
			Replace.TabIndex = 3;
			Replace.Text = "";
			// 
			// groupBox2
			// 
			groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
            FlagRetrieve,
            FlagReplace,
            FlagSearch});
			groupBox2.Location = new System.Drawing.Point(64, 88);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new System.Drawing.Size(104, 72);
			groupBox2.TabIndex = 4;
			groupBox2.TabStop = false;
			groupBox2.Text = "Operation";
			// 
			// FlagSearch
			// 
			FlagSearch.Location = new System.Drawing.Point(8, 16);
			FlagSearch.Name = "FlagSearch";
			FlagSearch.Size = new System.Drawing.Size(80, 16);
			FlagSearch.TabIndex = 0;
			FlagSearch.Text = "Search";
			// 
			// FlagReplace
			// 
			FlagReplace.Location = new System.Drawing.Point(8, 32);
			FlagReplace.Name = "FlagReplace";
			FlagReplace.Size = new System.Drawing.Size(80, 16);
			FlagReplace.TabIndex = 1;
			FlagReplace.Text = "Replace";
			// 
			// FlagRetrieve
			// 
			FlagRetrieve.Location = new System.Drawing.Point(8, 48);
			FlagRetrieve.Name = "FlagRetrieve";
			FlagRetrieve.Size = new System.Drawing.Size(80, 16);
			FlagRetrieve.TabIndex = 2;
			FlagRetrieve.Text = "Retrieve";
			// 
			// groupBox3
			// 
			groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
            FlagBackward,
            FlagSkipHidden,
            FlagScroll,
            FlagWholeWord,
            FlagCase});
			groupBox3.Location = new System.Drawing.Point(176, 80);
			groupBox3.Name = "groupBox3";
			groupBox3.Size = new System.Drawing.Size(136, 104);
			groupBox3.TabIndex = 5;
			groupBox3.TabStop = false;
			groupBox3.Text = "Flags";
			// 
			// FlagCase
			// 
			FlagCase.Location = new System.Drawing.Point(8, 16);
			FlagCase.Name = "FlagCase";
			FlagCase.Size = new System.Drawing.Size(104, 16);
			FlagCase.TabIndex = 0;
			FlagCase.Text = "Case Sensitive";
			// 
			// FlagWholeWord
			// 
			FlagWholeWord.Location = new System.Drawing.Point(8, 32);
			FlagWholeWord.Name = "FlagWholeWord";
			FlagWholeWord.Size = new System.Drawing.Size(104, 16);
			FlagWholeWord.TabIndex = 1;
			FlagWholeWord.Text = "Whole Word";
			// 
			// FlagScroll
			// 
			FlagScroll.Location = new System.Drawing.Point(8, 48);
			FlagScroll.Name = "FlagScroll";
			FlagScroll.Size = new System.Drawing.Size(104, 16);
			FlagScroll.TabIndex = 2;
			FlagScroll.Text = "Scroll Display";
			// 
			// FlagSkipHidden
			// 
			FlagSkipHidden.Location = new System.Drawing.Point(8, 64);
			FlagSkipHidden.Name = "FlagSkipHidden";
			FlagSkipHidden.Size = new System.Drawing.Size(120, 16);
			FlagSkipHidden.TabIndex = 3;
			FlagSkipHidden.Text = "Skip Hidden Text";
			// 
			// FlagBackward
			// 
			FlagBackward.Location = new System.Drawing.Point(8, 80);
			FlagBackward.Name = "FlagBackward";
			FlagBackward.Size = new System.Drawing.Size(120, 16);
			FlagBackward.TabIndex = 4;
			FlagBackward.Text = "Backward Search";
			// 
			// groupBox4
			// 
			groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] {
            PosEnd,
            PosCur,
            label4,
            label3});
			groupBox4.Location = new System.Drawing.Point(64, 168);
			groupBox4.Name = "groupBox4";
			groupBox4.Size = new System.Drawing.Size(104, 72);
			groupBox4.TabIndex = 6;
			groupBox4.TabStop = false;
			groupBox4.Text = "Position";
			// 
			// label3
			// 
			label3.Location = new System.Drawing.Point(8, 16);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(48, 16);
			label3.TabIndex = 0;
			label3.Text = "Current";
			// 
			// label4
			// 
			label4.Location = new System.Drawing.Point(8, 40);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(48, 16);
			label4.TabIndex = 1;
			label4.Text = "End";
			// 
			// PosCur
			// 
			PosCur.Location = new System.Drawing.Point(56, 16);
			PosCur.Name = "PosCur";
			PosCur.Size = new System.Drawing.Size(40, 20);
			PosCur.TabIndex = 2;
			PosCur.Text = "";
			// 
			// PosEnd
			// 
			PosEnd.Location = new System.Drawing.Point(56, 40);
			PosEnd.Name = "PosEnd";
			PosEnd.Size = new System.Drawing.Size(40, 20);
			PosEnd.TabIndex = 3;
			PosEnd.Text = "";
			// 
			// label5
			// 
			label5.Location = new System.Drawing.Point(176, 192);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(64, 16);
			label5.TabIndex = 7;
			label5.Text = "Buffer Size";
			// 
			// SearchSize
			// 
			SearchSize.Location = new System.Drawing.Point(240, 192);
			SearchSize.Name = "SearchSize";
			SearchSize.Size = new System.Drawing.Size(48, 20);
			SearchSize.TabIndex = 8;
			SearchSize.Text = "";
			// 
			// Result
			// 
			Result.Location = new System.Drawing.Point(240, 216);
			Result.Name = "Result";
			Result.Size = new System.Drawing.Size(48, 20);
			Result.TabIndex = 9;
			Result.Text = "";
			// 
			// label6
			// 
			label6.Location = new System.Drawing.Point(176, 216);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(48, 16);
			label6.TabIndex = 10;
			label6.Text = "Result";
			// 
			// DmoSearch
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(336, 301);
			Controls.AddRange(new System.Windows.Forms.Control[] {
            Cancel,
            grp,
            OK});
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DmoSearch";
			Text = "Search Replace";
			Load += new System.EventHandler(this.DmoSearch_Load);
			Activated += new System.EventHandler(this.DmoSearch_Activated);
			grp.ResumeLayout(false);
			groupBox2.ResumeLayout(false);
			groupBox3.ResumeLayout(false);
			groupBox4.ResumeLayout(false);
			ResumeLayout(false);

		}
		#endregion
		// Ðåàêöèÿ íà çàãðóçêó äèàëîãà:
		void DmoSearch_Load (object sender, EventArgs ev)
		{
			// The control is fixed here at load time; a later change of dm.CurCtl does not reach
			// this dialog.
			toc = dm.ctl[dm.CurCtl].toc;
			search = replace = "";
			// 19 = 16 + 2 + 1, so the dialog opens with Case Sensitive, Search and Scroll Display
			// checked.
			SearchFlags = 19;
			BufSize = SearchEndPos = SearchCurPos = 0;
			InitSearchDlg();
		}
		// Ðåàêöèÿ íà àêòèâèçàöèþ äèàëîãà:
		void DmoSearch_Activated(object sender, EventArgs e)
		{
			Cancel.Focus();
		}
		// Ðåàêöèÿ íà íàæàòèå êíîïêè OK:
		void OK_Click(object sender, EventArgs ev)
		{
			search = Search.Text;
			replace = Replace.Text;
			// Bits: 1 scroll, 2 search, 4 replace, 8 retrieve, 16 case, 32 whole word, 64 skip
			// hidden, 128 backward. InitSearchDlg decodes with the same values, so both must
			// change together.
			SearchFlags = 0;
			if (FlagScroll.Checked) SearchFlags |= 1;
			if (FlagSearch.Checked) SearchFlags |= 2;
			if (FlagReplace.Checked) SearchFlags |= 4;
			if (FlagRetrieve.Checked) SearchFlags |= 8;
			if (FlagCase.Checked) SearchFlags |= 16;
			if (FlagBackward.Checked) SearchFlags |= 128;
			if (FlagWholeWord.Checked) SearchFlags |= 32;
			if (FlagSkipHidden.Checked) SearchFlags |= 64;
			// Empty or non-numeric boxes become 0 through ToInt.
			SearchCurPos = ToInt(PosCur);
			SearchEndPos = ToInt(PosEnd);
			BufSize = ToInt(SearchSize);
			// search and SearchEndPos are passed by ref and BufSize is out, so the call can
			// overwrite them; InitSearchDlg then shows the new values.
			bool ok = toc.TerSearchReplace (ref search, replace, SearchFlags, SearchCurPos, ref SearchEndPos, out BufSize);
			if (ok) Result.Text = "True"; else Result.Text = "False";
			InitSearchDlg();
			// The OK button's DialogResult would close the form once this handler returns;
			// resetting it to None keeps the form open.
			DialogResult = DialogResult.None;
		}
		// Èíèöèàëèçàöèÿ äèàëîãà:
		bool InitSearchDlg ()
		{
			Search.Text = search;
			Replace.Text = replace;
			FlagScroll.Checked = True(SearchFlags & 1);
			FlagSearch.Checked = True(SearchFlags & 2);
			FlagReplace.Checked = True(SearchFlags & 4);
			FlagRetrieve.Checked = True(SearchFlags & 8);
			FlagCase.Checked = True(SearchFlags & 16);
			FlagBackward.Checked = True(SearchFlags & 128);
			FlagWholeWord.Checked = True(SearchFlags & 32);
			FlagSkipHidden.Checked = True(SearchFlags & 64);
			PosCur.Text = SearchCurPos.ToString();
			PosEnd.Text = SearchEndPos.ToString();
			SearchSize.Text = BufSize.ToString();
			Cancel.Focus();
			return true;
		}
		// Ïðåîáðàçîâàíèå ñòðîêè â öåëîå:
		internal int ToInt (TextBox item)
		{
			return ToInt(item.Text);
		}
		internal int ToInt (string txt)
		{
			// Convert.ToInt32 throws on empty, non-numeric or out-of-range text; any such failure
			// yields 0, e.g. "" or "abc" gives 0.
			try {
				return System.Convert.ToInt32(txt);
			} catch (Exception) {
				return 0;
			}
		}
		internal bool True (int val)
		{
			// Turns a masked flag such as SearchFlags & 4 into a check state.
			return val != 0;
		}

		Demo dm;																	// Ðîäèòåëüñêèé êëàññ
		Tern toc = null;															// Îáúåêò EiTextOcx
		string search = null, replace = null;										// Èñêîìîå è çàìåíÿåìîå ñëîâà
		/// <summary>
		/// Bit mask shared by OK_Click and InitSearchDlg; see the bit values there.
		/// </summary>
		int SearchFlags;															// Ôëàãè îïåðàöèè ïîèñêà
		int SearchCurPos, SearchEndPos;												// Íà÷. è êîíå÷íàÿ ïîçèöèè
		int BufSize;																// Ìàêñèìàëüíûé îáúåì áóôåðà
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.GroupBox grp;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox Search;
		private System.Windows.Forms.TextBox Replace;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton FlagSearch;
		private System.Windows.Forms.RadioButton FlagReplace;
		private System.Windows.Forms.RadioButton FlagRetrieve;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox FlagCase;
		private System.Windows.Forms.CheckBox FlagWholeWord;
		private System.Windows.Forms.CheckBox FlagScroll;
		private System.Windows.Forms.CheckBox FlagSkipHidden;
		private System.Windows.Forms.CheckBox FlagBackward;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox PosCur;
		private System.Windows.Forms.TextBox PosEnd;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox SearchSize;
		private System.Windows.Forms.TextBox Result;
		private System.Windows.Forms.Label label6;
		private System.ComponentModel.Container components = null;
	}
}
