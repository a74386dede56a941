// Stand-in for the UnityEngine engine: only the calls the game core makes, doing no more than
// Debug.Log writing its line. The real engine is not part of this project.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	namespace Assertions
	{
		public static class Assert
		{
			public static void IsTrue(bool condition)
			{
			}
		}
	}

	namespace Profiling
	{
		public static class Profiler
		{
			public static void BeginSample(string name)
			{
			}

			public static void EndSample()
			{
			}
		}
	}
}
