/*
 * Parcelable base that reports no special contents (0) and leaves writing the fields to each
 * subclass.
 */
using Android.OS;
using System;
using Java.Lang;

using JLObject = Java.Lang.Object;

namespace AudioNote.Platform.Droid.Model
{
	internal abstract class SelletorParcelableBase : JLObject, IParcelable
	{
		public int DescribeContents()
		{
			return 0;
		}

		public abstract void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
	}
}
