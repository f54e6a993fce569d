/*
 * Sender-and-args delegate for operation completion notifications.
 */
namespace AudioNote.Util
{
	internal delegate void OperationCompletedEventHandler(object sender, OperationCompletedEventArgs e);
}
