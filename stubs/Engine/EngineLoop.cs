// Stand-in for Unity's player loop (engine stand-in; Unity cannot run here): the host and the tests call RunFrame.
// Unity's messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...) are found by name, private ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives the world one frame per RunFrame call. The clock moves by the fixed FrameTime, unlike
	/// Unity, whose deltaTime follows real time. Each frame runs the frame callbacks, then Start,
	/// Update, due invokes, coroutine steps, LateUpdate and due destroys, in that order.
	/// SendMessage finds Unity messages by reflection and caches them by type and name. GameObject
	/// feeds this loop through Register, Awaken and DestroyNow.
	/// </summary>
	public static class EngineLoop
	{
		private class TimedInvoke
		{
			public MonoBehaviour Target;
			public string Method;
			public float At;
			public float Repeat;
		}

		private class PendingDestroy
		{
			public Object Target;
			public float At;
		}

		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly Dictionary<Coroutine, Func<bool>> _waits = new Dictionary<Coroutine, Func<bool>>();
		private static readonly List<TimedInvoke> _invokes = new List<TimedInvoke>();
		private static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
		private static readonly List<Func<bool>> _frameCallbacks = new List<Func<bool>>();
		private static readonly Dictionary<(Type, string), MethodInfo[]> _methods = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>The seconds one frame advances the clock by.</summary>
		public static float FrameTime = 1f / 30f;

		/// <summary>Live GameObjects, in creation order.</summary>
		public static IReadOnlyList<GameObject> AllObjects
		{
			get
			{
				_objects.RemoveAll(go => go._destroyed);
				return _objects.ToList();
			}
		}

		/// <summary>Runs one frame: Start, Update, coroutines and invokes, LateUpdate, pending destroys; then the clock moves on.</summary>
		public static void RunFrame()
		{
			Time.BeginFrame(FrameTime);

			foreach (Func<bool> callback in _frameCallbacks.ToList())
			{
				if (callback())
				{
					_frameCallbacks.Remove(callback);
				}
			}

			List<Behaviour> behaviours = LiveBehaviours();
			foreach (Behaviour behaviour in behaviours)
			{
				if (!behaviour._started && behaviour.isActiveAndEnabled)
				{
					behaviour._started = true;
					SendMessage(behaviour, "Start");
				}
			}
			foreach (Behaviour behaviour in behaviours)
			{
				if (behaviour._started && behaviour.isActiveAndEnabled)
				{
					SendMessage(behaviour, "Update");
				}
			}

			RunInvokes();
			RunCoroutines();

			foreach (Behaviour behaviour in LiveBehaviours())
			{
				if (behaviour._started && behaviour.isActiveAndEnabled)
				{
					SendMessage(behaviour, "LateUpdate");
				}
			}

			foreach (PendingDestroy pending in _destroys.Where(d => d.At <= Time.time).ToList())
			{
				_destroys.Remove(pending);
				DestroyNow(pending.Target);
			}
		}

		/// <summary>Runs frames until the condition holds or the count runs out; answers whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
				{
					return true;
				}
				RunFrame();
			}
			return condition();
		}

		/// <summary>Calls the callback at the start of every frame until it answers true.</summary>
		public static void AddFrameCallback(Func<bool> callback)
		{
			_frameCallbacks.Add(callback);
		}

		/// <summary>Clears the world: every object destroyed without messages, coroutines and invokes dropped, the clock at zero.</summary>
		public static void Reset()
		{
			foreach (GameObject go in _objects)
			{
				go._destroyed = true;
			}
			_objects.Clear();
			_coroutines.Clear();
			_waits.Clear();
			_invokes.Clear();
			_destroys.Clear();
			_frameCallbacks.Clear();
			Time.Reset();
			SceneRegistry.Reset();
		}

		/// <summary>Calls a Unity message on a GameObject's components by name (the host's pause, focus and quit).</summary>
		public static void Broadcast(string methodName, params object[] args)
		{
			foreach (Behaviour behaviour in LiveBehaviours())
			{
				if (behaviour.isActiveAndEnabled)
				{
					SendMessage(behaviour, methodName, args);
				}
			}
		}

		internal static void Register(GameObject go)
		{
			if (!go._registered)
			{
				go._registered = true;
				_objects.Add(go);
			}
		}

		private static List<Behaviour> LiveBehaviours()
		{
			return AllObjects.SelectMany(go => go.Components).OfType<Behaviour>().Where(b => !b._destroyed).ToList();
		}

		internal static void Awaken(Component component)
		{
			if (!(component is Behaviour behaviour))
			{
				return;
			}
			if (!behaviour._awoken)
			{
				behaviour._awoken = true;
				SendMessage(behaviour, "Awake");
			}
			if (behaviour._enabled && behaviour.gameObject.activeInHierarchy && !behaviour._destroyed)
			{
				SendMessage(behaviour, "OnEnable");
			}
		}

		/// <summary>Calls the named method with the arguments on the target if it has one (private too); answers whether it had.</summary>
		public static bool SendMessage(object target, string methodName, params object[] args)
		{
			args = args ?? new object[0];
			Type type = target.GetType();
			MethodInfo[] candidates;
			if (!_methods.TryGetValue((type, methodName), out candidates))
			{
				List<MethodInfo> found = new List<MethodInfo>();
				for (Type t = type; t != null; t = t.BaseType)
				{
					found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == methodName && !m.IsGenericMethodDefinition && found.All(f => f.GetBaseDefinition() != m.GetBaseDefinition())));
				}
				candidates = found.ToArray();
				_methods[(type, methodName)] = candidates;
			}
			MethodInfo method = candidates.FirstOrDefault(m => Accepts(m.GetParameters(), args))
				?? candidates.FirstOrDefault(m => m.GetParameters().Length == args.Length)
				?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
			if (method == null)
			{
				return false;
			}
			object[] callArgs = method.GetParameters().Length == 0 ? null : args;
			try
			{
				object result = method.Invoke(target, callArgs);
				if (result is IEnumerator routine && target is MonoBehaviour owner)
				{
					StartCoroutine(owner, routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>Whether the arguments fit the parameters by type (an overload is chosen by its argument's type).</summary>
		private static bool Accepts(ParameterInfo[] parameters, object[] args)
		{
			return parameters.Length == args.Length
				&& parameters.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(fits => fits);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			_destroys.Add(new PendingDestroy { Target = obj, At = Time.time + delay });
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.Children.ToList())
				{
					DestroyNow(child.gameObject);
				}
				bool wasActive = go.activeInHierarchy;
				foreach (Component component in go.Components.ToList())
				{
					DestroyComponent(component, wasActive);
				}
				go.transform.SetParentRaw(null);
				go._destroyed = true;
				_objects.Remove(go);
			}
			else if (obj is Component component)
			{
				DestroyComponent(component, component.gameObject.activeInHierarchy);
				component.gameObject.DetachComponent(component);
			}
			else
			{
				SendMessage(obj, "OnDisable");
				SendMessage(obj, "OnDestroy");
				obj._destroyed = true;
			}
		}

		private static void DestroyComponent(Component component, bool wasActive)
		{
			if (component is Behaviour behaviour && behaviour._awoken)
			{
				if (wasActive && behaviour._enabled)
				{
					SendMessage(behaviour, "OnDisable");
				}
				SendMessage(behaviour, "OnDestroy");
			}
			StopCoroutines(component as MonoBehaviour);
			_invokes.RemoveAll(i => i.Target == component);
			component._destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(owner, routine);
			Step(coroutine);
			if (!coroutine._done)
			{
				_coroutines.Add(coroutine);
			}
			return coroutine;
		}

		internal static void StopCoroutine(Coroutine coroutine)
		{
			if (coroutine != null)
			{
				coroutine._done = true;
				_coroutines.Remove(coroutine);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in _coroutines.Where(c => c._owner == owner).ToList())
			{
				StopCoroutine(coroutine);
			}
		}

		private static void RunCoroutines()
		{
			foreach (Coroutine coroutine in _coroutines.ToList())
			{
				// A coroutine whose object is inactive is kept and skipped, so it resumes when the
				// object is reactivated. Unity instead stops the coroutines of a deactivated
				// object.
				if (coroutine._done || coroutine._owner == null || !coroutine._owner.gameObject.activeInHierarchy)
				{
					if (coroutine._owner == null || coroutine._done)
					{
						_coroutines.Remove(coroutine);
					}
					continue;
				}
				Func<bool> wait;
				if (_waits.TryGetValue(coroutine, out wait))
				{
					if (!wait())
					{
						continue;
					}
					_waits.Remove(coroutine);
				}
				Step(coroutine);
				if (coroutine._done)
				{
					_coroutines.Remove(coroutine);
				}
			}
		}

		private static void Step(Coroutine coroutine)
		{
			bool more;
			try
			{
				more = coroutine._routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				coroutine._done = true;
				return;
			}
			object current = coroutine._routine.Current;
			if (current is WaitForSeconds seconds)
			{
				float until = Time.time + seconds._seconds;
				_waits[coroutine] = () => Time.time >= until;
			}
			else if (current is AsyncOperation operation)
			{
				_waits[coroutine] = () => operation.isDone;
			}
			else if (current is Coroutine other)
			{
				_waits[coroutine] = () => other._done;
			}
			else if (current is IEnumerator nested)
			{
				Coroutine inner = StartCoroutine(coroutine._owner, nested);
				_waits[coroutine] = () => inner._done;
			}
		}

		internal static void Invoke(MonoBehaviour target, string method, float time, float repeat)
		{
			_invokes.Add(new TimedInvoke { Target = target, Method = method, At = Time.time + time, Repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			_invokes.RemoveAll(i => i.Target == target && (method == null || i.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return _invokes.Any(i => i.Target == target && i.Method == method);
		}

		private static void RunInvokes()
		{
			foreach (TimedInvoke invoke in _invokes.Where(i => i.At <= Time.time).ToList())
			{
				if (invoke.Repeat > 0f)
				{
					invoke.At += invoke.Repeat;
				}
				else
				{
					_invokes.Remove(invoke);
				}
				if (invoke.Target)
				{
					SendMessage(invoke.Target, invoke.Method);
				}
			}
		}
	}
}
