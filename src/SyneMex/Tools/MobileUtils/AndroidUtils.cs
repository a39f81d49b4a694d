namespace SyneMex.Tools.MobileUtils
{
	/// <summary>
	/// Device information on Android for the system-info services (AndroidSystemInfo, BaseMobileSystemInfo).
	/// </summary>
	public class AndroidUtils
	{
		private static AndroidUtils _instance;

		private readonly AndroidSystemInfoClass _systemInfo = new AndroidSystemInfoClass();

		public static AndroidUtils Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AndroidUtils();
				}
				return _instance;
			}
		}

		public AndroidSystemInfoClass SystemInfo
		{
			get { return _systemInfo; }
		}

		/// <summary>
		/// Reads the device's information; the game calls it once at start-up, before the system-info service.
		/// </summary>
		public void Initialize()
		{
			_systemInfo.Load();
		}
	}
}
