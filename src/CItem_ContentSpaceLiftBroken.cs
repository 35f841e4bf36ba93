using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentSpaceLiftBroken : CItem_Content
{
	public CItem_ContentCable cable;

	private const float durationExplosionState = 6f;

	private const float durationTakeOffState = 30f;

	public CItemData dataBrokenProgress = new CItemData(5, 4);

	private int2[] _neis = new int2[7];

	public override void InitGlobal(int2 coords, GameObject model)
	{
		List<float> list = GCamera.zoomDistances;
		float num = list[list.Count - 2] - 75f;
		CSpaceLiftModel component = model.GetComponent<CSpaceLiftModel>();
		if (SSingleton<SSpaceLift>.Inst.cableLength == -1)
		{
			SSingleton<SSpaceLift>.Inst.cableLength = (int)(num - 12f);
		}
		component.InitLowerPart(SSingleton<SSpaceLift>.Inst.cableLength);
		component.InitUpperPart(num);
		if (SSingleton<SSpaceLift>.Inst.coordsOnPlanet.Negative)
		{
			SSingleton<SSpaceLift>.Inst.coordsOnPlanet = coords;
		}
		Vector3 rhs = GHexes.UpVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 rhs2 = CItem_ContentCable.GetRightVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 cBot = Vector3.Cross(rhs, rhs2).normalized;
		Vector3 posAbove_CBot = SSingleton<SWorld>.Inst.GetPosAbove(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		component.ComputeCablePartsPositionWithAngleTarget(SSingleton<SSpaceLift>.Inst.angleBottom, SSingleton<SSpaceLift>.Inst.angleTop, 0f, posAbove_CBot, cBot, rhs);
	}

	public override void Update_IfGlobal(int2 coords, GameObject model)
	{
		CSpaceLiftModel modle = model.GetComponent<CSpaceLiftModel>();
		int value = dataBrokenProgress.GetValue(coords);
		SSingleton<SSpaceLift>.Inst.t += Time.deltaTime;
		switch (value)
		{
		case 0:
			UpdateState_Explosion(coords, modle);
			break;
		case 1:
			UpdateState_CableTakeOff(coords, modle);
			break;
		case 2:
			UpdateState_CableFalling(coords, modle);
			break;
		}
		modle.gameObject.SetActive(value < 3);
		float value2 = Mathf.Max(0f, (float)(SSingleton<SSpaceLift>.Inst.t - 1.0));
		List<float> list = GCamera.zoomDistances;
		float num = list[list.Count - 2] - 75f;
		modle.station.transform.localPosition = Vector3.up * (value2 + num);
		modle.cablesSecondHalf.localPosition = modle.station.transform.localPosition;
		modle.brokenStation.transform.localPosition = modle.station.transform.localPosition;
	}

	private void UpdateState_Explosion(int2 coordsSpaceLift, CSpaceLiftModel spaceLift)
	{
		float num = SSingleton<SSpaceLift>.Inst.t;
		if (num > 1f && num < 1.2f && !spaceLift.explosion.isPlaying)
		{
			GAudio.spaceliftExplosion?.Play(spaceLift.station.transform.position, AudioRolloffMode.Linear);
			spaceLift.explosion.Play();
			spaceLift.BreakSpaceStation();
		}
		if (num > 4f)
		{
			spaceLift.ToggleLight(on: false);
		}
		else if (num > 1f && UnityEngine.Random.value < 0.1)
		{
			spaceLift.ToggleLight(!spaceLift.on);
		}
		if (num >= 6f)
		{
			spaceLift.ToggleLight(on: false);
			dataBrokenProgress.AddValue(coordsSpaceLift, 1);
		}
	}

	private void UpdateState_CableTakeOff(int2 coordsSpaceLift, CSpaceLiftModel spaceLift)
	{
		float num = (float)SSingleton<SSpaceLift>.Inst.t - 6f;
		float value2 = Mathf.Pow(Mathf.Clamp01((num - 10f) / 20f), 3f);
		spaceLift.elevator.SetActive(value: false);
		Vector3 rhs = GHexes.UpVector(coordsSpaceLift);
		Vector3 rhs2 = CItem_ContentCable.GetRightVector(coordsSpaceLift);
		Vector3 cBot = Vector3.Cross(rhs, rhs2).normalized;
		Vector3 posAbove_CBot = SSingleton<SWorld>.Inst.GetPosAbove(coordsSpaceLift);
		float num2 = Mathf.Lerp(0f, 90f, num / 30f);
		Vector3 position = Vector3.Lerp(spaceLift.station.transform.position, spaceLift.station.transform.position + rhs2 * 50f, value2);
		float value3 = num / 30f;
		spaceLift.ComputeCablePartsPositionWithPosTarget(num2, Mathf.Lerp(0f, 5f, value3 * value3), position, posAbove_CBot, cBot, rhs);
		if (num >= 30f)
		{
			SSingleton<SSpaceLift>.Inst.angleTop = Vector3.Angle(spaceLift.cablesFirstHalf.up.normalized, rhs);
			SSingleton<SSpaceLift>.Inst.coordsOnPlanet = coordsSpaceLift;
			dataBrokenProgress.AddValue(coordsSpaceLift, 1);
		}
	}

	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		if (modelsTrs[0].TryGetComponent<CFxOnItem>(out var component))
		{
			bool flag = SSingleton<SSpaceLift>.Inst.coordsOnPlanet == coords;
			component.UpdateParticlesToggle(flag && GOptions.itemsFx.value);
			if (flag)
			{
				GAudio.spaceliftBaseExplosion?.Play(GHexes.Pos(coords), 1f, 1);
				return;
			}
			if (GAudio.spaceliftBaseExplosion != null)
			{
				GAudio.spaceliftBaseExplosion.PlayingFade = 0f;
			}
		}
	}

	private int2 GetCoordsUnderCablePart(Vector3 cablePartPos)
	{
		return SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(cablePartPos);
	}

	private void UpdateState_CableFalling(int2 coordsSpaceLift, CSpaceLiftModel spaceLift)
	{
		int2 coordsOnPlanet = SSingleton<SSpaceLift>.Inst.coordsOnPlanet;
		int num = -1;
		for (int i = 0; i < spaceLift.cableTwisted.Count; i++)
		{
			Transform transform = spaceLift.cableTwisted[i].transform;
			Vector3 vector = transform.position + transform.up;
			Vector3 posAbove_CBot = SSingleton<SWorld>.Inst.GetPosAbove(GetCoordsUnderCablePart(vector));
			if (vector.magnitude - posAbove_CBot.magnitude > 0.1f)
			{
				Debug.DrawLine(vector, posAbove_CBot, Color.green);
				continue;
			}
			num = i;
			Debug.DrawLine(vector, posAbove_CBot, Color.red);
		}
		for (int j = 0; j <= num; j++)
		{
			Transform transform2 = spaceLift.cableTwisted.First().transform;
			int2 coords = GetCoordsUnderCablePart(transform2.position);
			SpawnOneCable(coordsSpaceLift, coords, spaceLift.GetCableType(transform2.gameObject));
			coordsOnPlanet = SSingleton<SWorld>.Inst.GetNextValidCoords(coords, 1);
			UnityEngine.Object.Destroy(spaceLift.cableTwisted.First());
			spaceLift.cableTwisted.RemoveAt(0);
		}
		SSingleton<SSpaceLift>.Inst.cableLength = spaceLift.GetCableLength();
		SSingleton<SSpaceLift>.Inst.coordsOnPlanet = coordsOnPlanet;
		if (spaceLift.cableTwisted.Count <= 0)
		{
			dataBrokenProgress.IncrementIFP(coordsSpaceLift);
			Debug.Log("space lift finished falling animation");
			return;
		}
		SDebug.DrawHexa(SSingleton<SSpaceLift>.Inst.coordsOnPlanet, Color.red);
		Vector3 vector2 = GHexes.UpVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 rhs = CItem_ContentCable.GetRightVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 normalized = Vector3.Cross(vector2, rhs).normalized;
		SSingleton<SSpaceLift>.Inst.angleTop = Mathf.MoveTowards(SSingleton<SSpaceLift>.Inst.angleTop, 45f, Time.deltaTime / 2f);
		SSingleton<SSpaceLift>.Inst.angleBottom = Vector3.Angle(spaceLift.GetTwistedCablePart(0).up, vector2) + Time.deltaTime * 10f;
		spaceLift.GetTwistedCablePart(0).up = Quaternion.AngleAxis(SSingleton<SSpaceLift>.Inst.angleBottom, normalized) * vector2;
		Vector3 posAbove_CBot2 = SSingleton<SWorld>.Inst.GetPosAbove(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		spaceLift.ComputeCablePartsPositionWithAngleTarget(SSingleton<SSpaceLift>.Inst.angleBottom, SSingleton<SSpaceLift>.Inst.angleTop, Mathf.Lerp(5f, 30f, (SSingleton<SSpaceLift>.Inst.t - 30f - 6f) / 15f), posAbove_CBot2, normalized, vector2);
	}

	private void SpawnOneCable(int2 baseBuildingCoords, int2 coords, int type)
	{
		if (!(coords == baseBuildingCoords))
		{
			int neighborsCoords = SSingleton<SWorld>.Inst.GetNeighborsCoords(baseBuildingCoords, _neis, true);
			for (int i = 0; i < neighborsCoords; i++)
			{
				if (_neis[i] == coords)
				{
					return;
				}
			}
			CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
			CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords);
			UnityEngine.Object.Instantiate(SSceneSingleton<SScene3D>.Inst.fxCable, hexTransform.pos, hexTransform.rot, GScene3D.fxParentGO);
			GAudio.cableBreak.Play(coords);
			if (SMisc.RandomInt(coords.x, coords.y) % 5 > 0)
			{
				content?.Destroy(coords);
				cable.Build(coords, -1, fx: false);
				cable.dataCableType.SetValue(coords, type);
				SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Model | SViewArea.FlagsUpdate.UVs);
			}
		}
	}
}
