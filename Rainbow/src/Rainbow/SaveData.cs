/*
 * Groups scores, sound and music levels, tutorial and monologue switches, a monologue position and
 * challenge progress as public fields. Being a struct, a copy duplicates the flags and numbers but
 * shares the same List instances with the original.
 */
using System.Collections.Generic;

namespace Rainbow
{
    public struct SaveData
    {
      public List<int> topScores;
      public float musicVol;
      public float sfxVol;

      public bool enabledTutorial;

      public bool enabledScriptedTutorial;
      public bool enabledMonologue;
      public bool enabledOilTutorial;

      public bool settingsSaved;

      public int monologueBlockIndex;

      public List<int> allChallengeCurrentTargets;
      public List<bool> allChallengeFinalComplete;

      public List<string> allCompletedChallengesDescriptionsForSaveData;

      public bool challengeDataSaved;

      public List<string> allCompletedChallengeDatesForSaveData;

      public List<int> allCompletedChallengeStarLevelsForSaveData;

      public int totalPeopleEaten;
    }
}
