/*
 * Lets a scribble path or pin be treated as linked content together with its section and scribble.
 */
namespace AudioNote.Model
{
	/// <summary>
	/// A scribble path or pin that is linked to other content.
	/// </summary>
	internal class LinkedAttributedPath : LinkedContentItem
	{
		Section m_section;

		public LinkedAttributedPath(Section section, Scribble scribble, AttributedPath path)
		{
			m_section = section;
			Scribble = scribble;
			Path = path;
		}

		public override LinkedContentTypes ContentType
		{
			get { return LinkedContentTypes.Scribble; }
		}

		public override Section Section
		{
			get { return m_section; }
		}

		public Scribble Scribble { get; private set; }

		public AttributedPath Path { get; private set; }

		/// <summary>
		/// Reads and writes go straight to the path, so setting this changes the path's own link.
		/// </summary>
		public override ContentLink Link
		{
			get { return Path.Link; }
			set { Path.Link = value; }
		}
	}
}
