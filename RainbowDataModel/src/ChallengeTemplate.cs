using Firewood;
using System;

namespace RainbowDataModel
{
    /// <summary>
    /// Values run from 0 in declaration order. Adding or reordering members before Count shifts
    /// every later value and changes Count.
    /// </summary>
    public enum ChallengeTypes
    {
        /// <summary>
        /// Each member has a ChallengeTemplate property of the same name, and the two lists are
        /// kept in step.
        /// </summary>
        GetXTotalDistance = 0,          // get X total distance
        EatXTotalPeople,                // Eat X People Total
        CloudTouchXTimes,               // Touch Clouds X Times
        TravelXWithHighHealth,          // 75% Health or higher travel X Miles
        TravelXWithLowHealth,           // 25% Health or less travel X Miles
        EatXPeopleUsingOil,             // Eat X people using oil
        EatXPeopleUsingTornado,         // Eat X People using tornado
        SmashXPowerUps,                 // Smash X power ups
        ReachXWithoutPowerUps,          // Reach X height with out power ups
        AngelsEatXPeople,               // Angles eat X people
        TravelXWith3Angels,             // Have 3 angels travel X miles
        MaxAirtimeOfX,                  // Reach a max airtime of X distance
        GetXCloudTouchesInARow,         // Touch clouds X times in a row

        ReachXWithoutCloudTouches,      // Reach X height without touching a cloud
        ReachXWithoutGroundSmashing,    // Reach a height of X without gronud smashing

        /// <summary>
        /// Count is 15, the number of real challenge types, so it can serve as a size or loop
        /// bound. It is not a challenge itself.
        /// </summary>
        Count,
    }

    /// <summary>
    /// A challenge is the holding object for an achievable milestone in the game.
    /// It has a title and a description.The title has replaceable values.
    /// 
    /// Discovered Challenges are challenges the player is viewing and has learned about.
    /// Completed Challenges are challenges the player has completed and should now receive rewards for.
    /// </summary>
    public class ChallengeTemplate : BaseTemplate, Firewood.ICloneable
    {
        /// <summary>
        /// One ChallengeInstance per ChallengeTypes member, named to match it.
        /// </summary>
        public ChallengeInstance GetXTotalDistance { get; set; }

        public ChallengeInstance EatXTotalPeople { get; set; }

        public ChallengeInstance CloudTouchXTimes { get; set; }

        public ChallengeInstance TravelXWithHighHealth { get; set; }

        public ChallengeInstance TravelXWithLowHealth { get; set; }

        public ChallengeInstance EatXPeopleUsingOil { get; set; }

        public ChallengeInstance EatXPeopleUsingTornado { get; set; }

        public ChallengeInstance SmashXPowerUps { get; set; }

        public ChallengeInstance ReachXWithoutPowerUps { get; set; }

        public ChallengeInstance AngelsEatXPeople { get; set; }

        public ChallengeInstance TravelXWith3Angels { get; set; }

        public ChallengeInstance MaxAirtimeOfX { get; set; }

        public ChallengeInstance GetXCloudTouchesInARow { get; set; }

        public ChallengeInstance ReachXWithoutCloudTouches { get; set; }

        public ChallengeInstance ReachXWithoutGroundSmashing { get; set; }

        public object Clone()
        {
            // This is a shallow copy. The clone holds the same ChallengeInstance objects, so
            // editing one through the clone also changes the original.
            return MemberwiseClone();
        }
    }
}
