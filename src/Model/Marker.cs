/*
 * Coloured marker at a time offset within a Chunk that carries extension records. Changes to
 * Colour and TimeWithinChunk are reported through NotifyPropertyChanged with a Tags value and the
 * old and new values. Owner and index are set only by the containing list, through the explicit
 * IListItem methods.
 */
using System;
using System.Drawing;
using AudioNote.Util;
using AudioNote.Util.Undo;

namespace AudioNote.Model
{
    internal class Marker : UndoableObject, System.ICloneable, IListItem
    {
        private Chunk owner;

        /// <summary>
        /// Stays -1, with a null owner, until a list calls SetIndex and SetOwner.
        /// </summary>
        private int index;

        private Color colour;

        private TimeUnit timeWithinChunk;

        private ExtRecords extData;


        public Chunk Owner
        {
            get { return owner; }
        }

        public int Index
        {
            get { return index; }
        }

        [Tag(Tags.Colour)]
        public Color Colour
        {
            get { return colour; }
            set
            {
                // Assigning the current value raises no notification.
                if (colour != value)
                {
                    Color oldValue = colour;
                    colour = value;
                    NotifyPropertyChanged(Tags.Colour, oldValue, colour);
                }
            }
        }

        [Tag(Tags.TimeWithinChunk)]
        public TimeUnit TimeWithinChunk
        {
            get { return timeWithinChunk; }
            set
            {
                if (timeWithinChunk != value)
                {
                    TimeUnit oldValue = timeWithinChunk;
                    timeWithinChunk = value;
                    NotifyPropertyChanged(Tags.TimeWithinChunk, oldValue, timeWithinChunk);
                }
            }
        }

        public ExtRecords ExtendedData
        {
            get { return extData; }
        }



        public enum Tags
        {
            Colour, TimeWithinChunk
        }


        public Marker(Color colour, TimeUnit timeWithinChunk)
        {
            this.owner = null;
            this.index = -1;
            this.colour = colour;
            this.timeWithinChunk = timeWithinChunk;
            this.extData = new ExtRecords();
        }





        /// <summary>
        /// The clone gets copies of the extension arrays and starts unowned with index -1; owner
        /// and index are not carried over.
        /// </summary>
        public object Clone()
        {
            Marker clone = new Marker(Colour, TimeWithinChunk);
            clone.extData = new ExtRecords(this.extData);

            return clone;
        }

        public bool HasExtendedData(bool includeAll)
        {
            return extData.HasExtendedData(includeAll);
        }







        void IListItem.SetIndex(int index)
        {
            this.index = index;
        }

        void IListItem.SetOwner(object owner)
        {
            // An owner that is not a Chunk is stored as null.
            this.owner = owner as Chunk;
        }
    }
}
