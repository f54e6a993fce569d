using System;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;

namespace AudioNote.Platform.Droid.Activities
{
	/// <summary>
	/// The base of the app's screens: an <see cref="AppCompatActivity"/> that is an <see cref="AudioNote.Forms.IWindow"/>
	/// for the controllers, sends the back key and the Up button to <see cref="NavigateBack"/>, and tells when the
	/// content view has been laid out.
	/// </summary>
	internal abstract class AbstractActivity : AppCompatActivity, AudioNote.Forms.IWindow
	{
		/// <summary>
		/// Gets the view that holds the activity's content.
		/// </summary>
		protected Android.Views.View ContentView
		{
			get
			{
				// The frame that SetContentView fills, so it exists whichever layout a subclass
				// sets.
				return FindViewById(Android.Resource.Id.Content);
			}
		}

		/// <summary>
		/// Gets whether the content view has been laid out (its sizes are known).
		/// </summary>
		protected bool LayoutAvailable { get; private set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Registered on the frame after base.OnCreate, so it still fires after a subclass
			// calls SetContentView.
			ContentView.ViewTreeObserver.GlobalLayout += ContentViewTree_GlobalLayout;
		}

		protected override void OnDestroy()
		{
			// Removed before teardown so the view tree no longer calls into a destroyed activity.
			ContentView.ViewTreeObserver.GlobalLayout -= ContentViewTree_GlobalLayout;
			base.OnDestroy();
		}

		/// <summary>
		/// Called each time the content view has been laid out.
		/// </summary>
		protected virtual void ContentViewTree_GlobalLayout(object sender, EventArgs e)
		{
			// Never reset, so once true it stays true for this instance.
			LayoutAvailable = true;
		}

		/// <summary>
		/// Leaves the screen, on the back key or the Up button.
		/// </summary>
		protected virtual void NavigateBack()
		{
			Finish();
		}

		public override void OnBackPressed()
		{
			// Base is not called, so only NavigateBack decides whether the screen closes.
			NavigateBack();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
			{
				NavigateBack();
				// Consumed here so the Up button never takes the default route to the parent
				// activity.
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Gets a parcelable from the saved state, else from the extras of the intent that started the activity.
		/// </summary>
		protected T GetBundleParcelable<T>(string key, Bundle savedState) where T : Java.Lang.Object
		{
			// Saved state wins once it holds the key, so choices made on screen survive
			// recreation. Otherwise the starting intent's extras are used.
			Bundle bundle = savedState != null && savedState.ContainsKey(key) ? savedState : Intent?.Extras;
			// Null when neither bundle has the key or the value is not a T.
			return bundle?.GetParcelable(key) as T;
		}
	}
}
