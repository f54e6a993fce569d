/*
 * Turns the colour groups held by ANColourListBase into rows for a grouped Android adapter, giving
 * each row a label, an icon drawable and an optional background. GetListItemData decides whether a
 * row is the selected chunk or section colour, then GetListItemDrawable draws its icon, with
 * Enabled changing how selection appears. Adapter clicks go back to the base class as a group and
 * index through HandleGroupItemSelected. Any data or selection change is answered by telling the
 * adapter to rebind every row.
 */
using AndroidX.RecyclerView.Widget;
using AudioNote.Forms;
using AudioNote.Model;
using AudioNote.Platform.Droid.ViewHolder;
using AudioNote.Util;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AudioNote.Platform.Droid.Adapter;
using System;
using System.Linq;
using System.Drawing;
using AudioNote.Platform.Droid.View;

namespace AudioNote.Platform.Droid.Forms
{
	/// <summary>
	/// Creates logo arrows for chunk and section colours.
	/// </summary>
	internal class ColourListController : ANColourListBase
	{
		protected Context m_context;
		protected Adapter.IGroupedAdapter m_listAdapter;
		private const float m_roundedRectRadiiDp = 3;

		/// <summary>
		/// The context and adapter must be non-null. Both constructors subscribe to the adapter's
		/// ItemClicked event through Initialise.
		/// </summary>
		public ColourListController(Context context, Adapter.IGroupedAdapter colourListAdapter)
		{
			Initialise(context, colourListAdapter);
		}

		public ColourListController(Context context, Adapter.IGroupedAdapter colourListAdapter,
			params ColourKey.ColourType[] enabledColourTypes)
			: base(enabledColourTypes)
		{
			Initialise(context, colourListAdapter);
		}

		public int GetColourCountForGroup(int groupIdx)
		{
			var colourType = GetColourTypeForGroupIndex(groupIdx);
			return GetColourCount(colourType);
		}

		public string GetHeadingForGroup(int group)
		{
			var colourType = GetColourTypeForGroupIndex(group);
			return GetHeadingForType(colourType);
		}

		/// <summary>
		/// Maps the group index to its colour type before resolving the row's colour. The add-new
		/// row gets a black-tinted plus icon instead of a colour icon. Mutate gives that icon its
		/// own state, so the colour filter does not spread to other drawables loaded from the same
		/// resource.
		/// </summary>
		public Drawable GetListItemDrawable(int group, int index, bool selected)
		{
			var colourType = GetColourTypeForGroupIndex(group);
			var optColour = GetColourForRow(colourType, index);
			var colour = ResolveColour(colourType, optColour);
			Drawable icon = null;
			if (IsAddNewRow(colourType, index))
			{
				icon = m_context.Resources.GetDrawable(Resource.Drawable.ic_add,
					null);
				icon.Mutate();
				icon.SetColorFilter(new PorterDuffColorFilter(Android.Graphics.Color.Black, PorterDuff.Mode.SrcAtop));
				return icon;
			}

			switch (colourType)
			{
				case ColourKey.ColourType.Chunk:
					// When the list is disabled, every chunk row is drawn as selected. Section
					// rows, below, are drawn as selected only while the list is enabled.
					selected |= !Enabled;
					icon = GetColourDrawable(colourType, colour, selected);
					break;

				case ColourKey.ColourType.Section:
					selected &= Enabled;
					icon = GetColourDrawable(colourType, colour, selected);
					break;

				default:
					throw new NotImplementedException();
			}
			return icon;
		}

		/// <summary>
		/// Selection is tested against the row's OptionalColour, so the add-new row is never
		/// selected. Only a selected section row in an enabled list gets a background, a darkened
		/// fill of its own colour; every other row gets a null background.
		/// </summary>
		public void GetListItemData(int group, int index, out string label, out Drawable icon, out Drawable background)
		{
			var colourType = GetColourTypeForGroupIndex(group);
			var optColour = GetColourForRow(colourType, index);
			background = null;

			label = GetLabelForRow(colourType, index);

			// Detect selected row
			bool selected = false;
			if (!IsAddNewRow(colourType, index))
				switch(colourType)
				{
					case ColourKey.ColourType.Chunk:
						selected = optColour.Equals(SelectedChunkColour);
						break;
					
					case ColourKey.ColourType.Section:
						selected = optColour.Equals(SelectedSectionColour);
						if(selected && Enabled)
						{
							var selectedColour = ResolveColour(colourType, optColour);
							// Show darker background for selected row
							var backgroundColour = AudioNote.Util.ColourUtils.DarkenLightColours(selectedColour);
							background = new ColorDrawable(new Android.Graphics.Color(backgroundColour.ToArgb()));
						}
						break;
					
					default:
						throw new NotImplementedException();
				}
			// Have subclasses draw icon based on colour
			icon = GetListItemDrawable(group, index, selected);
		}

		// ANControllerBase implementation

		protected override void ReloadTableView()
		{
			m_listAdapter.NotifyDataSetChanged();
		}

		protected override void HandleSelectedColourChange(ColourKey.ColourType type,
			OptionalColour oldValue, OptionalColour newValue)
		{
			// Simplest strategy is the rebuild the whole list UI
			m_listAdapter.NotifyDataSetChanged();
		}

		#region Private method

		/// <summary>
		/// Forwards each adapter click to the base class as the group and index the adapter
		/// reports.
		/// </summary>
		void ListAdapter_ItemClicked(object sender, Adapter.GroupedAdapterItemClickEventArgs e)
		{
			HandleGroupItemSelected(e.Group, e.Index);
		}

		private Drawable GetColourDrawable(ColourKey.ColourType type, OptionalColour colour, bool selected)
		{
			// A default colour falls back to the preferences' default chunk colour for both chunk
			// and section icons.
			var col = colour.IsDefault
				? Preferences.SharedInstance.DefaultChunkColour
				: colour.Colour;
			col = ColourUtils.DarkenLightColours(col);
			ColourDrawableBase icon = null;
			if (type == ColourKey.ColourType.Chunk)
				icon = new ChunkColourDrawable();
			else
				icon = new SectionColourDrawable();

			icon.Colour = new Android.Graphics.Color(col.ToArgb());
			icon.ShowAsSelected = selected;
			return icon;
		}

		private void Initialise(Context context, Adapter.IGroupedAdapter colourListAdapter)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (colourListAdapter == null)
				throw new ArgumentNullException("colourListAdapter");

			m_context = context;
			m_listAdapter = colourListAdapter;
			m_listAdapter.ItemClicked += ListAdapter_ItemClicked;
		}

		#endregion
	}
}
