using System.Collections.Generic;

/// <summary>
/// Small helpers shared by the grid and state code: list access from either end and the test for a
/// diagonal grid step.
/// </summary>
public static class Utils
{
	/// <summary>
	/// A step is diagonal when it moves along both axes at once, for example (1,-1).
	/// </summary>
	public static bool IsDiagonal(this Point direction)
	{
		return direction.x != 0 && direction.y != 0;
	}

	/// <summary>
	/// The last entry of the list, or the default value when the list is empty.
	/// </summary>
	public static T GetLastItem<T>(this List<T> list)
	{
		if (list.Count == 0)
		{
			return default(T);
		}
		return list[list.Count - 1];
	}

	/// <summary>
	/// Removes the first entry of the list and returns it.
	/// </summary>
	public static T Shift<T>(this List<T> list)
	{
		return ListExtensions.Shift(list);
	}

	public static class ListExtensions
	{
		/// <summary>
		/// Removes the first entry of the list and returns it; an empty list is left as it is and
		/// gives the default value.
		/// </summary>
		public static T Shift<T>(List<T> list)
		{
			if (list.Count == 0)
			{
				return default(T);
			}
			T first = list[0];
			list.RemoveAt(0);
			return first;
		}
	}
}
