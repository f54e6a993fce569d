/*
 * Lets the user pick the colour key for the open recording from the saved colour templates. When
 * the caller asks for it, the user can also open a screen to pick the glance mode chunk colour.
 * The metadata and chunk colour arrive as parcelables, are kept in fields while the screen is open
 * and are saved across recreation in OnSaveInstanceState. List clicks and the result of
 * GlanceModeColourActivity update them, and Finish always sends both back with Result.Ok.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AudioNote.Model;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Model;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Activities
{
	/// <summary>
	/// The annotation settings of the open recording, from the record screen: the colour key its sections and chunks are
	/// coloured with, and (while recording) the chunk colour glance mode marks with. Leaving it returns both to the caller
	/// (<see cref="AudioNote.Platform.Droid.Util.RecordControllerActivityDispatcher"/>).
	/// </summary>
	[Activity(Label = "@string/menuAnnotations", ParentActivity = typeof(RecordActivity))]
	internal class AnnotationSettingsActivity : AbstractActivity
	{
		/// <summary>
		/// Keys shared by the incoming intent, the saved instance state and the result intent.
		/// </summary>
		public static class BundleKeys
		{
			public const string Metadata_MetadataParcelable = "metadataParcel";
			public const string GlanceModeChunkColour_ColourKeyEntryParcelable = "GlanceModeChunkColour_ColourKeyEntryParcelable";
			public const string ShowRecordingOnlySettings_bool = "ShowRecordingOnlySettings";
		}

		const int GlanceModeChunkColourRequestCode = 1;

		Metadata m_metadata;
		ColourKeyEntry m_glanceModeChunkColour;
		TextView m_colourKeyTextView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.annotation_settings);

			// Both parcelables must be present. The saved state is preferred, so values changed
			// before a recreation are kept rather than reverting to the caller's.
			m_metadata = GetBundleParcelable<MetadataParcelable>(BundleKeys.Metadata_MetadataParcelable, savedInstanceState).MetadataObject;
			m_glanceModeChunkColour = GetBundleParcelable<ColourKeyEntryParcelable>(BundleKeys.GlanceModeChunkColour_ColourKeyEntryParcelable, savedInstanceState).ColourKeyEntry;

			m_colourKeyTextView = FindViewById<TextView>(Resource.Id.annotationColourKeyTextView);
			m_colourKeyTextView.Text = m_metadata.ColourKey?.DisplayName;

			var templates = Preferences.SharedInstance.ColourTemplates;
			var colourKeysListView = FindViewById<ListView>(Resource.Id.annotationColourKeysListView);
			colourKeysListView.Adapter = new ColourTemplateListAdapter(this, templates) { ShowDefaultIndicator = false };
			colourKeysListView.ItemClick += (sender, e) =>
			{
				// The clicked template is cloned, so the recording's key is a separate object from
				// the entry in the shared template list.
				m_metadata.ColourKey = (ColourKey)templates[e.Position].Clone();
				m_colourKeyTextView.Text = m_metadata.ColourKey.DisplayName;
			};

			var glanceModeColourButton = FindViewById<Button>(Resource.Id.annotationGlanceModeColourButton);
			// Read from the intent only, so the button is shown or hidden the same way after a
			// recreation.
			glanceModeColourButton.Visibility = Intent.GetBooleanExtra(BundleKeys.ShowRecordingOnlySettings_bool, false) ? ViewStates.Visible : ViewStates.Gone;
			glanceModeColourButton.Click += (sender, e) =>
			{
				var intent = new Intent(this, typeof(GlanceModeColourActivity));
				intent.PutExtra(GlanceModeColourActivity.BundleKeys.CurrentTemplate_ColourKeyParcelable, new ColourKeyParcelable(m_metadata.ColourKey));
				intent.PutExtra(GlanceModeColourActivity.BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable, new ColourKeyEntryParcelable(m_glanceModeChunkColour));
				StartActivityForResult(intent, GlanceModeChunkColourRequestCode);
			};
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutParcelable(BundleKeys.Metadata_MetadataParcelable, new MetadataParcelable(m_metadata));
			outState.PutParcelable(BundleKeys.GlanceModeChunkColour_ColourKeyEntryParcelable, new ColourKeyEntryParcelable(m_glanceModeChunkColour));
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A cancelled or unrelated result leaves the current chunk colour unchanged.
			if (requestCode == GlanceModeChunkColourRequestCode && resultCode == Result.Ok)
			{
				var parcelable = (ColourKeyEntryParcelable)data.GetParcelableExtra(GlanceModeColourActivity.BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable);
				m_glanceModeChunkColour = parcelable.ColourKeyEntry;
			}
		}

		/// <summary>
		/// Every exit, including back and Up through NavigateBack, ends here. The caller therefore
		/// always receives Result.Ok with the current metadata and chunk colour, whether or not
		/// anything changed.
		/// </summary>
		public override void Finish()
		{
			var result = new Intent();
			result.PutExtra(BundleKeys.Metadata_MetadataParcelable, new MetadataParcelable(m_metadata));
			result.PutExtra(BundleKeys.GlanceModeChunkColour_ColourKeyEntryParcelable, new ColourKeyEntryParcelable(m_glanceModeChunkColour));
			SetResult(Result.Ok, result);
			base.Finish();
		}
	}
}
