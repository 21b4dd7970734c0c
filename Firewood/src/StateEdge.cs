/*
 * One transition: a name, a no-argument bool test, and the StateNode to enter when the test
 * returns true.
 */
namespace Firewood
{
	#region Imports
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	#endregion

	public class StateEdge
	{
		public String Name { get; set; }
		public Func<bool> Condition { get; set; }
		public StateNode Destination { get; set; }
	}
}
