/*
 * Supplies new pens for the drawable creator to fill from a parcel, and wraps pens in the pen
 * parcelable for writing.
 */
using AudioNote.Model;

namespace AudioNote.Platform.Droid.Model
{
	internal class PenScribbleInstrumentParcelableCreator : DrawableScribbleInstrumentParcelableCreator
	{
		protected override ScribbleInstrument CreateInstrument()
		{
			return new PenScribbleInstrument();
		}

		protected override ScribbleInstrumentParcelable CreateParcelable(ScribbleInstrument instrument)
		{
			return new PenScribbleInstrumentParcelable(instrument);
		}
	}
}
