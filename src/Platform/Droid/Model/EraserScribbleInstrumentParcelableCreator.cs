/*
 * Creator for eraser instruments. It derives from the plain creator, so unlike pen and pin, no
 * colour is read from the parcel.
 */
namespace AudioNote.Platform.Droid.Model
{
	internal class EraserScribbleInstrumentParcelableCreator : ScribbleInstrumentParcelableCreator
	{
		protected override AudioNote.Model.ScribbleInstrument CreateInstrument()
		{
			return new AudioNote.Model.EraserScribbleInstrument();
		}

		protected override ScribbleInstrumentParcelable CreateParcelable(AudioNote.Model.ScribbleInstrument instrument)
		{
			return new EraserScribbleInstrumentParcelable(instrument);
		}
	}
}
