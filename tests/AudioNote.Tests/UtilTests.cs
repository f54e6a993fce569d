/*
 * Checks three utilities: undo and redo of attribute ranges on a sequence, the strings and audio
 * presets from the resource table, and the event pairs an observable list raises for each change.
 */
using System.Collections.Generic;
using System.Linq;

using AudioNote.Properties;
using AudioNote.Util;
using AudioNote.Util.Undo;
using Xunit;

// The tests share one process-wide Device (activity stack, UI loop) and the native library's environment: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AudioNote.Tests
{
	public class UtilTests
	{
		[Fact]
		public void UndoHistory_UndoesAndRedoesAttributeChanges()
		{
			var seq = new AttributeSequence<string>();
			seq.SetLength(10);
			// The history is made after SetLength, so only the two range changes are recorded;
			// CanUndo is false after two undos.
			var history = new UndoHistory(seq);

			seq.SetAttributeForRange(2, 3, "bold");
			// The second argument is a length: (4,4) covers 4 to 7, so position 7 is italic and 8
			// is not; it overwrites bold at 4.
			seq.SetAttributeForRange(4, 4, "italic");

			history.Undo();
			// Undoing the italic range brings bold back at 4.
			Assert.Equal(new[] { null, "bold", "bold", null }, new[] { 1, 3, 4, 6 }.Select(p => seq.GetAttributeAtPos(p)));
			history.Undo();
			Assert.False(seq.HasAttributes());
			Assert.False(history.CanUndo);

			history.Redo();
			history.Redo();
			Assert.Equal(new[] { null, "bold", "italic", "italic", null }, new[] { 1, 3, 4, 7, 8 }.Select(p => seq.GetAttributeAtPos(p)));
			Assert.False(history.CanRedo);
		}

		[Fact]
		public void Resources_ReturnStringsFromTheOneTable()
		{
			Assert.Equal("The file is damaged and cannot be read.", Resources.ErrFileDamaged);
			Assert.Equal("MB", Resources.UnitMegabytes);
			Assert.Equal("GB", Resources.UnitGigabytes);
			Assert.Equal("Section {0}: {1} - {2} ({3}) ", Resources.AudioPaneTimecode);
			Assert.Equal("Untitled", LocStrings.FileNameUntitled);
			Assert.Equal(new[] { "Extra LP", "LP", "Standard", "HQ" }, AudioSettings.Presets.Select(s => s.Description));
		}

		[Fact]
		public void ObservableList_ReportsInsertsRemovalsAndReplacements()
		{
			var list = new ObservableList<string>();
			var events = new List<string>();
			// Every change raises a pair of events, the change and then its Complete form, with
			// the same index and items.
			list.ListChanged += (s, e) => events.Add(string.Format("{0} {1} [{2}] [{3}]", e.ChangeType, e.Index,
				string.Join(",", e.NewItems), string.Join(",", e.OldItems)));

			list.AddRange(new[] { "a", "b", "c" });
			list.Insert(1, "x");
			// On [a,x,b,c] this removes b and c at index 2.
			list.RemoveRange(2, 2);
			list[0] = "z";

			Assert.Equal(new[]
			{
				"InsertedItems 0 [a,b,c] []", "InsertedItemsComplete 0 [a,b,c] []",
				"InsertedItems 1 [x] []", "InsertedItemsComplete 1 [x] []",
				"RemovedItems 2 [] [b,c]", "RemovedItemsComplete 2 [] [b,c]",
				"ReplacedItem 0 [z] [a]", "ReplacedItemComplete 0 [z] [a]",
			}, events);
			Assert.Equal(new[] { "z", "x" }, list);
		}
	}
}
