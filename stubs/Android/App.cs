// Stand-in for Mono.Android's Java.Lang, Java.IO, Android.App, Android.Content, Android.OS,
// Android.Preferences and Android.Net: the application and activity classes the device drives,
// intents, bundles, dialogs, resources and assets, preferences under the device's data folder and
// the device's network state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public virtual void Dispose() { }
	}

	public interface ICharSequence { }
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = path; }
		public string AbsolutePath { get; }
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}
	}
}

// Namespaces the app's files import; each holds a type only so that it exists.
namespace Android.Runtime { enum JniHandleOwnership { DoNotTransfer } }
namespace Android.Locations { class Location { } }
namespace Android.Webkit { class MimeTypeMap { } }

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(Device.AssetsDir, fileName));
	}

	public class Resources : Java.Lang.Object
	{
		public DisplayMetrics DisplayMetrics => new DisplayMetrics { Density = Device.Density, WidthPixels = Device.WidthPx, HeightPixels = Device.HeightPx };
		public int GetDimensionPixelSize(int id) => Device.Dimension(Device.Value("dimen", Device.ResourceName("Dimension", id)));
		public string GetString(int id) => Device.Value("string", Device.ResourceName("String", id));
		public Drawable GetDrawable(int id)
			=> new BitmapDrawable(Bitmap.FromPng(File.ReadAllBytes(System.IO.Path.Combine(Device.ResourcesDir, "drawable", Device.ResourceName("Drawable", id) + ".png"))));
	}
}

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000 }

	public class DialogClickEventArgs : EventArgs { }

	public class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";
		public Resources Resources { get; } = new Resources();
		public AssetManager Assets { get; } = new AssetManager();
		public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(System.IO.Path.Combine(Device.DataDir, "files")).FullName);
		public string GetString(int resId) => Resources.GetString(resId);
		/// <summary>
		/// Any name but the connectivity service gives null in this stub, where Android returns the
		/// matching system service.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name == ConnectivityService ? new ConnectivityManager() : null;
		public void StartActivity(Intent intent) => Device.StartActivity(intent);
	}

	public class Intent : Java.Lang.Object
	{
		public Type Component { get; private set; }
		public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
		public ActivityFlags Flags { get; private set; }

		public Intent() { }
		public Intent(Context context, Type type) { Component = type; }

		public Intent SetClass(Context context, Type type) { Component = type; return this; }
		public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
		public string GetStringExtra(string name) => Extras.TryGetValue(name, out string value) ? value : null;
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

		public override string ToString() => Component.Name + string.Concat(Extras.Select(e => " " + e.Key + "=" + e.Value));
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		bool Commit();
		void Apply();
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	// The default shared preferences, kept in prefs.json in the device's data folder.
	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		static readonly object sync = new object();
		static string FilePath => System.IO.Path.Combine(Device.DataDir, "prefs.json");

		internal static Dictionary<string, string> Load()
			=> File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

		readonly Dictionary<string, string> edits = new Dictionary<string, string>();

		public string GetString(string key, string defValue) { lock (sync) return Load().TryGetValue(key, out string value) ? value : defValue; }
		/// <summary>
		/// Edit hands back this same object, so pending edits live on the preferences instance and
		/// are shared by every editor taken from it; Android gives a fresh editor per call.
		/// </summary>
		public ISharedPreferencesEditor Edit() => this;
		public ISharedPreferencesEditor PutString(string key, string value) { edits[key] = value; return this; }
		/// <summary>
		/// Apply writes the file synchronously here, just as Commit does; Android's Apply updates
		/// memory at once and writes to disk in the background.
		/// </summary>
		public void Apply() => Commit();

		public bool Commit()
		{
			lock (sync)
			{
				var all = Load();
				foreach (var edit in edits) all[edit.Key] = edit.Value;
				edits.Clear();
				Directory.CreateDirectory(Device.DataDir);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
			}
			return true;
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences();
	}
}

namespace Android.Net
{
	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
		public bool IsConnectedOrConnecting { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => Device.Network == "offline" ? null
			: new NetworkInfo { IsConnected = Device.Network == "online", IsConnectedOrConnecting = true };
	}
}

namespace Android.OS
{
	public enum BuildVersionCodes { Lollipop = 21, P = 28 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always reports API level 28 in this stub, whatever the device, where Android reports
			/// the running system's level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void PutInt(string key, int value) => values[key] = value;
		public int GetInt(string key) => values.TryGetValue(key, out object value) ? (int)value : 0;
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Application : Context
	{
		public static Context Context => Device.App;
		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		internal bool resumed;
		internal int themeId;
		internal IMenu menu;

		public Intent Intent { get; set; }
		public Application Application => Device.App;
		public Window Window { get; } = new Window();
		public IWindowManager WindowManager => Window;
		public bool IsFinishing { get; internal set; }

		public void SetContentView(int layoutResID) => Window.Content = LayoutInflater.From(this).Inflate(layoutResID, null);
		public View FindViewById(int id) => Window.Content?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
		/// <summary>
		/// Only records the id for the screen print; unlike Android, no theme is applied to any
		/// view.
		/// </summary>
		public void SetTheme(int resid) => themeId = resid;
		public void RunOnUiThread(Action action) => Device.RunOnUiThread(action);
		public void Finish() => Device.Finish(this);

		public virtual void OnBackPressed() => Finish();
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		internal void PerformCreate(Bundle state) => OnCreate(state);
		internal void PerformRestoreInstanceState(Bundle state) => OnRestoreInstanceState(state);
		internal void PerformSaveInstanceState(Bundle state) => OnSaveInstanceState(state);
		internal virtual void PerformResume() => OnResume();
		internal void PerformPause() => OnPause();
		internal void PerformDestroy() => OnDestroy();
	}

	public class Dialog : Java.Lang.Object
	{
		internal Context Owner;
		public bool IsShowing => Device.Dialogs.Contains(this);
		public void Show() { lock (Device.Dialogs) if (!IsShowing) Device.Dialogs.Add(this); }
		public void Hide() => Dismiss();
		public void Dismiss() { lock (Device.Dialogs) Device.Dialogs.Remove(this); }
	}

	public class ProgressDialog : Dialog
	{
		public ProgressDialog(Context context) { Owner = context; }
		public string Title { get; private set; }
		public string Message { get; private set; }
		public bool Indeterminate { get; set; }
		public void SetTitle(string title) => Title = title;
		public void SetMessage(string message) => Message = message;
		/// <summary>
		/// Ignored here: Back dismisses this dialog regardless, where Android keeps a dialog that
		/// is set not cancelable open on the back key.
		/// </summary>
		public void SetCancelable(bool flag) { }
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public override string ToString() => "progress: " + Title + ": " + Message;
	}
}
