/*
 * Checks Form1 outside an export: the remembered output folder, the trial-counter reset, storing
 * the log window to a file, the About and Open Error dialogs, and the path box colour. Ui.Start
 * clears the program's registry keys, while Ui.Restart keeps them. Any test that needs state
 * across starts therefore uses Restart for its second start.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class FormTests
{
	const string Settings = @"HKEY_LOCAL_MACHINE\SOFTWARE\CalneVo\outlookSpiller";
	/// <summary>
	/// A second registry place that holds a copy of the TAM counter.
	/// </summary>
	const string Copy = @"HKEY_LOCAL_MACHINE\SOFTWARE\XBitEaME\EaME";

	[Fact]
	public void BringsBackTheOutputFolderOfTheLastExport()
	{
		string typed;
		string output = Ui.OutFolder(out typed);
		using (var form = Ui.Start())
		{
			Ui.Get<TextBox>(form, "txtOutPath").Text = typed;
			Ui.Click(form, "button1_Click");
		}
		// Restart keeps the registry, so the new form reads back the stored folder.
		using (var form = Ui.Restart())
			Assert.Equal(typed, Ui.Get<TextBox>(form, "txtOutPath").Text);
		Directory.Delete(output, true);
	}

	[Theory]
	[InlineData("16", "16")]
	[InlineData("3", "5")]
	public void ResetsABadTrialCounter(string counter, string copy)
	{
		// A first start creates the program's keys before the counter and its copy are
		// overwritten.
		Ui.Start().Dispose();
		Registry.SetValue(Settings, "TAM", counter);
		Registry.SetValue(Copy, "XBitEaME", copy);
		var captions = new List<string>();
		// The dialog opens while the form is shown, so its caption is gathered by Restart.
		Ui.Restart(captions).Dispose();
		Assert.Equal(new[] { "Please Register" }, captions);
		Assert.Equal("0", Registry.GetValue(Settings, "TAM", null));
		Assert.Equal("0", Registry.GetValue(Copy, "XBitEaME", null));
	}

	[Fact]
	public void StoresTheLogWindowToTheLogFileAndShowsIt()
	{
		string logFile = Path.GetTempFileName();
		using (var form = Ui.Start())
		{
			var log = Ui.Get<TextBox>(form, "txtLog");
			log.Text = "a line of the run";
			Ui.Get<TextBox>(form, "txtLogFileName").Text = logFile;
			// With text in the log window, checking the box asks first; answering Yes writes the
			// window to the file.
			Assert.Equal(new[] { "Log Data Available" }, Ui.Answer(() => Ui.Get<CheckBox>(form, "chkLogToFile").Checked = true, DialogResult.Yes));
			string stored = File.ReadAllText(logFile);
			Assert.Contains("Log Window Flushed to File at:", stored);
			Assert.Contains("a line of the run", stored);
			Assert.StartsWith("Log Window Flushed to File at:", log.Text);

			// Visible reads false while a parent is hidden, so the log's tab is selected before
			// toggling.
			Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
			var button = Ui.Get<Button>(form, "button3");
			// Each call flips the log's visibility and the button's caption.
			Ui.Click(form, "button3_Click");
			Assert.True(log.Visible);
			Assert.Equal("Hide Internal Log", button.Text);
			Ui.Click(form, "button3_Click");
			Assert.False(log.Visible);
			Assert.Equal("Show Internal Log", button.Text);
		}
		File.Delete(logFile);
	}

	[Fact]
	public void ShowsAboutAndSaysTheLogIsMissing()
	{
		using (var form = Ui.Start())
		{
			Assert.Equal(new[] { "About" }, Ui.Click(form, "menuItem12_Click"));
			Ui.Get<TextBox>(form, "txtLogFileName").Text = "/tmp/no_such_outlookspiller_log";
			Assert.Equal(new[] { "Open Error" }, Ui.Click(form, "menuItem6_Click"));
		}
	}

	[Fact]
	public void ColoursTheOutputPathByWhetherItsFolderExists()
	{
		using (var form = Ui.Start())
		{
			var path = Ui.Get<TextBox>(form, "txtOutPath");
			// Red marks a folder that does not exist and black one that does; Mono takes these
			// backslashed paths as rooted at /tmp.
			path.Text = @"\tmp\no_such_folder_here\";
			Assert.Equal(Color.Red, path.ForeColor);
			path.Text = @"\tmp\";
			Assert.Equal(Color.Black, path.ForeColor);
		}
	}
}
