/*
 * Drives the recording info screen through its UI. Each test saves a recording document whose
 * title carries a random tag, opens the info screen from the main list's row menu or from the
 * record screen's Tags action, then edits or acts on it and checks both the screen and the files
 * on disk. The static helpers find list rows by their title text, take the newest dialog from the
 * device's dialog list, and finish activities from the top down. After each action the test waits
 * with Pump for the expected screen or dialog, and it deletes its files in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Util;
using Xunit;

using static AudioNote.Tests.TestHelpers;

using Activity = Android.App.Activity;

namespace AudioNote.Tests
{
	/// <summary>
	/// Recording info: <see cref="RecordingInfoActivity"/> with its <see cref="MetadataEditController"/>, opened
	/// from the main list's row menu and from the record screen. In the microphone collection: the app-driving tests share
	/// the device's activities and UI loop.
	/// </summary>
	[Collection("Microphone")]
	public class RecordingInfoTests
	{
		/// <summary>
		/// Fixed recording time written into every saved document; the info screen is expected to
		/// show it in the "g" format.
		/// </summary>
		static readonly DateTime Recorded = new DateTime(2019, 9, 3, 10, 15, 0);

		/// <summary>
		/// Saves a recording in the recordings folder (Projects) under its title, as the app does.
		/// </summary>
		static string SaveRecording(AppControllerBase app, string title)
		{
			// The document has one empty section and the metadata that the info screen shows and
			// the tests compare.
			var doc = new Document();
			doc.Metadata.Title = title;
			doc.Metadata.Module = "PHY101";
			doc.Metadata.Lecturer = "Dr Ohm";
			doc.Metadata.DateTime = Recorded;
			doc.Sections.Add(new Section());
			// The file name comes from the metadata, so the title decides the path. The rename
			// checks later expect a file named after the title, with the record format's
			// extension, in SavedDocsDir.
			string path = app.DocFileMgr.GenerateFileName(doc.Metadata, AppControllerBase.RecordDocumentFormat.Extension);
			WriteDocument(doc, path);
			return path;
		}

		static string[] Titles(MainActivity main)
		{
			// Only the rows created as children of the list are seen. Rows without an info button
			// are not recordings and are skipped.
			ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
			return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt)
				.Where(r => r.FindViewById(Resource.Id.info_button) != null)
				.Select(r => r.FindViewById<TextView>(Resource.Id.title).Text).ToArray();
		}

		/// <summary>
		/// Opens the row menu of the recording titled <paramref name="title"/> (its info button).
		/// </summary>
		static Dialog RowMenu(MainActivity main, string title)
		{
			ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
			// Single fails the test if no visible row, or more than one, has this title. The
			// random tag in each title keeps the match unique.
			Android.Views.View row = Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt)
				.Single(r => r.FindViewById(Resource.Id.info_button) != null && r.FindViewById<TextView>(Resource.Id.title).Text == title);
			Assert.True(row.FindViewById(Resource.Id.info_button).PerformClick());
			// The newest dialog is taken to be the menu that the click opened.
			return Device.Dialogs.Last();
		}

		static string Text(Activity screen, int id)
		{
			return screen.FindViewById<TextView>(id).Text;
		}

		static void Close(Activity activity)
		{
			// SkipWhile drops the activities below the given one, and Reverse finishes the rest
			// from the top. If the activity is not in the list, nothing is finished.
			foreach (Activity open in Device.Activities.SkipWhile(a => a != activity).Reverse().ToList())
			{
				open.Finish();
			}
			Pump(() => true);
		}

		[Fact]
		public void EditFromTheMainList_TitleAndModuleChangedAndBack_SavesThemRenamesTheFileAndTheListShowsIt()
		{
			AppControllerBase app = StartApp();
			// A space and eight GUID hex characters make each run's titles and file names
			// distinct. The finally cleanups rely on this tag to find the files.
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, "Thermo" + tag);
			// The path the file is expected to move to once the title is edited; it keeps the
			// original extension.
			string renamed = Path.Combine(app.DocFileMgr.SavedDocsDir, "Heat Engines" + tag + Path.GetExtension(path));
			MainActivity main = ShowMainScreen();
			try
			{
				Assert.True(RowMenu(main, "Thermo" + tag).ContentView.FindViewById(Resource.Id.moreMenuEditRecInfo).PerformClick());
				Pump(() => Device.CurrentActivity is RecordingInfoActivity);
				Activity info = Device.CurrentActivity;
				Assert.Equal("Thermo" + tag, Text(info, Resource.Id.NoteTitleEditText));
				Assert.Equal("PHY101", Text(info, Resource.Id.NoteModuleEditText));
				Assert.Equal("Dr Ohm", Text(info, Resource.Id.NoteLecturerEditText));
				// The size shown is the saved file's length formatted by the app's own helper, so
				// both sides use the same units.
				Assert.Equal(MiscUtils.FormatDataSize(new FileInfo(path).Length), Text(info, Resource.Id.FileSizeTextView));
				Assert.Equal(Recorded.ToString("g"), Text(info, Resource.Id.RecordingTimeTextView));

				info.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = "Heat Engines" + tag;
				info.FindViewById<EditText>(Resource.Id.NoteModuleEditText).Text = "PHY202";
				// Going back from the info screen is what saves the edits. The wait below also
				// needs the new title in the list, because the list refreshes after the screen
				// closes.
				Device.Back();
				Pump(() => Device.CurrentActivity == main && Titles(main).Contains("Heat Engines" + tag));

				Assert.DoesNotContain("Thermo" + tag, Titles(main));
				// The rename leaves no file at the old path, and the lecturer, which was not
				// edited, survives in the renamed file.
				Assert.False(File.Exists(path));
				Metadata saved = ReadDocument(renamed).Metadata;
				Assert.Equal(new[] { "Heat Engines" + tag, "PHY202", "Dr Ohm" }, new[] { saved.Title, saved.Module, saved.Lecturer });
			}
			finally
			{
				Close(main);
				// Either path may exist, depending on where the test stopped, so both are passed
				// for deletion.
				app.DocFileMgr.DeleteFile(path);
				app.DocFileMgr.DeleteFile(renamed);
			}
		}

		[Fact]
		public void EditFromTheMainList_FileDeletedBeforeTheScreenOpens_SaysItCannotBeFoundAndClosesTheScreen()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, "Gone" + tag);
			MainActivity main = ShowMainScreen();
			try
			{
				// The menu opens while the file still exists; deleting it afterwards makes the
				// edit action meet a missing file.
				Dialog menu = RowMenu(main, "Gone" + tag);
				File.Delete(path);
				Assert.True(menu.ContentView.FindViewById(Resource.Id.moreMenuEditRecInfo).PerformClick());
				Pump(() => Device.Dialogs.LastOrDefault() is AlertDialog);

				var alert = (AlertDialog)Device.Dialogs.Last();
				Assert.Equal("Cannot Save Changes", alert.Title);
				Assert.Equal("The selected recording could not be found.", alert.Message);
				// Dismissing the alert with the negative button takes the test back to the main
				// screen, and the info screen does not stay open.
				alert.PressButton(AlertDialog.ButtonNegative);
				Pump(() => Device.CurrentActivity == main);
			}
			finally
			{
				Close(main);
			}
		}

		[Fact]
		public void OpenedByPath_MenuSharesTheFileAndDeletesItOnlyAfterTheConfirm()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, "Old notes" + tag);
			MainActivity main = ShowMainScreen();
			try
			{
				Assert.True(RowMenu(main, "Old notes" + tag).ContentView.FindViewById(Resource.Id.moreMenuEditRecInfo).PerformClick());
				Pump(() => Device.CurrentActivity is RecordingInfoActivity);
				Activity info = Device.CurrentActivity;
				info.PerformOptionsItemSelected(info.OptionsMenu.FindItem(Resource.Id.shareMenuShare));
				// The started intent wraps the send intent as a parcelable extra, the way a
				// chooser does, so the inner intent is unwrapped here.
				var share = (Android.Content.Intent)Device.StartedIntents.Last().GetParcelableExtra(Android.Content.Intent.ExtraIntent);
				Assert.Equal(Android.Content.Intent.ActionSend, share.Action);
				// The stream URI carries the file name escaped, and the title contains spaces, so
				// the expected suffix is escaped the same way.
				Assert.EndsWith(Uri.EscapeDataString(Path.GetFileName(path)), share.GetParcelableExtra(Android.Content.Intent.ExtraStream).ToString());

				// Cancelling first must keep the file and confirming second must delete it:
				// File.Exists has to equal !confirm after each press.
				foreach (bool confirm in new[] { false, true })
				{
					info.PerformOptionsItemSelected(info.OptionsMenu.FindItem(Resource.Id.recInfoMenuDeleteClose));
					Pump(() => Device.Dialogs.LastOrDefault() is AlertDialog);
					var alert = (AlertDialog)Device.Dialogs.Last();
					Assert.Equal("Delete Recording?", alert.Title);
					alert.PressButton(confirm ? AlertDialog.ButtonPositive : AlertDialog.ButtonNegative);
					Pump(() => !Device.Dialogs.Contains(alert));
					Assert.Equal(!confirm, File.Exists(path));
				}
				// After the confirmed delete, the info screen closes back to the main list, and
				// the row is gone from it.
				Pump(() => Device.CurrentActivity == main && !Titles(main).Contains("Old notes" + tag));
			}
			finally
			{
				Close(main);
				app.DocFileMgr.DeleteFile(path);
			}
		}

		[Fact]
		public void EditFromTheRecordScreen_ChangedMetadataComesBackAndTheTitleFollows_SavedOnClosingUnderTheNewTitle()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, "Seminar" + tag);
			OperationCompletedEventArgs opened = null;
			// The callback records when the open completes. The wait below needs both that and the
			// record screen on top.
			app.TryOpenRecording(path, true, false, true, r => opened = r);
			Pump(() => opened != null && Device.CurrentActivity is RecordActivity);
			Activity screen = Device.CurrentActivity;
			ANRecordScreenController recording = app.CurrentRecording;
			try
			{
				IMenuItem tags = screen.FindViewById<ActionMenuView>(Resource.Id.actionMenuView).Menu.FindItem(Resource.Id.Action_Tags);
				((Android.Views.MenuItem)tags).PerformClick();
				Pump(() => Device.CurrentActivity is RecordingInfoActivity);
				Activity info = Device.CurrentActivity;
				// When the screen is opened from the record screen, the delete-and-close item is
				// absent. The ?. also accepts a screen that has no options menu at all.
				Assert.Null(info.OptionsMenu?.FindItem(Resource.Id.recInfoMenuDeleteClose));
				info.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = "Optics" + tag;
				info.FindViewById<EditText>(Resource.Id.NoteLecturerEditText).Text = "Prof Young";
				Device.Back();
				Pump(() => Device.CurrentActivity == screen);

				// Back hands the edits to the open recording in memory: the record screen's title
				// follows, and the module, which was not edited, stays.
				Assert.Equal("Optics" + tag, screen.Title);
				Assert.Equal(new[] { "Optics" + tag, "PHY101", "Prof Young" },
					new[] { recording.Document.Metadata.Title, recording.Document.Metadata.Module, recording.Document.Metadata.Lecturer });

				recording.CloseBtn.PerformAction();
				Pump(() => app.CurrentRecording == null);
				// The file is written only when the recording closes, under the new title, and the
				// old path is removed.
				Assert.False(File.Exists(path));
				Assert.Equal("Prof Young", ReadDocument(Path.Combine(app.DocFileMgr.SavedDocsDir, "Optics" + tag + AppControllerBase.RecordDocumentFormat.Extension)).Metadata.Lecturer);
			}
			finally
			{
				// If an assertion failed before the close, the recording is still open and is
				// closed here, so that later tests start without it.
				if (app.CurrentRecording != null)
				{
					recording.CloseBtn.PerformAction();
				}
				Pump(() => app.CurrentRecording == null);
				Close(screen);
				// The files are found by the run's tag, which covers both the old and the new
				// title.
				foreach (string file in Directory.GetFiles(app.DocFileMgr.SavedDocsDir, "*" + tag + "*"))
				{
					app.DocFileMgr.DeleteFile(file);
				}
			}
		}
	}
}
