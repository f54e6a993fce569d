// The namespace ContinuousColouringController, ColourListRecyclerAdapter and
// FileManagerActionModeController import; none of them calls anything from it.
namespace AudioNote.Util.Extensions
{
}
