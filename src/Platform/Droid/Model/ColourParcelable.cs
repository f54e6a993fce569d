/*
 * Carries a single System.Drawing.Color through a Parcel as one packed ARGB int, which the creator
 * turns back into a Color with FromArgb.
 */
using Android.Graphics;
using Android.OS;
using AudioNote.Util;
using System;
using Java.Lang;

namespace AudioNote.Platform.Droid.Model
{
	internal class ColourParcelable : SelletorParcelableBase
    {
        public System.Drawing.Color Colour { get; private set; }

        [Java.Interop.ExportField("CREATOR")]
        public static ColourParcelableCreator InitializeCreator()
        {
            return new ColourParcelableCreator();
        }

        public ColourParcelable(System.Drawing.Color colour) : base()
        {
            Colour = colour;
        }

        public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteInt(Colour.ToArgb());
        }
    }

    internal class ColourParcelableCreator : SelletorParcelableCreatorBase
    {
        public override Java.Lang.Object CreateFromParcel(Parcel source)
        {
            // Reads the one int WriteToParcel wrote; for opaque red that is 0xFFFF0000, giving
            // A=255, R=255, G=0, B=0.
            int iColour = source.ReadInt();
            System.Drawing.Color colour = System.Drawing.Color.FromArgb(iColour);

            return new ColourParcelable(colour);
        }
    }
}
