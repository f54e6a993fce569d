namespace AudioNote.IO
{
	/// <summary>
	/// A feature of a document that a file format can't store (see <see cref="IFileFormat.CheckCompatibility"/>).
	/// </summary>
	internal class CompatWarning
	{
	}
}
