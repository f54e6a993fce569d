// Stand-in for Android's android.view.LayoutInflater (Xamarin.Android binding): builds real view objects from the layout XML files.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	/// <summary>
	/// Inflates res/layout/*.xml: each element becomes a view; platform and library widgets by element name
	/// (TextView, androidx.recyclerview.widget.RecyclerView...), the app's own views by their class name, looked
	/// up over the loaded assemblies (namespace matched without regard to case, as Xamarin's lower-cased Java
	/// names are). Views are made with their (Context, IAttributeSet) constructor. &lt;include layout&gt; and
	/// &lt;merge&gt; are followed; &lt;fragment android:name&gt; creates the fragment and adds its view.
	/// </summary>
	public class LayoutInflater : Java.Lang.Object
	{
		private static readonly ConcurrentDictionary<string, Type> s_types = new ConcurrentDictionary<string, Type>();

		protected LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			XElement element = resource == Android.Resource.Layout.SimpleListItem1
				? new XElement("TextView", new XAttribute(XNamespace.Get(AttributeSet.AndroidNs) + "id", "@android:id/text1"),
					new XAttribute(XNamespace.Get(AttributeSet.AndroidNs) + "layout_width", "match_parent"))
				: XDocument.Load(ResourceTable.GetFilePath(resource)).Root;
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(element, root);
				return root;
			}
			View view = CreateTree(element, root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		private View CreateTree(XElement element, ViewGroup parent)
		{
			AttributeSet attrs = new AttributeSet(element);
			View view = CreateView(element.Name.LocalName, attrs);
			// With a null parent the view still gets params from its attributes here, while
			// Android leaves the root of an inflate without a parent with no layout params.
			view.LayoutParameters = parent is ILayoutParamsFactory f ? f.GenerateLayoutParams(attrs) : new ViewGroup.MarginLayoutParams(Context, attrs);
			if (view is ViewGroup group)
				InflateChildren(element, group);
			view.PerformFinishInflate();
			return view;
		}

		private void InflateChildren(XElement element, ViewGroup parent)
		{
			foreach (XElement child in element.Elements())
			{
				switch (child.Name.LocalName)
				{
					case "include":
						// Only the include tag's android:id is applied here, while Android also
						// lets the tag's layout_* attributes and visibility override the included
						// root.
						int layout = ResourceTable.GetIdentifier((string)child.Attribute("layout"));
						View included = Inflate(layout, parent, false);
						string id = child.Attribute(XNamespace.Get(AttributeSet.AndroidNs) + "id")?.Value;
						if (id != null)
							included.Id = ResourceTable.GetIdentifier(id);
						if (included != parent)
							parent.AddView(included);
						break;
					case "fragment":
					case "androidx.fragment.app.FragmentContainerView":
						parent.AddView(CreateFragmentView(child, parent));
						break;
					// Both are skipped in this stub, while Android gives the parent focus for
					// requestFocus and sets a keyed tag on it for tag.
					case "requestFocus":
					case "tag":
						break;
					default:
						parent.AddView(CreateTree(child, parent));
						break;
				}
			}
		}

		private View CreateFragmentView(XElement element, ViewGroup parent)
		{
			AttributeSet attrs = new AttributeSet(element);
			FrameLayout container = new FrameLayout(Context, attrs);
			container.LayoutParameters = new ViewGroup.MarginLayoutParams(Context, attrs);
			string name = attrs.GetAttributeValue(AttributeSet.AndroidNs, "name") ?? attrs.GetAttributeValue(null, "class");
			if (name != null && Context is AndroidX.Fragment.App.FragmentActivity activity)
			{
				AndroidX.Fragment.App.Fragment fragment = (AndroidX.Fragment.App.Fragment)Activator.CreateInstance(FindType(name), true);
				activity.SupportFragmentManager.AddInflated(fragment, container);
			}
			return container;
		}

		/// <summary>Makes a view of the element's class with its (Context, IAttributeSet) constructor.</summary>
		public View CreateView(string name, IAttributeSet attrs)
		{
			if (name == "view")
				name = attrs.GetAttributeValue(null, "class");
			Type type = FindType(name);
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			try
			{
				if (ctor != null)
					return (View)ctor.Invoke(new object[] { Context, attrs });
				// Falling back to a (Context) constructor goes beyond Android, whose inflater
				// needs the two-argument one.
				ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null);
				if (ctor == null)
					throw new InflateException("Binary XML: no (Context, IAttributeSet) constructor for " + type.FullName);
				return (View)ctor.Invoke(new object[] { Context });
			}
			catch (TargetInvocationException e)
			{
				throw new InflateException("Binary XML: Error inflating class " + name + ": " + e.InnerException?.Message, e.InnerException);
			}
		}

		/// <summary>The view type for a layout element name.</summary>
		public static Type FindType(string name)
		{
			Type type = s_types.GetOrAdd(name, n => Lookup(n, false));
			if (type == null)
			{
				Android.App.Device.LoadAppAssemblies();
				s_types.TryRemove(name, out _);
				type = s_types.GetOrAdd(name, n => Lookup(n, true));
			}
			return type;
		}

		private static Type Lookup(string n, bool mustFind)
		{
			{
				string simple = n.Substring(n.LastIndexOf('.') + 1);
				var types = Android.App.Device.AppTypes().Where(t => t.Name == simple).ToList();
				Type found = n.Contains(".")
					? types.FirstOrDefault(t => t.FullName == n) ?? types.FirstOrDefault(t => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase))
						?? types.FirstOrDefault(t => t.Assembly == typeof(View).Assembly)
					: types.FirstOrDefault(t => t.Assembly == typeof(View).Assembly && t.Namespace != null && t.Namespace.StartsWith("Android.", StringComparison.Ordinal));
				found = found ?? types.FirstOrDefault();
				if (found == null && mustFind)
					throw new InflateException("Binary XML: Error inflating class " + n + ": class not found");
				return found;
			}
		}
	}

	/// <summary>A view group that makes its own layout params from XML attributes.</summary>
	internal interface ILayoutParamsFactory
	{
		ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs);
	}

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message)
		{
		}

		public InflateException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
