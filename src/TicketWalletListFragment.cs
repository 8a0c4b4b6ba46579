/*
 * Fills a page with one child fragment per voucher. The fragments are added to the inflated
 * LinearLayout in one child-fragment transaction and kept in a list, so that a later transaction
 * can remove them. OnCreateView inflates the layout before the first fill. The load-more action is
 * built and stored on TicketWalletActivity by CreateSnackBarLoadMoreExpired, which does not show
 * it; when chosen, it rebuilds every tile with the limit lifted.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Core.Node;

namespace Core
{
	/// <summary>
	/// One page of the ticket wallet: a voucher tile per voucher of the app's list for its position
	/// (0 active, 1 available, 2 expired). The expired page shows only the first ExpiredListLimit
	/// vouchers of a longer list until "load more" is chosen on its snackbar.
	/// </summary>
	public class TicketWalletListFragment : Android.Support.V4.App.Fragment
	{
		const int ExpiredListLimit = 10;

		string listType;
		int position;
		bool showWholeList;
		public bool limitListResults;
		LinearLayout layoutList;
		List<CycleHireNodeFragment> voucherNodeFragments = new List<CycleHireNodeFragment>();

		public static TicketWalletListFragment newInstance(string listType, int position)
		{
			return new TicketWalletListFragment
			{
				listType = listType,
				position = position
			};
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			layoutList = (LinearLayout)inflater.Inflate(Resource.Layout.CycleHire_ListLayout, container, false);
			AddVoucherNodeFragments();
			return layoutList;
		}

		CoreApplication App => (CoreApplication)Activity.Application;

		public void AddVoucherNodeFragments()
		{
			// The list is chosen by position alone and is read afresh on each call; a position
			// outside 0 to 2 throws IndexOutOfRangeException.
			List<Voucher> vouchers = new[] { App.ListActiveVouchers, App.ListAvailableVouchers, App.ListExpiredVouchers }[position];
			// Only a list longer than ExpiredListLimit counts: 14 expired vouchers give true and
			// show 10, while exactly 10 give false. The flag is recomputed on every fill, so it
			// turns false after load more.
			limitListResults = listType == "expired" && !showWholeList && vouchers.Count > ExpiredListLimit;

			float rowWidth = ((Base_ActionBarActivity)Activity).activityWidthPx;
			Android.Support.V4.App.FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
			foreach (Voucher voucher in limitListResults ? vouchers.Take(ExpiredListLimit) : vouchers)
			{
				CycleHireNodeFragment fragment = CycleHireNodeFragment.newInstance(voucher, rowWidth, 100);
				voucherNodeFragments.Add(fragment);
				transaction.Add(layoutList.Id, fragment);
			}
			transaction.Commit();
		}

		public void RemoveVoucherNodeFragments()
		{
			Android.Support.V4.App.FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
			voucherNodeFragments.ForEach(fragment => transaction.Remove(fragment));
			voucherNodeFragments.Clear();
			transaction.Commit();
		}

		public void CreateSnackBarLoadMoreExpired()
		{
			// View is the root returned by OnCreateView, so this must run after it; the snackbar
			// is only stored here, not shown.
			TicketWalletActivity.snackBarLoadMoreExpired = Snackbar.Make(View, App.Localisation.GetStringWithKey("OlderVouchersHidden"), Snackbar.LengthIndefinite)
				.SetAction(App.Localisation.GetStringWithKey("LoadMore"), view =>
				{
					showWholeList = true;
					RemoveVoucherNodeFragments();
					AddVoucherNodeFragments();
				});
		}
	}
}
