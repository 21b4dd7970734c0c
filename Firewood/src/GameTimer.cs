/*
 * Counts down a span of game time in milliseconds. Setting Duration sets both the length and the
 * time left, Update subtracts each frame's elapsed time and stops at zero, and IsDone reports
 * zero.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Firewood
{
	public class GameTimer : ICloneable
	{
		int _remaining;

		public int Remaining
		{
			get { return _remaining; }
			set { _remaining = value; }
		}

		int _duration;

		public int Duration
		{
			get { return _duration; }
			// Assigning a duration also restarts the countdown.
			set { _remaining = _duration = value; }
		}

		public bool IsDone
		{
			get { return Remaining == 0; }
		}

		public void Reset ()
		{
			Remaining = Duration;
		}

		/// <summary>
		/// Returns true on the frame the count reaches zero and on every later call, since
		/// Remaining stays clamped at zero; a 16.7 ms frame subtracts only 16.
		/// </summary>
		public bool Update (GameTime gameTime)
		{
			// The whole interval in milliseconds, so a frame of one second or more counts in full.
			Remaining = Math.Max (Remaining - (int)gameTime.ElapsedGameTime.TotalMilliseconds, 0);
			return Remaining == 0;
		}

		public object Clone ()
		{
			return new GameTimer {
				Remaining = Remaining,
				Duration = Duration,
			};
		}
	}
}
