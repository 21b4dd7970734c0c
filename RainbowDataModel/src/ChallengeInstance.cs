using Firewood;
using System;

namespace RainbowDataModel
{
    /// <summary>
    /// Represents a single version of a challenge.
    /// 
    /// Ie. travel a total amount of distance would make a difficulty
    /// vairation of the challenge.
    /// </summary>
    public class ChallengeInstance : Firewood.ICloneable, IInstance
    {
        public GuidClass Id { get; set; }
        public object Clone()
        {
            ChallengeInstance clone = (ChallengeInstance)MemberwiseClone();

            // The Id is cloned or created, so a copy never shares or lacks an Id. The other
            // members are a string and ints, copied by value.
            clone.Id = Id != null ? (GuidClass)Id.Clone() : new GuidClass();

            return clone;
        }

        public ChallengeInstance()
        {
            Id = new GuidClass();
        }

        public string ChallengeDescription { get; set; }

        /// <summary>
        /// There are three difficulty targets for the same challenge. ChallengeDescription is the
        /// text shown for it.
        /// </summary>
        public int Level1Target { get; set; }
        public int Level2Target { get; set; }
        public int Level3Target { get; set; }
    }

}
