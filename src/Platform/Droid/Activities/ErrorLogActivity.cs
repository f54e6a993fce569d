using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Activities
{
	/// <summary>
	/// Shows the app's error log (the current log file), from the settings screen.
	/// </summary>
	[Activity(Label = "@string/settingsErrorLog", ParentActivity = typeof(SettingsActivity))]
	internal class ErrorLogActivity : AbstractActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.errorlog);

			var logTextView = FindViewById<TextView>(Resource.Id.errorLogTextView);
			// Only the log file at index 0 is shown. If it does not exist yet, the empty-log text
			// appears instead of a file error.
			string path = Log.SharedInstance.GetLogFilePath(0);
			logTextView.Text = File.Exists(path) ? File.ReadAllText(path) : GetString(Resource.String.errorLogEmpty);
		}
	}
}
