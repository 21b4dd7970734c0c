/*
 * Runs the game as an XNA Game: sets up a 1280 by 720 window and gamer services, then loads fonts
 * and a splash image before handing all other assets to a background thread. While that thread
 * runs, Update and Draw only show the splash and play its sound. Once the thread has finished and
 * at least 4.2 seconds have passed, they switch to driving the GameFlow state machine, particles,
 * input and rumble. Static fields hold resources other classes reach through Core, such as
 * spriteBatch, challengeManager and userData. Storage selection is asynchronous:
 * RequestStorageDevice starts it, and CheckForSettingStorageDevice, polled every Update, finishes
 * it and loads save data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Firewood;
using System.Reflection;
using RainbowDataModel;


namespace Rainbow
{
    public class Core : Microsoft.Xna.Framework.Game
    {
        //ui variables
        public static bool GetStorageDeviceRequested = false;
        /// <summary>
        /// Set each frame after loading to the current value of GetStorageDeviceRequested.
        /// </summary>
        public static bool JustGotStorageDevice = false;
        public static RenderTarget2D shadowMapTarget;
        /// <summary>
        /// Times the current vibration; Update turns the motors off when it is done.
        /// </summary>
        public static GameTimer RumbleTimer;
        /// <summary>
        /// Pending selector call from BeginShowSelector, only read while GetStorageDeviceRequested
        /// is true.
        /// </summary>
        public static System.IAsyncResult result;

        public static bool isWaitingForInput = true;
        public static bool doChallengeIntro = true;

        // Resources for drawing.
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;

        // Resources for 3D drawing
        public static BasicEffect effect;

        //Storage
        public static Microsoft.Xna.Framework.Storage.StorageDevice device;
        public static Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer;
        /// <summary>
        /// Advances only while Guide.IsTrialMode is true; its duration is set in Initialize.
        /// </summary>
        public static GameTimer trialmodeTimer;

        //threaded loading control
		private Thread m_loadingThread = null;
		/// <summary>
		/// Seconds of game time spent on the splash; loading ends only after this passes 4.2.
		/// </summary>
		private float m_loadDisplayTime = 0.0f;
        /// <summary>
        /// Switches Update and Draw from the splash to the game; set once and never cleared.
        /// </summary>
        private bool m_threadedLoadComplete = false;
        private bool m_splashSoundPlayed = false;
       
        // Firewood state machines
        public StateMachine gameFlowSM;

        // Resources for basic text drawing (fonts
        public static SpriteFont font;
        public static SpriteFont fontLarge;
        public static SpriteFont font21;
        public static SpriteFont font25;
        public static SpriteFont font32;

        //global variables
        public static ApplicationData userData;
        public static ContentManager GlobalContent;
        public static MonologueManager monologue;
        public static bool isMonologueSilenced = false;
        public static bool isTutorialTurnedOff = false;
        public static bool isScriptedTutorialTurnedOff = false;
        public static bool isOilTutorialTurnedOff = false;
        public static int MonologueBlockIndex = 0;

        public static Texture2D splashTex;
        public static TextureQuad mainMenuScreen;

		public struct ProjectionInfo
		{
			public float ViewAngle;
			public float TanHalfViewAngle;
			public Vector2 ScreenDimensions;
			public float AspectRatio;
		}
		/// <summary>
		/// Filled in LoadContent before the loading thread starts, because CreateAssets builds the
		/// projection from it.
		/// </summary>
		public static ProjectionInfo ProjInfo;
        public static Core instance;
        public static ChallengeManager challengeManager;
        public static GameTimer TimerCheckForPhoneMusic;
        public static bool isDeactivated;
        public static bool isGamerSignOutOccurring;
        public static bool isFocusElsewhere; // for when game window loses focus but doensnt deactivate (phone)

        public Core()
        {
            graphics = new GraphicsDeviceManager(this);
            // Matches the 1280 by 720 used for ProjInfo and for the splash rectangle in Draw.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            // Static handle so QuitGame can call Exit without an instance.
            instance = this;
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            trialmodeTimer = new GameTimer();
            // Seven minutes in milliseconds: 60000 * 7 = 420000.
            trialmodeTimer.Duration = (int)(60000 * 7);

            RumbleTimer = new GameTimer();
            // Subscribed once here, so any later sign-out can raise isGamerSignOutOccurring for
            // the stored gamer.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            base.Initialize();
        }

        public static void SetRumble(int duration, float leftMotor, float rightMotor)
        {
            RumbleTimer.Duration = duration;
            RumbleTimer.Reset();
            // Motors run until Update sees RumbleTimer done and calls ClearRumble; the reset
            // restarts the count, so a new call replaces any rumble already running.
            GamePad.SetVibration(InputManager.controllingPlayer, leftMotor, rightMotor);
        }

        public static void ClearRumble()
        {
            GamePad.SetVibration(InputManager.controllingPlayer, 0, 0);
        }

        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Only a sign-out of the gamer held in the static field counts; the flag is not
            // cleared here.
            if (gamer == e.Gamer)
            {
                isGamerSignOutOccurring = true;
            }
            
        }

        public static void RequestStorageDevice()
        {
            // Both guards stop a second selector from opening while the Guide is up or a request
            // is still pending.
            if (!Guide.IsVisible)
            {
                if (!GetStorageDeviceRequested)
                {
                    // Cleared so CheckForSettingStorageDevice sees userData == null and treats the
                    // next completed result as new.
                    userData = null;
                    device = null;

                    GetStorageDeviceRequested = true;

                    result = Microsoft.Xna.Framework.Storage.StorageDevice.BeginShowSelector(InputManager.controllingPlayer, null, null);
                }
            }
        }

        public void CheckForSettingStorageDevice()
        {
            // First stage: once the selector finishes, save data is loaded even if no device was
            // chosen, so userData is not left null. With a device the request ends here; without
            // one, the second block below takes over in the same call.
            if (GetStorageDeviceRequested && result.IsCompleted && userData == null)
            {
                device = Microsoft.Xna.Framework.Storage.StorageDevice.EndShowSelector(result);
                userData = new ApplicationData();

                 // Load receives the device exactly as returned, which may be null.
                 userData.savegameData = ApplicationData.Load(device);
                        //Handle empty values
                if (userData.savegameData.topScores == null)
                {
                    userData.savegameData.topScores = new List<int>();
                }
                if (device != null)
                {
                    GetStorageDeviceRequested = false;
                    isWaitingForInput = false;
                }
            }

            // Second stage, no device: warn that saving is off. The box callback reloads data with
            // the null device and ends the request. Until the box closes the request stays set,
            // and the Guide.IsVisible check keeps it from opening again while it shows.
            if (GetStorageDeviceRequested && userData != null && device == null)
            {
                if (!Guide.IsVisible)
                {
                    Guide.BeginShowMessageBox("Saving Disabled",
                                                  "Storage device not selected. No progress will be saved.",
                                                  new List<string>() { "ok" },
                                                  0,
                                                  MessageBoxIcon.None,
                                                  delegate(IAsyncResult asyncResult)
                                                  {
                                                  Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(asyncResult);
                                                      userData = new ApplicationData();
                                                      userData.savegameData = ApplicationData.Load(device);
                                                      //Handle empty values
                                                      if (userData.savegameData.topScores == null)
                                                      {
                                                          userData.savegameData.topScores = new List<int>();
                                                      }
                                                      
                                                      GetStorageDeviceRequested = false;

                                                      isWaitingForInput = false;
                                                  }, null);
                }
            }
        }

		public static bool CanPurchaseContent(PlayerIndex player)
		{
			// Returns false when no gamer is signed in at that index or the gamer lacks the
			// purchase privilege.
			SignedInGamer gamer = SignedInGamer.SignedInGamers[player];
			
			if (gamer != null)
			{
				if (gamer.Privileges.AllowPurchaseContent)
					return true;
			}
			return false;
		}

        public static void QuitGame()
        {
            instance.Exit();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Shared so other classes can load content through the same manager.
            GlobalContent = Content;

            //populate resource pools with general resources
           
          
            font = Content.Load<SpriteFont>("SpriteFont1");
            fontLarge = Content.Load<SpriteFont>("SegoeUILarge");
            font21 = Content.Load<SpriteFont>("Segoe21");
            font25 = Content.Load<SpriteFont>("Segoe25");
            font32 = Content.Load<SpriteFont>("Segoe32");

            spriteBatch = new SpriteBatch(GraphicsDevice);

            ProjInfo = new ProjectionInfo();
			ProjInfo.ViewAngle = MathHelper.PiOver4; // 0.785398 = 45 degree
			// tan(22.5 degrees) is about 0.4142.
			ProjInfo.TanHalfViewAngle = (float)Math.Tan(0.5f * ProjInfo.ViewAngle);
			ProjInfo.ScreenDimensions = new Vector2(1280.0f, 720.0f);
			// 1280 / 720 is about 1.778.
			ProjInfo.AspectRatio = ProjInfo.ScreenDimensions.X / ProjInfo.ScreenDimensions.Y;

            // Loaded here rather than on the thread, because Draw shows it from the first frame.
            splashTex = Content.Load<Texture2D>("Images/kindling_splashscreen");

            // MP3 LOADING
            SoundManager.Initialize();
            SoundManager.LoadSplashSound();
            
            // Everything else loads off the main thread. Update polls it with Join(0), and Update
            // and Draw touch the state machine only after m_threadedLoadComplete is set.
            m_loadingThread = new Thread(CreateAssets);
			m_loadingThread.Start();

        } // END Content.Load method

        void CreateAssets()
        {
            effect = new BasicEffect(GraphicsDevice);
            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            effect.World = Matrix.Identity;
            // Camera at (150, 0, 500) looking toward (150, 0, -1), so it faces straight down the
            // -Z axis with x = 150 at the centre.
            effect.View = Matrix.CreateLookAt(Vector3.Backward * 500f + Vector3.Right * 150f, Vector3.Forward + Vector3.Right * 150f, Vector3.Up);
			effect.Projection = Matrix.CreatePerspectiveFieldOfView(ProjInfo.ViewAngle, ProjInfo.AspectRatio, 1f, 10000f);
			effect.AmbientLightColor = Vector3.One;

	
            TextureManager.Initialize(Content);
            // Texture regions are loaded before anything builds TextureQuads from them, such as
            // the title screen below.
            TextureRegion.factory.LoadFromXmlContent(Content, "Templates/TextureRegionTemplates");
           
            ParticleSystem.factory.LoadFromXmlContent(Content, "Templates/ParticleSystemTemplates");
            
 
			// Let firewood know which assembly is the executing Game assembly so that it can find prototype data
            StateMachine.GameAssembly = Assembly.GetExecutingAssembly();
            StateMachine.factory.LoadFromXmlContent(Content, "Templates/StateMachineTemplates");

            GameParams.factory.LoadFromXmlContent(Content, "Templates/GameParamsTemplates");
            // Active must be set before any code reads GameParams.Active, such as
            // AirTimeBonus.Load.
            GameParams.Active = GameParams.factory.Create("default");

			Hill.factory.LoadFromXmlContent(Content, "Templates/HillTemplates");
			Level.factory.LoadFromXmlContent(Content, "Templates/LevelTemplates");
            Progression.factory.LoadFromXmlContent(Content, "Templates/ProgressionTemplates");
            Cloud.factory.LoadFromXmlContent(Content, "Templates/CloudTemplates");
            PickUp.factory.LoadFromXmlContent(Content, "Templates/PickUpTemplates");
            UIButton.factory.LoadFromXmlContent(Content, "Templates/UIButtonTemplates");
            MonologueManager.factory.LoadFromXmlContent(Content, "Templates/MonologueManagerTemplates");
            ChallengeManager.factory.LoadFromXmlContent(Content, "Templates/ChallengeTemplates");

            // Every template factory is loaded by this point, which the Create calls below rely
            // on.
            gameFlowSM = StateMachine.factory.Create("GameFlow");

            SoundManager.Load();

            monologue = MonologueManager.factory.Create("TestMonologue");
            monologue.Initialize();

            challengeManager = ChallengeManager.factory.Create("MasterChallenges");

            TimerCheckForPhoneMusic = new GameTimer();
            TimerCheckForPhoneMusic.Duration = 1000;

            mainMenuScreen = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("TitleScreenshot"));
            mainMenuScreen.Scale = new Vector2(2f, 2f);
            mainMenuScreen.Translation = new Vector3(0f, 0f, 0f);
            mainMenuScreen.IsScreenSpace = true;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The trial countdown advances only in trial mode, and it also runs during loading.
            if(Guide.IsTrialMode)
            {
                trialmodeTimer.Update(gameTime);
            }

            // Polled every frame, even during loading, so a selector result is picked up whenever
            // it arrives.
            CheckForSettingStorageDevice();

			if (!m_threadedLoadComplete) //debugesque loading shortcut
			{
				if (m_loadingThread != null)
				{
					m_loadDisplayTime += (float) gameTime.ElapsedGameTime.TotalSeconds;
					// Join(0) checks the thread without blocking. The splash stays while the
					// thread runs or until 4.2 s have passed; a 2 s load still shows the splash
					// until 4.2 s. The Sleep slows each loading frame.
					if (!m_loadingThread.Join(0) || m_loadDisplayTime < 4.2f)
					{
                        
						Thread.Sleep(10);
					}
                    else if (m_loadDisplayTime > 4.2f)
                    {
                        m_threadedLoadComplete = true;
                        m_loadingThread = null;
                    }
				}
				// Plays once, on the first loading frame.
				if (!m_splashSoundPlayed)
				{
					SoundManager.PlaySound("Audio\\SplashScreen");
					m_splashSoundPlayed = true;

				}
			}
			else
			{
				gameFlowSM.Update(gameTime);
                RumbleTimer.Update(gameTime);
                if (RumbleTimer.IsDone)
                {
                    ClearRumble();
                }

	
                JustGotStorageDevice = GetStorageDeviceRequested;

                    // isFocusElsewhere comes from the previous frame's IsActive check below, so
                    // pausing and resuming lag by one frame. While unfocused, particles, input and
                    // the music check stop, and vibration is cleared every frame.
                    if (!isFocusElsewhere)
                    {
                        ParticleSystem.UpdateSystems(gameTime);
                        InputManager.Update();
                        TimerCheckForPhoneMusic.Update(gameTime);
                        // Checks phone music once every 1000 ms rather than every frame.
                        if (TimerCheckForPhoneMusic.IsDone)
                        {
                            SoundManager.CheckForPhoneMusic();
                            TimerCheckForPhoneMusic.Reset();
                        }
                    }
                    else
                    {
                        ClearRumble();
                    }

                // Leave this update alone unless you REALLY know what you're doing:
                if (IsActive)
                {
                    // Stored for the next frame's focus check above.
                    isFocusElsewhere = false;
                }
                else
                {
                    isFocusElsewhere = true;
                }



			}
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);


            if (m_threadedLoadComplete)
            {
                TextureManager.Begin();
                // BackToFront sorting means layer depth, not call order, sets the drawing order
                // for everything in this batch.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                gameFlowSM.Render(gameTime, GraphicsDevice, effect);
                ParticleSystem.RenderSystems(gameTime, GraphicsDevice, effect);
                if (GameParams.Active.IsDrawRateOn)
                {
                    // Drawn twice one pixel apart, white then black, to give the text a
                    // contrasting edge. It shows the elapsed game time since the last frame in
                    // milliseconds.
                    spriteBatch.DrawString(font, "DRAWTIME: " + gameTime.ElapsedGameTime.TotalMilliseconds.ToString(), new Vector2(251f, 251f), Color.White);
                    spriteBatch.DrawString(font, "DRAWTIME: " + gameTime.ElapsedGameTime.TotalMilliseconds.ToString(), new Vector2(250f, 250f), Color.Black);
                }
                // TextureManager ends before the sprite batch, the reverse of their Begin order.
                TextureManager.End(gameTime, GraphicsDevice, effect);
                spriteBatch.End();                
            }
			else // draw nothing but the splash screen (debugesque loading shortcut)
			{
                spriteBatch.Begin();
                // A 1024 by 590 area starting at y = 225 of the image is stretched over the full
                // 1280 by 720 screen.
                spriteBatch.Draw(splashTex, new Rectangle(0, 0, 1280, 720), new Rectangle(0, 225, 1024, 590), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
				spriteBatch.End();
            }
			
            base.Draw(gameTime);
        }
    }
}
