using System;
using System.Collections.Generic;
using System.IO;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// A document file open for reading and writing in one of the document file formats.
	/// </summary>
	internal abstract class DocumentFileBase : IDisposable
	{
		/// <summary>The stream that holds the file content</summary>
		public abstract Stream Stream { get; }

		/// <summary>The format of the file</summary>
		public abstract IFileFormat FileFormat { get; }

		/// <summary>The full path of the file, or null</summary>
		public abstract string FilePath { get; }

		/// <summary>True if the file can't be written</summary>
		public abstract bool IsReadOnly { get; }

		/// <summary>True if the last read met extension data this version doesn't understand</summary>
		public bool DidReadUnsupportedData { get; protected set; }

		/// <summary>
		/// Starts reading the document. Returns an operation that has to run before
		/// <see cref="EndReadDocument"/> (such as extracting embedded audio), or null.
		/// </summary>
		public abstract IProgressiveOperation BeginReadDocument();

		/// <summary>
		/// Reads the document content into the document.
		/// </summary>
		public abstract void EndReadDocument(Document document);

		/// <summary>
		/// Reads only the metadata and the external audio stores.
		/// </summary>
		public abstract void ReadDocumentInfo(out Metadata metadata, out IList<AudioStore> audioStores);

		/// <summary>
		/// Reads only the metadata.
		/// </summary>
		public abstract Metadata ReadDocumentInfo();

		/// <summary>
		/// Reads the metadata, the audio stores and the text of every section.
		/// </summary>
		public abstract void ReadDocumentText(out Metadata metadata, out IList<AudioStore> audioStores,
			out string[] powerpointText, out string[] notesText, out string[] importedText);

		/// <summary>
		/// Starts writing the document. Returns an operation that has to run before
		/// <see cref="EndWriteDocument"/> (such as embedding audio), or null.
		/// </summary>
		public abstract IProgressiveOperation BeginWriteDocument(Document document, bool allowClone);

		/// <summary>
		/// Writes the document content.
		/// </summary>
		public abstract void EndWriteDocument();

		/// <summary>
		/// Replaces the paths of external audio files (old path to new path) in the file.
		/// </summary>
		public abstract void UpdateAudioFileLinks(IDictionary<string, string> replacements);

		/// <summary>
		/// Closes the file.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Tells the file that recording into one of its mobile audio stores has ended.
		/// </summary>
		public virtual void NotifyMobileStoreClosed(MobileAudioStore store)
		{
		}

		/// <summary>
		/// Frees the resources used by the file.
		/// </summary>
		public virtual void Dispose()
		{
			// No finalizer is declared here; this covers subclasses that add one. Overrides call
			// this last, after freeing their own resources, as RANDocumentFile does.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Determines whether files can be written in a folder.
		/// </summary>
		protected bool IsDirectoryWritable(string folder)
		{
			// The shared platform helper decides, by the folder's rights and not by this file's
			// stream. RANDocumentFile.IsReadOnly asks it about the file's folder.
			return PlatformUtilsBase.SharedInstance.IsDirectoryWritable(folder);
		}
	}
}
