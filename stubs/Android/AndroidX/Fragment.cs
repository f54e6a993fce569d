// Stand-in for AndroidX's androidx.fragment.app and androidx.lifecycle (Xamarin binding): fragments with their lifecycle, added to containers by a FragmentManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Lifecycle;

namespace AndroidX.Lifecycle
{
	public interface ILifecycleOwner
	{
	}
}

namespace AndroidX.Fragment.App
{
	public interface IFragmentResultListener
	{
		void OnFragmentResult(string requestKey, Bundle result);
	}

	public class FragmentActivity : AndroidX.Activity.ComponentActivity
	{
		private FragmentManager m_fragments;

		public FragmentActivity()
		{
		}

		protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public FragmentManager SupportFragmentManager => m_fragments ?? (m_fragments = new FragmentManager(this, null));

		internal override void DispatchFragments(string stage)
		{
			m_fragments?.Dispatch(stage);
		}
	}

	public class Fragment : Java.Lang.Object, ILifecycleOwner
	{
		private FragmentManager m_child;

		public Fragment()
		{
		}

		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public FragmentActivity Activity { get; internal set; }

		public Context Context => Activity;

		public Bundle Arguments { get; set; }

		public View View { get; internal set; }

		public string Tag { get; internal set; }

		public int Id { get; internal set; }

		public bool IsAdded => Activity != null;

		public bool IsVisible => View != null && View.IsShown;

		public bool IsResumed { get; internal set; }

		public Resources Resources => RequireContext().Resources;

		public FragmentManager ParentFragmentManager { get; internal set; }

		public FragmentManager ChildFragmentManager => m_child ?? (m_child = new FragmentManager(Activity, this));

		public Fragment ParentFragment => ParentFragmentManager?.ParentFragment;

		public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

		public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to an activity.");

		public Context RequireContext() => RequireActivity();

		public string GetString(int resId) => Resources.GetString(resId);

		public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

		public void StartActivityForResult(Intent intent, int requestCode) => RequireActivity().StartActivityForResult(intent, requestCode);

		public virtual void OnAttach(Context context)
		{
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnDetach()
		{
		}

		public virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		internal void Dispatch(string stage)
		{
			m_child?.Dispatch(stage);
		}
	}

	/// <summary>Shows a dialog made by OnCreateDialog.</summary>
	public class DialogFragment : Fragment
	{
		public Dialog Dialog { get; private set; }

		public bool Cancelable { get; set; } = true;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		public void Show(FragmentManager manager, string tag)
		{
			// Commits at once, then builds and shows the dialog inside this call with null saved
			// state, whereas AndroidX commits asynchronously and creates the dialog during the
			// fragment's lifecycle.
			manager.BeginTransaction().Add(this, tag).CommitNow();
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(Cancelable);
			Dialog.Show();
		}

		public virtual void Dismiss()
		{
			Dialog?.Dismiss();
			ParentFragmentManager?.BeginTransaction().Remove(this).CommitNow();
		}
	}

	/// <summary>The fragments of an activity (or of a parent fragment), and fragment results by key.</summary>
	public class FragmentManager : Java.Lang.Object
	{
		private readonly FragmentActivity m_host;
		private readonly List<Fragment> m_fragments = new List<Fragment>();
		private readonly Dictionary<string, IFragmentResultListener> m_resultListeners = new Dictionary<string, IFragmentResultListener>();
		private readonly Dictionary<string, Bundle> m_pendingResults = new Dictionary<string, Bundle>();

		internal FragmentManager(FragmentActivity host, Fragment parent)
		{
			m_host = host;
			ParentFragment = parent;
		}

		internal Fragment ParentFragment { get; }

		public IList<Fragment> Fragments => m_fragments.ToList();

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentById(int id) => m_fragments.LastOrDefault(f => f.Id == id);

		public Fragment FindFragmentByTag(string tag) => m_fragments.LastOrDefault(f => f.Tag == tag);

		/// <summary>
		/// Runs every message pending on the main looper, not only fragment transactions, and
		/// reports whether any of them ran.
		/// </summary>
		public bool ExecutePendingTransactions() => Looper.MainLooper.RunPending() > 0;

		/// <summary>
		/// The lifecycle owner is ignored here, so results are delivered at once whatever the
		/// owner's state, and the listener is never removed when the owner is destroyed, unlike
		/// AndroidX.
		/// </summary>
		public void SetFragmentResultListener(string requestKey, ILifecycleOwner lifecycleOwner, IFragmentResultListener listener)
		{
			m_resultListeners[requestKey] = listener;
			if (m_pendingResults.TryGetValue(requestKey, out Bundle pending))
			{
				m_pendingResults.Remove(requestKey);
				listener.OnFragmentResult(requestKey, pending);
			}
		}

		public void ClearFragmentResultListener(string requestKey) => m_resultListeners.Remove(requestKey);

		/// <summary>Gives the result to the listener for the key, or keeps it until one is set.</summary>
		public void SetFragmentResult(string requestKey, Bundle result)
		{
			if (m_resultListeners.TryGetValue(requestKey, out IFragmentResultListener listener))
				listener.OnFragmentResult(requestKey, result);
			else
				m_pendingResults[requestKey] = result;
		}

