/*
 * Draws a ten-segment bar whose segments turn black as the drawable's level rises, and redraws
 * whenever the level changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace SDF3Konfigurator.Droid
{
    public class ProgressDrawable : Drawable
    {
        /// <summary>
        /// Android levels run from 0 to 10000, so each segment covers 1000 of them.
        /// </summary>
        const int NUM_RECTS = 10;
        readonly Paint mPaint = new Paint();

        protected override bool OnLevelChange(int level)
        {
            InvalidateSelf();
            return true;
        }

        public override int Opacity => (int)Android.Graphics.Format.Translucent;

        public override void Draw(Canvas canvas)
        {
            int level = Level;
            Rect r = Bounds;
            float w = r.Width();

            for (int i = 0; i < NUM_RECTS; i++)
            {
                float left = w * i / NUM_RECTS;
                // Each segment fills 90% of its slot, leaving a gap before the next one.
                float right = left + w * 0.9f / NUM_RECTS;
                // Segment i is black when (i+1)*1000 <= level: at level 5000, segments 0 to 4 are
                // black and 5 to 9 are gray.
                this.mPaint.Color = (i + 1) * 10000 / NUM_RECTS <= level ? Android.Graphics.Color.Black : Android.Graphics.Color.Gray;
                canvas.DrawRect(left, r.Top, right, r.Bottom, mPaint);
            }
        }

        public override void SetAlpha(int alpha)
        {
            // Empty
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            // Empty
        }
    }
}
