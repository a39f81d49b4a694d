// Stand-in for Unity's UnityEngine.Analytics (engine stand-in; Unity cannot run here).
// The project imports the namespace and calls nothing in it; its analytics go through its own services.
namespace UnityEngine.Analytics
{
	public static class Analytics
	{
	}
}
