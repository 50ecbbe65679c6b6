using System.Windows.Forms;
using CalvoTia.TE;
using Xunit;

namespace CalvoTia.Tests
{
	public class SmokeTests
	{
		// Needs an X display (Xvfb :99 with DISPLAY=:99, as .ci/run sets up).
		[Fact]
		public void TernCreatesInsideAForm()
		{
			using (var form = new Form())
			{
				var tern = new Tern();
				form.Controls.Add(tern);
				form.Show();
				Application.DoEvents();
				Assert.NotNull(tern);
				form.Close();
			}
		}
	}
}
