using System;
using System.Collections.Generic;
using UnityEngine.Profiling;

namespace Offworld.SystemCore
{
	/// <summary>
	/// Marks a profiled block: the sample begins when the scope is made and ends when it is disposed.
	/// </summary>
	public struct UnityProfileScope : IDisposable
	{
		public UnityProfileScope(string zName)
		{
			Profiler.BeginSample(zName);
		}

		public void Dispose()
		{
			Profiler.EndSample();
		}
	}

	public static class ArrayUtilities
	{
		public static void SetSize<T>(ref T[] aArray, int iSize)
		{
			if (aArray == null || aArray.Length != iSize)
			{
				Array.Resize(ref aArray, iSize);
			}
		}

		public static void Fill<T>(T[] aArray, T value)
		{
			Array.Fill(aArray, value);
		}
	}

	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> aItems, Action<T> action)
		{
			foreach (T item in aItems)
			{
				action(item);
			}
		}
	}
}

namespace Offworld.SystemCore.Text
{
}

namespace Offworld.AppCore
{
}
