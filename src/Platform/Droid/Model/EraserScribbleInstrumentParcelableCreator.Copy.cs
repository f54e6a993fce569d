/*
 * Fills the two factory hooks of ScribbleInstrumentParcelableCreator, so the shared read path
 * builds an EraserScribbleInstrument and wraps it in an EraserScribbleInstrumentParcelable.
 */
using Android.OS;
using AudioNote.Model;

namespace AudioNote.Platform.Droid.Model
{
    internal class EraserScribbleInstrumentParcelableCreator : ScribbleInstrumentParcelableCreator
    {
        protected override ScribbleInstrument CreateInstrument()
        {
            return new EraserScribbleInstrument();
        }

        protected override ScribbleInstrumentParcelable CreateParcelable(ScribbleInstrument instrument)
        {
            return new EraserScribbleInstrumentParcelable(instrument);
        }
    }
}
