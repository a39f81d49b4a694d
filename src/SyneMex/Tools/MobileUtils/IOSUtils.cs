/*
 * Creates one shared instance on first access, which holds a single system-info object and a
 * single screen object; each is created with the instance and returned as is.
 */
namespace SyneMex.Tools.MobileUtils
{
	/// <summary>
	/// Device information on iOS for the system-info service (IOSSystemInfo).
	/// </summary>
	public class IOSUtils
	{
		private static IOSUtils _instance;

		private readonly IOSSystemInfoClass _systemInfo = new IOSSystemInfoClass();
		private readonly IOSScreenClass _screen = new IOSScreenClass();

		public static IOSUtils Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new IOSUtils();
				}
				return _instance;
			}
		}

		public IOSSystemInfoClass SystemInfo
		{
			get { return _systemInfo; }
		}

		public IOSScreenClass Screen
		{
			get { return _screen; }
		}
	}
}
