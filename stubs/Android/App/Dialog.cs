// Stand-in for Android's android.app.Dialog, AlertDialog(.Builder) and ProgressDialog (Xamarin.Android binding): shown dialogs are listed on the Device, where the host presses their buttons.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object
	{
		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public string Title { get; protected set; }

		public bool IsShowing { get; private set; }

		public bool Cancelable { get; private set; } = true;

		/// <summary>A custom content view, if one was set.</summary>
		public View ContentView { get; private set; }

		public event EventHandler CancelEvent;

		public event EventHandler DismissEvent;

		public event EventHandler ShowEvent;

		public void SetTitle(string title)
		{
			Title = title;
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		public void SetContentView(View view)
		{
			ContentView = view;
		}

		public virtual void Show()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			Device.Dialogs.Add(this);
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			Device.Dialogs.Remove(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel()
		{
			// Cancel does nothing here when the dialog is not cancelable. On Android, Cancel
			// ignores SetCancelable; only the back key and touches outside the dialog respect it.
			if (!Cancelable)
				return;
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		public void Hide()
		{
			// Hide dismisses the dialog here: it leaves Device.Dialogs and DismissEvent fires. On
			// Android, Hide only hides a dialog, which is still not dismissed and can be shown
			// again.
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;
		public const int ButtonNeutral = -3;

		private readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> m_buttons = new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

		protected AlertDialog(Context context) : base(context)
		{
		}

		public string Message { get; private set; }

		public int IconId { get; private set; }

		/// <summary>The buttons' texts by which (ButtonPositive, ButtonNegative, ButtonNeutral).</summary>
		public IDictionary<int, string> Buttons
		{
			get
			{
				Dictionary<int, string> texts = new Dictionary<int, string>();
				foreach (var b in m_buttons)
					texts[b.Key] = b.Value.Key;
				return texts;
			}
		}

		public void SetMessage(string message)
		{
			Message = message;
		}

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			m_buttons[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
		}

		/// <summary>Presses a button, as a tap does: its handler runs, then the dialog is dismissed.</summary>
		public void PressButton(int which)
		{
			if (!m_buttons.TryGetValue(which, out var button))
				throw new ArgumentException("The dialog has no button " + which);
			button.Value?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Context m_context;
			private readonly List<Action<AlertDialog>> m_steps = new List<Action<AlertDialog>>();

			public Builder(Context context)
			{
				m_context = context;
			}

			/// <summary>
			/// The theme is ignored here, unlike Android, which builds the dialog with that theme.
			/// </summary>
			public Builder(Context context, int themeResId) : this(context)
			{
			}

			public Context Context => m_context;

			private Builder Step(Action<AlertDialog> step)
			{
				m_steps.Add(step);
				return this;
			}

			private string Text(int resId) => m_context.Resources.GetString(resId);

			public Builder SetTitle(string title) => Step(d => d.SetTitle(title));

			public Builder SetTitle(int titleId) => SetTitle(Text(titleId));

			public Builder SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());

			public Builder SetMessage(string message) => Step(d => d.SetMessage(message));

			public Builder SetMessage(int messageId) => SetMessage(Text(messageId));

			public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());

			public Builder SetIcon(int iconId) => Step(d => d.IconId = iconId);

			public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));

			public Builder SetView(View view) => Step(d => d.SetContentView(view));

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(ButtonPositive, text, handler));

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Text(textId), handler);

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(ButtonNegative, text, handler));

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Text(textId), handler);

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(ButtonNeutral, text, handler));

			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(Text(textId), handler);

			public AlertDialog Create()
			{
				AlertDialog dialog = new AlertDialog(m_context);
				foreach (Action<AlertDialog> step in m_steps)
					step(dialog);
				return dialog;
			}

			public AlertDialog Show()
			{
				AlertDialog dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context)
		{
		}

		public int Max { get; set; } = 100;

		public int Progress { get; set; }

		public bool Indeterminate { get; set; }

		public static ProgressDialog Show(Context context, string title, string message)
		{
			ProgressDialog dialog = new ProgressDialog(context);
			dialog.SetTitle(title);
			dialog.SetMessage(message);
			dialog.Show();
			return dialog;
		}

		public static ProgressDialog Show(Context context, Java.Lang.ICharSequence title, Java.Lang.ICharSequence message)
		{
			return Show(context, title?.ToString(), message?.ToString());
		}
	}
}
