/*
 * Runs whole exports through Form1 against a new folder of MAPI profiles and a new output folder
 * for each test. Each test writes .eml files with Ui.Mail, starts the form, picks an output type
 * and folder, and invokes the Start handler. It then checks the captions of the dialogs that
 * opened and the relative paths of the saved files. The constructor must set MAPI_PROFILES before
 * any form starts, and Dispose deletes both folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using WindowsApplication1;
using Xunit;

public class ExportTests : IDisposable
{
	/// <summary>
	/// A store must hold exactly this one root folder, or IPMRootFolder throws; the expected paths
	/// leave its name out.
	/// </summary>
	const string Root = "Top of Personal Folders/";
	/// <summary>
	/// A GUID name gives each test instance its own profiles, so no mail leaks between tests.
	/// </summary>
	readonly string profiles = Path.Combine(Path.GetTempPath(), "profiles_" + Guid.NewGuid().ToString("N"));
	readonly string output;
	readonly string typed;

	public ExportTests()
	{
		// Set before Form1 starts, because logon reads the profiles folder from this variable.
		Environment.SetEnvironmentVariable("MAPI_PROFILES", profiles);
		Directory.CreateDirectory(profiles);
		// output is the real folder used for checks; typed is the backslashed form entered in the
		// path box.
		output = Ui.OutFolder(out typed);
	}

	public void Dispose()
	{
		Directory.Delete(profiles, true);
		Directory.Delete(output, true);
	}

	/// <summary>Starts Form1, types the output folder, presses Start and returns the dialogs' captions.</summary>
	string[] Export(Form1 form, string outPath = null, string outputType = "rbOutAsEML")
	{
		Ui.Get<RadioButton>(form, outputType).Checked = true;
		// A null outPath falls back to the typed output folder.
		Ui.Get<TextBox>(form, "txtOutPath").Text = outPath ?? typed;
		// button1_Click is the Start handler; every dialog it opens is answered OK and its caption
		// is returned.
		return Ui.Click(form, "button1_Click").ToArray();
	}

	string[] Saved()
	{
		// The +1 drops the separator after output. Ordinal order puts "hello(1).eml" before
		// "hello.eml" because '(' (0x28) sorts below '.' (0x2E).
		return Directory.GetFiles(output, "*", SearchOption.AllDirectories).Select(f => f.Substring(output.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
	}

	[Fact]
	public void ExportsEveryProfileStoreAndFolder()
	{
		// Two profiles with three stores between them, and one nested folder.
		Ui.Mail(profiles, "Outlook/Personal Folders/" + Root + "Inbox/1.eml", "Hello");
		Ui.Mail(profiles, "Outlook/Personal Folders/" + Root + "Inbox/Old/1.eml", "Older");
		Ui.Mail(profiles, "Outlook/Archive/" + Root + "Sent/1.eml", "Sent one");
		Ui.Mail(profiles, "Work/Mailbox/" + Root + "Inbox/1.eml", "Report");
		using (var form = Ui.Start())
		{
			Assert.Equal(new[] { "Success" }, Export(form, null, "rbtnOutAsTxt"));
			// Names are lower-cased, spaces become underscores, the root folder is dropped, and
			// each file name starts with the trial prefix.
			Assert.Equal(new[] {
				"outlook/archive/sent/(outlookspiller_trial_version)_sent_one.txt",
				"outlook/personal_folders/inbox/(outlookspiller_trial_version)_hello.txt",
				"outlook/personal_folders/inbox/old/(outlookspiller_trial_version)_older.txt",
				"work/mailbox/inbox/(outlookspiller_trial_version)_report.txt" }, Saved());
			// The prefix is also added to the saved mail's subject, not only to its file name.
			Assert.Contains("Subject: (outlookSpiller Trial Version) Hello\r\n",
				File.ReadAllText(output + "/outlook/personal_folders/inbox/(outlookspiller_trial_version)_hello.txt"));
			// A run stores the output folder in the registry exactly as typed.
			Assert.Equal(typed, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CalneVo\outlookSpiller", "OutPath", null));
		}
	}

	[Theory]
	[InlineData("rbOutAsEML", ".eml", "From:")]
	[InlineData("rbOutAsMSG", ".msg", "\xD0\xCF\x11\xE0")]
	[InlineData("rbtnOutAsTxt", ".txt", "From:")]
	[InlineData("rbtnOutAsTNEF", ".tnef", "\x78\x9F\x3E\x22")]
	[InlineData("rbtnOutAsHTML", ".html", "<")]
	public void SavesInTheChosenOutputType(string outputType, string extension, string start)
	{
		Ui.Mail(profiles, "Outlook/Store/" + Root + "Inbox/1.eml", "Hello");
		// The same subject twice forces the second file to take a "(1)" suffix.
		Ui.Mail(profiles, "Outlook/Store/" + Root + "Inbox/2.eml", "Hello");
		using (var form = Ui.Start())
			Export(form, null, outputType);
		string name = "outlook/store/inbox/(outlookspiller_trial_version)_hello";
		Assert.Equal(new[] { name + "(1)" + extension, name + extension }, Saved());
		// Code page 28591 maps each byte to one char, so binary signatures compare as text.
		// BinaryWriter writes 0x223E9F78 little-endian as 78 9F 3E 22.
		Assert.StartsWith(start, Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(output + "/" + name + extension)));
	}

	[Fact]
	public void RefusesABadOutputFolderOrNoOutlook()
	{
		Ui.Mail(profiles, "Outlook/Store/" + Root + "Inbox/1.eml", "Hello");
		using (var form = Ui.Start())
		{
			var path = Ui.Get<TextBox>(form, "txtOutPath");
			// A space in the folder name is refused, and the path box is rewritten with an
			// underscore.
			Assert.Equal(new[] { "Folder Error" }, Export(form, typed.Replace("ostest", "OS test")));
			Assert.Equal(typed.Replace("ostest", "os_test"), path.Text);
			// The rewritten folder does not exist, so it is refused too.
			Assert.Equal(new[] { "Folder Error" }, Export(form, path.Text));
			Assert.Empty(Saved());

			// An empty profiles folder leaves no profile to log on to. The run opens an
			// uncaptioned dialog, logs the connection failure, and still ends with Success.
			Directory.Delete(profiles, true);
			Directory.CreateDirectory(profiles);
			Assert.Equal(new[] { "", "Success" }, Export(form));
			Assert.Contains(" Connection Exception: ", Ui.Get<TextBox>(form, "txtLog").Text);
			Assert.Empty(Saved());
		}
	}

	[Fact]
	public void LogsAFailedProfileAndGoesOn()
	{
		// The Broken profile's store has no root folder, so reading it throws. The run logs this
		// and goes on to Good.
		Directory.CreateDirectory(profiles + "/Broken/Store");
		Ui.Mail(profiles, "Good/Store/" + Root + "Inbox/1.eml", "Hello");
		using (var form = Ui.Start())
		{
			Assert.Equal(new[] { "Success" }, Export(form));
			Assert.Contains(" Session Exception in trying to connect to profile: Broken", Ui.Get<TextBox>(form, "txtLog").Text);
			Assert.Equal(new[] { "good/store/inbox/(outlookspiller_trial_version)_hello.eml" }, Saved());
		}
	}

	[Fact]
	public void GivesSafeUniqueAndShortNames()
	{
		// A 220-character folder name makes the full path too long, so those mails land under
		// PathTooLong.
		string longFolder = new string('f', 220);
		// The saved name is cut to 59 characters: the 31-character prefix plus 28 of the subject.
		Ui.Mail(profiles, "P/S/" + Root + "Inbox/1.eml", "A subject that is much longer than the names allow: 0123456789");
		// A mail with no subject, To or From yields no file, and the run ends with a Warning!
		// dialog after Success.
		Ui.Mail(profiles, "P/S/" + Root + "Inbox/2.eml", null, null, null);
		Ui.Mail(profiles, "P/S/" + Root + longFolder + "/1.eml", "Same");
		Ui.Mail(profiles, "P/S/" + Root + longFolder + "/2.eml", "Same");
		using (var form = Ui.Start())
			Assert.Equal(new[] { "Success", "Warning!" }, Export(form));
		Assert.Equal(new[] {
			"PathTooLong/(outlookspiller_trial_version)_same(1).eml",
			"PathTooLong/(outlookspiller_trial_version)_same.eml",
			"p/s/inbox/(outlookspiller_trial_version)_a_subject_that_is_much_longe.eml" }, Saved());
	}

	[Fact]
	public void AppendsTheRunToTheLogFile()
	{
		Ui.Mail(profiles, "Outlook/Store/" + Root + "Inbox/1.eml", "Hello");
		string logFile = output + "/run.log";
		// The run must append, keeping this earlier content.
		File.WriteAllText(logFile, "earlier run\r\n");
		using (var form = Ui.Start())
		{
			Ui.Get<TextBox>(form, "txtLogFileName").Text = logFile;
			Ui.Get<CheckBox>(form, "chkLogToFile").Checked = true;
			Export(form);
		}
		string log = File.ReadAllText(logFile);
		Assert.StartsWith("earlier run\r\n", log);
		// The log names the output folder as it was typed.
		Assert.Contains(" Output folder : " + typed + " ", log);
		Assert.Contains(" Finished: ", log);
	}
}
