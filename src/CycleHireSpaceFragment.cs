/*
 * Fragment that shows only the base layout from CycleHireBaseFragment and adds no content of its
 * own. It is fixed at 200 dp tall and at the parent's full width. Its lifecycle overrides only
 * forward to the base class.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Core
{
	public class CycleHireSpaceFragment : CycleHireBaseFragment
	{

		#region Constructors
		public CycleHireSpaceFragment()
		{
		}

		/// <summary>
		/// Takes no arguments and returns a plain instance.
		/// </summary>
		public static CycleHireSpaceFragment newInstance()
		{
			return new CycleHireSpaceFragment();
		}
		#endregion

		#region Override methods
		public override void OnSaveInstanceState(Bundle savedInstanceState)
		{
			base.OnSaveInstanceState(savedInstanceState);
		}

		public override void OnAttach(Android.Content.Context context)
		{
			base.OnAttach(context);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
				Bundle savedInstanceState)
		{
			// Defined in CycleHireBaseFragment
			View view = InitialiseBaseLayout(inflater, container, savedInstanceState);

			// 200 dp in px, rounded. Density 1.5 gives 300 px, and 2.75 gives 550 px.
			LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)(200 * Context.Resources.DisplayMetrics.Density + 0.5f));
			// Replaces any layout parameters the base layout set, so this width and height take
			// effect.
			view.LayoutParameters = layoutParams;

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
		}

		#endregion

		#region Methods
		#endregion
	}
}
