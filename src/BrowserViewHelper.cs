using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Widget;

namespace Core
{
	public static class BrowserViewHelper
	{
		static readonly HttpClient httpClient = new HttpClient();

		/// <summary>
		/// Downloads the image (a relative URI is on the app's server), scales it to the given size and
		/// sets it on the image view on the UI thread. With useCache the activity's BitmapCache keeps it
		/// by URI and size and serves it next time.
		/// </summary>
		public static async Task GetImageViewImage(Activity activity, ImageView imageView, string uri, int widthPx, int heightPx, bool useCache)
		{
			IDictionary<string, Bitmap> cache = ((ICoreActivity)activity).BitmapCache;
			string key = uri + "@" + widthPx + "x" + heightPx;
			Bitmap bitmap;
			lock (cache)
			{
				cache.TryGetValue(key, out bitmap);
			}
			if (!useCache || bitmap == null)
			{
				string address = uri.Contains("://") ? uri : ((CoreApplication)activity.Application).ServerAddress + uri;
				using (Stream stream = await httpClient.GetStreamAsync(address))
				{
					bitmap = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeStream(stream), widthPx, heightPx, true);
				}
				if (useCache)
				{
					lock (cache)
					{
						cache[key] = bitmap;
					}
				}
			}
			activity.RunOnUiThread(() => imageView.SetImageBitmap(bitmap));
		}

		/// <summary>
		/// A font size tag in sp; text that isn't a number gives the default 14 sp.
		/// </summary>
		public static float SetFontSizeInSp(string fontSize)
		{
			return float.TryParse(fontSize, NumberStyles.Float, CultureInfo.InvariantCulture, out float sp) ? sp : 14;
		}
	}
}
