using System;
using System.IO;

using AudioNote.IO;

namespace AudioNote.Model
{
	/// <summary>
	/// An audio store that is an independent file in a mobile app.
	/// </summary>
	class MobileAudioStore : AudioStore, IDisposable
	{
		AudioNote.IO.RANDocumentFile owner;
		String name;
		/// <summary>
		/// Offsets count from the start of the whole document, not from the audio data. Neither
		/// constructor checks that endOffset is at least startOffset.
		/// </summary>
		Int64 startOffset, endOffset; // relative to the start of the owning document
		/// <summary>
		/// savedFormat is never set by a constructor, so it keeps its default until assigned. It
		/// can differ from format, which is fixed at construction.
		/// </summary>
		AudioFormat format, savedFormat;
		bool disposed;
		
		/// <summary>
		/// Gets the file that owns the audio data.
		/// </summary>
		/// <value>
		/// The owner.
		/// </value>
		public new DocumentFileBase Owner { get { return owner; } }
		
		/// <summary>
		/// Gets the audio format.
		/// </summary>
		/// <value>
		/// The format.
		/// </value>
		public override AudioFormat Format { get { return format; } }
		
		/// <summary>
		/// Gets or sets the audio format in the saved document.
		/// </summary>
		/// <value>
		/// The saved format.
		/// </value>
		public override AudioFormat SavedFormat { get { return savedFormat; } set { savedFormat = value; } }
		
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public override String Name { get { return name; } }
		
		/// <summary>
		/// Gets the base file name (e.g. 'foo' if name is 'foo.ran').
		/// </summary>
		/// <value>
		/// The name of the base file.
		/// </value>
		public override String BaseFileName { get { return Path.GetFileNameWithoutExtension(name); } }
		
		/// <summary>
		/// Gets or sets the file offset of the audio data in bytes.
		/// </summary>
		/// <value>
		/// The start offset.
		/// </value>
		public Int64 StartOffset { get { return startOffset; } set { startOffset = value; } }
		
		/// <summary>
		/// Gets or sets the end file offset of the audio data in bytes.
		/// </summary>
		/// <value>
		/// The end offset.
		/// </value>
		public Int64 EndOffset { get { return endOffset; } set { endOffset = value; } }
		
		/// <summary>
		/// Gets the path to the source file. This is only available if the file's location is known.
		/// </summary>
		/// <value>
		/// The path to the source file, or null if unavailable.
		/// </value>
		public override String SourceFilePath { get { return null; } }
		
		/// <summary>
		/// Gets or sets a value indicating whether the audio is being recorded (appended to).
		/// </summary>
		/// <value>
		/// <c>true</c> if recording; otherwise, <c>false</c>.
		/// </value>
		public bool Recording { get; set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Model.MobileAudioStore"/> class.
		/// The audio data will be empty.
		/// </summary>
		/// <param name='owner'>
		/// The owner file.
		/// </param>
		/// <param name='name'>
		/// The name of the audio store.
		/// </param>
		/// <param name='format'>
		/// Format of the audio.
		/// </param>
		public MobileAudioStore(RANDocumentFile owner, String name, AudioFormat format)
		{
			// This overload leaves both offsets at 0 and savedFormat at its default, matching an
			// empty store.
			this.owner = owner;
			this.name = name;
			this.format = format;
			// Callers set this to true while appending audio.
			this.Recording = false;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Model.MobileAudioStore"/> class.
		/// </summary>
		/// <param name='owner'>
		/// The owner file.
		/// </param>
		/// <param name='name'>
		/// The name of the audio store.
		/// </param>
		/// <param name='format'>
		/// Format of the audio.
		/// </param>
		/// <param name='startOffset'>
		/// The file start offset, in bytes.
		/// </param>
		/// <param name='endOffset'>
		/// The file end offset, in bytes
		/// </param>
		public MobileAudioStore(RANDocumentFile owner, String name, AudioFormat format, Int64 startOffset, Int64 endOffset)
		{
			// The offsets are stored as given, without validation.
			this.owner = owner;
			this.name = name;
			this.format = format;
			this.startOffset = startOffset;
			this.endOffset = endOffset;
			this.Recording = false;
		}
		
		/// <summary>
		/// Marks this <see cref="AudioNote.Model.MobileAudioStore"/> object as disposed.
		/// </summary>
		public void Dispose()
		{
			// Dispose only sets a flag and releases nothing. Repeated calls have no further
			// effect.
			if(!disposed)
				disposed = true;
		}
	}
}
