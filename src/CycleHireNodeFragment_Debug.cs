/*
 * Debug fragment that builds its view in code: a LinearLayout half the display width, holding a
 * TextView of random height labelled with that height, on a random opaque background colour.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Core
{
	public class CycleHireNodeFragment_Debug : Fragment
	{
		public ViewGroup fragmentView;

		public CycleHireNodeFragment_Debug()
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
				Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var display = Activity.WindowManager.DefaultDisplay;
			DisplayMetrics metrics = new DisplayMetrics();
			display.GetMetrics(metrics);

			return GenerateNodeFragment(metrics.WidthPixels, "meh");
		}

		public LinearLayout GenerateNodeFragment(int widthPixels, string childName)
		{
			var outerLayout = new LinearLayout(Activity);

			// Integer division, so 1080 px gives 540 and an odd 1081 px also gives 540.
			LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(widthPixels / 2, LinearLayout.LayoutParams.MatchParent);
			outerLayout.LayoutParameters = layoutParams;

			TextView textView = new TextView(Activity);
			Random rand = new Random();
			// The upper bound is exclusive, so heights run from 50 to 199 px.
			int height = rand.Next(50, 200);
			textView.SetHeight(height);
			textView.Text = "height: " + height;
			outerLayout.AddView(textView);

			Random random = new Random();
			// Alpha 255 makes the colour fully opaque; each channel is 0 to 255, since Next(256)
			// excludes 256.
			outerLayout.SetBackgroundColor(Android.Graphics.Color.Argb(255, random.Next(256), random.Next(256), random.Next(256)));

			return outerLayout;
		}

	}
}
