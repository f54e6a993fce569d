using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.Controller.FileManager;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Model;
using AudioNote.Platform.Droid.View;
using AudioNote.Platform.Droid.View.Mobile.Window;
using AudioNote.Util;
using AudioNote.Util.Prefs;
using AudioNote.View.Mobile;
using AudioNote.View.Mobile.Window;
using Xunit;

using static AudioNote.Tests.TestHelpers;
using Range = AudioNote.Util.Range;

namespace AudioNote.Tests
{
	// These start the app and take the device's UI thread: in the collection of the other tests that run the app.
	[Collection("Microphone")]
	public class AndroidUiTests
	{
		/// <summary>
		/// Starts the app's process once (if no other test has), as the system does: preferences loaded, the app controller made.
		/// </summary>
		static void StartApp()
		{
			if (AppControllerBase.SharedInstance == null)
			{
				Device.StartApplication(typeof(MainApplication));
			}
		}
		[Fact]
		public void ColourListAdapter_ListViewShowsOneRowPerChunkColourWithItsLabel()
		{
			LayoutInflater inflater = LayoutInflater.From(Application.Context);
			ListView list = inflater.Inflate(Resource.Layout.glance_mode_colour, null).FindViewById<ListView>(Resource.Id.colourListView);
			ColourKey key = new ColourKey();
			key.LoadPresetColours();

			ColourListAdapter adapter = new ColourListAdapter(inflater, true);
			ColourListController controller = new ColourListController(Application.Context, adapter, new[] { ColourKey.ColourType.Chunk });
			adapter.ViewController = controller;
			list.Adapter = adapter;
			controller.ShowDefaultChunkColour = false;
			controller.ColourKey = key;

			string[] labels = Enumerable.Range(0, list.ChildCount)
				.Select(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.cl_text).Text).ToArray();
			Assert.Equal(key.ChunkColours.Select(e => e.Label), labels);
		}

		[Fact]
		public void ColourKeyParcelable_RoundTripsThroughIntentExtras()
		{
			ColourKey key = new ColourKey();
			key.LoadPresetColours();
			key.Name = "Lectures";
			key.UserEditable = true;
			Intent sent = new Intent();
			sent.PutExtra("CurrentTemplate_ColourKeyParcelable", new ColourKeyParcelable(key));

			Intent received = new Intent(sent);
			ColourKey back = ((ColourKeyParcelable)received.GetParcelableExtra("CurrentTemplate_ColourKeyParcelable")).ColourKey;

			Assert.NotSame(key, back);
			Assert.Equal(key, back);
			Assert.True(back.UserEditable);
		}

		[Fact]
		public void RecQualityAdapter_ShowsTheFourPresetsWithTheirDescriptions()
		{
			LayoutInflater inflater = LayoutInflater.From(Application.Context);
			ListView list = inflater.Inflate(Resource.Layout.recquality, null).FindViewById<ListView>(Resource.Id.recQualityListView);

			list.Adapter = new RecQualityAdapter(inflater);

			Assert.Equal(4, list.ChildCount);
			Assert.Equal(AudioSettings.Presets.Select(p => p.Description),
				Enumerable.Range(0, 4).Select(i => list.GetChildAt(i).FindViewById<TextView>(Android.Resource.Id.Text1).Text));
		}

		/// <summary>
		/// A document whose sections hold chunks of the given lengths (seconds), each with half a second of silence
		/// before and after, shown in an audio view window as the record screen shows it.
		/// </summary>
		static AudioView ShowInAudioViewWindow(int[][] lengths, out AudioViewWindow window)
		{
			var store = new ExtFileAudioStore("rec.wav");
			var doc = new Document();
			for (int s = 0; s < lengths.Length; s++)
			{
				doc.Sections.Add(new Section());
				foreach (int seconds in lengths[s])
				{
					var segment = new AudioSegmentRef(store, TimeUnit.Zero, TimeUnit.FromSecondsDouble(seconds + 1));
					doc.Sections[s].Chunks.Add(new Chunk(segment, TimeUnit.FromSecondsDouble(0.5), TimeUnit.FromSecondsDouble(seconds), TimeUnit.FromSecondsDouble(0.5)));
				}
			}
			StartApp();
			window = new AudioViewWindow(Application.Context);
			window.Layout(0, 0, 1080, 240);

			var audioView = new AudioView();
			audioView.Document = doc;
			window.AudioViewContainer.AudioView = audioView;
			audioView.Window = window.AudioViewContainer;
			return audioView;
		}

