/*
 * Supplies new pins for the drawable creator to fill from a parcel, and wraps pins in the pin
 * parcelable for writing.
 */
using AudioNote.Model;

namespace AudioNote.Platform.Droid.Model
{
	internal class PinScribbleInstrumentParcelableCreator : DrawableScribbleInstrumentParcelableCreator
	{
		protected override ScribbleInstrument CreateInstrument()
		{
			return new PinScribbleInstrument();
		}

		protected override ScribbleInstrumentParcelable CreateParcelable(ScribbleInstrument instrument)
		{
			return new PinScribbleInstrumentParcelable(instrument);
		}
	}
}
