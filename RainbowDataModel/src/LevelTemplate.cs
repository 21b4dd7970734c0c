using System.Collections.Generic;
using Firewood;

namespace RainbowDataModel
{
	// Manages loading of a level.
	// Any member variable that wants to reference or contain this object, need only
	// hold it's name.
	public class LevelTemplate : BaseTemplate, ICloneable
	{
        // Each hill is an element in the ordered list, as they should progress during the level.
        // Each elements name maps to a HillTemplate.
	    public List<HillInstance> HillSections { get; set; }

        // Percentages to determine which hills fall in the level - Denotes how much of each
        // difficulty to include in the level. (Can evenly be divided among many hill sections of each type)
        public int Easy { get; set; }
        /// <summary>
        /// Easy, Medium and Hard are percentages that decide which hills fall in the level. For
        /// example, 50/30/20 takes half its share from easy hills.
        /// </summary>
        public int Medium { get; set; }
        public int Hard { get; set; }

        // How often to spawn power ups. 0 - none, 10 - maximum
        public int powerUpFrequency { get; set; }

        // How often to spawn pickups. 0 - none, 10 - maximum
        public int pickUpFrequency { get; set; }

        // Maximum height of this level.
        public float MaxHeight { get; set; }

        // pick ups are grouped according to the level of difficulty that player must endure to fly high enough to get them.
        public int minPickUpsBeforeGap { get; set; }
        /// <summary>
        /// The pick-up run length and the gap size are each ranges. Keep every min at or below its
        /// max.
        /// </summary>
        public int maxPickUpsBeforeGap { get; set; }
        public int minPickUpGapSize { get; set; }
        public int maxPickUpGapSize { get; set; }

        // Texture
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Level Mile Marker")]
        public string LevelMileMarker { get; set; }

        /// <summary>
        /// These strings are TextureRegionTemplate names picked from the editor dropdown, not
        /// texture data.
        /// </summary>
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Texture region.")]
        public string TexRegionNameGround { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Far background.")]
        public string TexRegionNameFarBG { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Near background.")]
        public string TexRegionNameNearBG { get; set; }

        public object Clone()
        {
            // This is a shallow copy. HillSections stays the same list, so adding or removing
            // hills on the clone also changes the original.
            return MemberwiseClone();
        }
    }
}
