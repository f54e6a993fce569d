using System;
using System.IO;

namespace AudioNote.Util
{
	/// <summary>
	/// The folder holding the user's application data (preferences, logs).
	/// </summary>
	internal static class UserData
	{
		/// <summary>
		/// Gets the path of the data folder: "Audio Notetaker" in the platform's roaming data folder
		/// (<see cref="PlatformUtilsBase.RoamingDataDirBase"/>).
		/// </summary>
		public static string DataDirectory
		{
			get
			{
				return Path.Combine(PlatformUtilsBase.SharedInstance.RoamingDataDirBase, "Audio Notetaker");
			}
		}

		/// <summary>
		/// Creates the data folder if it doesn't exist.
		/// </summary>
		public static void CreateDataDir()
		{
			Directory.CreateDirectory(DataDirectory);
		}
	}
}
