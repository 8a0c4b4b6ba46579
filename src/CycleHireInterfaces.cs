/*
 * Declares shared contracts and enums with no behaviour of their own. It covers a delegate for
 * drawer-change events, two enums, a bucket that holds INode items, the node-store binding state
 * an activity keeps, and the dialog, progress, screen-metrics and session operations that
 * ICoreActivity implementers provide.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Graphics;
using Core.Node;

namespace Core
{
	public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);

	public enum FlashType
	{
		Basic,
		TwoTone,
		TwoTone_Gen2,
		MidelixNumeric,
		TwoTone_Numeric
	}

	public enum IteratorType
	{
		SecureWalletItems,
		NoSecureWalletItems,
		Vouchers,
		NoVouchers,
		ActiveVouchers,
		NoActiveVouchers,
		AvailableVouchers,
		NoAvailableVouchers,
		ExpiredVouchers,
		NoExpiredVouchers,
		TicketTransferAvailable,
		NoTicketTransferAvailable,
		NoActiveOrAvailableVouchers
	}

	public interface IBucket
	{
		string Name { get; set; }

		string ID { get; set; }

		/// <summary>
		/// The list has a public setter as well as AddItem and removeItem, so callers can change
		/// the items without going through those two methods.
		/// </summary>
		List<INode> Items { get; set; }

		string ToXml();

		void AddItem(INode item);

		void removeItem(string ID);

		/// <summary>
		/// There are two TotalValue overloads, one taking an INode and one taking nothing; what
		/// each sums is up to the implementer.
		/// </summary>
		float TotalValue(INode node);

		float TotalValue();

		int Count();
	}

	public interface INodeStoreActivity
	{
		bool nodeStoreIsBound { get; set; }
		NodeStoreBinder nodeStoreBinder { get; set; }
		NodeStoreServiceConnection nodeStoreServiceConnection { get; set; }
	}

	public interface ICoreActivity
	{
		NodeStore NodeStore { get; }
		IDictionary<string, Bitmap> BitmapCache { get;}

		bool activityCreated { get; set; }
		string activityRefTrackingID { get; set; }
		bool activityIsPaused { get; set; }

		/// <summary>
		/// finish is optional and defaults to true, so a call with two arguments passes true.
		/// </summary>
		void ShowDialog(string title, string msg, bool finish = true);

		void ShowToast(string msg);

		string GetString(int ResId);

		
		/// <summary>
		/// The four ShowProgress overloads differ only in whether a title and a cancelable flag are
		/// given; HideProgress takes no arguments.
		/// </summary>
		void ShowProgress(string Message, string Title);
		void ShowProgress(string Message);
		void ShowProgress(string Message, string Title, bool IsCancelable);
		void ShowProgress(string Message, bool IsCancelable);
		void HideProgress();
		void FinishActivity();
		void GetMetrics();
		float activityWidthPx { get; set; }
		float activityDensity { get; set; }
		float activityWidthDp { get; set; }
		float activityHeightDp { get; set; }
		void SessionReset();
		void SessionResetVouchers();
		void SessionExpireVouchers(string voucherIDs);
		void ShowSessionReset(bool emptySessionResetDisplayMsg);
		void ShowBlockingDialog(string msg);
		void ShowBlockWarningDialog(string msg);
		void HideBlockingDialog();
		void RefreshView();
	}
}
