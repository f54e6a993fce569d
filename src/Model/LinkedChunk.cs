/*
 * Presents an audio chunk together with its section as linked content, always reporting the audio
 * content type.
 */
namespace AudioNote.Model
{
	internal class LinkedChunk : LinkedContentItem
	{
		Section section;

		public override LinkedContentTypes ContentType {
			get {
                return LinkedContentTypes.Audio;
			}
		}

		public override Section Section {
			get {
				return section;
			}
		}

        public Chunk Chunk { get; private set; }

		public override ContentLink Link { 
			get {
                return Chunk.Link;
			}
			// Writes straight through to the chunk, so other holders of that chunk see the change.
			set {
                Chunk.Link = value;
			}
		}

		public LinkedChunk(Section section, Chunk chunk)
		{
			this.section = section;
            Chunk = chunk;
		}
    }
}
