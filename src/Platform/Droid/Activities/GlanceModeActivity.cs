/*
 * Runs a full-screen glance view over a recording held by the bound RecorderService, and turns
 * taps, flings and double taps into controller actions. OnCreate finds the views and builds a
 * GlanceModeController, then links its text controllers, its menu actions and this screen to it,
 * and binds the service. Only when the binding connects do the controller and dispatcher receive
 * the service's record controller. The controller drives the screen back through the
 * IGlanceModeScreen members here, which toggle the colour indicator, the section number and the
 * help views. Help state comes in through intent extras and saved state and goes out through
 * OnSaveInstanceState, and OnDestroy unlinks everything before unbinding.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content.PM;
using AudioNote.Controller;
using AudioNote.Platform.Droid.Util;
using Android.Content;
using AudioNote.Platform.Droid.Services;
using Android.Runtime;
using AudioNote.Platform.Droid.Forms;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Database;
using Android.Graphics.Drawables;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.View;
using Android.Gestures;
using Android.Animation;

namespace AudioNote.Platform.Droid.Activities
{
	[Activity(Label = "GlanceModeActivity", ParentActivity = typeof(RecordActivity))]			
	internal class GlanceModeActivity : AbstractActivity, AudioNote.Forms.IGlanceModeScreen, IGestureListenerTapDelegate
	{
		#region BundleKeys subclass

		/// <summary>
		/// Keys shared by the launching intent's extras and the saved instance state;
		/// ReadStateBundle reads both with the same keys.
		/// </summary>
		public static class BundleKeys
		{
			public const string ShowHelpOnCreation_Bool = "ShowHelpOnCreation_Bool";
			public const string HelpShown_Bool = "HelpShown_Bool";

		}

		#endregion
		#region Override methods
		/// <summary>
		/// Wraps the inflated native items so their MenuItemActions, already linked in OnCreate to
		/// the controller's settings and help actions, can drive them.
		/// </summary>
		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			// Inflate the UI for action bar
			MenuInflater.Inflate(Resource.Menu.glance_mode, menu);
						
			// Set up menu items 
			m_settingsAction.NativeMenuItem = menu.FindItem(Resource.Id.buttGlanceModeSettings);
			m_helpAction.NativeMenuItem = menu.FindItem(Resource.Id.buttGlanceModeHelp);

			return base.OnCreateOptionsMenu (menu);
		}
			
		/// <summary>
		/// Only touches that no view consumed reach here; all of them go to the gesture detector,
		/// which routes them to OnSingleTap, OnDoubleTap or OnFling below.
		/// </summary>
		public override bool OnTouchEvent(global::Android.Views.MotionEvent e)
		{
			return m_tapGestureDetector.OnTouchEvent (e);
		}
		#endregion

		#region Helper methods/properties


		#region Properties

		/// <summary>
		/// Null until RecorderService_Connected has run with a binder, so callers must check it.
		/// </summary>
		private RecorderService ServiceInstance
		{
			get
			{ 
				return (m_serviceConnection.ServiceBinder != null) ? m_serviceConnection.ServiceBinder.ServiceInstance : null; 
			}
		}



		#endregion

		/// <summary>
		/// Connection callback from the service binding; until it runs, the controller and
		/// dispatcher have no record controller and the title is unchanged. A binder with no
		/// service instance is ignored.
		/// </summary>
		void RecorderService_Connected(RecorderService.RecorderServiceBinder binder)
		{			
			if (binder.ServiceInstance != null)
			{
				// Pass the recorder instance to my record screen controller
				ANRecordScreenController recordScreenController = binder.ServiceInstance.RecordController;
				m_controller.RecordScreenController = recordScreenController;
				m_activityDispatcher.RecordScreenController = recordScreenController;
				// Update UI
				Title = recordScreenController.DocumentTitle;
				// Repeated here because the call from OnResume does nothing while the service is
				// still unbound.
				UpdateBackgroundNotification ();
                
			}
		}




        #endregion

        /// <summary>
        /// The setter ignores an equal colour; any other value is pushed into the chunk drawable
        /// shown by the indicator image.
        /// </summary>
        public System.Drawing.Color ChunkColouringIndicatorColour
        {
            get {
                return m_chunkColouringIndicatorColour;
            }
            set {
                if (m_chunkColouringIndicatorColour.Equals(value))
                    return;
                m_chunkColouringIndicatorColour = value;
                UpdateChunkColouringIndicator ();
            }
        }

        public bool ChunkColouringIndicatorVisible
        {
            get {
                // Counts as visible only while the image is attached to the layout and its own
                // visibility is Visible.
                return m_colourIconImageView.Parent != null && m_colourIconImageView.Visibility == ViewStates.Visible;
            }
        }

        public bool HelpTextVisible
        {            
            get {
                // Invisible still counts as shown; only Gone counts as hidden.
                return m_helpLayout.Visibility != ViewStates.Gone;
            }
        }
            
        
        public void ShowChunkColourIndicator()
        {
            // Clearing the transition makes the re-add appear at once instead of animating; adding
            // only when detached keeps a second call from adding a view that already has a parent.
            m_colourIndicatorLayout.LayoutTransition = null;
            if (m_colourIconImageView.Parent == null)
            {
                m_colourIndicatorLayout.AddView (m_colourIconImageView);
            }
        }

        public void HideChunkColourIndicator(bool animate)
        {
            // Installs a new transition if the show path cleared it, so the removal below is
            // animated by the layout.
            if (m_colourIndicatorLayout.LayoutTransition == null)
            {
                m_colourIndicatorLayout.LayoutTransition = new LayoutTransition ();
            }
            if (m_colourIconImageView.Parent != null)
            {
                m_colourIndicatorLayout.RemoveView (m_colourIconImageView);
            }
        }
            

        public void HideSectionNumberView()
        {
            // Without the transition the hide is immediate; Invisible keeps the text's space in
            // the container.
            m_sectionNumberContainer.LayoutTransition = null;
            m_sectionNumberTextView.Visibility = ViewStates.Invisible;
        }


        public void ShowSectionNumberViewAnimated()
        {
            // Reinstalls the shared transition, then defers the visibility change by 50 ms on the
            // main thread, so the change comes after the transition is in place.
            m_sectionNumberContainer.LayoutTransition = m_sectionNumberContainerLayoutTransition;
            var handler = new Handler (Looper.MainLooper);
            handler.PostDelayed (() => {
                m_sectionNumberTextView.Visibility =  ViewStates.Visible;
            }, 50);
        }


        /// <summary>
        /// Visibility changes at once and the completion handler runs synchronously before
        /// returning; FadeOutHelpText does the same with Gone.
        /// </summary>
        public void ShowHelpText(Action completionHandler = null)
        {
            m_helpLayout.Visibility = ViewStates.Visible;
            if (completionHandler != null)
            {
                completionHandler ();
            }
        }

        public void FadeOutHelpText(Action completionHandler = null)
        {
            m_helpLayout.Visibility = ViewStates.Gone;
            if (completionHandler != null)
            {
                completionHandler ();
            }
        }
            
        public void ShowSettings()
        {
            // The dispatcher is only created in OnCreate.
            if (m_activityDispatcher != null)
            {
                m_activityDispatcher.ShowAnnotationSettings ();
            }
        }



        #region IGestureListenerTapDelegate implementation

        /// <summary>
        /// TreatFlingAsTap is set in OnCreate, so a fling inserts a section break just as a single
        /// tap does; returning true marks the gesture consumed.
        /// </summary>
        public bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            m_controller.SectionBreakAction.PerformAction ();
            return true;
        }

        public bool OnSingleTap (MotionEvent e)
        {
            m_controller.SectionBreakAction.PerformAction ();
            return true;
        }

        /// <summary>
        /// Double tap is the only gesture mapped to chunk colouring.
        /// </summary>
        public bool OnDoubleTap (MotionEvent e)
        {
            m_controller.ChunkColouringAction.PerformAction ();
            return true;
        }

        #endregion

        public void CloseGlanceMode ()
        {
            this.Finish ();
        }

        protected override void OnCreate (Bundle savedInstanceState)
        {
			base.OnCreate (savedInstanceState);
            SetContentView (Resource.Layout.glance_mode);

            m_activityDispatcher = new RecordControllerActivityDispatcher (this);
            m_serviceConnection = new GenericServiceConnection<RecorderService.RecorderServiceBinder> (RecorderService_Connected);
			// BindService returns before the connection is made; RecorderService_Connected runs
			// later on the main thread, after m_controller below exists.
			BindService (new Intent (this, typeof(RecorderService)), m_serviceConnection, Bind.AutoCreate);


            m_settingsAction = new MenuItemAction ();
            m_helpAction = new MenuItemAction ();

            m_chunkDrawable = new ChunkColourDrawable ();
            m_chunkDrawable.ShowAsSelected = true;

            m_colourIconImageView = FindViewById<ImageView> (Resource.Id.colourIconImageView);
            m_colourIconImageView.SetImageDrawable (m_chunkDrawable);

            m_colourIndicatorLayout = FindViewById<LinearLayout> (Resource.Id.indicatorLinearLayout);
            m_colourIndicatorLayoutTransition = new LayoutTransition ();

            m_sectionNumberContainerLayoutTransition = new LayoutTransition ();
            m_sectionNumberContainer = FindViewById<FrameLayout> (Resource.Id.sectionNumberContainer);
            m_sectionNumberTextView = FindViewById<ANReadOnlyTextView> (Resource.Id.sectionNumberTextView);

            m_timeDisplayTextView = FindViewById<ANReadOnlyTextView> (Resource.Id.timeDisplayTextView);

            m_helpLayout = FindViewById<TableLayout>(Resource.Id.helpLayout);
            m_helpTextView1 = FindViewById<ANReadOnlyTextView> (Resource.Id.helpTextView1);
            m_helpTextView2 = FindViewById<ANReadOnlyTextView> (Resource.Id.helpTextView2); 

            m_controller = new GlanceModeController ();
            // False stays in effect when no bundle is given. ReadStateBundle replaces it with the
            // stored value, and defaults it to true when a bundle lacks the key.
            m_controller.ShowHelpOnCreation = false;

			// Read settings saved in the intent launching us
            ReadStateBundle (this.Intent.Extras);
			// Read our own settings (we could have been killed)
            ReadStateBundle (savedInstanceState);
            // Setup bindings
            m_controller.GlanceModeScreen = this;
            // Links each text controller to its view; OnDestroy clears the same links.
            m_controller.HelpTextViewController1.LinkedTextView = m_helpTextView1;
            m_controller.HelpTextViewController2.LinkedTextView = m_helpTextView2;
            m_controller.TimeDisplayController.LinkedTextView = m_timeDisplayTextView;
            m_controller.SectionNumberController.LinkedTextView = m_sectionNumberTextView;

            m_settingsAction.LinkedAction = m_controller.SettingsAction;
            m_helpAction.LinkedAction = m_controller.HelpAction;

            var gestureListener = new Forms.GestureListenerDelegateDispatcher (this);
            gestureListener.TreatFlingAsTap = true;
            m_tapGestureDetector = new GestureDetector (gestureListener);

            var handler = new Handler (Looper.MainLooper);
            // The help request is deferred 100 ms on the main looper, so it runs after OnCreate
            // has returned.
            handler.PostDelayed (() =>  {
                m_controller.ShowHelpText ();
            }, 100);
		}

		/// <summary>
		/// Links are cleared before CleanUp, and the screen reference is cleared last; unbinding is
		/// guarded by IsBound.
		/// </summary>
		protected override void OnDestroy ()
		{
            // Clean up our forms
            m_settingsAction.LinkedAction = null;
            m_helpAction.LinkedAction = null;
            m_controller.HelpTextViewController1.LinkedTextView = null;
            m_controller.HelpTextViewController2.LinkedTextView = null;
            m_controller.TimeDisplayController.LinkedTextView = null;
            m_controller.SectionNumberController.LinkedTextView = null;
            m_controller.CleanUp ();
            m_controller.RecordScreenController = null;
            m_controller.GlanceModeScreen = null;

            m_tapGestureDetector = null;

            if (m_serviceConnection.IsBound)
                UnbindService (m_serviceConnection);

            base.OnDestroy ();
		}

		protected override void OnSaveInstanceState (Bundle outState)
		{
            outState.PutBoolean (BundleKeys.HelpShown_Bool, m_controller.HelpShown);
            // ShowHelpOnCreation is saved as the inverse of HelpShown, so a recreated activity
            // asks for help only if it was not shown before.
            outState.PutBoolean (BundleKeys.ShowHelpOnCreation_Bool, !m_controller.HelpShown);

			base.OnSaveInstanceState (outState);
		}


		protected override void OnPause()
		{
            // Keep-screen-on holds only between OnResume and OnPause.
            Window.ClearFlags (Android.Views.WindowManagerFlags.KeepScreenOn);
			base.OnPause();
		}

		protected override void OnResume()
		{
            Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
			m_controller.NotifyAppResumed ();
			UpdateBackgroundNotification ();
			base.OnResume();
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// Cancelled or failed results are dropped; only Ok results reach the dispatcher, with
			// their request code.
			if (resultCode != Result.Ok)
				return;
            
            if (m_activityDispatcher != null)
            {
                m_activityDispatcher.OnActivityResult (requestCode, data);
            }
		}

		void UpdateChunkColouringIndicator()
		{
			// ToArgb packs the colour into one ARGB int, which the Android Color constructor takes
			// directly.
			m_chunkDrawable.Colour = new Android.Graphics.Color (m_chunkColouringIndicatorColour.ToArgb ());
		}

		void ReadStateBundle(Bundle bundle)
        {
            // A null bundle changes nothing. A present one sets both flags, with
            // ShowHelpOnCreation defaulting to true and HelpShown to false when a key is missing.
            // Example: extras holding only HelpShown=true give ShowHelpOnCreation=true and
            // HelpShown=true.
            if (bundle == null)
                return;
            m_controller.ShowHelpOnCreation = bundle.GetBoolean (BundleKeys.ShowHelpOnCreation_Bool, true);
            m_controller.HelpShown = bundle.GetBoolean (BundleKeys.HelpShown_Bool, false);

        }

        void UpdateBackgroundNotification()
        {
            if (ServiceInstance != null)
            {
                // Passes this activity's type to the service.
                ServiceInstance.UpdateBackgroundNotificationActivity(GetType());
            }
        }




        #region Member variables
        /// <summary>
        /// Receives the record controller only after the service connects.
        /// </summary>
        Util.RecordControllerActivityDispatcher m_activityDispatcher;
        GlanceModeController m_controller;
		GenericServiceConnection<RecorderService.RecorderServiceBinder> m_serviceConnection;
        GestureDetector m_tapGestureDetector;

		#region UI member variables
        /// <summary>
        /// A single instance, reattached by ShowSectionNumberViewAnimated each time it runs.
        /// </summary>
        LayoutTransition m_sectionNumberContainerLayoutTransition;
        FrameLayout m_sectionNumberContainer;
        ANReadOnlyTextView m_sectionNumberTextView;
        ANReadOnlyTextView m_timeDisplayTextView;
        ANReadOnlyTextView m_helpTextView1;
        ANReadOnlyTextView m_helpTextView2;
        TableLayout m_helpLayout;
        ImageView m_colourIconImageView;
        MenuItemAction m_settingsAction;
        MenuItemAction m_helpAction;
        ChunkColourDrawable m_chunkDrawable;
        System.Drawing.Color m_chunkColouringIndicatorColour;
        LinearLayout m_colourIndicatorLayout;
        LayoutTransition m_colourIndicatorLayoutTransition;

		#endregion

		#endregion
	}
}
