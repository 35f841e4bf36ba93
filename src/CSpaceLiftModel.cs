using System.Collections.Generic;
using UnityEngine;

public class CSpaceLiftModel : MonoBehaviour
{
	public GameObject station;

	public GameObject brokenStation;

	public GameObject elevator;

	public Transform cablesFirstHalf;

	public Transform cablesSecondHalf;

	public GameObject cablePartRef; // one part of the cable, 1 unit long along its up axis

	public List<Transform> cableTwisted = new List<Transform>(); // parts of the first half, from the ground up

	public ParticleSystem explosion;

	public GameObject[] lights = new GameObject[0];

	public AnimationCurve accelerationCurve = new AnimationCurve(); // elevator position (0: station, 1: ground) over its travel

	public float timeTraveling = 20f;

	public float timeWaiting = 5f;

	public bool on;

	private const int nbCableTypes = 3; // CItem_ContentCable.dataCableType values

	public void InitLowerPart(int cableLength)
	{
		for (int i = 0; i < cableTwisted.Count; i++)
		{
			if (cableTwisted[i] != null)
			{
				Object.Destroy(cableTwisted[i].gameObject);
			}
		}
		cableTwisted.Clear();
		for (int j = 0; j < cableLength; j++)
		{
			Transform part = Object.Instantiate(cablePartRef, cablesFirstHalf).transform;
			part.localPosition = Vector3.up * j;
			// Names end in 0, 1, 2, 0, and so on. GetCableType reads that last digit back.
			part.name = "CablePart_" + j % nbCableTypes;
			cableTwisted.Add(part);
		}
	}

	public void InitUpperPart(float height)
	{
		station.SetActive(value: true);
		brokenStation.SetActive(value: false);
		station.transform.localPosition = Vector3.up * height;
		// The broken station and the upper cables follow the station height.
		brokenStation.transform.localPosition = station.transform.localPosition;
		cablesSecondHalf.localPosition = station.transform.localPosition;
	}

	// Cable parts one after the other from posBottom, each turned around axis from up: angleBottom for the first part,
	// angleTop for the last, plus angleFall growing towards the top (bending cable).
	public void ComputeCablePartsPositionWithAngleTarget(float angleBottom, float angleTop, float angleFall, Vector3 posBottom, Vector3 axis, Vector3 up)
	{
		int count = cableTwisted.Count;
		// count+1 points: the start of each part plus the end of the last one, which gives the
		// last part its direction.
		Vector3[] points = new Vector3[count + 1];
		points[0] = posBottom;
		for (int i = 0; i < count; i++)
		{
			// f runs from 0 on the first part to 1 on the last, or stays 0 for a single part. With
			// 5 parts, part 2 gets the mid angle plus angleFall/4.
			float f = (count > 1) ? ((float)i / (count - 1)) : 0f;
			float angle = Mathf.Lerp(angleBottom, angleTop, f) + angleFall * f * f;
			points[i + 1] = points[i] + Quaternion.AngleAxis(angle, axis) * up;
		}
		PlaceParts(points, up);
	}

	// Cable from posBottom to posTarget (the drifting station): leaves the ground turned by angle around axis, waving sideways by twist.
	public void ComputeCablePartsPositionWithPosTarget(float angle, float twist, Vector3 posTarget, Vector3 posBottom, Vector3 axis, Vector3 up)
	{
		int count = cableTwisted.Count;
		// The control point lies along the turned up direction at half the bottom-to-target
		// distance.
		Vector3 control = posBottom + Quaternion.AngleAxis(angle, axis) * up * (Vector3.Distance(posBottom, posTarget) / 2f);
		Vector3[] points = new Vector3[count + 1];
		for (int i = 0; i <= count; i++)
		{
			float t = (count > 0) ? ((float)i / count) : 0f;
			// The 4t(1-t) factor is 0 at both ends and 1 at the middle, so the sideways wave
			// leaves the cable ends unmoved.
			points[i] = SMisc.Bezier(posBottom, control, posTarget, t) + axis * (twist * Mathf.Sin(i * 0.5f) * 4f * t * (1f - t));
		}
		PlaceParts(points, up);
	}

	private void PlaceParts(Vector3[] points, Vector3 up)
	{
		int count = cableTwisted.Count;
		// The parent is turned before the parts are placed in world space. Turning it afterwards
		// would move them.
		cablesFirstHalf.up = (count > 0) ? (points[count] - points[0]).normalized : up;
		for (int i = 0; i < count; i++)
		{
			cableTwisted[i].position = points[i];
			cableTwisted[i].up = (points[i + 1] - points[i]).normalized;
		}
	}

	public void BreakSpaceStation()
	{
		station.SetActive(value: false);
		brokenStation.SetActive(value: true);
	}

	public void ToggleLight(bool on)
	{
		this.on = on;
		for (int i = 0; i < lights.Length; i++)
		{
			lights[i].SetActive(on);
		}
	}

	public int GetCableType(GameObject cablePart)
	{
		string name = cablePart.name;
		// Only the final digit is read. A name not ending in a digit gives type 0.
		return (name.Length > 0 && char.IsDigit(name[name.Length - 1])) ? (name[name.Length - 1] - '0') : 0;
	}

	public int GetCableLength()
	{
		return cableTwisted.Count;
	}

	public Transform GetTwistedCablePart(int index)
	{
		return cableTwisted[index];
	}
}
