using System;

namespace AudioNote
{
	static class BuildInfo
	{

		public const int	LICENSING_PRODUCT_ID = 1;

		public static String BuiltByUser
		{
			get
			{
				return "runner";
			}
		}

		public static String Revision
		{
			get
			{
				return "e38cb249c060e457b613253e6311a3e66c1e7648";
			}
		}

		public static String RevisionAbbrev
		{
			get
			{
				return "e38cb249c";
			}
		}


		public const bool IsDebugBuild = false;

		public static DateTime BuildDateTime
		{
			get
			{
				return new DateTime(2025,7,10,9,7,22,0,DateTimeKind.Utc);
			}
		}

		public static string ReleaseType
		{
			get
			{
				return "";
			}
		}

		public static string BuildType
		{
			get
			{
#if DEBUG
				return "Debug";
#else
				return "Release";
#endif
			}
		}

		public static Version AssemblyVersion
		{
			get
			{
				var assemblyForThisCode = typeof(BuildInfo).Assembly;
				return assemblyForThisCode.GetName().Version;
			}
		}

		public static string CONFIG_VER = "1.0";
	}

}
