using System;

namespace CalvoTia.TE
{
	using static tc;

	/// <summary>
	/// Licence keys. No key is valid here: the editor runs as it is, and the DOC converter (another
	/// product) is never licensed, so a .doc file is not read.
	/// </summary>
	public partial class Tern
	{
		internal const int ERR_DOC = 5;

		/// <summary>Refuses the key: returns false and changes nothing.</summary>
		public static bool TerSetLicenseKey(string key)
		{
			COp.OurPrintf("licence key refused");
			return false;
		}

		/// <summary>Refuses the DOC converter's key: returns false and changes nothing.</summary>
		public static bool TerWrsSetLicenseKey(string key)
		{
			COp.OurPrintf("DOC converter licence key refused");
			return false;
		}

		// A Word .doc file (an OLE compound file) needs the DOC converter: it refuses with its error.
		internal bool RefuseDocFile(byte[] data)
		{
			byte[] ole = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
			if (data.Length < ole.Length) return false;
			for (int i = 0; i < ole.Length; i++) if (data[i] != ole[i]) return false;
			rtfr.PrintError(ERR_DOC, "the DOC converter is not licensed");
			return true;
		}
	}
}
