/*
 * Debug fragment that inflates CycleHire_ListLayout and fills its root with ten
 * CycleHireRowFragment_Debug children, all added in one child-fragment transaction.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Core
{
	public class CycleHireListFragment_Debug : Fragment
	{
		public LinearLayout layoutRoot;

		public CycleHireListFragment_Debug()
		{
		}

		public override void OnSaveInstanceState(Bundle savedInstanceState)
		{
			base.OnSaveInstanceState(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
				Bundle savedInstanceState)
		{
			LinearLayout root = inflater.Inflate(Resource.Layout.CycleHire_ListLayout, container, false) as LinearLayout;

			FragmentTransaction fragmentTransaction = ChildFragmentManager.BeginTransaction();
			// All ten rows share the tag "meh", so the tag cannot tell them apart; the single
			// Commit below covers every add.
			for (int counter = 0; counter < 10; counter++)
			{
				    var row = new CycleHireRowFragment_Debug();
				    fragmentTransaction.Add(root.Id, row, "meh");
			}
			fragmentTransaction.Commit();

			return root;
		}
	}
}
