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
		[Fact]
		public void Scribble_AddPathsAndPinRemoveOne_Undo()
		{
			var scribble = new Scribble(new Size(800, 600));
			var history = new UndoHistory(scribble);
			var paths = new List<AttributedPath>();
			foreach (var instrument in new DrawableScribbleInstrument[] { new PenScribbleInstrument(), new HighlighterScribbleInstrument() })
			{
				var path = new AttributedPath { DrawingInstrument = instrument };
				path.AddPoint(new PointF(1, 2));
				path.AddPoint(new PointF(3, 4));
				path.Finish();
				scribble.AddPath(path);
				paths.Add(path);
			}
			var pin = new AttributedPath { DrawingInstrument = new PinScribbleInstrument { Text = "1" } };
			pin.AddPoint(new PointF(5, 5));
			scribble.AddPin(pin);

			scribble.RemovePath(paths[0]);
			Assert.Equal(new[] { paths[1], pin }, scribble.AllAttributedPaths);

			history.Undo();
			Assert.Equal(new[] { paths[0], paths[1], pin }, scribble.AllAttributedPaths);
			history.Undo();
			history.Undo();
			history.Undo();
			Assert.True(scribble.IsEmpty);
			history.Redo();
			Assert.Equal(new[] { paths[0] }, scribble.AllAttributedPaths);
		}

		[Fact]
		public void Notes_AppendText_ReportsAffectedRangeAndTypingLink()
		{
			var notes = RichTextStoreBase.Create(null);
			var changes = new List<RichTextChangedEventArgs>();
			notes.RichTextChanged += (s, e) => changes.Add(e);
			var link = new ContentLink();

			notes.AppendPlainText("Hello");
			notes.OverrideTypingAttributes[typeof(ContentLink)] = link;
			notes.AppendPlainText(" world");

			Assert.Equal("Hello world", notes.PlainText);
			Assert.Equal(new Range(5, 6), changes[1].AffectedRange);
			Assert.Equal(new Range(5, 0), changes[1].OldRange);
			Assert.Equal(6, changes[1].LengthChange);
			Assert.Equal(new Range(5, 6), notes.Attributes.GetAttributeRanges<ContentLink>().Single(r => r.Value == link).Key);
		}

		[Fact]
		public void ColourKey_PresetsLoad_CloneAndCompare()
		{
			var key = new ColourKey { Name = "Lecture" };
			key.LoadPresetColours();
			Assert.NotEmpty(key.ChunkColours);
			Assert.NotEmpty(key.GetColourList(ColourKey.ColourType.Section));

			var clone = (ColourKey)key.Clone();
			Assert.True(clone.CompareTo(key, ColourKey.CompareFlags.Exact));

			clone.Name = "LECTURE ";
			clone.ChunkColours.Add(clone.ChunkColours[0]);
			clone.ChunkColours.RemoveAt(0);
			Assert.False(clone.CompareTo(key, ColourKey.CompareFlags.Exact));
			Assert.True(clone.CompareTo(key, ColourKey.CompareFlags.Entries | ColourKey.CompareFlags.Name));
			var templates = new ColourTemplateList { key };
			Assert.Equal(0, templates.Find(clone));
			Assert.Equal(-1, templates.Find(clone, false));

			clone.ChunkColours[0] = new ColourKeyEntry(Color.Black, "Other");
			Assert.False(clone.CompareTo(key, ColourKey.CompareFlags.Entries));
			Assert.True(clone.CompareTo(key, ColourKey.CompareFlags.Name));
		}
	}
}
