/*
 * Pin parcelable. ExportField publishes InitializeCreator's result as the Java CREATOR field that
 * Android uses to recreate pins from a parcel.
 */
using Android.OS;
using AudioNote.Model;
using Android.Runtime;
using Java.Interop;

namespace AudioNote.Platform.Droid.Model
{
	internal class PinScribbleInstrumentParcelable : DrawableScribbleInstrumentParcelable
	{
		public PinScribbleInstrumentParcelable(ScribbleInstrument instrument)
			: base(instrument)
		{ }

		[ExportField("CREATOR")]
		public static PinScribbleInstrumentParcelableCreator InitializeCreator()
		{
			return new PinScribbleInstrumentParcelableCreator();
		}
	}
}
