/*
 * Places one hill section, referenced by its HillTemplate name, under its own GuidClass Id. Clone
 * copies it and gives the copy a cloned Id, or a fresh one when Id is null.
 */
using Firewood;

namespace RainbowDataModel
{
	public class HillInstance : ICloneable, IInstance
	{
        public GuidClass Id { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "HillTemplate", "Hill Section")]
        public string HillName { get; set; }

        public object Clone()
        {
            HillInstance clone = (HillInstance)MemberwiseClone();

            clone.Id = Id != null ? (GuidClass)Id.Clone() : new GuidClass();

            return clone;
        }

        public HillInstance()
        {
            Id = new GuidClass();
        }
	}
}
