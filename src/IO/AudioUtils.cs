using System;

using AudioNote.Model;

namespace AudioNote.IO
{
	/// <summary>
	/// Helpers between the app's audio model and the native audio library.
	/// </summary>
	internal static class AudioUtils
	{
		/// <summary>
		/// Gives the library's format for an app format. The two enums number their formats differently,
		/// so formats are matched by name; a format the library has no name for gives
		/// <see cref="AudioLibFormat.Unknown"/>.
		/// </summary>
		public static AudioLibFormat ConvertFormat(AudioFormat format)
		{
			// Matching ignores case, so an app format maps only when the library enum has a member
			// with the same name.
			AudioLibFormat libFormat;
			if (Enum.TryParse<AudioLibFormat>(format.ToString(), true, out libFormat))
			{
				return libFormat;
			}
			return AudioLibFormat.Unknown;
		}

		/// <summary>
		/// Gives the library's video format for an app format that holds video (MP4 and MOV, WMV).
		/// </summary>
		/// <exception cref="FormatDisabledException">The format holds no video.</exception>
		public static AudioLibFormat ConvertVideoFormat(AudioFormat format)
		{
			switch (format)
			{
				case AudioFormat.MP4:
					return AudioLibFormat.MP4V;
				case AudioFormat.MOV:
					return AudioLibFormat.MOV;
				case AudioFormat.WMV:
					return AudioLibFormat.WMV;
				default:
					throw new FormatDisabledException(format);
			}
		}

		/// <summary>
		/// Tells whether the library can be asked to read or write a format: formats it has no name for
		/// (such as <see cref="AudioFormat.TRSC"/>) are not enabled.
		/// </summary>
		public static bool IsFormatEnabled(AudioFormat format)
		{
			return ConvertFormat(format) != AudioLibFormat.Unknown;
		}

		/// <summary>
		/// Clips the document's chunks to the audio that the store's file holds so far: while recording, the
		/// chunks run on past what has been written to the file (or copied from it). Chunks that start after
		/// the end of the file are removed; a chunk that runs past it is cut there.
		/// </summary>
		public static void ClipUnsavedChunks(Document document, EmbeddedAudioStore store)
		{
			TimeUnit savedLength = AudioFileProcessor.GetFileDuration(store);

			foreach (Section section in document.Sections)
			{
				// Walks backwards so that RemoveAt doesn't shift chunks not yet visited.
				for (int i = section.Chunks.Count - 1; i >= 0; i--)
				{
					Chunk chunk = section.Chunks[i];
					AudioSegmentRef segment = chunk.AudioSegment;
					// Chunks on other stores are left as they are, whatever their length.
					if (segment.AudioStore != store)
					{
						continue;
					}

					// A chunk starting exactly at the saved length has no saved audio, so it goes
					// too.
					if (segment.Offset >= savedLength)
					{
						section.Chunks.RemoveAt(i);
					}
					else if (segment.Offset + chunk.TotalLength > savedLength)
					{
						// Keeps the part before the cut. With 10 saved, a chunk at offset 8 with a
						// total length of 5 becomes 2 long.
						section.Chunks[i] = chunk.Cut(savedLength - segment.Offset)[0];
					}
				}
			}
		}
	}
}
