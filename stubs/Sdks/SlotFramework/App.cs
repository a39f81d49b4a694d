// Stand-in for the slot-game framework's calls into the app (RENNOTIA.Foundation.Slot): the framework was built with the
// app's scripts and called them directly; here the app is the assembly Assembly-CSharp, which references this one, so the
// stand-in reaches the few members it calls by name.
using System;
using System.Reflection;

namespace RENNOTIA.Foundation.Slot
{
	/// <summary>The app's static members, reached by their class's full name; what they return is used as <c>dynamic</c>.</summary>
	internal static class App
	{
		private const BindingFlags STATIC = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		public static Type Type(string name)
		{
			return System.Type.GetType(name + ", Assembly-CSharp", true);
		}

		/// <summary>Calls a static method of the app; the overload is chosen by the arguments (a params array is passed as one).</summary>
		public static dynamic Call(string type, string method, params object[] args)
		{
			return Type(type).InvokeMember(method, BindingFlags.InvokeMethod | STATIC, null, null, args);
		}

		/// <summary>A static property or field of the app (a model's <c>Instance</c>, a constant).</summary>
		public static dynamic Get(string type, string member)
		{
			return Type(type).InvokeMember(member, BindingFlags.GetProperty | BindingFlags.GetField | STATIC, null, null, null);
		}

		/// <summary>Raises one of the app's events (SyneMex.Events.EventManager).</summary>
		public static void TriggerEvent(string eventName, params object[] args)
		{
			Call("SyneMex.Events.EventManager", "TriggerEvent", eventName, args);
		}
	}
}
