/*
 * Parcels a Metadata record as title, module and lecturer, then its DateTime as one long, and
 * finally its ColourKey as a nested ColourKeyParcelable; the creator reads them back in that
 * order.
 */
using Android.OS;
using AudioNote.Util;
using System;
using Java.Lang;

namespace AudioNote.Platform.Droid.Model
{
	internal class MetadataParcelable : SelletorParcelableBase
	{
		private AudioNote.Model.Metadata m_metadata;

		public AudioNote.Model.Metadata MetadataObject { get { return m_metadata; } }

		[Java.Interop.ExportField("CREATOR")]
		public static MetadataParcelableCreator InitializeCreator()
		{
			return new MetadataParcelableCreator();
		}

		public MetadataParcelable(AudioNote.Model.Metadata metadata) : base()
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));
			m_metadata = metadata;
		}

		public override void WriteToParcel(Parcel parcel, ParcelableWriteFlags flags)
		{
			parcel.WriteString(m_metadata.Title);
			parcel.WriteString(m_metadata.Module);
			parcel.WriteString(m_metadata.Lecturer);
			// ToBinary packs the ticks and the DateTimeKind into one long, so FromBinary restores
			// both.
			parcel.WriteLong(m_metadata.DateTime.ToBinary());
			// A null ColourKey makes this constructor throw ArgumentNullException, so writing
			// fails for metadata without one.
			ColourKeyParcelable ckp = new ColourKeyParcelable(m_metadata.ColourKey);
			parcel.WriteParcelable(ckp, 0);
		}
	}

	internal class MetadataParcelableCreator : SelletorParcelableCreatorBase
	{
		public override Java.Lang.Object CreateFromParcel(Parcel parcel)
		{
			AudioNote.Model.Metadata m = new AudioNote.Model.Metadata();
			m.Title = parcel.ReadString();
			m.Module = parcel.ReadString();
			m.Lecturer = parcel.ReadString();
			m.DateTime = DateTime.FromBinary(parcel.ReadLong());
			ColourKeyParcelable ckp = parcel.ReadParcelable<ColourKeyParcelable>();
			m.ColourKey = ckp.ColourKey;

			return new MetadataParcelable(m);
		}
	}
}
