/*
 * One configuration setting stored in SQLite, tied to a profile by id_profile; the database
 * assigns id on insert.
 */
using SQLite;

namespace SDF3Konfigurator.Models
{
    public class ConfigItem
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int id_profile { get; set; }
        public int category { get; set; }
        public int type { get; set; }
        public string name { get; set; }
        public string value1 { get; set; }
        public string title { get; set; }
    }
}
