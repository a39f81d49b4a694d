// Stand-in for Unity's UnityEngine.Animator (engine stand-in; Unity cannot run here).
// It keeps its parameters. Its controller is content: the entries of _events name, for a parameter set (a trigger, or a bool
// or number set to a value), the methods that Unity's animation clips would call on the GameObject ("anim method"s);
// the stand-in calls them, in order, in its LateUpdate (after the behaviours' Update, where Unity fires animation events). The entries of _defaults give the controller's starting values that are not false/0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// One entry of an animator's controller: when <see cref="parameter"/> is set (a trigger; or a bool, int or float changed to
	/// <see cref="value"/>, written "true", "false" or the number; an empty value matches any change and the first set to
	/// the starting value), the GameObject's <see cref="methods"/> are called on a later frame.
	/// </summary>
	[Serializable]
	public class AnimatorEventEntry
	{
		public string parameter;
		public string value;
		public string[] methods;
	}

	public class Animator : Behaviour
	{
		[SerializeField]
		private List<AnimatorEventEntry> _events = new List<AnimatorEventEntry>();

		/// <summary>The controller's starting values that are not false/0 (entries with a parameter and a value; no methods).</summary>
		[SerializeField]
		private List<AnimatorEventEntry> _defaults = new List<AnimatorEventEntry>();

		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
		private readonly HashSet<string> _triggers = new HashSet<string>();
		private readonly List<KeyValuePair<string, string>> _pending = new List<KeyValuePair<string, string>>();

		public void SetTrigger(string name)
		{
			_triggers.Add(name);
			Raise(name, null);
		}

		public void ResetTrigger(string name)
		{
			_triggers.Remove(name);
			_pending.RemoveAll(p => p.Key == name);
		}

		public void SetBool(string name, bool value)
		{
			Set(name, value, value ? "true" : "false");
		}

		public bool GetBool(string name)
		{
			object value;
			return _triggers.Contains(name) || (_parameters.TryGetValue(name, out value) && value is bool b && b);
		}

		public void SetFloat(string name, float value)
		{
			Set(name, value, value.ToString(CultureInfo.InvariantCulture));
		}

		public float GetFloat(string name)
		{
			object value;
			return _parameters.TryGetValue(name, out value) && value is float f ? f : 0f;
		}

		public void SetInteger(string name, int value)
		{
			Set(name, value, value.ToString(CultureInfo.InvariantCulture));
		}

		public int GetInteger(string name)
		{
			object value;
			return _parameters.TryGetValue(name, out value) && value is int i ? i : 0;
		}

		/// <summary>Evaluates the animator now; the stand-in has no poses, so only the parameters stand.</summary>
		public void Update(float deltaTime)
		{
		}

		private void Set(string name, object value, string text)
		{
			object old;
			if (_parameters.TryGetValue(name, out old) && Equals(old, value))
			{
				return;
			}
			AnimatorEventEntry initial = old == null ? _defaults.Find(d => d.parameter == name) : null;
			bool starting = old == null && (initial != null ? string.Equals(initial.value, text, StringComparison.OrdinalIgnoreCase) : Equals(value, false) || Equals(value, 0) || Equals(value, 0f));
			_parameters[name] = value;
			// a first set to the starting value changes nothing, but Unity plays the state it selects, the first time too: the entries for any value (that state's clip) are raised
			Raise(name, starting ? null : text);
		}

		private void Raise(string name, string text)
		{
			foreach (AnimatorEventEntry entry in _events.Where(e => e.parameter == name && (string.IsNullOrEmpty(e.value) || string.Equals(e.value, text, StringComparison.OrdinalIgnoreCase))))
			{
				foreach (string method in entry.methods ?? new string[0])
				{
					_pending.Add(new KeyValuePair<string, string>(name, method));
				}
			}
		}

		/// <summary>The animation update of a playing animator (after the behaviours' Update): the pending methods are called.</summary>
		private void LateUpdate()
		{
			List<KeyValuePair<string, string>> calls = _pending.ToList();
			_pending.Clear();
			foreach (KeyValuePair<string, string> call in calls)
			{
				_triggers.Remove(call.Key);
				if (!_destroyed)
				{
					gameObject.SendMessage(call.Value, null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
