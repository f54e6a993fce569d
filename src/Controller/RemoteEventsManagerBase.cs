using System;

namespace AudioNote.Controller
{
	/// <summary>
	/// Connects a record screen's playback to the platform's remote controls (media buttons, lock
	/// screen, notification). The platform subclass connects and disconnects; the record screen
	/// controller turns remote control on while a recording is open for playback.
	/// </summary>
	internal abstract class RemoteEventsManagerBase : IDisposable
	{
		bool m_remoteControlEnabled;

		/// <summary>
		/// Gets the record screen controller whose playback is controlled.
		/// </summary>
		public ANRecordScreenController Owner { get; private set; }

		/// <summary>
		/// Gets or sets whether the remote controls are connected to the owner's playback.
		/// </summary>
		public bool RemoteControlEnabled
		{
			get
			{
				return m_remoteControlEnabled;
			}
			set
			{
				// Returning on an unchanged value means EnableRemoteControl and
				// DisableRemoteControl always alternate and never run twice in a row.
				if (m_remoteControlEnabled == value)
				{
					return;
				}

				// The flag is stored before the subclass hook runs, so the hook sees the new
				// value.
				m_remoteControlEnabled = value;

				if (value)
				{
					EnableRemoteControl();
				}
				else
				{
					DisableRemoteControl();
				}
			}
		}

		protected RemoteEventsManagerBase(ANRecordScreenController owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException(nameof(owner));
			}

			Owner = owner;
		}

		/// <summary>
		/// Connects the platform's remote controls to the owner's playback.
		/// </summary>
		protected abstract void EnableRemoteControl();

		/// <summary>
		/// Disconnects the platform's remote controls.
		/// </summary>
		protected abstract void DisableRemoteControl();

		/// <summary>
		/// Disconnects the remote controls.
		/// </summary>
		public virtual void Dispose()
		{
			// This goes through the property, so DisableRemoteControl runs only if remote control
			// is currently on.
			RemoteControlEnabled = false;
		}
	}
}
