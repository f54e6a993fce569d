using System;

namespace AudioNote.Model
{
	/// <summary>
	/// The state of the audio library's output processing models for one audio store, saved so that playback
	/// effects continue where they left off.
	/// </summary>
	internal class AudioProcessingModels : ICloneable
	{
		byte[] m_data;

		/// <summary>
		/// Initialises the models from the data the audio library returned.
		/// </summary>
		public AudioProcessingModels(byte[] data)
		{
			// Keeps a private copy so later changes to the caller's array have no effect. A null
			// array throws here.
			m_data = (byte[])data.Clone();
		}

		/// <summary>
		/// Gets a copy of the data to give back to the audio library.
		/// </summary>
		public byte[] GetData()
		{
			// Hands out a copy so callers cannot alter the stored state.
			return (byte[])m_data.Clone();
		}

		public object Clone()
		{
			return new AudioProcessingModels(m_data);
		}
	}
}
