// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) (engine stand-in; Unity cannot run here).
// A UnityEvent holds the persistent calls that content wires (target object, method name, optional argument) and the listeners added in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// One call wired in content: the method named <see cref="methodName"/> on <see cref="target"/> (a component, or a GameObject
	/// whose components are all asked), with <see cref="argument"/> converted to the method's one parameter when it has one
	/// (without an argument, a UnityEvent&lt;T&gt; passes its own value).
	/// </summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public string argument;

		internal void Invoke(object[] eventArgs)
		{
			if (!target || string.IsNullOrEmpty(methodName))
			{
				return;
			}
			if (target is GameObject go)
			{
				foreach (Component component in go.GetComponents<Component>())
				{
					Call(component, eventArgs);
				}
			}
			else
			{
				Call(target, eventArgs);
			}
		}

		private void Call(object receiver, object[] eventArgs)
		{
			MethodInfo method = null;
			for (Type t = receiver.GetType(); t != null && method == null; t = t.BaseType)
			{
				// an argument picks the overload that takes it (Unity stores the argument's type with the call)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
					.OrderBy(m => string.IsNullOrEmpty(argument) || (m.GetParameters().Length == 1 && TakesArgument(m.GetParameters()[0].ParameterType)) ? 0 : 1)
					.FirstOrDefault();
			}
			if (method == null)
			{
				return;
			}
			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length == 0)
			{
				EngineLoop.SendMessage(receiver, methodName);
				return;
			}
			Type type = parameters[0].ParameterType;
			if (string.IsNullOrEmpty(argument) && eventArgs.Length == 1)
			{
				EngineLoop.SendMessage(receiver, methodName, eventArgs[0]);
				return;
			}
			object value;
			if (string.IsNullOrEmpty(argument))
			{
				value = type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			else
			{
				value = type.IsEnum ? Enum.Parse(type, argument) : Convert.ChangeType(argument, type, System.Globalization.CultureInfo.InvariantCulture);
			}
			EngineLoop.SendMessage(receiver, methodName, value);
		}

		private static bool TakesArgument(Type type)
		{
			return type.IsPrimitive || type.IsEnum || type == typeof(string);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField]
		private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

		protected void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in _persistentCalls.ToList())
			{
				call.Invoke(args);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		private UnityAction _listeners;

		public void AddListener(UnityAction call)
		{
			_listeners += call;
		}

		public void RemoveListener(UnityAction call)
		{
			_listeners -= call;
		}

		public void RemoveAllListeners()
		{
			_listeners = null;
		}

		public void Invoke()
		{
			InvokePersistent(new object[0]);
			_listeners?.Invoke();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		private UnityAction<T0> _listeners;

		public void AddListener(UnityAction<T0> call)
		{
			_listeners += call;
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			_listeners -= call;
		}

		public void RemoveAllListeners()
		{
			_listeners = null;
		}

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			_listeners?.Invoke(arg0);
		}
	}
}
