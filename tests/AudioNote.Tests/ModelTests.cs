/*
 * Unit tests of the document model, run without the app: a Document's sections and chunks under
 * UndoHistory, a Section's extended data and scribble, notes rich text with its change events and
 * links, and ColourKey presets, cloning and comparison. NewChunk builds one-second chunks on a
 * single shared audio store. Shape turns a whole document into a short string, so each state after
 * an undo or redo can be compared in one assertion.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Prefs;
using AudioNote.Util.Undo;
using Xunit;
using Range = AudioNote.Util.Range;

namespace AudioNote.Tests
{
	public class ModelTests
	{
		/// <summary>
		/// Every chunk NewChunk builds shares this store, so chunks differ only in their segment
		/// offset.
		/// </summary>
		static readonly AudioStore s_store = new ExtFileAudioStore("rec.wav");

		static Chunk NewChunk(int second)
		{
			// The segment starts at second * 1000 ms and lasts 1000 ms; for example, second 2
			// gives offset 2000 ms, which Shape divides back to "2".
			var segment = new AudioSegmentRef(s_store, TimeUnit.FromMilliseconds(second * 1000), TimeUnit.FromMilliseconds(1000));
			// The three lengths, 100 + 800 + 100, add up to the segment's 1000 ms.
			return new Chunk(segment, TimeUnit.FromMilliseconds(100), TimeUnit.FromMilliseconds(800), TimeUnit.FromMilliseconds(100));
		}

		/// <summary>
		/// "sections:chunks|chunks", each chunk by the second it starts at, * if coloured.
		/// </summary>
		static string Shape(Document doc)
		{
			// Example: one section holding the chunk at 0 s and a second holding the chunks at 1 s
			// and 2 s, the last one coloured, gives "2:0|1,2*". An empty document gives "0:" and
			// one empty section gives "1:".
			return doc.Sections.Count + ":" + string.Join("|", doc.Sections.Select(s => string.Join(",", s.Chunks.Select(c =>
				(c.AudioSegment.Offset.Milliseconds / 1000).ToString() + (c.OptColour.IsDefault ? "" : "*")))));
		}

		[Fact]
		public void Document_RecordedAsTheRecorderDoes_UndoesAndRedoesEachStep()
		{
			var doc = new Document();
			// The history is attached before the first step, so every change below can be undone.
			var history = new UndoHistory(doc);

			// Each Begin/EndUndoStep pair is one undo step: first the section, then one step per
			// chunk.
			doc.BeginUndoStep();
			doc.Sections.Add(new Section());
			doc.EndUndoStep("record");
			foreach (int second in new[] { 0, 1, 2 })
			{
				doc.BeginUndoStep();
				doc.Sections[doc.Sections.Count - 1].Chunks.Add(NewChunk(second));
				doc.EndUndoStep("chunk");
			}
			// The split and the colour change run without Begin/EndUndoStep, yet the undo sequence
			// below shows each of them as its own step.
			doc.SplitSectionAtChunk(new RelChunkIndex(0, 1));
			// AllChunks counts across sections, so index 2 is the chunk at 2 s, now in the second
			// section.
			doc.AllChunks[2].OptColour = Color.Red;
			Assert.Equal("2:0|1,2*", Shape(doc));
			// Three chunks of 1000 ms each give 3000 ms.
			Assert.Equal(TimeUnit.FromMilliseconds(3000), doc.Length);

			var shapes = new List<string>();
			while (history.CanUndo)
			{
				history.Undo();
				shapes.Add(Shape(doc));
			}
			// Six undos in reverse order: the colour, the split, the chunks at 2, 1 and 0, and
			// finally the section.
			Assert.Equal(new[] { "2:0|1,2", "1:0,1,2", "1:0,1", "1:0", "1:", "0:" }, shapes);

			while (history.CanRedo)
				history.Redo();
			// Redoing all six steps returns to the coloured, split state.
			Assert.Equal("2:0|1,2*", Shape(doc));
		}

		[Fact]
		public void Document_SplitAndMergeSections_WithUndo()
		{
			var doc = new Document();
			doc.Sections.Add(new Section());
			foreach (int second in new[] { 0, 1, 2, 3 })
				doc.Sections[0].Chunks.Add(NewChunk(second));
			doc.Sections[0].NotesText.AppendPlainText("first ");
			// The history starts after the setup, so the chunks and the "first " text are not
			// undoable, and undo stops at one section of four chunks.
			var history = new UndoHistory(doc);

			// RelChunkIndex(0, 2) splits section 0 before its third chunk, which gives 0,1 | 2,3.
			doc.SplitSectionAtChunk(new RelChunkIndex(0, 2));
			doc.Sections[1].NotesText.AppendPlainText("second");
			Assert.Equal("2:0,1|2,3", Shape(doc));

			// Merging section 1 into the one before also joins the notes text: "first " followed
			// by "second".
			Assert.True(doc.MergeSections(1));
			Assert.Equal("1:0,1,2,3", Shape(doc));
			Assert.Equal("first second", doc.Sections[0].NotesText.PlainText);

			// The first undo reverts the merge; the second reverts the split.
			history.Undo();
			Assert.Equal("2:0,1|2,3", Shape(doc));
			history.Undo();
			Assert.Equal("1:0,1,2,3", Shape(doc));
			// The two redos apply the split and then the merge again.
			history.Redo();
			history.Redo();
			Assert.Equal("1:0,1,2,3", Shape(doc));
		}

		[Fact]
		public void Section_HasExtendedData_LooksAtEachChunk()
		{
			var section = new Section();
			section.Chunks.Add(NewChunk(0));
			Assert.False(section.HasExtendedData(true));

			// A single entry on a single chunk is enough for the section to report extended data.
			section.Chunks[0].ExtendedData[0x01] = new byte[] { 1 };
			Assert.True(section.HasExtendedData(true));
		}

		[Fact]
		public void Scribble_AddPathsAndPinRemoveOne_Undo()
		{
			var section = new Section();
			// The history follows only the scribble, so each path change is one undo step.
			var history = new UndoHistory(section.Scribble);
			var paths = new List<AttributedPath>();
			foreach (var instrument in new DrawableScribbleInstrument[] { new PenScribbleInstrument(), new HighlighterScribbleInstrument() })
			{
				var path = new AttributedPath { DrawingInstrument = instrument };
				path.AddPoint(new PointF(1, 2));
				path.AddPoint(new PointF(3, 4));
				path.Finish();
				section.Scribble.AddPath(path);
				paths.Add(path);
			}
			// The pin gets one point and no Finish call, and it is added with AddPin, not AddPath.
			var pin = new AttributedPath { DrawingInstrument = new PinScribbleInstrument { Text = "1" } };
			pin.AddPoint(new PointF(5, 5));
			section.Scribble.AddPin(pin);

			section.Scribble.RemovePath(paths[0]);
			// The remaining items keep the order in which they were added.
			Assert.Equal(new[] { paths[1], pin }, section.Scribble.AllAttributedPaths);

			// Undoing the removal puts the path back at its old place, first in the list.
			history.Undo();
			Assert.Equal(new[] { paths[0], paths[1], pin }, section.Scribble.AllAttributedPaths);
			// Three more undos take back the pin and both paths in turn, leaving the section with
			// no scribble.
			history.Undo();
			history.Undo();
			history.Undo();
			Assert.False(section.HasScribble);
		}

		[Fact]
		public void Notes_AppendText_ReportsAffectedRangeAndTypingLink()
		{
			var section = new Section();
			var changes = new List<RichTextChangedEventArgs>();
			section.NotesText.RichTextChanged += (s, e) => changes.Add(e);
			var link = new ContentLink();

			// This append raises the first change event, changes[0].
			section.NotesText.AppendPlainText("Hello");
			// From here on, appended text carries this link as a typing attribute.
			section.NotesText.OverrideTypingAttributes[typeof(ContentLink)] = link;
			section.NotesText.AppendPlainText(" world");

			Assert.Equal("Hello world", section.NotesText.PlainText);
			// " world" is six characters inserted at index 5: the affected range is 5 with length
			// 6, the old range is empty at 5, and the length changes by +6.
			Assert.Equal(new Range(5, 6), changes[1].AffectedRange);
			Assert.Equal(new Range(5, 0), changes[1].OldRange);
			Assert.Equal(6, changes[1].LengthChange);
			// Only the text appended after the override is linked; "Hello" is not.
			Assert.Equal(new Range(5, 6), section.GetLinkedNotesText(link).Single().TextRange);
		}

		[Fact]
		public void ColourKey_PresetsLoad_CloneAndCompare()
		{
			var key = new ColourKey { Name = "Lecture" };
			key.LoadPresetColours();
			Assert.NotEmpty(key.ChunkColours);
			Assert.NotEmpty(key.GetColourList(ColourKey.ColourType.Section));

			var clone = (ColourKey)key.Clone();
			// A fresh clone matches the original exactly.
			Assert.True(clone.CompareTo(key, ColourKey.CompareFlags.Exact));

			// The clone now differs in the case and trailing space of its name and in the order of
			// its chunk colours, because the first entry has moved to the end.
			clone.Name = "LECTURE ";
			clone.ChunkColours.Add(clone.ChunkColours[0]);
			clone.ChunkColours.RemoveAt(0);
			Assert.False(clone.CompareTo(key, ColourKey.CompareFlags.Exact));
			// Exact comparison catches these differences, but Entries | Name tolerates both of
			// them.
			Assert.True(clone.CompareTo(key, ColourKey.CompareFlags.Entries | ColourKey.CompareFlags.Name));
			var templates = new ColourTemplateList { key };
			Assert.Equal(0, templates.Find(clone));
			// The default Find treats the clone as a match at index 0; passing false finds
			// nothing.
			Assert.Equal(-1, templates.Find(clone, false));

			// A changed entry breaks the Entries comparison, while the Name comparison alone still
			// holds.
			clone.ChunkColours[0] = new ColourKeyEntry(Color.Black, "Other");
			Assert.False(clone.CompareTo(key, ColourKey.CompareFlags.Entries));
			Assert.True(clone.CompareTo(key, ColourKey.CompareFlags.Name));
		}
	}
}
