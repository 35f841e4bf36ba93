/*
 * Answers questions about hexes laid on a sphere as an offset grid: which item occupies a cell,
 * its display color and ice value, world positions and orientations, the cell under a 3D point,
 * and neighborhood searches. The grid is split into nbSlices column slices. In each row, a slice's
 * valid columns run from sliceLeft to sliceRight, indexed by distance from the middle row.
 * GetNeighborsCoords handles the rows where that span changes and wraps across slice seams, and
 * the searches and position helpers build on it. Searches mark visited cells by stamping
 * GHexes.version with a freshly incremented GWorld.hexesVersionCounter, so no clearing pass is
 * needed, but a search run inside another search's loop overwrites the outer marks. Results come
 * back in reused member lists that the next call refills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SWorld : SSingleton<SWorld>
{
	public CItem_Content GetContent(int2 coords)
	{
		// Returns null for the int2.negative placeholder. An id of 0 means empty; a positive id
		// indexes GItems.items, and the cast yields null if that item is not content.
		if (coords==int2.negative) return null;
		int c = GHexes.contentId[coords.x, coords.y];
		return c > 0 ? GItems.items[c] as CItem_Content : null;
	}

	public CItem_Ground GetGround(int2 coords)
	{
		if (coords==int2.negative) return null;
		int g = GHexes.groundId[coords.x, coords.y];
		return g>0 ? GItems.items[g] as CItem_Ground : null;
	}

	public CItem GetContentOrGround(int2 coords)
	{
		if (coords == int2.negative) return null;
		int c = GHexes.contentId[coords.x, coords.y];
		// Content wins over ground: the ground id is read only when the content id is not
		// positive.
		c = c > 0 ? c : GHexes.groundId[coords.x, coords.y];
		return c > 0 ? GItems.items[c] : null;
	}

	public CItem_ContentStock GetContentStock(int2 coords)
	{
		return GetContent(coords) as CItem_ContentStock;
	}

	public float GetIceValue(int2 coords)
	{
		bool isVolcano = GetGround(coords) == GItems.itemsMountain[GItems.mountainVolcanoIndex];
		float alt = GHexes.altitude[coords.x,coords.y];
		// f is the distance from the y = 0 plane relative to worldRadius, plus an altitude term
		// clamped to 0..1 that is skipped on volcano ground. For example, alt 30 gives 0.5 + 0.6 =
		// 1.1, which clamps to 1.
		float f = Mathf.Abs(GHexes.Pos(coords).y) / GWorld.worldRadius + (isVolcano ? 0 : Mathf.Clamp01(alt/60f + alt*alt/(60*25)));
		// Quantizes to 0, 0.5 or 1: 40*(f-0.9) is truncated, then halved. f 0.92 gives 0.8→0→0, f
		// 0.93 gives 1.2→1→0.5, and f 0.95 or more gives at least 2→1. f below 0.9 clamps to 0.
		return Mathf.Clamp01((int)(2 * (20 * (f - 0.9f))) * 0.5f);
	}

	/// <summary>
	/// Scratch arrays for GetNeighborsCoords. They hold 7 entries because the edge cases can return
	/// seven neighbors, and separate arrays keep one method's neighbors from being overwritten by
	/// another method's call.
	/// </summary>
	private int2[] _neis = new int2[7];
	private int2[] _neis2 = new int2[7];
	private int2[] _neis3 = new int2[7];
	private int2[] _neis4 = new int2[7];
	private int2[] _neis5 = new int2[7];
	private int2[] _neis6 = new int2[7];
	private int2[] _neis7 = new int2[7];
	private int2[] _neis8 = new int2[7];
	private int2[] _neis9 = new int2[7];
	private Vector3[] _neisPos = new Vector3[7];

	/// <summary>
	/// _bufferCoords is the default result of GetNeighborsCoordsRange and GetNeighboorsCoordsCircle
	/// and the queue of FindClosest and GetNbFlatHexesAround, so a returned list is valid only
	/// until the next of these calls. _bufferCoords2 and _bufferRange back ApplyOnNeighbors.
	/// </summary>
	private List<int2> _bufferCoords = new List<int2>();
	private List<int2> _bufferCoords2 = new List<int2>();
	private List<int> _bufferRange = new List<int>();
	
	public Color GetColorWorld(int2 coords, bool debug = false)
	{
		CItem i = GetContent(coords);
		// Falls back to the ground item; the next line expects at least one of the two to exist.
		if (i == null) i = GetGround(coords);
		Color c = i.GetColorWorld(coords);
		// Brightness jitter: a random value taken from the coordinates picks +variation or
		// -variation, so with variation 0.1 the color is scaled by 1.1 or 0.9. The next lines cap
		// each channel at 1.
		c *= (1 + GView.colorGroundVariation*(SMisc.Random(coords.x,coords.y,0,0)>0.5f?1:-1));
		c.r = Mathf.Min(1,c.r);
		c.g = Mathf.Min(1,c.g);
		c.b = Mathf.Min(1,c.b);
		float w = GHexes.water[coords.x, coords.y];
		// Water at least waterDepthMin deep tints the cell. t1 places the depth on the water color
		// gradient, and t2 sets how much of the ground color that water color replaces; each is
		// remapped from its own depth range to 0..1.
		if (w >= GWater.waterDepthMin)
		{
			float t1 = SMisc.Remap(w, GView.colorWorldWater_GradientDepthStart, GView.colorWorldWater_GradientDepthFadeEnd, 0, 1);
			Color w1 = Color.Lerp(GView.colorWorldWater_GradientStart.ColorGamma, GView.colorWorldWater_GradientEnd.ColorGamma, t1);
			float t2 = SMisc.Remap(w, GView.colorWorldWater_FadeDepthStart, GView.colorWorldWater_FadeDepthEnd, 0, 1);
			c = Color.Lerp(c, w1, t2);
		}
		// With debugGenerationColors set, the cell's debug color replaces everything computed
		// above.
		return GWorld.debugGenerationColors ? GHexes.debug[coords.x, coords.y] : c;
	}
	public Color[] colors = { Color.blue, Color.cyan, Color.green, Color.yellow, Color.red};

	public bool IsInWorld(int2 c,bool checkHexValid=false)
	{
		// Bounds check on the grid arrays; checkHexValid also rejects array cells for which
		// GHexes.IsHex is false.
		return c.x >= 0 && c.x < GWorld.size.x && c.y>=0 && c.y<GWorld.size.y && (!checkHexValid || GHexes.IsHex(c));
	}

	public bool IsOutsideOfPoles(int2 c)
	{
		// True for rows 2 through size.y-3, excluding the two outermost rows at each end.
		return c.y > 1 && c.y < GWorld.size.y - 2;
	}

	public CTransform GetHexTransform(int2 coords,bool addWater = false)
	{
		Vector3 upVector = GHexes.upVector[coords.x,coords.y];
		// By the vector triple product, for a unit upVector this is Vector3.up minus its component
		// along upVector: world up projected onto the hex's tangent plane. It is used as the
		// forward axis, so each hex faces toward +Y along the surface.
		Vector3 rightVector = Vector3.Cross(Vector3.Cross(upVector, Vector3.up), upVector);
		Vector3 pos = GHexes.pos[coords.x, coords.y];
		if (addWater) pos += GHexes.upVector[coords.x,coords.y] * GHexes.water[coords.x, coords.y];
		return new CTransform(pos, Quaternion.LookRotation(rightVector, upVector));
	}

	public Vector3 GetPosAbove(int2 coords,float hMod=0,bool isFloatable=false)
	{
		// The radius is worldRadius + altitude + hMod, plus the water depth when isFloatable,
		// taken along the cell's up vector. A negative x (int2.negative) returns the origin.
		if (coords.x < 0) return Vector3.zero;
		return GHexes.upVector[coords.x,coords.y]*(GWorld.worldRadius+GHexes.altitude[coords.x,coords.y] + hMod + (isFloatable?GHexes.water[coords.x,coords.y]:0));
	}
	
	public int2 GetCoordsOnSphere_FromPos(Vector3 pos)
	{
		angles hAngles = new angles(pos);
		float beta = hAngles.beta - (float) (Math.PI / 2);	// Get angle "from center of farthest pole (North)", to the point "target on sphere with pole's radius" 
															// this  angle is called "AHO" angle in my notebook

		int j1 = Mathf.RoundToInt(beta / GWorld.triBeta) + GWorld.size.y / 2;
		// j1 is beta in units of triBeta, rounded and offset so that beta 0 maps to the middle row
		// size.y/2. j2 is the distance from that middle row, which indexes sliceLeft and
		// sliceRight.
		int j2 = Mathf.Abs(j1 - GWorld.size.y / 2);

		// poleRadius is the radius of the circle of latitude at beta. The angle below is what a
		// chord of length 1 subtends on that circle (chord = 2r·sin(θ/2)), i.e. the angular step
		// between adjacent columns there; for example, r = 10 gives about 0.1 rad.
		double poleRadius = GWorld.worldRadius * Math.Cos(beta);
		// The triangle is isosceles so we can use property that (If you have a triangle made of ABC and the height from A hits BC at D, AD hits BC exactly at its middle)
		// but height can only touch perpendicularly, so :

		
		double precisionDeltaAngle = 2 * Math.Asin(0.5 / poleRadius);	// The triangle is isosceles so (If you have a triangle made of ABC and the height from A hits BC at D, AD hits BC exactly at its middle); but height can only touch perpendicularly, so :

		// The slice comes from the longitude alpha scaled to 0..nbSlices and truncated. The column
		// is the slice's center column plus the offset from the slice center in column steps, with
		// odd rows shifted half a step; for example, sliceWidth 10 and slice 2 give center column
		// 25.
		int slice = (int) (GWorld.nbSlices * hAngles.alpha / (Math.PI * 2));
		double centerSliceAngle = (slice + 0.5f) * 2 * Math.PI / GWorld.nbSlices;
		double centerSliceAlphaDelta = hAngles.alpha - centerSliceAngle;
		int i = (int) ((slice + 0.5f) * GWorld.sliceWidth) + (int)Math.Round(centerSliceAlphaDelta / precisionDeltaAngle - (j1 % 2 != 0 ? 0.5d : 0));
		// A column outside this row's span snaps to the nearest edge of the adjacent slice. Past
		// the right edge it goes to the next slice's left edge; before the left edge it goes to
		// the previous slice's right edge. Slices wrap modulo nbSlices.
		if (i > slice*GWorld.sliceWidth + GWorld.sliceRight[j2])
		{
			slice = (slice + 1) % GWorld.nbSlices;
			i =slice*GWorld.sliceWidth + GWorld.sliceLeft[j2];
		}
		if (i < slice*GWorld.sliceWidth + GWorld.sliceLeft[j2])
		{
			slice = SMisc.Mod(slice - 1, GWorld.nbSlices);
			i = slice*GWorld.sliceWidth + GWorld.sliceRight[j2];
		}
		// Last resort: logs, then wraps the column into the grid width.
		if (i < 0 || i >= GWorld.size.x)
		{
			Debug.LogError($"		error in GetCoordsOnSphere_FromPos. pos={pos} k={slice} i={i}");
			i = SMisc.Mod(i, GWorld.size.x);
		}

		return new int2(i, j1);
	}
	
	public int2 GetNextValidCoords(int2 coords, int direction = 1)
	{
		int2 size = GWorld.size;
		int2 oldCoords = coords;
		// Steps one column, wrapping the grid width. If that lands on a cell that is not a hex,
		// the code jumps to the edge column of the slice on that side.
		coords.x = SMisc.Mod(coords.x + direction, size.x);

		if (!GHexes.IsHex(coords))
		{
			int sliceWidth = GWorld.sliceWidth;
			int slice = oldCoords.x / sliceWidth;
			int x = oldCoords.x - slice * sliceWidth;
			// Which half of its slice the old column sat in decides whether the gap is crossed
			// into the neighboring slice. For example, sliceWidth 10, old x 18 (slice 1, offset 8)
			// and direction 1 give offset ≥ 5, so slice 2 and x = 20 + sliceLeft[j2].
			if ((direction == 1 && x >= sliceWidth / 2) || (direction == -1 && x <= sliceWidth / 2))
				slice = SMisc.Mod(slice + direction, GWorld.nbSlices);

			int j2 = Mathf.Abs(coords.y - size.y / 2);
			coords.x = slice * GWorld.sliceWidth + (direction > 0 ? GWorld.sliceLeft[j2] : GWorld.sliceRight[j2]);
		}
		return coords;
	}

	
	
	public List<int2> GetNeighborsCoordsRange(int2 coord, int range,bool includeItself=false,List<int> rangeIndices=null,List<int2> result=null)
	{
		// Breadth-first search ring by ring: each pass expands only the entries the previous pass
		// added (prevCount..count), so the list ends in ring order. With range 0, only the center
		// is collected.
		int version = ++GWorld.hexesVersionCounter;
		GHexes.version[coord.x, coord.y] = version;

		if (result == null) result = _bufferCoords;
		result.Clear();
		result.Add(coord);
		
		rangeIndices?.Clear();
		int prevCount = 0;
		for (int  r= 1; r <= range; r++)
		{
			// Records where ring r starts in the final list, shifted by one when the center is
			// removed later, and after the loop the total count, which serves as a sentinel. With
			// standard hexes and range 2 this gives [0,6,18] without the center and [1,7,19] with
			// it.
			rangeIndices?.Add(result.Count-(includeItself?0:1));
			int count = result.Count;
			for (int ri = prevCount; ri < count; ri++)
			{
				// With contiguous_5_7 true, the neighbor code never writes int2.negative, so the
				// version lookup below always gets real indices.
				int nb = SSingleton<SWorld>.Inst.GetNeighborsCoords(result[ri], _neis, true);
				for (int ni = 0; ni < nb; ni++)
				{
					int2 n = _neis[ni];
					if (GHexes.version[n.x, n.y] != version)
					{
						result.Add(n);
						GHexes.version[n.x, n.y] = version;
					}
				}
			}

			prevCount = count;
		}

		if (!includeItself) result.RemoveAt(0);
		rangeIndices?.Add(result.Count);

		return result;
	}
	
	public List<int2> GetNeighborsCoordsRange(List<int2> coordsList, int range,bool includeItself=false,List<int2> result=null)
	{
		int version = ++GWorld.hexesVersionCounter;

		if (result == null) result = _bufferCoords;
		result.Clear();
		result.AddRange(coordsList);

		// Seeds start at distance 0 in GHexes.pf_G, and each hex reached stores its parent's
		// distance + 1 there. pf_G is overwritten for every visited hex, and
		// ApplyOnNeighbors(List) reads it back.
		for (int i = 0; i < result.Count; i++)
		{
			int2 c = result[i];
			GHexes.pf_G[c.x, c.y] = 0;
			GHexes.version[c.x,c.y] = version;
		}
		
		for (int i = 0; i < result.Count; i++)
		{
			int2 c = result[i];
			float g = GHexes.pf_G[c.x, c.y]+1;
			// g is the distance a neighbor would get; once it exceeds range, this hex is on the
			// boundary and is not expanded.
			if (g > range) continue;
			int nb = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, true);
			for (int ni = 0; ni < nb; ni++)
			{
				int2 n = _neis[ni];
				if (GHexes.version[n.x, n.y] != version)
				{
					result.Add(n);
					GHexes.version[n.x, n.y] = version;
					GHexes.pf_G[n.x, n.y] = g;
				}
			}
		}

		// The seeds fill the first coordsList.Count entries, so removing that many drops exactly
		// them, duplicates included.
		if (!includeItself) result.RemoveRange(0,coordsList.Count);

		return result;
	}
	

	public void GetNeighborsInRange_IfNotStandard(int2 center, int range, ref List<int2> neisDelta)
	{
		bool bIsStandard = true;
		// Reference deltas depend on row parity and range; range must be at least 1 because it
		// indexes range-1.
		List<int2> standardDeltas = (center.y % 2 == 0) ? GDrones.neisRef_Even[range - 1] : GDrones.neisRef_Odd[range - 1];
		
		int version = ++GWorld.hexesVersionCounter;
		GHexes.version[center.x, center.y] = version;
		
		// A new list is allocated on every call. It starts with the zero delta for the center, and
		// each newly visited hex adds its offset n - center.
		neisDelta = new List<int2>();
		neisDelta.Add(int2.zero);
		int prevCount = 0;
		for (int  r= 0; r < range; r++)
		{
			int count = neisDelta.Count;
			for (int ri = prevCount; ri < count; ri++)
			{
				int2 c = center+neisDelta[ri];
				int nb = GetNeighborsCoords(c, _neis2, true);
				for (int ni = 0; ni < nb; ni++)
				{
					int2 n = _neis2[ni];
					if (GHexes.version[n.x, n.y] != version)
					{
						GHexes.version[n.x, n.y] = version;
						int2 dn = n - center;
						neisDelta.Add(dn);
						int dnIndex = neisDelta.Count - 1;
						// Standard only while each delta matches the reference at the same index.
						// Coordinates wrapped across a slice seam give different offsets and break
						// the match.
						bIsStandard &= dnIndex < standardDeltas.Count && dn == standardDeltas[dnIndex];
					}
				}
			}
			prevCount = count;
		}

		bIsStandard &= standardDeltas.Count == neisDelta.Count;
		// null tells the caller to use the standard table; otherwise neisDelta holds this hex's
		// own offsets.
		if (bIsStandard) neisDelta = null;
	}

	public List<int2> GetNeighboorsCoordsCircle(int2 coords, float range, List<int2> results = null, int randomScale = 0)
	{
		int version = ++GWorld.hexesVersionCounter;

		Vector3 pos = GHexes.Pos(coords);
		if (results == null) results = _bufferCoords;
		results.Clear();

		results.Add(coords);
		GHexes.version[coords.x, coords.y] = version;
		for (int i = 0; i < results.Count; i++)
		{
			int2 c = results[i];
			int nb = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, true);
			for (int ni = 0; ni < nb; ni++)
			{
				int2 n = _neis[ni];
				// A hex is accepted when its center lies within range of the start position,
				// reduced by up to randomScale through a random value taken from the coordinates.
				// The flood grows only through accepted hexes, so the result is connected and
				// contains the start.
				if (GHexes.version[n.x, n.y] != version && Vector3.Distance(GHexes.Pos(n), pos) <= range - SMisc.Random(n.x,n.y,0,0) * randomScale)
					results.Add(n);
				// Marked even when rejected, so each hex is tested once.
				GHexes.version[n.x, n.y] = version;
			}
		}

		return results;
	}

	public int2 FindClosest(int2 center, CItem_Ground ground, CItem_Content content)
	{
		int version = ++GWorld.hexesVersionCounter;
		_bufferCoords.Clear();

		// A null ground or content matches anything; the center is returned when it qualifies.
		if (GHexes.IsHex(center) && (content==null || GetContent(center)==content) && (ground == null || GetGround(center)==ground)) return center;
		
		_bufferCoords.Add(center);
		// Breadth-first search using _bufferCoords as a queue, so the first match found has the
		// fewest steps from center. Returns int2.negative when no reachable hex matches.
		while (_bufferCoords.Count > 0)
		{
			int2 coords = _bufferCoords[0];
			_bufferCoords.RemoveAt(0);
			int nbNei = GetNeighborsCoords(coords, _neis3,true);
			for (int i = 0; i < nbNei; i++)
			{
				int2 n = _neis3[i];
				if (GHexes.IsHex(n) && (content==null || GetContent(n)==content) && (ground == null || GetGround(n)==ground)) return n;
				if (GHexes.version[n.x, n.y] != version)
				{
					GHexes.version[n.x, n.y] = version;
					_bufferCoords.Add(n);
				}
			}
		}

		return int2.negative;
	}

	public int2 GetFirstContentNextTo(CItem_Content item, CItem_Content nextTo)
	{
		// Scans only GItems.itemsDynamicCoords, in list order.
		for (int ci = 0; ci < GItems.itemsDynamicCoords.Count; ci++)
		{
			int2 st = GItems.itemsDynamicCoords[ci];
			if (SSingleton<SWorld>.Inst.GetContent(st) == item)
			{
				int nbNei = SSingleton<SWorld>.Inst.GetNeighborsCoords(st, _neis4, true);
				for (int i = 0; i < nbNei; i++)
				{
					if (SSingleton<SWorld>.Inst.GetContent(_neis4[i]) == nextTo)
						return st;
				}
			}
		}

		return int2.negative;
	}

	public List<int2> GetContentsNextTo(CItem_Content item, CItem_Content nextTo)
	{
		List<int2> result = new List<int2>();
		for (int ci = 0; ci < GItems.itemsDynamicCoords.Count; ci++)
		{
			int2 st = GItems.itemsDynamicCoords[ci];
			if (SSingleton<SWorld>.Inst.GetContent(st) == item)
			{
				int nbNei = SSingleton<SWorld>.Inst.GetNeighborsCoords(st, _neis5, true);
				for (int i = 0; i < nbNei; i++)
				{
					if (SSingleton<SWorld>.Inst.GetContent(_neis5[i]) == nextTo)
					{
						result.Add(st);
						// break keeps a coordinate from being added again when several neighbors
						// hold nextTo.
						break;
					}
				}
			}
		}

		return result;
	}

	public int GetNbFlatHexesAround(int2 center, int nbHexesToSearch)
	{
		int version = ++GWorld.hexesVersionCounter;
		_bufferCoords.Clear();
		
		_bufferCoords.Add(center);
		int nbFlat = 0;
		while (_bufferCoords.Count > 0)
		{
			int2 coords = _bufferCoords[0];
			_bufferCoords.RemoveAt(0);
			int nbNei = GetNeighborsCoords(coords, _neis3,true);
			for (int i = 0; i < nbNei; i++)
			{
				int2 n = _neis3[i];
				if (GHexes.IsHex(n) && GHexes.version[n.x, n.y] != version)
				{
					// Counts hexes in breadth-first order. It stops at the first mountain and
					// returns the count so far, since the short-circuit skips the increment. It
					// also stops once the count passes the cap: cap 6 returns 7 when seven flat
					// hexes are reached first.
					if (GHexes.IsMountain(n) || ++nbFlat > nbHexesToSearch) return nbFlat;
					GHexes.version[n.x, n.y] = version;
					_bufferCoords.Add(n);
				}
			}
		}

		return nbHexesToSearch;
	}
	
	public Vector3 GetPositionOnGround(Vector3 posTarget, int2 coordsInContact)
	{
		return GetPositionOnGround(posTarget, coordsInContact, out Vector3 normal);
	}

	public Vector3 GetPositionOnGround(Vector3 posTarget, int2 coordsInContact, out Vector3 normal)
	{
		int2 coords = coordsInContact;
		// Picks the hex, among the contact hex and its neighbors, whose center is closest to the
		// target, comparing squared distances.
		float minSqrDist = (posTarget - GHexes.Pos(coordsInContact)).sqrMagnitude;
		int nbNei = GetNeighborsCoords(coords, _neis9, true);
		for (int i = 0; i < nbNei; i++)
		{
			Vector3 p = GHexes.Pos(_neis9[i]);
			float d = (posTarget - p).sqrMagnitude;
			if (d < minSqrDist)
			{
				coords = _neis9[i];
				minSqrDist = d;
			}
		}
		
		Vector3 center = GHexes.Pos(coords);
		Vector3 centerPlusUp = center+GHexes.UpVector(coords);
		// The vertical plane through the center, its up direction and the target cuts the neighbor
		// ring. Walking the ring, the first change from the positive side to the negative side
		// selects two consecutive neighbors, whose triangle with the center is used.
		var currentPlane = new Plane(center,centerPlusUp,posTarget);
		bool isPrevSideEven = false;
		Vector3 prevNPos = default;
		nbNei = GetNeighborsPos(coords,_neisPos,true);
		// Looping to nbNei+2 with i % nbNei revisits the first entries, so the last-to-first pair
		// is also tested. The first iteration cannot trigger because isPrevSideEven starts false.
		for (int i = 0; i < nbNei+2; i++)
		{
			Vector3 nPos = _neisPos[i%nbNei];
			bool isSideEven = currentPlane.GetSide(nPos);
			if (isPrevSideEven && !isSideEven)
			{
				currentPlane = new Plane(center,prevNPos,nPos);
				Ray r = new Ray(posTarget, GHexes.UpVector(coords));
				// The bool result is ignored. When the plane lies below the target, Unity sets
				// enter to a negative distance, so GetPoint still lands on the plane.
				currentPlane.Raycast(r, out float enter);
				Vector3 ret = r.GetPoint(enter);
				normal = -currentPlane.normal;
				return ret;
			}

			prevNPos = nPos;
			isPrevSideEven = isSideEven;
		}
		// No side change found: falls back to the hex center and its up vector.
		normal = GHexes.upVector[coords.x, coords.y];
		return center;
	}

	public int GetNeighborsPos(int2 a, Vector3[] neighbordsPos, bool contiguous_5_7 = false)
	{
		// Standard hexes read positions directly with the same six offsets as GetNeighborsCoords.
		// Other hexes go through GetNeighborsCoords, so the count may be 4, 5 or 7.
		if (GHexes.IsHexStandard(a))
		{
			int am0 = a.y % 2;
			int am1 = 1 - a.y % 2;
			neighbordsPos[0] = GHexes.pos[a.x + 1, a.y];
			neighbordsPos[1] = GHexes.pos[a.x + am0, a.y + 1];
			neighbordsPos[2] = GHexes.pos[a.x - am1, a.y + 1];
			neighbordsPos[3] = GHexes.pos[a.x - 1, a.y];
			neighbordsPos[4] = GHexes.pos[a.x - am1, a.y - 1];
			neighbordsPos[5] = GHexes.pos[a.x + am0, a.y - 1];
			return 6;
		}
		int nbNei = GetNeighborsCoords(a,_neis6, contiguous_5_7);
		for (int ni = 0; ni < nbNei; ni++)
			neighbordsPos[ni] =GHexes.Pos(_neis6[ni]);
		return nbNei;
	}

	public int GetNeighborsPosAbove(int2 a, Vector3[] neighborsPosAbove, int2[] neighborsCoords = null, bool contiguous_5_7 = false, float upOffset = 0, bool addWater = false)
	{
		// Coordinates go into the caller's array when one is given. With contiguous_5_7 false,
		// int2.negative entries map to Vector3.zero through GetPosAbove.
		int2[] n = neighborsCoords == null ? _neis7 : neighborsCoords;
		int nbNei = GetNeighborsCoords(a, n, contiguous_5_7);
		for (int ni = 0; ni < nbNei; ni++)
		{
			int2 c = n[ni];
			neighborsPosAbove[ni] = GetPosAbove(c, upOffset, addWater);
		}

		return nbNei;
	}

	public int2 FindInNeighbors(int2 coord,Func<int2,bool> func,bool includeItself=false,bool contiguous_5_7=false)
	{
		if (includeItself && func.Invoke(coord))
			return coord;
		int nb = GetNeighborsCoords(coord,_neis8,contiguous_5_7);
		for (int i = 0; i < nb; i++)
		{
			int2 n = _neis8[i];
			// Skips the int2.negative placeholders written when contiguous_5_7 is false.
			if (n.Positive && func.Invoke(n))
				return n;
		}

		return int2.negative;
	}
	
	public int GetNeighborsCoords(int2 a, int2[] neighborsCoords, bool contiguous_5_7 = false)
    {
    	// am0 is 1 on odd rows and am1 is 1 on even rows, so diagonals shift half a hex between
    	// rows. (5,4) gives (6,4),(5,5),(4,5),(4,4),(4,3),(5,3): east, the upper row, west, the
    	// lower row.
    	int am0 = a.y % 2;
    	int am1 = 1 - a.y % 2;
        neighborsCoords[0] = new int2(a.x + 1, a.y);				// endroit
        neighborsCoords[1] = new int2(a.x + am0, a.y + 1);			// nord OK
        neighborsCoords[2] = new int2(a.x - am1, a.y + 1);			// beta+1 sens alpha +
        neighborsCoords[3] = new int2(a.x - 1, a.y);				// envers
        neighborsCoords[4] = new int2(a.x - am1, a.y - 1);			// beta-1 sens alpha -
        neighborsCoords[5] = new int2(a.x + am0, a.y - 1);			// sud OK
        if (GHexes.IsHexStandard(a)) return 6;
    	
    	// sgn is +1 in the upper half and -1 in the lower half, so y - sgn steps toward the middle
    	// row and y + sgn away from it.
    	int slice = a.x / GWorld.sliceWidth;
    	int x = a.x % GWorld.sliceWidth;
    	int j2 = Mathf.Abs(a.y - GWorld.size.y/2);
    	int sgn = a.y >= GWorld.size.y/2 ? 1 : -1;
    	
    	bool even = a.y % 2 == 0;

    	// r_changed: this row's span is narrower than the next row toward the middle.
    	// r_large_cycle: it is wider than the next row outward. Edge hexes of such rows (even rows
    	// at the left edge, odd rows at the right) lack the standard six.
    	bool r_changed = j2 > 0 && GWorld.sliceRight[j2] - GWorld.sliceLeft[j2] < GWorld.sliceRight[j2-1] - GWorld.sliceLeft[j2-1];
    	bool r_large_cycle = j2 < GWorld.size.y / 2 && GWorld.sliceRight[j2] - GWorld.sliceLeft[j2] > GWorld.sliceRight[j2+1] - GWorld.sliceLeft[j2+1];
        bool left_ring = even && x == GWorld.sliceLeft[j2];
        bool right_ring = !even && x == GWorld.sliceRight[j2];

        int nbNei = 6;

		// Border of circular cycle
		if (r_changed && (left_ring | right_ring))
		{
			if (contiguous_5_7)
			{
				// Inserts a seventh neighbor two columns over in the row toward the middle,
				// shifting later entries to keep the ring order. The slot is 4 or 3 for a left
				// edge and 6 or 1 for a right edge, for sgn +1 or -1. If the row also narrows
				// outward, the count returns to 6, and in the upper half entry 1 is shifted out.
				int i = (int) (3.5f + (left_ring ? 0.5f : 2.5f) * sgn);
				for (int ii = 6; ii > i; ii--) neighborsCoords[ii] = neighborsCoords[ii - 1];
				neighborsCoords[i] = new int2(a.x + (left_ring ? -2 : 2), a.y - sgn);
				nbNei = 7;
				if (r_large_cycle)
				{
					nbNei = 6;
					if (sgn > 0) for (int ii = 1; ii < 6; ii++) neighborsCoords[ii] = neighborsCoords[ii + 1];
				}
			}
			else
			{
				// Here slots keep their directions: both outward neighbors become int2.negative
				// when the row narrows outward, and the inward diagonal on the edge side moves one
				// column.
				if (r_large_cycle)
				{
					neighborsCoords[3 - sgn * 2] = int2.negative;
					neighborsCoords[3 - sgn] = int2.negative;
					if (left_ring)
						neighborsCoords[3 + (sgn)].x -= 1;
					else if (right_ring) neighborsCoords[3 + sgn * 2].x += 1;
				}
				else if (left_ring)
				{
					neighborsCoords[3 + (sgn)].x -= 1;
				}
				else if (right_ring) neighborsCoords[3 + sgn * 2].x += 1;
			}
		}
		else if (r_large_cycle && (left_ring | right_ring))
		{
			if (contiguous_5_7)
			{
				// The two outward neighbors become one, straight out at (x, y + sgn), in slot 1
				// for sgn +1 or slot 4 for sgn -1, leaving five.
				int i = (int) (2.5f - sgn * 1.5f);
				for(int ii = i+1;ii<5;ii++) neighborsCoords[ii] = neighborsCoords[ii+1];
				neighborsCoords[i] = new int2(a.x, a.y + sgn);
				nbNei = 5;
			}
			else
			{
				neighborsCoords[3 - sgn * 2] = int2.negative;
				neighborsCoords[3 - sgn] = int2.negative;
			}
		}
		else if (j2 == GWorld.size.y/2)
		{

			// For the row where j2 equals size.y/2, both outward neighbors are removed: contiguous
			// mode shifts them out and returns four; otherwise their slots become int2.negative.
			if (contiguous_5_7)
			{
				for(int i = 1;sgn==1 && i<4;i++) neighborsCoords[i] = neighborsCoords[i + 2];
				return 4;
			}
			
			neighborsCoords[3 - sgn] = int2.negative;
			neighborsCoords[3 - 2 * sgn] = int2.negative;
		}

		// Wraps across slice seams using the neighbor row's span. With sliceWidth 10, slice 1, l 2
		// and r 7, x 18 (nx 8) becomes 22 and x 11 (nx 1) becomes 7.
		for (int i = 0; i < nbNei; i++)
		{
			if (neighborsCoords[i] == int2.negative) continue;
			int nj2 = Mathf.Abs(neighborsCoords[i].y - GWorld.size.y/2);
			if (nj2 < 0 || nj2 >= GWorld.sliceRight.Length)
				Debug.LogError("error in GetNeighborsCoords a="+a+" dir="+i+" b_dj="+nj2+" / "+GWorld.sliceRight.Length);
			int nx = neighborsCoords[i].x - slice * GWorld.sliceWidth;
			int r = GWorld.sliceRight[nj2];
			int l = GWorld.sliceLeft[nj2];
		
			if (nx > r)
			{
				neighborsCoords[i].x = GWorld.sliceWidth * SMisc.Mod(slice + 1, GWorld.nbSlices) + l + (nx - (r + 1));
			}
			else if (nx < l)
			{
				neighborsCoords[i].x = GWorld.sliceWidth * SMisc.Mod(slice - 1, GWorld.nbSlices) + r - (l - 1 - nx);
			}

		}

		return nbNei;
	}

	public void ApplyOnHexes(Action<int,int> action)
	{
		// Calls action(column, row) for rows rowsMin[i] through rowsMax[i] inclusive in every
		// column.
		for(int i=0;i<GWorld.size.x;i++)
			for (int j = GWorld.rowsMin[i]; j <= GWorld.rowsMax[i]; j++)
				action(i, j);
	}

	public void ApplyOnNeighbors(int2 coords, int range, bool includeItself, Action<int,int2,int> action, List<int2> bufferCoords = null,List<int> bufferIndices = null)
	{
		if (coords.Negative) return;
    	
		// When the default buffers are used, a callback must not call ApplyOnNeighbors again,
		// because that refills the list being iterated.
		List<int> rangeIndices = bufferIndices ?? _bufferRange;
		List<int2> neis = bufferCoords ?? _bufferCoords2;
		GetNeighborsCoordsRange(coords, range, includeItself, rangeIndices,neis);
		int r = 0;
		// r moves past each ring start, so the callback gets the ring distance. With [0,6,18],
		// indices 0-5 get 1 and 6-17 get 2; an included center gets 0. The final count entry keeps
		// r in bounds.
		for (int i = 0; i < neis.Count; i++)
		{
			while (i >= rangeIndices[r]) r++;
			action(i,neis[i],r);
		}
	}

	public void ApplyOnNeighbors(List<int2> coords, int range, bool includeItself, Action<int,int2,int> action)
	{
		// The distance passed is GHexes.pf_G as written by the multi-source search, with
		// _bufferCoords2 as its result list.
		GetNeighborsCoordsRange(coords, range, includeItself,_bufferCoords2);
		for(int i=0;i<_bufferCoords2.Count;i++)
			action(i,_bufferCoords2[i],(int) GHexes.pf_G[_bufferCoords2[i].x,_bufferCoords2[i].y]);
	}
}
