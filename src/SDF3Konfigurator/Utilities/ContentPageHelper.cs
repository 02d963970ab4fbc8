using Xamarin.Forms;

namespace SDF3Konfigurator.Utilities
{
    /// <summary>
    /// Static slot holding a single Page instance shared across the app.
    /// </summary>
    public static class ContentPageHelper
    {
        public static Page WlanPage { get; set; }
    }
}
