/*
 * Runs one play session of the cloud game. Initialize builds the level progression, the cloud, the
 * HUD sprites, the timers and the menu buttons. The class then exposes method groups per game
 * state (BeginningIdle, BeginningTransition, Idle, Pause, DeathSequence, the tutorials,
 * ChallengeIntro, ChallengeResults and ScoreScreen) as _Enter, _Update, _Render and _Exit, plus
 * boolean X_TO_Y methods that report when a transition is due. During play, Idle_Update moves the
 * cloud, picks the current level from its X position, detects take-offs and crossings of the
 * cloud-touch line, runs power-up timers and face animation, applies dive input, feeds the
 * distance challenges and raises IsGameOver when life runs out. Pick-up and smash callbacks change
 * the shared cloud life, timers, angel list and per-run flags that Idle_Update and the tutorial
 * predicates read. Initialize must run before anything else, and the render methods rely on an
 * update having set viewBounds, currentLevel, prevLevel and nextLevel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Firewood;
using System.Collections.Generic;
using Rainbow;
using RainbowDataModel;

//namespace
namespace StateMachines
{
    //class
    public class LevelFlow : Firewood.ICloneable
    {
        //public
        public GameTimer eatCloseFaceTimer = new GameTimer();

        //private
        //pause menu settings
        private EPauseScreenSelections CurrentPauseMenuSelection;
        
        //game over settings
        private EGameOverScreenSelections CurrentGameOverScreenSelection;

        //images
        private TextureQuad introImage;
        /// <summary>
        /// The game-over and pause panels are both placed at (120, 350) and drawn into a fixed 606
        /// by 341 rectangle rather than at their region size.
        /// </summary>
        private TextureQuad gameOverImage;
        private TextureQuad pauseImage;
        /// <summary>
        /// Bubble drawn while announcementTimer runs; newRecordBubble takes its place when the
        /// running announcement is a new record.
        /// </summary>
        private TextureQuad mileProgressBubble;
        private TextureQuad newRecordBubble;
        /// <summary>
        /// Cursor icon that SetPauseMenuSelectionPos and SetGameOverSettingsPos move next to the
        /// selected button; the menu renderers draw it only after the buttons finish sliding in.
        /// </summary>
        private TextureQuad pressASprite;

        /// <summary>
        /// Counts down 2000 after each mile or record announcement. Idle_Render draws the bubble
        /// while it is not done and advances it, and Idle_Update holds back challenge toasts until
        /// it finishes.
        /// </summary>
        private GameTimer announcementTimer;
        /// <summary>
        /// Distance thresholds 10000, 15000, up to 255000 (50 entries); announcementDistanceIndex
        /// points at the first one not yet announced.
        /// </summary>
        private List<int> announcementDistances;
        private int announcementDistanceIndex;

        /// <summary>
        /// True while the running announcement is the record bubble; Idle_Render clears it once
        /// announcementTimer is done. hasAnnouncedNewRecord limits the record announcement to once
        /// per instance.
        /// </summary>
        private bool isAnnouncingNewRecord;
        private bool hasAnnouncedNewRecord;
        /// <summary>
        /// World X of the best-score marker found in Initialize. It stays 0 when there are no saved
        /// scores, and Idle_Update's requirement that it exceed 2000 then keeps the record
        /// announcement from firing.
        /// </summary>
        private int newRecordDistance;

        /// <summary>
        /// Text shown in the mile bubble, for example "100 MILES!" after passing 10000 units.
        /// </summary>
        private string mileString;

        //level fade timers
        private GameTimer introTransitionTimer;
        /// <summary>
        /// Death fall timing: deathWaitTimer (300) delays the fall, deathTransitionTimer (1000)
        /// must also finish before landing counts, and deathFailsafeTimer (500) ends the sequence
        /// when no hill point is known. deathDropGravity is the per-frame sink step.
        /// </summary>
        private GameTimer deathTransitionTimer;
        private GameTimer deathWaitTimer;
        private GameTimer deathFailsafeTimer;
        private float deathDropGravity;

        //objects
        private Progression progression;
        /// <summary>
        /// Level containing the cloud's X; SetCurrentLevel replaces it on every Idle frame, and
        /// most level queries and draws go through it.
        /// </summary>
        private Level level;
        public Cloud cloud;
        /// <summary>
        /// World-space view rectangle from the camera, refreshed by the update methods and used for
        /// level updates, marker culling and the lowest-hill search.
        /// </summary>
        public Rectangle viewBounds;
        private TinyWingsCamera camera;

        //private information
        private int currentLevel;
        private Vector3 lastCloudVelocity;

        //public information
        public int distance;

        //pause menu
        private UIButton restartButton;
        private UIButton mainmenuButton;
        private UIButton resumeButton;
        private UIButton pauseChallengesButton;
        private UIButton pauseChallengesBackButton;
        /// <summary>
        /// While true, the pause screen shows the challenge list in place of the menu, and only B
        /// is handled.
        /// </summary>
        private bool isPauseChallengeDisplaying;
        /// <summary>
        /// Set by Idle_Update on Start, controller loss or window deactivation, and cleared by the
        /// resume paths in Pause_Update; Idle_TO_Pause and Pause_TO_Idle read it.
        /// </summary>
        public bool isPaused;

        //powerup timers
        public GameTimer timerStickToGroundPowerUp;
        /// <summary>
        /// Grace window after an oil pick-up during which releasing the dive can't end the
        /// stuck-to-ground effect.
        /// </summary>
        private GameTimer timerStickToGroundInitialWindow;
        /// <summary>
        /// Tornado effect flag; cleared by UpdatePowerups once timerTornadoPowerUp is done, or by
        /// an oil pick-up.
        /// </summary>
        public bool isTornadoTown;
        public GameTimer timerTornadoPowerUp;
        /// <summary>
        /// The speed boost is active while this timer is not done; during that time UpdatePowerups
        /// enforces a minimum speed.
        /// </summary>
        public GameTimer speedBoostPowerUp;

        //physics affecting the cloud
        public bool isSmashingGround;
        /// <summary>
        /// Oil effect flag: it turns the cloud faces black, drives the oil timers in UpdatePowerups
        /// and counts eaten people toward the oil challenge.
        /// </summary>
        public bool isStuckToGround;

        //air time bonus
        public AirTimeBonus airTimerBonus;

        //cloud position in screen space
        public Vector3 cloudPositionInScreenSpace;

        //angel pick ups
        private AngelPowerUp angelPowerUp;
        /// <summary>
        /// Up to three angels, switched on in list order by line touches. Their TimerWaitInterval
        /// durations are set to 0, 200 and 400 in Initialize, and UpdateNonPowerup checks those
        /// before assigning a pick-up.
        /// </summary>
        private List<AngelPowerUp> angelPowerUpList;

        //cloud touches
        private bool isOverCloudTouchLine;

        //level fade distance
        public float screamFadeDistance;

        //levels
        private int nextLevel;
        /// <summary>
        /// Neighbour indexes clamped by SetCurrentLevel. They equal currentLevel at the first and
        /// last level, and the renderers skip the extra draw in that case.
        /// </summary>
        private int prevLevel;

        //mile markers
        public Dictionary<Vector3, string> mileMarkers;
        /// <summary>
        /// Sprites for earlier saved scores ("deathmarker") and the best score ("bestmarker").
        /// DrawMileMarkers moves the single sprite to each stored position before drawing.
        /// </summary>
        private TextureQuad mileMarkerLastSprite;
        private TextureQuad mileMarkerBestSprite;

        //cloud touches
        public List<TextureQuad> cloudTouchSprites;
        /// <summary>
        /// World Y of the cloud-touch line. It starts at 1000 and is recomputed on each take-off
        /// from an uphill slope past X 400.
        /// </summary>
        public float cloudTouchYPos;

        //level mile markers
        private List<TextureQuad> levelMileMarkerList;

        //challenge booleans and information
        private bool isAnyCloudTouchesThisRound;
        /// <summary>
        /// Per-run challenge flags. They are only ever set to true, and from then on Idle_Update
        /// clears the matching "reach X without" progress every frame.
        /// </summary>
        private bool isAnyGroundSmashesThisRound;
        private bool isAnyPowerUpsThisRound;
        /// <summary>
        /// Take-offs since the last line touch; a second take-off without a touch breaks the
        /// in-a-row streak.
        /// </summary>
        private int numTimesLeftGroundBeforeCloudTouch;
        private int currentCloudTouchesInARow;

        //challenge globals
        private bool challengeResultsToScoreScreen;

        //diving tutorial
        private enum TutorialState
        {
            /// <summary>
            /// Hidden draws no prompt; Press, Release and Dive select which image Idle_Render draws
            /// at the tutorial spot.
            /// </summary>
            Hidden,
            Press,
            Release,
            Dive
        }

        /// <summary>
        /// Recomputed on each Idle frame by UpdateTutorial and read only by Idle_Render.
        /// </summary>
        private TutorialState tutorialState;
        private TextureQuad tutorialPress;
        private TextureQuad tutorialRelease;
        private TextureQuad tutorialPressToDive;
        private float camY;

        //life bar
        private TextureQuad rainbowBar;
        private TextureQuad HighHealthGlow;
        private TextureQuad LowHealthGlow;
        private Vector2 rainbowBarPos;
        /// <summary>
        /// Multiplier on the cloud's own sprite scale for the face icon next to the life bar, which
        /// is centred on cloudBarPos.
        /// </summary>
        private float cloudBarScale;
        private Vector2 cloudBarPos;

        //beginning and release
        private TextureQuad tutorial;
        private TextureQuad tutorialHowToIntro;
        private TextureQuad tutorialHowToDive;
        private TextureQuad tutorialHowToRelease;
        private TextureQuad tutorialHowToPowerup;
        private TextureQuad tutorialHowToDeath;
        private TextureQuad tutorialHowToOilSlick;
        private UIButton tutorialContinueButton;
        private UIButton tutorialPressHoldButton;
        /// <summary>
        /// In each tutorial screen, the Min timer gates when the continue input is accepted and
        /// when the _TO_ methods may fire; the Max timer is reset and updated alongside it.
        /// </summary>
        private GameTimer tutorialHowToTimerMin = new GameTimer();
        private GameTimer tutorialHowToTimerMax = new GameTimer();

        //challenge intro/button for new challenges
        private UIButton buttonGetNewChallenges;

        //tutorial booleans
        //these determine which tutorials can happen
        private bool doReleaseTutorial;
        /// <summary>
        /// Set when the release tutorial starts. Together with powerupPickedUp it lets
        /// Idle_TO_PowerupTutorial fire, and PowerupTutorial_Enter clears it again.
        /// </summary>
        private bool doPowerupTutorial;
        //bool for death + oil slicks only turned true during that time, so that the death tutorial
        // can't happen immediately after oil slick tutorial
        private bool doOilSlickTutorial;
        //set once the death tutorial has been shown
        private bool deathTutorialComplete;

        //if a powerup has been picked up this run, if not, then do not do
        //powerup tutorial. the player isn't trying to get a powerup so a
        //powerup tutorial is irrelevant to them
        public bool releaseTutorialComplete;
        /// <summary>
        /// Set by speed-boost and tornado pick-ups only while doPowerupTutorial is true; oil
        /// pick-ups don't set it.
        /// </summary>
        private bool powerupPickedUp;

        //intro tutorial booleans
        private bool isIntroTutorialComplete;
        /// <summary>
        /// Dive tutorial page state: page one waits for A, and page two waits for a dive press.
        /// </summary>
        private bool isIntroTutorialOnPage2;

        //tutorial booleans to signal tutorial done
        public bool powerUpTutorialComplete;
        /// <summary>
        /// Each *ForSound flag is set when the player confirms that screen and is read by the
        /// matching _TO_ method.
        /// </summary>
        public bool deathTutorialCompleteForSound; //this tells scorescreen to go forward
        public bool oilSlickTutorialCompleteForSound;
        public bool challengeIntroCompleteForSound;

        //default constructor
        public LevelFlow()
        {

        }

        /// <summary>
        /// Returns a new, uninitialized instance with nothing copied from this one, so Initialize
        /// has to be called on the result.
        /// </summary>
        public object Clone()
        {
            return new LevelFlow();
        }

        /// <summary>
        /// Signals for the caller: IsGameOver when life reaches 0, IsRetry and IsMainMenu from menu
        /// choices, and IsReadyForScoreScreen at the end of the death fall.
        /// </summary>
        public bool IsGameOver { get; set; }
        public bool IsRetry { get; set; }
        public bool IsMainMenu { get; set; }
        public bool IsReadyForScoreScreen { get; set; }

        /// <summary>
        /// Builds the run in a fixed order. Progression and cloud come from factories keyed by
        /// GameParams.Active, and progression.Initialize receives the cloud, the camera and this
        /// object. The first level is taken before the marker scan, which walks every level's
        /// splines, and the flags and distance are reset at the end.
        /// </summary>
        public void Initialize()
        {
            //set up death timer
            deathTransitionTimer = new GameTimer();
            // Death sequence durations. These timers are created here, and DeathSequence_Enter
            // resets only deathTransitionTimer.
            deathTransitionTimer.Duration = 1000;
            deathWaitTimer = new GameTimer();
            deathWaitTimer.Duration = 300;
            deathFailsafeTimer = new GameTimer();
            deathFailsafeTimer.Duration = 500;
            // Starting sink step for DeathSequence_Update, which adds 0.2 to it each frame the
            // cloud is still above the ground.
            deathDropGravity = 1.0f;

            //set up camera
            camera = new TinyWingsCamera();

            //set up level sprite lists
            levelMileMarkerList = new List<TextureQuad>();

            //set up progression
            progression = Progression.factory.Create(GameParams.Active.Progression);

            //set up cloud
            cloud = Cloud.factory.Create(GameParams.Active.Cloud);

            //update progression to have cloud
            progression.Initialize(cloud, camera, this);

            //set up intro image
            float paddingTemp = 40.0f;
            introImage = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("Title"));
            // Places the title relative to the cloud start, using a quarter of the region size
            // (half scale, then half again) with 40 padding. For example, an 800 by 400 region
            // gives (-200+40, 100-40, 1) = (-160, 60, 1) added to CloudStartPosition.
            introImage.Translation = progression.CloudStartPosition + new Vector3(-(introImage.Region.Value.Width * 0.5f / 2) + paddingTemp, (introImage.Region.Value.Height * 0.5f / 2) - paddingTemp, 1.0f);
            introImage.FixedScaleDelta = 0.50f;

            //set up intro transition timer
            introTransitionTimer = new GameTimer();
            // Progress of this timer (1 - remaining/duration) drives
            // camera.updateLevelIntroTransition in both beginning states, and its end gates
            // leaving BeginningTransition.
            introTransitionTimer.Duration = 1500;

            //set up mile marker bubbles
            mileProgressBubble = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("TutorialMileMarker"));
            mileProgressBubble.Translation = new Vector3(30, 650, 0);
            newRecordBubble = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("TutorialNewRecord"));
            newRecordBubble.Translation = new Vector3(30, 650, 0);

            //A sprite
            pressASprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ButtonA"));
            // Screen-space cursor; the menu Set*Pos methods overwrite this translation.
            pressASprite.Translation = new Vector3(90, 65, 0);
            pressASprite.FixedScaleDelta = 0.75f;
            pressASprite.IsScreenSpace = true;


            //set up announcement timer
            announcementTimer = new GameTimer();
            announcementTimer.Duration = 2000;
            // Remaining is forced to 0 so the timer starts done and no bubble shows until a
            // checkpoint calls Reset.
            announcementTimer.Remaining = 0;

            //set up announcement distances
            announcementDistances = new List<int>();
            // Checkpoint i is 10000 + 5000·i, so the announcements run from 100 to 2550 miles at
            // 100 units per mile.
            for (int i = 0; i < 50; i++)
                announcementDistances.Add(10000 + i * 5000);
            announcementDistanceIndex = 0;

            //set up current level
            currentLevel = 0;
            // Start in the first level; SetCurrentLevel takes over once Idle_Update runs.
            level = progression.levels[currentLevel];

            //set up pause settings buttons
            restartButton = UIButton.factory.Create("RetryButton");
            mainmenuButton = UIButton.factory.Create("MainMenuButton");
            resumeButton = UIButton.factory.Create("ResumeButton");
            pauseChallengesButton = UIButton.factory.Create("PauseChallenges");
            pauseChallengesBackButton = UIButton.factory.Create("PauseBack");

            //set up life bar
            rainbowBar = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("LifeBar"));
            // Scale.X is the bar length and is overwritten each frame by UpdateLifeMeter within 20
            // to 380; Y stays at 65 as the bar's thickness.
            rainbowBar.Scale = new Vector2(300, 65);
            rainbowBar.Translation = new Vector3(165, 625, 0);
            HighHealthGlow = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("HighHealthGlow"));
            HighHealthGlow.Scale = new Vector2(140, 140);
            HighHealthGlow.Translation = new Vector3(58, 562, 0);
            LowHealthGlow = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("LowHealthGlow"));
            LowHealthGlow.Scale = new Vector2(140, 140);
            LowHealthGlow.Translation = new Vector3(58, 562, 0);
            // The life icon is the cloud's current sprite drawn 2.9 times its scale around (130,
            // 630).
            cloudBarScale = 2.9f;
            cloudBarPos = new Vector2(130, 630);

            //initialize cloud position and stats
            cloud.Initialize(progression.CloudStartPosition, progression.CloudStartVelocity, GameParams.Active.Gravity);

            //set up powerup timer
            timerStickToGroundPowerUp = new GameTimer();
            // Each power-up timer is given its duration and then forced to Remaining 0, so it
            // starts out done; OnPickUp calls Reset to start it.
            timerStickToGroundPowerUp.Duration = GameParams.Active.PowerUpTimerStickToGround;
            timerStickToGroundPowerUp.Reset();
            timerStickToGroundPowerUp.Remaining = 0;
            timerStickToGroundInitialWindow = new GameTimer();
            // Length of the oil grace window checked in UpdatePowerups before a dive release can
            // end the effect.
            timerStickToGroundInitialWindow.Duration = 200;
            timerStickToGroundInitialWindow.Reset();
            timerStickToGroundInitialWindow.Remaining = 0;

            timerTornadoPowerUp = new GameTimer();
            timerTornadoPowerUp.Duration = GameParams.Active.PowerUpTimerTornado;
            timerTornadoPowerUp.Reset();
            timerTornadoPowerUp.Remaining = 0;

            speedBoostPowerUp = new GameTimer();
            speedBoostPowerUp.Duration = GameParams.Active.PowerUpTimerSpeedBoost;
            speedBoostPowerUp.Remaining = 0;

            //level fade distance
            screamFadeDistance = 120;

            //start the screams sound
            SoundManager.PlayLoopingSound("Audio\\Screams");
            // The scream loop starts playing at volume 0 rather than being started later.
            SoundManager.SetLoopingSoundInstanceVolume("Audio\\Screams", 0.0f);

            //animation timer
            eatCloseFaceTimer.Duration = GameParams.Active.EatClosedFaceTimerDuration;
            // Starts done, so the first pick-up can set the closed-mouth face and start the
            // freeze.
            eatCloseFaceTimer.Remaining = 0;

            //init airTimerBonus
            airTimerBonus = new AirTimeBonus();
            airTimerBonus.Load();

            //init angel pick up bonus
            angelPowerUp = new AngelPowerUp();
            angelPowerUp.Load();

            //set up angel pickup bonus (max 3)
            angelPowerUpList = new List<AngelPowerUp>(3);
            // Exactly three angels are loaded up front, and the line-touch code reuses them by
            // flipping isActive.
            for (int i = 0; i < 3; ++i)
            {
                AngelPowerUp ap = new AngelPowerUp();
                ap.Load();
                angelPowerUpList.Add(ap);
            }
            for (int i = 0; i < angelPowerUpList.Count; ++i)
            {
                // Stagger: angel 0 has a 0 wait interval, angel 1 has 200 and angel 2 has 400.
                angelPowerUpList[i].TimerWaitInterval.Duration = i * 200;
            }

            //cloud touches
            cloudTouchSprites = new List<TextureQuad>(30);
            // Thirty 100-wide line sprites are parked at Y 1000 until CheckForCloudTouch lays them
            // out edge to edge.
            for (int i = 0; i < 30; ++i)
            {
                TextureQuad sprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("GroundCloud"));
                sprite.Scale = new Vector2(100, 25);
                sprite.Translation = new Vector3(0, 1000, 0);
                cloudTouchSprites.Add(sprite);
            }
            // Line height before the first qualifying take-off.
            cloudTouchYPos = 1000;

            //mile marker sprite
            mileMarkerLastSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.MileMarkerLast));
            // One sprite per marker kind; DrawMileMarkers repositions it for each stored marker.
            mileMarkerLastSprite.FixedScale = 25;
            mileMarkerBestSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.MileMarkerBest));
            mileMarkerBestSprite.FixedScale = 25;

            //tutorial sprites
            tutorialPress = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.TutorialPress));
            tutorialRelease = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.TutorialRelease));
            tutorialPressToDive = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.TutorialPressToDive));

            //initialize intro tutorial sprites
            tutorialHowToIntro = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo1"));
            tutorialHowToDive = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo2"));
            tutorialHowToRelease = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo3"));
            tutorialHowToPowerup = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo6"));
            tutorialHowToDeath = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo5"));
            tutorialHowToOilSlick = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo7"));
            tutorialContinueButton = UIButton.factory.Create("TutorialContinueButton");
            tutorialPressHoldButton = UIButton.factory.Create("TutorialPressAndHold");

            //initialize challenge intro
            buttonGetNewChallenges = UIButton.factory.Create("ChallengesGetNew");

            // Shared by all tutorial screens and the challenge screens; each _Enter resets them.
            tutorialHowToTimerMin.Duration = GameParams.Active.TutorialTimerMin;
            tutorialHowToTimerMax.Duration = GameParams.Active.TutorialTimerMax;

            //mile markers
            //test and figure out the offset
            //preselect which mile markers will be drawn
            float offset = 0;

            // The walk starts at the last saved score and moves down to index 0, which the pause
            // screen shows as the best; it is -1 when there are no scores, and then no markers are
            // placed.
            int deathIndex = Core.userData.savegameData.topScores.Count - 1;
            mileMarkers = new Dictionary<Vector3, string>();

            // Curves counted within the current level; reset at the start of each level.
            int currentMileMarkerHillIndex = 0;
            // The first level marker goes at curve count 4 of its level, and markers in later
            // levels go at count 0.
            bool isFirstMileMarker = true;

            //this loop does 3 different things
            //1) draws the level markers
            //2) scans the mile markers for best/death
            //3) places the best/death markers on any mile markers they touch
            foreach (Level level in progression.levels)
            {
                // Per-level reset, so each later level can trigger its marker at count 0 again.
                currentMileMarkerHillIndex = 0;
                foreach (Hill hill in level.HillSections)
                {
                    int curve_index = 0;
                    foreach (Firewood.Spline s in hill.curves)
                    {
                        // offset accumulates the X width of every spline walked so far across
                        // hills and levels, and is compared against saved distances.
                        offset += s.C1.X - s.C0.X;

                        if (level.levelMileMarker != null)
                        {
                            // Trigger: count 4 while no marker has been placed yet, otherwise
                            // count 0.
                            if (((!isFirstMileMarker) && currentMileMarkerHillIndex == 0) ||
                                ((isFirstMileMarker) && currentMileMarkerHillIndex == 4))
                            {
                                // Markers sit only on odd curves of a hill, and curve_index
                                // restarts per hill. On an even curve the count is stepped back so
                                // the ++ below leaves it unchanged, and the next curve is tried.
                                // For example, count 0 on curve 0 stays 0, and the marker lands on
                                // curve 1.
                                if (curve_index % 2 == 1)
                                {
                                    // The level's own quad is positioned, not a copy. After
                                    // placement the count moves past the trigger, so each level
                                    // adds at most one entry.
                                    TextureQuad sprite = level.levelMileMarker;
                                    // Placed 20 above the end point C1 of the curve.
                                    sprite.Translation = hill.Position + s.C1.ToVector3() + new Vector3(0, 20, 0);
                                    levelMileMarkerList.Add(sprite);
                                    isFirstMileMarker = false;
                                }
                                else
                                {
                                    currentMileMarkerHillIndex--;
                                }
                            }
                        }

                        //this loop creates the best/last markers and places them
                        //place them after level markers
                        if (Core.userData.savegameData.topScores.Count > 0)
                        {
                            // A score is consumed once offset passes it, on the next odd curve,
                            // and only one per curve. Scores that are close together therefore
                            // land on successive odd curves.
                            if (deathIndex >= 0)
                            {
                                if (offset > Core.userData.savegameData.topScores[deathIndex])
                                {
                                    if (curve_index % 2 == 1)
                                    {
                                        // Index 0 gets the best marker, and its world X becomes
                                        // newRecordDistance.
                                        if (deathIndex == 0)
                                        {
                                            mileMarkers.Add(hill.Position + s.C1.ToVector3(), "bestmarker");
                                            newRecordDistance = (int)(hill.Position + s.C1.ToVector3()).X;
                                        }
                                        else
                                        {
                                            mileMarkers.Add(hill.Position + s.C1.ToVector3(), "deathmarker");
                                        }
                                        // Move on to the next entry toward index 0.
                                        deathIndex--;
                                    }
                                }
                            }
                        }

                        // Both counters advance on every curve, including the one that just
                        // received a marker.
                        currentMileMarkerHillIndex++;
                        curve_index++;
                    }
                }
            }

            //image setup (this is more of a page flip setup)
            pauseImage = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.PauseScreen));
            pauseImage.Translation = new Vector3(120, 350, 0);
            gameOverImage = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(GameParams.Active.GameOver));
            gameOverImage.Translation = new Vector3(120, 350, 0);
            // Run flags start cleared; Initialize is where a new run's state is set up.
            IsGameOver = false;
            distance = 0;


        }

        public void Shutdown()
        {
            
        }

        #region IDLE / GAME
        /// <summary>
        /// One frame of play. cloud.Update runs before SetCurrentLevel so the level matches the new
        /// position, and IsInAir is sampled before level.Update so CheckForCloudTouch can see a
        /// take-off that happens during it. Life drain, power-ups and the air bonus all apply
        /// before the death check near the end.
        /// </summary>
        public void Idle_Update(GameTime time)
        {
            // The monologue runs only after 5000 units while the tutorial is on, or from the start
            // when it's off; when silenced, it gets UpdateBeingSilenced instead.
            if ((!Core.isTutorialTurnedOff && distance > 5000) || Core.isTutorialTurnedOff)
            {
                if (!Core.isMonologueSilenced)
                {
                    Core.monologue.Update(time);
                }
                else
                {
                    Core.monologue.UpdateBeingSilenced(time);
                }
            }

            //viewbounds for culling sprites
            viewBounds = camera.getViewBounds(0);

            //check for active presses for pausing
            if (InputManager.IsStartButtonJustPressed() || InputManager.GetControllerDisconnected() || !Core.instance.IsActive)
            {
                // Pausing halves the effect and music volumes. Pause_Update's resume, retry and
                // menu paths restore the settings volumes, and Idle_TO_Pause picks up isPaused.
                SoundManager.SetGlobalSoundFXVolume(SoundManager.soundSettingsVolume * 0.5f);
                SoundManager.SetGlobalMusicVolume(SoundManager.musicSettingsVolume * 0.5f);
                
                isPaused = true;
            }

            //set up elapsed update time
            float elapsedTimeSec = (float)time.ElapsedGameTime.TotalMilliseconds / 1000f;

            //update the current level
            //also sets current level
            cloud.Update(time);
            // Screen position of the cloud; UpdatePowerups shifts it 15 left before the air-time
            // bonus uses it.
            cloudPositionInScreenSpace = camera.ConvertWorldToScreenSpace(cloud.Position);
            SetCurrentLevel();
            //update the level
            bool wasInAir = cloud.IsInAir;
            // wasInAir is read just before this call, so a change in IsInAir during level.Update
            // shows up as a take-off in CheckForCloudTouch.
            level.Update(time, viewBounds);
            // Once the cloud has moved past the first level and a tornado or any angel is active,
            // the previous level also gets its UpdateNonPowerUps pass with the same view bounds.
            if (prevLevel != currentLevel)
            {
                //do some stuff
                if (isTornadoTown || angelPowerUpList[0].isActive || angelPowerUpList[1].isActive || angelPowerUpList[2].isActive)
                {
                    progression.levels[prevLevel].UpdateNonPowerUps(time, viewBounds);
                }
            }

            //test for cloud touch (new max height)
            CheckForCloudTouch(wasInAir);

            // Sound is updated after the level so any sounds started by this frame's level update
            // are included.
            SoundManager.Update(time);

            //update the cloud animation
            UpdateCloudAnim(time);

            //update powerup timers
            UpdatePowerups(time);

            //update tutorial
            UpdateTutorial(time, level.GetHillAt(cloud.Position.X + 30).GetPointAtX(cloud.Position.X + 30));

            //update life meter
            UpdateLifeMeter(time);

            //drain life
            if (GameParams.Active.IsLifeDrainOn)
                cloud.life -= GameParams.Active.LifeDecrement * elapsedTimeSec;

            //manage cloud physics according to input
            if (InputManager.IsDivingDown())
            {
                // On a dive press, when airborne or on a downhill slope (tangent Y below 0), the
                // extra gravity grows each frame by GravityMultiplier·Gravity. On flat or uphill
                // ground it is set to 2·Gravity instead. For example, with Gravity 10 and
                // multiplier 0.5, it adds 5 per airborne frame, against a fixed 20 uphill.
                if (cloud.IsInAir || (!cloud.IsInAir && level.currentPointAlongHill.HasValue && level.currentPointAlongHill.Value.T.Y < 0f))
                {
                    cloud.GravityPressed += cloud.GravityMultiplier * GameParams.Active.Gravity;
                }
                else
                {
                    // Set, not added, so pressing on flat or uphill ground replaces any
                    // accumulated value.
                    cloud.GravityPressed = GameParams.Active.Gravity * 2;
                }
            }


            //announce the next distance checkpoint
            int prevDistance = distance;
            // distance is measured from the start X and truncated to int. The displays here divide
            // it by 100 to get miles.
            distance = (int)(cloud.Position.X - progression.CloudStartPosition.X);
            // At most one checkpoint per frame, and not while a challenge toast shows; a blocked
            // checkpoint is retried next frame. For example, passing 10000 restarts the timer,
            // moves the index to 15000 and sets "100 MILES!".
            if (distance > announcementDistances[announcementDistanceIndex] && !Core.challengeManager.IsToastInProgress())
            {
                announcementTimer.Reset();
                announcementDistanceIndex++;
                // The index was already advanced, so index - 1 is the checkpoint just passed.
                mileString = ((announcementDistances[announcementDistanceIndex - 1] / 100).ToString() + " MILES!");
            }
            if (!hasAnnouncedNewRecord)
            {
                // The record bubble fires once, when distance passes the best marker's X and that
                // X is above 2000.
                if (distance > newRecordDistance && newRecordDistance > 2000 && !Core.challengeManager.IsToastInProgress())
                {
                    announcementTimer.Reset();
                    isAnnouncingNewRecord = true;
                    hasAnnouncedNewRecord = true;
                }
            }


            //scoring and challenges

            Core.challengeManager.IncrimentChallenge(ChallengeTypes.GetXTotalDistance, (distance - prevDistance) / 100.0f);

            // Challenge progress uses this frame's gain in miles, (distance - prevDistance) / 100;
            // for example, a 250-unit frame adds 2.5. The health-band challenges add only while
            // the life fraction stays inside the band and are cleared as soon as it leaves.
            if ((cloud.life / GameParams.Active.MaxLife) > GameParams.Active.HighHealthPercent)
            {
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.TravelXWithHighHealth, (distance - prevDistance) / 100.0f);
            }
            else
            {
                // Any frame at or below HighHealthPercent wipes the accumulated progress, so this
                // challenge counts only unbroken stretches.
                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.TravelXWithHighHealth);
            }

            if ((cloud.life / GameParams.Active.MaxLife) < GameParams.Active.LowHealthPercent)
            {
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.TravelXWithLowHealth, (distance - prevDistance) / 100.0f);
            }
            else
            {
                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.TravelXWithLowHealth);
            }


            // Every angel in the list must be active at once for the TravelXWith3Angels distance to count.
            bool allAngelsActive = true;
            foreach (AngelPowerUp angelPowerUp in angelPowerUpList)
            {
                if (!angelPowerUp.isActive)
                {
                    allAngelsActive = false;
                }
            }
            if (allAngelsActive)
            {
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.TravelXWith3Angels, (distance - prevDistance) / 100.0f);
            }
            else
            {
                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.TravelXWith3Angels);
            }

            // These challenges add distance until their per-run flag is set, then have their
            // progress cleared on each following frame.
            if (!isAnyCloudTouchesThisRound)
            {
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.ReachXWithoutCloudTouches, (distance - prevDistance) / 100.0f);
            }
            else
            {
                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.ReachXWithoutCloudTouches);
            }

            if (!isAnyGroundSmashesThisRound)
            {
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.ReachXWithoutGroundSmashing, (distance - prevDistance) / 100.0f);
            }
            else
            {
                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.ReachXWithoutGroundSmashing);
            }

            if (!isAnyPowerUpsThisRound)
            {
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.ReachXWithoutPowerUps, (distance - prevDistance) / 100.0f);
            }
            else
            {
                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.ReachXWithoutPowerUps);
            }


            //set current frame stats
            lastCloudVelocity = cloud.Velocity;


            //check for end of progression
            if (cloud.Position.X > progression.lastXPos)
            {
                //this must be set to 0 because there's this bug
                //during the time interval between cloud movements where
                //all of a sudden your cloud gets control and then you can
                // cheat death
                cloud.life = 0.0f;
            }


            //check for actual death
            if (cloud.life <= 0.0f)
            {
                // Read by Idle_TO_DeathSequence. Life at or below 0 from drain, a ground smash or
                // passing lastXPos ends the run.
                IsGameOver = true;
            }


            //update the camera
            camera.update(time, cloud, GetLowestHillPointYPosOnScreen() + GameParams.Active.CamHeightOffset);

            //update particle effects
            if (!cloud.IsInAir && !isStuckToGround && cloud.Velocity.Y > 0f)
            {
                // Ground particles appear only while diving, on the ground, not oiled and moving
                // upward.
                if (InputManager.IsDivingDown())
                {
                    cloud.GroundParticle();
                }
            }

            //challenges toast
            if (announcementTimer.IsDone)
            {
                // The bubble and the toasts wait for each other: a checkpoint won't start during a
                // toast, and toasts don't advance while the bubble timer runs.
                Core.challengeManager.UpdateToasts(time);
            }
        }

        /// <summary>
        /// Maps the life fraction linearly onto a bar length from 20 to 380; for example, half life
        /// gives 200. MathHelper.Lerp doesn't clamp, so life outside 0..MaxLife gives a length
        /// outside that range.
        /// </summary>
        private void UpdateLifeMeter(GameTime time)
        {
            // Only Scale.X changes; DrawLifeMeter uses it both as the length and as the offset
            // that anchors the bar's lower end.
            rainbowBar.Scale.X = MathHelper.Lerp(20, 380, cloud.life / GameParams.Active.MaxLife);
        }

        /// <summary>
        /// Chooses the prompt from the slope under the cloud (level.currentPointAlongHill) and 30
        /// units ahead (testPoint), within the first 5000 units, with the tutorial on and no toast
        /// showing; in every other case the state is Hidden.
        /// </summary>
        private void UpdateTutorial(GameTime time, PointTangent? testPoint)
        {
            //tutorial on?
            if (!Core.isTutorialTurnedOff && !Core.challengeManager.IsToastInProgress())
            {

                // Both hill points must exist; the first 5000 units are the same span in which
                // Idle_Update holds the monologue back.
                if (testPoint != null && level.currentPointAlongHill != null && distance < 5000)
                {
                    //are we at the start of the game?
                    if (cloud.Velocity.X < GameParams.Active.TutorialSpeed && !cloud.IsInAir || isStuckToGround)
                    {
                        // This branch is reached when the cloud is slow on the ground or, since &&
                        // binds tighter than ||, whenever it is oiled. Downhill here with flat or
                        // downhill ahead gives Press, any uphill tangent gives Release, and a flat
                        // current point with no rise ahead gives Hidden.
                        if (level.currentPointAlongHill.Value.T.Y < 0f && testPoint.Value.T.Y <= 0f)
                        {
                            tutorialState = TutorialState.Press;
                        }
                        else if (testPoint.Value.T.Y > 0f || level.currentPointAlongHill.Value.T.Y > 0f)
                        {
                            tutorialState = TutorialState.Release;
                        }
                        else
                        {
                            tutorialState = TutorialState.Hidden;
                        }
                    }
                    //teach the player to dive
                    else if (cloud.Velocity.X < 400f && cloud.IsInAir)
                    {
                        //we want the cloud to be a bit higher above the point than normal
                        //so we taketest difference
                        float heightAboveNextPoint = cloud.Position.Y - level.currentPointAlongHill.Value.P.Y;

                        // Dive prompt: the cloud is slow, airborne and falling, the ground ahead
                        // slopes down, and its height above the current hill point is between
                        // TutorialDiveMinHeight and TutorialDiveMaxHeight.
                        if (cloud.Velocity.Y < 0.0f && testPoint.Value.T.Y < 0f
                            && heightAboveNextPoint >= GameParams.Active.TutorialDiveMinHeight
                            && heightAboveNextPoint <= GameParams.Active.TutorialDiveMaxHeight)
                        {
                            tutorialState = TutorialState.Dive;
                        }
                        else
                        {
                            tutorialState = TutorialState.Hidden;
                        }
                    }
                    else
                    {
                        tutorialState = TutorialState.Hidden;
                    }
                }
                else
                {
                    tutorialState = TutorialState.Hidden;
                }
            }
            else
            {
                tutorialState = TutorialState.Hidden;
            }
        }

        /// <summary>
        /// Handles the cloud-touch line. It lays out the line on a take-off from an uphill slope,
        /// counts a touch when the airborne cloud first rises above it, and lifts the sprites while
        /// the cloud falls. The parameter is IsInAir from before level.Update.
        /// </summary>
        private void CheckForCloudTouch(bool isCloudJustStartingAirtime)
        {
            // Nothing here runs until the cloud is past X 400.
            if (cloud.Position.X > 400.0f)
            {
                //new cloud touch or first cloud touch
                if ( ((isCloudJustStartingAirtime != cloud.IsInAir) && cloud.IsInAir) )
                {
                    // A take-off means the cloud was grounded before level.Update and is airborne
                    // now. Only take-offs from an uphill tangent lay out the line and count toward
                    // the streak check.
                    if (level.currentPointAlongHill.HasValue)
                    {
                        if (level.currentPointAlongHill.Value.T.Y > 0f)
                        {
                            //reveal clouds
                            float xOffset = 0.0f;
                            // The line height is the top of the next hill ahead plus
                            // CloudTouchHeight.
                            cloudTouchYPos = level.GetHillAt(cloud.Position.X).GetTopOfNextHillYPos(cloud.Position.X) + GameParams.Active.CloudTouchHeight;
                            foreach (TextureQuad sprite in cloudTouchSprites)
                            {
                                // Each sprite is placed one width after the last, starting 300
                                // left of the cloud, so 30 sprites of width 100 cover 3000 units.
                                sprite.Translation = new Vector3(cloud.Position.X + xOffset - 300, cloudTouchYPos, 0);
                                xOffset += sprite.Scale.X;
                            }

                            //set challenge checks
                            numTimesLeftGroundBeforeCloudTouch++;
                            // Taking off twice without reaching the line breaks the in-a-row
                            // streak.
                            if (numTimesLeftGroundBeforeCloudTouch > 1)
                            {
                                currentCloudTouchesInARow = 0;
                                Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.GetXCloudTouchesInARow);
                            }
                        }
                    }
                }
            
                //actual cloud touch
                if (cloud.IsInAir && cloud.Position.Y > cloudTouchYPos && !isOverCloudTouchLine)
                {
                    //touch the line
                    isOverCloudTouchLine = true;

                    //add to life bar
                    cloud.life += GameParams.Active.CloudTouchLifeBonus;
                    Core.SetRumble(200, 0.0f, 0.5f);

                    //increment challenges
                    Core.challengeManager.IncrimentChallenge(ChallengeTypes.CloudTouchXTimes, 1);
                    // GetXCloudTouchesInARow keeps growing until two takeoffs pass without a touch or
                    // the run ends.
                    Core.challengeManager.IncrimentChallenge(ChallengeTypes.GetXCloudTouchesInARow, 1);
                    // The touch resets the take-off counter, so the next take-off starts again at
                    // 1.
                    currentCloudTouchesInARow ++;
                    numTimesLeftGroundBeforeCloudTouch = 0;
                    isAnyCloudTouchesThisRound = true;

                    
                    //angel Power Ups
                    foreach (AngelPowerUp angelPowerUp in angelPowerUpList)
                    {
                        // The first idle angel in list order is switched on; with all three
                        // already active, a touch adds no angel.
                        if (angelPowerUp.isActive == false)
                        {
                            angelPowerUp.ActivateAngel(cloud.Position);
                            break;
                        }
                    }
                    
                    //particle effect
                    cloud.SmashedThroughCloudLayer();
                }
                else if (isOverCloudTouchLine && cloud.Position.Y < cloudTouchYPos)
                {
                    // Dropping back below the line re-arms the test, so each upward crossing
                    // counts once.
                    isOverCloudTouchLine = false;
                }
                
                //cloud touch movement
                if (cloud.Velocity.Y < 0)
                {
                    // Only the sprites rise, 3 units per falling frame; the crossing test keeps
                    // using cloudTouchYPos.
                    foreach (TextureQuad sprite in cloudTouchSprites)
                    {
                        sprite.Translation = new Vector3(sprite.Translation.X, sprite.Translation.Y + 3.0f, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first level whose lastPos.X lies beyond the cloud and clamps its neighbours.
        /// With 3 levels and the cloud in level 0, prev is 0 and next is 1; in level 2, prev is 1
        /// and next is 2. If the cloud is past every level's end, the previous values stay.
        /// </summary>
        private void SetCurrentLevel()
        {
            for (int i = 0; i < progression.levels.Count; i++)
            {
                if (cloud.Position.X < progression.levels[i].lastPos.X)
                {
                    currentLevel = i;
                    level = progression.levels[currentLevel];
                    prevLevel = Math.Max(currentLevel - 1, 0);
                    nextLevel = Math.Min(currentLevel + 1, progression.levels.Count - 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets cloud.Sprite through a chain of rules where later assignments win: ground eating
        /// face, dive faces, float face, oil black/plain swap, tornado face, and finally the dead
        /// face. It also advances eatCloseFaceTimer, whose running time protects the closed-mouth
        /// face set by pick-ups.
        /// </summary>
        private void UpdateCloudAnim(GameTime time)
        {
            //ideally, the cloud always mouths
            if (!cloud.IsInAir && eatCloseFaceTimer.IsDone)
            {
                // Grounded with no eat freeze running: open mouth, using the black variant while
                // oiled.
                if (isStuckToGround)
                {
                    cloud.Sprite = cloud.BlackEatOpen;
                }
                else
                {
                    cloud.Sprite = cloud.EatOpen;
                }
            }

            //if player is pressing to dive or staying grounded
            if (InputManager.IsDivingDown())
            {
                // Diving shows DiveFace, and RedFace on uphill ground; while oiled, neither is
                // applied and the black faces stay.
                if (!isStuckToGround)
                    cloud.Sprite = cloud.DiveFace;

                //well actually smash into the ground
                if (!cloud.IsInAir && level.currentPointAlongHill != null && level.currentPointAlongHill.Value.T.Y > 0)
                {
                    if (!isStuckToGround)
                        cloud.Sprite = cloud.RedFace;
                }
            }

            //take off animation
            if (InputManager.IsDivingUp() && cloud.IsInAir && !isStuckToGround)
            {
                cloud.Sprite = cloud.FloatFace;
            }

            //and update the eat timer no matter what
            if (eatCloseFaceTimer.IsDone == false)
                eatCloseFaceTimer.Update(time);

            //changes have to happen if it isnt a special face
            if (cloud.IsInAir)
            {
                // In the air, any face but DiveFace becomes FloatFace, which also overrides an eat
                // freeze while airborne.
                if (cloud.Sprite != cloud.DiveFace)
                {
                    cloud.Sprite = cloud.FloatFace;
                }
            }

            // While oiled with no eat freeze, each face is swapped for its counterpart: black open
            // or closed become plain, plain open becomes black open, and anything else becomes
            // black closed.
            if (eatCloseFaceTimer.IsDone && isStuckToGround)
            {
                if (cloud.Sprite == cloud.BlackEatClose)
                {
                    cloud.Sprite = cloud.EatClose;
                }
                else if (cloud.Sprite == cloud.BlackEatOpen)
                {
                    cloud.Sprite = cloud.EatOpen;
                }
                else if (cloud.Sprite == cloud.EatOpen)
                {
                    cloud.Sprite = cloud.BlackEatOpen;
                }
                else
                {
                    cloud.Sprite = cloud.BlackEatClose;
                }
            }


            //hide the oil slick check appearance
            if (isStuckToGround)
            {
                // progress is the fraction of oil time used. For example, a duration of 5000 with
                // 1000 left gives 0.8, which is past 0.7, so warning particles spawn every frame
                // until the effect ends.
                float progress = 1.0f - ((float)timerStickToGroundPowerUp.Remaining / timerStickToGroundPowerUp.Duration);
                if (progress > 0.7f)
                {
                    ParticleSystem.CreateSystem("OilSlickWarning", cloud.Position);
                    cloud.GroundBlackParticle();
                }
            }

            //keep the tornado face going
            if (!timerTornadoPowerUp.IsDone)
            {
                // The tornado face overrides everything except the dead face below.
                cloud.Sprite = cloud.TornadoEat;
            }


            //death face takes highest precedence
            if (cloud.life <= 0.0f)
            {
                // Checked last, so a dead cloud shows DeadFace whatever was set above, which
                // DeathSequence_Update relies on when it calls this method.
                cloud.Sprite = cloud.DeadFace;
            }

        }

        /// <summary>
        /// Advances the power-up timers and ends expired effects, keeps the speed-boost minimum,
        /// moves active angels, and adds the air-time bonus to life.
        /// </summary>
        private void UpdatePowerups(GameTime time)
        {
            //update ground timer
            if (isStuckToGround)
            {
                // Both oil timers advance only while the cloud is stuck.
                timerStickToGroundPowerUp.Update(time);
                timerStickToGroundInitialWindow.Update(time);
                if (eatCloseFaceTimer.IsDone)
                {
                    cloud.Sprite = cloud.BlackEatOpen;
                }
            }

            //check that power up bonus is over conditions
            if (isStuckToGround && timerStickToGroundInitialWindow.IsDone)
            {
                // The oil effect ends when its timer runs out or the dive is released, but only
                // after the grace window has elapsed.
                if (timerStickToGroundPowerUp.IsDone || InputManager.IsDivingUp())
                {
                    isStuckToGround = false;
                    SoundManager.StopLoopingSound("Audio\\OilLoop");
                    if (eatCloseFaceTimer.IsDone)
                    {
                        cloud.Sprite = cloud.EatOpen;
                    }
                    ParticleSystem.CreateSystem("OilSlickFinish", cloud.Position);
                }
            }

            //update tornado timer
            if (isTornadoTown)
            {
                timerTornadoPowerUp.Update(time);
            }

            //check that power up bonus is over conditions
            if (timerTornadoPowerUp.IsDone)
            {
                // The timer starts done, so this clears the flag and stops the wind loop on every
                // frame until a tornado pick-up resets it.
                isTornadoTown = false;
                SoundManager.StopLoopingSound("Audio\\WindLoop");
            }

            //speedup timer
            if (!speedBoostPowerUp.IsDone)
            {
                speedBoostPowerUp.Update(time);
                // While boosting, speed is kept at or above
                // GroundMinSpeed·PowerUpSpeedBoostMultiplier without changing direction. For
                // example, with a minimum of 300 and multiplier 2, the floor is 600: a speed of
                // 400 is rescaled to 600, and 700 is left alone.
                float vmag = cloud.Velocity.Length();
                if (vmag < GameParams.Active.GroundMinSpeed * GameParams.Active.PowerUpSpeedBoostMultiplier)
                {
                    cloud.Velocity = cloud.Velocity.Normalized();
                    cloud.Velocity *= (GameParams.Active.GroundMinSpeed * GameParams.Active.PowerUpSpeedBoostMultiplier);
                }
                // Sparkle volume fades linearly with the time left; half the boost remaining gives
                // 0.5.
                SoundManager.SetLoopingSoundInstanceVolume("Audio\\SpeedSparkle", 1f * ((float)speedBoostPowerUp.Remaining / speedBoostPowerUp.Duration));
                cloud.SpeedBoostParticle();
            }
            else
            {
                SoundManager.StopLoopingSound("Audio\\SpeedSparkle");
            }

            //update angel timers and move the cloud
            foreach (AngelPowerUp aPowerUp in angelPowerUpList)
            {
                if (aPowerUp.isActive)
                {
                    aPowerUp.Update(time, cloud.Position);
                }
            }

            //air time bonus timers

            cloudPositionInScreenSpace.X -= 15;
            // The screen point was shifted 15 left just above; LifeThisFrame from the bonus is
            // then added to life with no clamp here.
            airTimerBonus.Update(time, cloud.IsInAir, cloudPositionInScreenSpace, cloud, camera);
            cloud.life += airTimerBonus.LifeThisFrame;
        }
        #endregion

        #region PICKUPS
        /// <summary>
        /// Reacts to a pick-up by its Key. Oil, speed boost and tornado start or restart their
        /// effect, and any other key counts as an eaten person. pu.life is added in all cases, and
        /// the closed-mouth freeze starts unless one is already running.
        /// </summary>
        public void OnPickUp(PickUp pu)
        {
            //play something different here
            if (pu.Key == "StickToGroundPowerUp")
            {
                Core.SetRumble(250, 0.5f, 0.5f);
                // An oil pick-up cancels a running tornado by zeroing its timer and clearing the
                // flag.
                if (!timerTornadoPowerUp.IsDone)
                {
                    timerTornadoPowerUp.Remaining = 0;
                    isTornadoTown = false;
                }
                // TriggerCollection gets 0 for these power-ups, 100 for eaten people, 1000 for
                // ground-smash pick-ups and the angel's grab duration for angel deliveries.
                pu.TriggerCollection(0);
                isStuckToGround = true;
                timerStickToGroundPowerUp.Reset();
                timerStickToGroundInitialWindow.Reset();
                // Restores the multiplier to 1, undoing the 0.5 set by OnGroundSmash.
                cloud.MaxSpeedMultiplier = 1.0f;

                //challenges
                isAnyPowerUpsThisRound = true;
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.SmashXPowerUps, 1);

                //particle effect
                cloud.OilExplosionParticle(pu.Position);
                
                //play powerup sound
                SoundManager.PlaySound("Audio\\Splode2");

                //play sticky sound
                SoundManager.PlayLoopingSound("Audio\\OilLoop");
                SoundManager.SetLoopingSoundInstanceVolume("Audio\\OilLoop", 1.0f);

                //do the oil slick tutorial
                if (!Core.isOilTutorialTurnedOff)
                {
                    // Idle_TO_OilSlickTutorial fires on this flag; OilSlickTutorial_Enter clears
                    // it and switches the oil tutorial off in the saved settings.
                    doOilSlickTutorial = true;
                }

                //face
                cloud.Sprite = cloud.BlackEatOpen;
            }
            else if (pu.Key == "SpeedBoostPowerUp")
            {
                Core.SetRumble(250, 0.5f, 0.5f);
                // A running boost is zeroed and then restarted, while velocity is multiplied on
                // each pick-up, so two boosts in a row multiply it twice.
                if (!speedBoostPowerUp.IsDone)
                {
                    speedBoostPowerUp.Remaining = 0;
                }
                pu.TriggerCollection(0);
                cloud.Velocity *= GameParams.Active.PowerUpSpeedBoostMultiplier;
                speedBoostPowerUp.Reset();
                cloud.MaxSpeedMultiplier = 1.0f;

                //challenges
                isAnyPowerUpsThisRound = true;
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.SmashXPowerUps, 1);

                //particle effect
                cloud.SpeedBoostExplosionParticle(pu.Position);

                //play powerup sound
                SoundManager.PlaySound("Audio\\Splode2");
                SoundManager.PlayLoopingSound("Audio\\SpeedSparkle");
                SoundManager.SetLoopingSoundInstanceVolume("Audio\\SpeedSparkle", 1.0f);
                if (doPowerupTutorial)
                {
                    // Only counts when the powerup tutorial is armed by ReleaseTutorial_Enter.
                    powerupPickedUp = true;
                }
            }
            else if (pu.Key == "TornadoPowerUp")
            {
                Core.SetRumble(250, 0.5f, 0.5f);
                pu.TriggerCollection(0);
                // A tornado doesn't cancel a running oil effect; only oil cancels a tornado.
                isTornadoTown = true;
                timerTornadoPowerUp.Reset();

                //challenges
                isAnyPowerUpsThisRound = true;
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.SmashXPowerUps, 1);

                //particle effect
                cloud.BlimpExplosionParticle(pu.Position);

                //play tornadoes powerup sound
                SoundManager.PlaySound("Audio\\Splode2");
                SoundManager.PlayLoopingSound("Audio\\WindLoop");
                SoundManager.SetLoopingSoundInstanceVolume("Audio\\WindLoop", 0.3f);
                if (doPowerupTutorial)
                {
                    powerupPickedUp = true;
                }

                //the tornado eats things too
                cloud.Sprite = cloud.TornadoEat;
            }
            else
            {

                //genric power up
                pu.TriggerCollection(100);

                //challenges
                Core.challengeManager.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, 1);
                // Oil-eating credit depends on the oil flag at the moment of the pick-up.
                if (isStuckToGround)
                {
                    Core.challengeManager.IncrimentChallenge(ChallengeTypes.EatXPeopleUsingOil, 1);
                }
                Core.userData.savegameData.totalPeopleEaten++;
            }

            // Added for every key, including power-ups.
            cloud.life += pu.life;

            //change the faces
            if (eatCloseFaceTimer.IsDone)
            {
                //face freeze frame on eat for a while
                if (isStuckToGround)
                {
                    cloud.Sprite = cloud.BlackEatClose;
                }
                else
                {
                    cloud.Sprite = cloud.EatClose;
                }
                // While this timer runs, the grounded open-mouth rules in UpdateCloudAnim and
                // UpdatePowerups leave the face alone; a pick-up during the freeze doesn't restart
                // it.
                eatCloseFaceTimer.Reset();
            }
        }

        /// <summary>
        /// Handles a ground smash: halves MaxSpeedMultiplier until an oil or speed pick-up sets it
        /// back to 1, costs life when drain is on, and switches every angel off.
        /// </summary>
        public void OnGroundSmash()
        {
            cloud.SmashGround();

            Core.SetRumble(250, 1.0f, 0.0f);

            isSmashingGround = true;
            //fix the ropesmash on new physics
            cloud.MaxSpeedMultiplier = 0.5f;

            //challenge flags
            isAnyGroundSmashesThisRound = true;

            if (GameParams.Active.IsLifeDrainOn)
            {
                cloud.life -= GameParams.Active.LifeLossFromGroundSmash;
                // Clamped at 0; zero life still ends the run through Idle_Update's check.
                cloud.life = Math.Max(cloud.life, 0.0f);
            }

            //angel angels
            foreach (AngelPowerUp aPowerUp in angelPowerUpList)
            {
                // Angels are only switched off here; a later line touch reactivates them from the
                // front of the list.
                aPowerUp.isActive = false;
            }
        }

        /// <summary>
        /// People eaten through a ground smash count toward EatXTotalPeople and the saved total,
        /// but not toward the oil-eating challenge.
        /// </summary>
        public void OnGroundSmashPickUp(PickUp pu)
        {
            pu.TriggerCollection(1000);
            cloud.life += pu.life;
            Core.userData.savegameData.totalPeopleEaten++;

            Core.challengeManager.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, 1);
        }

        //allows the visual animations to happen
        public void UpdateNonPowerup(PickUp pu)
        {
            // Called per pick-up so angels can fetch it. An unclaimed pick-up more than 120 units
            // ahead of the cloud goes to the first angel that is waiting and past its stagger
            // interval. A claimed pick-up is handled only by its recorded angel, once that angel
            // reports isBringingPickUpHome.
            for (int i = 0; i < angelPowerUpList.Count; ++i)
            {
                // The claim flag is read on each pass through the loop, so a claim made for angel
                // i isn't seen as claimed until the break below ends the loop.
                if (pu.isGettingAngelCollected == false)
                {
                    //if we collect an item, than the first angel pups in the queue
                    if (angelPowerUpList[i].isWaitingForPickUp && angelPowerUpList[i].TimerWaitInterval.IsDone
                        && (pu.Position.X - cloud.Position.X) > 120f)
                    {
                        //tell angel to go grab
                        angelPowerUpList[i].SetAngelToGrabMode(pu.Position);
                        // The claim is recorded on the pick-up, and the break keeps it to one
                        // angel.
                        pu.isGettingAngelCollected = true;
                        pu.indexOfCollectingAngel = i;
                        break;
                    }
                }
                else
                {
                    //if angel is bringing pick up home
                    if (pu.indexOfCollectingAngel == i)
                    {
                        // Delivery: the angel is released, the claim is dropped, and life plus the
                        // angel, eaten-people and saved totals are credited.
                        if (angelPowerUpList[i].isBringingPickUpHome)
                        {
                            //get off of pick up
                            angelPowerUpList[i].isBringingPickUpHome = false;
                            pu.isGettingAngelCollected = false;
                            // Uses the angel's grab duration as the collection argument.
                            pu.TriggerCollection(angelPowerUpList[i].TimerToGrab.Duration);
                            //wait for the duration
                            cloud.life += pu.life;

                            //challenge
                            Core.challengeManager.IncrimentChallenge(ChallengeTypes.AngelsEatXPeople, 1);
                            Core.challengeManager.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, 1);
                            Core.userData.savegameData.totalPeopleEaten++;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the smallest Y among the spline end points of the current and next level that
        /// lie strictly inside the view's X range; the camera uses it as its ground height.
        /// </summary>
        public float GetLowestHillPointYPosOnScreen()
        {
            // 10000 is returned when no end point is in view. When current and next are the same
            // level, it is scanned twice with no change to the result.
            float lowestHillHeight = 10000f;
            foreach (Hill hill in level.HillSections)
            {
                foreach (Firewood.Spline s in hill.curves)
                {
                    if (s.C0.Y + hill.Position.Y < lowestHillHeight && s.C0.X + hill.Position.X > viewBounds.Left && s.C0.X + hill.Position.X < viewBounds.Right)
                    {
                        lowestHillHeight = s.C0.Y + hill.Position.Y;
                    }
                    if (s.C1.Y + hill.Position.Y < lowestHillHeight && s.C1.X + hill.Position.X > viewBounds.Left && s.C1.X + hill.Position.X < viewBounds.Right)
                    {
                        lowestHillHeight = s.C1.Y + hill.Position.Y;
                    }
                }
            }
            // The next level is included so the camera can react to ground coming in from the
            // right edge.
            foreach (Hill hill in progression.levels[nextLevel].HillSections)
            {
                foreach (Firewood.Spline s in hill.curves)
                {
                    if (s.C0.Y + hill.Position.Y < lowestHillHeight && s.C0.X + hill.Position.X > viewBounds.Left && s.C0.X + hill.Position.X < viewBounds.Right)
                    {
                        lowestHillHeight = s.C0.Y + hill.Position.Y;
                    }
                    if (s.C1.Y + hill.Position.Y < lowestHillHeight && s.C1.X + hill.Position.X > viewBounds.Left && s.C1.X + hill.Position.X < viewBounds.Right)
                    {
                        lowestHillHeight = s.C1.Y + hill.Position.Y;
                    }
                }
            }
            return lowestHillHeight;
        }

        /// <summary>
        /// Draws the world, then the HUD: neighbouring levels, title, cloud-touch line, cloud and
        /// angels, followed by the air bonus, monologue, tutorial prompt, announcement bubble, mile
        /// markers, life meter and challenge toast.
        /// </summary>
        public void Idle_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            effect.View = camera.getCurrentView();
            // The previous level is drawn only once the cloud has left the first level.
            if (prevLevel != currentLevel)
            {
                progression.levels[prevLevel].Render(time, device, effect);
            }
            level.Render(time, device, effect);
            if (nextLevel != currentLevel)
            {
                progression.levels[nextLevel].Render(time, device, effect);

                // The level after next is also drawn once its first hill starts within 100 units
                // of the view's right edge.
                if (nextLevel + 1 < progression.levels.Count)
                {
                    if (progression.levels[nextLevel + 1].HillSections[0].Position.X < (camera.getViewBounds(0).Right + 100))
                    {
                        progression.levels[nextLevel + 1].Render(time, device, effect);
                    }
                }
            }
            introImage.Render(device, effect);
            // The touch line is shown only while airborne, though its sprites keep their last
            // positions on the ground.
            if (cloud.IsInAir)
            {
                foreach (TextureQuad sprite in cloudTouchSprites)
                {
                    sprite.Render(device, effect);
                }
            }
            cloud.Render(time, device, effect);

            //render angels
            foreach (AngelPowerUp angelPowerUp in angelPowerUpList)
            {
                if (angelPowerUp.isActive)
                {
                    angelPowerUp.Render(device, effect);
                }
            }

            //air bonus time
            airTimerBonus.Draw();
            

            //monologue
            Core.monologue.Draw();

            //draw the tutorial stuff
            float tutorialScale = 0.75f;
            // Tutorial prompts and the announcement bubbles share the spot (180, 605) and are
            // drawn at 75% of their scale.
            int xPos = 180;
            int yPos = 605;
            switch (tutorialState)
            {
                case TutorialState.Press:
                    Core.spriteBatch.Draw(tutorialPress.Texture, new Rectangle(xPos,
                                                                                yPos,
                                                                                (int)(tutorialPress.Scale.X * tutorialScale),
                                                                                (int)(tutorialPress.Scale.Y * tutorialScale)),
                                                                                tutorialPress.Region,
                                                                                Color.White);
                    break;
                case TutorialState.Release:
                    Core.spriteBatch.Draw(tutorialRelease.Texture, new Rectangle(xPos,
                                                                                    yPos,
                                                                                    (int)(tutorialRelease.Scale.X * tutorialScale),
                                                                                    (int)(tutorialRelease.Scale.Y * tutorialScale)),
                                                                                    tutorialRelease.Region,
                                                                                    Color.White);
                    break;
                case TutorialState.Dive:
                    Core.spriteBatch.Draw(tutorialPressToDive.Texture, new Rectangle(xPos,
                                                                                        yPos,
                                                                                        (int)(tutorialPressToDive.Scale.X * tutorialScale),
                                                                                        (int)(tutorialPressToDive.Scale.Y * tutorialScale)),
                                                                                        tutorialPressToDive.Region,
                                                                                        Color.White);
                    break;
                default:
                    //hide
                    break;
            }

            
            //state toast -- mile markers and records
            announcementTimer.Update(time);
            // The announcement timer is advanced here in the render pass, not in Idle_Update, so
            // it counts down only while Idle_Render runs.
            if (!announcementTimer.IsDone)
            {
                // While the record flag is on, the record image is used even if a mile checkpoint
                // restarted the timer in the meantime.
                if (isAnnouncingNewRecord)
                {
                    //new record
                    Core.spriteBatch.Draw(newRecordBubble.Texture, new Rectangle(xPos,
                                                                                yPos,
                                                                                (int)(newRecordBubble.Scale.X * tutorialScale),
                                                                                (int)(newRecordBubble.Scale.Y * tutorialScale)),
                                                                                newRecordBubble.Region,
                                                                                Color.White);
                }
                else
                {
                    //mile marker
                    Core.spriteBatch.Draw(mileProgressBubble.Texture, new Rectangle(xPos,
                                                                                    yPos,
                                                                                    (int)(mileProgressBubble.Scale.X * tutorialScale),
                                                                                    (int)(mileProgressBubble.Scale.Y * tutorialScale)),
                                                                                    mileProgressBubble.Region,
                                                                                    Color.White,
                                                                                    0.0f,
                                                                                    Vector2.Zero,
                                                                                    SpriteEffects.None,
                                                                                    0.1f);
                    // The mile text is placed 50 right and 15 down inside the bubble.
                    Core.spriteBatch.DrawString(Core.fontLarge,
                                                mileString,
                                                new Vector2(xPos + 50, yPos + 15),
                                                Color.Black,
                                                0.0f,
                                                Vector2.Zero,
                                                1.0f,
                                                SpriteEffects.None,
                                                0.0f);
                }
            }
            else
            {
                // The record flag is cleared only once the timer is done.
                isAnnouncingNewRecord = false;
            }

            DrawMileMarkers(device, effect);

            DrawLifeMeter(device, effect);

            //challenges toast
            Core.challengeManager.DrawChallengeToast();
        }

        /// <summary>
        /// Draws the rotated life bar, the cloud's current face as its icon, and a glow when life
        /// is in the low or high band.
        /// </summary>
        private void DrawLifeMeter(GraphicsDevice device, BasicEffect effect)
        {
            Vector2 v = cloud.Sprite.Scale * cloudBarScale;
            // Drawn rotated by 90° about its top-left corner. Moving the top up by the bar length
            // keeps the lower end at Y 625, so the bar reaches upward with more life; for example,
            // a full 380 spans Y 245 to 625.
            Core.spriteBatch.Draw(rainbowBar.Texture, new Rectangle((int)rainbowBar.Translation.X, (int)(rainbowBar.Translation.Y - rainbowBar.Scale.X), (int)(rainbowBar.Scale.X), (int)(rainbowBar.Scale.Y)), rainbowBar.Region, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 0.1f);
            // The icon is the cloud's current sprite scaled by cloudBarScale and centred on
            // cloudBarPos, so it shows the same face as the cloud.
            Core.spriteBatch.Draw(cloud.Sprite.Texture, new Rectangle((int)(cloudBarPos.X - v.X/2.0f), (int)(cloudBarPos.Y - v.Y/2.0f), (int)(v.X), (int)(v.Y)), cloud.Sprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.0f);

            //draw highlights while moving
            if ((cloud.life / GameParams.Active.MaxLife) < GameParams.Active.LowHealthPercent)
            {
                // A glow appears only outside the middle band: low glow below LowHealthPercent,
                // high glow above HighHealthPercent.
                Core.spriteBatch.Draw(LowHealthGlow.Texture, new Rectangle((int)LowHealthGlow.Translation.X, (int)LowHealthGlow.Translation.Y, (int)(LowHealthGlow.Scale.X), (int)(LowHealthGlow.Scale.Y)), LowHealthGlow.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
            }
            else if ((cloud.life / GameParams.Active.MaxLife) > GameParams.Active.HighHealthPercent)
            {
                Core.spriteBatch.Draw(HighHealthGlow.Texture, new Rectangle((int)HighHealthGlow.Translation.X, (int)HighHealthGlow.Translation.Y, (int)(HighHealthGlow.Scale.X), (int)(HighHealthGlow.Scale.Y)), HighHealthGlow.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
            }
        }

        /// <summary>
        /// Core.isDeactivated also forces a pause; Pause_Exit and ChallengeIntro_Exit clear it.
        /// </summary>
        public bool Idle_TO_Pause()
        {
            return isPaused || Core.isDeactivated;
        }

        public bool Idle_TO_DeathSequence()
        {
            if (IsGameOver)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fires once doReleaseTutorial, set by DiveTutorial_Enter, is on and the slope under the
        /// cloud is flat or uphill (tangent Y above -0.1).
        /// </summary>
        public bool Idle_TO_ReleaseTutorial()
        {
            //tutorial
            if (doReleaseTutorial && level.currentPointAlongHill.HasValue && level.currentPointAlongHill.Value.T.Y > -0.1f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires both the armed flag from ReleaseTutorial_Enter and a speed or tornado pick-up
        /// made while it was armed.
        /// </summary>
        public bool Idle_TO_PowerupTutorial()
        {
            //powerup tutorial
            if (doPowerupTutorial && powerupPickedUp)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Set by an oil pick-up while the oil tutorial is enabled.
        /// </summary>
        public bool Idle_TO_OilSlickTutorial()
        {
            //oil slick tutorial
            if (doOilSlickTutorial)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Constant false, so this method never moves Idle to the death tutorial;
        /// DeathSequence_TO_DeathTutorial checks that tutorial instead.
        /// </summary>
        public bool Idle_TO_DeathTutorial()
        {
            return false;
        }

        #region PAUSE MENU
        /// <summary>
        /// Resets the button slide-ins, shows the main pause list, places the cursor on the stored
        /// selection and saves user data on entry.
        /// </summary>
        public void Pause_Enter()
        {
            resumeButton.UpdateTransitionOut();
            mainmenuButton.UpdateTransitionOut();
            restartButton.UpdateTransitionOut();
            pauseChallengesButton.UpdateTransitionOut();
            pauseChallengesBackButton.UpdateTransitionOut();
            isPauseChallengeDisplaying = false;
            isPaused = true;
            SetPauseMenuSelectionPos();
            // Saves on each pause entry, not only when leaving through retry or main menu.
            Core.userData.Save(Core.device);
        }

        /// <summary>
        /// Moves the A-button cursor to the selected button's position, then offsets it.
        /// </summary>
        public void SetPauseMenuSelectionPos()
        {
            switch (CurrentPauseMenuSelection)
            {
                case EPauseScreenSelections.Resume:
                    pressASprite.Translation = resumeButton.Position;
                    break;
                case EPauseScreenSelections.Challenges:
                    pressASprite.Translation = pauseChallengesButton.Position;
                    break;
                case EPauseScreenSelections.PlayAgain:
                    pressASprite.Translation = restartButton.Position;
                    break;
                case EPauseScreenSelections.MainMenu:
                    pressASprite.Translation = mainmenuButton.Position;
                    break;
                default:
                    break;
            }
            // The cursor sits 123 left and 26 above the selected button's position.
            pressASprite.Translation = new Vector3(pressASprite.Translation.X - 123, pressASprite.Translation.Y - 26, 0);
        }

        /// <summary>
        /// Handles the pause menu in two views. The main list runs button slide-ins, navigation,
        /// selection and B/Start to resume; the challenges view only slides in its back button and
        /// returns on B.
        /// </summary>
        public void Pause_Update(GameTime time)
        {
            if (!isPauseChallengeDisplaying)
            {
                //retry menu transitions
                resumeButton.UpdateTransitionIn(time);
                mainmenuButton.UpdateTransitionIn(time);
                restartButton.UpdateTransitionIn(time);
                pauseChallengesButton.UpdateTransitionIn(time);

                // Navigation and A are ignored until the resume button finishes sliding in; B and
                // Start below work at any time.
                if (resumeButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsDownOnLeftStickJustPressed())
                    {
                        // Down wraps from MainMenu to Resume, and up wraps the other way; this
                        // relies on Resume and MainMenu being the lowest and highest enum values.
                        if (CurrentPauseMenuSelection < EPauseScreenSelections.MainMenu)
                        {
                            CurrentPauseMenuSelection = CurrentPauseMenuSelection + 1;
                        }
                        else
                        {
                            CurrentPauseMenuSelection = EPauseScreenSelections.Resume;
                        }
                        SetPauseMenuSelectionPos();
                        SoundManager.PlayMenuTickSound(true);
                    }
                    else if (InputManager.IsUpOnLeftStickJustPressed())
                    {
                        if (CurrentPauseMenuSelection > EPauseScreenSelections.Resume)
                        {
                            CurrentPauseMenuSelection = CurrentPauseMenuSelection - 1;
                        }
                        else
                        {
                            CurrentPauseMenuSelection = EPauseScreenSelections.MainMenu;
                        }
                        SetPauseMenuSelectionPos();
                        SoundManager.PlayMenuTickSound(true);
                    }
                    if (InputManager.IsAButtonJustPressed())
                    {
                        //center
                        SoundManager.PlayMenuSelect(true);

                        switch (CurrentPauseMenuSelection)
                        {
                            case EPauseScreenSelections.Resume:
                                SoundManager.SetGlobalSoundFXVolume(SoundManager.soundSettingsVolume);
                                SoundManager.SetGlobalMusicVolume(SoundManager.musicSettingsVolume);
                                // Clearing isPaused lets Pause_TO_Idle return true.
                                isPaused = false;
                                break;

                            // Switches to the challenge list. The main buttons slide out, and
                            // Pause_Update's else branch takes over on the next frame.
                            case EPauseScreenSelections.Challenges:
                                resumeButton.UpdateTransitionOut();
                                mainmenuButton.UpdateTransitionOut();
                                restartButton.UpdateTransitionOut();
                                pauseChallengesButton.UpdateTransitionOut();
                                isPauseChallengeDisplaying = true;
                                break;

                            case EPauseScreenSelections.PlayAgain:
                                SoundManager.SetGlobalSoundFXVolume(SoundManager.soundSettingsVolume);
                                SoundManager.SetGlobalMusicVolume(SoundManager.musicSettingsVolume);
                                // Retry and main menu store the settings (saved as "enabled",
                                // hence the negations), then save challenge data and user data,
                                // and finally raise IsRetry or IsMainMenu. isPaused stays true on
                                // both paths.
                                Core.userData.AddSettings(SoundManager.musicSettingsVolume,
                                    SoundManager.soundSettingsVolume,
                                    !Core.isTutorialTurnedOff,
                                    !Core.isMonologueSilenced,
                                    !Core.isScriptedTutorialTurnedOff,
                                    !Core.isOilTutorialTurnedOff,
                                    Core.MonologueBlockIndex);
                                Core.challengeManager.SaveChallengeData();
                                Core.userData.Save(Core.device);
                                IsRetry = true;
                                break;

                            case EPauseScreenSelections.MainMenu:
                                SoundManager.SetGlobalSoundFXVolume(SoundManager.soundSettingsVolume);
                                SoundManager.SetGlobalMusicVolume(SoundManager.musicSettingsVolume);
                                Core.userData.AddSettings(SoundManager.musicSettingsVolume,
                                    SoundManager.soundSettingsVolume,
                                    !Core.isTutorialTurnedOff,
                                    !Core.isMonologueSilenced,
                                    !Core.isScriptedTutorialTurnedOff,
                                    !Core.isOilTutorialTurnedOff,
                                    Core.MonologueBlockIndex);
                                Core.challengeManager.SaveChallengeData();
                                Core.userData.Save(Core.device);
                                IsMainMenu = true;
                                break;

                            default:
                    
                                break;
                        }
                    }
                }

                // B or Start resumes with full volume restored; Start is also the button that
                // paused in Idle_Update.
                if (InputManager.IsBButtonJustPressed() || InputManager.IsStartButtonJustPressed())
                {
                    SoundManager.PlayMenuBack(true);
                    SoundManager.SetGlobalSoundFXVolume(SoundManager.soundSettingsVolume);
                    SoundManager.SetGlobalMusicVolume(SoundManager.musicSettingsVolume);
                    isPaused = false;
                }
            }
            else
            {
                // The challenge view accepts B only after its back button finishes sliding in.
                pauseChallengesBackButton.UpdateTransitionIn(time);
                {
                    if (pauseChallengesBackButton.transitionTimer.IsDone)
                    {
                        if (InputManager.IsBButtonJustPressed())
                        {
                            SoundManager.PlayMenuBack(true);
                            pauseChallengesBackButton.UpdateTransitionOut();
                            isPauseChallengeDisplaying = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the frozen game via RenderGame, then either the challenge list or the pause panel
        /// with best and current miles and the cursor, and finally the buttons.
        /// </summary>
        public void Pause_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            //draw game
            RenderGame(time, device, effect);
            
            //draw pause menu
            if (isPauseChallengeDisplaying)
            {
                Core.challengeManager.DrawCurrentChallengesForPauseMenu();
            }
            else
            {
                Core.spriteBatch.Draw(pauseImage.Texture, new Rectangle((int)(pauseImage.Translation.X), (int)(pauseImage.Translation.Y), 606, 341), pauseImage.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);

                // Shows "-" with no saved scores, otherwise entry 0 in whole miles; for example,
                // 25678 becomes "256 MILES".
                if (Core.userData.savegameData.topScores.Count == 0)
                {
                    Core.spriteBatch.DrawString(Core.font32, "-", new Vector2(435, 549), Color.Black);
                }
                else
                {
                    Core.spriteBatch.DrawString(Core.font32, (Core.userData.savegameData.topScores[0] / 100) + " MILES", new Vector2(435, 549), Color.Black);
                }
                Core.spriteBatch.DrawString(Core.font32, (distance / 100) + " MILES", new Vector2(435, 475), Color.Black);

                if (resumeButton.transitionTimer.IsDone)
                {
                    // The width and height terms reduce to Scale.X and Scale.Y.
                    Core.spriteBatch.Draw(pressASprite.Texture, new Rectangle(
                                    (int)pressASprite.Translation.X,
                                    (int)pressASprite.Translation.Y,
                                    (int)(pressASprite.Region.Value.Width * (pressASprite.Scale.X / pressASprite.Region.Value.Width)),
                                    (int)(pressASprite.Region.Value.Height * (pressASprite.Scale.Y / pressASprite.Region.Value.Height))), pressASprite.Region, Color.White);
                }
            }
            restartButton.Draw();
            mainmenuButton.Draw();
            resumeButton.Draw();
            // The challenge buttons are hidden once all challenges are finally complete.
            if (!Core.challengeManager.IsAllChallengesFinalComplete())
            {
                pauseChallengesButton.Draw();
                pauseChallengesBackButton.Draw();
            }
        }

        /// <summary>
        /// Resets the selection to Resume for the next pause and clears the deactivation flag that
        /// would otherwise send Idle straight back here.
        /// </summary>
        public void Pause_Exit()
        {
            resumeButton.UpdateTransitionOut();
            mainmenuButton.UpdateTransitionOut();
            restartButton.UpdateTransitionOut();
            
            CurrentPauseMenuSelection = EPauseScreenSelections.Resume;
            // Without this, Idle_TO_Pause would stay true after resuming.
            Core.isDeactivated = false;
        }

        //render the main game without going into the map blending animation
        private void RenderGame(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            // Draws the game world without the HUD, as Idle_Render does but without the level
            // after next; it is shared by the pause, tutorial and challenge screens.
            effect.View = camera.getCurrentView();
            if (prevLevel != currentLevel)
            {
                progression.levels[prevLevel].Render(time, device, effect);
            }
            level.Render(time, device, effect);
            if (nextLevel != currentLevel)
            {
                progression.levels[nextLevel].Render(time, device, effect);
            }
            introImage.Render(device, effect);
            if (cloud.IsInAir)
            {
                foreach (TextureQuad sprite in cloudTouchSprites)
                {
                    sprite.Render(device, effect);
                }
            }
            cloud.Render(time, device, effect);
            //render angels
            foreach (AngelPowerUp aPowerUp in angelPowerUpList)
            {
                if (aPowerUp.isActive)
                {
                    aPowerUp.Render(device, effect);
                }
            }
            // Mile markers are added only while paused.
            if (isPaused)
                DrawMileMarkers(device, effect);
        }

        /// <summary>
        /// True once a resume path in Pause_Update has cleared isPaused.
        /// </summary>
        public bool Pause_TO_Idle()
        {
            if (!isPaused)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region SCOREBOARD
        /// <summary>
        /// Records this run's distance as a score, saves settings and user data, and opens the
        /// game-over menu on Play Again.
        /// </summary>
        public void ScoreScreen_Enter()
        {
            mainmenuButton.UpdateTransitionOut();
            restartButton.UpdateTransitionOut();
            // The score is added before the save so it lands in the same write.
            Core.userData.AddScore(distance);
            Core.userData.AddSettings(SoundManager.musicSettingsVolume,
                                        SoundManager.soundSettingsVolume,
                                        !Core.isTutorialTurnedOff,
                                        !Core.isMonologueSilenced,
                                        !Core.isScriptedTutorialTurnedOff,
                                        !Core.isOilTutorialTurnedOff,
                                        Core.MonologueBlockIndex);
            Core.userData.Save(Core.device);
            CurrentGameOverScreenSelection = EGameOverScreenSelections.PlayAgain;
            SetGameOverSettingsPos();
        }

        /// <summary>
        /// Same cursor placement as the pause menu, with the same -123, -26 offset.
        /// </summary>
        public void SetGameOverSettingsPos()
        {
            switch (CurrentGameOverScreenSelection)
            {
                case EGameOverScreenSelections.PlayAgain:
                    pressASprite.Translation = restartButton.Position;
                    break;
                case EGameOverScreenSelections.MainMenu:
                    pressASprite.Translation = mainmenuButton.Position;
                    break;
                default:
                    break;
            }
            pressASprite.Translation = new Vector3(pressASprite.Translation.X - 123, pressASprite.Translation.Y - 26, 0);
        }

        /// <summary>
        /// Two-entry menu that wraps in both directions; this relies on PlayAgain and MainMenu
        /// being the lowest and highest enum values. The choice is reported through IsRetry or
        /// IsMainMenu.
        /// </summary>
        public void ScoreScreen_Update(GameTime time)
        {
            //retry menu transitions
            restartButton.UpdateTransitionIn(time);
            mainmenuButton.UpdateTransitionIn(time);

            // Input is ignored until the restart button finishes sliding in.
            if (restartButton.transitionTimer.IsDone)
            {
                if (InputManager.IsDownOnLeftStickJustPressed())
                {
                    if (CurrentGameOverScreenSelection < EGameOverScreenSelections.MainMenu)
                    {
                        CurrentGameOverScreenSelection = CurrentGameOverScreenSelection + 1;
                    }
                    else
                    {
                        CurrentGameOverScreenSelection = EGameOverScreenSelections.PlayAgain;
                    }
                    SetGameOverSettingsPos();
                    SoundManager.PlayMenuTickSound(false);
                }
                else if (InputManager.IsUpOnLeftStickJustPressed())
                {
                    if (CurrentGameOverScreenSelection > EGameOverScreenSelections.PlayAgain)
                    {
                        CurrentGameOverScreenSelection = CurrentGameOverScreenSelection - 1;
                    }
                    else
                    {
                        CurrentGameOverScreenSelection = EGameOverScreenSelections.MainMenu;
                    }
                    SetGameOverSettingsPos();
                    SoundManager.PlayMenuTickSound(false);
                }
                if (InputManager.IsAButtonJustPressed())
                {
                    //center
                    SoundManager.PlayMenuSelect(false);
                    switch (CurrentGameOverScreenSelection)
                    {
                        case EGameOverScreenSelections.PlayAgain:
                            IsRetry = true;
                            break;
                        case EGameOverScreenSelections.MainMenu:
                            IsMainMenu = true;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws levels, cloud and mile markers, then the game-over panel with best and current
        /// miles, the two buttons, and the cursor once the buttons have slid in.
        /// </summary>
        public void ScoreScreen_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            //draw game
            effect.View = camera.getCurrentView();
            if (prevLevel != currentLevel)
            {
                progression.levels[prevLevel].Render(time, device, effect);
            }
            level.Render(time, device, effect);
            if (nextLevel != currentLevel)
            {
                progression.levels[nextLevel].Render(time, device, effect);
            }
            cloud.Render(time, device, effect);
            DrawMileMarkers(device, effect);

            //game over screen
            Core.spriteBatch.Draw(gameOverImage.Texture, new Rectangle((int)gameOverImage.Translation.X, (int)gameOverImage.Translation.Y, 606, 341), gameOverImage.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            // Reads entry 0 with no empty check, unlike Pause_Render; ScoreScreen_Enter has just
            // added this run's score.
            Core.spriteBatch.DrawString(Core.font32, (Core.userData.savegameData.topScores[0] / 100) + " MILES", new Vector2(435, 549), Color.Black);
            Core.spriteBatch.DrawString(Core.font32, (distance / 100) + " MILES", new Vector2(435, 475), Color.Black);

            //draw restart menu
            restartButton.Draw();
            mainmenuButton.Draw();

            if (restartButton.transitionTimer.IsDone)
            {
                Core.spriteBatch.Draw(pressASprite.Texture, new Rectangle(
                                (int)pressASprite.Translation.X,
                                (int)pressASprite.Translation.Y,
                                (int)(pressASprite.Region.Value.Width * (pressASprite.Scale.X / pressASprite.Region.Value.Width)),
                                (int)(pressASprite.Region.Value.Height * (pressASprite.Scale.Y / pressASprite.Region.Value.Height))), pressASprite.Region, Color.White);
            }
        }

        /// <summary>
        /// Draws the markers that lie within the view: score markers from mileMarkers, which
        /// Initialize filled in increasing X order, and level markers with one region width of
        /// slack on each side. Each loop stops at the first entry past the right edge.
        /// </summary>
        public void DrawMileMarkers(GraphicsDevice device, BasicEffect effect)
        {
            //best and last run markers
            foreach (Vector3 pos in mileMarkers.Keys)
            {
                // Entries left of the view are skipped without ending the loop.
                if (pos.X >= viewBounds.Left)
                {
                    if (pos.X > viewBounds.Right)
                        break;

                    switch (mileMarkers[pos])
                    {
                        case "deathmarker":
                            mileMarkerLastSprite.Translation = pos;
                            ((TextureQuad)mileMarkerLastSprite.Clone()).Render(device, effect);
                            break;

                        case "bestmarker":
                            mileMarkerBestSprite.Translation = pos;
                            mileMarkerBestSprite.Render(device, effect);
                            break;
                    }
                }
            }

            //level mile markers
            foreach (TextureQuad sprite in levelMileMarkerList)
            {
                // The width slack keeps a marker drawn while part of it is still on screen.
                if (sprite.Translation.X >= viewBounds.Left - sprite.Region.Value.Width)
                {
                    if (sprite.Translation.X > viewBounds.Right + sprite.Region.Value.Width)
                        break;

                    sprite.Render(device, effect);
                }
            }
        }
        #endregion
        
        //---- Beginning Idle and Release Tutorial States----

        #region BEGINNING IDLE
        public void BeginningIdle_Update(GameTime time)
        {
            // Intro before play: the world updates and the camera follows, while easing by
            // progress = 1 - remaining/duration; for example, 600 left of 1500 gives 0.6.
            introTransitionTimer.Update(time);

            viewBounds = camera.getViewBounds(0);

            cloud.Update(time);
            level.Update(time, viewBounds);
            SoundManager.Update(time);

            //update distance and set the last cloud velocity
            distance = (int)(cloud.Position.X - progression.CloudStartPosition.X);
            lastCloudVelocity = cloud.Velocity;

            //update the camera
            //this will give you a white image on intro transition time below - 1 instead of 0 though
            if (level.currentPointAlongHill.HasValue)
            {
                // The camera height follows the hill point under the cloud minus 20; with no point
                // yet, the follow update is skipped for that frame.
                camera.update(time, cloud, level.currentPointAlongHill.Value.P.Y - 20 + GameParams.Active.CamHeightOffset);
            }
            //move the camera a little bit away
            camera.updateLevelIntroTransition(1.0f - ((float)introTransitionTimer.Remaining / introTransitionTimer.Duration));
            
            //exit for debug
            if (InputManager.IsBackButtonPressed())
            {
                // Back sets IsMainMenu straight away, without saving.
                IsMainMenu = true;
            }
        }

        /// <summary>
        /// Draws the current level only, plus the cloud, title and mile markers.
        /// </summary>
        public void BeginningIdle_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            effect.View = camera.getCurrentView();

            //_draw game state
            level.Render(time, device, effect);
            cloud.Render(time, device, effect);
            introImage.Render(device, effect);
            DrawMileMarkers(device, effect);
        }

        public void BeginningIdle_Exit()
        {

        }

        /// <summary>
        /// This method and BeginningIdle_TO_ChallengeIntro are exact opposites. The intro runs only
        /// when it is pending and the scripted tutorial is off; otherwise the transition starts.
        /// </summary>
        public bool BeginningIdle_TO_BeginningTransition()
        {
            //if our challenge intro is turned off we go right away
            //if we have a challenge intro do not go to transition
            //if we don't do a challenge intro chance then go to transition
            return !Core.doChallengeIntro || !Core.isScriptedTutorialTurnedOff;
        }

        /// <summary>
        /// Equal to !BeginningIdle_TO_BeginningTransition(), so exactly one of the two holds.
        /// </summary>
        public bool BeginningIdle_TO_ChallengeIntro()
        {
            //if our challenge intro isn't turned off we go challenges
            //do challenge intro only if beginning of cycle
            return Core.isScriptedTutorialTurnedOff && Core.doChallengeIntro;
        }
        #endregion

        #region BEGINNING TRANSITION
        /// <summary>
        /// Same as BeginningIdle_Update, except that the camera height uses the first hill
        /// section's Y and Back is not checked.
        /// </summary>
        public void BeginningTransition_Update(GameTime time)
        {
            introTransitionTimer.Update(time);

            viewBounds = camera.getViewBounds(0);

            cloud.Update(time);
            level.Update(time, viewBounds);
            SoundManager.Update(time);

            distance = (int)(cloud.Position.X - progression.CloudStartPosition.X);
            lastCloudVelocity = cloud.Velocity;

            // Uses a fixed ground height, so the camera target doesn't depend on the hill point
            // under the cloud.
            camera.update(time, cloud, level.HillSections[0].Position.Y - 20 + GameParams.Active.CamHeightOffset);
            camera.updateLevelIntroTransition(1.0f - ((float)introTransitionTimer.Remaining / introTransitionTimer.Duration));
        }

        public void BeginningTransition_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            effect.View = camera.getCurrentView();

            //_draw game state
            level.Render(time, device, effect);
            cloud.Render(time, device, effect);
            introImage.Render(device, effect);
            DrawMileMarkers(device, effect);
        }

        /// <summary>
        /// Once the intro timer ends, the scripted-tutorial setting splits the path: off goes to
        /// Idle, on goes to DiveTutorial, and exactly one is true.
        /// </summary>
        public bool BeginningTransition_TO_Idle()
        {
            //if we don't need to go into the dive tutorial for the first time
            return introTransitionTimer.IsDone && Core.isScriptedTutorialTurnedOff;
        }

        /// <summary>
        /// Counterpart of BeginningTransition_TO_Idle with the tutorial check inverted.
        /// </summary>
        public bool BeginningTransition_TO_DiveTutorial()
        {
            //if we need to go into the dive tutorial for the first time
            return introTransitionTimer.IsDone && !Core.isScriptedTutorialTurnedOff;
        }
        #endregion

        #region DEATH SEQUENCE
        /// <summary>
        /// Switches music, silences sound instances, clears the people-eaten and in-a-row progress,
        /// and restarts the transition timer.
        /// </summary>
        public void DeathSequence_Enter()
        {
            deathTransitionTimer.Reset();
            SoundManager.StopMusic("Audio\\MusicLoopLong");
            SoundManager.PlayMusic("Audio\\BasicLoop");
            SoundManager.SetMusicLoopVolume("Audio\\BasicLoop", 1.0f);
            // Runs after the music change, so the new music is started before the instances are
            // silenced.
            SoundManager.SilenceAllSoundInstances();
            // The people-eaten and in-a-row counts don't carry over a death.
            Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.EatXTotalPeople);
            Core.challengeManager.ClearProgressOnSpecificType(ChallengeTypes.GetXCloudTouchesInARow);
            Core.SetRumble(200, 0.3f, 1.0f);
        }

        /// <summary>
        /// Animates the dead face, waits on deathWaitTimer, then sinks the cloud toward the hill
        /// point under it. IsReadyForScoreScreen is raised once the cloud is at or below that point
        /// and the transition timer is done, or by the failsafe when there is no point.
        /// </summary>
        public void DeathSequence_Update(GameTime time)
        {
            deathWaitTimer.Update(time);

            UpdateCloudAnim(time);

            // Nothing but the face animation runs until the wait timer is done.
            if (deathWaitTimer.IsDone)
            {
                deathTransitionTimer.Update(time);

                //if we fell off before hitting the ground
                if (level.currentPointAlongHill.HasValue)
                {
                    if (cloud.Position.Y > level.currentPointAlongHill.Value.P.Y)
                    {
                        // The step grows 1, 1.2, 1.4 and so on, so the fall speeds up each frame.
                        cloud.Position -= new Vector3(0, 1, 0) * deathDropGravity;
                        deathDropGravity += 0.2f;
                    }
                    else if (deathTransitionTimer.IsDone)
                    {
                        IsReadyForScoreScreen = true;
                    }
                }
                else
                {
                    // With no hill point, landing can't be checked, so the failsafe timer decides.
                    deathFailsafeTimer.Update(time);
                    if (deathFailsafeTimer.IsDone)
                    {
                        IsReadyForScoreScreen = true;
                    }
                }

                //camera update
                camera.update(time, cloud, GetLowestHillPointYPosOnScreen() + GameParams.Active.CamHeightOffset);
            }

        }

        public void DeathSequence_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            //draw game
            effect.View = camera.getCurrentView();

            if (prevLevel != currentLevel)
            {
                progression.levels[prevLevel].Render(time, device, effect);
            }
            level.Render(time, device, effect);
            if (nextLevel != currentLevel)
            {
                progression.levels[nextLevel].Render(time, device, effect);
            }
            cloud.Render(time, device, effect);
            DrawMileMarkers(device, effect);
        }

        public bool DeathSequence_TO_ScoreScreen()
        {
            //not used
            return false;
        }

        /// <summary>
        /// Once ready, the scripted tutorial decides: on and not yet shown leads to the death
        /// tutorial, off leads to challenge results.
        /// </summary>
        public bool DeathSequence_TO_DeathTutorial()
        {
            //death tutorial forces the player to go play again
            return IsReadyForScoreScreen && !Core.isScriptedTutorialTurnedOff && !deathTutorialComplete;
        }

        /// <summary>
        /// Counterpart of DeathSequence_TO_DeathTutorial for runs with the scripted tutorial off.
        /// </summary>
        public bool DeathSequence_TO_ChallengeResults()
        {
            return IsReadyForScoreScreen && Core.isScriptedTutorialTurnedOff;
        }
        #endregion


        //---- Tutorials  ----


        #region TUTORIAL STATE DIVING

        //---- Diving Tutorial ----

        public void DiveTutorial_Enter()
        {
            // Opens on the intro page and resets the page flags and button slide-ins.
            tutorial = tutorialHowToIntro;
            tutorialHowToTimerMin.Reset();
            tutorialHowToTimerMax.Reset();
            // Arms Idle_TO_ReleaseTutorial for later in the same run.
            doReleaseTutorial = true; //in case player needs to release after doing diving tutorial
            isIntroTutorialComplete = false; //reset if intro tutorial was completed before
            isIntroTutorialOnPage2 = false;

            tutorialContinueButton.UpdateTransitionOut();
            tutorialPressHoldButton.UpdateTransitionOut();
        }

        /// <summary>
        /// Page one accepts A once the min timer is done and flips to page two, restarting the
        /// timer; page two completes on a dive press after the timer runs out again.
        /// </summary>
        public void DiveTutorial_Update(GameTime time)
        {
            tutorialHowToTimerMin.Update(time);
            tutorialHowToTimerMax.Update(time);

            // Both pages ignore input until the min timer has run out.
            if (tutorialHowToTimerMin.IsDone)
            {
                //go through the animation again
                if (!isIntroTutorialOnPage2)
                {
                    tutorialContinueButton.UpdateTransitionIn(time);
                }
                else
                {
                    tutorialPressHoldButton.UpdateTransitionIn(time);
                }
                //Press A to continue       
                //go to next page
                if (!isIntroTutorialOnPage2 && InputManager.IsAButtonJustPressed())
                {
                    SoundManager.PlayMenuSelect(false);
                    isIntroTutorialOnPage2 = true;
                    tutorial = tutorialHowToDive;
                    tutorialHowToTimerMin.Reset();
                    tutorialContinueButton.UpdateTransitionOut();
                    // Returns so the same frame can't also run the page-two check.
                    return;
                }
                //Hold A to dive
                //or exit since we are on the second page
                //only continue if the player attempts to dive
                {
                    // Completion needs a dive press; DiveTutorial_TO_Idle also needs the press
                    // still held.
                    if (isIntroTutorialOnPage2 && InputManager.IsDivingDown())
                    {
                        SoundManager.PlayMenuSelect(false);
                        isIntroTutorialComplete = true;
                        tutorialPressHoldButton.UpdateTransitionOut();
                    }

                }
            }
        }

        /// <summary>
        /// Draws the game world, then the current page at (145, 120) with its button.
        /// </summary>
        public void DiveTutorial_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderGame(time, device, effect);

            // Page two's press-and-hold button appears only after the min timer restarted by the
            // page flip runs out.
            if (isIntroTutorialOnPage2)
            {
                //black effect with you're just diving
                Core.spriteBatch.Draw(tutorial.Texture, new Rectangle(145, 120,
                        (int)(tutorial.Scale.X),
                        (int)(tutorial.Scale.Y)),
                        tutorial.Region,
                        Color.White,
                        0f,
                        Vector2.Zero,
                        SpriteEffects.None,
                        1.0f);
                if (tutorialHowToTimerMin.IsDone) //show input everytime because of animation
                {
                    //continue button
                    tutorialPressHoldButton.Draw();
                }
            }
            else
            {
                Core.spriteBatch.Draw(tutorial.Texture, new Rectangle(145, 120,
                        (int)(tutorial.Scale.X),
                        (int)(tutorial.Scale.Y)),
                        tutorial.Region,
                        Color.White);
                //continue box
                tutorialContinueButton.Draw();
            }
        }

        /// <summary>
        /// True while the dive is held after page two completes, so the cloud enters Idle already
        /// diving.
        /// </summary>
        public bool DiveTutorial_TO_Idle()
        {
            //once all requirements for a completed tutorial have been met
            return isIntroTutorialComplete && InputManager.IsDivingDown();
        }
        #endregion

        #region TUTORIAL STATE RELEASE

        //---- Release Tutorial ----

        public void ReleaseTutorial_Enter()
        {
            // Shows the release screen and passes the tutorial chain on: the release trigger is
            // cleared and the powerup trigger is armed.
            tutorial = tutorialHowToRelease;
            tutorialHowToTimerMin.Reset();
            tutorialHowToTimerMax.Reset();
            doReleaseTutorial = false; //to not enter release tutorial again until triggered
            doPowerupTutorial = true; //can enter powerup tutorial after release
            releaseTutorialComplete = false;
            tutorialContinueButton.UpdateTransitionOut();
        }

        /// <summary>
        /// A after the min timer marks the screen done; ReleaseTutorial_TO_Idle reads that flag.
        /// </summary>
        public void ReleaseTutorial_Update(GameTime time)
        {
            tutorialHowToTimerMin.Update(time);
            tutorialHowToTimerMax.Update(time);

            if (tutorialHowToTimerMin.IsDone)
            {
                tutorialContinueButton.UpdateTransitionIn(time);

                if (InputManager.IsAButtonJustPressed())
                {
                    SoundManager.PlayMenuSelect(false);
                    releaseTutorialComplete = true;
                }
            }
        }

        public void ReleaseTutorial_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderGame(time, device, effect);

            Core.spriteBatch.Draw(tutorial.Texture, new Rectangle(145, 120,
                    (int)(tutorial.Scale.X),
                    (int)(tutorial.Scale.Y)),
                    tutorial.Region,
                    Color.White,
                    0f,
                    Vector2.Zero,
                    SpriteEffects.None,
                    1.0f);

            tutorialContinueButton.Draw();
        }

        /// <summary>
        /// Both the min timer and the confirmation are required.
        /// </summary>
        public bool ReleaseTutorial_TO_Idle()
        {
            //once all requirements for a completed tutorial have been met
            return tutorialHowToTimerMin.IsDone && releaseTutorialComplete;
        }
        #endregion

        #region TUTORIAL STATE POWERUP

        //---- Powerup Tutorial ----

        public void PowerupTutorial_Enter()
        {
            // Shows the powerup screen, disarms its trigger and mutes the speed sparkle loop while
            // the screen is up.
            tutorial = tutorialHowToPowerup;
            tutorialHowToTimerMin.Reset();
            tutorialHowToTimerMax.Reset();
            doPowerupTutorial = false; //to not enter powerup tutorial again until triggered
            powerUpTutorialComplete = false;

            //--sound quick hack
            SoundManager.SetLoopingSoundInstanceVolume("Audio\\SpeedSparkle", 0.0f);
            tutorialContinueButton.UpdateTransitionOut();
        }

        /// <summary>
        /// Same A-to-continue pattern as the release tutorial.
        /// </summary>
        public void PowerupTutorial_Update(GameTime time)
        {
            tutorialHowToTimerMin.Update(time);
            tutorialHowToTimerMax.Update(time);

            if (tutorialHowToTimerMin.IsDone)
            {
                tutorialContinueButton.UpdateTransitionIn(time);

                if (InputManager.IsAButtonJustPressed())
                {
                    SoundManager.PlayMenuSelect(false);
                    powerUpTutorialComplete = true;
                }
            }
        }

        public void PowerupTutorial_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderGame(time, device, effect);

            Core.spriteBatch.Draw(tutorial.Texture, new Rectangle(145, 120,
                    (int)(tutorial.Scale.X),
                    (int)(tutorial.Scale.Y)),
                    tutorial.Region,
                    Color.White);

            tutorialContinueButton.Draw();
        }

        /// <summary>
        /// Both the min timer and the confirmation are required.
        /// </summary>
        public bool PowerupTutorial_TO_Idle()
        {
            //once all requirements for a completed tutorial have been met
            return tutorialHowToTimerMin.IsDone && powerUpTutorialComplete;
        }
        #endregion

        //---- Challenge Intro Tutorial ----
        //done in challenge intro state

        #region TUTORIAL STATE DEATH
        //---- Death Tutorial ----

        public void DeathTutorial_Enter()
        {
            // deathTutorialComplete is set on entry, so DeathSequence_TO_DeathTutorial won't
            // choose this screen again in this instance.
            tutorial = tutorialHowToDeath;
            tutorialHowToTimerMin.Reset();
            tutorialHowToTimerMax.Reset();
            deathTutorialComplete = true;
            deathTutorialCompleteForSound = false;
            tutorialContinueButton.UpdateTransitionOut();
        }

        /// <summary>
        /// A after the min timer sets the flag read by DeathTutorial_TO_ScoreScreen.
        /// </summary>
        public void DeathTutorial_Update(GameTime time)
        {
            tutorialHowToTimerMin.Update(time);
            tutorialHowToTimerMax.Update(time);

            if (tutorialHowToTimerMin.IsDone)
            {
                tutorialContinueButton.UpdateTransitionIn(time);

                if (InputManager.IsAButtonJustPressed())
                {
                    SoundManager.PlayMenuSelect(false);
                    deathTutorialCompleteForSound = true;
                }
            }
        }

        public void DeathTutorial_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderGame(time, device, effect);

            Core.spriteBatch.Draw(tutorial.Texture, new Rectangle(145, 120,
                    (int)(tutorial.Scale.X),
                    (int)(tutorial.Scale.Y)),
                    tutorial.Region,
                    Color.White);

            tutorialContinueButton.Draw();
        }

        /// <summary>
        /// Turns the scripted tutorial off and saves, so later runs go from the intro straight to
        /// Idle and from death straight to challenge results.
        /// </summary>
        public void DeathTutorial_Exit()
        {
            Core.isScriptedTutorialTurnedOff = true;
            Core.userData.savegameData.enabledScriptedTutorial = false;
            Core.userData.AddSettings(SoundManager.musicSettingsVolume,
                SoundManager.soundSettingsVolume,
                !Core.isTutorialTurnedOff,
                !Core.isMonologueSilenced,
                !Core.isScriptedTutorialTurnedOff,
                !Core.isOilTutorialTurnedOff,
                Core.MonologueBlockIndex);
            Core.userData.Save(Core.device);
        }

        /// <summary>
        /// Constant false; this screen leaves only through DeathTutorial_TO_ScoreScreen.
        /// </summary>
        public bool DeathTutorial_TO_Idle()
        {
            return false;
        }

        /// <summary>
        /// Leads to the score screen, not to challenge results.
        /// </summary>
        public bool DeathTutorial_TO_ScoreScreen()
        {
            return tutorialHowToTimerMin.IsDone && deathTutorialCompleteForSound;
        }
        #endregion

        //---- Oil Slick Tutorial ---- 

        #region TUTORIAL STATE OILSLICK

        public void OilSlickTutorial_Enter()
        {
            // Turns the oil tutorial off and saves on entry, so the screen shows only once even if
            // the run ends during it.
            oilSlickTutorialCompleteForSound = false;
            tutorial = tutorialHowToOilSlick;
            tutorialHowToTimerMin.Reset();
            tutorialHowToTimerMax.Reset();
            Core.isOilTutorialTurnedOff = true;
            Core.userData.savegameData.enabledOilTutorial = false; //save as off for next game
            Core.userData.AddSettings(SoundManager.musicSettingsVolume,
                                        SoundManager.soundSettingsVolume,
                                        !Core.isTutorialTurnedOff,
                                        !Core.isMonologueSilenced,
                                        !Core.isScriptedTutorialTurnedOff,
                                        !Core.isOilTutorialTurnedOff,
                                        Core.MonologueBlockIndex);
            Core.userData.Save(Core.device);
            doOilSlickTutorial = false;
            tutorialPressHoldButton.UpdateTransitionOut();
        }

        /// <summary>
        /// Continues on a dive press rather than A, matching the press-and-hold button shown.
        /// </summary>
        public void OilSlickTutorial_Update(GameTime time)
        {
            tutorialHowToTimerMin.Update(time);
            tutorialHowToTimerMax.Update(time);

            if (tutorialHowToTimerMin.IsDone)
            {
                tutorialPressHoldButton.UpdateTransitionIn(time);

                // Any dive press after the min timer counts.
                if (InputManager.IsDivingDown())
                {
                    SoundManager.PlayMenuSelect(false);
                    oilSlickTutorialCompleteForSound = true;
                }
            }
        }

        public void OilSlickTutorial_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderGame(time, device, effect);

            Core.spriteBatch.Draw(tutorial.Texture, new Rectangle(145, 120,
                    (int)(tutorial.Scale.X),
                    (int)(tutorial.Scale.Y)),
                    tutorial.Region,
                    Color.White,
                    0f,
                    Vector2.Zero,
                    SpriteEffects.None,
                    1.0f);

            tutorialPressHoldButton.Draw();
        }

        public void OilSlickTutorial_Exit()
        {
            
        }

        /// <summary>
        /// Both the min timer and the dive confirmation are required.
        /// </summary>
        public bool OilSlickTutorial_TO_Idle()
        {
            return tutorialHowToTimerMin.IsDone && oilSlickTutorialCompleteForSound;
        }
        #endregion

        #region CHALLENGE INTRO
        /// <summary>
        /// Restarts the min timer and the continue button's slide-in.
        /// </summary>
        public void ChallengeIntro_Enter()
        {
            tutorialHowToTimerMin.Reset();
            tutorialContinueButton.UpdateTransitionOut();

            challengeIntroCompleteForSound = false;
        }

        public void ChallengeIntro_Update(GameTime time)
        {
            tutorialHowToTimerMin.Update(time);

            if (tutorialHowToTimerMin.IsDone)
            {
                tutorialContinueButton.UpdateTransitionIn(time);

                if (InputManager.IsAButtonJustPressed())
                {
                    SoundManager.PlayMenuSelect(false);
                    challengeIntroCompleteForSound = true;
                }
            }
        }

        /// <summary>
        /// Drawn over the main menu screen instead of the game world.
        /// </summary>
        public void ChallengeIntro_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            Core.mainMenuScreen.Render(device, effect);
            Core.challengeManager.DrawChallengeIntro();
            tutorialContinueButton.Draw();
        }

        /// <summary>
        /// Clears doChallengeIntro so the next beginning goes straight to the transition, and
        /// clears the deactivation flag.
        /// </summary>
        public void ChallengeIntro_Exit()
        {
            Core.doChallengeIntro = false;
            Core.isDeactivated = false;
        }

        /// <summary>
        /// A after the min timer ends the intro.
        /// </summary>
        public bool ChallengeIntro_TO_BeginningTransition()
        {
            return (tutorialHowToTimerMin.IsDone && challengeIntroCompleteForSound) ||
                // Or if there's nothing to show
                Core.challengeManager.IsAllChallengesFinalComplete();
        }
        #endregion

        #region CHALLENGE RESULTS
        //---- Challenge Results ----

        public void ChallengeResults_Enter()
        {
            // Saves challenge data, arms the results animation and fills current progress to its
            // maximum before the results screen runs.
            Core.challengeManager.SaveChallengeData();
            tutorialHowToTimerMin.Reset();
            tutorialContinueButton.UpdateTransitionOut();
            buttonGetNewChallenges.UpdateTransitionOut();
            // True selects the results animation in ChallengeResults_Update; false switches it to
            // the outro.
            Core.challengeManager.isReadyForResultsUpdate = true;
            challengeResultsToScoreScreen = false;

            //immediately sets so you can press X
            Core.challengeManager.SetCurrentProgressToMaxProgress();
        }

        /// <summary>
        /// Results flow. If all challenges are finally complete, it goes straight on. With no
        /// progress, A continues and Y draws a new set. Otherwise the fill bars animate, and A
        /// either finishes or starts the outro. The outro then runs until its fill bar is done.
        /// </summary>
        public void ChallengeResults_Update(GameTime time)
        {
            {
                // Nothing to show, so the screen ends on the first update.
                if (!Core.challengeManager.IsAllChallengesFinalComplete())
                {

                    if (Core.challengeManager.isReadyForResultsUpdate)
                    {
                        // Screen shown when no active challenge made progress this run.
                        if (Core.challengeManager.IsNoProgressOnActiveChallenges())
                        {
                            //this is a screen displayed if there's nothing to update
                            tutorialContinueButton.UpdateTransitionIn(time);

                            if (InputManager.IsAButtonJustPressed())
                            {
                                SoundManager.PlayMenuSelect(false);
                                challengeResultsToScoreScreen = true;
                            }

                            buttonGetNewChallenges.UpdateTransitionIn(time);

                            if (InputManager.IsYButtonJustPressed())
                            {
                                SoundManager.PlayMenuTickSound(false);
                                Core.challengeManager.GetNewActiveChallengeSet();
                            }
                        }
                        else
                        {
                            // Animates the progress bars; input is accepted only once FillBarTimer
                            // is done.
                            Core.challengeManager.UpdateResults(time);

                            // Y for a new set stays available after the bars finish, even when
                            // every active challenge is complete.
                            if (Core.challengeManager.FillBarTimer.IsDone)
                            {
                                if (!Core.challengeManager.IsAllActiveChallengesComplete())
                                {
                                    tutorialContinueButton.UpdateTransitionIn(time);

                                    if (InputManager.IsAButtonJustPressed())
                                    {
                                        // If everything is completed or empty, it finishes now;
                                        // otherwise the fill bar restarts for the outro pass.
                                        if (Core.challengeManager.IsAllCompletedOrEmpty())
                                        {
                                            SoundManager.PlayMenuSelect(false);
                                            challengeResultsToScoreScreen = true;
                                        }
                                        else
                                        {
                                            SoundManager.PlayMenuSelect(false);
                                            // Restarting the timer and clearing the ready flag
                                            // hands the next frames to UpdateResultsOutro.
                                            Core.challengeManager.FillBarTimer.Reset();
                                            Core.challengeManager.isReadyForResultsUpdate = false;
                                        }
                                    }

                                }

                                buttonGetNewChallenges.UpdateTransitionIn(time);

                                if (InputManager.IsYButtonJustPressed())
                                {
                                    SoundManager.PlayMenuTickSound(false);
                                    Core.challengeManager.GetNewActiveChallengeSet();
                                }
                            }
                        }
                    }
                    else
                    {
                        // The outro runs its own fill bar, and the screen ends when it is done.
                        Core.challengeManager.UpdateResultsOutro(time);

                        buttonGetNewChallenges.UpdateTransitionOut();
                        tutorialContinueButton.UpdateTransitionOut();

                        if (Core.challengeManager.FillBarTimer.IsDone)
                        {
                            challengeResultsToScoreScreen = true;
                        }
                    }
                }
                else
                {
                    // All challenges are finally complete, so no results are shown.
                    challengeResultsToScoreScreen = true;
                }
            }
        }

        /// <summary>
        /// Draws the game world with the results, the continue button and the new-set button over
        /// it.
        /// </summary>
        public void ChallengeResults_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderGame(time, device, effect);
            Core.challengeManager.DrawChallengeResults();
            tutorialContinueButton.Draw();
            buttonGetNewChallenges.Draw();
        }

        /// <summary>
        /// Resets the fill bar and clears current progress so the next results screen starts from
        /// zero.
        /// </summary>
        public void ChallengeResults_Exit()
        {
            Core.challengeManager.FillBarTimer.Reset();
            Core.challengeManager.ClearCurrentProgress();
        }

        /// <summary>
        /// Set by the A paths, the outro end or the all-complete case in ChallengeResults_Update.
        /// </summary>
        public bool ChallengeResults_TO_ScoreScreen()
        {
            return challengeResultsToScoreScreen;
        }
        #endregion
    }



    
}
