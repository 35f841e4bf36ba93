/*
 * Builds a cloud shell mesh from a coarse grid in which cell (i,j) samples world cell (10i,10j).
 * Each cell's vertex sits at worldRadius + CloudsAltitude along that hex's up vector.
 * mapCoordIndex maps grid cells to vertex indices, with -1 where no hex exists. Vertex colors
 * carry wind direction in r and g and cloud density in alpha. GenerateMesh must run before Update
 * or UpdateCloudColor, because both read mapCoordIndex and colors. Update fades the whole layer by
 * zoom, then refreshes alpha for a rolling range of columns each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SViewClouds : SSingleton<SViewClouds>
{
	float CloudsAltitude = 10f;
	bool active = true;
	Mesh mesh = new Mesh();
	List<Vector3> vertices = new List<Vector3>();
	List<int> indices = new List<int>();
	Color[] colors;
	int[,] mapCoordIndex;
	GameObject _goClouds;
	float _fadeT = 0f;

	public void Init()
	{
		_goClouds = GameObject.Find("Clouds");
	}

	public void DebugDrawTriangle(Color color, int index, float n)
	{
		// Reads the triangle whose last index sits at index-1, so index must be at least 3.
		if (indices[index - 1] >= vertices.Count || indices[index - 2] >= vertices.Count || indices[index - 3] >= vertices.Count)
			return;

		Vector3 a = vertices[indices[index - 1]];
		Vector3 b = vertices[indices[index - 2]];
		Vector3 c = vertices[indices[index - 3]];
		Vector3 center = (a + b + c) / 3;
		Vector3 ac = (center - a).normalized;
		Vector3 ab = (center - b).normalized;
		Vector3 ca = (center - c).normalized;

		// Only triangles whose first vertex has positive x and z are drawn.
		if (a.x > 0 && a.z > 0)
		{
			Debug.DrawLine(a + ac * n, b + ab * n, color, 10000f);
			Debug.DrawLine(b + ab * n, c + ca * n, color, 10000f);
			Debug.DrawLine(c + ca * n, a + ac * n, color, 10000f);
		}
	}

	/// <summary>
	/// Walks columns from one step away in the given direction, wrapping around, and returns the
	/// first one with a vertex. The start column itself is never tested. For example, with 36
	/// columns, x=35 and direction 1, the first w is (1+35+36)%36 = 0. If no column has a vertex,
	/// it returns -1 and int2.negative.
	/// </summary>
	public int GetNextValidColumnIndex(int2 coords, out int2 indexCoords, int direction = 1)
	{
		for (int j = 1; j < GWater.cloudsGridSize.x; j++)
		{
			int w = (j * direction + coords.x + GWater.cloudsGridSize.x) % GWater.cloudsGridSize.x;
			if (mapCoordIndex[w, coords.y] >= 0)
			{
				indexCoords.x = w;
				indexCoords.y = coords.y;
				return mapCoordIndex[w, coords.y];
			}
		}
		indexCoords = int2.negative;
		return -1;
	}

	/// <summary>
	/// Appends the three indices in argument order, which sets the winding.
	/// </summary>
	public void AddTriangle(int index1, int index2, int index3, Color color)
	{
		indices.Add(index1);
		indices.Add(index2);
		indices.Add(index3);
	}

	public Vector3 GetClosestVertex(int2 from, int2 to)
	{
		// The search runs in the destination's row, starting from the source column.
		from.y = to.y;
		int2 coord1;
		if (to.x >= from.x)
		{
			return vertices[GetNextValidColumnIndex(from, out coord1, 1)];
		}
		else
		{
			return vertices[GetNextValidColumnIndex(from, out coord1, -1)];
		}
	}

	// Wind directions can be very close to +-180, must count in negative direction as well
	bool IsAngleInAngleRange(float angleA, float angleB, float range)
	{
		// DeltaAngle gives the shortest signed difference, so 179 and -179 differ by 2, not 358.
		return Mathf.Abs(Mathf.DeltaAngle(angleA, angleB)) <= range;
	}

	/// <summary>
	/// The neighbor covers a 45-degree sector centered on neisAngle[nei]. If both edges lie within
	/// half the dispersion of the wind, the result is 1. If one does, it is partial. Take a
	/// 90-degree dispersion (half 45), wind 0 and neighbor center 45. The right edge at 22.5 is
	/// inside and the left edge at 67.5 is not, so the result is 1 - (67.5 % 45)/45 = 0.5.
	/// </summary>
	public float GetCloudNeiPercentageCovered(int y, int nei)
	{
		//Return value between 0-1 corresponding to the angle of wind hitting this neighbor
		//Wind is represented as a triangle with a central angle of dispersionAngle degrees
		float windSimplifiedAngle = GWater.windAngle[y];
		float neiCenterAngle = GWater.neisAngle[nei];
		float neiLeftAngle = neiCenterAngle + 45f / 2;
		float neiRightAngle = neiCenterAngle - 45f / 2;
		float windHalfAngle = GWater.dispersionAngle / 2;
		if (IsAngleInAngleRange(windSimplifiedAngle, neiRightAngle, windHalfAngle) && IsAngleInAngleRange(windSimplifiedAngle, neiLeftAngle, windHalfAngle))
		{
			return 1f;
		}
		else if (IsAngleInAngleRange(windSimplifiedAngle, neiRightAngle, windHalfAngle))
		{
			return 1f - Mathf.Abs(Mathf.DeltaAngle(windSimplifiedAngle, neiLeftAngle)) % windHalfAngle / 45f;
		}
		else if (IsAngleInAngleRange(windSimplifiedAngle, neiLeftAngle, windHalfAngle))
		{
			return 1f - Mathf.Abs(Mathf.DeltaAngle(windSimplifiedAngle, neiRightAngle)) % windHalfAngle / 45f;
		}
		return 0f;
	}

	void DebugDrawWindDirection(int2 coords)
	{
		//Draw a line indicating wind direction from center of cloud depiction
		int index = mapCoordIndex[coords.x, coords.y];
		Vector3 cloudPos = vertices[index];
		// The heading is a tangent perpendicular to the local up. The wind angle rotates it about
		// that up.
		Vector3 heading = Vector3.Cross(cloudPos.normalized, Vector3.up).normalized;
		Vector3 windDir = Quaternion.AngleAxis(GWater.windAngle[coords.y], cloudPos.normalized) * heading;
		Vector3 windDir1 = Quaternion.AngleAxis(GWater.windAngle[coords.y] + 20, cloudPos.normalized) * heading;
		Vector3 windDir2 = Quaternion.AngleAxis(GWater.windAngle[coords.y] + -20, cloudPos.normalized) * heading;
		Debug.DrawLine(cloudPos, cloudPos + windDir * 7, Color.blue, 10000f);
		Debug.DrawLine(cloudPos + windDir * 7, cloudPos + windDir1 * 5, Color.blue, 10000f);
		Debug.DrawLine(cloudPos + windDir * 7, cloudPos + windDir2 * 5, Color.blue, 10000f);
	}

	void DebugDrawDispersion(int2 coords)
	{
		//Draw lines indicating how the wind's dispersion averages directions for neighboring hexagons
		int index = mapCoordIndex[coords.x, coords.y];
		Vector3 cloudPos = vertices[index];
		Vector3 heading = Vector3.Cross(cloudPos.normalized, Vector3.up).normalized;
		Vector3 windDir1 = Quaternion.AngleAxis(GWater.windAngle[coords.y] - GWater.dispersionAngle / 2, cloudPos.normalized) * heading;
		Vector3 windDir2 = Quaternion.AngleAxis(GWater.windAngle[coords.y] + GWater.dispersionAngle / 2, cloudPos.normalized) * heading;
		Vector3 lastDispPos = windDir2;
		int numDivisions = 10;
		float arcLengthV = GWater.dispersionAngle / numDivisions;
		for (int i = 1; i < numDivisions; i++)
		{
			float angle = arcLengthV * i - (GWater.dispersionAngle / 2);
			Vector3 tempDir = Quaternion.AngleAxis(GWater.windAngle[coords.y] - angle, cloudPos.normalized) * heading;
			Debug.DrawLine(cloudPos + lastDispPos * 5, cloudPos + tempDir * 5, Color.green, 10000f);
			lastDispPos = tempDir;
		}
		Debug.DrawLine(cloudPos + lastDispPos * 5, cloudPos + windDir1 * 5, Color.green, 10000f);
		Debug.DrawLine(cloudPos, cloudPos + windDir1 * 5, Color.green, 10000f);
		Debug.DrawLine(cloudPos, cloudPos + windDir2 * 5, Color.green, 10000f);
	}

	void DebugDrawWind(int2 coords)
	{
		int index = mapCoordIndex[coords.x, coords.y];
		Vector3 cloudPos = vertices[index];
		Vector3 heading = Vector3.Cross(cloudPos.normalized, Vector3.up).normalized;
		// Draws only for clouds in the positive x, y and z octant.
		if (cloudPos.x > 0 && cloudPos.z > 0 && cloudPos.y > 0)
		{
			DebugDrawWindDirection(coords);
			DebugDrawDispersion(coords);
			//Loop thru winds and decide which ones hit the cloud at this cloudPos
			for (int i = 0; i < 8; i++)//Loop through neighbors
			{
				int2 neiInd = GWater.cloudsNeis[coords.x, coords.y, i];
				if (!neiInd.Negative)
				{
					float percentBetween = GetCloudNeiPercentageCovered(coords.y, i);
					Color c = new Color(percentBetween, 0, 1 - percentBetween);
					if (percentBetween > 0)
					{
						Vector3 windDir1 = Quaternion.AngleAxis(GWater.neisAngle[i] + 20, cloudPos.normalized) * heading * (3 * percentBetween);
						Vector3 windDir2 = Quaternion.AngleAxis(GWater.neisAngle[i] + -20, cloudPos.normalized) * heading * (3 * percentBetween);
						Debug.DrawLine(cloudPos, cloudPos + windDir1, c, 10000f);
						Debug.DrawLine(cloudPos, cloudPos + windDir2, c, 10000f);
						Debug.DrawLine(cloudPos + windDir1, cloudPos + windDir2, c, 10000f);
					}
				}
			}
		}
	}

	//Set Wind Vector in Red(x unit vector) and Green(y unit vector), remapped from -1..1 to 0..1
	public void SetWindDirection(int2 coords)
	{
		int index = mapCoordIndex[coords.x, coords.y];
		// Maps -1..1 to 0..1. A wind angle of 90 gives r = 0.5 and g = 1.
		colors[index].r = Mathf.Cos(Mathf.Deg2Rad * GWater.windAngle[coords.y]) * .5f + .5f;
		colors[index].g = Mathf.Sin(Mathf.Deg2Rad * GWater.windAngle[coords.y]) * .5f + .5f;
	}

	public void GenerateMesh()
	{
		// When inactive, the object is hidden and the existing mesh is kept.
		_goClouds.SetActive(active);

		if (active == false)
			return;

		indices.Clear();
		vertices.Clear();

		int index = 0;
		mapCoordIndex = new int[GWater.cloudsGridSize.x, GWater.cloudsGridSize.y];

		for (int j = 0; j < GWater.cloudsGridSize.y; j++)
		{
			for (int i = 0; i < GWater.cloudsGridSize.x; i++)
			{
				int2 coords = new int2(i * 10, j * 10);
				mapCoordIndex[i, j] = -1;
				if (GHexes.IsHex(coords))
				{
					vertices.Add(GHexes.upVector[coords.x, coords.y] * (CloudsAltitude + GWorld.worldRadius));
					mapCoordIndex[i, j] = index++;
				}
			}
		}

		// A new Color array starts all zero, so every alpha is 0 until set.
		colors = new Color[vertices.Count];


		// c and d are the next valid columns to the right in rows j and j+1, wrapping at the grid
		// edge.
		for (int j = 0; j < GWater.cloudsGridSize.y - 1; j++)
		{
			// Skip the last row (j == "max") because no triangle can be drawn upper

			for (int i = 0; i < GWater.cloudsGridSize.x; i++)
			{
				int a = mapCoordIndex[i, j];
				int b = mapCoordIndex[i, j + 1];
				int c, d;
				int2 cIdx, dIdx;
				c = GetNextValidColumnIndex(new int2(i, j), out cIdx, 1);
				d = GetNextValidColumnIndex(new int2(i, j + 1), out dIdx, 1);
				if (a >= 0 && b >= 0)
				{
					SetWindDirection(new int2(i, j));
					//Set alpha channel, color
					colors[mapCoordIndex[i, j]].a = GWater.cloudsGrid[i, j];

					// Rows above the middle split the quad along the other diagonal.
					if (j > GWater.cloudsGridSize.y / 2)
					{
						AddTriangle(a, b, c, Color.magenta);
						AddTriangle(d, c, b, Color.red);
					}
					else
					{
						AddTriangle(a, b, d, Color.green);
						AddTriangle(a, d, c, Color.blue);
					}
				}
				else if (b >= 0)
				{
					SetWindDirection(new int2(i, j + 1));
					AddTriangle(b, d, c, Color.yellow);
				}
				else if (a >= 0)
				{
					SetWindDirection(new int2(i, j));
					AddTriangle(a, d, c, Color.cyan);
				}
			}
		}

		// Colors are not uploaded here. Update and UpdateCloudColor push them with SetColors.
		mesh.SetVertices(vertices);
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		mesh.RecalculateNormals();
		_goClouds.GetComponent<MeshFilter>().mesh = mesh;
	}

	public void UpdateCloudColor(int2 coords, float clouds)
	{
		// Cells without a vertex (-1) are ignored.
		if (mapCoordIndex[coords.x, coords.y] < 0)
		{
			return;
		}

		Color c = colors[mapCoordIndex[coords.x, coords.y]];
		c.a = clouds;
		colors[mapCoordIndex[coords.x, coords.y]] = c;
		// Uploads the whole color array on every call.
		mesh.SetColors(colors);
	}

	public void Update()
	{
		if (active == false)
			return;

		GCamera.Zoom zoom = SCamera.Inst.GetZoom();
		// Enhanced view or zoom at or below RoadsSystem gives alpha 0. Zoom at or below
		// QuarterWorld gives 0.2, and anything else gives 1. The comparison uses the enum's
		// underlying order.
		float targetAlpha = SViewWorld.Inst.IsViewEnhanced || zoom <= GCamera.Zoom.RoadsSystem ? 0f : (zoom <= GCamera.Zoom.QuarterWorld ? .2f : 1f);

		if (GGame.isAnimalMode)
		{
			targetAlpha = 1f;
			_goClouds.transform.localScale = Vector3.one * 1.1f;
		}
		else
		{
			_goClouds.transform.localScale = Vector3.one;
		}

		// Fades in at 4 per second and out at 2 per second. A full fade from 0 to 1 takes 0.25 s,
		// and from 1 to 0 it takes 0.5 s.
		_fadeT = Mathf.Clamp01( Mathf.MoveTowards(_fadeT, targetAlpha, (targetAlpha > _fadeT ? 4 : 2) * Time.unscaledDeltaTime));
		Material rendMat = _goClouds.GetComponent<MeshRenderer>().material;
		rendMat.SetFloat("_Global_Alpha_Fading", Mathf.Clamp01(_fadeT));
		rendMat.SetFloat("_AnimalModeTimeScale", GGame.isAnimalMode ? .1f : 1f);
		// The object is disabled once fully faded, but the color refresh below still runs.
		_goClouds.SetActive(_fadeT > 0);

		SDebug.FPS_Start("- SViewClouds.Update()", 1);

		int2 gridSize = GWater.cloudsGridSize;

		(int, int) indexesInfo = SMisc.GetSimuLoopIndexes(GMain.simuPlanetTime_LastFrame, GMain.simuPlanetTime, 5f, gridSize.x);
		// Item1 is the starting column and Item2 is how many columns to refresh, taken with
		// wrap-around.
		int iIndexMin = indexesInfo.Item1;
		int iIndexMax = indexesInfo.Item2;
		
		for (int cptX = 0; cptX < iIndexMax; cptX++)
		{
			int i = (iIndexMin + cptX) % gridSize.x;
			for (int j = 0; j < GWater.cloudsGridSize.y; j++)
			{
				int2 coords = new int2(i * 10, j * 10);

				// Skips grid samples that fall outside the world.
				if (coords.x >= GWorld.size.x || coords.y >= GWorld.size.y)
					continue;

				if (GHexes.IsHex(coords) == false)
					continue;

				int index = mapCoordIndex[i, j];
				Color c = colors[index];
				c.a = Mathf.Clamp01(GWater.cloudsGrid[i, j]);
				// Alpha is forced to 0 where the wind angles of the rows above and below differ by
				// more than 45. For example, 10 and 80 differ by 70. The difference is plain
				// subtraction, so 170 and -170 count as 340.
				if (j > 1 && j < GWater.cloudsGridSize.y - 1)
				{
					float neighborDiff = Mathf.Abs(GWater.windAngle[j + 1] - GWater.windAngle[Mathf.Max(0, j - 1)]);
					if (neighborDiff > 45f)
					{
						c.a = 0f;
					}
				}
				colors[index] = c;
			}
		}
		mesh.SetColors(colors);

		SDebug.FPS_End();
	}
}
