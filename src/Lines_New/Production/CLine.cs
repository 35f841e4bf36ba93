/*
 * A transport line between two stops. It holds the hex nodes found by pathfinding, the vehicles
 * riding the line, and a sampled closed loop that moves them. SWays_PF fills the nodes.
 * ComputePath_Positions turns them into positions and a curve measured by distance t. Vehicles
 * then query GetPathPos, Loop and GetFreeDistanceAhead with that t. Update re-checks validity
 * periodically and retries rerouting on a cooldown while the line is blocked. Save and the reader
 * constructor store the item ids, stops, nodes and vehicles.
 */
using System.Collections.Generic;
using UnityEngine;

public class CLine
{
	public class Stop
	{
		public int2 coords;

		public Stop(int2 coords_)
		{
			coords = coords_;
		}
	}

	public struct Node
	{
		public int2 coords;

		public Vector3 posMiddle; // center of the hex, on the ground

		public Vector3 posExit;   // middle of the edge towards the next node

		public Node(int2 coords_)
		{
			coords = coords_;
			posMiddle = Vector3.zero;
			posExit = Vector3.zero;
		}
	}

	/// <summary>
	/// A static counter shared by all lines. Ids are not saved, so loaded lines receive fresh ids.
	/// </summary>
	private static int _idMax = 1;

	/// <summary>
	/// Number of Bezier samples per node. Raising it smooths the curve but adds work to GetNearestT
	/// and GetPathPos.
	/// </summary>
	private const int nbStepsPerNode = 6;

	public int id;

	public CItem_Vehicle itemVehicle;

	public CItem itemTransported;

	public List<Stop> stops = new List<Stop>();

	public List<Node> nodes = new List<Node>();

	public List<Node> containerShipOuterLine = new List<Node>();

	public List<CVehicle> vehicles = new List<CVehicle>();

	public CStats stats = new CStats(13, 25f); // containers unloaded, per month

	private List<Vector3> _pathPos = new List<Vector3>(); // vehicles path, sampled
	private List<float> _pathDist = new List<float>();    // distance along the path of each sample
	/// <summary>
	/// Length of the whole loop, including the closing segment from the last sample back to the
	/// first. It is 0 while the path is incomplete.
	/// </summary>
	private float _tTotal;
	/// <summary>
	/// For each of the two stops, the distance along the loop of the sample nearest to it.
	/// </summary>
	private float[] _stopT = new float[2];
	private bool _blocked;
	private float _rerouteCooldown;
	/// <summary>
	/// A static scratch buffer that IsComplete reuses, shared by every line.
	/// </summary>
	private static int2[] _neis = new int2[7];

	public CItem_Vehicle ItemVehicle => itemVehicle;

	public CItem_WayStop ItemStop => itemVehicle.ItemStop;

	/// <summary>
	/// Vehicles that ride on neighbours follow the outer line; all other vehicles follow nodes.
	/// </summary>
	public List<Node> PathNodes => itemVehicle.rideOnNeighbors ? containerShipOuterLine : nodes;

	public CLine(int2 coordsOrigin, CItem_Vehicle itemVehicle_)
	{
		id = _idMax++;
		itemVehicle = itemVehicle_;
		if (coordsOrigin.Positive)
		{
			stops.Add(new Stop(coordsOrigin));
		}
	}

	// ============================================================ Path

