/*
 * Hosts one Tern editor in a window tied to one of the parent's control slots. The slot index is
 * read from the parent's CurCtl when the form is built. Load copies the slot's position, size and
 * view settings into a new editor, hooks its events, loads the slot's file and writes the editor
 * and form back into the slot. Closing asks the editor whether it may exit, and Dispose clears the
 * slot. The other handlers answer editor callbacks such as hyperlinks, merge fields and word
 * replacement.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;

using CalvoTia.TE;

namespace Demo {

internal class DmoTe : System.Windows.Forms.Form {

#region win32 interface
[DllImport("USER32.DLL",EntryPoint="SendMessage")]
private static extern int SendMessage(IntPtr hWnd,int Msg,IntPtr wParam,int lParam);

/// <summary>
/// WM_PRINT with these flags asks a window to draw its client area, non-client area and children
/// into the device context passed as wParam.
/// </summary>
private const int WM_PRINT = 0x000000000000317;
private const int PRF_CLIENT = 0x00000000000000004;
private const int PRF_CHILDREN = 0x00000000000000010;
private const int PRF_NON_CLIENT = 0x00000000000000002;
private const int COMBINED_PRINTFLAGS = PRF_CLIENT | PRF_NON_CLIENT | PRF_CHILDREN ;

[DllImport("gdi32.dll",CharSet=CharSet.Unicode)]
internal static extern bool SetViewportOrgEx(IntPtr hDC,int x,int y,IntPtr pSize);

[DllImport("gdi32.dll",CharSet=CharSet.Unicode)]
internal static extern bool SetWindowOrgEx(IntPtr hDC,int x,int y,IntPtr pSize);

[DllImport("gdi32.dll",CharSet=CharSet.Unicode)]
internal static extern bool SetViewportExtEx(IntPtr hDC,int cx,int cy,IntPtr pSize);

[DllImport("gdi32.dll",CharSet=CharSet.Unicode)]
internal static extern bool SetWindowExtEx(IntPtr hDC,int cx,int cy,IntPtr pSize);

[DllImport("user32.dll",CharSet=CharSet.Unicode)]
internal static extern IntPtr GetDC(IntPtr hWnd);

[DllImport("user32.dll",CharSet=CharSet.Unicode)]
internal static extern int ReleaseDC(IntPtr hWnd,IntPtr hDC);
#endregion

    private Tern toc = null;
	private Demo dm;
    /// <summary>
    /// Slot index in the parent's ctl array, fixed for the life of this form; every slot access
    /// uses it.
    /// </summary>
    private int CurCtl;

	/// <summary>
	/// The parent's CurCtl must name the slot before this form is constructed, because it is read
	/// only here.
	/// </summary>
	public DmoTe(Demo parent) {
		dm = parent;
		CurCtl = dm.CurCtl;
		InitializeComponent();
	}

	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Clearing InUse and toc removes this window from the selection dialog's list. This runs
	/// before the disposing check, so it happens on every Dispose call.
	/// </summary>
	protected override void Dispose(bool disposing) {
		dm.ctl[CurCtl].InUse = false;
		dm.ctl[CurCtl].toc = null;
		dm.ctl[CurCtl].form = null;
		if( disposing ) {
			if(components != null) {
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	private void InitializeComponent() {
		//
		// DmoTe
		//
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(240, 173);
		this.Name = "DmoTe";
		this.Text = "title";
		this.Closing += new System.ComponentModel.CancelEventHandler(DmoTe_Closing);
		this.Load += new System.EventHandler(this.DmoTe_Load);
	}
private void DmoTe_Load(System.Object sender, System.EventArgs ev)  {
bool bool_false=false;

Demo.StrCtl slot;

slot = dm.ctl[CurCtl];

this.Location = new Point(slot.x, slot.y);

this.Size = new Size(slot.width, slot.height);

this.Text = "Unknown";

toc = new Tern();
toc.Location = new Point(0, 0);
toc.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
toc.WordWrap = slot.WordWrap;
toc.PageMode = slot.PageMode;
toc.PrintViewMode = slot.PrintViewMode;
toc.FittedView = slot.FittedView;
toc.ShowRuler = slot.ShowRuler;
toc.ShowVertRuler = slot.ShowVRuler;
toc.ShowStatusBar = slot.ShowStatusBar;
toc.ShowToolBar = slot.ShowToolBar;
toc.VertScrollBar = slot.VertScrollBar;
toc.HorzScrollBar = slot.HorzScrollBar;
toc.BorderMargin = slot.BorderMargin;
toc.ReadOnlyMode = slot.ReadOnlyMode;
toc.TabStop = false;
// When the slot asks for a menu, the editor builds it. Three entries are then appended to the
// first top-level menu: a separator and two file names, under ids 1000 and 1001.
if(slot.ShowMenu == true)  {
	this.Menu = toc.BuildMenu();
	toc.TerAddMenuItem(this.Menu.MenuItems[0],"-",0);
	toc.TerAddMenuItem(this.Menu.MenuItems[0],"misc.rtf",1000);
	toc.TerAddMenuItem(this.Menu.MenuItems[0],"test.rtf",1001);
	// Mono's forms go back to their first client size when a menu is set: the size is set again.
	this.Size = new Size(slot.width, slot.height);
}
toc.Parent = this;
toc.Hypertext +=new Tern.EventHypertext(Hypertext);
toc.MergeData += new Tern.EventMergeData(MergeData);
toc.Action += new Tern.EventAction(Action);
toc.TsfNewText +=	new Tern.EventTsfNewText(TsfNewText);
toc.TsfPhraseEnded += new Tern.EventTsfPhraseEnded(TsfPhraseEnded);
toc.TerSetFlags5(true,2);

// An empty file name leaves the editor blank. The extension checks match only all-lower or
// all-upper case, so ".Htm" takes neither branch.
if(slot.file.Length > 0)  {
	if(slot.file.EndsWith(".htm") == true || slot.file.EndsWith(".HTM") == true) toc.TerSetFlags4(true,1048576);
	if(slot.file.EndsWith(".doc") == true || slot.file.EndsWith(".DOC") == true) Tern.TerWrsSetLicenseKey(null);
	toc.ReadTerFile(slot.file);
}

if(bool_false == true)  {
	int PWidth=0,PHeight=0;
	toc.TerSetMarginEx(0,0,0,0,0,0,0,true);
	int to=toc.TerGetTextHeight();
	toc.TerGetPageOrientEx(0,out PWidth,out PHeight);
	PHeight = to + 360;
	toc.TerSetSectPageSize(-1,PaperKind.Custom,PWidth,to+360,true);
	toc.TerSetFlags5(true,524288);
	toc.TerSetFlags2(true,8192);
	toc.PageSizeChanging += new Tern.EventPageSizeChanging(PageSizeChanging);

	int xx; 
	int yy;

	xx = PWidth * 96/1440; yy = PHeight * 96/1440;
	yy += 150;
	toc.Size = new Size(xx,yy);
}

toc.Show();

// Publishing the editor and form marks this window as open for the selection dialog; the slot must
// be written back because slot is a copy.
slot.toc = toc;
slot.form = this;
dm.ctl[CurCtl] = slot;

}

/// <summary>
/// Keeps the editor filling the client area on every resize; toc is still null for any resize
/// before Load runs.
/// </summary>
protected override void OnResize(System.EventArgs ev)  {
if(toc != null)  {
	toc.Location = new Point(0, 0);
	toc.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
}
}

protected void PreHtmlAddon(System.Object Sender,System.Object HtmlAddonObject,bool reading)  {
}

protected void TsfNewText(System.Object Sender,string text,bool PhraseBegin)  {
}

protected void TsfPhraseEnded(System.Object Sender)  {
}

protected void ControlCreated(System.Object Sender)  {
toc.TerCommand(744);
}

protected void Preprocess(System.Object Sender,int ActionType,int ActionId)  {
}

protected void Action(System.Object Sender,int ActionType,int ActionId)  {
}

/// <summary>
/// Page 0 gets "First" and every later page gets " Next", with its leading space.
/// </summary>
protected void SetUserField(System.Object Sender,int PageNo,int TextPos)  {
if(PageNo == 0) toc.TerSetUserField("First");
else toc.TerSetUserField(" Next");
}

protected void Modified(System.Object Sender)  {
toc.OurPrintf("mod");
}

protected void TeKeyDown(System.Object Sender, System.Windows.Forms.KeyEventArgs ev)  {
toc.OurPrintf(ev.KeyValue);
}

/// <summary>
/// Replaces a fixed set of last words; "dog", for example, becomes "Golden Retriever". For any
/// other word, replace is false and NewText stays empty.
/// </summary>
protected void ReplaceLastWord(System.Object Sender,string LastWord,out bool replace, out string NewText)  {
replace = true;
NewText = "";
if(LastWord == "dog") NewText = "Golden Retriever";
else if(LastWord == "cat") NewText = "Himalayan tiger";
else if(LastWord == "abc") NewText = "efg";
else if(LastWord == "DOable") NewText = "Doable";
else if(LastWord == "can;t") NewText = "can't";
else replace = false;
}

protected void TextDrag(System.Object Sender, ref System.Windows.Forms.DragDropEffects effect)  {
toc.OurPrintf(effect);
}

protected bool TextDrop(System.Object Sender, System.Windows.Forms.DataObject data, ref System.Windows.Forms.DragDropEffects effect)  {
toc.OurPrintf(data,effect);
return true;
}

/// <summary>
/// Only "TextBox" gets a control, with the text "Name" for id 1 and "Address" for any other id.
/// Every other class name returns null.
/// </summary>
protected System.Windows.Forms.Control CreateEmbeddedControl(System.Object Sender, string ClassName, int id)  {
System.Windows.Forms.Control ctl = null;
if(ClassName == "TextBox")  {
	TextBox TB;
	TB = new TextBox();
	TB.Text = (id==1) ? "Name" : "Address";
	return TB;
}
return ctl;
}

protected void Hypertext(System.Object Sender, ref tc.StrHyperlink link)  {
string stt,st;
int ado;
// A link whose code is href="#name" jumps within the document. For href="#top", the prefix and
// closing quote are cut, leaving top, which goes to TerPosTagEx.
if(link.code.Length > 0 && link.code.StartsWith("href=\"#"))  {
	stt = "href=\"#";
	ado = stt.Length;
	st = link.code.Substring(ado);
	if(st.EndsWith("\"")) st = st.Substring(0,st.Length-1);
	toc.TerPosTagEx(1,0,st,3,true);
	toc.OurPrintf("name: ",st);
}
else  {
	MessageBox.Show(link.text,link.code, MessageBoxButtons.OK);
link.	used = true;
}
}

/// <summary>
/// Scales the new page size by 96/1440 and adds 150 to get the editor height, so 14400 gives 960 +
/// 150 = 1110.
/// </summary>
protected void PageSizeChanging(System.Object Sender, ref int NewPageSize)  {
int xx;
xx = NewPageSize * 96/1440;
xx += 150;
toc.Height = xx;
}

/// <summary>
/// Supplies only the "date" field, as today's date converted to a string. Any other name returns
/// false with empty data.
/// </summary>
protected bool MergeData(System.Object Sender,string name,out string data)  {
	data = "";
	if(name == "date")  {
		System.DateTime dateTime;
		dateTime = DateTime.Today;
		dateTime = dateTime.Date;
		data = Convert.ToString(dateTime);
		return true;
	}
	return false;
}

/// <summary>
/// If the editor refuses to exit, the close is cancelled and the slot stays in use. Otherwise the
/// editor is disposed here, and Dispose later clears the slot.
/// </summary>
private void DmoTe_Closing(object sender, System.ComponentModel.CancelEventArgs ev)  {
if(toc.TerQueryExit() == false)  {
	ev.Cancel = true;
}
else toc.Dispose();
}

protected void PageCount(System.Object Sender)  {
}

/// <summary>
/// Both entries share MenuClick, which chooses the editor command by the item's text, so renaming
/// an item changes which command it runs.
/// </summary>
private void SetContextMenu(Tern tern)  {
ContextMenu cmenu = new ContextMenu();

MenuItem mItem = new MenuItem();
mItem.Text = "Copy";
mItem.Click += new EventHandler(MenuClick);
cmenu.MenuItems.Add(mItem);

mItem = new MenuItem();
mItem.Text = "Paste";
mItem.Click += new EventHandler(MenuClick);
cmenu.MenuItems.Add(mItem);

tern.ContextMenu = cmenu;
}

internal void MenuClick(System.Object sender, System.EventArgs ev)  {
MenuItem mss = (MenuItem)sender;
if(toc == null) return;
if(mss.Text == "Copy") toc.TerCommand(629);
else if(mss.Text == "Paste") toc.TerCommand(630);
}

protected bool DrawControl(System.Object Sender, System.Windows.Forms.Control ctl, System.Drawing.Graphics gr, int x, int y, int width, int height)  {
string t="";

if(t != "")  {
	gr.FillRectangle(Brushes.Blue,x,y,width,height);
	gr.DrawRectangle(new Pen(Color.Green),x,y,width,height);
	string text = ctl.Text;
	Font font = new Font("Arial",320);
	SolidBrush brush = new SolidBrush(Color.Red);
	PointF point = new PointF(x+10,y+10);
	gr.DrawString(text,font,brush,point);
	return true;
}

if(t!= "")  {
	IntPtr h;
	IntPtr hOffscreenDC;
	h = ctl.Handle;
	hOffscreenDC = gr.GetHdc();
	SetViewportOrgEx(hOffscreenDC,x * 96/1440,y * 96/1440,(IntPtr)0);
	SetWindowOrgEx(hOffscreenDC,0,0,(IntPtr)0);
	SetWindowExtEx(hOffscreenDC,1440,1440,(IntPtr)0);
	SetViewportExtEx(hOffscreenDC,96,96,(IntPtr)0);
	SendMessage(h,WM_PRINT, hOffscreenDC, COMBINED_PRINTFLAGS);
	gr.ReleaseHdc(hOffscreenDC);
	return true;
}

if(t != "")  {
	Metafile MenuMeta;
	MenuMeta = GetControlMetafile(ctl);
	gr.DrawImage(MenuMeta,new Rectangle(x,y,width,height));
	return true;
}
return false;
}

/// <summary>
/// Builds an enhanced metafile sized to the control in pixels, using the screen DC as its
/// reference, and has the control paint itself into it through WM_PRINT. The graphics and the
/// screen DC are released before the metafile is returned to the caller.
/// </summary>
Metafile GetControlMetafile(Control ctl)  {
Rectangle r1 = new Rectangle();
IntPtr hWnd = (IntPtr)0;
Metafile	MenuMeta;
Graphics g;
IntPtr h,hOffscreenDC;
r1.X = r1.Y = 0; r1.Width = ctl.Width; r1.Height = ctl.Height;
hWnd = GetDC((IntPtr)0);
MenuMeta = new Metafile(hWnd,r1,MetafileFrameUnit.Pixel,EmfType.EmfOnly);
g = Graphics.FromImage(MenuMeta);
h = ctl.Handle;
hOffscreenDC = g.GetHdc();
SendMessage(h,WM_PRINT, hOffscreenDC, COMBINED_PRINTFLAGS);
g.ReleaseHdc(hOffscreenDC);
g.Dispose();
ReleaseDC((IntPtr)0,hWnd);
return MenuMeta;
}

}
}
