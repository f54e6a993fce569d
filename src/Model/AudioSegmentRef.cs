using System;

namespace AudioNote.Model
{
	/// <summary>
	/// An immutable reference to a contiguous stretch of audio within an <see cref="AudioStore"/>.
	/// </summary>
	internal class AudioSegmentRef
	{
		/// <summary>
		/// Gets the audio store the segment refers to.
		/// </summary>
		public AudioStore AudioStore { get; private set; }

		/// <summary>
		/// Gets the start of the segment within the audio store.
		/// </summary>
		public TimeUnit Offset { get; private set; }

		/// <summary>
		/// Gets the length of the segment.
		/// </summary>
		public TimeUnit Length { get; private set; }

		/// <summary>
		/// Initialises a new segment of <paramref name="length"/> starting at <paramref name="offset"/> in
		/// <paramref name="audioStore"/>.
		/// </summary>
		public AudioSegmentRef(AudioStore audioStore, TimeUnit offset, TimeUnit length)
		{
			AudioStore = audioStore;
			Offset = offset;
			Length = length;
		}

		/// <summary>
		/// Cuts the segment in two at the given time, relative to the start of the segment.
		/// </summary>
		/// <returns>The part before and the part after the cut.</returns>
		public AudioSegmentRef[] CutRelative(TimeUnit time)
		{
			// Clamps the cut to [0, Length]. For example, with Length 10 a cut at 15 gives parts
			// of 10 and 0, and a negative cut gives parts of 0 and 10.
			time = TimeUnit.Max(TimeUnit.Zero, TimeUnit.Min(time, Length));

			return new AudioSegmentRef[]
			{
				new AudioSegmentRef(AudioStore, Offset, time),
				new AudioSegmentRef(AudioStore, Offset + time, Length - time)
			};
		}

		/// <summary>
		/// Two segments are equal when they refer to the same audio of the same store.
		/// </summary>
		public override bool Equals(object obj)
		{
			AudioSegmentRef other = obj as AudioSegmentRef;
			if (other == null)
			{
				return false;
			}

			// Stores are compared by reference, so segments of two distinct stores are never
			// equal, even if their contents match.
			return object.ReferenceEquals(AudioStore, other.AudioStore) && Offset == other.Offset && Length == other.Length;
		}

		public override int GetHashCode()
		{
			// Length is shifted so that swapping Offset and Length usually changes the hash. A
			// plain XOR would make them collide.
			return (AudioStore == null ? 0 : AudioStore.GetHashCode()) ^ Offset.GetHashCode() ^ (Length.GetHashCode() << 7);
		}

		public static bool operator ==(AudioSegmentRef a, AudioSegmentRef b)
		{
			// Handles a null left side without calling Equals. Two nulls are equal.
			if (object.ReferenceEquals(a, null))
			{
				return object.ReferenceEquals(b, null);
			}

			return a.Equals(b);
		}

		public static bool operator !=(AudioSegmentRef a, AudioSegmentRef b)
		{
			return !(a == b);
		}
	}
}
