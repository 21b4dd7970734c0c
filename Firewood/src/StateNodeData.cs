/*
 * Editable record of one state: its name, its edges, an X/Y position and one flag per callback
 * kind. Clone copies each edge, so a clone and its original never share an edge list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firewood
{
    public class StateNodeData : ICloneable
    {
        public string Name { get; set; }
        public List<StateEdgeData> Edges { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool GenEnter { get; set; }
        public bool GenUpdate { get; set; }
        public bool GenRender { get; set; }
        public bool GenExit { get; set; }

        public object Clone()
        {
            var newRecord = (StateNodeData)this.MemberwiseClone();
            // A null Edges list stays null in the clone.
            newRecord.Edges = newRecord.Edges != null
                ? new List<StateEdgeData>(Edges.Select(edge => (StateEdgeData)edge.Clone()))
                : null;

            return newRecord;
        }
    }
}
