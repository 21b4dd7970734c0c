/*
 * Groups monologue lines into one block with its own GuidClass Id. Clone gives the copy a cloned
 * or new Id, but the copy shares the same Lines list with the original.
 */
using System.Collections.Generic;
using Firewood;

namespace RainbowDataModel
{
    public class MonologueBlockOfLinesInstance : ICloneable, IInstance
	{
        public GuidClass Id { get; set; }
        public List<MonologueLineInstance> Lines { get; set; }

        public object Clone()
        {
            MonologueBlockOfLinesInstance clone = (MonologueBlockOfLinesInstance)MemberwiseClone();

            clone.Id = Id != null ? (GuidClass)Id.Clone() : new GuidClass();

            return clone;
        }

        public MonologueBlockOfLinesInstance()
        {
            Id = new GuidClass();
        }
	}
}
