/*
 * A modal dialog that edits one entry of the parent Demo's dm.ctl table, the one at the parent's
 * CurCtl index. The load handler copies that entry's position, size, display flags and file name
 * into the controls. OK_Click reads them back, parses the four numbers through ToInt, marks the
 * entry in use, clears its toc and form, and stores it at the same index. Cancel leaves the entry
 * unchanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ComponentModel;

#pragma warning disable 1591

namespace Demo
{
	/// <summary>
	/// A MenuItem that also carries an integer CmdId; nothing in this file reads or sets it.
	/// </summary>
	class OurMenuItem: MenuItem
	{
		internal int CmdId;
	}

	class DmoOpen : Form
	{
#region Windows Form Designer generated code
		private Demo dm;
		/// <summary>
		/// Copied from the parent once, at construction, so the dialog keeps editing that index
		/// even if dm.CurCtl changes while it is open.
		/// </summary>
		private int CurCtl;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox InitX;
		private System.Windows.Forms.TextBox InitY;
		private System.Windows.Forms.TextBox InitWidth;
		private System.Windows.Forms.TextBox InitHeight;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox WordWrap;
		private System.Windows.Forms.CheckBox PageMode;
		private System.Windows.Forms.CheckBox PrintViewMode;
		private System.Windows.Forms.CheckBox FittedView;
		private System.Windows.Forms.CheckBox VertScrollBar;
		private System.Windows.Forms.CheckBox HorzScrollBar;
		private System.Windows.Forms.CheckBox ShowRuler;
		private System.Windows.Forms.CheckBox ShowStatusBar;
		private System.Windows.Forms.CheckBox ShowToolBar;
		private System.Windows.Forms.CheckBox ShowMenu;
		private System.Windows.Forms.CheckBox BorderMargin;
		private System.Windows.Forms.CheckBox ReadOnlyMode;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.TextBox file;
		private System.Windows.Forms.CheckBox ShowVRuler;
		private System.ComponentModel.Container components = null;

		public DmoOpen(Demo parent)
		{
			dm = parent;
			CurCtl = dm.CurCtl;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.file = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.ReadOnlyMode = new System.Windows.Forms.CheckBox();
			this.BorderMargin = new System.Windows.Forms.CheckBox();
			this.ShowMenu = new System.Windows.Forms.CheckBox();
			this.ShowToolBar = new System.Windows.Forms.CheckBox();
			this.ShowStatusBar = new System.Windows.Forms.CheckBox();
			this.ShowRuler = new System.Windows.Forms.CheckBox();
			this.HorzScrollBar = new System.Windows.Forms.CheckBox();
			this.VertScrollBar = new System.Windows.Forms.CheckBox();
			this.FittedView = new System.Windows.Forms.CheckBox();
			this.PrintViewMode = new System.Windows.Forms.CheckBox();
			this.PageMode = new System.Windows.Forms.CheckBox();
			this.WordWrap = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.InitHeight = new System.Windows.Forms.TextBox();
			this.InitWidth = new System.Windows.Forms.TextBox();
			this.InitY = new System.Windows.Forms.TextBox();
			this.InitX = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.ShowVRuler = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// OK
			// 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(208, 312);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(80, 24);
			this.OK.TabIndex = 4;
			this.OK.Text = "OK";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(296, 312);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(80, 24);
			this.Cancel.TabIndex = 5;
			this.Cancel.Text = "Cancel";

			this.groupBox1.Controls.Add(this.groupBox4);
			this.groupBox1.Controls.Add(this.groupBox3);
			this.groupBox1.Controls.Add(this.groupBox2);
			this.groupBox1.Location = new System.Drawing.Point(8, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(368, 304);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;

			this.groupBox4.Controls.Add(this.file);
			this.groupBox4.Location = new System.Drawing.Point(8, 248);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(344, 48);
			this.groupBox4.TabIndex = 2;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "File to open";

			this.file.Location = new System.Drawing.Point(8, 16);
			this.file.Name = "file";
			this.file.Size = new System.Drawing.Size(328, 20);
			this.file.TabIndex = 0;
			this.file.Text = "";

			this.groupBox3.Controls.Add(this.ShowVRuler);
			this.groupBox3.Controls.Add(this.ReadOnlyMode);
			this.groupBox3.Controls.Add(this.BorderMargin);
			this.groupBox3.Controls.Add(this.ShowMenu);
			this.groupBox3.Controls.Add(this.ShowToolBar);
			this.groupBox3.Controls.Add(this.ShowStatusBar);
			this.groupBox3.Controls.Add(this.ShowRuler);
			this.groupBox3.Controls.Add(this.HorzScrollBar);
			this.groupBox3.Controls.Add(this.VertScrollBar);
			this.groupBox3.Controls.Add(this.FittedView);
			this.groupBox3.Controls.Add(this.PrintViewMode);
			this.groupBox3.Controls.Add(this.PageMode);
			this.groupBox3.Controls.Add(this.WordWrap);
			this.groupBox3.Location = new System.Drawing.Point(8, 104);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(344, 144);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;

			this.ReadOnlyMode.Location = new System.Drawing.Point(8, 120);
			this.ReadOnlyMode.Name = "ReadOnlyMode";
			this.ReadOnlyMode.Size = new System.Drawing.Size(144, 16);
			this.ReadOnlyMode.TabIndex = 11;
			this.ReadOnlyMode.Text = "Read-only Mode";
			// 
			// BorderMargin
			// 
			this.BorderMargin.Location = new System.Drawing.Point(152, 104);
			this.BorderMargin.Name = "BorderMargin";
			this.BorderMargin.Size = new System.Drawing.Size(192, 16);
			this.BorderMargin.TabIndex = 10;
			this.BorderMargin.Text = "Display margin space around text box";
			// 
			// ShowMenu
			// 
			this.ShowMenu.Location = new System.Drawing.Point(152, 88);
			this.ShowMenu.Name = "ShowMenu";
			this.ShowMenu.Size = new System.Drawing.Size(144, 16);
			this.ShowMenu.TabIndex = 9;
			this.ShowMenu.Text = "Show Menu";
			// 
			// ShowToolBar
			// 
			this.ShowToolBar.Location = new System.Drawing.Point(152, 64);
			this.ShowToolBar.Name = "ShowToolBar";
			this.ShowToolBar.Size = new System.Drawing.Size(144, 16);
			this.ShowToolBar.TabIndex = 8;
			this.ShowToolBar.Text = "Show Toolbar";
			// 
			// ShowStatusBar
			// 
			this.ShowStatusBar.Location = new System.Drawing.Point(152, 48);
			this.ShowStatusBar.Name = "ShowStatusBar";
			this.ShowStatusBar.Size = new System.Drawing.Size(144, 16);
			this.ShowStatusBar.TabIndex = 7;
			this.ShowStatusBar.Text = "Show Status Bar";
			// 
			// ShowRuler
			// 
			this.ShowRuler.Location = new System.Drawing.Point(152, 16);
			this.ShowRuler.Name = "ShowRuler";
			this.ShowRuler.Size = new System.Drawing.Size(144, 16);
			this.ShowRuler.TabIndex = 6;
			this.ShowRuler.Text = "Show Horizontal Ruler";
			// 
			// HorzScrollBar
			// 
			this.HorzScrollBar.Location = new System.Drawing.Point(8, 104);
			this.HorzScrollBar.Name = "HorzScrollBar";
			this.HorzScrollBar.Size = new System.Drawing.Size(144, 16);
			this.HorzScrollBar.TabIndex = 5;
			this.HorzScrollBar.Text = "Horizontal Scroll Bar";
			// 
			// VertScrollBar
			// 
			this.VertScrollBar.Location = new System.Drawing.Point(8, 88);
			this.VertScrollBar.Name = "VertScrollBar";
			this.VertScrollBar.Size = new System.Drawing.Size(144, 16);
			this.VertScrollBar.TabIndex = 4;
			this.VertScrollBar.Text = "Vertical Scroll Bar";
			// 
			// FittedView
			// 
			this.FittedView.Location = new System.Drawing.Point(8, 64);
			this.FittedView.Name = "FittedView";
			this.FittedView.Size = new System.Drawing.Size(144, 16);
			this.FittedView.TabIndex = 3;
			this.FittedView.Text = "Fitted View Mode";
			// 
			// PrintViewMode
			// 
			this.PrintViewMode.Location = new System.Drawing.Point(8, 48);
			this.PrintViewMode.Name = "PrintViewMode";
			this.PrintViewMode.Size = new System.Drawing.Size(144, 16);
			this.PrintViewMode.TabIndex = 2;
			this.PrintViewMode.Text = "Print View Mode";
			// 
			// PageMode
			// 
			this.PageMode.Location = new System.Drawing.Point(8, 32);
			this.PageMode.Name = "PageMode";
			this.PageMode.Size = new System.Drawing.Size(144, 16);
			this.PageMode.TabIndex = 1;
			this.PageMode.Text = "PageMode";
			// 
			// WordWrap
			// 
			this.WordWrap.Location = new System.Drawing.Point(8, 16);
			this.WordWrap.Name = "WordWrap";
			this.WordWrap.Size = new System.Drawing.Size(144, 16);
			this.WordWrap.TabIndex = 0;
			this.WordWrap.Text = "Turn-on Word Wrap";

			this.groupBox2.Controls.Add(this.InitHeight);
			this.groupBox2.Controls.Add(this.InitWidth);
			this.groupBox2.Controls.Add(this.InitY);
			this.groupBox2.Controls.Add(this.InitX);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(8, 16);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(344, 80);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			// 
			// InitHeight
			// 
			this.InitHeight.Location = new System.Drawing.Point(192, 46);
			this.InitHeight.Name = "InitHeight";
			this.InitHeight.Size = new System.Drawing.Size(40, 20);
			this.InitHeight.TabIndex = 7;
			this.InitHeight.Text = "";
			// 
			// InitWidth
			// 
			this.InitWidth.Location = new System.Drawing.Point(192, 16);
			this.InitWidth.Name = "InitWidth";
			this.InitWidth.Size = new System.Drawing.Size(40, 20);
			this.InitWidth.TabIndex = 6;
			this.InitWidth.Text = "";
			// 
			// InitY
			// 
			this.InitY.Location = new System.Drawing.Point(56, 46);
			this.InitY.Name = "InitY";
			this.InitY.Size = new System.Drawing.Size(40, 20);
			this.InitY.TabIndex = 5;
			this.InitY.Text = "";
			// 
			// InitX
			// 
			this.InitX.Location = new System.Drawing.Point(56, 16);
			this.InitX.Name = "InitX";
			this.InitX.Size = new System.Drawing.Size(40, 20);
			this.InitX.TabIndex = 4;
			this.InitX.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(152, 48);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(48, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "Height";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(152, 18);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Width";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Initial Y";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Initial X";
			// 
			// ShowVRuler
			// 
			this.ShowVRuler.Location = new System.Drawing.Point(152, 32);
			this.ShowVRuler.Name = "ShowVRuler";
			this.ShowVRuler.Size = new System.Drawing.Size(144, 16);
			this.ShowVRuler.TabIndex = 12;
			this.ShowVRuler.Text = "Show Vertical Ruler";
			// 
			// DmoOpen
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(384, 341);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.OK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DmoOpen";
			this.Text = "Open Parameters for a New TE Window";
			this.Load += new System.EventHandler(this.DmoOpen_Load);
			this.Activated += new System.EventHandler(this.DmoOpen_Activated);

			this.groupBox1.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
#endregion

		/// <summary>
		/// Runs before the form is first shown. Numbers are shown with ToString, so OK_Click has to
		/// parse them back with ToInt.
		/// </summary>
		private void DmoOpen_Load(object sender, System.EventArgs ev)
		{
			Demo.StrCtl sctl = dm.ctl[CurCtl];
			InitX.Text= sctl.x.ToString();
			InitY.Text= sctl.y.ToString();
			InitWidth.Text = sctl.width.ToString();
			InitHeight.Text = sctl.height.ToString();
			WordWrap.Checked = sctl.WordWrap;
			PageMode.Checked = sctl.PageMode;
			PrintViewMode.Checked = sctl.PrintViewMode;
			FittedView.Checked = sctl.FittedView;
			ShowRuler.Checked = sctl.ShowRuler;
			ShowVRuler.Checked = sctl.ShowVRuler;
			ShowStatusBar.Checked = sctl.ShowStatusBar;
			ShowToolBar.Checked = sctl.ShowToolBar;
			VertScrollBar.Checked = sctl.VertScrollBar;
			HorzScrollBar.Checked = sctl.HorzScrollBar;
			ShowMenu.Checked = sctl.ShowMenu;
			BorderMargin.Checked = sctl.BorderMargin;
			ReadOnlyMode.Checked = sctl.ReadOnlyMode;
			file.Text = sctl.file;
		}

		/// <summary>
		/// Fires every time the dialog is activated, not only the first time, so focus returns to
		/// the file box whenever the dialog regains focus.
		/// </summary>
		private void DmoOpen_Activated(object sender, System.EventArgs e)
		{
			file.Focus();
		}


		/// <summary>
		/// The button's DialogResult closes the dialog after this handler returns. Cancel has no
		/// handler, so nothing is written back.
		/// </summary>
		private void OK_Click(object sender, System.EventArgs ev)
		{
			Demo.StrCtl sctl = dm.ctl[CurCtl];
			sctl.x = ToInt(InitX);
			sctl.y = ToInt(InitY);
			sctl.width = ToInt(InitWidth);
			sctl.height = ToInt(InitHeight);
			sctl.WordWrap = WordWrap.Checked;
			sctl.PageMode = PageMode.Checked;
			sctl.PrintViewMode = PrintViewMode.Checked;
			sctl.FittedView = FittedView.Checked;
			sctl.ShowRuler = ShowRuler.Checked;
			sctl.ShowVRuler = ShowVRuler.Checked;
			sctl.ShowStatusBar = ShowStatusBar.Checked;
			sctl.ShowToolBar = ShowToolBar.Checked;
			sctl.VertScrollBar = VertScrollBar.Checked;
			sctl.HorzScrollBar = HorzScrollBar.Checked;
			sctl.ShowMenu = ShowMenu.Checked;
			sctl.BorderMargin = BorderMargin.Checked;
			sctl.ReadOnlyMode = ReadOnlyMode.Checked;
			sctl.file = file.Text;
			// Marks the entry as in use and clears its toc and form references.
			sctl.InUse = true;
			sctl.toc = null;
			sctl.form = null;
			dm.ctl[CurCtl] = sctl;
		}

		internal int ToInt(TextBox item)
		{
			return ToInt(item.Text);
		}


		/// <summary>
		/// Any text that Convert.ToInt32 rejects gives 0 instead of throwing. For example, "12a"
		/// fails on format and "3000000000" overflows, and both come back as 0.
		/// </summary>
		internal int ToInt(string txt)
		{
			try
			{
				return Convert.ToInt32(txt);
			} 
			catch (Exception)
			{
				return 0;
			}
		}
	}
}
