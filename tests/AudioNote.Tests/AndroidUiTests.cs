using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AudioNote.Model;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Model;
using AudioNote.Util;
using Xunit;

namespace AudioNote.Tests
{
	public class AndroidUiTests
	{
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
	}
}
