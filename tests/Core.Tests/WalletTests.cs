using System.IO;
using System.Linq;
using Android.App;
using Xunit;

namespace Core.Tests
{
	public class WalletTests : DeviceTest
	{
		const string Active = ",\"Activated\":\"2026-01-01T00:00:00Z\",\"Expiry\":\"2099-01-01T00:00:00Z\"";
		const string Expired = ",\"Expiry\":\"2025-01-01T00:00:00Z\"";

		static string Voucher(string id, string fields = "") => "{\"ID\":\"" + id + "\",\"Type\":\"Voucher\",\"Name\":\"" + id + "\"" + fields + "}";

		void StoreVouchers(params string[] vouchers)
		{
			Directory.CreateDirectory(Path.Combine(DeviceData, "files"));
			File.WriteAllText(Path.Combine(DeviceData, "files", "nodestore.json"), "[" + string.Join(",", vouchers) + "]");
		}

		void StartSignedIn(params string[] extras)
		{
			Device.SetPref("AuthHeader", "x");
			Start("TicketWalletActivity", extras);
		}

		[Fact]
		public void OpensSignedInWithCountedTabsStyledHeaderAndTiles()
		{
			StoreVouchers(Voucher("pass", Active), Voucher("day"), Voucher("single"), Voucher("weekly", Expired), Voucher("return", ",\"ForceExpired\":\"true\""));
			StartSignedIn();
			ScreenWith("TicketWalletActivity theme=TicketWalletActivity secure", "Toolbar #toolbar bg=#FF1565C0", "\"Tickets and vouchers\" fg=#FFFFEB3B font=HeaderFont.ttf",
				"\"Active (1)\" fg=#FFFFEB3B", "\"Available (2)\" fg=#FFFFFFFF", "\"Expired (2)\" fg=#FFFFFFFF", "TextView \"pass\"");
		}
	}
}
