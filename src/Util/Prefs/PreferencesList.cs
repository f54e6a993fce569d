using System;
using System.Collections.Generic;
using System.Xml;

namespace AudioNote.Util.Prefs
{
	/// <summary>
	/// An observable list of preference items that reads and writes itself as XML: one child element per item.
	/// </summary>
	internal class PreferencesList<T> : ObservableList<T>, IPreferencesItem where T : IPreferencesItem, new()
	{
		/// <summary>
		/// The name of the element that holds each item.
		/// </summary>
		const string ELEMENT_NAME_ITEM = "Item";

		/// <summary>
		/// Raised once for each change: items added, removed or replaced.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Initialises an empty list.
		/// </summary>
		public PreferencesList()
		{
		}

		/// <summary>
		/// Initialises a list holding copies of the items of <paramref name="copyFrom"/>.
		/// </summary>
		public PreferencesList(PreferencesList<T> copyFrom)
		{
			// Each item is copied into a new T through CopyFrom, so editing an item here leaves
			// the items of copyFrom untouched.
			AddRange(CopyItems(copyFrom));
		}

		/// <summary>
		/// Replaces the item equal to <paramref name="original"/> with <paramref name="edited"/>.
		/// </summary>
		/// <returns><c>true</c> if <paramref name="original"/> was found and replaced.</returns>
		public bool Replace(T original, T edited)
		{
			// IndexOf matches by T's Equals, so only the first item equal to original is replaced,
			// even when it is not the same instance.
			int index = IndexOf(original);
			if (index < 0)
			{
				return false;
			}

			this[index] = edited;
			return true;
		}

		/// <summary>
		/// Writes each item into its own child element of <paramref name="rootElement"/>.
		/// </summary>
		public virtual void WriteXml(XmlElement rootElement)
		{
			foreach (T item in this)
			{
				XmlElement itemElement = rootElement.OwnerDocument.CreateElement(ELEMENT_NAME_ITEM);
				rootElement.AppendChild(itemElement);
				item.WriteXml(itemElement);
			}
		}

		/// <summary>
		/// Replaces the contents with the items read from the child elements of <paramref name="rootElement"/>.
		/// </summary>
		public virtual void ReadXml(XmlElement rootElement)
		{
			// Items are read into a separate list first, so if an item's ReadXml throws, the
			// current contents stay as they were.
			List<T> items = new List<T>();
			foreach (XmlNode node in rootElement.ChildNodes)
			{
				XmlElement itemElement = node as XmlElement;
				// Text, whitespace, comments and elements with other names are skipped; a root
				// with no Item children leaves the list empty.
				if (itemElement != null && itemElement.Name == ELEMENT_NAME_ITEM)
				{
					T item = new T();
					item.ReadXml(itemElement);
					items.Add(item);
				}
			}

			Clear();
			AddRange(items);
		}

		/// <summary>
		/// Replaces the contents with copies of the items of another <see cref="PreferencesList{T}"/>.
		/// </summary>
		public void CopyFrom(IPreferencesItem otherObject)
		{
			PreferencesList<T> other = otherObject as PreferencesList<T>;
			// Objects of another type are ignored, as is copying from itself, which would only
			// swap each item for a copy and raise change events.
			if (other == null || other == this)
			{
				return;
			}

			List<T> items = CopyItems(other);
			Clear();
			AddRange(items);
		}

		protected override void OnListChanged(ListChangedEventArgs<T> e)
		{
			base.OnListChanged(e);

			// Changed is raised only for notifications marked Complete, so one change gives one
			// Changed.
			if (e.Complete && Changed != null)
			{
				Changed(this, new EventArgs());
			}
		}

		static List<T> CopyItems(IEnumerable<T> source)
		{
			List<T> items = new List<T>();
			foreach (T item in source)
			{
				T copy = new T();
				copy.CopyFrom(item);
				items.Add(copy);
			}

			return items;
		}
	}
}
