/*
 * Reads and writes string settings in the default shared preferences, and stores the ticket lists
 * as JSON strings under fixed keys.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Preferences;
using Newtonsoft.Json;

namespace Core
{
	/// <summary>
	/// The app's settings, kept in the device's default shared preferences. An unset setting reads as "".
	/// </summary>
	public static class Settings
	{
		public static string GetSetting(Context context, string key)
		{
			return PreferenceManager.GetDefaultSharedPreferences(context).GetString(key, "");
		}

		public static void SaveSetting(Context context, string key, string value)
		{
			// Commit writes to storage before returning, so a setting read straight afterwards
			// sees the new value.
			PreferenceManager.GetDefaultSharedPreferences(context).Edit().PutString(key, value).Commit();
		}

		public static void SerializeActivatedTickets(Context context, Dictionary<string, Dictionary<string, string>> activatedTickets)
		{
			// CoreApplication.OnCreate parses this same key back into its ActivatedTickets at
			// start.
			SaveSetting(context, "ActivatedTickets", JsonConvert.SerializeObject(activatedTickets));
		}

		public static void SerializeTicketsLastDisplayed(Context context, List<string> ticketsLastDisplayed)
		{
			SaveSetting(context, "TicketsLastDisplayed", JsonConvert.SerializeObject(ticketsLastDisplayed));
		}
	}
}
