// Stand-in for Unity's scene bookkeeping (engine stand-in; Unity cannot run here): which scene each root object is in.
namespace UnityEngine
{
	internal static class SceneRegistry
	{
		public const int DontDestroyOnLoadSceneId = -1;

		public static int ActiveSceneId;

		public static void Reset()
		{
			ActiveSceneId = 0;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Holds only an id here; Unity's Scene also exposes name, path, buildIndex and isLoaded.
	/// </summary>
	public struct Scene
	{
		internal readonly int _id;

		internal Scene(int id)
		{
			_id = id;
		}
	}
}
