/*
 * Splits an attribute selector off a style's class text and stores its name and value on the style
 * entry. It also checks that a dotted style name has no empty segment. Both work on the shared
 * style table e.HtsStyle.
 */
namespace CalvoTia.HT {
using System.Windows.Forms;
using System.Drawing.Printing;

internal partial class CIn : COp
{
	#region ExtractClassAttrib

	private bool ExtractClassAttrib(ClsHtml html, int sty)
	{
		int i;
		// n stays at the full length when no '[' occurs, so the class text is then kept whole and
		// x stays empty.
		int l = e.HtsStyle[sty].EleClass.Length, n = l;
		string x = "";
		char c;
		bool b = false, c2 = false;

		e.HtsStyle[sty].ClassAttribName = "";
		e.HtsStyle[sty].ClassAttribVal = "";

		for (i = 0; i < l; i++)
		{
			c = e.HtsStyle[sty].EleClass[i];
			// Only the first '[' counts. For "btn[type=x]", n is 3, x is "type=x]" and the name
			// collects "type" before the '=' stops the loop.
			if (c == '[' && !c2)
			{
				n = i;
				b = c2 = true;
				x = e.HtsStyle[sty].EleClass.Substring(i + 1);
			}
			else
			{
				if (c2 && c == '=')
				{
					  break;
				}
				else if (b)
				{
					e.HtsStyle[sty].ClassAttribName += c;
				}
			}
		}
		
		// Cuts the class back to the text before '[', giving "btn" in the example.
		e.HtsStyle[sty].EleClass = e.HtsStyle[sty].EleClass.Substring(0, n);

		ExtractHtmlAttrib(x, e.HtsStyle[sty].ClassAttribName, out e.HtsStyle[sty].ClassAttribVal);

		return true;
	}

	#endregion /* ExtractClassAttrib */

	#region IsValidStyleName

	private bool IsValidStyleName(ClsHtml html, string name)
	{
		int i, nn = name.Length, ln;
		
		// An empty name counts as valid.
		if (nn == 0) return true;
		
		ln = 0;
		
		for (i = 0; i <= nn; i++)
		{
			if (i == nn || name[i] == '.')
			{
				// A segment with no characters, as in ".a", "a." or "a..b", makes the name
				// invalid.
				if (ln == 0) return false;
				
				ln = 0;
				
				if (i == nn) break;

				continue;
			}
			
			char c = name[i];
			
			bool b = false;

			if (c != '-' && ln == 0) b = true;
			else if (c != '_' && ln == 0) b = true;
			else if (c >= '0' && c <= '9' && ln > 0) b = true;
			else if (c == ':' && i + 1 < nn && name[i + 1] == ':' && ln > 0) b = true;
			else if (c == ':' && i > 0 && name[i - 1] == ':' && ln > 0) b = true;
			else if (c >= 'a' && c <= 'z') b = true;
			else if (c >= 'A' && c <= 'Z') b = true;
			else if (c == '_' || c == '-') b = true;
		
			if (!b) return false;
			
			ln++;
		}

		return true;
	}

	#endregion /* IsValidStyleName */
}
}
