/*
 * Consumes up and down arrow key events in OnGUI so they are not handled further.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiCustomInputField : InputField
{
	public new void OnGUI()
	{
		if (Event.current.isKey && (Event.current.keyCode == KeyCode.DownArrow || Event.current.keyCode == KeyCode.UpArrow))
		{
			Event.current.Use();
		}
	}
}
