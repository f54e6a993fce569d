/*
 * Names three kinds of support check: write, read and copy.
 */
using AudioNote.Util;

namespace AudioNote.IO
{
	internal enum AntSupportChecks
	{
		WriteCheck,
		ReadCheck,
		CopyCheck
	}
}