	public bool IsComplete()
	{
		// The line needs two stops and at least two nodes. The first node must be stop 0, and stop
		// 1 must lie somewhere on the nodes.
		if (stops.Count < 2 || nodes.Count < 2 || nodes[0].coords != stops[0].coords || !IsOnNodes(nodes, stops[1].coords))
		{
			return false;
		}
		if (itemVehicle.rideOnNeighbors)
		{
			// For outer-line vehicles, more than two outer nodes is enough, and the loop-back
			// check is skipped.
			return containerShipOuterLine.Count > 2;
		}
		int n = SSingleton<SWorld>.Inst.GetNeighborsCoords(nodes[nodes.Count - 1].coords, _neis, true); // the path must loop back to stop 0
		for (int i = 0; i < n; i++)
		{
			if (_neis[i] == nodes[0].coords)
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckTrainStopValidity(int stopIndex)
	{
		return stopIndex < stops.Count && ItemStop.GetTrainStop_2Dirs(stops[stopIndex].coords, itemVehicle).Item1 < 6;
	}

	public bool IsStop(int2 coords, int stopIndex)
	{
		return stopIndex < stops.Count && stops[stopIndex].coords == coords;
	}

	public bool IsOnPath(int2 coords)
	{
		return IsOnNodes(nodes, coords) || IsOnNodes(containerShipOuterLine, coords);
	}

	private static bool IsOnNodes(List<Node> list, int2 coords)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].coords == coords)
			{
				return true;
			}
		}
		return false;
	}

	public float GetBridgeHeight(int2 coords)
	{
		// A hex whose content is not a CItem_Way has height 0.
		return (SSingleton<SWorld>.Inst.GetContent(coords) as CItem_Way)?.GetBridgeHeightFromData(coords) ?? 0f;
	}

	// Positions of the path nodes (for the UI line) and, when the path loops, the vehicles path
	public void ComputePath_Positions(bool updateVehicles)
	{
		List<Node> path = PathNodes;
		int n = path.Count;
		bool complete = IsComplete();
		for (int i = 0; i < n; i++)
		{
			Node node = path[i];
			node.posMiddle = SSingleton<SWorld>.Inst.GetPosAbove(node.coords);
			path[i] = node;
		}
		for (int j = 0; j < n; j++)
		{
			Node node = path[j];
			// The exit is the midpoint toward the next node, and on a complete path the last node
			// wraps to node 0. On an incomplete path, the last node's exit stays at its own
			// centre.
			node.posExit = (complete || j < n - 1) ? ((node.posMiddle + path[(j + 1) % n].posMiddle) / 2f) : node.posMiddle;
			path[j] = node;
		}

		float tTotalOld = _tTotal;
		_pathPos.Clear();
		_pathDist.Clear();
		_tTotal = 0f;
		if (complete)
		{
			Vector3[] drive = new Vector3[n];
			for (int k = 0; k < n; k++)
			{
				// Unlike posMiddle, the points vehicles drive on include bridge height and
				// floatability.
				drive[k] = SSingleton<SWorld>.Inst.GetPosAbove(path[k].coords, GetBridgeHeight(path[k].coords), itemVehicle.isFloatable);
			}
			for (int k = 0; k < n; k++)
			{
				// Each node adds a quadratic Bezier curve. It runs from the midpoint with the
				// previous node, through the node itself, to the midpoint with the next node, so
				// neighbouring curves join at those midpoints. s stops short of 1, so each
				// midpoint is sampled once: 4 nodes give 24 samples.
				Vector3 p0 = (drive[(k - 1 + n) % n] + drive[k]) / 2f;
				Vector3 p2 = (drive[k] + drive[(k + 1) % n]) / 2f;
				for (int s = 0; s < nbStepsPerNode; s++)
				{
					Vector3 p = SMisc.Bezier(p0, drive[k], p2, (float)s / nbStepsPerNode);
					if (_pathPos.Count > 0)
					{
						_tTotal += Vector3.Distance(_pathPos[_pathPos.Count - 1], p);
					}
					_pathPos.Add(p);
					_pathDist.Add(_tTotal);
				}
			}
			// Closes the loop, so t runs from 0 up to _tTotal and wraps.
			_tTotal += Vector3.Distance(_pathPos[_pathPos.Count - 1], _pathPos[0]);
			for (int iStop = 0; iStop < 2; iStop++)
			{
				_stopT[iStop] = GetNearestT(SSingleton<SWorld>.Inst.GetPosAbove(stops[iStop].coords, GetBridgeHeight(stops[iStop].coords), itemVehicle.isFloatable));
			}
		}
		if (updateVehicles)
		{
			for (int v = 0; v < vehicles.Count; v++)
			{
				// Vehicles are given the previous loop length along with the change.
				vehicles[v].OnPathChanged(tTotalOld);
			}
		}
	}

	private float GetNearestT(Vector3 pos)
	{
		int best = 0;
		// A linear scan over every sample. It is only reached after a complete path has been
		// sampled, so at least one sample exists.
		for (int i = 1; i < _pathPos.Count; i++)
		{
			if ((_pathPos[i] - pos).sqrMagnitude < (_pathPos[best] - pos).sqrMagnitude)
			{
				best = i;
			}
		}
		return _pathDist[best];
	}

	// Length of the whole loop
	public float GetTTotal()
	{
		return _tTotal;
	}

	public float GetStopT(int stopIndex)
	{
		return _stopT[stopIndex];
	}

	public float Loop(float t)
	{
		if (_tTotal <= 0f)
		{
			return 0f;
		}
		// The C# % operator keeps the sign of t, so negative values are shifted up. With a length
		// of 100, -30 gives 70 and 250 gives 50.
		t %= _tTotal;
		return (t < 0f) ? (t + _tTotal) : t;
	}

	// Position on the path at distance t (looping), and the direction of travel there
	public Vector3 GetPathPos(float t, out Vector3 forward)
	{
		forward = Vector3.forward;
		int count = _pathPos.Count;
		if (count < 2)
		{
			// With fewer than two samples, returns the single sample, or else the first node's
			// centre, or else the origin.
			return (count > 0) ? _pathPos[0] : ((PathNodes.Count > 0) ? PathNodes[0].posMiddle : Vector3.zero);
		}
		t = Loop(t);
		int i = _pathDist.BinarySearch(t);
		if (i < 0)
		{
			// When t is not found, ~i is the first larger entry, so subtracting 1 gives the sample
			// at or before t. For distances 0, 2, 5 and t = 3, i becomes 1.
			i = ~i - 1;
		}
		int next = (i + 1) % count;
		// The last sample's segment runs back to sample 0, at distance _tTotal.
		float segment = ((next == 0) ? _tTotal : _pathDist[next]) - _pathDist[i];
		Vector3 dir = _pathPos[next] - _pathPos[i];
		if (dir.sqrMagnitude > 0f)
		{
			forward = dir.normalized;
		}
		return (segment > 0f) ? Vector3.Lerp(_pathPos[i], _pathPos[next], (t - _pathDist[i]) / segment) : _pathPos[i];
	}

	// Free distance in front of a vehicle, up to the back of the next one
	public float GetFreeDistanceAhead(CVehicle vehicle)
	{
		float free = float.MaxValue;
		for (int i = 0; i < vehicles.Count; i++)
		{
			if (vehicles[i] != vehicle)
			{
				// The gap runs from this vehicle's front to another vehicle's back, wrapped, minus
				// a 0.05 margin. On a loop of 100 with length 4 and this vehicle at t 10: another
				// at 20 gives 5.95, and one at 5 wraps around to 90.95.
				free = Mathf.Min(free, Loop(vehicles[i].t - (vehicle.t + itemVehicle.totalLength)) - 0.05f);
			}
		}
		// Returns float.MaxValue when the vehicle is alone, and never less than 0.
		return Mathf.Max(0f, free);
	}

	// ============================================================ Changes

	public void Inverse()
	{
		if (stops.Count < 2)
		{
			return;
		}
		Stop stop = stops[0];
		stops[0] = stops[1];
		stops[1] = stop;
		// After the swap, the path is recomputed toward the new stop 1.
		SSingleton<SWays_PF>.Inst.ComputePath_PF(this, stops[1].coords);
		ComputePath_Positions(updateVehicles: false);
		for (int i = 0; i < vehicles.Count; i++)
		{
			// Every vehicle is unplaced first, so GetFreePlace spaces each one only against the
			// vehicles already placed again.
			vehicles[i].placed = false;
		}
		for (int j = 0; j < vehicles.Count; j++)
		{
			vehicles[j].Place(GetFreePlace(vehicles[j]));
		}
		// Stop models are updated only for lines registered in GWays.lines.
		if (GWays.lines.Contains(this))
		{
			RefreshStopsData();
		}
	}

	public void RerouteIFP()
	{
		if (stops.Count < 2)
		{
			return;
		}
		// Copies are kept so that a reroute which leaves the path incomplete restores the old
		// path. Positions and the blocked flag are recomputed either way.
		List<Node> oldNodes = new List<Node>(nodes);
		List<Node> oldOuterLine = new List<Node>(containerShipOuterLine);
		SSingleton<SWays_PF>.Inst.ComputePath_PF(this, stops[1].coords);
		if (!IsComplete())
		{
			nodes.Clear();
			nodes.AddRange(oldNodes);
			containerShipOuterLine.Clear();
			containerShipOuterLine.AddRange(oldOuterLine);
		}
		ComputePath_Positions(updateVehicles: true);
		_blocked = !IsPathValid();
	}

	// Stop 0 is the origin, stop 1 the end (models of the stops)
	public void RefreshStopsData()
	{
		for (int i = 0; i < stops.Count; i++)
		{
			if (SSingleton<SWorld>.Inst.GetContent(stops[i].coords) is CItem_WayStop stop)
			{
				// The origin stop is marked 1 and the end stop 2.
				stop.dataOriginEnd.SetValue(stops[i].coords, i + 1);
				SSingleton<SViewArea>.Inst.OnChangeHex(stops[i].coords, SViewArea.FlagsUpdate.Models);
			}
		}
	}

	public void SetItemTransported(CItem item)
	{
		itemTransported = item;
		for (int i = 0; i < vehicles.Count; i++)
		{
			vehicles[i].SetItem(item);
		}
	}

	public void ChangeNbVehicles(int nb)
	{
		for (; nb > 0; nb--)
		{
			CVehicle vehicle = new CVehicle(this);
			vehicles.Add(vehicle);
			vehicle.Place(GetFreePlace(vehicle));
			// Each added vehicle takes one from the owned stock, which does not go below 0. Each
			// removal gives one back.
			itemVehicle.nbOwned = Mathf.Max(0, itemVehicle.nbOwned - 1);
			itemVehicle.achievementRef?.SetAchievement();
		}
		// A negative nb removes vehicles from the end, stopping when none are left: nb -3 with 2
		// vehicles removes both.
		for (; nb < 0 && vehicles.Count > 0; nb++)
		{
			CVehicle vehicle = vehicles[vehicles.Count - 1];
			vehicle.Remove();
			vehicles.RemoveAt(vehicles.Count - 1);
			itemVehicle.nbOwned++;
		}
	}

	// Back position for a vehicle: at stop 0 if alone, else in the middle of the largest gap between the others
	private float GetFreePlace(CVehicle vehicle)
	{
		float length = itemVehicle.totalLength;
		// If no other vehicle is placed, the new one is centred on stop 0.
		float bestT = GetStopT(0) - length / 2f;
		float bestGap = -1f;
		for (int i = 0; i < vehicles.Count; i++)
		{
			if (vehicles[i] == vehicle || !vehicles[i].placed)
			{
				continue;
			}
			float front = vehicles[i].t + length;
			float gap = _tTotal;
			for (int j = 0; j < vehicles.Count; j++)
			{
				if (j != i && vehicles[j] != vehicle && vehicles[j].placed)
				{
					// gap is the distance from vehicle i's front to the nearest placed back ahead
					// of it. It stays _tTotal when i is the only placed vehicle.
					gap = Mathf.Min(gap, Loop(vehicles[j].t - front));
				}
			}
			if (gap - length > bestGap)
			{
				bestGap = gap - length;
				// On a loop of 100 with length 4 and one vehicle at t 0: front is 4, gap 100,
				// bestGap 96, and the new back goes at 52.
				bestT = front + bestGap / 2f;
			}
		}
		return Loop(bestT);
	}

	// ============================================================ Update

	public bool IsBlocked()
	{
		return _blocked;
	}

	public string GetBlockedWarning()
	{
		return SLoc.Get("Message_VehicleInvalidWay", itemVehicle.localizedName, itemVehicle.wayDefault?.localizedName ?? SLoc.Get("ITEM_NAME_water"));
	}

	private bool IsPathValid()
	{
		if (!IsComplete())
		{
			return false;
		}
		List<Node> path = PathNodes;
		for (int i = 0; i < path.Count; i++)
		{
			if (!itemVehicle.IsValidWay(path[i].coords))
			{
				return false;
			}
		}
		return true;
	}

	public void Update(float dt)
	{
		stats.Update();
		if (SMisc.CheckSimuUnitsTime(1f))
		{
			// Validity is recomputed only when SMisc.CheckSimuUnitsTime(1f) is true, not on every
			// update.
			_blocked = !IsPathValid();
		}
		if (_blocked)
		{
			// The cooldown starts at 0, so the first blocked update reroutes at once. After that
			// it waits itemVehicle.rerouteCooldown between attempts.
			_rerouteCooldown -= dt;
			if (_rerouteCooldown <= 0f)
			{
				_rerouteCooldown = itemVehicle.rerouteCooldown;
				RerouteIFP();
			}
		}
		for (int i = 0; i < vehicles.Count; i++)
		{
			vehicles[i].Update(dt);
		}
	}

	// ============================================================ Save / Load

	public void Save(CBinaryWriter w)
	{
		w.Write((int)itemVehicle.id);
		// 0 means no transported item; the reader turns ids that are not positive back into null.
		w.Write((int)(itemTransported?.id ?? 0));
		// Requires two stops. Only the stops, nodes and vehicles are written; the outer line and
		// all positions are rebuilt on load.
		w.Write(stops[0].coords);
		w.Write(stops[1].coords);
		w.Write(nodes.Count);
		for (int i = 0; i < nodes.Count; i++)
		{
			w.Write(nodes[i].coords);
		}
		w.Write(vehicles.Count);
		for (int j = 0; j < vehicles.Count; j++)
		{
			vehicles[j].Save(w);
		}
	}

	public CLine(CBinaryReader r)
	{
		id = _idMax++;
		// Ids pass through ConvertItemId before lookup. A vehicle id that is not positive, or an
		// item that is not a CItem_Vehicle, leaves itemVehicle null.
		int itemVehicleId = SSingleton<SItems>.Inst.ConvertItemId(r.Readint());
		int itemTransportedId = SSingleton<SItems>.Inst.ConvertItemId(r.Readint());
		itemVehicle = (itemVehicleId > 0) ? (GItems.items[itemVehicleId] as CItem_Vehicle) : null;
		itemTransported = (itemTransportedId > 0) ? GItems.items[itemTransportedId] : null;
		stops.Add(new Stop(r.Readint2()));
		stops.Add(new Stop(r.Readint2()));
		int nbNodes = r.Readint();
		for (int i = 0; i < nbNodes; i++)
		{
			nodes.Add(new Node(r.Readint2()));
		}
		int nbVehicles = r.Readint();
		for (int j = 0; j < nbVehicles; j++)
		{
			// Vehicles are read in the order Save wrote them, before any path positions exist.
			vehicles.Add(new CVehicle(this, r));
		}
		if (itemVehicle == null)
		{
			// Without a vehicle item, the line keeps its stops, nodes and vehicles, but it has no
			// positions and _blocked stays false.
			return;
		}
		if (itemVehicle.rideOnNeighbors)
		{
			// The outer line is not saved, so it is rebuilt here before positions are computed.
			SSingleton<SWays_PF>.Inst.ComputeOuterPath(this);
		}
		ComputePath_Positions(updateVehicles: false);
		_blocked = !IsPathValid();
	}
}
