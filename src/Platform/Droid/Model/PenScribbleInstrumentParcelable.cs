/*
 * Pen parcelable. ExportField publishes InitializeCreator's result as the Java CREATOR field that
 * Android uses to recreate pens from a parcel.
 */
using Android.OS;
using AudioNote.Model;
using Android.Runtime;
using Java.Interop;

namespace AudioNote.Platform.Droid.Model
{
	internal class PenScribbleInstrumentParcelable : DrawableScribbleInstrumentParcelable
	{
		public PenScribbleInstrumentParcelable(ScribbleInstrument instrument)
			: base(instrument)
		{ }

		[ExportField("CREATOR")]
		public static PenScribbleInstrumentParcelableCreator InitializeCreator()
		{
			return new PenScribbleInstrumentParcelableCreator();
		}
	}
}
