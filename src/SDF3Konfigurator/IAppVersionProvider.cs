/*
 * Lets shared code ask the platform for the installed app's version string.
 */
namespace SDF3Konfigurator
{
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}
