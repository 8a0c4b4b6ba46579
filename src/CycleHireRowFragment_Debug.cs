/*
 * Debug fragment that inflates CycleHire_RowLayout into fragmentView and adds two
 * CycleHireNodeFragment_Debug children to it in one child transaction. Each row therefore shows
 * two nodes that are each half the display width.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Core
{
	public class CycleHireRowFragment_Debug : Fragment
	{
		public ViewGroup fragmentView;

		public CycleHireRowFragment_Debug()
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
				Bundle savedInstanceState)
		{
			fragmentView = inflater.Inflate(Resource.Layout.CycleHire_RowLayout, container, false) as LinearLayout;
			var display = Activity.WindowManager.DefaultDisplay;
			DisplayMetrics metrics = new DisplayMetrics();
			display.GetMetrics(metrics);

			var fragmentTransaction = ChildFragmentManager.BeginTransaction();
			for (int i = 0; i < 2; ++i)
			{
				var cycleHireNodeFragment_Debug = new CycleHireNodeFragment_Debug();
				// Both nodes use the tag "meh-node" and use the inflated view's Id as their
				// container.
				fragmentTransaction.Add(fragmentView.Id, cycleHireNodeFragment_Debug, "meh-node");
			}

			fragmentTransaction.Commit();

			return fragmentView;
		}
	}
}
