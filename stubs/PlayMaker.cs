// Stand-in for PlayMaker: an FSM component with its own named variables, which records the events it gets;
// the host may attach an action to an event name, standing for that FSM's graph. Globals start from Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class NamedVariable
	{
		public string Name;
	}

	public class FsmVariable<T> : NamedVariable
	{
		public T Value;
	}

	public class FsmBool : FsmVariable<bool> { }

	public class FsmInt : FsmVariable<int> { }

	public class FsmFloat : FsmVariable<float> { }

	public class FsmVector3 : FsmVariable<Vector3> { }

	public class FsmString : FsmVariable<string> { }

	public class FsmGameObject : FsmVariable<GameObject> { }

	public class FsmColor : FsmVariable<Color> { }

	public class FsmVariables
	{
		static FsmVariables globals;

		readonly List<NamedVariable> variables = new List<NamedVariable>();

		public static FsmVariables GlobalVariables { get { return globals ?? (globals = Load()); } }

		internal static void Reset() { globals = null; }

		static FsmVariables Load()
		{
			var loaded = new FsmVariables();
			foreach (var line in Host.ReadResource("PlayMakerGlobals.txt").Where(l => l.Trim().Length > 0))
			{
				var parts = line.Split(' ');
				var numbers = parts.Skip(2).Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
				if (parts[0] == "Float")
					loaded.GetFsmFloat(parts[1]).Value = numbers[0];
				else if (parts[0] == "Color")
					loaded.GetFsmColor(parts[1]).Value = new Color(numbers[0], numbers[1], numbers[2], numbers[3]);
			}
			return loaded;
		}

		T Get<T>(string name) where T : NamedVariable, new()
		{
			var found = variables.OfType<T>().FirstOrDefault(v => v.Name == name);
			if (found == null)
			{
				found = new T { Name = name };
				variables.Add(found);
			}
			return found;
		}

		public FsmBool GetFsmBool(string name) { return Get<FsmBool>(name); }

		public FsmInt GetFsmInt(string name) { return Get<FsmInt>(name); }

		public FsmFloat GetFsmFloat(string name) { return Get<FsmFloat>(name); }

		public FsmVector3 GetFsmVector3(string name) { return Get<FsmVector3>(name); }

		public FsmString GetFsmString(string name) { return Get<FsmString>(name); }

		public FsmGameObject GetFsmGameObject(string name) { return Get<FsmGameObject>(name); }

		public FsmColor GetFsmColor(string name) { return Get<FsmColor>(name); }

		public FsmFloat FindFsmFloat(string name) { return variables.OfType<FsmFloat>().FirstOrDefault(v => v.Name == name); }
	}
}

public class PlayMakerFSM : MonoBehaviour
{
	class EventAction
	{
		public string eventName;
		public Action<PlayMakerFSM> action;
	}

	HutongGames.PlayMaker.FsmVariables variables = new HutongGames.PlayMaker.FsmVariables();
	List<EventAction> actions = new List<EventAction>();

	public readonly List<string> receivedEvents = new List<string>();

	public HutongGames.PlayMaker.FsmVariables FsmVariables { get { return variables; } }

	/// <summary>Host call: the action runs on this FSM (or its copy) whenever it gets the event, as its graph would.</summary>
	public void On(string eventName, Action<PlayMakerFSM> action) { actions.Add(new EventAction { eventName = eventName, action = action }); }

	public void SendEvent(string eventName)
	{
		receivedEvents.Add(eventName);
		foreach (var a in actions.Where(a => a.eventName == eventName).ToList())
			a.action(this);
	}

	public static void BroadcastEvent(string eventName)
	{
		foreach (var fsm in Host.SceneObjects().SelectMany(g => g.components.OfType<PlayMakerFSM>()).ToList())
			fsm.SendEvent(eventName);
	}
}

public class PlayMakerGlobals
{
	static readonly PlayMakerGlobals instance = new PlayMakerGlobals();

	public static PlayMakerGlobals Instance { get { return instance; } }

	public HutongGames.PlayMaker.FsmVariables Variables { get { return HutongGames.PlayMaker.FsmVariables.GlobalVariables; } }
}
