/*
 * Places a large indeterminate spinner with a fixed tint on top of an activity's root view,
 * centred in a full-size RelativeLayout. The constructor builds it, attaches it and leaves it
 * hidden; show and hide only change its visibility. If construction throws, the exception is
 * swallowed and the bar may be unset, which is why both toggles check for null.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace elraLor
{
    public class ProgressBarHandler
    {
        private Android.Widget.ProgressBar mProgressBar;
        private Android.Content.Context mContext;

        public ProgressBarHandler(Android.Content.Context context)
        {
            try
            {
                mContext = context;
                // The context must be an Activity; any other context makes the cast throw, and the
                // handler then does nothing.
                var rootView = (ViewGroup)((Activity)context).FindViewById(Android.Resource.Id.Content).RootView;

                mProgressBar = new Android.Widget.ProgressBar(context, null, Android.Resource.Attribute.ProgressBarStyleLarge);

                var color = Color.ParseColor("#e9008c");
                mProgressBar.IndeterminateTintList = ColorStateList.ValueOf(color);
                mProgressBar.Indeterminate = true;

                var param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                var rl = new RelativeLayout(context);
                rl.SetGravity(GravityFlags.Center);

                rl.AddView(mProgressBar);
                rootView.AddView(rl, param);
                hide();
            }
            catch (System.Exception)
            {

            }
        }

        public void show()
        {
            // The visibility test skips redundant writes when the bar is already shown.
            if (mProgressBar != null && mProgressBar.Visibility != ViewStates.Visible)
            {
                mProgressBar.Visibility = ViewStates.Visible;
            }
        }

        public void hide()
        {
            if (mProgressBar != null)
            {
                // Gone removes only the spinner; the full-size overlay layout stays attached over
                // the content.
                mProgressBar.Visibility = ViewStates.Gone;
            }
        }
    }
}