		[Fact]
		public void AudioView_LaysOutOneChunkViewPerChunk_PositionsFollowTheTimes()
		{
			int[][] lengths = { new[] { 1, 3, 2 }, new[] { 2 } };
			AudioViewWindow window;
			AudioView audioView = ShowInAudioViewWindow(lengths, out window);

			Assert.Equal(2, audioView.SectionElements.Count);
			float pointsPerSecond = 0;
			for (int s = 0; s < lengths.Length; s++)
			{
				IViewElement section = audioView.SectionElements[s];
				var sectionView = (SectionElement)section.View;
				ChunkElement[] chunkViews = Enumerable.Range(0, sectionView.ChildCount).Select(i => sectionView.GetChildAt(i)).OfType<ChunkElement>().ToArray();
				Assert.Equal(lengths[s].Length, chunkViews.Length);
				double start = 0;
				for (int c = 0; c < lengths[s].Length; c++)
				{
					RectangleF bounds = section.ChildElements[c].Bounds;
					var chunkView = (ChunkElement)section.ChildElements[c].View;
					Assert.Contains(chunkView, chunkViews);
					Assert.Equal(bounds, chunkView.RequestedBounds);
					pointsPerSecond = pointsPerSecond == 0 ? bounds.Width / lengths[s][c] : pointsPerSecond;
					Assert.Equal(lengths[s][c] * pointsPerSecond, bounds.Width, 0.5);
					Assert.Equal(audioView.SectionPadding + (start + 0.5) * pointsPerSecond, bounds.X, 0.5);
					start += lengths[s][c] + 1;
				}
			}
			RectangleF first = audioView.SectionElements[0].Bounds, second = audioView.SectionElements[1].Bounds;
			Assert.True(pointsPerSecond > 1);
			Assert.Equal(first.Right, second.Left);
			Assert.Equal(9 * pointsPerSecond + 2 * audioView.SectionPadding, first.Width, 0.5);
		}

		[Fact]
		public void FileManagerAdapter_ListViewShowsOneRowPerFileUnderItsMonth()
		{
			StartApp();
			DocumentFileManager manager = AppControllerBase.SharedInstance.DocFileMgr;
			string folder = Path.Combine(Path.GetTempPath(), "an-views-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, "rec.wav"), new byte[4000]);
			string tag = " " + Guid.NewGuid().ToString("N").Substring(0, 8);
			var paths = new List<string>();
			foreach (var (title, month) in new[] { ("Alpha", 3), ("Beta", 3), ("Gamma", 4) })
			{
				var doc = new Document();
				doc.Metadata.Title = title + tag;
				doc.Metadata.DateTime = new DateTime(2021, month, 5, 9, 0, 0);
				doc.Sections.Add(new Section());
				var segment = new AudioSegmentRef(new ExtFileAudioStore(Path.Combine(folder, "rec.wav")), TimeUnit.Zero, TimeUnit.FromMilliseconds(100));
				doc.Sections[0].Chunks.Add(new Chunk(segment, TimeUnit.Zero, TimeUnit.FromMilliseconds(100), TimeUnit.Zero));
				string path = manager.GenerateFileName(doc.Metadata, mRANFileFormat.Format.Extension);
				WriteDocument(doc, path);
				paths.Add(path);
			}

			try
			{
				// The list is built and refreshed on the UI thread, as on a device (other tests pump the UI loop).
				Looper.Prepare();
				var activity = new Activity();
				ListView list = activity.LayoutInflater.Inflate(Resource.Layout.main_layout, null).FindViewById<ListView>(Resource.Id.fileManListView);
				list.Adapter = new FileManagerAdapter(activity);

				// Each row as "heading" or the month heading above it and the row's title.
				var rows = new List<string>();
				string heading = null;
				for (int i = 0; i < list.ChildCount; i++)
				{
					Android.Views.View row = list.GetChildAt(i);
					string text = row.FindViewById<TextView>(Resource.Id.title).Text;
					if (row.FindViewById(Resource.Id.info_button) == null)
						heading = text;
					else if (text.EndsWith(tag))
						rows.Add(heading + ": " + text.Replace(tag, ""));
				}
				Assert.Equal(new[] { "April 2021: Gamma", "March 2021: Alpha", "March 2021: Beta" }, rows.OrderBy(r => r));
			}
			finally
			{
				foreach (string path in paths)
					manager.DeleteFile(path);
			}
		}

		[Fact]
		public void SlidePicker_ShowsEachPdfPageNumbered_UsedSlidesHighlighted_TapGivesTheSlide()
		{
			string pdf = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
				"2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 /MediaBox [0 0 612 792] >> endobj\n" +
				"3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n" +
				"4 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 792 612] >> endobj\n" +
				"5 0 obj << /Type /Page /Parent 2 0 R >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n";
			PDFDocumentBase document = PDFDocumentBase.Create(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(pdf)));
			List<ImageSetBase> slides = Enumerable.Range(0, document.PageCount).Select(p => ImageSetBase.Create(document, p)).ToList();
			var recycler = LayoutInflater.From(Application.Context).Inflate(Resource.Layout.SlidePicker, null)
				.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recyclerView);

