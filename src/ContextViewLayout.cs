/*
 * Slides a bottom panel between a closed position and an open position inside its parent and
 * closes it on a downward fling. Init must be called first: it subscribes OnLayoutChanged to the
 * parent's global layout events, and OnLayoutChanged computes the closed frame and the
 * parentViewGroup that the animation callbacks use. Each later layout pass puts the panel back at
 * the frame matching contextViewIsOpen. The open frame is computed once, on the first open. Every
 * touch that passes through is fed to a GestureDetector, whose fling callback closes the panel.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Core;

namespace Core
{
    public class ContextViewLayout : LinearLayout, GestureDetector.IOnGestureListener
    {
        public Base_ActionBarActivity activity;
        public CycleHireActivity cycleHireActivity;
        public ViewGroup parentViewGroup;
        public ViewGroup contextViewParent;
        public ViewGroup contextViewContent;
        GestureDetector gestureDetector;

        /// <summary>
        /// Minimum distance in pixels and speed in pixels per second that a fling needs on its main
        /// axis to count as a swipe.
        /// </summary>
        private static int SWIPE_THRESHOLD = 100;
        private static int SWIPE_VELOCITY_THRESHOLD = 100;

        /// <summary>
        /// Measured height of the content view, which is the distance the panel moves between its
        /// states.
        /// </summary>
        private int contentViewOffset;
        public bool contextViewIsOpen;
        private int openTop;
        private int openBottom;
        /// <summary>
        /// Set on the first open so the open frame is computed from the closed position only once
        /// and then reused.
        /// </summary>
        private bool runOnce;
        private int closedTop;
        private int closedBottom;

        public ContextViewLayout(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
        {
            gestureDetector = new GestureDetector(this);
        }

        public void Init(ViewGroup _contextViewParent, Base_ActionBarActivity _activity)
        {
            activity = _activity;
            cycleHireActivity = (CycleHireActivity) activity;
            contextViewParent = _contextViewParent;
            contextViewContent = (LinearLayout) FindViewById(Resource.Id.contextViewContent);

            // Runs on every layout of the parent, so positions set by hand with Layout are applied
            // again after the normal layout pass moves the view.
            contextViewParent.ViewTreeObserver.GlobalLayout += OnLayoutChanged;
        }

        /// <summary>
        /// Re-measures the offsets, then sets the frame for the current state. For example, with a
        /// parent 1000 px high the closed top is 1000, at the parent's lower edge.
        /// </summary>
        public void OnLayoutChanged(object sender, EventArgs e)
        {
            parentViewGroup = (ViewGroup) contextViewParent.Parent;
            contentViewOffset = contextViewContent.MeasuredHeight;
            closedTop = parentViewGroup.MeasuredHeight;
            closedBottom = contextViewParent.MeasuredHeight + contentViewOffset;

            if (!contextViewIsOpen)
            {
                contextViewParent.Layout(contextViewParent.Left, closedTop, contextViewParent.Right, closedBottom);
                parentViewGroup.Invalidate();
            }
            else
            {
                Console.WriteLine(contextViewParent.Top);
                contextViewParent.Layout(contextViewParent.Left, openTop, contextViewParent.Right, openBottom);
                parentViewGroup.Invalidate();
            }
        }

        /// <summary>
        /// Marks the panel open at once and applies the open frame only when the 100 ms animation
        /// ends, then updates the activity's controls.
        /// </summary>
        public void AnimateOpenContextView()
        {
            if (!runOnce)
            {
                // With the panel at its closed top of 1000 and a 200 px content offset, the open
                // top is 800.
                openTop = contextViewParent.Top - contentViewOffset;
                openBottom = contextViewParent.MeasuredHeight + contentViewOffset;
                runOnce = true;
            }

            // This translation has zero distance, so it only times the move; the jump to the open
            // frame happens in the AnimationEnd handler.
            Animation animate = new TranslateAnimation(0, 0, 0, 0);
            animate.Duration = 100;
            contextViewParent.StartAnimation(animate);
            animate.FillEnabled = true;
            contextViewIsOpen = true;

            // The handler uses parentViewGroup, which is only set once OnLayoutChanged has run.
            animate.AnimationEnd += (sender, args) =>
            {
                contextViewParent.Layout(contextViewParent.Left, openTop, contextViewParent.Right, openBottom);
                parentViewGroup.Invalidate();
                cycleHireActivity.ShowNavigateButton();
                cycleHireActivity.CloseSlider();
            };
        }

        public void AnimateCloseContextView()
        {
            // Slides the view down by the content height during the animation; the end handler
            // then applies the closed frame, so the layout matches where the animation finished.
            Animation animate = new TranslateAnimation(0, 0, 0, contentViewOffset);
            animate.Duration = 100;
            contextViewParent.StartAnimation(animate);
            animate.FillEnabled = true;
            contextViewIsOpen = false;

            animate.AnimationEnd += (sender, args) =>
            {
                contextViewParent.Layout(contextViewParent.Left, closedTop, contextViewParent.Right, closedBottom);
                parentViewGroup.Invalidate();
                cycleHireActivity.ResetContextView();
            };
        }

        /// <summary>
        /// Sends every intercepted touch to the detector but leaves the decision to the base class,
        /// so child views still get their touches.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            gestureDetector.OnTouchEvent(ev);
            return base.OnInterceptTouchEvent(ev);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            return true;
        }

        public bool OnDown(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Compares the two axes to pick a horizontal or vertical swipe, then checks distance and
        /// speed. For example, a move of 30 px across and 150 px down at 400 px/s calls
        /// OnSwipeBottom. Any exception is swallowed and the current result is returned.
        /// </summary>
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            bool result = false;
            try
            {
                float diffY = e2.GetY() - e1.GetY();
                float diffX = e2.GetX() - e1.GetX();
                if (Math.Abs(diffX) > Math.Abs(diffY))
                {
                    if (Math.Abs(diffX) > SWIPE_THRESHOLD && Math.Abs(velocityX) > SWIPE_VELOCITY_THRESHOLD)
                    {
                        if (diffX > 0)
                        {
                            OnSwipeRight();
                        }
                        else
                        {
                            OnSwipeLeft();
                        }
                    }
                    result = true;
                }
                else if (Math.Abs(diffY) > SWIPE_THRESHOLD && Math.Abs(velocityY) > SWIPE_VELOCITY_THRESHOLD)
                {
                    if (diffY > 0)
                    {
                        OnSwipeBottom();
                    }
                    else
                    {
                        OnSwipeTop();
                    }
                }
                result = true;
            }
            catch
            {
            }
            return result;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e)
        {
        }
        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }

        public void OnSwipeRight()
        {
        }

        public void OnSwipeLeft()
        {
        }

        public void OnSwipeTop()
        {
        }

        /// <summary>
        /// Closes through the activity's own layout reference, and ignores any exception from that
        /// call.
        /// </summary>
        public void OnSwipeBottom()
        {
            try
            {
                cycleHireActivity.contextViewLayout.AnimateCloseContextView();
            }
            catch
            {
            }
        }
    }
}
