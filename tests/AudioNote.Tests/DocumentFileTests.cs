using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using AudioNote.Controller.FileManager;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Prefs;
using Xunit;

using static AudioNote.Tests.TestHelpers;

namespace AudioNote.Tests
{
	public class DocumentFileTests
	{
		/// <summary>
		/// Each test gets its own temporary folder.
		/// </summary>
		static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "an-io-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		static Chunk NewChunk(AudioStore store, int second)
		{
			// For second 3, the segment starts at 3000 ms and lasts 1000 ms. The chunk's 100 + 800
			// + 100 ms fill it.
			var segment = new AudioSegmentRef(store, TimeUnit.FromMilliseconds(second * 1000), TimeUnit.FromMilliseconds(1000));
			return new Chunk(segment, TimeUnit.FromMilliseconds(100), TimeUnit.FromMilliseconds(800), TimeUnit.FromMilliseconds(100));
		}

		static Document NewDocument(string folder)
		{
			string audioPath = Path.Combine(folder, "lecture.wav");
			// The audio store needs the file to exist. Only its path is compared.
			File.WriteAllBytes(audioPath, new byte[4000]);
			var store = new ExtFileAudioStore(audioPath);

			var doc = new Document();
			doc.Metadata.Title = "Physics 1";
			doc.Metadata.Module = "PHY101";
			doc.Metadata.Lecturer = "Dr Ohm";
			doc.Metadata.DateTime = new DateTime(2026, 3, 4, 10, 30, 0);
			// The reader turns gain normalisation on for files of app versions before 4, as this app's are.
			doc.Metadata.EnabledPlaybackEffects = PlaybackFlags.GainNormalisation | PlaybackFlags.LowCut;
			foreach (int section in new[] { 0, 1 })
			{
				doc.Sections.Add(new Section());
				doc.Sections[section].NotesText.AppendPlainText("notes " + section);
				foreach (int second in new[] { 0, 1 })
					doc.Sections[section].Chunks.Add(NewChunk(store, section * 2 + second));
			}
			// Only one chunk has a colour, so both the set and the default colour are checked on
			// the way back.
			doc.Sections[1].Chunks[0].OptColour = Color.FromArgb(255, 200, 0, 0);
			doc.Sections[1].Chunks[1].RecordDateTimeOffset = TimeUnit.FromMilliseconds(3000);

			// Imported slide text linked to a chunk, in the section that also has the scribble.
			var link = new ContentLink();
			doc.Sections[0].Chunks[1].Link = link;
			doc.Sections[0].ImportedNotesText.OverrideTypingAttributes[typeof(ContentLink)] = link;
			doc.Sections[0].ImportedNotesText.AppendPlainText("slide 1");

			var pen = new AttributedPath { DrawingInstrument = new PenScribbleInstrument() };
			pen.AddPoint(new PointF(1, 2));
			pen.AddPoint(new PointF(3, 4));
			pen.Finish();
			doc.Sections[0].Scribble.AddPath(pen);
			var pin = new AttributedPath { DrawingInstrument = new PinScribbleInstrument { Text = "A" } };
			pin.AddPoint(new PointF(5, 6));
			pin.Finish();
			doc.Sections[0].Scribble.AddPin(pin);
			return doc;
		}

		static string Describe(AttributedPath path)
		{
			var pin = path.DrawingInstrument as PinScribbleInstrument;
			return path.DrawingInstrument.GetType().Name + (pin != null ? pin.Text : "") + ":" + path.DrawingInstrument.Size + ":" +
				path.DrawingInstrument.Colour.ToArgb() + ":" + string.Join(";", path.ControlPoints) + ":" + path.IsFinished;
		}

		/// <summary>
		/// Puts every compared field into one string, so a mismatch shows in the assertion's
		/// difference.
		/// </summary>
		static string Describe(Document doc)
		{
			return string.Join("|", doc.Sections.Select(s => s.NotesText.PlainText + "#" +
				string.Join(",", s.Chunks.Select(c => ((ExtFileAudioStore)c.AudioSegment.AudioStore).FullPath + "@" +
					c.AudioSegment.Offset.Milliseconds + "+" + c.LeadingSilence.Milliseconds + "/" + c.Length.Milliseconds + "/" +
					c.TrailingSilence.Milliseconds + (c.OptColour.IsDefault ? "" : "*" + c.OptColour.Colour.ToArgb()) +
					"r" + c.RecordDateTimeOffset.RawValue + "x" + c.ExtendedData.Count)) + "#" +
				string.Join(",", s.Scribble.AllAttributedPaths.Select(Describe))));
		}

