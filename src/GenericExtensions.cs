using UnityEngine;


public static class GenericExtensions 
{
		/// <summary>
		/// Returns true only when the control named controlName has focus and the current event is
		/// the given key; fieldValue always echoes s.
		/// </summary>
		public static bool KeyPressed<T>(this T s, string controlName, KeyCode key, out T fieldValue) 
		{
				fieldValue = s;
				if (GUI.GetNameOfFocusedControl() == controlName) 
				{
						if (Event.current.isKey && Event.current.keyCode == key) 
						{
								return true;
						}
						return false;
				}
				return false;
		}
}
