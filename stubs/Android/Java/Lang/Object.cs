// Stand-in for Java's java.lang.Object, String, Class, ClassLoader, Runnable (IRunnable) and CharSequence (Xamarin.Android binding).
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
	/// <summary>Base of every platform object; holds a .NET value when it wraps one (strings, numbers).</summary>
	public class Object : IDisposable
	{
		internal object m_value;

		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
		}

		/// <summary>
		/// The handle is always zero, because no JNI object stands behind any instance.
		/// </summary>
		public IntPtr Handle => IntPtr.Zero;

		public Class Class => new Class(GetType());

		public virtual void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public override string ToString()
		{
			return m_value != null ? m_value.ToString() : base.ToString();
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new String(value);
		}

		public static implicit operator Object(int value)
		{
			return new Object { m_value = value };
		}

		public static implicit operator Object(long value)
		{
			return new Object { m_value = value };
		}

		public static implicit operator Object(bool value)
		{
			return new Object { m_value = value };
		}

		public static explicit operator string(Object value)
		{
			return value?.ToString();
		}

		public static explicit operator int(Object value)
		{
			return Convert.ToInt32(value.m_value);
		}

		public static explicit operator long(Object value)
		{
			return Convert.ToInt64(value.m_value);
		}

		public static explicit operator bool(Object value)
		{
			return Convert.ToBoolean(value.m_value);
		}

		public override bool Equals(object obj)
		{
			if (m_value != null && obj is Object other)
				return m_value.Equals(other.m_value);
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return m_value != null ? m_value.GetHashCode() : base.GetHashCode();
		}
	}

	public interface ICharSequence
	{
		int Length();
		string ToString();
	}

	public sealed class String : Object, ICharSequence
	{
		public String(string value)
		{
			m_value = value ?? "";
		}

		public int Length()
		{
			return ((string)m_value).Length;
		}
	}

	public interface IRunnable
	{
		void Run();
	}

	public class ClassLoader : Object
	{
	}

	/// <summary>A .NET type seen as a Java class.</summary>
	public sealed class Class : Object
	{
		public Class(Type type)
		{
			Type = type;
		}

		public Type Type { get; }

		public ClassLoader ClassLoader => new ClassLoader();

		public string Name => Type.FullName;

		public static Class FromType(Type type)
		{
			return new Class(type);
		}

		public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
		{
			Type[] types = parameterTypes.Select(c => c.Type).ToArray();
			// The fallback takes the first method whose name matches ignoring case, with any
			// parameters; Java throws NoSuchMethodException unless both the name and the parameter
			// types match exactly.
			MethodInfo method = Type.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, types, null)
				?? Type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
			if (method == null)
				throw new MissingMethodException(Type.FullName, name);
			return new Reflect.Method(method);
		}
	}
}

namespace Java.Lang.Reflect
{
	/// <summary>A method found by reflection.</summary>
	public sealed class Method : Java.Lang.Object
	{
		private readonly MethodInfo m_method;

		public Method(MethodInfo method)
		{
			m_method = method;
		}

		public bool Accessible { get; set; }

		public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
		{
			object[] values = args.Select(a => a?.m_value ?? (object)a).ToArray();
			// Accessible is never consulted, so non-public methods are called whether or not it
			// was set; Java throws IllegalAccessException in that case.
			object result = m_method.Invoke(obj, values);
			return result as Java.Lang.Object ?? (result == null ? null : new Java.Lang.Object { m_value = result });
		}
	}
}
