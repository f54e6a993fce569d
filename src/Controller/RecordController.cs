using System;

using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util.Undo;

namespace AudioNote.Controller
{
	/// <summary>
	/// The record screen's recording controller: an <see cref="AudioRecordController"/> that also
	/// knows when a recording is being stopped (finished and saved), which screens that only make
	/// sense while recording (glance mode) watch for.
	/// </summary>
	internal class RecordController : AudioRecordController
	{
		/// <summary>
		/// The state of the record screen's recording.
		/// </summary>
		public enum RecordState
		{
			/// <summary>Not recording.</summary>
			Stopped,
			/// <summary>Recording.</summary>
			Recording,
			/// <summary>Recording has ended and the recording is being finished (saved or discarded).</summary>
			Stopping
		}

		bool m_stopping;

		/// <summary>
		/// Gets the state of the recording.
		/// </summary>
		public new RecordState State
		{
			get
			{
				// A base recorder that is recording always reports Recording, whatever the
				// Stopping flag says. The flag only tells Stopping from Stopped once recording has
				// ended.
				if (base.State == RecordingState.RECORDING)
				{
					return RecordState.Recording;
				}
				return m_stopping ? RecordState.Stopping : RecordState.Stopped;
			}
		}

		/// <summary>
		/// Gets or sets whether the recording is being finished; raises StateChanged when it changes.
		/// </summary>
		public bool Stopping
		{
			get
			{
				return m_stopping;
			}
			set
			{
				// StateChanged is raised only on a real change, so setting the same value twice
				// notifies once.
				if (m_stopping != value)
				{
					m_stopping = value;
					OnStateChanged(new EventArgs());
				}
			}
		}

		public RecordController(AudioRecorder audioRec, Document document, UndoHistory undoHistory)
			: base(audioRec, document, undoHistory)
		{
		}
	}
}
