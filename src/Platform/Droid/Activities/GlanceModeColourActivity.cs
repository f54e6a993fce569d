/*
 * Lets the user pick one chunk colour from a ColourKey and hands it back as an Ok result. OnCreate
 * wires a ListView, a ColourListAdapter and a ColourListController that show only chunk colours,
 * then loads the colour key and the current entry stored under BundleKeys. A tap updates the
 * selection and the current entry, and any change to the colour key refreshes the list. Finish
 * packs the current entry into the result intent, and OnSaveInstanceState stores both values under
 * the same keys.
 */
using Android.App;
using Android.OS;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Adapter;
using Android.Widget;
using AudioNote.Model;
using AudioNote.Forms;
using Android.Runtime;
using Android.Content;
using AudioNote.Platform.Droid.Model;

namespace AudioNote.Platform.Droid.Activities
{
	[Activity (Label = "@string/glanceModeColourTitle", ParentActivity = typeof(SettingsActivity))]
	internal class GlanceModeColourActivity : AbstractActivity
	{
		#region BundleKeys subclass

		/// <summary>
		/// Keys used for the incoming parcelables, the saved state and the result extra.
		/// </summary>
		public static class BundleKeys
		{
			public const string CurrentTemplate_ColourKeyParcelable = "CurrentTemplate_ColourKeyParcelable";
			public const string CurrentChunkColour_ColourKeyEntryParcelable = "CurrentChunkColour_ColourKeyEntryParcelable";
		}
			
		#endregion

		/// <summary>
		/// Each call to Finish first sets an Ok result with the current entry, so finishing this
		/// way always returns the current selection.
		/// </summary>
		public override void Finish ()
		{
			SetResult ();
			base.Finish ();
		}

        protected override void OnCreate(Bundle savedInstanceState)
        {
			base.OnCreate (savedInstanceState);
            SetContentView (Resource.Layout.glance_mode_colour);

            m_coloursListView = FindViewById<ListView> (Resource.Id.colourListView);
            m_colourListAdapter = new ColourListAdapter (LayoutInflater, true);
            m_colourListController = new ColourListController (this, m_colourListAdapter, ColourKey.ColourType.Chunk);
            m_colourListAdapter.ViewController = m_colourListController;
            m_coloursListView.Adapter = m_colourListAdapter;
            m_coloursListView.ItemClick += m_colourListAdapter.HandleListItemClicked;
            // All add and default rows are turned off, so the list holds only the key's chunk
            // colours.
            m_colourListController.ShowAddNewChunkColour = false;
            m_colourListController.ShowAddNewSectionColour = false;
            m_colourListController.ShowDefaultChunkColour = false;
            m_colourListController.ShowDefaultSectionColour = false;

            m_colourListController.ChunkColourTapped += m_colourListController_ChunkColourTapped;
            
			var currentColourKeyParcelable = GetBundleParcelable<ColourKeyParcelable>(BundleKeys.CurrentTemplate_ColourKeyParcelable, savedInstanceState);
			m_colourKey = currentColourKeyParcelable.ColourKey;
			// This subscription keeps the list in step when the key changes while the activity is
			// open.
			m_colourKey.ColourKeyChanged += m_colourKey_ColourKeyChanged;

			var currentEntryParcelable = GetBundleParcelable<ColourKeyEntryParcelable>(BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable, savedInstanceState);
			m_currentChunkColour = currentEntryParcelable.ColourKeyEntry;

			UpdateColoursList ();
        }


		protected override void OnSaveInstanceState (Bundle outState)
		{
			base.OnSaveInstanceState (outState);
			outState.PutParcelable (BundleKeys.CurrentTemplate_ColourKeyParcelable, new ColourKeyParcelable (m_colourKey));
			outState.PutParcelable (BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable, new ColourKeyEntryParcelable (m_currentChunkColour));
		}
			
		void m_colourListController_ChunkColourTapped (object sender, ANColourListBase.ColourListEventArgs e)
		{
			m_colourListController.SelectedChunkColour = e.Colour;
			// ListIndex is used directly as an index into ChunkColours.
			m_currentChunkColour = m_colourKey.ChunkColours [e.ListIndex];
		}

		void UpdateColoursList()
		{
			// Guard for calls made before the controller exists.
			if (m_colourListController == null)
				return;
			m_colourListController.ColourKey = m_colourKey;
			// An entry no longer in the key gives -1, which falls back to the first colour; an
			// empty key selects an empty OptionalColour instead.
			int currentChunkColourIndex = m_colourKey.ChunkColours.IndexOf (m_currentChunkColour);
			if(currentChunkColourIndex < 0)
				currentChunkColourIndex = 0;
			if (m_colourKey.ChunkColours.Count > 0)
				m_colourListController.SelectedChunkColour = m_colourKey.ChunkColours [currentChunkColourIndex].Colour;
			else
				m_colourListController.SelectedChunkColour = new OptionalColour ();
		}

		void m_colourKey_ColourKeyChanged (object sender, System.EventArgs e)
		{
			UpdateColoursList ();
		}
			
		void SetResult()
		{
			var intent = new Intent ();
			// Wrapped under the same key that is used for the saved state.
			intent.PutExtra (BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable,  new ColourKeyEntryParcelable (m_currentChunkColour));
			SetResult (Result.Ok, intent);
		}

        #region Member variables
        ListView m_coloursListView;
        ColourListController m_colourListController;
        ColourListAdapter m_colourListAdapter;
        ColourKey m_colourKey;
        ColourKeyEntry m_currentChunkColour;
        

		#endregion

	}


}
