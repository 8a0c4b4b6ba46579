/*
 * Holds the state that every screen reaches by casting its Application: the server address, theme,
 * header styles, strings, node store, voucher lists, activated tickets and form values. OnCreate
 * fills most of it in order: it reads settings.json and strings.json from the assets, loads the
 * node store from its file cache, then restores the activated tickets saved in the preferences.
 * Fields read from the settings are therefore set only once OnCreate has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Core.Node;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core
{
	public enum ActionBarTheme
	{
		Dark,
		Light
	}

	/// <summary>
	/// Header styles from the settings asset; unset values leave the screens' white and black fallbacks.
	/// </summary>
	public class RootActivityStyles
	{
		public string styleHeaderBackgroundColor;
		public string styleHeaderForegroundColor;
		public string styleHeaderFontName;
	}

	public class ClientActions
	{
		public string SessionDisplayMsg;
		/// <summary>
		/// Starts at the Unix epoch, so the first voucher download asks the server for every
		/// voucher changed since 1970.
		/// </summary>
		public DateTime LastTicketDownloadTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

	/// <summary>
	/// The English text for each key, from the strings asset. A key without text is shown as itself.
	/// </summary>
	public class Localisation
	{
		readonly Dictionary<string, string> strings;

		public Localisation(Dictionary<string, string> strings)
		{
			this.strings = strings;
		}

		public string GetStringWithKey(string key)
		{
			return strings.TryGetValue(key, out string text) ? text : key;
		}
	}

	/// <summary>
	/// The app's state shared by every screen. OnCreate loads the settings asset, the node store's
	/// cache and the activated tickets saved in the preferences.
	/// </summary>
	public class CoreApplication : Application
	{
		public NodeStore NodeStore = new NodeStore();
		public string ServerAddress;
		public string RuntimeAuthHeader;
		public bool AllowScreenCapture;
		public ActionBarTheme DefaultActionBarTheme;
		public RootActivityStyles rootActivityStyles;
		public Localisation Localisation;
		public ClientActions ClientActions = new ClientActions();
		public List<Voucher> ListActiveVouchers = new List<Voucher>();
		public List<Voucher> ListAvailableVouchers = new List<Voucher>();
		public List<Voucher> ListExpiredVouchers = new List<Voucher>();
		public List<string> TicketsLastDisplayed = new List<string>();
		/// <summary>
		/// Keyed by voucher ID; expiring a voucher in the node store removes its entry here.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> ActivatedTickets = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, string> FormValues = new Dictionary<string, string>();
		public List<ICoreActivity> ActivityReferenceTracker = new List<ICoreActivity>();
		public Activity CurrentActivity;
		public string PostLoginInternalAction;
		public bool ReturnToRoot;
		public bool ResetTicketsOnResume;
		public bool AppIsExitting;
		public System.Timers.Timer AppIdleTimeout;
		public int AppIdleCount;

		public override void OnCreate()
		{
			base.OnCreate();
			JObject settings = JObject.Parse(ReadAsset("settings.json"));
			ServerAddress = (string)settings["ServerAddress"];
			AllowScreenCapture = (bool)settings["AllowScreenCapture"];
			// Any other value, including a missing one, gives Dark.
			DefaultActionBarTheme = (string)settings["ActionBarTheme"] == "Light" ? ActionBarTheme.Light : ActionBarTheme.Dark;
			// The JSON object's properties are matched to the public fields by name, so a key such
			// as styleHeaderBackgroundColor must keep that spelling.
			rootActivityStyles = settings["rootActivityStyles"].ToObject<RootActivityStyles>();
			Localisation = new Localisation(JsonConvert.DeserializeObject<Dictionary<string, string>>(ReadAsset("strings.json")));

			NodeStore.LoadFromCache();
			string savedActivatedTickets = Settings.GetSetting(this, "ActivatedTickets");
			// An unset preference reads as "", so on a first start the empty dictionary from the
			// field initializer stays in place.
			if (!string.IsNullOrEmpty(savedActivatedTickets))
			{
				ActivatedTickets = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(savedActivatedTickets);
			}
		}

		public void ResetAppIdleCount()
		{
			AppIdleCount = 0;
		}

		string ReadAsset(string fileName)
		{
			// Disposing the reader also closes the asset stream it wraps.
			using (StreamReader reader = new StreamReader(Assets.Open(fileName)))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
