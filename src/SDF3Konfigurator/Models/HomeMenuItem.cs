/*
 * A menu entry pairs a page kind with a title and an image name; both enums list four page kinds
 * in matching order.
 */
namespace SDF3Konfigurator.Models
{
    public enum MenuItemType
    {
        DeviceConfig,
        ProfilesPage,
        SimpleConfigPage,
        About
    }

    public enum EMenuItems
    {
        CONFIG,
        PROFILE,
        SIMPLE,
        ABOUT
    }

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        public string ImageName { get; set; }
    }
}
