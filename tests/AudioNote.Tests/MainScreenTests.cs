/*
 * Drives MainActivity's recordings list. Each test writes recordings under titles ending in a
 * random tag, at the paths GenerateFileName gives. It reads the list back by walking its visible
 * child views into "heading: title, subtitle" strings and compares these with rows built from the
 * expected title and date. The tests check grouping under month headings with the newest first,
 * pull-to-refresh, deleting from a row's menu or the multi-select action mode, sharing through a
 * chooser intent, and the help banner's dismissal lasting across a restart. Tests that write
 * recordings delete them in finally, so a failed assertion doesn't leave rows for later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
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
	/// The main screen: the recordings list of <see cref="MainActivity"/>, started in the app's process as the
	/// system starts it. In the microphone collection: the app-driving tests share the device's activities and UI loop.
	/// </summary>
	[Collection("Microphone")]
	public class MainScreenTests
	{
		/// <summary>
		/// Saves a recording in the recordings folder (Projects) as the app does, under its title.
		/// </summary>
		static string SaveRecording(AppControllerBase app, string title, DateTime dateTime)
		{
			var doc = new Document();
			doc.Metadata.Title = title;
			doc.Metadata.DateTime = dateTime;
			doc.Sections.Add(new Section());
			// The file name comes from the metadata, including the title and date, as the app
			// derives it.
			string path = app.DocFileMgr.GenerateFileName(doc.Metadata, AppControllerBase.RecordDocumentFormat.Extension);
			WriteDocument(doc, path);
			return path;
		}

		static void Close(Activity activity)
		{
			activity.Finish();
			// Lets the UI loop run once after Finish, so the activity's teardown happens before
			// the next step.
			Pump(() => true);
		}

		/// <summary>
		/// The list's rows that hold a recording whose title ends with <paramref name="tag"/>: "heading: title, subtitle",
		/// in the list's order (a row's heading is the month heading above it).
		/// </summary>
		static List<string> Rows(MainActivity main, string tag)
		{
			ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
			var rows = new List<string>();
			string heading = null;
			// Starts at 1 to skip child 0, the toolbar header row. Only visible children are read,
			// so rows scrolled off screen don't count.
			for (int i = 1; i < list.ChildCount; i++)
			{
				Android.Views.View row = list.GetChildAt(i);
				string title = row.FindViewById<TextView>(Resource.Id.title).Text;
				// A row without an info button is a month heading. Its text becomes the heading
				// for the recording rows that follow.
				if (row.FindViewById(Resource.Id.info_button) == null)
				{
					heading = title;
				}
				else if (title.EndsWith(tag, StringComparison.Ordinal))
				{
					// The tag is removed from the title. Title "Lecture" plus the tag, under
					// heading H with subtitle S, becomes "H: Lecture, S".
					rows.Add(heading + ": " + title.Replace(tag, "") + ", " + row.FindViewById<TextView>(Resource.Id.subtitle).Text);
				}
			}
			return rows;
		}

		/// <summary>
		/// A row as <see cref="Rows"/> gives it: under its month's heading, the title and the date and time.
		/// </summary>
		static string Row(string title, DateTime dateTime)
		{
			// Uses the month-and-year and short date/time ("g") formats of the current culture.
			// These must match what the list shows.
			return dateTime.ToString("MMMM yyyy") + ": " + title + ", " + dateTime.ToString("g");
		}

		[Fact]
		public void List_ShowsTheRecordingsUnderTheirMonthsNewestFirst_PullToRefreshAddsANewFile()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			// Three different months. April is saved only after the list is shown, to check that
			// refresh places it between the others.
			DateTime march = new DateTime(2019, 3, 4, 9, 30, 0), may = new DateTime(2019, 5, 6, 14, 15, 0), april = new DateTime(2019, 4, 2, 11, 0, 0);
			var paths = new List<string> { SaveRecording(app, "Lecture" + tag, march), SaveRecording(app, "Meeting" + tag, may) };
			MainActivity main = ShowMainScreen();
			try
			{
				// Newest first: May comes before March.
				Assert.Equal(new[] { Row("Meeting", may), Row("Lecture", march) }, Rows(main, tag));

				// The toolbar header row above the recordings holds none: a tap on it opens nothing.
				ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
				list.PerformItemClick(list.GetChildAt(0), 0, list.GetItemIdAtPosition(0));
				Pump(() => true);
				Assert.Same(main, Device.CurrentActivity);

				paths.Add(SaveRecording(app, "Seminar" + tag, april));
				// The new file is not listed until a refresh.
				Assert.Equal(2, Rows(main, tag).Count);
				var refresh = main.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
				refresh.PullToRefresh();
				// Waits both for the refresh to end and for the third row to appear.
				Pump(() => !refresh.Refreshing && Rows(main, tag).Count == 3);
				Assert.Equal(new[] { Row("Meeting", may), Row("Seminar", april), Row("Lecture", march) },
					Rows(main, tag));
			}
			finally
			{
				Close(main);
				foreach (string path in paths)
				{
					app.DocFileMgr.DeleteFile(path);
				}
			}
		}

		/// <summary>
		/// Deletes a recording from its row's info menu ("Delete"), answering the confirmation with
		/// <paramref name="confirm"/>; returns the confirmation's title.
		/// </summary>
		static string DeleteFromRowMenu(MainActivity main, string title, bool confirm)
		{
			ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
			// Single fails if the title is on more than one visible row, or on none.
			Android.Views.View row = Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt)
				.Single(r => r.FindViewById<TextView>(Resource.Id.title)?.Text == title);
			// PerformClick returns true only when a click listener handled it.
			Assert.True(row.FindViewById(Resource.Id.info_button).PerformClick());
			Dialog moreMenu = Device.Dialogs.Last();
			Assert.True(moreMenu.ContentView.FindViewById(Resource.Id.moreMenuDelete).PerformClick());
			Pump(() => Device.Dialogs.LastOrDefault() is AlertDialog);
			var confirmation = (AlertDialog)Device.Dialogs.Last();
			// The more menu is dismissed before the confirmation is shown.
			Assert.DoesNotContain(moreMenu, Device.Dialogs);
			confirmation.PressButton(confirm ? AlertDialog.ButtonPositive : AlertDialog.ButtonNegative);
			// Waits until the confirmation is gone, so callers see the state after the answer.
			Pump(() => !Device.Dialogs.Contains(confirmation));
			return confirmation.Title;
		}

		[Fact]
		public void Delete_FromARowsMenuAfterTheConfirm_TheFileIsGoneFromDiskAndList()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			DateTime when = new DateTime(2019, 6, 7, 10, 0, 0);
			string kept = SaveRecording(app, "Kept" + tag, when), deleted = SaveRecording(app, "Old notes" + tag, when);
			MainActivity main = ShowMainScreen();
			try
			{
				Assert.Equal("Delete Recording?", DeleteFromRowMenu(main, "Old notes" + tag, true));
				Pump(() => Rows(main, tag).Count == 1);
				Assert.Equal(new[] { Row("Kept", when) }, Rows(main, tag));
				// The confirmed delete removes the file, while the other recording's file stays.
				Assert.False(File.Exists(deleted));
				Assert.True(File.Exists(kept));
			}
			finally
			{
				Close(main);
				app.DocFileMgr.DeleteFile(kept);
				app.DocFileMgr.DeleteFile(deleted);
			}
		}

		[Fact]
		public void Delete_ConfirmCancelled_KeepsTheFileAndItsRow()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			DateTime when = new DateTime(2019, 6, 7, 10, 0, 0);
			string path = SaveRecording(app, "Draft" + tag, when);
			MainActivity main = ShowMainScreen();
			try
			{
				DeleteFromRowMenu(main, "Draft" + tag, false);
				// Lets any work after the cancel run before checking that the file and its row
				// remain.
				Pump(() => true);
				Assert.True(File.Exists(path));
				Assert.Equal(new[] { Row("Draft", when) }, Rows(main, tag));
			}
			finally
			{
				Close(main);
				app.DocFileMgr.DeleteFile(path);
			}
		}

		[Fact]
		public void DeleteSelected_TheListsLastTwoRows_ARowsMenuStillOpensAfterwards()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			// The early dates put these rows after recordings from later months, so the list's
			// last two children are Old and Older.
			DateTime when = new DateTime(2001, 1, 1, 10, 0, 0);
			var paths = new[] { SaveRecording(app, "Kept" + tag, when.AddDays(2)), SaveRecording(app, "Old" + tag, when.AddDays(1)), SaveRecording(app, "Older" + tag, when) };
			MainActivity main = ShowMainScreen();
			try
			{
				ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
				int last = list.ChildCount - 1;
				// A long tap on the last row starts the action mode, and a tap on the row above
				// adds it to the selection.
				list.PerformItemLongClick(list.GetChildAt(last), last, list.GetItemIdAtPosition(last));
				list.PerformItemClick(list.GetChildAt(last - 1), last - 1, list.GetItemIdAtPosition(last - 1));
				// Tapping the header row in selection mode must not check it.
				list.PerformItemClick(list.GetChildAt(0), 0, list.GetItemIdAtPosition(0));
				Assert.False(list.IsItemChecked(0));
				((Android.Views.MenuItem)main.CurrentActionMode.Menu.FindItem(Resource.Id.al_fmanager_menu_delete)).PerformClick();
				Pump(() => Device.Dialogs.Count > 0);
				((AlertDialog)Device.Dialogs.Last()).PressButton(AlertDialog.ButtonPositive);
				Pump(() => Rows(main, tag).Count == 1);

				// After rows were deleted from the end of the list, a remaining row's menu still
				// opens and deletes.
				Assert.Equal("Delete Recording?", DeleteFromRowMenu(main, "Kept" + tag, true));
			}
			finally
			{
				Close(main);
				foreach (string path in paths)
				{
					app.DocFileMgr.DeleteFile(path);
				}
			}
		}

		[Fact]
		public void Share_FromARowsMenu_SendsTheFileByItsFileProviderUri()
		{
			AppControllerBase app = StartApp();
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, "Shared" + tag, new DateTime(2019, 8, 9, 16, 0, 0));
			MainActivity main = ShowMainScreen();
			try
			{
				ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
				Android.Views.View row = Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt)
					.Single(r => r.FindViewById<TextView>(Resource.Id.title)?.Text == "Shared" + tag);
				// Counting the started intents first picks out just the one the share starts.
				int started = Device.StartedIntents.Count;
				Assert.True(row.FindViewById(Resource.Id.info_button).PerformClick());
				Assert.True(Device.Dialogs.Last().ContentView.FindViewById(Resource.Id.moreMenuShare).PerformClick());

				Intent chooser = Device.StartedIntents.Skip(started).Single();
				Assert.Equal(Intent.ActionChooser, chooser.Action);
				var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
				Assert.Equal(Intent.ActionSend, send.Action);
				// The stream is a content URI from the app's file provider under "projects", with
				// the file name escaped. Sharing does not use the file path itself.
				Assert.Equal("content://com.selletor.selletorrecorder.fileprovider/projects/" + Uri.EscapeDataString(Path.GetFileName(path)),
					send.GetParcelableExtra(Intent.ExtraStream).ToString());
			}
			finally
			{
				Close(main);
				app.DocFileMgr.DeleteFile(path);
			}
		}

		[Fact]
		public void HelpBanner_NoThanks_HidesItAndTheSavedPreferenceKeepsItHiddenAfterARestart()
		{
			StartApp();
			// Clears the dismissed flag so the banner shows on this launch.
			Preferences.SharedInstance.ZenrezaRec.HelpNotificationDismissed = false;
			MainActivity main = ShowMainScreen(), restarted = null;
			try
			{
				Android.Views.View banner = main.FindViewById(Resource.Id.helpNotificationLayout);
				Assert.Equal(Android.Views.ViewStates.Visible, banner.Visibility);
				Assert.True(main.FindViewById(Resource.Id.dontWantBtn).PerformClick());
				Assert.Equal(Android.Views.ViewStates.Gone, banner.Visibility);

				// A fresh Preferences loaded from storage proves the dismissal was saved, not just
				// kept in memory.
				var saved = new Preferences();
				Assert.True(saved.Load());
				Assert.True(saved.ZenrezaRec.HelpNotificationDismissed);
				Close(main);
				restarted = ShowMainScreen();
				Assert.Equal(Android.Views.ViewStates.Gone, restarted.FindViewById(Resource.Id.helpNotificationLayout).Visibility);
			}
			finally
			{
				// Closes the restarted screen if it opened, otherwise the first one.
				Close(restarted ?? main);
			}
		}
	}
}
