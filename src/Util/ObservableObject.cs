using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;

using AudioNote;

namespace AudioNote.Util
{
	/// <summary>
	/// Class used to implement the observer pattern for change notification.
	/// </summary>
	abstract class ObservableObject : IChainedEventSource
	{
		#region Data members

		/// <summary>
		/// Cache from each concrete type to its map of tag to writable property. ExamineType fills
		/// it once per type, and all instances of that type share the map.
		/// </summary>
		static Dictionary<Type, Dictionary<object, PropertyInfo>> propertyLookup;

		bool modified;

		#endregion


		#region Event definitions

		/// <summary>
		/// PropertyChanged occurs when one of the object's (tagged) properties is modified.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

		/// <summary>
		/// ModifiedChanged occurs when the object's Modified property is changed.
		/// </summary>
		public event EventHandler ModifiedChanged;

		/// <summary>
		/// ChainedEvent occurs when the object receives a chained event.
		/// </summary>
		public event EventHandler<ChainedEventArgs> ChainedEvent;

		#endregion


		#region Public overrideable properties

		/// <summary>
		/// Gets or sets a value indicating whether this object is modified.
		/// </summary>
		/// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
		public bool Modified
		{
			get
			{
				return modified;
			}
			set
			{
				// Raised only on an actual change, so setting the same value again fires no event.
				if (modified != value)
				{
					modified = value;
					OnModifiedChanged(new EventArgs());
				}
			}
		}

		#endregion


		#region Constructors and Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.ObservableObject"/> class.
		/// </summary>
		public ObservableObject()
		{
			// This runs before the derived constructor body, so an override of GetPropertyTag must
			// not rely on derived instance state. Only the first instance of a type builds that
			// type's map.
			ExamineType(GetType());

			modified = false;
		}

		#endregion


		#region Public overrideable methods

		/// <summary>
		/// Forces the update all.
		/// </summary>
		public virtual void ForceUpdateAll()
		{
			// Indexing cannot miss because the constructor already added this type. Old and new
			// value are both the current value, the last argument is true, and Modified is left
			// unchanged.
			var properties = propertyLookup[GetType()];
			foreach (var kvpair in properties)
			{
				var tag = kvpair.Key;
				var propertyInfo = kvpair.Value;
				var value = propertyInfo.GetValue(this, null);
				OnPropertyChanged(new PropertyChangedEventArgs(this,
															   propertyInfo,
															   value,
															   value,
															   tag,
															   true));
			}
		}

		#endregion


		#region Protected overrideable methods

		/// <summary>
		/// Notifies the property changed.
		/// </summary>
		/// <param name="tag">Tag.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		protected virtual void NotifyPropertyChanged(object tag, object oldValue, object newValue)
		{
			// A MethodBase is refused as a tag.
			if (tag is System.Reflection.MethodBase)
			{
				throw new NotImplementedException("Invalid property tag");
			}

			// A tag that is not mapped for this type raises nothing and leaves Modified as it was.
			var propertyInfo = LookupProperty(GetType(), tag);
			if (propertyInfo != null)
			{
				var args = new PropertyChangedEventArgs(this, propertyInfo, oldValue, newValue, tag);
				OnPropertyChanged(args);

				// Set after the event, so PropertyChanged handlers still see the previous Modified
				// value. On the first change of an unmodified object, ChainedEvent fires twice:
				// once for the property and once for ModifiedChanged.
				Modified = true;
			}
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="e">PropertyChangedEventArgs.</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}

			// Every property event is also forwarded as a ChainedEvent that wraps the original
			// args.
			OnChainedEvent(new ChainedEventArgs(this, e));
		}

		/// <summary>
		/// Raises the <see cref="ModifiedChanged"/> event.
		/// </summary>
		/// <param name="e">EventArgs.</param>
		protected virtual void OnModifiedChanged(EventArgs e)
		{
			if (ModifiedChanged != null)
			{
				ModifiedChanged(this, e);
			}

			OnChainedEvent(new ChainedEventArgs(this, e));
		}

		/// <summary>
		/// Raises the <see cref="ChainedEvent"/> event.
		/// </summary>
		/// <param name="e">ChainedEventArgs.</param>
		protected virtual void OnChainedEvent(ChainedEventArgs e)
		{
			if (ChainedEvent != null)
			{
				ChainedEvent(this, e);
			}
		}

		/// <summary>
		/// Gets the tag of the event property from a PropertyInfo.
		/// </summary>
		/// <returns>The event tag.</returns>
		/// <param name="property">Property.</param>
		protected virtual object GetPropertyTag(PropertyInfo property)
		{
			object[] attributes = property.GetCustomAttributes(typeof(TagAttribute), true);
			if (attributes.Length > 0)
			{
				return (attributes[0] as TagAttribute).Tag;
			}

			return null;
		}

		#endregion


		#region Private methods

		/// <summary>
		/// Examines the type.
		/// </summary>
		/// <param name="type">Type.</param>
		private void ExamineType(Type type)
		{
			if (propertyLookup == null)
			{
				propertyLookup = new Dictionary<Type, Dictionary<object, PropertyInfo>>();
			}

			if (!propertyLookup.ContainsKey(type))
			{
				var properties = new Dictionary<object, PropertyInfo>();

				// Only public properties are scanned, and only writable ones with a non-null tag
				// are kept. When two properties share a tag, the later one wins.
				foreach (var property in type.GetProperties())
				{
					if (property.CanWrite)
					{
						object tag = GetPropertyTag(property);

						if (tag != null)
						{
							properties[tag] = property;
						}
					}
				}

				propertyLookup[type] = properties;
			}
		}

		/// <summary>
		/// Looks up the property for a tag.
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="type">Type.</param>
		/// <param name="tag">Tag.</param>
		private PropertyInfo LookupProperty(Type type, object tag)
		{
			Dictionary<object, PropertyInfo> properties = null;
			PropertyInfo value = null;

			// A null tag makes Dictionary.TryGetValue throw ArgumentNullException.
			if (propertyLookup.TryGetValue(type, out properties) && properties.TryGetValue(tag, out value))
			{
				return value;
			}

			return null;
		}

		#endregion
	}
}
