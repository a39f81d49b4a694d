// Stand-in for Unity's UnityEngine.Random (engine stand-in; Unity cannot run here).
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random _random = new System.Random();

		/// <summary>An int from min (inclusive) to max (exclusive).</summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : _random.Next(min, max);
		}

		/// <summary>A float from min to max, both inclusive.</summary>
		public static float Range(float min, float max)
		{
			return min + (float)_random.NextDouble() * (max - min);
		}
	}
}
