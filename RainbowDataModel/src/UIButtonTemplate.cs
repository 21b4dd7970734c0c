using Firewood;

namespace RainbowDataModel
{
	// Any member variable that wants to reference or contain this object, need only
	// hold it's name.
	public class UIButtonTemplate : BaseTemplate, ICloneable
    {
        /// <summary>
        /// outPos and inPos are the two positions the button moves between over transitionTime.
        /// </summary>
        public Vector3Class outPos { get; set; }
        public Vector3Class inPos { get; set; }
        public int transitionTime { get; set; }

        // Texture
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionName { get; set; }
        public float size { get; set; }
        public bool bounceIn { get; set; }
        public bool notSquishable { get; set; }

        public object Clone()
        {
            // This is a shallow copy. outPos and inPos are the same Vector3Class objects, so
            // moving one on the clone moves the original too.
            return MemberwiseClone();
        }
	}
}
