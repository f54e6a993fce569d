/*
 * Event data that forwards another event by carrying its original sender and arguments together.
 */
using System;

namespace AudioNote.Util
{
	class ChainedEventArgs : EventArgs
	{
		private object sender;
		public object Sender 
		{
			get { return sender; }
		}
		
		private EventArgs args;
		public EventArgs Args
		{
			get { return this.args; }
		}


		public ChainedEventArgs(object sender, EventArgs args)
		{
			this.sender = sender;
			this.args = args;
		}
	}
}
