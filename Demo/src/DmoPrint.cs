//-------------------------------------------------------------------
//	ide\cs\demo\dmoprint.cs - TerMergePrint() demo
//-------------------------------------------------------------------

using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using CalvoTia.TE;
using static CalvoTia.TE.tc;
using uint8 = System.Byte;
using uint32 = System.UInt32;

namespace Demo
{
	/// <summary>
	/// Dialog that only collects print-merge options; its controls are internal so the caller can
	/// read them after the dialog closes.
	/// </summary>
	internal class DmoPrint : Form
    {
    	/// <summary>
    	/// Defaults are set after InitializeComponent because the designer code clears each of
    	/// these text boxes to an empty string, which would overwrite any earlier values.
    	/// </summary>
    	public DmoPrint(Demo parent)
		{
			// Load reads dm.print, so the parent must be stored here before the dialog is shown.
			dm = parent;
			InitializeComponent();
			// Default Printer and one-page printing are the preset choices.
			DefPrinter.Checked = true;
			// Load always replaces this with the next position from the parent's print state, so
			// the "0" is never shown.
			StartPos.Text = "0";
			// The area values are in millimetres, as the "(In Millimeters)" label says.
			RectX.Text = "50";
			RectY.Text = "75";
			// With the defaults, the area starts 50 mm from the left and 75 mm from the top, and
			// is 100 mm square.
			RectWidth.Text = "100";
			RectHeight.Text = "100";
			OnePage.Checked = true;
			FileName.Text = "demo.rtf";
		}
		protected override void Dispose(bool disposing ) {
			// Only managed parts are released when disposing is true; components stays null unless
			// the designer adds components to it.
			if (disposing) if (components != null) components.Dispose();
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
    		this.OK = new System.Windows.Forms.Button();
    		this.grp = new System.Windows.Forms.GroupBox();
    		this.PrintMarginArea = new System.Windows.Forms.CheckBox();
    		this.PrintHiddenText = new System.Windows.Forms.CheckBox();
    		this.FileName = new System.Windows.Forms.TextBox();
    		this.label6 = new System.Windows.Forms.Label();
    		this.FileInString = new System.Windows.Forms.CheckBox();
    		this.OnePage = new System.Windows.Forms.CheckBox();
    		this.StartPos = new System.Windows.Forms.TextBox();
    		this.label5 = new System.Windows.Forms.Label();
    		this.groupBox2 = new System.Windows.Forms.GroupBox();
    		this.SpecScreen = new System.Windows.Forms.RadioButton();
    		this.SpecPrinter = new System.Windows.Forms.RadioButton();
    		this.DefPrinter = new System.Windows.Forms.RadioButton();
    		this.groupBox1 = new System.Windows.Forms.GroupBox();
    		this.RectHeight = new System.Windows.Forms.TextBox();
    		this.RectWidth = new System.Windows.Forms.TextBox();
    		this.RectY = new System.Windows.Forms.TextBox();
    		this.RectX = new System.Windows.Forms.TextBox();
    		this.label4 = new System.Windows.Forms.Label();
    		this.label3 = new System.Windows.Forms.Label();
    		this.label2 = new System.Windows.Forms.Label();
    		this.label1 = new System.Windows.Forms.Label();
    		this.FullPage = new System.Windows.Forms.CheckBox();
    		this.Cancel = new System.Windows.Forms.Button();
    		this.label7 = new System.Windows.Forms.Label();
    		this.grp.SuspendLayout();
    		this.groupBox2.SuspendLayout();
    		this.groupBox1.SuspendLayout();
    		this.SuspendLayout();
    		// 
    		// OK
    		// 
    		this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
    		this.OK.Location = new System.Drawing.Point(184, 288);
    		this.OK.Name = "OK";
    		this.OK.Size = new System.Drawing.Size(80, 24);
    		this.OK.TabIndex = 4;
    		this.OK.Text = "OK";
    		this.OK.Click += new System.EventHandler(this.OK_Click);
    		// 
    		// grp
    		// 
    		this.grp.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.PrintMarginArea,
                this.PrintHiddenText,
                this.FileName,
                this.label6,
                this.FileInString,
                this.OnePage,
                this.StartPos,
                this.label5,
                this.groupBox2,
                this.groupBox1});
    		this.grp.Location = new System.Drawing.Point(8, 0);
    		this.grp.Name = "grp";
    		this.grp.Size = new System.Drawing.Size(344, 280);
    		this.grp.TabIndex = 6;
    		this.grp.TabStop = false;
    		// 
    		// PrintMarginArea
    		// 
    		this.PrintMarginArea.Location = new System.Drawing.Point(8, 200);
    		this.PrintMarginArea.Name = "PrintMarginArea";
    		this.PrintMarginArea.Size = new System.Drawing.Size(208, 16);
    		this.PrintMarginArea.TabIndex = 9;
    		this.PrintMarginArea.Text = "Print margin and header/footer";
    		// 
    		// PrintHiddenText
    		// 
    		this.PrintHiddenText.Location = new System.Drawing.Point(8, 184);
    		this.PrintHiddenText.Name = "PrintHiddenText";
    		this.PrintHiddenText.Size = new System.Drawing.Size(152, 16);
    		this.PrintHiddenText.TabIndex = 8;
    		this.PrintHiddenText.Text = "Print hidden text";
    		// 
    		// FileName
    		// 
    		this.FileName.Location = new System.Drawing.Point(64, 248);
    		this.FileName.Name = "FileName";
    		this.FileName.Size = new System.Drawing.Size(264, 20);
    		this.FileName.TabIndex = 7;
    		this.FileName.Text = "";
    		// 
    		// label6
    		// 
    		this.label6.Location = new System.Drawing.Point(8, 250);
    		this.label6.Name = "label6";
    		this.label6.Size = new System.Drawing.Size(56, 16);
    		this.label6.TabIndex = 6;
    		this.label6.Text = "File Name";
    		// 
    		// FileInString
    		// 
    		this.FileInString.Location = new System.Drawing.Point(8, 224);
    		this.FileInString.Name = "FileInString";
    		this.FileInString.Size = new System.Drawing.Size(160, 16);
    		this.FileInString.TabIndex = 5;
    		this.FileInString.Text = "Transfer the file in a string";
    		// 
    		// OnePage
    		// 
    		this.OnePage.Location = new System.Drawing.Point(8, 168);
    		this.OnePage.Name = "OnePage";
    		this.OnePage.Size = new System.Drawing.Size(144, 16);
    		this.OnePage.TabIndex = 4;
    		this.OnePage.Text = "Print one page only";
    		// 
    		// StartPos
    		// 
    		this.StartPos.Location = new System.Drawing.Point(168, 144);
    		this.StartPos.Name = "StartPos";
    		this.StartPos.Size = new System.Drawing.Size(40, 20);
    		this.StartPos.TabIndex = 3;
    		this.StartPos.Text = "";
    		// 
    		// label5
    		// 
    		this.label5.Location = new System.Drawing.Point(8, 146);
    		this.label5.Name = "label5";
    		this.label5.Size = new System.Drawing.Size(152, 16);
    		this.label5.TabIndex = 2;
    		this.label5.Text = "Beginning character position";
    		// 
    		// groupBox2
    		// 
    		this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.SpecScreen,
                this.SpecPrinter,
                this.DefPrinter});
    		this.groupBox2.Location = new System.Drawing.Point(176, 16);
    		this.groupBox2.Name = "groupBox2";
    		this.groupBox2.Size = new System.Drawing.Size(160, 112);
    		this.groupBox2.TabIndex = 1;
    		this.groupBox2.TabStop = false;
    		this.groupBox2.Text = "Output Device";
    		// 
    		// SpecScreen
    		// 
    		this.SpecScreen.Location = new System.Drawing.Point(8, 72);
    		this.SpecScreen.Name = "SpecScreen";
    		this.SpecScreen.Size = new System.Drawing.Size(144, 16);
    		this.SpecScreen.TabIndex = 2;
    		this.SpecScreen.Text = "Screen graphics object";
    		// 
    		// SpecPrinter
    		// 
    		this.SpecPrinter.Location = new System.Drawing.Point(8, 48);
    		this.SpecPrinter.Name = "SpecPrinter";
    		this.SpecPrinter.Size = new System.Drawing.Size(136, 16);
    		this.SpecPrinter.TabIndex = 1;
    		this.SpecPrinter.Text = "Printer graphics object";
    		// 
    		// DefPrinter
    		// 
    		this.DefPrinter.Location = new System.Drawing.Point(8, 24);
    		this.DefPrinter.Name = "DefPrinter";
    		this.DefPrinter.Size = new System.Drawing.Size(104, 16);
    		this.DefPrinter.TabIndex = 0;
    		this.DefPrinter.Text = "Default Printer";
    		// 
    		// groupBox1
    		// 
    		this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.label7,
                this.RectHeight,
                this.RectWidth,
                this.RectY,
                this.RectX,
                this.label4,
                this.label3,
                this.label2,
                this.label1,
                this.FullPage});
    		this.groupBox1.Location = new System.Drawing.Point(8, 16);
    		this.groupBox1.Name = "groupBox1";
    		this.groupBox1.Size = new System.Drawing.Size(160, 112);
    		this.groupBox1.TabIndex = 0;
    		this.groupBox1.TabStop = false;
    		// 
    		// RectHeight
    		// 
    		this.RectHeight.Location = new System.Drawing.Point(112, 70);
    		this.RectHeight.Name = "RectHeight";
    		this.RectHeight.Size = new System.Drawing.Size(40, 20);
    		this.RectHeight.TabIndex = 8;
    		this.RectHeight.Text = "";
    		// 
    		// RectWidth
    		// 
    		this.RectWidth.Location = new System.Drawing.Point(112, 40);
    		this.RectWidth.Name = "RectWidth";
    		this.RectWidth.Size = new System.Drawing.Size(40, 20);
    		this.RectWidth.TabIndex = 7;
    		this.RectWidth.Text = "";
    		// 
    		// RectY
    		// 
    		this.RectY.Location = new System.Drawing.Point(24, 70);
    		this.RectY.Name = "RectY";
    		this.RectY.Size = new System.Drawing.Size(40, 20);
    		this.RectY.TabIndex = 6;
    		this.RectY.Text = "";
    		// 
    		// RectX
    		// 
    		this.RectX.Location = new System.Drawing.Point(24, 40);
    		this.RectX.Name = "RectX";
    		this.RectX.Size = new System.Drawing.Size(40, 20);
    		this.RectX.TabIndex = 5;
    		this.RectX.Text = "";
    		// 
    		// label4
    		// 
    		this.label4.Location = new System.Drawing.Point(72, 72);
    		this.label4.Name = "label4";
    		this.label4.Size = new System.Drawing.Size(40, 16);
    		this.label4.TabIndex = 4;
    		this.label4.Text = "Height";
    		// 
    		// label3
    		// 
    		this.label3.Location = new System.Drawing.Point(72, 42);
    		this.label3.Name = "label3";
    		this.label3.Size = new System.Drawing.Size(40, 16);
    		this.label3.TabIndex = 3;
    		this.label3.Text = "Width";
    		// 
    		// label2
    		// 
    		this.label2.Location = new System.Drawing.Point(8, 72);
    		this.label2.Name = "label2";
    		this.label2.Size = new System.Drawing.Size(16, 16);
    		this.label2.TabIndex = 2;
    		this.label2.Text = "Y";
    		// 
    		// label1
    		// 
    		this.label1.Location = new System.Drawing.Point(8, 42);
    		this.label1.Name = "label1";
    		this.label1.Size = new System.Drawing.Size(16, 16);
    		this.label1.TabIndex = 1;
    		this.label1.Text = "X";
    		// 
    		// FullPage
    		// 
    		this.FullPage.Location = new System.Drawing.Point(8, 16);
    		this.FullPage.Name = "FullPage";
    		this.FullPage.Size = new System.Drawing.Size(112, 16);
    		this.FullPage.TabIndex = 0;
    		this.FullPage.Text = "Full Page";
    		// 
    		// Cancel
    		// 
    		this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    		this.Cancel.Location = new System.Drawing.Point(272, 288);
    		this.Cancel.Name = "Cancel";
    		this.Cancel.Size = new System.Drawing.Size(80, 24);
    		this.Cancel.TabIndex = 7;
    		this.Cancel.Text = "Cancel";
    		// 
    		// label7
    		// 
    		this.label7.Location = new System.Drawing.Point(48, 88);
    		this.label7.Name = "label7";
    		this.label7.Size = new System.Drawing.Size(80, 16);
    		this.label7.TabIndex = 9;
    		this.label7.Text = "(In Millimeters)";
    		// 
    		// DmoPrint
    		// 
    		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    		this.ClientSize = new System.Drawing.Size(360, 317);
    		this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.Cancel,
                this.grp,
                this.OK});
    		this.MaximizeBox = false;
    		this.MinimizeBox = false;
    		this.Name = "DmoPrint";
    		this.Text = "TerMergePrint Example";
    		this.Load += new System.EventHandler(this.DmoPrint_Load);
    		this.Activated += new System.EventHandler(this.DmoPrint_Activated);
    		this.grp.ResumeLayout(false);
    		this.groupBox2.ResumeLayout(false);
    		this.groupBox1.ResumeLayout(false);
    		this.ResumeLayout(false);
		}
		#endregion
		// Ðåàêöèÿ íà çàãðóçêó äèàëîãà:
		void DmoPrint_Load (object sender, EventArgs ev)
		{
			// The start position shown is taken from the parent's print state each time the dialog
			// loads.
			StrPrint pr = dm.print;
			StartPos.Text = pr.NextPos.ToString();
		}
		// Ðåàêöèÿ íà àêòèâèçàöèþ äèàëîãà:
		void DmoPrint_Activated(object sender, EventArgs e)
		{
			// With Cancel focused, pressing Enter dismisses the dialog.
			Cancel.Focus();
		}
		// Ðåàêöèÿ íà íàæàòèå êíîïêè OK:
		void OK_Click(object sender, EventArgs ev)
		{
			// Closing with OK tells the caller to read the controls; Cancel returns without any
			// change.
			DialogResult = DialogResult.OK;
		}
		internal int ToInt (TextBox item)
		{
			// Uses the same fallback as the string overload, so an empty box reads as 0.
			return ToInt(item.Text);
		}
		/// <summary>
		/// Empty, non-numeric or out-of-range text gives 0, so a caller reading the fields never
		/// gets an exception.
		/// </summary>
		internal int ToInt (string txt)
		{
			try {
				// For example, "12" gives 12, while "12.5", "abc" or "3000000000" throw inside the
				// conversion and end up as 0.
				return System.Convert.ToInt32(txt);
			} catch (Exception) {
				return 0;
			}
		}
		internal bool True (int val)
		{
			// Any non-zero value counts as true, so both 1 and -1 give true.
			return val != 0;
		}

		/// <summary>
		/// Set once in the constructor and read by Load.
		/// </summary>
		Demo dm;																// Ðîäèòåëüñêèé êëàññ
		internal System.Windows.Forms.Button OK;
		internal System.Windows.Forms.Button Cancel;
		internal System.Windows.Forms.GroupBox grp;
		internal System.Windows.Forms.GroupBox groupBox1;
		internal System.Windows.Forms.CheckBox FullPage;
		internal System.Windows.Forms.Label label1;
		internal System.Windows.Forms.Label label2;
		internal System.Windows.Forms.Label label3;
		internal System.Windows.Forms.Label label4;
		internal System.Windows.Forms.TextBox RectX;
		internal System.Windows.Forms.TextBox RectY;
		internal System.Windows.Forms.TextBox RectWidth;
		internal System.Windows.Forms.TextBox RectHeight;
		internal System.Windows.Forms.GroupBox groupBox2;
		internal System.Windows.Forms.RadioButton DefPrinter;
		internal System.Windows.Forms.RadioButton SpecPrinter;
		internal System.Windows.Forms.RadioButton SpecScreen;
		internal System.Windows.Forms.Label label5;
		internal System.Windows.Forms.TextBox StartPos;
		internal System.Windows.Forms.CheckBox OnePage;
		internal System.Windows.Forms.CheckBox FileInString;
		internal System.Windows.Forms.Label label6;
		internal System.Windows.Forms.TextBox FileName;
		internal System.Windows.Forms.CheckBox PrintHiddenText;
		internal System.Windows.Forms.CheckBox PrintMarginArea;
		internal System.Windows.Forms.Label label7;
		/// <summary>
		/// Stays null unless the designer adds components, which is why Dispose checks it first.
		/// </summary>
		private System.ComponentModel.Container components = null;
    }
}
