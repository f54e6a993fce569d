/*
 * Names the two recording screen panes; IRecordScreen.SelectedPane holds one of them.
 */
namespace AudioNote.Forms
{
	internal enum RecordingScreenPane
	{
		NotesPane,
		ImagesPane
	}
}
