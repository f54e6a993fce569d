/*
 * Parcelable creator base. NewArray returns a Java object array of the requested size filled with
 * nulls; subclasses implement CreateFromParcel.
 */
using System;
using Android.OS;
using Java.Lang;

using JLObject = Java.Lang.Object;

namespace AudioNote.Platform.Droid.Model
{
	internal abstract class SelletorParcelableCreatorBase : JLObject, IParcelableCreator
	{
		public JLObject[] NewArray(int size)
		{
			return new JLObject[size];
		}

		public abstract JLObject CreateFromParcel(Android.OS.Parcel source);
	}
}
