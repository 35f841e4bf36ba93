using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_CreativeInstantAction : CItem_Content
{
	public int waterRange = 1;

	public float waterAdded;

	public float shiftMultiplier = 10f;

	public bool cityCreated;

	public bool cityRemoved;

	public float popChanged_Mod;

	public bool bomb;

	public int setMountainType = -1;

	private List<int2> _neis = new List<int2>();

	private int2[] _neis2 = new int2[7];

	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		float num = (GInputs.shift.IsKey() ? shiftMultiplier : 1f);
		SSingleton<SWorld>.Inst.GetContent(coords);
		CItem_Ground ground = SSingleton<SWorld>.Inst.GetGround(coords);
		if (waterAdded != 0f)
		{
			SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, waterRange, true, null, _neis);
			float num2 = num * waterAdded;
			float num3 = 0f;
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < _neis.Count && Mathf.Abs(num3) < Mathf.Abs(num2); j++)
				{
					int2 @int = _neis[j];
					float num4 = GHexes.water[@int.x, @int.y];
					GHexes.water[@int.x, @int.y] = Mathf.Max(num4 + Mathf.Min(num2 - num3, num2 / (float)_neis.Count), 0f);
					num3 += GHexes.water[@int.x, @int.y] - num4;
				}
			}
			Debug.Log($"- Water added around {coords}: {num3}/{num3}");
		}
		if (bomb)
		{
			GAudio.missileAppears?.Play(int2.negative);
			SSingleton<SBomb>.Inst.BombCoords(coords);
			SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CreativeBomb"), SSceneUIOverlay.MessageType.Normal, 3f);
		}
		if (cityRemoved || popChanged_Mod != 0f)
		{
			CCity city = SSingleton<SGame>.Inst.GetCity(coords);
			if (city != null)
			{
				if (popChanged_Mod != 0f)
				{
					double num5 = city.population;
					double num6 = num5 * (double)Mathf.Pow(2f, popChanged_Mod * num) - num5;
					num6 = (double)Math.Sign(num6) * Math.Max(Math.Abs(num6), 3.0);
					city.population = Math.Max(3.0, num5 + num6);
					Debug.Log($"- City {city.name} modified: {num5} => {city.population}");
				}
				if (cityRemoved)
				{
					SSingleton<SCities>.Inst.DeleteCity(city);
					Debug.Log("City " + city.name + " removed");
				}
			}
		}
		if (cityCreated)
		{
			SSingleton<SWorld>.Inst.GetContent(coords)?.Destroy(coords);
			SSingleton<SCities>.Inst.AddCity(coords);
		}
		if (setMountainType < 0)
		{
			return;
		}
		CItem_GroundMountain cItem_GroundMountain = ((setMountainType < GItems.itemsMountain.Length) ? (GItems.itemsMountain[setMountainType] as CItem_GroundMountain) : GItems.itemMountainDynamite);
		Debug.Log("set " + setMountainType + " " + cItem_GroundMountain?.codeName + " " + cItem_GroundMountain);
		if (ground is CItem_GroundMountain)
		{
			cItem_GroundMountain.Build(coords, indexInSelection, fx: false);
		}
		int neighborsCoords = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis2, true);
		for (int k = 0; k < neighborsCoords; k++)
		{
			if (SSingleton<SWorld>.Inst.GetGround(_neis2[k]) is CItem_GroundMountain)
			{
				cItem_GroundMountain.Build(_neis2[k], indexInSelection, fx: false);
			}
		}
	}

	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
		if (coords.Positive && GHexes.IsHex(coords) && (!cityRemoved && popChanged_Mod == 0f || content is CItem_ContentCity))
		{
			if (!cityCreated)
			{
				return true;
			}
			if ((content == null || content.isDestructibleAuto) && !GHexes.IsMountain(coords))
			{
				return GGame.cities.Count < 15;
			}
		}
		return false;
	}

	public override string GetBuildFailedInfosMessageId(int2 coords)
	{
		string buildFailedInfosMessageId = base.GetBuildFailedInfosMessageId(coords);
		if (!string.IsNullOrEmpty(buildFailedInfosMessageId))
		{
			return buildFailedInfosMessageId;
		}
		if (cityCreated && GGame.cities.Count >= 15)
		{
			return "Message_MaxCitiesNb";
		}
		return null;
	}
}
