/*
 * Profile row stored in SQLite and also posted to the server as JSON; configuration is a Base64
 * string of the kind AesHelper produces.
 */
using System;
using SQLite;

namespace SDF3Konfigurator.Models
{
    public enum EProfileAttrb
    {
        DEFAULT
    }

    public class Profile
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string name { get; set; }
        public int attr { get; set; }
        public DateTime created { get; set; }
        public string description { get; set; }
        public string configuration { get; set; }
        public string tag { get; set; }
        public bool isEncrypted { get; set; }
    }
}
