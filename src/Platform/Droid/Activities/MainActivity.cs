/*
 * Runs the main screen: a list of recordings whose first row is an inflated toolbar header holding
 * the settings, transfer and record buttons and an optional help banner, with swipe-to-refresh
 * rebuilding the file index. A plain tap opens a recording through AppControllerBase and blocks
 * further taps until the attempt fails or the activity resumes. A long press, or Select in a row's
 * info menu, starts multi-selection action mode run by FileManagerActionModeController. Whether
 * that mode is active is saved into the instance-state bundle and restarted on restore.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using System;
using System.Threading.Tasks;
using AudioNote.Controller;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Controller;
using AudioNote.Platform.Droid.Util;
using AudioNote.Platform.Droid.ViewHolder;
using AudioNote.Util;
using AndroidX.SwipeRefreshLayout.Widget;

namespace AudioNote.Platform.Droid.Activities
{
	using View = Android.Views.View;

	[Android.App.Activity(Label = "@string/appName", Icon = "@drawable/icon")]
	class MainActivity : AbstractActivity
	{
		/// <summary>
		/// Bundle key for the action-mode flag, written in OnSaveInstanceState and read back in
		/// OnRestoreInstanceState.
		/// </summary>
		const string ACTION_MODE_BUNDLE_KEY = "filemanagerActionModeBundleKey";

		/// <summary>
		/// Built once from the button_icon_selected colour; applied to a toolbar button's drawables
		/// on touch down and removed on up or cancel.
		/// </summary>
		PorterDuffColorFilter m_tintColourFilter;
		Android.Graphics.Color m_tintColour;

		FileManagerAdapter m_fileManAdapter;
		ListView m_fileManListView;
		/// <summary>
		/// True while an open attempt is in flight; ItemClick ignores every tap until
		/// CancelPendingOpenState clears it.
		/// </summary>
		bool m_documentOpenPending;
		/// <summary>
		/// Row disabled during an open attempt, kept so CancelPendingOpenState can enable it again.
		/// </summary>
		View m_activatedRowView;
		View m_toolbarView;

		Button m_settingsBtn;
		Button m_transferBtn;
		RelativeLayout m_recordingBtn;

		ViewGroup m_helpNotificationLayout;
		/// <summary>
		/// Static, so a "Later" choice keeps the banner hidden for activities created later in the
		/// same process, without touching saved preferences.
		/// </summary>
		static bool m_helpNotificationShownThisRun;

		FileManagerActionModeController m_actionModeHandler;

		/// <summary>
		/// Instance field, so NotifyAppLaunched runs on this instance's first OnStart only, not
		/// when it is restarted from the background.
		/// </summary>
		bool firstStart = true;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.Elevation = 0;
			InitialiseMainLayout();
		}

		void InitialiseMainLayout()
		{
			this.SetContentView(Resource.Layout.main_layout);

			var rLayout = this.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			rLayout.Refresh += HandleRefresh;
			rLayout.SetColorSchemeResources(
				Resource.Color.material_blue_grey_800,
				Resource.Color.material_blue_grey_950,
				Resource.Color.material_deep_teal_200,
				Resource.Color.material_deep_teal_500
			);

			m_fileManListView = this.FindViewById<ListView>(Resource.Id.fileManListView);
			// Inflated against the list for layout parameters but not attached, since
			// AddHeaderView attaches it; as a header it takes list position 0.
			m_toolbarView = this.LayoutInflater.Inflate(Resource.Layout.file_man_toolbar_layout, m_fileManListView, false);
			m_fileManListView.AddHeaderView(m_toolbarView);
			m_fileManAdapter = new FileManagerAdapter(this);
			m_fileManListView.Adapter = m_fileManAdapter;
			m_fileManAdapter.InfoClicked += fileManAdapter_ItemInfoTouched;
			m_fileManListView.ItemClick += fileManListView_ItemClick;
			m_fileManListView.ItemLongClick += fileManListView_ItemLongClick;
			// Multiple choice lets action mode track several checked rows, but it also checks rows
			// on plain taps, which ItemClick undoes outside action mode.
			m_fileManListView.ChoiceMode = ChoiceMode.Multiple;

			m_tintColour = this.Resources.GetColor(Resource.Color.button_icon_selected, null);
			m_tintColourFilter = new PorterDuffColorFilter(m_tintColour, PorterDuff.Mode.SrcAtop);
			m_transferBtn = m_toolbarView.FindViewById<Button>(Resource.Id.transferBtn);
			m_transferBtn.Touch += transferBtn_Touched;
			m_settingsBtn = m_toolbarView.FindViewById<Button>(Resource.Id.settingsBtn);
			m_settingsBtn.Touch += settingsBtn_Touched;
			m_recordingBtn = m_toolbarView.FindViewById<RelativeLayout>(Resource.Id.toolbarRecordBtn);
			m_recordingBtn.Touch += recordingBtn_Touched;

			m_helpNotificationLayout = m_toolbarView.FindViewById<ViewGroup>(Resource.Id.helpNotificationLayout);
			// Banner buttons are wired only when the banner is shown, either because it was never
			// dismissed for good or because it was not deferred earlier in this process.
			if (Preferences.SharedInstance.ZenrezaRec.HelpNotificationDismissed || m_helpNotificationShownThisRun)
			{
				m_helpNotificationLayout.Visibility = ViewStates.Gone;
			}
			else
			{
				var learnMoreButton = m_toolbarView.FindViewById<Button>(Resource.Id.learnMoreBtn);
				learnMoreButton.PaintFlags |= PaintFlags.UnderlineText;
				learnMoreButton.Click += HelpOkBtn_Click;
				var laterButton = m_toolbarView.FindViewById<Button>(Resource.Id.laterBtn);
				laterButton.Click += HelpLaterBtn_Click;
				var dontWantButton = m_toolbarView.FindViewById<Button>(Resource.Id.dontWantBtn);
				dontWantButton.Click += HelpDismissBtn_Click;
			}

			// Set the action mode handler.
			m_actionModeHandler = new FileManagerActionModeController(this, m_fileManListView,
				m_fileManAdapter);
		}

		protected override void OnStart()
		{
			base.OnStart();

			if (firstStart)
			{
				firstStart = false;
				AppControllerBase.SharedInstance.NotifyAppLaunched();
			}
		}

		protected override void OnResume()
		{
			// Runs before base.OnResume so that returning from an opened recording re-enables the
			// tapped row and accepts taps again.
			CancelPendingOpenState();
			base.OnResume();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutBoolean(ACTION_MODE_BUNDLE_KEY, m_actionModeHandler.ActionModeActive);
			base.OnSaveInstanceState(outState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);

			bool actionModeActive = savedInstanceState.GetBoolean(ACTION_MODE_BUNDLE_KEY, false);
			if (actionModeActive)
			{
				// Restarts the contextual action bar after recreation when it was active at save
				// time.
				SupportActionBar.StartActionMode(m_actionModeHandler);
			}
		}

		/**********************************************/
		#region Event Handlers

		void settingsBtn_Touched(object sender, View.TouchEventArgs e)
		{
			var button = (Button)sender;
			// Touch is handled manually: down shows the pressed tint and up or cancel clears it.
			HandleToolbarButtonState(button, e.Event.Action, button.GetCompoundDrawables());

			// Non-dangerous actions should be completed on 'up'.
			if (e.Event.Action == MotionEventActions.Up)
			{
				StartActivity(typeof(SettingsActivity));
			}
		}

		void transferBtn_Touched(object sender, View.TouchEventArgs e)
		{
			var button = (Button)sender;
			HandleToolbarButtonState(button, e.Event.Action, button.GetCompoundDrawables());

			// Non-dangerous actions should be completed on 'up'.
			if (e.Event.Action == MotionEventActions.Up)
			{
				StartActivity(typeof(TransferActivity));
			}
		}

		void recordingBtn_Touched(object sender, View.TouchEventArgs e)
		{
			var button = (RelativeLayout)sender;
			// A RelativeLayout has no compound drawables, so the mic image's drawable is wrapped
			// in an array for tinting.
			var micImgBtn = button.FindViewById<ImageView>(Resource.Id.micImgBtn);
			var drawables = new Android.Graphics.Drawables.Drawable[] { micImgBtn.Drawable };
			HandleToolbarButtonState(button, e.Event.Action, drawables);

			// Non-dangerous actions should be completed on 'up'.
			if (e.Event.Action == MotionEventActions.Up)
			{
				AppControllerBase.SharedInstance.StartNewRecording();
			}
		}

		void fileManAdapter_ItemInfoTouched(object sender, EventArgs e)
		{
			// While any row is checked (selection in progress), the info button does nothing.
			if (m_fileManListView.CheckedItemCount > 0)
			{
				return;
			}

			// The info button's parent is the row view; its Tag carries the view holder with the
			// recording's FilePath.
			View listItem = (View)((View)sender).Parent;
			FileManagerItemViewHolder vh = (FileManagerItemViewHolder)listItem.Tag;

			FileManagerListItemMoreMenu moreMenu = new FileManagerListItemMoreMenu(this);

			moreMenu.EditRecInfoClicked += (s, ev) =>
			{
				AppControllerBase.SharedInstance.EditFileMetadata(this, vh.FilePath);
				moreMenu.Dismiss();
			};

			moreMenu.ShareClicked += (s, ev) =>
			{
				var shareIntent = AndroidFileUtils.CreateShareIntent(vh.FilePath, this);
				this.StartActivity(Intent.CreateChooser(shareIntent, GetString(Resource.String.shareMediaVerb)));
				moreMenu.Dismiss();
			};

			moreMenu.SelectClicked += (s, ev) =>
			{
				// Finds the row again by its tag to get its list position, which counts the header
				// row.
				View view = m_fileManListView.FindViewWithTag(listItem.Tag);
				int position = m_fileManListView.GetPositionForView(view);
				fileManListView_ItemSelected(position);
				moreMenu.Dismiss();
			};

			moreMenu.DeleteClicked += async (s, ev) =>
			{
				// The menu is closed before the confirmation dialog is awaited, so it does not
				// stay open behind it.
				moreMenu.Dismiss();

				var buttonIndex = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(this,
					this.Resources.GetString(Resource.String.deleteFileConfirmation),
					this.Resources.GetString(Resource.String.deleteFileQuestion),
					this.Resources.GetString(Resource.String.cancelDialogButton),
					this.Resources.GetString(Resource.String.deleteDialogButton));

				// Only the Positive button, the delete label passed last, removes the file; cancel
				// or any other result leaves it.
				if (buttonIndex == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
				{
					AppControllerBase.SharedInstance.DocFileMgr.DeleteFile(vh.FilePath);
				}
			};

			moreMenu.Show();
		}

		void fileManListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			fileManListView_ItemSelected(e.Position);
		}

		void fileManListView_ItemSelected(int position)
		{
			// Starts action mode, marks the row checked, then lets the handler react to that
			// position; long press and the menu's Select both come through here.
			SupportActionBar.StartActionMode(m_actionModeHandler);
			m_fileManListView.SetItemChecked(position, true);
			m_actionModeHandler.HandleActionModeListItemTap(position);
		}

		void fileManListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (m_documentOpenPending)
			{
				// If an open attempt is pending, then we won't react to any taps.
				return;
			}

			// The header row's tag is not a view holder; multiple choice mode checked it anyway,
			// so the check is undone.
			if (!(e.View.Tag is FileManagerItemViewHolder))
			{
				// The toolbar header row holds no recording.
				m_fileManListView.SetItemChecked(e.Position, false);
				return;
			}

			// In action mode a tap changes the selection through the handler instead of opening
			// the file.
			if (m_actionModeHandler.ActionModeActive)
			{
				m_actionModeHandler.HandleActionModeListItemTap(e.Position);
			}
			else
			{
				// Deselect the item we've just selected if not in action mode.
				m_fileManListView.SetItemChecked(e.Position, false);

				// Indicate to the system that we will try to open a document.
				m_documentOpenPending = true;
				e.View.Enabled = false;
				m_activatedRowView = e.View;

				// Open the recording.
				FileManagerItemViewHolder holder = (FileManagerItemViewHolder)e.View.Tag;
				// Only a failed open resets the pending state here; after a success the row stays
				// disabled until OnResume calls CancelPendingOpenState.
				AppControllerBase.SharedInstance.TryOpenRecording(holder.FilePath, true, false, true,
					args =>
					{
						// Close the document opening UI.
						if (!args.Succeeded)
						{
							CancelPendingOpenState();
						}
					});
			}
		}

		/// <summary>
		/// Restores tap handling; with no activated row it only clears the flag.
		/// </summary>
		void CancelPendingOpenState()
		{
			// Close the document opening UI.
			if (m_activatedRowView != null)
			{
				m_activatedRowView.Enabled = true;
			}
			m_activatedRowView = null;
			m_documentOpenPending = false;
		}

		async void HandleRefresh(object sender, EventArgs e)
		{
			// Rebuilds the index on a worker thread, then returns to the UI thread to stop the
			// refresh spinner.
			await Task.Run(() => AppControllerBase.SharedInstance.DocFileMgr.RefreshFileIndex());
			((SwipeRefreshLayout)sender).Refreshing = false;
		}
		#endregion

		/**********************************************/
		#region Toolbar button handling
		void TintDrawables(Android.Graphics.Drawables.Drawable[] drawables,
			PorterDuffColorFilter filter)
		{
			// Null entries are skipped, because GetCompoundDrawables returns null for sides
			// without a drawable.
			foreach (var d in drawables)
			{
				if (d != null)
				{
					d.SetColorFilter(filter);
				}
			}
		}

		void HandleToolbarButtonState(View view, MotionEventActions action, Android.Graphics.Drawables.Drawable[] drawables)
		{
			// Other actions, such as Move, leave the state unchanged, so the pressed look stays
			// while the finger moves; a null filter removes the tint.
			switch (action)
			{
				case MotionEventActions.Down:
					view.Pressed = true;
					TintDrawables(drawables, m_tintColourFilter);
					break;

				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					view.Pressed = false;
					TintDrawables(drawables, null);
					break;
			}
		}
		#endregion
		#region Help notification handling
		void HelpOkBtn_Click(object sender, EventArgs e)
		{
			// Opens the help slideshow but leaves the banner visible.
			StartActivity(typeof(HelpSlideShowActivity));
		}

		void HelpDismissBtn_Click(object sender, EventArgs e)
		{
			// Stored and saved so later launches skip the banner in InitialiseMainLayout.
			Preferences.SharedInstance.ZenrezaRec.HelpNotificationDismissed = true;
			Preferences.SharedInstance.Save();
			m_helpNotificationLayout.Visibility = ViewStates.Gone;
			AppControllerBase.SharedInstance.NotifyUser(
				Properties.LocStrings.ToastTextHelpNotificationDismissedTitle,
				Properties.LocStrings.ToastTextHelpNotificationDismissedText,
				false, AppControllerBase.NotificationPriorities.Default);
		}

		void HelpLaterBtn_Click(object sender, EventArgs e)
		{
			// Hides the banner only for this process; it is shown again on the next launch.
			m_helpNotificationShownThisRun = true;
			m_helpNotificationLayout.Visibility = ViewStates.Gone;
		}
		#endregion
	}
}
