using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace AudioNote.Tests
{
	/// <summary>
	/// Gives this test run its own device data folder (the app's files, preferences, recordings and recovery file),
	/// so runs that happen at the same time on one machine don't see each other's recordings.
	/// </summary>
	static class TestDevice
	{
		/// <summary>
		/// Runs once, before any test in the assembly, so the app sees the folder from its first
		/// start.
		/// </summary>
		[ModuleInitializer]
		internal static void UseOwnDataFolder()
		{
			// A folder already set in the environment is kept.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR")))
			{
				Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "an-tests-" + Guid.NewGuid().ToString("N")));
			}
		}
	}
}
