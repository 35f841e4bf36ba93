/*
 * Manages the shared line list in GWays.lines: reset, per-frame update and drawing of vehicles,
 * creating and removing lines, lookups by stop hex or vehicle id, and save/load. Index 0 of
 * GWays.lines holds a null placeholder, so every loop starts at 1 and the saved count leaves it
 * out.
 */
using System.Collections.Generic;
using UnityEngine;

public class SWays : SSingleton<SWays>
{
	public void Reset()
	{
		GWays.lines.Clear();
		GWays.lines.Add(null); // lines start at 1
		CVehicle.idMax = 1;
		if (GWays.prefabWayRef == null)
			GWays.prefabWayRef = Resources.Load<GameObject>("Prefabs/WayRef");
	}

	public void Update()
	{
		SDebug.FPS_Start("- SWays.Update()");
		float dt = GMain.simuUnitsDeltaTime;
		// Every line is updated before any vehicle is drawn, so the draws use this frame's
		// positions.
		for (int i = 1; i < GWays.lines.Count; i++)
			GWays.lines[i].Update(dt);
		for (int i = 1; i < GWays.lines.Count; i++)
			for (int j = 0; j < GWays.lines[i].vehicles.Count; j++)
				GWays.lines[i].vehicles[j].Draw();
		SDebug.FPS_End();
	}

	// The line built becomes a real line; a modified line is replaced (its vehicles and item move to the new one), a copied line gives its item and vehicles count
	public CLine CreateLine(CLine buildLine, CLine modifiedLine, CLine copiedLine)
	{
		CLine from = modifiedLine ?? copiedLine;
		CItem item = from?.itemTransported;
		// With no source line the new line asks for one vehicle. Modifying a line with 3 vehicles
		// asks for 3, capped by the owned count unless everything is free.
		int nbVehicles = from?.vehicles.Count ?? 1;
		// The old line is removed before the new one requests vehicles, so the owned-count cap
		// below can reuse the vehicles it returned.
		if (modifiedLine != null)
			RemoveLine(modifiedLine); // gives its vehicles back

		CLine line = buildLine;
		line.itemTransported = item;
		GWays.lines.Add(line);
		line.ComputePath_Positions(false);
		line.RefreshStopsData();
		line.ChangeNbVehicles(GGame.AllFree ? nbVehicles : Mathf.Min(nbVehicles, line.itemVehicle.nbOwned));
		Debug.Log($"- SWays.CreateLine() id={line.id} stops={line.stops[0].coords} {line.stops[1].coords} vehicles={line.vehicles.Count} item={item?.codeName}");
		return line;
	}

	public void RemoveLine(CLine line)
	{
		line.ChangeNbVehicles(-line.vehicles.Count);
		GWays.lines.Remove(line);
		GScene3D.mouseoverLines.Remove(line);
	}

	public CLine GetLine(int2 coords)
	{
		for (int i = 1; i < GWays.lines.Count; i++)
		{
			// The first line in list order with a stop on the hex is returned, even if several
			// share it.
			if (GWays.lines[i].IsStop(coords, 0) || GWays.lines[i].IsStop(coords, 1))
				return GWays.lines[i];
		}
		return null;
	}

	public CVehicle GetVehicle(int id)
	{
		// Zero or negative ids return null without searching.
		if (id <= 0)
			return null;
		for (int i = 1; i < GWays.lines.Count; i++)
		{
			List<CVehicle> vehicles = GWays.lines[i].vehicles;
			for (int j = 0; j < vehicles.Count; j++)
			{
				if (vehicles[j].id == id)
					return vehicles[j];
			}
		}
		return null;
	}

	// Lines using the hex: the line of the stop first, then the lines passing by
	public void SetMouseoverLinesAtCoord(int2 coords, List<CLine> lines)
	{
		lines.Clear();
		CLine lineOfStop = GetLine(coords);
		if (lineOfStop != null)
			lines.Add(lineOfStop);
		for (int i = 1; i < GWays.lines.Count; i++)
		{
			if (GWays.lines[i] != lineOfStop && GWays.lines[i].IsOnPath(coords))
				lines.Add(GWays.lines[i]);
		}
	}

	public void Save(CBinaryWriter w)
	{
		w.Write(GWays.lines.Count - 1);
		for (int i = 1; i < GWays.lines.Count; i++)
			GWays.lines[i].Save(w);
	}

	public void Load(CBinaryReader r)
	{
		// Reset puts back the null placeholder at index 0 before the loaded lines are appended.
		Reset();
		int nb = r.Readint();
		for (int i = 0; i < nb; i++)
		{
			CLine line = new CLine(r);
			// Lines whose vehicle item no longer resolves are dropped, so the loaded count can be
			// lower than nb, as the log shows.
			if (line.itemVehicle != null)
				GWays.lines.Add(line);
			else
				Debug.LogWarning($"- SWays.Load(): line {i} dropped, its vehicle item is gone");
		}
		Debug.Log($"{SDebug.Tabs}- Load lines: {GWays.lines.Count - 1}/{nb}");
	}
}
