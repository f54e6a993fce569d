using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;

namespace AudioNote.Platform.Droid.Activities
{
  // @string/done is a confusing title for the navigation bar, but its intent is clear.
  // The title refers to going from RecordActivity -> SavedRecordingActivity, thus the
  // recording is done.
  [Activity(Label = "@string/done", ParentActivity=typeof(MainActivity))]
  class SavedRecordingActivity : AbstractActivity
  {        
    Button m_findOutMoreButton;

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      SetContentView(Resource.Layout.savedrecording);

      m_findOutMoreButton = FindViewById<Button>(Resource.Id.savedRecordingFindOutMoreButton);
      m_findOutMoreButton.Click += onFindOutMoreClicked;
    }

    protected override void OnDestroy()
    {
      // This balances the subscription made in OnCreate.
      m_findOutMoreButton.Click -= onFindOutMoreClicked;
      base.OnDestroy();
    }

    protected override void NavigateBack()
    {
      // Back returns to MainActivity rather than to the screen that opened this one.
      NavigateUpClearBackStack();
    }

    void onFindOutMoreClicked(System.Object sender, EventArgs e)
    {       
      Intent i = new Intent(BaseContext, typeof(WebActivity));
      // WebActivity must read these extras under exactly these literal keys.
      i.PutExtra("activitytitle_string", Resources.GetString(SelletorStrings.RecordSeeOurWebsite));
      i.PutExtra("url_string", Resources.GetString(Resource.String.findingTutorialsAndReady2LearnLink));
      StartActivity(i);
    }

    void NavigateUpClearBackStack()
    {
      // Clear the backstack
      var i = new Intent(this, typeof(MainActivity));
      // ClearTop finishes any activities above an existing MainActivity, and Finish then removes
      // this one as well.
      i.AddFlags(ActivityFlags.ClearTop);
      StartActivity(i);
      Finish();
    }
  }
}
