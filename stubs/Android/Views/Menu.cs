// Stand-in for Android's android.view menus (Xamarin.Android binding): IMenu, IMenuItem, ISubMenu, MenuInflater reading res/menu/*.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
	public interface IMenu
	{
		int Size();

		IMenuItem GetItem(int index);

		IMenuItem FindItem(int id);

		IMenuItem Add(string title);

		IMenuItem Add(int groupId, int itemId, int order, string title);

		void RemoveItem(int id);

		void Clear();

		bool HasVisibleItems { get; }
	}

	public interface IMenuItem
	{
		int ItemId { get; }

		int GroupId { get; }

		int Order { get; }

		string Title { get; }

		Java.Lang.ICharSequence TitleFormatted { get; }

		Drawable Icon { get; }

		bool IsVisible { get; }

		bool IsEnabled { get; }

		bool IsChecked { get; }

		bool IsCheckable { get; }

		bool HasSubMenu { get; }

		IMenu SubMenu { get; }

		IMenuItem SetTitle(string title);

		IMenuItem SetTitle(int title);

		IMenuItem SetIcon(Drawable icon);

		IMenuItem SetIcon(int iconRes);

		IMenuItem SetIconTintList(ColorStateList tint);

		IMenuItem SetVisible(bool visible);

		IMenuItem SetEnabled(bool enabled);

		IMenuItem SetChecked(bool isChecked);

		IMenuItem SetCheckable(bool checkable);

		IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
	}

	public interface IMenuItemOnMenuItemClickListener
	{
		bool OnMenuItemClick(IMenuItem item);
	}

	/// <summary>A menu: items in order.</summary>
	public class Menu : Java.Lang.Object, IMenu
	{
		private readonly List<MenuItem> m_items = new List<MenuItem>();

		public Menu(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		/// <summary>Raised when an item is picked and its own listener didn't handle it.</summary>
		public event EventHandler<MenuItemClickEventArgs> ItemClick;

		public IReadOnlyList<MenuItem> Items => m_items;

		public bool HasVisibleItems => m_items.Any(i => i.IsVisible);

		public int Size() => m_items.Count;

		public IMenuItem GetItem(int index) => m_items[index];

		public IMenuItem FindItem(int id)
		{
			foreach (MenuItem item in m_items)
			{
				if (item.ItemId == id)
					return item;
				IMenuItem sub = item.SubMenu?.FindItem(id);
				if (sub != null)
					return sub;
			}
			return null;
		}

		public IMenuItem Add(string title) => Add(0, 0, 0, title);

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			MenuItem item = new MenuItem(this, groupId, itemId, order, title);
			// The item is appended at the end whatever its order, while Android keeps items sorted
			// by their order.
			m_items.Add(item);
			return item;
		}

		/// <summary>
		/// Every item with the id is removed here, while Android removes only the first.
		/// </summary>
		public void RemoveItem(int id) => m_items.RemoveAll(i => i.ItemId == id);

		public void Clear() => m_items.Clear();

		internal bool RaiseItemClick(MenuItem item)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new MenuItemClickEventArgs(item));
			return true;
		}
	}

	public class MenuItemClickEventArgs : EventArgs
	{
		public MenuItemClickEventArgs(IMenuItem item)
		{
			Item = item;
		}

		public IMenuItem Item { get; }

		public bool Handled { get; set; } = true;
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		private readonly Menu m_menu;
		private IMenuItemOnMenuItemClickListener m_listener;

		internal MenuItem(Menu menu, int groupId, int itemId, int order, string title)
		{
			m_menu = menu;
			GroupId = groupId;
			ItemId = itemId;
			Order = order;
			Title = title;
		}

		public int ItemId { get; }

		public int GroupId { get; }

		public int Order { get; }

		public string Title { get; private set; }

		public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);

		public Drawable Icon { get; private set; }

		public bool IsVisible { get; private set; } = true;

		public bool IsEnabled { get; private set; } = true;

		public bool IsChecked { get; private set; }

		public bool IsCheckable { get; private set; }

		public bool HasSubMenu => SubMenu != null;

		public IMenu SubMenu { get; internal set; }

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public IMenuItem SetTitle(int title) => SetTitle(m_menu.Context.Resources.GetString(title));

		public IMenuItem SetIcon(Drawable icon)
		{
			Icon = icon;
			return this;
		}

		public IMenuItem SetIcon(int iconRes) => SetIcon(iconRes == 0 ? null : m_menu.Context.Resources.GetDrawable(iconRes));

		public IMenuItem SetIconTintList(ColorStateList tint)
		{
			// Only the current icon is tinted, with the list's default color, while Android keeps
			// the tint list and also applies it to icons set later.
			Icon?.SetTint(tint.DefaultColor);
			return this;
		}

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public IMenuItem SetChecked(bool isChecked)
		{
			IsChecked = isChecked;
			return this;
		}

		public IMenuItem SetCheckable(bool checkable)
		{
			IsCheckable = checkable;
			return this;
		}

		public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
		{
			m_listener = menuItemClickListener;
			return this;
		}

		/// <summary>Picks the item: its click listener, then the menu's ItemClick; true if handled.</summary>
		public bool PerformClick()
		{
			if (!IsEnabled || !IsVisible)
				return false;
			if (m_listener != null && m_listener.OnMenuItemClick(this))
				return true;
			return m_menu.RaiseItemClick(this);
		}

		public override string ToString() => Title;
	}

	/// <summary>Reads res/menu/*.xml into a menu.</summary>
	public class MenuInflater : Java.Lang.Object
	{
		private readonly Context m_context;

		public MenuInflater(Context context)
		{
			m_context = context;
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			Fill(XDocument.Load(ResourceTable.GetFilePath(menuRes)).Root, menu, 0);
		}

		private void Fill(XElement element, IMenu menu, int groupId)
		{
			XNamespace android = AttributeSet.AndroidNs;
			foreach (XElement e in element.Elements())
			{
				// Only the group's id is used here, while Android also applies the group's
				// checkableBehavior, visible, enabled and orderInCategory to its items.
				if (e.Name.LocalName == "group")
				{
					Fill(e, menu, ResourceTable.GetIdentifier((string)e.Attribute(android + "id")));
					continue;
				}
				if (e.Name.LocalName != "item")
					continue;
				IAttributeSet attrs = new AttributeSet(e);
				string title = attrs.GetAttributeValue(AttributeSet.AndroidNs, "title");
				IMenuItem item = menu.Add(groupId, ResourceTable.GetIdentifier(attrs.GetAttributeValue(AttributeSet.AndroidNs, "id") ?? ""),
					attrs.GetAttributeIntValue(AttributeSet.AndroidNs, "orderInCategory", 0), title == null ? null : ResourceTable.ResolveText(title));
				int icon = attrs.GetAttributeResourceValue(AttributeSet.AndroidNs, "icon", 0);
				if (icon != 0)
					item.SetIcon(icon);
				item.SetVisible(attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "visible", true));
				item.SetEnabled(attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "enabled", true));
				item.SetCheckable(attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "checkable", false));
				item.SetChecked(attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "checked", false));
				XElement sub = e.Element("menu");
				if (sub != null && item is MenuItem mi)
				{
					Menu subMenu = new Menu(m_context);
					Fill(sub, subMenu, 0);
					mi.SubMenu = subMenu;
				}
			}
		}
	}
}
