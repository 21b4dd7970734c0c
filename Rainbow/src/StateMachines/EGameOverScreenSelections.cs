/*
 * Game-over choices; Count, placed last, takes the value 2, the number of choices before it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Firewood;
using Rainbow;
using Microsoft.Xna.Framework.Input;

namespace StateMachines
{
  public enum EGameOverScreenSelections
  { 
    PlayAgain,
    MainMenu,
    Count,
  };


}
