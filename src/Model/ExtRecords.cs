/*
 * Map from one-byte record keys to byte arrays, with copying and a check for whether any records
 * are present.
 */
using System;
using System.Collections.Generic;

namespace AudioNote.Model
{
    internal class ExtRecords : Dictionary<byte, byte[]>, ICloneable
    {

        public ExtRecords()
            : base()
        {
        }
        
        public ExtRecords(Dictionary<byte, byte[]> data)
            : this()
        {
            foreach (KeyValuePair<byte, byte[]> item in data)
            {
                // Each array is cloned, so the new map shares no arrays with data.
                this[item.Key] = (byte[])item.Value.Clone();
            }
        }



		/// <summary>
		/// With includeAll false, keys with the top bit set are ignored: keys 0x81 and 0x05 give
		/// true, while 0x81 alone gives false.
		/// </summary>
		public bool HasExtendedData(bool includeAll)
		{
            if (includeAll)
            {
                return this.Count > 0;
            }
            else
            {
                foreach (byte b in this.Keys)
                {
                    if ((b & 0x80) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
		}




        public void CopyFrom(ExtRecords otherObj)
        {
            this.Clear();

            foreach (KeyValuePair<byte, byte[]> item in otherObj)
            {
                // Unlike the copying constructor, this stores the arrays by reference, so they are
                // shared with otherObj.
                this[item.Key] = item.Value;
            }
        }

        public object Clone()
        {
            return new ExtRecords(this);
        }
    }
}
