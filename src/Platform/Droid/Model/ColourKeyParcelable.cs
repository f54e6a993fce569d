/*
 * Parcels a whole ColourKey: its name, the UserEditable and PreDefined flags as a two-element
 * boolean array, then three entry lists in the fixed order chunk, section background, text. Each
 * list is written as its count followed by one nested ColourKeyEntryParcelable per entry. The
 * creator reads the fields back in exactly that sequence into a fresh ColourKey and appends the
 * entries to its lists. Any change to the write order must be mirrored in CreateFromParcel, or
 * every later field is read from the wrong position.
 */
using Android.OS;
using AudioNote.Model;
using AudioNote.Util;
using System;
using System.Collections.Generic;

namespace AudioNote.Platform.Droid.Model
{
    internal class ColourKeyParcelable : SelletorParcelableBase
    {
        private ColourKey m_colourKey;

        public ColourKey ColourKey { get { return m_colourKey; } }

        [Java.Interop.ExportField("CREATOR")]
        public static ColourKeyParcelableCreator InitializeCreator()
        {
            return new ColourKeyParcelableCreator();
        }

        /// <summary>
        /// A null key is refused here, so WriteToParcel can dereference m_colourKey without checks.
        /// </summary>
        public ColourKeyParcelable(ColourKey colourKey)
        {
            if (colourKey == null)
                throw new ArgumentNullException(nameof(colourKey));
            m_colourKey = colourKey;
        }

        public override void WriteToParcel(Parcel parcel, ParcelableWriteFlags flags)
        {
            parcel.WriteString(m_colourKey.Name);
            parcel.WriteBooleanArray(new bool[] { m_colourKey.UserEditable,
                                                  m_colourKey.PreDefined });

            WriteColourKeyEntryList(m_colourKey.ChunkColours, parcel);
            WriteColourKeyEntryList(m_colourKey.SectionBGColours, parcel);
            WriteColourKeyEntryList(m_colourKey.TextColours, parcel);
        }

        private void WriteColourKeyEntryList(System.Collections.Generic.IList<ColourKeyEntry> list,
                                             Parcel parcel)
        {
            // The count goes first so the reader knows how many nested parcelables follow; a
            // two-entry list writes 2, entry, entry.
            parcel.WriteInt(list.Count);
            foreach (ColourKeyEntry entry in list)
            {
                ColourKeyEntryParcelable entryParcel = new ColourKeyEntryParcelable(entry);
                parcel.WriteParcelable(entryParcel, 0);
            }
        }
    }

    internal class ColourKeyParcelableCreator : SelletorParcelableCreatorBase
    {
        public override Java.Lang.Object CreateFromParcel(Parcel parcel)
        {
            ColourKey ck = new ColourKey();
            ck.Name = parcel.ReadString();

            // Sized to match the two flags written: index 0 is UserEditable and index 1 is
            // PreDefined.
            bool[] keySettings = new bool[2];
            parcel.ReadBooleanArray(keySettings);
            ck.UserEditable = keySettings[0];
            ck.PreDefined = keySettings[1];

            ReadColourKeyEntryList(ck.ChunkColours, parcel);
            ReadColourKeyEntryList(ck.SectionBGColours, parcel);
            ReadColourKeyEntryList(ck.TextColours, parcel);

            return new ColourKeyParcelable(ck);
        }

        /// <summary>
        /// Appends to the given list rather than replacing it, so entries land after whatever the
        /// new ColourKey's list already holds.
        /// </summary>
        private void ReadColourKeyEntryList(System.Collections.Generic.IList<ColourKeyEntry> list,
                                            Parcel parcel)
        {
            ColourKeyEntry entry = new ColourKeyEntry();
            ColourKeyEntryParcelable parcelableEntry = new ColourKeyEntryParcelable(entry);
            Java.Lang.ClassLoader classLoader = parcelableEntry.Class.ClassLoader;
            int nEntries = parcel.ReadInt();
            // A zero count means no entries follow, so nothing further is read for this list and
            // the next list's count is the next value in the parcel.
            if (nEntries <= 0)
                return;

            for (int i = 0; i < nEntries; ++i)
            {
                parcelableEntry = parcel.ReadParcelable<ColourKeyEntryParcelable>();
                list.Add(parcelableEntry.ColourKeyEntry);
            }
        }
    }
}
