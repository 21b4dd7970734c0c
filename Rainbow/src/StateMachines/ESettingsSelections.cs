/*
 * Settings entries for two volumes and two toggles; Count, placed last, takes the value 4.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Firewood;
using Rainbow;
using Microsoft.Xna.Framework.Input;

namespace StateMachines
{
  public enum ESettingsSelections
  { 
    MusicVolume,  
    SFXVolume,
    RantToggle,
    TutorialReminderToggle,
    Count,   
  };

}
