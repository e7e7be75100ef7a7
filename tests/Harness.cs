using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace CommentaryMaster.Tests
{
	// Drives FormCM as a user does: each test in a fresh working folder, with the CM05 folder
	// under the documents folder ($HOME, a temporary one in the test command) removed first.
	public class Harness
	{
		protected string m_Dir;
		protected FormCM m_Form;
		protected List<string> m_Messages = new List<string>();
		protected string m_Hdr, m_Dat;

		// An exception in a dialog's handler fails the test instead of showing Mono's error dialog.
		static Harness()
		{
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
		}

		[SetUp]
		public void SetUp()
		{
			m_Messages.Clear();
			m_Dir = Path.Combine(Path.GetTempPath(), "cm05test_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			Environment.CurrentDirectory = m_Dir;
			File.WriteAllText("PlayersList.csv", "101;Aldo Test\n102;Bruno Test\n103;Carlo Test\n70001;Ivo Test\n");
			string cm05 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CM05");
			if (Directory.Exists(cm05))
				Directory.Delete(cm05, true);
			// Mono's file dialog falls back to the desktop folder, and says so when there is none.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
			m_Hdr = Path.Combine(m_Dir, "hdr_test.big");
			m_Dat = Path.Combine(m_Dir, "dat_test.big");
		}

		[TearDown]
		public void TearDown()
		{
			if (m_Form != null)
				m_Form.Dispose();
			m_Form = null;
			Environment.CurrentDirectory = Path.GetTempPath();
			Directory.Delete(m_Dir, true);
		}

		protected void Start()
		{
			m_Form = new FormCM();
			m_Form.Show();
			Application.DoEvents();
		}

		protected T Get<T>(string name)
		{
			return (T)typeof(FormCM).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Form);
		}

		protected ListBox Left { get { return Get<ListBox>("listBoxLeft"); } }
		protected ListBox Right { get { return Get<ListBox>("listBoxRight"); } }
		protected BigFile HdrBig { get { return Get<BigFile>("m_HdrBig"); } }

		protected string[] Items(ListBox list)
		{
			string[] items = new string[list.Items.Count];
			list.Items.CopyTo(items, 0);
			return items;
		}

		// Clicks a menu item; a timer closes each message box it shows, keeping its text, and
		// hands any other dialog to answer, outside the timer's own tick.
		protected void Click(string menuItem, Action<Form> answer = null)
		{
			List<string> seen = new List<string>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					// The file dialog's form is shown again for the second name, under another title.
					string key = f.GetHashCode() + f.Text;
					if (f == m_Form || !f.Visible || seen.Contains(key))
						continue;
					seen.Add(key);
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if (text != null)
					{
						m_Messages.Add((string)text.GetValue(f));
						f.Close();
					}
					else if (answer != null)
					{
						Form dialog = f;
						f.BeginInvoke((MethodInvoker)delegate { answer(dialog); });
					}
					break;
				}
			};
			timer.Start();
			Get<MenuItem>(menuItem).PerformClick();
			timer.Stop();
			timer.Dispose();
			Application.DoEvents();
		}

		// File > Open, typing both names into the file dialog
		protected void Open(string hdr, string dat)
		{
			Queue<string> names = new Queue<string>(new string[] { hdr, dat });
			FileDialog dialog = Get<FileDialog>("openFileDialog");
			Click("menuOpen", delegate
			{
				DialogField<ComboBox>(dialog, "fileNameComboBox").Text = names.Dequeue();
				DialogField<Button>(dialog, "openSaveButton").PerformClick();
			});
		}

		static T DialogField<T>(FileDialog dialog, string name)
		{
			return (T)typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
		}

		protected void Select(ListBox list, params int[] indices)
		{
			list.ClearSelected();
			foreach (int i in indices)
				list.SetSelected(i, true);
			Application.DoEvents();
		}

		protected void Select(string speech)
		{
			Select(Left, Array.FindIndex(Items(Left), item => item.StartsWith(speech)));
		}

		protected string Speech(string name)
		{
			return Path.Combine(m_Form.m_SpeechFolder, name);
		}

		// The header and data of the selected speech, as Speech > Export writes them
		protected byte[][] Exported(string name)
		{
			Click("menuSpeechExport");
			return new byte[][] { File.ReadAllBytes(Speech(name + ".hdr")), File.ReadAllBytes(Speech(name + ".dat")) };
		}

		// A speech header (see HdrFile): type 1, 2 parameter bytes a sample, offsets from the
		// samples' lengths, and 3 trailing bytes.
		protected static byte[] Header(uint playerId, byte[][] samples)
		{
			MemoryStream m = new MemoryStream();
			int size = 0;
			foreach (byte[] s in samples)
				size += s.Length;
			m.Write(new byte[] { 0, 1, (byte)(playerId >> 8), (byte)playerId, 0x82, (byte)samples.Length, 4, 0,
				(byte)(size >> 16), (byte)(size >> 8), 0, 1 }, 0, 12);
			int offset = 0;
			foreach (byte[] s in samples)
			{
				m.Write(new byte[] { (byte)(offset >> 16), (byte)(offset >> 8), 7, 0x55 }, 0, 4);
				offset += s.Length;
			}
			m.Write(new byte[] { 9, 8, 7 }, 0, 3);
			return m.ToArray();
		}

		// A sound as the game's .dat holds it: "SCHl" first, padded with zeros to 256 bytes.
		protected static byte[] Sound(int seed, int length = 256)
		{
			byte[] b = new byte[length];
			Encoding.ASCII.GetBytes("SCHl").CopyTo(b, 0);
			for (int i = 4; i < length - 16; ++i)
				b[i] = (byte)(i * seed);
			return b;
		}

		protected static byte[] Concat(byte[][] parts)
		{
			MemoryStream m = new MemoryStream();
			foreach (byte[] p in parts)
				m.Write(p, 0, p.Length);
			return m.ToArray();
		}

		// Writes hdr_test.big and dat_test.big, one NAME.hdr and NAME.dat a speech.
		protected void WriteArchives(Dictionary<string, byte[][]> speeches)
		{
			Dictionary<string, byte[]> hdr = new Dictionary<string, byte[]>(), dat = new Dictionary<string, byte[]>();
			foreach (KeyValuePair<string, byte[][]> s in speeches)
			{
				hdr[s.Key + ".hdr"] = Header((uint)Math.Max(0, Utils.FileNameToInt(s.Key)), s.Value);
				dat[s.Key + ".dat"] = Concat(s.Value);
			}
			WriteBig(m_Hdr, hdr);
			WriteBig(m_Dat, dat);
		}

		// "BIGF", the total length, then big-endian the file count, the end of the names and,
		// a file each, its start and length and its name ending with 0; files on 128 bytes.
		protected static void WriteBig(string path, Dictionary<string, byte[]> files)
		{
			uint end = 16, start;
			foreach (string name in files.Keys)
				end += (uint)(9 + name.Length);
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write(Encoding.ASCII.GetBytes("BIGF"));
			w.Write(0u);
			Utils.WriteBigEndian(w, (uint)files.Count);
			Utils.WriteBigEndian(w, end);
			start = end;
			foreach (KeyValuePair<string, byte[]> f in files)
			{
				start = Utils.RoundUp128(start);
				Utils.WriteBigEndian(w, start);
				Utils.WriteBigEndian(w, (uint)f.Value.Length);
				w.Write(Encoding.ASCII.GetBytes(f.Key + "\0"));
				start += (uint)f.Value.Length;
			}
			foreach (KeyValuePair<string, byte[]> f in files)
			{
				m.Position = Utils.RoundUp128((uint)m.Position);
				w.Write(f.Value);
			}
			m.Position = 4;
			w.Write((uint)m.Length);
			File.WriteAllBytes(path, m.ToArray());
		}
	}
}
