/*
 * Builds a modal alert dialog whose title, message and up to three button labels are kept in the
 * fragment's arguments bundle, so OnCreateDialog can rebuild the dialog from them each time the
 * fragment creates it. NewInstance is the entry point. Subscribers to ButtonPressed receive a
 * small button number rather than the Android button identifier.
 */
using System;
using System.Text;
using AndroidX.Fragment.App;
using Android.OS;
using Android.App;
using Android.Content;

namespace AudioNote.Platform.Droid.Forms
{
	internal class AlertMessageFragment : AndroidX.Fragment.App.DialogFragment
	{
		/// <summary>
		/// A public delegate field rather than an event. Each click handler checks it for null when
		/// the click happens, so handlers added after the dialog is shown are still called.
		/// </summary>
		public EventHandler<DialogClickEventArgs> ButtonPressed;

		private const string Title_Bundle_Key = "Title";
		private const string Message_Bundle_Key = "Message";
		private const string NegBtnTxt_Bundle_Key = "NegBtnTxt";
		private const string PosBtnTxt_Bundle_Key = "PosBtnTxt";
		private const string NeuBtnTxt_Bundle_Key = "NeuBtnTxt";

		private const int NegativeBtnNum = 0;
		private const int PositiveBtnNum = 1;
		private const int NeutralBtnNum = 2;

		/// <summary>
		/// Title, message and negative label are required. Optional labels are written only when
		/// given, so their keys stay absent and read back as null in OnCreateDialog.
		/// </summary>
		public static AlertMessageFragment NewInstance(
			string title, string message, 
			string negativeBtnText, string positiveBtnText = null, string neutralBtnText = null)
		{
			if (title == null)
				throw new ArgumentNullException("title");
			if (message == null)
				throw new ArgumentNullException("message");
			if (negativeBtnText == null)
				throw new ArgumentNullException("negativeBtnText");

			var args = new Bundle();
			args.PutString(Title_Bundle_Key, title);
            args.PutString(Message_Bundle_Key, message);
            args.PutString(NegBtnTxt_Bundle_Key, negativeBtnText);
			if (positiveBtnText != null)
	            args.PutString(PosBtnTxt_Bundle_Key, positiveBtnText);

			if (neutralBtnText != null)
	            args.PutString(NeuBtnTxt_Bundle_Key, neutralBtnText);

			var fragment = new AlertMessageFragment { Arguments = args };
			return fragment;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var builder = new AlertDialog.Builder(Activity);
			builder.SetTitle(Arguments.GetString(Title_Bundle_Key));
			builder.SetMessage(Arguments.GetString(Message_Bundle_Key));

			builder.SetNegativeButton(Arguments.GetString(NegBtnTxt_Bundle_Key),
				(sender, e) =>
				{
					if (ButtonPressed != null)
						ButtonPressed(this, new DialogClickEventArgs(NegativeBtnNum));
				});

			var posBtnTxt = Arguments.GetString(PosBtnTxt_Bundle_Key);
			var neuBtnTxt = Arguments.GetString(NeuBtnTxt_Bundle_Key);

			if (posBtnTxt != null)
				builder.SetPositiveButton(posBtnTxt,
					(sender, e) =>
					{
						if (ButtonPressed != null)
							ButtonPressed(this, new DialogClickEventArgs(PositiveBtnNum));
					});

			if (neuBtnTxt != null)
			{
				// Keeps the numbers contiguous: with no positive button the neutral one reports 1.
				// For example, labels (Cancel, null, Skip) give Cancel 0 and Skip 1, while
				// (Cancel, OK, Skip) give Skip 2.
				var thisBtnNum = posBtnTxt != null ? NeutralBtnNum : PositiveBtnNum;
				builder.SetNeutralButton(neuBtnTxt,
					(sender, e) =>
					{
						if (ButtonPressed != null)
							ButtonPressed(this, new DialogClickEventArgs(thisBtnNum));
					});
			}

			return builder.Create();
		}
	}
}
