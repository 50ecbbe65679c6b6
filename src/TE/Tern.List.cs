using System;
using System.Collections.Generic;
using System.Drawing;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// The bullets the editor offers and the default list format that new lists take.
	/// </summary>
	public partial class Tern
	{
		// An installed bullet: its character and the face it is drawn in.
		internal class StrBullet { public char code; public string TypeFace = ""; }
		internal List<StrBullet> bullets = new List<StrBullet>();
		// The default number type (tc.NUMBER_...) and level text of each level; null: the list calls' own default.
		internal int[] DefListType = new int[MAX_LIST_LEVELS];
		internal string[] DefListText = new string[MAX_LIST_LEVELS];

		/// <summary>Installs a bullet: character code drawn in face TypeFace. Bullet n (from 1) is the one installed n-th.</summary>
		public bool TerAddBullet(int code, string TypeFace, bool repaint)
		{
			if (code <= 0 || code > 0xFFFF) return false;
			bullets.Add(new StrBullet { code = (char)code, TypeFace = TypeFace ?? "" });
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>Removes every installed bullet.</summary>
		public bool TerRemoveAllBullets(bool repaint)
		{
			bullets.Clear();
			if (repaint) Invalidate();
			return true;
		}

		/// <summary>
		/// Sets the format that level (0..8) of new lists takes: number type NumType (tc.NUMBER_...)
		/// and level text ("~n~" for level n's number). For NUMBER_BULLET the text is one character:
		/// below a space, the number (from 1) of an installed bullet (TerAddBullet), else the bullet
		/// character itself.
		/// </summary>
		public bool TerSetDefListFormat(int level, int NumType, string format)
		{
			if (level < 0 || level >= MAX_LIST_LEVELS || format == null) return false;
			if (NumType == NUMBER_BULLET && (format.Length != 1 || (format[0] < ' ' && (format[0] < 1 || format[0] > bullets.Count)))) return false;
			DefListType[level] = NumType;
			DefListText[level] = format;
			return true;
		}

		// A new list in the default format, with its override; returns the override id (for
		// TerCreateListBulletId), -1 on failure.
		internal int NewDefaultList()
		{
			int ListId = TerEditList(true, 0, false, "", true, 0);
			if (ListId < 0) return -1;
			for (int lvl = 0; lvl < MAX_LIST_LEVELS; lvl++)
			{
				string s = DefListText[lvl];
				if (s == null) continue;
				int font = 0;
				if (DefListType[lvl] == NUMBER_BULLET && s[0] < ' ')
				{
					// an installed bullet; one removed since then gives the plain bullet
					StrBullet b = s[0] <= bullets.Count ? bullets[s[0] - 1] : new StrBullet { code = '\u2022', TypeFace = TerFont[0].TypeFace };
					s = b.code.ToString();
					font = GetFontId(b.TypeFace, TerFont[0].TwipsSize, 0, Color.Black, CLR_WHITE);
				}
				TerEditListLevel(true, ListId, lvl, 1, DefListType[lvl], 0, s, font, 0);
			}
			return TerEditListOr(true, 0, false, ListId, true, 0);
		}
	}
}