		[Fact]
		public void SaveThenOpen_TheDocumentComesBackEqual()
		{
			string folder = NewFolder();
			Document doc = NewDocument(folder);
			string path = Path.Combine(folder, "Physics 1" + mRANFileFormat.Format.Extension);

			WriteDocument(doc, path);
			Document read = ReadDocument(path);

			Assert.True(read.Metadata.Equals(doc.Metadata, true));
			Assert.Equal(2, read.Sections.Count);
			Assert.Equal(Describe(doc), Describe(read));
			Assert.Single(read.Sections[0].Scribble.Pins);
			ContentLink link = read.Sections[0].Chunks[1].Link;
			Assert.Equal("slide 1", read.Sections[0].ImportedNotesText.PlainText);
			// "slide 1" is 7 characters, so the linked text covers 0 to 7.
			Assert.Equal(new AudioNote.Util.Range(0, 7), read.Sections[0].GetLinkedImportedText(link).Single().TextRange);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OpenDamagedFile_GivesTheReadersError(bool wrongMagic)
		{
			string folder = NewFolder();
			string path = Path.Combine(folder, "damaged.ran");
			WriteDocument(NewDocument(folder), path);
			byte[] bytes = File.ReadAllBytes(path);
			// A wrong first byte and a half-length file must give different reader errors.
			if (wrongMagic)
				bytes[0] = (byte)'X';
			else
				Array.Resize(ref bytes, bytes.Length / 2);
			File.WriteAllBytes(path, bytes);

			var ex = Assert.Throws<FileFormatException>(() => ReadDocument(path));
			Assert.Equal(wrongMagic ? AudioNote.Properties.Resources.ErrIncorrectFormat : AudioNote.Properties.Resources.ErrFileDamaged, ex.Message);
		}

		[Fact]
		public void FileManager_ListsSavedFilesByMonth_RenamesAndDeletes()
		{
			string folder = NewFolder();
			// Skips the 6-character "an-io-" prefix and takes 8 GUID characters. The folder the
			// manager lists is shared, so the titles must be unique.
			string tag = " " + Path.GetFileName(folder).Substring(6, 8);
			var manager = new DocumentFileManager();
			string ext = mRANFileFormat.Format.Extension;
			var paths = new List<string>();
			foreach (var (title, month) in new[] { ("Beta", 1), ("Alpha", 1), ("Gamma", 2) })
			{
				Document doc = NewDocument(folder);
				doc.Metadata.Title = title + tag;
				doc.Metadata.DateTime = new DateTime(2019, month, 10, 9, 0, 0);
				string path = manager.GenerateFileName(doc.Metadata, ext);
				WriteDocument(doc, path);
				paths.Add(path);
			}

			manager.RefreshFileIndex();
			Func<string, (int, int, string)> listed = path =>
			{
				int group, index;
				Assert.True(manager.FileIndex.GetIndexForFile(path, out group, out index));
				DocumentFileInfo info = manager.FileIndex.GetFileInfo(group, index);
				return (group, index, manager.FileIndex.GetGroupLabel(group) + ": " + info.Metadata.Title.Replace(tag, ""));
			};
			// Newer months come first, and titles are alphabetical within a month.
			Assert.Equal(new[] { "February 2019: Gamma", "January 2019: Alpha", "January 2019: Beta" },
				paths.Select(listed).OrderBy(l => l.Item1).ThenBy(l => l.Item2).Select(l => l.Item3));

			Document renamed = ReadDocument(paths[0]);
			renamed.Metadata.Title = "Delta" + tag;
			WriteDocument(renamed, paths[0]);
			// The new file name comes from the new title, and the file lands in the saved
			// recordings' folder.
			string newPath = manager.GenerateFileName(paths[0], manager.SavedDocsDir, renamed.Metadata, ext);
			manager.RenameFile(paths[0], newPath);
			manager.DeleteFile(paths[1]);

			Assert.Equal(Path.Combine(manager.SavedDocsDir, "Delta" + tag + ext), newPath);
			Assert.Equal("January 2019: Delta", listed(newPath).Item3);
			Assert.False(File.Exists(paths[0]) || File.Exists(paths[1]));
			Assert.Null(manager.FileIndex.GetFileInfo(paths[1]));
			// Removes the remaining files from the shared folder.
			manager.DeleteFile(newPath);
			manager.DeleteFile(paths[2]);
		}

		[Fact]
		public void FileManager_ListsADamagedFileByItsFileNameAsUnreadable()
		{
			var manager = new DocumentFileManager();
			string name = "damaged " + Guid.NewGuid().ToString("N");
			string path = Path.Combine(manager.SavedDocsDir, name + mRANFileFormat.Format.Extension);
			// Too few bytes for a whole document, so the manager has to fall back on the file name
			// for the title.
			File.WriteAllBytes(path, new byte[] { 0x6D, 0x52, 0x41, 0x4E, 1 });

			manager.AddOrUpdateFile(path);

			DocumentFileInfo info = manager.FileIndex.GetFileInfo(path);
			Assert.False(info.FileIsReadable);
			Assert.Equal(name, info.Metadata.Title);
			manager.DeleteFile(path);
		}

		[Fact]
		public void Preferences_SavedSettingAndColourTemplate_StandInAFreshInstance()
		{
			// These preferences are stored outside the instance, so a fresh instance that loads
			// them must see the same values.
			var prefs = new Preferences();
			prefs.Load();
			prefs.RecordSettings = AudioSettings.GetSettings("HQ");
			prefs.ZenrezaRec.HelpNotificationDismissed = true;
			ColourKey template = prefs.ColourTemplates[prefs.ColourTemplates.FindByName("Lecture")];
			template.ChunkColours[0] = new ColourKeyEntry(Color.Teal, "Key point");
			prefs.Save();

			var fresh = new Preferences();
			fresh.Load();

			Assert.Equal("HQ", fresh.RecordSettings.Id);
			Assert.True(fresh.ZenrezaRec.HelpNotificationDismissed);
			ColourKey read = fresh.ColourTemplates[fresh.ColourTemplates.FindByName("Lecture")];
			Assert.True(read.CompareTo(template, ColourKey.CompareFlags.Exact));
			Assert.Equal("Key point", read.ChunkColours[0].Label);
		}
	}
}
