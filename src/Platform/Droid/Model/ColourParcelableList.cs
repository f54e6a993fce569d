/*
 * List of ColourParcelable values that can be built from parcelables or plain colours and turned
 * back into a List<Color>, keeping the order of the items.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace AudioNote.Platform.Droid.Model
{
    //
    // List versions of parcelables that are compatible
    // with streaming over Android's parcelling classes.
    //
    class ColourParcelableList : List<ColourParcelable>
    {
        public ColourParcelableList() : base() { }
        public ColourParcelableList(int capacity) : base(capacity) { }
        public ColourParcelableList(IEnumerable<ColourParcelable> collection) : base(collection) { }
        /// <summary>
        /// Untyped sequences are filtered: ColourParcelable items are kept as they are, boxed Color
        /// items are wrapped, and anything else, including null, is skipped. For example, {a
        /// ColourParcelable, Color.Red, "x"} yields two items.
        /// </summary>
        public ColourParcelableList(System.Collections.IEnumerable collection) : base()
        {
            foreach (var v in collection)
            {
                if (v is ColourParcelable)
                    Add(v as ColourParcelable);
                else if (v is System.Drawing.Color)
                {
                    System.Drawing.Color col = (System.Drawing.Color)v;
                    ColourParcelable cp = new ColourParcelable(col);
                    Add(cp);
                }
            }
        }

        /// <summary>
        /// A typed IEnumerable&lt;Color&gt; binds to this overload rather than the untyped one;
        /// Count() presizes the list before the loop walks the source.
        /// </summary>
        public ColourParcelableList(IEnumerable<System.Drawing.Color> collection) : base(collection.Count())
        {
            foreach (var v in collection)
            {
                ColourParcelable cp = new ColourParcelable(v);
                Add(cp);
            }
        }

        public List<System.Drawing.Color> ToColorList()
        {
            List<System.Drawing.Color> list = new List<System.Drawing.Color>(Count);
            foreach (var v in this)
                list.Add(v.Colour);
            return list;
        }
    }


}
