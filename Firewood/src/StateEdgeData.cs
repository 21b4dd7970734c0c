/*
 * Data form of a state transition that names its destination by string rather than by node, with a
 * shallow Clone.
 */
namespace Firewood
{
	#region Imports
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	#endregion

	public class StateEdgeData : ICloneable
	{
		public String Name { get; set; }
		public String Destination { get; set; }
		public bool GenCondition { get; set; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
