/*
 * Holds the game's save state in one SaveData object and moves it to and from an XML file in an
 * XNA storage container. Gameplay code fills savegameData through AddScore, AddSettings and
 * AddChallengeData, and Save then serializes the whole object. Load is static and returns a
 * separate SaveData, which the caller has to place into savegameData itself. Save and Load open
 * the same container name and file name, so a change to either string must be made in both. Both
 * methods block the calling thread while the container opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace Rainbow
{
    public class ApplicationData
    {
        /// <summary>
        /// Save and Load both look for this exact name inside the container.
        /// </summary>
        private static string filename = "appsettings.xml";

        public SaveData savegameData;

        public ApplicationData()
        {
            savegameData = new SaveData();
            // A ready list lets AddScore call Contains and Add straight away, before any load has
            // happened.
            savegameData.topScores = new List<int>();
        }

        /// <summary>
        /// Nothing is written in trial mode or without a connected device. Any storage or
        /// serialization failure is swallowed, so a failed save is silent; the stream and the
        /// container are disposed either way.
        /// </summary>
        public void Save(StorageDevice device)
        {
            if (Guide.IsTrialMode == false && device != null && device.IsConnected == true)
            {

                try
                {
                    IAsyncResult asyncResult = device.BeginOpenContainer("Rainbow Rapture Saves", null, null);

                    // Blocks until the device finishes opening the container, which turns the
                    // asynchronous open into a synchronous one so EndOpenContainer can run on the
                    // next line.
                    asyncResult.AsyncWaitHandle.WaitOne();

                    using StorageContainer container = device.EndOpenContainer(asyncResult);
                    // Close the wait handle.
                    asyncResult.AsyncWaitHandle.Close();
                    // The earlier save is deleted, so the newly created file below replaces it.
                    if (container.FileExists(filename))
                        container.DeleteFile(filename);

                    using Stream stream = container.CreateFile(filename);
                    XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                    serializer.Serialize(stream, savegameData);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Always returns a SaveData. When the device is missing, the file is absent or reading
        /// fails, it is a fresh default object, so callers need no null check. The stream and the
        /// container are disposed either way.
        /// </summary>
        public static SaveData Load(StorageDevice device)
        {
            SaveData storedSaveData = new SaveData();
            if (device != null && device.IsConnected == true)
            {
                try
                {
                    IAsyncResult asyncResult = device.BeginOpenContainer("Rainbow Rapture Saves", null, null);

                    asyncResult.AsyncWaitHandle.WaitOne();

                    using StorageContainer container = device.EndOpenContainer(asyncResult);
                    asyncResult.AsyncWaitHandle.Close();
                    if (container.FileExists(filename))
                    {

                        using Stream stream = container.OpenFile(filename, FileMode.Open);
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                        storedSaveData = (SaveData)serializer.Deserialize(stream);
                    }
                }
                catch { }
            }

            return storedSaveData;
        }

        /// <summary>
        /// Keeps topScores ordered from highest to lowest with no duplicates, and trims one entry
        /// when the list grows past GameParams.Active.MaxScoreScreen. With scores 500, 300, 100 and
        /// a limit of 3, adding 400 gives 500, 400, 300, 100 and then drops 100. Adding 300 again
        /// changes nothing.
        /// </summary>
        public void AddScore(int newScore)
        {
            if (!savegameData.topScores.Contains(newScore))
            {
                savegameData.topScores.Add(newScore);
                savegameData.topScores.Sort();
                savegameData.topScores.Reverse();
                // Only one entry is removed per call, which holds the list at the limit as long as
                // it never started above it.
                if (savegameData.topScores.Count > GameParams.Active.MaxScoreScreen)
                {
                    savegameData.topScores.RemoveAt(savegameData.topScores.Count - 1);
                }
            }
        }

        /// <summary>
        /// The flag is set together with the values, so the saved data records that settings were
        /// stored.
        /// </summary>
        public void AddSettings(float music, float sfx, bool tutorial, bool monologue, bool scriptedTutorial, bool oilTutorial, int monologueIndex)
        {
            savegameData.musicVol = music;
            savegameData.sfxVol = sfx;
            savegameData.enabledTutorial = tutorial;
            savegameData.enabledMonologue = monologue;
            savegameData.enabledScriptedTutorial = scriptedTutorial;
            savegameData.enabledOilTutorial = oilTutorial;
            savegameData.monologueBlockIndex = monologueIndex;
            savegameData.settingsSaved = true;
        }

        /// <summary>
        /// The lists are stored by reference, not copied, so later changes the caller makes to them
        /// show up in the next Save.
        /// </summary>
        public void AddChallengeData(List<int> targets, List<bool> finalCompletes, List<string> allCompletedStrings, List<string> allCompletedDates, List<int> allCompletedStarLevels)
        {
            savegameData.allChallengeCurrentTargets = targets;
            savegameData.allChallengeFinalComplete = finalCompletes;
            savegameData.allCompletedChallengesDescriptionsForSaveData = allCompletedStrings;
            savegameData.allCompletedChallengeDatesForSaveData = allCompletedDates;
            savegameData.allCompletedChallengeStarLevelsForSaveData = allCompletedStarLevels;
            savegameData.challengeDataSaved = true;
        }
    }
}
