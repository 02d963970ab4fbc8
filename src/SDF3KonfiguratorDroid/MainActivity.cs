/*
 * Starts the app: sets up the Forms AppCompat activity with its tab and toolbar layouts,
 * initialises Forms and the user-dialog library, loads the shared App and asks for Bluetooth,
 * location and network permissions.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V7.App;
using static Android.Media.CamcorderProfile;

namespace SDF3Konfigurator.Droid
{
    /// <summary>
    /// Listing orientation and screen-size changes keeps the activity from being recreated on
    /// rotation.
    /// </summary>
    [Activity(Label = "SDF3 Konfigurator", MainLauncher = true, Icon = "@mipmap/icon", Theme = "@style/MainTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These must be set before base.OnCreate, which reads them to inflate the tab bar and
            // toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Forms and UserDialogs must be initialised before LoadApplication, because the App's
            // pages use them.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);
            LoadApplication(new App());
            // Asks for all permissions in permissionsArray under request code 0 right after the
            // app loads.
            RequestPermissions(permissionsArray, 0);
        }
        private string[] permissionsArray = { "android.permission.BLUETOOTH", "android.permission.BLUETOOTH_ADMIN", "android.permission.ACCESS_COARSE_LOCATION",
                                    "android.permission.ACCESS_FINE_LOCATION", "android.permission.CHANGE_WIFI_STATE", "android.permission.CHANGE_NETWORK_STATE", "android.permission.ACCESS_WIFI_STATE", "android.permission.ACCESS_NETWORK_STATE"};

    }
}
