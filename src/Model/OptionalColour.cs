using System.Drawing;

namespace AudioNote.Model
{
	/// <summary>
	/// Represents a colour which can either be one of a set of standard colours, or
	/// something else.
	/// </summary>
	struct OptionalColour
	{
		/// <summary>
		/// default(OptionalColour) is not Default: isDefault is false and colour is an empty Color.
		/// Its ARGB of 0 makes it equal to a fixed colour whose ARGB is 0.
		/// </summary>
		Color colour;
		bool isDefault;

		/// <summary>
		/// Gets the default colour.
		/// </summary>
		public static OptionalColour Default {
			// Colour is left as an empty Color and is ignored by Equals and GetHashCode.
			get { return new OptionalColour { isDefault = true }; }
		}

		/// <summary>
		/// The fixed colour.
		/// </summary>
		public Color Colour {
			get { return colour; }
		}

		/// <summary>
		/// Gets a value indicating whether this is the default colour.
		/// </summary>
		public bool IsDefault {
			get { return isDefault; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Model.OptionalColour"/> struct
		/// with the specified fixed colour.
		/// </summary>
		/// <param name="colour">Colour.</param>
		public OptionalColour(Color colour)
		{
			this.colour = colour;
			this.isDefault = false;
		}

		/// <summary>
		/// Implicity converts a colour to an OptionalColour with a fixed colour.
		/// </summary>
		/// <param name="colour">Colour.</param>
		public static implicit operator OptionalColour(Color colour)
		{
			return new OptionalColour(colour);
		}

		/// <summary>
		/// Equality implementation. If this is the default colour, it is equal to another
		/// default OptionalColour; otherwise it is equal to another OptionalColour whose
		/// colour has an equal ARGB value.
		/// </summary>
		/// <param name="obj">Other object.</param>
		public override bool Equals(object obj)
		{
			if(obj is OptionalColour) {
				var other = (OptionalColour)obj;
				// Only ARGB values are compared, so a named colour equals an unnamed one with the
				// same value.
				if(this.IsDefault)
					return other.IsDefault;
				else
					return other.Colour.ToArgb() == this.Colour.ToArgb();
			}

			return false;
		}

		/// <summary>
		/// Returns the hashcode of Color.Transparent if this is a standard colour,
		/// or the ARGB hashcode if not.
		/// </summary>
		public override int GetHashCode()
		{
			// A fixed Transparent gets the same hash as Default. Equals still tells them apart,
			// because it checks IsDefault first.
			if(isDefault) {
				return Color.Transparent.ToArgb();
			} else {
				return colour.ToArgb();
			}
		}
	}
}
