/*
 * Wraps a ColourKeyEntry so it can travel through an Android Parcel. WriteToParcel stores the
 * colour as one ARGB int followed by the label, and the creator reads the same two values back, in
 * that order, into a new entry.
 */
using Android.Graphics;
using Android.OS;
using AudioNote.Util;
using System;
using Java.Lang;

namespace AudioNote.Platform.Droid.Model
{
	internal class ColourKeyEntryParcelable : SelletorParcelableBase
    {
        public AudioNote.Model.ColourKeyEntry ColourKeyEntry { get; private set; }

        /// <summary>
        /// Exported as the static Java field CREATOR, which Android's parcelling looks up to
        /// rebuild instances through ColourKeyEntryParcelableCreator.
        /// </summary>
        [Java.Interop.ExportField("CREATOR")]
        public static ColourKeyEntryParcelableCreator InitializeCreator()
        {
            return new ColourKeyEntryParcelableCreator();
        }

        public ColourKeyEntryParcelable(AudioNote.Model.ColourKeyEntry colourKeyEntry) : base()
        {
            if (colourKeyEntry == null)
                throw new System.ArgumentNullException(nameof(colourKeyEntry));

            ColourKeyEntry = colourKeyEntry;
        }

        public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteInt(ColourKeyEntry.Colour.ToArgb());
            dest.WriteString(ColourKeyEntry.Label);
        }
    }

    internal class ColourKeyEntryParcelableCreator : SelletorParcelableCreatorBase
    {
        public override Java.Lang.Object CreateFromParcel(Parcel source)
        {
            int iColour = source.ReadInt();
            AudioNote.Model.ColourKeyEntry entry = new AudioNote.Model.ColourKeyEntry();
            // FromArgb rebuilds the colour from its packed value only, so a named colour such as
            // Color.Red comes back with the same ARGB but does not compare equal to Color.Red with
            // ==.
            entry.Colour = System.Drawing.Color.FromArgb(iColour);
            entry.Label = source.ReadString();

            return new ColourKeyEntryParcelable(entry);
        }
    }
}
