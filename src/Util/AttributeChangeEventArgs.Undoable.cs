using System;

namespace AudioNote.Util
{
	/// <summary>
	/// Indicates an attribute value has been set to a different valid or null value.
	/// </summary>
	internal class AttributeChangeEventArgs : UndoableEventArgs
	{
		public Range Range { get; private set; }
		public Type AttributeType { get; private set; }
		/// <summary>
		/// May be null, since the change can set the attribute over Range to null.
		/// </summary>
		public object AttributeValue { get; private set; }

		/// <summary>
		/// Properties are fixed at construction by their private setters.
		/// </summary>
		public AttributeChangeEventArgs(object sender, Range range, Type attributeType, object attributeValue)
			: base(sender)
		{
			Range = range;
			AttributeType = attributeType;
			AttributeValue = attributeValue;
		}
	}
}
