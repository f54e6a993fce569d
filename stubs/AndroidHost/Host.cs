// The host's commands: what the user does on the device (taps, typing, menus, dialog buttons, notifications, keys),
// done through the Android stand-in the way the platform delivers them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace AndroidHost
{
	internal sealed class Host
	{
		private const string Help =
			"commands (ID is a view's id name as the screen shows it after #, or its tag, or the type name of a view without an id;\n" +
			"N picks the Nth such view, or row N of a list):\n" +
			"  tap ID [N]                 tap a view (a list row: its ItemClick)\n" +
			"  doubletap ID [N]           tap a view twice in quick succession (a double tap)\n" +
			"  longtap ID [N]             long-tap a list row (ItemLongClick)\n" +
			"  drop ID [N]                lift the finger of a drag (a long tap started it) over a view, or over row N of a list\n" +
			"  pull ID                    pull a refresh layout down (pull to refresh)\n" +
			"  type ID TEXT               replace a text field's text (focuses it)\n" +
			"  keys ID TEXT               type TEXT on the keyboard at the field's cursor, one key at a time (focuses it)\n" +
			"  ime ID [done|next|go|search|send]   the keyboard's action key in a field (done by default)\n" +
			"  menu ITEM                  choose a menu item by id name or title: action mode, toolbar, options menu; 'menu up' for Up\n" +
			"  button positive|negative|neutral|TEXT   press a button of the dialog on top\n" +
			"  seek ID VALUE [N]          drag a seek bar to VALUE\n" +
			"  stroke ID X,Y [X,Y ...]    a finger stroke on a view: down at the first point, moves, up at the last (view pixels)\n" +
			"  notification ID [ACTION]   tap notification ID, or its action (by index or title)\n" +
			"  key play|pause|playpause|stop|next|previous   a media key\n" +
			"  pick [FILE]                the other app the app asked for a result (camera, picker) hands back FILE; no FILE: backs out\n" +
			"  focus loss|transient|duck|gain   another app takes audio focus (for good, for a while, letting us duck) or gives it back\n" +
			"  back                       the back key\n" +
			"  wait MS                    let the UI loop and background jobs run for MS milliseconds\n" +
			"  print                      print the screen\n" +
			"  help                       this list";

		private readonly TextWriter m_out;
		private readonly Screen m_screen;

		public Host(TextWriter output)
		{
			m_out = output;
			m_screen = new Screen(output);
		}

		/// <summary>An app activity by class name (full or short, any case) or by the name its [Activity] gives it.</summary>
		public static Type FindActivity(string name)
		{
			Type[] activities = Device.AppTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly != typeof(Activity).Assembly).ToArray();
			return activities.FirstOrDefault(t => t.FullName == name || t.Name == name || t.GetCustomAttribute<ActivityAttribute>()?.Name == name)
				?? activities.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Starts the app: its Application (if it has its own), then the activity, as the launcher does; prints the first screen.</summary>
		public void Start(Type applicationType, Type activityType)
		{
			m_out.WriteLine("start " + (applicationType != null ? applicationType.Name + ", " : "") + activityType.Name);
			Guard(() =>
			{
				if (applicationType != null)
					Device.StartApplication(applicationType);
			});
			Guard(() => Launch(activityType));
			Settle();
			m_screen.Print();
		}

		private static void Launch(Type activityType)
		{
			Intent intent = new Intent(Intent.ActionMain);
			intent.AddCategory(Intent.CategoryLauncher);
			intent.SetComponent(new ComponentName(Device.Application, activityType));
			Device.Launch(activityType, intent);
		}

		/// <summary>Runs one command line; prints the screen after it, or a plain error line.</summary>
		public void Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				return;
			m_out.WriteLine();
			m_out.WriteLine("> " + line);
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string rest = line.Substring(words[0].Length).Trim();
			string error;
			try
			{
				error = Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), rest);
			}
			catch (Exception e)
			{
				error = AppError(e);
			}
			if (error != null)
			{
				m_out.WriteLine("error: " + error);
				return;
			}
			Settle();
			m_screen.Print();
		}

		/// <summary>Does a command; returns an error text, or null.</summary>
		private string Run(string command, string[] args, string rest)
		{
			switch (command)
			{
				case "tap": return WithView(args, 0, v => Tap(v, Environment.TickCount64));
				case "doubletap": case "double-tap": return WithView(args, 0, v => Tap(v, Environment.TickCount64) ?? Tap(v, Environment.TickCount64 + 150));
				case "longtap": case "long-tap": case "longpress": return WithView(args, 0, v => LongTap(v));
				case "drop": return WithView(args, 0, v => Drop(v));
				case "pull": return WithView(args, -1, v => Pull(v));
				case "type": return args.Length < 1 ? "usage: type ID TEXT" : Type(args[0], rest.Substring(args[0].Length).Trim());
				case "keys": return args.Length < 1 ? "usage: keys ID TEXT" : Keys(args[0], rest.Substring(args[0].Length).Trim());
				case "ime": return WithView(args, -1, v => Ime(v, args.Length > 1 ? args[1] : "done"));
				case "menu": return args.Length == 0 ? "usage: menu ITEM" : Menu(rest);
				case "button": return args.Length == 0 ? "usage: button positive|negative|neutral|TEXT" : DialogButton(rest);
				case "seek": return args.Length < 2 || !int.TryParse(args[1], out int value) ? "usage: seek ID VALUE [N]" : WithView(new[] { args[0] }.Concat(args.Skip(2)).ToArray(), 0, v => Seek(v, value));
				case "stroke": return args.Length < 2 ? "usage: stroke ID X,Y [X,Y ...]" : WithView(args, -1, v => Stroke(v, args.Skip(1).ToArray()));
				case "notification": case "notify": return args.Length == 0 ? "usage: notification ID [ACTION]" : Notification(args[0], string.Join(" ", args.Skip(1)));
				case "key": return args.Length == 0 ? "usage: key play|pause|playpause|stop|next|previous" : MediaKey(args[0]);
				case "pick": return Device.AnswerRequest(rest.Length == 0 ? null : rest);
				case "focus": return args.Length == 0 ? "usage: focus loss|transient|duck|gain" : Focus(args[0]);
				case "back": return Back();
				case "wait": return args.Length == 0 || !int.TryParse(args[0], out int ms) || ms < 0 ? "usage: wait MS" : Wait(ms);
				case "print": case "screen": return null;
				case "help": case "?": m_out.WriteLine(Help); return null;
				default: return "unknown command " + command + " (help lists the commands)";
			}
		}

		/// <summary>Runs the work that is due on the UI loop, until none is left (an exception in one item is printed, the rest still run).</summary>
		private void Settle()
		{
			for (int round = 0; round < 1000; round++)
			{
				try
				{
					if (Device.RunUiLoop() == 0)
						return;
				}
				catch (Exception e)
				{
					m_out.WriteLine("error: " + AppError(e));
				}
			}
		}

		private string Wait(int ms)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
			while (true)
			{
				Settle();
				double left = (end - DateTime.UtcNow).TotalMilliseconds;
				if (left <= 0)
					return null;
				Thread.Sleep((int)Math.Min(10, Math.Ceiling(left)));
			}
		}

		private void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				m_out.WriteLine("error: " + AppError(e));
			}
		}

		/// <summary>An exception the app threw: one line here, the stack on standard error.</summary>
		private static string AppError(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Console.Error.WriteLine(e);
			string where = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
			return "the app threw " + e.GetType().Name + ": " + e.Message + (where != null ? " (" + where + ")" : "");
		}

		// ---- finding views ----

		/// <summary>Where taps land: the content of the dialog on top if it has one, else the current activity's window.</summary>
		private static View Root(out string error)
		{
			error = null;
			Dialog dialog = Device.Dialogs.LastOrDefault();
			if (dialog != null)
			{
				if (dialog.ContentView == null)
					error = "a dialog is on screen (press one of its buttons, or back)";
				return dialog.ContentView;
			}
			Activity activity = Device.CurrentActivity;
			if (activity == null)
				error = "no activity is on screen";
			return activity?.Window.DecorView;
		}

		private static IEnumerable<View> VisibleViews(View root)
		{
			if (root == null || root.Visibility != ViewStates.Visible)
				yield break;
			yield return root;
			if (root is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					foreach (View v in VisibleViews(group.GetChildAt(i)))
						yield return v;
				}
			}
		}

		/// <summary>
		/// Finds the view args[0] names (with args[1] = N: row N of a list, else the Nth view with that id) and does the action.
		/// indexArg -1: args[1] is no index.
		/// </summary>
		private string WithView(string[] args, int indexArg, Func<View, string> action)
		{
			if (args.Length == 0)
				return "which view? (give its id name)";
			View view = FindView(args[0], indexArg >= 0 && args.Length > 1 ? args[1] : null, out string error);
			return view == null ? error : action(view);
		}

		private static View FindView(string name, string indexText, out string error)
		{
			View root = Root(out error);
			if (root == null)
				return null;
			int index = 0;
			if (indexText != null && (!int.TryParse(indexText, out index) || index < 0))
			{
				error = "not a number: " + indexText;
				return null;
			}
			List<View> found = VisibleViews(root).Where(v => Screen.IdName(v) == name || Screen.TagName(v) == name).ToList();
			if (found.Count == 0)
				found = VisibleViews(root).Where(v => Screen.IdName(v) == null && v.GetType().Name == name).ToList();
			if (found.Count == 0)
			{
				bool exists = root.FindViewById(Android.Content.Res.ResourceTable.GetIdentifier(name, "id")) != null;
				error = exists ? name + " is not visible" : "no view " + name + " on screen";
				return null;
			}
			if (indexText != null && found.Count == 1 && found[0] is ViewGroup rows && (rows is AdapterView || rows is RecyclerView))
			{
				View row = rows.GetChildAt(index);
				if (row == null)
					error = name + " has no row " + index + " (it has " + rows.ChildCount + ")";
				return row;
			}
			if (index >= found.Count)
			{
				error = "there are " + found.Count + " views " + name + " on screen (N counts from 0)";
				return null;
			}
			return found[index];
		}

		// ---- commands ----

		/// <summary>
		/// A tap, as a touch down and up at the view's centre: the view's own touch handling (touch listener, Touch, OnTouchEvent,
		/// whose Up clicks a clickable view); if the view doesn't take the touch it goes to the row of the list that holds it
		/// (ItemClick), else to the view's parent.
		/// </summary>
		private string Tap(View target, long time)
		{
			// A tap on a disabled view fails here with an error and nothing is dispatched, whereas
			// on Android the touch still arrives and a clickable disabled view swallows it
			// silently without clicking.
			if (!target.Enabled)
				return Screen.Describe(target) + " is disabled";
			float x = target.Width / 2f, y = target.Height / 2f;
			// The touch goes to the target first and then to each parent in turn, with the point
			// moved into that parent's coordinates. On Android the touch travels down from the
			// window instead, so a parent's OnInterceptTouchEvent can take it before the child
			// sees it; no interception step happens here.
			for (View v = target; v != null; v = v.Parent as View)
			{
				if (Touch(v, x, y, time))
					return null;
				if (v.Parent is AbsListView list)
				{
					int position = list.IndexOfChild(v);
					if (!list.IsPositionEnabled(position))
						return "row " + position + " of " + Screen.Describe(list) + " is disabled";
					list.PerformItemClick(v, position, list.GetItemIdAtPosition(position));
					return null;
				}
				// the same point, in the parent's coordinates
				if (v.Parent is View parent)
				{
					x += v.GetX() - parent.ScrollX;
					y += v.GetY() - parent.ScrollY;
				}
			}
			// a touch no view takes goes to the activity, as on a device
			Activity activity = Device.CurrentActivity;
			// On Android, Activity.dispatchTouchEvent calls the activity's OnTouchEvent whenever
			// no view takes the touch. Here it is called only when the app overrides OnTouchEvent,
			// so the base Activity's handling is never reached.
			if (activity != null && activity.GetType().GetMethod("OnTouchEvent", new[] { typeof(MotionEvent) }).DeclaringType != typeof(Activity))
			{
				activity.OnTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, x, y, 0));
				activity.OnTouchEvent(MotionEvent.Obtain(time, time + 80, MotionEventActions.Up, x, y, 0));
				return null;
			}
			return "nothing takes a tap on " + Screen.Describe(target);
		}

		private static bool Touch(View v, float x, float y, long now)
		{
			Func<MotionEvent, bool> dispatch = e => v is ViewGroup ? v.DispatchTouchEventToSelf(e) : v.DispatchTouchEvent(e);
			if (!dispatch(MotionEvent.Obtain(now, now, MotionEventActions.Down, x, y, 0)))
				return false;
			dispatch(MotionEvent.Obtain(now, now + 80, MotionEventActions.Up, x, y, 0));
			return true;
		}

		/// <summary>A finger stroke on a view, as the touch screen delivers it: down at the first point, a move to each next, up at the last.</summary>
		private static string Stroke(View target, string[] points)
		{
			List<(float X, float Y)> path = new List<(float X, float Y)>();
			foreach (string point in points)
			{
				string[] xy = point.Split(',');
				if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
					|| !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
					return "not a point X,Y: " + point;
				path.Add((x, y));
			}
			long start = Environment.TickCount64;
			// Every event of the stroke goes straight to the target, in its own pixel coordinates
			// and 20 ms apart. Its parents are skipped, so a parent that would intercept the moves
			// on Android (a scrolling container, for one) never sees the stroke.
			for (int i = 0; i < path.Count; i++)
			{
				MotionEventActions action = i == 0 ? MotionEventActions.Down : MotionEventActions.Move;
				target.DispatchTouchEvent(MotionEvent.Obtain(start, start + i * 20, action, path[i].X, path[i].Y, 0));
			}
			(float X, float Y) last = path[path.Count - 1];
			target.DispatchTouchEvent(MotionEvent.Obtain(start, start + path.Count * 20, MotionEventActions.Up, last.X, last.Y, 0));
			return null;
		}

		private static string LongTap(View target)
		{
			for (View v = target; v != null; v = v.Parent as View)
			{
				// Only a row of an AbsListView takes a long tap here. A view's own long-click
				// listener is never called, whereas on Android holding a finger on a
				// long-clickable view fires its OnLongClickListener.
				if (v.Parent is AbsListView list)
				{
					int position = list.IndexOfChild(v);
					if (!list.IsPositionEnabled(position))
						return "row " + position + " of " + Screen.Describe(list) + " is disabled";
					list.PerformItemLongClick(v, position, list.GetItemIdAtPosition(position));
					return null;
				}
			}
			return "nothing takes a long tap on " + Screen.Describe(target);
		}

		/// <summary>Drops the drag in progress at the middle of a view; a list row's drop goes to its list, at the row's place.</summary>
		private static string Drop(View target)
		{
			bool dropped = target.Parent is AbsListView list
				? list.DropDrag(target.Left - list.ScrollX + target.Width / 2f, target.Top - list.ScrollY + target.Height / 2f)
				: target.DropDrag(target.Width / 2f, target.Height / 2f);
			return dropped ? null : "nothing is being dragged";
		}

		private static string Pull(View view)
		{
			if (!(view is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout layout))
				return Screen.Describe(view) + " can't be pulled to refresh";
			layout.PullToRefresh();
			return null;
		}

		private static string Type(string id, string text)
		{
			View view = FindView(id, null, out string error);
			if (view == null)
				return error;
			if (!(view is EditText field))
				return Screen.Describe(view) + " is not a text field";
			if (!field.Enabled)
				return Screen.Describe(view) + " is disabled";
			field.RequestFocus();
			field.Text = text;
			return null;
		}

		private string Keys(string id, string text)
		{
			View view = FindView(id, null, out string error);
			if (view == null)
				return error;
			if (!(view is EditText field))
				return Screen.Describe(view) + " is not a text field";
			if (!field.Enabled)
				return Screen.Describe(view) + " is disabled";
			field.RequestFocus();
			foreach (char c in text)
			{
				field.CommitText(c.ToString());
				Settle();
			}
			return null;
		}

		private static string Ime(View view, string actionName)
		{
			if (!(view is TextView field))
				return Screen.Describe(view) + " is not a text field";
			if (!Enum.TryParse(actionName, true, out ImeAction action) || int.TryParse(actionName, out _))
				return "no keyboard action " + actionName + " (done, next, go, search, send)";
			field.RequestFocus();
			field.OnEditorAction(action);
			return null;
		}

		private static string Seek(View view, int value)
		{
			if (!(view is SeekBar bar))
				return Screen.Describe(view) + " is not a seek bar";
			if (!bar.Enabled)
				return Screen.Describe(view) + " is disabled";
			bar.DragTo(value);
			return null;
		}

		private static bool Matches(IMenuItem item, string name)
		{
			return item.IsVisible && (Screen.ResourceName(item.ItemId) == name || string.Equals(item.Title, name, StringComparison.OrdinalIgnoreCase));
		}

		private static IMenuItem FindItem(IMenu menu, string name)
		{
			for (int i = 0; menu != null && i < menu.Size(); i++)
			{
				IMenuItem item = menu.GetItem(i);
				if (Matches(item, name))
					return item;
				IMenuItem sub = item.IsVisible ? FindItem(item.SubMenu, name) : null;
				if (sub != null)
					return sub;
			}
			return null;
		}

		/// <summary>Chooses a menu item: the action mode's, a toolbar's (action menu view), then the options menu's; 'up'/'home' is the Up button.</summary>
		private static string Menu(string name)
		{
			if (Device.Dialogs.Count > 0)
				return "a dialog is on screen";
			Activity activity = Device.CurrentActivity;
			if (activity == null)
				return "no activity is on screen";
			if (name == "up" || name == "home")
			{
				IMenuItem home = new Menu(activity).Add(0, Android.Resource.Id.Home, 0, "Up");
				if (!activity.PerformOptionsItemSelected(home) && !(activity is AppCompatActivity compat && compat.OnSupportNavigateUp()))
					return "nothing takes Up";
				return null;
			}
			List<IMenuItem> direct = new List<IMenuItem>();
			if (activity is AppCompatActivity appCompat && appCompat.CurrentActionMode != null)
				direct.Add(FindItem(appCompat.CurrentActionMode.Menu, name));
			foreach (ActionMenuView bar in VisibleViews(activity.Window.DecorView).OfType<ActionMenuView>())
				direct.Add(FindItem(bar.Menu, name));
			IMenuItem item = direct.FirstOrDefault(i => i != null);
			if (item != null)
			{
				if (!item.IsEnabled)
					return "menu item " + name + " is disabled";
				// Choosing an item that has a submenu does nothing here, where Android would open
				// the submenu. FindItem searches submenus recursively, so the submenu's items can
				// still be chosen directly by name.
				if (item.HasSubMenu)
					return null;
				((MenuItem)item).PerformClick();
				return null;
			}
			item = FindItem(activity.OptionsMenu, name);
			if (item == null)
				return "no menu item " + name + " on screen";
			if (!item.IsEnabled)
				return "menu item " + name + " is disabled";
			if (!item.HasSubMenu)
				activity.PerformOptionsItemSelected(item);
			return null;
		}

		private static string DialogButton(string name)
		{
			if (!(Device.Dialogs.LastOrDefault() is AlertDialog dialog))
				return Device.Dialogs.Count == 0 ? "no dialog is on screen" : "the dialog on top has no buttons";
			int which;
			switch (name.ToLowerInvariant())
			{
				case "positive": which = AlertDialog.ButtonPositive; break;
				case "negative": which = AlertDialog.ButtonNegative; break;
				case "neutral": which = AlertDialog.ButtonNeutral; break;
				default:
					KeyValuePair<int, string> b = dialog.Buttons.FirstOrDefault(p => string.Equals(p.Value, name, StringComparison.OrdinalIgnoreCase));
					if (b.Value == null)
						return "the dialog has no button " + name;
					which = b.Key;
					break;
			}
			if (!dialog.Buttons.ContainsKey(which))
				return "the dialog has no " + name + " button";
			dialog.PressButton(which);
			return null;
		}

		private static string Notification(string idText, string actionName)
		{
			Notification n;
			lock (Device.Notifications)
			{
				if (!int.TryParse(idText, out int id) || !Device.Notifications.TryGetValue(id, out n))
					return "no notification " + idText;
				if (actionName.Length == 0 && n.AutoCancel)
					Device.Notifications.Remove(id);
			}
			if (actionName.Length == 0)
			{
				if (n.ContentIntent == null)
					return "notification " + idText + " does nothing when tapped";
				n.ContentIntent.Send();
				return null;
			}
			Notification.Action action = int.TryParse(actionName, out int index) && index >= 0 && index < n.Actions.Count ? n.Actions[index]
				: n.Actions.FirstOrDefault(a => string.Equals(a.Title, actionName, StringComparison.OrdinalIgnoreCase));
			if (action == null)
				return "notification " + idText + " has no action " + actionName;
			action.ActionIntent?.Send();
			return null;
		}

		private static string MediaKey(string name)
		{
			Keycode key;
			switch (name.ToLowerInvariant())
			{
				case "play": key = Keycode.MediaPlay; break;
				case "pause": key = Keycode.MediaPause; break;
				case "playpause": case "play-pause": key = Keycode.MediaPlayPause; break;
				case "stop": key = Keycode.MediaStop; break;
				case "next": key = Keycode.MediaNext; break;
				case "previous": case "prev": key = Keycode.MediaPrevious; break;
				case "headsethook": key = Keycode.Headsethook; break;
				default: return "no media key " + name + " (play, pause, playpause, stop, next, previous)";
			}
			return Device.MediaKey(key) ? null : "no media session is active: the key goes nowhere";
		}

		/// <summary>Another app takes audio focus, or gives it back: the app's focus holder is told.</summary>
		private static string Focus(string name)
		{
			Android.Media.AudioFocus change;
			switch (name.ToLowerInvariant())
			{
				case "loss": change = Android.Media.AudioFocus.Loss; break;
				case "transient": change = Android.Media.AudioFocus.LossTransient; break;
				case "duck": change = Android.Media.AudioFocus.LossTransientCanDuck; break;
				case "gain": change = Android.Media.AudioFocus.Gain; break;
				default: return "no focus change " + name + " (loss, transient, duck, gain)";
			}
			var audio = (Android.Media.AudioManager)Application.Context.GetSystemService(Context.AudioService);
			if (audio.FocusHolder == null)
				return "nothing in the app holds audio focus";
			audio.TakeFocus(change);
			return null;
		}

		/// <summary>The back key: cancels the dialog on top, else goes to the activity as a key event (which finishes an action mode, else calls OnBackPressed).</summary>
		private static string Back()
		{
			if (Device.Dialogs.Count > 0)
			{
				Dialog top = Device.Dialogs[Device.Dialogs.Count - 1];
				if (!top.Cancelable)
					return "the dialog on top can't be cancelled";
				Device.Back();
				return null;
			}
			Activity activity = Device.CurrentActivity;
			if (activity == null)
				return "no activity is on screen";
			// OnKeyDown and OnKeyUp are called on the activity itself. Android's
			// Activity.dispatchKeyEvent first offers the key to the window's view hierarchy, so a
			// focused view or key listener that would consume Back never sees it here. OnKeyUp is
			// skipped once the key down has started finishing the activity.
			activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			if (!activity.IsFinishing)
				activity.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
			return null;
		}
	}
}
