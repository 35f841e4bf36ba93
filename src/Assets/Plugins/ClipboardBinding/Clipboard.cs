/*
 * Copies storedData to the system clipboard, and reads clipboard text back, by selecting all text
 * in one shared TextEditor.
 */
using UnityEngine;

public static class Clipboard
{
	private static TextEditor _te = new TextEditor();
	public const string prefix = "PlanBTerraform_{0}_";
	public static string storedData = "";

	public static void Send()
	{
		_te.text = storedData;
		_te.SelectAll();
		_te.Copy();
	}
	public static string Receive()
	{
		_te.text = "";
		_te.SelectAll();
		_te.Paste();
		return _te.text;
	}
}
