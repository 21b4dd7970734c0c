/*
 * Holds one line of monologue text with a GuidClass Id set at construction. Clone copies the text
 * and gives the copy a cloned Id, or a new one if Id is null.
 */
using Firewood;

namespace RainbowDataModel
{
    public class MonologueLineInstance : ICloneable, IInstance
	{
        public GuidClass Id { get; set; }

        // The lines that the head will say.
        public string Line { get; set; }

        public object Clone()
        {
            MonologueLineInstance clone = (MonologueLineInstance)MemberwiseClone();

            clone.Id = Id != null ? (GuidClass)Id.Clone() : new GuidClass();

            return clone;
        }

        public MonologueLineInstance()
        {
            Id = new GuidClass();
        }
	}
}
