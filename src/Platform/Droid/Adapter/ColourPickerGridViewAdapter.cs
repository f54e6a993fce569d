using System.Collections.Generic;
using AudioNote.Model;
using AudioNote.Platform.Droid.View;
using Android.Content;
using Android.Views;
using Android.Widget;
using DrawingColor = System.Drawing.Color;

namespace AudioNote.Platform.Droid.Adapter
{
	using View = Android.Views.View;

	/// <summary>
	/// Adapter for the grid view used to select colours.  This class gets pretty complicated
	/// to allow us to reuse the view container view cells (similar to the ViewHodler stuff) that is more efficient.
	/// </summary>
	class ColourPickerGridViewAdapter : BaseAdapter<DrawingColor>
	{

		#region Members
		private ColourPickerAdapterController m_controller;
		#endregion // Members

		#region Constructors & Destructors
		/// <summary>
		/// Selection state and drawing live in the controller shared with the recycler adapter.
		/// </summary>
		public ColourPickerGridViewAdapter(IList<DrawingColor> colours, ColourKey.ColourType type, Context context)
		{
			m_controller = new ColourPickerAdapterController(colours, type, context);
		}
		#endregion // Constructors & Destructors

		#region Properties
		public override int Count { get { return m_controller.Colours.Count; } }

		public override DrawingColor this[int position] { get { return m_controller.Colours[position]; } }

		public DrawingColor SelectedColour { get { return m_controller.SelectedColour; } }

		public int SelectedPosition { get { return m_controller.SelectedPosition; } }
		#endregion // Properties

		#region Methods
		public void SetSelected(int position)
		{
			m_controller.SelectedPosition = position;
			// Every cell is redrawn so the old selection loses its highlight and the new one gains
			// it.
			this.NotifyDataSetChanged();
		}

		/// <summary>
		/// The ID is the position, so IDs are not stable when the colour list changes.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A reused cell is assumed to be the ImageView the controller made; only its drawable
			// is replaced.
			if (null == convertView)
				convertView = m_controller.CreateView();

			((ImageView)convertView).SetImageDrawable(m_controller.CreateColourDrawable(position));

			return convertView;
		}
		#endregion // Methods
	}
}
