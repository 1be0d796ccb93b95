// STAND-IN: neither Outlook nor the Redemption COM library can be had here. This library
// takes their place with only the members that outlookSpiller calls. Its MAPI profiles are
// folders under the folder named by the environment variable MAPI_PROFILES:
//   <MAPI_PROFILES>/<profile>/<store>/<root folder>/<folder>/<sub-folder>.../<mail>.eml
// Profiles, stores and folders are sub-folders in name order; a folder's items are its .eml
// files in name order, read with MimeKit. Changes to a mail stay in memory: no file under
// MAPI_PROFILES is ever written.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using MimeKit;

namespace Redemption
{
	public interface RDOSession
	{
		void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMailbox);
		void Logoff();
		bool LoggedOn { get; }
		IEnumerable Profiles { get; }
		RDOCollection<RDOStore> Stores { get; }
	}

	public class RDOSessionClass : RDOSession
	{
		const int MAPI_E_LOGON_FAILED = unchecked((int)0x80040111);
		string profilePath;

		static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("MAPI_PROFILES");
				if (root == null || !Directory.Exists(root))
					throw new COMException("No MAPI profiles: MAPI_PROFILES does not name a folder", MAPI_E_LOGON_FAILED);
				return root;
			}
		}

		public IEnumerable Profiles
		{
			get { return RDOFolder.SubFolders(Root).Select(Path.GetFileName).ToArray(); }
		}

		/// <summary>A missing profile name logs on to the first profile.</summary>
		public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMailbox)
		{
			string[] profiles = (string[])Profiles;
			string name = ProfileName is System.Reflection.Missing ? profiles.FirstOrDefault() : ProfileName as string;
			if (name == null || !profiles.Contains(name))
				throw new COMException("Logon failed: no MAPI profile '" + name + "'", MAPI_E_LOGON_FAILED);
			profilePath = Path.Combine(Root, name);
		}

		public void Logoff()
		{
			profilePath = null;
		}

		public bool LoggedOn
		{
			get { return profilePath != null; }
		}

		public RDOCollection<RDOStore> Stores
		{
			get
			{
				if (profilePath == null)
					throw new COMException("Not logged on", MAPI_E_LOGON_FAILED);
				return new RDOCollection<RDOStore>(RDOFolder.SubFolders(profilePath), path => new RDOStore(path));
			}
		}
	}

	/// <summary>A 1-based collection that opens its items only when they are read.</summary>
	public class RDOCollection<T>
	{
		readonly string[] paths;
		readonly Func<string, T> open;

		internal RDOCollection(string[] paths, Func<string, T> open)
		{
			this.paths = paths;
			this.open = open;
		}

		public int Count
		{
			get { return paths.Length; }
		}

		public T this[object Index]
		{
			get { return open(paths[Convert.ToInt32(Index) - 1]); }
		}
	}

	public class RDOStore
	{
		readonly string path;

		internal RDOStore(string path)
		{
			this.path = path;
		}

		public string Name
		{
			get { return Path.GetFileName(path); }
		}

		public RDOFolder IPMRootFolder
		{
			get
			{
				string[] roots = RDOFolder.SubFolders(path);
				if (roots.Length != 1)
					throw new COMException("Store '" + Name + "' holds " + roots.Length + " root folders, not one", unchecked((int)0x8004010F));
				return new RDOFolder(roots[0]);
			}
		}
	}

	public class RDOFolder
	{
		internal RDOFolder(string path)
		{
			Name = Path.GetFileName(path);
			Items = new RDOCollection<RDOMail>(Sorted(Directory.GetFiles(path, "*.eml")), file => new RDOMail(MimeMessage.Load(file)));
			Folders = new RDOCollection<RDOFolder>(SubFolders(path), folder => new RDOFolder(folder));
		}

		public string Name { get; private set; }
		public RDOCollection<RDOMail> Items { get; private set; }
		public RDOCollection<RDOFolder> Folders { get; private set; }

		internal static string[] SubFolders(string path)
		{
			return Sorted(Directory.GetDirectories(path));
		}

		static string[] Sorted(string[] paths)
		{
			Array.Sort(paths, StringComparer.Ordinal);
			return paths;
		}
	}

	public class RDOMail
	{
		readonly MimeMessage message;

		internal RDOMail(MimeMessage message)
		{
			this.message = message;
		}

		public string Subject
		{
			get { return message.Subject; }
			set { message.Subject = value; }
		}

		public string To
		{
			get { return message.Headers[HeaderId.To]; }
		}

		public string SenderEmailAddress
		{
			get { return message.From.Mailboxes.Select(m => m.Address).FirstOrDefault(); }
		}

		public string Body
		{
			get { return message.TextBody; }
			set { SetBodies(value, HTMLBody); }
		}

		public string HTMLBody
		{
			get { return message.HtmlBody; }
			set { SetBodies(Body, value); }
		}

		public bool Sent { get; set; }

		void SetBodies(string text, string html)
		{
			message.Body = new BodyBuilder { TextBody = text, HtmlBody = html }.ToMessageBody();
		}

		/// <summary>Writes the mail as it stands in memory, in one of Outlook's olSaveAsType formats.</summary>
		public void SaveAs(string Path, int Type)
		{
			switch (Type)
			{
				case 1024: // olRFC822
					message.WriteTo(Path);
					break;
				case 3: // olMSG
					using (var eml = new MemoryStream())
					using (var msg = File.Create(Path))
					{
						message.WriteTo(eml);
						eml.Position = 0;
						MsgKit.Converter.ConvertEmlToMsg(eml, msg);
					}
					break;
				case 0: // olTXT
					File.WriteAllText(Path, "From: " + message.From + "\r\nTo: " + To + "\r\nSubject: " + Subject + "\r\n\r\n" + Body);
					break;
				case 5: // olHTML
					File.WriteAllText(Path, HTMLBody ?? "<pre>" + WebUtility.HtmlEncode(Body) + "</pre>");
					break;
				case 1025: // olTNEF: signature, key, then attSubject and attBody at message level
					using (var tnef = new BinaryWriter(File.Create(Path)))
					{
						tnef.Write(0x223E9F78);
						tnef.Write((ushort)1);
						WriteTnefString(tnef, 0x00018004, Subject);
						WriteTnefString(tnef, 0x0002800C, Body);
					}
					break;
				default:
					throw new COMException("Unsupported save type " + Type, unchecked((int)0x80070057));
			}
		}

		static void WriteTnefString(BinaryWriter tnef, int attribute, string text)
		{
			byte[] data = Encoding.GetEncoding(1252).GetBytes((text ?? "") + "\0");
			tnef.Write((byte)1);
			tnef.Write(attribute);
			tnef.Write(data.Length);
			tnef.Write(data);
			tnef.Write((ushort)data.Sum(b => b));
		}
	}
}
