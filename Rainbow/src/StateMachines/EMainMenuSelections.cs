/*
 * Main menu choices; Count, placed last, takes the value 7, the number of choices declared before
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Firewood;
using Rainbow;
using Microsoft.Xna.Framework.Input;

namespace StateMachines
{
  public enum EMainMenuSelections
  { 
    Start,   
    Challenges,
    HowToPlay,
    Settings,
    About,
    Quit,
    BuyFullVersion,
    Count,
  };

}
