//-------------------------------------------------------------------
//	DmoField.cs - inserts a named (merge) field at the caret
//-------------------------------------------------------------------

using System;
using System.Windows.Forms;
using CalvoTia.TE;

namespace Demo
{
	/// <summary>
	/// Asks for a field name and the text that stands for the field, and inserts the field at
	/// the caret of the current editor as MERGEFIELD name (the name TerLocateField finds).
	/// </summary>
	internal class DmoField : Form
	{
		private Demo dm;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.GroupBox grp;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox FieldName;
		private System.Windows.Forms.TextBox FieldText;
		private System.ComponentModel.Container components = null;

		public DmoField(Demo parent)
		{
			dm = parent;
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			OK = new System.Windows.Forms.Button();
			Cancel = new System.Windows.Forms.Button();
			grp = new System.Windows.Forms.GroupBox();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			FieldName = new System.Windows.Forms.TextBox();
			FieldText = new System.Windows.Forms.TextBox();
			grp.SuspendLayout();
			SuspendLayout();

			OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			OK.Location = new System.Drawing.Point(136, 88);
			OK.Size = new System.Drawing.Size(80, 24);
			OK.TabIndex = 1;
			OK.Text = "OK";
			OK.Click += new System.EventHandler(OK_Click);

			Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Cancel.Location = new System.Drawing.Point(224, 88);
			Cancel.Size = new System.Drawing.Size(80, 24);
			Cancel.TabIndex = 2;
			Cancel.Text = "Cancel";

			label1.Location = new System.Drawing.Point(8, 20);
			label1.Size = new System.Drawing.Size(72, 16);
			label1.Text = "Field name";
			FieldName.Location = new System.Drawing.Point(80, 16);
			FieldName.Size = new System.Drawing.Size(208, 20);
			FieldName.TabIndex = 0;

			label2.Location = new System.Drawing.Point(8, 48);
			label2.Size = new System.Drawing.Size(72, 16);
			label2.Text = "Shown as";
			FieldText.Location = new System.Drawing.Point(80, 44);
			FieldText.Size = new System.Drawing.Size(208, 20);
			FieldText.TabIndex = 1;

			grp.Controls.AddRange(new System.Windows.Forms.Control[] { label1, FieldName, label2, FieldText });
			grp.Location = new System.Drawing.Point(8, 0);
			grp.Size = new System.Drawing.Size(296, 80);
			grp.TabIndex = 0;
			grp.TabStop = false;

			AcceptButton = OK;
			CancelButton = Cancel;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(312, 120);
			Controls.AddRange(new System.Windows.Forms.Control[] { grp, OK, Cancel });
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DmoField";
			Text = "Insert Field";
			grp.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Inserts the field: its text (empty: «name», as merge fields show) in the caret's font
		/// made a field font with the code MERGEFIELD name. An empty name keeps the dialog open.
		/// </summary>
		private void OK_Click(object sender, EventArgs ev)
		{
			string name = FieldName.Text.Trim();
			Tern toc = dm.CurCtl >= 0 ? dm.ctl[dm.CurCtl].toc : null;
			if (name.Length == 0 || toc == null)
			{
				DialogResult = DialogResult.None;
				return;
			}
			if (name.IndexOf(' ') >= 0) name = "\"" + name + "\"";
			string shown = FieldText.Text.Length > 0 ? FieldText.Text : "\u00AB" + FieldName.Text.Trim() + "\u00BB";
			int font = toc.TerGetFieldFont(toc.TerGetEffectiveFont(), 0, "MERGEFIELD " + name);
			toc.TerInsertText(shown, font, -1, true);
		}
	}
}
