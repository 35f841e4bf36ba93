using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class UIHex
{
	public MeshFilter meshRef;		// template: MeshFilter + MeshRenderer with a transparent vertex-colored material

	const float heightAbove = 0.04f;	// above the ground or the water
	const float borderWidth = 0.18f;	// outline width, fraction of the hex radius

	List<MeshFilter> _meshes = new List<MeshFilter>();
	List<Vector3> _vertices = new List<Vector3>();
	List<Color> _colors = new List<Color>();
	List<int> _triangles = new List<int>();
	HashSet<int2> _area = new HashSet<int2>();
	List<int2> _areaList = new List<int2>();
	int2[] _neis = new int2[8];
	Vector3[] _corners = new Vector3[8];

	public void SetActiveAllGO(bool state)
	{
		for (int i = 0; i < _meshes.Count; i++)
			_meshes[i].gameObject.SetActive(state);
	}

	// Outline of a hex (ringSize 1: of the hex and its neighbors, 7-hex buildings), filled with alpha * color alpha
	public void Generate(int2 coords, float alpha, CColor color, int index, int ringSize)
	{
		SetArea(coords, ringSize);
		if (alpha > 0)
			FillArea(WithAlpha(color.ColorLinear, alpha));
		OutlineArea(color.ColorLinear);
		End(index);
	}

	// Hex under something that is not on a hex center (an animal), height above the sea level
	public void Generate(Vector3 position, float alpha, CColor color, float height)
	{
		int2 coords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(position);
		Vector3 center = position.normalized * (GWorld.worldRadius + height);
		// The corners are built around the hex's own center, then turned to lie under the given
		// position.
		Quaternion rotation = Quaternion.FromToRotation(GHexes.upVector[coords.x, coords.y], position.normalized);
		int nb = GetCorners(coords, GWorld.worldRadius + height);
		for (int i = 0; i < nb; i++)
			_corners[i] = rotation * _corners[i];
		if (alpha > 0)
			AddFan(center, _corners, nb, 1f, WithAlpha(color.ColorLinear, alpha));
		for (int i = 0; i < nb; i++)
			AddEdge(center, _corners[(i + nb - 1) % nb], _corners[i], color.ColorLinear);
		End(0);
	}

	public void GenerateHexPlain(int2 coords, CColor color, int ringSize, int index)
	{
		SetArea(coords, ringSize);
		FillArea(color.ColorLinear);
		End(index);
	}

	// Hexes within range of coords, filled with the interior color, surrounded by the exterior color
	public void GenerateDepotRange(int2 coords, int range, CColor colorExterior, CColor colorInterior, int index)
	{
		SetArea(coords, range);
		FillArea(colorInterior.ColorLinear);
		OutlineArea(colorExterior.ColorLinear);
		End(index);
	}

	// A way hex: its center, joined to the neighbors where a way of a common type lies
	public void GenerateWay(int2 coords, CColor color, int index, CItem_Way way)
	{
		Color c = color.ColorLinear;
		float radius = Radius(coords, heightAbove);
		Vector3 center = GHexes.upVector[coords.x, coords.y] * radius;
		int nb = GetCorners(coords, radius);
		AddFan(center, _corners, nb, .4f, c);
		for (int i = 0; i < nb; i++)
		{
			if (way != null && way.HasCommonWayType(SSingleton<SWorld>.Inst.GetContent(_neis[i]) as CItem_Way))
			{
				Vector3 edgeMiddle = (_corners[(i + nb - 1) % nb] + _corners[i]) / 2;
				// The bar starts at 40%, the scale of the center fan, so it joins the fan's rim.
				AddBar(Vector3.Lerp(center, edgeMiddle, .4f), edgeMiddle, Vector3.Distance(center, _corners[i]) * .35f, c);
			}
		}
		End(index);
	}

	// Arrow across the hex, from its edge toward neighbor dirFrom to its edge toward neighbor dirTo
	public void GenerateDamPumpArrow(int2 coords, int dirFrom, int dirTo, CColor color, int index)
	{
		Color c = color.ColorLinear;
		float radius = Radius(coords, heightAbove);
		Vector3 center = GHexes.upVector[coords.x, coords.y] * radius;
		int nb = GetCorners(coords, radius);
		float hexRadius = Vector3.Distance(center, _corners[0]);
		// dirFrom and dirTo wrap modulo the corner count and must not be negative.
		Vector3 start = Vector3.Lerp(center, (_corners[(dirFrom + nb - 1) % nb] + _corners[dirFrom % nb]) / 2, .8f);
		Vector3 end = Vector3.Lerp(center, (_corners[(dirTo + nb - 1) % nb] + _corners[dirTo % nb]) / 2, .8f);
		Vector3 headBase = Vector3.Lerp(start, end, .6f);
		// This is tangent to the sphere and across the arrow, so the head is 0.7 hex radius wide.
		Vector3 side = Vector3.Cross(end - start, center).normalized * hexRadius * .35f;
		AddBar(start, headBase, hexRadius * .15f, c);
		AddTriangle(headBase + side, headBase - side, end, c);
		End(index);
	}

	// Terrain tool: each anchor hex shown at its target altitude, and the path joining the anchors
	public void GenerateTerrainPreview(List<(int2, float)> anchors, CColor colorOutline, CColor colorCenter, CColor colorPath)
	{
		for (int a = 0; a < anchors.Count; a++)
		{
			int2 coords = anchors[a].Item1;
			float radius = GWorld.worldRadius + anchors[a].Item2 + heightAbove;
			Vector3 center = GHexes.upVector[coords.x, coords.y] * radius;
			int nb = GetCorners(coords, radius);
			AddFan(center, _corners, nb, 1f, colorCenter.ColorLinear);
			for (int i = 0; i < nb; i++)
				AddEdge(center, _corners[(i + nb - 1) % nb], _corners[i], colorOutline.ColorLinear);
			if (a > 0)
			{
				int2 prev = anchors[a - 1].Item1;
				Vector3 prevCenter = GHexes.upVector[prev.x, prev.y] * (GWorld.worldRadius + anchors[a - 1].Item2 + heightAbove);
				AddBar(prevCenter, center, Vector3.Distance(center, _corners[0]) * .2f, colorPath.ColorLinear);
			}
		}
		End(0);
	}

	// ==================================================================================================== Mesh building

	static Color WithAlpha(Color c, float alpha)
	{
		c.a *= alpha;
		return c;
	}

	float Radius(int2 c, float height)
	{
		// Water depth is included so the overlay stays above the water surface.
		return GWorld.worldRadius + GHexes.altitude[c.x, c.y] + GHexes.water[c.x, c.y] + height;
	}

	// Corners of the hex at the given distance from the planet center, in _corners; neighbors in _neis
	int GetCorners(int2 c, float radius)
	{
		// The returned count must not exceed 8, the size of _neis and _corners.
		int nb = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neis, true);
		Vector3 up = GHexes.upVector[c.x, c.y];
		for (int i = 0; i < nb; i++)
		{
			int2 a = _neis[i], b = _neis[(i + 1) % nb];
			// Corner i is the normalized mean of this hex's up vector and those of neighbors i and
			// i+1, so the edge facing neighbor i runs from corner i-1 to corner i. This relies on
			// the neighbors being returned in order around the hex.
			_corners[i] = (up + GHexes.upVector[a.x, a.y] + GHexes.upVector[b.x, b.y]).normalized * radius;
		}
		return nb;
	}

	void SetArea(int2 coords, int ringSize)
	{
		_area.Clear();
		_areaList.Clear();
		_areaList.AddRange(SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, ringSize, true));
		// The list keeps the iteration order, and the set gives OutlineArea quick lookups.
		_area.UnionWith(_areaList);
	}

	void FillArea(Color color)
	{
		foreach (int2 c in _areaList)
		{
			float radius = Radius(c, heightAbove);
			int nb = GetCorners(c, radius);
			AddFan(GHexes.upVector[c.x, c.y] * radius, _corners, nb, 1f, color);
		}
	}

	// Edges between a hex of the area and a hex outside of it
	void OutlineArea(Color color)
	{
		foreach (int2 c in _areaList)
		{
			// The outline is drawn 0.005 above the fill so the two don't lie in the same surface.
			float radius = Radius(c, heightAbove + .005f);
			int nb = GetCorners(c, radius);
			Vector3 center = GHexes.upVector[c.x, c.y] * radius;
			for (int i = 0; i < nb; i++)
			{
				if (!_area.Contains(_neis[i]))
					AddEdge(center, _corners[(i + nb - 1) % nb], _corners[i], color);
			}
		}
	}

	void AddFan(Vector3 center, Vector3[] corners, int nb, float scale, Color color)
	{
		for (int i = 0; i < nb; i++)
			AddTriangle(center, Vector3.Lerp(center, corners[i], scale), Vector3.Lerp(center, corners[(i + 1) % nb], scale), color);
	}

	// Band along the edge p0-p1, inside the hex
	void AddEdge(Vector3 center, Vector3 p0, Vector3 p1, Color color)
	{
		Vector3 q0 = Vector3.Lerp(p0, center, borderWidth), q1 = Vector3.Lerp(p1, center, borderWidth);
		AddTriangle(p0, p1, q1, color);
		AddTriangle(p0, q1, q0, color);
	}

	void AddBar(Vector3 from, Vector3 to, float width, Color color)
	{
		Vector3 side = Vector3.Cross(to - from, from).normalized * width / 2;
		AddTriangle(from - side, from + side, to + side, color);
		AddTriangle(from - side, to + side, to - side, color);
	}

	// Facing outward of the planet (clockwise seen from above)
	void AddTriangle(Vector3 a, Vector3 b, Vector3 c, Color color)
	{
		// A triangle whose normal points toward the planet center has b and c swapped, so every
		// triangle faces outward. This assumes the planet center is the origin.
		if (Vector3.Dot(Vector3.Cross(b - a, c - a), a) < 0)
			(b, c) = (c, b);
		// Indices are added before the vertices, so the count is the index of the first new
		// vertex. Vertices are never shared between triangles.
		_triangles.Add(_vertices.Count);
		_triangles.Add(_vertices.Count + 1);
		_triangles.Add(_vertices.Count + 2);
		_vertices.Add(a);
		_vertices.Add(b);
		_vertices.Add(c);
		_colors.Add(color);
		_colors.Add(color);
		_colors.Add(color);
	}

	// The mesh built since the last End goes to the object of this index, which is shown
	void End(int index)
	{
		while (_meshes.Count <= index)
		{
			// The template is hidden before cloning, so the clones start hidden and the template
			// itself is never shown.
			meshRef.gameObject.SetActive(false);
			MeshFilter clone = Object.Instantiate(meshRef, meshRef.transform.parent);
			// Vertices are world positions around the planet center, so each clone must sit at the
			// origin unrotated.
			clone.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
			_meshes.Add(clone);
		}
		Mesh mesh = _meshes[index].mesh;
		mesh.Clear();
		mesh.SetVertices(_vertices);
		mesh.SetColors(_colors);
		mesh.SetTriangles(_triangles, 0);
		mesh.RecalculateBounds();
		_meshes[index].gameObject.SetActive(true);

		// The buffers are emptied here only, so every build must end with End or its triangles go
		// into the next mesh.
		_vertices.Clear();
		_colors.Clear();
		_triangles.Clear();
	}
}
