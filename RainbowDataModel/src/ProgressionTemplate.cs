using System.Collections.Generic;
using Firewood;

namespace RainbowDataModel
{
	// Manages loading of progressions - for different difficulty levels of the game.
	// Any member variable that wants to reference or contain this object, need only
	// hold it's name.
	public class ProgressionTemplate : BaseTemplate, ICloneable
	{
        // Each logical block, makes up one level - in order from easiest to hardest.
        public List<LevelReference> Levels { get; set; }
        public Vector3Class CloudStartPosition { get; set; }
        public Vector3Class CloudStartVelocity { get; set; }
        public float MaxHeight { get; set; }

        public object Clone()
        {
            // MemberwiseClone copies MaxHeight. The reference members are then replaced below, so
            // editing the clone's list or start vectors leaves the original unchanged.
            ProgressionTemplate clone = (ProgressionTemplate)MemberwiseClone();

            // The clone gets its own list. Its LevelReference entries are the same objects as the
            // original's. A null list stays null, and an empty list becomes a new empty list.
            clone.Levels = Levels != null ? new List<LevelReference>(Levels) : null;
            // Each vector is cloned separately, so moving the clone's start point never moves the
            // original's.
            clone.CloudStartPosition = CloudStartPosition != null ? (Vector3Class)CloudStartPosition.Clone() : null;
            clone.CloudStartVelocity = CloudStartVelocity != null ? (Vector3Class)CloudStartVelocity.Clone() : null;

            return clone;
        }
    }
}
