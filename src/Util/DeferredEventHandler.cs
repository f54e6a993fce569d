using System;

namespace AudioNote.Util
{
	/// <summary>
	/// This class calls its EventOccurred event must only once after an initial event has occured, 
	/// no matter how many times the event has been notified. The first NotifyEvent will defer this
	/// event so it must be called on a thread that supports the PlatformUtilsBase.SharedInstance.InvokeLater 
	/// method.
	/// </summary>
	class DeferredEventHandler
	{
		private bool gotEvent;

		public event EventHandler EventOccurred;

		public void NotifyEvent()
		{
			// Further notifications before the deferred call runs are dropped, so a burst raises
			// one event.
			if (!gotEvent)
			{
				this.gotEvent = true;
				PlatformUtilsBase.SharedInstance.InvokeLater(delegate (object data)
					{
						// Cleared before raising, so a notification made inside a handler
						// schedules a fresh event.
						this.gotEvent = false;
						this.OnEventOccurred(new EventArgs());
					}, null);
			}
		}
		
		/// <summary>
		/// Matches the EventHandler signature so it can be subscribed directly to other events.
		/// </summary>
		public void EventHandler(object sender, EventArgs e)
		{
			this.NotifyEvent();
		}
		
		protected void OnEventOccurred(EventArgs e)
		{
			if (EventOccurred != null)
			{
				EventOccurred(this, e);
			}
		}
	}
}
