using System;
using Android.App;

namespace AudioNote.Platform.Droid.Controls
{
	using View = Android.Views.View;

	/// <summary>
	/// The menu of a recording in the file manager list (its info button): edit the recording's details, share it,
	/// select it, or delete it.
	/// </summary>
	internal class FileManagerListItemMoreMenu
	{
		Dialog m_dialog;

		public event EventHandler EditRecInfoClicked;
		public event EventHandler ShareClicked;
		public event EventHandler SelectClicked;
		public event EventHandler DeleteClicked;

		public FileManagerListItemMoreMenu(Activity activity)
		{
			// The view is inflated without a parent; the dialog gives it its layout.
			View view = activity.LayoutInflater.Inflate(Resource.Layout.file_item_more_menu, null);
			// Handlers report the menu itself as sender, not the tapped view. The menu never
			// dismisses itself, so callers must call Dismiss.
			view.FindViewById(Resource.Id.moreMenuEditRecInfo).Click += (sender, e) => EditRecInfoClicked?.Invoke(this, e);
			view.FindViewById(Resource.Id.moreMenuShare).Click += (sender, e) => ShareClicked?.Invoke(this, e);
			view.FindViewById(Resource.Id.moreMenuSelect).Click += (sender, e) => SelectClicked?.Invoke(this, e);
			view.FindViewById(Resource.Id.moreMenuDelete).Click += (sender, e) => DeleteClicked?.Invoke(this, e);

			m_dialog = new Dialog(activity);
			m_dialog.SetContentView(view);
		}

		public void Show()
		{
			m_dialog.Show();
		}

		public void Dismiss()
		{
			m_dialog.Dismiss();
		}
	}
}
