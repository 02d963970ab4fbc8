/*
 * Name and value pair, both set by the constructor and still writable.
 */
namespace SDF3Konfigurator.ViewModels
{
    public class InterfaceDetail
    {
        public InterfaceDetail(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
