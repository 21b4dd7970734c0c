using Firewood;

namespace RainbowDataModel
{
	public class GameParamsTemplate : BaseTemplate, ICloneable
	{
        // Debugging
        public bool IsAudioOn { get; set; }
        public bool IsDrawRateOn { get; set; }
        public bool IsLifeDrainOn { get; set; }

        /// <summary>
        /// Gravity is the fall rate each step and MaxGravity bounds it. Keep MaxGravity at or above
        /// Gravity.
        /// </summary>
        public float Gravity { get; set; }                  // How fast the head falls
        public float MaxGravity { get; set; }
        public float Lift { get; set; }                     // How fast the head accelerates when holding down, turns into air spin when on the ground
        public float Stall { get; set; }                    // How fast the head decelerates when not holding down.
        public float LiftReductionBasedOnSpeed { get; set; }// Reduce lift if moving fast
        public float Friction { get; set; }                 // How much air friction affects the head
        /// <summary>
        /// Bounciness is a fraction from 0 to 1. For example, 0.8 turns an impact speed of 10 into
        /// a rebound of 8.
        /// </summary>
        [UIControlType(UIControlType.Float, "0.0 - 1.0 Amount of original velocity that is sustained after bounce.")]
        public float Bounciness { get; set; }              // Amount of original velocity that is sustained after a bounce
        public float CloudTouchHeight { get; set; }
        public int CloudTouchLifeBonus { get; set; }
        [UIControlType(UIControlType.InGameDropdown, "CloudTemplate", "the cloud.")]
        public string Cloud { get; set; }                  // For playing with the cloud's visual size (because of squish, size should not be changed after cloud initialize. use events to enlarge or shrink temporarily.
        public float CloudSize { get; set; }
        public float CloudDiveShrink { get; set; }
        public float CloudOilShrink { get; set; }
        public float CloudTornadoGrow { get; set; }

        /// <summary>
        /// Progression names a ProgressionTemplate, which gives the ordered levels to play.
        /// </summary>
        [UIControlType(UIControlType.InGameDropdown, "ProgressionTemplate", "the level progression.")]
        public string Progression { get; set; }             // How a level will progress

        // Rendering
        public int NumHillSamples { get; set; }             // How many tri groups the hill is drawn as

        // Background rendering
        public float BackgroundWidth { get; set; }
        public float BackgroundHeight { get; set; }
        public float BackgroundZ { get; set; }
        public float BackgroundMargin { get; set; }
        public float BackgroundLayer2Width { get; set; }
        public float BackgroundLayer2Height { get; set; }
        public float BackgroundLayer2Z { get; set; }
        public float BackgroundLayer2Margin { get; set; }
        public float BackgroundLayer3Width { get; set; }
        public float BackgroundLayer3Height { get; set; }
        public float BackgroundLayer3Z { get; set; }

        // Game Mechanics
        public int LifeDecrement { get; set; }
        public int LifeLossFromGroundSmash { get; set; }    // How much life is lost from smashing the ground 1 time.
        public int DecrementMaxSpeed { get; set; }          // How quickly the max speed drops off.
        public int PowerUpTimerTornado { get; set; }        // How long the tornado powerup can be used until the cloud must land.
        public int PowerUpTimerStickToGround { get; set; }
        public float PowerUpStickToGroundMinSpeed { get; set; }
        public float PowerUpSpeedBoostMultiplier { get; set; }
        public int PowerUpTimerSpeedBoost { get; set; }
        
