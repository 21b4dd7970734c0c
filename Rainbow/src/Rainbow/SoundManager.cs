/*
 * Holds the game's audio in static dictionaries keyed by asset path: one-shot effects, looping
 * effects with one reusable instance each, and music layers with their own instances. Load, after
 * the optional LoadSplashSound, fills them through the Load helpers, and later calls look sounds
 * up by the same path, ignoring unknown names. Volume is layered: effects and loops multiply their
 * own level by soundVolume, while music multiplies by musicVolume and a fixed 0.8. Most calls
 * return early when GameParams.Active reports audio off, and the music calls also when the game
 * lacks control of the media player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Firewood;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Rainbow
{
    public static class SoundManager
    {
        #region private variables
        private static Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// One instance per looping effect, created at load time, so each loop is stopped, resumed
        /// and re-leveled in place instead of being started as new sounds.
        /// </summary>
        private static Dictionary<string, SoundEffectInstance> soundLoopingInstances = new Dictionary<string, SoundEffectInstance>();
        // The level each looping instance was last set to, before the global effects volume.
        private static Dictionary<string, float> soundLoopingVolumes = new Dictionary<string, float>();
        private static Dictionary<string, SoundEffect> musicLoops = new Dictionary<string, SoundEffect>();
        private static Dictionary<string, SoundEffectInstance> musicLoopInstances = new Dictionary<string, SoundEffectInstance>();
        private static List<SoundEffect> peopleEatSounds;
        
        public static float soundVolume = 1f;
        public static float musicVolume = 1f;
        public static float soundSettingsVolume = 1f;
        public static float musicSettingsVolume = 1f;
        /// <summary>
        /// Fixed factor on every music layer; at musicVolume 1 a layer plays at 0.8.
        /// </summary>
        private static float globalMusicVolumeMultiplier = 0.8f;
        /// <summary>
        /// Limits PlayPeopleEatSound to one sound per 100 ms window; it only advances when Update
        /// is called.
        /// </summary>
        private static GameTimer peopleEatSoundTimer;

        #endregion




        #region Loading functions

        public static void Initialize()
        {

        }


        //We need this only to load it before any other asset
        public static void LoadSplashSound()
        {
            LoadSound("Audio\\SplashScreen");
        }
        
        
        /// <summary>
        /// The helpers use Dictionary.Add, so calling Load twice, or loading a name already
        /// present, throws ArgumentException.
        /// </summary>
        public static void Load()
        {
            LoadSound("Audio\\Splode2");
            LoadSound("Audio\\GroundSmash");
            LoadSound("Audio\\CloudTouch");
            LoadSound("Audio\\MenuBack");
            LoadSound("Audio\\MenuSelect");
            LoadSound("Audio\\MenuTick1");
            LoadSound("Audio\\MenuTick2");
            LoadSound("Audio\\MenuTick3");

            LoadLoopingSound("Audio\\WindLoop");
            LoadLoopingSound("Audio\\SpeedSparkle");
            LoadLoopingSound("Audio\\OilLoop");
            LoadLoopingSound("Audio\\Screams");

            //List of PeopleEat sounds that will be randomly selected when that event occurs
            peopleEatSounds = new List<SoundEffect>(6);
            peopleEatSounds.Add(Core.GlobalContent.Load<SoundEffect>("Audio\\PeopleEat1"));
            peopleEatSounds.Add(Core.GlobalContent.Load<SoundEffect>("Audio\\PeopleEat2"));
            peopleEatSounds.Add(Core.GlobalContent.Load<SoundEffect>("Audio\\PeopleEat3"));
            peopleEatSounds.Add(Core.GlobalContent.Load<SoundEffect>("Audio\\PeopleEat4"));
            peopleEatSounds.Add(Core.GlobalContent.Load<SoundEffect>("Audio\\PeopleEat5"));
          
            peopleEatSoundTimer = new GameTimer();
            peopleEatSoundTimer.Duration = 100;

            //Background MUSIC
            LoadMusicLayer("Audio\\BasicLoop");
            LoadMusicLayer("Audio\\MusicLoopLong");
        }

        public static void CheckForPhoneMusic()
        {
            // A failed read of GameHasControl leaves this false, so an exception is treated as no
            // control and the game music is stopped.
            bool hasControl = false;
            try
            {
                hasControl = MediaPlayer.GameHasControl;
            }
            catch{ }
        
            //If we have control, do nothing
            if(!hasControl)
            {
                //However, if we don't, stop the game music tracks
                StopMusic("Audio\\BasicLoop");
                StopMusic("Audio\\MusicLoopLong");
            }
            
        }
        #endregion

        #region Update

        public static void Update(GameTime time)
        {
            peopleEatSoundTimer.Update(time);
        }

        #endregion


        #region Play functions

        public static void PlayMenuTickSound(bool paused)
        {
            // PlaySound multiplies this by soundVolume: at soundVolume 0.5 a paused tick plays at
            // 0.3 and an unpaused one at 0.15.
            float volume = paused ? 0.6f : 0.3f;

            // The exclusive upper bound gives 0, 1 or 2, so every case below is reachable.
            int tickIndex = RandManager.rand.Next(0, 3); //random index of one of the menu tick sounds

            switch (tickIndex)
            {
              case 0:
                SoundManager.PlaySound("Audio\\MenuTick1", volume);
                break;
              case 1:
                SoundManager.PlaySound("Audio\\MenuTick2", volume);
                break;
              case 2:
                SoundManager.PlaySound("Audio\\MenuTick3", volume);
                break;
            }
        }

        public static void PlayMenuSelect(bool paused)
        {
            float volume = paused ? 0.8f : 0.4f;

            SoundManager.PlaySound("Audio\\MenuSelect", volume);
        }

        public static void PlayMenuBack(bool paused)
        {
            float volume = paused ? 0.8f : 0.4f;

            SoundManager.PlaySound("Audio\\MenuBack", volume);
        }

        public static void PlayPeopleEatSound()
        {
            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }

            if (peopleEatSoundTimer.IsDone)
            {
                // Plays only once the 100 ms timer has run out and then restarts it, so a burst of
                // calls yields one sound per window.
                peopleEatSounds[RandManager.rand.Next(0, peopleEatSounds.Count)].Play(SoundManager.soundVolume * 0.85f, 0 ,0);
                peopleEatSoundTimer.Reset();
            }
        }


        public static void PlaySound(string name)
        {
            // Only this overload tolerates GameParams.Active being null; the others dereference it
            // directly.
            if (GameParams.Active != null && !GameParams.Active.IsAudioOn)
            {
                return;
            }

            SoundEffect sound;
            if (sounds.TryGetValue(name, out sound))
            {
                sound.Play(soundVolume, 0, 0);
            }
        }

        public static void PlaySound(string name, float volume)
        {
            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }

            // Clamping first keeps the result within soundVolume; a requested 1.5 plays at
            // soundVolume itself.
            volume = MathHelper.Clamp(volume, 0, 1);

            SoundEffect sound;
            if (sounds.TryGetValue(name, out sound))
            {
                sound.Play(soundVolume * volume, 0, 0);
            }
        }

        public static void PlayLoopingSound(string name)
        {
            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }

            SoundEffectInstance soundInstance;
            if (soundLoopingInstances.TryGetValue(name, out soundInstance))
            {
                // A stopped instance restarts from the beginning with looping on, and any failure
                // to start is swallowed; every other state goes to Resume.
                if (soundInstance.State == SoundState.Stopped)
                {
                    if (!soundInstance.IsLooped)
                    {
                        soundInstance.IsLooped = true;
                    }

                    try
                    {
                        soundInstance.Play();
                    }
               
                    catch
                    {
                    }
                }
                else
                {
                    soundInstance.Resume();
                }
            }
        }

        public static void PlayMusic(string name)
        {
            // GameHasControl is read directly here, not inside the try used by the check and
            // volume methods.
            if (!GameParams.Active.IsAudioOn || !MediaPlayer.GameHasControl)
            {
                return;
            }

            SoundEffectInstance soundInstance;
            if (musicLoopInstances.TryGetValue(name, out soundInstance))
            {
                if (soundInstance.State == SoundState.Stopped)
                {
                    if (!soundInstance.IsLooped)
                    {
                        soundInstance.IsLooped = true;
                    }


                    try
                    {
                        soundInstance.Play();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    soundInstance.Resume();
                }
            }
        }

        public static void PlayAllMusic()
        {
            if (!GameParams.Active.IsAudioOn || !MediaPlayer.GameHasControl)
            {
                return;
            }
            // Only the BasicLoop layer is started here, and the indexer throws
            // KeyNotFoundException if Load has not run.
            if (musicLoopInstances["Audio\\BasicLoop"].State == SoundState.Stopped)
            {
                musicLoopInstances["Audio\\BasicLoop"].IsLooped = true;
                musicLoopInstances["Audio\\BasicLoop"].Play();
            }
        }

        #endregion



       


        #region Loading and stopping functions


        public static void LoadSound(string assetName)
        {

            sounds.Add(assetName, Core.GlobalContent.Load<SoundEffect>(assetName));
        }

        public static void LoadLoopingSound(string assetName)
        {
            // Also registered with the one-shot effects, so PlaySound can fire a single copy of a
            // looping asset.
            sounds.Add(assetName, Core.GlobalContent.Load<SoundEffect>(assetName));

            SoundEffect sound;
            if (sounds.TryGetValue(assetName, out sound))
            {
                soundLoopingInstances.Add(assetName, sound.CreateInstance());
                // The stored level starts at 1, so a global sound volume change applies to this
                // loop until its own level is set.
                soundLoopingVolumes.Add(assetName, 1f);
            }
        }

        public static void LoadMusicLayer(string assetName)
        {
            musicLoops.Add(assetName, Core.GlobalContent.Load<SoundEffect>(assetName));

            SoundEffect sound;
            if (musicLoops.TryGetValue(assetName, out sound))
            {
                musicLoopInstances.Add(assetName, sound.CreateInstance());
            }
        }

        public static void StopLoopingSound(string name)
        {
            // Nothing is stopped while audio is off.
            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }

            SoundEffectInstance soundInstance;
            if (soundLoopingInstances.TryGetValue(name, out soundInstance))
            {
                if (soundInstance.State != SoundState.Stopped)
                {
                    soundInstance.Stop();
                }
            }
        }

        public static void StopMusic(string name)
        {
            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }

            SoundEffectInstance soundInstance;
            if (musicLoopInstances.TryGetValue(name, out soundInstance))
            {
                if (soundInstance.State != SoundState.Stopped)
                {
                    soundInstance.Stop();
                }
            }
        }

        #endregion


        #region Volume functions


        public static void SetGlobalSoundFXVolume(float volume)
        {

            // The new global level is stored even with audio off, but
            // SetLoopingSoundInstanceVolume then returns early and the instances keep their old
            // volume.
            soundVolume = volume;

            foreach (string key in soundLoopingInstances.Keys)
            {
                // Instances that were silenced at 0 stay silent when the global level changes; the
                // others keep their own level under the new global volume.
                if (soundLoopingVolumes[key] != 0)
                {
                    //Reset the volume
                    SetLoopingSoundInstanceVolume(key, soundLoopingVolumes[key]);
                }

            }

        }

        public static void SetGlobalMusicVolume(float volume)
        {
            bool hasControl = false;
            try
            {
                hasControl = MediaPlayer.GameHasControl;
            }
            catch { }

            // With audio off or no media control, musicVolume itself is not updated, so the
            // requested level is dropped.
            if (!GameParams.Active.IsAudioOn || !hasControl)
            {
                return;
            }

            musicVolume = volume;

            // Every music layer is played at full layer volume (1.0), so the new level is applied
            // once, and a layer turned down to 0 comes back when the level is raised.
            foreach (string key in musicLoopInstances.Keys)
            {
                //Reset the volume
                SetMusicLoopVolume(key, 1.0f);
            }
        }




        public static void SetLoopingSoundInstanceVolume(string name, float volume)
        {
            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }


            SoundEffectInstance soundInstance;
            if (soundLoopingInstances.TryGetValue(name, out soundInstance))
            {
                volume = MathHelper.Clamp(volume, 0, 1);
                // The clamped level is stored before the global factor is applied so
                // SetGlobalSoundFXVolume can reapply it; with audio off nothing is stored.
                soundLoopingVolumes[name] = volume;

                


                soundInstance.Volume = volume*soundVolume;
            }
        }
        public static void SetMusicLoopVolume(string name, float volume)
        {
            bool hasControl = false;
            try
            {
                hasControl = MediaPlayer.GameHasControl;
            }
            catch { }
        

            if (!GameParams.Active.IsAudioOn || !hasControl)
            {
                return;
            }

            if (!GameParams.Active.IsAudioOn)
            {
                return;
            }

            SoundEffectInstance soundInstance;
            if (musicLoopInstances.TryGetValue(name, out soundInstance))
            {
                volume = MathHelper.Clamp(volume, 0, 1);



                // A volume of 1 with musicVolume 0.5 and the 0.8 multiplier gives 0.4.
                soundInstance.Volume = volume * musicVolume * globalMusicVolumeMultiplier;
            }
        }


        //Sets all looping sounds to zero volume
        public static void SilenceAllSoundInstances()
        {
            // Each stored level becomes 0 too, so later global volume changes leave these loops
            // silent.
            foreach (string key in soundLoopingInstances.Keys)
            {
                //Silence all sounds
                SetLoopingSoundInstanceVolume(key,0);
            }
        }
        #endregion





    }
}
