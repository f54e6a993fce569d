// The namespace FileManagerActionModeController imports; it calls nothing from it.
namespace AudioNote.Util.Extensions
{
}
