/*
 * Kinds of linked content: audio, notes text, imported notes text and scribble.
 */
namespace AudioNote.Model
{
	internal enum LinkedContentTypes
	{
		Audio,
		NotesText,
		ImportedNotesText,
		Scribble
	}
}
