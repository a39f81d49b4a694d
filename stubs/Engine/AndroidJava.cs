// Stand-in for Unity's Android bridge: AndroidJavaObject, AndroidJavaClass, AndroidJavaException (engine stand-in; Unity cannot run here).
// There is no Java VM here, as off a device: the objects construct, and every call throws AndroidJavaException, so that
// the callers' own catch takes their off-device path; but for the app's own badge plugin (ShortcutBadgerManager, shipped
// in the app's Android plugins), whose getBadge/setBadge answer with the launcher icon's badge count.
using System;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		private const string BADGE_PLUGIN = "com.nordavo.shortcutbadgermanager.ShortcutBadgerManager";

		private static int _badge;

		private readonly string _className;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
		}

		public T Call<T>(string methodName, params object[] args)
		{
			throw NoJava(methodName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (_className == BADGE_PLUGIN && methodName == "getBadge")
				return (T)(object)_badge;
			throw NoJava(methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			if (_className == BADGE_PLUGIN && methodName == "setBadge")
			{
				_badge = (int)args[0];
				return;
			}
			throw NoJava(methodName);
		}

		public T GetStatic<T>(string fieldName)
		{
			throw NoJava(fieldName);
		}

		public void Dispose()
		{
		}

		private AndroidJavaException NoJava(string member)
		{
			return new AndroidJavaException("java.lang.ClassNotFoundException: " + _className + " (no Java VM in the stand-in; " + member + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
