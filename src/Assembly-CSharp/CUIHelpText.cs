/*
 * Keeps a localized help label and up to two arrow lines that point from the label to target
 * RectTransforms, in edit mode too. Start fills the text once through RefreshText. Update then
 * re-aims both arrows every frame. Each arrow has a line pair, which is rotated and stretched from
 * the label to the target, and a center pair, which is moved onto the target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CUIHelpText : MonoBehaviour
{
	[Serializable]
	public struct Arrow
	{
		public RectTransform lineBelow;

		public RectTransform centerBelow;

		public RectTransform lineAbove;

		public RectTransform centerAbove;
	}

	public RectTransform target;

	public RectTransform target2;

	[Space(10f)]
	public Text text;

	public RectTransform tr;

	public Arrow arrow1;

	public Arrow arrow2;

	public void Start()
	{
		RefreshText();
	}

	public void RefreshText()
	{
		if (SSingleton<SLoc>.Inst != null)
		{
			// These two arguments are the opening and closing bold red rich-text tags that the
			// localized format string places around highlighted words.
			object[] args = new object[2] { "<b><color=#dd0000>", "</color></b>" };
			// The key joins the parent's name and this object's name, so a label "Intro" under
			// "Farm" reads "HELP_Farm_Intro".
			text.text = SLoc.Get("HELP_" + tr.parent.name + "_" + tr.name, args);
		}
	}

	public void Update()
	{
		UpdateOneArrow(target, arrow1);
		UpdateOneArrow(target2, arrow2);
	}

	public void UpdateOneArrow(RectTransform target_, Arrow arrow)
	{
		if (target_ != null)
		{
			Vector3 toTarget = target_.position - tr.position;
			// The angle from the label to the target, in degrees, is counted from the positive x
			// axis and applied to both line halves.
			float z = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
			RectTransform lineBelow = arrow.lineBelow;
			RectTransform lineAbove = arrow.lineAbove;
			Vector3 eulerAngles = new Vector3(0f, 0f, z);
			lineAbove.eulerAngles = eulerAngles;
			lineBelow.eulerAngles = eulerAngles;
			// The world distance is divided by the canvas scale factor so the line length is in
			// canvas units.
			arrow.lineBelow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (tr.position - target_.position).magnitude / text.canvas.scaleFactor);
			arrow.lineAbove.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (tr.position - target_.position).magnitude / text.canvas.scaleFactor);
			RectTransform centerAbove = arrow.centerAbove;
			RectTransform centerBelow = arrow.centerBelow;
			eulerAngles = target_.position;
			centerBelow.position = eulerAngles;
			centerAbove.position = eulerAngles;
		}
		// The lines are hidden when there is no target, but these lines still read the arrow's
		// fields, so lineAbove and lineBelow must be assigned even for an unused arrow.
		arrow.lineAbove.gameObject.SetActive(target_ != null);
		arrow.lineBelow.gameObject.SetActive(target_ != null);
	}
}
