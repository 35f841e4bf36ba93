/*
 * True locks the cursor to the window; false releases it.
 */
using UnityEngine;

public class COptionBool_MouseLocked : COptionBool
{
	public override void Apply()
	{
		Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None;
	}
}
