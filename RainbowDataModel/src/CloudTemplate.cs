/*
 * Holds the settings for one cloud: a gravity multiplier, a starting life value, and the names of
 * the texture regions and particle systems used for its faces, eating, death, smashing, boosts and
 * explosions. Each name property carries a UIControlType InGameDropdown attribute whose second
 * argument names the kind of template the string points to, either TextureRegionTemplate or
 * ParticleSystemTemplate. Clone returns a member-wise copy.
 */
using Firewood;

namespace RainbowDataModel
{
	// Manages loading of a cloud and CloudManager. The cloud template, should
    // have a tail that is affected by gravity, a pointy tip and temporary effects
    // as the cloud flies (speed, stall).
	public class CloudTemplate : BaseTemplate, ICloneable
	{
	    /// <summary>
	    /// Stored as given, with no range checked in this class.
	    /// </summary>
	    public float GravityMultiplier { get; set; }

	    /// <summary>
	    /// Holds the name of a TextureRegionTemplate, not the texture itself. The attribute's
	    /// second argument names the template kind behind the dropdown, and its third is the label
	    /// text.
	    /// </summary>
	    [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
	    public string TexRegionFloatFace { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
	    public string TexRegionDiveFace { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionEatOpen { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionEatClose { get; set; }

        /// <summary>
        /// Names a ParticleSystemTemplate. This and every other particle property share the label
        /// "Destroy Particle System", so only the property name tells them apart.
        /// </summary>
        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleSystemName { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleSystemNameSmash { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionBlackEatOpen { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionBlackEatClose { get; set; }
        
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionTornadoEat { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionDead { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionRed { get; set; }

        /// <summary>
        /// Starting life for the cloud, an int kept with no bounds check here.
        /// </summary>
        public int startLife { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleCloudLayerSmash { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleCloudGround { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleCloudGroundBlack { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleSpeedBoost { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleSpeedBoostExplosion { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleOilExplosion { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleBlimpExplosion { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "ParticleSystemTemplate", "Destroy Particle System")]
        public string ParticleExplosionLayer2 { get; set; }

        /// <summary>
        /// Shallow copy. The properties declared here are value types or immutable strings, so
        /// changing one on the clone leaves the original unchanged. Inherited BaseTemplate members
        /// are copied the same shallow way.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
	}
}
