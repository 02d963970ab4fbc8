/*
 * SQLite row holding app-wide settings, here the id of the selected profile.
 */
using SQLite;

namespace SDF3Konfigurator.Models
{
    public class AppConfig
    {
        [PrimaryKey]
        public int id { get; set; }
        public int selectedProfileId { get; set; }
    }
}
