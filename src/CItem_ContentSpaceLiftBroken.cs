/*
 * Drives the falling-apart space lift through a staged animation and, at its end, turns the fallen
 * cable into cable items on the hexes where it lands. Each hex keeps its stage in
 * dataBrokenProgress: 0 explosion, 1 cable take-off, 2 cable falling, and 3 or more once the fall
 * has finished, when the model is hidden. Update_IfGlobal advances a shared clock in the
 * SSpaceLift singleton each frame and calls the handler for the current stage. The singleton also
 * holds the cable length, the hex of the cable foot and the top and bottom cable angles that the
 * stages pass to one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentSpaceLiftBroken : CItem_Content
{
	/// <summary>
	/// Item used to build cable content on each hex that a landed cable part turns into; its
	/// dataCableType receives that part's type.
	/// </summary>
	public CItem_ContentCable cable;

	/// <summary>
	/// Seconds of the shared clock spent in the explosion stage; later stages subtract it to get
	/// the time since their own start.
	/// </summary>
	private const float durationExplosionState = 6f;

	private const float durationTakeOffState = 30f;

	/// <summary>
	/// Stage of the broken lift per hex, advanced by one at the end of each stage and read by
	/// Update_IfGlobal.
	/// </summary>
	public CItemData dataBrokenProgress = new CItemData(5, 4);

	/// <summary>
	/// Reusable buffer for SpawnOneCable's neighbor lookup, sized for seven coords.
	/// </summary>
	private int2[] _neis = new int2[7];

	public override void InitGlobal(int2 coords, GameObject model)
	{
		List<float> list = GCamera.zoomDistances;
		// Station height is the second-to-last camera zoom distance minus 75; Update_IfGlobal
		// computes the same value.
		float stationHeight = list[list.Count - 2] - 75f;
		CSpaceLiftModel spaceLiftModel = model.GetComponent<CSpaceLiftModel>();
		// A length of -1 means unset, so the default (station height minus 12) is only applied
		// once and a length later written by the falling stage is kept.
		if (SSingleton<SSpaceLift>.Inst.cableLength == -1)
		{
			SSingleton<SSpaceLift>.Inst.cableLength = (int)(stationHeight - 12f);
		}
		spaceLiftModel.InitLowerPart(SSingleton<SSpaceLift>.Inst.cableLength);
		spaceLiftModel.InitUpperPart(stationHeight);
		// A negative foot hex means unset; the lift's own hex becomes the cable foot.
		if (SSingleton<SSpaceLift>.Inst.coordsOnPlanet.Negative)
		{
			SSingleton<SSpaceLift>.Inst.coordsOnPlanet = coords;
		}
		Vector3 up = GHexes.UpVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 right = CItem_ContentCable.GetRightVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		// Axis perpendicular to the hex up and right vectors, used as the pivot for the cable
		// angles.
		Vector3 cBot = Vector3.Cross(up, right).normalized;
		Vector3 posAbove_CBot = SSingleton<SWorld>.Inst.GetPosAbove(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		spaceLiftModel.ComputeCablePartsPositionWithAngleTarget(SSingleton<SSpaceLift>.Inst.angleBottom, SSingleton<SSpaceLift>.Inst.angleTop, 0f, posAbove_CBot, cBot, up);
	}

	public override void Update_IfGlobal(int2 coords, GameObject model)
	{
		CSpaceLiftModel modle = model.GetComponent<CSpaceLiftModel>();
		int brokenProgress = dataBrokenProgress.GetValue(coords);
		// The clock runs in every stage, including stage 3, so each stage measures time from the
		// same origin.
		SSingleton<SSpaceLift>.Inst.t += Time.deltaTime;
		switch (brokenProgress)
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
		// Stages 3 and above hide the model, but the station position below is still updated.
		modle.gameObject.SetActive(brokenProgress < 3);
		// The station starts rising one second after the clock starts, by one unit per second: at
		// t = 7 it sits 6 units above the base height. The second cable half and the broken
		// station are moved to the same position.
		float stationRise = Mathf.Max(0f, SSingleton<SSpaceLift>.Inst.t - 1f);
		List<float> list = GCamera.zoomDistances;
		float stationHeight = list[list.Count - 2] - 75f;
		modle.station.transform.localPosition = Vector3.up * (stationRise + stationHeight);
		modle.cablesSecondHalf.localPosition = modle.station.transform.localPosition;
		modle.brokenStation.transform.localPosition = modle.station.transform.localPosition;
	}

	private void UpdateState_Explosion(int2 coordsSpaceLift, CSpaceLiftModel spaceLift)
	{
		float time = SSingleton<SSpaceLift>.Inst.t;
		// The explosion fires in the window from 1 to 1.2 seconds, and the isPlaying check stops
		// it from starting again within that window.
		if (time > 1f && time < 1.2f && !spaceLift.explosion.isPlaying)
		{
			GAudio.spaceliftExplosion?.Play(spaceLift.station.transform.position, AudioRolloffMode.Linear);
			spaceLift.explosion.Play();
			spaceLift.BreakSpaceStation();
		}
		// Between 1 and 4 seconds the light flips with a 10% chance per frame, which makes it
		// flicker; after 4 seconds it stays off.
		if (time > 4f)
		{
			spaceLift.ToggleLight(on: false);
		}
		else if (time > 1f && UnityEngine.Random.value < 0.1)
		{
			spaceLift.ToggleLight(!spaceLift.on);
		}
		// At 6 seconds the light is forced off and the stage moves on to take-off.
		if (time >= durationExplosionState)
		{
			spaceLift.ToggleLight(on: false);
			dataBrokenProgress.AddValue(coordsSpaceLift, 1);
		}
	}

	private void UpdateState_CableTakeOff(int2 coordsSpaceLift, CSpaceLiftModel spaceLift)
	{
		float time = SSingleton<SSpaceLift>.Inst.t - durationExplosionState;
		// Drift stays 0 for the first 10 seconds of take-off, then eases in cubically to 1 at 30
		// seconds: at 20 seconds, (10/20)^3 = 0.125.
		float drift = Mathf.Pow(Mathf.Clamp01((time - 10f) / 20f), 3f);
		spaceLift.elevator.SetActive(value: false);
		Vector3 up = GHexes.UpVector(coordsSpaceLift);
		Vector3 right = CItem_ContentCable.GetRightVector(coordsSpaceLift);
		Vector3 cBot = Vector3.Cross(up, right).normalized;
		Vector3 posAbove_CBot = SSingleton<SWorld>.Inst.GetPosAbove(coordsSpaceLift);
		// The angle sweeps from 0 to 90 degrees over the 30-second take-off, since Lerp clamps its
		// factor.
		float angle = Mathf.Lerp(0f, 90f, time / durationTakeOffState);
		// The target point slides up to 50 units along the right vector from the station's current
		// position as drift grows.
		Vector3 position = Vector3.Lerp(spaceLift.station.transform.position, spaceLift.station.transform.position + right * 50f, drift);
		float progress = time / durationTakeOffState;
		// The second argument grows quadratically from 0 to 5: halfway through take-off it is 0.5²
		// × 5 = 1.25.
		spaceLift.ComputeCablePartsPositionWithPosTarget(angle, Mathf.Lerp(0f, 5f, progress * progress), position, posAbove_CBot, cBot, up);
		// At the end of take-off the first cable half's angle becomes the starting top angle and
		// the foot resets to the lift hex before the falling stage begins.
		if (time >= durationTakeOffState)
		{
			SSingleton<SSpaceLift>.Inst.angleTop = Vector3.Angle(spaceLift.cablesFirstHalf.up.normalized, up);
			SSingleton<SSpaceLift>.Inst.coordsOnPlanet = coordsSpaceLift;
			dataBrokenProgress.AddValue(coordsSpaceLift, 1);
		}
	}

	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		if (modelsTrs[0].TryGetComponent<CFxOnItem>(out var fx))
		{
			// Particles and the base explosion sound belong only to the hex where the cable foot
			// currently is; any other hex sets the sound's PlayingFade to 0.
			bool isCableFoot = SSingleton<SSpaceLift>.Inst.coordsOnPlanet == coords;
			fx.UpdateParticlesToggle(isCableFoot && GOptions.itemsFx.value);
			if (isCableFoot)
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
		int lastLandedPart = -1;
		// A part counts as landed when its top point is within 0.1 of the surface height above the
		// hex beneath it. lastLandedPart ends as the highest landed index, so every part before it
		// is converted too, whether or not it has landed itself.
		for (int i = 0; i < spaceLift.cableTwisted.Count; i++)
		{
			Transform transform = spaceLift.cableTwisted[i].transform;
			Vector3 partTop = transform.position + transform.up;
			Vector3 posAbove_CBot = SSingleton<SWorld>.Inst.GetPosAbove(GetCoordsUnderCablePart(partTop));
			if (partTop.magnitude - posAbove_CBot.magnitude > 0.1f)
			{
				Debug.DrawLine(partTop, posAbove_CBot, Color.green);
				continue;
			}
			lastLandedPart = i;
			Debug.DrawLine(partTop, posAbove_CBot, Color.red);
		}
		// Each pass removes the current front part, so lastLandedPart + 1 parts leave the cable.
		// After each spawned cable, the foot advances to the next valid hex.
		for (int j = 0; j <= lastLandedPart; j++)
		{
			Transform firstPart = spaceLift.cableTwisted.First().transform;
			int2 coords = GetCoordsUnderCablePart(firstPart.position);
			SpawnOneCable(coordsSpaceLift, coords, spaceLift.GetCableType(firstPart.gameObject));
			coordsOnPlanet = SSingleton<SWorld>.Inst.GetNextValidCoords(coords, 1);
			UnityEngine.Object.Destroy(spaceLift.cableTwisted.First());
			spaceLift.cableTwisted.RemoveAt(0);
		}
		// The length and foot are stored so that the next frame, and InitGlobal, resume from the
		// shortened cable.
		SSingleton<SSpaceLift>.Inst.cableLength = spaceLift.GetCableLength();
		SSingleton<SSpaceLift>.Inst.coordsOnPlanet = coordsOnPlanet;
		// Once every part has landed, the stage advances and the remaining pose update is skipped.
		if (spaceLift.cableTwisted.Count <= 0)
		{
			dataBrokenProgress.IncrementIFP(coordsSpaceLift);
			Debug.Log("space lift finished falling animation");
			return;
		}
		SDebug.DrawHexa(SSingleton<SSpaceLift>.Inst.coordsOnPlanet, Color.red);
		Vector3 up = GHexes.UpVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 right = CItem_ContentCable.GetRightVector(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		Vector3 axis = Vector3.Cross(up, right).normalized;
		// The top angle eases toward 45 degrees at half a degree per second.
		SSingleton<SSpaceLift>.Inst.angleTop = Mathf.MoveTowards(SSingleton<SSpaceLift>.Inst.angleTop, 45f, Time.deltaTime / 2f);
		// The bottom angle is the first part's current tilt plus 10 degrees per second, so the
		// remaining cable keeps tipping over toward the ground.
		SSingleton<SSpaceLift>.Inst.angleBottom = Vector3.Angle(spaceLift.GetTwistedCablePart(0).up, up) + Time.deltaTime * 10f;
		spaceLift.GetTwistedCablePart(0).up = Quaternion.AngleAxis(SSingleton<SSpaceLift>.Inst.angleBottom, axis) * up;
		Vector3 posAbove_CBot2 = SSingleton<SWorld>.Inst.GetPosAbove(SSingleton<SSpaceLift>.Inst.coordsOnPlanet);
		// The third argument goes from 5 to 30 over the first 15 seconds of the fall (clock minus
		// 36).
		spaceLift.ComputeCablePartsPositionWithAngleTarget(SSingleton<SSpaceLift>.Inst.angleBottom, SSingleton<SSpaceLift>.Inst.angleTop, Mathf.Lerp(5f, 30f, (SSingleton<SSpaceLift>.Inst.t - durationTakeOffState - durationExplosionState) / 15f), posAbove_CBot2, axis, up);
	}

	/// <summary>
	/// Hexes on the lift's own hex or next to it get no cable. On other hexes the break effect and
	/// sound always play, and the content is replaced by a cable unless SMisc.RandomInt(coords.x,
	/// coords.y) is a multiple of 5.
	/// </summary>
	private void SpawnOneCable(int2 baseBuildingCoords, int2 coords, int type)
	{
		if (!(coords == baseBuildingCoords))
		{
			int nbNeighbors = SSingleton<SWorld>.Inst.GetNeighborsCoords(baseBuildingCoords, _neis, true);
			for (int i = 0; i < nbNeighbors; i++)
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
