using System;
using System.Drawing;
using AudioNote.Util;

namespace AudioNote.View.Mobile.Window
{
	/// <summary>
	/// The base of the audio view's elements: keeps the element's state, and while it has a native view (made by
	/// the window through <see cref="CreateNativeView"/>) sets that view from it and adds the children's views to it.
	/// </summary>
	internal abstract class ViewElementModel : IViewElement
	{
		RectangleF m_bounds;
		bool m_boundsSet;
		bool m_visible = true;
		IAudioViewChildViewBase m_view;
		IAudioViewWindow m_window;
		readonly ObservableList<IViewElement> m_childElements;

		/// <summary>
		/// Raised when <see cref="Bounds"/> changes; the sender is the element.
		/// </summary>
		public event EventHandler<BoundsChangedEventArgs> BoundsChanged;

		protected ViewElementModel()
		{
			m_childElements = new ObservableList<IViewElement>(this);
			m_childElements.ListChanged += ChildElements_ListChanged;
		}

		public RectangleF Bounds
		{
			get { return m_bounds; }
			set
			{
				bool changed = m_bounds != value;
				RectangleF oldBounds = m_bounds;
				m_bounds = value;
				m_boundsSet = true;
				if (m_view != null)
				{
					m_view.Bounds = value;
				}

				if (changed && BoundsChanged != null)
				{
					BoundsChanged(this, new BoundsChangedEventArgs(oldBounds, value));
				}
			}
		}

		public bool Visible
		{
			get { return m_visible; }
			set
			{
				m_visible = value;
				if (m_view != null)
				{
					m_view.Visible = value;
				}
			}
		}

		public IListEx<IViewElement> ChildElements
		{
			get { return m_childElements; }
		}

		public IAudioViewWindow Window
		{
			get { return m_window; }
			set
			{
				m_window = value;
				foreach (IViewElement child in m_childElements)
				{
					child.Window = value;
				}
			}
		}

		public IAudioViewChildViewBase View
		{
			get { return m_view; }
			set
			{
				if (m_view == value)
				{
					return;
				}

				IAudioViewChildViewBase oldView = m_view;
				m_view = null;
				if (oldView != null)
				{
					foreach (IViewElement child in m_childElements)
					{
						oldView.RemoveChild(child);
					}
				}

				m_view = value;
				if (m_view != null)
				{
					m_view.Model = this;
					if (m_boundsSet)
					{
						m_view.Bounds = m_bounds;
					}
					m_view.Visible = m_visible;
					ApplyProperties();
					foreach (IViewElement child in m_childElements)
					{
						m_view.AddChild(child);
					}
				}
			}
		}

		/// <summary>
		/// Creates the native view for this element through the window.
		/// </summary>
		public abstract IAudioViewChildViewBase CreateNativeView();

		/// <summary>
		/// Sets the element's own properties (colours, text) on its native view.
		/// </summary>
		protected abstract void ApplyProperties();

		void ChildElements_ListChanged(object sender, ListChangedEventArgs<IViewElement> e)
		{
			switch (e.ChangeType)
			{
			case ListChangeType.InsertedItems:
				foreach (IViewElement item in e.NewItems)
				{
					item.Window = m_window;
					if (m_view != null)
					{
						m_view.AddChild(item);
					}
				}
				break;
			case ListChangeType.RemovedItems:
				foreach (IViewElement item in e.OldItems)
				{
					if (m_view != null)
					{
						m_view.RemoveChild(item);
					}
				}
				break;
			case ListChangeType.ReplacedItem:
				e.NewItem.Window = m_window;
				if (m_view != null)
				{
					m_view.ReplaceChild(e.OldItem, e.NewItem);
				}
				break;
			}
		}
	}
}
