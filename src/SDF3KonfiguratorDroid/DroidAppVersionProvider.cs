/*
 * Registers an Android implementation with the Xamarin.Forms DependencyService that reports the
 * installed package's version name.
 */
[assembly: Xamarin.Forms.Dependency(typeof(SDF3Konfigurator.Droid.AppVersionProvider))]
namespace SDF3Konfigurator.Droid
{
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion
        {
            get
            {
                var context = Android.App.Application.Context;
                var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // Appending an empty string turns a null VersionName into "".
                return info.VersionName + "";
            }
        }
    }
}
