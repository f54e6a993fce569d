/*
 * Holds the colour list and the selected index for a picker of either chunk or section colours. It
 * builds an ImageView and a matching drawable for each position. Colours and SelectedPosition
 * raise events when they change so that views can redraw. Construction checks the type and context
 * and starts with no selection (-1). Assigning a new colour list resets the selection to 0, which
 * raises SelectedPositionChanged before ColoursListChanged.
 */
using System;
using System.Collections.Generic;
using AudioNote.Model;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AudioNote.Platform.Droid.View;
using AudioNote.Util;
using Math = System.Math;
using Color = System.Drawing.Color;
using AChunk = AudioNote.Platform.Droid.View.ChunkColourDrawable;
using ASection = AudioNote.Platform.Droid.View.SectionColourDrawable;

namespace AudioNote.Platform.Droid.Adapter
{
	internal class ColourPickerAdapterController
	{
		#region Events

		public event System.EventHandler SelectedPositionChanged;
		public event System.EventHandler ColoursListChanged;

		#endregion

		#region Properties

		public IList<Color> Colours
		{
			get
			{
				return m_colours;
			}
			set
			{
				if(value == m_colours)
					return;

				m_colours = value;
				// The reset raises SelectedPositionChanged only if the selection was not already
				// 0. With an empty list, index 0 is out of range and SelectedColour gives
				// Transparent.
				SelectedPosition = 0;
				ColoursListChanged?.Invoke(this, new System.EventArgs());
			}
		}

		public Color SelectedColour
		{
			get
			{
				// Any index outside the list, including the initial -1, yields Transparent instead
				// of throwing.
				if(m_colours != null && m_selectedPos >= 0 && m_selectedPos < m_colours.Count)
					return m_colours[m_selectedPos];

				return Color.Transparent;
			}
		}

		public int SelectedPosition
		{
			get
			{
				return m_selectedPos;
			}
			set
			{
				if(m_selectedPos == value)
					return;

				m_selectedPos = value;
				OnSelectedPositionChanged();
			}
		}

		#endregion

		#region Constructors

		public ColourPickerAdapterController(IList<Color> colours, ColourKey.ColourType type, Context context)
		{
			Initialise(colours, type, context);
		}

		public ColourPickerAdapterController(ColourKey.ColourType type, Context context)
		{
			Initialise(null, type, context);
		}

		#endregion

		#region Methods

		public ColourDrawableBase CreateColourDrawable(int position)
		{
			// A null list gives a transparent drawable for any position. Otherwise the position
			// indexes the list directly, so it must be in range.
			var coloured = (m_colours == null) ? Color.Transparent : m_colours[position];
            var borderCol = ColourUtils.DarkenLightColours(coloured);

            ColourDrawableBase drawable;
            // Chunk types get a ChunkColourDrawable. The only other type Initialise accepts is
            // Section, which gets a section drawable with its selection border turned on.
            if (m_type == ColourKey.ColourType.Chunk)
			{
				drawable = new ChunkColourDrawable();
			}
			else
			{
				var secDrawable = new SectionColourDrawable();
                secDrawable.ShowSelectionBorder = true;
                drawable = secDrawable;
			}

			// The System.Drawing colour crosses to Android through its packed ARGB int, so alpha
			// is kept.
			drawable.Colour = new Android.Graphics.Color(coloured.ToArgb());
			if(position == SelectedPosition)
				drawable.ShowAsSelected = true;
            return drawable;
		}


		public Android.Widget.ImageView CreateView()
		{
            Android.Widget.ImageView view = new ImageView(m_context);

			//a and c were always the same value before, made 'single'
			var lineSize = m_context.Resources.GetDimension(Resource.Dimension.al_colourListButtonSize);
			// The dimension is rounded to whole pixels; for example, 47.5 px gives a 48 × 48 view.
			int lineSizeInt = (int)Math.Round(lineSize);

			//first is 'width', second is 'height', only ever passed same value divided by 2
			view.LayoutParameters = new Android.Widget.AbsListView.LayoutParams(lineSizeInt, lineSizeInt);
            view.SetScaleType(Android.Widget.ImageView.ScaleType.CenterInside);
			return view;
		}

		private void Initialise(IList<Color> colours, ColourKey.ColourType type, Context context)
		{
			// Only Chunk and Section are accepted, because CreateColourDrawable has a drawable
			// kind for just these two.
			if(type != ColourKey.ColourType.Chunk && type != ColourKey.ColourType.Section)
			{
				throw new System.ArgumentOutOfRangeException("type");
			}

			if(context == null)
			{
				throw new System.ArgumentNullException("context");
			}

			// m_selectedPos starts at 0, so setting -1 here always goes through the setter and
			// raises the event. No handler can be attached yet at this point.
			SelectedPosition = -1;
			m_context = context;
			m_colours = colours;
			m_type = type;
		}

		private void OnSelectedPositionChanged()
		{
			SelectedPositionChanged?.Invoke(this, new System.EventArgs());
		}

		#endregion

		#region Member Variables

		private IList<Color> m_colours;
		private ColourKey.ColourType m_type;
		private Context m_context;
		private int m_selectedPos;

		#endregion
	}
}
