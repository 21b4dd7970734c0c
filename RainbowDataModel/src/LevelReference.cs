using Firewood;

namespace RainbowDataModel
{
    /// <summary>
    /// It is a logical block that maps to
    /// the index into the ProgressionTemplate's Level list.
    /// LogicalIDs - Refers to the visual collection of levels
    /// </summary>
    public class LevelReference : ICloneable
    {
        // The name of a level template
        [UIControlType(UIControlType.InGameDropdown, "LevelTemplate", "the level.")]
        public string Name { get; set; }

        /// <summary>
        /// Name is the only member and is a string, so a memberwise copy is fully independent.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
	}
}
