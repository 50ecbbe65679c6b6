using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	/// <summary>
	/// Base of the add-on's dialogs: a column of labelled fields, each bound to one of the
	/// add-on's Dlg... values. The values are shown when the dialog opens and stored back on OK.
	/// </summary>
	internal class HtsDlg : Form
	{
		protected Htn e;
		readonly List<Action> store = new List<Action>();
		readonly Dictionary<string, Control> fields = new Dictionary<string, Control>();
		int y = 12;

		internal HtsDlg(Htn e, string title)
		{
			this.e = e;
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 60);
		}

		Label AddLabel(string text)
		{
			var l = new Label { Text = text, Left = 12, Top = y + 3, Width = 150, AutoSize = false };
			Controls.Add(l);
			return l;
		}

		// The field with this label (a check box's own text).
		internal Control Field(string label)
		{
			Control c;
			return fields.TryGetValue(label, out c) ? c : null;
		}

		void AddField(string label, Control c)
		{
			Controls.Add(c);
			fields[label] = c;
		}

		protected void AddString(string label, Func<string> get, Action<string> set)
		{
			AddLabel(label);
			var t = new TextBox { Left = 165, Top = y, Width = 200, Text = get() ?? "" };
			AddField(label, t);
			store.Add(() => set(t.Text));
			y += 28;
		}

		protected void AddInt(string label, Func<int> get, Action<int> set, int min = 0, int max = 100000)
		{
			AddLabel(label);
			var t = new NumericUpDown { Left = 165, Top = y, Width = 90, Minimum = min, Maximum = max, Value = Math.Max(min, Math.Min(max, get())) };
			AddField(label, t);
			store.Add(() => set((int)t.Value));
			y += 28;
		}

		protected void AddBool(string label, Func<int> get, Action<int> set)
		{
			var c = new CheckBox { Text = label, Left = 12, Top = y, Width = 350, Checked = get() != 0 };
			AddField(label, c);
			store.Add(() => set(c.Checked ? 1 : 0));
			y += 28;
		}

		// A choice among items; the value is the chosen index (first - 1 for none) .
		protected void AddChoice(string label, string[] items, int first, Func<int> get, Action<int> set)
		{
			AddLabel(label);
			var c = new ComboBox { Left = 165, Top = y, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
			c.Items.AddRange(items);
			int sel = get() - first;
			if (sel >= 0 && sel < items.Length) c.SelectedIndex = sel;
			else if (items.Length > 0) c.SelectedIndex = 0;
			AddField(label, c);
			store.Add(() => set(c.SelectedIndex + first));
			y += 28;
		}

		protected void AddColor(string label, Func<Color> get, Action<Color> set)
		{
			AddLabel(label);
			var b = new Button { Left = 165, Top = y - 2, Width = 90, BackColor = get() };
			b.Click += (s, a) => { using (var cd = new ColorDialog { Color = b.BackColor }) if (cd.ShowDialog(this) == DialogResult.OK) b.BackColor = cd.Color; };
			AddField(label, b);
			store.Add(() => set(b.BackColor));
			y += 30;
		}

		// OK and Cancel under the fields.
		protected void Finish()
		{
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 200, Top = y + 8, Width = 80 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 285, Top = y + 8, Width = 80 };
			ok.Click += (s, a) => { foreach (Action st in store) st(); e.DlgCancel = false; };
			cancel.Click += (s, a) => e.DlgCancel = true;
			Controls.Add(ok); Controls.Add(cancel);
			AcceptButton = ok; CancelButton = cancel;
			ClientSize = new Size(380, y + 44);
		}
	}

	// Font size of the selection: size 1..7 (DlgInt1), relative to the base size (DlgInt2).
	internal class htsdlg_font_size : HtsDlg
	{
		internal htsdlg_font_size(Htn e) : base(e, "Font Size")
		{
			AddInt("Size (1 to 7, or +/- steps):", () => e.DlgInt1, v => e.DlgInt1 = v, -7, 7);
			AddBool("Relative to the base font size", () => e.DlgInt2, v => e.DlgInt2 = v);
			Finish();
		}
	}

	// A picture: file (DlgString1), image map (DlgInt1), alignment (DlgInt2: 0 bottom, 1 middle,
	// 2 top of the line, 3 and 4 at the left or right with the text around it); DlgInt3 set means
	// an input image of a form.
	internal class htsdlg_picture : HtsDlg
	{
		internal htsdlg_picture(Htn e) : base(e, e.DlgInt3 != 0 ? "Input Image" : "Insert Picture")
		{
			AddString("Picture file:", () => e.DlgString1, v => e.DlgString1 = v);
			AddBool("Picture is an image map", () => e.DlgInt1, v => e.DlgInt1 = v);
			AddChoice("Alignment:", new[] { "Bottom", "Middle", "Top", "Left, text around", "Right, text around" }, 0, () => e.DlgInt2, v => e.DlgInt2 = v);
			Finish();
		}
	}

	// A horizontal rule: width (DlgInt1, percent of the window), thickness (DlgInt2, points),
	// alignment (DlgInt3: 1 centre, 2 right, 1024 left).
	internal class htsdlg_rule : HtsDlg
	{
		internal htsdlg_rule(Htn e) : base(e, "Horizontal Rule")
		{
			AddInt("Width (percent):", () => e.DlgInt1, v => e.DlgInt1 = v, 1, 100);
			AddInt("Thickness (points):", () => e.DlgInt2, v => e.DlgInt2 = v, 0, 50);
			AddChoice("Alignment:", new[] { "Left", "Center", "Right" }, 0, () => e.DlgInt3 == 1 ? 1 : e.DlgInt3 == 2 ? 2 : 0, v => e.DlgInt3 = v == 1 ? 1 : v == 2 ? 2 : 1024);
			Finish();
		}
	}

	// A link: text (DlgString1), picture (DlgString2), address (DlgString3), name (DlgString4), map (DlgInt1).
	internal class htsdlg_link : HtsDlg
	{
		internal htsdlg_link(Htn e) : base(e, "Insert Link")
		{
			AddString("Link text:", () => e.DlgString1, v => e.DlgString1 = v);
			AddString("Link picture:", () => e.DlgString2, v => e.DlgString2 = v);
			AddString("Link address:", () => e.DlgString3, v => e.DlgString3 = v);
			AddString("Anchor name:", () => e.DlgString4, v => e.DlgString4 = v);
			AddBool("Picture is an image map", () => e.DlgInt1, v => e.DlgInt1 = v);
			Finish();
		}
	}

	// The data of an existing link: address (DlgString3), name (DlgString4), target (DlgString5).
	internal class htsdlg_link_data : HtsDlg
	{
		internal htsdlg_link_data(Htn e) : base(e, "Edit Link")
		{
			AddString("Link address:", () => e.DlgString3, v => e.DlgString3 = v);
			AddString("Anchor name:", () => e.DlgString4, v => e.DlgString4 = v);
			AddString("Target frame:", () => e.DlgString5, v => e.DlgString5 = v);
			Finish();
		}
	}

	// A selection field: name (DlgString1), multiple selection (DlgInt1), lines shown (DlgInt2).
	internal class htsdlg_select_field : HtsDlg
	{
		internal htsdlg_select_field(Htn e) : base(e, "Selection Field")
		{
			AddString("Field name:", () => e.DlgString1, v => e.DlgString1 = v);
			AddBool("Allow multiple selections", () => e.DlgInt1, v => e.DlgInt1 = v);
			AddInt("Lines shown:", () => e.DlgInt2, v => e.DlgInt2 = v, 1, 20);
			Finish();
		}
	}

	// A button field: type (DlgInt1), checked (DlgInt2), name (DlgString1), value (DlgString2).
	internal class htsdlg_button_field : HtsDlg
	{
		internal htsdlg_button_field(Htn e) : base(e, "Button Field")
		{
			AddChoice("Button type:", new[] { "Check box", "Radio button", "Submit", "Reset", "Button" }, 0,
				() => Array.IndexOf(ButtonTypes, e.DlgInt1), v => e.DlgInt1 = ButtonTypes[Math.Max(0, v)]);
			AddBool("Checked", () => e.DlgInt2, v => e.DlgInt2 = v);
			AddString("Field name:", () => e.DlgString1, v => e.DlgString1 = v);
			AddString("Value:", () => e.DlgString2, v => e.DlgString2 = v);
			Finish();
		}
		static readonly int[] ButtonTypes = { (int)CalvoTia.TE.tc.FormCtl.Checkbox, (int)CalvoTia.TE.tc.FormCtl.Radio, (int)CalvoTia.TE.tc.FormCtl.Submit, (int)CalvoTia.TE.tc.FormCtl.Reset, (int)CalvoTia.TE.tc.FormCtl.Button };
	}

	// A text field: type (DlgInt1), columns (DlgInt2), maximum length (DlgInt3), rows (DlgInt4), name (DlgString1).
	internal class htsdlg_text_field : HtsDlg
	{
		internal htsdlg_text_field(Htn e) : base(e, "Text Field")
		{
			AddChoice("Field type:", new[] { "Text", "Password", "Text area", "Hidden" }, 0,
				() => Array.IndexOf(TextTypes, e.DlgInt1), v => e.DlgInt1 = TextTypes[Math.Max(0, v)]);
			AddInt("Columns:", () => e.DlgInt2, v => e.DlgInt2 = v);
			AddInt("Maximum length:", () => e.DlgInt3, v => e.DlgInt3 = v);
			AddInt("Rows (text area):", () => e.DlgInt4, v => e.DlgInt4 = v);
			AddString("Field name:", () => e.DlgString1, v => e.DlgString1 = v);
			Finish();
		}
		static readonly int[] TextTypes = { (int)CalvoTia.TE.tc.FormCtl.Text, (int)CalvoTia.TE.tc.FormCtl.Password, (int)CalvoTia.TE.tc.FormCtl.TextArea, (int)CalvoTia.TE.tc.FormCtl.Hidden };
	}

	// The form of a field: DlgResult gets the form chosen (DlgInt1 the current one), -1 on cancel.
	internal class htsdlg_set_form : HtsDlg
	{
		internal htsdlg_set_form(Htn e) : base(e, "Select Form")
		{
			e.DlgResult = -1;
			AddChoice("Form:", FormNames(e, false), 0, () => e.DlgInt1, v => e.DlgResult = v);
			Finish();
		}
		internal static string[] FormNames(Htn e, bool AddNew)
		{
			var l = new List<string>();
			for (int i = 0; i < e.TotalForms; i++) l.Add("Form " + (i + 1) + ": " + (e.form[i] == null ? "" : e.form[i].action));
			if (AddNew) l.Add("New form");
			return l.ToArray();
		}
	}

	// A form to edit: DlgResult gets its index, TotalForms for a new one, -1 on cancel.
	internal class htsdlg_form_list : HtsDlg
	{
		internal htsdlg_form_list(Htn e) : base(e, "Forms")
		{
			e.DlgResult = -1;
			AddChoice("Form:", htsdlg_set_form.FormNames(e, true), 0, () => 0, v => e.DlgResult = v);
			Finish();
		}
	}

	// The form DlgInt1: method (DlgInt2, 1 post) and action (DlgString1).
	internal class htsdlg_form_edit : HtsDlg
	{
		internal htsdlg_form_edit(Htn e) : base(e, "Edit Form")
		{
			bool exists = e.DlgInt1 >= 0 && e.DlgInt1 < e.TotalForms && e.form[e.DlgInt1] != null;
			e.DlgInt2 = exists ? e.form[e.DlgInt1].method : 0;
			e.DlgString1 = exists ? e.form[e.DlgInt1].action : "";
			AddString("Action:", () => e.DlgString1, v => e.DlgString1 = v);
			AddChoice("Method:", new[] { "GET", "POST" }, 0, () => e.DlgInt2, v => e.DlgInt2 = v);
			Finish();
		}
	}

	// An item of a selection field: text (DlgString1), value (DlgString2), selected (DlgInt1),
	// inserted before the current item (DlgInt2) or added at the end.
	internal class htsdlg_add_sel_item : HtsDlg
	{
		internal htsdlg_add_sel_item(Htn e) : base(e, "Selection Item")
		{
			AddString("Item text:", () => e.DlgString1, v => e.DlgString1 = v);
			AddString("Item value:", () => e.DlgString2, v => e.DlgString2 = v);
			AddBool("Selected", () => e.DlgInt1, v => e.DlgInt1 = v);
			AddBool("Insert before the current item", () => e.DlgInt2, v => e.DlgInt2 = v);
			Finish();
		}
	}

	// The kind of text whose font is set: DlgResult gets its font slot, -1 on cancel.
	internal class htsdlg_select_font_ele : HtsDlg
	{
		internal htsdlg_select_font_ele(Htn e) : base(e, "Select Element")
		{
			e.DlgResult = -1;
			AddChoice("Element:", new[] { "Normal text", "Heading 1", "Heading 2", "Heading 3", "Heading 4", "Heading 5", "Heading 6", "Heading 7",
				"Address", "Block quote", "Definition term", "Definition data", "Preformatted", "Code", "Variable", "Keyboard", "Sample", "Small", "HV", "Teletype" },
				0, () => 0, v => e.DlgResult = v);
			Finish();
		}
	}

	// The look of links: style bits (DlgInt1: 1 underline, 2 bold, 4 italic) and colour (DlgColor1).
	internal class htsdlg_select_link_attrib : HtsDlg
	{
		internal htsdlg_select_link_attrib(Htn e) : base(e, "Link Attributes")
		{
			e.DlgInt1 = e.LinkStyle; e.DlgColor1 = e.LinkColor;
			AddBool("Underline", () => e.DlgInt1 & 1, v => e.DlgInt1 = (e.DlgInt1 & ~1) | v);
			AddBool("Bold", () => e.DlgInt1 & 2, v => e.DlgInt1 = (e.DlgInt1 & ~2) | (v << 1));
			AddBool("Italic", () => e.DlgInt1 & 4, v => e.DlgInt1 = (e.DlgInt1 & ~4) | (v << 2));
			AddColor("Link colour:", () => e.DlgColor1, v => e.DlgColor1 = v);
			Finish();
		}
	}
}
