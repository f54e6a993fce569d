using System.Linq;
using System.IO;

using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	internal interface IFileFormat
	{
		/// <value>Name to display in import/export dialogs etc (eg: 'Selletor Audio v3.0').</value>
		string Name { get; }
		/// <value>File extension, including '.' (eg: '.docx').</value>
		string Extension { get; }
		/// <value>Can we read from files in this format?</value>
		bool CanRead { get; }
		/// <value>Can we save new files in this format (ie: convert to, export to format).</value>
		bool CanWrite { get; }
		/// <summary>
		/// Separate from CanWrite, which covers converting or exporting to this format.
		/// </summary>
		bool CanSave { get; }

		/// <value>The warning message that is displayed when incompatible content is found and the user attempts to save it in this format.</value>
		string CompatWarningMessage { get; }

		/// <value>Should the audio be embedded? (mobiles can't link to external media)</value>
		bool EmbedAll { get; }

		/// <summary>
		/// Tests whether the stream holds this format.
		/// </summary>
		bool CheckFileFormat(Stream stream);
		/// <summary>
		/// Returns the compatibility warnings for saving document in this format.
		/// </summary>
		CompatWarning [] CheckCompatibility(Model.Document document);

		DocumentFileBase OpenDocumentFile(string fileName, Stream stream);
	}
}
