using System;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Core
{
	/// <summary>
	/// Base of the cycle hire tiles: the node shown, the tile's width (a percentage of the row's), and
	/// the base tile layout whose layoutInner each tile fills.
	/// </summary>
	public class CycleHireBaseFragment : Android.Support.V4.App.Fragment
	{
		public INode node;
		public float rowWidth;
		public int nodePercentageWidth;
		public RelativeLayout layoutInner;
		public CoreApplication app;
		public CycleHireActivity cycleHireActivity;

		public float fragIntWidthPx => rowWidth * nodePercentageWidth / 100;

		public View InitialiseBaseLayout(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			app = (CoreApplication)Activity.Application;
			cycleHireActivity = Activity as CycleHireActivity;
			View view = inflater.Inflate(Resource.Layout.CycleHire_BaseTile, container, false);
			view.LayoutParameters = new LinearLayout.LayoutParams((int)fragIntWidthPx, LinearLayout.LayoutParams.WrapContent);
			layoutInner = view.FindViewById<RelativeLayout>(Resource.Id.layoutInner);
			return view;
		}

		/// <summary>
		/// Selects the tile's node: the cycle hire screen shows it in its context panel. Elsewhere, as
		/// in the ticket wallet, nothing happens.
		/// </summary>
		public void Navigate_Click(object sender, EventArgs e)
		{
			cycleHireActivity?.ShowContextView(node);
		}

		public float SetFontSizeInSp(string fontSize)
		{
			return BrowserViewHelper.SetFontSizeInSp(fontSize);
		}
	}
}
