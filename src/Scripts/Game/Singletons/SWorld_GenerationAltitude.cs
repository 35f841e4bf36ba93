/*
 * Runs the native terrain generation as a chain of progress-bar loading steps, then optionally
 * floods low ground with water in the editor. GenerateAltitudes must be driven as a coroutine:
 * each step hands a native call or its name to SLoad.LoadingStep, and the chain ends early if
 * plate creation returns 0 or less.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SWorld_GenerationAltitude : SSingleton<SWorld_GenerationAltitude>
{
    public IEnumerator GenerateAltitudes()
    {
        yield return SSingleton<SLoad>.Inst.LoadingStep(20, SDll.Dll_InitGenData, SLoad.ProgressBarFlags.IsDll);

        // Hexa terrain generation data
        yield return SSingleton<SLoad>.Inst.LoadingStep(21, "SDll.Dll_CreatePlatesCenters_v2", SLoad.ProgressBarFlags.IsDll);
        // A result of 0 or less fails SLoad.Check and ends the coroutine, skipping every later
        // step, the version bump and AddWater.
        int res = SDll.Dll_CreatePlatesCenters_v2(GWorld.hexesVersionCounter);
        if (!SSingleton<SLoad>.Inst.Check(res > 0, "STEAM_ERROR")) yield break;

        yield return SSingleton<SLoad>.Inst.LoadingStep(22, SDll.Dll_CreatePlatesBorders, SLoad.ProgressBarFlags.IsDll);

        // Frontier altitudes are computed before the river steps; the progress values here do not
        // follow call order.
        yield return SSingleton<SLoad>.Inst.LoadingStep(25, "SDll.Dll_ComputeFrontiersAlt", SLoad.ProgressBarFlags.IsDll);
        SDll.Dll_ComputeFrontiersAlt(GWorld.mountainRatio_Mountain, GWorld.mountainRatio_Transition, GItems.normalMountainCount);

        yield return SSingleton<SLoad>.Inst.LoadingStep(23, SDll.Dll_CreateRiverLines_v2, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(24, SDll.Dll_ComputeRiverFlow, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(26, SDll.Dll_ComputeHeights_Plains, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(27, SDll.Dll_SmoothPlains_v2, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(28, SDll.Dll_ComputeHeights_Mountains, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(29, SDll.Dll_SmoothMountains_v2, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(30, SDll.Dll_ExpandMountainsId, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(31, SDll.Dll_GenerateCraters_v2, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(32, () => SDll.Dll_GenerateVolcanos_v2(GItems.mountainVolcanoIndex), SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(33, SDll.Dll_SmoothVolcanoes, SLoad.ProgressBarFlags.IsDll);

        yield return SSingleton<SLoad>.Inst.LoadingStep(34, SDll.Dll_DeleteTempData, SLoad.ProgressBarFlags.IsDll);

        GWorld.hexesVersionCounter += 10000; // So computed mountains can offset the next passes
        AddWater();

        yield return null;
    }

    public void DebugDraw()
    {
    }

    public void Clean()
    {
        // Resets ground id, ground data and content id of every hex ApplyOnHexes visits.
        SSingleton<SWorld>.Inst.ApplyOnHexes((x,y) =>
        {
            GHexes.groundId[x, y] = 0;
            GHexes.groundData[x, y] = 0;
            GHexes.contentId[x, y] = 0;
        });
    }

    public void AddWater()
    {
        if (Application.isEditor)
        {
            // Editor only: each hex gets water up to the debug level, e.g. level 5 over altitude 2
            // gives 3, while altitude 7 gives 0.
            if (SSceneSingleton<SScene3D>.Inst.waterAtStartInEditor || GWorld.debugGenerationWaterAlt > 0)
            {
                SSingleton<SWorld>.Inst.ApplyOnHexes((x,y) => 
                {
                    GHexes.water[x, y] = Mathf.Max(0, GWorld.debugGenerationWaterAlt - GHexes.altitude[x, y]);
                });
            }
        }
    }
}
