// Stand-in for the other apps on the device that answer the app's requests for a result (the camera, the system's file
// picker): the host plays them, handing back a file or backing out.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.App
{
	public static partial class Device
	{
		private sealed class OutsideRequest
		{
			public Activity Caller;
			public int RequestCode;
			public Intent Intent;
		}

		private static readonly List<OutsideRequest> s_outsideRequests = new List<OutsideRequest>();

		/// <summary>
		/// The other app answers the latest request for a result the app made of it: a camera (an intent with an output URI) writes
		/// the file there and answers OK; a picker answers OK with a content URI for the file; with no file the user backed out
		/// (Canceled). Returns an error text, or null.
		/// </summary>
		public static string AnswerRequest(string path)
		{
			OutsideRequest request = s_outsideRequests.LastOrDefault(r => s_activities.Contains(r.Caller));
			if (request == null)
				return "no other app was asked for a result";
			if (path != null && !File.Exists(path))
				return "no file " + path;
			s_outsideRequests.Remove(request);
			if (path == null)
			{
				DeliverResult(request.Caller, request.RequestCode, Result.Canceled, null);
				return null;
			}
			Intent asked = request.Intent.Action == Intent.ActionChooser ? (Intent)request.Intent.GetParcelableExtra(Intent.ExtraIntent) : request.Intent;
			if (asked.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
			{
				string target = ContentResolver.Instance.GetFilePath(output);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(path, target, true);
				DeliverResult(request.Caller, request.RequestCode, Result.Ok, null);
				return null;
			}
			DeliverResult(request.Caller, request.RequestCode, Result.Ok, new Intent().SetData(ContentResolver.Instance.Publish(Path.GetFullPath(path))));
			return null;
		}
	}
}
