/*
 * Builds the cell paths that vehicle lines follow on the hex world grid, and picks the way cell
 * under or next to the mouse while a line is drawn. GetWayNearMouse chooses an end cell, then
 * ComputePath_PF fills line.nodes. Vehicles that can U-turn use an A* search over cells, with the
 * return leg mirrored or, for rideOnNeighbors vehicles, an outer ring traced around the path.
 * Other vehicles use a breadth-first search over (cell, direction) nodes that forbids sharp turns.
 * The searches share the per-cell GHexes arrays and bump GWorld.hexesVersionCounter, so stamps
 * left by earlier searches are ignored without clearing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SWays_PF : SSingleton<SWays_PF>
{
	/// <summary>
	/// True when dir2 lies within one step of dir1 around the six directions. E.g. dir1=0: dir2=0
	/// gives 10%6=4, dir2=1 gives 9%6=3 and dir2=5 gives 5%6=5, so all three are U-turns; dir2=2
	/// gives 8%6=2 and dir2=3 gives 7%6=1, so both are allowed.
	/// </summary>
	public bool IsUTurn(int dir1, int dir2) => (dir1 - dir2 + 10) % 6 > 2;
	public bool IsUTurn(int dir1, int dir2, int2 coords)
	{
		// On cells lacking the IsHex6Neighbors flag, one adjacent pair that the formula rejects is
		// allowed: 4/5 above the middle row and 1/2 below it. The middle row itself gets no
		// exception.
		if (!GHexes.HasFlag(coords, GHexes.Flag.IsHex6Neighbors))
		{
			//Special case because hexagrids are tilted and not straigh
			//Cases can only happen in the middle
			//dir : 0 > 1 > 2
			//		5 > 4 > 3
			//dir : 0 > 1 > 0 not allowed
			//		5 > 4 > 5 not allowed
			//dir : 1 > 2 and 4 > 5 is allowed
			//		4 > 5 and 1 > 2 is allowed
			if ((coords.y > GWorld.size.y / 2 && ((dir1 == 5 && dir2 == 4) || (dir1 == 4 && dir2 == 5))) || 
				(coords.y < GWorld.size.y / 2 && ((dir1 == 1 && dir2 == 2) || (dir1 == 2 && dir2 == 1))))
				return false;
		}
		return (dir1 - dir2 + 10) % 6 > 2;
	}

	/// <summary>
	/// Breadth-first queue of encoded (cell, direction) nodes for ComputePath_RailPF.
	/// </summary>
	private Queue<int> _openNodes = new Queue<int>();
	/// <summary>
	/// Maps each reached node to the direction part of the node it was expanded from; it serves
	/// both as the visited set and as the data for the path trace-back.
	/// </summary>
	private Dictionary<int, int> _closedNodes_parentDir = new Dictionary<int, int>();
	/// <summary>
	/// Flood-fill queue of cells used by GetWayNearMouse.
	/// </summary>
	private Queue<int2> _openList = new Queue<int2>();
	/// <summary>
	/// Neighbor buffers of size 7 for GetNeighborsCoords. _neis2 is separate so
	/// GetDirOfParent_FromChild does not overwrite _neis while the A* loop is still iterating it.
	/// </summary>
	private int2[] _neis = new int2[7];
	private int2[] _neis2 = new int2[7];
	private Vector3[] _bufferPos = new Vector3[7];
	/// <summary>
	/// Integer-keyed open list for the A* in ComputePathPart_PF, shared by all instances because it
	/// is static.
	/// </summary>
	private static CPF_OpenListInteger _pfOpenListInteger = new CPF_OpenListInteger();

	public int2 GetWayNearMouse(CLine buildLine, CLine lineOld)
	{
		int2 mouse = GMouse.mouseWorldCoords;

		if (mouse == int2.negative)
			return int2.negative;

		int n = 0;
		bool shouldBeConnected = buildLine.itemVehicle.wayDefault != null;
		// A fresh stamp marks the cells reached by the flood fill; cells carrying older stamps
		// count as unreached.
		int version = ++GWorld.hexesVersionCounter;
		// When the vehicle has a default way, the end must be reachable over valid ways from the
		// first stop; the flood below, capped at 100000 dequeues, finds that set.
		if (shouldBeConnected)
		{
			_openList.Clear();
			_openList.Enqueue(buildLine.stops[0].coords);
		}
		for (int i = 0; shouldBeConnected && i < 100000 && _openList.Count > 0; i++)
		{
			int2 c = _openList.Dequeue();
			n = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, true);
			for (int j = 0; j < n; ++j)
			{
				int2 nei = _neis[j];
				if (!nei.Negative && GHexes.version[nei.x, nei.y] != version && buildLine.itemVehicle.IsValidWay(nei))
				{
					GHexes.version[nei.x, nei.y] = version;
					_openList.Enqueue(nei);
				}
			}
		}

		//Refuse if line is already connected to a stop that is not the old line stops
		if ((shouldBeConnected && GHexes.version[mouse.x, mouse.y] == version) || (!shouldBeConnected && buildLine.itemVehicle.IsValidWay(mouse)))
		{
			if (IsWayValidForLineEnd(mouse, buildLine, lineOld))
				return mouse;
		}

		//Find nearest neighbor way
		int2 nearestWay = int2.negative;
		float nearestDist = float.MaxValue;
		// Otherwise look among the mouse cell's neighbors for one passing the same tests. The
		// winner is the one whose screen position is closest to the pointer, or int2.negative if
		// none qualifies.
		n = SSingleton<SWorld>.Inst.GetNeighborsCoords(mouse, _neis, true);
		for (int i = 0; i < n; ++i)
		{
			if (_neis[i].Negative)
				continue;
			if (shouldBeConnected && GHexes.Version(_neis[i]) != version)
				continue;
			if (!shouldBeConnected && !buildLine.itemVehicle.IsValidWay(_neis[i]))
				continue;
			//Refuse if line is already connected to a stop that is not the old line stops
			if (!IsWayValidForLineEnd(_neis[i], buildLine, lineOld))
				continue;

			//Try to select nearest to mouse from center of camera
			float dist = ((Vector2)GCamera.camera.WorldToScreenPoint(GHexes.Pos(_neis[i])) - (Vector2)Input.mousePosition).sqrMagnitude;
			if (dist < nearestDist)
			{
				nearestDist = dist;
				nearestWay = _neis[i];
			}
		}
		return nearestWay;
	}

	/// <summary>
	/// A cell can end the line unless it holds a stop other than one of lineOld's two stops; the
	/// new line's own first stop is always refused.
	/// </summary>
	private bool IsWayValidForLineEnd(int2 coords, CLine buildLine, CLine lineOld)
	{
		return (!(SSingleton<SWorld>.Inst.GetContent(coords) as CItem_Way is CItem_WayStop stop) || (
			lineOld != null && (coords == lineOld.stops[0].coords || coords == lineOld.stops[1].coords)))
			&& coords != buildLine.stops[0].coords;
	}

	/// <summary>
	/// Rebuilds line.nodes from scratch. With one stop the path runs from that stop to wayOnMouse;
	/// with two stops it runs between them.
	/// </summary>
	public void ComputePath_PF(CLine line, int2 wayOnMouse)
	{
		line.nodes.Clear();
		line.containerShipOuterLine.Clear();
		if (line.stops.Count < 2 && wayOnMouse.Negative)
			return;

		if (!line.ItemVehicle.canUTurn)
		{
			//Split PF in 2 part to make sure last node allow uturn just before stop
			//We can only use intermediary coords because if we make sure stop start at the right dir we can't rotate it without breaking the line
			int prevNodeNeededUTurnLastWay, nextNodeNeededUTurnLastWay;
			// Nodes pack a cell and a direction. The stop starts with direction 0, which the first
			// search ignores because it only compares cells with the start.
			prevNodeNeededUTurnLastWay = CoordsToNode(line.stops[0].coords);

			//When building mode (2 stops) : We can't reuse old line
			if (line.stops.Count == 2)
				nextNodeNeededUTurnLastWay = CoordsToNode(line.stops[1].coords);
			//When moving mode : stops[1] is last nodes
			else
				nextNodeNeededUTurnLastWay = CoordsToNode(wayOnMouse);

			// The first call runs with an empty node list and searches from the stop to the end by
			// cell. It then rewrites endNode to the arrival node and startNode to the departure
			// node it traced back to.
			ComputePath_RailPF(ref prevNodeNeededUTurnLastWay, ref nextNodeNeededUTurnLastWay, line, line.ItemVehicle);
			//Second part path
			if (line.stops.Count == 2)
			{
				// line.nodes now holds the outbound leg, so this call searches from the arrival
				// node at the second stop back to the exact departure node. It appends a return
				// leg that continues forward from the arrival and closes the loop without a
				// U-turn.
				ComputePath_RailPF(ref prevNodeNeededUTurnLastWay, ref nextNodeNeededUTurnLastWay, line, line.ItemVehicle);
			}
		}
		else
		{
			if (line.stops.Count == 2)
			{
				ComputePathPart_PF(line.stops[0].coords, line.stops[1].coords, line, line.ItemVehicle);
				if (line.itemVehicle.rideOnNeighbors)
				{
					ComputeOuterPath(line);
				}
				else
				{
					// Mirrors the path without repeating its ends, e.g. A,B,C,D becomes
					// A,B,C,D,C,B.
					for (int i = line.nodes.Count - 2; i > 0; --i)
						line.nodes.Add(line.nodes[i]);
				}
			}
			else if (line.stops.Count == 1)
			{
				ComputePathPart_PF(line.stops[0].coords, wayOnMouse, line, line.ItemVehicle);
			}
		}
	}

	/// <summary>
	/// Traces the ring of non-line cells that borders the line's cells, used for rideOnNeighbors
	/// vehicles.
	/// </summary>
	public void ComputeOuterPath(CLine line)
	{
		if (line.nodes.Count == 0)
			return;

		//Mark all nodes as line version
		int version = ++GWorld.hexesVersionCounter;
		line.nodes.ForEach(node => GHexes.version[node.coords.x, node.coords.y] = version);

		line.containerShipOuterLine.Clear();
		// Seed: take the first neighbor of the first stop that is a line cell, then, starting from
		// the opposite side (i+3), scan onward for the first non-line neighbor.
		int n = SSingleton<SWorld>.Inst.GetNeighborsCoords(line.stops[0].coords, _neis, true);
		for (int i = 0; i < n; i++)
		{
			if (!_neis[i].Negative && GHexes.version[_neis[i].x, _neis[i].y] == version) //line node
			{
				for (int j = 0; j < n; j++)
				{
					var nei = _neis[(i + 3 + j) % n];
					if (!nei.Negative && GHexes.version[nei.x, nei.y] != version)
					{
						line.containerShipOuterLine.Add(new CLine.Node(nei));
						break;
					}
				}
				break;
			}
		}
		if (line.containerShipOuterLine.Count == 0)
			Debug.LogError("Error (no start) while computing boat outer line of stop " + line.stops[0].coords + " nodes.count=" + line.nodes.Count);

		//Algo : If neighbor is line and neighbor+1 is not line, then it 's outer line
		for (int i2 = 0; i2 < 50000; ++i2)
		{
			//Find next node from outer line
			int2 c = line.containerShipOuterLine.Last().coords;
			n = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, true);
			bool found = false;
			for (int i = 0; i < n; i++)
			{
				// Wall following: pick the first non-line neighbor whose next neighbor in order is
				// a line cell, so the walk keeps the line cells on one side.
				int iNext = (i + 1) % n;
				if (!_neis[iNext].Negative && !_neis[i].Negative && GHexes.version[_neis[iNext].x, _neis[iNext].y] == version && GHexes.version[_neis[i].x, _neis[i].y] != version)
				{
					line.containerShipOuterLine.Add(new CLine.Node(_neis[i]));
					found = true;
					break;
				}
			}
			if (!found)
			{
				Debug.LogError("Impossible to complete path, an error occured");
				break;
			}

			//End when reach first node
			if (line.containerShipOuterLine.Last().coords == line.containerShipOuterLine.First().coords)
				break;
		}
		if (line.containerShipOuterLine.Count > 10000)
			Debug.LogError("Error (loop) while computing boat outer line of stop " + line.stops[0].coords + " nodes.count=" + line.nodes.Count);
		// The walk ends by re-adding the first cell, so that duplicate closing entry is dropped.
		line.containerShipOuterLine.RemoveAt(line.containerShipOuterLine.Count - 1);
	}

	public void Update()
	{
	}

	/// <summary>
	/// Breadth-first search over (cell, direction) nodes, where a node's direction points back
	/// toward the cell it was entered from, so IsUTurn rejects leaving through that side or its two
	/// neighbors. Without an existing path it searches forward from the start; with one it searches
	/// from endNode until it meets startNode.
	/// </summary>
	private void ComputePath_RailPF(ref int startNode, ref int endNode, CLine line, CItem_Vehicle itemVehicle)
	{
		int2 start = NodeToCoords(startNode).coords;
		int2 end = NodeToCoords(endNode).coords;
		if (start == end)
		{
			Debug.LogWarning("Compute rail PF with same start & end");
			return;
		}

		bool extendingLine = line.nodes.Count > 1;

		_closedNodes_parentDir.Clear();
		_openNodes.Clear();
		if (extendingLine)
		{
			_openNodes.Enqueue(endNode);
		}
		else
		{
			// Seeds one node per valid neighbor of the start, as if the vehicle had entered the
			// start from that side.
			SSingleton<SWorld>.Inst.GetNeighborsCoords(start, _neis, false);
			for (int i = 0; i < 6; ++i)
				if (itemVehicle.IsValidWay(_neis[i]))
					_openNodes.Enqueue(CoordsToNode(start, i));
		}

		//Find shortest path using node for anchor, directions are move to reach the node
		bool found = false;
		int currentNode = 0;
		for (int i = 0; i < 1000000 && _openNodes.Count > 0 && !found; i++)
		{
			currentNode = _openNodes.Dequeue();
			(int2 coords, int dir) tu = NodeToCoords(currentNode);
			int2 c = tu.coords;
			int dir = tu.dir;
			if ((!extendingLine && c == end) || (extendingLine && currentNode == startNode))
			{
				found = true;
				break;
			}
			SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, false);
			for (int k = 0; k < 6; ++k)
			{
				if (IsUTurn(dir, k, c))
					continue;
				int2 nei = _neis[k];
				if (nei.Negative || !itemVehicle.IsValidWay(nei))
					continue;
				// The neighbor's direction points back to c, and the parent's direction is
				// recorded for the trace-back.
				int dir2 = (k + 3) % 6;
				int neighbourNode = CoordsToNode(nei, dir2);
				if (!_closedNodes_parentDir.ContainsKey(neighbourNode))
				{
					_openNodes.Enqueue(neighbourNode);
					_closedNodes_parentDir[neighbourNode] = dir;
				}
			}
		}
		if (found)
		{
			// Traces back from the goal node: the previous cell is the neighbor in the node's
			// direction, and its direction part comes from the dictionary.
			int prevPath = line.nodes.Count;
			//Create path
			if (!extendingLine)
				endNode = currentNode;
			for (int j = 0; j < 10000; j++)
			{
				var tu = NodeToCoords(currentNode);
				int2 c = tu.coords;
				int dir = tu.dir;
				// When extending, both ends already belong to the path, so only the cells between
				// them are appended.
				if (!extendingLine || (currentNode != endNode && currentNode != startNode))
					line.nodes.Add(new CLine.Node(c));
				// Ends as the start-cell node, which the caller reuses as the target of the return
				// leg.
				if (!extendingLine)
					startNode = currentNode;
				if ((!extendingLine && c == start) || (extendingLine && currentNode == endNode))
					break;
				//Get next way weighted by dir s.t. path follow rail
				SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, false);
				int2 prev = _neis[dir];
				//Continue path weigth from the dir of prev
				int parentDir = _closedNodes_parentDir[currentNode];
				currentNode = CoordsToNode(prev, parentDir);
			}

			//Reverse Path because computed goal to origin
			line.nodes.Reverse(prevPath, line.nodes.Count - prevPath);
		}
	}

	/// <summary>
	/// A* over cells with costs scaled by ten; the heuristic is ten times the straight-line
	/// distance between cell positions. version stamps cells placed in the open list, and
	/// closedVersion stamps expanded ones.
	/// </summary>
	private void ComputePathPart_PF(int2 start, int2 end, CLine line, CItem_Vehicle itemVehicle, bool noUTurn = false)
	{
		if (start == end)
		{
			Debug.LogWarning("Compute PF with same start & end");
			return;
		}

		bool extendingLine = line.nodes.Count > 1;

		//Clear
		_pfOpenListInteger.Clear(0);
		int version = ++GWorld.hexesVersionCounter;
		int closedVersion = ++GWorld.hexesVersionCounter;
		Vector3 startPos = GHexes.Pos(start);
		Vector3 endPos = GHexes.Pos(end);

		int dist_combined;
		dist_combined = (int)(10f * (startPos - endPos).magnitude);
		_pfOpenListInteger.Clear(dist_combined);
		_pfOpenListInteger.Insert(start, dist_combined);
		GHexes.pf_G[start.x, start.y] = 0;

		bool found = false;
		int i = 0;
		while (i++ < 1000000)
		{
			////currentNode = lowest F(Cost + estimatedCost)
			int2 current = _pfOpenListInteger.PopBest();
			if (current == end || current == int2.negative)
			{
				found = current == end;
				break;
			}
			GHexes.version[current.x, current.y] = closedVersion;

			int current_Gcost = (int)GHexes.pf_G[current.x, current.y];
			float current_alt = GHexes.altitude[current.x, current.y];
			int current_parentDir = GHexes.pf_ParentDir[current.x, current.y];
			int n = SSingleton<SWorld>.Inst.GetNeighborsCoords(current, _neis, true);
			for (int j = 0; j < n; j++)
			{
				int2 tmp = _neis[j];
				if (tmp.Negative)
					continue;
				int tmpVer = GHexes.version[tmp.x, tmp.y];
				if (tmpVer == closedVersion || !itemVehicle.IsValidWay(tmp))
					continue;

				if (noUTurn && current == start)
				{
					Debug.Log("Try " + tmp + " last node =" + line.nodes[0].coords + " ... " + line.nodes[line.nodes.Count - 2] + " " + line.nodes[line.nodes.Count - 1].coords);
					if (tmp == line.nodes[line.nodes.Count - 2].coords)
						continue;
				}

				//Compute costs
				float distAlt = Math.Abs(GHexes.altitude[tmp.x, tmp.y] - current_alt);
				// Step cost is 10, plus 50 per unit of altitude change capped at 80, plus n-1 when
				// the move does not continue straight away from the parent. E.g. n=6 and a climb
				// of 0.4 give 10+20=30 straight and 35 when turning, since (parentDir-j+9)%6 is 0
				// only for j opposite parentDir. The turn penalty is skipped for the first two
				// expansions, so the start cell's parent direction, which this search never
				// writes, adds no cost.
				int movementCost = 10 + Mathf.Min((int)(distAlt * 50), 80) +
					(Mathf.Abs((current_parentDir - j + n + 3) % n - 3) != 3 && i > 2 ? n - 1 : 0);
				var tmp_Gcost = (int)GHexes.pf_G[tmp.x, tmp.y];

				//neighbor not visited
				if (tmpVer != version || tmp_Gcost > current_Gcost + movementCost)
				{
					GHexes.pf_G[tmp.x, tmp.y] = current_Gcost + movementCost;
					// Stores the direction from tmp back to current: the opposite of j on standard
					// hexes, otherwise found by searching tmp's neighbor list.
					GHexes.pf_ParentDir[tmp.x, tmp.y] = (byte)(GHexes.IsHexStandard(tmp) && GHexes.IsHexStandard(current) ? (j + 3) % 6 : GetDirOfParent_FromChild(current, tmp));

					int tmp_heuristicCost = (int)(10f * Vector3.Distance(GHexes.pos[tmp.x, tmp.y], endPos));
					int combinedCost = current_Gcost + movementCost + tmp_heuristicCost;

					//neighbor not visited
					if (tmpVer != version)
					{
						_pfOpenListInteger.Insert(tmp, combinedCost);
						GHexes.version[tmp.x, tmp.y] = version;
					}
					//neighbor visited but better F (better Gcost when we know heuristic here)
					else
						_pfOpenListInteger.Decrease(tmp, tmp_Gcost + tmp_heuristicCost, combinedCost);
				}
			}
		}

		if (found)
		{
			//Create path
			int2 current = end;
			int prevPath = line.nodes.Count;
			// Walks parent directions from end to start; when extending, the ends are already in
			// the line and are skipped.
			for (int j = 0; j < 10000; j++)
			{
				if (!extendingLine || (current != start && current != end))
					line.nodes.Add(new CLine.Node(current));
				if (current == start)
					break;
				int next_dir = GHexes.pf_ParentDir[current.x, current.y];
				SSingleton<SWorld>.Inst.GetNeighborsCoords(current, _neis, true);
				current = _neis[next_dir];
			}

			//Reverse Path because computed goal to origin
			line.nodes.Reverse(prevPath, line.nodes.Count - prevPath);
		}
	}

	/// <summary>
	/// Packs x, y and a 0-5 direction into one int. E.g. with size.y=100, (2,3) with dir 4 gives
	/// 1200+18+4=1222, and NodeToCoords(1222) yields 1222/6=203, so x=2, y=3, dir=4.
	/// </summary>
	private int CoordsToNode(int2 coords, int dir = 0) => coords.x * GWorld.size.y * 6 + coords.y * 6 + dir;
	private (int2 coords, int dir) NodeToCoords(int node) => (new int2(node / 6 / GWorld.size.y, node / 6 % GWorld.size.y), node % 6);
	private int GetDirOfParent_FromChild(int2 parent, int2 child)
	{
		int n = SSingleton<SWorld>.Inst.GetNeighborsCoords(child, _neis2, true);
		for (int k = 0; k < n; ++k)
			if (_neis2[k] == parent)
				return k;
		// Falls back to 0 when parent is not among child's neighbors.
		return 0;
	}
}
