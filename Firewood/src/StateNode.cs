/*
 * Runtime state node: a name, callbacks for entering, leaving, updating and rendering, and its
 * outgoing edges.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Firewood
{
    public class StateNode
    {
        public string Name { get; set; }
        public Action Enter { get; set; }
        public Action Exit { get; set; }
        public Action<GameTime> Update { get; set; }
        /// <summary>
        /// Update and Render take the same arguments as GameObject's Update and Render.
        /// </summary>
        public Action<GameTime, GraphicsDevice, BasicEffect> Render { get; set; }
        public List<StateEdge> Edges { get; set; }
    }
}
