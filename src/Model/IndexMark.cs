/*
 * Text label at a point in time; ordering uses the time alone, while equality and hashing use both
 * time and text.
 */
using System;

namespace AudioNote.Model
{
    internal class IndexMark : IComparable<IndexMark>
    {
        public TimeUnit Time { get; set; }
        public string Text { get; set; }

        public IndexMark(TimeUnit time, string text)
        {
            Time = time;
            Text = text;
        }

        public override bool Equals(object obj)
        {
            IndexMark IndexMarkObj = obj as IndexMark;
            if (IndexMarkObj == null)
            {
                return false;
            }
            return IndexMarkObj.Time == this.Time && IndexMarkObj.Text == this.Text;
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode() ^ Time.GetHashCode();
        }

        /// <summary>
        /// Two marks at the same time with different text compare as 0 yet are not Equal.
        /// </summary>
        public int CompareTo(IndexMark other)
        {
            return Time.CompareTo(other.Time);
        }
    }
}
