/*
 * Holds the game's tunable settings as plain settable properties: physics, clouds, background
 * layers, power-ups, life, tail, camera, tutorial, UI text and timers. The static Active property
 * holds the shared current set. FromTemplate builds a new instance by copying, through reflection,
 * every public property of a GameParamsTemplate onto the same-named property here, then records
 * the template's key. Conversion only runs one way, because ToTemplate always throws. Clone gives
 * a copy of every property value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Firewood;

using RainbowDataModel;

namespace Rainbow
{
    public class GameParams : GameObject, ITemplated<GameParams, GameParamsTemplate>, Firewood.ICloneable
    {
        /// <summary>
        /// Static and shared by all callers: whatever instance was last assigned is what every
        /// reader of GameParams.Active sees, and it stays null until something assigns it.
        /// </summary>
        public static GameParams Active { get; set; }

        #region Properties
        public bool IsAudioOn { get; set; }

        public bool IsDrawRateOn { get; set; }

        public bool IsLifeDrainOn { get; set; }

        public float Gravity { get; set; }

        public float MaxGravity { get; set; }

        public float Lift { get; set; }

        public float Stall { get; set; }

        public float LiftReductionBasedOnSpeed { get; set; }

        public float Friction { get; set; }

        public float Bounciness { get; set; }

        public float CloudTouchHeight { get; set; }

        public int CloudTouchLifeBonus { get; set; }

        public string Cloud { get; set; }
        public float CloudSize { get; set; }
        public float CloudDiveShrink { get; set; }
        public float CloudOilShrink { get; set; }
        public float CloudTornadoGrow { get; set; }

        public string Progression { get; set; }
        public int NumHillSamples { get; set; }

        //Background Properties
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

        #region Powerups
        public int LifeDecrement { get; set; }

        public int LifeLossFromGroundSmash { get; set; }

        public int DecrementMaxSpeed { get; set; }

        public int PowerUpTimerTornado { get; set; }

        public int PowerUpTimerStickToGround { get; set; }

        public float PowerUpStickToGroundMinSpeed { get; set; }

        public float PowerUpSpeedBoostMultiplier { get; set; }

        public int PowerUpTimerSpeedBoost { get; set; }

        public float GroundMinSpeed { get; set; }

        public float SmashSpeed { get; set; }

        public float SmashSpeedSlowdownThreshold { get; set; }

        public float CloudMaxSpeed { get; set; }

        #endregion

        public float MinLife { get; set; }

        public float MaxLife { get; set; }

        public float MinTailLength { get; set; }

        public float MaxTailLength { get; set; }

        public float TailLengthMultiplierX { get; set; }

        public float TailStartHeight { get; set; }

        public float TailEndHeight { get; set; }

        public float TailGeomSpacing { get; set; }

        public int EatClosedFaceTimerDuration { get; set; }

        public float GroundEpsilon { get; set; }

        public int MaxScoreScreen { get; set; }

        public int AirTimeBonusLife { get; set; }

        public float MaxHeight { get; set; }

        public string MileMarkerBest { get; set; }

        public string MileMarkerLast { get; set; }

        public string MileMarkerBlank { get; set; }

        public float TutorialSpeed { get; set; }

        public float TutorialDiveMinHeight { get; set; }

        public float TutorialDiveMaxHeight { get; set; }
        public string GameOver { get; set; }

        public string PauseScreen { get; set; }

        public float UIDepth { get; set; }

        public float CamHeightOffset { get; set; }

        public float CamMinCloudHeight { get; set; }

        public float CamMaxCloudHeight { get; set; }

        public float CamLookAheadDistance { get; set; }

        public float GroundHeight { get; set; }

        public string TutorialPress { get; set; }

        public string TutorialRelease { get; set; }

        public string TutorialPressToDive { get; set; }

        public int TutorialTimerMin { get; set; }

        public int TutorialTimerMax { get; set; }

        public int SplashTimer { get; set; }

        public float HighHealthPercent { get; set; }

        public float LowHealthPercent { get; set; }

        #endregion

        #region Clonable Implementation
        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every property here is a bool, int, float or
        /// immutable string, so the copy can be changed without affecting the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion

        #region FactoryStuff

        /// <summary>
        /// Set only by FromTemplate and exposed read-only through Key. Instances made any other way
        /// keep it null.
        /// </summary>
        private string key;

        /// <summary>
        /// One static factory shared by all code. It is parameterised on this type and its template
        /// type, so it can produce GameParams from GameParamsTemplate data.
        /// </summary>
        public static PersistentPrototypeFactory<GameParams, GameParamsTemplate> factory =
            new PersistentPrototypeFactory<GameParams, GameParamsTemplate>();

        /// <summary>
        /// Always throws NotSupportedException, whatever key is passed, so a GameParams can never
        /// be turned back into a template.
        /// </summary>
        public GameParamsTemplate ToTemplate(string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ignores both this instance and the content manager, and returns a fresh object filled
        /// only from the template.
        /// </summary>
        public GameParams FromTemplate(ContentManager content, GameParamsTemplate template)
        {
            //-------------------------------------------
            //Create the object instance.
            GameParams gameObject = new GameParams();
            //-------------------------------------------
            //Assigne properties in the template to this object.
            Type templateType = template.GetType();
            Type gameObjectType = gameObject.GetType();
            // GetProperties returns the public properties of the template's runtime type. The copy
            // below therefore follows whatever that type declares, not the list declared here.
            System.Reflection.PropertyInfo[] properties = templateType.GetProperties();

            foreach (System.Reflection.PropertyInfo aProperty in properties)
            {
                // These three names are template bookkeeping. Key has no setter on GameParams, and
                // BasedOn and IsAbstract are not among the properties declared here, so copying
                // them would throw.
                if (aProperty.Name != "Key" && aProperty.Name != "BasedOn" && aProperty.Name != "IsAbstract")
                {
                    // Precondition: every other template property needs a public, settable
                    // property of the same name and a compatible type on GameParams. If the name
                    // is missing, GetProperty returns null and the call throws
                    // NullReferenceException; a type mismatch makes SetValue throw. For example, a
                    // template Gravity of 9.8 ends up as gameObject.Gravity = 9.8.
                    gameObjectType.GetProperty(aProperty.Name).SetValue(gameObject, aProperty.GetValue(template, null), null);
                }
            }

            //-------------------------------------------
            //Keep track of the key
            gameObject.key = template.Key;
            // The key is assigned after the property loop, directly to the private field, because
            // Key cannot be set through reflection.
            return gameObject;
        }

        public string Key
        {
            get { return key; }
        }
        #endregion
    }
}
