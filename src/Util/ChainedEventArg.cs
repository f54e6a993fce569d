using System;

namespace AudioNote.Util
{
	/// <summary>
	/// ParagraphJoin is the only member and also the zero default.
	/// </summary>
	enum ChainedEventType
	{
		ParagraphJoin
	}

	/// <summary>
	/// Describes an event that occurred which may have caused multiple changes, which need to be grouped together as a single event.
	/// </summary>
	internal class ChainedEventArgs : EventArgs
	{
		public ChainedEventType EventType { get; private set; }

		public ChainedEventArgs(ChainedEventType eventType)
		{
			EventType = eventType;
		}
	}
}
