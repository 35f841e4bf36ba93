/*
 * Drives the native water simulation once per frame and reports when a full simulation pass has
 * just wrapped round. It also saves and loads the cloud water grid along with the evaporated
 * ground water total, and asks the native code to build the water flow data.
 */
using UnityEngine;
using UnityEngine.UI;

#region SWater
public class SWater : SSingleton<SWater>
{
	public SWater()
	{

	}

	int _lastSimuI = 0;

	int2[] _neis = new int2[7];
	float _durationSimuDisplay = -1f;

	private bool _simuLoopJustDone = false;

	public bool IsSimuLoopJustDone()
	{
		return _simuLoopJustDone;
	}

	public void Update()
	{
		SDebug.FPS_Start("- SWater.Update()", 1);
		
        // Other systems read this flag through IsSimuLoopJustDone until the next Update.
        _simuLoopJustDone = UpdateWaterSimu_1s();

		SDebug.FPS_End();
    }

	public bool UpdateWaterSimu_1s()
	{
		float startTime = Time.realtimeSinceStartup;

        // The native call returns the loop index it reached. A smaller index than last frame means
        // the pass wrapped and started over.
        int currentI = SDll.Dll_UpdateWaterSimu(
            GMain.simuPlanetTime_LastFrame,
            GMain.simuPlanetTime,
            SSingleton<SPlanet>.Inst.GetTemperatureAveragePlanet(),
            GMouse.mouseWorldCoords,          
            ref GWater.waterInGroundEvaporated
            );

        float durationMs = (Time.realtimeSinceStartup - startTime) * 1000f;

		// The first sample is taken as is, then kept as a slow moving average that gives 1% weight
		// to each new timing.
		_durationSimuDisplay = (_durationSimuDisplay < 0) ? durationMs : 0.99f * _durationSimuDisplay + 0.01f * durationMs;
		
		bool simuJustDone = currentI < _lastSimuI;

		_lastSimuI = currentI;
		return simuJustDone;
	}

	/// <summary>
	/// The layout is the evaporated total followed by the grid in column-major order. Load must
	/// read the same sequence.
	/// </summary>
	public void Save(CBinaryWriter w)
	{
		int2 clouds_gridsize = GWater.cloudsGridSize;
		
		w.Write(GWater.waterInGroundEvaporated);
		for (int i = 0; i < clouds_gridsize.x; i++)
		{
			for (int j = 0; j < clouds_gridsize.y; j++)
				w.Write(GWater.cloudsGrid[i, j]);
		}
	}

	public void Load(CBinaryReader r)
	{
		int2 clouds_gridsize = GWater.cloudsGridSize;
		
		GWater.waterInGroundEvaporated = r.ReadDouble();
		for (int i = 0; i < clouds_gridsize.x; i++)
		{
			for (int j = 0; j < clouds_gridsize.y; j++)
				GWater.cloudsGrid[i, j] = r.Readfloat();
		}
	}

	public void GenerateWaterFlow()
	{
		SDll.Dll_ComputeWaterflow_AtLoad(SDll.GetPtr(GHexes.waterflow));
	}
}
#endregion
