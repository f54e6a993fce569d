/*
 * Parcelable for an eraser instrument. It adds only its own CREATOR, whose creator rebuilds an
 * EraserScribbleInstrument, and inherits the size-only parcel format.
 */
using Android.OS;
using AudioNote.Model;

namespace AudioNote.Platform.Droid.Model
{
    internal class EraserScribbleInstrumentParcelable : ScribbleInstrumentParcelable
    {
        [Java.Interop.ExportField("CREATOR")]
        public static EraserScribbleInstrumentParcelableCreator InitializeCreator()
        {
            return new EraserScribbleInstrumentParcelableCreator();
        }

        public EraserScribbleInstrumentParcelable(ScribbleInstrument instrument) : base(instrument)
        {
        }
    }
}
