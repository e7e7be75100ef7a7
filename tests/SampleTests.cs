/*
 * Tests sample export, import and editing through FormCM's menus. The sx converter turns WAVs into
 * the sounds of one speech, 00101. A WAV that goes out and comes back must match byte for byte,
 * and the header must match one rebuilt from the sounds' lengths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace CommentaryMaster.Tests
{
	[TestFixture]
	public class SampleTests : Harness
	{
		// A mono 16-bit PCM WAV of the given length
		static byte[] Wav(int frames)
		{
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
			w.Write(36 + 2 * frames);
			w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
			// These are the standard fmt fields, packed in pairs as 32-bit values: chunk size 16,
			// format 1 with 1 channel, rate 22050, byte rate 44100, and block align 2 with 16
			// bits.
			foreach (int v in new int[] { 16, 0x10001, 22050, 44100, 0x100002 })
				w.Write(v);
			w.Write(System.Text.Encoding.ASCII.GetBytes("data"));
			w.Write(2 * frames);
			for (int i = 0; i < frames; ++i)
				w.Write((short)(i * 37 % 9000 - 4500));
			return m.ToArray();
		}

		// A WAV's sound as the .dat holds it: converted by sx, padded to 256 bytes
		byte[] Sound(byte[] wav)
		{
			File.WriteAllBytes("in.wav", wav);
			Process.Start("sx", "-sndstream in.wav -=in.asf").WaitForExit();
			byte[] asf = File.ReadAllBytes("in.asf");
			// Pads with zeros up to a multiple of 256, the unit of the header's offsets and sizes.
			Array.Resize(ref asf, (int)Utils.RoundUp256((uint)asf.Length));
			return asf;
		}

		byte[][] m_Sounds;

		void OpenSpeech()
		{
			// Three sounds of different lengths, so each sample offset differs.
			m_Sounds = new byte[][] { Sound(Wav(1000)), Sound(Wav(300)), Sound(Wav(10)) };
			Dictionary<string, byte[][]> speeches = new Dictionary<string, byte[][]>();
			speeches["00101"] = m_Sounds;
			WriteArchives(speeches);
			Start();
			Open(m_Hdr, m_Dat);
		}

		[Test]
		public void ExportThenImportKeepsTheSamples()
		{
			OpenSpeech();
			Select(Right, 0, 1);
			Click("menuSampleExport");
			// Each sample is exported as speech name, "_Sample_" and index in the Samples folder.
			CollectionAssert.AreEqual(Wav(1000), File.ReadAllBytes(m_Form.m_SamplesFolder + "00101_Sample_0.wav"));
			CollectionAssert.AreEqual(Wav(300), File.ReadAllBytes(m_Form.m_SamplesFolder + "00101_Sample_1.wav"));

			Click("menuSampleImport");
			CollectionAssert.AreEqual(new byte[][] { Header(101, m_Sounds), Concat(m_Sounds) }, Exported("00101"));
			CollectionAssert.IsEmpty(m_Messages);
		}

		[Test]
		public void ImportRebuildsTheHeader()
		{
			OpenSpeech();
			File.WriteAllBytes(m_Form.m_SamplesFolder + "00101_Sample_0.wav", Wav(5000));
			Select(Right, 0, 2);
			Click("menuSampleImport");
			// Sample 2 was never exported, so it is reported missing, but sample 0 is still
			// imported.
			CollectionAssert.AreEqual(new string[] { "File Not Found: " + m_Form.m_SamplesFolder + "00101_Sample_2.wav" }, m_Messages);
			// The 5000-frame sound is longer, so the later offsets and the size must move to
			// match.
			m_Sounds[0] = Sound(Wav(5000));
			CollectionAssert.AreEqual(new byte[][] { Header(101, m_Sounds), Concat(m_Sounds) }, Exported("00101"));
		}

		// Sample > Edit with an editor that saves into the Samples folder or not
		void Edit(int sample, bool save)
		{
			string editor = Path.Combine(m_Dir, "audacity");
			File.WriteAllBytes("long.wav", Wav(2000));
			// The script copies long.wav into the Samples folder under the name it is given, or
			// copies nothing. It then sleeps 1 s so editing is still under way for a moment.
			File.WriteAllText(editor, "#!/bin/sh\n" + (save ? "cp " + m_Dir + "/long.wav " + m_Form.m_SamplesFolder + "$1\n" : "") + "sleep 1\n");
			Process.Start("chmod", "+x " + editor).WaitForExit();
			// Putting m_Dir first on PATH makes the name "audacity" find this script.
			Environment.SetEnvironmentVariable("PATH", m_Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
			Select(Right, sample);
			Click("menuEdit");
			StatusBar status = Get<StatusBar>("statusBarRight");
			// Polls up to 200 × 50 ms, 10 s in all, and pumps events so the form can notice that
			// the editor has ended.
			for (int i = 0; i < 200 && status.Text.StartsWith("Editing"); ++i)
			{
				System.Threading.Thread.Sleep(50);
				Application.DoEvents();
			}
		}

		[Test]
		public void EditReplacesTheSampleSavedInTheSamplesFolder()
		{
			OpenSpeech();
			Edit(1, true);
			Assert.AreEqual("Speech 00101 Updated.", Get<StatusBar>("statusBarLeft").Text);
			m_Sounds[1] = Sound(Wav(2000));
			CollectionAssert.AreEqual(Concat(m_Sounds), Exported("00101")[1]);

			Edit(0, false);
			Assert.AreEqual("00101_Sample_0.wav not saved.", Get<StatusBar>("statusBarRight").Text);
		}
	}
}
