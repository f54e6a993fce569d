/*
 * Common shape of linked content: its type, owning section and link.
 */
namespace AudioNote.Model
{
	internal abstract class LinkedContentItem
	{
		public abstract LinkedContentTypes ContentType { get; }

		public abstract Section Section { get; }

		public abstract ContentLink Link { get; set; }
	}
}
