/*
 * Log entry; fulldata joins cmd and data with a single space.
 */
namespace SDF3Konfigurator.Models
{
    public class LogItem
    {
        public string cmd { get; set; }
        public string dateTime { get; set; }
        public string data { get; set; }
        public string fulldata => cmd + " " + data;
    }
}
