/*
 * Edits one colour key for ColourTemplatesActivity. EditColourTemplateController holds the key and
 * the default flag, and the name text views and a draggable colour list are linked to it. The
 * controller calls back through IEditColourTemplateScreen to open the entry editor dialog, refresh
 * the list or resync the default switch. The key arrives as a parcelable, from the saved state
 * first and then the intent. Leaving through back or Up asks the controller whether it may exit
 * before returning the key and default flag with Result.Ok.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.Forms;
using AudioNote.Model;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Model;

namespace AudioNote.Platform.Droid.Activities
{
	/// <summary>
	/// Edits one colour key (template), from <see cref="ColourTemplatesActivity"/>: its name, whether it is the default,
	/// and its chunk and section colours (<see cref="EditColourTemplateController"/>). Leaving it returns the edited key.
	/// </summary>
	[Activity(Label = "@string/settingsEditColourKeys", ParentActivity = typeof(ColourTemplatesActivity))]
	internal class EditColourTemplateActivity : AbstractActivity, IEditColourTemplateScreen
	{
		/// <summary>
		/// Used both for the incoming intent and for the result intent read by
		/// ColourTemplatesActivity.
		/// </summary>
		public static class BundleKeys
		{
			public const string ColourKey_ColourKeyParcelable = "ColourKey_ColourKeyParcelable";
			public const string IsDefault_bool = "IsDefault_bool";
		}

		EditColourTemplateController m_controller;
		ColourListAdapter m_colourListAdapter;
		DraggableColourListController m_colourListController;
		Switch m_defaultSwitch;
		Dialog m_entryEditor;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.edit_colour_template);

			var colourKey = GetBundleParcelable<ColourKeyParcelable>(BundleKeys.ColourKey_ColourKeyParcelable, savedInstanceState).ColourKey;

			m_controller = new EditColourTemplateController(this);
			m_controller.TemplateNameController.LinkedTextView = FindViewById<ANEditText>(Resource.Id.colourTemplateNameEditText);
			m_controller.TemplateNameHelpController.LinkedTextView = FindViewById<ANReadOnlyTextView>(Resource.Id.colourTemplateNameHelpTextView);

			var coloursListView = FindViewById<ListView>(Resource.Id.colourTemplateColoursListView);
			m_colourListAdapter = new ColourListAdapter(LayoutInflater);
			// The adapter and the drag controller reference each other. The controller is built
			// over the list and adapter, then set as the adapter's ViewController before the
			// adapter is attached to the list.
			m_colourListController = new DraggableColourListController(coloursListView, m_colourListAdapter);
			m_colourListAdapter.ViewController = m_colourListController;
			coloursListView.Adapter = m_colourListAdapter;
			coloursListView.ItemClick += m_colourListAdapter.HandleListItemClicked;

			// While a colour is dragged, dropping it here removes it from the key (the list puts it back on any other drop).
			var removeDropTarget = FindViewById<TextView>(Resource.Id.colourTemplateRemoveDropTarget);
			removeDropTarget.SetOnDragListener(new RemoveDropTarget());
			m_colourListController.DragStarted += (sender, e) => removeDropTarget.Visibility = ViewStates.Visible;
			m_colourListController.DragEnded += (sender, e) =>
			{
				removeDropTarget.Visibility = ViewStates.Gone;
				// Refreshes the list after every drag, whether the colour was dropped on the
				// remove target or back on the list.
				m_colourListAdapter.NotifyDataSetChanged();
			};

			// The key read from the bundle is given as both the original and the working key,
			// before the colour list controller is linked.
			m_controller.OriginalColourKey = colourKey;
			m_controller.ColourKey = colourKey;
			m_controller.ColourListController = m_colourListController;

			m_defaultSwitch = FindViewById<Switch>(Resource.Id.colourTemplateDefaultSwitch);
			// Read from the intent only. Afterwards CheckedChange keeps the controller's IsDefault
			// in step, and UpdateButtonStates copies it back to the switch.
			m_defaultSwitch.Checked = Intent.GetBooleanExtra(BundleKeys.IsDefault_bool, false);
			m_controller.IsDefault = m_defaultSwitch.Checked;
			m_defaultSwitch.CheckedChange += (sender, e) => m_controller.IsDefault = e.IsChecked;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.edit_colour_template_menu, menu);
			new MenuItemAction(menu.FindItem(Resource.Id.editColourTemplateMenuRestore)) { LinkedAction = m_controller.RestoreBtn };
			return base.OnCreateOptionsMenu(menu);
		}

		protected override void NavigateBack()
		{
			// If the controller refuses, the screen stays open and no result is set.
			if (!m_controller.CanExit())
			{
				return;
			}

			m_controller.UpdateKeyToMinimumRequirements();
			var result = new Intent();
			// A key that is still blank after being brought up to the minimum requirements is not
			// sent, so the caller receives a null key. The default flag is sent either way.
			if (!m_controller.IsBlank())
			{
				result.PutExtra(BundleKeys.ColourKey_ColourKeyParcelable, new ColourKeyParcelable(m_controller.ColourKey));
			}
			result.PutExtra(BundleKeys.IsDefault_bool, m_controller.IsDefault);
			SetResult(Result.Ok, result);
			Finish();
		}

		/// <summary>
		/// Takes the dragged colour: a drop here is handled, so the list doesn't put the colour back.
		/// </summary>
		class RemoveDropTarget : Java.Lang.Object, Android.Views.View.IOnDragListener
		{
			public bool OnDrag(Android.Views.View v, DragEvent e)
			{
				return true;
			}
		}

		#region IEditColourTemplateScreen

		/// <summary>
		/// Edits one colour of the key: its label, and its colour picked from the palette (a tap on a colour ends the edit).
		/// </summary>
		public void StartEditor(ColourKey.ColourType colourType, ColourKeyEntry entry, IList<System.Drawing.Color> colourPalette)
		{
			var view = LayoutInflater.Inflate(Resource.Layout.colour_entry_editor, null);
			var labelEditText = view.FindViewById<EditText>(Resource.Id.colourEntryLabelEditText);
			labelEditText.Text = entry.Label;
			var paletteLayout = view.FindViewById<LinearLayout>(Resource.Id.colourEntryPaletteLayout);
			foreach (var colour in colourPalette)
			{
				var colourButton = new Button(this) { Id = Resource.Id.colourEntryPaletteButton, Text = colour.Name };
				// Android.Graphics.Color takes red, green, blue and alpha in that order.
				colourButton.SetBackgroundColor(new Android.Graphics.Color(colour.R, colour.G, colour.B, colour.A));
				// m_entryEditor is assigned after this loop but before the dialog is shown, so it
				// is set by the time any button can be tapped. Closing the dialog without tapping
				// a colour never reaches the controller, so the entry stays as it was.
				colourButton.Click += (sender, e) =>
				{
					m_entryEditor.Dismiss();
					m_controller.HandleEditedColourKeyEntry(entry, new ColourKeyEntry(colour, labelEditText.Text), colourType);
				};
				paletteLayout.AddView(colourButton);
			}

			m_entryEditor = new Dialog(this);
			m_entryEditor.SetTitle(GetString(colourType == ColourKey.ColourType.Section ? Resource.String.colourEntrySectionTitle : Resource.String.colourEntryChunkTitle));
			m_entryEditor.SetContentView(view);
			m_entryEditor.Show();
		}

		public void NotifyDataSetChanged()
		{
			m_colourListAdapter.NotifyDataSetChanged();
		}

		public void UpdateButtonStates()
		{
			m_defaultSwitch.Checked = m_controller.IsDefault;
		}

		#endregion
	}
}
