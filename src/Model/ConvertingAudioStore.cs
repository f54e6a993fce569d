using System;

namespace AudioNote.Model
{
	/// <summary>
	/// An embedded audio store whose temporary file is being converted from another store. Until the
	/// conversion is complete, readers use <see cref="InputAudioStore"/> instead.
	/// </summary>
	class ConvertingAudioStore : EmbeddedAudioStore
	{
		/// <summary>
		/// The store being converted.
		/// </summary>
		public AudioStore InputAudioStore { get; private set; }

		/// <summary>
		/// Tells whether the temporary file holds the whole converted audio.
		/// </summary>
		public bool ConversionComplete { get; private set; }

		/// <summary>
		/// Creates a store converting <paramref name="inputAudioStore"/> to <paramref name="format"/> in a new temporary file.
		/// </summary>
		public ConvertingAudioStore(AudioStore inputAudioStore, AudioFormat format)
			: base(inputAudioStore.Name, GetTemporaryFileName(format), format, Guid.NewGuid())
		{
			// The store keeps the input store's name but gets a new temporary file and a new Guid,
			// so it is distinct from its input.
			InputAudioStore = inputAudioStore;
		}

		/// <summary>
		/// Marks the conversion as complete: the temporary file is now the store's audio.
		/// </summary>
		public void NotifyConversionComplete()
		{
			// This property is only ever set to true here; nothing in this class resets it.
			ConversionComplete = true;
		}
	}
}
