/*
 * Exposes the progress dialog to shared code through IProgressDlg by keeping at most one
 * ProgressBarDialog. It creates the dialog on the current Forms activity, updates it while shown
 * and discards it on hide.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using SDF3Konfigurator.Models;
using Acr.UserDialogs;


using AndroidHUD;


namespace SDF3Konfigurator.Droid
{
    class ProgressDlg : IProgressDlg
    {
        ProgressBarDialog dlg;

        public void ShowDlg()
        {
            // Forms.Context must be an Activity for the dialog window to attach.
            Activity context = (Activity)Xamarin.Forms.Forms.Context;
            if (dlg == null)
            {
                dlg = new ProgressBarDialog(context);
            }
            else
            {
                // A second ShowDlg while one is shown does nothing.
                return;
            }
            dlg.Show();
        }

        public void SetProgressData(int progress, String title)
        {
            // Updates sent before ShowDlg or after HideDlg are ignored.
            if (dlg == null) return;
            dlg.Title = title;
            dlg.SetProgress(progress);
        }

        public void HideDlg()
        {
            if (dlg != null)
                dlg.Hide();
            dlg = null;
        }
    }
}
