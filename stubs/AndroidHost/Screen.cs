// The host's screen: prints what the device shows (the activity and its visible views with their texts, menus,
// dialogs, toasts, notifications) and what the app asked of other apps (intents that left it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace AndroidHost
{
	internal sealed class Screen
	{
		private readonly TextWriter m_out;
		private readonly HashSet<Toast> m_toastsShown = new HashSet<Toast>();
		private int m_intentsShown;
		private int m_eventsShown;

		public Screen(TextWriter output)
		{
			m_out = output;
		}

		/// <summary>The name of a resource id ("Login_Button", "android:Content"), or null.</summary>
		public static string ResourceName(int id)
		{
			return id != -1 && id != 0 && ResourceTable.TryGetName(id, out _, out string name) ? name : null;
		}

		/// <summary>The name of a view's id, or null.</summary>
		public static string IdName(View v)
		{
			return ResourceName(v.Id);
		}

		/// <summary>A view's tag, when the layout gives it a text one (android:tag).</summary>
		public static string TagName(View v)
		{
			return (v.Tag as Java.Lang.String)?.ToString();
		}

		/// <summary>A view in a few words: its type and id, or its text tag.</summary>
		public static string Describe(View v)
		{
			string id = IdName(v);
			string tag = TagName(v);
			return v.GetType().Name + (id != null ? " #" + id : "") + (tag != null ? " tag " + tag : "");
		}

		private static string Quote(string text)
		{
			if (text == null)
				return "\"\"";
			text = text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n");
			return "\"" + (text.Length > 200 ? text.Substring(0, 200) + "..." : text) + "\"";
		}

		public void Print()
		{
			Activity activity = Device.CurrentActivity;
			if (activity == null)
				m_out.WriteLine("activity: none (the app has no activity on screen)");
			else
				PrintActivity(activity);
			foreach (Dialog dialog in Device.Dialogs.ToList())
				PrintDialog(dialog);
			List<Toast> toasts;
			lock (Device.Toasts)
				toasts = Device.Toasts.Where(t => !m_toastsShown.Contains(t)).ToList();
			// Each toast is printed once, on the first Print after it appears, and never again; on
			// Android a toast stays on screen for its short or long duration.
			foreach (Toast toast in toasts)
			{
				m_toastsShown.Add(toast);
				m_out.WriteLine("toast: " + Quote(toast.Text));
			}
			List<KeyValuePair<int, Notification>> notifications;
			lock (Device.Notifications)
				notifications = Device.Notifications.OrderBy(p => p.Key).ToList();
			foreach (KeyValuePair<int, Notification> n in notifications)
				PrintNotification(n.Key, n.Value);
			List<Intent> intents = Device.StartedIntents.Skip(m_intentsShown).ToList();
			m_intentsShown += intents.Count;
			foreach (Intent intent in intents.Where(i => i.Component == null))
				m_out.WriteLine("intent out: " + DescribeIntent(intent));
			List<string> events;
			lock (Device.Events)
				events = Device.Events.Skip(m_eventsShown).ToList();
			m_eventsShown += events.Count;
			foreach (string e in events)
				m_out.WriteLine("event: " + e);
			if (Device.Services.Count > 0)
				m_out.WriteLine("services: " + string.Join(", ", Device.Services.Keys.Select(t => t.Name)));
			if (InputMethodManager.KeyboardShown)
				m_out.WriteLine("keyboard: shown");
		}

		private void PrintActivity(Activity activity)
		{
			StringBuilder line = new StringBuilder("activity: " + activity.GetType().Name);
			if (!string.IsNullOrEmpty(activity.Title))
				line.Append(" " + Quote(activity.Title));
			line.Append(" [" + activity.LifecycleState + "]");
			if (Device.Activities.Count > 1)
				line.Append("  back stack: " + string.Join(" < ", Device.Activities.Select(a => a.GetType().Name)));
			m_out.WriteLine(line.ToString());
			if (activity is AppCompatActivity compat)
			{
				AndroidX.AppCompat.View.ActionMode mode = compat.CurrentActionMode;
				if (mode != null)
					m_out.WriteLine("  action mode: " + Quote(mode.Title) + (mode.Subtitle != null ? " " + Quote(mode.Subtitle) : "") + " menu: " + DescribeMenu(mode.Menu));
			}
			if (activity.FindViewById(Android.Resource.Id.Content) is ViewGroup content)
			{
				for (int i = 0; i < content.ChildCount; i++)
					PrintView(content.GetChildAt(i), 1, null);
			}
			if (activity.OptionsMenu != null && activity.OptionsMenu.HasVisibleItems)
				m_out.WriteLine("  options menu: " + DescribeMenu(activity.OptionsMenu));
		}

		private void PrintDialog(Dialog dialog)
		{
			StringBuilder line = new StringBuilder("dialog: " + dialog.GetType().Name);
			if (dialog.Title != null)
				line.Append(" " + Quote(dialog.Title));
			if (dialog is AlertDialog alert)
			{
				if (alert.Message != null)
					line.Append(" message " + Quote(alert.Message));
				if (dialog is ProgressDialog progress)
					line.Append(progress.Indeterminate ? " (in progress)" : " progress " + progress.Progress + "/" + progress.Max);
				IDictionary<int, string> buttons = alert.Buttons;
				if (buttons.Count > 0)
					line.Append(" buttons: " + string.Join(", ", buttons.OrderByDescending(b => b.Key).Select(b => ButtonName(b.Key) + " " + Quote(b.Value))));
			}
			if (!dialog.Cancelable)
				line.Append(" (not cancelable)");
			m_out.WriteLine(line.ToString());
			if (dialog.ContentView != null)
				PrintView(dialog.ContentView, 1, null);
		}

		private static string ButtonName(int which)
		{
			switch (which)
			{
				case AlertDialog.ButtonPositive: return "positive";
				case AlertDialog.ButtonNegative: return "negative";
				default: return "neutral";
			}
		}

		private void PrintNotification(int id, Notification n)
		{
			StringBuilder line = new StringBuilder("notification " + id + ": " + Quote(n.Title) + " " + Quote(n.Text));
			if (n.Ongoing)
				line.Append(" (ongoing)");
			if (n.Actions.Count > 0)
				line.Append(" actions: " + string.Join(", ", n.Actions.Select((a, i) => "[" + i + "] " + Quote(a.Title))));
			m_out.WriteLine(line.ToString());
		}

		private static string DescribeMenu(IMenu menu)
		{
			List<string> items = new List<string>();
			for (int i = 0; i < menu.Size(); i++)
			{
				IMenuItem item = menu.GetItem(i);
				if (!item.IsVisible)
					continue;
				string name = ResourceName(item.ItemId);
				string text = (name != null ? "#" + name + " " : "") + Quote(item.Title);
				if (item.IsCheckable)
					text += item.IsChecked ? " [x]" : " [ ]";
				if (!item.IsEnabled)
					text += " (disabled)";
				if (item.HasSubMenu)
					text += " { " + DescribeMenu(item.SubMenu) + " }";
				items.Add(text);
			}
			return items.Count == 0 ? "(empty)" : string.Join(", ", items);
		}

		/// <summary>One line per visible view, indented by depth; rows of lists carry their position.</summary>
		private void PrintView(View v, int depth, string prefix)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				return;
			StringBuilder line = new StringBuilder(new string(' ', depth * 2));
			if (prefix != null)
				line.Append(prefix + " ");
			line.Append(Describe(v));
			if (v is TextView tv)
			{
				line.Append(" " + Quote(tv.Text));
				if (tv.Text.Length == 0 && !string.IsNullOrEmpty(tv.Hint))
					line.Append(" hint " + Quote(tv.Hint));
			}
			if (v is CompoundButton cb)
				line.Append(cb.Checked ? " [x]" : " [ ]");
			if (v is ProgressBar pb)
				line.Append(pb.Indeterminate ? " (busy)" : " " + pb.Progress + "/" + pb.Max);
			if (v is ImageView iv && ResourceName(iv.ImageResource) != null)
				line.Append(" image " + ResourceName(iv.ImageResource));
			if (v is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout refresh && refresh.Refreshing)
				line.Append(" (refreshing)");
			if (v is AndroidX.AppCompat.Widget.Toolbar toolbar && toolbar.Title != null)
				line.Append(" title " + Quote(toolbar.Title));
			if (!string.IsNullOrEmpty(v.ContentDescription))
				line.Append(" description " + Quote(v.ContentDescription));
			if (!v.Enabled || (v.Parent is AbsListView list && !list.IsPositionEnabled(list.IndexOfChild(v))))
				line.Append(" (disabled)");
			if (v.Selected)
				line.Append(" (selected)");
			if (v.Activated)
				line.Append(" (activated)");
			if (v.IsFocused)
				line.Append(" (focused)");
			m_out.WriteLine(line.ToString());
			if (v is ActionMenuView bar)
				m_out.WriteLine(new string(' ', depth * 2 + 2) + "menu: " + DescribeMenu(bar.Menu));
			if (v is ViewGroup group)
			{
				bool rows = v is AdapterView || v is RecyclerView;
				for (int i = 0; i < group.ChildCount; i++)
					PrintView(group.GetChildAt(i), depth + 1, rows ? "[" + i + "]" : null);
			}
		}

		private static string DescribeIntent(Intent intent)
		{
			StringBuilder text = new StringBuilder();
			if (intent.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent target)
			{
				text.Append("chooser " + Quote(intent.GetStringExtra(Intent.ExtraTitle)) + " for ");
				intent = target;
			}
			text.Append(intent.Action ?? "(no action)");
			if (intent.Type != null)
				text.Append(" type " + intent.Type);
			if (intent.Data != null)
				text.Append(" data " + intent.Data);
			if (intent.Extras != null)
			{
				foreach (string key in intent.Extras.KeySet())
				{
					if (key != Intent.ExtraIntent)
						text.Append(" " + key + "=" + DescribeValue(intent.Extras.Get(key)));
				}
			}
			return text.ToString();
		}

		private static string DescribeValue(object value)
		{
			if (value is string s)
				return Quote(s);
			if (value is IEnumerable list)
				return "[" + string.Join(", ", list.Cast<object>().Select(DescribeValue)) + "]";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
