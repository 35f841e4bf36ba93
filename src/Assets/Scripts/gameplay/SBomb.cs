/*
 * SBomb picks a target hex for a bomb, flies bomb models along a cubic Bezier toward it, and on
 * arrival either bursts on a shield or digs a crater that kills city population and reshapes
 * terrain; it also drives the fade of the shield and laser materials. FindBestCoords chooses the
 * target, BombCoords launches a bomb, and Update moves every bomb each frame and routes it to
 * Explode and, on ground impact, CreateExplosionPit. Init must run before Update, because Update
 * writes to the materials that Init clones. SCities holds city bookkeeping: periodic city updates,
 * water routing to clouds, naming, adding and deleting cities, a flood-fill test for new city
 * sites, a breadth-first distance field from city centers, and placement of city hex models. Both
 * flood fills take a fresh value from GWorld.hexesVersionCounter, so they can mark visited hexes
 * without clearing the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Object;

[MoonSharp.Interpreter.MoonSharpUserData]
public class SBomb : SSingleton<SBomb>
{
	/// <summary>
	/// One bomb in flight; Update recomputes its position every frame from t and the four Bezier
	/// points.
	/// </summary>
	public class Bomb
	{
		public float speed;
		/// <summary>
		/// Flight progress, advanced by deltaTime/20, so a bomb reaches 1 and lands 20 seconds
		/// after launch.
		/// </summary>
		public float t;
		public Vector3 direction;
		public GameObject model;
		/// <summary>
		/// Target hex; Explode overwrites it with int2.negative, which Update uses as the mark to
		/// drop the bomb from the list.
		/// </summary>
		public int2 objectiveCoords;
		/// <summary>
		/// Inner Bezier control points: A lies horizontally from the spawn point along -right, and
		/// B sits above the target along its up vector, so the path leaves sideways and arrives
		/// moving straight down.
		/// </summary>
		public Vector3 controlPointA, controlPointB;
		public Vector3 startingPoint;
		public ParticleSystem trail;
	}

	public static CAssetModel assetBombModel;
	public static CAssetModel assetFxBombTrail;
	public static CItem_ContentShield contentShield;

	/// <summary>
	/// Added to speed per second of frame time.
	/// </summary>
	public float acceleration = 4.81f;
	/// <summary>
	/// Radius in hexes of the crater and of the area scored by FindBestCoords; also the scale of
	/// the explosion effect.
	/// </summary>
	public int destructionRange = 12;
	/// <summary>
	/// Distance from the target along up+right at which bombs spawn; half of it sets the control
	/// point offsets.
	/// </summary>
	public int altitudeBombSpawn = 1000;

	public Material shieldMaterial { get; private set; }
	public Material laserMaterial { get; private set; }

	/// <summary>
	/// Changed only through UpdateShieldList, which keeps each coordinate at most once.
	/// </summary>
	public List<int2> shieldsCoords = new();
	/// <summary>
	/// Update reads this to keep shields visible and then resets it to false, so a caller must set
	/// it again every frame to hold them visible.
	/// </summary>
	public bool shieldVisibleLastFrame = false;

	public float lastBombTime = 0f;
	private List<Bomb> bombs = new();

	private int2[] neis = new int2[7];
	private float visibility = 0;
	private float bombImpactVisibility;
	/// <summary>
	/// Buffer handed to GetNeighboorsCoordsCircle; the returned list is stored back, so
	/// FindBestCoords and CreateExplosionPit share it.
	/// </summary>
	private List<int2> openTiles = new();

	private ParticleSystem fxBombTrail;
	private ParticleSystem.EmitParams emitParams;

	/// <summary>
	/// Adding a coordinate already present, or removing one that is absent, only logs an error and
	/// leaves the list unchanged.
	/// </summary>
	public void UpdateShieldList(int2 coords, bool isAdded) {
		if (isAdded) {
			if (!shieldsCoords.Contains(coords))
				shieldsCoords.Add(coords);
			else
				Debug.LogError("Shield already in list");
		} else if (!isAdded) {
			if (shieldsCoords.Contains(coords))
				shieldsCoords.Remove(coords);
			else
				Debug.LogError("Shield not in list");
		}
	}

	/// <summary>
	/// Picks the city with the most unshielded hexes, then tries 1000 random probes for the circle
	/// whose damage best matches a wanted kill of 100000 people while sparing protected buildings,
	/// factories and roads.
	/// </summary>
	public int2 FindBestCoords()
	{
		float t0 = Time.realtimeSinceStartup;
		CCity notFullyProtectedBiggestNBCity = null;
		List<int2> notFullyProtectedBiggestNBCity_unprotectedHexes = null;
		CCity biggestCity = null;
		for (int c = 0; c < GGame.cities.Count; c++) {
			CCity city = GGame.cities[c];
			List<int2> unprotectedHexes = new();
			for (int h = 0; h < city.hexes.Count; h++) {
				if (!GHexes.HasFlag(city.hexes[h], GHexes.Flag.IsHexProtectedByShield))
					unprotectedHexes.Add(city.hexes[h]);
			}
			// Strict comparison keeps the earlier city when two have the same count of unprotected
			// hexes.
			if (unprotectedHexes.Count > 0 && (notFullyProtectedBiggestNBCity == null || unprotectedHexes.Count > notFullyProtectedBiggestNBCity_unprotectedHexes.Count)) {
				notFullyProtectedBiggestNBCity = city;
				notFullyProtectedBiggestNBCity_unprotectedHexes = unprotectedHexes;
			}
			if (biggestCity == null || biggestCity.population < GGame.cities[c].population)
				biggestCity = GGame.cities[c];
			Debug.Log("\tCity "+ c +"  unprotectedHex=" + unprotectedHexes.Count + " pop="+ GGame.cities[c].population + " => city=" + (notFullyProtectedBiggestNBCity?.cityId) + " biggestCity=" + (biggestCity?.cityId));
		}
		float t1 = Time.realtimeSinceStartup;
		// No city has an unshielded hex, so a random hex of the most populous city is returned.
		if (notFullyProtectedBiggestNBCity == null) {
			Debug.Log("- SBomb: All cities protected. biggestCity="+biggestCity.cityId + " time=" + (1000f * (t1-t0))+ "ms");
			return biggestCity.hexes[Random.Range(0, biggestCity.hexes.Count)];
		}

		float wantedPopKill = 100000f;
		int2 bestCoord = notFullyProtectedBiggestNBCity.center;
		float bestScore = float.MaxValue;

		// Below 200000 people, a circle of radius twice destructionRange around the center is
		// added, so probes can also land around the city and not only on its hexes.
		if (notFullyProtectedBiggestNBCity.population < wantedPopKill * 2f) {
			Debug.Log("- SBomb.FindBestCoords: Small population, extends the city area");
			notFullyProtectedBiggestNBCity_unprotectedHexes.AddRange(SSingleton<SWorld>.Inst.GetNeighboorsCoordsCircle(notFullyProtectedBiggestNBCity.center, destructionRange * 2));
		}
		// Shielded hexes are stripped again here because the added circle can contain them.
		notFullyProtectedBiggestNBCity_unprotectedHexes.RemoveAll((x) => GHexes.HasFlag(x, GHexes.Flag.IsHexProtectedByShield));

		Debug.Log("- SBomb.FindBestCoords: hexesToSearch.Count=" + notFullyProtectedBiggestNBCity_unprotectedHexes.Count);
		for (int i = 0; i < 1000; i ++)
		{
			int2 c0 = notFullyProtectedBiggestNBCity_unprotectedHexes[Random.Range(0, notFullyProtectedBiggestNBCity_unprotectedHexes.Count)];
			// Each probe counts the unshielded, occupied hexes within destructionRange of the
			// sampled hex.
			openTiles = SSingleton<SWorld>.Inst.GetNeighboorsCoordsCircle(c0, destructionRange, openTiles);

			int nbCity = 0, nbForbidBuilding = 0, nbFactory = 0, nbWay = 0;
			for (int j = 0; j < openTiles.Count; j++)
			{
                CItem_Content c = SSingleton<SWorld>.Inst.GetContent( openTiles[j]);
                if (GHexes.HasFlag(openTiles[j], GHexes.Flag.IsHexProtectedByShield) || c == null)
					continue;
                if (c is CItem_ContentCity)
					nbCity++;
				else if (c.preventDestroy)
					nbForbidBuilding++;
				else if (c is CItem_ContentFactory || c is CItem_ContentDepot || c is CItem_WayStop)
					nbFactory++;
				else if (c is CItem_Way || c is CItem_WayCross)
					nbWay++;
			}

			// minimize what does not matter (not a city nor a forbid zone)
			// maximize what matters
			int popKilled = (int)((double)notFullyProtectedBiggestNBCity.population - notFullyProtectedBiggestNBCity.GetNbPopTargetRaw(notFullyProtectedBiggestNBCity.hexes.Count - nbCity));
			// popKilled is the current population minus the raw population target of the city with
			// nbCity fewer hexes. Lower scores are better: a protected building costs 100000, a
			// factory, depot or stop 3000, a road 200, and the kill is penalised only beyond 10000
			// either side of the goal. Example: 2 factories, 5 roads and 125000 killed give
			// 6000+1000+15000=22000.
			float score = nbForbidBuilding * 100000 + nbFactory * 3000 + nbWay * 200 + Mathf.Max(0f, Mathf.Abs(popKilled - wantedPopKill) - 10000f);
			// Strict less-than keeps the first probe among equal scores.
			if (score < bestScore) {
				bestScore = score;
				bestCoord = c0;
				Debug.Log($"-\t try {i} at {c0}:\t score={score}" + $" popKilled={popKilled} (obj={wantedPopKill} scorePop={Mathf.Max(0f, Mathf.Abs(popKilled - wantedPopKill) - 10000f)} nbHexCity={nbCity})\t nbForbid={nbForbidBuilding}\t nbFact={nbFactory}\t nbWays={nbWay}");
			}
		}
		if( GHexes.HasFlag(bestCoord, GHexes.Flag.IsHexProtectedByShield)) {
			Debug.LogError("- No bomb coord was found");
		}
		Debug.Log("-SBomb: best coord="+ bestCoord +" bestScore=" + bestScore + " found in " + (1000f*(Time.realtimeSinceStartup-t0)).ToString() + "ms(preparation=" + (1000f * (t1 - t0)).ToString() + "ms)");

		return bestCoord;
	}

	/// <summary>
	/// Spawns the bomb at altitudeBombSpawn along up+right from the target. The end tangents of a
	/// cubic Bezier point toward the neighbouring control points, which gives the sideways start
	/// and the vertical arrival.
	/// </summary>
	public Bomb BombCoords(int2 coords)
	{
		Vector3 upVector = GHexes.UpVector(coords);
		Vector3 rightVector = CItem_ContentCable.GetRightVector(coords);
		Vector3 pos = GHexes.Pos(coords);
		Vector3 startingPoint = pos + (upVector + rightVector) * altitudeBombSpawn;
		bombs.Add(new Bomb
		{
			objectiveCoords = coords,
			speed = 50f,
			model = Instantiate(assetBombModel.Asset, startingPoint, Quaternion.identity),
			direction = -(upVector + rightVector).normalized,
			startingPoint = startingPoint,
			controlPointA = startingPoint - rightVector * altitudeBombSpawn / 2f,
			controlPointB = pos + upVector * altitudeBombSpawn / 2f,
			trail = Instantiate(assetFxBombTrail.Asset, startingPoint, Quaternion.identity).GetComponent<ParticleSystem>()
		});
		// The new bomb is the element just added at the end.
		return bombs[^1];
	}

	/// <summary>
	/// The shield and laser materials are copies of the shared materials on the shield model's
	/// first two children, so the values Update sets change these copies, not the asset's own
	/// materials.
	/// </summary>
	public void Init()
	{
		fxBombTrail = Instantiate(assetFxBombTrail.Asset).GetComponent<ParticleSystem>();

		Transform shieldModels = contentShield.modelGlobal.Asset.transform;
		shieldMaterial = Instantiate(shieldModels.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial);
		laserMaterial = Instantiate(shieldModels.GetChild(1).GetComponent<LineRenderer>().sharedMaterial);
	}

	/// <summary>
	/// Clears the timer and the shield list; bombs already in flight are kept.
	/// </summary>
	public void Reset()
	{
		lastBombTime = 0;
		shieldsCoords.Clear();
	}

	public void Update()
	{
		for(int i = 0; i < bombs.Count; i++)
		{
			Bomb cBomb = bombs[i];
			cBomb.t += Time.deltaTime / 20f;

			// Raw progress is remapped through the scene's bomb curve, which sets the easing along
			// the path.
			float t = SSceneSingleton<SScene3D>.Inst.bomb.Evaluate(cBomb.t);

			Vector3 oldPos = cBomb.model.transform.position;
			Vector3 objectPosition = GHexes.Pos(cBomb.objectiveCoords);
			cBomb.model.transform.position = SMisc.Bezier(cBomb.startingPoint, cBomb.controlPointA, cBomb.controlPointB, objectPosition, t);
			// Draws the whole path as 100 red debug segments, shown only in the editor.
			for(int a = 0; a < 100; ++a)
			{
				Vector3 crv0 = SMisc.Bezier(cBomb.startingPoint, cBomb.controlPointA, cBomb.controlPointB, objectPosition, a / 100f);
				Vector3 crv1 = SMisc.Bezier(cBomb.startingPoint, cBomb.controlPointA, cBomb.controlPointB, objectPosition, (a + 1) / 100f);
				Debug.DrawLine(crv0, crv1, Color.red);
			}
			// The model's up axis points back along its motion, from the new position to the old
			// one; the trail faces the same way and sits one unit behind.
			cBomb.model.transform.up = (oldPos - cBomb.model.transform.position).normalized;

			cBomb.trail.transform.forward = cBomb.model.transform.up;
			cBomb.trail.transform.position = cBomb.model.transform.position + cBomb.trail.transform.forward * 1f;
			emitParams.position = cBomb.model.transform.position;

			cBomb.speed += acceleration * Time.deltaTime;

			// Air burst: the raycast toward the target hits no collider and the target hex is
			// shielded, so the bomb explodes where it is and the shield impact glow restarts at 1.
			// Otherwise it lands once t reaches 1, and the crater is dug before the explosion
			// effect spawns.
			if (!Physics.Raycast(cBomb.model.transform.position, objectPosition - cBomb.model.transform.position, out RaycastHit hit) && GHexes.HasFlag(cBomb.objectiveCoords, GHexes.Flag.IsHexProtectedByShield))
			{
				Debug.Log($"- Bomb hit shield {GHexes.HasFlag(cBomb.objectiveCoords, GHexes.Flag.IsHexProtectedByShield)}");
				GAudio.missileExplosionShield?.Play(int2.negative);
				Explode(cBomb.model.transform.position, cBomb.model.transform.up, cBomb);
				bombImpactVisibility = 1f;
			}
			else if (cBomb.t >= 1f) {
				Debug.Log($"- Bomb hit ground {GHexes.HasFlag(cBomb.objectiveCoords, GHexes.Flag.IsHexProtectedByShield)}");
				GAudio.missileExplosionGround?.Play(int2.negative);
				CreateExplosionPit(cBomb.objectiveCoords);
				Explode(objectPosition, GHexes.UpVector(cBomb.objectiveCoords), cBomb);
			}
		}

		// Drops bombs that exploded this frame, which Explode marked with int2.negative.
		bombs.RemoveAll((x) => x.objectiveCoords == int2.negative);

		bool shieldSelected = false;
		for (int j = 0; j < SSingleton<SSelection>.Inst.selection.Count; j++) {
			if (SSingleton<SSelection>.Inst.selection[j].item is CItem_ContentShield) {
				shieldSelected = true;
				break;
			}
		}
		
		// Shields stay visible while one was flagged last frame, a shield is selected or picked in
		// the HUD bar, or any bomb is airborne.
		int visible = (shieldVisibleLastFrame || shieldSelected || GSceneHud.itemInBarSelected is CItem_ContentShield || bombs.Count > 0) ? 1 : 0;
		shieldVisibleLastFrame = false;
		// Moves at one unit per second, so a full fade takes one second; the impact glow below
		// decays at the same rate.
		visibility = Mathf.MoveTowards(visibility, visible, Time.deltaTime);

		bombImpactVisibility = Mathf.Clamp01(bombImpactVisibility - Time.deltaTime);
		// Only the first bomb's position is passed to the shield shader.
		shieldMaterial.SetVector("_BombPosition", bombs.Count > 0 ? bombs[0].model.transform.position : Vector3.zero);
		shieldMaterial.SetFloat("_IsBomb", bombImpactVisibility);
		shieldMaterial.SetFloat("_GlobalAlpha", visibility);
        laserMaterial.SetFloat("_GlobalAlpha", visibility);
    }

    /// <summary>
    /// Every unshielded city hex within destructionRange loses its people; hexes closer than dist05
    /// in world distance also lose their content and have their altitude changed.
    /// </summary>
    public void CreateExplosionPit(int2 center)
    {
        openTiles = SSingleton<SWorld>.Inst.GetNeighboorsCoordsCircle(center, destructionRange, openTiles);
        Debug.Log($"- Bomb: CreateExplosionPit center={center} openTiles.Count={openTiles.Count}");

		Vector3 centerPos = GHexes.Pos(center);
		// With destructionRange 12, dist05 is 12-4=8.
		int dist05 = destructionRange - destructionRange / 3, dist08 = dist05 + 1;

        double popKilled = 0;
		int nbHexCity = 0;
        for (int i = 0; i < openTiles.Count; i++)
        {
			if (GHexes.HasFlag(openTiles[i], GHexes.Flag.IsHexProtectedByShield))
				continue;

			int2 c = openTiles[i];
            CItem_Content content = SSingleton<SWorld>.Inst.GetContent(c);
			if(content is CItem_ContentCity cityContent) {
				nbHexCity++;
				// City ids index GGame.cities, which DeleteCity keeps in step by renumbering.
				popKilled += GGame.cities[cityContent.dataCityID.GetValue(c)].KillPeopleAndRemoveHex(c);
			}

            float distToCenter = Vector3.Distance(centerPos, GHexes.Pos(c));
			if (distToCenter < dist05)
            {
				if( content != null)
					content.Destroy(c, true, false);

				float r = distToCenter / dist05;
				float alt = (r*r-1f)*.8f + 0.45f;
				const float a = 0.8f;
				if( r < -a || r > a)
						alt = -Mathf.Abs(r*a) + a;
				// Mathf.Lerp clamps its factor, so the offset is scaled by a value from 3 to 5
				// taken from the hex coordinates.
				GHexes.altitude[c.x, c.y] += alt * Mathf.Lerp(3f, 5f, SMisc.Random(c.x, c.y, 0, 0));
				SSingleton<SWorld_Generation>.Inst.Recompute1Hex_PosFromAltitude(c);
			}
        }

        // Second pass: altitude data and views refresh only after every altitude in the pit has
        // its final value, so each recompute sees the finished crater.
        for (int i = 0; i < openTiles.Count; i++)
        {
            int2 c = openTiles[i];
			if (GHexes.HasFlag(c, GHexes.Flag.IsHexProtectedByShield))
				continue;
			float distToCenter = Vector3.Distance(centerPos, GHexes.Pos(c));
			if (distToCenter < dist05) {
                SSingleton<SWorld_Generation>.Inst.Recompute1Hex_AltitudeData(c, true, true);
				SSingleton<SViewArea>.Inst.OnChangeHex(c, SViewArea.FlagsUpdate.TextureAlt | SViewArea.FlagsUpdate.TransformTexturePos | SViewArea.FlagsUpdate.TextureMountainMask | SViewArea.FlagsUpdate.Normal | SViewArea.FlagsUpdate.Roads);
				SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(c);
				SSingleton<SViewWorld>.Inst.OnAltitudeTxChange(c);
				SSingleton<SViewWater>.Inst.UpdateWaterAltitudeChanged(c);
			}
        }

		// Running total across all bombs; any kill unlocks the first achievement, and a total of
		// one million unlocks the second.
		GGame.statBombedPop += (long)popKilled;
        if (GGame.statBombedPop > 0)
            GAchievements.ach_shield_failed.SetAchievement();
		if (GGame.statBombedPop >= 1000000)
			GAchievements.ach_shield_multifailed.SetAchievement();

		GAchievements.stat_killed_pop.SetStat(GGame.statBombedPop);
		SStore.Inst.UploadStats();

		Debug.Log($"- Bomb: population killed: {(int)popKilled}, nbHexCity:{nbHexCity}, total pop killed: {GGame.statBombedPop}");
	}

	/// <summary>
	/// The trail is stopped, not destroyed. The explosion is scaled by destructionRange on itself
	/// and on each direct child, the bomb is marked finished, and the blast's simulation time goes
	/// to lastBombTime.
	/// </summary>
	private void Explode(Vector3 pos, Vector3 up, Bomb bomb)
	{
		bomb.trail.Stop();
		GameObject expl = Instantiate(SSceneSingleton<SScene3D>.Inst.fxBombExplosion, GScene3D.fxParentGO);
		expl.transform.localScale = Vector3.one * destructionRange;
		expl.transform.position = pos;
		expl.transform.up = up;
		for (int p = 0; p < expl.transform.childCount; p++)
			expl.transform.GetChild(p).localScale = Vector3.one * destructionRange;
		bomb.objectiveCoords = int2.negative;
		Destroy(bomb.model);
		lastBombTime = (float)GMain.simuUnitsTime;
	}
}



public class SCities : SSingleton<SCities>
{
	/// <summary>
	/// Filled by ComputeDistanceFromCities with the hop distance of every 1000th hex taken from its
	/// queue.
	/// </summary>
	public List<int> distFromCityPer1000Hexes { get; private set; } = new List<int>();

	private Queue<int2> _openList = new Queue<int2>();
	private int2[] _neis = new int2[7];

	/// <summary>
	/// Logical AND over all cities; true when there are none.
	/// </summary>
	public bool AreCitiesProtected() {
		bool r = true;
		for (int i = 0; i < GGame.cities.Count; i++) {
			r &= GGame.cities[i].isFullyProtected;
		}
		return r;
	}

	public void Update()
	{
		SDebug.FPS_Start("- SCities.Update()", 1);
		// City logic runs only when CheckSimuUnitsTime(1f) reports true; the water transfer below
		// runs every frame.
		if (SMisc.CheckSimuUnitsTime(1f)) {
			for (int c = 0; c < GGame.cities.Count; c++)
				GGame.cities[c].Update1s();
		}
		
		// Accumulate water to be transport to clouds
        for (int c = 0; c < GGame.cities.Count; c++) {
			CCity city = GGame.cities[c];
			// Pumped water is split by population share into the cloud cell that holds the city
			// center, each cell covering 10 by 10 hexes. Example: 10 units pumped and a city of
			// 3000 out of 10000 at (57,23) add 3 to cell (5,2).
			GWater.cloudsGrid[city.center.x / 10, city.center.y / 10] += (float)(GWater.waterPumped * city.population / GGame.population);
		}
		// Reset, so each frame distributes only newly pumped water.
		GWater.waterPumped = 0;
		SDebug.FPS_End();
	}

	public string GetFreeCityName() {
		string newCityName = null;
		// Up to 100 random picks; if every pick is taken, the last one is returned even though it
		// repeats a name.
		for (int k = 0; k < 100; k++) {
			newCityName = "New " + GGame.cityNames[Random.Range(0, GGame.cityNames.Length)];
			if (GGame.cities.Find((x) => x.name == newCityName) == null)
				break;
		}
		return newCityName;
	}

	/// <summary>
	/// After removal, the remaining cities get ids equal to their new list index, because other
	/// code indexes GGame.cities by id.
	/// </summary>
	public void DeleteCity(CCity city, bool spawnDead = false) {
		foreach (int2 c in city.hexes)
			city.RemoveHex(c, spawnDead);
		GGame.cities.Remove(city);
		for (int i = 0; i < GGame.cities.Count; i++)
			GGame.cities[i].UpdateCityId(i);
		SSingleton<SGame>.Inst.RemoveLandmark(city);
	}

	public void AddCity(int2 coords) {
		// The new id is the current count, which is the city's index once added.
		CCity newCity = new CCity(GGame.cities.Count, coords);
		GGame.cities.Add(newCity);
		SSingleton<SGame>.Inst.AddLandmarkIFN(newCity);
	}

	/// <summary>
	/// Accepts the site when a breadth-first fill from center dequeues more than MAX_SEARCH hexes
	/// without meeting a mountain before it first passes the distToMountains radius. itProgress01
	/// loosens every test: at 0.5 the city and mountain distances are halved and MAX_SEARCH is
	/// 125000.
	/// </summary>
	public bool TryGenerateCity(float itProgress01, int2 center, float altitudeMin, float distToPoles, float distToLeftRight, int distToMountains, float distToOtherCities)
	{
		int2 size = GWorld.size;
		float itProgressInv01 = 1.0f - itProgress01;

		if (SSingleton<SWorld>.Inst.GetGround(center) is not CItem_GroundDirt || GHexes.altitude[center.x, center.y] < altitudeMin || center.y < distToPoles || center.y > size.y - distToPoles || center.x < distToLeftRight || center.x > size.x - distToLeftRight)
			return false;

		for (int c = 0; c < GGame.cities.Count; c++)
		{
			if ((GHexes.Pos(GGame.cities[c].center) - GHexes.Pos(center)).magnitude < distToOtherCities * itProgressInv01)
				return false;
		}

		int MAX_SEARCH = (int)(250000f * itProgressInv01);
		int nb = 0;
		bool foundLimits = false;

		// Incrementing the shared counter gives a fresh mark, so stamps left by earlier searches
		// count as unvisited without clearing the grid.
		int usedVersion = ++GWorld.hexesVersionCounter;
		GHexes.version[center.x, center.y] = usedVersion;

		Vector3 centerPos = GHexes.Pos(center);

		_openList.Clear();
		_openList.Enqueue(center);

		for (int i = 0; ; i++)
		{
			// The region ran out before MAX_SEARCH hexes, so the site is rejected.
			if (_openList.Count == 0)
				return false;

			int2 current = _openList.Dequeue();
			if (nb++ > MAX_SEARCH)
				break;

			bool isCurrentMountain = GHexes.IsMountain(current);

			if (!foundLimits)
			{
				if ((GHexes.Pos(current) - centerPos).magnitude > distToMountains * itProgressInv01)
					foundLimits = true;

				if (isCurrentMountain)
					return false;
			}

			// Once past the limit, mountains and low hexes are dequeued and counted but not
			// expanded.
			if (isCurrentMountain || GHexes.altitude[current.x, current.y] < altitudeMin)
				continue;

			int nCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(current, _neis);
			for (int j = 0; j < nCount; j++)
			{
				int2 next = _neis[j];
				if (next == int2.negative || GHexes.version[next.x, next.y] == usedVersion)
					continue;

				GHexes.version[next.x, next.y] = usedVersion;
				_openList.Enqueue(next);
			}
		}

		return true;
	}

	/// <summary>
	/// Multi-source breadth-first fill from city centers, or from the most populous one only. It
	/// writes the hop distance to pf_G and the source city id to pf_ParentDir, so each hex belongs
	/// to the center that reached it first.
	/// </summary>
	public void ComputeDistanceFromCities(float altitudeOceans = 2f, bool onlyFromBiggestCity = false)
	{
		int usedVersion = ++GWorld.hexesVersionCounter;

		_openList.Clear();

		distFromCityPer1000Hexes.Clear();
		int step = 1000;

		CCity biggestCity = null;
		foreach (CCity city in GGame.cities) {
			if (biggestCity == null || city.population > biggestCity.population)
				biggestCity = city;
		}

		foreach (CCity city in GGame.cities)
		{
			if (onlyFromBiggestCity && city != biggestCity)
				continue;

			_openList.Enqueue(city.center);
			GHexes.pf_G[city.center.x, city.center.y] = 0f;
			GHexes.pf_ParentDir[city.center.x, city.center.y] = (byte)city.cityId;
		}

		for (int i = 0; i < 10000000 && _openList.Count > 0; i++)
		{
			int2 current = _openList.Dequeue();
			// Mountains get a distance when enqueued but never pass it on.
			if (GHexes.IsMountain(current))
				continue;

			float dist = GHexes.pf_G[current.x, current.y];
			byte fromCityId = GHexes.pf_ParentDir[current.x, current.y];

			// Ocean hexes spread only into ocean, so land can reach the sea but the fill never
			// crosses water to other land.
			bool isCurrentOcean = GHexes.altitude[current.x, current.y] < altitudeOceans;

			// True when i+1 is a multiple of 1000, at i = 999, 1999 and so on; an iteration
			// skipped by the mountain check records nothing.
			if ((i + 1) / step > i / step)
				distFromCityPer1000Hexes.Add((int)dist);

			int nCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(current, _neis);
			for (int j = 0; j < nCount; j++)
			{
				int2 next = _neis[j];
				if (next == int2.negative || GHexes.version[next.x, next.y] == usedVersion || (isCurrentOcean && GHexes.altitude[next.x, next.y] >= altitudeOceans))
					continue;

				GHexes.version[next.x, next.y] = usedVersion;
				GHexes.pf_G[next.x, next.y] = dist + 1;
				GHexes.pf_ParentDir[next.x, next.y] = fromCityId;
				_openList.Enqueue(next);
			}
		}
	}

	/// <summary>
	/// Spawns one model for a city hex, chosen and rotated from the hex coordinates; data7Hex marks
	/// hexes that use a 7-hex model.
	/// </summary>
	public void SpawnContentCityModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords, CItemData data7Hex, int cityLabo, bool is7HexPossible)
	{
		CItem_Content itemContent = SSingleton<SWorld>.Inst.GetContent(coords);
		CAssetModels models = itemContent.models;
		CAssetModels modelsAlt = itemContent.modelsAlt;
		CAssetModels modelsAlt2 = itemContent.modelsAlt2;
		bool isFloatingHeight = itemContent.isFloatable;
		float fixedOrientation = itemContent.forcedOrientation;

		// Avoid having multiple 7 hexes next to each others
		{
			// If a neighbouring city hex already carries a 7-hex value, this hex gets no model at
			// all.
			int n = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
			for (int j = 0; j < n; j++)
			{
				if (SSingleton<SWorld>.Inst.GetContent(_neis[j]) is CItem_ContentCity && data7Hex.GetValue(_neis[j]) > 0)
					return;
			}	
		}

		CAssetModels modelToUse = models;
		// cityLabo 1 and 2 select the alternative model sets and fall back to the main set when
		// these are null.
		if (cityLabo == 1)
			modelToUse = modelsAlt ?? models;
		if( cityLabo == 2)
			modelToUse = modelsAlt2 ?? models;

		if (modelToUse != null)
		{
			CTransform tr = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatingHeight);
			int rand = SMisc.RandomInt(coords.x, coords.y, 0, 0);
			GameObject asset = modelToUse.GetAt(rand);

			// A 7-hex mark that is no longer possible is cleared, and the area view is told to
			// refresh the hex.
			if (data7Hex.GetValue(coords) == 1 && !is7HexPossible) {
				data7Hex.SetValue(coords, 0);
				SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.TextureMountainMask | SViewArea.FlagsUpdate.Transforms | SViewArea.FlagsUpdate.GroundModels);
			}

			if (data7Hex.GetValue(coords) == 0)
			{
				// Steps through variants from the random start until a name not ending in "_7hexa"
				// appears, at most 999 steps.
				for (int decal = 1; decal < 1000 && asset.name.EndsWith("_7hexa"); decal++)
					asset = modelToUse.GetAt(rand + decal);
			}

			Transform model = Instantiate(asset, tr.pos, tr.rot, parentTr).transform;

			string[] splitNames = asset.name.Split("Angle");
			// The default yaw is the random value times 360. A name part after "Angle" overrides
			// it: a name ending "_Angle120" parses to 120. cityLabo 1 then adds a multiple of 90,
			// "FixedOrientation" forces 0, and a non-negative forcedOrientation on the content
			// wins over all.
			float angle = SMisc.Random(coords.x, coords.y, 0, 0) * 6f * 60f;
			bool isFixedOrientation = asset.name.Contains("FixedOrientation");
			if (splitNames.Length > 1)
				angle = int.Parse(splitNames[1]);
			if (cityLabo == 1)
				angle = (int)(SMisc.Random(coords.x, coords.y, 0, 0) * 4f) * 90 + angle;
			if (isFixedOrientation)
				angle = 0;
			if (fixedOrientation >= 0)
				angle = fixedOrientation;

			// 7-hex models are aligned to the hex normal, facing the hex right axis crossed with
			// the normal, before the yaw turns them about local up.
			if (data7Hex.GetValue(coords) == 1)
			{
				Vector3 normal = GHexes.normal[coords.x, coords.y];
				model.rotation = Quaternion.LookRotation(Vector3.Cross(tr.rot * Vector3.right, normal), normal);
			}

			model.Rotate(0f, angle, 0f, Space.Self);
			hexModelsTrs.Add(model);
		}
	}
}
