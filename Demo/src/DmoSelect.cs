/*
 * Lists the editor windows open in the parent's ten slots and lets the user pick one. Load first
 * sets the parent's CurCtl to -1, so a cancelled dialog leaves -1. OK or a double-click stores the
 * chosen slot index there instead.
 */
using System;
using System.Windows.Forms;

namespace Demo {

	internal class DmoSelect : System.Windows.Forms.Form {
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox box;
        private Demo dm;
		private System.ComponentModel.Container components = null;


		public DmoSelect(Demo parent) {
			dm = parent;
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
            this.box = new System.Windows.Forms.ListBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // OK
            // 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Location = new System.Drawing.Point(40, 192);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(80, 24);
            this.OK.TabIndex = 4;
            this.OK.Text = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(128, 192);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(80, 24);
            this.Cancel.TabIndex = 5;
            this.Cancel.Text = "Cancel";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.box});
            this.groupBox1.Location = new System.Drawing.Point(8, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 184);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // box
            // 
            this.box.Location = new System.Drawing.Point(8, 16);
            this.box.Name = "box";
            this.box.Size = new System.Drawing.Size(184, 160);
            this.box.TabIndex = 0;

			this.box.DoubleClick += new System.EventHandler(this.box_DoubleClick);
            // 
            // DmoSelect
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(216, 221);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.groupBox1,
            this.Cancel,
            this.OK});
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DmoSelect";
            this.Text = "Select an Open TE Control";
            this.Load += new System.EventHandler(this.DmoSelect_Load);
            this.Activated += new System.EventHandler(this.DmoSelect_Activated);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
private void DmoSelect_Load(System.Object sender, System.EventArgs ev)  {
int i;

dm.CurCtl = -1;
// A slot is listed only if it is in use and has an editor. Each item keeps its slot index, so slot
// 3 shows its window title and yields 3.
for(i = 0;i < 10;++i)  {
	if(dm.ctl[i].InUse == true && dm.ctl[i].toc != null)  {
		ClsBox ss = new ClsBox((string)dm.ctl[i].form.Text,i);
		box.Items.Add(ss);
	}
}

// If no editor is open, the list is empty and nothing is selected.
if(box.Items.Count > 0) box.SelectedIndex = 0;
}

private void DmoSelect_Activated(object sender, System.EventArgs e) {
	box.Focus();
}

private void OK_Click(object sender, System.EventArgs ev)  {
	ClsBox ss = (ClsBox)box.SelectedItem;
	dm.CurCtl = ss.value;
}

private void box_DoubleClick(object sender, System.EventArgs ev) {
    DialogResult = DialogResult.OK;
	OK_Click(sender,ev);
	if(DialogResult == DialogResult.OK) this.Hide();
}

internal int ToInt(System.Windows.Forms.TextBox item)  {
	return ToInt(item.Text);
}

/// <summary>
/// Any conversion failure yields 0, so "12" gives 12 and "abc" gives 0.
/// </summary>
internal int ToInt(string txt)  {
	try  {
		return Convert.ToInt32(txt);
	}
	catch(Exception)  {
		return 0;
	}
}

	}

/// <summary>
/// Pairs a display title with a slot index. ToString returns the title, so that is what the list
/// box shows.
/// </summary>
public class ClsBox  {
internal string item;
internal int value;

public ClsBox(string ArgItem,int ArgValue)  {
item = ArgItem;
value = ArgValue;
}

public override string ToString() {
    return item;
}
}
}
