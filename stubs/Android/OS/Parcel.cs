// Stand-in for Android's android.os.Parcel, IParcelable and IParcelableCreator (Xamarin.Android binding): a real in-memory parcel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.OS
{
	[Flags]
	public enum ParcelableWriteFlags
	{
		None = 0,
		ReturnValue = 1
	}

	public interface IParcelable
	{
		int DescribeContents();

		void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
	}

	public interface IParcelableCreator
	{
		Java.Lang.Object CreateFromParcel(Parcel source);

		Java.Lang.Object[] NewArray(int size);
	}

	/// <summary>A sequence of values written in order and read back in the same order.</summary>
	public sealed class Parcel : Java.Lang.Object
	{
		private readonly List<object> m_values = new List<object>();
		private int m_position;

		public static Parcel Obtain()
		{
			// Always a new parcel here; Android takes one from a pool that Recycle returns it to.
			return new Parcel();
		}

		public int DataPosition()
		{
			return m_position;
		}

		public void SetDataPosition(int position)
		{
			// Positions here count written values, not bytes as on Android.
			m_position = position;
		}

		public void Recycle()
		{
			m_values.Clear();
			m_position = 0;
		}

		private T Read<T>()
		{
			if (m_position >= m_values.Count)
				return default(T);
			// Reading a different type from the one written throws InvalidCastException here,
			// where Android reads the raw bytes.
			return (T)m_values[m_position++];
		}

		public void WriteInt(int value) => m_values.Add(value);

		public int ReadInt() => Read<int>();

		public void WriteLong(long value) => m_values.Add(value);

		public long ReadLong() => Read<long>();

		public void WriteFloat(float value) => m_values.Add(value);

		public float ReadFloat() => Read<float>();

		public void WriteDouble(double value) => m_values.Add(value);

		public double ReadDouble() => Read<double>();

		public void WriteByte(sbyte value) => m_values.Add(value);

		public sbyte ReadByte() => Read<sbyte>();

		public void WriteString(string value) => m_values.Add(value);

		public string ReadString() => Read<string>();

		public void WriteBooleanArray(bool[] value) => m_values.Add(value?.ToArray());

		public void ReadBooleanArray(bool[] value)
		{
			bool[] stored = Read<bool[]>();
			if (stored.Length != value.Length)
				throw new InvalidOperationException("bad array length");
			Array.Copy(stored, value, stored.Length);
		}

		public bool[] CreateBooleanArray() => Read<bool[]>()?.ToArray();

		public void WriteByteArray(byte[] value) => m_values.Add(value?.ToArray());

		public byte[] CreateByteArray() => Read<byte[]>()?.ToArray();

		public void WriteIntArray(int[] value) => m_values.Add(value?.ToArray());

		public int[] CreateIntArray() => Read<int[]>()?.ToArray();

		public void WriteStringArray(string[] value) => m_values.Add(value?.ToArray());

		public string[] CreateStringArray() => Read<string[]>()?.ToArray();

		/// <summary>Writes the parcelable's type, then lets it write itself.</summary>
		public void WriteParcelable(IParcelable p, ParcelableWriteFlags flags)
		{
			m_values.Add(p?.GetType().AssemblyQualifiedName);
			p?.WriteToParcel(this, flags);
		}

		public void WriteParcelable(IParcelable p, int flags)
		{
			WriteParcelable(p, (ParcelableWriteFlags)flags);
		}

		/// <summary>Reads the type, finds its CREATOR and has it read the object back.</summary>
		public Java.Lang.Object ReadParcelable(Java.Lang.ClassLoader loader)
		{
			// The class loader is ignored; Android uses it to find the class, while this stub
			// loads the type from the assembly-qualified name that WriteParcelable wrote.
			string typeName = Read<string>();
			if (typeName == null)
				return null;
			return FindCreator(Type.GetType(typeName, true)).CreateFromParcel(this);
		}

		/// <summary>The creator a parcelable type exports as CREATOR (a static method or field marked [ExportField("CREATOR")]).</summary>
		public static IParcelableCreator FindCreator(Type type)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			foreach (MemberInfo member in type.GetMembers(flags))
			{
				Java.Interop.ExportFieldAttribute export = member.GetCustomAttribute<Java.Interop.ExportFieldAttribute>();
				if (export == null || export.Name != "CREATOR")
					continue;
				if (member is MethodInfo method)
					return (IParcelableCreator)method.Invoke(null, null);
				if (member is FieldInfo field)
					return (IParcelableCreator)field.GetValue(null);
			}
			throw new InvalidOperationException("Parcelable has no CREATOR: " + type.FullName);
		}

		/// <summary>A copy of a parcelable made by writing it to a parcel and reading it back, as crossing processes does.</summary>
		public static object Marshal(object value)
		{
			if (value is Android.Content.Intent intent)
				return new Android.Content.Intent(intent);
			if (value is IParcelable p)
			{
				Parcel parcel = new Parcel();
				parcel.WriteParcelable(p, ParcelableWriteFlags.None);
				return parcel.ReadParcelable(null);
			}
			if (value is Bundle b)
				return new Bundle(b);
			if (value is System.Collections.IList list && !(value is Array))
			{
				List<IParcelable> copy = new List<IParcelable>();
				foreach (object o in list)
					copy.Add(Marshal(o) as IParcelable);
				return copy;
			}
			return value;
		}
	}
}
