using System;
using AudioNote.Model;

namespace AudioNote.IO
{
	/// <summary>
	/// Add a chunk event arguments
	/// </summary>
	internal class AddChunkEventArgs : EventArgs
	{
		private Chunk chunk;
		/// <summary>Gets the chunk to add to the document</summary>
		public Chunk Chunk
		{
			get { return chunk; }
		}

		/// <summary>
		/// Initiates a new inatance of the AddChunkEventArgs class
		/// </summary>
		/// <param name="chunk">the chunk to add to the document</param>
		public AddChunkEventArgs(Chunk chunk)
		{
			// The chunk is stored as given; a null chunk is not rejected, so handlers may receive
			// one.
			this.chunk = chunk;
		}
	}
}//end of namespace
