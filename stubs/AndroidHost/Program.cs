// The host: a console program that plays the Android device for the app. It creates the app's Application, starts the
// launcher activity (or the activity named on the command line, as `am start` would), then reads commands from
// standard input, one a line, acts on the screen, runs the UI loop and prints the screen after each. EOF ends it.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

namespace AndroidHost
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			Console.OutputEncoding = System.Text.Encoding.UTF8;
			Looper.Prepare();
			Device.LoadAppAssemblies();
			Type activity = args.Length > 0 ? Host.FindActivity(args[0]) : Device.MainLauncher;
			if (activity == null)
			{
				Console.WriteLine(args.Length > 0 ? "error: the app has no activity " + args[0] : "error: the app has no activity marked MainLauncher = true");
				return 1;
			}
			Host host = new Host(Console.Out);
			host.Start(FindApplication(), activity);
			string line;
			while ((line = Console.ReadLine()) != null)
				host.Execute(line);
			Console.Out.Flush();
			// The app's background threads (recorder, servers) end with the process, as when the system kills the app.
			System.Environment.Exit(0);
			return 0;
		}

		/// <summary>The app's own Application subclass (the one the manifest would name: marked [Application], else the only subclass), or null.</summary>
		private static Type FindApplication()
		{
			Type[] types = Device.AppTypes().Where(t => typeof(Application).IsAssignableFrom(t) && t != typeof(Application) && !t.IsAbstract
				&& t.Assembly != typeof(Application).Assembly).ToArray();
			return types.FirstOrDefault(t => t.GetCustomAttributes().Any(a => a.GetType().Name == "ApplicationAttribute")) ?? types.FirstOrDefault();
		}
	}
}
