/*
 * Pairs a display Name with a Value; ToString is declared with new, so it returns Value only when
 * called through this type.
 */
namespace SDF3Konfigurator.ViewModels
{
    public class IdentyficatorItem
    {
        public IdentyficatorItem(string name, string value)
        {
            Name=name;
            Value = value;
        }

        public string Value { get; set; }
        public string Name { get; set; }

        public new string ToString()
        {
            return this.Value;
        }


    }
}
