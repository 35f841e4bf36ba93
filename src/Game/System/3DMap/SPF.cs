/*
 * Static search routines over the hex grid: a breadth-first altitude sampler around a focus point,
 * a best-first search for the hex hit by a mouse ray, a call into a native A* way finder, a
 * breadth-first search for the nearest hex passing a test, and a greedy straight path. All of them
 * share one static queue, open list or neighbor buffer, so they are not reentrant. The altitude
 * sampler and the ray search mark visited hexes by raising GWorld.hexesVersionCounter and stamping
 * GHexes.version, which avoids clearing visited state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SPF
{
    /// <summary>
    /// Candidate hexes with their scores, popped best first by FindMouseColPF and cleared at the
    /// start of each call.
    /// </summary>
    static CPF_OpenList _pfOpenList = new();
    /// <summary>
    /// Shared neighbor buffer filled by GetNeighborsCoords; every neighbor query overwrites it, so
    /// read it before the next query.
    /// </summary>
    static int2[] _bufferCoords = new int2[7];
    static Queue<int2> queue = new();
    /// <summary>
    /// Returns the lowest raw altitude of the reached hexes and the highest altitude weighted by
    /// closeness to focusPosOnSphere. The start hex is never sampled, only hexes found as
    /// neighbors. If no hex is reached, it returns (float.MaxValue, -1).
    /// </summary>
    public static (float min, float max) GetFocusAltitude(int2 coords, Vector3 focusPosOnSphere, int nb = 50)
    {

        float max = -1;
        float min = float.MaxValue;
        // A fresh counter value makes every stored version stale, so each hex is sampled and
        // enqueued at most once in this call.
        GWorld.hexesVersionCounter++;

        queue.Clear();
        queue.Enqueue(coords);
        for (int i = 0; i < nb; i++)
        {

            // The queue can drain before nb dequeues if too few new hexes are reachable; this is
            // logged and the loop stops.
            if (queue.Count == 0)
            {
                Debug.LogError("Queue empty when computed at " + coords + " i=" + i);
                break;
            }
            int2 c = queue.Dequeue();

            if (c.x >= 0)
            {
                SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _bufferCoords, false);
                // Only the first six buffer slots are read here, and the neighbor count from the
                // call is ignored.
                for (int j = 0; j < 6; j++)
                {
                    int2 e = _bufferCoords[j];

                    if (e.x >= 0 && GHexes.version[e.x, e.y] != GWorld.hexesVersionCounter)
                    {
                        GHexes.version[e.x, e.y] = GWorld.hexesVersionCounter;

                        // Example: a distance of 8.5 gives a ratio of 0.5, and cos(0.25π) ≈ 0.707,
                        // so an altitude of 100 counts as 70.7 toward max. At 17 or more the
                        // weight is 0. The min uses the unweighted altitude.
                        var distanceRatio = Mathf.Clamp01((GHexes.upVector[e.x, e.y] * GWorld.worldRadius - focusPosOnSphere).magnitude / 17f);
                        distanceRatio = Mathf.Cos(distanceRatio * Mathf.PI / 2f); // cos goes from 1 and 0, giving a weight from 0 (distant) to 1 (close)
                        max = Mathf.Max(max, GHexes.altitude[e.x, e.y] * distanceRatio);
                        min = Mathf.Min(min, GHexes.altitude[e.x, e.y]);
                        queue.Enqueue(e);
                    }
                }
            }
        }
        return (min, max);
    }


    /// <summary>
    /// Best-first search from startCoords steered along the ray, which tests popped hexes for an
    /// exact ray-hex intersection and keeps the hit nearest the ray origin. It returns
    /// int2.negative and leaves colPos at zero if nothing is hit within 500 pops.
    /// </summary>
    public static int2 FindMouseColPF(Vector3 spherePos, int2 startCoords, Ray ray, out Vector3 colPos, bool debug = false)
    {
        var time = Time.realtimeSinceStartup;

        // Debug dot on the hit point center
        if (debug)
        {
            SDebug.DrawHexa(startCoords, Color.white);

            // Debug ray line
            Debug.DrawLine(ray.origin, spherePos, Color.white);
            Debug.DrawLine(spherePos, GHexes.Pos(startCoords), Color.white);
        }

        // Use A* to find matching hex
        colPos = Vector3.zero;
        var bestCoords = int2.negative;
        var bestDistance = float.MaxValue;

        var pfLastUpdate = GWorld.hexesVersionCounter = GWorld.hexesVersionCounter + 1;

        _pfOpenList.Clear();
        _pfOpenList.AddOrUpdateNodeIfBetterF(startCoords, 0);

        // The plane holds the ray origin and the radial line through spherePos, so the sign of a
        // hex's distance to it tells which side of the ray's vertical slice the hex lies on.
        var rayPlane = new Plane(spherePos, 2 * spherePos, ray.origin);
        // Records the iteration when a neighbor first lies across the plane from its parent. From
        // then on, same-side neighbors are skipped, which keeps the search on hexes that straddle
        // the ray.
        int rayPlaneDistanceFirstIndex = -1;

        for (int i = 0; i < 500; i++)
        {
            var posCur = _pfOpenList.PopBest();
            if(posCur == int2.negative) // No best candidate
                break;

            SMisc.AssertInWorld(posCur, i);

            GHexes.version[posCur.x, posCur.y] = pfLastUpdate;


            // Compute intersection
            int hexCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(posCur, _bufferCoords, true);
            var posCurPos = GHexes.pos[posCur.x, posCur.y];
            var rayToTileDistance = (ray.origin - posCurPos).magnitude;
            var verticalDistance = SMisc.DistanceRayPointSqr(ray, posCurPos);
            // Only hexes nearer to the ray origin than the current best are tested;
            // Intersect_HexaRay returning Vector3.zero means no hit.
            if (rayToTileDistance < bestDistance)
            {
                // Match !
                var tempColPos = SMisc_Intersections.Intersect_HexaRay(posCur, _bufferCoords, hexCount, ray);
                if (tempColPos != Vector3.zero)
                {
                    bestCoords = posCur;
                    bestDistance = rayToTileDistance;
                    colPos = tempColPos;
                }

                if (debug && verticalDistance < 1)
                {
                    var projectedVector = Vector3.Project(posCurPos - ray.origin, ray.direction);
                    Debug.DrawLine(posCurPos, ray.origin + projectedVector, Color.black); // <=> from Tile to projected point on the ray 
                }
            }
            // Before the 52nd pop the search keeps looking for a nearer hit; after that, any hit
            // ends it.
            if (i > 50 && bestCoords != int2.negative) // Hardcoded value, depending on tiles precision (min around 100m) and ray speed
                break;

            
            // Check neighbors
            float signedPosToPlaneDistance = rayPlane.GetDistanceToPoint(posCurPos); // we want the distance to the real ray, but this plane conveniently splits the neighbours in 2 groups
            for(int j = 0; j < hexCount; j++)
            {
                var neiCoords = _bufferCoords[j];
                
                if (GHexes.version[neiCoords.x, neiCoords.y] != pfLastUpdate)
                {
                    var neiPos = GHexes.pos[neiCoords.x, neiCoords.y];
                    float signedNeiToPlaneDistance = rayPlane.GetDistanceToPoint(neiPos);

                    // Not on the proper side
                    bool isPosSameSide = (signedPosToPlaneDistance * signedNeiToPlaneDistance > 0);
                    if (rayPlaneDistanceFirstIndex >= 0 && isPosSameSide)
                        continue;


                    // Find the proper neighbor to follow
                    if (rayPlaneDistanceFirstIndex < 0 && !isPosSameSide)
                        rayPlaneDistanceFirstIndex = i;
                    var neiDistance = (ray.origin - neiPos).magnitude;
                    var neiVerticalDistance = SMisc.DistanceRayPointSqr(ray, neiPos);

                    // Same-side neighbors get a penalty of 1000 plus 1000 per unit of plane
                    // distance, so a same-side hex 0.2 from the plane adds 1200. Crossing
                    // neighbors get none. Distance to the ray origin and squared distance from the
                    // ray are then added.
                    float neiScore = (isPosSameSide ? 1000 + (1000 * Math.Abs(signedNeiToPlaneDistance)) : 0)
                        + neiDistance
                        + neiVerticalDistance;

                    if (debug)
                        Debug.DrawLine(posCurPos, 0.5f * posCurPos + 0.5f * GHexes.pos[neiCoords.x, neiCoords.y], new Color(1, 1, (neiScore / 4) % 255));
                    _pfOpenList.AddOrUpdateNodeIfBetterF(neiCoords, neiScore);
                }
            }
        }
        return bestCoords;
    }

    

    /// <summary>
    /// The shared counter is passed by ref, so the native search can advance it. The shift key
    /// state and whether wayTypes equals 2 are also passed, and a non-negative native result counts
    /// as success.
    /// </summary>
    public static bool FindWayAStar(int2 startCoords, int2 endCoords, CItem_Way contentToBuild, bool debug = false)
    {
        if (debug)
            Debug.Log("- Restart FindPath in debug mode. coords:" + startCoords + "=>" + endCoords);
        
        return SDll.Dll_FindWayAStar(startCoords, endCoords, contentToBuild.id, ref GWorld.hexesVersionCounter, GInputs.shift.IsKey(), contentToBuild.wayTypes == 2) >= 0;
    }

    /// <summary>
    /// Returns the first neighbor, in breadth-first order, for which checker is true; startCoords
    /// itself is never tested. Hexes are not marked visited, so they can be enqueued and checked
    /// again, and maxIteration caps the dequeues. Returns int2.negative when nothing matches.
    /// </summary>
    public static int2 FindClosestHex(int2 startCoords, Func<int2, bool> checker, int maxIteration = 5000)
    {
        queue.Clear();
        queue.Enqueue(startCoords);

        for (int i = 0; queue.Count > 0 && i < maxIteration; i++)
        {
            var coords = queue.Dequeue();

            int nbNeighbors = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _bufferCoords);
            for (int j = 0; j < nbNeighbors; j++)
            {
                var neiCoords = _bufferCoords[j];
                if (checker(neiCoords))
                    return neiCoords;
                else
                    queue.Enqueue(neiCoords);
            }
        }
        return int2.negative;
    }


    /// <summary>
    /// Greedy walk along the great circle from start to end, using the plane through both surface
    /// points and the sphere centre. Each step takes the neighbor nearest that plane among those no
    /// farther from the end than the current hex. The result includes both ends; after 10000 steps
    /// it returns true even if the end was not reached.
    /// </summary>
    public static bool FindStraightPath(int2 startCoords, int2 endCoords, ref List<int2> result)
    {
        result.Clear();

        var endPos = GHexes.UpVector(endCoords) * GWorld.worldRadius;
        var startPos = GHexes.UpVector(startCoords) * GWorld.worldRadius;
        Plane plane = new();
        plane.Set3Points(endPos, startPos, Vector3.zero);


        result.Add(startCoords);
        for (int iCount = 0; iCount < 10000 && startCoords != endCoords; iCount++)
        {
            int nbNeighbors = SSingleton<SWorld>.Inst.GetNeighborsCoords(startCoords, _bufferCoords);

            var prevDist = Vector3.Distance(GHexes.UpVector(startCoords) * GWorld.worldRadius, endPos);
            var minDist = -1f;
            var coordsMin = int2.negative;
            for (int i = 0; i < nbNeighbors; i++)
            {
                var neiCoords = _bufferCoords[i];
                var neiPos = GHexes.UpVector(neiCoords) * GWorld.worldRadius;


                // No need to check in the wrong way
                if (Vector3.Distance(neiPos, endPos) > prevDist)
                    continue;


                // Compare directions
                var distance = (float)Math.Abs(plane.GetDistanceToPoint(neiPos));
                if (distance < minDist || minDist < 0)
                {
                    minDist = distance;
                    coordsMin = neiCoords;
                }
            }

            // No neighbor brought the walk closer to the end, so it is stuck and returns false
            // with a partial result.
            if (coordsMin.Negative)
            {
                Debug.Log("SPF.FindStraightPath failed");
                return false;
            }
            Debug.DrawLine(GHexes.Pos(startCoords), GHexes.Pos(coordsMin), Color.green);
            startCoords = coordsMin;
            result.Add(startCoords);
        }
        return true;
    }
}
