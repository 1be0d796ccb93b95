/*
 * Checks that a freshly started Form1 presents itself as the trial version.
 */
using System.Windows.Forms;
using Xunit;

public class StartTests
{
	[Fact]
	public void OpensAsTheTrialVersion()
	{
		using (var form = Ui.Start())
		{
			Assert.Equal("outlookSpiller Trial Version 1.0.0", form.Text);
			Assert.True(Ui.Get<MenuItem>(form, "menuItem3").Visible);
		}
	}
}
