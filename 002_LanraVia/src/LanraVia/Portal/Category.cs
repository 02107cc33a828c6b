/*
 * Holds a key and a label; its text form is the label, or the key when the label is null or empty.
 */
namespace LanraVia.Portal
{
    public class Category
    {
        public string Key { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Label))
            {
                return Label;
            }
            return Key;
        }

    }
}
