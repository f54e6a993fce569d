/*
 * Lists the audio quality presets from AudioSettings.Presets as single text rows, one row per
 * preset in list order. GetData returns the preset itself for a position.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.App;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Adapter
{
	using View = Android.Views.View;

	/// <summary>
	/// An adapter for handling the list of audio quality items.
	/// </summary>
	class RecQualityAdapter : BaseAdapter
	{
        #region Members
        private LayoutInflater m_inflater;

        #endregion // Members
		
		#region Constructors
		public RecQualityAdapter(LayoutInflater layoutInflater)
		{
			if (null == layoutInflater)
				throw new ArgumentNullException("layoutInflater");

			m_inflater = layoutInflater;
		}
		#endregion // Constructors

		#region Methods
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public AudioSettings GetData(int position)
		{
			// An out-of-range position or any other failure is logged as a warning and returns
			// null rather than throwing.
			try
			{
                return AudioSettings.Presets[position];
			}
			catch (Exception ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				return null;
			}

		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			TextView itemView = null;
			if (null == convertView)
			{
				convertView = m_inflater.Inflate(Android.Resource.Layout.SimpleListItem1, parent, false);
				itemView = convertView.FindViewById<TextView>(Android.Resource.Id.Text1);
				// The text colour is set only at inflation. Reused rows keep it, so only the text
				// changes on bind.
				itemView.SetTextColor(Application.Context.Resources.GetColor(AudioNote.Resource.Color.LightText, null));
				// The TextView itself is stored as the tag and serves as the view holder.
				convertView.Tag = itemView;			
			}
			else
				itemView = (TextView)convertView.Tag;

			itemView.Text = AudioSettings.Presets[position].Description;

			return convertView;
		}
		#endregion // Methods

		#region Properties
		public override int Count
		{
			get
			{
                return AudioSettings.Presets.Count;
			}
		}
        #endregion // Properties
	}
}
