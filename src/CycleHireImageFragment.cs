/*
 * Shows one image node as a fragment whose width comes from the base fragment and whose height
 * keeps the image's aspect ratio. OnCreateView builds the base layout and adds an ImageView. It
 * then sets the view's pixel size, either from the node's SizeX and SizeY or from the values
 * OnSaveInstanceState stored, and hands the picture load to SetUpView on a background task. The
 * size is kept in two fields so it survives recreation through the bundle.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Core.Caching;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Core
{
    public class CycleHireImageFragment : CycleHireBaseFragment
    {
        public Node.Media.Image nodeImage;
        Android.Widget.ImageView imgView;
        int imageViewWidthPx;
        int imageViewHeightPx;


        public CycleHireImageFragment() : base()
        {
        }

        /// <summary>
        /// Fills the inherited node, rowWidth and nodePercentageWidth fields through an object
        /// initializer, since the constructor takes no arguments.
        /// </summary>
        public static CycleHireImageFragment newInstance(INode node, float parentRowWidth, int nodePercentageWidth)
        {
            return new CycleHireImageFragment
            {
                node = node,
                rowWidth = parentRowWidth,
                nodePercentageWidth = nodePercentageWidth
            };
        }

        public override void OnSaveInstanceState(Bundle savedInstanceState)
        {
            // Saved under the same keys OnCreateView reads when savedInstanceState is not null, so
            // a recreated fragment reuses these sizes instead of recomputing them.
            savedInstanceState.PutInt("imageViewWidthPx", this.imageViewWidthPx);
            savedInstanceState.PutInt("imageViewHeightPx", this.imageViewHeightPx);
            base.OnSaveInstanceState(savedInstanceState);
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View layout = base.InitialiseBaseLayout(inflater, container, savedInstanceState);

            try
            {
                nodeImage = node as Node.Media.Image;
                imgView = new Android.Widget.ImageView(this.Context);
                // AddView gives the new ImageView default layout parameters from its parent, which
                // is why it is added before LayoutParameters.Width and Height are set below.
                layoutInner.AddView(imgView);

                #region Interpret node Data

                // no savedInstanceState yet
                if (savedInstanceState == null)
                {
                    // Height over width: an 800 x 600 image gives 0.75, so a 400 px wide view
                    // becomes 300 px tall.
                    float aspectRatio = (float)nodeImage.SizeY / (float)nodeImage.SizeX;
                    imageViewWidthPx = Convert.ToInt32(this.fragIntWidthPx);
                    imageViewHeightPx = Convert.ToInt32(aspectRatio * imageViewWidthPx);
                }
                // restoring a previous state: use old dimensions from bundle
                else
                {
                    imageViewWidthPx = savedInstanceState.GetInt("imageViewWidthPx");
                    imageViewHeightPx = savedInstanceState.GetInt("imageViewHeightPx");
                }

                imgView.LayoutParameters.Width = imageViewWidthPx;
                imgView.LayoutParameters.Height = imageViewHeightPx;

                if (node.HasTags() && node.Tags.ContainsKey("Style.Cell.CenterVertically"))
                {
                    layoutInner.SetVerticalGravity(GravityFlags.CenterVertical);
                }

                this.SetUpView(imgView, imageViewWidthPx, imageViewHeightPx);

                #endregion

                // Last step in the try block, so if an earlier step throws, the layout is returned
                // without the click handler.
                layout.Click += this.Navigate_Click;
            }
            catch { }

            return layout;
        }

        public override void OnResume()
        {
            base.OnResume();
        }


        public void SetUpView(ImageView imgView, int imageViewWidthPx, int imageViewHeightPx)
        {
            // The load runs on a thread-pool task that is not awaited, so OnCreateView returns
            // before the picture arrives.
            Task.Run(async () =>
            {
                await BrowserViewHelper.GetImageViewImage(this.cycleHireActivity, imgView, this.nodeImage.Uri, imageViewWidthPx, imageViewHeightPx, true); 
            });
        }
    }
}