		private ViewGroup FindContainer(int id)
		{
			View v = ParentFragment?.View?.FindViewById(id) ?? m_host.FindViewById(id);
			return v as ViewGroup ?? throw new ArgumentException("No view found for id 0x" + id.ToString("x") + " for fragment");
		}

		/// <summary>Adds a fragment from a layout's &lt;fragment&gt; element into its container.</summary>
		internal void AddInflated(Fragment fragment, ViewGroup container)
		{
			fragment.Id = container.Id;
			Attach(fragment, container, null);
		}

		internal void AddToContainer(Fragment fragment, ViewGroup container)
		{
			Attach(fragment, container, null);
		}

		internal void Add(Fragment fragment, int containerId, string tag)
		{
			fragment.Id = containerId;
			Attach(fragment, containerId == 0 ? null : FindContainer(containerId), tag);
		}

		private void Attach(Fragment fragment, ViewGroup container, string tag)
		{
			fragment.Tag = tag ?? fragment.Tag;
			fragment.Activity = m_host;
			fragment.ParentFragmentManager = this;
			m_fragments.Add(fragment);
			fragment.OnAttach(m_host);
			fragment.OnCreate(null);
			View view = fragment.OnCreateView(LayoutInflater.From(m_host), container, null);
			fragment.View = view;
			if (view != null)
			{
				container?.AddView(view);
				fragment.OnViewCreated(view, null);
			}
			string state = m_host.LifecycleState;
			if (state == "started" || state == "resumed" || state == "paused")
				fragment.OnStart();
			if (state == "resumed")
			{
				fragment.OnResume();
				fragment.IsResumed = true;
			}
		}

		internal void Remove(Fragment fragment)
		{
			if (!m_fragments.Remove(fragment))
				return;
			if (fragment.IsResumed)
			{
				fragment.OnPause();
				fragment.IsResumed = false;
			}
			fragment.OnStop();
			if (fragment.View != null)
			{
				(fragment.View.Parent as ViewGroup)?.RemoveView(fragment.View);
				fragment.OnDestroyView();
				fragment.View = null;
			}
			fragment.OnDestroy();
			fragment.OnDetach();
			fragment.Activity = null;
		}

		internal void Dispatch(string stage)
		{
			foreach (Fragment f in m_fragments.ToArray())
			{
				switch (stage)
				{
					case "start": f.OnStart(); break;
					case "resume": f.OnResume(); f.IsResumed = true; break;
					case "pause": f.OnPause(); f.IsResumed = false; break;
					case "stop":
						// The saved bundle is thrown away, so OnCreate and OnCreateView always get
						// null saved state in this stub.
						Bundle state = new Bundle();
						f.OnSaveInstanceState(state);
						f.OnStop();
						break;
					case "destroy":
						f.OnDestroyView();
						f.OnDestroy();
						f.OnDetach();
						break;
				}
				f.Dispatch(stage);
			}
		}
	}

	/// <summary>Changes to the fragments, applied on the UI loop at Commit (at once with CommitNow).</summary>
	public class FragmentTransaction : Java.Lang.Object
	{
		public const int TransitNone = 0;
		public const int TransitFragmentOpen = 4097;
		public const int TransitFragmentClose = 8194;
		public const int TransitFragmentFade = 4099;

		private readonly FragmentManager m_manager;
		private readonly List<Action> m_ops = new List<Action>();

		internal FragmentTransaction(FragmentManager manager)
		{
			m_manager = manager;
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment)
		{
			return Add(containerViewId, fragment, null);
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			m_ops.Add(() => m_manager.Add(fragment, containerViewId, tag));
			return this;
		}

		public FragmentTransaction Add(Fragment fragment, string tag)
		{
			return Add(0, fragment, tag);
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment)
		{
			return Replace(containerViewId, fragment, null);
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
		{
			m_ops.Add(() =>
			{
				foreach (Fragment old in m_manager.Fragments.Where(f => f.Id == containerViewId))
					m_manager.Remove(old);
				m_manager.Add(fragment, containerViewId, tag);
			});
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			m_ops.Add(() => m_manager.Remove(fragment));
			return this;
		}

		/// <summary>
		/// SetTransition and AddToBackStack are ignored here, so no animation runs and nothing goes
		/// on a back stack, and Back does not undo the transaction.
		/// </summary>
		public FragmentTransaction SetTransition(int transit) => this;

		public FragmentTransaction AddToBackStack(string name) => this;

		private void Run()
		{
			foreach (Action op in m_ops)
				op();
		}

		public int Commit()
		{
			new Handler(Looper.MainLooper).Post(Run);
			// Always returns 0 here, whereas AndroidX returns the back stack entry id, or a
			// negative number when the transaction is not on the back stack.
			return 0;
		}

		public int CommitAllowingStateLoss() => Commit();

		public void CommitNow() => Run();

		public void CommitNowAllowingStateLoss() => Run();
	}
}

namespace AndroidX.Activity
{
	public class ComponentActivity : Android.App.Activity, ILifecycleOwner
	{
		public ComponentActivity()
		{
		}

		protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}
}