			var adapter = new SlidePickerRecyclerAdapter(slides, 300);
			adapter.HighlightedSlidePositions = new Range(0, 2);
			SlidePickerRecyclerAdapter.SlidePickerEventArgs picked = null;
			adapter.ItemClicked += (sender, e) => picked = e;
			recycler.SetAdapter(adapter);

			Assert.Equal(3, recycler.ChildCount);
			int[] heights = { 388, 232, 388 };
			for (int i = 0; i < 3; i++)
			{
				Android.Views.View cell = recycler.GetChildAt(i);
				Assert.Equal((i + 1).ToString(), cell.FindViewById<TextView>(Resource.Id.slide_number).Text);
				Assert.Equal(i < 2 ? ViewStates.Visible : ViewStates.Gone, cell.FindViewById(Resource.Id.highlight_overlay).Visibility);
				var bitmap = ((Android.Graphics.Drawables.BitmapDrawable)cell.FindViewById<ImageView>(Resource.Id.slide_name).Drawable).Bitmap;
				Assert.Equal(300, bitmap.Width, 1.0);
				Assert.Equal(heights[i], bitmap.Height, 1.0);
			}
			recycler.GetChildAt(2).PerformClick();
			Assert.Equal(2, picked.Position);
			Assert.Same(slides[2], picked.Slide);
		}

		[Fact]
		public void ScribbleView_PenStrokeAndPinTap_BecomeAPathAndAPinWithTheirRenderers()
		{
			var view = LayoutInflater.From(Application.Context).Inflate(Resource.Layout.scribble, null)
				.FindViewById<ScribbleView>(Resource.Id.scribbleScribbleView);
			view.Layout(0, 0, 600, 900);
			var scribble = new Scribble(new Size(view.Width, view.Height));
			view.Controller.SetScribbleAndSlide(scribble, null);
			view.Controller.UserInteractionEnabled = true;
			view.Controller.UserEditingEnabled = true;

			view.Controller.DrawingInstrument = new PenScribbleInstrument();
			float[][] stroke = { new float[] { 60, 90 }, new float[] { 150, 180 }, new float[] { 240, 300 } };
			for (int i = 0; i < stroke.Length; i++)
			{
				var action = i == 0 ? MotionEventActions.Down : i == stroke.Length - 1 ? MotionEventActions.Up : MotionEventActions.Move;
				view.DispatchTouchEvent(MotionEvent.Obtain(0, i * 20, action, stroke[i][0], stroke[i][1], 0));
			}
			view.Controller.DrawingInstrument = new PinScribbleInstrument();
			view.DispatchTouchEvent(MotionEvent.Obtain(100, 100, MotionEventActions.Down, 300, 450, 0));
			view.DispatchTouchEvent(MotionEvent.Obtain(100, 120, MotionEventActions.Up, 300, 450, 0));

			AttributedPath path = Assert.Single(scribble.Paths);
			AttributedPath pin = Assert.Single(scribble.Pins);
			// The scribble is the view's size in dp, so it keeps the touch positions, in dp.
			Assert.Equal(stroke.Select(p => new PointF(AndroidUtils.ConvertPxToDp(p[0]), AndroidUtils.ConvertPxToDp(p[1]))), path.ControlPoints);
			Assert.Equal(new PointF(AndroidUtils.ConvertPxToDp(300), AndroidUtils.ConvertPxToDp(450)), pin.ControlPoints[0]);
			Assert.IsType<AttributedPathRenderer>(view.Controller.PathRenderers[path]);
			Assert.IsType<AttributedPinRenderer>(view.Controller.PathRenderers[pin]);
		}

		[Fact]
		public void AudioView_TapMovesTheCursorToTheTappedTime()
		{
			AudioViewWindow window;
			AudioView audioView = ShowInAudioViewWindow(new[] { new[] { 1, 3, 2 }, new[] { 2 } }, out window);
			int moves = 0;
			audioView.CursorMoved += (sender, e) => moves++;
			double pointsPerSecond = audioView.SectionElements[0].ChildElements[0].Bounds.Width;

			foreach (var (section, seconds) in new[] { (0, 5.0), (1, 1.5) })
			{
				float x = audioView.SectionElements[section].Bounds.Left + audioView.SectionPadding + (float)(seconds * pointsPerSecond);
				float px = AndroidUtils.ConvertDpToPx(x), py = AndroidUtils.ConvertDpToPx(20);
				window.DispatchTouchEvent(MotionEvent.Obtain(0, section * 1000, MotionEventActions.Down, px, py, 0));
				window.DispatchTouchEvent(MotionEvent.Obtain(0, section * 1000 + 50, MotionEventActions.Up, px, py, 0));
				// the tap is confirmed once the double-tap timeout has passed
				System.Threading.Thread.Sleep(350);
				Looper.MainLooper.RunPending();

				Assert.Equal(section, audioView.CursorSection);
				Assert.Equal(seconds, audioView.CursorTimeWithinSection.Seconds, 0.1);
			}
			Assert.Equal(2, moves);
		}

		[Fact]
		public void ColourTemplateListAdapter_ShowsEachTemplateByNameWithItsColours_DefaultMarked()
		{
			StartApp();
			ColourTemplateList templates = Preferences.SharedInstance.ColourTemplates;
			var activity = new Activity();
			ListView list = activity.LayoutInflater.Inflate(Resource.Layout.colour_templates, null).FindViewById<ListView>(Resource.Id.colourTemplatesListView);

			list.Adapter = new ColourTemplateListAdapter(activity, templates);

			Assert.Equal(templates.Count, list.ChildCount);
			for (int i = 0; i < templates.Count; i++)
			{
				Android.Views.View row = list.GetChildAt(i);
				var colours = row.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.templateList);
				Assert.Equal(templates[i].Name, row.FindViewById<TextView>(Resource.Id.templateHeading).Text);
				Assert.Equal(templates[i].ChunkColours.Count + templates[i].SectionBGColours.Count, colours.ChildCount);
				Assert.Equal(templates[i].Equals(templates.DefaultTemplate) ? ViewStates.Visible : ViewStates.Gone,
					row.FindViewById(Resource.Id.defaultIndicator).Visibility);
			}
		}

		[Fact]
		public void AudioView_LongSection_OnlyChunksNearTheVisibleAreaHaveViews_ScrollingMovesThem()
		{
			AudioViewWindow window;
			int[] lengths = Enumerable.Repeat(10, 60).ToArray();
			AudioView audioView = ShowInAudioViewWindow(new[] { lengths }, out window);
			IViewElement section = audioView.SectionElements[0];
			var sectionView = (SectionElement)section.View;
			Func<int[]> chunksWithViews = () => Enumerable.Range(0, lengths.Length).Where(c => section.ChildElements[c].View != null).ToArray();

			int[] atStart = chunksWithViews();
			Assert.Contains(0, atStart);
			Assert.DoesNotContain(lengths.Length - 1, atStart);

			var scrollView = (ANHorizontalScrollView)((Android.Views.View)window.AudioViewContainer).Parent;
			scrollView.ScrollTo(AndroidUtils.ConvertDpToPxInt(section.Bounds.Right) - scrollView.Width, 0);

			int[] atEnd = chunksWithViews();
			Assert.Contains(lengths.Length - 1, atEnd);
			Assert.DoesNotContain(0, atEnd);
			Assert.Equal(atEnd.Length, Enumerable.Range(0, sectionView.ChildCount).Count(i => sectionView.GetChildAt(i) is ChunkElement));
			Assert.All(atEnd, c => Assert.Same(sectionView, ((Android.Views.View)section.ChildElements[c].View).Parent));
		}
	}
}
