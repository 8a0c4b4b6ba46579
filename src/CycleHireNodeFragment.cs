/*
 * Renders a generic node as a cell: an optional icon on the left, then the node's name alone or
 * the name and subtitle stacked in two lines. Style tags on the node set the icon source and size
 * in dp, the text alignment, colour, font sizes and font file. Missing tags leave Android
 * defaults, except for a 50 dp square icon and a 12 sp subtitle. The icon is sized at once and its
 * image fetched on a background task, while the text is anchored to the right of the icon through
 * its generated id. All building happens inside one try block in OnCreateView, and the click
 * handler is attached last.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Caching;
using System;
using System.Threading.Tasks;

namespace Core
{
    /*
    Each fragment will represent a Node and will contain the following:
    1) image/icon of Node (i.e. car)
    2) name of node
    3) relative width in percent (i.e. 100% full width, 50% - 1/2 width, etc.)
    */

    public class CycleHireNodeFragment : CycleHireBaseFragment
    {
        public CycleHireNodeFragment() : base()
        {
        }

        public static CycleHireNodeFragment newInstance(INode node, float parentRowWidth, int nodePercentageWidth)
        {
            return new CycleHireNodeFragment
            {
                node = node,
                rowWidth = parentRowWidth,
                nodePercentageWidth = nodePercentageWidth
            };
        }

        public override void OnSaveInstanceState(Bundle savedInstanceState)
        {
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

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle bundle)
        {
            // The base layout supplies layoutInner, which receives the icon and text views created
            // below.
            View layout = base.InitialiseBaseLayout(inflater, container, bundle);

            try
            {
                // Created even without a Style.Icon tag, because both text branches use imgLeft.Id
                // in a RightOf rule; without the tag it is never added to layoutInner and gets no
                // generated id.
                ImageView imgLeft = new ImageView(this.Context);

                #region Interpret node Data
                // Interpret Base Node 
                string textForegroundColorValue = string.Empty;
                string textAlign = string.Empty;
                string textSize = string.Empty;
                string textSubtitleSize = string.Empty;

                if (node.HasTags())
                {
                    if (node.Tags.ContainsKey("Style.Icon")) 
                    {
                        int imgViewWidthPx = 0;
                        int imgViewHeightPx = 0;

                        // A generated id lets the text layout params anchor to the icon with
                        // LayoutRules.RightOf.
                        imgLeft.Id = View.GenerateViewId();
                        imgLeft.SetScaleType(ImageView.ScaleType.FitCenter);
                        // Adding the view first gives it default layout parameters, which the
                        // Width and Height assignments below then change.
                        layoutInner.AddView(imgLeft);

                        // Both W and H must be present; with only one of them the default square
                        // is used. The values go through Convert.ToInt32, so a non-numeric value
                        // throws and is caught at the end.
                        if (node.Tags.ContainsKey("Style.Icon.W") && node.Tags.ContainsKey("Style.Icon.H"))
                        {
                            int width = Convert.ToInt32(node.Tags["Style.Icon.W"]);
                            // Converts dp to px, and the +0.5f makes the cast round rather than
                            // truncate: 25 dp at density 1.5 is 37.5, plus 0.5 is 38.0, which
                            // casts to 38.
                            imgViewWidthPx = (int)(width * this.Context.Resources.DisplayMetrics.Density + 0.5f);

                            int height = Convert.ToInt32(node.Tags["Style.Icon.H"]);
                            imgViewHeightPx = (int)(height * this.Context.Resources.DisplayMetrics.Density + 0.5f);
                        }
                        else
                        {
                            // The default icon is 50 dp square, for example 100 px at density 2.0
                            // (100.5 truncated to 100).
                            imgViewWidthPx = (int)(50 * this.Context.Resources.DisplayMetrics.Density + 0.5f);
                            imgViewHeightPx = imgViewWidthPx;
                        }
                        imgLeft.LayoutParameters.Width = imgViewWidthPx;
                        imgLeft.LayoutParameters.Height = imgViewHeightPx;
                        // The Style.Icon tag value is passed as the image source. The task is not
                        // awaited, so the view is laid out at its final size before the picture
                        // loads.
                        Task.Run(async () =>
                        {
                            await BrowserViewHelper.GetImageViewImage
                             (
                                base.cycleHireActivity,
                                 imgLeft,
                                 node.Tags["Style.Icon"],
                                 imgViewWidthPx,
                                 imgViewHeightPx,
                                true
                             );
                        });
                        imgLeft.Visibility = ViewStates.Visible;
                    }

                    // Each style value stays an empty string when its tag is absent, and the
                    // IsNullOrEmpty checks below treat that as not set.
                    if (node.Tags.ContainsKey("Style.Cell.TextAlign"))
                    {
                        textAlign = node.Tags["Style.Cell.TextAlign"];
                    }
                    if (node.Tags.ContainsKey("Style.Cell.ForegroundColor"))
                    {
                        textForegroundColorValue = node.Tags["Style.Cell.ForegroundColor"];
                    }
                    if (node.Tags.ContainsKey("Style.Cell.FontSize"))
                    {
                        textSize = node.Tags["Style.Cell.FontSize"];
                    }
                    if (node.Tags.ContainsKey("Style.Cell.SubtitleFontSize"))
                    {
                        textSubtitleSize = node.Tags["Style.Cell.SubtitleFontSize"];
                    }
                }

                TextView tv1;

                // If no subtitle, then display as one line
                if (string.IsNullOrEmpty(node.Subtitle))
                {
                    // Add the text view
                    tv1 = new TextView(Context)
                    {
                        Text = node.Name
                    };

                    // Single-line case: only the alignment and colour tags are applied here, and
                    // Style.Cell.FontSize is not used in this branch.
                    RelativeLayout.LayoutParams tvParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                    tvParams.AddRule(LayoutRules.CenterVertical);
                    if (!string.IsNullOrEmpty(textAlign))
                    {
                        // Matching is exact and case sensitive, so any value other than right or
                        // center leaves the default position. These rules are added alongside
                        // CenterVertical and RightOf.
                        if (textAlign == "right")
                        {
                            tvParams.AddRule(LayoutRules.AlignParentRight);
                        }
                        if (textAlign == "center")
                        {
                            tvParams.AddRule(LayoutRules.CenterInParent);
                        }
                    }

                    tvParams.AddRule(LayoutRules.RightOf, imgLeft.Id);

                    tv1.LayoutParameters = tvParams;

                    if (!string.IsNullOrEmpty(textForegroundColorValue))
                    {
                        // ParseColor accepts forms such as #RRGGBB, #AARRGGBB or a colour name. An
                        // unparsable value throws, and the catch below skips the rest of the
                        // cell's setup.
                        tv1.SetTextColor(Android.Graphics.Color.ParseColor(textForegroundColorValue));
                    }
                    // add text view to layout inner wrapper
                    layoutInner.AddView(tv1);
                }
                else // If there is a subtitle, present as two lines
                {
                    LinearLayout linLayout = new LinearLayout(Context)
                    {
                        Orientation = Orientation.Vertical
                    };

                    // FillParent width lets the stacked title and subtitle span the rest of the
                    // row to the right of the icon.
                    RelativeLayout.LayoutParams linLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, RelativeLayout.LayoutParams.WrapContent);
                    linLayoutParams.AddRule(LayoutRules.CenterVertical);
                    linLayoutParams.AddRule(LayoutRules.RightOf, imgLeft.Id);
                    if (!string.IsNullOrEmpty(textAlign))
                    {
                        if (textAlign == "right")
                        {
                            linLayoutParams.AddRule(LayoutRules.AlignParentRight);
                        }
                        if (textAlign == "center")
                        {
                            linLayoutParams.AddRule(LayoutRules.CenterInParent);
                        }
                    }

                    linLayout.LayoutParameters = linLayoutParams;

                    layoutInner.AddView(linLayout);

                    tv1 = new TextView(Context)
                    {
                        Text = node.Name
                    };
                    TextView tv2 = new TextView(Context)
                    {
                        Text = node.Subtitle
                    };


                    if (!string.IsNullOrEmpty(textForegroundColorValue))
                    {
                        tv1.SetTextColor(Android.Graphics.Color.ParseColor(textForegroundColorValue));
                        tv2.SetTextColor(Android.Graphics.Color.ParseColor(textForegroundColorValue));
                    }
                    if (!string.IsNullOrEmpty(textSize))
                    {
                        // Without Style.Cell.FontSize the title keeps the TextView default size;
                        // with it, the tag string goes through the inherited SetFontSizeInSp.
                        tv1.SetTextSize(ComplexUnitType.Sp, this.SetFontSizeInSp(textSize));
                    }

                    if (!string.IsNullOrEmpty(textSubtitleSize))
                    {
                        tv2.SetTextSize(ComplexUnitType.Sp, this.SetFontSizeInSp(textSubtitleSize));
                    }
                    else
                    {
                        // Without Style.Cell.SubtitleFontSize the subtitle gets a fixed 12 sp
                        // rather than the TextView default.
                        tv2.SetTextSize(ComplexUnitType.Sp, 12);
                    }
                    linLayout.AddView(tv1);
                    linLayout.AddView(tv2);

                }


                if (node.HasTags() && node.Tags.ContainsKey("Style.Cell.FontName"))
                {
                    // The tag names the font without an extension, so a value of Title becomes
                    // Title.ttf. Only tv1, the title, gets the typeface, and a null result leaves
                    // its default font.
                    Typeface tf = CycleHireActivity.TypeFaceCache.GetTypeFace(base.Activity, node.Tags["Style.Cell.FontName"] + ".ttf");
                    if (tf != null)
                    {
                        tv1.SetTypeface(tf, TypefaceStyle.Normal);
                    }
                }
                #endregion


                // Attached last inside the try, so if any earlier step throws, the cell is
                // returned without it.
                layout.Click += this.Navigate_Click;
            }
            catch { }

            return layout;
        }
    }
}
