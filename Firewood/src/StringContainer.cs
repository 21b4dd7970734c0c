/*
 * Wraps a string name, with implicit conversions in both directions.
 */
namespace Firewood
{
    public class StringContainer
    {
        public string Name { get; set; }
        public static implicit operator string(StringContainer item)
        {
            // Converting a null container yields null instead of throwing.
            if (item == null)
                return null;
            return item.Name;
        }
        public static implicit operator StringContainer(string name)
        {
            // Each conversion from a string makes a new container, even for null.
            return new StringContainer()
            {
                Name = name
            };
        }
    }
}
