/*
 * Closes and saves the document in an editor window, choosing between HTML output through HtsWrite
 * and the text engine's own save. HtsClose works only on the top window, asks whether to save a
 * modified document, then disposes the engine. HtsSaveFromTer swaps the link settings and the
 * picture file base name for the length of one write, then restores them. Each successful save
 * clears the engine's modified flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT {
  //-------------------------------
  internal partial class COut : CalvoTia.HT.COp {
    //---------------------------------
    internal COut(Htn Htn) : base(Htn) {
    }

    //--------------------------------
    public bool HtsClose(int output, string OutFile, out string HtmlText) {
      Htn Topn;
      HtmlText = "";
      Topn = e.HtsGetTopWin();
      // A window that is not the top one hands the whole close to the top window's handler.
      if ((object)e != (object)Topn)
        return e.TopHtn.HtsClose(output, OutFile, out HtmlText);
      if (!e.HtsInViewMode()) {
        if (e.HtsModified()) {
          DialogResult answer;
          // Yes saves and aborts the close if saving fails; Cancel aborts; No goes on to disposal
          // without saving.
          if ((answer = ShowMessage("File Modified. Do You Wish to Save the Modifications?", e.FileName, MessageBoxButtons.YesNoCancel)) == DialogResult.Yes) {
            if (!HtsSave(output, OutFile, out HtmlText))
              return false;
          } else if (answer == DialogResult.Cancel)
            return false;
        }
      }

      e.tern.Dispose();
      return true;
    }

    //--------------------------------------
    public bool HtsSave(int output, string OutFile, out string HtmlText) {
      int len = 0;
      bool ok = false;
      string s = "";

      HtmlText = "";
      // Only file output (output 0) checks the name length, so a name over 256 characters fails
      // before anything is written.
      if (output == 0) {
        len = OutFile.Length;
        if (len > 256)
          return PrintError("File name too long!", 6);
      }
      // HTML documents, and a file save with an empty name, go through HtsWrite: mode 2 for no
      // name, 0 for a named file, 1 for text returned in HtmlText.
      if (len == 0 || e.IsHtmlFile) {
        if (output == 0) {
          if (len == 0)
            ok = HtsWrite(2, OutFile, out s, false);
          else
            ok = HtsWrite(0, OutFile, out s, false);
        } else
          ok = HtsWrite(1, OutFile, out HtmlText, false);
      } else {
        // Other documents are saved by the engine itself after its output format is set to 2.
        tern.TerSetOutputFormat(2);
        if (output == 0)
          ok = tern.SaveTerFile(OutFile);
        else {
          HtmlText = tern.GetTerBuffer();
          if (HtmlText != null)
            ok = true;
        }
      }
      if (ok)
        tern.TerSetModify(false);
      return ok;
    }

    //-------------------------------
    public bool HtsSaveFromTer(bool ToFile, string OutFile, out string buf, string key) {
      bool clr;
      bool r;
      string PictFile;
      string save_file = "";
      string ver;
      int i;
      int len;
      tc.StrTerField t = new tc.StrTerField();
      int save_link_style = 0;
      Color save_link_color = tc.CLR_AUTO;


      if (key != null && key.Length > 0)
        Htn.HtsSetLicenseKey(key);
      clr = false;
      if (clr) {
        HtsInit(false, null, null, null, 0);
        e.HtsSetFlags(true, 17);
        e.InRtfToHtml = true;
      } else {
        save_link_style = e.LinkStyle;
        save_link_color = e.LinkColor;

        tern.GetTerFields(ref t);
        e.LinkStyle = t.LinkStyle;
        // Link settings are taken from the engine's fields, with flag 128 cleared from the style;
        // the previous values are put back after the write.
        hc.ResetUintFlag(ref e.LinkStyle, 128);
        e.LinkColor = t.LinkColor;
        e.HtsSetFlags(true, 17);
      }

      ver = tern.TerGetHtmlDocTitle();
      if (ver != null && ver.Length > 0) {
        e.DocTitle = ver;
      }

      // When the picture base is HTS_, picture files are named after the output file. For
      // dir\page.htm the backward scan stops at the last dot and gives dir\page_; a slash or colon
      // met first keeps the whole name, so dir.x\page gives dir.x\page_.
      if (True(OutFile) && OutFile.Length > 0 && True(e.DefBasePictFile) && String.Compare(e.DefBasePictFile, "HTS_", true) == 0) {
        save_file = OutFile;
        len = save_file.Length;
        for (i = len - 1; i >= 0; i--) {
          if (IsSlash(save_file[i]) || save_file[i] == ':')
            break;
          if (save_file[i] == '.') {
            save_file = save_file.Substring(0, i);
            break;
          }
        }
        save_file += "_";
        PictFile = e.DefBasePictFile;
        e.DefBasePictFile = save_file;
        // save_file now holds the old base, so it can be restored after HtsWrite.
        save_file = PictFile;
      }

      r = HtsWrite(ToFile ? 0 : 1, OutFile, out buf, false);
      if (save_file.Length > 0) {
        e.DefBasePictFile = save_file;
      }

      if (!clr) {
        e.LinkColor = save_link_color;
        e.LinkStyle = save_link_style;
      }

      if (r)
        tern.TerSetModify(false);
      return r;
    }
  }
}
