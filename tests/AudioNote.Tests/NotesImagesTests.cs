/*
 * Each test starts the app, drives the record screen through its views and controller actions, and
 * checks the result in the open document or in the file read back with ReadDocument. Keys types
 * text one character at a time. OpenSavedRecording writes a document of two empty sections and
 * opens it in playback. ChooseAddImage presses one button of the add-image alert and reports which
 * intent, if any, was started. The finally blocks finish all activities and put back the
 * ZENREZA_MIC_WAV environment variable and the thumbnail preference, so the next test in the
 * collection starts from no open screens and default settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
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
	/// Notes, photos and slides in a recording: the record screen's notes pane and image pane, driven as the host
	/// drives them (keys typed into the notes field, menu actions, the picker handing back a file), the recording saved and read back.
	/// </summary>
	[Collection("Microphone")]
	public class NotesImagesTests
	{
		static void Keys(EditText field, string text)
		{
			// Each character is committed on its own, with a pump after it, so the field sees the
			// same sequence of separate edits that typing produces.
			foreach (char c in text)
			{
				field.CommitText(c.ToString());
				Pump(() => true);
			}
		}

		/// <summary>A saved recording of two sections, opened for playback on the record screen.</summary>
		static ANRecordScreenController OpenSavedRecording(AppControllerBase app, out string path)
		{
			// A random eight-character suffix keeps the file name from clashing with files left by
			// earlier runs; the file goes in the recordings folder with the app's document
			// extension.
			path = Path.Combine(app.DocFileMgr.SavedDocsDir, "Slides " + Guid.NewGuid().ToString("N").Substring(0, 8) + AppControllerBase.RecordDocumentFormat.Extension);
			var doc = new Document();
			doc.Sections.Add(new Section());
			doc.Sections.Add(new Section());
			WriteDocument(doc, path);
			app.OpenRecording(path, true, false, false, null);
			// The method returns only once the record screen is current and the session has a
			// window.
			Pump(() => Device.CurrentActivity is RecordActivity && app.CurrentRecording?.Window != null);
			return app.CurrentRecording;
		}

		[Fact]
		public void Notes_TypedWhileRecording_AreLinkedToTheRecordedChunksSavedAndShownOnOpening_EditedInPlaybackSavedAgain()
		{
			// Six seconds at 16000 Hz. Within each second, the first 9600 samples (0.6 s) carry a
			// sine wave and the remaining 6400 samples (0.4 s) are silent.
			string wav = WriteMicWav(Enumerable.Range(0, 16000 * 6).Select(i => (short)(i % 16000 < 9600 ? 10000 * Math.Sin(i * 0.4) : 0)).ToArray(), 16000);
			SetEnv("ZENREZA_MIC_WAV", wav, 1);
			try
			{
				AppControllerBase app = StartApp();
				string title = "Notes " + Guid.NewGuid().ToString("N").Substring(0, 8);
				app.StartNewRecording();
				Pump(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING && Device.CurrentActivity is RecordActivity);
				ANRecordScreenController recording = app.CurrentRecording;
				var notes = Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NotesTextView);

				// The wait lets some audio be recorded before typing, so the typed words have a
				// chunk to link to.
				Wait(1200);
				Keys(notes, "Intro to waves");
				recording.InsertSectionBreakBtn.PerformAction();
				// The new section starts with empty notes, so the field clears.
				Assert.Equal("", notes.Text);
				Wait(1200);
				Keys(notes, "Second part");
				var tags = Device.CurrentActivity.FindViewById<ListView>(Resource.Id.RightPane_Tags_ListView);
				// Tapping the first row of the tags list colours chunks in the second section;
				// this is checked once the file has been saved.
				tags.PerformItemClick(tags.GetChildAt(0), 0, 0);
				Wait(600);
				string saved = StopAndSave(app, recording, title);
				Document doc = ReadDocument(saved);
				Assert.Equal(new[] { "Intro to waves", "Second part" }, doc.Sections.Select(s => s.NotesText.PlainText));
				foreach (Section section in doc.Sections)
				{
					// each typed word starts a link to the chunk being recorded as it was typed
					var links = section.GetLinkedNotesText(null).ToList();
					Assert.NotEmpty(links);
					Assert.All(links, l => Assert.NotEmpty(section.GetLinkedChunks(l.Link)));
				}
				Assert.Contains(doc.Sections[1].Chunks, c => !c.OptColour.IsDefault);

				FinishActivities();
				// The saved file is reopened from disk after all screens have closed.
				app.OpenRecording(saved, true, false, false, null);
				Pump(() => Device.CurrentActivity is RecordActivity && app.CurrentRecording?.Window != null);
				notes = Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NotesTextView);
				// a saved recording opens at its first section
				Assert.Equal("Intro to waves", notes.Text);
				// These characters are appended after the existing text, and Back saves the edit
				// into the same file.
				Keys(notes, ", and more");
				Back();
				Pump(() => app.CurrentRecording == null);
				Assert.Equal("Intro to waves, and more", ReadDocument(saved).Sections[0].NotesText.PlainText);
			}
			finally
			{
				// The microphone WAV is cleared even when an assertion fails, so later tests are
				// not affected.
				SetEnv("ZENREZA_MIC_WAV", "", 1);
				FinishActivities();
			}
		}

		/// <summary>Chooses a button of the add-image alert; returns the intent the app then started for another app, or null.</summary>
		static Android.Content.Intent ChooseAddImage(ANRecordScreenController recording, string button)
		{
			// The count is taken first, so only intents started by this choice are returned;
			// SingleOrDefault gives null when none was started and throws if more than one was.
			int started = Device.StartedIntents.Count;
			recording.AddImageBtn.PerformAction();
			Pump(() => Device.Dialogs.Count > 0);
			var alert = (AlertDialog)Device.Dialogs.Last();
			// Buttons maps each button id to its label, and the button is chosen by its label.
			alert.PressButton(alert.Buttons.Single(b => b.Value == button).Key);
			Pump(() => true);
			return Device.StartedIntents.Skip(started).SingleOrDefault();
		}

		[Fact]
		public void Photo_EachAddImageButtonDoesWhatItSays_ThePickedImageBecomesTheSectionsImage_AFileThatIsNotAnImageLeavesIt()
		{
			AppControllerBase app = StartApp();
			string png = Path.Combine(Path.GetTempPath(), "an-photo-" + Guid.NewGuid().ToString("N") + ".png");
			File.WriteAllBytes(png, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 48, 8, 2, 0, 0, 0 });
			try
			{
				ANRecordScreenController recording = OpenSavedRecording(app, out _);
				// Cancel starts no other app.
				Assert.Null(ChooseAddImage(recording, "Cancel"));

				Android.Content.Intent camera = ChooseAddImage(recording, "Camera");
				Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, camera.Action);
				Assert.Null(Device.AnswerRequest(null));

				Android.Content.Intent library = ChooseAddImage(recording, "Library");
				// The library choice starts an intent whose ExtraIntent is the get-content
				// request.
				Assert.Equal(Android.Content.Intent.ActionGetContent, ((Android.Content.Intent)library.GetParcelableExtra(Android.Content.Intent.ExtraIntent)).Action);
				Assert.Null(Device.AnswerRequest(png));
				Pump(() => true);
				// The image set is kept so that the failed add below can be checked by reference.
				ImageSetBase image = recording.Document.Sections[0].ImageSet;
				Assert.Equal(ImageSetBase.Format.PNG, image.ImageFormat);
				Assert.Equal(new System.Drawing.Size(64, 48), image.Size);

				// a file that is not an image: the message, and the photo stays
				File.WriteAllText(png, "not an image\n");
				ChooseAddImage(recording, "Library");
				Assert.Null(Device.AnswerRequest(png));
				Pump(() => Device.Dialogs.Count > 0);
				var alert = (AlertDialog)Device.Dialogs.Last();
				Assert.Equal("Cannot Add Image", alert.Title);
				// Assert.Same checks that the section still holds the very same image set object.
				Assert.Same(image, recording.Document.Sections[0].ImageSet);
				alert.PressButton(AlertDialog.ButtonNegative);
				Back();
				Pump(() => app.CurrentRecording == null);
			}
			finally
			{
				FinishActivities();
			}
		}

		[Fact]
		public void ThumbnailSwitchedOffInSettings_TheNotesPaneShowsNoImageThumbnail()
		{
			AppControllerBase app = StartApp();
			// The preference is set before the recording is opened and restored in finally, so
			// other tests still see the thumbnail.
			Preferences.SharedInstance.ZenrezaRec.ShowTextPaneImageThumbnail = false;
			try
			{
				OpenSavedRecording(app, out _);
				// With the preference off, the header container is Gone, so it takes up no space.
				Assert.Equal(ViewStates.Gone, Device.CurrentActivity.FindViewById(Resource.Id.NotePaneHeaderContainer).Visibility);
				Back();
				Pump(() => app.CurrentRecording == null);
			}
			finally
			{
				Preferences.SharedInstance.ZenrezaRec.ShowTextPaneImageThumbnail = true;
				FinishActivities();
			}
		}

		/// <summary>
		/// The three pages: the first two are 792 by 612 points and the third is 612 by 792. The
		/// test picks the second page and checks its size after saving.
		/// </summary>
		static readonly string ThreePagePdf = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
			"2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 >> endobj\n" +
			"3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 792 612] >> endobj\n" +
			"4 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 792 612] >> endobj\n" +
			"5 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n";

		[Fact]
		public void Slides_PickedPdfsPageBecomesTheSectionsSlide_SavedWithThePdf()
		{
			AppControllerBase app = StartApp();
			string pdf = Path.Combine(Path.GetTempPath(), "an-slides-" + Guid.NewGuid().ToString("N") + ".pdf");
			File.WriteAllText(pdf, ThreePagePdf);
			try
			{
				ANRecordScreenController recording = OpenSavedRecording(app, out string path);
				recording.ReplaceSlideDeckButton.PerformAction();
				// The picker's request is answered with the PDF path, which opens the slide
				// picker.
				Assert.Null(Device.AnswerRequest(pdf));
				Pump(() => Device.CurrentActivity is SlidePickerActivity);
				var grid = Device.CurrentActivity.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recyclerView);
				// The grid shows one cell per page.
				Assert.Equal(3, grid.ChildCount);
				// The cell at index 1 is the second page; PDFPageIndex is zero-based, so it reads
				// 1.
				grid.GetChildAt(1).PerformClick();
				Pump(() => Device.CurrentActivity is RecordActivity);
				Assert.Equal(1, recording.Document.Sections[0].ImageSet.PDFPageIndex);
				Back();
				Pump(() => app.CurrentRecording == null);

				// Reading the file back shows that both the page index and the whole PDF were
				// saved, since PageCount and the page size come from the stored document.
				Section section = ReadDocument(path).Sections[0];
				Assert.Equal(1, section.ImageSet.PDFPageIndex);
				Assert.Equal(3, section.ImageSet.PDFSourceDocument.PageCount);
				Assert.Equal(new System.Drawing.Size(792, 612), section.ImageSet.PDFSourceDocument.GetPageSizeInPoints(1));
			}
			finally
			{
				FinishActivities();
			}
		}

		[Fact]
		public void Slides_AFileThatIsNotAPdf_IsRefusedWithTheReadErrorMessage()
		{
			AppControllerBase app = StartApp();
			string notPdf = Path.Combine(Path.GetTempPath(), "an-notpdf-" + Guid.NewGuid().ToString("N") + ".pdf");
			File.WriteAllText(notPdf, "not a PDF\n");
			try
			{
				ANRecordScreenController recording = OpenSavedRecording(app, out _);
				recording.ReplaceSlideDeckButton.PerformAction();
				Assert.Null(Device.AnswerRequest(notPdf));
				Pump(() => Device.Dialogs.Count > 0);
				var alert = (AlertDialog)Device.Dialogs.Last();
				Assert.Equal("The PDF file could not be read. Please ensure you have selected a valid PDF file.", alert.Message);
				// No slide deck is selected after the refusal.
				Assert.Null(recording.SelectedSlideDeck);
				alert.PressButton(AlertDialog.ButtonNegative);
				Back();
				Pump(() => app.CurrentRecording == null);
			}
			finally
			{
				FinishActivities();
			}
		}
	}
}
