// Stand-in for Xamarin.Android's Android.Runtime namespace: handle ownership, IJavaObject and the binding attributes.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }

		public bool Conditional { get; set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		/// <summary>
		/// This stub drops signature and connector, while Xamarin's attribute keeps both as
		/// properties.
		/// </summary>
		public RegisterAttribute(string name, string signature, string connector)
		{
			Name = name;
		}

		public string Name { get; }

		public bool DoNotGenerateAcw { get; set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
