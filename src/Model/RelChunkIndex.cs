using System;

namespace AudioNote.Model
{
	/// <summary>
	/// Uniquely identifies a chunk within a document. As chunks may be
	/// removed, this index may not stay valid. So a chunk index
	/// relative to a section index is used instead.
	/// </summary>
	struct RelChunkIndex
	{
		/// <summary>
		/// Index of the containing section.
		/// </summary>
		public Int32 Section;

		/// <summary>
		/// Index of the chunk within the section.
		/// </summary>
		public Int32 IndexWithinSection;

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Model.RelChunkIndex"/> struct.
		/// </summary>
		/// <param name="sectionIndex">Section index.</param>
		/// <param name="chunkIndex">Chunk index.</param>
		public RelChunkIndex(Int32 sectionIndex, Int32 chunkIndex)
		{
			// The fields are public and mutable, so a stored index can change after it is used as
			// a dictionary key.
			this.Section = sectionIndex;
			this.IndexWithinSection = chunkIndex;
		}

		/// <summary>
		/// Equality implementation.
		/// </summary>
		/// <returns>Whether the instances are equal</returns>
		/// <param name="obj">Other object.</param>
		public override bool Equals(object obj)
		{
			if(obj is RelChunkIndex) {
				var other = (RelChunkIndex)obj;
				return other.Section == this.Section && other.IndexWithinSection == this.IndexWithinSection;
			}
			return false;
		}

		/// <summary>
		/// Hashcoding implementation.
		/// </summary>
		/// <returns>The hashcode.</returns>
		public override int GetHashCode()
		{
			// The hash covers the same two fields that Equals compares, so equal indices always
			// hash equally.
			return new Tuple<Int32, Int32>(Section, IndexWithinSection).GetHashCode();
		}

		#region Operator overloads

		public static bool operator ==(RelChunkIndex a, RelChunkIndex b)
		{
			// Equals takes object, so b is boxed on every comparison.
			return a.Equals(b);
		}

		public static bool operator !=(RelChunkIndex a, RelChunkIndex b)
		{
			return (!a.Equals(b));
		}

		public static bool operator <(RelChunkIndex a, RelChunkIndex b)
		{
			// The ordering is lexicographic: section first, then position within the section. For
			// example, (1,9) < (2,0) and (2,3) < (2,4).
			return (a.Section < b.Section ||
			        (a.Section == b.Section &&
			         a.IndexWithinSection < b.IndexWithinSection)
			       );
		}

		public static bool operator <=(RelChunkIndex a, RelChunkIndex b)
		{
			// This agrees with < and ==, so a <= b exactly when a < b or a == b.
			return (a.Section < b.Section ||
			        (a.Section == b.Section &&
			         a.IndexWithinSection <= b.IndexWithinSection)
			       );
		}

		public static bool operator >(RelChunkIndex a, RelChunkIndex b)
		{
			// This mirrors <, so a > b exactly when b < a.
			return (a.Section > b.Section ||
			        (a.Section == b.Section &&
			         a.IndexWithinSection > b.IndexWithinSection)
			       );
		}

		public static bool operator >=(RelChunkIndex a, RelChunkIndex b)
		{
			return (a.Section > b.Section ||
			        (a.Section == b.Section &&
			         a.IndexWithinSection >= b.IndexWithinSection)
			       );
		}

		#endregion
	}
}
