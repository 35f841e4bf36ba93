/*
 * Cable content that stretches one model from its hex toward the next valid hex. On spawn it picks
 * one of three model sets from a 2-bit per-hex value and a coordinate-seeded model. It then
 * orients the model along the direction to the next hex and scales its X axis by that distance.
 * Building also moves the camera shake origin to the hex.
 */
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using static UnityEngine.Object;

[MoonSharpUserData]
public class CItem_ContentCable : CItem_Content
{
    public CItemData dataCableType = new CItemData(CItemData.BitCount.B2, 2);

    /// <summary>
    /// Normalized direction from this hex's raised position to the raised position of the next
    /// valid coords; the spawned model's local X axis is aligned with it.
    /// </summary>
    public static Vector3 GetRightVector(int2 coords)
    {
        return (SWorld.Inst.GetPosAbove(SWorld.Inst.GetNextValidCoords(coords)) - SWorld.Inst.GetPosAbove(coords)).normalized;
    }

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);

        SCamera.Inst.shakePosition = SWorld.Inst.GetPosAbove(coords);
    }

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        var modelAssets = this.models;
        // Value 1 selects modelsAlt and 2 selects modelsAlt2; 0, and 3 (which the 2-bit field can
        // also hold), keep the default models.
        if (dataCableType.GetValue(coords) == 1)
            modelAssets = this.modelsAlt;
        if (dataCableType.GetValue(coords) == 2)
            modelAssets = this.modelsAlt2;
        CTransform  hexTr   = SWorld.Inst.GetHexTransform(coords);
        // Seeded by the coordinates, so a respawn on the same hex picks the same model.
        int         modelId = SMisc.RandomInt(coords.x, coords.y);
        GameObject  asset   = modelAssets.GetAt(modelId);
        Transform   tr      = Instantiate(asset, hexTr.pos, hexTr.rot, parentTr).transform;

        tr.Rotate(0f, forcedOrientation >= 0f || asset.name.EndsWith("FixedOrientation") ? forcedOrientation : (int)(SMisc.Random(coords.x, coords.y) * 6) * 60, 0f, Space.World);
        Vector3 normal = GHexes.normal[coords.x, coords.y];
        // Sets the final rotation: forward is right × normal and up is the hex normal, which
        // leaves local X along GetRightVector.
        tr.rotation = Quaternion.LookRotation(Vector3.Cross(GetRightVector(coords), normal), normal);
        float lenght = Vector3.Distance(SWorld.Inst.GetPosAbove(SWorld.Inst.GetNextValidCoords(coords)), hexTr.pos);
        // Only X is scaled, by the distance from the hex to the next hex's raised position.
        tr.localScale = new Vector3(lenght, 1f, 1f);
        hexModelsTrs.Add(tr);

        Update_IfVisible(coords, hexModelsTrs, true);
    }
}
