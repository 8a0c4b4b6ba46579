using System;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Core.Node;

namespace Core
{
	public static class Utilities
	{
		public enum DeviceConnectionStatus
		{
			Online,
			Connecting,
			Offline
		}

		public static void ConsoleLog(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
		}

		public static DeviceConnectionStatus DeviceIsConnected(Context context)
		{
			NetworkInfo networkInfo = ((ConnectivityManager)context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
			if (networkInfo == null)
			{
				return DeviceConnectionStatus.Offline;
			}
			return networkInfo.IsConnected ? DeviceConnectionStatus.Online : networkInfo.IsConnectedOrConnecting ? DeviceConnectionStatus.Connecting : DeviceConnectionStatus.Offline;
		}

		/// <summary>
		/// The store's available vouchers (not expired, not activated) tagged Ticket_AutoActivate are
		/// activated now, on this device.
		/// </summary>
		public static void AutoActivateVouchers(CoreApplication app)
		{
			foreach (Voucher voucher in app.NodeStore.Tickets().OfType<Voucher>().Where(v => !v.IsExpired(DateTime.UtcNow) && v.Activated == DateTime.MinValue && v.Tags.ContainsKey("Ticket_AutoActivate")))
			{
				voucher["Activated"] = DateTime.UtcNow.ToString("u");
				voucher[Voucher.ActivatedOnDevice] = "true";
			}
		}

		public static Color GetColorFromHexString(string hex)
		{
			return Color.ParseColor(hex.StartsWith("#") ? hex : "#" + hex);
		}
	}
}

namespace mobi.velrivo.utilities
{
	public static class StringExtensions
	{
		/// <summary>
		/// Parses a date-time as UTC unless it names its own offset. Throws on text it can't parse.
		/// </summary>
		public static DateTime ToUTCDateTime(this string value)
		{
			return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}
	}
}
