// Stand-in for Unity's UnityEngine.Assertions (engine stand-in; Unity cannot run here).
// The project imports the namespace and calls nothing in it.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
