using System.Collections.Generic;
using Firewood;

namespace RainbowDataModel
{
	public class MonologueManagerTemplate : BaseTemplate, ICloneable
	{
        // Holds lists of lines/blocks for each type of level - normal, angel
        public List<MonologueBlockOfLinesInstance> NormalLines { get; set; }
        /// <summary>
        /// There is one list of line blocks per mode: normal, angel and turned off.
        /// </summary>
        public List<MonologueBlockOfLinesInstance> AngelLines { get; set; }
        public List<MonologueBlockOfLinesInstance> TurnedOffLines { get; set; }

        public object Clone()
        {
            // This is a shallow copy. All three lists, and the blocks in them, are shared with the
            // original.
            return MemberwiseClone();
        }

	}
}
