/*
 * Reads the base instrument fields, then the ARGB int the drawable parcelable appended, and
 * restores it as the colour. The read order must match the write order.
 */
using Android.OS;
using AudioNote.Model;

namespace AudioNote.Platform.Droid.Model
{
	internal abstract class DrawableScribbleInstrumentParcelableCreator : ScribbleInstrumentParcelableCreator
	{
		protected override void ReadInstrument(Parcel source, ScribbleInstrument instrument)
		{
			base.ReadInstrument(source, instrument);
			var colour = source.ReadInt();
			var drawable = (DrawableScribbleInstrument)instrument;
			drawable.Colour = System.Drawing.Color.FromArgb(colour);
		}
	}
}
