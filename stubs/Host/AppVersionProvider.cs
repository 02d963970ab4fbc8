// Stands for Droid's AppVersionProvider: the version name Android reports for the installed app.
namespace SDF3Konfigurator.Host
{
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion => "1.31";
    }
}
