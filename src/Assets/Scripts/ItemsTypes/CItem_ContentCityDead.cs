/*
 * Remains of a city, using the same 7-hex and labo data layout as a live city, with models spawned
 * by SCities. A 7-hex model is allowed only when every listed neighbour is also dead-city content.
 * Each visible update plays a one-shot sound at the hex.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentCityDead : CItem_Content
{
    public CItemData data7Hex			= new CItemData(CItemData.BitCount.B1, 1);
    public CItemData dataCityLabo		= new CItemData(CItemData.BitCount.B2, 3);

    private int2[] _neis = new int2[7];

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        SCities.Inst.SpawnContentCityModels(parentTr, hexModelsTrs, coords, data7Hex, dataCityLabo.GetValue(coords), Is7HexPossible(coords));
        Update_IfVisible(coords, hexModelsTrs, true);
    }

    /// <summary>
    /// Unlike the live city check, there is no district limit and no test of the neighbours'
    /// existing 7-hex flag.
    /// </summary>
    public bool Is7HexPossible(int2 coords)
    {
        int nNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis, true);
        for (int i = 0; i < nNeis; ++i)
        {
            if (!(SWorld.Inst.GetContent(_neis[i]) is CItem_ContentCityDead))
                return false;
        }
        return true;
    }

    public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {
        base.Update_IfVisible(coords, modelsTrs, updateAtBuild);
        sound?.Play(GHexes.Pos(coords), 1f, 1);
    }
}
