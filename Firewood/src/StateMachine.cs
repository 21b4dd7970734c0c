namespace Firewood
{
	#region Imports

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;
	using System.Reflection;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Firewood;

	#endregion

	/// <summary>
	/// Built from a template by reflection: each state name maps to public methods Name_Update,
	/// Name_Render, Name_Enter and Name_Exit on a class in the StateMachines namespace of
	/// GameAssembly. Missing methods become no-ops.
	/// </summary>
	public class StateMachine : ICloneable, ITemplated<StateMachine, StateMachineTemplate>
	{
		private string key;
		private Type stateMachineType;
		public static Assembly GameAssembly { get; set; }
		private object _StateObject;
		private StateNode currentNode;

		private bool isInitialized = false;

		public static PersistentPrototypeFactory<StateMachine, StateMachineTemplate> factory = new PersistentPrototypeFactory<StateMachine, StateMachineTemplate>();
		private StateMachineTemplate originalTemplate;

		#region Interface
		public object StateObject { get { return _StateObject; } set { _StateObject = value; } }
		public string Key { get { return key; } }
		#endregion

		#region Functions

		public StateMachine()
		{
		}

		/// <summary>
		/// The first call enters the synthetic Initialize node; its unconditional edge then moves
		/// straight to the starting state within the same call, before any Update runs.
		/// </summary>
		public void Update(GameTime time)
		{
			if (!isInitialized)
			{
				currentNode.Enter();
				isInitialized = true;
			}
			CheckEdges();
			currentNode.Update(time);
		}

		/// <summary>
		/// After a transition it recurses from the new node, so chains of true conditions all
		/// resolve in one frame, and the old node's later edges are not checked. A cycle of
		/// always-true edges recurses until the stack overflows.
		/// </summary>
		private void CheckEdges()
		{
			foreach (StateEdge edge in currentNode.Edges)
			{
				if (edge.Condition())
				{
					currentNode.Exit();
					currentNode = edge.Destination;
					currentNode.Enter();
					CheckEdges();
					return;
				}
			}
		}

		public void Render(GameTime time, GraphicsDevice device, BasicEffect effect)
		{
			currentNode.Render(time, device, effect);
		}

		#region cloning stuff

		/// <summary>
		/// The clone gets its own state object and freshly built nodes, so its delegates bind to
		/// its copy rather than the prototype's object. The state object must implement ICloneable
		/// when it is not null.
		/// </summary>
		public object Clone()
		{
			StateMachine data = (StateMachine)this.MemberwiseClone();

			data._StateObject = this._StateObject != null ? ((ICloneable)this._StateObject).Clone() : null;
			BuildStatesAndEdges(originalTemplate, data);

			return data;
		}

		public StateMachineTemplate ToTemplate(string key)
		{
			throw new NotImplementedException();
		}
		public StateMachine FromTemplate(ContentManager content, StateMachineTemplate template)
		{
			StateMachine data = new StateMachine();
			data.key = template.Key;
			// GameAssembly must be set before any template loads, and the type name is the
			// template key under the StateMachines namespace.
			data.stateMachineType = GameAssembly.GetType("StateMachines." + data.key);
			if(data.stateMachineType == null)
			{
				throw new Exception("Statemachine " + data.key + " is failing to load. Try adding the file ("+ data.key + ".cs) to the project.");
			}
			data._StateObject = Activator.CreateInstance(data.stateMachineType);
			data.originalTemplate = template;

			BuildStatesAndEdges(template, data);
			
			return data;
		}

		/// <summary>
		/// Builds the set of state nodes and the corresponding edges for the given state machine.
		/// (Essentially, this will environment-ify the logic from the template.)
		/// </summary>
		private static void BuildStatesAndEdges(StateMachineTemplate template, StateMachine sm)
		{
			#region Setup
			List<StateNode> result = new List<StateNode>();
			#endregion
			#region Build Logic
			#region set up default stuff first.
			// Synthetic entry node: its Enter calls the state object's Initialize method if one
			// exists, and it does nothing else.
			StateNode node = new StateNode();
			node.Name = "Initialize";
			MethodInfo method = sm.stateMachineType.GetMethod("Initialize");
			if (method == null)
				node.Enter = () => { };
			else
				node.Enter = (Action)Delegate.CreateDelegate(typeof(Action), sm._StateObject, method);
			node.Update = t => { };
			node.Exit = () => { };
			node.Render = (t, d, e) => { };
			result.Add(node);
			#endregion
			
			// first go through all the states and create the relevant method hooks there. (Don't add the edges yet.)
			foreach (var stateData in template.States)
			{
				node = new StateNode();
				node.Name = stateData.Name;
				method = sm.stateMachineType.GetMethod(stateData.Name + "_Update");
				if (method == null)
					node.Update = t => { };
				else
					node.Update = (Action<GameTime>)Delegate.CreateDelegate(typeof(Action<GameTime>), sm._StateObject, method);
				method = sm.stateMachineType.GetMethod(stateData.Name + "_Render");
				if (method == null)
					node.Render = (t, d, e) => { };
				else
					node.Render = (Action<GameTime, GraphicsDevice, BasicEffect>)Delegate.CreateDelegate(typeof(Action<GameTime, GraphicsDevice, BasicEffect>), sm._StateObject, method);
				method = sm.stateMachineType.GetMethod(stateData.Name + "_Enter");
				if (method == null)
					node.Enter = () => { };
				else
					node.Enter = (Action)Delegate.CreateDelegate(typeof(Action), sm._StateObject, method);
				method = sm.stateMachineType.GetMethod(stateData.Name + "_Exit");
				if (method == null)
					node.Exit = () => { };
				else
					node.Exit = (Action)Delegate.CreateDelegate(typeof(Action), sm._StateObject, method);

				result.Add(node);
			}

			#region add starting edge
			// Throws if StartingState matches no state or matches more than one, because
			// SingleOrDefault fails on duplicates.
			result[0].Edges = new List<StateEdge>();
			StateEdge edge;
			StateNode source;
			{
				edge = new StateEdge();
				edge.Condition = () => true;
				edge.Destination = result.Where(s => s.Name == template.StartingState).SingleOrDefault();
				if (edge.Destination == null)
					throw new Exception("StateMachine " + sm.key + " is missing it's starting state.");
				result[0].Edges.Add(edge);
			}
			#endregion
			// now go through all the data were created, and add the edges.
			foreach (var stateData in template.States)
			{
				source = result.Single(s => s.Name == stateData.Name); // again, this will throw an exception if there are multiple or none of them.
				source.Edges = new List<StateEdge>();
				
				foreach (var edgeData in stateData.Edges)
				{
					edge = new StateEdge();
					// An edge whose condition method is not found is always taken.
					method = sm.stateMachineType.GetMethod(edgeData.Name);
					if (method == null)
						edge.Condition = () => true;
					else
						edge.Condition = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), sm._StateObject, method);
					edge.Destination = result.Where(s => s.Name == edgeData.Destination).Single(); // this will throw an exception if no option or multiple options exist.
					source.Edges.Add(edge);
				}
			}


			#endregion

			sm.currentNode = result[0];
		}

		#endregion

		#endregion
	}
}
