/*
 * Template describing a state machine by its starting state and its list of state records. Cloning
 * copies each state, so a clone can be edited apart from the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firewood
{
    [UIControlType(UIControlType.StateMachine)]
    public class StateMachineTemplate : BaseTemplate , ICloneable
    {
        public string StartingState { get; set; }
        public List<StateNodeData> States { get; set; }

        public bool GenInitialize { get; set; }

        public object Clone()
        {
            var newTemplate = (StateMachineTemplate)this.MemberwiseClone();
            // A null States list stays null in the clone.
            newTemplate.States = newTemplate.States != null
                ? new List<StateNodeData>(States.Select(state => (StateNodeData)state.Clone()))
                : null;

            return newTemplate;
        }
    }
}
