using System;

namespace CalvoTia.TE
{
	/// <summary>
	/// Debug output for the control's users, as the engine writes its own.
	/// </summary>
	public partial class Tern
	{
		/// <summary>Writes the values, one after another, to the console while tc.DebugMode is set.</summary>
		public bool OurPrintf(params object[] args) { return COp.OurPrintf(args); }
	}
}
