/*
 * Shared parcelling for scribble instruments: the base writes only Size as a float. The creator
 * follows a fixed sequence of CreateInstrument, ReadInstrument and CreateParcelable, so subclasses
 * supply only the concrete types. A subclass that writes extra fields after the size must override
 * ReadInstrument, call the base first and read its fields in the same order.
 */
using Android.OS;
using AudioNote.Model;
using System;

namespace AudioNote.Platform.Droid.Model
{
    internal abstract class ScribbleInstrumentParcelable : SelletorParcelableBase
    {
        public ScribbleInstrument Instrument { get; }
        
        public ScribbleInstrumentParcelable(ScribbleInstrument instrument)
        { 
            this.Instrument = instrument;
        }

        public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteFloat(Instrument.Size);
        }
    }

    internal abstract class ScribbleInstrumentParcelableCreator : SelletorParcelableCreatorBase
    {
        protected abstract ScribbleInstrument CreateInstrument();
        protected abstract ScribbleInstrumentParcelable CreateParcelable(ScribbleInstrument instrument);
        
        public override Java.Lang.Object CreateFromParcel(Parcel source)
        {
            // The instrument is created empty and filled before it is wrapped, so CreateParcelable
            // receives an instance whose Size has already been read.
            ScribbleInstrument instrument = CreateInstrument();
            ReadInstrument(source, instrument);

            return CreateParcelable(instrument);
        }

        protected virtual void ReadInstrument(Parcel source, ScribbleInstrument instrument)
        {
            instrument.Size = source.ReadFloat();
        }
    }
}
