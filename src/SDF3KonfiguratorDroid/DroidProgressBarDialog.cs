/*
 * Builds a progress dialog in code: a vertical layout holding a title, a horizontal progress bar
 * and a row with a left and a right value label, wrapped in a non-cancelable AlertDialog. Its
 * properties write straight into those views, and Show and Hide drive the dialog. The assembly
 * attribute here registers ProgressDlg, the wrapper that creates this dialog, with the Forms
 * DependencyService.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

// Tell Xamarin Forms to provide an implementation of this class
[assembly: Xamarin.Forms.Dependency(typeof(SDF3Konfigurator.Droid.ProgressDlg))]
namespace SDF3Konfigurator.Droid
{
    public class ProgressBarDialog
    {
        AlertDialog dialog;
        LinearLayout ll;
        ProgressBar progressBar;
        TextView valTxt;
        TextView maxTxt;
        private TextView tvText;
        AlertDialog.Builder builder;

        /// <summary>
        /// The context must be one that can host a dialog window; ProgressDlg passes the current
        /// Activity.
        /// </summary>
        public ProgressBarDialog(Context context)
        {
            // Padding is in raw pixels, so 30 looks smaller on denser screens.
            int padding = 30;
            ll = new LinearLayout(context);
            ll.Orientation = Orientation.Vertical;
            ll.SetPadding(padding, padding, padding, padding);
            ll.SetGravity(GravityFlags.Center);
            LinearLayout.LayoutParams llParam = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            LinearLayout.LayoutParams layoutParamsText = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            layoutParamsText.Gravity = GravityFlags.Left;

            tvText = new TextView(context);
            tvText.Text = "Loading ...";
            tvText.SetTextColor(Android.Graphics.Color.Black);
            tvText.SetTextSize(ComplexUnitType.Dip, 18);
            tvText.LayoutParameters = layoutParamsText;
            ll.AddView(tvText);

            LinearLayout.LayoutParams layoutParamsControl = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            progressBar = new ProgressBar(context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
            // Starts indeterminate, so the bar shows a looping animation and ignores SetProgress
            // until Indeterminate is set to false.
            progressBar.Indeterminate = true;
            progressBar.SetPadding(0, 0, 0, 0);
            progressBar.LayoutParameters = layoutParamsControl;
            ll.AddView(progressBar);

            // The row under the bar puts valTxt at the left and maxTxt, through AlignParentRight,
            // at the right edge. Both start as "25" and "100" and use white text.
            RelativeLayout relLayout = new RelativeLayout(context);

            RelativeLayout.LayoutParams relLayoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            relLayout.LayoutParameters = relLayoutParam;

            valTxt = new TextView(context);
            valTxt.Text = "25";
            valTxt.SetTextColor(Android.Graphics.Color.White);
            valTxt.LayoutParameters = layoutParamsText;

            RelativeLayout.LayoutParams maxParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            maxParam.AddRule(LayoutRules.AlignParentRight);
            maxTxt = new TextView(context);
            maxTxt.LayoutParameters = maxParam;
            maxTxt.Text = "100";
            maxTxt.SetTextColor(Android.Graphics.Color.White);

            relLayout.AddView(valTxt);
            relLayout.AddView(maxTxt);

            ll.AddView(relLayout);

            llParam.Gravity = GravityFlags.Center;
            ll.LayoutParameters = llParam;

            builder = new AlertDialog.Builder(context);
            // Back-press cancelling and outside-touch cancelling are both off by default; the
            // Cancelable property turns them on or off together.
            builder.SetCancelable(false); // Make it Dialog Not cancelable
            builder.SetView(ll);

            dialog = builder.Create();
            dialog.SetCanceledOnTouchOutside(false);
            // CancelEvent fires only once the dialog has been made cancelable, and it is forwarded
            // as Cancelled.
            dialog.CancelEvent += dialog_CancelEvent;

            Window window = dialog.Window;
            if (window != null)
            {
                IWindowManager windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                WindowManagerLayoutParams layoutParams = new WindowManagerLayoutParams(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent, WindowManagerTypes.Phone, WindowManagerFlags.Fullscreen, Android.Graphics.Format.Translucent);
                // The dialog's current attributes are copied over the new parameters, and only
                // width and height are then set to wrap content, so the window fits the layout
                // instead of filling the screen.
                layoutParams.CopyFrom(dialog.Window.Attributes);
                layoutParams.Width = WindowManagerLayoutParams.WrapContent;
                layoutParams.Height = WindowManagerLayoutParams.WrapContent;
                dialog.Window.Attributes = layoutParams;
            }
        }

        public event EventHandler Cancelled;
        private void dialog_CancelEvent(object sender, EventArgs e)
        {
            // Sender is this wrapper, not the AlertDialog, and the event args are null.
            Cancelled?.Invoke(this, null);
        }

        public Android.Graphics.Color ProgressColor
        {
            set
            {
                // Multiplies the indeterminate drawable's colours by the value, so it tints only
                // the looping animation, not determinate progress.
                progressBar.IndeterminateDrawable.SetColorFilter(value, Android.Graphics.PorterDuff.Mode.Multiply);
            }
        }

        public void SetProgress(int progress)
        {
            // Animates to the new value, which counts against Maximum.
            progressBar.SetProgress(progress, true);
        }

        /// <summary>
        /// Shows or hides both value labels together.
        /// </summary>
        public ViewStates ValueStates
        {
            set
            {
                maxTxt.Visibility = value;
                valTxt.Visibility = value;
            }
        }

        public string Title
        {
            get
            {
                return tvText.Text;
            }
            set
            {
                tvText.Text = value;
            }
        }

        public string ValueLeft
        {
            get
            {
                return valTxt.Text;
            }
            set
            {
                valTxt.Text = value;
            }
        }

        public string ValueRight
        {
            get
            {
                return maxTxt.Text;
            }
            set
            {
                maxTxt.Text = value;
            }
        }

        /// <summary>
        /// Applies to the title and both labels, replacing the black and white set in the
        /// constructor.
        /// </summary>
        public Android.Graphics.Color TextColor
        {
            set
            {
                tvText.SetTextColor(value);
                valTxt.SetTextColor(value);
                maxTxt.SetTextColor(value);
            }
        }

        public bool Indeterminate
        {
            get
            {
                return progressBar.Indeterminate;

            }
            set
            {
                progressBar.Indeterminate = value;
            }
        }

        /// <summary>
        /// The builder is updated too, but it only affects dialogs it creates afterwards; the
        /// existing dialog is changed directly.
        /// </summary>
        public bool Cancelable
        {
            set
            {
                dialog.SetCancelable(value);
                dialog.SetCanceledOnTouchOutside(value);
                builder.SetCancelable(value);
            }
        }

        public int Maximum
        {
            get
            {
                return progressBar.Max;
            }
            set
            {
                progressBar.Max = value;
            }
        }


        /// <summary>
        /// Sets the background of the content layout, not of the dialog window.
        /// </summary>
        public void SetBackgroundDrawableResource(int resId)
        {
            ll.SetBackgroundResource(resId);
        }


        public void Show()
        {
            dialog.Show();
        }

        /// <summary>
        /// Dismisses the dialog. With setNull true it also drops the reference, after which this
        /// instance can't be shown again, so ProgressDlg builds a new ProgressBarDialog for the
        /// next ShowDlg.
        /// </summary>
        public void Hide(bool setNull = true)
        {
            if (dialog != null)
            {
                dialog.Hide();
                dialog.Dismiss();
                if (setNull)
                    dialog = null;
            }

        }
    }
}
