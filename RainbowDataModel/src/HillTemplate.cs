using System.Collections.Generic;
using Firewood;

namespace RainbowDataModel
{
    public enum HillDifficulty
    {
        /// <summary>
        /// None is 0, the default for a hill whose difficulty was never set.
        /// </summary>
        None = 0,
        Easy = 1,
        Medium = 2,
        Hard = 3,
    }

    // Manages loading of a hill. The hill template, dictate the characteristics
    // of a random generation of the hill. (The lowest point tolerance for example)
    public class HillTemplate : BaseTemplate, ICloneable
	{
        public int NumHills { get; set; }                   // How many curves there will be.
        /// <summary>
        /// Each PowerUpPlacementInstance flags which power-ups may appear.
        /// </summary>
        public List<PowerUpPlacementInstance> PowerUps { get; set; }

        // Max and min are need to place hills into the level.
        public float DistanceBetweenHillsMin { get; set; }
        public float DistanceBetweenHillsMax { get; set; }
        public float HillHeightMin { get; set; }            // How tall the crest is of the upper hills dimmensions
        public float HillHeightMax { get; set; }
        public float HillValleyMin { get; set; }            // How low the hitting zone of the lower hills dimmensions
        public float HillValleyMax { get; set; }
        public float HillHeightTrend { get; set; }          // the height progression of the level.
        public float HillTangentMin { get; set; }           // How aggressively the hill rises and lowers.
        public float HillTangentMax { get; set; }
        public int PickUpsPerCurve { get; set; }
        public HillDifficulty Difficulty { get; set; }

        public object Clone()
        {
            // This is a shallow copy. PowerUps is the same list as the original's, so changes to
            // it show in both.
            return MemberwiseClone();
        }
	}
}
