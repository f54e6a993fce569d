using System;

namespace AudioNote.Util
{
	/// <summary>
	/// Tags a property with the value used to identify it in property change notifications
	/// (see <see cref="ObservableObject"/>).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	internal class TagAttribute : Attribute
	{
		/// <summary>
		/// Gets the tag.
		/// </summary>
		public object Tag { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.TagAttribute"/> class.
		/// </summary>
		/// <param name="tag">Tag (usually a value of the owner's <c>Tags</c> enum).</param>
		public TagAttribute(object tag)
		{
			// Any object, including null, is stored as given. With Inherited = true, the tag also
			// applies to overrides of the property.
			Tag = tag;
		}
	}
}