        /// <summary>
        /// At zero, a grounded cloud below this speed falls as if it were still.
        /// </summary>
        public float GroundMinSpeed { get; set; }            // zero means the cloud 'falls' (as if still) if his speed is below this and he is on the ground and touches it.
        public float SmashSpeed { get; set; }                // this is the speed the user must be moving to earn the smash powerup.
        public float SmashSpeedSlowdownThreshold { get; set; }
        public float CloudMaxSpeed { get; set; }             // The maximum amount of velocity that the cloud can acheive - to control bouncing severity. (or if gravity was not attached it would speed up infinitely)
        /// <summary>
        /// The starting life must lie between MinLife and MaxLife.
        /// </summary>
        public float MinLife { get; set; }                   // Starting level of life - must be between min and max
        public float MaxLife { get; set; }                   // maximum life that can be achieved
        public float MinTailLength { get; set; }
        public float MaxTailLength { get; set; }             // tame this way, when there aren't as many, it is easier
        public float TailGeomSpacing { get; set; }           // y spacing of the tail
        public float TailLengthMultiplierX { get; set; }
        public float TailStartHeight { get; set; }
        public float TailEndHeight { get; set; }
        public int EatClosedFaceTimerDuration { get; set; }
        /// <summary>
        /// Values of about 0.5 to 1.5 make the cloud more likely to leave the ground.
        /// </summary>
        public float GroundEpsilon { get; set; }             // to help the head leave the ground. A value (0.5 - 1.5) causes the cloud to be more likely to leave the ground (or stay a flying moment).
        public int MaxScoreScreen { get; set; }
        /// <summary>
        /// Life is added every 0.25 s of air time. For example, 2 s at a value of 3 adds 8 × 3 =
        /// 24.
        /// </summary>
        public int AirTimeBonusLife { get; set; }            // amount of life increased by each 0.25 seconds
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Best Mile Marker.")]
        public string MileMarkerBest { get; set; }
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Last Mile Marker.")]
        public string MileMarkerLast { get; set; }
        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Blank Mile Marker.")]
        public string MileMarkerBlank { get; set; }
        public float MaxHeight { get; set; }

        // tutorial
        [UIControlType(UIControlType.Float, "Speed below which the tutorial turns on.")]
        public float TutorialSpeed { get; set; }    // speed below which the tutorial might turn on.
        /// <summary>
        /// Keep the min below the max. The dive tutorial only shows while the cloud's height above
        /// the ground is between them.
        /// </summary>
        [UIControlType(UIControlType.Float, "Min height from ground to show dive tutorial.")]
        public float TutorialDiveMinHeight { get; set; }    // if the cloud is beyond this height from the ground the dive tutorial will turn on.
        [UIControlType(UIControlType.Float, "Max height from ground to show dive tutorial.")]
        public float TutorialDiveMaxHeight { get; set; }    // if the cloud is beyond this height from the ground the dive tutorial will turn off.

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Game Over Screen")]
        public string GameOver { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Pause Screen")]
        public string PauseScreen { get; set; }

        // Camera
        [UIControlType(UIControlType.Float, "Depth ui is drawn at: back is 0.")]
        public float UIDepth { get; set; }

        [UIControlType(UIControlType.Float, "Camera height offset")]
        public float CamHeightOffset { get; set; }              // where the min level of the cloud is on the screen
        [UIControlType(UIControlType.Float, "Minimum cloud height for the camera to move")]
        public float CamMinCloudHeight { get; set; }
        [UIControlType(UIControlType.Float, "Maximum cloud height for the camera to follow")]
        public float CamMaxCloudHeight { get; set; }
        [UIControlType(UIControlType.Float, "The distance the camera looks ahead to find it's new bottom frame height.")]
        public float CamLookAheadDistance { get; set; }

        [UIControlType(UIControlType.Float, "The height of the ground geometry.")]
        public float GroundHeight { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Tutorial Press Image.")]
        public string TutorialPress { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Tutorial Release Image.")]
        public string TutorialRelease { get; set; }

        [UIControlType(UIControlType.InGameDropdown, "TextureRegionTemplate", "Tutorial Dive Image.")]
        public string TutorialPressToDive { get; set; }

        /// <summary>
        /// TutorialTimerMin and TutorialTimerMax form a range. Keep min at or below max.
        /// </summary>
        public int TutorialTimerMin { get; set; }
        public int TutorialTimerMax { get; set; }

        public int SplashTimer { get; set; }

        // Achievement system
        public float HighHealthPercent { get; set; }
        public float LowHealthPercent { get; set; }

        public object Clone()
        {
            // Every member is a value type or a string, so the clone shares nothing that can
            // change.
            return MemberwiseClone();
        }

	}
}
