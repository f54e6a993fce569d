/*
 * Extends the base instrument parcel by appending the drawable instrument's colour as a single
 * ARGB int after the base fields.
 */
using Android.OS;
using AudioNote.Model;
using Android.Runtime;

namespace AudioNote.Platform.Droid.Model
{
	internal abstract class DrawableScribbleInstrumentParcelable : ScribbleInstrumentParcelable
	{
		public DrawableScribbleInstrumentParcelable(ScribbleInstrument instrument)
			: base(instrument)
		{ }

		public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
		{
			base.WriteToParcel(dest, flags);
			var drawable = (DrawableScribbleInstrument)Instrument;
			dest.WriteInt(drawable.Colour.ToArgb());
		}
	}
}
