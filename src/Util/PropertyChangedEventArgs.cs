using System;
using System.Reflection;

namespace AudioNote.Util
{
	/// <summary>
	/// Describes a change to a tagged property of an <see cref="ObservableObject"/>.
	/// </summary>
	internal class PropertyChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the object whose property changed.
		/// </summary>
		public object Owner { get; private set; }

		/// <summary>
		/// Gets the property that changed (may be null).
		/// </summary>
		public PropertyInfo Property { get; private set; }

		/// <summary>
		/// Gets the value before the change.
		/// </summary>
		public object OldValue { get; private set; }

		/// <summary>
		/// Gets the value after the change.
		/// </summary>
		public object NewValue { get; private set; }

		/// <summary>
		/// Gets the tag of the property (see <see cref="TagAttribute"/>).
		/// </summary>
		public object Tag { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this notification was forced (see <see cref="ObservableObject.ForceUpdateAll"/>)
		/// rather than caused by a change.
		/// </summary>
		public bool IsForcedUpdate { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.PropertyChangedEventArgs"/> class.
		/// </summary>
		/// <param name="owner">Owner.</param>
		/// <param name="property">Property.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		/// <param name="tag">Tag.</param>
		/// <param name="isForcedUpdate">If set to <c>true</c>, the notification was forced.</param>
		public PropertyChangedEventArgs(object owner, PropertyInfo property, object oldValue, object newValue, object tag, bool isForcedUpdate = false)
		{
			// Every setter is private, so the values are fixed here and all handlers of one
			// notification see the same arguments.
			Owner = owner;
			Property = property;
			OldValue = oldValue;
			NewValue = newValue;
			Tag = tag;
			// Defaults to false for ordinary changes; a forced notification is sent without a
			// change, so handlers that act only on real changes should check it.
			IsForcedUpdate = isForcedUpdate;
		}
	}
}
