/*
 * Base class for the device tests: before each test it restores the server data folder from the
 * test output's serverdata copy, starts one shared NodeServer the first time, and boots the device
 * on its own data folder. Start turns key=value strings into activity extras and waits for idle,
 * and ScreenWith waits for printed texts. Every test uses the same folder, port and static Device,
 * so parallel runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
	// Each test gets a fresh stand-in device and a fresh copy of the server stand-in's data.
	public abstract class DeviceTest : IDisposable
	{
		protected static readonly string ServerData = Path.Combine(Path.GetTempPath(), "core-tests-server");
		/// <summary>
		/// One server serves the whole run; it reads its files on each request, so recopying the
		/// folder under it is enough.
		/// </summary>
		static Server.NodeServer server;
		protected readonly string DeviceData = Path.Combine(Path.GetTempPath(), "core-tests-device-" + Guid.NewGuid());

		protected DeviceTest()
		{
			// Deleting first undoes any files a previous test changed or removed.
			if (Directory.Exists(ServerData)) Directory.Delete(ServerData, true);
			// The images folder is made here because File.Copy does not create folders.
			Directory.CreateDirectory(Path.Combine(ServerData, "images"));
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "serverdata"), "*", SearchOption.AllDirectories))
				File.Copy(file, Path.Combine(ServerData, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "serverdata"), file)));
			if (server == null)
			{
				server = new Server.NodeServer(ServerData, 8765);
				server.Start();
			}
			Device.Boot(typeof(CoreApplication).Assembly, DeviceData);
		}

		protected static CoreApplication App => (CoreApplication)Device.App;
		protected static T Current<T>() where T : Activity => (T)Device.Current;

		protected static void Start(string activity, params string[] extras)
		{
			// Each extra is split on '='; only the text between the first and second '=' becomes
			// the value.
			Device.Start(activity, extras.Select(e => e.Split('=')).ToDictionary(e => e[0], e => e[1]));
			Device.WaitIdle();
		}

		// Waits until the screen prints since the call hold every text, and returns the last print.
		protected static string ScreenWith(params string[] texts)
		{
			string seen = "", last = "";
			// Every print is added to seen, so a text that showed and then went away still counts;
			// the wait gives up after 8000 ms.
			Device.WaitFor(() => texts.All((seen += last = Device.Print()).Contains), 8000);
			// The wait's result is ignored; these asserts name the missing text and show the last
			// print.
			foreach (string text in texts) Assert.True(seen.Contains(text), text + " not in:\n" + last);
			return last;
		}

		public void Dispose()
		{
			Device.Boot(typeof(CoreApplication).Assembly, DeviceData);
			// A failed delete is ignored so cleanup cannot fail the test.
			try { Directory.Delete(DeviceData, true); } catch (IOException) { }
		}
	}
}
