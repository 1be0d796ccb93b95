using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using WindowsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives Form1 as a user does. Its private controls and handlers are reached by reflection, and
/// each modal dialog that opens while an action runs is answered and its caption recorded.
/// </summary>
static class Ui
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	/// <summary>Starts Form1 as Main does, on a registry without the program's keys.</summary>
	public static Form1 Start()
	{
		Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CalneVo", false);
		Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\XBitEaME", false);
		return Restart();
	}

	/// <summary>Starts Form1 again on the registry as it stands.</summary>
	public static Form1 Restart(List<string> captions = null)
	{
		var form = new Form1();
		var shown = Answer(() => form.Show());
		if (captions != null) captions.AddRange(shown);
		return form;
	}

	public static T Get<T>(Form1 form, string field)
	{
		return (T)typeof(Form1).GetField(field, Private).GetValue(form);
	}

	/// <summary>Calls an event handler of Form1 and returns the captions of the dialogs it opened.</summary>
	public static List<string> Click(Form1 form, string handler, DialogResult answer = DialogResult.OK)
	{
		return Answer(() => typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { form, EventArgs.Empty }), answer);
	}

	/// <summary>Runs an action, answers every modal dialog it opens, and returns their captions.</summary>
	public static List<string> Answer(Action action, DialogResult answer = DialogResult.OK)
	{
		var captions = new List<string>();
		using (var timer = new Timer { Interval = 100 })
		{
			timer.Tick += (s, e) =>
			{
				foreach (Form dialog in new ArrayList(Application.OpenForms))
					if (dialog.Modal)
					{
						captions.Add(dialog.Text);
						dialog.DialogResult = answer;
					}
			};
			timer.Start();
			action();
		}
		return captions;
	}

	/// <summary>A new empty folder under /tmp, as Mono takes it typed in the path box.</summary>
	public static string OutFolder(out string typed)
	{
		string name = "ostest_" + Guid.NewGuid().ToString("N");
		Directory.CreateDirectory("/tmp/" + name);
		typed = @"\tmp\" + name + @"\";
		return "/tmp/" + name;
	}

	/// <summary>Writes one mail into a store under the folder that MAPI_PROFILES names.</summary>
	public static void Mail(string profiles, string path, string subject, string to = "bob@example.com", string from = "ann@example.com")
	{
		string file = Path.Combine(profiles, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, (from == null ? "" : "From: " + from + "\r\n") + (to == null ? "" : "To: " + to + "\r\n")
			+ (subject == null ? "" : "Subject: " + subject + "\r\n") + "\r\nHello.\r\n");
	}
}
