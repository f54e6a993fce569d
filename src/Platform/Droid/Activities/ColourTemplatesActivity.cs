/*
 * Lists the shared colour templates and forwards taps, menu items and selection changes to
 * ColourTemplatesViewController, which calls back through the IColourTemplatesScreen methods. A
 * tap opens the editor for that template, and the editor's result is handed back to the controller
 * together with the template object that was opened. A long press enters a selection mode. While
 * m_selectionMode is non-null, taps toggle selection instead of opening, and the copy and delete
 * items act on the selection reported to the controller.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.Forms;
using AudioNote.Model;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Model;
using AudioNote.Util;
using ActionMode = AndroidX.AppCompat.View.ActionMode;

namespace AudioNote.Platform.Droid.Activities
{
	/// <summary>
	/// The colour keys (templates) list, from the settings screen: tap one to edit it, add a new one, or long press to
	/// select some and copy or delete them (<see cref="ColourTemplatesViewController"/>).
	/// </summary>
	[Activity(Label = "@string/settingsEditColourKeys", ParentActivity = typeof(SettingsActivity))]
	internal class ColourTemplatesActivity : AbstractActivity, IColourTemplatesScreen
	{
		const int EditTemplateRequestCode = 1;

		ColourTemplatesViewController m_controller;
		ColourTemplateListAdapter m_adapter;
		ListView m_templatesListView;
		SelectionModeCallback m_selectionMode;
		/// <summary>
		/// The template object passed to StartEditor, kept so the edited result can be matched to
		/// it; null when no edit is pending.
		/// </summary>
		ColourKey m_editedTemplate;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.colour_templates);

			m_controller = new ColourTemplatesViewController(this);
			m_adapter = new ColourTemplateListAdapter(this, Preferences.SharedInstance.ColourTemplates);
			m_templatesListView = FindViewById<ListView>(Resource.Id.colourTemplatesListView);
			m_templatesListView.Adapter = m_adapter;
			m_templatesListView.ItemClick += TemplatesListView_ItemClick;
			m_templatesListView.ItemLongClick += TemplatesListView_ItemLongClick;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.colour_templates_menu, menu);
			new MenuItemAction(menu.FindItem(Resource.Id.colourTemplatesMenuNew)) { LinkedAction = m_controller.NewTemplateBtn };
			return base.OnCreateOptionsMenu(menu);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// edited is null when the editor returned no key, which it does for a blank key. That
			// null is passed on to the controller as is.
			if (requestCode == EditTemplateRequestCode && resultCode == Result.Ok && m_editedTemplate != null)
			{
				var edited = data.GetParcelableExtra(EditColourTemplateActivity.BundleKeys.ColourKey_ColourKeyParcelable) as ColourKeyParcelable;
				bool setAsDefault = data.GetBooleanExtra(EditColourTemplateActivity.BundleKeys.IsDefault_bool, false);
				m_controller.HandleEditedTemplate(m_editedTemplate, edited?.ColourKey, setAsDefault);
				m_editedTemplate = null;
			}
		}

		#region IColourTemplatesScreen

		public void StartEditor(ColourKey colourKey)
		{
			m_editedTemplate = colourKey;
			var intent = new Intent(this, typeof(EditColourTemplateActivity));
			intent.PutExtra(EditColourTemplateActivity.BundleKeys.ColourKey_ColourKeyParcelable, new ColourKeyParcelable(colourKey));
			// Tells the editor whether this template equals the current default, so its switch
			// starts in the matching state.
			intent.PutExtra(EditColourTemplateActivity.BundleKeys.IsDefault_bool, colourKey.Equals(Preferences.SharedInstance.ColourTemplates.DefaultTemplate));
			StartActivityForResult(intent, EditTemplateRequestCode);
		}

		public ColourKey GetListItem(int position)
		{
			return m_adapter[position];
		}

		public void NotifyDataSetChanged()
		{
			m_adapter.NotifyDataSetChanged();
		}

		public void FinishSelectionMode()
		{
			// Finishing the action mode makes Android call OnDestroyActionMode, which clears the
			// row highlights, m_selectionMode and the controller's selection.
			m_selectionMode?.Mode?.Finish();
		}

		#endregion

		void TemplatesListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (m_selectionMode != null)
			{
				ToggleSelection(e.Position);
			}
			else
			{
				m_controller.ListItemClicked(e.Position);
			}
		}

		void TemplatesListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			// Only the first long press starts the mode. A long press while the mode is running
			// just toggles that row, so it can also deselect.
			if (m_selectionMode == null)
			{
				m_selectionMode = new SelectionModeCallback(this);
				StartSupportActionMode(m_selectionMode);
			}
			ToggleSelection(e.Position);
		}

		void ToggleSelection(int position)
		{
			bool selected = !m_selectionMode.Selected.Contains(position);
			if (selected)
			{
				m_selectionMode.Selected.Add(position);
			}
			else
			{
				m_selectionMode.Selected.Remove(position);
			}
			// Converts the adapter position to an index among the visible rows: position 7 with
			// FirstVisiblePosition 5 is child 2. Rows scrolled out of view have no child, so the
			// ?. skips them.
			m_templatesListView.GetChildAt(position - m_templatesListView.FirstVisiblePosition)?.Activated = selected;
			m_controller.ListItemSelectionChanged(position, selected);
		}

		/// <summary>
		/// The selection mode: its action bar copies or deletes the selected colour keys.
		/// </summary>
		class SelectionModeCallback : Java.Lang.Object, ActionMode.ICallback
		{
			readonly ColourTemplatesActivity m_owner;

			public SelectionModeCallback(ColourTemplatesActivity owner)
			{
				m_owner = owner;
			}

			public ActionMode Mode { get; private set; }

			public System.Collections.Generic.HashSet<int> Selected { get; } = new System.Collections.Generic.HashSet<int>();

			public bool OnCreateActionMode(ActionMode mode, IMenu menu)
			{
				Mode = mode;
				mode.MenuInflater.Inflate(Resource.Menu.colour_templates_selection_menu, menu);
				new MenuItemAction(menu.FindItem(Resource.Id.colourTemplatesMenuCopy)) { LinkedAction = m_owner.m_controller.CopyBtn };
				new MenuItemAction(menu.FindItem(Resource.Id.colourTemplatesMenuDelete)) { LinkedAction = m_owner.m_controller.DeleteBtn };
				return true;
			}

			public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
			{
				// Returning false means the menu is not changed when the mode is refreshed.
				return false;
			}

			public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
			{
				return false;
			}

			public void OnDestroyActionMode(ActionMode mode)
			{
				// Only rows that are currently visible are reset. Then the mode is marked ended
				// and the controller's selection is cleared, so the next long press starts a fresh
				// mode with an empty set.
				foreach (int position in Selected)
				{
					m_owner.m_templatesListView.GetChildAt(position - m_owner.m_templatesListView.FirstVisiblePosition)?.Activated = false;
				}
				m_owner.m_selectionMode = null;
				m_owner.m_controller.ClearSelection();
			}
		}
	}
}
