using Firewood;

namespace RainbowDataModel
{
	// Any member variable that wants to reference or contain this object, need only
	// hold it's name.
	public class PickUpTemplate : BaseTemplate, ICloneable
	{
        public int life { get; set; }
        public float size { get; set; }
        public int offsetFromGround { get; set; }
        public float pickUpDistance { get; set; }
        // Texture
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionName { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleSystemName { get; set; }

        public object Clone()
        {
            // Every member is a value type or a string, so a memberwise copy is fully independent.
            return MemberwiseClone();
        }
	}
}
