/*
 * Stores a facing for each pump-type dam hex and uses it to orient the model, the placement
 * preview, the selection arrow and the water particle effects. The facing of each built hex lives
 * in dataDirection. _buildingDir carries the facing chosen during placement or last seen while
 * hovering, so Build and GenerateItemBuildingMesh agree with Update_IfSelected and OnSelectItem.
 * Outside Build mode the facing comes from the stored selection data instead. Each neighbor lookup
 * refills the shared _neis buffer through GetNeighborsCoords, which returns the neighbor count;
 * the side opposite the facing is (dir + 3) % count.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using static UnityEngine.Object;

[MoonSharpUserData]
public class CItem_ContentDamPump : CItem_ContentDam
{
    /// <summary>
    /// Per-hex facing index packed in three bits, read either by hex coords or from raw selection
    /// data.
    /// </summary>
    public CItemData dataDirection = new CItemData(CItemData.BitCount.B3, 7);

    /// <summary>
    /// Scratch buffer refilled by every GetNeighborsCoords call, so its contents are valid only
    /// right after that call.
    /// </summary>
    private int2[] _neis = new int2[7];
    public float   pumpSpeed;

    /// <summary>
    /// Facing for the next placement, changed by the Update_TryToBuild keys and copied from a hex
    /// when it is selected or hovered.
    /// </summary>
    private int _buildingDir = 0;

    /// <summary>
    /// Limits how often Update_IfVisible logs its error.
    /// </summary>
    private CDelayCheck errorTimer;

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        base.FillSelectionUI(fullReset, coords, uiSelection);
        uiSelection.rotate.Set(SLoc.Get("UI_Tooltip_Rotate_Clockwise"), SLoc.Get("UI_Tooltip_Rotate_Counterclockwise"));
    }

    public override void OnSelectItem(int2 coords)
    {
        base.OnSelectItem(coords);
        // Copy the placed hex's facing so a following build starts with the same orientation.
        _buildingDir = dataDirection.GetValue(coords);
    }

    public void Rotate(int2 coords, int dirChange)
    {
        int maxDir    = SWorld.Inst.GetNeighborsCoords(coords, _neis);
        // Adding maxDir keeps the sum non-negative for a step of -1: facing 0 on a 6-neighbor hex
        // gives (0 - 1 + 6) % 6 = 5.
        int newValue  = (dataDirection.GetValue(coords) + dirChange + maxDir) % maxDir;
        dataDirection.SetValue(coords, newValue);
        _buildingDir = newValue;
        // Refresh models, effects and containers so the model and particles are rebuilt with the
        // new facing.
        SViewArea.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models | SViewArea.FlagsUpdate.Fx | SViewArea.FlagsUpdate.Containers);
    }

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        CTransform  hexTr = SWorld.Inst.GetHexTransform(coords);
        Transform   tr    = Instantiate(models.GetAt(0), hexTr.pos, hexTr.rot, parentTr).transform;
        int         maxDir     = SWorld.Inst.GetNeighborsCoords(coords, _neis);
        // Integer division gives the angle per facing step; with 6 neighbors and facing 2 the
        // model turns -120 degrees about world Y.
        tr.Rotate(0f, 360 / maxDir * -dataDirection.GetValue(coords), 0f, Space.World);
        hexModelsTrs.Add(tr);
        Update_IfVisible(coords, hexModelsTrs, true);
    }

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);

        int dir = _buildingDir;
        // Outside Build mode each hex takes the facing stored in its own selection entry; a
        // negative index keeps _buildingDir.
        if (GScene3D.actionMode != GScene3D.ActionModes.Build && indexInSelection >= 0)
        {
            uint data         = SSelection.Inst.selection[indexInSelection].data;
            dir = dataDirection.GetValue(data);
        }
        dataDirection.SetValue(coords, dir);
    }

    public override void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0)
    {
        int dir = _buildingDir;
        if (GScene3D.actionMode != GScene3D.ActionModes.Build)
        {
            uint data = SSelection.Inst.selection[index].data;
            dir = dataDirection.GetValue(data);
        }

        // Mod keeps the angle in 0..359: facing 2 gives Mod(-120, 360) = 240.
        item.forcedOrientation = (SMisc.Mod(-dir * 60, 360));
        base.GenerateItemBuildingMesh(coords, isValid, item, validWithShift, index);

        int nNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis);
        // The arrow joins the facing side and the side opposite it.
        int selDir = dir % 6;
        SSceneSingleton<SScene3D>.Inst.uiHex_DamPump.GenerateDamPumpArrow(coords, selDir, (selDir + 3) % nNeis, GColors.hexSelected, 0);
    }

    public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int index)
    {
        if (GScene3D.actionMode == GScene3D.ActionModes.Build)
        {
            if (GInputs.itemAction.IsKeyDown() || GInputs.itemAction2.IsKeyDown())
            {
                // Build-mode rotation always wraps at 6, not at the hex's neighbor count;
                // itemAction steps +1 and wins when both keys are down.
                _buildingDir = SMisc.Mod(_buildingDir + (GInputs.itemAction.IsKeyDown() ? 1 : -1), 6);
            }
        }
        return base.Update_TryToBuild(coords, coordsLastFrame, index);
    }

    public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {
        // Without a model there is nothing to update, so log at most as often as errorTimer allows
        // and return.
        if (modelsTrs == null || modelsTrs.Count == 0)
        {
            if (errorTimer.Check())
                Debug.LogError($"(slow mode) Error in Update_IfVisible coords={coords} modelsTrs.count={modelsTrs?.Count}");
            return;
        }

        const float maxSoloWater = 0.8f; // corner have only 4 outputs so they can be at .8+ water, but the middle one has 6 and need to be .5


        int     nNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis);
        // The opposite neighbor's water decides soloMode; the facing neighbor's water decides
        // whether any particles run.
        int2    neiSel              = _neis[(dataDirection.GetValue(coords) + 3) % nNeis];
        int2    neiSelOut              = _neis[dataDirection.GetValue(coords)];
        float   neiWater        = GHexes.water[neiSel.x, neiSel.y];
        bool outletHasWater      = GHexes.water[neiSelOut.x, neiSelOut.y] >= GWater.waterDepthMin;
        bool soloMode      = neiWater < maxSoloWater;
        
        if (modelsTrs[0].TryGetComponent<CFxOnItem>(out CFxOnItem fx))
        {
            // Particles 0 and 2 need both outlet water and solo mode, particle 1 only outlet
            // water.
            fx.UpdateParticlesToggle(outletHasWater && soloMode, 0); // waterDroplet 
            fx.UpdateParticlesToggle(outletHasWater, 1); // risink
            fx.UpdateParticlesToggle(outletHasWater && soloMode, 2); // boilSurface

            if (soloMode) // when only one neighbor we lower the boil particle to be more in the hole
            {
                var pos = fx.particlesToggle[0].transform.localPosition;
                // Height follows the opposite neighbor's water up to the 0.8 cap: water 0.5 puts
                // it at y = 0.37.
                pos.y = -.13f + Mathf.Min(neiWater, maxSoloWater);
                fx.particlesToggle[0].transform.localPosition = pos;
            }

            // update color boil particle color gradient
            ParticleSystem boil = fx.particlesToggle[1];
            ParticleSystem.ColorOverLifetimeModule colorOverLife = boil.colorOverLifetime;
            Gradient gradient = colorOverLife.color.gradient;
            
            var alphaKeys = gradient.alphaKeys;
            // With t = water / 0.8 clamped to 0..1, water 0.4 gives t = 0.5, moving key 0 to 0.79
            // and key 1 to 0.8, so the fade starts earlier as water rises.
            alphaKeys[0].time = Mathf.Lerp(0.99f, 0.59f, Mathf.Clamp01(neiWater / maxSoloWater));
            alphaKeys[1].time = Mathf.Lerp(1f,    0.6f , Mathf.Clamp01(neiWater / maxSoloWater));
            alphaKeys[1].alpha = 0f;
            // alphaKeys is a copy, so the edited keys are written back with SetKeys while the
            // existing color keys are kept.
            gradient.SetKeys(colorOverLife.color.gradient.colorKeys, alphaKeys);
            
            // Assigning back to the module applies the edited gradient to the particle system.
            colorOverLife.color = gradient;

        }
    }

    public override bool Update_IfSelected(int2 coords, int index)
    {
        int maxDir    = SWorld.Inst.GetNeighborsCoords(coords, _neis);
        int dirValue = dataDirection.GetValue(coords);
        if (GScene3D.actionMode == GScene3D.ActionModes.Hover) // to avoid rotating at the end of the edit multiselect
        {
            if (GInputs.itemAction.IsKeyDown() || GInputs.itemAction2.IsKeyDown())
            {
                // Hover rotation wraps at this hex's neighbor count, stores the new facing and
                // refreshes the hex's view.
                dirValue = SMisc.Mod(dirValue + (GInputs.itemAction.IsKeyDown() ? 1 : -1), maxDir);
                dataDirection.SetValue(coords, dirValue);
                SViewArea.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models | SViewArea.FlagsUpdate.Fx | SViewArea.FlagsUpdate.Containers);
            }

            // Keep the build facing in sync with the hovered hex.
            _buildingDir = dirValue;
        }
        // The arrow is drawn on every selected frame, whatever the action mode.
        SSceneSingleton<SScene3D>.Inst.uiHex_DamPump.GenerateDamPumpArrow(coords, dirValue, (dirValue + 3) % maxDir, GColors.hexSelected, 0);
        return base.Update_IfSelected(coords, index);
    }
}
