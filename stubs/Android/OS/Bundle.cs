// Stand-in for Android's android.os.Bundle (Xamarin.Android binding): a key/value store that copies parcelables through a Parcel.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object, IParcelable
	{
		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		/// <summary>A copy; parcelables in it are copied through a parcel.</summary>
		public Bundle(Bundle other)
		{
			// Android's copy constructor is shallow and shares the values; this stub copies each
			// value through Parcel.Marshal, so parcelables come back as new objects.
			if (other != null)
				foreach (KeyValuePair<string, object> pair in other.m_values)
					m_values[pair.Key] = Parcel.Marshal(pair.Value);
		}

		public ICollection<string> KeySet() => m_values.Keys;

		public int Size() => m_values.Count;

		public bool IsEmpty => m_values.Count == 0;

		public bool ContainsKey(string key) => key != null && m_values.ContainsKey(key);

		public void Remove(string key) => m_values.Remove(key);

		public void Clear() => m_values.Clear();

		public void PutAll(Bundle other)
		{
			foreach (KeyValuePair<string, object> pair in other.m_values)
				m_values[pair.Key] = pair.Value;
		}

		internal void Put(string key, object value) => m_values[key] = value;

		public object Get(string key) => m_values.TryGetValue(key, out object v) ? v : null;

		private T Get<T>(string key, T defaultValue)
		{
			return m_values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		public void PutBoolean(string key, bool value) => m_values[key] = value;

		public bool GetBoolean(string key) => Get(key, false);

		public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

		public void PutInt(string key, int value) => m_values[key] = value;

		public int GetInt(string key) => Get(key, 0);

		public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

		public void PutLong(string key, long value) => m_values[key] = value;

		public long GetLong(string key) => Get(key, 0L);

		public long GetLong(string key, long defaultValue) => Get(key, defaultValue);

		public void PutFloat(string key, float value) => m_values[key] = value;

		public float GetFloat(string key) => Get(key, 0f);

		public void PutDouble(string key, double value) => m_values[key] = value;

		public double GetDouble(string key) => Get(key, 0d);

		public void PutString(string key, string value) => m_values[key] = value;

		public string GetString(string key) => Get<string>(key, null);

		public string GetString(string key, string defaultValue) => Get(key, defaultValue);

		public void PutStringArray(string key, string[] value) => m_values[key] = value;

		public string[] GetStringArray(string key) => Get<string[]>(key, null);

		public void PutIntArray(string key, int[] value) => m_values[key] = value;

		public int[] GetIntArray(string key) => Get<int[]>(key, null);

		public void PutStringArrayList(string key, IList<string> value) => m_values[key] = value;

		public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);

		public void PutParcelable(string key, IParcelable value) => m_values[key] = value;

		public Java.Lang.Object GetParcelable(string key) => Get<object>(key, null) as Java.Lang.Object;

		public T GetParcelable<T>(string key, Java.Lang.Class clazz) where T : class => Get<object>(key, null) as T;

		public void PutParcelableArrayList(string key, IList<IParcelable> value) => m_values[key] = value;

		public IList GetParcelableArrayList(string key) => Get<object>(key, null) as IList;

		public void PutBundle(string key, Bundle value) => m_values[key] = value;

		public Bundle GetBundle(string key) => Get<Bundle>(key, null);

		public void PutSerializable(string key, object value) => m_values[key] = value;

		public int DescribeContents() => 0;

		public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
		{
			// Android can write a Bundle into a Parcel; this stub always throws.
			throw new NotSupportedException("A Bundle is copied with new Bundle(bundle).");
		}
	}
}
