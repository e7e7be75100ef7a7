/*
 * Tests FormCM's speech commands: opening and refusing archives, listing, selecting, closing,
 * exporting, importing, saving with backups, removing, importing players through FormImportPlus,
 * and cloning through formPlayerId. Most tests open the four speeches built by OpenArchives. They
 * then check list items, BigFile file states, the message texts Harness collects, and the bytes
 * Speech > Export writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace CommentaryMaster.Tests
{
	[TestFixture]
	public class SpeechTests : Harness
	{
		Dictionary<string, byte[][]> m_Speeches;

		// 00101 and 00102 are listed players, 00999 is not, COMMON is not a player.
		void OpenArchives()
		{
			m_Speeches = new Dictionary<string, byte[][]>();
			// Sound(5, 512) spans two 256-byte units, so 00101's header has offsets 0 and 1 and
			// size 3.
			m_Speeches["00101"] = new byte[][] { Sound(3), Sound(5, 512) };
			m_Speeches["00102"] = new byte[][] { Sound(7), Sound(11) };
			m_Speeches["00999"] = new byte[][] { Sound(13) };
			m_Speeches["COMMON"] = new byte[][] { Sound(17) };
			WriteArchives(m_Speeches);
			Start();
			Open(m_Hdr, m_Dat);
		}

		[Test]
		public void StartShowsTheWindowAndExitEndsIt()
		{
			// The failure starts non-null, so the test fails if the tick never runs.
			Exception failure = new Exception("the window did not open");
			Timer timer = new Timer();
			timer.Tick += delegate
			{
				timer.Stop();
				// The tick runs inside Main's message loop. Assertion errors are caught and kept
				// so that Exit is still clicked and Main can return, and they are rethrown
				// afterwards.
				m_Form = (FormCM)Application.OpenForms[0];
				try
				{
					Assert.AreEqual(4, m_Form.Menu.MenuItems.Count);
					Assert.AreEqual(8, Get<ImageList>("imageList").Images.Count);
					Assert.AreEqual("Aldo Test", m_Form.PlayerIdToPlayerName(101));
					Assert.IsTrue(Directory.Exists(m_Form.m_SamplesFolder) && Directory.Exists(m_Form.m_SpeechFolder));
					StringAssert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), m_Form.m_SpeechFolder);
					failure = null;
				}
				catch (Exception e)
				{
					failure = e;
				}
				Get<MenuItem>("menuExit").PerformClick();
			};
			timer.Start();
			// Main is private and static, so it is reached by reflection. It blocks until Exit
			// ends its loop.
			typeof(FormCM).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			if (failure != null)
				throw failure;
			Assert.IsFalse(m_Form.Visible);
		}

		[Test]
		public void OpenListsSpeechesWithPlayerNames()
		{
			OpenArchives();
			// 00999 has no listed player, so it stays bare. COMMON is not numeric.
			CollectionAssert.AreEqual(new string[] { "00101 Aldo Test", "00102 Bruno Test", "00999", "COMMON" }, Items(Left));
			Assert.IsTrue(Get<MenuItem>("menuSpeech").Enabled);
		}

		[Test]
		public void OpenRefusesWrongArchives()
		{
			OpenArchives();
			string wrong = Path.Combine(m_Dir, "hdr_wrong.big");
			File.WriteAllText(wrong, "not an archive");
			string other = Path.Combine(Directory.CreateDirectory(Path.Combine(m_Dir, "other")).FullName, "dat_test.big");
			File.WriteAllText(other, "not an archive");
			// Refused, the open archives stay and are saved where they were read
			Open(wrong, other);
			Click("menuSave");
			// The refused Open left the old archives in place, so Save did not write over the two
			// refused files.
			Assert.AreEqual("not an archive", File.ReadAllText(wrong));
			Assert.AreEqual("not an archive", File.ReadAllText(other));
			Assert.AreEqual(4, Left.Items.Count);

			Open(wrong, m_Dat);
			// The first message comes from the earlier Open with files in different folders, and
			// the second from this one. A refused header also empties the lists and disables Save.
			CollectionAssert.AreEqual(new string[] { "Headers and Data files MUST be in the same directory.", "Wrong Header file" }, m_Messages);
			Assert.AreEqual(0, Left.Items.Count);
			Assert.IsFalse(Get<MenuItem>("menuSave").Enabled);
		}

		[Test]
		public void SelectListsTheSamples()
		{
			OpenArchives();
			Select("00102");
			CollectionAssert.AreEqual(new string[] { "Sample 0", "Sample 1" }, Items(Right));
			Assert.AreEqual("Speech: 00102 Bruno Test", Get<StatusBar>("statusBarLeft").Text);
			Assert.AreEqual("2 Samples", Get<StatusBar>("statusBarRight").Text);
		}

		[Test]
		public void CloseEmptiesTheLists()
		{
			OpenArchives();
			Click("menuClose");
			Assert.AreEqual(0, Left.Items.Count + Right.Items.Count);
			Assert.IsFalse(Get<MenuItem>("menuSample").Enabled);
		}

		[Test]
		public void ExportWritesTheSpeech()
		{
			OpenArchives();
			Select("00101");
			CollectionAssert.AreEqual(new byte[][] { Header(101, m_Speeches["00101"]), Concat(m_Speeches["00101"]) }, Exported("00101"));
		}

		[Test]
		public void ImportReadsTheSpeechIntoMemory()
		{
			OpenArchives();
			byte[][] sounds = { Sound(19), Sound(23), Sound(29) };
			File.WriteAllBytes(Speech("00102.hdr"), Header(102, sounds));
			File.WriteAllBytes(Speech("00102.dat"), Concat(sounds));
			Select("00102");
			Click("menuSpeechImport");
			// An imported speech stays in memory (InRAM) until Save.
			Assert.AreEqual(TFileState.InRAM, HdrBig.GetFileState(HdrBig.GetIndex("00102")));
			Select("00101");
			// Selecting another speech and then coming back reloads the sample list from the
			// imported header, which has 3 samples.
			Select("00102");
			Assert.AreEqual(3, Right.Items.Count);

			Select("00999");
			Click("menuSpeechImport");
			// 00999 was never exported, so the message names its missing .hdr.
			CollectionAssert.AreEqual(new string[] { "Cannot find " + Speech("00999.hdr") }, m_Messages);
		}

		[Test]
		public void SaveWritesBothArchivesWithTheChanges()
		{
			OpenArchives();
			// The original header archive is kept to compare with the .bak that Save leaves.
			byte[] hdr = File.ReadAllBytes(m_Hdr);
			Select("00999");
			Click("menuRemove");
			// The same BigFile object is read after Save. COMMON's data moved once 00999 was
			// dropped, and its first 256 bytes must still be its sound.
			BigFile dat = Get<BigFile>("m_DatBig");
			Click("menuSave");
			// The saved archive reads its new layout
			using (BinaryReader r = new BinaryReader(dat.GetFileStream("COMMON")))
				CollectionAssert.AreEqual(m_Speeches["COMMON"][0], r.ReadBytes(256));
			CollectionAssert.AreEqual(hdr, File.ReadAllBytes(m_Hdr + ".bak"));
			Assert.IsTrue(File.Exists(m_Dat + ".bak"));

			Click("menuClose");
			Open(m_Hdr, m_Dat);
			CollectionAssert.AreEqual(new string[] { "00101 Aldo Test", "00102 Bruno Test", "COMMON" }, Items(Left));
			Select("00101");
			CollectionAssert.AreEqual(new byte[][] { Header(101, m_Speeches["00101"]), Concat(m_Speeches["00101"]) }, Exported("00101"));
		}

		[Test]
		public void RemoveMarksOnlyNumericSpeeches()
		{
			OpenArchives();
			Select("COMMON");
			Click("menuRemove");
			// A non-numeric speech cannot be removed.
			CollectionAssert.AreEqual(new string[] { "Cannot remove COMMON" }, m_Messages);
			// The index is taken before removal because the list entry goes away. Both archives
			// keep an entry at that index, marked RemovedInDisk.
			int index = HdrBig.GetIndex("00102");
			Select("00102");
			Click("menuRemove");
			CollectionAssert.AreEqual(new string[] { "00101 Aldo Test", "00999", "COMMON" }, Items(Left));
			Assert.AreEqual(TFileState.RemovedInDisk, HdrBig.GetFileState(index));
			Assert.AreEqual(TFileState.RemovedInDisk, Get<BigFile>("m_DatBig").GetFileState(index));
		}

		[Test]
		public void RemoveUnknownKeepsNamedPlayers()
		{
			OpenArchives();
			Click("menuRemoveUnknown");
			// Only numeric speeches with no player name are removed. COMMON stays.
			CollectionAssert.AreEqual(new string[] { "00101 Aldo Test", "00102 Bruno Test", "COMMON" }, Items(Left));
		}

		[Test]
		public void ImportPlayersAddsOrReplaces()
		{
			OpenArchives();
			foreach (string name in new string[] { "00101", "00103" })
			{
				// The exported 00101 and 00103 both hold a header with ID 103 and 00102's sounds.
				// 00104 has no .dat, so the dialog does not list it.
				File.WriteAllBytes(Speech(name + ".hdr"), Header(103, m_Speeches["00102"]));
				File.WriteAllBytes(Speech(name + ".dat"), Concat(m_Speeches["00102"]));
			}
			File.WriteAllBytes(Speech("00104.hdr"), Header(104, m_Speeches["00102"]));
			// With neither box checked, nothing is imported, so the list stays at 4.
			ImportPlayers(false, false, 0, 1);
			CollectionAssert.AreEqual(new string[] { "00101 Aldo Test", "00103 Carlo Test" }, m_Listed);
			Assert.AreEqual(4, Left.Items.Count);
			// Add only: 00103 is new and is added, while the existing 00101 stays InDisk.
			ImportPlayers(true, false, 0, 1);
			CollectionAssert.Contains(Items(Left), "00103 Carlo Test");
			Assert.AreEqual(5, Left.Items.Count);
			Assert.AreEqual(TFileState.InDisk, HdrBig.GetFileState(HdrBig.GetIndex("00101")));
			// Replace only: index 0 is 00101 in the sorted list, and it becomes InRAM with no new
			// entry.
			ImportPlayers(false, true, 0);
			Assert.AreEqual(TFileState.InRAM, HdrBig.GetFileState(HdrBig.GetIndex("00101")));
			Assert.AreEqual(5, Left.Items.Count);
		}

		List<string> m_Listed;

		void ImportPlayers(bool add, bool replace, params int[] indices)
		{
			Click("menuImportPlayers", delegate(Form f)
			{
				// Runs through BeginInvoke on the dialog. It sets the public controls, then OK
				// closes the dialog with DialogResult.OK.
				FormImportPlus dialog = (FormImportPlus)f;
				m_Listed = new List<string>(Items(dialog.listBoxPlayers));
				Select(dialog.listBoxPlayers, indices);
				dialog.checkBoxAdd.Checked = add;
				dialog.checkBoxReplace.Checked = replace;
				dialog.AcceptButton.PerformClick();
			});
		}

		// Types text into the Player ID box and clicks OK, or Cancel when OK is refused.
		void ClonePlayer(string playerId)
		{
			Click("menuClone", delegate(Form f)
			{
				f.Controls["textBoxPlayerId"].Text = playerId;
				// A refused OK shows a message box that the Harness timer closes. A higher count
				// then means the dialog is still open, so it is cancelled.
				int refused = m_Messages.Count;
				f.AcceptButton.PerformClick();
				if (m_Messages.Count > refused)
					f.CancelButton.PerformClick();
			});
		}

		[Test]
		public void CloneCopiesTheSpeechUnderANewId()
		{
			OpenArchives();
			Select("00101");
			ClonePlayer("70001");
			CollectionAssert.Contains(Items(Left), "70001 Ivo Test");
			// 102 names the existing speech 00102, so the clone is refused.
			ClonePlayer("102");
			ClonePlayer("12a");
			Select("COMMON");
			// COMMON is not a player, so it is refused as a clone source.
			ClonePlayer("5");
			CollectionAssert.AreEqual(new string[] { "Cannot clone, Player ID 00102 already used.",
				"Invalid Player ID 12a", "Cannot duplicate COMMON" }, m_Messages);

			Click("menuSave");
			Click("menuClose");
			Open(m_Hdr, m_Dat);
			Select("70001");
			byte[] hdr = Header(101, m_Speeches["00101"]);
			// The header keeps only the low 16 bits of the ID: 70001 - 65536 = 4465 = 0x1171,
			// written big-endian as 0x11, 0x71.
			hdr[2] = 0x11;
			hdr[3] = 0x71;
			CollectionAssert.AreEqual(new byte[][] { hdr, Concat(m_Speeches["00101"]) }, Exported("70001"));
		}

		[Test]
		public void AboutAndHelp()
		{
			Start();
			Click("menuAbout");
			StringAssert.StartsWith("Release 1.0", m_Messages[0]);

			string viewer = Path.Combine(m_Dir, "viewer");
			File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > viewed\n");
			System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
			// The test points MONO_HELP_VIEWER at a script that writes its arguments to "viewed".
			// It then waits up to 100 × 50 ms and expects the help file CM05.htm among those
			// arguments.
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
			Click("menuHelpFile");
			for (int i = 0; i < 100 && !File.Exists("viewed"); ++i)
				System.Threading.Thread.Sleep(50);
			StringAssert.Contains("CM05.htm", File.ReadAllText("viewed"));
		}
	}
}
