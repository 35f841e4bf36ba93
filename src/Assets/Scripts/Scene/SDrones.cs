/*
 * Keeps GDrones.drones in step with depots. Building a depot replaces the drones at its hex with
 * depot.nbDrones new ones, destroying it removes them, and Update drops drones whose depot
 * vanished. Drones of one depot are added consecutively, which lets them share one neighbour list
 * in ComputeNeigbors. Load keeps that sharing by comparing each drone with the previous kept one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SDrones : SSingleton<SDrones>
{
    public void Reset()
    {
        GDrones.drones.Clear();
        CDrone.idMax = 0;
    }

    public void Update()
    {
        SDebug.FPS_Start("- SDrones.Update()");
        // True only on frames where simulation time crosses a multiple of 0.2, for example going
        // from 1.19 to 1.21.
        bool update02s = SMisc.CheckSimuUnitsTime(0.2f);
        // The loop goes backwards so RemoveAt does not shift drones that are still to be visited.
        for (int i = GDrones.drones.Count - 1; i >= 0; i--)
        {
            CDrone drone = GDrones.drones[i];
            if (!drone.CheckIsValid()) // depot gone without notice
            {
                drone.OnDroneRemoved();
                GDrones.drones.RemoveAt(i);
                continue;
            }
            drone.Update();
            if (update02s)
                drone.UpdateDepotPriority_02s();
        }
        for (int i = 0; i < GDrones.drones.Count; i++)
        {
            int2 c = GDrones.drones[i].depotCoords;
            // A missing list gives null, and null != 0 is true, so the only case not drawn is an
            // existing empty list.
            if (GHexes.modelsContent[c.x, c.y]?.Count != 0) // not while the depot's models wait to be spawned again
                GDrones.drones[i].Draw();
        }
        SDebug.FPS_End();
    }

    public void OnDepotBuilt(CItem_ContentDepot depot, int2 coords)
    {
        RemoveDrones(coords);
        List<int2> neis = null;
        CDrone first = null;
        for (int i = 0; i < depot.nbDrones; i++)
        {
            CDrone drone = new CDrone(depot, coords, i);
            // The first drone computes neis, and the following ones reuse it because i > 0 is true
            // for them.
            drone.ComputeNeigbors(i > 0, ref neis); // the depot drones share the same neighbors
            GDrones.drones.Add(drone);
            first ??= drone;
        }
        // With nbDrones at zero no drone exists and the depot priority is not set.
        if (first != null)
            depot.SetPriority(coords, first);
    }

    public void OnDepotDestroyed(int2 coords)
    {
        RemoveDrones(coords);
    }

    void RemoveDrones(int2 coords)
    {
        for (int i = GDrones.drones.Count - 1; i >= 0; i--)
        {
            if (GDrones.drones[i].depotCoords == coords)
            {
                GDrones.drones[i].OnDroneRemoved();
                GDrones.drones.RemoveAt(i);
            }
        }
    }

    public void Save(CBinaryWriter w)
    {
        w.Write(GDrones.drones.Count);
        for (int i = 0; i < GDrones.drones.Count; i++)
            GDrones.drones[i].Save(w);
    }

    public void Load(CBinaryReader r)
    {
        GDrones.drones.Clear();
        int nb = r.Readint();
        List<int2> neis = null;
        for (int i = 0; i < nb; i++)
        {
            CDrone drone = new CDrone(r);
            if (!drone.CheckIsValid())
                continue;
            // Neighbours are reused only when the previous kept drone has the same depot. Invalid
            // drones are skipped before this check, so they never break the run.
            bool sameDepot = GDrones.drones.Count > 0 && GDrones.drones[GDrones.drones.Count - 1].depotCoords == drone.depotCoords;
            drone.ComputeNeigbors(sameDepot, ref neis);
            GDrones.drones.Add(drone);
            // idMax ends one above the highest loaded id, so ids 3 and 7 give 8.
            CDrone.idMax = Mathf.Max(CDrone.idMax, drone.id + 1);
        }
        Debug.Log($"{SDebug.Tabs}- Load drones: {GDrones.drones.Count}/{nb}");
    }
}
