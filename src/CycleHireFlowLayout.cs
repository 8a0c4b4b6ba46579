/*
 * Lays out child views left to right and wraps them into rows when the next child would pass the
 * right padding, with fixed gaps between columns and between rows. OnMeasure and OnLayout use the
 * same wrapping rules, so the height measured for the rows matches where the children are placed.
 * On the first layout pass only, every child in a row is given the height of the tallest child in
 * that row. This step casts every visible child to TextView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MoreLinq;

namespace Core
{
    public class CycleHireFlowLayout : ViewGroup
    {
        /// <summary>
        /// Records the row that OnLayout put a child in, and the child's measured height, so rows
        /// can be equalized later.
        /// </summary>
        public class MeasuredView
        {
            public View view { get; set; }
            public int rowNo { get; set;}
            public int measuredHeight { get; set; }

            public MeasuredView(View theView, int theRowNo, int height)
            {
                view = theView;
                rowNo = theRowNo;
                measuredHeight = height;
            }
        }

        /// <summary>
        /// Gaps in pixels from dimension resources: horizontal between neighbours in a row,
        /// vertical between rows.
        /// </summary>
        private int paddingHorizontal;
        private int paddingVertical;
        /// <summary>
        /// Limits height equalization to the first layout, because calling SetHeight asks for a new
        /// layout pass.
        /// </summary>
        private bool hasLaidOutOnce;

        public CycleHireFlowLayout(Context context) : base(context)
        {
            init();
        }

        public CycleHireFlowLayout(Context context, IAttributeSet attrs) : base(context, attrs, 0)
        {
            init();
        }

        public CycleHireFlowLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            init();
        }

        void init()
        {
            paddingHorizontal = Resources.GetDimensionPixelSize(Resource.Dimension.card_cycle_hire_flow_layout_horizontal_padding);
            paddingVertical = Resources.GetDimensionPixelSize(Resource.Dimension.card_cycle_hire_flow_layout_vertical_padding);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int widthUsed = PaddingLeft;
            int heightUsed = PaddingTop;
            int rowMaxHeight = 0;
            // Uses the width the parent allows, or 100 px if the spec is unspecified.
            int resolvedWidth = ResolveSize(100, widthMeasureSpec);
            int resolveHeight = 0;

            for (int childNo = 0; childNo < ChildCount; childNo++)
            {
                View child = GetChildAt(childNo);

                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                child.Measure(
                    GetChildMeasureSpec(widthMeasureSpec, 0, child.LayoutParameters.Width),
                    GetChildMeasureSpec(heightMeasureSpec, 0, child.LayoutParameters.Height));

                int childWidth = child.MeasuredWidth;
                int childHeight = child.MeasuredHeight;

                // Wraps when the child would not fit. For example, with a width of 300, no padding
                // and a 10 px gap, three 120 px children go at x 0 and 130, and the third wraps
                // because 120 + 260 > 300.
                if (childWidth + widthUsed + PaddingRight > resolvedWidth)
                {
                    widthUsed = PaddingLeft;
                    heightUsed += paddingVertical + rowMaxHeight;
                    rowMaxHeight = childHeight;
                }
                rowMaxHeight = Math.Max(childHeight, rowMaxHeight);

                // The gap is added after each child, so it only matters when another child follows
                // in the same row.
                widthUsed += childWidth + paddingHorizontal;
            }

            // Adds the last row, which is not added by a wrap.
            resolveHeight += heightUsed + rowMaxHeight + PaddingBottom;

            SetMeasuredDimension(resolvedWidth, ResolveSize(resolveHeight, heightMeasureSpec));
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            List<MeasuredView> mvs = new List<MeasuredView>();

            int xpos = PaddingLeft;
            int ypos = PaddingTop;
            int rowHeight = 0;
            // Wraps against the width actually assigned, which equals the measured width when the
            // parent gives an exact size.
            int width = (right - left);
            int rowNo = 0;

            for (int childNo = 0; childNo < ChildCount; childNo++)
            {
                View child = GetChildAt(childNo);

                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                int childw = child.MeasuredWidth;
                int childh = child.MeasuredHeight;

                if (childw + xpos + PaddingRight > width)
                {
                    xpos = PaddingLeft;
                        ypos += paddingVertical + rowHeight;
                    rowHeight = childh;
                    // A row number only increases when a child is placed in it, so every row from
                    // 0 to rowNo has at least one child.
                    rowNo = rowNo + 1;
                }
                rowHeight = Math.Max(childh, rowHeight);

                Console.WriteLine(childNo + ". child Id: " + child.Id + " rowNo: " + rowNo + " childHeight: " + childh);
                mvs.Add(new MeasuredView(child, rowNo, childh));

                child.Layout(xpos, ypos, xpos + childw, ypos + childh);
                xpos += childw + paddingHorizontal;
            }

            if (!hasLaidOutOnce)
            {
                // For each row, finds the tallest recorded child and sets every TextView in that
                // row to that height.
                for (int row = 0; row <= rowNo; row++)
                {
                    MeasuredView maxMeasuredView = mvs.Where(mv => mv.rowNo == row).MaxBy(mv => mv.measuredHeight);

                    Console.WriteLine("row: " + row + " maxMeasuredView: " + maxMeasuredView?.measuredHeight);

                    mvs.ForEach(mv =>
                    {
                        if (mv.rowNo == row)
                        {
                            Android.Widget.TextView tv = (Android.Widget.TextView)mv.view;
                            tv.SetHeight(maxMeasuredView.measuredHeight);
                        }
                    });
                }
            }

            Console.WriteLine();
            hasLaidOutOnce = true;
        }
    }
}
